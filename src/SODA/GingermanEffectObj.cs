using System.Collections;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The animations a GingermanEffectObj plays.
	/// </summary>
	public enum enumGingermanEffectType
	{
		EnumGingermanEffectType_Jump
	}

	/// <summary>
	/// The effect shown when a gingerman or mouse is collected: its own GameObject with a
	/// SpriteRenderer at a world point, flown to the UI by the caller and removed by it.
	/// </summary>
	public class GingermanEffectObj : MonoBehaviour
	{
		public string m_strTileTag = string.Empty;
		public bool m_bCollected = false;
		public enumGingermanEffectType m_effectType = enumGingermanEffectType.EnumGingermanEffectType_Jump;

		public static GingermanEffectObj CreateAndShow (Vector2 worldPos, string tileTag, bool bCollected)
		{
			GameObject go = new GameObject ();
			go.name = "gingermanEffect_" + tileTag;
			go.AddComponent<SpriteRenderer> ();
			GingermanEffectObj effect = go.AddComponent<GingermanEffectObj> ();
			effect.m_strTileTag = tileTag;
			effect.m_bCollected = bCollected;
			go.transform.position = new Vector3 (worldPos.x, worldPos.y, 0f);
			return effect;
		}

		/// <summary>
		/// Jump: the figure pops up to 1.3 times its size and back.
		/// </summary>
		public void playGingermanEffect (enumGingermanEffectType effectType)
		{
			m_effectType = effectType;
			LeanTween.scale (gameObject, new Vector3 (1.3f, 1.3f, 1f), 0.1f).setRepeat (2).setLoopPingPong ();
		}

		public GameObject getEffectGO ()
		{
			return gameObject;
		}

		public void delayRemoveEffect (float fDelayTime)
		{
			StartCoroutine (delayRemoveEffectFun (fDelayTime));
		}

		private IEnumerator delayRemoveEffectFun (float fDelayTime)
		{
			yield return new WaitForSeconds (fDelayTime);
			// The caller's fly-to-UI tween carries the landing callback, so wait for it to finish.
			while (LeanTween.isTweening (gameObject)) {
				yield return new WaitForSeconds (0.05f);
			}
			Destroy (gameObject);
		}
	}
}
