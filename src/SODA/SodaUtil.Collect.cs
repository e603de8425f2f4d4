using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The collectables and moving pieces of SodaUtil: bears, nuts, gingermen, birds and wheels,
	/// and the moving of pieces round a cycle of cells that wheels, gingermen and conveyors share.
	/// </summary>
	public partial class SodaUtil
	{
		// Seconds a piece takes to move one cell on a wheel, conveyor or gingerman track.
		const float MoveTimePerTurn = 0.3f;
		// Seconds between two idle animations of gingermen, and of nuts.
		const float IdleAniInterval = 3f;
		static float m_fLastBlinkTime = 0f;
		static float m_fLastNutAniTime = 0f;

		/// <summary>
		/// A bear is found when none of its cells holds ice; a map with no ice layer frees them all.
		/// </summary>
		public static void CheckBearFlag ()
		{
			TileLayer iceLayer = getLayerByName (TileLayerNames.ICE);
			foreach (BEAR bear in m_tileMapInstance.m_bears) {
				bool bIce = false;
				foreach (Grid grid in bear.useGrids) {
					if (getLayerTile (iceLayer, getGridKey (grid.nRow, grid.nCol)) != null) {
						bIce = true;
						break;
					}
				}
				bear.bFindFlag = !bIce;
			}
		}

		/// <summary>
		/// A new nut for a nutIn cell: only while the level needs more nuts of a kind than the board
		/// holds, only if column nCol holds no nut yet, and then with the level's drop chance.
		/// </summary>
		public static bool getRandomNutTile (out Tile tile, int nCol)
		{
			tile = null;
			List<string> needed = new List<string> ();
			foreach (string strTag in new[] { TargetElemTags.NUT1, TargetElemTags.NUT2 }) {
				if (LevelDataMapUtil.instance.getRestTargetNum (strTag) > m_tileMapInstance.getCurLevelNuts (strTag)) {
					needed.Add (strTag);
				}
			}
			if (needed.Count == 0) {
				return false;
			}
			TileLayer elemLayer = getLayerByName (TileLayerNames.ELEM);
			for (int nRow = 0; nRow < m_tileMapInstance.MapSize.y; nRow++) {
				Tile elem = elemLayer.Tiles [getGridKey (nRow, nCol)];
				if (elem != null && elem.m_strTag.Contains (TargetElemTags.NUT)) {
					return false;
				}
			}
			if (UnityEngine.Random.Range (0, 100) >= LevelDropParamLoader.getInstance ().m_nCurNutDropPercent) {
				return false;
			}
			string strNut = needed [UnityEngine.Random.Range (0, needed.Count)];
			tile = getTileByTag (strNut);
			m_tileMapInstance.addCurLevelNuts (strNut);
			return true;
		}

		/// <summary>
		/// A fish target for nut goals: a random plain piece right under a nut, so that clearing
		/// it lets the nut fall. False when no nut has one.
		/// </summary>
		public static bool selectRandomTile_nutRow (out Tile tile)
		{
			tile = null;
			TileLayer elemLayer = getLayerByName (TileLayerNames.ELEM);
			List<Tile> candidates = new List<Tile> ();
			List<Tile> nuts = getElemTiles (t => t.m_strTag.Contains (TargetElemTags.NUT));
			foreach (Tile nut in nuts) {
				if (nut.m_nRow == 0) {
					continue;
				}
				int nKey = getGridKey (nut.m_nRow - 1, nut.m_nCol);
				if (m_tileMapInstance.isBaseElem (nKey) && !elemLayer.Tiles [nKey].m_bIsNeedRemove) {
					candidates.Add (elemLayer.Tiles [nKey]);
				}
			}
			if (candidates.Count == 0) {
				return false;
			}
			tile = candidates [UnityEngine.Random.Range (0, candidates.Count)];
			return true;
		}

		/// <summary>
		/// Every few seconds a random nut wobbles.
		/// </summary>
		public static void NutRandomAni ()
		{
			if (!isIdleAniDue (ref m_fLastNutAniTime)) {
				return;
			}
			List<Tile> nuts = getElemTiles (t => t.m_strTag.Contains (TargetElemTags.NUT));
			if (nuts.Count == 0) {
				return;
			}
			GameObject go = nuts [UnityEngine.Random.Range (0, nuts.Count)].gameObject;
			LeanTween.rotate (go, new Vector3 (0f, 0f, 10f), 0.1f).setRepeat (4).setLoopPingPong ();
		}

		/// <summary>
		/// Each gingerman flagged since the last move turns to face the next cell of its track.
		/// </summary>
		public static void updateGingerman ()
		{
			List<Tile> men = getElemTiles (t => t.isGingerman () && t.m_bUpdateGingermanFlag);
			if (men.Count == 0) {
				return;
			}
			List<List<Grid>> tracks = getLayerPaths (TileLayerNames.GINGERPOS);
			foreach (Tile man in men) {
				man.m_bUpdateGingermanFlag = false;
				Grid next;
				if (getNextTrackGrid (tracks, man, out next) && next.nCol != man.m_nCol) {
					man.gameObject.transform.localRotation = Quaternion.Euler (0f, next.nCol < man.m_nCol ? 180f : 0f, 0f);
				}
			}
		}

		/// <summary>
		/// After each move every gingerman on a gingerPos track (the cells of one tag, in
		/// m_nFallIndex order) steps one cell on, trading places with the piece there; one that
		/// already stands on its track's last cell gets away and the level is lost. Nothing gets
		/// away once the level's goals are met.
		/// </summary>
		public static void updateGingerPos ()
		{
			if (LevelDataMapUtil.instance.isLevelTargetFinished ()) {
				return;
			}
			TileLayer elemLayer = getLayerByName (TileLayerNames.ELEM);
			foreach (List<Grid> track in getLayerPaths (TileLayerNames.GINGERPOS)) {
				// From the exit backwards, so that no gingerman steps twice.
				for (int i = track.Count - 1; i >= 0; i--) {
					Tile man = elemLayer.Tiles [getGridKey (track [i].nRow, track [i].nCol)];
					if (man == null || !man.isGingerman () || man.m_bIsNeedRemove) {
						continue;
					}
					if (i == track.Count - 1) {
						gingermanRunAway (man);
						continue;
					}
					Tile next = elemLayer.Tiles [getGridKey (track [i + 1].nRow, track [i + 1].nCol)];
					if (next == null || next.isGingerman ()) {
						continue;
					}
					if (shiftTilesAlongGrids (new List<Grid> { track [i], track [i + 1] })) {
						man.m_bUpdateGingermanFlag = true;
					}
				}
			}
		}

		// The gingerman leaves the board through its exit and the game is over.
		static void gingermanRunAway (Tile man)
		{
			Vector2 pos = man.gameObject.transform.position;
			GingermanEffectObj effect = GingermanEffectObj.CreateAndShow (pos, man.m_strTag, false);
			effect.playGingermanEffect (enumGingermanEffectType.EnumGingermanEffectType_Jump);
			effect.delayRemoveEffect (0.5f);
			getLayerByName (TileLayerNames.ELEM).Tiles [getGridKey (man.m_nRow, man.m_nCol)] = null;
			GameObject.DestroyObject (man.gameObject);
			m_tileMapInstance.m_enumGameStatus = enumGameStatus.STATUS_OVER_MICERUNAWAY;
			m_tileMapInstance.m_fStableTime = 0f;
		}

		/// <summary>
		/// A successful swap flags every gingerman, as the board's start does.
		/// </summary>
		public static void resetGingermanFlag ()
		{
			foreach (Tile man in getElemTiles (t => t.isGingerman ())) {
				man.m_bUpdateGingermanFlag = true;
			}
		}

		/// <summary>
		/// Every few seconds a random gingerman blinks.
		/// </summary>
		public static void gingerManRandomBlink ()
		{
			if (!isIdleAniDue (ref m_fLastBlinkTime)) {
				return;
			}
			List<Tile> men = getElemTiles (t => t.isGingerman ());
			if (men.Count == 0) {
				return;
			}
			GameObject go = men [UnityEngine.Random.Range (0, men.Count)].gameObject;
			LeanTween.alpha (go, 0.4f, 0.08f).setRepeat (2).setLoopPingPong ();
		}

		/// <summary>
		/// After each move every wheel turns its four pieces a quarter turn clockwise and its own
		/// tile with them; a wheel with an empty or busy cell waits.
		/// </summary>
		public static void UpdateWheelElem ()
		{
			TileLayer wheelLayer = getLayerByName (TileLayerNames.WHEEL);
			foreach (WHEEL wheel in m_tileMapInstance.m_wheels) {
				int nRow = wheel.grid.nRow;
				int nCol = wheel.grid.nCol;
				List<Grid> cycle = new List<Grid> {
					new Grid (nRow, nCol), new Grid (nRow, nCol + 1), new Grid (nRow - 1, nCol + 1), new Grid (nRow - 1, nCol)
				};
				if (!shiftTilesAlongGrids (cycle)) {
					continue;
				}
				Tile wheelTile = getLayerTile (wheelLayer, getGridKey (nRow, nCol));
				if (wheelTile != null) {
					Vector3 angles = wheelTile.gameObject.transform.eulerAngles;
					LeanTween.rotate (wheelTile.gameObject, new Vector3 (0f, 0f, angles.z - 90f), MoveTimePerTurn);
				}
			}
		}

		/// <summary>
		/// Moves the pieces of the cells one cell on round the cycle (the last to the first), in
		/// memory at once and on screen over MoveTimePerTurn. Does nothing and returns false when a
		/// cell has no piece or its piece is moving or being removed.
		/// </summary>
		public static bool shiftTilesAlongGrids (List<Grid> cells)
		{
			TileLayer elemLayer = getLayerByName (TileLayerNames.ELEM);
			Tile[] tiles = new Tile[cells.Count];
			for (int i = 0; i < cells.Count; i++) {
				Tile tile = isInMap (cells [i].nRow, cells [i].nCol) ? elemLayer.Tiles [getGridKey (cells [i].nRow, cells [i].nCol)] : null;
				if (tile == null || tile.m_bIsNeedRemove || !tile.m_bStableFlag || tile.m_dropPath.Count > 0) {
					return false;
				}
				tiles [i] = tile;
			}
			for (int i = 0; i < cells.Count; i++) {
				Grid to = cells [(i + 1) % cells.Count];
				Tile tile = tiles [i];
				tile.m_nRow = to.nRow;
				tile.m_nCol = to.nCol;
				tile.m_dirTag = getDirTagByGrid (to.nRow, to.nCol);
				elemLayer.Tiles [getGridKey (to.nRow, to.nCol)] = tile;
				tile.m_bStableFlag = false;
				Vector2 pos = GetGridIndexPosInWorldSpace (new Vector2 (to.nCol, to.nRow));
				LeanTween.move (tile.gameObject, pos, MoveTimePerTurn).setOnComplete (setStableFlag).setOnCompleteParam (tile.gameObject);
			}
			m_tileMapInstance.m_bGridStableFlag = false;
			return true;
		}

		/// <summary>
		/// The cells of a layer as paths: one path per tag, in m_nFallIndex order. Empty when the
		/// map has no such layer.
		/// </summary>
		public static List<List<Grid>> getLayerPaths (string strLayerName)
		{
			List<List<Grid>> paths = new List<List<Grid>> ();
			TileLayer layer = getLayerByName (strLayerName);
			if (layer == null) {
				return paths;
			}
			Dictionary<string, List<Tile>> byTag = new Dictionary<string, List<Tile>> ();
			foreach (Tile tile in layer.Tiles) {
				if (tile == null) {
					continue;
				}
				if (!byTag.ContainsKey (tile.m_strTag)) {
					byTag.Add (tile.m_strTag, new List<Tile> ());
				}
				byTag [tile.m_strTag].Add (tile);
			}
			foreach (List<Tile> tiles in byTag.Values) {
				tiles.Sort ((a, b) => a.m_nFallIndex.CompareTo (b.m_nFallIndex));
				paths.Add (tiles.ConvertAll (t => new Grid (t.m_nRow, t.m_nCol)));
			}
			return paths;
		}

		// The cell after the tile's own on the track that holds it; false off a track or at its end.
		static bool getNextTrackGrid (List<List<Grid>> tracks, Tile tile, out Grid next)
		{
			next = new Grid (tile.m_nRow, tile.m_nCol);
			foreach (List<Grid> track in tracks) {
				int nIndex = track.FindIndex (g => g.nRow == tile.m_nRow && g.nCol == tile.m_nCol);
				if (nIndex >= 0 && nIndex + 1 < track.Count) {
					next = track [nIndex + 1];
					return true;
				}
			}
			return false;
		}

		// The elem tiles of the current window that pass the test.
		static List<Tile> getElemTiles (Predicate<Tile> match)
		{
			List<Tile> tiles;
			getAllTilesByLayerName (TileLayerNames.ELEM, out tiles);
			return tiles.FindAll (match);
		}

		// True at most once per IdleAniInterval; a clock that went back (a new scene) starts over.
		static bool isIdleAniDue (ref float fLastTime)
		{
			if (Time.time >= fLastTime && Time.time < fLastTime + IdleAniInterval) {
				return false;
			}
			fLastTime = Time.time;
			return true;
		}
	}
}
