using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The booster aiming marker of SodaUtil.
	/// </summary>
	public partial class SodaUtil
	{
		public static BoosterEffectObj useGameItemSelEffect (Vector3 pos, string strGameItemKey)
		{
			return null; // gap: boosters
		}
	}
}
