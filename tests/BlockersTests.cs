using System.Collections.Generic;
using Host;
using SODA;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Blockers: hits from matches on and next to them, layers, covers, jam, growth, bubbles,
	/// honeycombs, pretzels, balloons and rainbow cakes, on the shipped levels 5, 6 and 7.
	/// </summary>
	public class BlockersTests
	{
		// The UI's count of what is left of a target.
		static int Left (GameHost host, string strKey)
		{
			foreach (TargetInfo info in host.UI.m_targetInfoList) {
				if (info.key == strKey) {
					return info.targetCount - info.collectCount;
				}
			}
			return -1;
		}

		static int Count (GameHost host, string strLayer)
		{
			SodaUtil.InitTileMapInstance (host.Map);
			List<Tile> tiles;
			SodaUtil.getAllTilesByLayerName (strLayer, out tiles);
			return tiles.Count;
		}

		// Turns every plain piece, and every piece that drops in later, into a stone that matches
		// nothing, so that only the pieces a test places match.
		static void Stones (GameHost host)
		{
			LevelDropParamLoader.getInstance ().m_listCurDropElems = new List<string> { "stone" };
			LevelDropParamLoader.getInstance ().m_listCurDropWeights = new List<int> { 1 };
			Tile[] tiles = host.Map.m_dictTileLayers ["elem"].Tiles;
			for (int i = 0; i < tiles.Length; i++) {
				if (tiles [i] != null && tiles [i].m_strSamekindSubTag != string.Empty) {
					TestBoard.Place (host, tiles [i].m_nRow, tiles [i].m_nCol, "stone");
				}
			}
		}

		// Three pieces of a colour in a row from (row, col), matched by the board.
		static void Row3 (GameHost host, int nRow, int nCol, string strColour = "elem1")
		{
			for (int i = 0; i < 3; i++) {
				TestBoard.Place (host, nRow, nCol + i, strColour);
			}
			host.Settle ();
		}

		static void PutOn (GameHost host, string strLayer, int nRow, int nCol, string strTag)
		{
			SodaUtil.InitTileMapInstance (host.Map);
			Tile tile = SodaUtil.getTileByTag (strTag);
			tile.m_nRow = nRow;
			tile.m_nCol = nCol;
			SodaUtil.getLayerByName (strLayer).Tiles [(int)(host.Map.MapSize.x * nRow + nCol)] = tile;
		}

		[Fact]
		public void TypedSwapBreaksNetTerrainAndItsCountGoesDownOnTheUI ()
		{
			GameHost host = GameHost.Start (5, 1);
			Assert.Equal (1, Left (host, "netTerrain"));
			Assert.Equal (4, Left (host, "net"));
			Assert.NotNull (host.UI.getTargetGO ("netTerrain"));

			host.Execute ("swap 2 7 right");

			Assert.Equal (0, Left (host, "netTerrain"));
			Assert.Equal (3, Left (host, "net"));
			Assert.Null (TestBoard.TagAt (host, 0, 8, "netTerrain"));
			Assert.Equal ("elem1", TestBoard.TagAt (host, 0, 8));
		}

		[Fact]
		public void LayeredBlockersLoseOneLayerAHitAndCountWhenTheLastGoes ()
		{
			GameHost host = GameHost.Start (6, 1);
			Stones (host);
			int nIce = Left (host, "ice");
			int nCookie = Left (host, "cookie");

			// On the piece: ice2 under (3,4). Next to the piece: cookie2 at (0,0) beside (1,0).
			Row3 (host, 3, 3);
			Row3 (host, 1, 0);
			Assert.Equal ("ice1", TestBoard.TagAt (host, 3, 4, "ice"));
			Assert.Equal ("cookie1", TestBoard.TagAt (host, 0, 0, "cookie"));
			Assert.Equal (nIce - 2, Left (host, "ice"));
			Assert.Equal (nCookie, Left (host, "cookie"));

			Row3 (host, 3, 3);
			Row3 (host, 1, 0);
			Assert.Null (TestBoard.TagAt (host, 3, 4, "ice"));
			Assert.Null (TestBoard.TagAt (host, 0, 0, "cookie"));
			Assert.Equal (nIce - 3, Left (host, "ice"));
			Assert.Equal (nCookie - 1, Left (host, "cookie"));
		}

		[Fact]
		public void CoversAbsorbAHitAndLockTheirPiece ()
		{
			GameHost host = GameHost.Start (6, 1);
			Stones (host);
			Tile covered = TestBoard.Place (host, 0, 2, "elem3");
			int nMoves = host.Level.m_nCurMoves;
			host.Swap (0, 2, "up");
			Assert.Equal (nMoves, host.Level.m_nCurMoves);
			Assert.Equal ("elem3", TestBoard.TagAt (host, 0, 2));

			// trans2 over (0,2): each match through it takes a layer and the piece stays.
			TestBoard.Place (host, 0, 3, "elem3");
			TestBoard.Place (host, 1, 1, "elem3");
			host.Swap (1, 1, "down");
			Assert.Equal ("trans1", TestBoard.TagAt (host, 0, 2, "trans"));
			Assert.Same (covered, host.Map.m_dictTileLayers ["elem"].Tiles [2]);

			host = GameHost.Start (5, 1);
			Stones (host);
			covered = TestBoard.Place (host, 0, 7, "elem1");
			TestBoard.Place (host, 0, 5, "elem1");
			TestBoard.Place (host, 0, 6, "elem1");
			host.Settle ();
			Assert.Null (TestBoard.TagAt (host, 0, 7, "net"));
			Assert.Same (covered, host.Map.m_dictTileLayers ["elem"].Tiles [7]);
			Assert.Equal (3, Left (host, "net"));
		}

		[Fact]
		public void JamSpreadsFromATouchingMatchOnly ()
		{
			GameHost host = GameHost.Start (7, 1);
			Stones (host);
			int nJam = Left (host, "jam");

			// Row 4 columns 2-4 have no jam: nothing grows.
			Row3 (host, 4, 2);
			Assert.Equal (nJam, Left (host, "jam"));
			Assert.Null (TestBoard.TagAt (host, 4, 3, "jam"));

			// (3,1) has jam: it spreads into (3,2) and (3,3).
			Row3 (host, 3, 1);
			Assert.Equal ("jam", TestBoard.TagAt (host, 3, 2, "jam"));
			Assert.Equal ("jam", TestBoard.TagAt (host, 3, 3, "jam"));
			Assert.Equal (nJam - 2, Left (host, "jam"));
		}

		[Fact]
		public void ChocolateAndNetTerrainGrowOnlyAfterAMoveThatDestroyedNoneOfTheirKind ()
		{
			GameHost host = GameHost.Start (5, 1);
			Stones (host);
			PutOn (host, "netTerrain", 5, 4, "netTerrain");
			host.Level.addCollectTargetNum ("netTerrain", 0, 1);
			// Growth takes a coloured piece; stones are not. A legal swap left at the top keeps
			// the board from being shuffled.
			TestBoard.Place (host, 5, 5, "elem3");
			foreach (int[] cell in new[] { new[] { 8, 3 }, new[] { 8, 4 }, new[] { 7, 5 } }) {
				TestBoard.Place (host, cell [0], cell [1], "elem5");
			}

			// Destroys the net terrain at (0,8): none grows. The chocolate is fenced in by nets.
			SwapIntoRow3 (host, 0, 8, true);
			Assert.Equal (1, Count (host, "netTerrain"));
			Assert.Equal (1, Left (host, "netTerrain"));
			Assert.Equal ("coc2", TestBoard.TagAt (host, 0, 0, "coc"));

			// Destroys neither: the net terrain grows, and its goal with it.
			SwapIntoRow3 (host, 6, 0, false);
			Assert.Equal (2, Count (host, "netTerrain"));
			Assert.Equal (2, Left (host, "netTerrain"));

			// Breaks the net at (0,1) and a chocolate layer: the chocolate does not grow.
			SwapIntoRow3 (host, 0, 1, false);
			Assert.Equal ("coc1", TestBoard.TagAt (host, 0, 0, "coc"));
			Assert.Equal (1, Count (host, "coc"));

			// Far from the chocolate: it eats the piece freed at (0,1).
			int nCoc = Left (host, "coc");
			SwapIntoRow3 (host, 6, 0, false);
			Assert.Equal ("coc1", TestBoard.TagAt (host, 0, 1, "coc"));
			Assert.Null (TestBoard.TagAt (host, 0, 1));
			Assert.Equal (nCoc + 1, Left (host, "coc"));
		}

		// Places a run of two and a piece next to the third cell, and swaps it in: a line of three
		// from (row, col), across or (bUp) upwards.
		static void SwapIntoRow3 (GameHost host, int nRow, int nCol, bool bUp)
		{
			int nRowStep = bUp ? 1 : 0, nColStep = bUp ? 0 : 1;
			TestBoard.Place (host, nRow, nCol, "elem1");
			TestBoard.Place (host, nRow + nRowStep, nCol + nColStep, "elem1");
			TestBoard.Place (host, nRow + 2 * nRowStep, nCol + 2 * nColStep, "elem2");
			TestBoard.Place (host, nRow + 2 * nRowStep + nColStep, nCol + 2 * nColStep - nRowStep, "elem1");
			host.Swap (nRow + 2 * nRowStep + nColStep, nCol + 2 * nColStep - nRowStep, bUp ? "right" : "down");
		}

		[Fact]
		public void BubblesPopWithTheirPieceAndHoneycombsLetBeesBringJam ()
		{
			GameHost host = GameHost.Start (7, 1);
			Stones (host);
			int nBubble = Left (host, "bubble");
			Row3 (host, 2, 1);
			Assert.Null (TestBoard.TagAt (host, 2, 2, "bubble"));
			Assert.Equal (nBubble - 1, Left (host, "bubble"));
			// Pieces fell through (5,3); its bubble stays.
			Assert.Equal ("bubble", TestBoard.TagAt (host, 5, 3, "bubble"));

			// honeycomb1 at (3,5): the bees put jam on one of the cells that could take it.
			int nJam = Left (host, "jam");
			Row3 (host, 3, 4);
			Assert.Null (TestBoard.TagAt (host, 3, 5, "honeycomb"));
			Assert.Equal (nJam - 2, Left (host, "jam"));
		}

		[Fact]
		public void TargetsAreFinishedOnlyWithTheBalloonsCakeAndBubblesCollected ()
		{
			GameHost host = GameHost.Start (7, 1);
			TARGETPARAMS targets = host.Level.m_targetParams;
			targets.nJam = targets.nMaxJam;
			Assert.False (host.Level.isTargetFinished ());
			targets.nBalloon = targets.nMaxBalloon;
			targets.nRainbowCake = targets.nMaxRainbowCake;
			Assert.False (host.Level.isTargetFinished ());
			targets.nBubble = targets.nMaxBubble;
			Assert.True (host.Level.isTargetFinished ());
		}

		[Fact]
		public void OneHitBlockersGoAndARainbowCakeTakesOneHitPerColour ()
		{
			GameHost host = GameHost.Start (7, 1);
			Stones (host);
			// Balloon (6,1) and pretzel (0,0) next to matches.
			int nBalloon = Left (host, "balloon");
			Row3 (host, 5, 0);
			Assert.Equal (nBalloon - 1, Left (host, "balloon"));
			Row3 (host, 1, 0);
			Assert.NotEqual ("pretzel", TestBoard.TagAt (host, 0, 0));

			// The cake at (0,3), below the row-1 matches: the level has four colours.
			foreach (string strColour in new[] { "elem1", "elem1", "elem2", "elem3" }) {
				Row3 (host, 1, 2, strColour);
				Assert.Equal ("rainbowcake", TestBoard.TagAt (host, 0, 3));
			}
			Row3 (host, 1, 2, "elem4");
			Assert.NotEqual ("rainbowcake", TestBoard.TagAt (host, 0, 3));
			Assert.Equal (0, Left (host, "rainbowcake"));
		}
	}
}
