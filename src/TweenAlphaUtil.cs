using UnityEngine;
using System.Collections;

/// <summary>
/// Alpha fades run as coroutines that end when the tween has ended.
/// </summary>
public class TweenAlphaUtil {

	#region SINGLETON PATTERN
	static TweenAlphaUtil instance = new TweenAlphaUtil();
	public static TweenAlphaUtil Instance { get { return instance; } }
	#endregion

	public IEnumerator Hide(TweenAlpha tween, float duration, float delay) {
		return fade(tween, tween.value, 0f, duration, delay);
	}

	public IEnumerator Show(TweenAlpha tween, float duration, float delay) {
		return fade(tween, 0f, 1f, duration, delay);
	}

	/// <summary>
	/// Darken and Lighten fade the scene's full-screen "Cover"; without one they end at once.
	/// </summary>
	public IEnumerator Darken(float duration) {
		return fadeCover(1f, duration);
	}

	public IEnumerator Lighten(float duration) {
		return fadeCover(0f, duration);
	}

	IEnumerator fadeCover(float to, float duration) {
		GameObject cover = GameObject.Find("Cover");
		if (cover == null) {
			return wait(null);
		}
		TweenAlpha tween = cover.GetComponent<TweenAlpha>();
		return fade(tween, tween.value, to, duration, 0f);
	}

	// Starts the tween at once; the returned coroutine ends when the tween has ended.
	IEnumerator fade(TweenAlpha tween, float from, float to, float duration, float delay) {
		tween.from = from;
		tween.to = to;
		tween.duration = duration;
		tween.delay = delay;
		tween.ResetToBeginning();
		tween.enabled = true;
		return wait(tween);
	}

	IEnumerator wait(TweenAlpha tween) {
		while (tween != null && tween.enabled) {
			yield return null;
		}
	}
}
