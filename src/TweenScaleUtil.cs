using UnityEngine;
using System.Collections;

/// <summary>
/// Uniform scale tweens run as coroutines that end when the tween has ended.
/// </summary>
public class TweenScaleUtil {

	#region SINGLETON PATTERN
	static TweenScaleUtil instance = new TweenScaleUtil();
	public static TweenScaleUtil Instance { get { return instance; } }
	#endregion

	public IEnumerator Change(TweenScale tween, float duration, float fromScale, float toScale, float delay) {
		tween.from = Vector3.one * fromScale;
		tween.to = Vector3.one * toScale;
		tween.duration = duration;
		tween.delay = delay;
		tween.ResetToBeginning();
		tween.enabled = true;
		while (tween.enabled) {
			yield return null;
		}
	}
}
