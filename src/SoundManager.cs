/*
 * Keeps one persistent sound player that plays background music and effects, chosen by name or by
 * list index, from inspector-filled SoundData lists. Each play adds a fresh AudioSource component
 * to this object and records it in the music or effect list. Update destroys sources that have
 * stopped, so the lists hold only sources still playing or just stopped. Starting music first
 * stops the current track. Volume is the base volume plus the clip's correction, or zero when
 * sound is off, and the on/off flag is read from the game manager every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour {
	
	#region SINGLETON PATTERN

	private static SoundManager instance;
	public static SoundManager Instance { get { return instance; } }
	


	#endregion

	#region SOUND LIST

	public const string TITLE = "Title";
	public const string STAGESELECT = "StageSelect";
	public const string PLAY = "Play";

	public const string TAP = "TapButton";
	public const string TOUCHCOIN = "TouchCoin";
	public const string BREAKENEMY = "BreakEnemy";
	public const string BLOCKHIT = "BlockHit";
	public const string STAGECLEAR = "StageClear";
	public const string BACK = "Back";

	public const string STAGEMOVE = "StageMove";
	public const string STAGEDECIDE = "StageDecide";
	public const string SHOWTIPS = "ShowTips";
	public const string BREAKITEM = "BreakItem";
	public const string SHOWRESULT = "ShowResult";
	public const string BREAKPLANT = "BreakPlant";
	public const string USEITEM = "UseItem";
	public const string GETITEM = "GetItem";
	public const string TAP_SMALL = "TapButtonSmall";

	#endregion

	public bool IsDebugMode;

	private List<AudioSource> BGMSourceList = new List<AudioSource>();
	public List<SoundData> BGMDataList = new List<SoundData>();

	private List<AudioSource> SESourceList = new List<AudioSource>();
	public List<SoundData> SEDataList = new List<SoundData>();

	public float BGMVolume = 0.8f;
	public float SEVolume = 1.0f;

	public float BGMFadeTime = 0.5f;

	bool isSoundOn = true;
	
	// Use this for initialization
	void Start () {
		DontDestroyOnLoad(this);
		isSoundOn = GameManager.Instance.Sound;
		SwitchSound(isSoundOn);
	}

	/// <summary>
	/// A duplicate destroys its own game object, though its lists are still reset here; Start on
	/// the kept instance marks it to survive scene loads.
	/// </summary>
	void Awake () {
		if ( instance == null) {
			instance = this;
		}else{
			Destroy(gameObject);
		}
		BGMSourceList = new List<AudioSource>();
		SESourceList = new List<AudioSource>();
	}

	// Update is called once per frame
	void Update () {
		// Read every frame so later plays use the current setting; sources already playing keep
		// their volume unless SwitchSound runs.
		isSoundOn = GameManager.Instance.Sound;
		//終了した音源を破棄する
		for (int i = BGMSourceList.Count - 1; i >= 0; i--)
		{
			// The loop runs backward so RemoveAt does not shift entries still to be visited; music
			// stopped by a new track or a fade is cleared here too.
			if (!BGMSourceList[i].isPlaying)
			{
				Destroy(BGMSourceList[i]);
				BGMSourceList.RemoveAt(i);
			}
		}
		for (int i = SESourceList.Count - 1; i >= 0; i--)
		{
			if (!SESourceList[i].isPlaying)
			{
				Destroy(SESourceList[i]);
				SESourceList.RemoveAt(i);
			}
		}
	}
	
	//音番号を指定してBGM再生(音源側でLoop設定をしていなければ一度だけ鳴る)
	public void BGMPlay(int num, bool isLoopAll = false) { BGMPlay(BGMDataList[num].audioClip, isLoopAll, BGMDataList[num].volumeCorrect);	}
	
	//音名を指定してBGM再生(音源側でLoop設定をしていなければ一度だけ鳴る)
	public void BGMPlay(string name, bool isLoopAll = false)
	{
		SoundData soundData = null;
		for (int i = 0; i < BGMDataList.Count; i++)
		{
			if (BGMDataList[i].name == name)
			{
				soundData = BGMDataList[i];
				break;
			}
		}
		if (soundData != null){ BGMPlay(soundData.audioClip, isLoopAll, soundData.volumeCorrect); }
	}

	//指定された音源を再生
	private void BGMPlay(AudioClip aClip, bool isLoopAll = false, float volumeCorrect = 0)
	{
		//すでに用途されてるBGMを停止
		for (int i = BGMSourceList.Count - 1; i >= 0; i--) {
			BGMSourceList[i].Stop();
		}
			
		AudioSource aSource = gameObject.AddComponent<AudioSource>();
		aSource.clip = aClip;
		// Example: with sound on, BGMVolume 0.8 and a correction of -0.2 give 0.6; with sound off
		// the track still plays, silently.
		aSource.volume = isSoundOn ? BGMVolume + volumeCorrect : 0f;
		aSource.Play();

		if (isLoopAll) aSource.loop = true;

		BGMSourceList.Add(aSource);
	}

	//================================================================================
	//Loop系
	//================================================================================
	//音番号を指定してBGMをLoop(指定された番号で、Loopが完全な状態であること)
	public void BGMLoop(int num, bool isLoopAll = false) { BGMLoop(BGMDataList[num], isLoopAll); }
	
	//音名を指定してBGMをLoop(指定された名前で、Loopが完全な状態であること)
	public void BGMLoop(string name, bool isLoopAll = false)
	{
		SoundData soundData = null;
		for (int i = 0; i < BGMDataList.Count; i++)
		{
			if (BGMDataList[i].name == name)
			{
				soundData = BGMDataList[i];
				break;
			}
		}
		if (soundData != null) BGMLoop(soundData, isLoopAll);
	}

	//全体ループ指定時のみ再生
	private void BGMLoop(SoundData sd, bool isLoopAll = false)
	{
		// Plays only when isLoopAll is true; otherwise the call does nothing.
		if (isLoopAll) BGMPlay(sd.audioClip, isLoopAll, sd.volumeCorrect);
	}
	
	//================================================================================


	//BGM操作
	public void BGMStop()
	{
		for (int i = BGMSourceList.Count - 1; i >= 0; i--) {
			BGMSourceList[i].Stop();
			Destroy(BGMSourceList[i]);
			BGMSourceList.RemoveAt(i);
		}
	}
	/// <summary>
	/// Delegates to BGMFadeOut with the configured BGMFadeTime, and only when some music source is
	/// playing.
	/// </summary>
	public void BGMStopFadeOut() {
		for (int i = BGMSourceList.Count - 1; i >= 0; i--) {
			if(BGMSourceList[i].isPlaying){
				BGMFadeOut(BGMFadeTime);
			}
		}
	}
	public void BGMFadeOut(float time){
		for (int i = 0; i < BGMSourceList.Count; i++)
		{
			AudioSource aSource = BGMSourceList[i];
			if(aSource.isPlaying){
				StartCoroutine(fadeout(aSource,time));
			}
		}

	}

	/// <summary>
	/// Lowers the starting volume linearly over time seconds: with volume 0.8 and time 0.5, after
	/// 0.25 s it is 0.4. The null checks end the coroutine if the source was destroyed meanwhile,
	/// for example by BGMStop.
	/// </summary>
	IEnumerator fadeout(AudioSource aSource,float time){ 
		float volume = aSource.volume;
		float startTime = Time.time;
		float currentTime = Time.time;
		while (currentTime - startTime < time){
			if(aSource == null){ 
				yield break;
			}

			currentTime = Time.time;
			aSource.volume = (1-(currentTime - startTime)/time ) * volume;
			yield return null;
		}
		if(aSource == null){ 
			yield break;
		}
		
		aSource.volume = 0f;
		aSource.Stop();
		// The volume is restored after stopping so the source is not left at zero; Update then
		// destroys it because it no longer plays.
		aSource.volume = BGMVolume;
	}

	//SE再生
	public void SEPlay(int num) { SEPlay(SEDataList[num].audioClip, SEDataList[num].volumeCorrect);	}
	
	public void SEPlay(string name)
	{
		SoundData soundData = null;
		for (int i = 0; i < SEDataList.Count; i++) {
			if (SEDataList[i].name == name) {
				soundData = SEDataList[i];
				break;
			}
		}
		if (soundData != null){ 
			SEPlay(soundData.audioClip, soundData.volumeCorrect);
		}
	}

	private void SEPlay(AudioClip aClip, float volumeCorrect)
	{
		// A new component per effect lets effects overlap; Update removes each one once it stops.
		AudioSource aSource = gameObject.AddComponent<AudioSource>();
		aSource.clip = aClip;

		aSource.volume = isSoundOn ? SEVolume + volumeCorrect : 0f;

		aSource.Play();
		
		SESourceList.Add(aSource);
	}
	
	/// <summary>
	/// Stops effect sources without removing them; Update destroys them on the next frame because
	/// they no longer play.
	/// </summary>
	public void SEStop() {
		for (int i = 0; i < SESourceList.Count; i++)
		{
			SESourceList[i].Stop();
		}
	}

	/// <summary>
	/// Sets the base volumes to 0.8 and 1 when on and 0 when off, overwriting inspector values, and
	/// applies them to live sources without their per-clip corrections.
	/// </summary>
	public void SwitchSound(bool isOn){
		BGMVolume = isOn ? 0.8f:0f;
		SEVolume = isOn? 1f : 0f;

		for(int i=0; i <BGMSourceList.Count;i++){ 
			BGMSourceList[i].volume = BGMVolume;
		}
		for(int i=0; i <SESourceList.Count;i++){ 
			SESourceList[i].volume = SEVolume;
		}
	}

	void OnGUI()
	{
	}

	//サウンド情報
	[System.Serializable]
	public class SoundData
	{ 
		public int id;
		public string name;
		public AudioClip audioClip;
		public bool isLoop;
		public float loopStart;
		public float loopEnd;
		/// <summary>
		/// Added to the base volume when a clip starts; a negative value makes that clip quieter.
		/// </summary>
		public float volumeCorrect;
	}
}
