using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The blockers of SodaUtil: what a piece removed from its cell does to the blockers on and
	/// next to it, and the growing blockers (net terrain and chocolate spread after a move that
	/// broke none of their kind).
	/// </summary>
	public partial class SodaUtil
	{
		/// <summary>
		/// A piece in its cell is about to be removed. A trans cover over it takes the hit and keeps
		/// it (true); otherwise the ice and honeycomb under it lose a layer.
		/// </summary>
		private static bool hitBlockersOfPiece (Tile tile)
		{
			int nKey = getGridKey (tile.m_nRow, tile.m_nCol);
			Tile transTile = getLayerTile (getLayerByName (TileLayerNames.TRANS), nKey);
			if (transTile != null) {
				markTileNeedRemove (ref transTile);
				// A chain piece may have been sent flying to its new prop; it stays in its cell.
				tile.gameObject.transform.position = GetGridIndexPosInWorldSpace (new Vector2 (tile.m_nCol, tile.m_nRow));
				return true;
			}
			hitLayerTile (TileLayerNames.ICE, nKey);
			hitLayerTile (SodaHoneycombUtil.LAYER, nKey);
			return false;
		}

		/// <summary>
		/// A piece a match removes (remove type 31), covered or not, hits the chocolate, cookies,
		/// pretzels and balloons next to it, and catches the birds and gingermen there that are
		/// not falling.
		/// </summary>
		private static void hitBlockersNextToMatch (Tile tile)
		{
			if (tile.m_nRemoveType != 31) {
				return;
			}
			TileLayer elemLayer = getLayerByName (TileLayerNames.ELEM);
			foreach (int nKey in getNeighbourKeys (tile.m_nRow, tile.m_nCol)) {
				hitLayerTile (TileLayerNames.COC, nKey);
				hitLayerTile (TileLayerNames.COOKIE, nKey);
				Tile elemTile = elemLayer.Tiles [nKey];
				if (elemTile == null || elemTile.m_dropPath.Count > 0) {
					continue;
				}
				if (elemTile.m_strTag == MapBlockItemTag.PRETZEL || elemTile.m_strTag == MapBlockItemTag.BALLOON
					|| elemTile.isGingerman () || (elemTile.m_strTag.Contains ("elem") && elemTile.m_strTag.Contains (MapBlockItemTag.BIRD))) {
					markTileNeedRemove (ref elemTile);
				}
			}
		}

		private static void hitLayerTile (string strLayerName, int nKey)
		{
			Tile tile = getLayerTile (getLayerByName (strLayerName), nKey);
			if (tile != null) {
				markTileNeedRemove (ref tile);
			}
		}

		/// <summary>
		/// Net terrain spreads over one free piece next to it.
		/// </summary>
		public static void growNetTerrain ()
		{
			int nKey = getMaxJointKey (TileLayerNames.NETTERRAIN, "netTerrain");
			if (nKey < 0) {
				return;
			}
			raiseGrownTarget ("netTerrain");
			m_tileMapInstance.handleGrowNetTerrain (nKey);
		}

		/// <summary>
		/// White chocolate (coc1..coc4) eats one free piece next to it and puts coc1 there.
		/// </summary>
		public static void growWhiteCoc ()
		{
			int nKey = getMaxJointKey (TileLayerNames.COC, "coc");
			if (nKey < 0) {
				return;
			}
			raiseGrownTarget (TargetElemTags.COC1);
			m_tileMapInstance.handleGrowCOC (nKey, TargetElemTags.COC1);
		}

		public static void growBlackCoc ()
		{
			int nKey = getMaxJointKey (TileLayerNames.COC, TargetElemTags.BLACKCOC);
			if (nKey < 0) {
				return;
			}
			raiseGrownTarget (TargetElemTags.BLACKCOC);
			m_tileMapInstance.handleGrowCOC (nKey, TargetElemTags.BLACKCOC);
		}

		/// <summary>
		/// A grown blocker is one more to collect: its goal's count goes up (handleGrow* only
		/// corrects the TARGETPARAMS counters).
		/// </summary>
		private static void raiseGrownTarget (string strTag)
		{
			if (LevelDataMapUtil.instance.isTargetType (strTag)) {
				LevelDataMapUtil.instance.addCollectTargetNum (strTag, 0, 1);
			}
		}

		/// <summary>
		/// The cell a blocker grows into: among the free pieces next to a tile of the layer whose
		/// tag starts with strTagStart, the one with most such tiles around it (ties at random);
		/// -1 when there is none. A free piece is a plain piece under no cover, chocolate or cookie.
		/// </summary>
		private static int getMaxJointKey (string strLayerName, string strTagStart)
		{
			TileLayer layer = getLayerByName (strLayerName);
			if (layer == null) {
				return -1;
			}
			TileLayer elemLayer = getLayerByName (TileLayerNames.ELEM);
			List<int> listMaxKeys = new List<int> ();
			int nMaxJoints = 1;
			for (int nCol = m_tileMapInstance.getSubBoardStartX (); nCol < m_tileMapInstance.getSubBoardEndX (); nCol++) {
				for (int nRow = m_tileMapInstance.getSubBoardStartY (); nRow < m_tileMapInstance.getSubBoardEndY (); nRow++) {
					int nKey = getGridKey (nRow, nCol);
					Tile elemTile = elemLayer.Tiles [nKey];
					if (elemTile == null || elemTile.m_bIsNeedRemove || elemTile.m_enumPropType != enumPROPTYPE.PropType_NULL
						|| elemTile.m_strSamekindSubTag == string.Empty
						|| hasTileInLayers (nKey, "net", "netTerrain", "trans", "coc", "cookie")) {
						continue;
					}
					int nJoints = getNeighbourKeys (nRow, nCol).FindAll (
						k => layer.Tiles [k] != null && layer.Tiles [k].m_strTag.StartsWith (strTagStart)).Count;
					if (nJoints > nMaxJoints) {
						nMaxJoints = nJoints;
						listMaxKeys.Clear ();
					}
					if (nJoints == nMaxJoints) {
						listMaxKeys.Add (nKey);
					}
				}
			}
			if (listMaxKeys.Count == 0) {
				return -1;
			}
			return listMaxKeys [UnityEngine.Random.Range (0, listMaxKeys.Count)];
		}
	}
}
