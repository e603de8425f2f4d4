using System.Collections;
using UnityEngine;

namespace SODA
{
	public enum enumParticleEffectType
	{
		EnumPSEffectType_NULL,
		EnumPSEffectType_BEAR,
		EnumPSEffectType_BOMBT2,
		EnumPSEffectType_COLLECTBLACKCOC,
		EnumPSEffectType_COLLECTBUBBLE,
		EnumPSEffectType_COLLECTCOC,
		EnumPSEffectType_COLLECTICE,
		EnumPSEffectType_COLLECTJAM,
		EnumPSEffectType_COLLECTNETTERRAIN,
		EnumPSEffectType_COOKIEBLAST,
		EnumPSEffectType_CreateProp,
		EnumPSEffectType_DelElem,
		EnumPSEffectType_EFFECT4H,
		EnumPSEffectType_EFFECT4HV,
		EnumPSEffectType_EFFECT4HV_T,
		EnumPSEffectType_EFFECT4V,
		EnumPSEffectType_EFFECTSWAPTWO5,
		EnumPSEffectType_FISHFLY_HV,
		EnumPSEffectType_FLASHBG,
		EnumPSEffectType_FishSel,
		EnumPSEffectType_GREAT,
		EnumPSEffectType_JAMGROW,
		EnumPSEffectType_NOMATCHES,
		EnumPSEffectType_NUTOUT,
		EnumPSEffectType_PERFECT,
		EnumPSEffectType_PROP5_ENERGY,
		EnumPSEffectType_SAVEELEMBEAR,
		EnumPSEffectType_SUPER,
		EnumPSEffectType_TARGETHITUI
	}

	/// <summary>
	/// A visual effect: its own GameObject with a SpriteRenderer at a world point.
	/// It is never parented to a tile, so it outlives the tile it was made for. It ends when its caller
	/// calls delayRemoveEffect, or by itself after m_fDefaultLifeTime; NUTOUT is a lasting marker on
	/// the map.
	/// </summary>
	public class ParticleEffectObj : MonoBehaviour
	{
		public const float m_fDefaultLifeTime = 1.5f;

		public enumParticleEffectType m_effectType = enumParticleEffectType.EnumPSEffectType_NULL;
		public string m_strTileTag = string.Empty;

		// Each removal request gets a number; only the latest one destroys the effect, so a caller's
		// delayRemoveEffect replaces the default lifetime.
		private int m_nRemoveRequest = 0;

		public static ParticleEffectObj CreateAndShow (Tile tile, enumParticleEffectType effectType)
		{
			return create (tile.transform.position, effectType, string.Empty);
		}

		public static ParticleEffectObj CreateAndShow (Vector2 worldPos, enumParticleEffectType effectType)
		{
			return create (new Vector3 (worldPos.x, worldPos.y, 0f), effectType, string.Empty);
		}

		public static ParticleEffectObj CreateAndShow (Vector2 worldPos, enumParticleEffectType effectType, string tileTag)
		{
			return create (new Vector3 (worldPos.x, worldPos.y, 0f), effectType, tileTag);
		}

		/// <summary>
		/// The bear tile already sits at the bear's centre, so the effect starts there.
		/// </summary>
		public static ParticleEffectObj CreateAndShow (BEAR bear, Tile bearTile, enumParticleEffectType effectType)
		{
			return create (bearTile.transform.position, effectType, string.Empty);
		}

		private static ParticleEffectObj create (Vector3 pos, enumParticleEffectType effectType, string tileTag)
		{
			GameObject go = new GameObject ();
			go.name = "effect_" + effectType.ToString ();
			go.AddComponent<SpriteRenderer> ();
			ParticleEffectObj effect = go.AddComponent<ParticleEffectObj> ();
			effect.m_effectType = effectType;
			effect.m_strTileTag = tileTag;
			if (effectType == enumParticleEffectType.EnumPSEffectType_NUTOUT) {
				// A lasting marker on a nut exit cell: it moves with its map when boards slide or scroll.
				go.transform.SetParent (SodaUtil.m_tileMapInstance.transform);
			} else {
				effect.delayRemoveEffect (m_fDefaultLifeTime);
			}
			go.transform.position = pos;
			return effect;
		}

		public GameObject getEffectGO ()
		{
			return gameObject;
		}

		public void delayRemoveEffect (float fDelayTime)
		{
			m_nRemoveRequest++;
			StartCoroutine (delayRemoveEffectFun (m_nRemoveRequest, fDelayTime));
		}

		private IEnumerator delayRemoveEffectFun (int nRequest, float fDelayTime)
		{
			yield return new WaitForSeconds (fDelayTime);
			// A flight tween of the same length carries the landing callback (fish lines), so the
			// object stays until its tween has finished.
			while (LeanTween.isTweening (gameObject)) {
				yield return new WaitForSeconds (0.05f);
			}
			if (nRequest == m_nRemoveRequest) {
				Destroy (gameObject);
			}
		}
	}
}
