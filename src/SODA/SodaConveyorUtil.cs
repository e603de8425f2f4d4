using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Conveyor belt rules: after each completed move the belt contents move one step.
	/// </summary>
	public static class SodaConveyorUtil
	{
		public static void initConveyors (TileMap map)
		{
			// gap: collect
		}

		public static void updateConveyors (TileMap map)
		{
			// gap: collect
		}
	}
}
