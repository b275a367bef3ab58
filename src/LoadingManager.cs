using UnityEngine;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class LoadingManager : MonoBehaviour {

	public UILabel loadNumLabel;
	
	public UILabel downloadPercentLabel;
	
	public UISprite loadingGauge;
	
	public UISpriteAnimation animationObj;

	public GameObject textSprite;
	float textStartPosY = -685;
	float textStopPosY = 1070;
	float textEndPosY = 1450;
	float textStep = 1.5f;
	float textStopDuration = 5.0f;
	bool isScrolling = true;

	private const string KEY_PROLOGUEPOS = "prologuePos";

	private int loadedFileNum = 0;
	int allFileNum = 1;

	float downloadPercent;
	bool completedLoading = false;

	public float afterLoadWaitTime = 0.2f;

	string currentFilename = string.Empty;

	#region SINGLETON PATTERN
		static LoadingManager instance = null;
		public static LoadingManager Instance { get { return instance; } }
		
		void Awake () {
			if (instance == null) {
				instance = this;
			}else{
				Destroy(gameObject);
			}
			animationObj.Pause();
		}
		
	#endregion
	
	// Use this for initialization
	void Start () {
		animationObj.Pause();
		ResourceLoader loader = ResourceLoader.shared();
		allFileNum = loader.assetNum();
		loader.downloadAllAssets(onLoaded);

		if(textSprite != null && 0 < textStep){
			Vector3 pos = textSprite.transform.localPosition;
			pos.y = PlayerPrefs.GetFloat (KEY_PROLOGUEPOS,textStartPosY);
			textSprite.transform.localPosition = pos;
		}
	}
	
	private void onLoaded(string fileName, string assetName, System.Object obj){
		
		if(obj == null){ 
		}
		if (currentFilename != fileName){
			loadedFileNum++;
			currentFilename = fileName;
		}

		downloadPercent = (float)loadedFileNum/(float)allFileNum;
	}
	
	void FixedUpdate () {

		if(0 <= allFileNum && textSprite != null && 0 < textStep && isScrolling){ 
			Vector3 pos = textSprite.transform.localPosition;
			if(pos.y < textStopPosY){ 
				pos.y += textStep;
			}else if(pos.y - textStep < textStopPosY){ 
				pos.y += textStep;
				isScrolling = false;
				Invoke("restartTextScrolling",textStopDuration);
			}else if(pos.y < textEndPosY){ 
				pos.y += textStep;
			}else{ 
				pos.y = textStartPosY;
			}
			textSprite.transform.localPosition = pos;
		}
	}

	void restartTextScrolling(){ 
		isScrolling = true;
	}

	
	// Update is called once per frame
	void Update () {
		if(animationObj.isPlaying == false){ 
			animationObj.Play();
		}
		if(allFileNum < 0) { 
			ResourceLoader loader = ResourceLoader.shared();
			allFileNum = loader.assetNum();
			loadingGauge.fillAmount = 0;
		}else{ 
			loadingGauge.fillAmount = downloadPercent;
			if (1<= downloadPercent && completedLoading==false) { 
				DataManager.Instance.loadJson();
				completedLoading = true;
				System.GC.Collect();
				Invoke("gotoTitleScene",afterLoadWaitTime);
			}
		}
	}

	void gotoTitleScene(){
		if(textSprite != null){
			Vector3 pos = textSprite.transform.localPosition;
			PlayerPrefs.SetFloat(KEY_PROLOGUEPOS,pos.y);
		}
		Application.LoadLevel("Title");
	}
}
