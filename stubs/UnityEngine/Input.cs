// Plain stand-in for the Unity engine, not the real thing: mouse input that the host sets
// (Input.mousePosition, Input.SetMouseButton) and the game reads, plus Random and Camera.
namespace UnityEngine
{
	// Mouse state; edges are computed at the start of each Engine.Frame.
	public static class Input
	{
		static readonly bool[] s_hostPressed = new bool[3];
		static readonly bool[] s_held = new bool[3];
		static readonly bool[] s_down = new bool[3];
		static readonly bool[] s_up = new bool[3];

		// Pixels; the host sets it.
		public static Vector3 mousePosition { get; set; }

		// Host-facing: the button state the next frame will see.
		public static void SetMouseButton(int button, bool pressed)
		{
			s_hostPressed[button] = pressed;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return s_down[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return s_up[button];
		}

		public static bool GetMouseButton(int button)
		{
			return s_held[button];
		}

		internal static void UpdateEdges()
		{
			for (int i = 0; i < 3; i++) {
				s_down[i] = s_hostPressed[i] && !s_held[i];
				s_up[i] = !s_hostPressed[i] && s_held[i];
				s_held[i] = s_hostPressed[i];
			}
		}

		internal static void ResetState()
		{
			for (int i = 0; i < 3; i++) {
				s_hostPressed[i] = false;
				s_held[i] = false;
				s_down[i] = false;
				s_up[i] = false;
			}
			mousePosition = Vector3.zero;
		}
	}

	// Seeded random numbers (System.Random inside).
	public static class Random
	{
		static System.Random s_random = new System.Random(0);

		public static void InitState(int seed)
		{
			s_random = new System.Random(seed);
		}

		// max excluded; min if max <= min.
		public static int Range(int min, int max)
		{
			if (max <= min) {
				return min;
			}
			return s_random.Next(min, max);
		}
	}

	// The one camera: fixed orthographic mapping of a 1080x1920 screen, 100 pixels per
	// world unit, screen centre (540,960) = world origin.
	public class Camera : Behaviour
	{
		static readonly Camera s_main = new Camera();

		public static Camera main {
			get { return s_main; }
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return new Vector3((position.x - 540f) / 100f, (position.y - 960f) / 100f, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return new Vector3(position.x * 100f + 540f, position.y * 100f + 960f, position.z);
		}
	}
}
