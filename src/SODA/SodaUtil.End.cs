using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The end of a won level in SodaUtil: the props left on the board fire, then each move left
	/// turns a piece into a line piece.
	/// </summary>
	public partial class SodaUtil
	{
		public static bool useAutoProp ()
		{
			return false; // gap: end
		}

		public static void restMoveToProp ()
		{
			// gap: end
		}

		public static void handleMovesToProp (List<Tile> allBasicTiles, List<int> randomIndexs, int nIndex)
		{
			// gap: end
		}
	}
}
