using System;
using System.IO;
using Host;
using SODA;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The end of a level: the auto run after a win, stars, the saved progress, the out-of-moves
	/// panel and play on. Level 13: "swap 0 2 right" collects its one nut with 5 of 6 moves left.
	/// Level 14: one move and a nut that cannot be collected; "swap 0 2 right" and
	/// "swap 0 7 right" match.
	/// </summary>
	public class EndTests : IDisposable
	{
		readonly string m_strOldSavePath = DBHandler.savePath;

		public EndTests ()
		{
			DBHandler.savePath = Path.Combine (Path.GetTempPath (), "endtests_" + Guid.NewGuid () + ".txt");
		}

		public void Dispose ()
		{
			File.Delete (DBHandler.savePath);
			DBHandler.savePath = m_strOldSavePath;
		}

		// Props on the board not yet marked to fire.
		static int CountUnfiredProps (GameHost host)
		{
			SodaUtil.InitTileMapInstance (host.Map);
			int n = 0;
			foreach (Tile tile in SodaUtil.getLayerByName (TileLayerNames.ELEM).Tiles) {
				if (tile != null && tile.m_enumPropType != enumPROPTYPE.PropType_NULL && !tile.m_bIsNeedRemove) {
					n++;
				}
			}
			return n;
		}

		[Fact]
		public void WinFiresLeftoverPropsAndMovesThenSavesAndShowsStars ()
		{
			// Passed before with no star: this run earns more.
			DBHandler.instance.SaveLevelScore (13, 1);
			GameHost host = GameHost.Start (13, 42);
			TestBoard.Place (host, 8, 8, "elem1_4V");
			host.Execute ("swap 0 2 right");

			Assert.Equal (enumGameStatus.STATUS_OVER, host.Map.m_enumGameStatus);
			Assert.True (host.Map.m_bWin);
			Assert.Equal (0, host.Level.m_nCurMoves);
			// Only handleMovesToProp counts the shown moves down after the swap.
			Assert.Equal (0, host.UI.moveCount);
			Assert.Equal (0, CountUnfiredProps (host));
			Assert.Equal ("levelComplete", host.UI.m_strOpenPanel);
			Assert.True (host.UI.m_nStars > 0);
			Assert.Equal (host.Score, host.UI.m_nScore);
			Assert.Equal (host.Score, DBHandler.instance.GetScore (13));
			Assert.Equal (EnterSelectLevel.MoreStars, RamData.enterSelectLevel);
			Assert.Contains ("panel levelComplete stars " + host.UI.m_nStars + " score " + host.Score, host.Show ());

			int nScore = host.Score;
			GameHost again = GameHost.Start (13, 7);
			Assert.Contains ("saved best " + nScore + " maxPassed 13", again.Show ());
		}

		[Fact]
		public void OutOfMovesOpensItsPanelAndPlayOnGivesFiveMoves ()
		{
			GameHost host = GameHost.Start (14, 42);
			Assert.Throws<ArgumentException> (() => host.Execute ("playon"));
			host.Execute ("swap 0 2 right");

			Assert.Equal (enumGameStatus.STATUS_OVER, host.Map.m_enumGameStatus);
			Assert.False (host.Map.m_bWin);
			Assert.Equal ("outMove", host.UI.m_strOpenPanel);
			Assert.False (host.UI.m_bMiceRunAway);
			Assert.Equal (0, DBHandler.instance.GetMaxPassedLevel ());

			host.Execute ("playon");
			Assert.Equal (5, host.Level.m_nCurMoves);
			Assert.Equal (5, host.UI.moveCount);
			Assert.Equal (string.Empty, host.UI.m_strOpenPanel);
			Assert.Equal (enumGameStatus.STATUS_RUNNING, host.Map.m_enumGameStatus);
			host.Execute ("swap 0 7 right");
			Assert.Equal (4, host.Level.m_nCurMoves);
		}

		[Fact]
		public void MovesBecomeOneLinePieceEachAndAutoPropMarksOneAPerCall ()
		{
			GameHost host = GameHost.Start (14, 42);
			host.Level.m_nCurMoves = 3;
			SodaUtil.restMoveToProp ();
			host.Wait (0.2f);
			// The pieces still to be turned hold the board, so nothing else moves meanwhile.
			Assert.False (host.Map.m_bGridStableFlag);
			host.Wait (0.5f);
			Assert.Equal (0, host.Level.m_nCurMoves);
			Assert.Equal (3, CountUnfiredProps (host));

			for (int i = 2; i >= 0; i--) {
				Assert.True (SodaUtil.useAutoProp ());
				Assert.False (host.Map.m_bUseAutoPropFinished);
				Assert.Equal (i, CountUnfiredProps (host));
			}
			Assert.False (SodaUtil.useAutoProp ());
			Assert.True (host.Map.m_bUseAutoPropFinished);
		}

		[Fact]
		public void SaveKeepsTheBestScoreAndTheHighestPassedLevel ()
		{
			DBHandler.instance.SaveLevelScore (13, 900);
			DBHandler.instance.SaveLevelScore (13, 500);
			DBHandler.instance.SaveLevelScore (12, 300);

			DBHandler fresh = new DBHandler ();
			Assert.Equal (900, fresh.GetScore (13));
			Assert.Equal (300, fresh.GetScore (12));
			Assert.Equal (13, fresh.GetMaxPassedLevel ());
			Assert.Equal (0, fresh.GetScore (14));
		}

		[Fact]
		public void StarsFollowTheLevelThresholds ()
		{
			// Level 13: 200, 1500 and 4000 points.
			LevelDropParamLoader loader = LevelDropParamLoader.getInstance ();
			Assert.Equal (0, loader.getStarByScore (13, 199));
			Assert.Equal (1, loader.getStarByScore (13, 200));
			Assert.Equal (1, loader.getStarByScore (13, 1499));
			Assert.Equal (2, loader.getStarByScore (13, 1500));
			Assert.Equal (3, loader.getStarByScore (13, 4000));
		}
	}
}
