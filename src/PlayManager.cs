using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs one stage: builds the board, counts moves, time and coins, keeps the undo records, handles
/// the play screen's buttons and shows the result once the player's unit reaches the goal.
/// </summary>
public class PlayManager : MonoBehaviour {

	#region SINGLETON PATTERN
	static PlayManager instance = null;
	public static PlayManager Instance { get { return instance; } }

	void Awake () {
		if (instance == null) {
			instance = this;
		}else{
			Destroy(gameObject);
		}
	}
	#endregion

	/// <summary>
	/// A block's cell before a user move.
	/// </summary>
	public class Undo {
		public int id, x, y;

		public Undo() {}

		public Undo(int id, int x, int y) {
			this.id = id;
			this.x = x;
			this.y = y;
		}
	}

	// A treasure or enemy broken by a move. isHold: recorded while the striking block was still
	// held, that is before the move's own record; otherwise after it.
	class Broken : Undo {
		public bool isHold;
		public GameObject gameObject;
	}

	public UILabel QuestLabel;
	public UISprite ItemIcon;

	public bool usedHint, usedBreakBlock;
	public int usedHintTimes;

	List<Undo> undoList = new List<Undo>();
	BlockController myUnit;
	int movesCount, getCoins;
	float startTime, clearTime;
	bool isCleared;

	void Start () {
		GameManager.Instance.SceneName = "Play";
		Stage.Instance().InitBlockList.Clear();
		List<DataManager.Blocks> blocks = DataManager.Instance.loadStageBlocks(GameManager.Instance.CurrentStageNum);
		for (int i = 0; i < blocks.Count; i++) {
			GameObject block = BlockManager.Instance.CreateBlock(blocks[i]);
			BlockController bc = block.GetComponentInChildren<BlockController>();
			bc.id = i;
			if (bc.isMyUnitBlock) {
				myUnit = bc;
			}
			Stage.Instance().InitBlockList.Add(new Stage.InitBlock(block));
		}
		QuestLabel.text = QuestManager.Instance.showQuest();
		ItemIcon.spriteName = "btn_item_" + GameManager.Instance.EquipID.ToString("D3");
		ItemIcon.alpha = 0.5f;
		SoundManager.Instance.BGMPlay(SoundManager.PLAY, true);
		startTime = Time.time;
	}

	void Update () {
		// The stage is cleared once the unit has reached the goal and been let go.
		if (!isCleared && myUnit != null && myUnit.isGoal && !myUnit.isDrag) {
			isCleared = true;
			clearTime = Time.time;
			if (GameManager.Instance.ClearStageNum < GameManager.Instance.CurrentStageNum) {
				GameManager.Instance.ClearStageNum = GameManager.Instance.CurrentStageNum;
			}
			GameManager.Instance.LastPlayStage = GameManager.Instance.CurrentStageNum;
			BlockManager.Instance.setCollider(false);
			StartCoroutine(showResult());
		}
	}

	IEnumerator showResult() {
		yield return StartCoroutine(LoadLevelUtil.Instance.Additive("Result"));
		ResultManager.Instance.showClear();
	}

	public void addMovesCount() {
		movesCount++;
	}

	public void minusMovesCount() {
		movesCount = Mathf.Max(movesCount - 1, 0);
	}

	public int showMovesCount() {
		return movesCount;
	}

	public float showStopwatch() {
		return (isCleared ? clearTime : Time.time) - startTime;
	}

	public string showStopwatchString() {
		int seconds = (int)showStopwatch();
		return (seconds / 60).ToString("D2") + ":" + (seconds % 60).ToString("D2");
	}

	public void addGetCoins(int coins) {
		getCoins += coins;
		GameManager.Instance.AddCoin(coins, false);
	}

	public int showGetCoins() {
		return getCoins;
	}

	public void lightItemIcon() {
		ItemIcon.spriteName = "btn_item_" + GameManager.Instance.EquipID.ToString("D3");
		ItemIcon.alpha = 1f;
	}

	public void AddUndo(Undo undo) {
		undoList.Add(undo);
		HintManager.Instance.AddMoveList(undo.id, blockAt(undo.id).gridPosition);
	}

	public void AddUndoItem(int id, int x, int y, bool isHold) {
		undoList.Add(new Broken { id = id, x = x, y = y, isHold = isHold, gameObject = Stage.Instance().InitBlockList[id].gameObject });
	}

	public void AddUndoEnemy(int id, int x, int y, bool isHold) {
		AddUndoItem(id, x, y, isHold);
	}

	public void useHint() {
		SoundManager.Instance.SEPlay(SoundManager.TAP);
		if (HintManager.Instance.usingNow) return;
		usedHint = true;
		HintManager.Instance.ShowHintData(HintManager.HINTWAY);
	}

	public void useMagic() {
		SoundManager.Instance.SEPlay(SoundManager.TAP);
		usedBreakBlock = true;
		BlockManager.Instance.setBroken(true);
	}

	/// <summary>
	/// Takes back the last user move together with the blocks it broke: those broken after it was
	/// let go, then the move, then those broken while it was held.
	/// </summary>
	public void undo() {
		SoundManager.Instance.SEPlay(SoundManager.TAP);
		if (BlockManager.Instance.existDraggingBlock()) return;
		while (lastIsBroken(false)) {
			restore((Broken)popUndo());
		}
		if (lastUndo() != null && !(lastUndo() is Broken)) {
			Undo undo = popUndo();
			blockAt(undo.id).UndoBlock(undo);
			HintManager.Instance.RemoveMoveList();
		}
		while (lastIsBroken(true)) {
			restore((Broken)popUndo());
		}
	}

	public void openEquip() {
		SoundManager.Instance.SEPlay(SoundManager.TAP);
		StartCoroutine(LoadLevelUtil.Instance.Additive("Character"));
	}

	Undo lastUndo() {
		return undoList.Count > 0 ? undoList[undoList.Count - 1] : null;
	}

	bool lastIsBroken(bool isHold) {
		Broken broken = lastUndo() as Broken;
		return broken != null && broken.isHold == isHold;
	}

	Undo popUndo() {
		Undo undo = lastUndo();
		undoList.RemoveAt(undoList.Count - 1);
		return undo;
	}

	BlockController blockAt(int id) {
		return Stage.Instance().InitBlockList[id].gameObject.GetComponentInChildren<BlockController>();
	}

	// A broken block is made anew from the stage data, back at child index id.
	void restore(Broken broken) {
		Destroy(broken.gameObject);
		GameObject block = BlockManager.Instance.CreateBlock(DataManager.Instance.loadStageBlocks(GameManager.Instance.CurrentStageNum)[broken.id]);
		block.transform.SetSiblingIndex(Mathf.Min(broken.id, BlockManager.Instance.transform.childCount - 1));
		block.GetComponentInChildren<BlockController>().id = broken.id;
		Stage.Instance().InitBlockList[broken.id].gameObject = block;
		// A coin that the break dropped and nobody collected goes with the break.
		foreach (CoinController coin in BlockManager.Instance.transform.parent.GetComponentsInChildren<CoinController>()) {
			if (coin.GetComponent<Collider>().enabled && (coin.transform.position - block.transform.position).magnitude < 1f) {
				Destroy(coin.gameObject);
			}
		}
	}
}
