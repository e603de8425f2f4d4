using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The stalemate check and shuffle animation of SodaUtil.
	/// </summary>
	public partial class SodaUtil
	{
		// Seconds every shuffled piece takes to gather at the centre of the window.
		const float ShuffleGatherTime = 0.3f;

		/// <summary>
		/// Whether the player has a swap that does something: two neighbouring pieces of the window
		/// that may both be dragged and, swapped, make a line or square; with bCheckProp, two props
		/// or a colour bomb and a coloured piece also count, as TileMap.swapOperate takes them.
		/// srcTile and desTile get the first such pair, scanning cells column by column, each with
		/// its right and upper neighbour; both are null when there is none.
		/// </summary>
		public static bool isMatch3Enable (out Tile srcTile, out Tile desTile, bool bCheckProp)
		{
			srcTile = null;
			desTile = null;
			TileMap tileMap = m_tileMapInstance;
			for (int nCol = tileMap.getSubBoardStartX (); nCol < tileMap.getSubBoardEndX (); nCol++) {
				for (int nRow = tileMap.getSubBoardStartY (); nRow < tileMap.getSubBoardEndY (); nRow++) {
					Tile tile = getSwapTile (nRow, nCol);
					if (tile == null) {
						continue;
					}
					Tile[] neighbours = { getSwapTile (nRow, nCol + 1), getSwapTile (nRow + 1, nCol) };
					foreach (Tile other in neighbours) {
						if (other != null && isSwapEnable (tile, other, bCheckProp)) {
							srcTile = tile;
							desTile = other;
							return true;
						}
					}
				}
			}
			return false;
		}

		// The piece of a window cell that the player may drag: as TileMap's press and drag, not a
		// rainbow cake and not under a net, net terrain or trans cover.
		private static Tile getSwapTile (int nRow, int nCol)
		{
			if (nCol >= m_tileMapInstance.getSubBoardEndX () || nRow >= m_tileMapInstance.getSubBoardEndY ()) {
				return null;
			}
			int nKey = getGridKey (nRow, nCol);
			Tile tile = getLayerTile (getLayerByName (TileLayerNames.ELEM), nKey);
			if (tile == null || tile.m_strTag == MapBlockItemTag.RAINBOWCAKE) {
				return null;
			}
			if (hasTileInLayers (nKey, TileLayerNames.NET, TileLayerNames.NETTERRAIN, TileLayerNames.TRANS)) {
				return null;
			}
			return tile;
		}

		// A prop as TileMap.swapOperate tells it: "elem" and "_" in the tag, and not a bottle.
		private static bool isSwapProp (Tile tile)
		{
			string strTag = tile.gameObject.tag;
			return strTag.Contains ("elem") && strTag.Contains ("_") && !strTag.Contains ("_bottle");
		}

		private static bool isColourBombSwap (Tile bomb, Tile other)
		{
			return bomb.m_enumPropType == enumPROPTYPE.PropType_5 && other.m_strSamekindSubTag != string.Empty;
		}

		private static bool isSwapEnable (Tile tileA, Tile tileB, bool bCheckProp)
		{
			if (bCheckProp) {
				if (isSwapProp (tileA) && isSwapProp (tileB)) {
					return true;
				}
				if (isColourBombSwap (tileA, tileB) || isColourBombSwap (tileB, tileA)) {
					return true;
				}
			}
			Tile src = tileA;
			Tile des = tileB;
			swapTileInMemory (ref src, ref des);
			bool bMatch = m_tileMapInstance.isCanMatch3 (src) || m_tileMapInstance.isCanMatch3 (des);
			swapTileInMemory (ref src, ref des);
			return bMatch;
		}

		/// <summary>
		/// Both pieces have already swapped cells in memory; each flies to its new cell.
		/// </summary>
		public static void SuffleSwapTwoTile (ref Tile srcTile, ref Tile desTile)
		{
			SuffleSingleTile (ref srcTile);
			SuffleSingleTile (ref desTile);
		}

		/// <summary>
		/// The piece flies to the centre of the window and then, by TileMap.delayShuffle, on to its
		/// own cell; it is unstable until it lands.
		/// </summary>
		public static void SuffleSingleTile (ref Tile tile)
		{
			TileMap tileMap = m_tileMapInstance;
			Vector2 posFirst = GetGridIndexPosInWorldSpace (new Vector2 (tileMap.getSubBoardStartX (), tileMap.getSubBoardStartY ()));
			Vector2 posLast = GetGridIndexPosInWorldSpace (new Vector2 (tileMap.getSubBoardEndX () - 1, tileMap.getSubBoardEndY () - 1));
			TILEPOINT centre = new TILEPOINT ();
			centre.pos = (posFirst + posLast) / 2f;
			TILEPOINT end = new TILEPOINT ();
			end.pos = GetGridIndexPosInWorldSpace (new Vector2 (tile.m_nCol, tile.m_nRow));
			tile.m_bStableFlag = false;
			LeanTween.move (tile.gameObject, centre.pos, ShuffleGatherTime).setEase (LeanTweenType.easeInQuad);
			tileMap.delayShuffle (new object[] { tile, centre, end }, ShuffleGatherTime);
		}

		/// <summary>
		/// Tween callback: the shuffled piece of the given GameObject has landed.
		/// </summary>
		public static void resetSuffleTileFlag (object obj)
		{
			setStableFlag (obj);
		}

		/// <summary>
		/// Seconds of the flight from the centre to the piece's cell: longer the farther it goes.
		/// </summary>
		public static float getShuffleTime2 (float fDistance)
		{
			return 0.25f + 0.05f * fDistance;
		}
	}
}
