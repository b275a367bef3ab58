// Stand-in for Unity's engine (UnityEngine): Application (platform, paths and scene loading, set up by the host),
// Time (advanced by the player loop) and Debug.
using System;
using System.IO;

namespace UnityEngine {
	public enum RuntimePlatform { LinuxEditor, WindowsEditor, OSXEditor, IPhonePlayer, Android }

	public static class Application {
		public static RuntimePlatform platform = RuntimePlatform.LinuxEditor;
		public static string version = "1.0";
		public static string dataPath = AppContext.BaseDirectory;
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-player", "persistent");
		public static string temporaryCachePath = Path.Combine(Path.GetTempPath(), "unity-player", "cache");
		public static string loadedLevelName { get; internal set; } = string.Empty;
		/// <summary>The scene loads at the end of the frame: the old scene's objects go, but those kept by DontDestroyOnLoad.</summary>
		public static void LoadLevel(string name) { Player.queueLoad(name, false); }
		public static void LoadLevelAdditive(string name) { Player.queueLoad(name, true); }
	}

	public static class Time {
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale = 1;

		internal static void advance(float dt) {
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			frameCount++;
		}
	}

	public static class Debug {
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}
}
