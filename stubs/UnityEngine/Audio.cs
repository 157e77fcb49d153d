// Stand-in for Unity's audio (Unity engine, not available here): no sound is made; an AudioSource plays
// for its clip's length (or for ever when looping) and keeps its volume, pitch and mute.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		float vol = 1f;
		public float pitch = 1f;
		public bool mute;
		public bool loop;
		bool playing;
		double started;

		public float volume
		{
			get { return vol; }
			set { vol = Mathf.Clamp01(value); }
		}

		public bool isPlaying
		{
			get { return playing && clip && (loop || Host.now < started + clip.length - 1e-6); }
		}

		public void Play()
		{
			playing = true;
			started = Host.now;
		}

		public void Stop()
		{
			playing = false;
		}
	}
}
