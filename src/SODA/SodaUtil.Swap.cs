using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The swap and removal helpers of SodaUtil: moving pieces between cells in memory, marking
	/// them for removal, scores and the praise effects.
	/// </summary>
	public partial class SodaUtil
	{
		/// <summary>
		/// Marks a tile of any layer for removal. A matched piece in its cell hits the blockers next
		/// to it; then a net or trans cover over it takes the hit instead, or the blockers under it
		/// are hit too.
		/// </summary>
		public static void markTileNeedRemove (ref Tile tile)
		{
			if (tile == null || tile.m_bIsNeedRemove) {
				return;
			}
			if (tile.m_bGridElemFlag && tile.isGridElem ()) {
				hitBlockersNextToMatch (tile);
				if (handleNetTile (getGridKey (tile.m_nRow, tile.m_nCol)) || hitBlockersOfPiece (tile)) {
					return;
				}
			}
			tile.m_bIsNeedRemove = true;
		}

		/// <summary>
		/// Swaps two pieces' cells in the elem layer, and the caller's references with them, so
		/// that each reference names the piece now in its own old cell. Nothing moves on screen.
		/// </summary>
		public static void swapTileInMemory (ref Tile srcTile, ref Tile desTile)
		{
			TileLayer elemLayer = getLayerByName ("elem");
			int nSrcRow = srcTile.m_nRow;
			int nSrcCol = srcTile.m_nCol;
			string strSrcDir = srcTile.m_dirTag;
			srcTile.m_nRow = desTile.m_nRow;
			srcTile.m_nCol = desTile.m_nCol;
			srcTile.m_dirTag = desTile.m_dirTag;
			desTile.m_nRow = nSrcRow;
			desTile.m_nCol = nSrcCol;
			desTile.m_dirTag = strSrcDir;
			elemLayer.Tiles [getGridKey (srcTile.m_nRow, srcTile.m_nCol)] = srcTile;
			elemLayer.Tiles [getGridKey (desTile.m_nRow, desTile.m_nCol)] = desTile;
			Tile temp = srcTile;
			srcTile = desTile;
			desTile = temp;
		}

		/// <summary>
		/// Puts desTile in srcTile's cell and removes srcTile.
		/// </summary>
		public static void replaceTileSrcToDes (Tile srcTile, ref Tile desTile)
		{
			desTile.m_nRow = srcTile.m_nRow;
			desTile.m_nCol = srcTile.m_nCol;
			desTile.m_dirTag = srcTile.m_dirTag;
			desTile.gameObject.transform.position = GetGridIndexPosInWorldSpace (new Vector2 (srcTile.m_nCol, srcTile.m_nRow));
			TileLayer elemLayer = getLayerByName ("elem");
			int nKey = getGridKey (srcTile.m_nRow, srcTile.m_nCol);
			if (elemLayer.Tiles [nKey] == srcTile) {
				elemLayer.Tiles [nKey] = desTile;
			}
			srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
			GameObject.DestroyObject (srcTile.gameObject);
		}

		/// <summary>
		/// Tween callback: the tile of the given GameObject is at rest.
		/// </summary>
		public static void setStableFlag (object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null) {
				return;
			}
			Tile tile = go.GetComponent<Tile> ();
			if (tile != null) {
				tile.m_bStableFlag = true;
			}
		}

		/// <summary>
		/// Whether tile lies on a line of three or a square; chain is not used.
		/// </summary>
		public static bool checkSelfMatch (Tile tile, List<Tile> chain)
		{
			return m_tileMapInstance.isCanMatch3 (tile);
		}

		/// <summary>
		/// Points for one removed or collected tile: a piece gives 60, a blocker or goal 100.
		/// </summary>
		public static int getScore (string strTag)
		{
			if (string.IsNullOrEmpty (strTag)) {
				return 0;
			}
			if (strTag.StartsWith ("elem")) {
				return 60;
			}
			string[] scored = { "net", "coc", "ice", "cookie", "trans", "bubble", "jam", "balloon", "rainbowcake", "pretzel", "nut", "bear" };
			foreach (string strKind in scored) {
				if (strTag.Contains (strKind)) {
					return 100;
				}
			}
			return 0;
		}

		public static void useEffect (Vector2 pos, enumParticleEffectType effectType)
		{
			ParticleEffectObj effect = ParticleEffectObj.CreateAndShow (pos, effectType);
			effect.delayRemoveEffect (1.5f);
		}

		public static void useEffect (Tile tile, enumParticleEffectType effectType)
		{
			ParticleEffectObj effect = ParticleEffectObj.CreateAndShow (tile, effectType);
			effect.delayRemoveEffect (1.5f);
		}
	}
}
