// Plain stand-in for the Unity engine, not the real thing: sound makes no sound here;
// AudioSource only records what was played.
using System.Collections.Generic;

namespace UnityEngine
{
	// A named sound.
	public class AudioClip : Object
	{
		internal AudioClip()
		{
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			return clip;
		}
	}

	// Plays clips; records their names in playedClips (cleared by Engine.Reset).
	public class AudioSource : Behaviour
	{
		public static readonly List<string> playedClips = new List<string>();

		public AudioClip clip { get; set; }

		public void Play()
		{
			if ((object)clip != null) {
				playedClips.Add(clip.name);
			}
		}

		public void PlayOneShot(AudioClip clip)
		{
			if ((object)clip != null) {
				playedClips.Add(clip.name);
			}
		}
	}
}
