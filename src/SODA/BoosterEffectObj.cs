using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The aiming marker of a selected booster, made by SodaUtil.useGameItemSelEffect and kept by
	/// TileMap: its own GameObject "booster_KEY" with a SpriteRenderer over the
	/// aimed cell. It pops when the booster fires and is gone when the booster takes effect.
	/// </summary>
	public class BoosterEffectObj : MonoBehaviour
	{
		// Seconds of the pop; TileMap applies the booster 0.5 s after firing it.
		const float FireTime = 0.5f;

		public string m_strGameItemKey = string.Empty;

		// Set by the first removal; TileMap may remove a marker again after it has fired.
		private bool m_bRemoved = false;

		public static BoosterEffectObj CreateAndShow (Vector3 pos, string strGameItemKey)
		{
			GameObject go = new GameObject ();
			go.name = "booster_" + strGameItemKey;
			go.AddComponent<SpriteRenderer> ();
			BoosterEffectObj effect = go.AddComponent<BoosterEffectObj> ();
			effect.m_strGameItemKey = strGameItemKey;
			go.transform.position = pos;
			return effect;
		}

		public GameObject getEffectGO ()
		{
			return gameObject;
		}

		public void removeEffect ()
		{
			if (m_bRemoved) {
				return;
			}
			m_bRemoved = true;
			Destroy (gameObject);
		}

		public void useBoosterItemEffect ()
		{
			LeanTween.scale (gameObject, new Vector3 (1.5f, 1.5f, 1f), FireTime).setOnComplete (removeEffect);
		}
	}
}
