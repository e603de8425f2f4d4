using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Bubble blocker rules: a bubble on the "bubble" layer pops when the element in its cell is removed.
	/// It stays in its cell while pieces fall through it, drawn over them.
	/// </summary>
	public static class SodaBubbleUtil
	{
		/// <summary>
		/// Draws the current map's bubbles over the pieces (which draw at order 20).
		/// </summary>
		public static void initBubbles ()
		{
			TileLayer bubbleLayer = SodaUtil.getLayerByName (MapBlockItemTag.BUBBLE);
			if (bubbleLayer == null) {
				return;
			}
			foreach (Tile bubble in bubbleLayer.Tiles) {
				if (bubble != null) {
					bubble.GetComponent<SpriteRenderer> ().sortingOrder = 30;
				}
			}
		}

		/// <summary>
		/// The element in cell key is being deleted: the bubble there pops, counts for its goal and
		/// leaves the layer. A bubble a booster has already removed only leaves the layer.
		/// </summary>
		public static void checkRemoveBubble (int key)
		{
			TileLayer bubbleLayer = SodaUtil.getLayerByName (MapBlockItemTag.BUBBLE);
			if (bubbleLayer == null || bubbleLayer.Tiles [key] == null) {
				return;
			}
			Tile bubble = bubbleLayer.Tiles [key];
			bubbleLayer.Tiles [key] = null;
			if (bubble.m_bHasRemoved) {
				return;
			}
			bubble.m_bIsNeedRemove = true;
			AudioManager.instance.PlayIceBreakSound (1);
			TileMap.GetInstance ().removeTile (bubble.gameObject);
		}
	}
}
