using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Honeycomb blocker rules, checked on every stable frame; bees fly out of broken honeycombs.
	/// </summary>
	public static class SodaHoneycombUtil
	{
		public static void initHoneycombs ()
		{
			// gap: blockers
		}

		public static void CheckHoneycombFlag ()
		{
			// gap: blockers
		}

		public static void flyBees (Vector2 worldPos)
		{
			// gap: blockers
		}
	}
}
