/*
 * Tints a block's listed sprites between a mid-grey base and a brighter grey when the block is
 * tapped and untapped, by restarting one TweenColor per sprite. Start removes this component from
 * enemy and treasure blocks, so only the other blocks light up.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockLight : MonoBehaviour {

	public List< UISprite > Sprites;

	Color spriteColor;
	Color lightenColor;
	public float LightPower;

	public float Duration;
	BlockController bc;

	void Start() {
		bc = GetComponent< BlockController >();
		if (bc.isEnemy || bc.isTreasure) Destroy(this);
		spriteColor = new Color(0.5f, 0.5f, 0.5f);
		// Each channel is raised by LightPower; for example, 0.2 takes 0.5 to 0.7.
		lightenColor = spriteColor + new Color(LightPower, LightPower, LightPower);
	}
	
	public void Tapped() {
		for (int i = 0; i < Sprites.Count; i++) {
			colorTween(Sprites[i], spriteColor , lightenColor, Duration);
		}
	}

	public void Untapped() {
		for (int i = 0; i < Sprites.Count; i++) {
			colorTween(Sprites[i], lightenColor , spriteColor, Duration);
		}
	}

	void colorTween(UISprite sprite, Color from, Color to, float duration) {
		TweenColor tc;
		if (sprite.GetComponent<TweenColor>() == null) {
			tc = sprite.gameObject.AddComponent<TweenColor>();
		} else tc = sprite.gameObject.GetComponent< TweenColor >();

		tc.from = from;
		tc.to = to;
		tc.duration = duration;
		tc.ResetToBeginning();
		tc.enabled = true;
	}
}
