/*
 * Runs a tappable coin pickup: a click turns off its collider so the coin counts once, plays a
 * sound, credits Coins to the play manager and starts the animation. The animation shows a "+N"
 * label, then lifts and spins the coin sprite. After that it fades the coin and destroys the whole
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoinController : MonoBehaviour {

	public int Coins;
	public UISprite CoinSprite;
	public UILabel AddCoinLabel;
	public Color AddCoinLabelColor;
	public float Duration = 1f;

	public void RegisterCoins(int coins) {
		Coins = coins;
	}

	void OnClick() {
		StartCoroutine(getAnimation());
		GetComponent<Collider>().enabled = false;
		SoundManager.Instance.SEPlay("TouchCoin");
		PlayManager.Instance.addGetCoins(Coins);
	}

	IEnumerator getAnimation() {
		
		// 추가되는 코인 표시 BottomRight에 "+ 88"   (애니는 조금 나중에 실행) 애니등장: Fade In & Move Up (한번에)
		AddCoinLabel.text = "+" + Coins;
		AddCoinLabel.color = AddCoinLabelColor;
		AddCoinLabel.enabled = true;
		TweenAlpha taStr = AddCoinLabel.GetComponent<TweenAlpha>();
		StartCoroutine(TweenAlphaUtil.Instance.Hide(taStr, 0.5f,1f));
		TweenPosition tpStr = AddCoinLabel.GetComponent<TweenPosition>();
		tpStr.enabled = true;
		
		// 코인은 회전 & 올라가면서 동시에 사라짐
		TweenPosition tp = CoinSprite.GetComponent<TweenPosition>();
		tp.from = CoinSprite.transform.localPosition;
		tp.to = tp.from + new Vector3(0, 90f, 0);
		tp.duration = Duration;
		tp.enabled = true;
		
		TweenRotation tr = CoinSprite.GetComponent<TweenRotation>();
		tr.from = Vector3.zero;
		tr.to = new Vector3(0,180,0);
		tr.duration = 0.2f;
		tr.enabled = true;

		while (tp.enabled) yield return null;

		TweenAlpha ta = CoinSprite.GetComponent<TweenAlpha>();
		StartCoroutine(TweenAlphaUtil.Instance.Hide(ta, 0.2f, 0));
		while (ta.enabled) yield return null;
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Plays one sound per coin, spaced duration seconds apart; Coins 3 and duration 0.1 give
	/// sounds at about 0, 0.1 and 0.2 s.
	/// </summary>
	IEnumerator playSoundOfCoin(float duration) {
		float startTime = Time.time;
		float currentTime = Time.time;
		for (int i = 0; i < Coins; i++) {
			SoundManager.Instance.SEPlay("TouchCoin");

			while (currentTime - startTime < duration) {
				currentTime = Time.time;
				yield return null;
			}
			startTime = Time.time;
			currentTime = Time.time;
		}
	}
}
