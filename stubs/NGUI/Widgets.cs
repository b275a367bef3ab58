// Stand-in for NGUI (the UI kit): widgets, sprites, labels, panels, atlases and sprite animation.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour {
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public Pivot pivot;
	public int width = 100, height = 100, depth;
	public Color color = Color.white;
	public float alpha { get => color.a; set => color.a = value; }
	public Vector2 localSize => new Vector2(width, height);
}

public class UISprite : UIWidget {
	public string spriteName;
	public UIAtlas atlas;
	public float fillAmount = 1;
	public UISpriteData GetAtlasSprite() => atlas != null ? atlas.GetSprite(spriteName) : null;
}

public class UILabel : UIWidget {
	public string text;
}

public class UIPanel : MonoBehaviour {
	public float alpha = 1;
	public int depth;
}

public class UISpriteData {
	public string name;
	public int width, height;
}

// The art is blank: every name resolves, unknown ones to a new 138 x 138 placeholder.
public class UIAtlas : MonoBehaviour {
	public List<UISpriteData> spriteList = new List<UISpriteData>();
	public UISpriteData GetSprite(string name) {
		var d = spriteList.Find(s => s.name == name);
		// In NGUI, UIAtlas.GetSprite gives null for a name the atlas lacks. This stub instead adds
		// a 138 x 138 entry to spriteList, so the name is found from then on, including by
		// UISpriteAnimation.
		if (d == null) spriteList.Add(d = new UISpriteData { name = name, width = 138, height = 138 });
		return d;
	}
}

// Loops the UISprite on the same object through its atlas's sprites named namePrefix* (sorted).
public class UISpriteAnimation : MonoBehaviour {
	public string namePrefix = "";
	public int framesPerSecond = 30;
	bool active = true;
	float elapsed;
	public bool isPlaying => enabled && active;
	public void Play() { active = true; enabled = true; }
	public void Pause() { active = false; }

	void Update() {
		var sprite = GetComponent<UISprite>();
		if (!active || framesPerSecond <= 0 || sprite == null || sprite.atlas == null) return;
		var names = new List<string>();
		foreach (var d in sprite.atlas.spriteList)
			if (d.name != null && d.name.StartsWith(namePrefix ?? "", StringComparison.Ordinal)) names.Add(d.name);
		if (names.Count == 0) return;
		names.Sort(StringComparer.Ordinal);
		elapsed += Time.unscaledDeltaTime;
		float rate = 1f / framesPerSecond;
		int steps = (int)(elapsed / rate);
		if (steps == 0) return;
		elapsed -= steps * rate;
		int i = names.IndexOf(sprite.spriteName);
		sprite.spriteName = names[(i + steps) % names.Count];
	}
}
