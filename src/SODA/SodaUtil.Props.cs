using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The special pieces of SodaUtil: firing a single prop, the colour bomb, the fish and the
	/// dispatch of a swap of two props to the combination written for it.
	/// </summary>
	public partial class SodaUtil
	{
		// Seconds the colour bomb's beam takes to reach a target, and the bomb takes to go.
		const float Prop5EffectTime = 0.3f;

		/// <summary>
		/// Fires a prop where it stands: 4H clears its row, 4V its column, T and 2T the 3x3 square
		/// around them, a colour bomb every piece of one colour, a fish one target. The prop is
		/// spent first (type cleared, marked for removal), so neither its own blast nor a later
		/// removal pass fires it again; a T leaves a 2T in its cell for its second blast, as
		/// delAllNeedRemoveElems does for a T removed without firing.
		/// </summary>
		public static void useProp (Tile tile)
		{
			if (tile == null) {
				return;
			}
			switch (tile.m_enumPropType) {
			case enumPROPTYPE.PropType_4H:
				useLineProp (tile, true);
				break;
			case enumPROPTYPE.PropType_4V:
				useLineProp (tile, false);
				break;
			case enumPROPTYPE.PropType_T:
				tile.m_enumRewardPropType = enumPROPTYPE.PropType_2T;
				useBombProp (tile);
				break;
			case enumPROPTYPE.PropType_2T:
				useBombProp (tile);
				break;
			case enumPROPTYPE.PropType_5:
				useLoneProp5 (tile);
				break;
			case enumPROPTYPE.PropType_FISH:
				useFish (tile);
				break;
			}
		}

		// The prop can fire no more and leaves the board with the next removal pass.
		static void spendProp (Tile tile)
		{
			tile.m_enumPropType = enumPROPTYPE.PropType_NULL;
			markTileNeedRemove (ref tile);
		}

		// Whether a blast through the cell spreads jam: the cell has jam or the prop carries it.
		static bool isJamBlast (Tile tile)
		{
			return SodaJamUtil.isJamGrid (getGridKey (tile.m_nRow, tile.m_nCol)) || tile.m_bNeedGrowJam;
		}

		static void useLineProp (Tile tile, bool bRow)
		{
			bool bJam = isJamBlast (tile);
			spendProp (tile);
			AudioManager.instance.PlayLineBlastSound ();
			useEffect (tile, bRow ? enumParticleEffectType.EnumPSEffectType_EFFECT4H : enumParticleEffectType.EnumPSEffectType_EFFECT4V);
			int nRow = tile.m_nRow;
			int nCol = tile.m_nCol;
			if (bRow) {
				for (int c = nCol; c >= m_tileMapInstance.getSubBoardStartX (); c--) {
					if (blastCell (getGridKey (nRow, c), bJam)) {
						break;
					}
				}
				for (int c = nCol + 1; c < m_tileMapInstance.getSubBoardEndX (); c++) {
					if (blastCell (getGridKey (nRow, c), bJam)) {
						break;
					}
				}
			} else {
				for (int r = nRow; r >= m_tileMapInstance.getSubBoardStartY (); r--) {
					if (blastCell (getGridKey (r, nCol), bJam)) {
						break;
					}
				}
				for (int r = nRow + 1; r < m_tileMapInstance.getSubBoardEndY (); r++) {
					if (blastCell (getGridKey (r, nCol), bJam)) {
						break;
					}
				}
			}
		}

		static void useBombProp (Tile tile)
		{
			bool bJam = isJamBlast (tile);
			spendProp (tile);
			AudioManager.instance.PlayColorBombSound ();
			useEffect (tile, enumParticleEffectType.EnumPSEffectType_BOMBT2);
			blastSquare (tile.m_nRow, tile.m_nCol, bJam);
		}

		// The 3x3 square around a cell, clipped to the sub-board; pretzels do not stop it.
		static void blastSquare (int nRow, int nCol, bool bJam)
		{
			for (int r = Math.Max (nRow - 1, m_tileMapInstance.getSubBoardStartY ()); r <= Math.Min (nRow + 1, m_tileMapInstance.getSubBoardEndY () - 1); r++) {
				for (int c = Math.Max (nCol - 1, m_tileMapInstance.getSubBoardStartX ()); c <= Math.Min (nCol + 1, m_tileMapInstance.getSubBoardEndX () - 1); c++) {
					blastCell (getGridKey (r, c), bJam);
				}
			}
		}

		/// <summary>
		/// One cell of a prop blast, as the combinations do it: a 2T is passed over, a plain piece
		/// is marked as hit by a prop (remove type 3), the cell takes the hit, jam may grow into
		/// it. A prop first marked by this hit fires at once, because RemoveMatch3 may have passed
		/// its cell already and the removal pass that follows would take it without its blast.
		/// Returns whether a pretzel stops a line here.
		/// </summary>
		static bool blastCell (int nKey, bool bJam)
		{
			bool bPretzel = SodaPretzelUtil.isPretzelKey (nKey);
			Tile tile = getLayerByName ("elem").Tiles [nKey];
			bool bWasMarked = false;
			if (tile != null) {
				if (tile.m_enumPropType == enumPROPTYPE.PropType_2T) {
					return false;
				}
				if (tile.m_enumPropType == enumPROPTYPE.PropType_NULL) {
					tile.m_nRemoveType = 3;
				}
				bWasMarked = tile.m_bIsNeedRemove;
			}
			useRemovePropInKey (nKey, true);
			if (bJam) {
				SodaJamUtil.delayGrowJam (nKey, 0.1f);
			}
			if (tile != null && !bWasMarked && tile.m_bIsNeedRemove && tile.m_bStableFlag) {
				useProp (tile);
			}
			return bPretzel;
		}

		/// <summary>
		/// A colour bomb fired on its own (hit by a blast) takes the colour of a random plain piece.
		/// </summary>
		static void useLoneProp5 (Tile bomb)
		{
			List<Tile> basicTiles = new List<Tile> ();
			m_tileMapInstance.getAllBasicTiles (ref basicTiles);
			if (basicTiles.Count > 0) {
				string strColour = basicTiles [UnityEngine.Random.Range (0, basicTiles.Count)].m_strSamekindSubTag;
				useProp5OnColour (bomb, strColour, bomb, bomb);
			}
			removeUsedProp5 (bomb);
		}

		/// <summary>
		/// Sends the bomb's beam to every piece of the colour in the sub-board, the coloured props
		/// included; cells under a cookie, chocolate or trans are left, as in the combinations.
		/// </summary>
		static void useProp5OnColour (Tile bomb, string strColour, Tile srcTile, Tile desTile)
		{
			m_tileMapInstance.m_bCheckUseProp5 = true;
			TileLayer elemLayer = getLayerByName ("elem");
			for (int r = m_tileMapInstance.getSubBoardStartY (); r < m_tileMapInstance.getSubBoardEndY (); r++) {
				for (int c = m_tileMapInstance.getSubBoardStartX (); c < m_tileMapInstance.getSubBoardEndX (); c++) {
					int nKey = getGridKey (r, c);
					Tile tile = elemLayer.Tiles [nKey];
					if (tile == null || tile.m_bIsNeedRemove || tile.m_strSamekindSubTag != strColour
						|| hasTileInLayers (nKey, "cookie", "coc", "trans")) {
						continue;
					}
					useProp5 (bomb, tile);
					SodaJamUtil.checkProp5TargetJamEnable (srcTile, desTile, tile);
				}
			}
		}

		// A spent colour bomb swells while its beams fly, then TileMap.removeProp5 takes it away.
		static void removeUsedProp5 (Tile bomb)
		{
			bomb.m_enumPropType = enumPROPTYPE.PropType_NULL;
			LeanTween.scale (bomb.gameObject, new Vector3 (1.2f, 1.2f, 1f), Prop5EffectTime)
				.setOnComplete (m_tileMapInstance.removeProp5).setOnCompleteParam (bomb.gameObject);
		}

		public static void useProp5 (Tile propTile, Tile targetTile)
		{
			if (targetTile == null || targetTile.m_bIsNeedRemove) {
				return;
			}
			targetTile.m_bUsedProp5Flag = true;
			targetTile.m_bUseProp5Complete = false;
			useProp5Effect (propTile, targetTile);
		}

		/// <summary>
		/// The bomb's beam flies to the target. When it arrives, a replacement stored on the target
		/// meanwhile (useProp5ReplaceProp stores it after this call) takes the target's cell;
		/// otherwise the target is done and its cell takes the hit, so a net or other cover over
		/// it absorbs the blast and the piece stays (useRemovePropInKey clears its bomb flag).
		/// </summary>
		public static void useProp5Effect (Tile propTile, Tile targetTile)
		{
			ParticleEffectObj effect = ParticleEffectObj.CreateAndShow (propTile, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
			LeanTween.move (effect.getEffectGO (), targetTile.transform.position, Prop5EffectTime).setOnComplete (() => {
				if (targetTile == null) {
					effect.delayRemoveEffect (0.1f);
					return;
				}
				Tile replaceTile = targetTile.m_useProp5ReplaceProp;
				if (replaceTile != null) {
					targetTile.m_useProp5ReplaceProp = null;
					setUseProp5ReplacePropComplete (new object[] { targetTile, replaceTile, effect });
					return;
				}
				targetTile.m_bUseProp5Complete = true;
				effect.delayRemoveEffect (0.1f);
				if (targetTile.m_bGridElemFlag && targetTile.isGridElem ()) {
					useRemovePropInKey (getGridKey (targetTile.m_nRow, targetTile.m_nCol));
				}
			});
		}

		/// <summary>
		/// The fish flies to one target (goals first) and hits its cell on landing. The fish itself
		/// is spent at once: a board fish leaves with the removal pass, an off-board one (the third
		/// fish of two fish swapped) is destroyed.
		/// </summary>
		public static void useFish (Tile fishTile)
		{
			m_tileMapInstance.m_bUseFishPropTime = true;
			m_tileMapInstance.m_bGridStableFlag = false;
			Tile targetTile = null;
			enumTILETYPE fishType = fishSelectRandomTile (ref fishTile, ref targetTile, !fishTile.m_bJamBeeFlag);
			if (fishType == enumTILETYPE.TILETYPE_NONE) {
				CookieLog.Log ("---- useFish --no fish target----");
				m_tileMapInstance.m_bUseFishPropTime = false;
			} else {
				flyFish (fishTile, targetTile, setUseFishComplete);
			}
			fishTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
			if (fishTile.m_bGridElemFlag && fishTile.isGridElem ()) {
				markTileNeedRemove (ref fishTile);
			} else {
				GameObject.DestroyObject (fishTile.gameObject);
			}
		}

		// The flight shared by every fish: highlight on the target, a fly effect along an arc
		// (with bees for a jam fish), and onLand called with the target's position when it arrives.
		static void flyFish (Tile fishTile, Tile targetTile, Action<object> onLand)
		{
			targetTile.m_bFishTarget = true;
			Vector3 posBegin = fishTile.transform.position;
			Vector3 posEnd = targetTile.transform.position;
			float fTime = getFishFlyTime (Vector3.Distance (posBegin, posEnd));
			ParticleEffectObj selEffect = ParticleEffectObj.CreateAndShow (targetTile, enumParticleEffectType.EnumPSEffectType_FishSel);
			selEffect.delayRemoveEffect (fTime);
			ParticleEffectObj flyEffect = ParticleEffectObj.CreateAndShow (fishTile, enumParticleEffectType.EnumPSEffectType_FISHFLY_HV);
			flyEffect.delayRemoveEffect (fTime);
			if (fishTile.m_bJamBeeFlag) {
				SodaJamUtil.addBeeJamToTile (flyEffect);
			}
			FISHTARGETINFO fishTargetInfo = new FISHTARGETINFO ();
			fishTargetInfo.pos = posEnd;
			fishTargetInfo.bJamFish = fishTile.m_bNeedGrowJam || fishTile.m_bJamBeeFlag;
			LeanTween.move (flyEffect.getEffectGO (), getFishFlyPath (posBegin, posEnd).pts, fTime).setOrientToPath2d (true)
				.setOnComplete (onLand).setOnCompleteParam (new object[] { fishTargetInfo });
		}

		// The cell a landing fish hits, worked out again from the stored position.
		static int getFishLandingKey (FISHTARGETINFO fishTargetInfo)
		{
			Vector2 grid = ClampGridIndex (TransformPositionToGridIndex (fishTargetInfo.pos));
			int nKey = getGridKey ((int)grid.y, (int)grid.x);
			resetFishTargetGrid (nKey);
			return nKey;
		}

		// A plain fish landing: its target cell takes one hit.
		static void setUseFishComplete (object obj)
		{
			FISHTARGETINFO fishTargetInfo = (obj as object[]) [0] as FISHTARGETINFO;
			int nKey = getFishLandingKey (fishTargetInfo);
			useEffect (new Vector2 (fishTargetInfo.pos.x, fishTargetInfo.pos.y), enumParticleEffectType.EnumPSEffectType_DelElem);
			blastCell (nKey, fishTargetInfo.bJamFish || SodaJamUtil.isJamGrid (nKey));
			m_tileMapInstance.m_bUseFishPropTime = false;
			m_tileMapInstance.m_fStableTime = 0;
		}

		// A fish carrying a T landing: the 3x3 square around its target blows.
		static void setUseFishTComplete (object obj)
		{
			FISHTARGETINFO fishTargetInfo = (obj as object[]) [0] as FISHTARGETINFO;
			int nKey = getFishLandingKey (fishTargetInfo);
			AudioManager.instance.PlayColorBombSound ();
			useEffect (new Vector2 (fishTargetInfo.pos.x, fishTargetInfo.pos.y), enumParticleEffectType.EnumPSEffectType_BOMBT2);
			int nWidth = (int)m_tileMapInstance.MapSize.x;
			blastSquare (nKey / nWidth, nKey % nWidth, fishTargetInfo.bJamFish || SodaJamUtil.isJamGrid (nKey));
			m_tileMapInstance.m_bUseFishPropTime = false;
			m_tileMapInstance.m_fStableTime = 0;
		}

		/// <summary>
		/// A fish swapped with a T: as fishAnd4VSwap, the fish flies to a target and both swapped
		/// pieces go; on landing the 3x3 square around the target blows. With no target the
		/// pieces still go and the board is not held.
		/// </summary>
		public static void fishAndTSwap (ref Tile srcTile, ref Tile desTile)
		{
			m_tileMapInstance.m_bUseFishPropTime = true;
			Tile fishTile = desTile.gameObject.tag.Contains ("_fish") ? desTile : srcTile;
			m_tileMapInstance.m_bGridStableFlag = false;
			Tile targetTile = null;
			enumTILETYPE fishType = fishSelectRandomTile (ref fishTile, ref targetTile, !fishTile.m_bJamBeeFlag);
			if (fishType == enumTILETYPE.TILETYPE_NONE) {
				CookieLog.Log ("---- useFishT --no fish target----");
				m_tileMapInstance.m_bUseFishPropTime = false;
			} else {
				flyFish (fishTile, targetTile, setUseFishTComplete);
			}
			srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
			GameObject.DestroyObject (srcTile.gameObject);
			desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
			GameObject.DestroyObject (desTile.gameObject);
		}

		/// <summary>
		/// A goal tile first, else a random tile; TILETYPE_NONE (with no target) when neither finds one.
		/// </summary>
		public static enumTILETYPE fishSelectRandomTile (ref Tile fishTile, ref Tile targetTile, bool bSelJamGrid)
		{
			enumTILETYPE tileType = selectRandomTile_TargetFirst (ref fishTile, ref targetTile, bSelJamGrid);
			if (tileType == enumTILETYPE.TileType_NULL) {
				tileType = selectRandomTile (ref targetTile);
			}
			if (tileType == enumTILETYPE.TileType_NULL) {
				targetTile = null;
				return enumTILETYPE.TILETYPE_NONE;
			}
			return tileType;
		}

		/// <summary>
		/// An arc from begin to end, bowed to the left of the flight by a third of its length.
		/// </summary>
		public static LTBezierPath getFishFlyPath (Vector3 posBegin, Vector3 posEnd)
		{
			Vector3 dir = posEnd - posBegin;
			Vector3 ctrl = (posBegin + posEnd) / 2f + new Vector3 (-dir.y, dir.x, 0f) / 3f;
			return new LTBezierPath (new Vector3[] { posBegin, ctrl, ctrl, posEnd });
		}

		// The flight time grows slower than the distance, as for pieces flying to the goal panel.
		public static float getFishFlyTime (float fDistance)
		{
			return 0.2f + 0.16f * (float)Math.Pow (fDistance, 0.7);
		}

		/// <summary>
		/// A fish may aim at a tile that no other fish aims at, that is not being removed, lies in
		/// the current sub-board, and can take a hit (not a nut, rainbow cake or 2T).
		/// </summary>
		public static bool isTileFishTargetEnable (Tile tile)
		{
			if (tile == null || tile.m_bFishTarget || tile.m_bIsNeedRemove || tile.m_bHasRemoved) {
				return false;
			}
			if (!isInCurWindow (tile.m_nRow, tile.m_nCol)) {
				return false;
			}
			return !tile.m_strTag.Contains (MapBlockItemTag.NUT) && tile.m_strTag != MapBlockItemTag.RAINBOWCAKE
				&& tile.m_enumPropType != enumPROPTYPE.PropType_2T;
		}

		/// <summary>
		/// Frees the cell's tiles, in every layer a fish can aim at, for other fish.
		/// </summary>
		public static void resetFishTargetGrid (int nKey)
		{
			if (nKey < 0 || nKey >= m_tileMapInstance.MapSize.x * m_tileMapInstance.MapSize.y) {
				return;
			}
			string[] layers = { "elem", "net", "netTerrain", "coc", "cookie", "ice", "trans", "bubble" };
			foreach (string strLayer in layers) {
				Tile tile = getLayerTile (getLayerByName (strLayer), nKey);
				if (tile != null) {
					tile.m_bFishTarget = false;
				}
			}
		}

		/// <summary>
		/// Nearest to the fish first (by world position: the third fish of two fish swapped has no cell).
		/// </summary>
		public static void sortFishTargetList (ref Tile fishProp, ref List<Tile> tileList)
		{
			Vector3 posFish = fishProp.transform.position;
			tileList.Sort ((a, b) => Vector3.Distance (a.transform.position, posFish).CompareTo (Vector3.Distance (b.transform.position, posFish)));
		}

		/// <summary>
		/// A line piece, T or fish of one of the level's drop colours, each kind equally likely.
		/// </summary>
		public static Tile getRandomPropTile (out string strElemTag)
		{
			string[] kinds = { "_4H", "_4V", "_T", "_fish" };
			strElemTag = LevelDropParamLoader.getInstance ().getRandomDropElemTag () + kinds [UnityEngine.Random.Range (0, kinds.Length)];
			return getTileByTag (strElemTag);
		}

		// The kind of a prop by its tag, as the combinations tell the two sides apart: fish, 4V,
		// 4H, T (a 2T too), 5 (colour bomb) or 6; empty for other tags.
		static string getPropKind (Tile tile)
		{
			string[] kinds = { "fish", "4V", "4H", "T", "5", "6" };
			foreach (string strKind in kinds) {
				if (tile.m_strTag.Contains ("_" + strKind)) {
					return strKind;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Two props swapped fire the combination written for their pair of kinds, with the tiles
		/// left in their cells. A colour bomb that a combination leaves behind is spent and taken
		/// away after its beams, so it does not fire again on its own. No combination of a 6 with
		/// a fish is written: that swap does nothing.
		/// </summary>
		public static void swapOperatePropAndProp (ref Tile srcTile, ref Tile desTile)
		{
			string strSrc = getPropKind (srcTile);
			string strDes = getPropKind (desTile);
			Func<string, bool> has = k => strSrc == k || strDes == k;
			if (strSrc == "6" && strDes == "6") {
				two6Swap (ref srcTile, ref desTile);
				m_tileMapInstance.m_bSwapTwoProp6Flag = true;
			} else if (has ("6")) {
				if (has ("5")) {
					swap5and6 (ref srcTile, ref desTile);
				} else if (has ("T")) {
					swapTand6 (ref srcTile, ref desTile);
				} else if (has ("4H")) {
					swap4Hand6 (ref srcTile, ref desTile);
				} else if (has ("4V")) {
					swap4Vand6 (ref srcTile, ref desTile);
				}
			} else if (strSrc == "5" && strDes == "5") {
				two5Swap (ref srcTile, ref desTile);
				srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
				desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
			} else if (has ("5")) {
				Tile bomb = strSrc == "5" ? srcTile : desTile;
				if (has ("fish")) {
					fishAnd5Swap (ref srcTile, ref desTile);
				} else if (has ("T")) {
					swapTand5 (ref srcTile, ref desTile);
				} else if (has ("4H")) {
					swap4Hand5 (ref srcTile, ref desTile);
				} else {
					swap4Vand5 (ref srcTile, ref desTile);
				}
				removeUsedProp5 (bomb);
			} else if (has ("fish")) {
				useFishAndPropSwap (ref srcTile, ref desTile);
			} else if (strSrc == "T" && strDes == "T") {
				useTwoBombTSwap (ref srcTile, ref desTile);
			} else if (has ("T")) {
				use4HVAndTSwap (ref srcTile, ref desTile);
			} else if (strSrc == "4H" && strDes == "4H") {
				two4HSwap (ref srcTile, ref desTile);
			} else if (strSrc == "4V" && strDes == "4V") {
				two4VSwap (ref srcTile, ref desTile);
			} else {
				swap4Vand4H (ref srcTile, ref desTile);
			}
		}

		// The colour bomb of a swap of a prop and a plain piece, or null.
		static Tile getSwappedProp5 (Tile srcTile, Tile desTile)
		{
			if (getPropKind (srcTile) == "5") {
				return srcTile;
			}
			return getPropKind (desTile) == "5" ? desTile : null;
		}

		/// <summary>
		/// Whether a prop swapped with a plain piece works without a match: only a colour bomb with
		/// a coloured plain piece (one free of covers) does. Other props fire only in a match.
		/// </summary>
		public static bool swapOperatePropAndElem (ref Tile srcTile, ref Tile desTile)
		{
			Tile bomb = getSwappedProp5 (srcTile, desTile);
			if (bomb == null) {
				return false;
			}
			Tile other = bomb == srcTile ? desTile : srcTile;
			return other.m_strSamekindSubTag != string.Empty && m_tileMapInstance.isBaseElem (getGridKey (other.m_nRow, other.m_nCol));
		}

		/// <summary>
		/// A colour bomb swapped with a plain piece: every piece of that piece's colour, the piece
		/// itself included, is cleared by the bomb's beams, and the bomb goes.
		/// </summary>
		public static void swapProp5AndElemTile (ref Tile srcTile, ref Tile desTile)
		{
			Tile bomb = getSwappedProp5 (srcTile, desTile);
			Tile other = bomb == srcTile ? desTile : srcTile;
			useProp5OnColour (bomb, other.m_strSamekindSubTag, srcTile, desTile);
			removeUsedProp5 (bomb);
		}
	}
}
