using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Rainbow cake blocker rules: elem-layer tiles tagged "rainbowcake", damaged only by matches next to them.
	/// Rule: a cake holds one slice per drop colour of the level; a match next to it takes the slice
	/// of the match's colour (once per colour), and the cake is collected when its last slice goes.
	/// </summary>
	public static class SodaRainbowCakeUtil
	{
		// The slices (colour tags) each cake of the current map has left.
		private static Dictionary<Tile, List<string>> m_dictCakeSlices = new Dictionary<Tile, List<string>> ();

		public static void initRainbowCakes (TileMap map)
		{
			m_dictCakeSlices.Clear ();
			TileLayer elemLayer;
			if (!map.m_dictTileLayers.TryGetValue (TileLayerNames.ELEM, out elemLayer)) {
				return;
			}
			foreach (Tile tile in elemLayer.Tiles) {
				if (tile != null && tile.m_strTag == MapBlockItemTag.RAINBOWCAKE) {
					getSlices (tile);
				}
			}
		}

		// A cake first met here (one put on the board after init) starts whole.
		private static List<string> getSlices (Tile cake)
		{
			List<string> listSlices;
			if (!m_dictCakeSlices.TryGetValue (cake, out listSlices)) {
				listSlices = new List<string> (LevelDropParamLoader.getInstance ().m_listCurDropElems);
				m_dictCakeSlices.Add (cake, listSlices);
			}
			return listSlices;
		}

		/// <summary>
		/// Each cake next to a cell of the removed chain loses the slice of the chain's colour.
		/// </summary>
		public static void checkRainbowCake (ref List<Tile> chain)
		{
			string strColour = string.Empty;
			foreach (Tile tile in chain) {
				if (tile.m_strSamekindSubTag != string.Empty) {
					strColour = tile.m_strSamekindSubTag;
					break;
				}
			}
			if (strColour == string.Empty) {
				return;
			}
			TileLayer elemLayer = SodaUtil.getLayerByName (TileLayerNames.ELEM);
			List<Tile> listCakes = new List<Tile> ();
			foreach (Tile tile in chain) {
				foreach (int nKey in SodaUtil.getNeighbourKeys (tile.m_nRow, tile.m_nCol)) {
					Tile cake = elemLayer.Tiles [nKey];
					if (cake != null && cake.m_strTag == MapBlockItemTag.RAINBOWCAKE && !listCakes.Contains (cake)) {
						listCakes.Add (cake);
					}
				}
			}
			foreach (Tile cake in listCakes) {
				List<string> listSlices = getSlices (cake);
				if (!listSlices.Remove (strColour)) {
					continue;
				}
				AudioManager.instance.PlayCakeBreakSound ();
				SodaUtil.useEffect (cake, enumParticleEffectType.EnumPSEffectType_DelElem);
				if (listSlices.Count == 0) {
					m_dictCakeSlices.Remove (cake);
					Tile cakeTile = cake;
					SodaUtil.markTileNeedRemove (ref cakeTile);
				}
			}
		}
	}
}
