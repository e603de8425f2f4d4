using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The end of a won level in SodaUtil: the props left on the board fire, then each move left
	/// turns a piece into a line piece.
	/// </summary>
	public partial class SodaUtil
	{
		// Seconds between two pieces turned into line pieces.
		const float MovesToPropInterval = 0.15f;

		/// <summary>
		/// Fires one prop left on the board (4H, 4V, T, colour bomb or fish; a 2T is fired by
		/// TileMap.UpdateProp2T) by marking it, so that RemoveMatch3 calls useProp and
		/// delAllNeedRemoveElems removes it. Returns whether one was found; none found means the
		/// auto run has finished with the props.
		/// </summary>
		public static bool useAutoProp ()
		{
			TileLayer elemLayer = getLayerByName (TileLayerNames.ELEM);
			bool bFound = false;
			for (int x = m_tileMapInstance.getSubBoardStartX (); x < m_tileMapInstance.getSubBoardEndX () && !bFound; x++) {
				for (int y = m_tileMapInstance.getSubBoardStartY (); y < m_tileMapInstance.getSubBoardEndY (); y++) {
					Tile tile = elemLayer.Tiles [getGridKey (y, x)];
					if (tile == null || tile.m_bIsNeedRemove || !tile.m_bStableFlag) {
						continue;
					}
					enumPROPTYPE type = tile.m_enumPropType;
					if (type == enumPROPTYPE.PropType_NULL || type == enumPROPTYPE.PropType_2T) {
						continue;
					}
					markTileNeedRemove (ref tile);
					bFound = true;
					break;
				}
			}
			m_tileMapInstance.m_bUseAutoPropFinished = !bFound;
			return bFound;
		}

		/// <summary>
		/// Picks one plain piece per move left (at most all of them), at random, and turns them into
		/// line pieces one after another. The picked pieces are held unstable until turned, so the
		/// board waits and this is not started again meanwhile. With no plain piece left the moves
		/// are dropped, so the level can end.
		/// </summary>
		public static void restMoveToProp ()
		{
			List<Tile> allBasicTiles = new List<Tile> ();
			m_tileMapInstance.getAllBasicTiles (ref allBasicTiles);
			if (allBasicTiles.Count == 0) {
				LevelDataMapUtil.instance.m_nCurMoves = 0;
				return;
			}
			int nCount = Math.Min (LevelDataMapUtil.instance.m_nCurMoves, allBasicTiles.Count);
			List<int> indexs = new List<int> ();
			for (int i = 0; i < allBasicTiles.Count; i++) {
				indexs.Add (i);
			}
			List<int> randomIndexs = new List<int> ();
			for (int i = 0; i < nCount; i++) {
				int n = UnityEngine.Random.Range (0, indexs.Count);
				randomIndexs.Add (indexs [n]);
				indexs.RemoveAt (n);
				allBasicTiles [randomIndexs [i]].m_bStableFlag = false;
			}
			m_tileMapInstance.handleMovesToPropTimer (MovesToPropInterval, allBasicTiles, randomIndexs, 0);
		}

		/// <summary>
		/// Turns the picked piece nIndex into a line piece of its colour (row or column, even
		/// chances) and spends a move for it, then schedules the next one. A piece no longer in
		/// its cell as a plain piece is skipped and its move kept for a later round.
		/// </summary>
		public static void handleMovesToProp (List<Tile> allBasicTiles, List<int> randomIndexs, int nIndex)
		{
			Tile tile = allBasicTiles [randomIndexs [nIndex]];
			TileLayer elemLayer = getLayerByName (TileLayerNames.ELEM);
			if (tile != null && elemLayer.Tiles [getGridKey (tile.m_nRow, tile.m_nCol)] == tile) {
				tile.m_bStableFlag = true;
				if (!tile.m_bIsNeedRemove && tile.m_enumPropType == enumPROPTYPE.PropType_NULL) {
					string strTag = tile.m_strTag + (UnityEngine.Random.Range (0, 100) < 50 ? "_4H" : "_4V");
					Tile propTile = getTileByTag (strTag);
					replaceTileSrcToDes (tile, ref propTile);
					useEffect (propTile, enumParticleEffectType.EnumPSEffectType_CreateProp);
					m_tileMapInstance.setPropScaleComplete1 (propTile.gameObject);
					LevelDataMapUtil.instance.m_nCurMoves--;
					if (LevelDataMapUtil.instance.m_GameSceneUI != null) {
						LevelDataMapUtil.instance.m_GameSceneUI.moveCount = LevelDataMapUtil.instance.m_nCurMoves;
					}
				}
			}
			if (nIndex + 1 < randomIndexs.Count) {
				m_tileMapInstance.handleMovesToPropTimer (MovesToPropInterval, allBasicTiles, randomIndexs, nIndex + 1);
			}
		}
	}
}
