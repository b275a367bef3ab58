// Stand-in for Unity's engine (UnityEngine): AudioClip and AudioSource, silent but timed like real playback.
namespace UnityEngine {
	public class AudioClip : Object {
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
	}

	public class AudioSource : Behaviour {
		float level = 1f, startedAt;
		bool playing;

		public AudioClip clip { get; set; }
		public float volume { get => level; set => level = Mathf.Clamp01(value); }
		public bool loop { get; set; }
		// From Play until Stop, while looping or until the clip's length has passed.
		public bool isPlaying => playing && clip != null && (loop || Time.unscaledTime - startedAt < clip.length);

		public void Play() { playing = true; startedAt = Time.unscaledTime; }
		public void Stop() { playing = false; }
	}
}
