using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The board as a grid: the blocks by id, how far a block can slide, and which enemies a block can
/// break. Grid y grows downward, so "Up" is the smaller y.
/// </summary>
public class Stage {

	#region SINGLETON PATTERN
	static Stage instance = new Stage();
	public static Stage Instance() {
		return instance;
	}
	#endregion

	public class InitBlock {
		public GameObject gameObject;

		public InitBlock(GameObject gameObject) {
			this.gameObject = gameObject;
		}
	}

	/// <summary>
	/// Index = block id = child index under BlockManager; an entry whose object is gone or
	/// inactive is off the board.
	/// </summary>
	public List<InitBlock> InitBlockList = new List<InitBlock>();

	/// <summary>
	/// The farthest cell the block's origin can slide to that way: x for "Left"/"Right", y for
	/// "Up"/"Down".
	/// </summary>
	public int edge(BlockController bc, string direction) {
		Vector2Int size = bc.gridSize;
		int dx = direction == "Left" ? -1 : direction == "Right" ? 1 : 0;
		int dy = direction == "Up" ? -1 : direction == "Down" ? 1 : 0;
		int x = bc.gridPosition.x, y = bc.gridPosition.y;
		while (x + dx >= 0 && y + dy >= 0 && x + dx + size.x <= BlockManager.Instance.Raw && y + dy + size.y <= BlockManager.Instance.Column
			&& occupants(bc, x + dx, y + dy, size.x, size.y).Count == 0) {
			x += dx;
			y += dy;
		}
		return dx != 0 ? x : y;
	}

	/// <summary>
	/// Along bc's axis, an enemy that stops it either way is marked breakable by block.
	/// </summary>
	public void judgeEnemyNeighbor(BlockController bc) {
		Vector2Int position = bc.gridPosition, size = bc.gridSize;
		List<BlockController> stoppers;
		if (bc.isVertical) {
			stoppers = occupants(bc, position.x, edge(bc, "Up") - 1, size.x, 1);
			stoppers.AddRange(occupants(bc, position.x, edge(bc, "Down") + size.y, size.x, 1));
		} else {
			stoppers = occupants(bc, edge(bc, "Left") - 1, position.y, 1, size.y);
			stoppers.AddRange(occupants(bc, edge(bc, "Right") + size.x, position.y, 1, size.y));
		}
		foreach (BlockController stopper in stoppers) {
			if (stopper.isEnemy) {
				stopper.setBrokenbyBlock(true);
			}
		}
	}

	public void nobreakableEnemy() {
		foreach (BlockController block in presentBlocks()) {
			if (block.isEnemy) {
				block.setBrokenbyBlock(false);
			}
		}
	}

	// The blocks other than bc that cover any cell of the w x h rectangle at (x, y).
	List<BlockController> occupants(BlockController bc, int x, int y, int w, int h) {
		List<BlockController> list = new List<BlockController>();
		foreach (BlockController block in presentBlocks()) {
			Vector2Int position = block.gridPosition, size = block.gridSize;
			if (block != bc && position.x < x + w && x < position.x + size.x && position.y < y + h && y < position.y + size.y) {
				list.Add(block);
			}
		}
		return list;
	}

	List<BlockController> presentBlocks() {
		List<BlockController> list = new List<BlockController>();
		foreach (InitBlock block in InitBlockList) {
			if (block.gameObject != null && block.gameObject.activeSelf) {
				list.Add(block.gameObject.GetComponentInChildren<BlockController>());
			}
		}
		return list;
	}
}
