/*
 * Builds and runs the equipment selection screen. Start places the status, scroll and scrollbar
 * prefabs under the character UI root, then asks ResourceLoader for the stage background atlas and
 * the item atlas; the callbacks fill StageBackGround and itemAtlasInstance. The setItemAtlas
 * coroutine waits for the item atlas, creates one Equip entry per item, marks the saved equipment
 * and fades the screen in. Taps reach SelectItem: the first tap on an entry equips it, and a
 * second tap on the equipped entry leaves through one of the darken, unload, load sequences that
 * share unloadAssets.
 */
using UnityEngine;
using System.Collections;

public class CharacterSelectManager : MonoBehaviour {

	/// <summary>
	/// Set by the first Awake; later copies destroy their own GameObject, so Instance keeps
	/// pointing at the first one.
	/// </summary>
	private static CharacterSelectManager instance;
	public static CharacterSelectManager Instance {
		get {
			return instance;
		}
	}
	/// <summary>
	/// Id of the equipped item; read from GameManager in Start and compared with each tapped
	/// entry's id in SelectItem.
	/// </summary>
	public int SelectedEquip;

	public GameObject Equipments;
	public UISprite StageBackGround;
	/// <summary>
	/// Entry currently shown as selected, or null until itemSelect finds a match; SelectItem calls
	/// unselect on it before replacing it.
	/// </summary>
	private CharacterSelectItem selectedItem;
	[SerializeField]
	private UIAtlas itemAtlasInstance;
	public UIScrollView scrollView;
	private GameObject statusPrefab;
	private GameObject scrollPrefab;
	private GameObject scrollbarPrefab;
	private GameObject equipItemPrefab;
	private GameObject statusInstance;
	private GameObject scrollInstance;
	private GameObject scrollbarInstance;
	public float DarkenTime=0.5f;
	public float LightenTime=0.5f;
	public float BlinkTimeSelected=0.8f;
	public float BlinkTimeChosen=0.3f;

	void Awake() {
		if(instance == null) {
			instance = this;
		}
		else {
			Destroy(gameObject);
		}
	}
	
	// Use this for initialization
	void Start () {
		// Throws if /Character/UI Root (2D) is absent from the scene, since Find then returns
		// null.
		Transform parent = GameObject.Find("/Character/UI Root (2D)").transform;
		// statusロード
		statusPrefab = Resources.Load<GameObject>("Prefabs/Character/Status");
		statusInstance = Instantiate(statusPrefab);
		statusInstance.transform.parent = parent;
		// Reparenting keeps the world position, so the prefab's local position and a unit scale
		// are applied again relative to the new parent.
		statusInstance.transform.localPosition = statusPrefab.transform.localPosition;
		statusInstance.transform.localScale = Vector3.one;
		// scrollロード
		scrollPrefab = Resources.Load<GameObject>("Prefabs/Character/Scroll");
		scrollInstance = Instantiate(scrollPrefab);
		scrollInstance.transform.parent = parent;
		scrollInstance.transform.localPosition = scrollPrefab.transform.localPosition;
		scrollInstance.transform.localScale = Vector3.one;
		//scrollbarロード
		scrollbarPrefab = Resources.Load<GameObject>("Prefabs/Character/Scrollbar");
		scrollbarInstance = Instantiate(scrollbarPrefab);
		scrollbarInstance.transform.parent = parent;
		scrollbarInstance.transform.localPosition = scrollbarPrefab.transform.localPosition;
		scrollbarInstance.transform.localScale = Vector3.one;

		// These lookups depend on child names inside the loaded prefabs; a renamed child makes
		// FindChild return null and the chained call throw.
		Equipments = scrollInstance.transform.FindChild("ScrollPanel/Equipments").gameObject;
		StageBackGround = statusInstance.transform.FindChild("BackGround").GetComponent<UISprite>();
		scrollView = scrollInstance.transform.FindChild("ScrollPanel").GetComponent<UIScrollView>();
		scrollView.verticalScrollBar = scrollbarInstance.GetComponent<UIScrollBar>();
		SelectedEquip = GameManager.Instance.EquipID;

		string BGName;
		// For stage numbers of 50 and above the background of the previous stage is used, e.g.
		// CurrentStageNum 50 looks up stage 49.
		if(GameManager.Instance.CurrentStageNum < 50) {
			BGName = DataManager.Instance.loadBGName(GameManager.Instance.CurrentStageNum);
		}
		else {
			BGName = DataManager.Instance.loadBGName(GameManager.Instance.CurrentStageNum - 1);
		}
		//themeのatlasをロード
		ResourceLoader resourceLoader = ResourceLoader.shared();
		// Both loads report through callbacks rather than return values; the background atlas is
		// requested under "_" plus the lower-cased name, and the sprite name is later taken from
		// the asset name.
		resourceLoader.resourceLoad(ResourceLoader.ResourceType.RES_ATLAS_THEME,"_"+BGName.ToLower(),BGName+".prefab",false,onLoaded);
		resourceLoader.resourceLoad(ResourceLoader.ResourceType.RES_ATLAS_ITEM,"Item Atlas.prefab",false,onLoadedItems);
		
		// Started here so the item list is built only after onLoadedItems has run, whenever the
		// loader finishes.
		StartCoroutine(setItemAtlas());

	}

	
	private void onLoaded(string fileName,string assetName,object obj) {
		GameObject prefabObj = obj as GameObject;
		if(prefabObj != null) {
			StageBackGround.atlas = prefabObj.GetComponent<UIAtlas>();
			// e.g. an asset name "Forest.prefab" gives the sprite name "Forest".
			StageBackGround.spriteName = assetName.Replace(".prefab",string.Empty);
		}
		else {
		}
	}
	
