using System.Collections.Generic;
using System.Linq;
using Host;
using SODA;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Special pieces on the shipped levels 4 (a shape of each kind) and 41 (pairs of special
	/// pieces): made from their shapes, fired when matched or hit, and the combinations of two.
	/// </summary>
	public class SpecialsTests
	{
		// The pieces now on the board that the spec picks: "all", a colour ("elem5"), or rows and
		// columns ("r0 c1").
		static List<Tile> Pick (GameHost host, string strSpec)
		{
			List<Tile> tiles = new List<Tile> ();
			string[] words = strSpec.Split (' ');
			for (int r = 0; r < 9; r++) {
				for (int c = 0; c < 9; c++) {
					Tile tile = TestBoard.At (host, r, c);
					if (tile != null && (strSpec == "all" || strSpec == tile.m_strSamekindSubTag
						|| words.Contains ("r" + r) || words.Contains ("c" + c))) {
						tiles.Add (tile);
					}
				}
			}
			return tiles;
		}

		// A piece that has left the board is destroyed.
		static void AssertGone (IEnumerable<Tile> tiles)
		{
			Assert.All (tiles, t => Assert.True (t == null, "still on the board: " + t));
		}

		// The 4V, once made, is matched by a second swap and clears its column.
		[Theory]
		[InlineData (4, "swap 1 2 down", 0, 2, "elem1_4V", enumPROPTYPE.PropType_4V, "elem1", "swap 1 3 down")]
		[InlineData (4, "swap 0 8 left", 0, 7, "elem2_T", enumPROPTYPE.PropType_T, "elem2", null)]
		[InlineData (4, "swap 5 2 left", 4, 1, "elem3_fish", enumPROPTYPE.PropType_FISH, "elem3", null)]
		[InlineData (4, "swap 7 6 down", 6, 6, "elem_5", enumPROPTYPE.PropType_5, "", null)]
		[InlineData (41, "swap 2 7 right", 0, 8, "elem4_4H", enumPROPTYPE.PropType_4H, "elem4", null)]
		public void EachShapeMakesItsKind (int nLevel, string strSwap, int nRow, int nCol, string strTag, enumPROPTYPE propType, string strColour, string strFire)
		{
			GameHost host = GameHost.Start (nLevel, 1);
			host.Execute (strSwap);
			Tile prop = TestBoard.At (host, nRow, nCol);
			Assert.Equal (strTag, prop.m_strTag);
			Assert.Equal (propType, prop.m_enumPropType);
			Assert.Equal (strColour, prop.m_strSamekindSubTag);
			Assert.Contains (strTag, host.Show ());
			if (strFire != null) {
				List<Tile> column = Pick (host, "c" + nCol);
				host.Execute (strFire);
				AssertGone (column);
			}
		}

		[Fact]
		public void MatchedTBlastsTwiceAndLeaves ()
		{
			GameHost host = GameHost.Start (4, 1);
			host.Execute ("swap 0 8 left");
			// The first blast clears rows 0-1 around (0,7); row 2 falls in and the second clears it.
			List<Tile> square = Pick (host, "r0 r1 r2").Where (t => t.m_nCol >= 6).ToList ();
			host.Execute ("swap 1 6 down");
			AssertGone (square);
			Assert.DoesNotContain (Pick (host, "all"), t => t.m_enumPropType == enumPROPTYPE.PropType_2T);
		}

		[Fact]
		public void MatchedFishHitsTheNearestGoalAndLeaves ()
		{
			GameHost host = GameHost.Start (4, 1);
			host.Execute ("swap 5 2 left");
			Tile fish = TestBoard.At (host, 4, 1);
			host.Execute ("swap 5 0 right");
			Assert.True (fish == null);
			Assert.Equal ("ice1", host.Map.m_dictTileLayers ["ice"].Tiles [8 * 9 + 0].m_strTag);
			Assert.False (host.Map.m_bUseFishPropTime);
		}

		[Theory]
		[InlineData ("swap 0 0 right", "r0 c1")]
		[InlineData ("swap 2 3 right", "r1 r2 r3 c3 c4 c5")]
		[InlineData ("swap 4 7 right", "elem5")]
		[InlineData ("swap 7 0 right", "all")]
		[InlineData ("swap 5 2 right", "c4")]
		public void SwappedPairFiresItsCombination (string strSwap, string strCleared)
		{
			GameHost host = GameHost.Start (41, 1);
			string[] words = strSwap.Split (' ');
			int nRow = int.Parse (words [1]), nCol = int.Parse (words [2]);
			List<Tile> cleared = Pick (host, strCleared);
			cleared.Add (TestBoard.At (host, nRow, nCol));
			cleared.Add (TestBoard.At (host, nRow, nCol + 1));
			host.Execute (strSwap);
			AssertGone (cleared);
			Assert.False (host.Map.m_bUseFishPropTime || host.Map.m_bCheckUseProp5);
		}

		// Each pair at (6,3)-(6,4) of level 4, whose nearest ice is (8,4): a fish aims there. No
		// elem3 lies in row 6 or column 3: only the line pieces a bomb makes of it clear it.
		[Theory]
		[InlineData ("elem1_fish", "elem2_T", true)]
		[InlineData ("elem1_fish", "elem2_fish", true)]
		[InlineData ("elem_5", "elem1_fish", true)]
		[InlineData ("elem1_T", "elem2_T", false)]
		[InlineData ("elem1_4H", "elem2_4H", false)]
		[InlineData ("elem_5", "elem2_T", false)]
		[InlineData ("elem_5", "elem3_4V", false)]
		public void OtherPairsFireAndLeave (string strSrc, string strDes, bool bFish)
		{
			GameHost host = GameHost.Start (4, 1);
			Tile src = TestBoard.Place (host, 6, 3, strSrc);
			Tile des = TestBoard.Place (host, 6, 4, strDes);
			List<Tile> colour = Pick (host, "elem3");
			int nMoves = host.Level.m_nCurMoves;
			host.Execute ("swap 6 3 right");
			Assert.True (src == null && des == null);
			if (strDes == "elem3_4V") {
				AssertGone (colour);
			}
			Assert.Equal (nMoves - 1, host.Level.m_nCurMoves);
			Assert.False (host.Map.m_bUseFishPropTime || host.Map.m_bCheckUseProp5);
			if (bFish) {
				Assert.Equal ("ice1", host.Map.m_dictTileLayers ["ice"].Tiles [8 * 9 + 4].m_strTag);
			}
		}

		// Every tile already some fish's target: a fish swapped with a line piece finds none and
		// the board takes moves again.
		[Theory]
		[InlineData ("elem2_4V")]
		[InlineData ("elem2_4H")]
		public void AFishAndLinePairWithNoTargetLeavesTheBoardFree (string strLine)
		{
			GameHost host = GameHost.Start (4, 1);
			TestBoard.Place (host, 6, 3, "elem1_fish");
			TestBoard.Place (host, 6, 4, strLine);
			foreach (TileLayer layer in host.Map.m_dictTileLayers.Values) {
				foreach (Tile tile in layer.Tiles) {
					if (tile != null) {
						tile.m_bFishTarget = true;
					}
				}
			}
			host.Execute ("swap 6 3 right");
			Assert.False (host.Map.m_bUseFishPropTime);
		}

		[Fact]
		public void PropHitByABlastFiresWhereverItLies ()
		{
			// Two line pieces fire a cross through (8,3); row 8 hits a 4V, column 6 a 4H, row 4 a
			// 4V in column 1, which the removal pass has passed by then.
			GameHost host = GameHost.Start (4, 1);
			TestBoard.Place (host, 8, 2, "elem1_4H");
			TestBoard.Place (host, 8, 3, "elem2_4V");
			TestBoard.Place (host, 8, 6, "elem1_4V");
			TestBoard.Place (host, 4, 6, "elem1_4H");
			TestBoard.Place (host, 4, 1, "elem5_4V");
			List<Tile> column = Pick (host, "c1");
			host.Execute ("swap 8 2 right");
			AssertGone (column);
		}
	}
}
