using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Plays the game's sounds. The single instance is made on first use as a component on a new
	/// "AudioManager" GameObject with one AudioSource; each sound is one clip, made once per name.
	/// </summary>
	public class AudioManager : MonoBehaviour
	{
		private static AudioManager m_instance = null;

		public static AudioManager instance {
			get {
				if (m_instance == null) {
					GameObject go = new GameObject ();
					go.name = "AudioManager";
					m_instance = go.AddComponent<AudioManager> ();
					m_instance.m_audioSource = go.AddComponent<AudioSource> ();
				}
				return m_instance;
			}
		}

		private AudioSource m_audioSource;
		private Dictionary<string, AudioClip> m_dictClips = new Dictionary<string, AudioClip> ();

		private void playSound (string strClipName)
		{
			AudioClip clip;
			if (!m_dictClips.TryGetValue (strClipName, out clip)) {
				// Each sound's clip, 0.1 s long, is made once and named after it.
				clip = AudioClip.Create (strClipName, 4410, 1, 44100, false);
				m_dictClips.Add (strClipName, clip);
			}
			m_audioSource.PlayOneShot (clip);
		}

		public void PlayCrossLineBlastSound ()
		{
			playSound ("crossLineBlast");
		}

		public void PlayColorBombSound ()
		{
			playSound ("colorBomb");
		}

		public void PlaySuperBombSound ()
		{
			playSound ("superBomb");
		}

		public void PlayLineBlastSound ()
		{
			playSound ("lineBlast");
		}

		public void PlayNetBreakSound ()
		{
			playSound ("netBreak");
		}

		public void PlayBeeGlueSound ()
		{
			playSound ("beeGlue");
		}

		public void PlayBoxBreakSound ()
		{
			playSound ("boxBreak");
		}

		public void PlayChocolateBreakSound ()
		{
			playSound ("chocolateBreak");
		}

		/// <summary>
		/// One clip per ice level: "iceBreak1", "iceBreak2".
		/// </summary>
		public void PlayIceBreakSound (int nLevel)
		{
			playSound ("iceBreak" + nLevel);
		}

		public void PlaySwapSound ()
		{
			playSound ("swap");
		}

		public void PlaySwapWrongSound ()
		{
			playSound ("swapWrong");
		}

		public void PlayUseBoostSound ()
		{
			playSound ("useBoost");
		}

		public void PlayCreateSpecialItemSound ()
		{
			playSound ("createSpecialItem");
		}

		public void PlayTargetCollectedSound ()
		{
			playSound ("targetCollected");
		}

		public void PlayMiceSadSound ()
		{
			playSound ("miceSad");
		}

		public void PlayCakeBreakSound ()
		{
			playSound ("cakeBreak");
		}

		public void PlayRabbit2Sound ()
		{
			playSound ("rabbit2");
		}

		public void PlayCookieBlastSound ()
		{
			playSound ("cookieBlast");
		}

		public void PlaySuperSound ()
		{
			playSound ("super");
		}

		public void PlayPerfectSound ()
		{
			playSound ("perfect");
		}

		public void PlayGreatSound ()
		{
			playSound ("great");
		}

		public void PlayOhohSound ()
		{
			playSound ("ohoh");
		}

		public void PlayShuffleSound ()
		{
			playSound ("shuffle");
		}

		public void PlayChocolateGrowSound ()
		{
			playSound ("chocolateGrow");
		}
	}
}
