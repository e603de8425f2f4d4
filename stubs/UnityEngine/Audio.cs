// Plain stand-in for the Unity engine, not the real thing: sound makes no sound here.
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

	// Plays clips, silently.
	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip clip)
		{
		}
	}
}
