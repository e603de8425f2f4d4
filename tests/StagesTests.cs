/*
 * Checks play that spans more than one board: level 2 moves on to its second map once the first
 * map's nets are cleared, and level 3's wide board scrolls to its second 9-column window once the
 * first window's chocolate is cleared. Both carry over the moves left. A swap outside the window
 * on screen changes nothing.
 */
using Host;
using SODA;
using Xunit;

namespace Tests
{
	public class StagesTests
	{
		[Fact]
		public void ClearingTheFirstMapsNetsBringsInTheSecondMapWithTheMovesLeft ()
		{
			GameHost host = GameHost.Start (2, 5);
			TileMap first = host.Map;

			Assert.True (host.Execute ("swap 5 5 down"));

			Assert.Equal (1, host.Level.m_nCurMapIndex);
			Assert.Equal ("Tile Map1", host.Map.gameObject.name);
			Assert.False (first.gameObject.activeSelf);
			// Level 2 starts with 30 moves, so 30 minus the one swap gives the 29 carried over to
			// the second map.
			Assert.Equal (29, host.Level.m_nCurMoves);
			Assert.Equal (2, host.Level.m_targetInfoList [0].collectCount);
			Assert.Contains ("map Tile Map1 (9x9), 2 of 2", host.Show ());
			// Play goes on on the second map.
			Assert.Equal (enumGameStatus.STATUS_RUNNING, host.Map.m_enumGameStatus);
			// The new map sits at x 0, the centre of the screen.
			Assert.Equal (0f, host.Map.transform.position.x, 3);
		}

		[Fact]
		public void ClearingTheFirstWindowsChocolateScrollsTheBigBoardToTheSecond ()
		{
			GameHost host = GameHost.Start (3, 5);

			Assert.True (host.Execute ("swap 2 3 up"));

			Assert.Equal (1, host.Map.m_nCurSubBoardIndex);
			// Window index 1 starts at column 9, which is 1 times the window width of 9.
			Assert.Equal (9, host.Map.getSubBoardStartX ());
			Assert.False (host.Map.m_bBigBoardMovingFlag);
			Assert.False (host.Level.m_goBigBoardMoveMask.activeSelf);
			// The second window's centre, cell (4,13), is now in the middle of the screen.
			SodaUtil.InitTileMapInstance (host.Map);
			Assert.Equal (0f, SodaUtil.GetGridIndexPosInWorldSpace (new UnityEngine.Vector2 (13, 4)).x, 3);
			// Level 3 starts with 40 moves; the swap spends one.
			Assert.Equal (39, host.Level.m_nCurMoves);
			Assert.Contains ("window 2 of 2: cols 9-17", host.Show ());
		}

		[Fact]
		public void ASwapOutsideTheCurrentWindowDoesNothing ()
		{
			GameHost host = GameHost.Start (3, 5);
			string strBefore = host.Show ();

			// Taken, it would line up elem1 in row 3, columns 10-12.
			host.Swap (4, 12, "down");

			// Column 12 lies outside window 0 (columns 0-8), so the swap is dropped: no scroll, no
			// move spent and no change to the board text.
			Assert.Equal (0, host.Map.m_nCurSubBoardIndex);
			Assert.Equal (40, host.Level.m_nCurMoves);
			Assert.Equal (strBefore, host.Show ());
		}
	}
}
