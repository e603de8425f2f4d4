using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The moves, star scores and drop colours of one level (a row of Resources/LevelDrops.txt).
	/// </summary>
	public class LEVELDROPPARAM
	{
		public int nLevelID;
		public int nMoves;
		public int nStar1Score;
		public int nStar2Score;
		public int nStar3Score;
		// Base colour tags (no '_', e.g. elem1) and their drop weights, in the same order.
		public List<string> listDropElems = new List<string> ();
		public List<int> listDropWeights = new List<int> ();
		// Chance in 100 that a nutIn cell drops a nut while the level still needs one.
		public int nNutDropPercent;
	}

	/// <summary>
	/// Reads Resources/LevelDrops.txt and draws the colours of new pieces for the current level.
	/// </summary>
	public class LevelDropParamLoader
	{
		private static LevelDropParamLoader m_instance = null;

		public Dictionary<int, LEVELDROPPARAM> m_mapLevelDropParams = new Dictionary<int, LEVELDROPPARAM> ();

		// The current level's colours and weights, set by initBaseDropElemProp.
		public List<string> m_listCurDropElems = new List<string> ();
		public List<int> m_listCurDropWeights = new List<int> ();
		public int m_nCurNutDropPercent = 0;

		// Used for levels with no row: 30 moves, stars 1000/3000/6000, elem1..elem5 alike.
		private LEVELDROPPARAM m_defaultDropParam = null;

		public static LevelDropParamLoader getInstance ()
		{
			if (m_instance == null) {
				m_instance = new LevelDropParamLoader ();
				m_instance.loadLevelDrops ();
			}
			return m_instance;
		}

		private void loadLevelDrops ()
		{
			m_defaultDropParam = new LEVELDROPPARAM ();
			m_defaultDropParam.nMoves = 30;
			m_defaultDropParam.nStar1Score = 1000;
			m_defaultDropParam.nStar2Score = 3000;
			m_defaultDropParam.nStar3Score = 6000;
			m_defaultDropParam.nNutDropPercent = 20;
			for (int i = 1; i <= 5; i++) {
				m_defaultDropParam.listDropElems.Add ("elem" + i);
				m_defaultDropParam.listDropWeights.Add (1);
			}

			// Columns: levelID moves star1 star2 star3 dropElems [nutDropPercent]
			// dropElems is tag:weight|tag:weight..., a tag with no weight weighs 1;
			// nutDropPercent defaults to 20.
			List<string[]> rows = Util.readTableRows ("LevelDrops");
			for (int i = 0; i < rows.Count; i++) {
				string[] cols = rows [i];
				LEVELDROPPARAM param = new LEVELDROPPARAM ();
				param.nLevelID = int.Parse (cols [0]);
				param.nMoves = int.Parse (cols [1]);
				param.nStar1Score = int.Parse (cols [2]);
				param.nStar2Score = int.Parse (cols [3]);
				param.nStar3Score = int.Parse (cols [4]);
				string[] elems = cols [5].Split (new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				for (int j = 0; j < elems.Length; j++) {
					string[] parts = elems [j].Split (':');
					param.listDropElems.Add (parts [0]);
					param.listDropWeights.Add (parts.Length > 1 ? int.Parse (parts [1]) : 1);
				}
				param.nNutDropPercent = cols.Length > 6 ? int.Parse (cols [6]) : 20;
				m_mapLevelDropParams [param.nLevelID] = param;
			}
		}

		/// <summary>
		/// Makes the level's colours and weights the ones new pieces are drawn from.
		/// </summary>
		public void initBaseDropElemProp (int nLevelID)
		{
			LEVELDROPPARAM param = getDropParamByLevelID (nLevelID);
			m_listCurDropElems = new List<string> (param.listDropElems);
			m_listCurDropWeights = new List<int> (param.listDropWeights);
			m_nCurNutDropPercent = param.nNutDropPercent;
		}

		/// <summary>
		/// Never null: a level with no row gets the default settings.
		/// </summary>
		public LEVELDROPPARAM getDropParamByLevelID (int nLevelID)
		{
			LEVELDROPPARAM param;
			if (m_mapLevelDropParams.TryGetValue (nLevelID, out param)) {
				return param;
			}
			return m_defaultDropParam;
		}

		/// <summary>
		/// The score as a part of the three-star score, from 0 to 1.
		/// </summary>
		public float getCurLevelScorePercent (int nLevelID, int nScore)
		{
			LEVELDROPPARAM param = getDropParamByLevelID (nLevelID);
			return Mathf.Clamp ((float)nScore / param.nStar3Score, 0f, 1f);
		}

		/// <summary>
		/// 0 below the one-star score, else 1, 2 or 3.
		/// </summary>
		public int getStarByScore (int nLevelID, int nScore)
		{
			LEVELDROPPARAM param = getDropParamByLevelID (nLevelID);
			if (nScore >= param.nStar3Score) {
				return 3;
			}
			if (nScore >= param.nStar2Score) {
				return 2;
			}
			if (nScore >= param.nStar1Score) {
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// A colour of the current level, drawn by weight.
		/// </summary>
		public string getRandomDropElemTag ()
		{
			int nTotal = 0;
			for (int i = 0; i < m_listCurDropWeights.Count; i++) {
				nTotal += m_listCurDropWeights [i];
			}
			int nRandom = UnityEngine.Random.Range (0, nTotal);
			for (int i = 0; i < m_listCurDropElems.Count; i++) {
				if (nRandom < m_listCurDropWeights [i]) {
					return m_listCurDropElems [i];
				}
				nRandom -= m_listCurDropWeights [i];
			}
			return m_listCurDropElems [m_listCurDropElems.Count - 1];
		}
	}
}
