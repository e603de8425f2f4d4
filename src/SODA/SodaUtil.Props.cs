using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The special pieces of SodaUtil: firing a single prop, the colour bomb, the fish and the
	/// dispatch of a swap of two props to the combination written for it.
	/// </summary>
	public partial class SodaUtil
	{
		public static void useProp (Tile tile)
		{
			// gap: specials
		}

		public static void useProp5 (Tile propTile, Tile targetTile)
		{
			// gap: specials
		}

		public static void useProp5Effect (Tile propTile, Tile targetTile)
		{
			// gap: specials
		}

		public static void useFish (Tile fishTile)
		{
			// gap: specials
		}

		public static void fishAndTSwap (ref Tile srcTile, ref Tile desTile)
		{
			// gap: specials
		}

		public static enumTILETYPE fishSelectRandomTile (ref Tile fishTile, ref Tile targetTile, bool bSelJamGrid)
		{
			targetTile = null;
			return enumTILETYPE.TILETYPE_NONE; // gap: specials
		}

		public static LTBezierPath getFishFlyPath (Vector3 posBegin, Vector3 posEnd)
		{
			return new LTBezierPath (new Vector3[] { posBegin, posBegin, posEnd, posEnd }); // gap: specials
		}

		public static float getFishFlyTime (float fDistance)
		{
			return 0f; // gap: specials
		}

		public static bool isTileFishTargetEnable (Tile tile)
		{
			return false; // gap: specials
		}

		public static void resetFishTargetGrid (int nKey)
		{
			// gap: specials
		}

		public static void sortFishTargetList (ref Tile fishProp, ref List<Tile> tileList)
		{
			// gap: specials
		}

		public static Tile getRandomPropTile (out string strElemTag)
		{
			return getRandomTile (out strElemTag); // gap: specials
		}

		public static void swapOperatePropAndProp (ref Tile srcTile, ref Tile desTile)
		{
			// gap: specials
		}

		public static bool swapOperatePropAndElem (ref Tile srcTile, ref Tile desTile)
		{
			return false; // gap: specials
		}

		public static void swapProp5AndElemTile (ref Tile srcTile, ref Tile desTile)
		{
			// gap: specials
		}
	}
}
