/*
 * Each test starts level 16 and copies the element layer's tile array. It then fires a booster,
 * either through a typed "item" command or by driving the mouse, and checks every cell against the
 * copy. Mouse turns a grid cell into screen pixels through SodaUtil and Camera.main, sets button 0
 * on Input and runs one Engine.Frame, so each call is one press, move or release that the game
 * sees.
 */
using System.Linq;
using Host;
using SODA;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Boosters picked on the UI, aimed by pressing a cell and fired by releasing, on level 16,
	/// where nothing refills, so a cleared cell stays empty.
	/// </summary>
	public class BoostersTests
	{
		static Tile[] Cells (GameHost host)
		{
			// Clone copies only the array, and the Tile references stay shared, which lets
			// Assert.Same check that an untouched cell keeps the very same piece.
			return (Tile[])SodaUtil.getLayerByName (TileLayerNames.ELEM).Tiles.Clone ();
		}

		// Every cell holds the piece it held before, but the cleared ones, which are empty.
		static void AssertCleared (GameHost host, Tile[] before, System.Func<int, int, bool> cleared)
		{
			Tile[] after = Cells (host);
			for (int nKey = 0; nKey < after.Length; nKey++) {
				// Keys run row by row over 9 columns, so key 65 is row 7, column 2.
				if (cleared (nKey / 9, nKey % 9)) {
					Assert.True (after [nKey] == null, "cell " + nKey + " is not cleared");
				} else {
					Assert.Same (before [nKey], after [nKey]);
				}
			}
		}

		static void Mouse (int nRow, int nCol, bool bPressed)
		{
			// The grid position takes the column as x and the row as y.
			Vector2 world = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow));
			Input.mousePosition = Camera.main.WorldToScreenPoint (new Vector3 (world.x, world.y, 0f));
			Input.SetMouseButton (0, bPressed);
			Engine.Frame ();
		}

		[Fact]
		public void CrossBoosterTypedIntoTheStartClearsItsRowAndColumnForNoMove ()
		{
			GameHost host = GameHost.Start (16, 3);
			Tile[] before = Cells (host);
			int nMoves = host.Level.m_nCurMoves;

			host.Execute ("item gameitem2 7 4");

			// Row 8 is expected empty in all three tests, whatever the booster.
			AssertCleared (host, before, (r, c) => r >= 7 || c == 4);
			Assert.Equal (nMoves, host.Level.m_nCurMoves);
			Assert.Contains ("boosters gameitem1 3 gameitem2 2\n", host.Show ());
			Assert.True (GameObject.Find ("booster_gameitem2") == null);
		}

		[Fact]
		public void CellBoosterMarkerFollowsTheFingerAndClearsTheCellReleasedOn ()
		{
			GameHost host = GameHost.Start (16, 3);
			Tile[] before = Cells (host);
			host.UI.OnGameItemButton (Config.GAMEITEM_KEY [0]);

			Mouse (7, 2, true);
			GameObject marker = GameObject.Find ("booster_gameitem1");
			Assert.Equal (SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (2, 7)), (Vector2)marker.transform.position);
			Mouse (7, 3, true);
			host.Wait (0.1f);
			Assert.Equal (SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (3, 7)), (Vector2)marker.transform.position);
			Mouse (7, 3, false);
			host.Settle ();

			AssertCleared (host, before, (r, c) => r == 8 || (r == 7 && (c == 0 || c == 3)));
			// The stub's == is true for a destroyed object, so this holds once the marker has been
			// destroyed, even though the reference is still held.
			Assert.True (marker == null);
			// Three to start, as the Show output in the other tests reads, less the one used.
			Assert.Equal (2, host.UI.getGameItemNum (Config.GAMEITEM_KEY [0]));
			Assert.Equal (string.Empty, host.UI.getCurGameItemKey ());
		}

		[Fact]
		public void EmptyOrMetaCellOrLeavingTheBoardCancelsAndSpendsNothing ()
		{
			GameHost host = GameHost.Start (16, 3);
			Tile[] before = Cells (host);

			host.Execute ("item gameitem1 7 0");
			host.Execute ("item gameitem2 8 3");
			host.UI.OnGameItemButton (Config.GAMEITEM_KEY [1]);
			Mouse (5, 5, true);
			// Column 12 lies past the 9 columns, so this drags the press off the board before the
			// release.
			Mouse (5, 12, true);
			Mouse (5, 12, false);
			host.Settle ();

			AssertCleared (host, before, (r, c) => r == 8 || (r == 7 && c == 0));
			Assert.Equal (string.Empty, host.UI.getCurGameItemKey ());
			Assert.Contains ("boosters gameitem1 3 gameitem2 3\n", host.Show ());
			Assert.True (GameObject.Find ("booster_gameitem2") == null);
		}
	}
}
