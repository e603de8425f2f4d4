using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The board core of SodaUtil: the current map, its layers, grid geometry, the tile factories
	/// and the chain finders that every match test rests on.
	/// </summary>
	public partial class SodaUtil
	{
		public static TileMap m_tileMapInstance;

		public static void InitTileMapInstance (TileMap tileMap)
		{
			m_tileMapInstance = tileMap;
		}

		/// <summary>
		/// A new empty layer under the map, one slot a cell. The caller names and registers it.
		/// </summary>
		public static TileLayer CreateLayer (TileMap tileMap)
		{
			GameObject go = new GameObject ();
			go.transform.SetParent (tileMap.transform);
			go.transform.position = tileMap.transform.position;
			TileLayer layer = go.AddComponent<TileLayer> ();
			layer.Tiles = new Tile[(int)(tileMap.MapSize.x * tileMap.MapSize.y)];
			return layer;
		}

		public static TileLayer getLayerByName (string strLayerName)
		{
			TileLayer layer = null;
			if (m_tileMapInstance == null || strLayerName == null) {
				return null;
			}
			m_tileMapInstance.m_dictTileLayers.TryGetValue (strLayerName, out layer);
			return layer;
		}

		/// <summary>
		/// The layer's tiles inside the current window; an empty list when the layer is missing.
		/// </summary>
		public static void getAllTilesByLayerName (string strLayerName, out List<Tile> tileList)
		{
			tileList = new List<Tile> ();
			TileLayer layer = getLayerByName (strLayerName);
			if (layer == null) {
				return;
			}
			for (int nCol = m_tileMapInstance.getSubBoardStartX (); nCol < m_tileMapInstance.getSubBoardEndX (); nCol++) {
				for (int nRow = m_tileMapInstance.getSubBoardStartY (); nRow < m_tileMapInstance.getSubBoardEndY (); nRow++) {
					Tile tile = layer.Tiles [(int)(m_tileMapInstance.MapSize.x * nRow + nCol)];
					if (tile != null) {
						tileList.Add (tile);
					}
				}
			}
		}

		/// <summary>
		/// Makes a new tile of the given kind under the current map; the caller places it.
		/// </summary>
		public static Tile getTileByTag (string strTag)
		{
			if (string.IsNullOrEmpty (strTag)) {
				return null;
			}
			GameObject go = new GameObject ();
			go.name = strTag;
			if (m_tileMapInstance != null) {
				go.transform.SetParent (m_tileMapInstance.transform);
			}
			SpriteRenderer renderer = go.AddComponent<SpriteRenderer> ();
			if (LevelDataMapUtil.instance != null) {
				renderer.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
			}
			renderer.sortingLayerName = "Default";
			renderer.sortingOrder = 20;
			Tile tile = go.AddComponent<Tile> ();
			tile.setTag (strTag);
			if (strTag.Contains ("_fish")) {
				tile.m_enumPropType = enumPROPTYPE.PropType_FISH;
			} else if (strTag.Contains ("_4V")) {
				tile.m_enumPropType = enumPROPTYPE.PropType_4V;
			} else if (strTag.Contains ("_4H")) {
				tile.m_enumPropType = enumPROPTYPE.PropType_4H;
			} else if (strTag.Contains ("_T")) {
				tile.m_enumPropType = enumPROPTYPE.PropType_T;
			} else if (strTag.Contains ("_5")) {
				tile.m_enumPropType = enumPROPTYPE.PropType_5;
			}
			return tile;
		}

		/// <summary>
		/// A plain piece of one of the level's drop colours.
		/// </summary>
		public static Tile getRandomTile (out string strElemTag)
		{
			strElemTag = LevelDropParamLoader.getInstance ().getRandomDropElemTag ();
			return getTileByTag (strElemTag);
		}

		// Grid index vectors are (col, row); row 0 is the bottom row. The board is centred on the
		// map's position; a big board is laid out so that the map position 9 - c - 0.5 puts the
		// centre c of a 9x9 window at the world origin.
		private static Vector2 getBoardHalfSize ()
		{
			Vector2 tileSize = m_tileMapInstance.TileSize;
			if (m_tileMapInstance.m_bBigBoardFlag) {
				return new Vector2 (9f * tileSize.x, 9f * tileSize.y);
			}
			return new Vector2 (m_tileMapInstance.MapSize.x * tileSize.x / 2f, m_tileMapInstance.MapSize.y * tileSize.y / 2f);
		}

		/// <summary>
		/// The world position of the centre of grid cell (col, row).
		/// </summary>
		public static Vector2 GetGridIndexPosInWorldSpace (Vector2 gridIndex)
		{
			Vector3 origin = m_tileMapInstance.transform.position;
			Vector2 tileSize = m_tileMapInstance.TileSize;
			Vector2 half = getBoardHalfSize ();
			return new Vector2 (origin.x + (gridIndex.x + 0.5f) * tileSize.x - half.x, origin.y + (gridIndex.y + 0.5f) * tileSize.y - half.y);
		}

		/// <summary>
		/// The (col, row) of the cell holding a world position; may lie outside the map.
		/// </summary>
		public static Vector2 TransformPositionToGridIndex (Vector2 worldPos)
		{
			Vector3 origin = m_tileMapInstance.transform.position;
			Vector2 tileSize = m_tileMapInstance.TileSize;
			Vector2 half = getBoardHalfSize ();
			float fCol = (float)Math.Floor ((worldPos.x - origin.x + half.x) / tileSize.x);
			float fRow = (float)Math.Floor ((worldPos.y - origin.y + half.y) / tileSize.y);
			return new Vector2 (fCol, fRow);
		}

		public static Vector2 ClampGridIndex (Vector2 gridIndex)
		{
			int nCol = (int)Mathf.Clamp (gridIndex.x, 0, m_tileMapInstance.MapSize.x - 1);
			int nRow = (int)Mathf.Clamp (gridIndex.y, 0, m_tileMapInstance.MapSize.y - 1);
			return new Vector2 (nCol, nRow);
		}

		public static bool IsInTileMap (Vector2 worldPos)
		{
			Vector3 origin = m_tileMapInstance.transform.position;
			Vector2 tileSize = m_tileMapInstance.TileSize;
			Vector2 half = getBoardHalfSize ();
			float fLeft = origin.x - half.x;
			float fBottom = origin.y - half.y;
			return worldPos.x >= fLeft && worldPos.x <= fLeft + m_tileMapInstance.MapSize.x * tileSize.x
				&& worldPos.y >= fBottom && worldPos.y <= fBottom + m_tileMapInstance.MapSize.y * tileSize.y;
		}

		private static int getGridKey (int nRow, int nCol)
		{
			return (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
		}

		private static bool isInMap (int nRow, int nCol)
		{
			return nRow >= 0 && nCol >= 0 && nRow < m_tileMapInstance.MapSize.y && nCol < m_tileMapInstance.MapSize.x;
		}

		private static Tile getLayerTile (TileLayer layer, int nKey)
		{
			if (layer == null) {
				return null;
			}
			return layer.Tiles [nKey];
		}

		/// <summary>
		/// The keys of the cells above, below, right and left of a cell, those on the map.
		/// </summary>
		public static List<int> getNeighbourKeys (int nRow, int nCol)
		{
			List<int> keys = new List<int> ();
			int[] rowSteps = { 1, -1, 0, 0 };
			int[] colSteps = { 0, 0, 1, -1 };
			for (int i = 0; i < 4; i++) {
				if (isInMap (nRow + rowSteps [i], nCol + colSteps [i])) {
					keys.Add (getGridKey (nRow + rowSteps [i], nCol + colSteps [i]));
				}
			}
			return keys;
		}

		/// <summary>
		/// Whether any of the named layers holds a tile in the cell.
		/// </summary>
		public static bool hasTileInLayers (int nKey, params string[] layerNames)
		{
			foreach (string strLayer in layerNames) {
				if (getLayerTile (getLayerByName (strLayer), nKey) != null) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A cell of the meta layer is not part of the board.
		/// </summary>
		public static bool isMetaGrid (int nRow, int nCol)
		{
			if (!isInMap (nRow, nCol)) {
				return false;
			}
			return getLayerTile (getLayerByName ("meta"), getGridKey (nRow, nCol)) != null;
		}

		/// <summary>
		/// An open board cell with no piece and no blocker that fills the whole cell.
		/// </summary>
		public static bool isNeedFillGrid (int nRow, int nCol)
		{
			int nKey = getGridKey (nRow, nCol);
			if (isMetaGrid (nRow, nCol)) {
				return false;
			}
			if (getLayerTile (getLayerByName ("elem"), nKey) != null) {
				return false;
			}
			return getLayerTile (getLayerByName ("coc"), nKey) == null && getLayerTile (getLayerByName ("cookie"), nKey) == null;
		}

		/// <summary>
		/// A piece may enter a board cell that no cover, chocolate or cookie holds.
		/// </summary>
		public static bool isCanDropGrid (int nRow, int nCol)
		{
			if (!isInMap (nRow, nCol) || isMetaGrid (nRow, nCol)) {
				return false;
			}
			return !hasTileInLayers (getGridKey (nRow, nCol), "coc", "cookie", "net", "netTerrain", "trans");
		}

		/// <summary>
		/// The way pieces move through the cell, read from its fall path: towards the next cell of
		/// the path, or for the last cell, on from the previous one. A one-cell path falls down.
		/// </summary>
		public static enumDropDir getGridDropDir (int nRow, int nCol)
		{
			string strDirTag = getDirTagByGrid (nRow, nCol);
			List<Tile> listDir;
			if (strDirTag == string.Empty || !m_tileMapInstance.m_dictTilesDir.TryGetValue (strDirTag, out listDir) || listDir.Count < 2) {
				return enumDropDir.DropDir_TB;
			}
			int nIndex = listDir.FindIndex (t => t.m_nRow == nRow && t.m_nCol == nCol);
			Tile from = nIndex < listDir.Count - 1 ? listDir [nIndex] : listDir [nIndex - 1];
			Tile to = nIndex < listDir.Count - 1 ? listDir [nIndex + 1] : listDir [nIndex];
			if (to.m_nRow > from.m_nRow) {
				return enumDropDir.DropDir_BT;
			}
			if (to.m_nCol > from.m_nCol) {
				return enumDropDir.DropDir_LR;
			}
			if (to.m_nCol < from.m_nCol) {
				return enumDropDir.DropDir_RL;
			}
			return enumDropDir.DropDir_TB;
		}

		public static string getDirTagByGrid (int nRow, int nCol)
		{
			Tile dirTile = getLayerTile (getLayerByName ("dir"), getGridKey (nRow, nCol));
			if (dirTile == null) {
				return string.Empty;
			}
			return dirTile.m_dirTag;
		}

		private static bool isInCurWindow (int nRow, int nCol)
		{
			return nCol >= m_tileMapInstance.getSubBoardStartX () && nCol < m_tileMapInstance.getSubBoardEndX ()
				&& nRow >= m_tileMapInstance.getSubBoardStartY () && nRow < m_tileMapInstance.getSubBoardEndY ();
		}

		/// <summary>
		/// The same-kind neighbour of tile at a cell, or null. Runs stay inside the current window;
		/// a tile outside it (a big board being filled) is matched over the whole map.
		/// </summary>
		private static Tile getSameKindTile (Tile tile, int nRow, int nCol)
		{
			bool bInside = isInCurWindow (tile.m_nRow, tile.m_nCol) ? isInCurWindow (nRow, nCol) : isInMap (nRow, nCol);
			if (!bInside) {
				return null;
			}
			Tile other = getLayerTile (getLayerByName ("elem"), getGridKey (nRow, nCol));
			if (other == null || other.m_bIsNeedRemove || string.IsNullOrEmpty (tile.m_strSamekindSubTag)) {
				return null;
			}
			return isSameKindByType (tile.m_strSamekindSubTag, other.m_strSamekindSubTag) ? other : null;
		}

		// The tile first, then its run in the -step direction, then in the +step direction.
		private static int getLineChain (Tile tile, List<Tile> chain, int nRowStep, int nColStep)
		{
			chain.Add (tile);
			for (int nSign = -1; nSign <= 1; nSign += 2) {
				int nRow = tile.m_nRow + nSign * nRowStep;
				int nCol = tile.m_nCol + nSign * nColStep;
				Tile next = getSameKindTile (tile, nRow, nCol);
				while (next != null) {
					chain.Add (next);
					nRow += nSign * nRowStep;
					nCol += nSign * nColStep;
					next = getSameKindTile (tile, nRow, nCol);
				}
			}
			return chain.Count;
		}

		/// <summary>
		/// Adds tile and its horizontal run of the same kind to chain; returns the run's length.
		/// </summary>
		public static int getHorizontalChain (Tile tile, List<Tile> chain)
		{
			return getLineChain (tile, chain, 0, 1);
		}

		public static int getVerticalChain (Tile tile, List<Tile> chain)
		{
			return getLineChain (tile, chain, 1, 0);
		}

		// A new list of the runs that pass the test, without the shared anchor twice.
		private static List<Tile> getRuns (List<Tile> hrz, List<Tile> ver, bool bHrz, bool bVer)
		{
			List<Tile> res = new List<Tile> ();
			if (bHrz) {
				res.AddRange (hrz);
			}
			if (bVer) {
				foreach (Tile t in ver) {
					if (!res.Contains (t)) {
						res.Add (t);
					}
				}
			}
			return res;
		}

		public static bool get5PlusChain (ref List<Tile> hrzChain, ref List<Tile> verChain, out List<Tile> resChain)
		{
			resChain = getRuns (hrzChain, verChain, hrzChain.Count >= 5, verChain.Count >= 5);
			return resChain.Count > 0;
		}

		public static bool getTChain (ref List<Tile> hrzChain, ref List<Tile> verChain, out List<Tile> resChain)
		{
			bool bFind = hrzChain.Count >= 3 && verChain.Count >= 3;
			resChain = getRuns (hrzChain, verChain, bFind, bFind);
			return bFind;
		}

		public static bool get4Chain (ref List<Tile> hrzChain, ref List<Tile> verChain, out List<Tile> resChain)
		{
			bool bHrz = hrzChain.Count >= 4;
			resChain = getRuns (hrzChain, verChain, bHrz, !bHrz && verChain.Count >= 4);
			return resChain.Count > 0;
		}

		public static bool get3Chain (ref List<Tile> hrzChain, ref List<Tile> verChain, out List<Tile> resChain)
		{
			resChain = getRuns (hrzChain, verChain, hrzChain.Count >= 3, verChain.Count >= 3);
			return resChain.Count > 0;
		}

		/// <summary>
		/// Finds a 2x2 block of one kind with tile at one corner; chain gets the four, tile first.
		/// </summary>
		public static bool getSquareChain (ref Tile tile, ref List<Tile> chain, ref List<Tile> resSquare)
		{
			chain.Clear ();
			resSquare.Clear ();
			for (int nRowOff = -1; nRowOff <= 0; nRowOff++) {
				for (int nColOff = -1; nColOff <= 0; nColOff++) {
					int nRow = tile.m_nRow + nRowOff;
					int nCol = tile.m_nCol + nColOff;
					List<Tile> square = new List<Tile> { tile };
					for (int r = nRow; r <= nRow + 1; r++) {
						for (int c = nCol; c <= nCol + 1; c++) {
							if (r == tile.m_nRow && c == tile.m_nCol) {
								continue;
							}
							Tile other = getSameKindTile (tile, r, c);
							if (other != null) {
								square.Add (other);
							}
						}
					}
					if (square.Count == 4) {
						chain.AddRange (square);
						resSquare.AddRange (square);
						return true;
					}
				}
			}
			return false;
		}
	}
}
