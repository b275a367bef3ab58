/*
 * Downloads Unity asset bundles from a base URL laid out by language, version and platform, keeps
 * loaded bundles in a static table keyed by version and file, and hands assets or new instances
 * back through an onComplete callback. Bundles come either from files saved under
 * savedFileDirectory or from Unity's download cache, chosen by isFileSaved. A version stored in
 * PlayerPrefs decides when saved files and the cache are wiped. A bulk download first loads the
 * platform manifest, then walks its bundle list one entry at a time, with each finished callback
 * starting the next. Set url, language and version before any load.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AssetBundleLoader : MonoBehaviour
{
	/// <summary>
	/// Cache entry for one bundle. The bundle can be null when a download produced none;
	/// addCacheAssetBundle fills or replaces it later.
	/// </summary>
	private class AssetData
	{
		public AssetBundle	bundle;
		public int			version;
		public string		file;
		
		public AssetData(int ver, string fileName)
		{
			version = ver;
			file = fileName;
		}
	}
	/// <summary>
	/// Set to Loading or LoadingManifest when a coroutine starts and to Loaded or LoadedManifest
	/// when it ends, and loadFromManifest polls it. One value is held for all loads in flight.
	/// </summary>
	public enum LoaderState {
		Initialize,
		LoadingManifest,
		LoadedManifest,
		Loading,
		Loaded
	};
	/// <summary>
	/// Called with the file name, the asset name or the loaded object's name, and a result. The
	/// result is a bundle, an asset, an instance, the manifest, the string "Cached asset", or null
	/// on failure.
	/// </summary>
	public delegate void onComplete(string fileName, string assetName, object obj);

	public string	url				= string.Empty;
	/// <summary>
	/// Used both as a URL path segment and as the cache version for LoadFromCacheOrDownload. A
	/// negative value makes loadBundle fail at once.
	/// </summary>
	public int		version			= 0;
	public string	language		= "ja";
	public AssetBundleManifest rootManifest = null;
	public LoaderState state = LoaderState.Initialize;

	/// <summary>
	/// When true, bundles are read from and written to files under savedFileDirectory. When false,
	/// Unity's download cache stores them.
	/// </summary>
	public bool	isFileSaved = true;
	public string savedFileDirectory = string.Empty;

	private const string KEY_LOCALVER	= "verdat";

	private const string IOS_PREFIX		= "ios";
	private const string ANDROID_PREFIX	= "android";
	private const string WEB_PREFIX		= "web";

	/// <summary>
	/// Static, so every AssetBundleLoader instance shares the same loaded bundles, keyed by
	/// cacheKey.
	/// </summary>
	private static Dictionary<string, AssetData> assetDatas = new Dictionary<string, AssetData>();
	private float _cacheDay = 150f;
	private onComplete loadedCallback = null;
	private List<string> allLoadIgnore = null;
	/// <summary>
	/// Index of the manifest entry the bulk download is on; onLoadedAsset advances it.
	/// </summary>
	private int loadIndex = -1;

	public float cacheDay
	{
		get { return _cacheDay; }
		set {
			_cacheDay = value;
			// Converts days to seconds for Unity's cache expiry. For example, 150 days gives 150 *
			// 86400 = 12,960,000 seconds. The field's initial 150 reaches Caching only once this
			// setter runs.
			Caching.expirationDelay = (int)(cacheDay * 24f*60f*60f);
		}
	}

	void Awake() {
		// A directory set in the inspector is kept; only an empty one is replaced with a folder
		// under the temporary cache path.
		if (0 >= savedFileDirectory.Length) {
			savedFileDirectory = Application.temporaryCachePath + "/AssetBundles";
		}
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

	}

	public int localVersion {
		// Returns -1 when nothing has been stored yet, which downloadBundle treats as a version
		// change.
		get { return PlayerPrefs.GetInt(KEY_LOCALVER, -1); }
		set { PlayerPrefs.SetInt(KEY_LOCALVER, value); }
	}

	//----------------------------------------------
	// AssetBundle Load
	//----------------------------------------------
	public void downloadAssetBundle(string fileName, string assetName, bool isDLOnly, onComplete callback = null) {
		downloadBundle(fileName, assetName, false, isDLOnly, callback);
	}
	public void downloadAssetBundle(string fileName, bool isDLOnly, onComplete callback = null) {
		downloadBundle(fileName, string.Empty, false, isDLOnly, callback);
	}

	public void downloadAssetBundleToInstance(string fileName, string assetName, bool isDLOnly, onComplete callback = null) {
		downloadBundle(fileName, assetName, true, isDLOnly, callback);
	}
	public void downloadAssetBundleToInstance(string fileName, bool isDLOnly, onComplete callback = null) {
		downloadBundle(fileName, string.Empty, true, isDLOnly, callback);
	}

	/// <summary>
	/// Checks the shared table first and only starts a download coroutine on a miss. With isDLOnly,
	/// a hit reports the string "Cached asset" without loading anything. Otherwise createAsset
	/// delivers the assets, and null is reported when it delivers none.
	/// </summary>
	public void downloadBundle(string fileName, string assetName, bool isInstance, bool isDLOnly, onComplete callback) {
		
		int localVer = localVersion;
		// Example: a stored 9 with a current 10 wipes saved files and Unity's cache before 10 is
		// stored, while a stored 10 leaves them alone.
		if (0 > localVer || localVer != version) {
			cleanupSavedDirectory();
		}
		localVersion = version;

		AssetData cacheData = cacheAssetBundle (version, fileName);

		if (cacheData != null) {
			if (isDLOnly) {
				if (callback != null) {
					callback (fileName, assetName, "Cached asset");
				}
			} else {
				if (!createAsset (cacheData.bundle, fileName, assetName, isInstance, callback)) {
					if (callback != null) {
						callback (fileName, assetName, null);
					}
				}
			}
		} else {
			StartCoroutine (loadBundle(fileName, assetName, isInstance, isDLOnly, callback));
		}
	}

	private IEnumerator loadBundle(string fileName, string assetName, bool isInstance, bool isDLOnly, onComplete callback)
	{
		// A missing URL, language or file name, or a negative version, fails at once with a null
		// result and leaves state untouched.
		if (0 >= url.Length || 0 > version || 0 >= language.Length || 0 >= fileName.Length) {
			if (callback != null) {
				callback(fileName, assetName, null);
			}
			yield break;
		}

		state = LoaderState.Loading;

		string urlString = createURL (url, fileName);
		string loadPath = urlString;
		// The saved path mirrors the URL layout under savedFileDirectory, for example
		// dir/ja/10/ios/data/unit.dat. An existing file is read from disk instead of the network.
		if (isFileSaved) {
			string savedPath = createURL (savedFileDirectory, fileName);
			bool isDelete = true;
			if (System.IO.File.Exists (savedPath)) {
				loadPath = "file://" + savedPath;
				isDelete = false;
			} else {
				string dirPath = System.IO.Path.GetDirectoryName (savedPath);
				// The directory must exist before WriteAllBytes below, which does not create
				// folders.
				if (!System.IO.Directory.Exists (dirPath)) {
					System.IO.Directory.CreateDirectory (dirPath);
				}
				loadPath = urlString;
			}

			if (0 < loadPath.Length) {
				using (WWW download = new WWW(loadPath))
				{
					yield return download;

					if (null == download.error) {

						// Writes the bytes only when they came from the network; a bundle that was
						// read from the saved file is not rewritten.
						if (isDelete || !System.IO.File.Exists(savedPath)) {
							if (System.IO.File.Exists(savedPath)) {
								System.IO.File.Delete (savedPath);
							}
							System.IO.File.WriteAllBytes (savedPath, download.bytes);
						}

						AssetBundle bundle = download.assetBundle;
						// Registered even when assetBundle is null, so later lookups find an entry
						// with a null bundle.
						addCacheAssetBundle(version, fileName, bundle);

						if (isDLOnly) {
							if (callback != null) {
								callback (fileName, assetName, bundle);
							}
						} else {
							if (!createAsset (bundle, fileName, assetName, isInstance, callback)) {
								if (callback != null) {
									// createAsset delivered nothing, so the bundle's main asset,
									// or null, is reported once instead.
									callback (fileName, assetName, bundle != null ? bundle.mainAsset : null);
								}
							}
						}
					} else {
						if (callback != null) {
							callback(fileName, assetName, null);
						}
					}
				}
			} else {
				if (callback != null) {
					callback(fileName, assetName, null);
				}
			}
		} else if (0 < loadPath.Length) {

			// LoadFromCacheOrDownload needs Unity's cache system ready; this waits one frame at a
			// time until it is.
			while (!Caching.ready) {
				yield return null;
			}
			
			// Unity returns the stored copy when this URL is cached at this version; otherwise it
			// downloads and stores it.
			using (WWW download = WWW.LoadFromCacheOrDownload (loadPath, version))
			{
				yield return download;

				if (null == download.error) {
					AssetBundle bundle = download.assetBundle;
					addCacheAssetBundle(version, fileName, bundle);

					if (isDLOnly) {
						if (callback != null) {
							callback (fileName, assetName, bundle);
						}
					} else {
						if (!createAsset (bundle, fileName, assetName, isInstance, callback)) {
							if (callback != null) {
								callback (fileName, assetName, bundle != null ? bundle.mainAsset : null);
							}
						}
					}
				} else {
					if (callback != null) {
						callback(fileName, assetName, null);
					}
				}
			}
		} else {
			if (callback != null) {
				callback(fileName, assetName, null);
			}
		}
		state = LoaderState.Loaded;
	}

	// ディレクトリクリーンナップ
	public void cleanupSavedDirectory() {
		// Deletes each subdirectory with all its contents, which covers saved bundles because
		// their paths put a language folder first. Files lying directly in the directory stay.
		// Unity's download cache is cleared as well.
		if (System.IO.Directory.Exists (savedFileDirectory)) {
			string[] dirs = System.IO.Directory.GetDirectories (savedFileDirectory);
			foreach (string dir in dirs) {
				System.IO.Directory.Delete (dir, true);
			}
		}
		Caching.CleanCache ();
	}

	//--------------------------
	// AssetBundle Cache
	//--------------------------
	// cacheKey
	private static string cacheKey(int ver, string file)
	{
		// Example: version 10 and "data/unit.dat" give "10_data/unit.dat", so the same file at two
		// versions is cached separately.
		return ver.ToString() + "_" + file;
	}

	// AssetBundleの取得
	private static AssetData	cacheAssetBundle(int ver, string file)
	{
		string key = cacheKey (ver, file);
		AssetData	resData = null;
		if (assetDatas.ContainsKey (key)) {
			AssetData val = null;
			if (assetDatas.TryGetValue (key, out val)) {
				resData = val;
			}
		}
		return resData;
	}

	/// AssetBundleの追加
	private static void addCacheAssetBundle (int ver, string file, AssetBundle bundle)
	{
		// An entry with no bundle takes the new one. A different non-null bundle first unloads the
		// old one along with all objects loaded from it. The same bundle, or a null one, leaves
		// the entry as it is. A missing entry is created, even with a null bundle.
		AssetData	data = cacheAssetBundle (ver, file);
		if (data != null) {
			if (data.bundle == null) {
				data.bundle = bundle;
			} else if (bundle != null && data.bundle != bundle) {
				data.bundle.Unload(true);
				data.bundle = bundle;    			
			}
		} else {
			string key = cacheKey (ver, file);
			data = new AssetData (ver, file);
			data.bundle = bundle;
			assetDatas.Add (key, data);
		}
	}

	/// AssetBundleを解除して破棄
	private static void removeCacheAssetBundle (int ver, string file, bool isAllUnload = true)
	{
		AssetData data = cacheAssetBundle (ver, file);
		if (data != null) {
			if (data.bundle != null) {
				data.bundle.Unload (isAllUnload);
				data.bundle = null;
			}
			string key = cacheKey (ver, file);
			assetDatas.Remove (key);
		}
	}

	/// AssetBundleを解除して破棄
	private static void removeAllCacheAssetBundle (bool isAllUnload = true)
	{
		foreach (KeyValuePair<string,AssetData> pair in assetDatas) {
			AssetData data = pair.Value;
			if (data.bundle != null) {
				data.bundle.Unload (isAllUnload);
				data.bundle = null;
			}
		}
		// Cleared after the loop because removing entries while enumerating the dictionary would
		// throw.
		assetDatas.Clear ();
	}

	//----------------------------------------------
	// ルートマニフェストの取得
	//----------------------------------------------
	public void loadRootManifest(bool isDownloadAllAssets, onComplete callback = null) {
		// Set before the coroutine starts so that loadFromManifest waits instead of starting a
		// second manifest load.
		state = LoaderState.LoadingManifest;
		StartCoroutine (loadManifest(isDownloadAllAssets, callback));
	}

	// rootManifestのキャッシュからの取得
	private IEnumerator loadManifest(bool isDownloadAllAssets, onComplete callback)
	{
		// The manifest bundle is named after the platform folder, so its URL ends like
		// /ja/10/android/android. Any other platform uses the web name.
		string fileName = WEB_PREFIX;
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			fileName = IOS_PREFIX;
		} else 	if (Application.platform == RuntimePlatform.Android) {
			fileName = ANDROID_PREFIX;
		}

		while (!Caching.ready) {
			yield return null;
		}

		string urlStr = createURL (url, fileName);
		using (WWW download = WWW.LoadFromCacheOrDownload (urlStr, version))
		{
			yield return download;

			if (null == download.error) {
				AssetBundle manifestBundle = download.assetBundle;
				if (manifestBundle != null) {
					// Unity stores the manifest inside the platform bundle under this fixed asset
					// name.
					rootManifest = manifestBundle.LoadAsset("AssetBundleManifest") as AssetBundleManifest;
					if (callback != null) {
						// The callback receives the manifest before any bulk download begins.
						callback(fileName, string.Empty, rootManifest);
					}

					if (isDownloadAllAssets && rootManifest != null) {
						// Passes the stored ignore list, so a bulk download that first had to
						// fetch the manifest keeps its filters.
						downloadAllAssets(allLoadIgnore, callback);
					}
					// Unload(false) frees the manifest bundle but keeps rootManifest usable.
					manifestBundle.Unload(false);
				} else {
					if (callback != null) {
						callback(fileName, string.Empty, null);
					}
				}
			} else {
				if (callback != null) {
					callback(fileName, string.Empty, null);
				}
				networkErrorDialog(download.error);
			}
		}
		// Reached on success and on failure alike, which ends loadFromManifest's polling.
		state = LoaderState.LoadedManifest;
	}

	//----------------------------------------------
	// AssetBundleの全データロード
	//----------------------------------------------
	public void downloadAllAssets(List<string> ignoreStrings = null, onComplete callback = null) {

		Resources.UnloadUnusedAssets ();

		// Kept in fields because each step of the chain reads them through onLoadedAsset and
		// loadFromManifest rather than through parameters. A second call replaces them for any
		// chain already running.
		loadedCallback = callback;
		allLoadIgnore = ignoreStrings;
		StartCoroutine (loadFromManifest (0));
	}

	// マニフェストから全データロード
	private IEnumerator loadFromManifest(int index)
	{
		// While the manifest is loading, this retries every half second in a new coroutine.
		if (state == LoaderState.LoadingManifest) {
			yield return new WaitForSeconds(0.5f);
			StartCoroutine (loadFromManifest(index));
			yield break;
		} else if (rootManifest == null) {
			// With no manifest, this loads it and restarts the bulk download from there. A failed
			// manifest load ends the chain after a null callback.
			loadRootManifest(true, loadedCallback);
		} else {

			loadIndex = index;

			// Pauses briefly whenever the stored version differs from the current one.
			if (version != localVersion) {
				yield return new WaitForSeconds(0.05f);
			}

			string[] assetFiles = rootManifest.GetAllAssetBundles();
			// An index past the last bundle stops the chain, since nothing calls onLoadedAsset
			// again.
			if (0 <= index && index < assetFiles.Length) {
				string file = assetFiles[index];
				bool isLoad = true;
				if (allLoadIgnore != null) {
					foreach (string ignore in allLoadIgnore) {
						// Plain substring match: "atlas/stories" skips "atlas/stories.adat" and
						// any other path that contains it.
						int ignoreIndex = file.IndexOf(ignore);
						if (0 <= ignoreIndex) {
							isLoad = false;
							break;
						}
					}
				}
				if (isLoad) {
					// Download only. Every path through downloadBundle calls onLoadedAsset once
					// for this bundle, which moves the chain to the next index.
					downloadAssetBundle(file, string.Empty, true, onLoadedAsset);
				} else {
					// A skipped file still reports, with null, so the chain moves on.
					onLoadedAsset(file, string.Empty, null);
				}
			}
		}
	}

	/// <summary>
	/// Passes each result to the bulk callback, then starts the next index in a new coroutine.
	/// </summary>
	private void onLoadedAsset(string fileName, string assetName, object obj) {
		if (loadedCallback != null) {
			loadedCallback(fileName, assetName, obj);
		}

		loadIndex++;
		StartCoroutine (loadFromManifest (loadIndex));
	}

	//----------------------------------------------
	// URL生成
	//----------------------------------------------
	public string createURL (string preString, string fileName, string extension = "")
	{
		// Builds preString/language/version/platform/fileName. Example: base, "ja" and 10 on
		// Android with "data/unit.dat" give base/ja/10/android/data/unit.dat.
		string urlStr = preString + "/" + language + "/" + version.ToString() + "/";
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			urlStr += IOS_PREFIX + "/";
		} else 	if (Application.platform == RuntimePlatform.Android) {
			urlStr += ANDROID_PREFIX + "/";
		} else {
			urlStr += WEB_PREFIX + "/";
		}

		urlStr += fileName;

		if (0 < extension.Length) {
			string checkStr = "." + extension;
			// The extension is added only when ".ext" appears nowhere in the string, not just when
			// it is missing from the end.
			if (0 > urlStr.LastIndexOf (checkStr)) {
				urlStr += checkStr;
			}
		}

		return urlStr;
	}

	//----------------------------------------------
	// 保存済みデータロード
	//----------------------------------------------
	public void createSaveAssetInstance(string fileName, bool isInstance, onComplete callback = null) {
		createSaveAssetInstance(fileName, string.Empty, isInstance, callback);
	}

	public void createSaveAssetInstance(string fileName, string assetName, bool isInstance, onComplete callback = null) {
		
		// version check
		bool isLoaded = false;
		// With saved files, a table entry counts as loaded. With Unity's cache, this URL must also
		// be cached at this version.
		AssetData	resAssetData = cacheAssetBundle(version, fileName);
		if (resAssetData != null) {
			if (isFileSaved) {
				isLoaded = true;
			} else {
				string urlStr = createURL (url, fileName);
				isLoaded = Caching.IsVersionCached (urlStr, version);
			}
		}

		// read
		if (isLoaded) {
			// An entry whose bundle is null also ends up here and reports null.
			if (!createAsset(resAssetData.bundle, fileName, assetName, isInstance, callback)) {
				if (callback != null) {
					callback(fileName, assetName, null);
				}
			}
		} else {
			StartCoroutine(createSaveAsset(fileName, assetName, isInstance, callback));
		}
	}

	private IEnumerator createSaveAsset(string fileName, string assetName, bool isInstance, onComplete callback)
	{
		if (isFileSaved) {
			// Reads only the saved file. A missing file gives a null result and the alert, with no
			// fallback to the network.
			string path = "file://" + createURL(savedFileDirectory, fileName);
			using (WWW download = new WWW(path)) {
				yield return download;
			
				if (download != null && null == download.error) {
					AssetBundle bundle = download.assetBundle;					
					addCacheAssetBundle(version, fileName, bundle);					

					if (!createAsset(bundle, fileName, assetName, isInstance, callback)) {
						if (callback != null) {
							callback(fileName, assetName, bundle != null ? bundle.mainAsset : null);
						}
					}
				} else {
					if (callback != null) {
						callback(fileName, assetName, null);
					}
					networkErrorDialog(download.error);
				}
			}
		} else {

			while (!Caching.ready) {
				yield return null;
			}

			string path = createURL(url, fileName);
			// Downloads when the bundle is not in Unity's cache at this version.
			using (WWW download = WWW.LoadFromCacheOrDownload (path, version)) {
				yield return download;
			
				if (download != null && null == download.error) {
					AssetBundle bundle = download.assetBundle;
					addCacheAssetBundle(version, fileName, bundle);					

					if (!createAsset(bundle, fileName, assetName, isInstance, callback)) {
						if (callback != null) {
							callback(fileName, assetName, bundle != null ? bundle.mainAsset : null);
						}
					}
				} else {
					if (callback != null) {
						callback(fileName, assetName, null);
					}
					networkErrorDialog(download.error);
				}
			}
		}
	}

	// Assetバンドルからインスタンクの作成
	private bool createAsset(AssetBundle bundle, string fileName, string assetName, bool isInstance, onComplete callback) {

		// Becomes true once at least one asset has been delivered. While it stays false, callers
		// report a fallback result themselves.
		bool isCreate = false;
		if (bundle != null) {

			// An empty asset name delivers every asset in the bundle, so the callback can fire
			// many times for a single call.
			if (assetName.Length <= 0) {

				UnityEngine.Object[] objects = bundle.LoadAllAssets();
				foreach (UnityEngine.Object obj in objects) {
					GameObject go = obj as GameObject;
					// GameObjects are instantiated only when isInstance is set; anything else is
					// passed through as loaded.
					if (go != null && isInstance) {
						GameObject instance = UnityEngine.Object.Instantiate(obj) as GameObject;

						if (instance != null) {
							isCreate = true;
							// After instancing, the bundle is unloaded and removed from the table
							// while keeping the instance and loaded objects, so the next load of
							// this file reads it again. The remaining objects in this loop were
							// already loaded.
							removeCacheAssetBundle(version, fileName, false);
							// 規定名の置き換え
							instance.name = instance.name.Replace("(Clone)", string.Empty);

							if (callback != null) {
								callback(fileName, obj.name, instance);
							}
						}
					} else {
						isCreate = true;
						if (callback != null) {
							callback(fileName, obj.name, obj);
						}
					}
				}
			} else {
				UnityEngine.Object obj = bundle.LoadAsset (assetName);
				if (obj != null) {

					GameObject go = obj as GameObject;
					if (go != null && isInstance) {
						GameObject instance = UnityEngine.Object.Instantiate(obj) as GameObject;
						
						if (instance != null) {
							isCreate = true;
							// Same unload-and-remove as in the all-assets branch, so a later
							// request for this file loads the bundle again.
							removeCacheAssetBundle(version, fileName, false);
							// 規定名の置き換え
							instance.name = instance.name.Replace("(Clone)", string.Empty);

							if (callback != null) {
								callback(fileName, assetName, instance);
							}
						}
					} else {
						isCreate = true;
						if (callback != null) {
							callback(fileName, assetName, obj);
						}						
					}
				}
			}
		}

		return isCreate;
	}

	void networkErrorDialog(string errorStr) {
		// Shows a native alert with a fixed title and message, whatever error is passed in.
		NativeLauncher.showAlert ("通信エラー", "データ通信に失敗しました。通信環境の良いところで再度お試しください。");
	}
}
