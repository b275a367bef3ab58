/*
 * Central singleton that survives scene loads and stores player progress. Coins, the cleared stage
 * count, the ad flag, item and bonus flags and the equipped item go through FileManager's
 * encrypted files and are re-read on every get, while sound, theme, last stage and the first-open
 * flag use PlayerPrefs. Awake sets the current stage from the save, and Start caches the coin
 * count and makes sure a ResourceLoader exists. AddCoin, AddCoinByStore and MinusCoin write the
 * new total at once.
 */
using UnityEngine;
public class GameManager : MonoBehaviour
{
	
	/// <summary>
	/// Keys for PlayerPrefs entries or, for the encrypted values, the plain names passed to
	/// FileManager.
	/// </summary>
	public const string USERID = "UserID";
	public const string COIN = "Coin";
	public const string CLEARSTAGENUM = "ClearStageNum";
	public const string LASTPLAYSTAGE = "LastPlayStage";
	public const string THEME = "Theme";
	public const string SOUND = "Sound";
	public const string PLAYTIMES = "PlayTimes";
	public const string SELECTSTAGEOPENFIRST = "SelectStageOpenFirst";
	public const string SHOWADS = "Ad";
	public const string GETITEM = "GetItem";
	public const string EQUIPID = "Equip";
	public const string BONUSDATA = "BonusData";

	
	public const int COINMAX = 9999;
	public const int COINMIN = 0;

	private static GameManager instance = null;
	public static GameManager Instance {
		get {
			return instance;
		}
	}
	/// <summary>
	/// Cache of the last coin total read or written; AddCoin, MinusCoin and ShowCoin use it without
	/// reading the file.
	/// </summary>
	private int coin { get; set; }
	public int Coin {
		get {
			// Reads the file on every access; a missing or unparsable file, or a value outside 0
			// to 9999, yields 0 and also resets the cache.
			string data = FileManager.Instance.LoadFileDecrypt(COIN);
			try{
				coin = int.Parse(data);
			}catch{
				coin = 0;
			}
			if (coin < COINMIN || coin > COINMAX)
			{
				coin = 0;
			}
			return coin;
		}	
		private set {
			coin = value;
			FileManager.Instance.SaveFileEncrypt(COIN,coin.ToString());
		}
	}

	public string BundleVersion {
		get {
			return Application.version;
		}
	}

	public int LastPlayStage {
		get {
			return PlayerPrefs.GetInt(LASTPLAYSTAGE,1);
		}
		set {
			PlayerPrefs.SetInt(LASTPLAYSTAGE,value);
		}
	}

	public int ClearStageNum {
		get {
			string fileData = FileManager.Instance.LoadFileDecrypt(CLEARSTAGENUM);
			int num;
			try{
				num = int.Parse(fileData);
			}catch{
				num = 0;
			}
			return num;
		}
		set {
			FileManager.Instance.SaveFileEncrypt(CLEARSTAGENUM,value.ToString());
		}
	}

	public bool IsSelectStageOpenFirst {
		get {
			return (PlayerPrefs.GetInt(SELECTSTAGEOPENFIRST,1) == 1);
		}
		set {
			PlayerPrefs.SetInt(SELECTSTAGEOPENFIRST,value ? 1:0);
		}
	}

	public bool Sound {
		get {
			return PlayerPrefs.GetInt(SOUND,1) == 1;
		}
		set {
			if(value){
				PlayerPrefs.SetInt(SOUND,1);
				SoundManager.Instance.SwitchSound(true);
			}
			else {
				PlayerPrefs.SetInt(SOUND,0);
				SoundManager.Instance.SwitchSound(false);
			}
		}
	}

	public string Theme {
		get {
			return PlayerPrefs.GetString(THEME,"Default Theme");
		}
		set {
		}
	}

