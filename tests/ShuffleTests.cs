using System.Collections.Generic;
using System.Linq;
using Host;
using SODA;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The stalemate check, the shuffle of a board with no legal swap and the hint.
	/// </summary>
	public class ShuffleTests
	{
		static List<Tile> AllTiles (GameHost host)
		{
			return SodaUtil.getLayerByName (TileLayerNames.ELEM).Tiles.Where (t => t != null).ToList ();
		}

		// Neighbours whose swap makes a line or square; the board is left as it was.
		static bool IsLegalPair (GameHost host, Tile src, Tile des)
		{
			if (Mathf.Abs (src.m_nRow - des.m_nRow) + Mathf.Abs (src.m_nCol - des.m_nCol) != 1) {
				return false;
			}
			SodaUtil.swapTileInMemory (ref src, ref des);
			bool bMatch = host.Map.isCanMatch3 (src) || host.Map.isCanMatch3 (des);
			SodaUtil.swapTileInMemory (ref src, ref des);
			return bMatch;
		}

		[Fact]
		public void DeadlockedLevelShufflesTheSamePiecesIntoAPlayableBoard ()
		{
			GameHost host = GameHost.Start (15, 1);
			Tile src, des;
			Assert.False (SodaUtil.isMatch3Enable (out src, out des, true));
			string strBefore = string.Join (" ", AllTiles (host).Select (t => t.m_strTag));

			host.Execute ("wait 3");

			List<Tile> tiles = AllTiles (host);
			Assert.NotEqual (strBefore, string.Join (" ", tiles.Select (t => t.m_strTag)));
			Assert.Equal (strBefore.Split (' ').OrderBy (s => s), tiles.Select (t => t.m_strTag).OrderBy (s => s));
			Assert.True (SodaUtil.isMatch3Enable (out src, out des, true));
			Assert.True (IsLegalPair (host, src, des));
			foreach (Tile tile in tiles) {
				Assert.False (host.Map.isCanMatch3 (tile));
				Assert.True (tile.m_bStableFlag);
				Vector2 cell = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (tile.m_nCol, tile.m_nRow));
				Assert.Equal (cell, (Vector2)tile.transform.position);
			}
		}

		// Colour (r + 2c) % 5 + 1 leaves no line, no square and no legal swap on a 9x9 board.
		static GameHost DeadBoard ()
		{
			GameHost host = GameHost.Start (1, 42);
			for (int nRow = 0; nRow < 9; nRow++) {
				for (int nCol = 0; nCol < 9; nCol++) {
					TestBoard.Place (host, nRow, nCol, "elem" + ((nRow + 2 * nCol) % 5 + 1));
				}
			}
			return host;
		}

		static void AssertFinds (GameHost host, bool bCheckProp, int nRow0, int nCol0, int nRow1, int nCol1)
		{
			Tile src, des;
			Assert.True (SodaUtil.isMatch3Enable (out src, out des, bCheckProp));
			Assert.Same (TestBoard.At (host, nRow0, nCol0), src);
			Assert.Same (TestBoard.At (host, nRow1, nCol1), des);
		}

		static void AssertNone (bool bCheckProp)
		{
			Tile src, des;
			Assert.False (SodaUtil.isMatch3Enable (out src, out des, bCheckProp));
			Assert.Null (src);
			Assert.Null (des);
		}

		[Fact]
		public void Match3EnableFindsTheOnlyLegalSwapInEitherDirection ()
		{
			GameHost host = DeadBoard ();
			AssertNone (true);

			// A sideways swap of (0,0) and (0,1) makes a column of elem3.
			TestBoard.Place (host, 1, 0, "elem3");
			AssertFinds (host, true, 0, 0, 0, 1);
			Assert.True (IsLegalPair (host, TestBoard.At (host, 0, 0), TestBoard.At (host, 0, 1)));

			// Under a net, (0,1) cannot be dragged.
			Tile net = SodaUtil.getTileByTag ("net");
			SodaUtil.getLayerByName (TileLayerNames.NET).Tiles [1] = net;
			AssertNone (true);

			// An upward swap of (0,0) and (1,0) makes a row of elem1.
			SodaUtil.getLayerByName (TileLayerNames.NET).Tiles [1] = null;
			TestBoard.Place (host, 1, 0, "elem2");
			TestBoard.Place (host, 1, 1, "elem1");
			AssertFinds (host, true, 0, 0, 1, 0);
		}

		[Fact]
		public void Match3EnableCountsPropSwapsOnlyWhenAskedTo ()
		{
			GameHost host = DeadBoard ();
			// Props of the colours already there: no line can come of a plain swap.
			TestBoard.Place (host, 4, 4, "elem3_4H");
			TestBoard.Place (host, 4, 5, "elem5_4V");
			AssertFinds (host, true, 4, 4, 4, 5);
			AssertNone (false);

			TestBoard.Place (host, 4, 5, "elem5");
			TestBoard.Place (host, 4, 4, "elem_5");
			AssertFinds (host, true, 4, 3, 4, 4);
			AssertNone (false);
		}

		[Fact]
		public void HintBlinksALegalPairAfterSixIdleSeconds ()
		{
			GameHost host = GameHost.Start (1, 42);
			TileMap map = host.Map;
			float fStart = Engine.time;
			while (!map.m_bShowTipInfoFlag && Engine.time < fStart + 20f) {
				Engine.Frame ();
			}
			Assert.True (map.m_bShowTipInfoFlag);
			Assert.True (map.m_fPlayingTime > 10f);
			Assert.True (IsLegalPair (host, map.m_tileMatch3Src, map.m_tileMatch3Des));
			Assert.True (LeanTween.isTweening (map.m_tileMatch3Src.gameObject));
			Assert.True (LeanTween.isTweening (map.m_tileMatch3Des.gameObject));
		}
	}
}
