// Plain stand-in for the Unity engine, not the real thing: renderers and Canvas only hold
// the values the game sets; nothing is drawn.
namespace UnityEngine
{
	// Base of renderers: sorting and material.
	public class Renderer : Component
	{
		public string sortingLayerName { get; set; } = "Default";

		public int sortingOrder { get; set; }

		public Material material { get; set; }
	}

	// Draws a sprite (here: remembers it) with a colour; LeanTween.alpha changes color.a.
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }

		public Color color { get; set; } = Color.white;
	}

	// UI root; only its sorting order.
	public class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
	}
}
