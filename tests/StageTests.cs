using UnityEngine;
using Xunit;

/// <summary>Stage's rules on the real Play scene's board (6 x 6, y grows downward).</summary>
public class StageTests : GameTest {
	static BlockController B(int id) { return Stage.Instance().InitBlockList[id].gameObject.GetComponentInChildren<BlockController>(); }

	[Theory]
	[InlineData(1, 0, "Right", 2)] // neighbour
	[InlineData(2, 0, "Right", 0)] // neighbour next to it
	[InlineData(1, 1, "Up", 1)] // neighbour above
	[InlineData(1, 1, "Down", 2)] // neighbour below a block two long
	[InlineData(1, 2, "Left", 0)] // board's left edge
	[InlineData(1, 3, "Right", 3)] // right edge for a block three long
	[InlineData(2, 1, "Up", 0)] // top edge
	[InlineData(2, 1, "Down", 4)] // bottom edge for a block two long
	[InlineData(2, 1, "Right", 3)] // enemy
	[InlineData(3, 1, "Down", 2)] // treasure
	public void EdgeStopsAtNeighboursEnemiesTreasuresAndTheBoard(int stage, int id, string direction, int expected) {
		Do("play " + stage);
		Assert.Equal(expected, Stage.Instance().edge(B(id), direction));
	}

	[Fact]
	public void OnlyTheEnemyThatStopsABlockOnItsAxisIsMarked() {
		Do("play 2");
		BlockController unit = B(0), block = B(1), enemy = B(2);
		Stage stage = Stage.Instance();
		stage.judgeEnemyNeighbor(unit); // a block stands between
		Assert.False(enemy.canBrokenByBlock);
		block.gridPosition = new Vector2Int(3, 1); // the enemy beside a vertical block
		stage.judgeEnemyNeighbor(block);
		Assert.False(enemy.canBrokenByBlock);
		block.gridPosition = new Vector2Int(4, 0); // the enemy below it
		stage.judgeEnemyNeighbor(block);
		Assert.True(enemy.canBrokenByBlock);
		stage.nobreakableEnemy();
		Assert.False(enemy.canBrokenByBlock);
		block.gridPosition = new Vector2Int(0, 0); // the unit's row is free up to the enemy
		stage.judgeEnemyNeighbor(unit);
		Assert.True(enemy.canBrokenByBlock);
		enemy.transform.parent.gameObject.SetActive(false); // off the board: no wall
		Assert.Equal(5, stage.edge(unit, "Right"));
	}

	[Fact]
	public void StopwatchShowsMinutesAndSeconds() {
		Do("play 1");
		Host.Wait(2);
		Assert.Equal("00:02", PlayManager.Instance.showStopwatchString());
		Player.Frame(60); // a minute in one frame
		Assert.Equal("01:02", PlayManager.Instance.showStopwatchString());
	}
}
