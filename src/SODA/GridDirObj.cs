using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Marker component added to the level object on levels that need drop-direction tips.
	/// Nothing reads it; it shows no tip in this build, so adding it once per stage map is harmless.
	/// </summary>
	public class GridDirObj : MonoBehaviour
	{
	}
}
