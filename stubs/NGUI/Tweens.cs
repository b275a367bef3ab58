// Stand-in for NGUI (the UI kit): tweens of alpha, colour, position, rotation and scale.
using UnityEngine;

// Plays once from `from` to `to`, then disables itself; enabled again after finishing, it starts over.
public abstract class UITweener : MonoBehaviour {
	/// <summary>
	/// This stub has just four easing methods, and every tween plays once. NGUI's UITweener also
	/// offers BounceIn and BounceOut, Loop and PingPong styles, and onFinished callbacks, none of
	/// which this stub has.
	/// </summary>
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public Method method;
	public float duration = 1, delay;
	public bool ignoreTimeScale = true;
	float elapsed;
	bool finished;
	public float tweenFactor { get; private set; }

	public void ResetToBeginning() { elapsed = 0; finished = false; tweenFactor = 0; Sample(0); }

	void Update() {
		if (finished) ResetToBeginning();
		elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (elapsed < delay) return;
		tweenFactor = duration > 0 ? Mathf.Clamp01((elapsed - delay) / duration) : 1;
		float f = tweenFactor;
		if (f >= 1) { Sample(1); finished = true; enabled = false; return; }
		Sample(method switch {
			Method.EaseIn => 1 - Mathf.Sin(Mathf.PI / 2 * (1 - f)),
			Method.EaseOut => Mathf.Sin(Mathf.PI / 2 * f),
			Method.EaseInOut => f - Mathf.Sin(2 * Mathf.PI * f) / (2 * Mathf.PI),
			_ => f });
	}

	// Applies the eased factor f (exactly 1 at the end: the end value).
	protected abstract void Sample(float f);
}

public class TweenAlpha : UITweener {
	public float from = 1, to = 1;
	float stored = 1;
	public float value {
		get { var w = GetComponent<UIWidget>(); if (w != null) return w.alpha; var p = GetComponent<UIPanel>(); return p != null ? p.alpha : stored; }
		set { var w = GetComponent<UIWidget>(); if (w != null) { w.alpha = value; return; } var p = GetComponent<UIPanel>(); if (p != null) p.alpha = value; else stored = value; }
	}
	protected override void Sample(float f) => value = f >= 1 ? to : Mathf.Lerp(from, to, f);
}

public class TweenColor : UITweener {
	public Color from = Color.white, to = Color.white;
	Color stored = Color.white;
	public Color value {
		get { var w = GetComponent<UIWidget>(); return w != null ? w.color : stored; }
		set { var w = GetComponent<UIWidget>(); if (w != null) w.color = value; else stored = value; }
	}
	protected override void Sample(float f) => value = f >= 1 ? to : Color.Lerp(from, to, f);
}

public class TweenPosition : UITweener {
	public Vector3 from, to;
	public Vector3 value { get => transform.localPosition; set => transform.localPosition = value; }
	protected override void Sample(float f) => value = f >= 1 ? to : Vector3.Lerp(from, to, f);
}

public class TweenRotation : UITweener {
	public Vector3 from, to;
	public Quaternion value { get => transform.localRotation; set => transform.localRotation = value; }
	protected override void Sample(float f) => value = Quaternion.Euler(f >= 1 ? to : Vector3.Lerp(from, to, f));
}

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one, to = Vector3.one;
	public Vector3 value { get => transform.localScale; set => transform.localScale = value; }
	protected override void Sample(float f) => value = f >= 1 ? to : Vector3.Lerp(from, to, f);
}
