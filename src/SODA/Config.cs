using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Game-wide settings.
	/// </summary>
	public static class Config
	{
		public static float ScreenWidthUnit = 9.4f;
		public static bool EDITOR_FLAG = false;
		public static bool EMILYFLAG = false;
		public static bool RELEASE_VERSION = true;
		// [0] is the booster that clears one cell, [1] the booster that blasts a cross.
		public static string[] GAMEITEM_KEY = { "gameitem1", "gameitem2" };
	}

	/// <summary>
	/// How the level select scene is entered after a level ends.
	/// </summary>
	public enum EnterSelectLevel
	{
		None,
		PassNewLevel,
		MoreStars
	}

	/// <summary>
	/// State kept between scenes: the level to play and how to enter the level select scene.
	/// </summary>
	public static class RamData
	{
		// There is no level select scene, so the game starts on level 1.
		public static int level = 1;
		public static EnterSelectLevel enterSelectLevel = EnterSelectLevel.None;
	}

	/// <summary>
	/// The game log; it goes to stderr because the host prints the board to stdout.
	/// </summary>
	public static class CookieLog
	{
		public static void Log (string strMsg)
		{
			Console.Error.WriteLine ("[log] " + strMsg);
		}
	}

	/// <summary>
	/// Per-level settings read from Resources/LevelInfo.txt, the analytics events, and the reader
	/// shared by the level tables.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// The values sent with an analytics event.
		/// </summary>
		public class FLURRYPARAM
		{
			public int nGameLevelID;
			public int nStars;
			public int nWinGameRestMoves;

			public void reset ()
			{
				nGameLevelID = 0;
				nStars = 0;
				nWinGameRestMoves = 0;
			}
		}

		// One row of LevelInfo.txt.
		private class LEVELINFO
		{
			public List<string> listFileNames = new List<string> ();
			public bool bNeedGuide;
			public bool bNeedDirTip;
		}

		private static Dictionary<int, LEVELINFO> m_mapLevelInfos = null;

		// Analytics is not rebuilt; the event is only logged.
		public static void setFlurryInfo (string strEvent, FLURRYPARAM param)
		{
			CookieLog.Log (string.Format ("flurry {0} level={1} stars={2} restMoves={3}", strEvent, param.nGameLevelID, param.nStars, param.nWinGameRestMoves));
		}

		/// <summary>
		/// Names of the level's file variants under Resources/levels/. A level with no row names
		/// its first file, so that a missing file falls back as InitCreate expects.
		/// </summary>
		public static List<string> getLevelNamesByLevelID (int nLevelID)
		{
			LEVELINFO info = getLevelInfo (nLevelID);
			if (info == null) {
				return new List<string> { nLevelID + "_1" };
			}
			return new List<string> (info.listFileNames);
		}

		public static bool isNeedDirTip (int nLevelID)
		{
			LEVELINFO info = getLevelInfo (nLevelID);
			return info != null && info.bNeedDirTip;
		}

		// True freezes TileMap.Update until the guide clears TileMap.m_bGuidTime.
		public static bool isNeedGuideInfo (int nLevelID)
		{
			LEVELINFO info = getLevelInfo (nLevelID);
			return info != null && info.bNeedGuide;
		}

		private static LEVELINFO getLevelInfo (int nLevelID)
		{
			if (m_mapLevelInfos == null) {
				// Columns: levelID fileNames(comma-separated) needGuide(0/1) needDirTip(0/1)
				m_mapLevelInfos = new Dictionary<int, LEVELINFO> ();
				List<string[]> rows = readTableRows ("LevelInfo");
				for (int i = 0; i < rows.Count; i++) {
					string[] cols = rows [i];
					LEVELINFO info = new LEVELINFO ();
					info.listFileNames.AddRange (cols [1].Split (new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
					info.bNeedGuide = cols [2] != "0";
					info.bNeedDirTip = cols [3] != "0";
					m_mapLevelInfos [int.Parse (cols [0])] = info;
				}
			}
			LEVELINFO res;
			if (m_mapLevelInfos.TryGetValue (nLevelID, out res)) {
				return res;
			}
			return null;
		}

		/// <summary>
		/// Reads a table from Resources: one row per line, columns split on spaces or tabs,
		/// '#' starts a comment, empty lines are skipped.
		/// </summary>
		internal static List<string[]> readTableRows (string strResName)
		{
			TextAsset asset = UnityEngine.Resources.Load (strResName) as TextAsset;
			List<string[]> rows = new List<string[]> ();
			string[] lines = asset.text.Split ('\n');
			for (int i = 0; i < lines.Length; i++) {
				string line = lines [i];
				int nComment = line.IndexOf ('#');
				if (nComment >= 0) {
					line = line.Substring (0, nComment);
				}
				string[] cols = line.Split (new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
				if (cols.Length == 0) {
					continue;
				}
				rows.Add (cols);
			}
			return rows;
		}
	}
}
