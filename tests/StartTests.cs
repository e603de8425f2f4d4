/*
 * Checks a level right after GameHost.Start. Each level kind has a full board with no ready-made
 * line and a single target, and a level with no file falls back to level 1. Grid-to-world
 * conversion and its inverse agree, with the 9x9 window centred on the screen. The chain finders
 * sort out a hand-built T and square. Every board read goes through SodaUtil after
 * InitTileMapInstance selects the map.
 */
using System.Collections.Generic;
using Host;
using SODA;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		// Every open cell of the current map holds a piece and none lies on a line or square.
		static void AssertFullWithNoLine (GameHost host)
		{
			TileMap map = host.Map;
			SodaUtil.InitTileMapInstance (map);
			TileLayer elem = SodaUtil.getLayerByName (TileLayerNames.ELEM);
			for (int nRow = 0; nRow < map.MapSize.y; nRow++) {
				for (int nCol = 0; nCol < map.MapSize.x; nCol++) {
					// Cells are stored row by row at width times row plus column; on a 9-wide map,
					// row 2 column 3 is index 21.
					Tile tile = elem.Tiles [(int)(map.MapSize.x * nRow + nCol)];
					// A cell covered on the COC layer may be empty.
					bool bBlocked = SodaUtil.getLayerByName (TileLayerNames.COC).Tiles [(int)(map.MapSize.x * nRow + nCol)] != null;
					Assert.True (bBlocked || tile != null, "empty cell " + nRow + "," + nCol);
					Assert.False (tile != null && map.isCanMatch3 (tile), "line at " + nRow + "," + nCol);
				}
			}
		}

		[Theory]
		[InlineData (1, 1, 30, "ice", 3)]
		[InlineData (2, 2, 30, "net", 4)]
		[InlineData (3, 1, 40, "coc", 3)]
		public void StartsEachLevelKindWithAFullBoardAndItsTargets (int nLevel, int nMaps, int nMoves, string strKey, int nTarget)
		{
			GameHost host = GameHost.Start (nLevel, 5);

			Assert.Equal (nLevel, host.Level.m_nLevelID);
			Assert.Equal (nMaps, host.Level.m_nTotalSubLevelNum);
			// Only level 3 uses the wide board.
			Assert.Equal (nLevel == 3, host.Level.m_bBigBoardFlag);
			AssertFullWithNoLine (host);
			Assert.Equal (nMoves, host.UI.moveCount);
			Assert.Equal (nMoves, host.Level.m_nCurMoves);
			// Assert.Single fails unless there is exactly one target.
			TargetInfo target = Assert.Single (host.UI.m_targetInfoList);
			Assert.Equal (strKey, target.key);
			Assert.Equal (nTarget, target.targetCount);
			Assert.Equal (0, target.collectCount);
			Assert.True (host.UI.m_bTargetPreviewShown);
		}

		[Fact]
		public void ALevelWithNoFileFallsBackToLevelOne ()
		{
			// Level 99 has no file, so level 1 loads, shown by its id and its ice target.
			GameHost host = GameHost.Start (99, 1);

			Assert.Equal (1, host.Level.m_nLevelID);
			Assert.Equal ("ice", host.UI.m_targetInfoList [0].key);
		}

		[Theory]
		[InlineData (1)]
		[InlineData (3)]
		public void GridPositionAndItsInverseAgree (int nLevel)
		{
			GameHost host = GameHost.Start (nLevel, 1);
			SodaUtil.InitTileMapInstance (host.Map);

			for (int nRow = 0; nRow < host.Map.MapSize.y; nRow++) {
				for (int nCol = 0; nCol < host.Map.MapSize.x; nCol++) {
					Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow));
					// The point is nudged off the cell's own position before converting back, so
					// the truncating casts below check that an off-centre point inside the cell
					// still maps to that cell.
					Vector2 grid = SodaUtil.TransformPositionToGridIndex (pos + new Vector2 (0.4f, -0.4f));
					Assert.Equal (nCol, (int)grid.x);
					Assert.Equal (nRow, (int)grid.y);
					Assert.True (SodaUtil.IsInTileMap (pos));
				}
			}
			// The current 9x9 window is centred on the screen.
			Vector2 centre = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (host.Map.getSubBoardStartX () + 4, host.Map.getSubBoardStartY () + 4));
			Assert.Equal (0f, centre.x, 3);
			Assert.Equal (0f, centre.y, 3);
			// Cells are one world unit apart and column 0 sits at x -4, so x -4.6 lies more than
			// half a cell left of the board.
			Assert.False (SodaUtil.IsInTileMap (new Vector2 (-4.6f, 0f)));
		}

		[Fact]
		public void ChainFindersFindLinesTeesAndSquaresOfOneKind ()
		{
			GameHost host = GameHost.Start (1, 1);
			// A T: row 6 cols 3-5 and column 4 rows 4-6; a square at rows 0-1, cols 7-8.
			foreach (int[] cell in new[] { new[] { 6, 3 }, new[] { 6, 5 }, new[] { 5, 4 }, new[] { 4, 4 } }) {
				TestBoard.Place (host, cell [0], cell [1], "elem5");
			}
			// The anchor is placed last, at the join of the row and the column.
			Tile anchor = TestBoard.Place (host, 6, 4, "elem5");
			// Other kinds close the runs and squares around the T.
			foreach (int[] cell in new[] { new[] { 6, 2 }, new[] { 6, 6 }, new[] { 7, 4 }, new[] { 3, 4 }, new[] { 5, 3 }, new[] { 5, 5 } }) {
				TestBoard.Place (host, cell [0], cell [1], "elem1");
			}
			List<Tile> hrz = new List<Tile> ();
			List<Tile> ver = new List<Tile> ();
			List<Tile> res;

			// Each count includes the anchor: (6,3), (6,4) and (6,5) across, and (4,4), (5,4) and
			// (6,4) up.
			Assert.Equal (3, SodaUtil.getHorizontalChain (anchor, hrz));
			Assert.Equal (3, SodaUtil.getVerticalChain (anchor, ver));
			Assert.Same (anchor, hrz [0]);
			Assert.True (SodaUtil.getTChain (ref hrz, ref ver, out res));
			// 3 across plus 3 up, less the shared anchor, gives 5.
			Assert.Equal (5, res.Count);
			Assert.False (SodaUtil.get4Chain (ref hrz, ref ver, out res));
			// get4Chain reports no match but still hands back a list.
			Assert.NotNull (res);
			Assert.False (SodaUtil.get5PlusChain (ref hrz, ref ver, out res));
			Assert.True (SodaUtil.get3Chain (ref hrz, ref ver, out res));

			Tile corner = TestBoard.Place (host, 0, 7, "elem3");
			TestBoard.Place (host, 0, 8, "elem3");
			TestBoard.Place (host, 1, 7, "elem3");
			TestBoard.Place (host, 1, 8, "elem3");
			// The list starts with the anchor to show that getSquareChain replaces its contents:
			// after a match it holds the four pieces with the corner first.
			List<Tile> square = new List<Tile> { anchor };
			List<Tile> scratch = new List<Tile> ();
			Assert.True (SodaUtil.getSquareChain (ref corner, ref square, ref scratch));
			Assert.Equal (4, square.Count);
			Assert.Same (corner, square [0]);
			// Every 2x2 around (6,4) holds an elem1, at (5,3), (5,5) or (7,4), so the search fails
			// and leaves the list empty.
			Assert.False (SodaUtil.getSquareChain (ref anchor, ref square, ref scratch));
			Assert.Empty (square);
		}
	}
}
