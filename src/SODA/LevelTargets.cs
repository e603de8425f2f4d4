using System.Collections.Generic;

namespace SODA
{
	/// <summary>
	/// One goal shown in the UI: its key, its icon, how many are needed and how many are collected.
	/// A class, because entries are changed in place in LevelDataMapUtil.m_targetInfoList.
	/// </summary>
	public class TargetInfo
	{
		public string key;
		public string targetImagePath;
		public int targetCount;
		public int collectCount;
	}

	/// <summary>
	/// Collected counters and their maxima per goal kind.
	/// </summary>
	public class TARGETPARAMS
	{
		public int nBalloon;
		public int nBear;
		public int nBubble;
		public int nCocBlack;
		public int nCocWhite;
		public int nCookie;
		public int nElemBear;
		public int nElemBird;
		public int nElemMan;
		public int nIce;
		public int nJam;
		public int nNet;
		public int nNetTerrain;
		public int nNut1;
		public int nNut2;
		public int nRainbowCake;

		public int nMaxBalloon;
		public int nMaxBear;
		public int nMaxBubble;
		public int nMaxCocBlack;
		public int nMaxCocWhite;
		public int nMaxCookie;
		public int nMaxElemBear;
		public int nMaxElemBird;
		public int nMaxElemMan;
		public int nMaxIce;
		public int nMaxJam;
		public int nMaxNet;
		public int nMaxNetTerrain;
		public int nMaxNut1;
		public int nMaxNut2;
		public int nMaxRainbowCake;

		public void addBalloon ()
		{
			nBalloon++;
		}

		public void addBear ()
		{
			nBear++;
		}

		public void addBubble ()
		{
			nBubble++;
		}

		// -1 when black chocolate grows.
		public void addCocBlack (int nOffset)
		{
			nCocBlack += nOffset;
		}

		// -1 when white chocolate grows.
		public void addCocWhite (int nOffset)
		{
			nCocWhite += nOffset;
		}

		public void addCookie ()
		{
			nCookie++;
		}

		public void addElemBear ()
		{
			nElemBear++;
		}

		public void addElemBird ()
		{
			nElemBird++;
		}

		public void addElemMan ()
		{
			nElemMan++;
		}

		public void addIce ()
		{
			nIce++;
		}

		public void addJam ()
		{
			nJam++;
		}

		public void addNet ()
		{
			nNet++;
		}

		// -1 when net terrain grows.
		public void addNetTerrain (int nOffset)
		{
			nNetTerrain += nOffset;
		}

		public void addNut1 ()
		{
			nNut1++;
		}

		public void addNut2 ()
		{
			nNut2++;
		}

		public void addRainbowCake ()
		{
			nRainbowCake++;
		}
	}

	/// <summary>
	/// The goals of one level (a row of Resources/LevelTargets.txt). The flags are goals whose
	/// counts come from the board; the counts are fixed goals.
	/// </summary>
	public class LEVELTARGETINFO
	{
		public int nLevelID;
		public bool bNet;
		public bool bNetTerrain;
		public bool bBear;
		public bool bElembear;
		public bool bCocBlack;
		public bool bCocWhite;
		public bool bIce;
		public bool bCookie;
		public bool bBalloon;
		public bool bRainbowCake;
		public bool bBubble;
		public bool bJam;
		public int nNut1;
		public int nNut2;
		public int nElemBird;
		public int nElemMan;
	}

	/// <summary>
	/// Reads the level goals from Resources/LevelTargets.txt and maps tile tags to goal keys.
	/// </summary>
	public class LevelTargetInfoLoader
	{
		private static LevelTargetInfoLoader m_instance = null;

		public Dictionary<int, LEVELTARGETINFO> m_mapLevelTargetInfos = new Dictionary<int, LEVELTARGETINFO> ();

		public static LevelTargetInfoLoader getInstance ()
		{
			if (m_instance == null) {
				m_instance = new LevelTargetInfoLoader ();
				m_instance.loadLevelTargets ();
			}
			return m_instance;
		}

