// Stand-in for the Unity engine's audio (UnityEngine, UnityEngine.Audio): AudioSource, AudioClip,
// AudioListener and the mixer type. Clips hold no sound (length 0), so a clip that is played ends at once:
// isPlaying is false after Play. Nothing is heard.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal AudioClip ()
		{
		}

		public float length {
			get { return 0f; }
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;

		// Every clip is empty, so playback is over as soon as it starts.
		public bool isPlaying {
			get { return false; }
		}

		public void Play ()
		{
		}

		public void PlayDelayed (float delay)
		{
		}

		public void Stop ()
		{
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}
}

namespace UnityEngine.Audio
{
	// Named by a using line of the game only.
	public class AudioMixer : Object
	{
		internal AudioMixer ()
		{
		}
	}
}
