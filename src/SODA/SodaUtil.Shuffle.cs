using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The stalemate check and shuffle animation of SodaUtil.
	/// </summary>
	public partial class SodaUtil
	{
		public static bool isMatch3Enable (out Tile srcTile, out Tile desTile, bool bCheckProp)
		{
			srcTile = null;
			desTile = null;
			return true; // gap: shuffle
		}

		public static void SuffleSwapTwoTile (ref Tile srcTile, ref Tile desTile)
		{
			// gap: shuffle
		}

		public static void SuffleSingleTile (ref Tile tile)
		{
			// gap: shuffle
		}

		public static void resetSuffleTileFlag (object obj)
		{
			// gap: shuffle
		}

		public static float getShuffleTime2 (float fDistance)
		{
			return 0f; // gap: shuffle
		}
	}
}
