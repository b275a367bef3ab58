/*
 * Drives the options panel. On start it slides the panel's anchor from the right to the center.
 * Each frame it mirrors the global sound flag in the switch sprite. Buttons can toggle sound, open
 * the terms or legal-notice prefabs, or leave by sliding back out and running the removal step.
 */
using UnityEngine;
using System.Collections;

public class OptionManager : MonoBehaviour {

	public UIPanel OptionPanel;

	public UISprite SoundSwitchSprite;

	public GameObject TermsObject;
	public GameObject SpecifyObject;
	
	/// <summary>
	/// Cleared on the first Android Escape press so a repeated key press cannot start the exit
	/// sequence twice; nothing sets it back.
	/// </summary>
	bool canBackScene = true;

	// Use this for initialization
	void Start () {
		StartCoroutine(TweenPositionUtil.Instance.MoveAnchorFromTo(OptionPanel.GetComponent<UIAnchor>(), 0.5f, "Right", "Center"));
	}
	
	// Update is called once per frame
	void Update () {
		if (GameManager.Instance.Sound) {
			SoundSwitchSprite.spriteName = "option_on";
		}else{
			SoundSwitchSprite.spriteName = "option_off";
		}
		
		if(Application.platform == RuntimePlatform.Android){ 
			if (Input.GetKeyDown(KeyCode.Escape) && canBackScene){
				canBackScene = false;
				GoToTitle();
			}
		}
	}

	public void switchSound(){
		GameManager.Instance.Sound = !GameManager.Instance.Sound;
		SoundManager.Instance.SEPlay(SoundManager.TAP);
	}

	public void showTerms(){
		SoundManager.Instance.SEPlay(SoundManager.TAP);

		if(TermsObject != null){ 
			GameObject terms = Instantiate(TermsObject);
			// The copy goes under the object found by the name Option_Panel and gets its local
			// scale reset to one, since reparenting keeps world scale and would otherwise change
			// it.
			terms.transform.parent = GameObject.Find("Option_Panel").transform;
			terms.transform.localScale = Vector3.one;
		}

	}

	public void showSpecify(){
		SoundManager.Instance.SEPlay(SoundManager.TAP);

		if(SpecifyObject != null){ 
			GameObject ins = Instantiate(SpecifyObject);
			ins.transform.parent = GameObject.Find("Option_Panel").transform;
			ins.transform.localScale = Vector3.one;
		}
	}

	public void GoToTitle(){
		StartCoroutine(gotoTitleCoroutine());
		SoundManager.Instance.SEPlay(SoundManager.BACK);
	}
	
	IEnumerator gotoTitleCoroutine(){ 
		// Waits for the slide back to the right to finish before the removal coroutine runs.
		yield return StartCoroutine(TweenPositionUtil.Instance.MoveAnchorFromTo(OptionPanel.GetComponent<UIAnchor>(),0.5f,"Center","Right"));
		yield return StartCoroutine(LoadLevelUtil.Instance.Remove());
		yield return null;
	}
}
