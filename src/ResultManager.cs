/*
 * Runs the stage-clear result screen. showClear plays the clear sound, hides result rows according
 * to the stage's bonus type and starts goToNextStep. That coroutine chains the clear title
 * animation, a slide up of the title, the result rows sliding in and counting up, the bonus award,
 * a wait for a click, and the slide out. The bonus state is read from DataManager in showClear,
 * changeBonusIcon and lightBonusIcon. The coin award in showClear has to come before
 * lightBonusIcon marks the bonus as got, because both check isBonusGot.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ResultManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake and returned by Instance.
	/// </summary>
	private static ResultManager instance;
	public GameObject ClearSpriteAll;
	public List<GameObject> ClearCharacterSpriteObjects = new List<GameObject>();
	public GameObject ClearSpriteObject;
	public GameObject ClearDecolationSpriteObject;
	public GameObject WhiteSpriteObject;
	public List<GameObject> ClearGritterSpriteObjects = new List<GameObject>();
	public float ClearSpriteTime;
	public float ClearFirstScale;
	public float WhiteSpriteTime;
	public float DecolationSpriteTime;
	public float DecolationSpriteFirstScale;
	public float GritterSpriteTime;
	public float GritterSpriteFirstScale;
	public Vector2 AnchorGoUpVector;
	public float AnchorGoUpTime;
	public GameObject ResultObject;
	public ResultItem ClearTimeObject;
	public ResultItem TurnsObject;
	public ResultItem CoinsObject;
	public ResultItem SpecialsObject;
	public UISprite BonusItem;
	public UISprite BonusItemLight;
	public GameObject BonusItemEffect;
	public GameObject BonusItemGetNowIcon;
	public GameObject BonusItemHasGotIcon;
	public UIGrid ResultLabelsGrid;
	/// <summary>
	/// showClear sets isShowed; after that, Update turns any click into isTapped, and waitToTap or
	/// Tapped work with the same flag.
	/// </summary>
	public bool isShowed;
	public bool isTapped;
	
	#region MonoBehaviour methods
	public static ResultManager Instance
	{
		get
		{
			return instance;
		}
	}
	void Awake()
	{
		// The first instance is kept; any later instance destroys its whole GameObject, not just
		// this component.
		if (instance == null) {
			instance = this;
		} else {
			Destroy (this.gameObject);
		}
	}
	void Start ()
	{
	
	}
	
	void  Update ()
	{
		if (isShowed && Input.GetMouseButtonDown (0)) {
			isTapped = true;
		}
	}
	#endregion
	public void showClear(){
		isShowed = true;
		SoundManager.Instance.BGMStop ();
		SoundManager.Instance.SEPlay ("StageClear");
		StartCoroutine (goToNextStep ());

		// NONE hides the coins and specials rows, and ITEM hides the coins row. For COIN, the
		// bonus value is added to the collected coins only when the bonus is not yet got and the
		// quest was cleared now. This check still passes on a first clear because getBonus runs
		// later, in lightBonusIcon.
		switch (DataManager.Instance.bonusDataAt (GameManager.Instance.CurrentStageNum).type) {
		case (int)DataManager.BonusType.NONE:
			CoinsObject.gameObject.SetActive (false);
			SpecialsObject.gameObject.SetActive (false);
			break;
		case (int)DataManager.BonusType.COIN:
			if (!DataManager.Instance.isBonusGot (GameManager.Instance.CurrentStageNum) && QuestManager.Instance.isClearedNow ())
				PlayManager.Instance.addGetCoins (DataManager.Instance.bonusDataAt (GameManager.Instance.CurrentStageNum).value);
			break;
		case (int)DataManager.BonusType.ITEM:
			CoinsObject.gameObject.SetActive (false);
			break;
		default:
			break;
		}
		// Asks the grid to lay out again so that rows hidden above leave no gaps.
		ResultLabelsGrid.repositionNow = true;
		changeBonusIcon ();
	}
	IEnumerator goToNextStep(){
		//キャラクター表示
		yield return StartCoroutine (clearAnimation ());
		yield return new WaitForSeconds (0.8f);
		//タイトルを上にずらす
		yield return StartCoroutine (moveClearSprite ());
		//リザルト表示
		yield return StartCoroutine (showResult ());
		//タップを待つ
		while (!Input.GetMouseButtonDown (0)) {
			yield return null;
		}
		SoundManager.Instance.SEPlay ("TapButton");
		//リザルトを下にずらす
		yield return StartCoroutine (removeResults ());
		// Outside the "Result" scene the "/Result" root object is destroyed once the rows have
		// slid away; inside that scene it is kept.
		if (Application.loadedLevelName != "Result") {
			Destroy (GameObject.Find ("/Result"));
		}
	}
	IEnumerator clearAnimation(){
		int i = 0;
		TweenScale ts;
		TweenAlpha ta;
		// Characters appear one at a time; each waits until both its scale and alpha tweens have
		// disabled themselves.
		while(i<ClearCharacterSpriteObjects.Count){
			ClearCharacterSpriteObjects[i].SetActive(true);
			ts = ClearCharacterSpriteObjects[i].GetComponent<TweenScale>();
			StartCoroutine(TweenScaleUtil.Instance.Change(ts,ClearSpriteTime,ClearFirstScale,1,0));
			ta = ClearCharacterSpriteObjects[i].GetComponent<TweenAlpha>();
			StartCoroutine(TweenAlphaUtil.Instance.Show(ta,ClearSpriteTime,0));
			while(ts.enabled||ta.enabled)
				yield return null;
			i++;
		}
		//文字とかぶる白フレーマーと文字が大きくなる黒フレーマー。
		WhiteSpriteObject.SetActive(true);
		ta = WhiteSpriteObject.GetComponent<TweenAlpha>();
		StartCoroutine(TweenAlphaUtil.Instance.Show(ta,WhiteSpriteTime,0));
		ClearDecolationSpriteObject.SetActive(true);
		ts = ClearDecolationSpriteObject.GetComponent<TweenScale>();
		StartCoroutine(TweenScaleUtil.Instance.Change(ts,DecolationSpriteTime,DecolationSpriteFirstScale,1,0));
		ta = ClearDecolationSpriteObject.GetComponent<TweenAlpha>();
		StartCoroutine(TweenAlphaUtil.Instance.Show(ta,DecolationSpriteTime,0));
		// Waits only on the decoration tweens, so the white flash finishes on its own timing.
		while(ts.enabled||ta.enabled)
			yield return null;
		//終わったらキャンセル
		ClearSpriteObject.SetActive (true);
		// Waits one frame so the final clear sprite is visible before the characters and
		// decoration are hidden.
		yield return null;
		for (int i2=0;i2<ClearCharacterSpriteObjects.Count;i2++)
			ClearCharacterSpriteObjects [i2].SetActive (false);
		ClearDecolationSpriteObject.SetActive (false);
		ta = WhiteSpriteObject.GetComponent<TweenAlpha>();
		StartCoroutine(TweenAlphaUtil.Instance.Hide(ta,WhiteSpriteTime,0));
		int i3 = 0;
		// All glitter sprites start together.
		while(i3<ClearGritterSpriteObjects.Count){
			ClearGritterSpriteObjects[i3].SetActive(true);
			ts = ClearGritterSpriteObjects[i3].GetComponent<TweenScale>();
			StartCoroutine(TweenScaleUtil.Instance.Change(ts,GritterSpriteTime,GritterSpriteFirstScale,1,0));
			ta = ClearGritterSpriteObjects[i3].GetComponent<TweenAlpha>();
			StartCoroutine(TweenAlphaUtil.Instance.Show(ta,GritterSpriteTime,0));
			i3++;
		}
		// Waits only on the tweens of the last glitter sprite. With an empty list, ts and ta still
		// point at the finished decoration tweens, so this does not wait.
		while(ts.enabled||ta.enabled)
			yield return null;
	}
	IEnumerator moveClearSprite(){
		UIAnchor anchor = ClearSpriteAll.GetComponent<UIAnchor> ();
		yield return StartCoroutine(TweenPositionUtil.Instance.MoveAnchorVector(anchor,AnchorGoUpTime,AnchorGoUpVector));
	}
	/// <summary>
	/// The rows get their values through SendMessage("Init") only outside the "Result" scene. The
	/// panel slides in over 0.3 s, then each visible row plays its animation in turn, and the bonus
	/// is awarded last.
	/// </summary>
	IEnumerator showResult(){
		UIAnchor anchor = ResultObject.GetComponent<UIAnchor>();
		if (Application.loadedLevelName != "Result") {
			ClearTimeObject.SendMessage("Init",PlayManager.Instance.showStopwatchString());
			TurnsObject.SendMessage("Init",PlayManager.Instance.showMovesCount());
			if(CoinsObject.gameObject.activeSelf)
				CoinsObject.SendMessage("Init",PlayManager.Instance.showGetCoins());
		}
		yield return StartCoroutine(TweenPositionUtil.Instance.MoveAnchorVector(anchor,0.3f,-Vector2.right));
		//個々のリザルトをだんだん表示する
		yield return StartCoroutine(ClearTimeObject.showAnimation());
		yield return StartCoroutine(TurnsObject.showAnimation());
		if(CoinsObject.gameObject.activeSelf)
			yield return StartCoroutine(CoinsObject.showAnimation());
		if(SpecialsObject.gameObject.activeSelf){
		}
		lightBonusIcon();
		yield return null;
	}
	IEnumerator removeResults(){
		UIAnchor clearAnchor = ClearSpriteAll.GetComponent<UIAnchor>();
		UIAnchor resultAnchor = ResultObject.GetComponent<UIAnchor>();
		// Both panels move over 0.5 s, but only the result panel's move is waited on.
		StartCoroutine(TweenPositionUtil.Instance.MoveAnchorVector(clearAnchor,0.5f,Vector2.right));
		yield return StartCoroutine(TweenPositionUtil.Instance.MoveAnchorVector(resultAnchor,0.5f,-Vector2.right));
	}
	/// <summary>
	/// Clears isTapped after it is seen, so the next wait needs a new tap.
	/// </summary>
	IEnumerator waitToTap(){
		while (!isTapped)
			yield return null;
		isTapped = false;
	}
	public void Tapped(){
		isTapped = true;
	}
	/// <summary>
	/// Chooses the bonus sprite by type. For ITEM, "D3" pads the value to three digits, so value 7
	/// gives "btn_item_007". The has-got icon reflects the state before this clear's award.
	/// </summary>
	void changeBonusIcon(){
		DataManager.BonusData bon = DataManager.Instance.bonusDataAt (GameManager.Instance.CurrentStageNum);
		switch (bon.type) {
		case (int)DataManager.BonusType.NONE:
			BonusItem.atlas = null;
			BonusItemLight.atlas = null;
			break;
		case (int)DataManager.BonusType.COIN:
			BonusItem.spriteName = "Coin";
			BonusItemLight.spriteName = "Coin";
			break;
		case (int)DataManager.BonusType.ITEM:
			BonusItem.spriteName = "btn_item_" + bon.value.ToString("D3");
			BonusItemLight.spriteName = "btn_item_" + bon.value.ToString("D3");
			break;
		default:
			break;
		}
		if (bon.type != (int)DataManager.BonusType.NONE) {
			if(DataManager.Instance.isBonusGot (GameManager.Instance.CurrentStageNum))
				BonusItemHasGotIcon.SetActive(true);
		}
	}
	/// <summary>
	/// Uses the same condition as the coin award in showClear. It restarts the colour tween, shows
	/// the light, the effect and the get-now icon, and records the bonus. ITEM also grants the
	/// item, while COIN needs nothing more because its coins were added in showClear. It then saves
	/// and plays the sound.
	/// </summary>
	void lightBonusIcon(){
		DataManager.BonusData bon = DataManager.Instance.bonusDataAt (GameManager.Instance.CurrentStageNum);
		if (bon.type != (int)DataManager.BonusType.NONE) {
			if (!DataManager.Instance.isBonusGot (GameManager.Instance.CurrentStageNum) && QuestManager.Instance.isClearedNow ()) {
				TweenColor tC = BonusItem.GetComponent<TweenColor>();
				tC.ResetToBeginning();
				tC.enabled = true;

				BonusItemLight.gameObject.SetActive(true);
				BonusItemEffect.SetActive (true);
				BonusItemGetNowIcon.SetActive (true);
				DataManager.Instance.getBonus (GameManager.Instance.CurrentStageNum);
				switch (bon.type) {
				case (int)DataManager.BonusType.COIN:
					break;
				case (int)DataManager.BonusType.ITEM:
					DataManager.Instance.getItem(bon.value);
					break;
				default:
					break;
				}
				DataManager.Instance.saveItems();
				SoundManager.Instance.SEPlay("GetItem");
			}
		}
	}
}
