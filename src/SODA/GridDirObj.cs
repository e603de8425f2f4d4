using UnityEngine;

namespace SODA
{
	/// <summary>
	/// Marker component added to the level object on levels that need drop-direction tips.
	/// It holds nothing and nothing reads it.
	/// </summary>
	public class GridDirObj : MonoBehaviour
	{
	}
}
