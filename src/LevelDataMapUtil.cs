/*
 * Loads a level's tile data from serialized resource files when the scene starts, builds the
 * TileMap layers for a single board, several sub-level boards or one scrolling big board, fills
 * empty cells with random elements that start with no match of three, and gathers the level's
 * collect targets. Start drives the order: InitCreate picks and deserializes a level file, the
 * parse methods fill the "Tile Map" children, initLevelAllMapParams fills elements and targets for
 * every sub-level, and then initRunTileMap or initRunBigBoard activates the first board. State is
 * shared through instance fields such as m_curTileMap, m_nTotalSubLevelNum, m_targetParams and
 * m_targetInfoList. Most helpers read layers through SodaUtil.getLayerByName, so
 * SodaUtil.InitTileMapInstance must register the intended map before those lookups run. During
 * play, playNextSubLevel, addCollectTargetNum and the target checks work on the same state.
 */
using UnityEngine;
using System.Collections.Generic;
using SODA;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class LevelDataMapUtil : MonoBehaviour
{

	/// <summary>
	/// Parent object for effects; Start always replaces it with a new child named "effectDir", so
	/// an inspector value does not survive.
	/// </summary>
	public GameObject m_objEffectDir;
	public Material m_customSpriteMaterial;
	public Material m_customSpriteMaskMaterial;
	public Material m_spriteDefaultMaterial;
	public GameSceneUIScript m_GameSceneUI;
	public Canvas m_CanvasRender;

	/// <summary>
	/// Only the first Awake sets this, so later copies leave it unchanged; initRunBigBoard and
	/// initTargetParams reach m_goBigBoardMoveMask and m_GameSceneUI through it rather than through
	/// this.
	/// </summary>
	public static LevelDataMapUtil instance = null;
	public void Awake ()
	{
		if (instance == null) {
			instance = this;
		}
		// Set in Awake so the global config is in place before any Start runs, including this
		// component's level parsing.
		Config.ScreenWidthUnit = 9.4f;

		Config.EDITOR_FLAG = false; // for playing

	}
	// Use this for initialization
	void Start ()
	{

		m_objEffectDir = new GameObject ();
		m_objEffectDir.transform.SetParent (transform);
		m_objEffectDir.name = "effectDir";
		// The material must exist under Resources/Materials, because the next line sets its shader
		// without a null check.
		m_customSpriteMaterial = Resources.Load ("Materials/customSprite") as Material;
		m_customSpriteMaterial.shader = Shader.Find ("Custom/Sprite");
		m_customSpriteMaskMaterial = Resources.Load ("Materials/customSpriteMask") as Material;
		m_customSpriteMaskMaterial.shader = Shader.Find ("Custom/SpriteMask");
		m_spriteDefaultMaterial = Resources.Load ("Materials/ui_default") as Material;
	
		// Loads the tile set asset before InitCreate begins creating tiles.
		LoadTileSetManager ();
	
		// The scene needs an object named "Canvas" that carries both GameSceneUIScript and Canvas.
		GameObject objCanvas = GameObject.Find ("Canvas");
		m_GameSceneUI = objCanvas.GetComponent<GameSceneUIScript> ();
		m_CanvasRender = objCanvas.GetComponent<Canvas> ();

		// Copies exactly 16 entries from m_cellMapSprites into the dictionary, keyed by sprite
		// name; a duplicate name makes Add throw, and every slot must be filled.
		for (int i = 0; i < 16; i++) {
			m_dictCellMapSprites.Add (m_cellMapSprites [i].name, m_cellMapSprites [i]);
		}
		// load level data
		int nLevelID = RamData.level;

		// In a non-release build with EMILYFLAG set, levels are offset by 199, so requested level
		// 5 first tries level id 204.
		if (Config.EMILYFLAG && !Config.RELEASE_VERSION) {
			nLevelID += 199;
		}

		// Fallback chain: with the offset, 204 fails and then 5 is tried, and if that fails too,
		// 1. Without the offset, a failed level 7 goes straight to 1, and the check below keeps
		// level 1 from being tried twice.
		bool bLoaded = InitCreate (nLevelID);
		if (!bLoaded) {
			if (Config.EMILYFLAG && !Config.RELEASE_VERSION) {
				nLevelID -= 199;
			} else {
				nLevelID = 1;
			}
			bLoaded = InitCreate (nLevelID);
		
			if (!bLoaded && nLevelID != 1) {
				nLevelID = 1;
				InitCreate (nLevelID);
			}
		}
		// Records the id actually tried last, which may differ from RamData.level, and every later
		// lookup uses it.
		m_nLevelID = nLevelID;
	
		// Drop parameters are set up for the resolved id before the maps are filled and before the
		// move count is read below.
		LevelDropParamLoader.getInstance ().initBaseDropElemProp (nLevelID);
		// Runs for every sub-level before any board is shown, so target counts from all sub-levels
		// add up in m_targetParams and m_targetInfoList.
		initLevelAllMapParams ();

		// m_bBigBoardFlag was set during InitCreate when ParseLevelDataMultiLevel found one
		// oversized sub-level.
		if (m_bBigBoardFlag) {
			m_nCurSubBoardIndex = 0;
			initRunBigBoard ();
		} else {
			m_nCurMapIndex = 0;
			initRunTileMap (m_nCurMapIndex);
		}

		LEVELTARGETINFO targetInfo = null;
		bool flag2 = LevelTargetInfoLoader.getInstance ().m_mapLevelTargetInfos.ContainsKey (nLevelID);
		if (flag2) {
			targetInfo = LevelTargetInfoLoader.getInstance ().m_mapLevelTargetInfos [nLevelID];
		}
			
		LEVELDROPPARAM dropInfo = null;
		bool flag3 = LevelDropParamLoader.getInstance ().m_mapLevelDropParams.ContainsKey (nLevelID);
		if (flag3) {
			dropInfo = LevelDropParamLoader.getInstance ().m_mapLevelDropParams [nLevelID];
		}

		// The UI move counter comes from the drop parameters of the resolved level id.
		m_GameSceneUI.moveCount = dropInfo.nMoves;

		if (!m_bBigBoardFlag) {
			// Big boards show their target preview later, from initBigBoardRunInfo, after the
			// scroll preview ends.
			m_curTileMap.delayShowPreviewTarget (1.2f);
		}

		// Allows LeanTween up to 500 tweens at once.
		LeanTween.init (500);
	}
	
	// Update is called once per frame
	void Update ()
	{

	}


	/// <summary>
	/// Logs a start event, picks one of the candidate file names at random and deserializes it.
	/// Random.Range with int bounds excludes the upper bound, so three names give index 0, 1 or 2.
	/// Returns false only when the chosen resource is missing.
	/// </summary>
	private bool InitCreate (int nLevelID)
	{
		Util.FLURRYPARAM param = new Util.FLURRYPARAM ();
		param.reset ();
		param.nGameLevelID = nLevelID;
		Util.setFlurryInfo ("startLevel_any", param);

		List<string> levelNames = Util.getLevelNamesByLevelID (nLevelID);
		int nCount = levelNames.Count;
		int i = UnityEngine.Random.Range (0, nCount);
		string strLevelDataName = levelNames [i];
	
		BinaryFormatter formatter = new BinaryFormatter ();
		// Level files are stored as TextAssets under Resources/levels, and the raw bytes are read
		// from them.
		TextAsset levelDataTextAsset = Resources.Load ("levels/" + strLevelDataName) as TextAsset;
		if (levelDataTextAsset == null) {
			return false;
		}
	
		Stream stream = new MemoryStream (levelDataTextAsset.bytes);
		// Tries the single-board format first; if the stream holds another type, the as-cast gives
		// null.
		LevelData levelData = formatter.Deserialize (stream) as LevelData;
		if (levelData != null) {
			ParseLevelDataVersion1 (ref levelData);
			return true;
		}
	
		// The first Deserialize moved the stream past the data, so it is rewound before the
		// multi-level format is tried.
		stream.Seek (0, SeekOrigin.Begin);
		LevelDataMultiLevel levelDataMulti = formatter.Deserialize (stream) as LevelDataMultiLevel;
		if (levelDataMulti != null) {
			ParseLevelDataMultiLevel (ref levelDataMulti);
			return true;
		}
	
		return true;
	}
	/// <summary>
	/// Fills the child "Tile Map" with one TileLayer per layer record. Tiles are stored row-major
	/// at row * width + col, so on a 9-wide map, row 2 and column 3 go to slot 21.
	/// </summary>
	private void ParseLevelDataVersion1 (ref LevelData data)
	{
		// The single-board format always means one sub-level, which initLevelAllMapParams and
		// initRunTileMap loop over.
		m_nTotalSubLevelNum = 1;
	
		int version = data.nVersion;
		int nLevelId = data.nLevelID;
	
		Transform transTileMap = this.transform.FindChild ("Tile Map");
		if (transTileMap == null) {
			CookieLog.Log ("--- error! --- ParseLevelDataVersion1() -- transform.FindChild(Tile Map)==null");
			return;
		}
	
		TileMap tileMap = transTileMap.gameObject.GetComponent<TileMap> ();
		// Registers this map with SodaUtil before any of its layers are built.
		SodaUtil.InitTileMapInstance (tileMap);
	
		tileMap.MapSize = new Vector2 (data.nMapSizex, data.nMapSizey);
		tileMap.TileSize = new Vector2 (1f, 1f);
		tileMap.TileLayers = new List<TileLayer> ();
	
		for (int i = 0; i < data.listLayerData.Count; i++) {
			string layerName = data.listLayerData [i].strLayerName;
			TileLayer tileLayer = SodaUtil.CreateLayer (tileMap);
			// Layer objects are hidden from the hierarchy view, and their names are used as the
			// keys for lookup.
			tileLayer.gameObject.hideFlags = HideFlags.HideInHierarchy;
			tileLayer.gameObject.name = layerName;
			tileMap.TileLayers.Add (tileLayer);
			// Layer names must be unique within a map, because Dictionary.Add throws on a
			// duplicate key.
			tileMap.m_dictTileLayers.Add (layerName, tileLayer);
		
			List<TileParam> listTileParam = data.listLayerData [i].listTileParam;
			for (int j = 0; j < listTileParam.Count; j++) {
				TileParam tileParam = listTileParam [j];
				int nRow = tileParam.nRow;
				int nCol = tileParam.nCol;
				string tagStr = tileParam.strTag;
				int index = (int)(nRow * tileMap.MapSize.x + nCol);
				Tile tile = SodaUtil.getTileByTag (tagStr);
				if (tile == null) {
					CookieLog.Log ("-------InitCreate--error!!-------");
				}
				// The object name puts the column first and the row second, while the slot index
				// puts the row first.
				tile.gameObject.name = "Tile_" + nCol + "_" + nRow;
				tile.m_nFallIndex = tileParam.nFallIndex;
				tile.m_nRow = nRow;
				tile.m_nCol = nCol;
				// Direction tags are cleared here and set later by initTileMapElem from the dir
				// layer.
				tile.m_dirTag = string.Empty;
			
				Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow));
				tile.gameObject.transform.position = pos;
			
				tileLayer.Tiles [index] = tile;

				// count the target 
				if (tagStr == "nut1") {
					tileMap.m_nCurLevelNut1 += 1;
				}
				if (tagStr == "nut2") {
					tileMap.m_nCurLevelNut2 += 1;
				}
			}
			// The sorting layer takes the layer's own name, so that name must also exist as a
			// sorting layer.
			tileLayer.SortingLayer = layerName;
		}
	}

	/// <summary>
	/// Each SubLevelData goes into its own child: index 0 into "Tile Map", 1 into "Tile Map1", 2
	/// into "Tile Map2". A lone sub-level wider or taller than 9 becomes a big board instead: 9x18
	/// takes the big-board path, and 9x9 stays a normal board.
	/// </summary>
	private void ParseLevelDataMultiLevel (ref LevelDataMultiLevel data)
	{
	
		int version = data.nVersion;
		int nLevelId = data.nLevelID;
		List<SubLevelData> listSubLevelData = data.listSubLevelData;
	
		int nSubLevelCount = listSubLevelData.Count;
		m_nTotalSubLevelNum = nSubLevelCount;
		// big board
		if (nSubLevelCount == 1) {
			SubLevelData subData = listSubLevelData [0];
			int gridCountx = subData.nMapSizex;
			int gridCounty = subData.nMapSizey;
			if (gridCountx > 9 || gridCounty > 9) {
				m_bBigBoardFlag = true;
				m_nCurSubBoardIndex = 0;
				ParseBigBoardLevelData (ref subData);
				return;
			}
		}
	
		for (int k = 0; k < nSubLevelCount; k++) {

			SubLevelData subData = listSubLevelData [k];
			string subLevelGoname = "Tile Map";
			if (k > 0) {
				subLevelGoname += k.ToString ();
			}
			Transform transTileMap = this.transform.FindChild (subLevelGoname);
			// A missing child stops parsing, and the sub-levels after it stay empty.
			if (transTileMap == null) {
				CookieLog.Log ("--- error! --- ParseLevelDataMultiLevel() -- transform.FindChild(Tile Map)==null");
				return;
			}	
		
			TileMap tileMap = transTileMap.gameObject.GetComponent<TileMap> ();
			

			SodaUtil.InitTileMapInstance (tileMap);
			// The sub-level index is stored on the map so it knows its place in the sequence.
			tileMap.m_nSubLevelIndex = k;
			tileMap.MapSize = new Vector2 (subData.nMapSizex, subData.nMapSizey);
			tileMap.TileSize = new Vector2 (1f, 1f);
			tileMap.TileLayers = new List<TileLayer> ();
			for (int i = 0; i < subData.listLayerData.Count; i++) {
				string layerName = subData.listLayerData [i].strLayerName;
				TileLayer tileLayer = SodaUtil.CreateLayer (tileMap);
				tileLayer.gameObject.hideFlags = HideFlags.HideInHierarchy;
				tileLayer.gameObject.name = layerName;
				tileMap.TileLayers.Add (tileLayer);
				tileMap.m_dictTileLayers.Add (layerName, tileLayer);
			
				List<TileParam> listTileParam = subData.listLayerData [i].listTileParam;
				for (int j = 0; j < listTileParam.Count; j++) {
					TileParam tileParam = listTileParam [j];
					int nRow = tileParam.nRow;
					int nCol = tileParam.nCol;
					string tagStr = tileParam.strTag;
					// Same row-major slot as the single-board format, using this sub-level's own
					// width.
					int index = (int)(nRow * tileMap.MapSize.x + nCol);
					Tile tile = SodaUtil.getTileByTag (tagStr);
					if (tile == null) {
						CookieLog.Log ("-------InitCreate--error!!-------" + tagStr);
					}
					tile.gameObject.name = "Tile_" + nCol + "_" + nRow;
					tile.m_nFallIndex = tileParam.nFallIndex;
					tile.m_nRow = nRow;
					tile.m_nCol = nCol;
					tile.m_dirTag = string.Empty;
				
					Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow));
					tile.gameObject.transform.position = pos;
				
					tileLayer.Tiles [index] = tile;

					// count the target 
					if (tagStr == "nut1") {
						tileMap.m_nCurLevelNut1 += 1;
					}
					if (tagStr == "nut2") {
						tileMap.m_nCurLevelNut2 += 1;
					}
				}
				tileLayer.SortingLayer = layerName;
			}	
		}
	}

	/// <summary>
	/// Always fills "Tile Map", keeping the full board size, then scans the boardNum layer for
	/// marker tiles. Each marker defines a 9x9 window on the board, and the windows are stored in
	/// play order.
	/// </summary>
	private void ParseBigBoardLevelData (ref SubLevelData subData)
	{
		string subLevelGoname = "Tile Map";
		Transform transTileMap = this.transform.FindChild (subLevelGoname);
		if (transTileMap == null) {
			CookieLog.Log ("--- error! --- ParseLevelDataMultiLevel() -- transform.FindChild(Tile Map)==null");
			return;
		}	
	
		TileMap tileMap = transTileMap.gameObject.GetComponent<TileMap> ();
	
	
		SodaUtil.InitTileMapInstance (tileMap);
		tileMap.m_nSubLevelIndex = 0;
		tileMap.m_bBigBoardFlag = true;
		tileMap.m_nTotalMapWidth = subData.nMapSizex;
		tileMap.m_nTotalMapHeight = subData.nMapSizey;
		tileMap.m_nCurSubBoardIndex = 0;

		tileMap.MapSize = new Vector2 (subData.nMapSizex, subData.nMapSizey);
		tileMap.TileSize = new Vector2 (1f, 1f);
		tileMap.TileLayers = new List<TileLayer> ();
		for (int i = 0; i < subData.listLayerData.Count; i++) {
			string layerName = subData.listLayerData [i].strLayerName;
			TileLayer tileLayer = SodaUtil.CreateLayer (tileMap);
			tileLayer.gameObject.hideFlags = HideFlags.HideInHierarchy;
			tileLayer.gameObject.name = layerName;
			tileMap.TileLayers.Add (tileLayer);
			tileMap.m_dictTileLayers.Add (layerName, tileLayer);

			List<TileParam> listTileParam = subData.listLayerData [i].listTileParam;
			for (int j = 0; j < listTileParam.Count; j++) {
				TileParam tileParam = listTileParam [j];
				int nRow = tileParam.nRow;
				int nCol = tileParam.nCol;
				string tagStr = tileParam.strTag;
				// Uses the integer total width, which equals MapSize.x here, to get the same
				// row-major slot.
				int index = nRow * tileMap.m_nTotalMapWidth + nCol;
				Tile tile = SodaUtil.getTileByTag (tagStr);
				if (tile == null) {
					CookieLog.Log ("-------InitCreate--error!!-------" + tagStr);
				}
				tile.gameObject.name = "Tile_" + nCol + "_" + nRow;
				tile.m_nFallIndex = tileParam.nFallIndex;
				tile.m_nRow = nRow;
				tile.m_nCol = nCol;
				tile.m_dirTag = string.Empty;
			
				Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow));
				tile.gameObject.transform.position = pos;
			
				tileLayer.Tiles [index] = tile;
			
				// count the target 
				if (tagStr == "nut1") {
					tileMap.m_nCurLevelNut1 += 1;
				}
				if (tagStr == "nut2") {
					tileMap.m_nCurLevelNut2 += 1;
				}
			}
			tileLayer.SortingLayer = layerName;
		}	
		// deal boardNumLayer
		TileLayer boardNumLayer = SodaUtil.getLayerByName ("boardNum");
		if (boardNumLayer == null) {
			CookieLog.Log ("------error!------");
			return;
		}
		int nBoardIndex = 0;
		for (int nRow = 0; nRow < tileMap.m_nTotalMapHeight; nRow++) {
			for (int nCol = 0; nCol < tileMap.m_nTotalMapWidth; nCol++) {
				int index = tileMap.m_nTotalMapWidth * nRow + nCol;

				Tile tempTile = boardNumLayer.Tiles [index];
				if (tempTile == null) {
					continue;
				}
				// The single character at offset 5 of the marker's tag is parsed as the board
				// number, so marker tags need at least six characters with a digit there, which
				// allows boards 0 to 9.
				nBoardIndex = int.Parse (tempTile.m_strTag.Substring (5, 1));

				subBoardInfo info = new subBoardInfo ();
				info.m_nSubBoardIndex = nBoardIndex;
				info.m_nCentx = tempTile.m_nCol;
				info.m_nCenty = tempTile.m_nRow;
				// The window is centred on the marker: a marker at column 13, row 4 gives a window
				// starting at column 9, row 0.
				info.m_nStartx = tempTile.m_nCol - 4;
				info.m_nStarty = tempTile.m_nRow - 4;
				info.m_nWidth = 9;
				info.m_nHeight = 9;
				tileMap.m_listSubBoardInfos.Add (info);
			}
		}

		// The count is taken before sorting. The sort by board number puts the first board played
		// at index 0 and the last one at the end, which the preview scroll relies on.
		m_nTotalSubBoardNum = tileMap.m_listSubBoardInfos.Count;
		tileMap.m_listSubBoardInfos.Sort ((p1, p2) => {
			int result = p1.m_nSubBoardIndex.CompareTo (p2.m_nSubBoardIndex);
			return result;
		});
	}

	/// <summary>
	/// Does nothing on a single-board level or on the last sub-level. Moving from sub-level 1 to 2
	/// slides "Tile Map1" out and "Tile Map2" in, while moving from 0 to 1 uses "Tile Map" as the
	/// previous map, since index 0 has no suffix.
	/// </summary>
	public void playNextSubLevel ()
	{
		if (m_nTotalSubLevelNum < 2) {
			return;
		}
		if (m_nCurMapIndex == m_nTotalSubLevelNum - 1) {
			return;
		}
		m_nCurMapIndex++;
		// Stays true while the slide runs; initRunTileMap clears it when the new map's tween
		// completes.
		m_bSwitchSubLevelFlag = true;
		string subLevelGoname = "Tile Map" + m_nCurMapIndex.ToString ();
	
		string lastSubLevelGoname = "Tile Map";
		if (m_nCurMapIndex > 1) {
			lastSubLevelGoname += (m_nCurMapIndex - 1).ToString ();
		}
		Transform transTileMapLast = transform.FindChild (lastSubLevelGoname);
	
	
		Transform transTileMap = transform.FindChild (subLevelGoname);
		m_curTileMap = transTileMap.gameObject.GetComponent<TileMap> ();
		// Registers the incoming map with SodaUtil so that layer lookups during the slide use it.
		SodaUtil.InitTileMapInstance (m_curTileMap);
		transTileMap.gameObject.SetActive (true);
	
	
	
		// Both moves take 2 seconds: the old map goes to x = -15 and the new one to the origin.
		LeanTween.move (transTileMapLast.gameObject, new Vector2 (-15f, 0f), 2f);
		LTDescr ltNew = LeanTween.move (transTileMap.gameObject, new Vector2 (0, 0), 2f);
	
		ltNew.setOnComplete (() => {
			// Completion hands over to initRunTileMap, which deactivates the previous map and sets
			// up the new one.
			initRunTileMap (m_nCurMapIndex);

		});
	}

	/// <summary>
	/// Walks the sub-level children from 0 up to the requested index. The one just before it has
	/// its elemBear tile objects destroyed and is deactivated. The requested one is placed at the
	/// origin, made current and initialised, and the loop returns there, so later maps are not
	/// touched.
	/// </summary>
	private void initRunTileMap (int nCurMapIndex)
	{
		m_bSwitchSubLevelFlag = false;
		for (int i = 0; i < m_nTotalSubLevelNum; i++) {
			string subLevelGoname = "Tile Map";
			if (i > 0) {
				subLevelGoname += i.ToString ();
			}
			Transform transTileMap_i = transform.FindChild (subLevelGoname);
			if (transTileMap_i == null) {
				// A missing child aborts before m_curTileMap changes.
				CookieLog.Log ("--- error! --- setRunTileMap() -- transform.FindChild(Tile Map)==null");
				return;
			}
			TileMap tileMap_i = transTileMap_i.gameObject.GetComponent<TileMap> ();

			if (i == nCurMapIndex) {
				transTileMap_i.gameObject.transform.position = new Vector3 (0, 0, 0);
				m_curTileMap = tileMap_i;
				SodaUtil.InitTileMapInstance (m_curTileMap);
				transTileMap_i.gameObject.SetActive (true);
				tileMap_i.m_nSubLevelIndex = i;
				tileMap_i.initTileMap ();
			
			
				// Moves are reset only for the first sub-level, so the remaining moves carry over
				// when switching sub-levels.
				if (nCurMapIndex == 0) {
					LEVELDROPPARAM dropParam = LevelDropParamLoader.getInstance ().getDropParamByLevelID (m_nLevelID);
					m_nCurMoves = dropParam.nMoves;
				}
				return;
			} else if (i == nCurMapIndex - 1) {
				// The previous map is registered first so that the elemBear lookup returns its
				// layer and not the current map's.
				SodaUtil.InitTileMapInstance (tileMap_i);
				TileLayer layer_elemBear = SodaUtil.getLayerByName ("elemBear");
				// Last slot of the grid; a 9x9 map gives 80.
				int nLastIndex = (int)(tileMap_i.MapSize.x * tileMap_i.MapSize.y - 1f);
				for (int j = 0; j <= nLastIndex; j++) {
					Tile tempTileBear = layer_elemBear.Tiles [j];
					if (tempTileBear == null) {
						continue;
					}
					DestroyObject (tempTileBear.gameObject);
				}
				transTileMap_i.gameObject.SetActive (false);
				tileMap_i.gameObject.SetActive (false);
			}
		}
	}

	// ------------big board----------
	private void initRunBigBoard ()
	{
		// Activates the single big-board map, marks it as moving and starts the preview scroll;
		// the board becomes playable only when the scroll completes.
		string subLevelGoname = "Tile Map";
		Transform transTileMap = transform.FindChild (subLevelGoname);
		if (transTileMap == null) {
			CookieLog.Log ("--- error! --- setRunTileMap() -- transform.FindChild(Tile Map)==null");
			return;
		}

		transTileMap.gameObject.SetActive (true);

		m_curTileMap = transTileMap.gameObject.GetComponent<TileMap> ();
		// Cleared in the completion callback of previewBigBoardMap.
		m_curTileMap.m_bBigBoardMovingFlag = true;
		// The mask stays up while the board scrolls and is hidden 0.1 seconds after the scroll
		// ends.
		instance.m_goBigBoardMoveMask.SetActive (true);
		previewBigBoardMap ();
	}

	/// <summary>
	/// Places the map so that the last sub-board is in view, then scrolls it back through each
	/// board centre to the first. A board centre (x, y) maps to a map position of (8.5 - x, 8.5 -
	/// y), so a centre at (13, 4) gives (-4.5, 4.5).
	/// </summary>
	private void previewBigBoardMap ()
	{
	
		int nBoardNum = m_curTileMap.m_listSubBoardInfos.Count;
		subBoardInfo lastInfo = m_curTileMap.m_listSubBoardInfos [nBoardNum - 1];
		float x = lastInfo.m_nCentx;
		float y = lastInfo.m_nCenty;
		m_curTileMap.gameObject.transform.position = new Vector3 ((9f - x - 0.5f), (9f - y - 0.5f), 0);
	
		// Four nodes per hop between neighbouring boards, in LeanTween's point, control, control,
		// point order. Because the controls equal the end points, each hop is a straight segment.
		// Three boards give 8 nodes for the hops 2 to 1 and 1 to 0.
		int nNodes = 4 * (nBoardNum - 1);
		Vector3[] ptNodes = new Vector3[nNodes];
		int nIndex = 0;
		for (int k = nBoardNum - 1; k > 0; k--) {
			subBoardInfo fromInfo = m_curTileMap.m_listSubBoardInfos [k];
			float x1 = fromInfo.m_nCentx;
			float y1 = fromInfo.m_nCenty;
			x1 = 9f - x1 - 0.5f;
			y1 = 9f - y1 - 0.5f;
			
			subBoardInfo toInfo = m_curTileMap.m_listSubBoardInfos [k - 1];
			float x2 = toInfo.m_nCentx;
			float y2 = toInfo.m_nCenty;
			x2 = 9f - x2 - 0.5f;
			y2 = 9f - y2 - 0.5f;
		
			// The path runs at z = -5, while the resting positions use z = 0.
			ptNodes [4 * nIndex] = new Vector3 (x1, y1, -5f);
			ptNodes [4 * nIndex + 1] = new Vector3 (x1, y1, -5f);
			ptNodes [4 * nIndex + 2] = new Vector3 (x2, y2, -5f);
			ptNodes [4 * nIndex + 3] = new Vector3 (x2, y2, -5f);
		
			nIndex++;
		}
		LTBezierPath ltPath = new LTBezierPath (ptNodes);
		
		// 1.5 seconds per board, so three boards scroll for 4.5 seconds and the mask is hidden at
		// 4.6 seconds.
		float fShowTime = (nBoardNum) * 1.5f;
		LTDescr lt = LeanTween.move (m_curTileMap.gameObject, ltPath.pts, fShowTime).setEase (LeanTweenType.easeInQuad).setOrientToPath2d (false);
		lt.setOnComplete (() => {
			m_curTileMap.m_bBigBoardMovingFlag = false;
			initBigBoardRunInfo ();
		});
		StartCoroutine (m_curTileMap.delayHideBigBoardMoveMaskFun (fShowTime + 0.1f));
	}

	/// <summary>
	/// Snaps the map onto the first board's position and registers it. It then starts sub-board 0,
	/// builds its cell map, resets moves from the drop parameters and shows the target preview
	/// after 0.85 seconds.
	/// </summary>
	private void initBigBoardRunInfo ()
	{
		subBoardInfo firstInfo = m_curTileMap.m_listSubBoardInfos [0];
		float x = firstInfo.m_nCentx;
		float y = firstInfo.m_nCenty;
		m_curTileMap.gameObject.transform.position = new Vector3 ((9f - x - 0.5f), (9f - y - 0.5f), 0f);

		SodaUtil.InitTileMapInstance (m_curTileMap);
		m_curTileMap.m_nCurSubBoardIndex = 0;
		m_curTileMap.initTileMap ();

		// Passes this component's m_nCurSubBoardIndex, which Start set to 0 for big boards.
		m_curTileMap.InitBigBoardCellMap (m_nCurSubBoardIndex);

		LEVELDROPPARAM dropParam = LevelDropParamLoader.getInstance ().getDropParamByLevelID (m_nLevelID);
		m_nCurMoves = dropParam.nMoves;

		m_curTileMap.delayShowPreviewTarget (0.85f);
	}
	// ----------------------------------

	private void initLevelAllMapParams ()
	{
		// Prepares every sub-level map in turn, registering each with SodaUtil first so that the
		// layer lookups inside hit that map. m_curTileMap ends on the last map until
		// initRunTileMap or initRunBigBoard replaces it. A missing child stops the loop.
		for (int i = 0; i < m_nTotalSubLevelNum; i++) {
			string subLevelGoname = "Tile Map";
			if (i > 0) {
				subLevelGoname += i.ToString ();
			}
			Transform transTileMap = transform.FindChild (subLevelGoname);
			if (transTileMap == null) {
				CookieLog.Log ("--- error! --- initLevelAllMapElems() -- transform.FindChild(Tile Map)==null");
				return;
			}	
	
			TileMap tileMap = transTileMap.gameObject.GetComponent<TileMap> ();
			SodaUtil.InitTileMapInstance (tileMap);
			m_curTileMap = tileMap;
			initTileMapElem (ref tileMap);
			initTargetParams (ref tileMap, i);
		}
	}

	/// <summary>
	/// Does nothing unless both the dir and elem layers exist. It gives every cell a dir tile and
	/// direction tag, groups the dir tiles, fills empty element cells, then sets element positions
	/// and prop types, starts the idle animations and builds the meta cell map.
	/// </summary>
	private void initTileMapElem (ref TileMap tileMap)
	{
		TileLayer dirLayer = SodaUtil.getLayerByName ("dir");
		if (dirLayer == null) {
			return;
		}
		TileLayer elemLayer = SodaUtil.getLayerByName ("elem");
		if (elemLayer == null) {
			return;
		}
		for (int nCol = 0; nCol < tileMap.MapSize.x; nCol++) {
			for (int nRow = 0; nRow < tileMap.MapSize.y; nRow++) {
				int index = (int)(tileMap.MapSize.x * nRow + nCol);
				Tile dirTile = dirLayer.Tiles [index];
				string strDirName = string.Empty;
				if (dirTile == null) {
					// A cell without a dir tile gets one tagged by its 1-based column, so column 0
					// gets "dir1".
					strDirName = string.Format ("dir{0}", nCol + 1);
					dirTile = SodaUtil.getTileByTag (strDirName);
					dirTile.m_nRow = nRow;
					dirTile.m_nCol = nCol;
					dirTile.m_dirTag = strDirName;
					Vector2 posDir = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow));
					dirTile.gameObject.transform.position = posDir;
					dirLayer.Tiles [index] = dirTile;
				}
				// The direction tag is always taken from the GameObject tag, replacing any value
				// set just above.
				dirTile.m_dirTag = dirTile.gameObject.tag;
			
				Tile elemTile = elemLayer.Tiles [index];
				if (elemTile != null) {
					// Element tiles take their cell's direction tag.
					elemTile.m_dirTag = dirTile.m_dirTag;
				}
			
				// Collects the dir tiles into lists per direction tag in m_dictTilesDir.
				if (tileMap.m_dictTilesDir.ContainsKey (dirTile.m_dirTag)) {
					tileMap.m_dictTilesDir [dirTile.m_dirTag].Add (dirTile);
				} else {
					List<Tile> listDir = new List<Tile> ();
					listDir.Add (dirTile);
					tileMap.m_dictTilesDir.Add (dirTile.m_strTag, listDir);
				}
			}
		}
		foreach (string keyDir in tileMap.m_dictTilesDir.Keys) {
			List<Tile> listDir = tileMap.m_dictTilesDir [keyDir];
			// Each list is sorted by ascending fall index, and ties put the higher column first:
			// fall 0 in column 5 comes before fall 0 in column 2.
			listDir.Sort ((p1, p2) => {
				int result = p1.m_nFallIndex.CompareTo (p2.m_nFallIndex);
				if (result == 0) {
					return p2.m_nCol.CompareTo (p1.m_nCol);
				}
				return result;
			});
		}
	
		// Filling runs after every cell has a dir tile, because each filled tile copies its dir
		// tile's tag.
		AutoFillElemGrid (ref tileMap);
	
		for (int nCol = 0; nCol < tileMap.MapSize.x; nCol++) {
			for (int nRow = 0; nRow < tileMap.MapSize.y; nRow++) {
				int index = (int)(tileMap.MapSize.x * nRow + nCol);
				Tile elemTile = elemLayer.Tiles [index];
				if (elemTile != null) {
					elemTile.m_nRow = nRow;
					elemTile.m_nCol = nCol;
					string tileTag = elemTile.gameObject.tag;
					// Checks run in this order and the first match wins, so a tag containing both
					// "_4V" and "_T" counts as PropType_4V; tags with none of these get
					// PropType_NULL.
					if (tileTag.Contains ("_fish")) {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_FISH;
					} else if (tileTag.Contains ("_4V")) {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_4V;
					} else if (tileTag.Contains ("_4H")) {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_4H;
					} else if (tileTag.Contains ("_T")) {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_T;
					} else if (tileTag.Contains ("_5")) {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_5;
					} else {
						elemTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					}
				}
			
				Tile dirTile = dirLayer.Tiles [index];
				if (dirTile != null) {
					dirTile.m_nRow = nRow;
					dirTile.m_nCol = nCol;
				}
			}
		}
	
		for (int nCol = 0; nCol < tileMap.MapSize.x; nCol++) {
			for (int nRow = 0; nRow < tileMap.MapSize.y; nRow++) {
				int index = (int)(tileMap.MapSize.x * nRow + nCol);
				Tile tempTile = elemLayer.Tiles [index];
				if (tempTile == null) {
					continue;
				}
				if (!tempTile.isGingerman ()) {
					continue;
				}
				// Only gingerman elements play this animation, while the loop below starts the
				// other idle animation on every element.
				tempTile.playGingermanBreath ();
			}
		}
	
		for (int nCol = 0; nCol < tileMap.MapSize.x; nCol++) {
			for (int nRow = 0; nRow < tileMap.MapSize.y; nRow++) {
				int index = (int)(tileMap.MapSize.x * nRow + nCol);
				Tile tempTile = elemLayer.Tiles [index];
				if (tempTile == null) {
					continue;
				}
				tempTile.play5Elementbreath ();
			}
		}
	
		TileLayer layer_elemBear = SodaUtil.getLayerByName ("elemBear");
		for (int nCol = 0; nCol < tileMap.MapSize.x; nCol++) {
			for (int nRow = 0; nRow < tileMap.MapSize.y; nRow++) {
				int index = (int)(tileMap.MapSize.x * nRow + nCol);
				Tile tempTile = layer_elemBear.Tiles [index];
				if (tempTile == null) {
					continue;
				}
				tempTile.playElemBearbreath ();
			}
		}
	
		// The meta cell map is built after the element layer is complete, and the meta and dir
		// layers are then hidden.
		tileMap.InitMetaCellMap ();
		tileMap.hideMetaAndDirLayer ();
	
		bool flag = Util.isNeedDirTip (m_nLevelID);
		if (flag) {
			// Adds GridDirObj only for levels that Util.isNeedDirTip marks as needing the
			// direction tip.
			gameObject.AddComponent<GridDirObj> ();
		}
	}

	/// <summary>
	/// Visits cells column by column and skips any cell marked in the noInit layer or rejected by
	/// SodaUtil.isNeedFillGrid. For the rest it places a random tile and retries until isCanMatch3
	/// reports no match of three, so the board starts without ready matches.
	/// </summary>
	private void AutoFillElemGrid (ref TileMap tileMap)
	{
		TileLayer elemLayer = SodaUtil.getLayerByName ("elem");
		TileLayer dirLayer = SodaUtil.getLayerByName ("dir");
		TileLayer metaLayer = SodaUtil.getLayerByName ("meta");
		TileLayer noInitLayer = SodaUtil.getLayerByName ("noInit");
	
	
		for (int nCol = 0; nCol < tileMap.MapSize.x; nCol++) {
			for (int nRow = 0; nRow < tileMap.MapSize.y; nRow++) {
			
				int index = (int)(tileMap.MapSize.x * nRow + nCol);
			
				if (noInitLayer != null) {
					if (noInitLayer.Tiles [index] != null) {
						continue;
					}
				}
			
				bool bNeedFill = SodaUtil.isNeedFillGrid (nRow, nCol);
				if (!bNeedFill) {
					continue;
				}
			
				bool bMakesMatch3 = false;
				do {
					// Every filled cell needs a dir tile, which initTileMapElem ensures before
					// calling this method.
					string strDir = dirLayer.Tiles [index].tag;
					string strelem;
					Tile ranTile = SodaUtil.getRandomTile (out strelem);
					int nTileIndex = (int)(tileMap.MapSize.x * nRow + nCol);
				
				
					ranTile.m_nRow = nRow;
					ranTile.m_nCol = nCol;
					ranTile.m_dirTag = strDir;
			
					Vector2 posTile = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (nCol, nRow));
					ranTile.gameObject.transform.position = posTile;
					elemLayer.Tiles [nTileIndex] = ranTile;
					bMakesMatch3 = tileMap.isCanMatch3 (ranTile);
					if (bMakesMatch3) {
						// A rejected tile is destroyed and its slot cleared before the next random
						// tile is tried.
						DestroyObject (ranTile.gameObject);
						elemLayer.Tiles [nTileIndex] = null;
					}
				} while(bMakesMatch3);
			}
		}
	}

	/// <summary>
	/// Does nothing when the level has no target info. Each enabled layer target counts its tiles
	/// on this map and adds the result both to the maximum in m_targetParams and to the list entry,
	/// so 4 ice here and 6 in the next sub-level give 10 in both.
	/// </summary>
	private void initTargetParams (ref TileMap tileMap, int nSubLevelIndex)
	{
		bool flag = LevelTargetInfoLoader.getInstance ().m_mapLevelTargetInfos.ContainsKey (m_nLevelID);
		if (flag) {
			LEVELTARGETINFO targetInfo = LevelTargetInfoLoader.getInstance ().m_mapLevelTargetInfos [m_nLevelID];
			if (targetInfo.bNet) {
				TileLayer layerNet = SodaUtil.getLayerByName ("net");
				int nNetCount = tileMap.getTargetNums (layerNet, "net");
				m_targetParams.nMaxNet += nNetCount;

				TargetInfo targetN = new TargetInfo ();
				// TargetInfo is a reference type, since addCollectTargetNum modifies list entries
				// through the indexer, so raising targetCount on the found entry updates the list
				// directly.
				bool foundN = isTargetInfoInList ("net", ref targetN);
				if (foundN) {
					targetN.targetCount += nNetCount;
				} else {
					targetN.key = "net";
					targetN.targetImagePath = "ui/icon/irontrap_target";
					targetN.targetCount = nNetCount;
					targetN.collectCount = 0;
					m_targetInfoList.Add (targetN);
				}
			}
	
			if (targetInfo.bNetTerrain) {
				TileLayer layerNetTerrain = SodaUtil.getLayerByName ("netTerrain");
				int nNetTerrainCount = tileMap.getTargetNums (layerNetTerrain, "netTerrain");
				m_targetParams.nMaxNetTerrain += nNetTerrainCount;

				TargetInfo targetNT = new TargetInfo ();
				bool foundNT = isTargetInfoInList ("netTerrain", ref targetNT);
				if (foundNT) {
					targetNT.targetCount += nNetTerrainCount;
				} else {
					targetNT.key = "netTerrain";
					targetNT.targetImagePath = "ui/icon/bubblegum_target";
					targetNT.targetCount = nNetTerrainCount;
					targetNT.collectCount = 0;
					m_targetInfoList.Add (targetNT);
				}
			}
		
			if (targetInfo.bBear) {
				TileLayer layerBear = SodaUtil.getLayerByName ("bear");
				int nBearCount = tileMap.getTargetNums (layerBear, "bear");
				m_targetParams.nMaxBear += nBearCount;

				TargetInfo targetB = new TargetInfo ();
				bool foundB = isTargetInfoInList ("bear", ref targetB);
				if (foundB) {
					targetB.targetCount += nBearCount;
				} else {
					targetB.key = "bear";
					targetB.targetImagePath = "ui/icon/rabbit_target";
					targetB.targetCount = nBearCount;
					targetB.collectCount = 0;
					m_targetInfoList.Add (targetB);
				}
			}
			if (targetInfo.bElembear) {
				TileLayer layerElemBear = SodaUtil.getLayerByName ("elemBear");
				int nElemBearCount = tileMap.getTargetNums (layerElemBear, "elemBear");
				m_targetParams.nMaxElemBear += nElemBearCount;

				TargetInfo targetEB = new TargetInfo ();
				bool foundEB = isTargetInfoInList ("elemBear", ref targetEB);
				if (foundEB) {
					targetEB.targetCount += nElemBearCount;
				} else {
					targetEB.key = "elemBear";
					targetEB.targetImagePath = "ui/icon/elembear_target";
					targetEB.targetCount = nElemBearCount;
					targetEB.collectCount = 0;
					m_targetInfoList.Add (targetEB);
				}
			}
			if (targetInfo.bCocBlack) {
				TileLayer layerCoc = SodaUtil.getLayerByName ("coc");
				// Black and white coc targets share the coc layer and differ only in the tag
				// counted.
				int nCocBlackCount = tileMap.getTargetNums (layerCoc, "blackcoc");
				m_targetParams.nMaxCocBlack += nCocBlackCount;

				TargetInfo targetCB = new TargetInfo ();
				bool foundCB = isTargetInfoInList ("blackcoc", ref targetCB);
				if (foundCB) {
					targetCB.targetCount += nCocBlackCount;
				} else {
					targetCB.key = "blackcoc";
					targetCB.targetImagePath = "ui/icon/blackcoc_target";
					targetCB.targetCount = nCocBlackCount;
					targetCB.collectCount = 0;
					m_targetInfoList.Add (targetCB);
				}
			}
			if (targetInfo.bCocWhite) {
				TileLayer layerCoc = SodaUtil.getLayerByName ("coc");
				int nCocWhiteCount = tileMap.getTargetNums (layerCoc, "coc");
				m_targetParams.nMaxCocWhite += nCocWhiteCount;

				TargetInfo targetCW = new TargetInfo ();
				bool foundCW = isTargetInfoInList ("coc", ref targetCW);
				if (foundCW) {
					targetCW.targetCount += nCocWhiteCount;
				} else {
					targetCW.key = "coc";
					targetCW.targetImagePath = "ui/icon/whitecoc_target";
					targetCW.targetCount = nCocWhiteCount;
					targetCW.collectCount = 0;
					m_targetInfoList.Add (targetCW);
				}
			}
			if (targetInfo.bIce) {
				TileLayer layerIce = SodaUtil.getLayerByName ("ice");
				int nIceCount = tileMap.getTargetNums (layerIce, "ice");
				m_targetParams.nMaxIce += nIceCount;

				TargetInfo targetIce = new TargetInfo ();
				bool foundIce = isTargetInfoInList ("ice", ref targetIce);
				if (foundIce) {
					targetIce.targetCount += nIceCount;
				} else {
					targetIce.key = "ice";
					targetIce.targetImagePath = "ui/icon/ice_target";
					targetIce.targetCount = nIceCount;
					targetIce.collectCount = 0;
					m_targetInfoList.Add (targetIce);
				}
			}
			if (targetInfo.bCookie) {
				TileLayer layerCookie = SodaUtil.getLayerByName ("cookie");
				int nCookieCount = tileMap.getTargetNums (layerCookie, "cookie");
				m_targetParams.nMaxCookie += nCookieCount;

				TargetInfo targetCookie = new TargetInfo ();
				bool foundCookie = isTargetInfoInList ("cookie", ref targetCookie);
				if (foundCookie) {
					targetCookie.targetCount += nCookieCount;
				} else {
					targetCookie.key = "cookie";
					targetCookie.targetImagePath = "ui/icon/box_target";
					targetCookie.targetCount = nCookieCount;
					targetCookie.collectCount = 0;
					m_targetInfoList.Add (targetCookie);
				}
			}
			if (targetInfo.bBalloon) {
				TileLayer layerElem = SodaUtil.getLayerByName ("elem");
				// Balloons and rainbow cakes are elements, so they are counted on the elem layer.
				int nBalloonCount = tileMap.getTargetNums (layerElem, "balloon");
				m_targetParams.nMaxBalloon += nBalloonCount;
				
				TargetInfo target = new TargetInfo ();
				bool found = isTargetInfoInList ("balloon", ref target);
				if (found) {
					target.targetCount += nBalloonCount;
				} else {
					target.key = "balloon";
					target.targetImagePath = "ui/icon/balloon_target";
					target.targetCount = nBalloonCount;
					target.collectCount = 0;
					m_targetInfoList.Add (target);
				}
			}
			if (targetInfo.bRainbowCake) {
				TileLayer layerElem = SodaUtil.getLayerByName ("elem");
				int nRainbowCakeCount = tileMap.getTargetNums (layerElem, "rainbowcake");
				m_targetParams.nMaxRainbowCake += nRainbowCakeCount;
				
				TargetInfo target = new TargetInfo ();
				bool found = isTargetInfoInList ("rainbowcake", ref target);
				if (found) {
					target.targetCount += nRainbowCakeCount;
				} else {
					target.key = "rainbowcake";
					target.targetImagePath = "ui/icon/rainbowcake_target";
					target.targetCount = nRainbowCakeCount;
					target.collectCount = 0;
					m_targetInfoList.Add (target);
				}
			}

			if (targetInfo.bBubble) {
				TileLayer layerBubble = SodaUtil.getLayerByName ("bubble");
				int nBubbleCount = tileMap.getTargetNums (layerBubble, "bubble");
				m_targetParams.nMaxBubble += nBubbleCount;
				
				TargetInfo target = new TargetInfo ();
				bool found = isTargetInfoInList ("bubble", ref target);
				if (found) {
					target.targetCount += nBubbleCount;
				} else {
					target.key = "bubble";
					target.targetImagePath = "ui/icon/bubble_target";
					target.targetCount = nBubbleCount;
					target.collectCount = 0;
					m_targetInfoList.Add (target);
				}
			}
			if (targetInfo.bJam) {
				TileLayer layerJam = SodaUtil.getLayerByName ("jam");
				int nJamCount = tileMap.getTargetNums (layerJam, "jam");
				m_targetParams.nMaxJam += nJamCount;
				
				TargetInfo target = new TargetInfo ();
				bool found = isTargetInfoInList ("jam", ref target);
				if (found) {
					target.targetCount += nJamCount;
				} else {
					target.key = "jam";
					target.targetImagePath = "ui/icon/jam_target";
					target.targetCount = nJamCount;
					target.collectCount = 0;
					m_targetInfoList.Add (target);
				}
			}

			//nut1
			if (targetInfo.nNut1 > 0) {
				// Nut targets use the fixed count from the target info, assigned rather than
				// added, and an existing entry is left alone, so calls for later sub-levels do not
				// double the count.
				m_targetParams.nMaxNut1 = targetInfo.nNut1;
				TargetInfo target = new TargetInfo ();
				bool found = isTargetInfoInList ("nut1", ref target);
				if (!found) {
					target.key = "nut1";
					target.targetImagePath = "ui/icon/nut1_target";
					target.targetCount = targetInfo.nNut1;
					target.collectCount = 0;
					m_targetInfoList.Add (target);
				}
			}

			//nut2
			if (targetInfo.nNut2 > 0) {
				m_targetParams.nMaxNut2 = targetInfo.nNut2;
				TargetInfo target = new TargetInfo ();
				bool found = isTargetInfoInList ("nut2", ref target);
				if (!found) {
					target.key = "nut2";
					target.targetImagePath = "ui/icon/nut2_target";
					target.targetCount = targetInfo.nNut2;
					target.collectCount = 0;
					m_targetInfoList.Add (target);
				}
			}

			// Same fixed-count rule as the nut targets.
			if (targetInfo.nElemBird > 0) {
				m_targetParams.nMaxElemBird = targetInfo.nElemBird;
				TargetInfo target = new TargetInfo ();
				bool found = isTargetInfoInList ("elemBird", ref target);
				if (!found) {
					target.key = "elemBird";
					target.targetImagePath = "ui/icon/donut_target";
					target.targetCount = targetInfo.nElemBird;
					target.collectCount = 0;
					m_targetInfoList.Add (target);
				}
			}
			if (targetInfo.nElemMan > 0) {
				m_targetParams.nMaxElemMan = targetInfo.nElemMan;
				TargetInfo target = new TargetInfo ();
				bool found = isTargetInfoInList ("elemMan", ref target);
				if (!found) {
					target.key = "elemMan";
					target.targetImagePath = "ui/icon/mouse_target";
					target.targetCount = targetInfo.nElemMan;
					target.collectCount = 0;
					m_targetInfoList.Add (target);
				}
			}
			if(!Config.EDITOR_FLAG){
				// The UI gets the list after each sub-level's pass, so the last call carries the
				// totals for all sub-levels.
				instance.m_GameSceneUI.initTargetInfo(ref m_targetInfoList);
			}
		}
		
	}

	/// <summary>
	/// Always false on a single-board level. Otherwise it returns true only when none of the seven
	/// blocker layers on the current map holds a tile, using the layers of whichever map SodaUtil
	/// has registered.
	/// </summary>
	public bool isSubLevelTargetCompleted ()
	{
		if (m_nTotalSubLevelNum < 2) {
			return false;
		}
		TileLayer bearLayer = SodaUtil.getLayerByName ("bear");
		TileLayer cocLayer = SodaUtil.getLayerByName ("coc");
		TileLayer netLayer = SodaUtil.getLayerByName ("net");
		TileLayer netTerrainLayer = SodaUtil.getLayerByName ("netTerrain");
		TileLayer elemBearLayer = SodaUtil.getLayerByName ("elemBear");
		TileLayer cookieLayer = SodaUtil.getLayerByName ("cookie");
		TileLayer iceLayer = SodaUtil.getLayerByName ("ice");
	
		// Last slot of the current map's grid; a 9x9 map gives 80.
		int nLastIndex = (int)(m_curTileMap.MapSize.x * m_curTileMap.MapSize.y - 1);
		for (int i = 0; i <= nLastIndex; i++) {
			Tile tempTileBear = bearLayer.Tiles [i];
			Tile tempTileCoc = cocLayer.Tiles [i];
			Tile tempTileNet = netLayer.Tiles [i];
			Tile tempTileNetTerrain = netTerrainLayer.Tiles [i];
			Tile tempTileElemBear = elemBearLayer.Tiles [i];
			Tile tempTileCookie = cookieLayer.Tiles [i];
			Tile tempTileIce = iceLayer.Tiles [i];
		
		
			if (tempTileBear != null || tempTileCoc != null
				|| tempTileNet != null || tempTileNetTerrain != null
				|| tempTileElemBear != null || tempTileCookie != null
				|| tempTileIce != null) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Filled in Start from m_cellMapSprites and keyed by sprite name.
	/// </summary>
	public Dictionary<string, UnityEngine.Sprite> m_dictCellMapSprites = new Dictionary<string, UnityEngine.Sprite> ();
	/// <summary>
	/// Start reads all 16 slots, so each one must be set in the inspector.
	/// </summary>
	public UnityEngine.Sprite[] m_cellMapSprites = new UnityEngine.Sprite[16];
	public TileSetManager m_tileSetManager;
	public int m_nTotalSubBoardNum = 1;
	/// <summary>
	/// Set by ParseLevelDataMultiLevel when a lone sub-level is larger than 9 in either direction.
	/// </summary>
	public bool m_bBigBoardFlag = false;
	/// <summary>
	/// This component's sub-board index; it is passed to InitBigBoardCellMap.
	/// </summary>
	public int m_nCurSubBoardIndex = 0;
	public int m_nTotalSubLevelNum = 1;
	/// <summary>
	/// Holds at most one entry per target key, because each addition first checks
	/// isTargetInfoInList.
	/// </summary>
	public List<TargetInfo> m_targetInfoList = new List<TargetInfo> ();
	/// <summary>
	/// Shown in initRunBigBoard and hidden by a TileMap coroutine 0.1 seconds after the scroll.
	/// </summary>
	public GameObject m_goBigBoardMoveMask;
	/// <summary>
	/// The level id that InitCreate finally used.
	/// </summary>
	public int m_nLevelID;
	public TARGETPARAMS m_targetParams = new TARGETPARAMS ();
	public TileMap m_curTileMap;
	/// <summary>
	/// Index of the sub-level being played; it only increases, through playNextSubLevel.
	/// </summary>
	public int m_nCurMapIndex = 0;
	/// <summary>
	/// Reset from the drop parameters when the first sub-level or the big board starts.
	/// </summary>
	public int m_nCurMoves = 0;
	public bool m_bWaitingPlayNextSubLevel = false;
	/// <summary>
	/// True from the start of a sub-level switch until initRunTileMap runs on the new map.
	/// </summary>
	public bool m_bSwitchSubLevelFlag = false;

	/// <summary>
	/// Linear search by key. On a hit it replaces the caller's reference with the list entry; on a
	/// miss the caller's new object is left for it to fill and add.
	/// </summary>
	private bool isTargetInfoInList (string strTargetKey, ref TargetInfo info)
	{
		int nListCount = m_targetInfoList.Count;
		for (int i = 0; i < nListCount; i++) {
			if (m_targetInfoList [i].key == strTargetKey) {
				info = m_targetInfoList [i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Targets with a maximum of 0 are skipped. It returns true only when every counter with a
	/// positive maximum has reached it, so nMaxIce 10 with nIce 9 gives false.
	/// </summary>
	public bool isTargetFinished ()
	{
		if (m_targetParams.nMaxBear > 0) {
			if (m_targetParams.nBear < m_targetParams.nMaxBear) {
				return false;
			}
		}
		if (m_targetParams.nMaxCocBlack > 0) {
			if (m_targetParams.nCocBlack < m_targetParams.nMaxCocBlack) {
				return false;
			}
		}
		if (m_targetParams.nMaxCocWhite > 0) {
			if (m_targetParams.nCocWhite < m_targetParams.nMaxCocWhite) {
				return false;
			}
		}
		if (m_targetParams.nMaxElemBear > 0) {
			if (m_targetParams.nElemBear < m_targetParams.nMaxElemBear) {
				return false;
			}
		}
		if (m_targetParams.nMaxElemBird > 0) {
			if (m_targetParams.nElemBird < m_targetParams.nMaxElemBird) {
				return false;
			}
		}
		if (m_targetParams.nMaxElemMan > 0) {
			if (m_targetParams.nElemMan < m_targetParams.nMaxElemMan) {
				return false;
			}
		}
		if (m_targetParams.nMaxIce > 0) {
			if (m_targetParams.nIce < m_targetParams.nMaxIce) {
				return false;
			}
		}
		if (m_targetParams.nMaxNet > 0) {
			if (m_targetParams.nNet < m_targetParams.nMaxNet) {
				return false;
			}
		}
		if (m_targetParams.nMaxNetTerrain > 0) {
			if (m_targetParams.nNetTerrain < m_targetParams.nMaxNetTerrain) {
				return false;
			}
		}
		if (m_targetParams.nMaxNut1 > 0) {
			if (m_targetParams.nNut1 < m_targetParams.nMaxNut1) {
				return false;
			}
		}
		if (m_targetParams.nMaxNut2 > 0) {
			if (m_targetParams.nNut2 < m_targetParams.nMaxNut2) {
				return false;
			}
		}
		if (m_targetParams.nMaxCookie > 0) {
			if (m_targetParams.nCookie < m_targetParams.nMaxCookie) {
				return false;
			}
		}
		if (m_targetParams.nMaxJam > 0) {
			if (m_targetParams.nJam < m_targetParams.nMaxJam) {
				return false;
			}
		}
		if (m_targetParams.nMaxBalloon > 0) {
			if (m_targetParams.nBalloon < m_targetParams.nMaxBalloon) {
				return false;
			}
		}
		if (m_targetParams.nMaxRainbowCake > 0) {
			if (m_targetParams.nRainbowCake < m_targetParams.nMaxRainbowCake) {
				return false;
			}
		}
		if (m_targetParams.nMaxBubble > 0) {
			if (m_targetParams.nBubble < m_targetParams.nMaxBubble) {
				return false;
			}
		}
		
		
		return true;
	}

	public void setCurCollectTargetNum (string strKey, int num, int max)
	{
	}

	//增加目标最大值，当前收集
	public void addCollectTargetNum (string strTileTag, int collectOffset, int maxOffset = 0)
	{
		// Maps the tile tag to its target key and changes only the first matching entry; an
		// unknown key changes nothing. With collectOffset 1 and maxOffset 2, an entry at 3 of 10
		// becomes 4 of 12.
		string targetKey = LevelTargetInfoLoader.getInstance ().getTargetKeyByTag (strTileTag);
		int nListCount = m_targetInfoList.Count;
		for (int i = 0; i < nListCount; i++) {
			string strTargetKey = m_targetInfoList [i].key;
			if (strTargetKey != targetKey) {
				continue;
			}
			m_targetInfoList [i].collectCount += collectOffset;
			m_targetInfoList [i].targetCount += maxOffset;
			break;
			
		}
	}

	/// <summary>
	/// Checks only list entries whose key is among the level's target keys; keys without an entry
	/// are passed over. It is true when every checked entry has collected at least its target, and
	/// also when there are no keys.
	/// </summary>
	public bool isLevelTargetFinished ()
	{
		List<string> targetKeys = LevelTargetInfoLoader.getInstance ().getTargetKeysByLevelID (instance.m_nLevelID);
		int keyCount = targetKeys.Count;
		for (int i = 0; i < keyCount; i++) {
			string strLevelTargetKey = targetKeys [i];
			int listCount = m_targetInfoList.Count;
			for (int j = 0; j < listCount; j++) {
				string strTargetKey = m_targetInfoList [j].key;
				if (strTargetKey != strLevelTargetKey) {
					continue;
				}
				if (m_targetInfoList [j].collectCount < m_targetInfoList [j].targetCount) {
					return false;
				}
			}
		}
		return true;
	
	}

	public int getRestTargetNum (string strkey)
	{
		int nRest = 0;
		int nListCount = m_targetInfoList.Count;
		for (int i = 0; i < nListCount; i++) {
			string strTargetKey = m_targetInfoList [i].key;
			if (strTargetKey == strkey) {
				// Remaining count is target minus collected; it is 0 when the key has no entry and
				// negative after over-collection.
				nRest = m_targetInfoList [i].targetCount - m_targetInfoList [i].collectCount;
				break;
			}
		}
		return nRest;
	}

	/// <summary>
	/// False when the tag is not a target of this level or its entry is already met. True while
	/// that target is still open, and also when no entry exists for its key.
	/// </summary>
	public bool isTargetType (string strTag)
	{
		if (!LevelTargetInfoLoader.getInstance ().isLevelTargetType (instance.m_nLevelID, strTag)) {
			return false;
		}
		string targetKey = LevelTargetInfoLoader.getInstance ().getTargetKeyByTag (strTag);
	
		int nListCount = m_targetInfoList.Count;
		for (int i = 0; i < nListCount; i++) {
			string strTargetKey = m_targetInfoList [i].key;
			if (strTargetKey == targetKey) {
				int collectNum = m_targetInfoList [i].collectCount;
				int targetNum = m_targetInfoList [i].targetCount;
				if (collectNum >= targetNum) {
					return false;
				} else {
					return true;
				}
			}
		}
		return true;
	}

	private void LoadTileSetManager ()
	{
		// The TileSets asset must exist in Resources, because the next call uses it without a null
		// check.
		m_tileSetManager = Resources.Load ("TileSets", typeof(TileSetManager)) as TileSetManager;
		m_tileSetManager.ClearDeletedTextures ();
	}
}
