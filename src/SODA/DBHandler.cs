using System;
using System.Collections.Generic;
using System.IO;

namespace SODA
{
	/// <summary>
	/// Saved progress: the best score of each level and the highest passed level, kept in a small
	/// text file at savePath with one line "level score" per level and one line "maxPassed N".
	/// The file is read on every call, so a changed savePath takes effect at once.
	/// </summary>
	public class DBHandler
	{
		public static DBHandler instance = new DBHandler ();

		public static string savePath = Environment.GetEnvironmentVariable ("GAME_SAVE") ?? "save.txt";

		private Dictionary<int, int> m_dictScores = new Dictionary<int, int> ();
		private int m_nMaxPassedLevel = 0;

		public int GetMaxPassedLevel ()
		{
			load ();
			return m_nMaxPassedLevel;
		}

		/// <summary>
		/// Keeps the best score of the level and raises the highest passed level to it.
		/// </summary>
		public void SaveLevelScore (int levelID, int score)
		{
			load ();
			int nOldScore;
			if (!m_dictScores.TryGetValue (levelID, out nOldScore) || score > nOldScore) {
				m_dictScores [levelID] = score;
			}
			if (levelID > m_nMaxPassedLevel) {
				m_nMaxPassedLevel = levelID;
			}
			save ();
		}

		/// <summary>
		/// The best score saved for the level, 0 if none.
		/// </summary>
		public int GetScore (int levelID)
		{
			load ();
			int nScore;
			m_dictScores.TryGetValue (levelID, out nScore);
			return nScore;
		}

		private void load ()
		{
			m_dictScores.Clear ();
			m_nMaxPassedLevel = 0;
			if (!File.Exists (savePath)) {
				return;
			}
			foreach (string strLine in File.ReadAllLines (savePath)) {
				string[] parts = strLine.Split (' ');
				if (parts.Length != 2) {
					continue;
				}
				if (parts [0] == "maxPassed") {
					m_nMaxPassedLevel = int.Parse (parts [1]);
				} else {
					m_dictScores [int.Parse (parts [0])] = int.Parse (parts [1]);
				}
			}
		}

		private void save ()
		{
			List<string> lines = new List<string> ();
			foreach (KeyValuePair<int, int> pair in m_dictScores) {
				lines.Add (pair.Key + " " + pair.Value);
			}
			lines.Add ("maxPassed " + m_nMaxPassedLevel);
			File.WriteAllLines (savePath, lines);
		}
	}
}
