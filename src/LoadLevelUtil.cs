using UnityEngine;
using System.Collections;

/// <summary>
/// Loads a scene on top of the current one and removes it again; each scene's root object is named
/// after the scene.
/// </summary>
public class LoadLevelUtil {

	#region SINGLETON PATTERN
	static LoadLevelUtil instance = new LoadLevelUtil();
	public static LoadLevelUtil Instance { get { return instance; } }
	#endregion

	string sceneName;

	public IEnumerator Additive(string scene) {
		Application.LoadLevelAdditive(scene);
		sceneName = scene;
		// The scene is built at the end of the frame, so after this its objects exist and are awake.
		yield return null;
	}

	public IEnumerator Remove() {
		string scene = sceneName;
		sceneName = null;
		GameObject.Destroy(GameObject.Find("/" + scene));
		yield return null;
	}
}
