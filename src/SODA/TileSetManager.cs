using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The tile set asset, loaded from Resources "TileSets" when a level starts.
	/// </summary>
	public class TileSetManager : ScriptableObject
	{
		// In the editor this drops entries whose textures were deleted; this asset keeps no
		// texture entries, so there is nothing to drop.
		public void ClearDeletedTextures ()
		{
		}
	}
}
