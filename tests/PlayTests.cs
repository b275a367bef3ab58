/*
 * Plays stages through Host commands and checks the board: dragging, snapping, undo, breaking
 * blocks, the hint, clearing a stage and each quest type. Commands name cells as column and row.
 * Host.Wait advances game time so moves and animations finish before the asserts. Blocks are read
 * by their index in InitBlockList, so a broken block shows as a destroyed object at its index.
 */
using UnityEngine;
using Xunit;

public class PlayTests : GameTest {
	/// <summary>
	/// Unity's == null reports a destroyed object, so B returns null for a broken block instead of
	/// throwing.
	/// </summary>
	static BlockController B(int id) { GameObject go = Stage.Instance().InitBlockList[id].gameObject; return go == null ? null : go.GetComponentInChildren<BlockController>(); }
	static string At(int id) { Vector2Int p = B(id).gridPosition; return p.x + "," + p.y; }
	static int Moves => PlayManager.Instance.showMovesCount();
	static bool Quest => QuestManager.Instance.isClearedNow();
	static CoinController Coin => Object.FindObjectOfType<CoinController>();
	static bool Gone(int id) => Stage.Instance().InitBlockList[id].gameObject == null;

	[Fact]
	public void DragSnapsStopsAtNeighbourCountsAndUndoes() {
		Do("play 1");
		// A 130-pixel drag moves one cell. After snapping, column 1 of row 2 sits at (100, −200),
		// so a cell is 100 units and y goes down.
		Host.drag(Host.cell("0", "2"), Host.cell("0", "2") + new Vector2(130, 0));
		Host.Wait(0.5f);
		Assert.Equal(new Vector3(100, -200), B(0).transform.parent.localPosition);
		// The drag toward column 5 stops at column 2 beside a neighbour, and it counts as a second
		// move.
		Do("drag 1 2 5 2");
		Assert.Equal(new Vector3(200, -200), B(0).transform.parent.localPosition);
		Assert.Equal(2, Moves);
		// A drag that ends where it began is not a move.
		Do("drag 2 2 2 2");
		Assert.Equal(2, Moves);
		// Each undo takes back one move. The third undo, with nothing left to undo, changes
		// nothing.
		Do("undo");
		Assert.Equal(("1,2", 1), (At(0), Moves));
		Do("undo");
		Do("undo");
		Assert.Equal(("0,2", 0), (At(0), Moves));
		Application.platform = RuntimePlatform.LinuxEditor; // a desktop: the mouse drags
		Do("drag 0 2 5 2");
		Assert.Equal(("2,2", 1), (At(0), Moves));
	}

	[Fact]
	public void WeaponBreaksEnemyHeadOnItsCoinIsCreditedAndTheGoalReached() {
		// With weapon 0, block 1 is moved out of row 2. The unit then breaks the enemy at 4,2 and
		// stops at 3,2, and the dropped coin can be tapped. Its 5 coins reach both totals, and
		// going on to column 5 clears stage 2.
		GameManager.Instance.SetEquipID(0);
		Do("play 2");
		Do("drag 1 1 1 3");
		Do("drag 0 2 5 2");
		Host.Wait(1);
		Assert.Equal("3,2", At(0));
		Assert.True(Gone(2));
		Assert.True(Coin.GetComponent<Collider>().enabled);
		Do("tap 4 2");
		Host.Wait(1.5f);
		Assert.Equal((5, 5), (GameManager.Instance.Coin, PlayManager.Instance.showGetCoins()));
		Assert.Null(Coin);
		Do("drag 3 2 5 2");
		Assert.Equal(2, GameManager.Instance.ClearStageNum);
	}

	[Fact]
	public void ShieldCannotBreakEnemyAndUndoBringsABrokenEnemyBack() {
		// Shield 1 stops the unit at 3,2 against the unbroken enemy and drops no coin.
		GameManager.Instance.SetEquipID(1);
		Do("play 2");
		Do("drag 1 1 1 3");
		Do("drag 0 2 5 2");
		Host.Wait(1);
		Assert.Equal(("3,2", "4,2"), (At(0), At(2)));
		Assert.Null(Coin);
		// The shield move is undone and the weapon breaks the enemy. Undoing that break makes the
		// enemy active at 4,2 again, puts the unit back at 0,2, and leaves only the block's move
		// counted.
		Do("undo");
		GameManager.Instance.SetEquipID(0);
		Do("drag 0 2 5 2");
		Host.Wait(1);
		Assert.True(Gone(2));
		Do("undo");
		Assert.True(Stage.Instance().InitBlockList[2].gameObject.activeSelf);
		Assert.Equal(("0,2", "4,2", 1), (At(0), At(2), Moves));
		// The enemy is back, so the coin it dropped must not stay to be collected again.
		Assert.Null(Coin);
	}

	[Theory]
	[InlineData(5, true)] // the plant's own weakness: it breaks and the item icon lights
	[InlineData(0, false)] // a weapon, but not its weakness
	public void PlantBreaksOnlyToItsWeakItem(int equip, bool breaks) {
		GameManager.Instance.SetEquipID(equip);
		Do("play 3");
		Do("drag 0 5 5 5");
		Host.Wait(1);
		// The item icon's alpha is 1 when it lights and 0.5 otherwise.
		Assert.Equal((breaks, breaks ? 1f : 0.5f), (Gone(4), PlayManager.Instance.ItemIcon.alpha));
	}

