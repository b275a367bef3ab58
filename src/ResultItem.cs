using UnityEngine;
using System.Collections;

/// <summary>
/// One row of the result screen; it starts hidden and is filled by ResultManager through
/// SendMessage("Init", value).
/// </summary>
public class ResultItem : MonoBehaviour {

	public UILabel ValueLabel;

	public void Init(string value) {
		ValueLabel.text = value;
	}

	public void Init(int value) {
		ValueLabel.text = value.ToString();
	}

	public IEnumerator showAnimation() {
		return TweenAlphaUtil.Instance.Show(GetComponent<TweenAlpha>(), 0.3f, 0f);
	}
}
