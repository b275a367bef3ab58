using UnityEngine;
using System.Collections;

/// <summary>
/// Colour tweens run as coroutines that end when the tween has ended.
/// </summary>
public class TweenColorUtil {

	#region SINGLETON PATTERN
	static TweenColorUtil instance = new TweenColorUtil();
	public static TweenColorUtil Instance { get { return instance; } }
	#endregion

	public IEnumerator Change(TweenColor tween, float duration, Color from, Color to) {
		tween.from = from;
		tween.to = to;
		tween.duration = duration;
		tween.ResetToBeginning();
		tween.enabled = true;
		while (tween.enabled) {
			yield return null;
		}
	}
}
