using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Bubble blocker rules: a bubble on the "bubble" layer pops when the element in its cell is removed.
	/// </summary>
	public static class SodaBubbleUtil
	{
		public static void initBubbles ()
		{
			// gap: blockers
		}

		public static void checkRemoveBubble (int key)
		{
			// gap: blockers
		}
	}
}
