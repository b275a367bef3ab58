using UnityEngine;
using System.Collections;

/// <summary>
/// Slides UIAnchors by their relativeOffset, in screen sizes; coroutines that end when the move has
/// ended.
/// </summary>
public class TweenPositionUtil {

	#region SINGLETON PATTERN
	static TweenPositionUtil instance = new TweenPositionUtil();
	public static TweenPositionUtil Instance { get { return instance; } }
	#endregion

	public IEnumerator MoveAnchorFromTo(UIAnchor anchor, float duration, string fromSide, string toSide) {
		return move(anchor, duration, offset(fromSide), offset(toSide));
	}

	public IEnumerator MoveAnchorVector(UIAnchor anchor, float duration, Vector2 vector) {
		return move(anchor, duration, anchor.relativeOffset, anchor.relativeOffset + vector);
	}

	IEnumerator move(UIAnchor anchor, float duration, Vector2 from, Vector2 to) {
		for (float time = 0f; time < duration; time += Time.deltaTime) {
			anchor.relativeOffset = Vector2.Lerp(from, to, time / duration);
			yield return null;
		}
		anchor.relativeOffset = to;
	}

	/// <summary>
	/// One screen away towards the named UIAnchor side, e.g. "Right" gives (1, 0), "TopLeft" (-1, 1) and
	/// "Center" (0, 0).
	/// </summary>
	Vector2 offset(string side) {
		return new Vector2(side.Contains("Left") ? -1 : side.Contains("Right") ? 1 : 0, side.Contains("Bottom") ? -1 : side.Contains("Top") ? 1 : 0);
	}
}
