using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The aiming effect of a selected booster, made by SodaUtil.useGameItemSelEffect and kept by TileMap.
	/// </summary>
	public class BoosterEffectObj : MonoBehaviour
	{
		public GameObject getEffectGO ()
		{
			return gameObject;
		}

		public void removeEffect ()
		{
			// gap: boosters
		}

		public void useBoosterItemEffect ()
		{
			// gap: boosters
		}
	}
}
