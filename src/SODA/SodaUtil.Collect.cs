using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The collectables and moving pieces of SodaUtil: bears, nuts, gingermen and wheels.
	/// </summary>
	public partial class SodaUtil
	{
		public static void CheckBearFlag ()
		{
			// gap: collect
		}

		public static bool getRandomNutTile (out Tile tile, int nCol)
		{
			tile = null;
			return false; // gap: collect
		}

		public static bool selectRandomTile_nutRow (out Tile tile)
		{
			tile = null;
			return false; // gap: collect
		}

		public static void NutRandomAni ()
		{
			// gap: collect
		}

		public static void updateGingerman ()
		{
			// gap: collect
		}

		public static void updateGingerPos ()
		{
			// gap: collect
		}

		public static void resetGingermanFlag ()
		{
			// gap: collect
		}

		public static void gingerManRandomBlink ()
		{
			// gap: collect
		}

		public static void UpdateWheelElem ()
		{
			// gap: collect
		}
	}
}
