using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The game scene UI, a component on the "Canvas" GameObject. It holds what the game gives it
	/// (moves, targets, progress, open panel, selected booster and boosters left).
	/// The target list is the game's own list object, so its counts are always current.
	/// </summary>
	public class GameSceneUIScript : MonoBehaviour
	{
		public int moveCount = 0;
		public List<TargetInfo> m_targetInfoList = null;
		public float m_fProgress = 0f;
		public bool m_bTargetPreviewShown = false;

		// "" when no panel is open, "levelComplete" or "outMove".
		public string m_strOpenPanel = string.Empty;
		public int m_nStars = 0;
		public int m_nScore = 0;
		public bool m_bMiceRunAway = false;

		// The selected booster key, string.Empty when none is selected.
		public string m_strCurGameItemKey = string.Empty;

		// Boosters left per key: each starts with GameItemStartNum and a fired one is spent.
		public const int GameItemStartNum = 3;
		private Dictionary<string, int> m_dictGameItemNum = new Dictionary<string, int> {
			{ Config.GAMEITEM_KEY [0], GameItemStartNum },
			{ Config.GAMEITEM_KEY [1], GameItemStartNum }
		};

		// One child GameObject of the canvas per target key.
		private Dictionary<string, GameObject> m_dictTargetGO = new Dictionary<string, GameObject> ();

		/// <summary>
		/// Called once per stage map with the same, growing list; only keys not seen before get a
		/// new target object, at world (-3 + 2 * index, 7).
		/// </summary>
		public void initTargetInfo (ref List<TargetInfo> list)
		{
			m_targetInfoList = list;
			for (int i = 0; i < list.Count; i++) {
				string strKey = list [i].key;
				if (m_dictTargetGO.ContainsKey (strKey)) {
					continue;
				}
				GameObject go = new GameObject ();
				go.name = "target_" + strKey;
				go.transform.SetParent (transform);
				go.transform.position = new Vector3 (-3f + 2f * i, 7f, 0f);
				m_dictTargetGO.Add (strKey, go);
			}
		}

		public void ShowTargetPreview ()
		{
			m_bTargetPreviewShown = true;
		}

		public void SetProgress (float fPercent)
		{
			m_fProgress = fPercent;
		}

		public void ShowLevelComplete (int nStars, int nScore)
		{
			m_strOpenPanel = "levelComplete";
			m_nStars = nStars;
			m_nScore = nScore;
		}

		public void ShowOutMove (ref List<TargetInfo> list, bool bMiceRunAway)
		{
			m_targetInfoList = list;
			m_strOpenPanel = "outMove";
			m_bMiceRunAway = bMiceRunAway;
		}

		/// <summary>
		/// The "play on" button of the out-of-moves panel.
		/// </summary>
		public void OnPlayOnButton ()
		{
			m_strOpenPanel = string.Empty;
			TileMap.GetInstance ().add5MovesPlayOn ();
		}

		public GameObject getTargetGO (string key)
		{
			GameObject go = null;
			m_dictTargetGO.TryGetValue (key, out go);
			return go;
		}

		/// <summary>
		/// World position of the target object of the key; (0, 0) for a key with no target object.
		/// </summary>
		public Vector2 GetTargetUIWorldPos (string key)
		{
			GameObject go = getTargetGO (key);
			if (go == null) {
				return new Vector2 (0f, 0f);
			}
			Vector3 pos = go.transform.position;
			return new Vector2 (pos.x, pos.y);
		}

		/// <summary>
		/// A booster button: selects the booster of that key when one is left.
		/// </summary>
		public void OnGameItemButton (string key)
		{
			if (getGameItemNum (key) > 0) {
				m_strCurGameItemKey = key;
			}
		}

		/// <summary>
		/// Boosters of the key left; 0 for a key that is not a booster.
		/// </summary>
		public int getGameItemNum (string key)
		{
			int nNum = 0;
			m_dictGameItemNum.TryGetValue (key, out nNum);
			return nNum;
		}

		public string getCurGameItemKey ()
		{
			return m_strCurGameItemKey;
		}

		/// <summary>
		/// The selected booster has fired: one of it is spent and the selection ends.
		/// </summary>
		public void useGameItem ()
		{
			m_dictGameItemNum [m_strCurGameItemKey]--;
			m_strCurGameItemKey = string.Empty;
		}

		public void CancelUseGameItem ()
		{
			m_strCurGameItemKey = string.Empty;
		}
	}
}
