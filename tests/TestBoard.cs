using Host;
using SODA;
using UnityEngine;
using Xunit;

// The stand-in engine is static, so the tests run one at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Test helpers that set up a board state on a started scene, as a level file would.
	/// </summary>
	public static class TestBoard
	{
		/// <summary>
		/// Replaces the piece in a cell of the current map with a new one of the given tag.
		/// </summary>
		public static Tile Place (GameHost host, int nRow, int nCol, string strTag)
		{
			SodaUtil.InitTileMapInstance (host.Map);
			TileLayer elemLayer = SodaUtil.getLayerByName (TileLayerNames.ELEM);
			int nKey = (int)(host.Map.MapSize.x * nRow + nCol);
			Tile old = elemLayer.Tiles [nKey];
			Tile tile = SodaUtil.getTileByTag (strTag);
			tile.m_nRow = nRow;
			tile.m_nCol = nCol;
			tile.m_dirTag = SodaUtil.getDirTagByGrid (nRow, nCol);
			tile.gameObject.transform.position = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow));
			elemLayer.Tiles [nKey] = tile;
			if (old != null) {
				Object.DestroyObject (old.gameObject);
			}
			return tile;
		}

		/// <summary>
		/// The tile of a layer (the pieces by default) in a cell of the current map.
		/// </summary>
		public static Tile At (GameHost host, int nRow, int nCol, string strLayer = TileLayerNames.ELEM)
		{
			SodaUtil.InitTileMapInstance (host.Map);
			return SodaUtil.getLayerByName (strLayer).Tiles [(int)(host.Map.MapSize.x * nRow + nCol)];
		}

		public static string TagAt (GameHost host, int nRow, int nCol, string strLayer = TileLayerNames.ELEM)
		{
			Tile tile = At (host, nRow, nCol, strLayer);
			return tile == null ? null : tile.m_strTag;
		}
	}
}
