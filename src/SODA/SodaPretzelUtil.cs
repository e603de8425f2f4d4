using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Pretzel blocker rules. A pretzel is an elem-layer tile tagged "pretzel"; line blasts stop after its cell.
	/// </summary>
	public static class SodaPretzelUtil
	{
		public static bool isPretzelKey (int key)
		{
			TileLayer elemLayer = SodaUtil.getLayerByName ("elem");
			Tile tile = elemLayer.Tiles [key];
			return tile != null && tile.m_strTag == "pretzel";
		}
	}
}
