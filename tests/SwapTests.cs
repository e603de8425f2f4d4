/*
 * Checks a swap from input to a settled board, mostly on level 1 with seed 7. A matching swap
 * clears its line and the cascade it causes, costs one move and refills. A swap that matches
 * nothing swaps back for free, and nets or drags out of range are ignored. Removing a piece shifts
 * its column down and feeds a new piece in at row 8. AssertFullAndStable is the shared check for a
 * settled board.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using SODA;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class SwapTests
	{
		/// <summary>
		/// A settled board has every cell filled, still, with no pending drop path, at its grid
		/// position, and in no line.
		/// </summary>
		static void AssertFullAndStable (GameHost host)
		{
			for (int nRow = 0; nRow < 9; nRow++) {
				for (int nCol = 0; nCol < 9; nCol++) {
					Tile tile = TestBoard.At (host, nRow, nCol);
					Assert.NotNull (tile);
					Assert.True (tile.m_bStableFlag);
					Assert.Empty (tile.m_dropPath);
					Assert.Equal (SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow)), (Vector2)tile.transform.position);
					Assert.False (host.Map.isCanMatch3 (tile));
				}
			}
		}

		[Fact]
		public void ASwapThatLinesUpThreeClearsThemAndRefills ()
		{
			GameHost host = GameHost.Start (1, 7);
			// The upward swap brings (1,2) down to (0,2), completing row 0 with (0,0) and (0,1).
			Tile[] three = { TestBoard.At (host, 0, 0), TestBoard.At (host, 0, 1), TestBoard.At (host, 1, 2) };
			// The level places elem4 at (2,1), (2,2) and (1,3): they line up once row 0 is cleared,
			// and go without a move.
			Tile[] chain = { TestBoard.At (host, 2, 1), TestBoard.At (host, 2, 2), TestBoard.At (host, 1, 3) };

			Assert.True (host.Execute ("swap 0 2 up"));

			foreach (Tile tile in three.Concat (chain)) {
				// A destroyed Unity object compares equal to null only through ==, so Assert.Null
				// would not see it as gone.
				Assert.True (tile == null);
			}
			AssertFullAndStable (host);
			// The board started with 30 moves and only the swap cost one; the cascade was free.
			Assert.Equal (29, host.Level.m_nCurMoves);
			Assert.Equal (29, host.UI.moveCount);
			Assert.True (host.Score > 0);
			Assert.True (host.UI.m_fProgress > 0f);
		}

		[Fact]
		public void ASwapThatMatchesNothingSwapsBackAndCostsNothing ()
		{
			GameHost host = GameHost.Start (1, 7);
			// (8,0) and (8,1) hold different kinds whose swap lines up nothing with seed 7.
			Tile left = TestBoard.At (host, 8, 0);
			Tile right = TestBoard.At (host, 8, 1);
			Assert.NotEqual (left.m_strTag, right.m_strTag);

			host.Swap (8, 0, "right");

			// The same objects are back in their cells, so the pieces were swapped back rather
			// than replaced.
			Assert.Same (left, TestBoard.At (host, 8, 0));
			Assert.Same (right, TestBoard.At (host, 8, 1));
			Assert.Equal (30, host.Level.m_nCurMoves);
			Assert.Equal (0, host.Score);
			AssertFullAndStable (host);
		}

		[Fact]
		public void DragsThatCannotSwapDoNothing ()
		{
			GameHost host = GameHost.Start (2, 1);
			Tile netted = TestBoard.At (host, 4, 4);

			// A piece under a net cannot be dragged.
			host.Swap (4, 4, "up");
			Assert.Same (netted, TestBoard.At (host, 4, 4));

			// A drag shorter than 0.2 or longer than 2 world units is no swap, though (0,2) upward
			// would match on level 1 seed 7.
			host = GameHost.Start (1, 7);
			// 0.1 falls below the 0.2 minimum and 2.5 above the 2 maximum; neither press may spend
			// any of the 30 moves.
			foreach (float fDist in new[] { 0.1f, 2.5f }) {
				Vector2 world = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (2, 0)) + new Vector2 (0f, fDist);
				// The press drags upward from (0,2) and takes a screen point, so the world point
				// is converted through the main camera.
				host.Press (0, 2, Camera.main.WorldToScreenPoint (world));
				Assert.Equal (30, host.Level.m_nCurMoves);
			}
		}

		[Fact]
		public void AMiddleClickLogsTheCellsWorldPoint ()
		{
			GameHost host = GameHost.Start (1, 7);
			TextWriter stderr = Console.Error;
			StringWriter log = new StringWriter ();
			// Standard error is redirected to capture the log, then restored before the checks.
			Console.SetError (log);
			host.Execute ("middle 4 4");
			host.Execute ("middle 2 7");
			Console.SetError (stderr);
			Assert.Contains ("[log] 0   ,   0", log.ToString ());
			// (4,4) is the centre at world 0,0; column 7 gives x 7 minus 4 = 3, and row 2 gives y
			// 2 minus 4 = -2.
			Assert.Contains ("[log] 3   ,   -2", log.ToString ());
		}

		[Fact]
		public void APieceRemovedFromAColumnIsFilledFromAboveAndAtTheHead ()
		{
			GameHost host = GameHost.Start (1, 7);
			List<Tile> column = new List<Tile> ();
			for (int nRow = 0; nRow < 9; nRow++) {
				column.Add (TestBoard.At (host, nRow, 7));
			}
			Tile removed = column [3];

			// This only marks the piece; Settle runs the removal and the fall.
			SodaUtil.markTileNeedRemove (ref removed);
			host.Settle ();

			Assert.True (column [3] == null);
			// Each piece from rows 4-8 has dropped one row.
			for (int nRow = 3; nRow < 8; nRow++) {
				Assert.Same (column [nRow + 1], TestBoard.At (host, nRow, 7));
			}
			// Row 8 now holds a new piece from outside the column.
			Assert.DoesNotContain (TestBoard.At (host, 8, 7), column);
			// Rows below the removed piece stay as they were.
			Assert.Same (column [2], TestBoard.At (host, 2, 7));
			AssertFullAndStable (host);
		}
	}
}
