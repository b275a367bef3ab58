using UnityEngine;

/// <summary>
/// One item on the equipment screen; a tap goes to CharacterSelectManager, and a selected item
/// blinks.
/// </summary>
public class CharacterSelectItem : MonoBehaviour {

	public int id;
	UISprite sprite;
	// Seconds between alpha toggles; 0 while not blinking.
	float blinkTime;
	float elapsed;

	public void firstSelected() {
		blink(CharacterSelectManager.Instance.BlinkTimeSelected);
	}

	public void unselect() {
		blink(0f);
	}

	public void secondSelected() {
		blink(CharacterSelectManager.Instance.BlinkTimeChosen);
	}

	void OnClick() {
		CharacterSelectManager.Instance.SelectItem(this);
	}

	void blink(float time) {
		blinkTime = time;
		elapsed = 0f;
		itemSprite().alpha = 1f;
	}

	void Update() {
		if (blinkTime <= 0f) return;
		elapsed += Time.deltaTime;
		if (elapsed >= blinkTime) {
			elapsed = 0f;
			itemSprite().alpha = itemSprite().alpha < 1f ? 1f : 0.3f;
		}
	}

	// Found lazily, since firstSelected can come before Start.
	UISprite itemSprite() {
		if (sprite == null) {
			sprite = transform.Find("Sprite").GetComponent<UISprite>();
		}
		return sprite;
	}
}
