using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SODA;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Does Unity's part for the game scene: builds its objects, runs the frame loop, turns typed
	/// commands into mouse input and prints the board. The start program and the tests share it.
	/// </summary>
	public class GameHost
	{
		// Simulated seconds run after a command at most, before the board counts as stuck; a won
		// level's auto run can take minutes.
		const float MaxSettleSeconds = 600f;
		const float StableSeconds = 1f;

		public LevelDataMapUtil Level { get { return LevelDataMapUtil.instance; } }
		public TileMap Map { get { return LevelDataMapUtil.instance.m_curTileMap; } }
		public GameSceneUIScript UI { get { return LevelDataMapUtil.instance.m_GameSceneUI; } }

		public int Score { get { return (int)Map.getLevelScore (); } }

		/// <summary>
		/// Builds the game scene for the level and runs it until the board is ready for input.
		/// </summary>
		public static GameHost Start (int nLevel, int nSeed)
		{
			Engine.Reset ();
			UnityEngine.Random.InitState (nSeed);
			LevelDataMapUtil.instance = null;
			SodaUtil.m_tileMapInstance = null;
			RamData.level = nLevel;

			GameObject canvas = new GameObject ("Canvas");
			canvas.AddComponent<Canvas> ();
			canvas.AddComponent<GameSceneUIScript> ();

			GameObject root = new GameObject ("LevelDataMap");
			foreach (string strName in new[] { "Tile Map", "Tile Map1", "Tile Map2" }) {
				GameObject map = new GameObject (strName);
				map.transform.SetParent (root.transform);
				map.AddComponent<TileMap> ();
				// The level activates the maps it plays.
				map.SetActive (false);
			}
			GameObject mask = new GameObject ("BigBoardMoveMask");
			mask.SetActive (false);

			LevelDataMapUtil level = root.AddComponent<LevelDataMapUtil> ();
			level.m_goBigBoardMoveMask = mask;
			string[] cellNames = { "back1_1", "back1_2", "back1_3", "back1_4", "back2_1", "back2_2", "back2_3", "back2_4",
				"back2x_1", "back2x_2", "back3_1", "back3_2", "back3_3", "back3_4", "block1", "block2" };
			for (int i = 0; i < cellNames.Length; i++) {
				level.m_cellMapSprites [i] = Resources.Load<Sprite> ("cellmap/" + cellNames [i]);
			}

			GameHost host = new GameHost ();
			host.Settle ();
			return host;
		}

		bool IsSettled ()
		{
			TileMap map = Map;
			if (map == null) {
				return false;
			}
			if (map.m_enumGameStatus == enumGameStatus.STATUS_OVER || map.m_enumGameStatus == enumGameStatus.STATUS_OVER_MICERUNAWAY) {
				return map.m_bShowGameOverUI;
			}
			return map.m_enumGameStatus == enumGameStatus.STATUS_RUNNING && map.m_bGridStableFlag && map.m_fStableTime >= StableSeconds
				&& !map.m_bUseFishPropTime && !map.m_bCheckUseProp5 && !map.m_bTwoProp5Time && UI.m_bTargetPreviewShown
				&& !map.m_bBigBoardMovingFlag && !Level.m_goBigBoardMoveMask.activeSelf
				&& !Level.m_bWaitingPlayNextSubLevel && !Level.m_bSwitchSubLevelFlag;
		}

		/// <summary>
		/// Runs frames until the board is stable and waiting for the player, or the game is over.
		/// </summary>
		public void Settle ()
		{
			float fEnd = Engine.time + MaxSettleSeconds;
			Engine.Frame ();
			while (!IsSettled () && Engine.time < fEnd) {
				Engine.Frame ();
			}
		}

		public void Wait (float fSeconds)
		{
			float fEnd = Engine.time + fSeconds;
			while (Engine.time < fEnd) {
				Engine.Frame ();
			}
		}

		Vector3 CellScreenPos (int nRow, int nCol)
		{
			SodaUtil.InitTileMapInstance (Map);
			Vector2 world = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow));
			return Camera.main.WorldToScreenPoint (new Vector3 (world.x, world.y, 0f));
		}

		void Mouse (Vector3 pos, int nButton, bool bPressed)
		{
			Input.mousePosition = pos;
			Input.SetMouseButton (nButton, bPressed);
			Engine.Frame ();
		}

		/// <summary>
		/// Drags the piece at (row, col) onto its neighbour in the direction: up, down, left, right.
		/// </summary>
		public void Swap (int nRow, int nCol, string strDir)
		{
			int nToRow = nRow, nToCol = nCol;
			switch (strDir) {
			case "up":
				nToRow++;
				break;
			case "down":
				nToRow--;
				break;
			case "left":
				nToCol--;
				break;
			case "right":
				nToCol++;
				break;
			default:
				throw new ArgumentException ("direction is up, down, left or right: " + strDir);
			}
			Press (nRow, nCol, CellScreenPos (nToRow, nToCol));
		}

		/// <summary>
		/// Presses button 0 on a cell, moves to the given screen point and releases there.
		/// </summary>
		public void Press (int nRow, int nCol, Vector3 release)
		{
			Mouse (CellScreenPos (nRow, nCol), 0, true);
			Mouse (release, 0, true);
			Mouse (release, 0, false);
			Settle ();
		}

		public void Middle (int nRow, int nCol)
		{
			Mouse (CellScreenPos (nRow, nCol), 2, true);
			Mouse (CellScreenPos (nRow, nCol), 2, false);
		}

		/// <summary>
		/// Runs one typed command; returns false for quit. Unknown commands throw.
		/// </summary>
		public bool Execute (string strLine)
		{
			string[] words = strLine.Split ((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) {
				return true;
			}
			switch (words [0]) {
			case "swap":
				Swap (int.Parse (words [1]), int.Parse (words [2]), words [3]);
				break;
			case "item":
				// The booster button on the UI, then a press and release on the cell.
				UI.OnGameItemButton (words [1]);
				Press (int.Parse (words [2]), int.Parse (words [3]), CellScreenPos (int.Parse (words [2]), int.Parse (words [3])));
				break;
			case "middle":
				Middle (int.Parse (words [1]), int.Parse (words [2]));
				break;
			case "wait":
				Wait (float.Parse (words [1], CultureInfo.InvariantCulture));
				break;
			case "show":
				break;
			case "playon":
				if (UI.m_strOpenPanel != "outMove") {
					throw new ArgumentException ("no out-of-moves panel is open");
				}
				UI.OnPlayOnButton ();
				Settle ();
				break;
			case "quit":
				return false;
			default:
				throw new ArgumentException ("unknown command: " + words [0]);
			}
			return true;
		}

		/// <summary>
		/// The board's pieces (top row first), blockers, moves, score, targets and status.
		/// </summary>
		public string Show ()
		{
			TileMap map = Map;
			SodaUtil.InitTileMapInstance (map);
			StringBuilder sb = new StringBuilder ();
			int nWidth = (int)map.MapSize.x;
			int nHeight = (int)map.MapSize.y;
			sb.AppendFormat ("map {0} ({1}x{2}), {3} of {4}\n", map.gameObject.name, nWidth, nHeight, Level.m_nCurMapIndex + 1, Level.m_nTotalSubLevelNum);
			if (map.m_bBigBoardFlag) {
				sb.AppendFormat ("window {0} of {1}: cols {2}-{3}, rows {4}-{5}\n", map.m_nCurSubBoardIndex + 1, map.m_listSubBoardInfos.Count,
					map.getSubBoardStartX (), map.getSubBoardEndX () - 1, map.getSubBoardStartY (), map.getSubBoardEndY () - 1);
			}
			TileLayer elemLayer = SodaUtil.getLayerByName (TileLayerNames.ELEM);
			for (int nRow = nHeight - 1; nRow >= 0; nRow--) {
				sb.AppendFormat ("{0,2} ", nRow);
				for (int nCol = 0; nCol < nWidth; nCol++) {
					Tile tile = elemLayer.Tiles [nRow * nWidth + nCol];
					sb.Append ((tile == null ? "." : tile.m_strTag).PadRight (13));
				}
				sb.Append ('\n');
			}
			string[] hidden = { "elem", "dir", "meta", "noInit", "boardNum", "gingerPos" };
			foreach (TileLayer layer in map.TileLayers) {
				string strName = layer.gameObject.name;
				if (Array.IndexOf (hidden, strName) >= 0) {
					continue;
				}
				StringBuilder cells = new StringBuilder ();
				for (int i = 0; i < layer.Tiles.Length; i++) {
					if (layer.Tiles [i] != null) {
						cells.AppendFormat (" ({0},{1}){2}", i / nWidth, i % nWidth, layer.Tiles [i].m_strTag);
					}
				}
				if (cells.Length > 0) {
					sb.AppendFormat ("{0}:{1}\n", strName, cells);
				}
			}
			sb.AppendFormat ("moves {0} score {1}\n", Level.m_nCurMoves, Score);
			StringBuilder targets = new StringBuilder ();
			foreach (TargetInfo info in Level.m_targetInfoList) {
				targets.AppendFormat (" {0} {1}/{2}", info.key, info.collectCount, info.targetCount);
			}
			sb.AppendFormat ("targets{0}\n", targets);
			sb.AppendFormat ("boosters {0} {1} {2} {3}{4}\n", Config.GAMEITEM_KEY [0], UI.getGameItemNum (Config.GAMEITEM_KEY [0]),
				Config.GAMEITEM_KEY [1], UI.getGameItemNum (Config.GAMEITEM_KEY [1]),
				UI.getCurGameItemKey () == string.Empty ? "" : " selected " + UI.getCurGameItemKey ());
			sb.AppendFormat ("status {0}\n", map.m_enumGameStatus);
			if (UI.m_strOpenPanel == "levelComplete") {
				sb.AppendFormat ("panel levelComplete stars {0} score {1}\n", UI.m_nStars, UI.m_nScore);
			} else if (UI.m_strOpenPanel == "outMove") {
				sb.AppendFormat ("panel outMove{0}\n", UI.m_bMiceRunAway ? " (gingerman escaped)" : "");
			}
			sb.AppendFormat ("saved best {0} maxPassed {1}\n", DBHandler.instance.GetScore (Level.m_nLevelID), DBHandler.instance.GetMaxPassedLevel ());
			return sb.ToString ();
		}
	}
}