	public bool IsShowAds {
		get {
			bool isShowAd;
			string fileData = FileManager.Instance.LoadFileDecrypt(SHOWADS);
			// A missing or unreadable file gives an empty string that fails to parse, so ads
			// default to shown.
			try {
				isShowAd = bool.Parse(fileData);
			}catch {
				isShowAd = true;
			}
			return isShowAd;
		}
		private set {
			string isShowAd = value.ToString();
			FileManager.Instance.SaveFileEncrypt(SHOWADS,isShowAd);
		}
	}

	public string ItemGetData {
		get {
			return FileManager.Instance.LoadFileDecrypt(GETITEM);
		}
		private set {
			FileManager.Instance.SaveFileEncrypt(GETITEM,value);
		}
	}

	public int EquipID {
		get {
			string data = FileManager.Instance.LoadFileDecrypt(EQUIPID);
			int id;
			try{
				id = int.Parse(data);
			}catch{
				id = 0;
			}
			return id;
		}
		private set {
			FileManager.Instance.SaveFileEncrypt(EQUIPID,value.ToString());
		}
	}

	public string BonusData {
		get {
			return FileManager.Instance.LoadFileDecrypt(BONUSDATA);
		}
		private set {
			FileManager.Instance.SaveFileEncrypt(BONUSDATA,value);
		}
	}

	public int CurrentStageNum {
		get;
		set;
	}

	public string SceneName {
		get;
		set;
	}

	void Awake() {
		if(instance == null) {
			instance = this;
		}
		else {
			// The return skips the setup below so a duplicate never touches the shared values.
			Destroy(gameObject);
			return;
		}

		// Both start at the stage after the last cleared one, e.g. ClearStageNum 5 gives stage 6.
		CurrentStageNum = ClearStageNum + 1;
		LastPlayStage = ClearStageNum + 1;
		SceneName = Application.loadedLevelName;

	}
	
	// Use this for initialization
	void Start () {
		// Keeps this object alive across scene loads.
		DontDestroyOnLoad (this);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		coin = Coin;
		LocalPushNotification.Instance();

		ResourceLoader resourceLoader = FindObjectOfType<ResourceLoader>();
		// Adds a ResourceLoader only when none exists anywhere in the scene or on this object.
		if(resourceLoader == null && gameObject.GetComponent<ResourceLoader>() == null) {
			gameObject.AddComponent<ResourceLoader>();
		}
	}

	public bool AddCoin (int addCount,bool isStore)
	{
		if (addCount < 0)
		{
			return false;
		}
		// e.g. coin 9990 and addCount 20: 10010 exceeds 9999, so a store purchase is refused with
		// false, while any other source is capped at 9999 and returns true.
		if (coin + addCount <= COINMAX)
		{
			Coin = Coin + addCount;
			return true;
		} else if (isStore)
		{
			return false;
		}
		else
		{
			Coin = COINMAX;
			return true;
		}
	}
	public void AddCoinByStore (int addCount)
	{
		// Adds without the cap check used by AddCoin.
		Coin = Coin + addCount;
	}

	public bool MinusCoin (int minusCount)
	{
		if (minusCount < 0)
		{
			return false;
		}
		// e.g. coin 10 and minusCount 15 would give -5, so nothing is taken and false is returned.
		if (coin - minusCount >= COINMIN){
			Coin = Coin - minusCount;
			return true;
		}
		else {
			return false;	
		}
	}

	public int ShowCoin ()
	{
		return coin;
	}

	public void HideAds () 
	{
		IsShowAds = false;
	}

	public void SetItemGetData (string text) {
		ItemGetData = text;
	}
	
	public void SetEquipID (int id) {
		EquipID = id;
	}

	public void SetBonusGetData (string text) {
		BonusData = text;
	}
	
	public void TestFunction () {
	}
	void OnApplicationPause(bool pauseStatus) {
		// Stops scaled time while the app is paused and restores normal speed on resume.
		if(pauseStatus) {
			Time.timeScale = 0.0f;
		}else {
			Time.timeScale = 1.0f;
		}
	}

	void OnGUI() {
	}
}