	private void onLoadedItems(string fileName,string assetName,object obj) {
		GameObject prefabObj = obj as GameObject;
		if(prefabObj != null) {
			// Instantiating the atlas component clones its whole GameObject; unloadAssets destroys
			// that clone.
			itemAtlasInstance = Instantiate(prefabObj.GetComponent<UIAtlas>());
		}
		else {
		}
	}
	IEnumerator setItemAtlas(){
		// itemのatlasがsetされるのを待つ
		while(itemAtlasInstance == null) {
			yield return null;
		}
		
		//Equipのインスタンス化
		for(int i=0; i<DataManager.Instance.itemNum(); i++) {
			// Ids 2 and 4 get no entry, so they can never be tapped.
			if(i == 2 || i == 4) {
				continue;
			}
			equipItemPrefab = Resources.Load<GameObject>("Prefabs/Character/Equip");
			GameObject itemInstance = Instantiate(equipItemPrefab);
			//生成したインスタンスの親をEquipmentsに設定
			itemInstance.transform.parent = Equipments.transform;
			// The id set here is the item index, which also builds the sprite name, e.g. i = 7
			// gives "item_007".
			itemInstance.GetComponent<CharacterSelectItem>().id = i;
			itemInstance.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			UISprite sprite = itemInstance.transform.FindChild("Sprite").GetComponent<UISprite>();
			if(itemAtlasInstance != null) {
				sprite.atlas = itemAtlasInstance;	
				sprite.spriteName = "item_" + i.ToString("D3");
			}
		}
		// Runs after all entries exist so the saved SelectedEquip can be matched; if no entry has
		// that id, nothing is highlighted.
		itemSelect();
		
		//Grid制御
		Equipments.GetComponent<UIGrid>().repositionNow = true;
		scrollView.ResetPosition();

		// Fades the screen in only once the list is ready.
		StartCoroutine(TweenAlphaUtil.Instance.Lighten(LightenTime));

	}

	private void itemSelect() {
		CharacterSelectItem[] items = Equipments.transform.GetComponentsInChildren<CharacterSelectItem>();
		for(int i=0; i<items.Length; i++) {
			if(items[i].id == SelectedEquip) {
				items[i].firstSelected();
				selectedItem = items[i];
				break;
			}
		}
	}

	public void SelectItem(CharacterSelectItem item) {
		// First tap on a different entry: equip it, move the highlight and save the id through
		// GameManager.
		if(SelectedEquip != item.id) {
			SelectedEquip = item.id;
			SoundManager.Instance.SEPlay("TapButton");
			if(selectedItem != null) {
				selectedItem.unselect();
			}
			selectedItem = item;
			selectedItem.firstSelected();
			GameManager.Instance.SetEquipID(item.id);
		}
		else {
			// A tap on the already equipped entry confirms the choice and leaves the screen: to
			// stage select from any scene other than Play, otherwise back to the running game.
			SoundManager.Instance.SEPlay("TapButton");
			if(GameManager.Instance.SceneName != "Play") {
				SoundManager.Instance.BGMStopFadeOut();
				GoToSelectStage();
			}else {
				BackToPlay();
			}
			item.secondSelected();
		}
	}

	/// <summary>
	/// Back button: goes to the title screen unless the scene name is Play, in which case the game
	/// resumes.
	/// </summary>
	public void BackScene () {
		if(GameManager.Instance.SceneName != "Play") {
			BackToTitle();
		}else {
			BackToPlay();
		}
	}

	public void GoToSelectStage() {
		StartCoroutine(goToSelectStage());
	}
	IEnumerator goToSelectStage(){
		// Each step waits for the previous one; the /Character root is destroyed only after the
		// stage select scene has been added, so it remains until the next scene is loaded.
		yield return StartCoroutine(TweenAlphaUtil.Instance.Darken(DarkenTime));
		yield return StartCoroutine(unloadAssets());
		yield return StartCoroutine(LoadLevelUtil.Instance.Additive("Stage_select"));
		Destroy(GameObject.Find("/Character"));
	}
	
	public void BackToPlay() {
		StartCoroutine(backToPlay());
	}
	
	IEnumerator backToPlay(){
		yield return StartCoroutine(TweenAlphaUtil.Instance.Darken(DarkenTime));
		yield return StartCoroutine(unloadAssets());
		// Returns through LoadLevelUtil.Remove instead of adding a scene, and does not destroy
		// /Character itself.
		yield return StartCoroutine(LoadLevelUtil.Instance.Remove());
	}
	
	public void BackToTitle(){
		SoundManager.Instance.SEPlay("Back");
		// Plays the back sound and fades the music before the coroutine, so both begin on the tap
		// itself.
		SoundManager.Instance.BGMStopFadeOut();
		StartCoroutine(backToTitle());
	}
	
	IEnumerator backToTitle(){
		yield return StartCoroutine(TweenAlphaUtil.Instance.Darken(DarkenTime));
		yield return StartCoroutine(unloadAssets());
		yield return StartCoroutine(LoadLevelUtil.Instance.Additive("Title"));
		Destroy(GameObject.Find("/Character"));
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so the single yield lets the objects go before
	/// the caller loads the next scene. StageBackGround is a UISprite, so only that component is
	/// destroyed here; its GameObject goes with statusInstance.
	/// </summary>
	IEnumerator unloadAssets() {
		
		Destroy(statusInstance);
		Destroy(scrollInstance);
		Destroy(scrollbarInstance);
		Destroy(StageBackGround);
		Destroy(itemAtlasInstance.gameObject);
		
		foreach(Transform child in Equipments.transform){
			Destroy(child.gameObject);
		}
		yield return null;
	}
}
