using System.Collections.Generic;

namespace SODA
{
	/// <summary>
	/// Conveyor belts, the "conveyor" layer: the cells of one tag form one belt, in m_nFallIndex
	/// order, and after each completed move the pieces on a belt move one cell on, the piece on
	/// the last cell round to the first. A belt with an empty or busy cell waits.
	/// </summary>
	public static class SodaConveyorUtil
	{
		public const string CONVEYOR = "conveyor";

		// The belts of the current map, set up by initConveyors.
		static List<List<Grid>> m_belts = new List<List<Grid>> ();

		public static void initConveyors (TileMap map)
		{
			m_belts = SodaUtil.getLayerPaths (CONVEYOR);
		}

		public static void updateConveyors (TileMap map)
		{
			foreach (List<Grid> belt in m_belts) {
				SodaUtil.shiftTilesAlongGrids (belt);
			}
		}
	}
}
