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
		/// <summary>
		/// Shows the marker of the selected booster over the aimed cell at pos.
		/// </summary>
		public static BoosterEffectObj useGameItemSelEffect (Vector3 pos, string strGameItemKey)
		{
			return BoosterEffectObj.CreateAndShow (pos, strGameItemKey);
		}
	}
}
