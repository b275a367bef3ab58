// Stand-in for NGUI (the UI kit): screen anchors, grids, scroll views and scroll bars.
using UnityEngine;

// Screen pixels map 1:1 to world units (origin bottom-left), so the anchor sets the world position.
public class UIAnchor : MonoBehaviour {
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }
	public Side side = Side.Center;
	public Vector2 relativeOffset;

	void Update() {
		float w = Screen.width, h = Screen.height;
		float x = side is Side.Left or Side.TopLeft or Side.BottomLeft ? 0 : side is Side.Right or Side.TopRight or Side.BottomRight ? w : w / 2;
		float y = side is Side.Bottom or Side.BottomLeft or Side.BottomRight ? 0 : side is Side.Top or Side.TopLeft or Side.TopRight ? h : h / 2;
		transform.position = new Vector3(x + relativeOffset.x * w, y + relativeOffset.y * h, transform.position.z);
	}
}

public class UIGrid : MonoBehaviour {
	public enum Arrangement { Horizontal, Vertical }
	public Arrangement arrangement;
	public bool repositionNow;
	public float cellWidth = 200, cellHeight = 200;
	public int maxPerLine;

	void Update() {
		if (!repositionNow) return;
		repositionNow = false;
		for (int i = 0, n = 0; i < transform.childCount; i++) {
			var t = transform.GetChild(i);
			if (!t.gameObject.activeSelf) continue;
			int line = maxPerLine > 0 ? n / maxPerLine : 0, pos = maxPerLine > 0 ? n % maxPerLine : n;
			n++;
			int col = arrangement == Arrangement.Horizontal ? pos : line, row = arrangement == Arrangement.Horizontal ? line : pos;
			t.localPosition = new Vector3(col * cellWidth, -row * cellHeight, t.localPosition.z);
		}
	}
}

public class UIScrollView : MonoBehaviour {
	public UIScrollBar verticalScrollBar;
	/// <summary>
	/// Only the vertical scroll bar's value is set back to 0 in this stub, and no content moves,
	/// whereas NGUI's UIScrollView.ResetPosition puts the panel's content back at its start and
	/// refreshes its scroll bars.
	/// </summary>
	public void ResetPosition() { if (verticalScrollBar != null) verticalScrollBar.value = 0; }
}

public class UIScrollBar : MonoBehaviour {
	public float value;
}
