/*
 * Maps each resource type to a bundle path, fetches a version number from version.txt at the base
 * URL, and then attaches and configures an AssetBundleLoader on its own GameObject. Load and
 * bulk-download requests are passed on to that loader; calls made before it exists are retried
 * every 0.2 seconds until it does. A shared instance is found in the scene or created on first
 * use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResourceLoader : MonoBehaviour {

	public string url = "http://assets.example/labyrinth/AssetBundles";
	/// <summary>
	/// Fallback version, used when version.txt cannot be read or parsed.
	/// </summary>
	public int version = 10;
	public string language = "ja";

	private static ResourceLoader _shared = null;
	public enum ResourceType {
		Unknown					= 0,

		// Scene
		RES_SCENE_TITLE 		= 10,
		RES_SCENE_STAGE			= 11,
		RES_SCENE_PLAY			= 12,
		RES_SCENE_RESULT		= 13,
		RES_SCENE_OPTION		= 14,
		RES_SCENE_STORE			= 15,
		RES_SCENE_STORY			= 16,
		RES_SCENE_CHARACTOR		= 17,

		// Data
		RES_DATA_UNIT			= 100,
		RES_DATA_STAGE			= 101,
		RES_DATA_STAGEINFO		= 102,
		RES_DATA_STAGEBG		= 103,
		RES_DATA_ITEM			= 104,
		RES_DATA_HINT			= 105,
		RES_DATA_EQUIP			= 106,
		RES_DATA_BONUS			= 107,		
		RES_DATA_QUEST			= 108,
		RES_DATA_ENEMY			= 109,
		RES_DATA_TIPS			= 110,
		RES_DATA_STORY			= 111,
		RES_DATA_PUSH			= 112,
		
		// Atlas
		RES_ATLAS_STORIES		= 200,
		RES_ATLAS_THEME			= 201,
		RES_ATLAS_ITEM			= 202,
		RES_ATLAS_EQUIP			= 203,
		
		// BGM
		RES_BGM_TITLE			= 300,
		RES_BGM_STAGESELECT		= 301,
		RES_BGM_CASTLE			= 302,
		RES_BGM_ENTRANCE		= 303,
		RES_BGM_FINAL			= 304,
		RES_BGM_FOREST			= 305,
		RES_BGM_LABYRINTH		= 306,
		RES_BGM_TOWN			= 307,
	}

	/// <summary>
	/// Returns an empty string for Unknown and for any value not listed, and resourceLoad ignores
	/// that empty path.
	/// </summary>
	public string assetFileName(ResourceType type) {
		string fileName = string.Empty;
		switch (type) {
		case ResourceType.Unknown:
			break;

		// Scene
		case ResourceType.RES_SCENE_TITLE:
			fileName = "scene/title.sdat";
			break;
		case ResourceType.RES_SCENE_STAGE:
			fileName = "scene/stage.sdat";
			break;
		case ResourceType.RES_SCENE_PLAY:
			fileName = "scene/play.sdat";
			break;
		case ResourceType.RES_SCENE_RESULT:
			fileName = "scene/result.sdat";
			break;
		case ResourceType.RES_SCENE_OPTION:
			fileName = "scene/option.sdat";
			break;
		case ResourceType.RES_SCENE_STORE:
			fileName = "scene/store.sdat";
			break;
		case ResourceType.RES_SCENE_STORY:
			fileName = "scene/story.sdat";
			break;
		case ResourceType.RES_SCENE_CHARACTOR:
			fileName = "scene/character.sdat";
			break;

		// Data
		case ResourceType.RES_DATA_UNIT:
			fileName = "data/unit.dat";
			break;
		case ResourceType.RES_DATA_STAGE:
			fileName = "data/stage.dat";
			break;
		case ResourceType.RES_DATA_STAGEINFO:
			fileName = "data/stageinfo.dat";
			break;
		case ResourceType.RES_DATA_STAGEBG:
			fileName = "data/stagebg.dat";
			break;
		case ResourceType.RES_DATA_ITEM:
			fileName = "data/item.dat";
			break;
		case ResourceType.RES_DATA_HINT:
			fileName = "data/hint.dat";
			break;
		case ResourceType.RES_DATA_EQUIP:
			fileName = "data/equip.dat";
			break;
		case ResourceType.RES_DATA_BONUS:
			fileName = "data/bonus.dat";
			break;		
		case ResourceType.RES_DATA_QUEST:
			fileName = "data/quest.dat";
			break;
		case ResourceType.RES_DATA_ENEMY:
			fileName = "data/enemy.dat";
			break;
		case ResourceType.RES_DATA_TIPS:
			fileName = "data/tips.dat";
			break;
		case ResourceType.RES_DATA_STORY:
			fileName = "data/story.dat";
			break;
		case ResourceType.RES_DATA_PUSH:
			fileName = "data/push.dat";
			break;

		// Atlas
		case ResourceType.RES_ATLAS_STORIES:
			fileName = "atlas/stories.adat";
			break;
		case ResourceType.RES_ATLAS_THEME:
			fileName = "atlas/theme.adat";
			break;			
		case ResourceType.RES_ATLAS_ITEM:
			fileName = "atlas/item.adat";
			break;
		case ResourceType.RES_ATLAS_EQUIP:
			fileName = "atlas/equip.adat";
			break;
			
		// BGM
		case ResourceType.RES_BGM_TITLE:
			fileName = "bgm/title.dat";
			break;
		case ResourceType.RES_BGM_STAGESELECT:
			fileName = "bgm/stageselect.dat";
			break;
		case ResourceType.RES_BGM_CASTLE:
			fileName = "bgm/castle.dat";
			break;
		case ResourceType.RES_BGM_ENTRANCE:
			fileName = "bgm/entrance.dat";
			break;
		case ResourceType.RES_BGM_FINAL:
			fileName = "bgm/final.dat";
			break;
		case ResourceType.RES_BGM_FOREST:
			fileName = "bgm/final.dat"; // エラーになるので暫定対応
			break;
		case ResourceType.RES_BGM_LABYRINTH:
			fileName = "bgm/labyrinth.dat";
			break;
		case ResourceType.RES_BGM_TOWN:
			fileName = "bgm/town.dat";
			break;

		default:
			break;
		}
		return fileName;
	}

	/// <summary>
	/// Never assigned here, so it stays false and the loader uses Unity's download cache rather
	/// than saved files.
	/// </summary>
	private bool isFileSaved;

	/// <summary>
	/// Null until onLoadedVersion finishes; the forwarding methods retry while it is null.
	/// </summary>
	private AssetBundleLoader assetLoader;

	/// <summary>
	/// Reuses a ResourceLoader already in the scene, otherwise creates one on a new GameObject.
	/// </summary>
	public static ResourceLoader shared() {
		if (_shared == null) {
			// 指定したタイプのオブジェクトを検索して返します. 無ければnullを返す.
			_shared = FindObjectOfType(typeof(ResourceLoader)) as ResourceLoader;
			// オブジェクト自身が見つからなければInstance変数の初期化はされないので、ここでInstance変数が未初期化かチェックしてあげる
			if (_shared == null) {
				// 新しいゲームオブジェクトを作成する.
	    		var go = new GameObject("ResourceLoader");
				// 新しいゲームオブジェクトにResourceLoaderコンポーネントをくっつける
				_shared = go.AddComponent<ResourceLoader>();
			}
		}
		return _shared;
	}

	// Use this for initialization
	void Start () {
		Resources.UnloadUnusedAssets ();

		// The loader component is only created once this version fetch has finished.
		string versionPath = url + "/version.txt";
		StartCoroutine(onLoadedVersion(versionPath));
	}

	IEnumerator onLoadedVersion(string versionPath) {
		
		// Starts from the serialized version, so a failed or non-numeric fetch keeps it.
		int newVer = version;

		if (versionPath != string.Empty) {
			using (WWW download = new WWW(versionPath)) {
				yield return download;

				if (download != null && null == download.error) {
					string resText = download.text;
		
					if (resText != null) {
						int tmpInt = 0;
						if (int.TryParse(resText, out tmpInt)) {
							newVer = tmpInt;
				        }
					}
				}
			}
		}

		// AddComponent runs the loader's Awake immediately, so savedFileDirectory is set before
		// cleanupSavedDirectory below uses it.
		assetLoader = gameObject.AddComponent<AssetBundleLoader>();

		int verAdd = 1000;
		// A value of 1000 or more forces a cleanup of saved files and Unity's cache, then removes
		// the 1000: 1011 gives version 11, while 11 gives 11 with no cleanup.
		if (verAdd <= newVer) {
			assetLoader.cleanupSavedDirectory();
			newVer -= verAdd;
		}
		if (version != newVer) {
			version = newVer;
		}

		// Configured only after the version is known; the retry loops keep loads from starting
		// before this point.
		assetLoader.isFileSaved = isFileSaved;
		assetLoader.url = url;
		assetLoader.language = language;
		assetLoader.version = version;
	}
	
	// Update is called once per frame
	void Update () {

	}

	private void	OnGUI() {
	}

	public int assetNum() {
		// Returns -1 until the loader exists and has a manifest.
		int num = -1;
		if (assetLoader != null && assetLoader.rootManifest != null) {
			num = assetLoader.rootManifest.GetAllAssetBundles ().Length;
		}
		return num;
	}

	public void downloadAllAssets(AssetBundleLoader.onComplete callback = null) {
		if (assetLoader != null) {

			// Bundles whose path contains "atlas/stories" are skipped and reported with null.
			List<string>	ignoreStrings = new List<string>{
				"atlas/stories"
			};

			assetLoader.downloadAllAssets(ignoreStrings, callback);
		} else {
			StartCoroutine (retryDownloadAll(callback));
		}
	}

	private IEnumerator retryDownloadAll(AssetBundleLoader.onComplete callback) {
		yield return new WaitForSeconds(0.2f);
		downloadAllAssets (callback);
	}

	/// <summary>
	/// Forwards the request with an empty suffix.
	/// </summary>
	public void resourceLoad(ResourceType type, string assetName = "", bool isInstance = false, AssetBundleLoader.onComplete callback = null) {
		resourceLoad(type, string.Empty, assetName, isInstance, callback);
	}

	public void resourceLoad(ResourceType type, string suffix = "", string assetName = "", bool isInstance = false, AssetBundleLoader.onComplete callback = null) {

		// When the loader exists, an Unknown type does nothing and never calls back.
		string filePath = assetFileName (type);
		if (filePath != string.Empty && assetLoader != null) {
			if (suffix != string.Empty) {
				// Example: "data/stage.dat" with suffix "_2" becomes "data/stage_2.dat".
				string dir = System.IO.Path.GetDirectoryName(filePath);
				string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath) + suffix;
				fileName += System.IO.Path.GetExtension(filePath);
				filePath = dir + "/" + fileName;
			}
		
			assetLoader.createSaveAssetInstance (filePath, assetName, isInstance, callback);
		} else if (assetLoader == null) {
			// Retries the same request after 0.2 seconds until onLoadedVersion has created the
			// loader.
			StartCoroutine (retryResourceLoad(type, suffix, assetName, isInstance, callback));
		}
	}

	private IEnumerator retryResourceLoad(ResourceType type, string suffix, string assetName, bool isInstance, AssetBundleLoader.onComplete callback) {
		yield return new WaitForSeconds(0.2f);
		resourceLoad (type, suffix, assetName, isInstance, callback);
	}
}
