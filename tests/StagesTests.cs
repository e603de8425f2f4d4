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
			Assert.Equal (29, host.Level.m_nCurMoves);
			Assert.Equal (2, host.Level.m_targetInfoList [0].collectCount);
			Assert.Contains ("map Tile Map1 (9x9), 2 of 2", host.Show ());
			// Play goes on on the second map.
			Assert.Equal (enumGameStatus.STATUS_RUNNING, host.Map.m_enumGameStatus);
			Assert.Equal (0f, host.Map.transform.position.x, 3);
		}

		[Fact]
		public void ASwapOutsideTheCurrentWindowDoesNothing ()
		{
			GameHost host = GameHost.Start (3, 5);
			string strBefore = host.Show ();

			host.Swap (4, 12, "up");
			host.Swap (4, 9, "left");

			Assert.Equal (0, host.Map.m_nCurSubBoardIndex);
			Assert.Equal (40, host.Level.m_nCurMoves);
			Assert.Equal (strBefore, host.Show ());
		}
	}
}
