/*
 * Guides the player through a stored solution, where each move is a block index and a target grid
 * cell. On request it loads the current stage's moves and, for each move not yet met, shows an
 * arrow and two cursors until that block rests on its target. While usingNow is set, Update turns
 * off the registered buttons' colliders. Each request starts HINTWAY moves further into the list,
 * counted through PlayManager.usedHintTimes. AddMoveList records the player's moves separately,
 * and RemoveMoveList pops them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

[System.Serializable]
public class HintManager : MonoBehaviour {

	/// <summary>
	/// Column order within each JSON row of hint data.
	/// </summary>
	public enum HintDataType {
		Block 		= 0,
		PositionX 	= 1,
		PositionY 	= 2
	}

	public class HintData {
		public int id;
		public Vector2Int position;

		public HintData() {
		}
		public HintData(int id, Vector2Int position) {
			this.id = id;
			this.position = position;
		}
		public HintData(int id, int x, int y) {
			this.id = id;
			this.position = new Vector2Int(x, y);
		}
	}

	List <HintData> hintDataList = new List<HintData> ();
	List <HintData> moveDataList = new List<HintData> ();

	public UISprite ArrowSprite;
	public UISprite CursorSprite;
	public bool usingNow { get; private set; }
	public List <BoxCollider> NoUseButtonsWithHint = new List<BoxCollider> ();

	public int hintLeft;


	void Awake() {
		if(instance == null) {
			instance = this;
		}
		else {
			GameObject.Destroy(gameObject);
		}
	}

	void Start () {
		StartCoroutine(loadStageDataList());
		usingNow = false;
	}

	void Update () {
		if(usingNow) {
			for (int i = 0; i < NoUseButtonsWithHint.Count; i ++) {
				if(NoUseButtonsWithHint[i] != null) {
					NoUseButtonsWithHint[i].enabled = false;
				}
			}
		} else {
			for (int i = 0; i < NoUseButtonsWithHint.Count; i ++) {
				if(NoUseButtonsWithHint[i] != null) {
					NoUseButtonsWithHint[i].enabled = true;
				}
			}
		}
	}

	public static HintManager Instance {
		get {
			return instance;
		}
	}

	// Resource로 툴에서 만든 Hint 을 불러옴  
	private void loadHintData() {
		ResourceLoader rs = ResourceLoader.shared ();
		rs.resourceLoad (ResourceLoader.ResourceType.RES_DATA_HINT, "Hint" + GameManager.Instance.CurrentStageNum, false, onLoaded);
	}

	/// <summary>
	/// On a TextAsset it replaces the hint list with rows parsed as int arrays; otherwise it logs
	/// and keeps the old list.
	/// </summary>
	private void onLoaded( string fileName, string assetName, System.Object obj ) {
		
		TextAsset textAsset = obj as TextAsset;
		if( textAsset != null ) {
			hintDataList = convertArrayToHintData(JsonMapper.ToObject< List<int[]> >(textAsset.text));
		}
		else
		{
			Debug.LogError("Hint Load ERROR : " + fileName + "/" + assetName);
		}
	}

	/// <summary>
	/// Collects the id and cell of every active initial block, then removes the head of hintData on
	/// each match; the list is changed in place and also returned.
	/// </summary>
	List<HintData>  CompareHintAndUndo(List<HintData> hintData) {
		List<HintData> tempBlocks = new List<HintData>();
		// Save Scene
		for (int i = 0; i < Stage.Instance().InitBlockList.Count; i ++) {
			GameObject go = Stage.Instance().InitBlockList[i].gameObject;

			if(go == null || !(go.activeSelf))
				continue;

			tempBlocks.Add(new HintData(go.GetComponentInChildren<BlockController>().id, go.GetComponentInChildren<BlockController>().gridPosition));
		}

		// Undo 저장: 블록의 일부 인덱스 저장, 
		// Rule 1: 힌트 시작 
		for (int i = 0; i < tempBlocks.Count; i ++) {
			int j = 0;
			if(hintData[j].id == tempBlocks[i].id && hintData[j].position == tempBlocks[i].position) {
				hintData.RemoveAt(j);
			}
			else j ++;
		}
		
		for (int i = 0; i < moveDataList.Count; i ++) {
			int j = 0;
			if(hintData[j].id == moveDataList[i].id && hintData[j].position == moveDataList[i].position) {
				hintData.RemoveAt(j);
			}
			else j ++;
		}

		return hintData;
	}


	/// <summary>
	/// The coroutine reads hintDataList as it stands when it runs, so new moves show only if
	/// onLoaded has run by then.
	/// </summary>
	public void ShowHintData(int num = 99) {
		loadHintData();
		StartCoroutine(showHintDataCoroutine(num));
	}

	private IEnumerator showHintDataCoroutine(int hintNum) {
		
		Transform blocks = BlockManager.Instance.transform;
		
		// On the third request usedHintTimes is 2, so display starts at move 6; the counter rises
		// before any move is shown.
		int hintStart = PlayManager.Instance.usedHintTimes * HINTWAY;
		PlayManager.Instance.usedHintTimes ++; 

		hintLeft = hintNum;

		usingNow = true;

		for(int i = hintStart; i < hintDataList.Count; i ++) {
			if(hintLeft == 0) {
				usingNow = false;
				yield break;
			}
			int num = hintDataList[i].id;
			Vector2Int hintPos = hintDataList[i].position;
			// Ids are sibling indices under the manager, so they must follow creation order.
			BlockController bc = blocks.GetChild(num).GetComponentInChildren<BlockController>();
			// A move that is already met is skipped and does not reduce hintLeft.
			if(bc.gridPosition.x == hintPos.x && bc.gridPosition.y == hintPos.y) continue;
			
			UISprite arrow = Instantiate(ArrowSprite);
			UISprite fromCursor = Instantiate(CursorSprite);
			UISprite toCursor = Instantiate(CursorSprite);


			fromCursor.transform.parent = transform;			
			fromCursor.transform.localPosition = bc.transform.parent.localPosition;
			fromCursor.transform.localScale = bc.GetComponent<UISprite>().localSize;

			toCursor.transform.parent = transform;
			
			toCursor.transform.localPosition = BlockManager.Instance.inverseGridPosition(hintPos.x, hintPos.y);
			toCursor.transform.localScale = bc.GetComponent<UISprite>().localSize;

			arrow.transform.parent = transform;
			arrow.transform.localScale = new Vector2(1f, 1f);
			arrow.pivot = UIWidget.Pivot.TopLeft;
			arrow.transform.localPosition = bc.transform.parent.localPosition;
			arrow.pivot = UIWidget.Pivot.Center;
			
			// rotation 각도 구함 ( 벡터 각도 )
			float angle = Vector3.Angle(Vector3.right, toCursor.transform.localPosition - fromCursor.transform.localPosition);
			if(Vector3.Angle(Vector3.up, toCursor.transform.localPosition - fromCursor.transform.localPosition) > 179) {
				angle = -angle;
			}
			arrow.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
			arrow.pivot = UIWidget.Pivot.TopLeft;
			// Scales the arrow by the cells moved along the block's axis; x 1 to x 4 triples its
			// width.
			arrow.width *= Mathf.Abs((bc.isVertical)? hintPos.y - bc.gridPosition.y : hintPos.x - bc.gridPosition.x);
			
			// 블록이 원하는 대로 움직이면  (반올림했을때 숫자가 정수가 되고, 움직이고 있지 않을 때)   힌트 화살표를 제거한다.
			while( bc.gridPosition.x != hintPos.x ||  bc.gridPosition.y != hintPos.y || bc.isDrag) {
				
				if (transform.childCount == 0) {
					
					yield break;
				}
				
				fromCursor.transform.localPosition = bc.transform.parent.localPosition;
				yield return null;
			}
			Destroy(arrow.gameObject);
			Destroy(fromCursor.gameObject);
			Destroy(toCursor.gameObject);

			hintLeft --;
		}

		usingNow = false;
		
	}
	
	List<HintData> convertArrayToHintData(List<int[]> data) {
		List<HintData> hintData = new List<HintData>();
		for (int i = 0; i < data.Count; i ++) {
			hintData.Add (new HintData(data[i][(int)(HintDataType.Block)], data[i][(int)(HintDataType.PositionX)], data[i][(int)(HintDataType.PositionY)]));
		}
		return hintData;
	}

	/// <summary>
	/// Waits until the manager holds at least one block.
	/// </summary>
	IEnumerator loadStageDataList() {
		while(BlockManager.Instance.transform.childCount == 0) {
			yield return null;
		}
		currentStageData();
	}
	
	List<HintData> currentStageData() {
		List<HintData> hintData = new List<HintData>();
		for (int i = 0; i < BlockManager.Instance.transform.childCount; i ++) {
			hintData.Add(new HintData(i, Stage.Instance().InitBlockList[i].gameObject.GetComponentInChildren<BlockController>().gridPosition));
		}
		return hintData;
	}

	public void AddMoveList(int num, Vector2Int pos) {
		moveDataList.Add(new HintData(num, pos));
	}

	public void AddMoveList(int num, int x, int y) {
		moveDataList.Add(new HintData(num, x, y));
	}
	
	public void RemoveMoveList() {
		// The list must not be empty.
		moveDataList.RemoveAt(moveDataList.Count - 1);
	}

	public void Reset () {
		usingNow = false;
		// Goes backward while destroying every arrow and cursor parented here.
		for (int i = transform.childCount - 1 ; i >= 0 ; i --) {
			Destroy (transform.GetChild(i).gameObject);
		}
	}

	public void registerNoUseButton(GameObject button) {
		NoUseButtonsWithHint.Add(button.GetComponent<BoxCollider>());
	}


	public const int HINTWAY = 3;

	static HintManager instance;

	void OnGUI() {


	}
}
