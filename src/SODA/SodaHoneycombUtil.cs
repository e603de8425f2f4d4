using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Honeycomb blocker rules, checked on every stable frame; bees fly out of broken honeycombs.
	/// Rule: a honeycomb lies under the piece of its cell on the "honeycomb" layer, tagged honeycombN
	/// with N layers; each removal of a piece in its cell takes one layer, and when the last goes its
	/// bees fly to a random cell that can take jam and put jam there.
	/// </summary>
	public static class SodaHoneycombUtil
	{
		public const string LAYER = "honeycomb";

		// Cells the bees in flight are heading for, so two swarms never share one.
		private static List<int> m_listBeeTargetKeys = new List<int> ();

		public static void initHoneycombs ()
		{
			m_listBeeTargetKeys.Clear ();
		}

		/// <summary>
		/// Breaks one layer of each honeycomb hit since the last check (SodaUtil.markTileNeedRemove
		/// marks them); a honeycomb that loses its last layer lets its bees out.
		/// </summary>
		public static void CheckHoneycombFlag ()
		{
			TileMap map = SodaUtil.m_tileMapInstance;
			TileLayer layer = SodaUtil.getLayerByName (LAYER);
			if (layer == null) {
				return;
			}
			for (int nCol = map.getSubBoardStartX (); nCol < map.getSubBoardEndX (); nCol++) {
				for (int nRow = map.getSubBoardStartY (); nRow < map.getSubBoardEndY (); nRow++) {
					int nKey = (int)(map.MapSize.x * nRow + nCol);
					Tile comb = layer.Tiles [nKey];
					if (comb == null || !comb.m_bIsNeedRemove) {
						continue;
					}
					map.m_bGridStableFlag = false;
					layer.Tiles [nKey] = null;
					GameObject.DestroyObject (comb.gameObject);
					Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow));
					ParticleEffectObj.CreateAndShow (pos, enumParticleEffectType.EnumPSEffectType_DelElem, comb.m_strTag).delayRemoveEffect (1.5f);
					int nLayers = int.Parse (comb.m_strTag.Substring (LAYER.Length));
					if (nLayers <= 1) {
						map.delayFlyBees (pos, 0.2f);
						continue;
					}
					Tile newComb = SodaUtil.getTileByTag (LAYER + (nLayers - 1));
					newComb.m_nRow = nRow;
					newComb.m_nCol = nCol;
					newComb.gameObject.transform.position = pos;
					layer.Tiles [nKey] = newComb;
				}
			}
		}

		/// <summary>
		/// Bees carrying jam fly from worldPos to a random cell of the window that can take jam, not
		/// already chosen by other bees, and jam grows there when they land. With no such cell they
		/// stay in the hive.
		/// </summary>
		public static void flyBees (Vector2 worldPos)
		{
			TileMap map = SodaUtil.m_tileMapInstance;
			List<int> listKeys = new List<int> ();
			for (int nCol = map.getSubBoardStartX (); nCol < map.getSubBoardEndX (); nCol++) {
				for (int nRow = map.getSubBoardStartY (); nRow < map.getSubBoardEndY (); nRow++) {
					int nKey = (int)(map.MapSize.x * nRow + nCol);
					if (SodaJamUtil.isCanGrowJam (nKey) && !m_listBeeTargetKeys.Contains (nKey)) {
						listKeys.Add (nKey);
					}
				}
			}
			if (listKeys.Count == 0) {
				return;
			}
			int nTargetKey = listKeys [Random.Range (0, listKeys.Count)];
			m_listBeeTargetKeys.Add (nTargetKey);
			int nWidth = (int)map.MapSize.x;
			Vector2 posTarget = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nTargetKey % nWidth, nTargetKey / nWidth));
			float fFlyTime = 0.5f;
			ParticleEffectObj bees = ParticleEffectObj.CreateAndShow (worldPos, enumParticleEffectType.EnumPSEffectType_FISHFLY_HV);
			SodaJamUtil.addBeeJamToTile (bees);
			LeanTween.move (bees.getEffectGO (), new Vector3 (posTarget.x, posTarget.y, 0f), fFlyTime).setOnComplete (() => {
				m_listBeeTargetKeys.Remove (nTargetKey);
			});
			bees.delayRemoveEffect (fFlyTime);
			SodaJamUtil.delayGrowJam (nTargetKey, fFlyTime);
		}
	}
}
