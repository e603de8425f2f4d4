using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The growing blockers of SodaUtil: net terrain and chocolate spread after a move that broke
	/// none of their kind.
	/// </summary>
	public partial class SodaUtil
	{
		public static void growNetTerrain ()
		{
			// gap: blockers
		}

		public static void growWhiteCoc ()
		{
			// gap: blockers
		}

		public static void growBlackCoc ()
		{
			// gap: blockers
		}
	}
}
