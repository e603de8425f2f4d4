using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Rainbow cake blocker rules: elem-layer tiles tagged "rainbowcake", damaged only by matches next to them.
	/// </summary>
	public static class SodaRainbowCakeUtil
	{
		public static void initRainbowCakes (TileMap map)
		{
			// gap: blockers
		}

		public static void checkRainbowCake (ref List<Tile> chain)
		{
			// gap: blockers
		}
	}
}