	[Fact]
	public void TreasureBreaksOnAHeadOnHit() {
		Do("play 3");
		// The treasure is found by its ITEMBLOCK name, not by a fixed index.
		int treasure = Stage.Instance().InitBlockList.FindIndex(b => b.gameObject.name == BlockManager.ITEMBLOCK);
		Do("drag 2 1 2 5");
		Host.Wait(1);
		// Block 1, dragged down from row 1, stops at row 2 against the treasure, and the hit
		// breaks it.
		Assert.Equal("2,2", At(1));
		Assert.True(Gone(treasure));
	}

	[Fact]
	public void MagicBreaksATappedBlockOnce() {
		Do("play 1");
		// A tap in break mode on 3,1 breaks block 1, marks magic as used and leaves the mode. The
		// next tap on 2,0 breaks nothing, and block 2 still drags to 4,0 as one move.
		Do("magic");
		Assert.True(BlockManager.Instance.isBreakBlockMode);
		Do("tap 3 1");
		Host.Wait(1);
		Assert.True(Gone(1));
		Assert.True(PlayManager.Instance.usedBreakBlock);
		Assert.False(BlockManager.Instance.isBreakBlockMode);
		Do("tap 2 0");
		Do("drag 2 0 4 0");
		Assert.Equal(("4,0", 1), (At(2), Moves));
	}

	[Fact]
	public void HintShowsAStepLocksButtonsAndMovesOnWhenItIsDone() {
		Do("play 1");
		// The hint's second child is placed at the step's target, 4,0 at (400, 0). The hint
		// buttons stay disabled and magic is refused. Doing the step moves the hint to the next
		// one, at (300, 0).
		Do("hint");
		Transform hint = HintManager.Instance.transform;
		Assert.Equal(3, hint.childCount);
		Assert.Equal(new Vector3(400, 0), hint.GetChild(1).localPosition);
		Assert.All(HintManager.Instance.NoUseButtonsWithHint, c => Assert.False(c.enabled));
		Assert.EndsWith("can't be tapped now", Do("magic"));
		Do("drag 2 0 4 0");
		Assert.Equal(3, hint.childCount);
		Assert.Equal(new Vector3(300, 0), hint.GetChild(1).localPosition);
		Assert.True(PlayManager.Instance.usedHint);
	}

	[Fact]
	public void ClearSavesProgressShowsResultAndGrantsTheBonusOnce() {
		// The same three-move solution runs twice. The first clear grants the bonus's 10 coins.
		// The second shows 0 earned while the total stays 10.
		for (int run = 0; run < 2; run++) {
			Do("play 1");
			Do("drag 2 0 4 0");
			Do("drag 3 1 3 0");
			Do("drag 0 2 5 2");
			Host.Wait(5);
			Assert.Equal((1, 1, true), (GameManager.Instance.ClearStageNum, GameManager.Instance.LastPlayStage, DataManager.Instance.isBonusGot(1)));
			ResultManager result = ResultManager.Instance;
			// The clear time must be under ten seconds, shown as mm:ss.
			Assert.Matches("^00:0[0-9]$", result.ClearTimeObject.ValueLabel.text);
			Assert.Equal(("3", run == 0 ? "10" : "0"), (result.TurnsObject.ValueLabel.text, result.CoinsObject.ValueLabel.text));
			Assert.Equal(10, GameManager.Instance.Coin);
			// After the tap closes the result and the program restarts, stage 1 stays cleared, the
			// current stage is 2, and coins and the bonus flag were saved.
			Do("tap");
			Host.Wait(1);
			Assert.Null(GameObject.Find("/Result"));
			Start();
			Assert.Equal((1, 2, 10, true), (GameManager.Instance.ClearStageNum, GameManager.Instance.CurrentStageNum, GameManager.Instance.Coin, DataManager.Instance.isBonusGot(1)));
		}
	}

	[Theory]
	[InlineData(1, 0, 0, "magic", "TT")]
	[InlineData(1, 1, 1, "drag 2 0 4 0;drag 3 1 3 0", "TTF")]
	[InlineData(1, 2, 2, "wait 2", "TF")]
	[InlineData(1, 3, 0, "hint", "TF")]
	[InlineData(1, 4, 0, "magic", "FT")]
	[InlineData(2, 5, 0, "drag 1 1 1 3;drag 0 2 5 2", "TTF")]
	[InlineData(2, 6, 0, "drag 1 1 1 3;drag 0 2 5 2", "FFT")]
	[InlineData(3, 7, 0, "drag 2 1 2 5", "TF")]
	[InlineData(1, 8, 1, "equip;item 1", "FFT")]
	[InlineData(1, 9, 0, "magic", "FF")]
	public void QuestConditions(int stage, int type, int value, string steps, string met) {
		// The loaded quest is overwritten for this run and restored before the assert, so a
		// mismatch still leaves the shared data as it was loaded.
		DataManager.QuestData quest = DataManager.Instance.loadQuestData(stage);
		(int, int) shipped = (quest.type, quest.value);
		(quest.type, quest.value) = (type, value);
		GameManager.Instance.SetEquipID(0);
		Do("play " + stage);
		// met has one letter for the state at the start and one after each step, T when the quest
		// is met. For example, type 1 with value 1 reads TTF: it holds after one move and fails
		// after the second.
		string seen = Quest ? "T" : "F";
		foreach (string step in steps.Split(';')) {
			Do(step);
			Host.Wait(1);
			seen += Quest ? "T" : "F";
		}
		(quest.type, quest.value) = shipped;
		Assert.Equal(met, seen);
	}
}
