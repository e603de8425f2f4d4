using UnityEngine;
using System.Collections.Generic;

namespace SODA
{
	/// <summary>
	/// One piece on the board (elem piece, prop, blocker, dir or meta marker). Sits on the same
	/// GameObject as its SpriteRenderer; m_strTag mirrors gameObject.tag and m_strSamekindSubTag is
	/// the colour used for matching (empty for pieces that match no colour).
	/// </summary>
	public class Tile : MonoBehaviour
	{
		public int m_nRow = 0;
		public int m_nCol = 0;
		public int m_nFallIndex = 0;
		public string m_dirTag = string.Empty;
		public int m_nRoundx = 0;
		public int m_nRoundy = 0;
		public List<Vector2> m_dropPath = new List<Vector2> ();
		public string m_strTag = string.Empty;
		public string m_strSamekindSubTag = string.Empty;
		public enumPROPTYPE m_enumPropType = enumPROPTYPE.PropType_NULL;
		public enumPROPTYPE m_enumRewardPropType = enumPROPTYPE.PropType_NULL;
		public Tile m_useProp5ReplaceProp = null;
		public int m_nRemoveType = 0;
		public bool m_bIsNeedRemove = false;
		public bool m_bHasRemoved = false;
		public bool m_bRemoveAll = false;
		public bool m_bStableFlag = true;
		public bool m_bMovePropElemComplete = true;
		public bool m_bUseProp5Complete = true;
		public bool m_bUsedProp5Flag = false;
		public bool m_bGridElemFlag = true;
		public bool m_bEnableDelScale = true;
		public bool m_bPlayDelElemEffect = true;
		public bool m_bEnableBounceFlag = true;
		public bool m_bHasRewardProp = false;
		public bool m_bFishTarget = false;
		public bool m_bJamBeeFlag = false;
		public bool m_bNeedGrowJam = false;
		public bool m_bUpdateGingermanFlag = false;

		public void Awake ()
		{
			m_strTag = gameObject.tag;
			m_strSamekindSubTag = getSamekindSubTag (m_strTag);
		}

		/// <summary>
		/// Sets the Unity tag together with m_strTag and m_strSamekindSubTag. Called by the factory
		/// right after AddComponent, because Awake runs before the tag is set.
		/// </summary>
		public void setTag (string tag)
		{
			gameObject.tag = tag;
			m_strTag = tag;
			m_strSamekindSubTag = getSamekindSubTag (tag);
		}

		// The part of a tag before its first '_' (the whole tag if it has none).
		static string getColourPart (string tag)
		{
			int n = tag.IndexOf ('_');
			if (n < 0) {
				return tag;
			}
			return tag.Substring (0, n);
		}

		// "elemN" and "elemN_4V/_4H/_T/_fish/_bottle" give "elemN"; every other tag gives "".
		static string getSamekindSubTag (string tag)
		{
			string colour = getColourPart (tag);
			if (!colour.StartsWith ("elem") || colour.Length <= 4) {
				return string.Empty;
			}
			for (int i = 4; i < colour.Length; i++) {
				if (!char.IsDigit (colour [i])) {
					return string.Empty;
				}
			}
			string suffix = tag.Substring (colour.Length);
			if (suffix == string.Empty || suffix == "_4V" || suffix == "_4H" || suffix == "_T"
				|| suffix == "_fish" || suffix == "_bottle") {
				return colour;
			}
			return string.Empty;
		}

		// Seconds a falling piece takes to cross one cell.
		const float DropTimePerCell = 0.08f;

		/// <summary>
		/// A piece may fall unless it is being removed, is held by a net, net terrain or trans
		/// cover, or is a fixed piece (rainbow cake, pretzel).
		/// </summary>
		public bool canDrop ()
		{
			if (m_bIsNeedRemove || !m_bGridElemFlag) {
				return false;
			}
			if (m_strTag == MapBlockItemTag.RAINBOWCAKE || m_strTag == MapBlockItemTag.PRETZEL) {
				return false;
			}
			int key = (int)(SodaUtil.m_tileMapInstance.MapSize.x * m_nRow + m_nCol);
			return !SodaUtil.hasTileInLayers (key, TileLayerNames.NET, TileLayerNames.NETTERRAIN, TileLayerNames.TRANS);
		}

		/// <summary>
		/// Moves the piece along its fall path, in memory, to the last of the free cells that
		/// follow its cell, and adds the world position of each cell passed to m_dropPath. nRow and
		/// nCol get the new cell. Returns whether the piece moved.
		/// </summary>
		public bool initDropPath (ref int nRow, ref int nCol, bool b)
		{
			List<Tile> listDir;
			TileMap tileMap = SodaUtil.m_tileMapInstance;
			if (!tileMap.m_dictTilesDir.TryGetValue (m_dirTag, out listDir)) {
				return false;
			}
			int nRowCur = nRow;
			int nColCur = nCol;
			int nIndex = listDir.FindIndex (t => t.m_nRow == nRowCur && t.m_nCol == nColCur);
			if (nIndex < 0) {
				return false;
			}
			TileLayer elemLayer = SodaUtil.getLayerByName (TileLayerNames.ELEM);
			int nTo = nIndex;
			while (nTo + 1 < listDir.Count) {
				Tile next = listDir [nTo + 1];
				int nextKey = (int)(tileMap.MapSize.x * next.m_nRow + next.m_nCol);
				if (elemLayer.Tiles [nextKey] != null || !SodaUtil.isCanDropGrid (next.m_nRow, next.m_nCol)) {
					break;
				}
				nTo++;
				m_dropPath.Add (SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (next.m_nCol, next.m_nRow)));
			}
			if (nTo == nIndex) {
				return false;
			}
			elemLayer.Tiles [(int)(tileMap.MapSize.x * nRow + nCol)] = null;
			nRow = listDir [nTo].m_nRow;
			nCol = listDir [nTo].m_nCol;
			m_nRow = nRow;
			m_nCol = nCol;
			elemLayer.Tiles [(int)(tileMap.MapSize.x * nRow + nCol)] = this;
			return true;
		}

