using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Jam blocker rules: jam on the "jam" layer spreads into cells cleared by matches and props that touch it.
	/// </summary>
	public static class SodaJamUtil
	{
		public static bool isJamGrid (int key)
		{
			// gap: blockers
			return false;
		}

		public static bool isJamGridByTile (Tile tile)
		{
			// gap: blockers
			return false;
		}

		public static bool isCanGrowJam (int key)
		{
			// gap: blockers
			return false;
		}

		public static int getLevelCanJamGrids ()
		{
			// gap: blockers
			return 0;
		}

		public static void checkGrowJam (ref List<Tile> chain)
		{
			// gap: blockers
		}

		public static void checkJamFish (ref List<Tile> chain)
		{
			// gap: blockers
		}

		public static void checkJamGridProp4HVandT (int key)
		{
			// gap: blockers
		}

		public static void checkJamGridProp4Vand4H (int key)
		{
			// gap: blockers
		}

		public static void checkProp5TargetJamEnable (Tile srcTile, Tile desTile, Tile targetTile)
		{
			// gap: blockers
		}

		public static void delayGrowJam (int key, float fDelayTime)
		{
			// gap: blockers
		}

		public static void addBeeJamToTile (ParticleEffectObj flyEffect)
		{
			// gap: blockers
		}
	}
}
