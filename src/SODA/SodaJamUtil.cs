using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Jam blocker rules: jam on the "jam" layer spreads into cells cleared by matches and props that touch it.
	/// A match, blast area or colour-bomb swap touches jam when one of its cells has jam at the
	/// time of the hit; jam then grows, a moment later, into each of its cells that can take jam.
	/// </summary>
	public static class SodaJamUtil
	{
		private static TileLayer getJamLayer ()
		{
			return SodaUtil.getLayerByName (TileLayerNames.JAM);
		}

		private static bool isMapKey (int key)
		{
			TileMap map = SodaUtil.m_tileMapInstance;
			return key >= 0 && key < (int)(map.MapSize.x * map.MapSize.y);
		}

		private static int getKey (Tile tile)
		{
			return (int)(SodaUtil.m_tileMapInstance.MapSize.x * tile.m_nRow + tile.m_nCol);
		}

		/// <summary>
		/// False with no jam layer or a key off the map (fish lines pass unclamped keys).
		/// </summary>
		public static bool isJamGrid (int key)
		{
			TileLayer jamLayer = getJamLayer ();
			return jamLayer != null && isMapKey (key) && jamLayer.Tiles [key] != null;
		}

		public static bool isJamGridByTile (Tile tile)
		{
			return isJamGrid (getKey (tile));
		}

		/// <summary>
		/// A board cell (not meta) of a map with a jam layer that has no jam yet.
		/// </summary>
		public static bool isCanGrowJam (int key)
		{
			TileLayer jamLayer = getJamLayer ();
			if (jamLayer == null || !isMapKey (key) || jamLayer.Tiles [key] != null) {
				return false;
			}
			int nWidth = (int)SodaUtil.m_tileMapInstance.MapSize.x;
			return !SodaUtil.isMetaGrid (key / nWidth, key % nWidth);
		}

		/// <summary>
		/// The jam goal of the current map: every cell jam can still grow into.
		/// </summary>
		public static int getLevelCanJamGrids ()
		{
			TileMap map = SodaUtil.m_tileMapInstance;
			int nCount = 0;
			for (int key = 0; key < (int)(map.MapSize.x * map.MapSize.y); key++) {
				if (isCanGrowJam (key)) {
					nCount++;
				}
			}
			return nCount;
		}

		private static bool isChainOnJam (List<Tile> chain)
		{
			foreach (Tile tile in chain) {
				if (isJamGridByTile (tile)) {
					return true;
				}
			}
			return false;
		}

		public static void checkGrowJam (ref List<Tile> chain)
		{
			if (!isChainOnJam (chain)) {
				return;
			}
			foreach (Tile tile in chain) {
				delayGrowJam (getKey (tile), 0.1f);
			}
		}

		/// <summary>
		/// A fish in a match that touches jam carries bees with jam: it spreads jam where it lands.
		/// </summary>
		public static void checkJamFish (ref List<Tile> chain)
		{
			if (!isChainOnJam (chain)) {
				return;
			}
			foreach (Tile tile in chain) {
				if (tile.m_enumPropType == enumPROPTYPE.PropType_FISH) {
					tile.m_bJamBeeFlag = true;
					tile.m_bNeedGrowJam = true;
				}
			}
		}

		/// <summary>
		/// The cells of a line blast through centreKey, as swap4VandT (nHalfWidth 1) and
		/// swap4Vand4H (0) clear them: columns and rows of width 2 * nHalfWidth + 1 inside the
		/// window, each ray ending after a pretzel.
		/// </summary>
		private static List<int> getBlastKeys (int centreKey, int nHalfWidth)
		{
			TileMap map = SodaUtil.m_tileMapInstance;
			int nWidth = (int)map.MapSize.x;
			int nRow = centreKey / nWidth;
			int nCol = centreKey % nWidth;
			int nStartX = map.getSubBoardStartX ();
			int nStartY = map.getSubBoardStartY ();
			int nEndX = map.getSubBoardEndX ();
			int nEndY = map.getSubBoardEndY ();
			List<int> keys = new List<int> ();
			for (int i = -nHalfWidth; i <= nHalfWidth; i++) {
				int c = nCol + i;
				if (c >= nStartX && c < nEndX) {
					addRay (keys, nRow, c, -1, 0, nStartY, nEndY, nWidth);
					addRay (keys, nRow + 1, c, 1, 0, nStartY, nEndY, nWidth);
				}
				int r = nRow + i;
				if (r >= nStartY && r < nEndY) {
					addRay (keys, r, nCol - 1, 0, -1, nStartX, nEndX, nWidth);
					addRay (keys, r, nCol + 1, 0, 1, nStartX, nEndX, nWidth);
				}
			}
			return keys;
		}

		// Cells from (nRow, nCol) on in one direction while the moving coordinate is in [nMin, nEnd).
		private static void addRay (List<int> keys, int nRow, int nCol, int nRowStep, int nColStep, int nMin, int nEnd, int nWidth)
		{
			while (true) {
				int nMoving = nRowStep != 0 ? nRow : nCol;
				if (nMoving < nMin || nMoving >= nEnd) {
					return;
				}
				int key = nWidth * nRow + nCol;
				keys.Add (key);
				if (SodaPretzelUtil.isPretzelKey (key)) {
					return;
				}
				nRow += nRowStep;
				nCol += nColStep;
			}
		}

		private static void growJamInBlast (List<int> keys)
		{
			bool bJam = false;
			foreach (int key in keys) {
				bJam |= isJamGrid (key);
			}
			if (!bJam) {
				return;
			}
			foreach (int key in keys) {
				delayGrowJam (key, 0.1f);
			}
		}

		public static void checkJamGridProp4HVandT (int key)
		{
			growJamInBlast (getBlastKeys (key, 1));
		}

		public static void checkJamGridProp4Vand4H (int key)
		{
			growJamInBlast (getBlastKeys (key, 0));
		}

		/// <summary>
		/// A colour bomb swapped on jam spreads jam to each piece it takes.
		/// </summary>
		public static void checkProp5TargetJamEnable (Tile srcTile, Tile desTile, Tile targetTile)
		{
			if (isJamGridByTile (srcTile) || isJamGridByTile (desTile)) {
				delayGrowJam (getKey (targetTile), 0.15f);
			}
		}

		/// <summary>
		/// Jam grows into the cell after fDelayTime, with its grow effect; cells that cannot take
		/// jam are skipped, so the count stays within the jam goal.
		/// </summary>
		public static void delayGrowJam (int key, float fDelayTime)
		{
			if (!isCanGrowJam (key)) {
				return;
			}
			TileMap.GetInstance ().delayGrowJam (key, fDelayTime);
			TileMap.GetInstance ().delayPlayJamGrowEffect (key, fDelayTime);
		}

		/// <summary>
		/// Shows bees with jam riding on a flying effect.
		/// </summary>
		public static void addBeeJamToTile (ParticleEffectObj flyEffect)
		{
			GameObject goBees = new GameObject ("beeJam");
			goBees.AddComponent<SpriteRenderer> ();
			goBees.transform.SetParent (flyEffect.getEffectGO ().transform);
			goBees.transform.position = flyEffect.getEffectGO ().transform.position;
		}
	}
}
