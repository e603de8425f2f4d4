using System.Collections.Generic;
using Host;
using SODA;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Bears, nuts, gingermen, birds, wheels, conveyors and soda on the shipped levels 8 to 12.
	/// Their drops are elem1..elem4, so placed elem5 pieces match only with each other.
	/// </summary>
	public class CollectTests
	{
		static TargetInfo Target (GameHost host, string strKey)
		{
			return host.Level.m_targetInfoList.Find (t => t.key == strKey);
		}

		[Fact]
		public void TypedSwapClearsTheIceOverABearAndSavesIt ()
		{
			GameHost host = GameHost.Start (8, 1);
			Assert.Equal (0, Target (host, "bear").collectCount);
			// bear2_1 lies under ice1 at (0,3) and (0,4).
			TestBoard.Place (host, 0, 2, "elem5");
			TestBoard.Place (host, 0, 3, "elem5");
			TestBoard.Place (host, 1, 4, "elem5");
			host.Execute ("swap 1 4 down");
			string strShown = host.Show ();
			Assert.DoesNotContain ("(0,3)ice", strShown);
			Assert.DoesNotContain ("(0,4)ice", strShown);
			Assert.DoesNotContain ("bear2_1", strShown);
			Assert.Contains ("targets bear 1/2", strShown);
		}

		[Fact]
		public void NutsEnterAtNutInCellsWhileWantedAndAreCollectedAtNutOutCells ()
		{
			// Level 9: nut1 at (3,4), nutIn on the top row at columns 1, 4 and 7, nutOut on the
			// bottom row, one nut1 and one nut2 wanted, a nut dropped whenever one is wanted.
			GameHost host = GameHost.Start (9, 1);
			Assert.Equal ("nut1", TestBoard.TagAt (host, 3, 4));
			TestBoard.Place (host, 0, 4, "elem5");
			TestBoard.Place (host, 1, 4, "elem5");
			TestBoard.Place (host, 2, 5, "elem5");
			host.Execute ("swap 2 5 left");
			Assert.Equal (1, Target (host, "nut1").collectCount);
			Assert.Equal (0, host.Map.getCurLevelNuts ("nut1"));

			// Refill columns 1 and 4 again: still only the one wanted nut2 comes in, no nut1.
			TestBoard.Place (host, 0, 1, "elem5");
			TestBoard.Place (host, 1, 1, "elem5");
			TestBoard.Place (host, 2, 2, "elem5");
			host.Execute ("swap 2 2 left");
			List<string> nuts = new List<string> ();
			for (int nRow = 0; nRow < 9; nRow++) {
				for (int nCol = 0; nCol < 9; nCol++) {
					string strTag = TestBoard.TagAt (host, nRow, nCol);
					if (strTag != null && strTag.StartsWith ("nut")) {
						nuts.Add (strTag + "@" + nCol);
					}
				}
			}
			Assert.Single (nuts);
			Assert.Matches ("^nut2@[147]$", nuts [0]);
			Assert.Equal (1, host.Map.getCurLevelNuts ("nut2"));
		}

		[Fact]
		public void GingermenStepAlongTheirTrackAndOneGettingAwayLosesTheLevel ()
		{
			// Level 10: gingermen at (0,0) and (0,2) on a track along the bottom row to (0,8).
			GameHost host = GameHost.Start (10, 1);
			TestBoard.Place (host, 0, 8, "elemman");
			TestBoard.Place (host, 6, 1, "elembird");
			TestBoard.Place (host, 7, 0, "elem5");
			TestBoard.Place (host, 7, 1, "elem5");
			TestBoard.Place (host, 6, 2, "elem5");
			host.Execute ("swap 6 2 up");
			// The bird next to the match is caught.
			Assert.Equal (1, Target (host, "elemBird").collectCount);
			Assert.Equal ("elemman", TestBoard.TagAt (host, 0, 1));
			Assert.Equal ("elemman", TestBoard.TagAt (host, 0, 3));
			Assert.Null (TestBoard.TagAt (host, 0, 8));
			Assert.Equal (enumGameStatus.STATUS_OVER_MICERUNAWAY, host.Map.m_enumGameStatus);
			Assert.Equal ("outMove", host.UI.m_strOpenPanel);
			Assert.True (host.UI.m_bMiceRunAway);
		}

		[Fact]
		public void WheelAndConveyorCarryTheirPiecesOneCellAfterAMove ()
		{
			// Level 11: a wheel on (4,3) (4,4) (3,4) (3,3), turning clockwise; a belt round rows 8
			// and 7, right along row 8 from column 1 to 7 and back left along row 7.
			GameHost host = GameHost.Start (11, 1);
			int[,] wheel = { { 4, 3 }, { 4, 4 }, { 3, 4 }, { 3, 3 } };
			List<int[]> belt = new List<int[]> ();
			for (int nCol = 1; nCol <= 7; nCol++) {
				belt.Add (new[] { 8, nCol });
			}
			for (int nCol = 7; nCol >= 1; nCol--) {
				belt.Add (new[] { 7, nCol });
			}
			Tile[] wheelBefore = new Tile[4];
			for (int i = 0; i < 4; i++) {
				wheelBefore [i] = TestBoard.At (host, wheel [i, 0], wheel [i, 1]);
			}
			List<Tile> beltBefore = belt.ConvertAll (g => TestBoard.At (host, g [0], g [1]));

			// The move's end-of-turn hooks, as TileMap.Update runs them.
			SodaUtil.UpdateWheelElem ();
			SodaConveyorUtil.updateConveyors (host.Map);
			for (int i = 0; i < 4; i++) {
				Tile moved = TestBoard.At (host, wheel [(i + 1) % 4, 0], wheel [(i + 1) % 4, 1]);
				Assert.Same (wheelBefore [i], moved);
				Assert.Equal (wheel [(i + 1) % 4, 0], moved.m_nRow);
				Assert.Equal (wheel [(i + 1) % 4, 1], moved.m_nCol);
			}
			for (int i = 0; i < belt.Count; i++) {
				int[] to = belt [(i + 1) % belt.Count];
				Assert.Same (beltBefore [i], TestBoard.At (host, to [0], to [1]));
				Assert.Equal ("dir" + (to [1] + 1), beltBefore [i].m_dirTag);
			}

			// A wheel with an empty cell waits.
			TileLayer elemLayer = SodaUtil.getLayerByName (TileLayerNames.ELEM);
			host.Settle ();
			Tile top = TestBoard.At (host, 4, 3);
			elemLayer.Tiles [3 * 9 + 3] = null;
			SodaUtil.UpdateWheelElem ();
			Assert.Same (top, TestBoard.At (host, 4, 3));
		}

		[Fact]
		public void ABottleInAMatchRaisesTheSodaOneRow ()
		{
			// Level 12: the bottom row starts under soda.
			GameHost host = GameHost.Start (12, 1);
			Assert.Equal (0, SodaUtil.getSodaLine ());
			TestBoard.Place (host, 4, 1, "elem5");
			TestBoard.Place (host, 4, 2, "elem5");
			TestBoard.Place (host, 5, 3, "elem5_bottle");
			host.Execute ("swap 5 3 down");
			SodaUtil.InitTileMapInstance (host.Map);
			Assert.Equal (1, SodaUtil.getSodaLine ());
			Assert.Contains ("(1,8)soda", host.Show ());
		}
	}
}
