// Stand-in for Unity's engine (UnityEngine): Input (touches, the mouse as Unity simulates it from the first touch,
// keys) and Screen. The host sets a touch or a key for the next frame; each is gone after that frame.
using System.Collections.Generic;

namespace UnityEngine {
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Escape = 27 }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input {
		static Touch[] touches = new Touch[0];
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

		/// <summary>Where the first touch was last.</summary>
		public static Vector3 mousePosition { get; private set; }
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && touches.Length > 0 && touches[0].phase == TouchPhase.Began; }
		public static bool GetMouseButton(int button) { return button == 0 && touches.Length > 0 && touches[0].phase != TouchPhase.Ended && touches[0].phase != TouchPhase.Canceled; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && touches.Length > 0 && !GetMouseButton(0); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }

		/// <summary>Host: one finger touching at a screen point during the next frame.</summary>
		public static void SetTouch(TouchPhase phase, Vector2 position) { touches = new[] { new Touch { phase = phase, position = position } }; mousePosition = position; }
		/// <summary>Host: a key pressed during the next frame.</summary>
		public static void PressKey(KeyCode key) { keys.Add(key); }

		internal static void endFrame() {
			touches = new Touch[0];
			keys.Clear();
		}
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
	}

	public static class Screen {
		public static int width = 720, height = 1280;
		public static int sleepTimeout;
	}
}