		/// <summary>
		/// Animates the piece along m_dropPath. Without bPathReady the path is first extended from
		/// the piece's cell, as for a new piece that has just entered at the head of its path.
		/// </summary>
		public void drop (bool bPathReady = false)
		{
			if (!bPathReady) {
				int nRow = m_nRow;
				int nCol = m_nCol;
				initDropPath (ref nRow, ref nCol, true);
			}
			if (m_dropPath.Count == 0) {
				return;
			}
			List<Vector3> points = new List<Vector3> ();
			Vector3 from = gameObject.transform.position;
			float fLength = 0f;
			foreach (Vector2 to in m_dropPath) {
				float fStep = Vector2.Distance (from, to);
				if (fStep <= 0f) {
					continue;
				}
				points.Add (from);
				points.Add (from);
				points.Add (to);
				points.Add (to);
				fLength += fStep;
				from = to;
			}
			m_bStableFlag = false;
			LTBezierPath path = new LTBezierPath (points.ToArray ());
			LeanTween.move (gameObject, path.pts, Mathf.Max (fLength, 1f) * DropTimePerCell).setOnComplete (() => {
				m_dropPath.Clear ();
				m_bStableFlag = true;
				SodaUtil.m_tileMapInstance.m_bPlayLandedSound = true;
			});
		}

		/// <summary>
		/// True when the elem layer slot at this tile's cell holds this tile.
		/// </summary>
		public bool isGridElem ()
		{
			TileLayer elemLayer = SodaUtil.getLayerByName ("elem");
			int key = (int)(SodaUtil.m_tileMapInstance.MapSize.x * m_nRow + m_nCol);
			return elemLayer.Tiles [key] == this;
		}

		/// <summary>
		/// Tag of the prop to create in this tile's cell when it is removed; empty for none.
		/// </summary>
		public string getRewardPropTag ()
		{
			switch (m_enumRewardPropType) {
			case enumPROPTYPE.PropType_5:
				return "elem_5";
			case enumPROPTYPE.PropType_4V:
				return m_strSamekindSubTag + "_4V";
			case enumPROPTYPE.PropType_4H:
				return m_strSamekindSubTag + "_4H";
			case enumPROPTYPE.PropType_T:
				return m_strSamekindSubTag + "_T";
			case enumPROPTYPE.PropType_FISH:
				return m_strSamekindSubTag + "_fish";
			case enumPROPTYPE.PropType_2T:
				// A hit T prop has lost its sub-tag, so the colour comes from its tag.
				return getColourPart (m_strTag) + "_T";
			default:
				return string.Empty;
			}
		}

		public bool isBottleElem ()
		{
			return m_strTag.Contains ("_bottle");
		}

		/// <summary>
		/// A prop that can still be set off where it stands: it is one, and it could move (it is
		/// not being removed and no net, net terrain or trans holds it).
		/// </summary>
		public bool isCanMoveProp ()
		{
			return m_enumPropType != enumPROPTYPE.PropType_NULL && canDrop ();
		}

		public bool isGingerman ()
		{
			return m_strTag.Contains ("elem") && m_strTag.Contains ("man");
		}

		/// <summary>
		/// A colour bomb breathes: its scale pulses slowly for as long as it lives. Other pieces
		/// keep still (a new 2T already pulses, by TileMap.scaleTileAnimation).
		/// </summary>
		public void play5Elementbreath ()
		{
			if (m_strTag != "elem_5") {
				return;
			}
			LeanTween.scale (gameObject, new Vector3 (1.1f, 1.1f, 1f), 0.6f).setLoopPingPong ();
		}

		/// <summary>
		/// Idle animation of a gingerman: it breathes (a slow stretch up and back, for ever).
		/// </summary>
		public void playGingermanBreath ()
		{
			LeanTween.scale (gameObject, new Vector3 (1f, 1.06f, 1f), 0.8f).setLoopPingPong ();
		}

		/// <summary>
		/// Idle animation of an elem bear: it breathes (a slow swell and back, for ever).
		/// </summary>
		public void playElemBearbreath ()
		{
			LeanTween.scale (gameObject, new Vector3 (1.05f, 1.05f, 1f), 1f).setLoopPingPong ();
		}

		/// <summary>
		/// A wheel tile sits at the centre of the 2x2 cells it turns, its anchor cell and the ones
		/// below and to the right (TileMap.initWheels).
		/// </summary>
		public void playWheelDefaultAction ()
		{
			Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (m_nCol + 0.5f, m_nRow - 0.5f));
			gameObject.transform.position = new Vector3 (pos.x, pos.y, gameObject.transform.position.z);
		}
	}
}
