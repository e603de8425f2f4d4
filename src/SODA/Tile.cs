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

		public bool canDrop ()
		{
			// gap: swap
			return false;
		}

		public bool initDropPath (ref int nRow, ref int nCol, bool b)
		{
			// gap: swap
			return false;
		}

		public void drop (bool bPathReady = false)
		{
			// gap: swap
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

		public bool isCanMoveProp ()
		{
			// gap: specials
			return false;
		}

		public bool isGingerman ()
		{
			return m_strTag.Contains ("elem") && m_strTag.Contains ("man");
		}

		public void play5Elementbreath ()
		{
			// gap: specials
		}

		public void playGingermanBreath ()
		{
			// gap: collect
		}

		public void playElemBearbreath ()
		{
			// gap: collect
		}

		public void playWheelDefaultAction ()
		{
			// gap: collect
		}
	}
}