		private void loadLevelTargets ()
		{
			// Columns: levelID net netTerrain bear elemBear blackcoc coc ice cookie balloon
			// rainbowcake bubble jam (0/1), then nut1 nut2 elemBird elemMan (counts).
			List<string[]> rows = Util.readTableRows ("LevelTargets");
			for (int i = 0; i < rows.Count; i++) {
				string[] cols = rows [i];
				LEVELTARGETINFO info = new LEVELTARGETINFO ();
				info.nLevelID = int.Parse (cols [0]);
				info.bNet = cols [1] != "0";
				info.bNetTerrain = cols [2] != "0";
				info.bBear = cols [3] != "0";
				info.bElembear = cols [4] != "0";
				info.bCocBlack = cols [5] != "0";
				info.bCocWhite = cols [6] != "0";
				info.bIce = cols [7] != "0";
				info.bCookie = cols [8] != "0";
				info.bBalloon = cols [9] != "0";
				info.bRainbowCake = cols [10] != "0";
				info.bBubble = cols [11] != "0";
				info.bJam = cols [12] != "0";
				info.nNut1 = int.Parse (cols [13]);
				info.nNut2 = int.Parse (cols [14]);
				info.nElemBird = int.Parse (cols [15]);
				info.nElemMan = int.Parse (cols [16]);
				m_mapLevelTargetInfos [info.nLevelID] = info;
			}
		}

		/// <summary>
		/// The goal key a tile counts for, or string.Empty. Only the last layer of a multi-layer
		/// blocker counts (ice1, coc1, cookie1), so each tile is counted once.
		/// </summary>
		public string getTargetKeyByTag (string strTag)
		{
			if (strTag == "netTerrain") {
				return "netTerrain";
			}
			if (strTag == "net") {
				return "net";
			}
			if (strTag == "elemBear") {
				return "elemBear";
			}
			if (strTag.Contains ("bear")) {
				return "bear";
			}
			if (strTag == "blackcoc") {
				return "blackcoc";
			}
			if (strTag == "coc1") {
				return "coc";
			}
			if (strTag == "ice1") {
				return "ice";
			}
			if (strTag == "cookie1") {
				return "cookie";
			}
			if (strTag == "balloon" || strTag == "rainbowcake" || strTag == "bubble"
			    || strTag == "jam" || strTag == "nut1" || strTag == "nut2") {
				return strTag;
			}
			// Case-sensitive, as in TileMap.setCollectTargetComplete.
			if (strTag.Contains ("elem") && strTag.Contains ("man")) {
				return "elemMan";
			}
			if (strTag.Contains ("elem") && strTag.Contains ("bird")) {
				return "elemBird";
			}
			return string.Empty;
		}

		/// <summary>
		/// The goal keys of the level; empty for a level with no row.
		/// </summary>
		public List<string> getTargetKeysByLevelID (int nLevelID)
		{
			List<string> keys = new List<string> ();
			LEVELTARGETINFO info;
			if (!m_mapLevelTargetInfos.TryGetValue (nLevelID, out info)) {
				return keys;
			}
			if (info.bNet) {
				keys.Add ("net");
			}
			if (info.bNetTerrain) {
				keys.Add ("netTerrain");
			}
			if (info.bBear) {
				keys.Add ("bear");
			}
			if (info.bElembear) {
				keys.Add ("elemBear");
			}
			if (info.bCocBlack) {
				keys.Add ("blackcoc");
			}
			if (info.bCocWhite) {
				keys.Add ("coc");
			}
			if (info.bIce) {
				keys.Add ("ice");
			}
			if (info.bCookie) {
				keys.Add ("cookie");
			}
			if (info.bBalloon) {
				keys.Add ("balloon");
			}
			if (info.bRainbowCake) {
				keys.Add ("rainbowcake");
			}
			if (info.bBubble) {
				keys.Add ("bubble");
			}
			if (info.bJam) {
				keys.Add ("jam");
			}
			if (info.nNut1 > 0) {
				keys.Add ("nut1");
			}
			if (info.nNut2 > 0) {
				keys.Add ("nut2");
			}
			if (info.nElemBird > 0) {
				keys.Add ("elemBird");
			}
			if (info.nElemMan > 0) {
				keys.Add ("elemMan");
			}
			return keys;
		}

		public bool isLevelTargetType (int nLevelID, string strTag)
		{
			string strKey = getTargetKeyByTag (strTag);
			return strKey != string.Empty && getTargetKeysByLevelID (nLevelID).Contains (strKey);
		}

		/// <summary>
		/// True when the level has goals that live on the elem layer (birds, gingermen, rainbow
		/// cakes); balloons are checked apart.
		/// </summary>
		public bool hasElemLayerTarget (int nLevelID)
		{
			LEVELTARGETINFO info;
			if (!m_mapLevelTargetInfos.TryGetValue (nLevelID, out info)) {
				return false;
			}
			return info.nElemBird > 0 || info.nElemMan > 0 || info.bRainbowCake;
		}

		public bool isJamLevel (int nLevelID)
		{
			LEVELTARGETINFO info;
			if (!m_mapLevelTargetInfos.TryGetValue (nLevelID, out info)) {
				return false;
			}
			return info.bJam;
		}
	}
}
