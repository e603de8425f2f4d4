/*
 * Runs one match-3 board as a Unity component. It turns mouse presses into swaps and booster use,
 * turns matches into reward props, strips layered blockers such as ice, chocolate, nets and
 * cookies, and flies collected targets to their UI icons. Board data lives in named TileLayer
 * arrays keyed row-major by MapSize.x * row + col. On big boards most per-frame scans cover only
 * the 9x9 window chosen by m_nCurSubBoardIndex. Update drives play each frame: it checks that
 * every tile has settled, then auto-matches, fires props, removes marked tiles, drops new ones and
 * runs the end-of-turn growth. Swaps and helpers mostly mark tiles through flags such as
 * m_bIsNeedRemove and m_bStableFlag rather than destroying them, and many steps wait for LeanTween
 * callbacks or coroutines to set those flags back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SODA
{
    /// <summary>
    /// Level states. The end-of-level branches at the top of Update handle STATUS_OVER and
    /// STATUS_OVER_MICERUNAWAY and show their screen once the board has been stable briefly. The
    /// rest of Update only advances play in STATUS_RUNNING and STATUS_AUTORUN. STATUS_AUTORUN is
    /// entered after a win with moves left, so those moves are spent on automatic props.
    /// </summary>
    public enum enumGameStatus
    {
        STATUS_PREVIEW,
        STATUS_RUNNING,
        STATUS_PAUSE,
        STATUS_OVER,
        STATUS_AUTORUN,
        STATUS_OVER_NORMAL,
        STATUS_OVER_MICERUNAWAY
    };
    /// <summary>
    /// Board component. The current one is reached through GetInstance, which asks LevelDataMapUtil
    /// for m_curTileMap, and SodaUtil is pointed at it in initTileMap.
    /// </summary>
    public class TileMap : MonoBehaviour 
    {
        /// <summary>
        /// World point where the current press began. onLeftMouseDownMove measures drag distance
        /// and direction from it.
        /// </summary>
        [HideInInspector]
		private UnityEngine.Vector3 m_posStart = UnityEngine.Vector3.zero;

        /// <summary>
        /// When true, the level is one large map played in 9x9 windows listed in
        /// m_listSubBoardInfos, and m_nCurSubBoardIndex picks the live window. The getSubBoard*
        /// helpers, the drag bounds and the Update scan all read the window from here.
        /// </summary>
        public bool m_bBigBoardFlag = false;
        public int m_nTotalMapWidth = 0;
        public int m_nTotalMapHeight = 0;
        public int m_nCurSubBoardIndex = 0;
        /// <summary>
        /// Set while checkBigBoardMove tweens the board to the next window. Update skips its status
        /// logic until the tween callback clears it.
        /// </summary>
        public bool m_bBigBoardMovingFlag = false;
        public List<subBoardInfo> m_listSubBoardInfos = new List<subBoardInfo>();  
        public UnityEngine.Vector2 NewMapSize;

		/// <summary>
		/// Board size in cells: x columns by y rows. Every key in this class is MapSize.x * row +
		/// col, so layer Tiles arrays are indexed over MapSize.x * MapSize.y cells.
		/// </summary>
		public UnityEngine.Vector2 MapSize;
		public UnityEngine.Vector2 TileSize;
		public List<TileLayer> TileLayers;

		public int m_nEditorLevelID;
		public float PreviewSize;

		public int SelectedLayerIndex;
		public bool ShowEdit;

        /// <summary>
        /// Recomputed at the start of each Update scan: it is true only when every scanned element
        /// has settled. Removal, swap and prop code clear it mid-frame, which stops the rest of
        /// that frame's pipeline.
        /// </summary>
        public bool m_bGridStableFlag = false;//当前地砖上的元素状态
        public Dictionary<string, TileLayer> m_dictTileLayers = new Dictionary<string, TileLayer>();
		/// <summary>
		/// Swap source picked on press. onLeftMouseDownMove reads it to start a swap, and
		/// swapOperate and onLeftMouseUp clear it.
		/// </summary>
		private Tile m_srcTile = null;
		/// <summary>
		/// Drag neighbour chosen in onLeftMouseDownMove. It is cleared with the source after every
		/// swap attempt.
		/// </summary>
		private Tile m_desTile = null;
        /// <summary>
        /// Cell under the press, after clamping to the grid. The drag picks its neighbour from
        /// here.
        /// </summary>
        private int m_nSrcRow = 0;
        private int m_nSrcCol = 0;
        /// <summary>
        /// Cell under the booster selection effect. On release the booster is applied here, not at
        /// the release point.
        /// </summary>
        private int m_nCurGameItemSelRow = 0;
        private int m_nCurGameItemSelCol = 0;
        /// <summary>
        /// Selection effect shown while a booster is armed. m_bShowGameItemSelEffect says whether
        /// it is on screen, and every cancel path removes it.
        /// </summary>
        private BoosterEffectObj m_GameItemSelEffect = null;
        private bool m_bShowGameItemSelEffect = false;
        public Dictionary<string, List<Tile>> m_dictTilesDir = new Dictionary<string, List<Tile>>();
        public List<Across> m_acrossVector = new List<Across>();
        private float m_fTimeShowGridDir = 3.0f;
		/// <summary>
		/// Starts as running. add5MovesPlayOn and the end-of-level logic in Update move it between
		/// states.
		/// </summary>
		public enumGameStatus m_enumGameStatus = enumGameStatus.STATUS_RUNNING;
        /// <summary>
        /// Bears built by initBears. removeBears takes out at most one flagged bear per call and
        /// drops it from this list.
        /// </summary>
        public List<BEAR> m_bears = new List<BEAR>();

        /// <summary>
        /// Wheels built by initWheels, each covering a 2x2 block of cells.
        /// </summary>
        public List<WHEEL> m_wheels = new List<WHEEL>();

        //new popcorm logic
        public List<Tile> m_listActiveProp5s = new List<Tile>();

        //游戏总共获得的分数
        private int m_nTotalScore = 0;
        /// <summary>
        /// Map index this board was built for. Update does nothing while LevelDataMapUtil reports a
        /// different current map.
        /// </summary>
        public int m_nSubLevelIndex = 0;

        /// <summary>
        /// Set when a net-terrain tile is cleared during a turn. The end-of-turn step then skips
        /// growNetTerrain once and clears the flag.
        /// </summary>
        public bool m_bRemoveNetTerrainFlag = false;

        /// <summary>
        /// Per-frame guards that Update resets near its top, so the sound they gate plays at most
        /// once per frame.
        /// </summary>
        public bool m_bPlayLandedSound = false;
        public bool m_bPlayTargetHitUISoundEffect = false;
        /// <summary>
        /// Points each match kind adds during a turn: five-plus 5, T 3, prop with element 3, four,
        /// square or two props 2, plain three 1. At turn end Update picks a praise effect from the
        /// total, then resets it.
        /// </summary>
        public int m_nAutoMatchNum = 0;
        /// <summary>
        /// Set by a swap that spent a move. The end-of-turn block in Update runs once the board
        /// settles and clears it.
        /// </summary>
        private bool m_bOperateFlag = false;

        //cocolate add
        public bool m_bDelWhiteCocFlag = false;
        /// <summary>
        /// Set by removeNonBaseElemTile when black chocolate is cleared. Like the white flag above
        /// it, it is reset on each swap and read at turn end to skip that colour's growth.
        /// </summary>
        public bool m_bDelBlackCocFlag = false;

        //two propwrapper
        public bool m_bSwapTwoProp6Flag = false;

        //prop5 time
        public bool m_bCheckUseProp5 = false;
        /// <summary>
        /// While set, Update stops before the drop step.
        /// </summary>
        public bool m_bTwoProp5Time = false;
        public bool m_bSwapJamProp5 = false;
        /// <summary>
        /// While set, input is refused, sub-level advance and end-of-level checks wait, and Update
        /// stops after the drop step.
        /// </summary>
        public bool m_bUseFishPropTime = false;
        /// <summary>
        /// Set when autorun turns remaining moves into props.
        /// </summary>
        public bool m_bAutoRowProp = false;
        /// <summary>
        /// Set once the level targets are met. It blocks input and leads Update into STATUS_AUTORUN
        /// or STATUS_OVER.
        /// </summary>
        public bool m_bWin = false;
        /// <summary>
        /// Keeps the end screen from being shown more than once. add5MovesPlayOn clears it.
        /// </summary>
        public bool m_bShowGameOverUI = false;


        /// <summary>
        /// Seconds the board has stayed stable without a break. Most thresholds in Update (0.25 to
        /// 2 s) read it, and effects reset it to zero to hold those steps back.
        /// </summary>
        public float m_fStableTime = 0f;
        /// <summary>
        /// Total seconds Update has run past its first early exits. It gates the 2 s start delay on
        /// multi-map levels and the 10 s minimum before a hint.
        /// </summary>
        public float m_fPlayingTime = 0f;
        /// <summary>
        /// Runs with stable time. It is reset whenever the grid is unstable.
        /// </summary>
        public float m_fCheckPosErrorTime = 0f;
        public bool m_bEnableCheckPosError = false;
        /// <summary>
        /// Counts shuffles started by Update when no move exists.
        /// </summary>
        public int m_nShuffleNum = 0;
        /// <summary>
        /// Time since the last search for a possible move. The search runs at most once a second.
        /// </summary>
        public float m_fCheckShuffleTime = 0f;
        /// <summary>
        /// Stable time toward the 6 s hint.
        /// </summary>
        public float m_fShowMatch3TipTime = 0f;
        /// <summary>
        /// Tiles of a possible move, as found by isMatch3Enable. ShowTipInfo flashes them.
        /// </summary>
        public Tile m_tileMatch3Src = null;
        public Tile m_tileMatch3Des = null;

        /// <summary>
        /// True while a possible move is known. A hint is only shown then.
        /// </summary>
        public bool m_bTipEnable = false;
        /// <summary>
        /// True while a hint is flashing. It stops a second hint from starting.
        /// </summary>
        public bool m_bShowTipInfoFlag = false;
        /// <summary>
        /// Shuffle state flag. This class does not read it.
        /// </summary>
        public bool m_bShuffleFlag = false;
        //for cookie level
        public int m_nCurLevelNut1 = 0;
        /// <summary>
        /// Nut counts per kind. getCurLevelNuts reads them, and the add and reduce helpers change
        /// them.
        /// </summary>
        public int m_nCurLevelNut2 = 0;
        /// <summary>
        /// Set when the win blast plays, so the first autorun prop waits 2 s instead of 0.3 s.
        /// </summary>
        private bool m_bCookieBlastFlag = false;
        /// <summary>
        /// Must be true before an autorun level with no moves left moves to STATUS_OVER.
        /// </summary>
        public bool m_bUseAutoPropFinished = false;
        /// <summary>
        /// While set, presses are ignored and Update returns at once.
        /// </summary>
        public bool m_bGuidTime = false;

        /// <summary>
        /// Returns the map LevelDataMapUtil holds as current. The key maths in
        /// isSubBoardTargetCompleted, getAllBasicTiles and the jam coroutines go through it rather
        /// than this.
        /// </summary>
        public static TileMap GetInstance()
        {
            return LevelDataMapUtil.instance.m_curTileMap;
        }


        /// <summary>
        /// Left column of the live window, or 0 on a normal board. When the big-board flag is set,
        /// m_nCurSubBoardIndex must be a valid index into m_listSubBoardInfos.
        /// </summary>
        public int getSubBoardStartX()
        {
            int nStartX = 0;
            if (m_bBigBoardFlag == true)
            {
                subBoardInfo subInfo = m_listSubBoardInfos[m_nCurSubBoardIndex];
                nStartX = subInfo.m_nStartx;
            }
            return nStartX;
        }
        /// <summary>
        /// Bottom row of the live window, or 0 on a normal board.
        /// </summary>
        public int getSubBoardStartY()
        {
            int nStartY = 0;
            if (m_bBigBoardFlag == true)
            {
                subBoardInfo subInfo = m_listSubBoardInfos[m_nCurSubBoardIndex];
                nStartY = subInfo.m_nStarty;
            }
            return nStartY;
        }
        /// <summary>
        /// Most loops treat this as an exclusive bound: start + 9 on a big board, else MapSize.x.
        /// For example, a window starting at column 9 covers columns 9 to 17 and returns 18.
        /// getCellName and the big-board cell map instead use it as the last corner index.
        /// </summary>
        public int getSubBoardEndX()
        {
            int nEndX = (int)MapSize.x;
            if (m_bBigBoardFlag == true)
            {
                subBoardInfo subInfo = m_listSubBoardInfos[m_nCurSubBoardIndex];
                nEndX = subInfo.m_nStartx + 9;
            }
            return nEndX;
        }
        /// <summary>
        /// Exclusive row bound, built like the column bound above.
        /// </summary>
        public int getSubBoardEndY()
        {
            int nEndY = (int)MapSize.y;
            if (m_bBigBoardFlag == true)
            {
                subBoardInfo subInfo = m_listSubBoardInfos[m_nCurSubBoardIndex];
                nEndY = subInfo.m_nStarty + 9;
            }
            return nEndY;
        }

        /// <summary>
        /// Adds to the running total and moves the progress bar to the share that
        /// LevelDropParamLoader gives for the new total on this level.
        /// </summary>
        public void addScore(int nScore)
        {
            m_nTotalScore += nScore;

            float fPercent = LevelDropParamLoader.getInstance().getCurLevelScorePercent(LevelDataMapUtil.instance.m_nLevelID, m_nTotalScore);
            LevelDataMapUtil.instance.m_GameSceneUI.SetProgress(fPercent);
        }
        /// <summary>
        /// Score for a tile comes from its tag through SodaUtil.getScore.
        /// </summary>
        public void addTileScore(Tile tile)
        {
            string strTag = tile.tag;
            int nScore = SodaUtil.getScore(strTag);
            addScore(nScore);

        }
        /// <summary>
        /// Returns the integer total as a float.
        /// </summary>
        public float getLevelScore()
        {
            return m_nTotalScore;
        }

        /// <summary>
        /// Continue after running out. Moves are raised to 5 only when fewer are left, so 2 becomes
        /// 5 and 7 stays 7. The count is pushed to the UI and the level goes back to
        /// STATUS_RUNNING.
        /// </summary>
        public void add5MovesPlayOn()
        {
            if (LevelDataMapUtil.instance.m_nCurMoves < 5)
            {
                LevelDataMapUtil.instance.m_nCurMoves = 5;
            }

            if (LevelDataMapUtil.instance.m_GameSceneUI != null)
            {
               LevelDataMapUtil.instance.m_GameSceneUI.moveCount = LevelDataMapUtil.instance.m_nCurMoves;
            }

            // Clearing the screen flag lets a later end screen show. Resetting the stable timer
            // makes the next end-of-level check wait for a fresh 0.5 s of stability.
            m_enumGameStatus = enumGameStatus.STATUS_RUNNING;
            m_bShowGameOverUI = false;
            m_bOperateFlag = false;
            m_fStableTime = 0f;
        }

        /// <summary>
        /// Counts the cells of a layer that hold a given target type, across the whole map rather
        /// than the live window. Some types group several tags: COC counts COC1 and COC2, BEAR
        /// counts the six sized bear tags, ICE counts ICE1 and ICE2, COOKIE counts any tag
        /// containing it, and any other type needs an exact tag match. Jam is counted by
        /// SodaJamUtil instead of by tags.
        /// </summary>
        public int getTargetNums(TileLayer layer, string strType)
        {
            if (strType == TargetElemTags.JAM)
            {
                int nCanJamGrids = SodaJamUtil.getLevelCanJamGrids();
                return nCanJamGrids;
            }

            int nGridNums = 0;
            for (int c = 0; c < MapSize.x; c++)
            {
                for (int r = 0; r < MapSize.y; r++)
                {
                    // Row-major key. With MapSize.x of 9, row 3, column 2 is slot 29.
                    int key = (int)(r * MapSize.x + c);
                    Tile tile = layer.Tiles[key];
                    if (tile == null)
                    {
                        continue;
                    }
                    string strTileTag = tile.tag;

                    if (strType == TargetElemTags.COC)
                    {
                        if (strTileTag == TargetElemTags.COC1 || strTileTag == TargetElemTags.COC2)
                        {
                            nGridNums++;
                        }
                    }
                    else if (strType == TargetElemTags.BEAR)
                    {
                        // The six sized bear tags, in both the tall and the wide form of each
                        // size.
                        if (strTileTag == "bear1_2" || strTileTag == "bear2_1" ||
                            strTileTag == "bear2_4" || strTileTag == "bear4_2" ||
                            strTileTag == "bear3_6" || strTileTag == "bear6_3")
                        {
                            nGridNums++;
                        }
                    }
                    else if (strType == TargetElemTags.BEAR)
                    {
                        if (strTileTag == "bear1_2" || strTileTag == "bear2_1"
                            || strTileTag == "bear2_4" || strTileTag == "bear4_2"
                            || strTileTag == "bear3_6" || strTileTag == "bear6_3")
                        {
                            nGridNums++;
                        }
                    }
                    else if (strType == TargetElemTags.ICE)
                    {
                        if (strTileTag == TargetElemTags.ICE1
                            || strTileTag == TargetElemTags.ICE2)
                        {
                            nGridNums++;
                        }
                    }
                    else if (strType == TargetElemTags.COOKIE)
                    {
                        // Substring match, so every cookie strength level counts.
                        if (strTileTag.Contains(TargetElemTags.COOKIE))
                        {
                            nGridNums++;
                        }
                    }
                    else if (strTileTag == strType)
                    {
                        nGridNums++;
                    }
                }
            }
            return nGridNums;
        }

		/// <summary>
		/// Sets global config values when the component wakes, before the level is built.
		/// </summary>
		void Awake()
		{
			Config.ScreenWidthUnit = 9.4f;
			Config.EDITOR_FLAG = false;
		}

		void OnDestroy()
		{
           
		}

        void Start()
        {
        }

        /// <summary>
        /// Honeycomb and bubble state is set up after bears, wheels, conveyors and rainbow
        /// cakes. Guide levels block input through m_bGuidTime.
        /// </summary>
        public void initTileMap()
        {
            // The level number only decides whether guide mode is switched on below.
            int nLevel = RamData.level;
            m_nSubLevelIndex = LevelDataMapUtil.instance.m_nCurMapIndex;

            //初始化静态实例
            SodaUtil.InitTileMapInstance(this);

            
            // SodaUtil is given this map before the setups below, which read layers through
            // SodaUtil.getLayerByName.
            initBears();
            initWheels();

            SodaConveyorUtil.initConveyors(this);
            SodaRainbowCakeUtil.initRainbowCakes(this);
            // Guide mode makes Update return at once and makes onLeftMouseDown ignore presses.
            bool bflag = Util.isNeedGuideInfo(nLevel);
            if (bflag)
            {
                m_bGuidTime = true;
            }

            SodaHoneycombUtil.initHoneycombs();
            SodaBubbleUtil.initBubbles();
        }

        /// <summary>
        /// Static pool of spare GameObjects. Being static, it is shared by every TileMap and lasts
        /// between maps until initEffectGoCache rebuilds it.
        /// </summary>
        public static List<CACHEGAMEOBJECT> m_listGOsCache = new List<CACHEGAMEOBJECT>();


        /// <summary>
        /// Destroys every pooled object, then refills the pool with 10 new inactive GameObjects.
        /// </summary>
        public static void initEffectGoCache()
        {
            int nCounts = m_listGOsCache.Count;
            for (int i = 0; i < nCounts; i++)
            {
                DestroyObject(m_listGOsCache[i].go);
            }
            m_listGOsCache.Clear();

            for (int i = 0; i < 10; i++)
            {
                CACHEGAMEOBJECT cgo = new CACHEGAMEOBJECT();
                cgo.bUsed = false;
                cgo.go = new GameObject();
                cgo.go.SetActive(false);
                m_listGOsCache.Add(cgo);
            }
        }

        /// <summary>
        /// Hands out the first pooled object that is not marked used and not destroyed, activating
        /// it. When every entry is taken, it returns a fresh GameObject that is not added to the
        /// pool.
        /// </summary>
        public static GameObject getCacheEffectGO()
        {
            int nCounts = m_listGOsCache.Count;
            for (int i = 0; i < nCounts; i++)
            {
                CACHEGAMEOBJECT item = m_listGOsCache[i];
                if (item.bUsed)
                {
                    continue;
                }
                if (item.go == null)
                {
                    continue;
                }
                item.bUsed = true;
                item.go.SetActive(true);
                return item.go;
            }

            GameObject go = new GameObject();
            return go;
        }

        /// <summary>
        /// Returns -1 for tags other than the two nut tags.
        /// </summary>
        public int getCurLevelNuts(string strTag)
        {
            if (strTag == TargetElemTags.NUT1)
            {
                return m_nCurLevelNut1;
            }
            else if (strTag == TargetElemTags.NUT2)
            {
                return m_nCurLevelNut2;
            }
            return -1;
        }

        /// <summary>
        /// Counts one more nut of the tag's kind. Other tags change nothing.
        /// </summary>
        public void addCurLevelNuts(string strTag)
        {
            if (strTag == TargetElemTags.NUT1)
            {
                m_nCurLevelNut1++;
            }
            if (strTag == TargetElemTags.NUT2)
            {
                m_nCurLevelNut2++;
            }
        }
        /// <summary>
        /// Counts one nut fewer. removeNuts calls it when a nut leaves the board.
        /// </summary>
        public void reduceCurLevelNuts(string strTag)
        {
            if (strTag == TargetElemTags.NUT1)
            {
                m_nCurLevelNut1--;
            }
            if (strTag == TargetElemTags.NUT2)
            {
                m_nCurLevelNut2--;
            }
        }
        /// <summary>
        /// Hides editor-only layers after loading: meta tiles tagged "meta", and every tile of the
        /// dir, no-init, board-number, ginger-position and nut-info layers. Meta tiles with other
        /// tags stay visible, and on cells whose drop direction is left-right or right-left they
        /// are turned 90 degrees. The meta and dir layers must exist; the other four may be
        /// missing.
        /// </summary>
        public void hideMetaAndDirLayer()
        {
            TileLayer metaLayer = SodaUtil.getLayerByName(TileLayerNames.META);
            TileLayer dirLayer = SodaUtil.getLayerByName(TileLayerNames.DIR);
            TileLayer noInitLayer = SodaUtil.getLayerByName(TileLayerNames.NOINIT);
            TileLayer nutInfoLayer = SodaUtil.getLayerByName(TileLayerNames.NUTINFO);
            TileLayer gingerPosLayer = SodaUtil.getLayerByName(TileLayerNames.GINGERPOS);
            TileLayer boardNumLayer = SodaUtil.getLayerByName(TileLayerNames.BOARDNUM);

            for (int nCol = 0; nCol < MapSize.x; nCol++)
            {
                for (int nRow = 0; nRow < MapSize.y; nRow++)
                {
                    // Row-major key, the same as everywhere else in this class.
                    int key = (int)(MapSize.x * nRow + nCol);
                    Tile metaTile = metaLayer.Tiles[key];
                    if (metaTile != null)
                    {
                        if (metaTile.tag == "meta")
                        {
                            metaTile.gameObject.SetActive(false);
                        }
                        else
                        {
                            // Only the horizontal drop directions rotate the tile. Any other
                            // direction leaves it as placed.
                            enumDropDir dropDir = SodaUtil.getGridDropDir(nRow, nCol);
                            switch (dropDir)
                            {
                                case enumDropDir.DropDir_LR:
                                case enumDropDir.DropDir_RL:
                                    metaTile.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                                    break;

                                default:
                                    break;
                            }
                        }
                    }

                    Tile dirTile = dirLayer.Tiles[key];
                    if (dirTile != null)
                    {
                        dirTile.gameObject.SetActive(false);
                    }

                    if (noInitLayer != null)
                    {
                        Tile noInitTile = noInitLayer.Tiles[key];
                        if (noInitTile != null)
                        {
                            noInitTile.gameObject.SetActive(false);
                        }
                    }

                    if (boardNumLayer != null)
                    {
                        Tile boardNumTile = boardNumLayer.Tiles[key];
                        if (boardNumTile != null)
                        {
                            boardNumTile.gameObject.SetActive(false);
                        }
                    }

                    if (gingerPosLayer != null)
                    {
                        Tile gingerPosTile = gingerPosLayer.Tiles[key];
                        if (gingerPosTile != null)
                        {
                            gingerPosTile.gameObject.SetActive(false);
                        }
                    }

                    //nutInfo
                    if (nutInfoLayer != null)
                    {
                        Tile nutInfoTile = nutInfoLayer.Tiles[key];
                        if (nutInfoTile != null)
                        {
                            nutInfoTile.gameObject.SetActive(false);
                            string strTag = nutInfoTile.tag;
                            // Nut exit cells get a marker effect even though their info tile is
                            // hidden. removeNuts later collects nuts standing on these same cells.
                            if (strTag == "nutOut")
                            {
                                UnityEngine.Vector2 posEffect = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(nCol, nRow));
                                enumParticleEffectType effectType = enumParticleEffectType.EnumPSEffectType_NUTOUT;
                                ParticleEffectObj effectObj = ParticleEffectObj.CreateAndShow(posEffect, effectType);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-argument form: only tiles tagged "meta" count.
        /// </summary>
        private bool isMetaGrid(int nCol, int nRow)
        {
            return isMetaGrid(nCol, nRow, false);
        }
        /// <summary>
        /// With bCellMap true, any tile in the meta layer counts, whatever its tag. The frame
        /// builder uses this form.
        /// </summary>
        private bool isMetaGrid(int nCol, int nRow, bool bCellMap)
        {
            int key = (int)(MapSize.x * nRow +nCol);
            TileLayer metaLayer = SodaUtil.getLayerByName(TileLayerNames.META);
            if (metaLayer != null)
            {
                Tile metaTile = metaLayer.Tiles[key];
                if (metaTile != null)
                {
                    if (bCellMap == true)
                    {
                        return true;
                    }
                    else if (metaTile.tag == "meta")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the frame sprite for one grid corner. Corner (column,row) touches four cells:
        /// left-down (column-1,row-1), right-down (column,row-1), left-up (column-1,row) and
        /// right-up (column,row). Each scores 1 when it lies inside the window bounds and has no
        /// meta tile. The four-bit pattern picks a sprite name; the all-ones and all-zeros patterns
        /// return an empty string, meaning no piece is drawn.
        /// </summary>
        private string getCellName(int column, int row)
        {
            int nRightDown = 0;
            int nLeftDown = 0;
            int nLeftUp = 0;
            int nRightUp = 0;
            // Here the end values act as corner bounds. On a normal board corners run from 0 to
            // MapSize.x, so right-hand cells are tested only while column < MapSize.x and
            // left-hand cells only while column > 0.
            int nStartX = getSubBoardStartX();
            int nStartY = getSubBoardStartY();
            int nEndX = getSubBoardEndX();
            int nEndY = getSubBoardEndY();
            if (column > nStartX && row > nStartY)
            {
                nLeftDown = isMetaGrid(column - 1, row - 1, true) ? 0 : 1;
            }
            if (column < nEndX && row > nStartY)
            {
                nRightDown = isMetaGrid(column, row - 1, true) ? 0 : 1;
            }
            if (column > nStartX && row < nEndY)
            {
                nLeftUp = isMetaGrid(column - 1, row, true) ? 0 : 1;
            }
            if (column < nEndX && row < nEndY)
            {
                nRightUp = isMetaGrid(column, row, true) ? 0 : 1;
            }
            // For example, if cell (2,3) is the only open cell, corner (2,3) sees only right-up
            // and gets back1_4. Corner (3,3) gets back1_3, corner (2,4) back1_1 and corner (3,4)
            // back1_2.
            if (nLeftUp == 0 && nRightUp == 0 && nLeftDown == 0 && nRightDown == 1)
            {
                return "back1_1";
            }
            else if (nLeftUp == 0 && nRightUp == 0 && nLeftDown == 1 && nRightDown == 0)
            {
                return "back1_2";
            }
            else if (nLeftUp == 1 && nRightUp == 0 && nLeftDown == 0 && nRightDown == 0)
            {
                return "back1_3";
            }
            else if (nLeftUp == 0 && nRightUp == 1 && nLeftDown == 0 && nRightDown == 0)
            {
                return "back1_4";
            }
            else if (nLeftUp == 1 && nRightUp == 1 && nLeftDown == 0 && nRightDown == 0)
            {
                return "back2_1";
            }
            else if (nLeftUp == 0 && nRightUp == 0 && nLeftDown == 1 && nRightDown == 1)
            {
                return "back2_3";
            }
            else if (nLeftUp == 0 && nRightUp == 1 && nLeftDown == 0 && nRightDown == 1)
            {
                return "back2_2";
            }
            else if (nLeftUp == 1 && nRightUp == 0 && nLeftDown == 1 && nRightDown == 0)
            {
                return "back2_4";
            }
            else if (nLeftUp == 1 && nRightUp == 0 && nLeftDown == 0 && nRightDown == 1)
            {
                // Open cells on one diagonal only get their own pieces, back2x_2 and back2x_1.
                // Three open cells give the back3 pieces.
                return "back2x_2";
            }
            else if (nLeftUp == 0 && nRightUp == 1 && nLeftDown == 1 && nRightDown == 0)
            {
                return "back2x_1";
            }
            else if (nLeftUp == 0 && nRightUp == 1 && nLeftDown == 1 && nRightDown == 1)
            {
                return "back3_1";
            }
            else if (nLeftUp == 1 && nRightUp == 0 && nLeftDown == 1 && nRightDown == 1)
            {
                return "back3_2";
            }
            else if (nLeftUp == 1 && nRightUp == 1 && nLeftDown == 1 && nRightDown == 0)
            {
                return "back3_3";
            }
            else if (nLeftUp == 1 && nRightUp == 1 && nLeftDown == 0 && nRightDown == 1)
            {
                return "back3_4";
            }
            else if (nLeftUp == 1 && nRightUp == 1 && nLeftDown == 1 && nRightDown == 1)
            {
               
            }
            return string.Empty;
        }
        /// <summary>
        /// Builds the static background for a normal board. It draws one frame sprite per grid
        /// corner from getCellName at sorting order 0, then a checkerboard block at order 10 on
        /// every cell without a meta tile. Big boards return at once and use InitBigBoardCellMap
        /// instead. The sprite dictionary must hold every name getCellName can return plus block1
        /// and block2, because the dictionary indexer throws on a missing key.
        /// </summary>
        public void InitMetaCellMap()
        {
            if (m_bBigBoardFlag == true)
            {
                return;
            }
            TileLayer metaLayer = SodaUtil.getLayerByName(TileLayerNames.META);
            if (metaLayer == null)
            {
                return;
            }

            GameObject cellMapObj = new GameObject();
            cellMapObj.transform.SetParent(this.transform);
            cellMapObj.name = "cellMapObj";

            // Corners run one past the last cell on each axis: a board n cells wide has n+1 corner
            // columns.
            for (int x = 0; x <= MapSize.x; x++)
            {
                for (int y = 0; y <= MapSize.y; y++)
                {
                    string strCellName = getCellName(x, y);
                    if (strCellName == string.Empty)
                    {
                        continue;
                    }

                    Sprite cellSprite = LevelDataMapUtil.instance.m_dictCellMapSprites[strCellName];
                    GameObject cellItem = new GameObject();
                    cellItem.transform.SetParent(cellMapObj.transform);
                    cellItem.name = "cell_" + x.ToString() + "_" + y.ToString();
                    SpriteRenderer sr = cellItem.AddComponent<SpriteRenderer>();
                    sr.sprite = cellSprite;
                    sr.sortingLayerName = "Default";
                    sr.sortingOrder = 0;

                    // The half-cell offset puts the piece on the corner shared by four cells
                    // rather than on a cell centre.
                    UnityEngine.Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(x - 0.5f, y - 0.5f));
                    cellItem.transform.position = new Vector2(pos.x, pos.y);
                    cellItem.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                }
            }

            //block
            string strBlock1 = "block1";
            string strBlock2 = "block2";
            Sprite block1Sprite = LevelDataMapUtil.instance.m_dictCellMapSprites[strBlock1];
            Sprite block2Sprite = LevelDataMapUtil.instance.m_dictCellMapSprites[strBlock2];
            for (int x = 0; x < MapSize.x; x++)
            {
                for (int y = 0; y < MapSize.y; y++)
                {
                    int key = (int)(MapSize.x * y + x);
                    Tile metaTile = metaLayer.Tiles[key];
                    bool bFlag = false;
                    if (metaTile != null)
                    {
                        continue;
                    }
                    GameObject cellItem = new GameObject();
                    cellItem.transform.SetParent(cellMapObj.transform);
                    SpriteRenderer spriteRender = cellItem.AddComponent<SpriteRenderer>();
                    // Checkerboard: a cell whose column plus row is even, such as (0,0) or (1,1),
                    // gets block2; an odd cell, such as (1,0), gets block1.
                    if ((y + x) % 2 == 0)
                    {
                        spriteRender.sprite = block2Sprite;
                        cellItem.name = "block2_" + x.ToString() + "_" + y.ToString();
                    }
                    else
                    {
                        spriteRender.sprite = block1Sprite;
                        cellItem.name = "block1_" + x.ToString() + "_" + y.ToString();
                    }

                    spriteRender.sortingLayerName = "Default";
                    spriteRender.sortingOrder = 10;

                    // Blocks use the level's custom mask material. The corner pieces keep the
                    // default one.
                    spriteRender.material = LevelDataMapUtil.instance.m_customSpriteMaskMaterial;

                    UnityEngine.Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(x, y));
                    cellItem.transform.position = new Vector2(pos.x, pos.y);
                    cellItem.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

                }
            }
        }

        /// <summary>
        /// Filled only by InitBigBoardCellMap and its block coroutine, so HideCellMapInfo can
        /// remove them. The normal-board map from InitMetaCellMap is not recorded.
        /// </summary>
        public List<GameObject> m_listCellGridItems = new List<GameObject>();
        public List<GameObject> m_listCellBlockItems = new List<GameObject>();

        /// <summary>
        /// Destroys the recorded cell-map objects of the windows shown so far. Nothing happens while
        /// the first window is current.
        /// </summary>
        public void HideCellMapInfo()
        {
            if (m_nCurSubBoardIndex > 0)
            {
                int nCounts = m_listCellGridItems.Count;
                for (int i = 0; i < nCounts; i++)
                {
                    GameObject item = m_listCellGridItems[i];
                    Destroy(item);
                }
                nCounts = m_listCellBlockItems.Count;
                for (int i = 0; i < nCounts; i++)
                {
                    GameObject item = m_listCellBlockItems[i];
                    Destroy(item);
                }
            }
        }
 
        /// <summary>
        /// Builds the background for the live big-board window. The window comes from
        /// m_nCurSubBoardIndex through the getSubBoard* helpers, not from the argument. Corner
        /// pieces appear at once and go into m_listCellGridItems. Blocks are started as coroutines
        /// that add themselves to m_listCellBlockItems when they appear. Each call makes a new
        /// parent object.
        /// </summary>
        public void InitBigBoardCellMap(int nCurSubBoardIndex)
        {
            TileLayer metaLayer = SodaUtil.getLayerByName(TileLayerNames.META);
            if (metaLayer == null)
            {
                return;
            }

            GameObject cellMapObj = new GameObject();
            cellMapObj.transform.SetParent(this.transform);
            cellMapObj.name = "cellMapObj";

            int nStartX = getSubBoardStartX();
            int nStartY = getSubBoardStartY();
            int nEndX = getSubBoardEndX();
            int nEndY = getSubBoardEndY();

            // Corner loops include the end value, so a 9-wide window gets 10 corner columns.
            for (int x = nStartX; x <= nEndX; x++)
            {
                for (int y = nStartY; y <= nEndY; y++)
                {
                    string strCellName = getCellName(x, y);
                    if (strCellName == string.Empty)
                    {
                        continue;
                    }

                    Sprite cellSprite = LevelDataMapUtil.instance.m_dictCellMapSprites[strCellName];
                    GameObject cellItem = new GameObject();
                    cellItem.transform.SetParent(cellMapObj.transform);
                    cellItem.name = "cell_" + x.ToString() + "_" + y.ToString();
                    SpriteRenderer sr = cellItem.AddComponent<SpriteRenderer>();
                    sr.sprite = cellSprite;
                    sr.sortingLayerName = "Default";
                    sr.sortingOrder = 0;

                    UnityEngine.Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(x - 0.5f, y - 0.5f));
                    cellItem.transform.position = new Vector2(pos.x, pos.y);
                    cellItem.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    
                    m_listCellGridItems.Add(cellItem);
                }
            }

            //block
            string strBlock1 = "block1";
            string strBlock2 = "block2";
            Sprite block1Sprite = LevelDataMapUtil.instance.m_dictCellMapSprites[strBlock1];
            Sprite block2Sprite = LevelDataMapUtil.instance.m_dictCellMapSprites[strBlock2];
            // Each column's blocks wait 0.05 s longer than the column before, so they appear as a
            // left-to-right sweep. In a 9-column window the last column shows after 0.4 s.
            float fDelayTime = 0.05f;
            int nWaitBase = 0;
            for (int x = nStartX; x < nEndX; x++)
            {
                for (int y = nStartY; y < nEndY; y++)
                {
                    int key = (int)(MapSize.x * y + x);
                    Tile metaTile = metaLayer.Tiles[key];
                    bool bFlag = false;
                    if (metaTile != null)
                    {
                        continue;
                    }
                    StartCoroutine(delayShowCellBlockFun(fDelayTime * nWaitBase, cellMapObj, x, y,
                        block1Sprite, block2Sprite));

                }
                nWaitBase++;
            }
        }

        /// <summary>
        /// Tells whether a cell has nothing a booster can act on. A nut or rainbow-cake element
        /// makes the cell count as empty straight away. Otherwise, any tile in the net,
        /// net-terrain, trans, cookie, ice, chocolate or element layer makes the cell non-empty, so
        /// an empty element slot under ice is still a target. All seven layers must exist.
        /// </summary>
        private bool isGridNoElem(int nkey)
        {
            TileLayer netLayer = SodaUtil.getLayerByName(TileLayerNames.NET);
            TileLayer netTerrainLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);
            TileLayer transLayer = SodaUtil.getLayerByName(TileLayerNames.TRANS);
            TileLayer cookieLayer = SodaUtil.getLayerByName(TileLayerNames.COOKIE);
            TileLayer iceLayer = SodaUtil.getLayerByName(TileLayerNames.ICE);
            TileLayer cocLayer = SodaUtil.getLayerByName(TileLayerNames.COC);
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);

            Tile elemTile = elemLayer.Tiles[nkey];
            if (elemTile != null)
            {
                if (elemTile.m_strTag.Contains("nut"))
                {
                    return true;
                }
                if (elemTile.m_strTag.Contains(MapBlockItemTag.RAINBOWCAKE))
                {
                    return true;
                }
            }
            if (netLayer.Tiles[nkey] != null)
            {
                return false;
            }
            if (netTerrainLayer.Tiles[nkey] != null)
            {
                return false;
            }
            if (transLayer.Tiles[nkey] != null)
            {
                return false;
            }
            if (cookieLayer.Tiles[nkey] != null)
            {
                return false;
            }
            if (iceLayer.Tiles[nkey] != null)
            {
                return false;
            }
            if (cocLayer.Tiles[nkey] != null)
            {
                return false;
            }
            if (elemLayer.Tiles[nkey] != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs the world position under the pointer. Update calls it on a middle-button press
        /// while input is allowed.
        /// </summary>
        public void onMiddleMouseDown()
        {
            UnityEngine.Vector3 mousePosSrc = Input.mousePosition;
            UnityEngine.Vector3 mousePosDes = Camera.main.ScreenToWorldPoint(mousePosSrc);
            float fx = mousePosDes.x;
            float fy = mousePosDes.y;
            float fz = mousePosDes.z;
            CookieLog.Log(fx + "   ,   " + fy);
            
        }
        /// <summary>
        /// Tweens the tile in slot 0 to the position of slot 6 over 3 s, keeping it unsettled until
        /// the tween ends, while a coroutine destroys it after 1.5 s. Slots 0, 1 and 6 must hold
        /// tiles.
        /// </summary>
        private void testMiddleMouse()
        {
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            Tile elem0 = elemLayer.Tiles[0];
            elem0.m_bStableFlag = false;
            Tile elem1 = elemLayer.Tiles[1];

            Tile elem6 = elemLayer.Tiles[6];
            UnityEngine.Vector3 pos1 = elem6.gameObject.transform.position;
            LTDescr ltDescr = LeanTween.move(elem0.gameObject, pos1, 3.0f);
            ltDescr.setOnComplete(() =>
            {
                elem0.m_bStableFlag = true;
            });
            StartCoroutine(testMiddleMouseFun());
        }
        /// <summary>
        /// After 1.5 s, destroys the slot-0 tile's object.
        /// </summary>
        IEnumerator testMiddleMouseFun()
        {
            float ftime = 1.5f;
            yield return new WaitForSeconds(ftime);

            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            Tile elem0 = elemLayer.Tiles[0];
            Tile elem1 = elemLayer.Tiles[1];

            UnityEngine.Vector3 pos1 = elem1.gameObject.transform.position;
            Destroy(elem0.gameObject);
        }

		/// <summary>
		/// Handles a press. With a booster armed (a non-empty item key), a press on a cell without
		/// a meta tile either cancels the booster, when isGridNoElem finds nothing there, or places
		/// the selection effect; the booster is used later, on release. Otherwise the pressed
		/// element becomes the swap source, as long as it is not a rainbow cake and has no net, net
		/// terrain or trans on it. Presses are refused while unstable, in a guide, not running, or
		/// with no moves left.
		/// </summary>
		public void onLeftMouseDown()
		{
            if (m_bGridStableFlag == false || m_bGuidTime == true)
            {
                return;
            }
            if (m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
            {
                return;
            }
            if (LevelDataMapUtil.instance.m_nCurMoves <= 0)
            {
                return;
            }


			UnityEngine.Vector3 mousePosSrc = Input.mousePosition;
			UnityEngine.Vector3 mousePosDes = Camera.main.ScreenToWorldPoint(mousePosSrc);

			if (SodaUtil.IsInTileMap(mousePosDes))
			{
				// World point to grid cell, clamped so a press on the edge still maps to a valid
				// cell.
				UnityEngine.Vector2 pos = SodaUtil.TransformPositionToGridIndex(mousePosDes);
				pos = SodaUtil.ClampGridIndex(pos);
                m_nSrcRow = (int)pos.y;
                m_nSrcCol = (int)pos.x;

                string strGameItemKey = LevelDataMapUtil.instance.m_GameSceneUI.getCurGameItemKey();
                TileLayer metaLayer = SodaUtil.getLayerByName(TileLayerNames.META);
                TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
                int key = (int)(MapSize.x * m_nSrcRow + m_nSrcCol);
                if (metaLayer.Tiles[key] == null && strGameItemKey != string.Empty)
                {
                    if (isGridNoElem(key))
                    {
                        if (strGameItemKey != string.Empty)
                        {
                            LevelDataMapUtil.instance.m_GameSceneUI.CancelUseGameItem();
                        }
                        return;
                    }

                    m_nCurGameItemSelRow = m_nSrcRow;
                    m_nCurGameItemSelCol = m_nSrcCol;
                    UnityEngine.Vector3 posEffect = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(m_nSrcCol, m_nSrcRow));
                    m_GameItemSelEffect = SodaUtil.useGameItemSelEffect(posEffect, strGameItemKey);
                    m_bShowGameItemSelEffect = true;
                    return;
                }
                else if (metaLayer.Tiles[key] != null)
                {
                    // A press on a meta cell drops any armed booster, then still goes on to the
                    // swap checks below.
                    if (m_bShowGameItemSelEffect)
                    {
                        m_bShowGameItemSelEffect = false;
                        m_GameItemSelEffect.removeEffect();
                    }
                    if (strGameItemKey != string.Empty)
                    {
                        LevelDataMapUtil.instance.m_GameSceneUI.CancelUseGameItem();
                    }
                }

                UnityEngine.Vector2 posGrid = SodaUtil.GetGridIndexPosInWorldSpace(pos);
                int nkey = (int)(MapSize.x * pos.y + pos.x);
                TileLayer layer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
                if (layer == null)
                {
                    return;
                }
                if (nkey < 0 || nkey > layer.Tiles.Length)
                {
                    return;
                }
                Tile srcElemTile = elemLayer.Tiles[nkey];
                if (srcElemTile == null)
                {
                    return;
                }
                if (srcElemTile.m_strTag == MapBlockItemTag.RAINBOWCAKE)
                {
                    return;
                }

                TileLayer netLayer = SodaUtil.getLayerByName(TileLayerNames.NET);
                if (netLayer != null)
                {
                    Tile srcTileNet = netLayer.Tiles[nkey];
                    if (srcTileNet != null)
                    {
                        return;
                    }
                }
                TileLayer netTerrainLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);
                if (netTerrainLayer != null)
                {
                    Tile srcTileNetTerrain = netTerrainLayer.Tiles[nkey];
                    if (srcTileNetTerrain != null)
                    {
                        return;
                    }
                }

                TileLayer transLayer = SodaUtil.getLayerByName(TileLayerNames.TRANS);
                if (transLayer != null)
                {
                    Tile srcTileTrans = transLayer.Tiles[nkey];
                    if (srcTileTrans != null)
                    {
                        return;
                    }
                }

                // The source is set only after every check passes. onLeftMouseDownMove does
                // nothing without it.
                m_srcTile = layer.Tiles[nkey];

				m_posStart = mousePosDes;
                if (m_srcTile != null)
                {
                    // A new press stops any hint animation. The picked tile grows to 1.15 as
                    // feedback, and its size is reset on swap or release.
                    HideTipInfo();
                    LeanTween.scale(m_srcTile.gameObject, new UnityEngine.Vector3(1.15f, 1.15f, 1.0f), 0.1f);
                }
            }
		}

		/// <summary>
		/// Runs every frame the left button is held, including the press frame. First it keeps the
		/// booster selection effect following the pointer across cells that have something to hit,
		/// and cancels the booster when the pointer reaches an empty cell or leaves the board.
		/// Then, if a swap source is held and the pointer is 0.2 to 2 world units from the press
		/// point, it picks the neighbour in the main drag direction and tries the swap.
		/// </summary>
		public void onLeftMouseDownMove()
		{
            if (m_bGridStableFlag == false)
            {
                return;
            }
            if (m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
            {
                return;
            }

            UnityEngine.Vector3 mousePosSrc = Input.mousePosition;
            UnityEngine.Vector3 mousePosDes = Camera.main.ScreenToWorldPoint(mousePosSrc);

            UnityEngine.Vector2 pos = SodaUtil.TransformPositionToGridIndex(mousePosDes);
            pos = SodaUtil.ClampGridIndex(pos);
            int nrow = (int)pos.y;
            int ncol = (int)pos.x;

            // The armed item key is read every frame, so a booster cancelled from the UI stops the
            // effect following at once.
            string strGameItemKey = LevelDataMapUtil.instance.m_GameSceneUI.getCurGameItemKey();
            TileLayer metaLayer = SodaUtil.getLayerByName(TileLayerNames.META);
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            int key = (int)(MapSize.x * nrow + ncol);
            if (SodaUtil.IsInTileMap(mousePosDes))
            {
                bool bNoElem = isGridNoElem(key);
                // The effect moves only when the pointer enters a new cell, with a 0.05 s tween.
                if (bNoElem == false && strGameItemKey != string.Empty && m_bShowGameItemSelEffect == true)
                {
                    if (m_nCurGameItemSelRow != nrow || m_nCurGameItemSelCol != ncol)
                    {
                        GameObject goEffect = m_GameItemSelEffect.getEffectGO();
                        UnityEngine.Vector2 posDest = SodaUtil.GetGridIndexPosInWorldSpace(
                            new UnityEngine.Vector2(ncol, nrow));

                        m_nCurGameItemSelRow = nrow;
                        m_nCurGameItemSelCol = ncol;
                        if (goEffect != null)
                        {
                            LeanTween.move(goEffect, posDest, 0.05f);
                        }
                    }
                    return;
                }
                else if (bNoElem == true && strGameItemKey != string.Empty && m_bShowGameItemSelEffect == true)
                {
                    m_bShowGameItemSelEffect = false;
                    m_GameItemSelEffect.removeEffect();
                    LevelDataMapUtil.instance.m_GameSceneUI.CancelUseGameItem();
                }
            }
            else
            {
                if (m_bShowGameItemSelEffect == true)
                {
                    m_bShowGameItemSelEffect = false;
                    m_GameItemSelEffect.removeEffect();
                    LevelDataMapUtil.instance.m_GameSceneUI.CancelUseGameItem();
                }
            }
            



            //判定鼠标是否是start position
            float fdis = UnityEngine.Vector3.Distance(mousePosDes, m_posStart);
            // Under 0.2 units, a wobble is ignored; past 2 units, no swap is tried. On the press
            // frame the distance is 0, so no swap starts then.
            if (this.m_srcTile == null || fdis < 0.2f || fdis > 2f)
            {
                return;
            }

            int nDesRow = m_nSrcRow;
            int nDesCol = m_nSrcCol;
            UnityEngine.Vector3 dragDelta = mousePosDes - m_posStart;
            // The larger axis wins, and a tie goes vertical. For example, a drag of (0.3, 0.1)
            // targets column + 1, and (0.1, -0.4) targets row - 1, because rows grow with world y.
            if (Mathf.Abs(dragDelta.x) > Mathf.Abs(dragDelta.y))
            {
                if (dragDelta.x > 0)
                {
                    nDesCol++;
                }
                else
                {
                    nDesCol--;
                }
            }
            else
            {
                if (dragDelta.y > 0)
                {
                    nDesRow++;
                }
                else
                {
                    nDesRow--;
                }
            }

            // The neighbour must stay on the board, or inside the live 9x9 window on a big board
            // (start inclusive, start + 9 exclusive).
            int nStartX = 0;
            int nStartY = 0;
            int nEndX = (int)MapSize.x;
            int nEndY = (int)MapSize.y;
            if (m_bBigBoardFlag == true)
            {
                subBoardInfo subInfo = m_listSubBoardInfos[m_nCurSubBoardIndex];
                nStartX = subInfo.m_nStartx;
                nStartY = subInfo.m_nStarty;
                nEndX = nStartX + 9;
                nEndY = nStartY + 9;
            }
            //在边界内
            if ((nDesRow >= nStartY) && (nDesRow < nEndY) && nDesCol >= nStartX && nDesCol < nEndX)
            {
                int nkey = (int)(MapSize.x * nDesRow + nDesCol);
                TileLayer layer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
                if (layer == null)
                {
                    return;
                }
                if (nkey < 0 || nkey > layer.Tiles.Length)
                {
                    return;
                }
                Tile tileElem = layer.Tiles[nkey];
                if (tileElem == null)
                {
                    return;
                }
                if (tileElem.m_strTag == MapBlockItemTag.RAINBOWCAKE)
                {
                    return;
                }

                TileLayer netLayer = SodaUtil.getLayerByName(TileLayerNames.NET);
                if (netLayer != null)
                {
                    Tile tileNet = netLayer.Tiles[nkey];
                    if (tileNet != null)
                    {
                        return;
                    }
                }
                TileLayer netTerrainLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);
                if (netTerrainLayer != null)
                {
                    Tile tileNetTerrain = netTerrainLayer.Tiles[nkey];
                    if (tileNetTerrain != null)
                    {
                        return;
                    }
                }

                TileLayer transLayer = SodaUtil.getLayerByName(TileLayerNames.TRANS);
                if (transLayer != null)
                {
                    Tile tileTrans = transLayer.Tiles[nkey];
                    if (tileTrans != null)
                    {
                        return;
                    }
                }

                // The destination passes the same checks as the source: it must hold an element
                // that is not a rainbow cake, with no net, net terrain or trans on top.
                this.m_desTile = layer.Tiles[nkey];

				LeanTween.scale(m_srcTile.gameObject, new UnityEngine.Vector3(1f, 1f, 1f), 0.2f);
                // swapOperate clears both tile fields whatever happens, so holding the button
                // after a swap does nothing until the next press.
                swapOperate();
            }
        }

        /// <summary>
        /// Runs a player swap between m_srcTile and m_desTile. The tiles must be orthogonal
        /// neighbours by their stored row and column. A valid swap resets the turn counters, spends
        /// one move and sets m_bOperateFlag, so Update runs the end-of-turn step once the board
        /// settles. A rejected swap only plays a sound and costs nothing.
        /// </summary>
        private void swapOperate()
        {
            if (this.m_srcTile == null || this.m_desTile == null)
            {
                return;
            }

            int nsrcRow = m_srcTile.m_nRow;
            int nsrcCol = m_srcTile.m_nCol;
            int ndesRow = m_desTile.m_nRow;
            int ndesCol = m_desTile.m_nCol;
            // Manhattan distance of 1: (4,2) and (4,3) pass, but the diagonal (4,2) and (5,3)
            // gives 2 and is refused.
            int nGridDistance = Mathf.Abs(nsrcRow - ndesRow) + Mathf.Abs(nsrcCol - ndesCol);
            if (nGridDistance != 1)
            {
                return;
            }

            // The praise counter and the chocolate flags start fresh for this turn; removals
            // during the turn set the flags again.
            this.m_nAutoMatchNum = 0;
            // Marking the grid unstable blocks further input until the next Update scan finds
            // every tile settled.
            this.m_bGridStableFlag = false;

            this.m_bDelWhiteCocFlag = false;
            this.m_bDelBlackCocFlag = false;

            bool bSwapMatched = swapOperate(ref m_srcTile, ref m_desTile);
            if(bSwapMatched)
            {
                AudioManager.instance.PlaySwapSound();
				// Turns on the position check and marks that a turn is in progress for the
				// end-of-turn step.
				m_bEnableCheckPosError = true;
				m_bOperateFlag = true;

				SodaUtil.resetGingermanFlag();

                // The move is spent only on a swap that counts, and the UI counter is updated
                // right away.
                LevelDataMapUtil.instance.m_nCurMoves--;
                if (LevelDataMapUtil.instance.m_GameSceneUI != null)
                {
                    LevelDataMapUtil.instance.m_GameSceneUI.moveCount = LevelDataMapUtil.instance.m_nCurMoves;
                }
            }
            else
            {
                AudioManager.instance.PlaySwapWrongSound();
            }
			m_srcTile = null;
			m_desTile = null;
        }

		/// <summary>
		/// Handles release. It shrinks the swap source back and drops it, then cancels or applies
		/// any armed booster. The booster is cancelled when the game is not running, the release is
		/// off the board, or the release cell has a meta tile. Otherwise it is applied at the last
		/// selected cell; the release cell is only used for the meta check.
		/// </summary>
		public void onLeftMouseUp()
		{
            if (m_srcTile != null)
            {
                LeanTween.scale(m_srcTile.gameObject, new UnityEngine.Vector3(1f, 1f, 1f), 0.2f);
                m_srcTile = null;
            }

            if (m_bGridStableFlag == false)
            {
                return;
            }
            if (m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
            {
                if (m_bShowGameItemSelEffect == true)
                {
                    m_bShowGameItemSelEffect = false;
                    m_GameItemSelEffect.removeEffect();
                }
                LevelDataMapUtil.instance.m_GameSceneUI.CancelUseGameItem();
                return;
            }



			if (m_srcTile != null)
			{
                LeanTween.scale(m_srcTile.gameObject, new UnityEngine.Vector3(1f, 1f, 1f), 0.15f);
			}


            UnityEngine.Vector3 mousePosSrc = Input.mousePosition;
            UnityEngine.Vector3 mousePosDes = Camera.main.ScreenToWorldPoint(mousePosSrc);
            if (!SodaUtil.IsInTileMap(mousePosDes))
            {
                if (m_bShowGameItemSelEffect == true)
                {
                    m_bShowGameItemSelEffect = false;
                    m_GameItemSelEffect.removeEffect();
                    LevelDataMapUtil.instance.m_GameSceneUI.CancelUseGameItem();
                }
                return;
            }
            TileLayer metaLayer = SodaUtil.getLayerByName(TileLayerNames.META);
            UnityEngine.Vector2 pos = SodaUtil.TransformPositionToGridIndex(mousePosDes);
            pos = SodaUtil.ClampGridIndex(pos);
            int row = (int)pos.y;
            int col = (int)pos.x;
            int key = (int)(MapSize.x * row + col);
            if (metaLayer.Tiles[key] != null)
            {
                if (m_bShowGameItemSelEffect == true)
                {
                    m_bShowGameItemSelEffect = false;
                    m_GameItemSelEffect.removeEffect();
                }
                LevelDataMapUtil.instance.m_GameSceneUI.CancelUseGameItem();
                return;
            }

            string strGameItemKey = LevelDataMapUtil.instance.m_GameSceneUI.getCurGameItemKey();
            // This needs both a non-empty item key and a visible selection effect. A press that
            // cancelled the booster leaves the effect hidden, so nothing is used.
            if (strGameItemKey != string.Empty && m_bShowGameItemSelEffect == true)
            {
                useGlobalItem(strGameItemKey, m_nCurGameItemSelRow, m_nCurGameItemSelCol);
                LevelDataMapUtil.instance.m_GameSceneUI.useGameItem();
            }
		}

        /// <summary>
        /// Starts the selected booster: plays a sound, resets the praise counter and stable timer,
        /// runs the effect's use animation, then queues the item's work 0.5 s later. Only the first
        /// two keys in Config.GAMEITEM_KEY queue work; any other key only plays the effect.
        /// </summary>
        private void useGlobalItem(string strItemKey, int row, int col)
        {
            AudioManager.instance.PlayUseBoostSound();
            this.m_nAutoMatchNum = 0;
            m_fStableTime = 0f;
            m_GameItemSelEffect.useBoosterItemEffect();
            if (strItemKey == Config.GAMEITEM_KEY[0])
            {
                delayDealGameItem(strItemKey, row, col, 0.5f);
            }
            else if (strItemKey == Config.GAMEITEM_KEY[1])
            {
                delayDealGameItem(strItemKey, row, col, 0.5f);
            }
            else
            {
            }
        }

        void delayDealGameItem(string strItemKey, int row, int col, float ftime)
        {
            StartCoroutine(delayDealGameItemFun(strItemKey, row, col, ftime));
        }
        /// <summary>
        /// The first item key hits the single target cell. The second clears the target's row and
        /// column, with each arm stopping at a pretzel cell, which is itself hit. Elements hit get
        /// removal type 3.
        /// </summary>
        public IEnumerator delayDealGameItemFun(string strItemKey, int row, int col, float ftime)
        {
            yield return new WaitForSeconds(ftime);


            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            int nkey = (int)(MapSize.x * row + col);

            if (strItemKey == Config.GAMEITEM_KEY[0])
            {
               
                Tile elem = elemLayer.Tiles[nkey];
                if (elem != null)
                {
					// A fish prop on a jam cell gets m_bJamBeeFlag before it is hit.
					bool bJamFlag = SodaJamUtil.isJamGrid(nkey);
					if(elem.m_enumPropType == enumPROPTYPE.PropType_FISH && bJamFlag)
                    {
						elem.m_bJamBeeFlag = true;
					}
					elem.m_nRemoveType = 3;
                }
                useBoosterPropToElem(nkey);
            }
            else if (strItemKey == Config.GAMEITEM_KEY[1])
            {
                SodaJamUtil.checkJamGridProp4Vand4H(nkey);
                AudioManager.instance.PlayCrossLineBlastSound();
                int nStartX = getSubBoardStartX();
                int nStartY = getSubBoardStartY();
                int nEndX = getSubBoardEndX();
                int nEndY = getSubBoardEndY();

				// The first pass only learns whether any cell of the cross, up to the pretzel
				// stops, is a jam cell. The second pass then flags every fish it hits, so one jam
				// cell anywhere in the cross affects every fish in it. The first vertical arm
				// starts at the target row, so the target cell is covered once; the horizontal
				// arms skip it. For example, with the target at row 4, column 2 and a pretzel at
				// row 6, the arm through higher rows checks rows 5 and 6 and stops.
				bool bJamFlag = false;
                //top
                for (int nrow = row; nrow >= nStartY; nrow--)
                {
                    int key = (int)(MapSize.x * nrow + col);
					bJamFlag |= SodaJamUtil.isJamGrid(key);
                    bool bPretzelFlag = SodaPretzelUtil.isPretzelKey(key);
                    if (bPretzelFlag)
                    {
                        break;
                    }
                }
                //bottom
                for (int nrow = row + 1; nrow < nEndY; nrow++)
                {
                    int key = (int)(MapSize.x * nrow + col);
					bJamFlag |= SodaJamUtil.isJamGrid(key);
                    bool bPretzelFlag = SodaPretzelUtil.isPretzelKey(key);
                    if (bPretzelFlag)
                    {
                        break;
                    }
                }
                //left
                for (int ncol = col; ncol >= nStartX; ncol--)
                {
                    if (ncol == col)
                    {
                        continue;
                    }
                    int key = (int)(MapSize.x * row + ncol);
					bJamFlag |= SodaJamUtil.isJamGrid(key);
                    bool bPretzelFlag = SodaPretzelUtil.isPretzelKey(key);
                    if (bPretzelFlag)
                    {
                        break;
                    }
                }
                //right
                for (int ncol = col + 1; ncol < nEndX; ncol++)
                {
                    if (ncol == col)
                    {
                        continue;
                    }
                    int key = (int)(MapSize.x * row + ncol);
					bJamFlag |= SodaJamUtil.isJamGrid(key);
                    bool bPretzelFlag = SodaPretzelUtil.isPretzelKey(key);
                    if (bPretzelFlag)
                    {
                        break;
                    }
                }

                // The cross effect plays once, centred on the target, before any cell is hit.
                UnityEngine.Vector2 posEffect = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(col, row));
                SodaUtil.useEffect(posEffect, enumParticleEffectType.EnumPSEffectType_EFFECT4HV);

                //top
                for (int nrow = row; nrow >= nStartY; nrow--)
                {
                    int key = (int)(MapSize.x * nrow + col);
                    bool bPretzelFlag = SodaPretzelUtil.isPretzelKey(key);
                    Tile elem = elemLayer.Tiles[key];
                    if (elem != null)
                    {
                        // 2T props on the arm are left in place.
                        if (elem.m_enumPropType == enumPROPTYPE.PropType_2T)
                        {
                            continue;
                        }

                        elem.m_nRemoveType = 3;
						if(bJamFlag && elem.m_enumPropType == enumPROPTYPE.PropType_FISH)
                        {
							elem.m_bJamBeeFlag = true;
						}
                    }
                    // The booster hit runs even when the cell has no element.
                    useBoosterPropToElem(key);
                    if (bPretzelFlag)
                    {
                        break;
                    }
                }
                //bottom
                for (int nrow = row + 1; nrow < nEndY; nrow++)
                {
                    int key = (int)(MapSize.x * nrow + col);
                    bool bPretzelFlag = SodaPretzelUtil.isPretzelKey(key);
                    Tile elem = elemLayer.Tiles[key];
                    if (elem != null)
                    {
                        if (elem.m_enumPropType == enumPROPTYPE.PropType_2T)
                        {
                            continue;
                        }

                        elem.m_nRemoveType = 3;
						if(bJamFlag && elem.m_enumPropType == enumPROPTYPE.PropType_FISH)
                        {
							elem.m_bJamBeeFlag = true;
						}
                    }
                    useBoosterPropToElem(key);
                    if (bPretzelFlag)
                    {
                        break;
                    }
                }
                //left
                for (int ncol = col - 1; ncol >= nStartX; ncol--)
                {
                    int key = (int)(MapSize.x * row + ncol);
                    bool bPretzelFlag = SodaPretzelUtil.isPretzelKey(key);
                    Tile elem = elemLayer.Tiles[key];
                    if (elem != null)
                    {
                        if (elem.m_enumPropType == enumPROPTYPE.PropType_2T)
                        {
                            continue;
                        }
                        elem.m_nRemoveType = 3;
						if(bJamFlag && elem.m_enumPropType == enumPROPTYPE.PropType_FISH)
                        {
							elem.m_bJamBeeFlag = true;
						}
                    }
                    useBoosterPropToElem(key);
                    if (bPretzelFlag)
                    {
                        break;
                    }
                }
                //right
                for (int ncol = col + 1; ncol < nEndX; ncol++)
                {
                    int key = (int)(MapSize.x * row + ncol);
                    bool bPretzelFlag = SodaPretzelUtil.isPretzelKey(key);
                    Tile elem = elemLayer.Tiles[key];
                    if (elem != null)
                    {
                        if (elem.m_enumPropType == enumPROPTYPE.PropType_2T)
                        {
                            continue;
                        }
                        elem.m_nRemoveType = 3;
						if(bJamFlag && elem.m_enumPropType == enumPROPTYPE.PropType_FISH)
                        {
							elem.m_bJamBeeFlag = true;
						}
                    }
                    useBoosterPropToElem(key);
                    if (bPretzelFlag)
                    {
                        break;
                    }
                }

            }
        }
        /// <summary>
        /// Only the key matters. The removal work is done by SodaUtil.useRemovePropInKey.
        /// </summary>
        private void useBoosterPropToElem(int nkey)
        {
            TileLayer layer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            Tile tileElem = layer.Tiles[nkey];
            SodaUtil.useRemovePropInKey(nkey, false);
        }
        /// <summary>
        /// LeanTween completion for a chain tile that has slid into the merge point. It marks the
        /// tile settled and due for removal, without the delete effect.
        /// </summary>
        public void setMovePropElemComplete(object obj)
        {
            GameObject go = obj as GameObject;
            if (go == null)
            {
                return;
            }
            Tile tile = go.GetComponent(typeof(Tile)) as Tile;
            if (tile == null)
            {
                return;
            }
            tile.m_bPlayDelElemEffect = false;
            tile.m_bMovePropElemComplete = true;
            tile.m_bStableFlag = true;
            SodaUtil.markTileNeedRemove(ref tile);
        }

        /// <summary>
        /// Merges a matched chain into its reward prop. The tile at nPropIndex stays as the reward
        /// carrier. Other plain tiles slide to it in 0.25 s and are removed when they arrive. Tiles
        /// under net or net terrain, and tiles that are props themselves, are removed where they
        /// stand, with the shrink turned on.
        /// </summary>
        public void delayDealRemovePropElemComb(bool bAutoMatch, float fScaleTime, List<Tile> chain, int nPropIndex)
        {
            TileLayer netLayer = SodaUtil.getLayerByName(TileLayerNames.NET);
            TileLayer netTerrainLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);

            Tile tileTarget = chain[nPropIndex];
            // With no carrier tile, every chain tile is removed at once and no prop is made.
            if (tileTarget == null)
            {
                CookieLog.Log("tileTarget = chain[0] ===== null");
                int nCount = chain.Count;
                for (int i = 0; i < nCount; i++)
                {
                    Tile chainItem = chain[i];
                    if (chainItem == null)
                    {
                        CookieLog.Log("-----if(chainItem == null)------");
                        continue;
                    }
                    chainItem.m_bPlayDelElemEffect = false;
                    chainItem.m_bMovePropElemComplete = true;
                    chainItem.m_bStableFlag = true;
                    SodaUtil.markTileNeedRemove(ref chainItem);
                }
                return;
            }
            tileTarget.m_bMovePropElemComplete = true;

            UnityEngine.Vector3 targetPos = tileTarget.transform.position;

			// For a player swap the carrier may still be moving, so the slide aims at its cell
			// centre instead of its current position.
			if(!bAutoMatch)
			{
	            int trow = tileTarget.m_nRow;
				int tcol = tileTarget.m_nCol;
				UnityEngine.Vector2 posCell = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(tcol, trow));
				targetPos = new UnityEngine.Vector3(posCell.x, posCell.y, 0f);
			}

            float ftime = 0.25f;
            if (bAutoMatch)
            {
                ftime = 0.25f;
            }

            int nChainNum = chain.Count;
            for (int i = 0; i < nChainNum; i++)
            {
                if (i == nPropIndex)
                {
                    continue;
                }
                Tile chainItem = chain[i];
                if (chainItem == null)
                {
                    CookieLog.Log("-----if(chainItem == null)------ ??");
                    continue;
                }

                int row = chainItem.m_nRow;
                int col = chainItem.m_nCol;
                int key = (int)(MapSize.x * row + col);
                Tile netTile = netLayer.Tiles[key];
                Tile netTerrainTile = netTerrainLayer.Tiles[key];
                
                if (netTile != null || netTerrainTile != null || chainItem.m_enumPropType != enumPROPTYPE.PropType_NULL)
                {
                    chainItem.m_bEnableDelScale = true;
                    chainItem.m_bMovePropElemComplete = true;
                    chainItem.m_bStableFlag = true;
                    SodaUtil.markTileNeedRemove(ref chainItem);
                }
                else
                {
                    LTDescr ltDescr = LeanTween.move(chainItem.gameObject, targetPos, ftime);
                    ltDescr.setOnComplete(setMovePropElemComplete).setOnCompleteParam(chainItem.gameObject);
                }

            }
            // The carrier is marked last, with no effect and no shrink. When it is removed,
            // delTileNow puts the reward prop from its reward type in its place.
            Tile tile = chain[nPropIndex];
            tile.m_bPlayDelElemEffect = false;
            tile.m_bEnableDelScale = false;
            tile.m_bStableFlag = true;
            tile.m_bMovePropElemComplete = true;
            SodaUtil.markTileNeedRemove(ref tile);
        }

        /// <summary>
        /// Plays the prop-creation sound and a 1 s flash under each chain tile before the merge.
        /// For a player swap, the first tile's flash is placed at its cell centre, which matches
        /// where the merge aims.
        /// </summary>
        public void dealRewardPropElemComb(bool bAutoMatch, float fScaleTime, ref List<Tile> chain, int nPropIndex)
		{
			AudioManager.instance.PlayCreateSpecialItemSound();
            int nChainNum = chain.Count;
            for (int i = 0; i < nChainNum; i++)
            {
                if (chain[i] == null)
                {
                    continue;
                }
                ParticleEffectObj peffect = null;
                if (bAutoMatch == false && i == 0)
                {
                    int row = chain[0].m_nRow;
                    int col = chain[0].m_nCol;
                    UnityEngine.Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(col, row));
                    peffect = ParticleEffectObj.CreateAndShow(pos, enumParticleEffectType.EnumPSEffectType_FLASHBG);
                }
                else
                {
                    peffect = ParticleEffectObj.CreateAndShow(chain[i], enumParticleEffectType.EnumPSEffectType_FLASHBG);
                }
                peffect.delayRemoveEffect(1f);
            }
            delayDealRemovePropElemComb(bAutoMatch, fScaleTime, chain, nPropIndex);
        }

        /// <summary>
        /// Entry point for the swap and match checks. Jam and fish checks run on the chain, every
        /// tile is marked unsettled with removal type 31, jam growth and rainbow-cake hits are
        /// applied, and the merge starts. Resetting m_fStableTime holds back the timed steps in
        /// Update until the merge settles.
        /// </summary>
        public void rewardPropElems(ref List<Tile> chain, bool bAutoMatch, int nPropIndex)
        {
			SodaJamUtil.checkJamFish(ref chain);
            m_fStableTime = 0f;
            int nChainNum = chain.Count;
            for (int i = 0; i < nChainNum; i++)
            {
                // m_bMovePropElemComplete false keeps Update from running removal and drops until
                // each tile's slide callback sets it again.
                chain[i].m_bStableFlag = false;
                chain[i].m_bMovePropElemComplete = false;
                chain[i].m_nRemoveType = 31;
            }

			SodaJamUtil.checkGrowJam(ref chain);

            SodaRainbowCakeUtil.checkRainbowCake(ref chain);
            float fScaleTime = 0f;
            if (bAutoMatch)
            {
                fScaleTime = 0f;
            }
            dealRewardPropElemComb(bAutoMatch, fScaleTime, ref chain, nPropIndex);
        }

        /// <summary>
        /// Destroys the tile's object after ftime seconds without touching any layer.
        /// playCollectTargetEffect uses it for its flying sprite copies.
        /// </summary>
        public void delayDetroyElem(Tile tile, float ftime)
        {
            StartCoroutine(delayDetroyElemFun(tile, ftime));
        }
        IEnumerator delayDetroyElemFun(Tile tile, float ftime)
        {
            yield return new WaitForSeconds(ftime);
            DestroyObject(tile.gameObject);
        }

        /// <summary>
        /// Marks the move as done now, then marks the tile for removal after ftime.
        /// </summary>
        public void delayRemoveElem(Tile tile, float ftime)
        {
            tile.m_bMovePropElemComplete = true;
            StartCoroutine(delayRemoveElemFun(tile, ftime));
        }
        IEnumerator delayRemoveElemFun(Tile tile, float ftime)
        {
            yield return new WaitForSeconds(ftime);
            SodaUtil.markTileNeedRemove(ref tile);
        }
        /// <summary>
        /// With bImmediately set, the tile goes through removeTile right after the wait, skipping
        /// the Update pass; otherwise it is only marked. A tile destroyed during the wait is
        /// ignored, because Unity's == null is true for destroyed objects.
        /// </summary>
        public void delayRemoveElem(Tile tile, float ftime, bool bImmediately)
        {
            StartCoroutine(delayRemoveElemFun(tile, ftime, bImmediately));
        }
        IEnumerator delayRemoveElemFun(Tile tile, float ftime, bool bImmediately)
        {
            yield return new WaitForSeconds(ftime);
            if (tile == null)
            {
                yield break;
            }
            tile.m_bMovePropElemComplete = true;
            if (bImmediately == true)
            {
                tile.m_bIsNeedRemove = true;
                removeTile(tile.gameObject);
            }
            else
            {
                SodaUtil.markTileNeedRemove(ref tile);
            }
        }
        /// <summary>
        /// Two-step squash after a prop lands: the tile scales to 1.3 by 1.2 for 0.03 s, then
        /// setPropScaleComplete2 brings it back to 1 over 0.15 s and marks it settled.
        /// </summary>
        public void setPropScaleComplete1(object obj)
        {
            GameObject go = obj as GameObject;
            Tile tile = go.GetComponent(typeof(Tile)) as Tile;

            if (tile != null)
            {
                LTDescr ltDescr = LeanTween.scale(tile.gameObject, new UnityEngine.Vector3(1.3f, 1.2f, 1f), 0.03f);
                ltDescr.setOnComplete(setPropScaleComplete2).setOnCompleteParam(tile.gameObject);
            }
            
        }
        public void setPropScaleComplete2(object obj)
        {
            GameObject go = obj as GameObject;
            Tile tile = go.GetComponent(typeof(Tile)) as Tile;

            if (tile != null)
            {
                LeanTween.scale(tile.gameObject, new UnityEngine.Vector3(1f, 1f, 1f), 0.15f);
                tile.m_bStableFlag = true;
            }

        }
        /// <summary>
        /// True when some element in the live window already sits in a match, found by testing each
        /// cell with isCanMatch3. It looks at the board as it is and does not try swaps; Update
        /// uses isMatch3Enable to search for moves.
        /// </summary>
        public bool isLevelCanMatch3()
        {
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            if (elemLayer == null)
            {
                return false;
            }
            int nStartX = getSubBoardStartX();
            int nStartY = getSubBoardStartY();
            int nEndX = getSubBoardEndX();
            int nEndY = getSubBoardEndY();
            for (int c = nStartX; c < nEndX; c++)
            {
                for (int r = nStartY; r < nEndY; r++)
                {
                    int key = (int)(MapSize.x * r + c);
                    Tile tile = elemLayer.Tiles[key];
                    bool bflag = isCanMatch3(tile);
                    if (bflag == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A tile counts as matched when its horizontal or vertical chain is at least 3 long, or
        /// when SodaUtil finds a square group around it. A null tile gives false.
        /// </summary>
        public bool isCanMatch3(Tile tile)
		{
            if (tile == null)
            {
                return false;
            }

			List<Tile> chain = new List<Tile>();
			int nChainLen = SodaUtil.getHorizontalChain(tile, chain);
            if (nChainLen >= 3)
            {
                return true;
            }

            chain.Clear();
			nChainLen = SodaUtil.getVerticalChain(tile, chain);
            if (nChainLen >= 3)
            {
                return true;
            }
            
            chain.Clear();
            List<Tile> square = new List<Tile>();
            if (SodaUtil.getSquareChain(ref tile, ref chain, ref square))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Applies one swap and reports whether it counts. Two props always combine and count. A
        /// prop with a plain element counts when SodaUtil accepts the pair. Otherwise the tiles are
        /// swapped in memory and the chains through both are scored in a fixed order: five or more,
        /// then T, then four, then square, then three, each tried on the source side before the
        /// destination side. A swap with no match is swapped back and shaken.
        /// </summary>
        public bool swapOperate(ref Tile srcTile, ref Tile desTile)
        {
            m_bSwapTwoProp6Flag = false;
            string strTileSrcTag = srcTile.gameObject.tag;
            string strTileDesTag = desTile.gameObject.tag;
            // A tag counts as a prop when it holds both "elem" and "_" but not "_bottle". For
            // example, "elemBear" has no underscore, so it is not a prop.
            bool bSrcIsProp = strTileSrcTag.Contains("elem") && strTileSrcTag.Contains("_")
                    && !strTileSrcTag.Contains("_bottle");
            bool bDesIsProp = strTileDesTag.Contains("elem") && strTileDesTag.Contains("_")
                && !strTileDesTag.Contains("_bottle");


            //两个propWrapper 相互交换规则
            if (bSrcIsProp && bDesIsProp)
            {
                SodaUtil.swapOperatePropAndProp(ref srcTile, ref desTile);
                m_nAutoMatchNum += 2;
                return true;
            }

            //when swap prop and elem
            if (bSrcIsProp || bDesIsProp)
            {
                bool bPropElemSwapped = SodaUtil.swapOperatePropAndElem(ref srcTile, ref desTile);
                if (bPropElemSwapped)
                {
                    m_nAutoMatchNum += 3;
                    SodaUtil.swapProp5AndElemTile(ref srcTile, ref desTile);
                    return true;
                }
             }
             else 
             {
             }
            srcTile.m_bStableFlag = false;
            desTile.m_bStableFlag = false;


            // Positions are read before the in-memory swap; the tweens below move the tiles to
            // these recorded spots.
            UnityEngine.Vector3 posSrc = srcTile.gameObject.transform.position;
            UnityEngine.Vector3 posDes = desTile.gameObject.transform.position;
            //exchange srctile and destile data in memory
            SodaUtil.swapTileInMemory(ref srcTile, ref desTile);

            //judge weather can match
            List<Tile> srcHrzChain = new List<Tile>();
            int srcHorizontalNums = SodaUtil.getHorizontalChain(srcTile, srcHrzChain);
            List<Tile> srcVerChain = new List<Tile>();
            int srcVerticalNums = SodaUtil.getVerticalChain(srcTile, srcVerChain);
            List<Tile> desHrzChain = new List<Tile>();
            int desHorizontalNums = SodaUtil.getHorizontalChain(desTile, desHrzChain);
            List<Tile> desVerChain = new List<Tile>();
            int desVerticalNums = SodaUtil.getVerticalChain(desTile, desVerChain);

            //show swap effect
            if (srcHorizontalNums >= 3 || srcVerticalNums >= 3 ||
                desHorizontalNums >= 3 || desVerticalNums >= 3)
            {
                // Any straight run of 3 plays the swap slide here. The square-only case plays it
                // inside its own branch further down.
                LTDescr ltDescr1 = LeanTween.move(srcTile.gameObject, posSrc, 0.15f);
                LTDescr ltDescr2 = LeanTween.move(desTile.gameObject, posDes, 0.15f);
                ltDescr1.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(srcTile.gameObject);
                ltDescr2.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(desTile.gameObject);
            }

            int nsrcRow = srcTile.m_nRow;
            int nsrcCol = srcTile.m_nCol;
            int key = (int)(MapSize.x * nsrcRow + nsrcCol);
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            bool bDesTileMatch = false;
            bool bMatch = false;
            //check wether need remove
            List<Tile> chain5Plus = new List<Tile>();
            bool b5PlusFound = SodaUtil.get5PlusChain(ref srcHrzChain, ref srcVerChain, out chain5Plus);
            if (!b5PlusFound)
            {
                b5PlusFound = SodaUtil.get5PlusChain(ref desHrzChain, ref desVerChain, out chain5Plus);
                if (b5PlusFound)
                {
                    bDesTileMatch = true;
                }
            }

            // The reward type goes on the first tile of the found chain, which becomes the carrier
            // because rewardPropElems is passed index 0.
            if (b5PlusFound)
            {
                chain5Plus[0].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                chain5Plus[0].m_strSamekindSubTag = string.Empty;

                if (!bDesTileMatch)
                {
                    bMatch = true;
                }
                bMatch = true;
                rewardPropElems(ref chain5Plus, false, 0);
                m_nAutoMatchNum += 5;
            }
            else
            {
                List<Tile> chainT = new List<Tile>();
                bool bTFound = SodaUtil.getTChain(ref srcHrzChain, ref srcVerChain, out chainT);
                if (!bTFound)
                {
                    bTFound = SodaUtil.getTChain(ref desHrzChain, ref desVerChain, out chainT);
                    if (bTFound)
                    {
                        bDesTileMatch = true;
                    }
                }
                if (bTFound)
                {
                    chainT[0].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                    if (!bDesTileMatch)
                    {
                        bMatch = true;
                    }
                    bMatch = true;
                    rewardPropElems(ref chainT, false, 0);
                    m_nAutoMatchNum += 3;

                }
                else
                {
                    List<Tile> chain4 = new List<Tile>();
                    bool b4Found = SodaUtil.get4Chain(ref srcHrzChain, ref srcVerChain, out chain4);
                    if (!b4Found)
                    {
                        b4Found = SodaUtil.get4Chain(ref desHrzChain, ref desVerChain, out chain4);
                        if (b4Found)
                        {
                            bDesTileMatch = true;
                        }
                    }
                    // A horizontal four on either side gives PropType_4V; otherwise PropType_4H.
                    if (b4Found)
                    {
                        if (srcHorizontalNums == 4 || desHorizontalNums == 4)
                        {
                            chain4[0].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                        }
                        else
                        {
                            chain4[0].m_enumRewardPropType = enumPROPTYPE.PropType_4H;
                        }
                        if (!bDesTileMatch)
                        {
                            bMatch = true;
                        }
                        bMatch = true;
                        rewardPropElems(ref chain4, false, 0);
                        m_nAutoMatchNum += 2;

                    }
                    else
                    {
                        List<Tile> square = new List<Tile>();
                        List<Tile> tileSquare = new List<Tile>();
                        bool bSquare = SodaUtil.getSquareChain(ref srcTile, ref square, ref tileSquare);
                        if (!bSquare)
                        {
                            bSquare = SodaUtil.getSquareChain(ref desTile, ref square, ref tileSquare);
                            if (bSquare)
                            {
                                bDesTileMatch = true;
                            }
                        }
                        if (bSquare)
                        {
                            LTDescr ltDescr1 = LeanTween.move(srcTile.gameObject, posSrc, 0.15f);
                            LTDescr ltDescr2 = LeanTween.move(desTile.gameObject, posDes, 0.15f);
                            ltDescr1.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(srcTile.gameObject);
                            ltDescr2.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(desTile.gameObject);

                            square[0].m_enumRewardPropType = enumPROPTYPE.PropType_FISH;
                            if (!bDesTileMatch)
                            {
                                bMatch = true;
                            }
                            bMatch = true;
                            rewardPropElems(ref square, false, 0);
                            m_nAutoMatchNum += 2;
                        }
                        else
                        {
                            List<Tile> chain3 = new List<Tile>();
                            bool b3Found = SodaUtil.get3Chain(ref srcHrzChain, ref srcVerChain, out chain3);
                            if (!b3Found)
                            {
                                b3Found = SodaUtil.get3Chain(ref desHrzChain, ref desVerChain, out chain3);
                                if (b3Found)
                                {
                                    bDesTileMatch = true;
                                }
                            }
                            // A plain three is removed directly with type 31 and no carrier, so no
                            // prop is made.
                            if (b3Found)
                            {
								SodaJamUtil.checkJamFish(ref chain3);
                                for (int i = 0; i < chain3.Count; i++)
                                {
                                    Tile chainTile = chain3[i];
                                    chainTile.m_nRemoveType = 31;
                                    SodaUtil.markTileNeedRemove(ref chainTile);
                                }

								SodaJamUtil.checkGrowJam(ref chain3);
                                SodaRainbowCakeUtil.checkRainbowCake(ref chain3);

                                if (!bDesTileMatch)
                                {
                                    bMatch = true;
                                }
                                bMatch = true;
                                m_nAutoMatchNum += 1;
                            }
                            else
                            {
                            }
                        }
                    }
                }
            }
            // After the first reward, the other tile's chains are checked too. One swap can then
            // make two separate matches.
            if (bMatch)
            {
                List<Tile> tmpChain = new List<Tile>();
                // bDesTileMatch tells which side gave the first reward, so the follow-up checks
                // the other side: a destination-side reward rechecks the source, otherwise the
                // destination.
                if (bDesTileMatch)
                {
                    bMatch |= checkOperateMatch3(ref srcTile, ref srcHrzChain, ref srcVerChain, out tmpChain);
                }
                else
                {
                    bMatch |= checkOperateMatch3(ref desTile, ref desHrzChain, ref desVerChain, out tmpChain);
                }
            }
            if (bMatch)
            {
                return true;
            }

            // No match: the memory swap is undone, and each tile moves to the other's position and
            // back (ping-pong, repeat 2), becoming settled when its tween ends.
            SodaUtil.swapTileInMemory(ref srcTile, ref desTile);
            LTDescr lt0 = LeanTween.move(srcTile.gameObject, posDes, 0.15f).setRepeat(2).setLoopPingPong();
            LTDescr lt1 = LeanTween.move(desTile.gameObject, posSrc, 0.15f).setRepeat(2).setLoopPingPong();

            lt0.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(srcTile.gameObject);
            lt1.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(desTile.gameObject);
            return false;
        }


        /// <summary>
        /// Same order and counter values as the main swap check, applied to one tile's precomputed
        /// chains. The square test uses desTile, which is whichever tile the caller passes. The out
        /// chain holds the last chain tried.
        /// </summary>
        public bool checkOperateMatch3(ref Tile desTile, ref List<Tile> horizontalChain, 
            ref List<Tile> verticalChain, out List<Tile> chain)
        {
            bool bFlag = SodaUtil.get5PlusChain(ref horizontalChain, ref verticalChain, out chain);
            if (bFlag)
            {
                chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                chain[0].m_strSamekindSubTag = string.Empty;

                rewardPropElems(ref chain, false, 0);
                m_nAutoMatchNum += 5;
                return true;
            }

            bFlag = SodaUtil.getTChain(ref horizontalChain, ref verticalChain, out chain);
            if (bFlag)
            {
                chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_T;

                rewardPropElems(ref chain, false, 0);
                m_nAutoMatchNum += 3;
                return true;

            }

            bFlag = SodaUtil.get4Chain(ref horizontalChain, ref verticalChain, out chain);
            if (bFlag)
            {
                // The direction comes from this side's horizontal chain: exactly 4 long gives
                // PropType_4V.
                if (horizontalChain.Count == 4)
                {
                    chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                }
                else
                {
                    chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_4H;
                }
                rewardPropElems(ref chain, false, 0);
                m_nAutoMatchNum += 2;
                return true;
            }

            List<Tile> square = new List<Tile>();
            List<Tile> tileSquare = new List<Tile>();
            bool bSquare = SodaUtil.getSquareChain(ref desTile, ref square, ref tileSquare);
            if (bSquare)
            {
                square[0].m_enumRewardPropType = enumPROPTYPE.PropType_FISH;
                rewardPropElems(ref square, false, 0);
                m_nAutoMatchNum += 2;
                return true;
            }


            bFlag = SodaUtil.get3Chain(ref horizontalChain, ref verticalChain, out chain);
            if (bFlag)
            {
				SodaJamUtil.checkJamFish(ref chain);
                for (int i = 0; i < chain.Count; i++)
                {
                    Tile tile = chain[i];
                    tile.m_nRemoveType = 31;
                    SodaUtil.markTileNeedRemove(ref tile);
                }

				SodaJamUtil.checkGrowJam(ref chain);
                SodaRainbowCakeUtil.checkRainbowCake(ref chain);
                m_nAutoMatchNum += 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows a delete effect on a prop, removed after 1 s, and marks the prop settled.
        /// </summary>
        public void addBombBlastEffect(Tile proptile)
        {
            proptile.m_bStableFlag = true;
            ParticleEffectObj peffect = ParticleEffectObj.CreateAndShow(proptile, enumParticleEffectType.EnumPSEffectType_DelElem);
            peffect.delayRemoveEffect(1f);
        }

        /// <summary>
        /// Final removal of one element. It scores the tile and, for grid elements, clears its
        /// layer slot. When the tile carries a reward tag, a fresh prop tile from
        /// SodaUtil.getTileByTag takes its cell, type and direction tag. Non-grid tiles and bubbles
        /// are only destroyed, with no layer change.
        /// </summary>
        private void delTileNow(Tile tile)
        {
            if (tile == null)
            {
                return;
            }
            // m_bHasRemoved keeps a later removal pass from reaching the same tile again.
            tile.m_bHasRemoved = true;

            addTileScore(tile);
            if (!tile.m_bGridElemFlag || !tile.isGridElem() || tile.m_strTag == MapBlockItemTag.BUBBLE)
            {
                DestroyObject(tile.gameObject);
                return;
            }
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            int nrow = tile.m_nRow;
            int ncol = tile.m_nCol;
            int key = (int)(MapSize.x * tile.m_nRow + tile.m_nCol);

			SodaBubbleUtil.checkRemoveBubble(key);
            DestroyObject(tile.gameObject);
            // The slot is cleared before the reward check, so a tile without a reward leaves an
            // empty cell for the drop step.
            elemLayer.Tiles[key] = null;
            enumPROPTYPE enumRewardProp = tile.m_enumRewardPropType;
            string strPropElemTag = tile.getRewardPropTag();
            string strDirTag = tile.m_dirTag;

            if (strPropElemTag != string.Empty)
            {
                Tile headTile = SodaUtil.getTileByTag(strPropElemTag);
                headTile.m_bHasRewardProp = true;
                // m_bHasRewardProp stays on for 0.1 s only.
                delayResetTileRewardFlag(0.1f, headTile);

                tile.m_enumRewardPropType = enumPROPTYPE.PropType_NULL;
                headTile.m_enumPropType = enumRewardProp;
                headTile.m_nRow = nrow;
                headTile.m_nCol = ncol;
                headTile.m_dirTag = strDirTag;
                UnityEngine.Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(ncol, nrow));
                headTile.gameObject.transform.position = pos;
                elemLayer.Tiles[key] = headTile;
                headTile.m_bStableFlag = true;
                // Placing a new prop marks the grid unstable, so the rest of this frame's pipeline
                // waits.
                m_bGridStableFlag = false;

                // 2T and colour-bomb props drop their subkind tag and start a breathing animation.
                if (enumRewardProp == enumPROPTYPE.PropType_2T || enumRewardProp == enumPROPTYPE.PropType_5)
                {
                    headTile.m_strSamekindSubTag = string.Empty;
                    headTile.play5Elementbreath();
                }

                // 2T props get a bomb effect and a repeating pulse. Other props get a 0.6 s
                // creation effect.
                bool b2TProp = false;
                if (enumRewardProp == enumPROPTYPE.PropType_2T)
                {
                    b2TProp = true;
                }

                if (b2TProp == false)
                {
                    ParticleEffectObj peffect = ParticleEffectObj.CreateAndShow(headTile, enumParticleEffectType.EnumPSEffectType_CreateProp);
                    peffect.delayRemoveEffect(0.6f);
                    headTile.m_bStableFlag = true;
                }
                else
                {
                    headTile.m_bStableFlag = true;

                    ParticleEffectObj peffect = ParticleEffectObj.CreateAndShow(headTile, enumParticleEffectType.EnumPSEffectType_BOMBT2);
                    scaleTileAnimation(headTile.gameObject);
                }
            }
        }

        /// <summary>
        /// Pulses a tile between scale 1 and 1.2. setLoopPingPong is called here without a count.
        /// </summary>
        public void scaleTileAnimation(object obj)
        {
            GameObject go = obj as GameObject;
            Tile tile = go.GetComponent(typeof(Tile)) as Tile;
            
            if (tile != null)
            {
                LTDescr ltDescr = LeanTween.scale(go, new UnityEngine.Vector3(1.2f, 1.2f, 1f), 0.2f).setLoopPingPong();
            }
        }

        /// <summary>
        /// Marks the element settled after the delay, if it still exists.
        /// </summary>
        public IEnumerator delaySetElemStableFlagFun(float ftime, Tile elem)
        {
            yield return new WaitForSeconds(ftime);

            if (elem != null)
            {
                elem.m_bStableFlag = true;
            }
        }
        public void delaySetElemStableFlag(float ftime, Tile elem)
        {
            StartCoroutine(delaySetElemStableFlagFun(ftime, elem));
        }

        /// <summary>
        /// Clears the reward flag after the delay; delTileNow uses this with 0.1 s.
        /// </summary>
        public IEnumerator resetTileRewardFlagFun(float ftime, Tile tile)
        {
            yield return new WaitForSeconds(ftime);

            if (tile != null)
            {
                tile.m_bHasRewardProp = false;
            }
        }
        public void delayResetTileRewardFlag(float ftime, Tile tile)
        {
            StartCoroutine(resetTileRewardFlagFun(ftime, tile));
        }


        /// <summary>
        /// Tween callback for a colour bomb. It plays the bomb sound, then marks the bomb for
        /// removal. The sound plays even when no object is passed.
        /// </summary>
        public void removeProp5(object obj)
        {
            AudioManager.instance.PlayColorBombSound();
            if (obj == null)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Tile tileProp = go.GetComponent(typeof(Tile)) as Tile;
            if (tileProp == null)
            {
				return;
            }
            SodaUtil.markTileNeedRemove(ref tileProp);
        }

		/// <summary>
		/// Tween callback, or direct call, that removes one element. 2T props are kept. Target
		/// types are counted and flown to the UI; other tiles show a 1.5 s delete effect when
		/// m_bPlayDelElemEffect is set. delTileNow does the rest.
		/// </summary>
		public void removeTile(object obj)
		{
			GameObject go = obj as GameObject;
			Tile tile = go.GetComponent(typeof(Tile)) as Tile;
            if (tile == null)
            {
                return;
            }
            if (tile.m_enumPropType == enumPROPTYPE.PropType_2T)
            {
                return;
            }

            // Target counting happens here, before delTileNow destroys the object.
            bool bTargetType = LevelDataMapUtil.instance.isTargetType(tile.tag);
			if (bTargetType)
            {
                LevelDataMapUtil.instance.addCollectTargetNum(tile.gameObject.tag, 1);

                UnityEngine.Vector2 posTile = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(tile.m_nCol, tile.m_nRow));
                playCollectTargetEffect(tile.gameObject.tag, posTile);
			}
            else if(tile.m_bPlayDelElemEffect)
            {
				ParticleEffectObj peffect = ParticleEffectObj.CreateAndShow(tile, enumParticleEffectType.EnumPSEffectType_DelElem);
                float ftime = 1.5f;
				peffect.delayRemoveEffect(ftime);
			}
            delTileNow(tile);
        }
        /// <summary>
        /// Runs delTileNow after 0.25 s, without target counting or effect.
        /// </summary>
        public IEnumerator delayDelTile(Tile tile)
        {
            yield return new WaitForSeconds(0.25f);
            delTileNow(tile);
        }

        /// <summary>
        /// Runs when a collected piece reaches the UI. It restores the canvas sorting order lowered
        /// at launch, bumps the matching counter in m_targetParams, and pulses the UI icon unless
        /// it is already moving, so many arrivals do not stack pulses. The hit sound and effect
        /// play at most once per frame, because Update clears m_bPlayTargetHitUISoundEffect each
        /// frame it gets past its early exits.
        /// </summary>
        void setCollectTargetComplete(object obj)
        {
            LevelDataMapUtil.instance.m_CanvasRender.sortingOrder = 0;
            string strItemTag = obj as string;
            if (strItemTag == null)
            {
                CookieLog.Log("---error!---- void setCollectTargetComplete(object obj)" );
                return;
            }

            if (strItemTag == "net")
            {
                LevelDataMapUtil.instance.m_targetParams.addNet();
            }
            else if (strItemTag == "balloon")
            {
                LevelDataMapUtil.instance.m_targetParams.addBalloon();
            }
            else if (strItemTag == "rainbowcake")
            {
                LevelDataMapUtil.instance.m_targetParams.addRainbowCake();
            }
            else if (strItemTag == "bubble")
            {
                LevelDataMapUtil.instance.m_targetParams.addBubble();
            }
            else if (strItemTag == "jam")
            {
                LevelDataMapUtil.instance.m_targetParams.addJam();
            }
            else if(strItemTag == "ice1")
            {
                LevelDataMapUtil.instance.m_targetParams.addIce();
            }
            else if(strItemTag == "netTerrain")
            {
                LevelDataMapUtil.instance.m_targetParams.addNetTerrain(1);
            }
            else if (strItemTag == "ice1")
            {
                LevelDataMapUtil.instance.m_targetParams.addIce();
            }
            else if (strItemTag == "cookie1")
            {
                LevelDataMapUtil.instance.m_targetParams.addCookie();
            }
            else if (strItemTag == "coc1")
			{
                LevelDataMapUtil.instance.m_targetParams.addCocWhite(1);
			}
            else if (strItemTag == "blackcoc")
            {
                LevelDataMapUtil.instance.m_targetParams.addCocBlack(1);
            }
            else if (strItemTag.Contains("elem") && strItemTag.Contains("man"))
			{
                LevelDataMapUtil.instance.m_targetParams.addElemMan();
			}
			else if (strItemTag.Contains("elem") && strItemTag.Contains("bird"))
			{
                LevelDataMapUtil.instance.m_targetParams.addElemBird();
			}
			else if (strItemTag == "elemBear")
			{
                // The exact "elemBear" test sits before the general "bear" test below, which would
                // also match it.
                LevelDataMapUtil.instance.m_targetParams.addElemBear();
			}
			else if (strItemTag.Contains("bear"))
			{
                LevelDataMapUtil.instance.m_targetParams.addBear();
			}
            else if (strItemTag == TargetElemTags.NUT1)
            {
                LevelDataMapUtil.instance.m_targetParams.addNut1();
            }
            else if (strItemTag == TargetElemTags.NUT2)
            {
                LevelDataMapUtil.instance.m_targetParams.addNut2();
            }

            else
            {
            }

            // The UI key for the tag picks both the icon to pulse and the place for the hit
            // effect.
            string strItemKey = LevelTargetInfoLoader.getInstance().getTargetKeyByTag(strItemTag);
            GameObject goTarget = LevelDataMapUtil.instance.m_GameSceneUI.getTargetGO(strItemKey);

            if (!LeanTween.isTweening(goTarget))
            {
                LeanTween.scale(goTarget, new UnityEngine.Vector3(1.05f, 1.05f, 1f), 0.1f).setRepeat(2).setLoopPingPong();
            }
            if (m_bPlayTargetHitUISoundEffect == false)
            {
                m_bPlayTargetHitUISoundEffect = true;
                AudioManager.instance.PlayTargetCollectedSound();
                UnityEngine.Vector2 posUI = LevelDataMapUtil.instance.m_GameSceneUI.GetTargetUIWorldPos(strItemKey);
                enumParticleEffectType effectType = enumParticleEffectType.EnumPSEffectType_TARGETHITUI;
                ParticleEffectObj effectObj = ParticleEffectObj.CreateAndShow(posUI, effectType);
                effectObj.delayRemoveEffect(1.0f);
            }
        }


        /// <summary>
        /// Returns the object that flies to the UI for a target tag. Ice, chocolate, net terrain,
        /// element bear, bubble and jam get a collect particle that lasts 0.2 s longer than the
        /// flight, plus a 1.5 s delete effect left at the cell. Gingermen get a jumping gingerman
        /// effect. Any other tag returns null, and the caller flies a sprite copy instead.
        /// </summary>
        private GameObject getCollectEffectTargetObj(string strTag, UnityEngine.Vector2 posEffect, float ftime)
        {
            GameObject effectGo = null;
            if (strTag.Contains("ice") || strTag.Contains("coc")
                || strTag.Contains("netTerrain") || strTag.Contains("elemBear")
                || strTag.Contains("bubble") || strTag.Contains("jam"))
            {
                enumParticleEffectType effectType = enumParticleEffectType.EnumPSEffectType_NULL;
                // Tests run in this order, so "blackcoc" is caught by "black" before the plain
                // "coc" test.
                if (strTag.Contains("ice"))
                {
                    effectType = enumParticleEffectType.EnumPSEffectType_COLLECTICE;
                }
                else if (strTag.Contains("netTerrain"))
                {
                    effectType = enumParticleEffectType.EnumPSEffectType_COLLECTNETTERRAIN;
                }
                else if(strTag.Contains("black")) //blackcoc
                {
                    effectType = enumParticleEffectType.EnumPSEffectType_COLLECTBLACKCOC;
                }
                else if (strTag.Contains("coc"))//wihte coc
                {
                    effectType = enumParticleEffectType.EnumPSEffectType_COLLECTCOC;
                }
                else if (strTag.Contains("elemBear"))
                {
                    effectType = enumParticleEffectType.EnumPSEffectType_SAVEELEMBEAR;
                }
                else if (strTag.Contains("bubble"))
                {
                    effectType = enumParticleEffectType.EnumPSEffectType_COLLECTBUBBLE;
                }
                else if (strTag.Contains("jam"))
                {
                    effectType = enumParticleEffectType.EnumPSEffectType_COLLECTJAM;
                }
                else
                {
                }
                ParticleEffectObj peffect = ParticleEffectObj.CreateAndShow(posEffect, effectType);
                effectGo = peffect.getEffectGO();
                peffect.delayRemoveEffect(ftime + 0.2f);
                ParticleEffectObj peffect2 = ParticleEffectObj.CreateAndShow(posEffect, enumParticleEffectType.EnumPSEffectType_DelElem, strTag);
                peffect2.delayRemoveEffect(1.5f);
            }
            else if (strTag.Contains(TargetElemTags.MAN))
            {
                GingermanEffectObj geffect = GingermanEffectObj.CreateAndShow(posEffect, strTag, true);
                geffect.playGingermanEffect(enumGingermanEffectType.EnumGingermanEffectType_Jump);
                effectGo = geffect.getEffectGO();
                geffect.delayRemoveEffect(ftime + 0.1f);
            }
            else
            {
            }
            return effectGo;
        }
        /// <summary>
        /// Flies a collected target from its cell to its UI icon along a cubic Bezier whose two
        /// handles share one control point; setCollectTargetComplete counts it on arrival. The
        /// canvas drops to sorting order -1000 during the flight, and the stable timer is reset so
        /// end-of-level checks wait.
        /// </summary>
        private void playCollectTargetEffect(string strTag, UnityEngine.Vector2 posTargetElem)
        {
            LevelDataMapUtil.instance.m_CanvasRender.sortingOrder = -1000;
			m_fStableTime = 0f;
            if (strTag.Contains("man"))
            {
                AudioManager.instance.PlayMiceSadSound();
            }
            string strTargetKey = LevelTargetInfoLoader.getInstance().getTargetKeyByTag(strTag);
            if (strTargetKey == string.Empty)
            {
                CookieLog.Log("-----error!!---removeNonBaseElemTile----");
            }
            UnityEngine.Vector2 posUI = LevelDataMapUtil.instance.m_GameSceneUI.GetTargetUIWorldPos(strTargetKey);

            // The control point's x is 80% of the cell's x plus 20% of the icon's x, and its y is
            // 2 units below the cell. Flight time is 0.16 times the path length to the power 0.7.
            // For example, cell (0,0) and icon (5,8) give control point (1,-2), length 2.24 +
            // 10.77 = 13.01 and a time of about 0.96 s.
            float fCtlX = 0.8f * posTargetElem.x + 0.2f * posUI.x;
            UnityEngine.Vector2 posCtlPoint = new UnityEngine.Vector2(fCtlX, posTargetElem.y - 2.0f);
            float fdis0 = UnityEngine.Vector2.Distance(posTargetElem, posCtlPoint);
            float fdis1 = UnityEngine.Vector2.Distance(posCtlPoint, posUI);
            float fdis = fdis0 + fdis1;
            float fRatio = (float)System.Math.Pow(fdis, 0.7);
            float ftime = 0.16f * fRatio;
            
            GameObject effectGo = getCollectEffectTargetObj(strTag, posTargetElem, ftime);
            if (effectGo == null)
            {
                // Wide bear tags are mapped to their tall partner before the copy is made, for
                // example bear4_2 to bear2_4, so initBearSprite gives the copy the rotated sprite.
                string strItemTag = strTag;
                if (strTag == "bear2_1")
                {
                    strItemTag = "bear1_2";
                }
                else if (strTag == "bear4_2")
                {
                    strItemTag = "bear2_4";
                }
                else if (strTag == "bear6_3")
                {
                    strItemTag = "bear3_6";
                }
                else
                {
                }
                Tile newTile = SodaUtil.getTileByTag(strItemTag);
                if (strItemTag.Contains("bear"))
                {
                    initBearSprite(newTile);
                }

                // The copy is marked non-grid, drawn on the UI sorting layer at order 2000, and
                // destroyed 0.1 s after the flight ends.
                newTile.m_bGridElemFlag = false;
                newTile.gameObject.transform.position = new UnityEngine.Vector3(posTargetElem.x, posTargetElem.y, -5f);
                SpriteRenderer sr = newTile.GetComponent<SpriteRenderer>();
                sr.sortingLayerName = "UI";
                sr.sortingOrder = 2000;
                sr.material = LevelDataMapUtil.instance.m_spriteDefaultMaterial;
                effectGo = newTile.gameObject;

                delayDetroyElem(newTile, ftime + 0.1f);
            }
            Vector3[] vec3Array = new Vector3[]{ posTargetElem, posCtlPoint, posCtlPoint, posUI };
            LTBezierPath ltPath = new LTBezierPath(vec3Array);
            
            LTDescr ltDescr = LeanTween.move(effectGo, ltPath.pts, ftime).setEase(LeanTweenType.easeInQuad).setOrientToPath2d(false);
            ltDescr.setOnComplete(setCollectTargetComplete).setOnCompleteParam(strTag);
             
			// The piece pops to 1.3 (1.1 for gingermen and bears, 1.4 for nuts) in 0.03 s, then
			// shrinks to 0.9 over the rest of the flight. With a 0.96 s flight that shrink takes
			// 0.96 × 0.95 − 0.03 ≈ 0.88 s.
			float fPopScale = 1.3f;
            if (strTag.Contains(TargetElemTags.MAN) || strTag.Contains(TargetElemTags.BEAR))
            {
                fPopScale = 1.1f;
            }
            else if (strTag.Contains(TargetElemTags.NUT))
            {
                fPopScale = 1.4f;
            }
            else
            {
            }

            LTDescr ltDescr1 = LeanTween.scale(effectGo, new UnityEngine.Vector3(fPopScale, fPopScale, 1f), 0.03f);
            ltDescr1.setOnComplete(() =>
                {
                    LeanTween.scale(effectGo, new UnityEngine.Vector3(0.9f, 0.9f, 1f), ftime * 0.95f - 0.03f);
                });
        }

		/// <summary>
		/// Takes one layer off a blocker on a cell: plays its sound, scores it, counts or shows it,
		/// destroys it and clears its slot. Unless m_bRemoveAll is set, it then places the next
		/// weaker tag from getNextTag in the same slot. For example, coc4 becomes coc3, while
		/// cookie1 has no next tag and leaves the cell clear. Clearing white or black chocolate
		/// sets the flag that skips that colour's growth at turn end.
		/// </summary>
		private void removeNonBaseElemTile(Tile tile)
		{
            if (tile.gameObject.tag == "ice2")
            {
                AudioManager.instance.PlayIceBreakSound(2);
            }
            else if (tile.gameObject.tag == "ice1")
            {
                AudioManager.instance.PlayIceBreakSound(1);
            }
            else if (tile.gameObject.tag.Contains("coc") )
            {
                AudioManager.instance.PlayChocolateBreakSound();
            }
            else if (tile.gameObject.tag.Contains("net"))
            {
                AudioManager.instance.PlayNetBreakSound();
            }
            else if (tile.gameObject.tag == "cookie1")
            {
                AudioManager.instance.PlayBoxBreakSound();
            }
            else if (tile.gameObject.tag.Contains("cookie"))
            {
                AudioManager.instance.PlayCakeBreakSound();
            }
            else if (tile.gameObject.tag.Contains("trans"))
            {
                AudioManager.instance.PlayBeeGlueSound();
            }
            else
            {
            }
			m_bGridStableFlag = false;
			tile.m_bStableFlag = false;

            addTileScore(tile);
            bool bflag = LevelDataMapUtil.instance.isTargetType(tile.tag);
			if (bflag)
            {
                LevelDataMapUtil.instance.addCollectTargetNum(tile.gameObject.tag, 1);
                
				UnityEngine.Vector2 posTargetElem = SodaUtil.GetGridIndexPosInWorldSpace(
					new UnityEngine.Vector2(tile.m_nCol, tile.m_nRow));

				playCollectTargetEffect(tile.gameObject.tag, posTargetElem);
			}
			else
			{
				ParticleEffectObj peffect = ParticleEffectObj.CreateAndShow(tile, enumParticleEffectType.EnumPSEffectType_DelElem);
                float ftime = 1.5f;
				peffect.delayRemoveEffect(ftime);
			}
			tile.m_bStableFlag = true;


            // The layer is picked from the tag, with plain net told apart from net terrain. Every
            // tag that reaches here must map to one of these layers.
            TileLayer blockerLayer = null;
            if (tile.gameObject.tag.Contains("coc"))
            {
                blockerLayer = SodaUtil.getLayerByName(TileLayerNames.COC);
            }
			else if (tile.gameObject.tag.Contains("trans"))
			{
                blockerLayer = SodaUtil.getLayerByName(TileLayerNames.TRANS);
			}
			else if (tile.gameObject.tag.Contains("cookie"))
			{
                blockerLayer = SodaUtil.getLayerByName(TileLayerNames.COOKIE);
			}
			else if (tile.gameObject.tag.Contains("ice"))
			{
                blockerLayer = SodaUtil.getLayerByName(TileLayerNames.ICE);
			}
			else if( tile.gameObject.tag.Contains("net") && !tile.gameObject.tag.Contains("netTerrain"))
			{
                blockerLayer = SodaUtil.getLayerByName(TileLayerNames.NET);
			}
			else if (tile.gameObject.tag.Contains("netTerrain"))
			{
                blockerLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);
			}
			if (blockerLayer == null)
			{
                CookieLog.Log("delNonBaseElemTile --- error!!!");
			}
			int nrow = tile.m_nRow;
			int ncol = tile.m_nCol;
			int key = (int)(MapSize.x * nrow + ncol);
			string strDirTag = tile.m_dirTag;
            string strTag = tile.gameObject.tag;
            bool bRemoveAll = tile.m_bRemoveAll;
            GameObject go = tile.gameObject;
			DestroyObject(go);
			blockerLayer.Tiles[key] = null;
            // The tag, cell and flags were copied before DestroyObject, so the replacement can be
            // built from them.
            string strNextTag = getNextTag(strTag);


            // With m_bRemoveAll set, the whole stack goes at once and no weaker tile is placed.
            if (strNextTag != string.Empty && !bRemoveAll)
            {
                Tile newTile = SodaUtil.getTileByTag(strNextTag);
                newTile.m_nRow = nrow;
                newTile.m_nCol = ncol;
                newTile.m_dirTag = strDirTag;
                UnityEngine.Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(ncol, nrow));
                newTile.gameObject.transform.position = pos;
                blockerLayer.Tiles[key] = newTile;

                // Replacements other than ice wobble by 5 degrees and pulse to 1.1.
                // rotateNonBaseElemTile plays the opposite swing after the first.
                if (!strNextTag.Contains(TargetElemTags.ICE))
                {
                    LTDescr ltDescr0 = LeanTween.rotate(newTile.gameObject, new UnityEngine.Vector3(0f, 0f, 5f), 0.1f).setRepeat(2).setLoopPingPong();
                    ltDescr0.setOnComplete(rotateNonBaseElemTile).setOnCompleteParam(newTile.gameObject);
                    LTDescr ltDescr1 = LeanTween.scale(newTile.gameObject, new UnityEngine.Vector3(1.1f, 1.1f, 1f), 0.2f).setRepeat(2).setLoopPingPong();
                }
            }

			if (strTag == TargetElemTags.COC1 || strTag == TargetElemTags.COC2)
			{
                m_bDelWhiteCocFlag = true;
			}
			if (strTag == TargetElemTags.BLACKCOC)
			{
                m_bDelBlackCocFlag = true;
			}
        }
        /// <summary>
        /// Second half of the wobble: the same ping-pong rotation, towards -5 degrees.
        /// </summary>
        private void rotateNonBaseElemTile(object obj)
        {
            if (obj == null)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Tile tile = go.GetComponent(typeof(Tile)) as Tile;
            if (tile == null)
            {
                return;
            }
            LTDescr ltDescr0 = LeanTween.rotate(go, new UnityEngine.Vector3(0f, 0f, -5f), 0.1f).setRepeat(2).setLoopPingPong();
        }

        /// <summary>
        /// Removes everything marked inside the live window. Marked elements not yet removed go out
        /// through removeTile; they first shrink to 0 over 0.12 s when shrink is on and the tile is
        /// not a target type. 2T props are left for UpdateProp2T, and fish props are only flagged
        /// as removed here. Each blocker layer loses one step through removeNonBaseElemTile, and
        /// m_bHasRemoved keeps a tile from being hit twice.
        /// </summary>
        private void delAllNeedRemoveElems()
        {
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            TileLayer cookieLayer = SodaUtil.getLayerByName(TileLayerNames.COOKIE);
            TileLayer transLayer = SodaUtil.getLayerByName(TileLayerNames.TRANS);
            TileLayer cocLayer = SodaUtil.getLayerByName(TileLayerNames.COC);
            TileLayer iceLayer = SodaUtil.getLayerByName(TileLayerNames.ICE);
            TileLayer netLayer = SodaUtil.getLayerByName(TileLayerNames.NET);
            TileLayer netTerrainLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);
            int nStartX = getSubBoardStartX();
            int nStartY = getSubBoardStartY();
            int nEndX = getSubBoardEndX();
            int nEndY = getSubBoardEndY();

            for (int x = nStartX; x < nEndX; x++)
            {
                for (int y = nStartY; y < nEndY; y++)
                {
                    int key = (int)(MapSize.x * y + x);
                    Tile tile = elemLayer.Tiles[key];
                    if (tile != null)
                    {
						enumPROPTYPE elemType = tile.m_enumPropType;
                        // Tiles already removed and 2T props are skipped, so calling this every
                        // stable frame does not remove a tile twice.
                        if (tile.m_bIsNeedRemove && !tile.m_bHasRemoved
                            && elemType != enumPROPTYPE.PropType_2T )
                        {
                            tile.m_bHasRemoved = true;
                            // A hit T prop is removed, and its 2T reward puts a new 2T prop in its
                            // cell, so it goes off a second time.
                            if (elemType == enumPROPTYPE.PropType_T)
                            {
                                tile.m_enumRewardPropType = enumPROPTYPE.PropType_2T;
                                tile.m_strSamekindSubTag = string.Empty;
                                tile.m_bHasRemoved = false;
                                tile.m_bIsNeedRemove = false;
                            }
							// Removing a non-fish element clears grid stability, so Update stops
							// after this pass and drops nothing in the same frame.
							if(elemType != enumPROPTYPE.PropType_FISH)
							{
	                            tile.m_bStableFlag = false;
	                            m_bGridStableFlag = false;
	                            bool bflag = LevelDataMapUtil.instance.isTargetType(tile.m_strTag);
	                            if (tile.m_bEnableDelScale == true && !bflag)
	                            {
	                                float ftime = 0.12f;
	                                LTDescr ltDescr = LeanTween.scale(tile.gameObject, new UnityEngine.Vector3(0f, 0f, 1f), ftime);
	                                ltDescr.setOnComplete(removeTile).setOnCompleteParam(tile.gameObject);
	                            }
	                            else
	                            {
	                                removeTile(tile.gameObject);
	                            }
							}
                        }
                    }

                    Tile cocTile = cocLayer.Tiles[key];
                    if (cocTile != null)
                    {
                        if (cocTile.m_bIsNeedRemove)
                        {
							if(!cocTile.m_bHasRemoved)
							{
								cocTile.m_bHasRemoved = true;
                            	removeNonBaseElemTile(cocTile);
							}
                        }
                    }
                    Tile transTile = transLayer.Tiles[key];
                    if (transTile != null)
                    {
                        if (transTile.m_bIsNeedRemove)
                        {
							if(!transTile.m_bHasRemoved) 
							{
								transTile.m_bHasRemoved = true;
                            	removeNonBaseElemTile(transTile);
							}
                        }
                    }
                    Tile cookieTile = cookieLayer.Tiles[key];
                    if (cookieTile != null)
                    {
                        if (cookieTile.m_bIsNeedRemove)
                        {
							if(!cookieTile.m_bHasRemoved)
							{	
								cookieTile.m_bHasRemoved = true;
                            	removeNonBaseElemTile(cookieTile);
							}
                        }
                    }

                    Tile iceTile = iceLayer.Tiles[key];
                    if (iceTile != null)
                    {
                        if (iceTile.m_bIsNeedRemove)
                        {
							if(!iceTile.m_bHasRemoved)
							{
								iceTile.m_bHasRemoved = true;
                            	removeNonBaseElemTile(iceTile);
							}
                        }
                    }

                    Tile netTile = netLayer.Tiles[key];
                    if (netTile != null)
                    {
                        if (netTile.m_bIsNeedRemove)
                        {
							if(!netTile.m_bHasRemoved) 
							{
								netTile.m_bHasRemoved = true;
                            	removeNonBaseElemTile(netTile);
							}
                        }
                    }
                    Tile netTerrainTile = netTerrainLayer.Tiles[key];
                    if (netTerrainTile != null)
                    {
                        if (netTerrainTile.m_bIsNeedRemove)
                        {
							if (!netTerrainTile.m_bHasRemoved)
							{
								netTerrainTile.m_bHasRemoved = true;
                            	removeNonBaseElemTile(netTerrainTile);
                                // Cleared net terrain means no net-terrain growth at the end of
                                // this turn.
                                m_bRemoveNetTerrainFlag = true;
							}
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Triggers effects for marked elements that have settled. A marked prop other than 2T runs
        /// useProp unless the tile is marked for whole removal, and a marked bottle runs
        /// useSodaBottle. This method destroys nothing itself; Update calls delAllNeedRemoveElems
        /// right after it.
        /// </summary>
        private void RemoveMatch3()
        {
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            if (elemLayer == null)
            {
                return;
            }
            TileLayer cookieLayer = SodaUtil.getLayerByName(TileLayerNames.COOKIE);
            TileLayer transLayer = SodaUtil.getLayerByName(TileLayerNames.TRANS);
            TileLayer cocLayer = SodaUtil.getLayerByName(TileLayerNames.COC);
            TileLayer iceLayer = SodaUtil.getLayerByName(TileLayerNames.ICE);
            TileLayer netLayer = SodaUtil.getLayerByName(TileLayerNames.NET);
            TileLayer netTerrainLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);
            int nStartX = getSubBoardStartX();
            int nStartY = getSubBoardStartY();
            int nEndX = getSubBoardEndX();
            int nEndY = getSubBoardEndY();

            for (int x = nStartX; x < nEndX; x++)
            {
                for (int y = nStartY; y < nEndY; y++)
                {
                    int key = (int)(MapSize.x * y + x);
                    Tile tile = elemLayer.Tiles[key];
                    // Only settled tiles are handled, so a prop still sliding fires on a later
                    // frame.
                    if (tile != null && tile.m_bIsNeedRemove && tile.m_bStableFlag)
                    {
                        bool bRemoveAll = tile.m_bRemoveAll;
                        enumPROPTYPE elemType = tile.m_enumPropType;
                        int nType = (int)elemType;
                        if (elemType != enumPROPTYPE.PropType_2T && elemType != enumPROPTYPE.PropType_NULL
                           && !bRemoveAll)
                        {
                            SodaUtil.useProp(tile);
                        }

                        bool bBottleFlag = tile.isBottleElem();
                        if (bBottleFlag)
                        {
                            SodaUtil.useSodaBottle(tile);
                        }
                    }
                    if (cocLayer != null)
                    {

                    }

                    if (transLayer != null)
                    {

                    }

                    if (cookieLayer != null)
                    {
                    }

                    if (iceLayer != null)
                    {

                    }

                    if (netLayer != null)
                    {
                    }

                    if (netTerrainLayer != null)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Maps a layered blocker tag to the tag one hit weaker: ice3 to ice2 to ice1, coc4 down to
        /// coc1, trans5 down to trans1, cookie5 down to cookie1. The weakest tag of each family,
        /// and any other tag, return an empty string, meaning the blocker is gone.
        /// </summary>
        private string getNextTag(string strCurTag)
        {
            //ice
            if (strCurTag == "ice3")
            {
                return "ice2";
            }
            else if (strCurTag == "ice2")
            {
                return "ice1";
            }
            //coc white
            else if (strCurTag == "coc4")
            {
                return "coc3";
            }
            else if (strCurTag == "coc3")
            {
                return "coc2";
            }
            else if (strCurTag == "coc2")
            {
                return "coc1";
            }
            //nouget
            else if (strCurTag == "trans5")
            {
                return "trans4";
            }
            else if (strCurTag == "trans4")
            {
                return "trans3";
            }
            else if (strCurTag == "trans3")
            {
                return "trans2";
            }
            else if (strCurTag == "trans2")
            {
                return "trans1";
            }
            //box
            else if (strCurTag == "cookie5")
            {
                return "cookie4";
            }
            else if (strCurTag == "cookie4")
            {
                return "cookie3";
            }
            else if (strCurTag == "cookie3")
            {
                return "cookie2";
            }
            else if (strCurTag == "cookie2")
            {
                return "cookie1";
            }
            return string.Empty;
        }

        /// <summary>
        /// Collects nuts that stand on an exit cell, one whose nut-info tile is tagged "nutOut".
        /// The nut is scored, the on-board nut count goes down, the target count goes up, the tile
        /// is destroyed and its slot cleared, and a copy flies to the UI. Only the live window is
        /// scanned, and both layers must exist.
        /// </summary>
        private void removeNuts()
        {
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            if (elemLayer == null)
            {
                return;
            }
            TileLayer nutInfoLayer = SodaUtil.getLayerByName(TileLayerNames.NUTINFO);
            if (nutInfoLayer == null)
            {
                return;
            }


            int nStartX = getSubBoardStartX();
            int nStartY = getSubBoardStartY();
            int nEndX = getSubBoardEndX();
            int nEndY = getSubBoardEndY();

            for (int x = nStartX; x < nEndX; x++)
            {
                for (int y = nStartY; y < nEndY; y++)
                {
                    int key = (int)(MapSize.x * y + x);
                    Tile tile = elemLayer.Tiles[key];
                    if (tile == null)
                    {
                        continue;
                    }
                    Tile nutInfoTile = nutInfoLayer.Tiles[key];
                    if (nutInfoTile == null)
                    {
                        continue;
                    }
                    if (nutInfoTile.gameObject.tag != "nutOut")
                    {
                        continue;
                    }
                    string strTag = tile.m_strTag;
                    if (!strTag.Contains(TargetElemTags.NUT))
                    {
                        continue;
                    }
                    addTileScore(tile);
                    reduceCurLevelNuts(strTag);
                    LevelDataMapUtil.instance.addCollectTargetNum(strTag, 1);
                    GameObject goTile = tile.gameObject;
                    DestroyObject(goTile);
                    elemLayer.Tiles[key] = null;

                    UnityEngine.Vector2 posTargetElem = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(x, y));

                    playCollectTargetEffect(strTag, posTargetElem);
                }
            }
        }
		/// <summary>
		/// Frees element bears that have no trans tile on them. The break leaves only the inner row
		/// loop, so at most one bear per column is freed per call. The save sound plays once per
		/// call, and each freed bear flies to the UI 1.2 s later from where its effect was shown.
		/// </summary>
		private void removeElemBears()
		{
			TileLayer elemBearLayer = SodaUtil.getLayerByName(TileLayerNames.ELEMBEAR);
			if (elemBearLayer == null)
			{
				return;
			}

            bool bFirst = false;
            TileLayer transLayer = SodaUtil.getLayerByName(TileLayerNames.TRANS);
			int nStartX = getSubBoardStartX();
			int nStartY = getSubBoardStartY();
			int nEndX = getSubBoardEndX();
			int nEndY = getSubBoardEndY();

			for (int x = nStartX; x < nEndX; x++)
			{
				for (int y = nStartY; y < nEndY; y++)
				{
					int key = (int)(MapSize.x * y + x);
					Tile elemBearTile = elemBearLayer.Tiles[key];
					if (elemBearTile == null)
					{
						continue;
					}
                    Tile transTile = transLayer.Tiles[key];
                    if (transTile != null)
                    {
                        continue;
                    }
                    if (!bFirst)
                    {
                        bFirst = true;
                        AudioManager.instance.PlayRabbit2Sound();
                    }
                    ParticleEffectObj ppeffect = ParticleEffectObj.CreateAndShow(elemBearTile, enumParticleEffectType.EnumPSEffectType_SAVEELEMBEAR);
                    float ftime = 1.2f;
					ppeffect.delayRemoveEffect(ftime);
                    addTileScore(elemBearTile);
                    LevelDataMapUtil.instance.addCollectTargetNum(elemBearTile.m_strTag, 1);

					GameObject goTile = elemBearTile.gameObject;
					DestroyObject(goTile);
					elemBearLayer.Tiles[key] = null;

                    UnityEngine.Vector2 posTargetElem = ppeffect.gameObject.transform.position;
                    // The tag is read after DestroyObject; Unity destroys objects at the end of
                    // the frame, so it can still be read here.
                    StartCoroutine(delayDealBearFun(elemBearTile.gameObject.tag, posTargetElem, ftime));
					break;
				}
			}
		}
        /// <summary>
        /// After the effect, resets the stable timer so end-of-level checks wait for the flight,
        /// then starts the flight.
        /// </summary>
        public IEnumerator delayDealBearFun(string strTag, UnityEngine.Vector2 effectPos, float ftime)
        {
            yield return new WaitForSeconds(ftime);
            m_fStableTime = 0f;
            playCollectTargetEffect(strTag, effectPos);
        }
                                                
                                                
        /// <summary>
        /// Plays the bear's release effect for 0.9 s at the bear's anchor tile, then flies its tag
        /// to the UI.
        /// </summary>
        private void useBearEffect(BEAR bear)
        {
            TileLayer bearLayer = SodaUtil.getLayerByName(TileLayerNames.BEAR);
            int key = (int)(MapSize.x * bear.grid.nRow + bear.grid.nCol);
            Tile tileTarget = bearLayer.Tiles[key];
            ParticleEffectObj ppeffect = ParticleEffectObj.CreateAndShow(bear, tileTarget, enumParticleEffectType.EnumPSEffectType_BEAR);
            float ftime = 0.9f;
            m_fStableTime = 0f;
            ppeffect.delayRemoveEffect(ftime);

            UnityEngine.Vector2 posTargetElem = ppeffect.gameObject.transform.position;
            StartCoroutine(delayDealBearFun(tileTarget.gameObject.tag, posTargetElem, ftime));
        }

		/// <summary>
		/// Takes out the first bear whose bFindFlag is set: effect, score, target count, destroy,
		/// clear the anchor slot and remove it from m_bears. The break after RemoveAt limits this
		/// to one bear per call, which also keeps the loop index valid.
		/// </summary>
		private void removeBears()
		{

            TileLayer bearLayer = SodaUtil.getLayerByName(TileLayerNames.BEAR);
            if (bearLayer == null)
            {
                return;
            }
            int nbearNums = m_bears.Count;
            for (int i = 0; i < nbearNums; i++)
            {
                BEAR bear = m_bears[i];
                bool bfind = bear.bFindFlag;
                if (!bfind)
                {
                    continue;
                }
                int nkey = (int)(MapSize.x * bear.grid.nRow + bear.grid.nCol);
                Tile bearTile = bearLayer.Tiles[nkey];
                if (bearTile == null)
                {
                    CookieLog.Log("error!! remove bear");
                    continue;
                }

                useBearEffect(bear);
                addTileScore(bearTile);
                LevelDataMapUtil.instance.addCollectTargetNum(bearTile.m_strTag, 1);
                GameObject bearGo = bearTile.gameObject;
                DestroyObject(bearGo);
                bearLayer.Tiles[nkey] = null;
                // Removing from the list is what stops the same bear from being handled again on
                // the next frame.
                m_bears.RemoveAt(i);
                break;
            }
		}
        /// <summary>
        /// Second stage of a T prop. Each 2T prop in the live window that is not already marked
        /// fires through useProp and becomes a plain element type, so it goes off exactly once
        /// more. Runs only on a stable grid.
        /// </summary>
        private void UpdateProp2T()
        {
            if (!m_bGridStableFlag)
            {
                return;
            }
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            if (elemLayer == null)
            {
                return;
            }
            int nStartX = getSubBoardStartX();
            int nStartY = getSubBoardStartY();
            int nEndX = getSubBoardEndX();
            int nEndY = getSubBoardEndY();
            for (int c = nStartX; c < nEndX; c++)
            {
                for (int r = nStartY; r < nEndY; r++)
                {
                    int key = (int)(MapSize.x * r + c);
                    Tile tileElem = elemLayer.Tiles[key];
                    if (tileElem == null)
                    {
                        continue;
                    }
                    enumPROPTYPE type = tileElem.m_enumPropType;
                    if(type == enumPROPTYPE.PropType_2T)
                    {
                        if (tileElem.m_bIsNeedRemove)
                        {
                            continue;
                        }
                        SodaUtil.useProp(tileElem);
                        tileElem.m_enumPropType = enumPROPTYPE.PropType_NULL;
                    }
                }
            }
        }

        /// <summary>
        /// Marks for removal, with type 31, every element across the whole map that a colour bomb
        /// flagged with m_bUsedProp5Flag. The flag is cleared, so each element is marked once.
        /// </summary>
        private void RemoveProp5Elem()
        {
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            if (elemLayer == null)
            {
                return;
            }

            int nProp5Nums = 0;
            for (int c = 0; c < MapSize.x; c++)
            {
                for (int r = 0; r < MapSize.y; r++)
                {
                    int key = (int)(MapSize.x * r + c);
                    Tile tileElem = elemLayer.Tiles[key];
                    if (tileElem == null)
                    {
                        continue;
                    }
                    if (!tileElem.m_bUsedProp5Flag)
                    {
                        continue;
                    }
                    tileElem.m_bUsedProp5Flag = false;
                    tileElem.m_nRemoveType = 31;
                    SodaUtil.markTileNeedRemove(ref tileElem);
                }
            }
        }
        /// <summary>
        /// Turns off the bounce flag of every element in the whole layer that already sits in a
        /// match after the drop.
        /// </summary>
        private void CheckNeedBounceElems()
        {
			TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
			List<Tile> localChainList = new List<Tile>();
			foreach(Tile tileItor in elemLayer.Tiles)
			{
                if (tileItor == null)
                {
                    continue;
                }
				localChainList.Clear();
				bool bflag = SodaUtil.checkSelfMatch(tileItor, localChainList);
				if(bflag)
				{
					tileItor.m_bEnableBounceFlag = false;
				}
			}
        }

        /// <summary>
        /// Input is accepted only on a stable grid, outside fish-prop time, while running with
        /// moves left and before a win.
        /// </summary>
        private bool isMoveOperateEnable()
        {
			if(m_bUseFishPropTime || !m_bGridStableFlag) 
			{
				return false;
			}
			if(m_enumGameStatus == enumGameStatus.STATUS_RUNNING && LevelDataMapUtil.instance.m_nCurMoves > 0 && !m_bWin)
			{
				return true;
			}
			return false;
        }
        /// <summary>
        /// Snaps settled plain elements back to their cell centre when they are more than 0.5 units
        /// away, skipping marked tiles and tiles still in a prop slide. Returns whether any tile
        /// was moved, and logs each snap with its key.
        /// </summary>
        private bool checkElemPosErrorBug()
        {
            bool bret = false;
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            int nStartX = getSubBoardStartX();
            int nStartY = getSubBoardStartY();
            int nEndX = getSubBoardEndX();
            int nEndY = getSubBoardEndY();
            for (int c = nStartX; c < nEndX; c++)
            {
                for (int r = nStartY; r < nEndY; r++)
                {
                    int key = (int)(MapSize.x * r + c);
                    Tile tileSrc = elemLayer.Tiles[key];
                    if (tileSrc == null)
                    {
                        continue;
                    }
                    if (tileSrc.m_bIsNeedRemove)
                    {
                        continue;
                    }
                    if (!tileSrc.m_bMovePropElemComplete)
                    {
                        continue;
                    }
                    if (tileSrc.m_enumPropType != enumPROPTYPE.PropType_NULL)
                    {
                        continue;
                    }
                    UnityEngine.Vector2 posExact = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(c, r));
                    UnityEngine.Vector2 posTile = tileSrc.gameObject.transform.position;
                    float fdis = UnityEngine.Vector2.Distance(posExact, posTile);
                    if (fdis > 0.5f)
                    {
                        bret = true;
                        tileSrc.gameObject.transform.position = posExact;
                        CookieLog.Log("--------checkElemPosErrorBug--------" + key );
                    }
                }

            }
            return bret;
        }
		//showtips
		private void Update()
        {
            // Each frame: end screens if the level is over, input if allowed, a stability scan of
            // the live window, then win, sub-level and big-board progress, autorun and, on a
            // stable frame, the removal pipeline, drops, end-of-turn growth, shuffle and hints.
            // Early returns split this into stages, and later stages run only while the earlier
            // ones leave the grid stable.
            if (m_bGuidTime == true)
            {
                return;
            }
            if (LevelDataMapUtil.instance.m_bSwitchSubLevelFlag)
            {
                return;
            }
            m_fPlayingTime += Time.deltaTime;
            // On levels with several sub-levels the first 2 s of play are skipped, and a board
            // left from another map index does nothing.
            if ((m_fPlayingTime < 2.0f && LevelDataMapUtil.instance.m_nTotalSubLevelNum > 1)
                || m_nSubLevelIndex != LevelDataMapUtil.instance.m_nCurMapIndex)
            {
                return;
            }
            m_bPlayLandedSound = false;
            m_bPlayTargetHitUISoundEffect = false;
            // End screens show once: after 0.3 s of stability for the mice-escape ending, 0.5 s
            // for the normal one. m_bShowGameOverUI stops repeats.
            if (m_enumGameStatus == enumGameStatus.STATUS_OVER_MICERUNAWAY && m_fStableTime > 0.3f)
            {
                if (m_bShowGameOverUI == false)
                {
                    LevelDataMapUtil.instance.m_GameSceneUI.ShowOutMove(ref LevelDataMapUtil.instance.m_targetInfoList, true);
                    m_bShowGameOverUI = true;
                }
                return;
            }
            if (m_enumGameStatus == enumGameStatus.STATUS_OVER && m_fStableTime > 0.5f)
            {
                if (m_bShowGameOverUI == false)
                {
                    if (!m_bWin)
                    {
                        LevelDataMapUtil.instance.m_GameSceneUI.ShowOutMove(ref LevelDataMapUtil.instance.m_targetInfoList, false);
                        Util.FLURRYPARAM failParam = new Util.FLURRYPARAM();
                        failParam.reset();
                        failParam.nGameLevelID = LevelDataMapUtil.instance.m_nLevelID;
                        Util.setFlurryInfo("failed_any", failParam);
                        // Event names carry the level ID padded to three digits, so level 7 gives
                        // "fail007".
                        string strFailEvent = string.Format("fail{0:000}", LevelDataMapUtil.instance.m_nLevelID);
                        Util.setFlurryInfo(strFailEvent, failParam);
                    }
                    else
                    {
                        // The max passed level and the best score are read before the score is
                        // saved. A level above it counts as newly passed.
                        int nMaxPassedLevel = DBHandler.instance.GetMaxPassedLevel();
                        // Stars for this run are compared with stars for the earlier best score to
                        // choose how the level-select screen opens: a level above the max passed
                        // counts as new, more stars count as an upgrade, otherwise nothing is
                        // marked.
                        int nScore = m_nTotalScore;
                        int nStars = LevelDropParamLoader.getInstance().getStarByScore(LevelDataMapUtil.instance.m_nLevelID, nScore);
                        if (LevelDataMapUtil.instance.m_GameSceneUI != null)
                        {
                            int nBestScore = DBHandler.instance.GetScore(LevelDataMapUtil.instance.m_nLevelID);
                            DBHandler.instance.SaveLevelScore(LevelDataMapUtil.instance.m_nLevelID, nScore);
                            int nBestStars = LevelDropParamLoader.getInstance().getStarByScore(LevelDataMapUtil.instance.m_nLevelID, nBestScore);
                            if (LevelDataMapUtil.instance.m_nLevelID > nMaxPassedLevel)
                            {
                                RamData.enterSelectLevel = EnterSelectLevel.PassNewLevel;
                            }
                            else if (nStars > nBestStars)
                            {
                                RamData.enterSelectLevel = EnterSelectLevel.MoreStars;
                            }
                            else
                            {
                                RamData.enterSelectLevel = EnterSelectLevel.None;
                            }
                            LevelDataMapUtil.instance.m_GameSceneUI.ShowLevelComplete(nStars, nScore);
                            Util.FLURRYPARAM winParam = new Util.FLURRYPARAM();
                            winParam.reset();
                            winParam.nGameLevelID = LevelDataMapUtil.instance.m_nLevelID;
                            winParam.nWinGameRestMoves = LevelDataMapUtil.instance.m_nCurMoves;
                            winParam.nStars = nStars;
                            Util.setFlurryInfo("winned_any", winParam);
                            string strWinEvent = string.Format("win{0:000}", LevelDataMapUtil.instance.m_nLevelID);
                            Util.setFlurryInfo(strWinEvent, winParam);
                        }
                    }
                }
                m_bShowGameOverUI = true;
                return;
            }
         
            if (isMoveOperateEnable())
            {
                // The held-button handler also runs on the press frame, right after
                // onLeftMouseDown. The zero drag distance keeps it from swapping then.
                if (Input.GetMouseButtonDown(0))
                {
                    onLeftMouseDown();
                }

                if (Input.GetMouseButtonUp(0))
                {
                    onLeftMouseUp();
                }

                if (Input.GetMouseButton(0))
                {
                    onLeftMouseDownMove();
                }

                if (Input.GetMouseButtonDown(2))
                {
                    onMiddleMouseDown();
                }
            }
            TileLayer tileLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            if (tileLayer == null)
            {
                return;
            }
            m_fCheckShuffleTime += Time.deltaTime;
            // Assume stable, then look for any tile that is not.
            m_bGridStableFlag = true;
            bool bAllProp5Complete = true;
            bool bAllPropMoveComplete = true;
            int nStartCol = 0;
            int nStartRow = 0;
            int nEndCol = (int)MapSize.x;
            int nEndRow = (int)MapSize.y;

            // On a big board only the current 9x9 window is scanned.
            if (m_bBigBoardFlag == true)
            {
                subBoardInfo subinfo = m_listSubBoardInfos[m_nCurSubBoardIndex];
                nStartCol = subinfo.m_nStartx;
                nStartRow = subinfo.m_nStarty;
                nEndCol = nStartCol + 9;
                nEndRow = nStartRow + 9;
            }

            for (int nCol = nStartCol; nCol < nEndCol; nCol++)
            {
                for (int nRow = nStartRow; nRow < nEndRow; nRow++)
                {
                    // The key is row-major. For example, on a board 9 wide, column 3 of row 2 gives key 21.
                    int nkey = (int)(MapSize.x * nRow + nCol);
					Tile tile = tileLayer.Tiles[nkey];
                    if (tile == null)
                    {
                        continue;
                    }
                    // After 0.5 s of stability, a 2T prop still marked for removal is unmarked,
                    // because the removal passes here skip 2T props.
                    if (m_fStableTime > 0.5f)
                    {
                        if (tile.m_bIsNeedRemove && tile.m_bHasRemoved)
                        {
                            CookieLog.Log("--2----?????????----" + nkey);
                        }
                        if (tile.m_bIsNeedRemove && tile.m_enumPropType == enumPROPTYPE.PropType_2T)
                        {
                            CookieLog.Log("--3----?????????----" + nkey);
                            tile.m_bIsNeedRemove = false;
                            tile.m_bHasRemoved = false;
                        }
                    }
                    // Completion flags are only gathered from tiles scanned before the first
                    // unsettled one. Once that tile is found the grid is unstable, and the
                    // pipeline below is skipped anyway.
                    if (!tile.m_bUseProp5Complete)
                    {
                        bAllProp5Complete = false;
                    }
					if (!tile.m_bMovePropElemComplete)
					{
						bAllPropMoveComplete = false;
					}
					int nPathLength = tile.m_dropPath.Count;
					// 2T props never hold the grid unstable. On level ID 135 the grid also counts
					// as unstable for as long as the fish prop is active.
					bool bTileUnstable = !tile.m_bStableFlag && !(tile.m_enumPropType == enumPROPTYPE.PropType_2T);
					bool bextraCond = LevelDataMapUtil.instance.m_nLevelID == 135 && m_bUseFishPropTime;
					if(bTileUnstable || bextraCond)
                    {
						if(tile.m_bIsNeedRemove &&  tile.m_dropPath.Count > 0)
                        {
							CookieLog.Log("----...... " + tile.m_dropPath.Count);
						}

                        m_bGridStableFlag = false;
                        break;
                    }
                }
                if (!m_bGridStableFlag)
                {
                    break;
                }
            }

            // The timers run while stable and drop to zero on any unstable frame, so every
            // threshold below means that many seconds of unbroken stability.
            if (m_bGridStableFlag)
            {
                m_fStableTime += Time.deltaTime;
                m_fShowMatch3TipTime += Time.deltaTime;
				m_fCheckPosErrorTime += Time.deltaTime;
			}
            else
            {
                m_fStableTime = 0f;
                m_fShowMatch3TipTime = 0f;
				m_fCheckPosErrorTime = 0f;
            }


            if (m_enumGameStatus != enumGameStatus.STATUS_AUTORUN &&
                    m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
            {
                return;
            }

            // Meeting the targets sets m_bWin, which stops input and leads to autorun or the end
            // screen below.
            bool bLevelTargetFinished = LevelDataMapUtil.instance.isLevelTargetFinished();
            if (bLevelTargetFinished)
            {
                m_bWin = true;
            }
            else if (m_bBigBoardFlag == true)
            {
                if (m_bBigBoardMovingFlag == true)
                {
                    return;
                }
                // A big board moves to the next window after 0.85 s of stability once the current
                // window's targets are done.
                if (m_fStableTime > 0.85f)
                {
                    checkBigBoardMove();
                }
            }
            else 
            {
                // Sub-levels: completion sets a waiting flag, and a later frame with 0.75 s of
                // stability and no fish prop starts the next sub-level.
                if (m_fStableTime > 0.75f && LevelDataMapUtil.instance.m_bWaitingPlayNextSubLevel && !m_bUseFishPropTime)
                {
                    LevelDataMapUtil.instance.m_bWaitingPlayNextSubLevel = false;
                    LevelDataMapUtil.instance.playNextSubLevel();
                    return;
                }
                else
                {
                    if (!LevelDataMapUtil.instance.m_bWaitingPlayNextSubLevel)
                    {
                        bool bf1 = LevelDataMapUtil.instance.isSubLevelTargetCompleted();
                        if (bf1)
                        {
                            LevelDataMapUtil.instance.m_bWaitingPlayNextSubLevel = true;
                        }
                    }
                }
            }
            // Out of moves: autorun ends after 0.6 s once auto props are done, a win ends after
            // 1.2 s so the last effects can play, and a loss ends at once. Winning with moves left
            // starts autorun with the blast effect.
            if (m_fStableTime > 0.5f && !m_bUseFishPropTime)
            {
                //游戏结束
                if (LevelDataMapUtil.instance.m_nCurMoves <= 0)
                {
                    if (m_enumGameStatus == enumGameStatus.STATUS_AUTORUN)
                    {
                        if (m_fStableTime > 0.6f && m_bUseAutoPropFinished)
                        {
                            m_enumGameStatus = enumGameStatus.STATUS_OVER;
                        }
                    }
                    else
                    {
                        //游戏结束
                        if (m_bWin)
                        {
                            if (m_fStableTime > 1.2f)
                            {
                                m_enumGameStatus = enumGameStatus.STATUS_OVER;
                            }
                        }
                        else
                        {
                            m_enumGameStatus = enumGameStatus.STATUS_OVER;
                        }
                    }
                }
                else if (LevelDataMapUtil.instance.m_nCurMoves > 0 && m_bWin
                    && m_enumGameStatus == enumGameStatus.STATUS_RUNNING)
                {
                    AudioManager.instance.PlayCookieBlastSound();
                    m_enumGameStatus = enumGameStatus.STATUS_AUTORUN;
                    m_fStableTime = 0f;
                    UnityEngine.Vector2 effectPos = UnityEngine.Vector2.zero;
                    SodaUtil.useEffect(effectPos, enumParticleEffectType.EnumPSEffectType_COOKIEBLAST);
                    m_bCookieBlastFlag = true;
                }
            }

            if (m_enumGameStatus == enumGameStatus.STATUS_AUTORUN && !m_bUseFishPropTime)
            {
                // Autorun uses one automatic prop per stable period: 2 s after the blast,
                // otherwise 0.3 s. When none is left and moves remain, the remaining moves are
                // turned into props.
                if ((m_bCookieBlastFlag == true && m_fStableTime >= 2.0f)
                    || (m_bCookieBlastFlag == false && m_fStableTime >= 0.3f))
                {
                    m_bCookieBlastFlag = false;
                    bool bflag = SodaUtil.useAutoProp();
                    if (!bflag && LevelDataMapUtil.instance.m_nCurMoves > 0 && m_fStableTime > 0.2f)
                    {
                        m_bAutoRowProp = true;
                        SodaUtil.restMoveToProp();
                        m_fStableTime = 0f;
                    }
                }
            }
			// Everything below changes the board, so it waits until the grid is stable, every prop
			// slide is done and all colour-bomb work has finished.
			if(!m_bGridStableFlag || !bAllPropMoveComplete || !bAllProp5Complete)
			{
				return;
			}


            bool bSelf = false;

            // Auto-matching is skipped from a swap of two wrapper props until the turn ends, so
            // their combined effect is not matched again.
            if (!m_bSwapTwoProp6Flag)
            {
                bSelf = SodaUtil.CheckAutoMatch();
            }

            // Fixed order: props on marked tiles fire, marked tiles and blockers are removed, then
            // bears, element bears and nuts are collected, and honeycombs are checked.
            RemoveMatch3();
            delAllNeedRemoveElems();

            //BearFlag
            SodaUtil.CheckBearFlag();

            removeBears();
			removeElemBears();
            removeNuts();


			SodaHoneycombUtil.CheckHoneycombFlag();


            // Colour-bomb targets are marked only after all colour-bomb work is complete.
            if (m_bCheckUseProp5 && bAllProp5Complete)
            {
                m_bCheckUseProp5 = false;
                RemoveProp5Elem();
            }
            // Removal above may have made the grid unstable; in that case drops wait for the next
            // stable frame.
            if (!m_bGridStableFlag)
            {
                return;
            }
			if(m_bTwoProp5Time)
			{
				return;
			}
            // Old tiles fall first, then new ones spawn, then soda elements. Afterwards, tiles
            // already in a match lose their bounce.
            SodaUtil.dropOldElement_newFunc();
			
            SodaUtil.dropNewElement();
            SodaUtil.sodaNewElement();
            CheckNeedBounceElems();
		
			if(m_bUseFishPropTime)
			{
				return;
			}

            // End of turn: one pass after a spent move and 0.25 s of stability, while running.
            if (m_bOperateFlag && m_bGridStableFlag && m_fStableTime > 0.25f
                && m_enumGameStatus == enumGameStatus.STATUS_RUNNING)
            {
                m_bSwapTwoProp6Flag = false;
                m_bOperateFlag = false;
                if (LevelDataMapUtil.instance.m_nCurMoves > 0 && bLevelTargetFinished == false)
                {
                    // Praise by turn total: above 10 super, above 7 perfect, above 5 great. For
                    // example, a five-plus swap (5) followed by a T on the other tile (3) makes 8,
                    // which earns perfect.
                    if (this.m_nAutoMatchNum > 10)
                    {
											AudioManager.instance.PlaySuperSound();
                        m_fStableTime = 0f;
                        UnityEngine.Vector2 effectPos = UnityEngine.Vector2.zero;
                        SodaUtil.useEffect(effectPos, enumParticleEffectType.EnumPSEffectType_SUPER);
                    }
                    else if (this.m_nAutoMatchNum > 7)
                    {
											AudioManager.instance.PlayPerfectSound();
                        m_fStableTime = 0f;
                        UnityEngine.Vector2 effectPos = UnityEngine.Vector2.zero;
                        SodaUtil.useEffect(effectPos, enumParticleEffectType.EnumPSEffectType_PERFECT);
                    }
                    else if (this.m_nAutoMatchNum > 5)
                    {
											AudioManager.instance.PlayGreatSound();
                        m_fStableTime = 0f;
                        UnityEngine.Vector2 effectPos = UnityEngine.Vector2.zero;
                        SodaUtil.useEffect(effectPos, enumParticleEffectType.EnumPSEffectType_GREAT);
                    }
                    else
                    {
                    }
                }
                m_nAutoMatchNum = 0;
                // Each spreading blocker grows unless some of it was cleared this turn; the flag
                // is used up either way.
                if (m_bRemoveNetTerrainFlag)
                {
                    m_bRemoveNetTerrainFlag = false;
                }
                else
                {
                    SodaUtil.growNetTerrain();
                }
                
                if (m_bDelWhiteCocFlag)
                {
                    m_bDelWhiteCocFlag = false;
                }
                else
                {
                    SodaUtil.growWhiteCoc();
                }
                
                if(m_bDelBlackCocFlag)
                {
                    m_bDelBlackCocFlag = false;
                }
                else
                {
                    SodaUtil.growBlackCoc();
                }

                SodaUtil.updateGingerPos();
                SodaUtil.UpdateWheelElem();
                SodaConveyorUtil.updateConveyors(this);
            }
            if (m_bGridStableFlag)
            {
				SodaUtil.updateGingerman();
            }
            // Idle animations for gingermen and nuts start after 2 s of stability.
            if (m_fStableTime > 2.0f)
            {
				SodaUtil.gingerManRandomBlink();
				SodaUtil.NutRandomAni();
            }

			if(m_bGridStableFlag)
			{
				UpdateProp2T();
			}

			if(m_bGridStableFlag)
            {
				// The count is read once before firing, and the list is cleared afterwards.
				for (int i = m_listActiveProp5s.Count, j = 0; j < i; j++)
				{
					Tile prop5Tile = m_listActiveProp5s[j];
					SodaUtil.useProp(prop5Tile);
				}
				m_listActiveProp5s.Clear();
			}

            if (m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
            {
                return;
            }
            // After a second of stability, and at most once a second, look for a possible move. If
            // none is found, the no-matches effect plays and the board shuffles 0.85 s later.
            if (m_fCheckShuffleTime > 1.0f && m_fStableTime > 1f)
            {
                m_fCheckShuffleTime = 0f;
                bool bFlag = SodaUtil.isMatch3Enable(out m_tileMatch3Src, out m_tileMatch3Des, true);

                if (bFlag)
                {
                    m_bTipEnable = true;
                }
                else
                {
                    m_bTipEnable = false;
                    m_nShuffleNum++;
                    AudioManager.instance.PlayOhohSound();
                    AudioManager.instance.PlayShuffleSound();
                    UnityEngine.Vector2 effectPos = UnityEngine.Vector2.zero;
                    SodaUtil.useEffect(effectPos, enumParticleEffectType.EnumPSEffectType_NOMATCHES);
                    StartCoroutine(delayShuffle(0.85f));
                }
                
            }
            // A hint shows after 6 s of stability, once 10 s of play have passed and a move is
            // known. ShowTipInfo's callbacks reset these flags when the flashing ends.
            if (m_fShowMatch3TipTime > 6f && !m_bShowTipInfoFlag && m_fPlayingTime > 10f && m_bTipEnable)
            {
                m_fShowMatch3TipTime = 0f;
                ShowTipInfo();
                m_bShowTipInfoFlag = true;
            }
		}
        /// <summary>
        /// Moves a big board on to the next window when the current one is cleared and is not the
        /// last. It hides the old cell map, shows a mask and tweens the board for 1.8 s. The tween
        /// callback builds the new cell map and lets play resume, and the mask hides at 1.9 s.
        /// </summary>
        private void checkBigBoardMove()
        {
            bool bflag = isSubBoardTargetCompleted();
            if (!bflag)
            {
                return;
            }
            int nCount = m_listSubBoardInfos.Count;
            if (m_nCurSubBoardIndex == nCount - 1)
            {
                return;
            }
            m_nCurSubBoardIndex++;

            HideCellMapInfo();

            LevelDataMapUtil.instance.m_goBigBoardMoveMask.SetActive(true);
            
            subBoardInfo subInfo = m_listSubBoardInfos[m_nCurSubBoardIndex];
            float fcent_x = subInfo.m_nCentx;
            float fcent_y = subInfo.m_nCenty;
            m_bBigBoardMovingFlag = true;
            // The target is (8.5 − centre x, 8.5 − centre y). For example, a window centred at
            // (13, 4) moves the board to (−4.5, 4.5).
            UnityEngine.Vector3 destVec = new UnityEngine.Vector3(9f - fcent_x - 0.5f, 9 - fcent_y - 0.5f, 0f);
            LTDescr ltdescr = LeanTween.move(this.gameObject, destVec, 1.8f);
            ltdescr.setOnComplete(() =>
            {
                InitBigBoardCellMap(m_nCurSubBoardIndex);
                m_bBigBoardMovingFlag = false;
            });

            StartCoroutine(delayHideBigBoardMoveMaskFun(1.9f));
        }

        /// <summary>
        /// On a jam level, a window is done when every cell in it has jam. On other levels it is
        /// done when no cell in it holds a bear, chocolate, net terrain or element bear tile.
        /// Always false on a normal board.
        /// </summary>
        public bool isSubBoardTargetCompleted()
        {
            if (!m_bBigBoardFlag)
            {
                return false;
            }
            TileLayer bearsLayer = SodaUtil.getLayerByName(TileLayerNames.BEAR);
            TileLayer cocLayer = SodaUtil.getLayerByName(TileLayerNames.COC);
            TileLayer netTerrainLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);
            TileLayer elemBearLayer = SodaUtil.getLayerByName(TileLayerNames.ELEMBEAR);
			TileLayer jamLayer = SodaUtil.getLayerByName(TileLayerNames.JAM);
			bool bJamLevel = LevelTargetInfoLoader.getInstance().isJamLevel(LevelDataMapUtil.instance.m_nLevelID);
            int nStartX = getSubBoardStartX();
            int nStartY = getSubBoardStartY();
            int nEndX = getSubBoardEndX();
            int nEndY = getSubBoardEndY();
            for (int c = nStartX; c < nEndX; c++)
            {
                for (int r = nStartY; r < nEndY; r++)
                {
                    int key = (int)(GetInstance().MapSize.x * r + c);
					Tile jamTile = jamLayer.Tiles[key];
					if(bJamLevel)
					{
						if(jamTile == null)
						{
							return false;
						}
					}
					else
					{
						Tile bearTile = bearsLayer.Tiles[key];
						Tile cocTile = cocLayer.Tiles[key];
						Tile netTerrainTile = netTerrainLayer.Tiles[key];
						Tile elemBearTile = elemBearLayer.Tiles[key];
						if (bearTile != null || cocTile != null || netTerrainTile != null || elemBearTile != null)
						{
							return false;
						}
					}
                }
            }
            return true;
        }

        /// <summary>
        /// Appends every shuffle-eligible element of the live window, as judged by isBaseElem, to
        /// the caller's list in column-major order.
        /// </summary>
        public void getAllBasicTiles(ref List<Tile> allBasicTiles)
        {
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            int nStartX = getSubBoardStartX();
            int nStartY = getSubBoardStartY();
            int nEndX = getSubBoardEndX();
            int nEndY = getSubBoardEndY();
            for (int c = nStartX; c < nEndX; c++)
            {
                for (int r = nStartY; r < nEndY; r++)
                {
                    int key = (int)(GetInstance().MapSize.x * r + c);
                    bool bflag = isBaseElem(key);
                    if (bflag)
                    {
                        Tile tile = elemLayer.Tiles[key];
                        allBasicTiles.Add(tile); 
                    }
                }
            }
        }

        /// <summary>
        /// Rearranges plain elements when no move exists, planting a near-match so the board gets a
        /// move when it can. It finds a straight run of at least four basic cells, picks a colour
        /// with at least three tiles, and moves three of them into the run. The other tiles are
        /// paired first half with second half and swapped in memory, keeping only swaps that make
        /// no ready match. Animations then play for the planted pairs and the kept pairs, and
        /// single moves play for everything left over.
        /// </summary>
        void shuffle()
        {
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);

            List<Tile>  allBasicTiles = new List<Tile>();
            getAllBasicTiles(ref allBasicTiles);
            //找一个合适的4连地砖
			bool bFindShuffle = false;
			

			List<Grid> gridChain = new List<Grid>();
			// The search starts at a random index in the first half and goes forward, then falls
			// back to the indices before that start.
			int nSearchStart = UnityEngine.Random.Range(0, allBasicTiles.Count / 2);
			for (int i = nSearchStart; i < allBasicTiles.Count; i++) 
			{
				gridChain.Clear();
				Tile tile = allBasicTiles[i];
				bFindShuffle = canMatch3ShufflePos(ref tile, gridChain);
				if(bFindShuffle)
				{
					break;
				}
			}
			if (!bFindShuffle) 
			{
				for (int i = nSearchStart - 1; i >= 0; i--) 
				{
					gridChain.Clear();
					Tile tile = allBasicTiles[i];
					bFindShuffle = canMatch3ShufflePos(ref tile, gridChain);
					if(bFindShuffle)
					{
						break;
					}
				}
			}

			if (!bFindShuffle) 
			{
	            CookieLog.Log("error! --- !bFind shuffle");
			}

            Dictionary<string, int> tagDic = new Dictionary<string, int>();
            //统计类型数量
            for (int i = 0; i < allBasicTiles.Count; i++)
            {
                string strtag = allBasicTiles[i].gameObject.tag;
                if (tagDic.ContainsKey(strtag))
                {
                    tagDic[strtag]++;
                }
                else
                {
                    tagDic.Add(strtag, 1);
                }
            }
            string strMatchType = string.Empty;
            // The match colour is the first tag the dictionary yields with at least three tiles.
            // If there is none, no run is planted.
            foreach (string strItem in tagDic.Keys)
            {
                if (tagDic[strItem] >= 3)
                {
                    strMatchType = strItem;
                    break;
                }
            }
			if (strMatchType == string.Empty)
			{
			    bFindShuffle = false;
				CookieLog.Log("error! --- strMatchType == null ");
			}

			Stack<SwapGrid> itorSwapStack = new Stack<SwapGrid>();
			List<SwapGrid> lstSwapGrid = new List<SwapGrid>();
			List<Tile> lstForEnd = new List<Tile>();
			List<Tile> lstForHeadUse = new List<Tile>();
			
            int ncountOfType = 0;
            Tile[] arrSwapTiles = new Tile[3];

			// The planted tiles are run cells 0 and 3 and either cell 1 or cell 2,
			// chosen 50/50. For example, chain cells 0, 1 and 3 give a gap of one cell that the
			// player can fill.
			int nRandVal = UnityEngine.Random.Range(0, 100);
			int nGapIndex = 2;
			if (nRandVal < 50)
			{
				nGapIndex = 1;
			}
			Tile[] matchForSure = new Tile[3];
			
			if (bFindShuffle)
			{
				int nFirstKey = (int)(MapSize.x * gridChain[0].nRow + gridChain[0].nCol);
				int nFourthKey = (int)(MapSize.x * gridChain[3].nRow + gridChain[3].nCol);
				matchForSure[0] = elemLayer.Tiles[nFirstKey];
				matchForSure[2] = elemLayer.Tiles[nFourthKey];
				if(nGapIndex == 2)
				{
					int nMiddleKey = (int)(MapSize.x * gridChain[1].nRow + gridChain[1].nCol);
					matchForSure[1] = elemLayer.Tiles[nMiddleKey];
				}
				else
				{
					int nMiddleKey = (int)(MapSize.x * gridChain[2].nRow + gridChain[2].nCol);
					matchForSure[1] = elemLayer.Tiles[nMiddleKey];
				}
			}
			// Tiles outside the plan go to lstForHeadUse for pairing.
			for (int i = 0; i < allBasicTiles.Count; i++)
			{
				Tile swapTile = allBasicTiles[i];
				if (bFindShuffle)
				{
					// The three planted run cells and up to three match-colour tiles are kept out of the
					// random pairing.
					if (swapTile == matchForSure[0] || swapTile == matchForSure[1] || swapTile == matchForSure[2])
					{
						CookieLog.Log("123123------123123");
						continue;
					}
					if (swapTile.gameObject.tag == strMatchType && ncountOfType < 3) 
					{
						arrSwapTiles[ncountOfType] = swapTile;
						ncountOfType++;
						continue;
					}
				}
				lstForHeadUse.Add(swapTile);
			}


			// The match-colour tiles trade places in memory with the three planted cells. A
			// planted cell with no match tile to trade goes to the single-move list.
			if (bFindShuffle)
			{
				bool bTrueflag = false;
				for (int i = 0; i < 3; i++) 
				{
					if(arrSwapTiles[i] != null)
					{
						SodaUtil.swapTileInMemory(ref arrSwapTiles[i], ref matchForSure[i]);
					}
					else
					{
						lstForEnd.Add(matchForSure[i]);
					}
				}
			}
			int ncountHead = lstForHeadUse.Count;
			int nCountStart = 0;
			int nCountEnd = 0;

			for (int i = 0; i < nCountStart; i++)
			{
				lstForEnd.Add(lstForHeadUse[i]);
			}
			for (int i = ncountHead - nCountEnd; i < ncountHead; i++)
			{
				lstForEnd.Add(lstForHeadUse[i]);
			}

			// Pairing: tile i swaps with tile i + n/2. For example, 9 tiles give pairs (0,4),
			// (1,5), (2,6) and (3,7), and tile 8 goes to the single-move list.
			int nHalfCount = ncountHead / 2 - nCountStart;
			if (ncountHead % 2 == 1)
			{
				lstForEnd.Add(lstForHeadUse[ncountHead - 1]);
			}
			for (int i = nCountStart; i < nHalfCount; i++)
			{
				Tile tileSrc = lstForHeadUse[i];
				Tile tileDes = lstForHeadUse[i + ncountHead / 2];
				Grid gridSrc = new Grid(tileSrc.m_nRow, tileSrc.m_nCol);
				Grid gridDes = new Grid(tileDes.m_nRow, tileDes.m_nCol);
				
				// Trial swap in memory. A pair that makes a match is swapped back, and both tiles
				// go to single moves.
				SodaUtil.swapTileInMemory(ref tileSrc, ref tileDes);
				bool bSelfMatch = checkSelfMatch(tileSrc);
				bSelfMatch |= checkSelfMatch(tileDes);
				if (!bSelfMatch)
				{
					SwapGrid itemStruct;
					itemStruct.src = gridSrc;
					itemStruct.des = gridDes;
					lstSwapGrid.Add(itemStruct);
					itorSwapStack.Push(itemStruct);
				}
				else
				{
					SodaUtil.swapTileInMemory(ref tileSrc, ref tileDes);
					lstForEnd.Add(lstForHeadUse[i]);

					
					lstForEnd.Add(lstForHeadUse[i + ncountHead / 2]);
				}
			}


            if (bFindShuffle)
            {
				for (int i = 0; i < 3; i++) 
				{
					if(arrSwapTiles[i] != null)
					{
						SodaUtil.SuffleSwapTwoTile(ref arrSwapTiles[i], ref matchForSure[i]);
					}
				}
            }
			int nkeyCount0 = 0;

			// Kept pairs are read back from the layer by their original cells, since the memory
			// swap has already moved the tiles.
			for (int i = 0, j = lstSwapGrid.Count; i < j; i++)
			{   //这个地方交换
				Grid gridSrc = lstSwapGrid[i].src;
				Grid gridDes = lstSwapGrid[i].des;
				int nSrckey = (int)(MapSize.x * gridSrc.nRow + gridSrc.nCol);
				int nDeskey = (int)(MapSize.x * gridDes.nRow + gridDes.nCol);
				Tile tileSrc = elemLayer.Tiles[nSrckey];
				Tile tileDes = elemLayer.Tiles[nDeskey];
                nkeyCount0 += 2;
                
				SodaUtil.SuffleSwapTwoTile(ref tileSrc, ref tileDes);
			}

            // Each leftover tile gets its own shuffle move.
            for (int i = lstForEnd.Count, j = 0; j < i; j++)
            {
                Tile tileItor = lstForEnd[j];
                SodaUtil.SuffleSingleTile(ref tileItor);
            }
        }

		/// <summary>
		/// Tests a swap without keeping it: swap in memory, check both tiles, swap back. Null tiles
		/// give false.
		/// </summary>
		private bool checkSwapMatch(Tile pSrc, Tile pDes)
		{
			if (pSrc == null || pDes == null)
			{
				return false;
			}

			//judge
			SodaUtil.swapTileInMemory(ref pSrc, ref pDes);
			bool bFlag = checkSelfMatch(pSrc);
			bFlag |= checkSelfMatch(pDes);
			//judge
			SodaUtil.swapTileInMemory(ref pSrc, ref pDes);
			return bFlag;
		}

        private bool checkSelfMatch(Tile tile)
        {
            return isCanMatch3(tile);
        }

		/// <summary>
		/// Looks for a run of at least four basic cells through the tile, horizontal first. Chains
		/// are built outward, right or up first and then the other way, so they are sorted into
		/// board order before shuffle reads indices 0 and 3. For example, a tile at column 5 with
		/// basic cells in columns 3 to 8 builds 5,6,7,8,4,3, which sorts to 3 through 8.
		/// </summary>
		private bool canMatch3ShufflePos(ref Tile tile, List<Grid> gridChain)
		{
			gridChain.Clear();
			getShuffleChainH(ref tile, gridChain);
			int nChainCount = gridChain.Count;
			if (nChainCount >= 4)
			{
				gridChain.Sort((Grid p1, Grid p2) =>
				               {
					int nCmp = p1.nCol.CompareTo(p2.nCol);
					if (nCmp == 0)
					{
						return p1.nRow.CompareTo(p2.nRow);
					}
					return nCmp;
				});
				return true;
			}
			getShuffleChainV(ref tile, gridChain);
            nChainCount = gridChain.Count;
			if (nChainCount >= 4)
			{
                gridChain.Sort((Grid p1, Grid p2) =>
                {
                    int nCmp = p1.nRow.CompareTo(p2.nRow);
                    if (nCmp == 0)
                    {
                        return p1.nCol.CompareTo(p2.nCol);
                    }
                    return nCmp;
                });
				return true;
			}
			return false;
		}

		/// <summary>
		/// Collects the tile's cell and the unbroken basic cells to its right, then to its left, in
		/// the same row. It stops at the first non-basic cell or the board edge and ignores the
		/// window bounds.
		/// </summary>
		private void getShuffleChainH(ref Tile tile, List<Grid> gridChain)
		{
			gridChain.Clear();
			Grid iGrid0 = new Grid(tile.m_nRow, tile.m_nCol);
			gridChain.Add(iGrid0);
			int nrow = tile.m_nRow;
			int incol = tile.m_nCol + 1;
			while (incol < MapSize.x)
			{
				int nkey = (int)(nrow * MapSize.x + incol);
				if (isBaseElem(nkey))
				{
					Grid iGrid = new Grid(nrow, incol);
					gridChain.Add(iGrid);
					incol += 1;
				}
				else
				{
					break;
				}
			}
			incol = tile.m_nCol - 1;
			while (incol >= 0)
			{
				int nkey = (int)(nrow * MapSize.x + incol);
				if (isBaseElem(nkey))
				{
					Grid iGrid = new Grid(nrow, incol);
					gridChain.Add(iGrid);
					incol -= 1;
				}
				else
				{
					break;
				}
			}
		}
		/// <summary>
		/// Column version of the same walk: cells with higher rows first, then lower rows.
		/// </summary>
		private void getShuffleChainV(ref Tile tile, List<Grid> gridChain)
		{
			gridChain.Clear();
			Grid iGrid0 = new Grid(tile.m_nRow, tile.m_nCol);
			gridChain.Add(iGrid0);
			int ncol = tile.m_nCol;
			int inrow = tile.m_nRow + 1;
			while (inrow < MapSize.y)
			{
				int nkey = (int)(inrow * MapSize.x + ncol);
				if (isBaseElem(nkey))
				{
					Grid iGrid = new Grid(inrow, ncol);
					gridChain.Add(iGrid);
					inrow++;
				}
				else
				{
					break;
				}
			}
			inrow = tile.m_nRow - 1;
			while (inrow >= 0)
			{
				int nkey = (int)(inrow * MapSize.x + ncol);
				if (isBaseElem(nkey))
				{
					Grid iGrid = new Grid(inrow, ncol);
					gridChain.Add(iGrid);
					inrow--;
				}
				else
				{
					break;
				}
			}
		}

		/// <summary>
		/// A cell is basic when it holds a plain element (no prop type) with no net, net terrain,
		/// trans or cookie tile on it, and a tag without an underscore, nut, man or bird that is
		/// not a balloon, rainbow cake or pretzel. The ice and chocolate layers are not checked, so
		/// iced elements count. All five layers used must exist.
		/// </summary>
		public bool isBaseElem(int nkey)
		{
			TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
			TileLayer netLayer = SodaUtil.getLayerByName(TileLayerNames.NET);
			TileLayer netTerrainLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);
			TileLayer transLayer = SodaUtil.getLayerByName(TileLayerNames.TRANS);
			TileLayer cookieLayer = SodaUtil.getLayerByName(TileLayerNames.COOKIE);
			Tile elemTile = elemLayer.Tiles[nkey];
			if (elemTile == null)
			{
				return false;
			}
			if (elemTile.m_enumPropType != enumPROPTYPE.PropType_NULL)
			{
				return false;
			}
			if (netLayer.Tiles[nkey] != null || netTerrainLayer.Tiles[nkey] != null
				|| transLayer.Tiles[nkey] != null || cookieLayer.Tiles[nkey] != null)
			{
				return false;
			}
			string strTag = elemTile.m_strTag;
			if (strTag.Contains(MapBlockItemTag.UNDER_LINE)
			    || strTag.Contains(MapBlockItemTag.NUT)
			    || strTag.Contains(MapBlockItemTag.MAN)
			    || strTag.Contains(MapBlockItemTag.BIRD))
			{
				return false;
			}
			if (strTag == MapBlockItemTag.BALLOON)
			{
				return false;
			}
            if (strTag == MapBlockItemTag.RAINBOWCAKE)
            {
                return false;
            }
            if (strTag == MapBlockItemTag.PRETZEL)
            {
                return false;
            }
			
			return true;
		}

        //显示tips
        private void ShowTipInfo()
        {
            // Hint: fades the two tiles of a known move in and out (0.35 s steps, 6 repeats). It
            // is skipped when either tile is already marked for removal. Each tile's completion
            // restores its alpha and resets the tip state and timers, so the next hint needs fresh
            // time.
            if (m_tileMatch3Src == null || m_tileMatch3Des == null)
            {
                return;
            }
            if (m_tileMatch3Src.m_bIsNeedRemove || m_tileMatch3Des.m_bIsNeedRemove)
            {
                return;
            }
            LTDescr lTDescr0 = LeanTween.alpha(m_tileMatch3Src.gameObject, 0f, 0.35f).setRepeat(6).setLoopPingPong();
            LTDescr lTDescr1 = LeanTween.alpha(m_tileMatch3Des.gameObject, 0f, 0.35f).setRepeat(6).setLoopPingPong();

            lTDescr0.setOnComplete(() =>
                {
                    m_bTipEnable = false;
                    m_bShowTipInfoFlag = false;
                    m_fCheckShuffleTime = 0f;
                    m_fShowMatch3TipTime = 0f;
                    if (m_tileMatch3Src != null)
                    {
                        LeanTween.alpha(m_tileMatch3Src.gameObject, 1f, 0.1f);
                    }
                });
            lTDescr1.setOnComplete(() =>
                {
                    m_bTipEnable = false;
                    m_bShowTipInfoFlag = false;
                    m_fCheckShuffleTime = 0f;
                    m_fShowMatch3TipTime = 0f;
                    if (m_tileMatch3Des != null)
                    {
                        LeanTween.alpha(m_tileMatch3Des.gameObject, 1f, 0.1f);
                    }
                });

        }
        
        /// <summary>
        /// Callback form of the same reset, for a single tile passed as its GameObject.
        /// </summary>
        private void resetTileAlpha(object obj)
        {
            m_bTipEnable = false;
            m_bShowTipInfoFlag = false;
            m_fCheckShuffleTime = 0f;
            m_fShowMatch3TipTime = 0f;
            GameObject go = obj as GameObject;
            Tile tile = go.GetComponent(typeof(Tile)) as Tile;
            if (tile != null)
            {
                LeanTween.alpha(tile.gameObject, 1f, 0.1f);
            }
        }

        /// <summary>
        /// Stops a running hint: the tweens are cancelled with their completion callbacks run, then
        /// alpha goes back to 1. Does nothing when no hint is showing.
        /// </summary>
        private void HideTipInfo()
        {
            if (m_bShowTipInfoFlag == false)
            {
                return;
            }
            m_bTipEnable = false;
            m_bShowTipInfoFlag = false;
            m_fCheckShuffleTime = 0f;
            m_fShowMatch3TipTime = 0f;
            if (m_tileMatch3Src != null)
            {
                if (LeanTween.isTweening(m_tileMatch3Src.gameObject))
                {
                    LeanTween.cancel(m_tileMatch3Src.gameObject, true);
                }
                LeanTween.alpha(m_tileMatch3Src.gameObject, 1f, 0.1f);
            }
            if (m_tileMatch3Des != null)
            {
                if (LeanTween.isTweening(m_tileMatch3Des.gameObject))
                {
                    LeanTween.cancel(m_tileMatch3Des.gameObject, true);
                }
                LeanTween.alpha(m_tileMatch3Des.gameObject, 1f, 0.1f);
            }
        }
		/// <summary>
		/// Builds BEAR records from the bear layer: size from the tag, orientation, the list of
		/// covered cells, and the centre as the mean of the covered cells. The bear sprite is then
		/// centred over them at z -5. The same scan flags every gingerman element for updates.
		/// </summary>
		private void initBears()
		{
			TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM) ;

			TileLayer bearLayer = SodaUtil.getLayerByName(TileLayerNames.BEAR);
			if (bearLayer == null)
			{
				return;
			}
			for (int c = 0; c < this.MapSize.x; c++)
			{
				for (int r = 0; r < this.MapSize.y; r++)
				{
					int key = (int)(MapSize.x * r + c);
					// flag gingermen for updates
					Tile tileelem = elemLayer.Tiles[key];
					if (tileelem != null && tileelem.isGingerman())
					{
						tileelem.m_bUpdateGingermanFlag = true;
					}
					//bear
					Tile tile = bearLayer.Tiles[key];
					if (tile == null)
					{
						continue;
					}

					BEAR itorBear = new BEAR(false);
					itorBear.grid = new Grid(r, c);
					itorBear.useGrids = new List<Grid>();

                    string strTag = tile.m_strTag;
                    if (strTag == "bear1_2")
                    {
                        itorBear.width = 1;
                        itorBear.height = 2;
                    }
                    else if (strTag == "bear2_1")
                    {
                        itorBear.width = 2;
                        itorBear.height = 1;
                    }
                    else if (strTag == "bear2_4")
                    {
                        itorBear.width = 2;
                        itorBear.height = 4;
                    }
                    else if (strTag == "bear4_2")
                    {
                        itorBear.width = 4;
                        itorBear.height = 2;
                    }
                    else if (strTag == "bear3_6")
                    {
                        itorBear.width = 3;
                        itorBear.height = 6;
                    }
                    else if (strTag == "bear6_3")
                    {
                        itorBear.width = 6;
                        itorBear.height = 3;
                    }
                    else
                    {
                       
                    }

					// Wider than tall counts as horizontal; a square size would count as vertical.
					itorBear.bHorizontalFlag = false;
					if (itorBear.width > itorBear.height)
					{
						itorBear.bHorizontalFlag = true;
					}

					float fcenterCol = 0f;
					float fcenterRow = 0f;
					int nCellCount = 0;
					
					for (int ncol = 0; ncol < itorBear.width; ++ncol)
					{
						for (int nrow = 0; nrow < itorBear.height; ++nrow)
						{
							// A bear's cells go down in rows from its anchor and right in columns.
							// For example, bear2_1 at row 5, column 3 covers columns 3 and 4 of
							// row 5, with its centre at column 3.5.
							Grid itorUseGrid = new Grid(r - nrow, c + ncol);
							itorBear.useGrids.Add(itorUseGrid);
							fcenterCol += c + ncol;
							fcenterRow += r - nrow;
							nCellCount += 1;
						}
					}
					// For example, bear2_4 anchored at row 7, column 1 covers columns 1 and 2 over
					// rows 7 to 4, with its centre at column 1.5, row 5.5.
					itorBear.fCenterCol = fcenterCol / nCellCount;
					itorBear.fCenterRow = fcenterRow / nCellCount;
					m_bears.Add(itorBear);

                    initBearSprite(tile);
                    UnityEngine.Vector2 posBearCenter = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(itorBear.fCenterCol, itorBear.fCenterRow));
                    tile.gameObject.transform.position = new UnityEngine.Vector3(posBearCenter.x, posBearCenter.y, -5f);
				}
			}
		}

        /// <summary>
        /// Replaces an ice1 tile's sprite with the bear-ice image from Resources. Other ice tags
        /// and empty cells are left alone.
        /// </summary>
        private void modifyIce1Texture(int key)
        {
            TileLayer bearLayer = SodaUtil.getLayerByName(TileLayerNames.BEAR);
            TileLayer iceLayer = SodaUtil.getLayerByName(TileLayerNames.ICE);
            Tile iceTile = iceLayer.Tiles[key];
            if (iceTile == null)
            {
                return;
            }
            if (iceTile.m_strTag != "ice1")
            {
                return;
            }


            string strRes = "animation_resource/bearIce1";
            Sprite spriteRes = Resources.Load<Sprite>(strRes);
            SpriteRenderer spriteRender = iceTile.GetComponent<SpriteRenderer>();
            spriteRender.sprite = spriteRes;
        }

        /// <summary>
        /// Each size pair shares one sprite, and the tall tags bear1_2, bear2_4 and bear3_6 use the
        /// wide image turned 90 degrees. Sprites are loaded by path with Resources.Load on every
        /// call.
        /// </summary>
        private void initBearSprite(Tile tile)
        {
            string strTag = tile.m_strTag;

            if (strTag == "bear1_2")
            {
                string strRes = "animation_resource/bear21";
                Sprite spriteRes = Resources.Load<Sprite>(strRes);
                SpriteRenderer spriteRender = tile.GetComponent<SpriteRenderer>();
                spriteRender.sprite = spriteRes;
                tile.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            }
            else if (strTag == "bear2_1")
            {
                string strRes = "animation_resource/bear21";
                Sprite spriteRes = Resources.Load<Sprite>(strRes);
                SpriteRenderer spriteRender = tile.GetComponent<SpriteRenderer>();
                spriteRender.sprite = spriteRes;
            }
            else if (strTag == "bear2_4")
            {
                string strRes = "animation_resource/bear42";
                Sprite spriteRes = Resources.Load<Sprite>(strRes);
                SpriteRenderer spriteRender = tile.GetComponent<SpriteRenderer>();
                spriteRender.sprite = spriteRes;
                tile.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            }
            else if (strTag == "bear4_2")
            {
                string strRes = "animation_resource/bear42";
                Sprite spriteRes = Resources.Load<Sprite>(strRes);
                SpriteRenderer spriteRender = tile.GetComponent<SpriteRenderer>();
                spriteRender.sprite = spriteRes;
            }
            else if (strTag == "bear3_6")
            {
                string strRes = "animation_resource/bear63";
                Sprite spriteRes = Resources.Load<Sprite>(strRes);
                SpriteRenderer spriteRender = tile.GetComponent<SpriteRenderer>();
                spriteRender.sprite = spriteRes;
                tile.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            }
            else if (strTag == "bear6_3")
            {
                string strRes = "animation_resource/bear63";
                Sprite spriteRes = Resources.Load<Sprite>(strRes);
                SpriteRenderer spriteRender = tile.GetComponent<SpriteRenderer>();
                spriteRender.sprite = spriteRes;
            }
            else
            {

            }
        }

        /// <summary>
        /// Builds a WHEEL for every tile in the wheel layer, starts its default animation, and
        /// records the 2x2 cells it covers from the anchor down one row and right one column. Like
        /// initBears, it also flags gingermen for updates.
        /// </summary>
        private void initWheels()
        {
            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            TileLayer wheelLayer = SodaUtil.getLayerByName(TileLayerNames.WHEEL);
            if (wheelLayer == null)
            {
                return;
            }
            for (int c = 0; c < this.MapSize.x; c++)
            {
                for (int r = 0; r < this.MapSize.y; r++)
                {
                    int key = (int)(MapSize.x * r + c);
                    Tile tileelem = elemLayer.Tiles[key];
                    if (tileelem != null && tileelem.isGingerman())
                    {
                        tileelem.m_bUpdateGingermanFlag = true;
                    }
                    Tile tile = wheelLayer.Tiles[key];
                    if (tile == null)
                    {
                        continue;
                    }
                    tile.playWheelDefaultAction();
                    WHEEL wh = new WHEEL();
                    wh.grid = new Grid(r, c);
                    wh.useGrids = new List<Grid>();
                    wh.width = 2;
                    wh.height = 2;

                    for (int ncol = 0; ncol < wh.width; ++ncol)
                    {
                        for (int nrow = 0; nrow < wh.height; ++nrow)
                        {
                            Grid itorUseGrid = new Grid(r - nrow, c + ncol);
                            wh.useGrids.Add(itorUseGrid);
                        }
                    }
                    m_wheels.Add(wh);
                }
            }
        }

		/// <summary>
		/// Grows net terrain into a cell. If net terrain is a target, its progress counter goes
		/// down by one. A new net-terrain tile is placed hidden, and the coroutine shows it 0.25 s
		/// later.
		/// </summary>
		public void handleGrowNetTerrain(int nMaxJointKey)
		{
			StartCoroutine(delNetTerrainEffect(nMaxJointKey));
            bool bflag = LevelDataMapUtil.instance.isTargetType("netTerrain");
            if (bflag)
            {
                LevelDataMapUtil.instance.m_targetParams.addNetTerrain(-1);
            }

            // Key back to cell: row = key / width and col = key − row × width. With width 9, key
            // 40 gives row 4, column 4.
            int nrow = nMaxJointKey / (int)MapSize.x;
			int ncol = nMaxJointKey - (int)(nrow * MapSize.x);
            TileLayer netTerrainLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);

            Tile tile = SodaUtil.getTileByTag("netTerrain");
            tile.m_nRow = nrow;
            tile.m_nCol = ncol;
            tile.m_dirTag = string.Empty;
            UnityEngine.Vector2 posNet = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(ncol, nrow));
            tile.gameObject.transform.position = posNet;
            netTerrainLayer.Tiles[nMaxJointKey] = tile;

            // Hidden until delNetTerrainEffect turns it on, so it appears in time with the growth
            // effect.
            netTerrainLayer.Tiles[nMaxJointKey].gameObject.SetActive(false);
        }

		public IEnumerator delNetTerrainEffect(int nMaxJointKey)
		{
			float ftime = 0.25f;
			yield return new WaitForSeconds(ftime);
            TileLayer netTerrainLayer = SodaUtil.getLayerByName(TileLayerNames.NETTERRAIN);
			netTerrainLayer.Tiles[nMaxJointKey].gameObject.SetActive(true);
		}

		/// <summary>
		/// Grows chocolate into a cell. Growing into COC2 replaces the chocolate already there with
		/// a fresh COC2 tile, shown at once. Any other tag destroys the element in the cell, places
		/// the chocolate hidden for 0.39 s, and lowers the white or black chocolate target count by
		/// one when that tag is a target.
		/// </summary>
		public void handleGrowCOC(int nMaxJointKey, string strTag)
		{
			AudioManager.instance.PlayChocolateGrowSound();
			StartCoroutine(delGrowEffect(nMaxJointKey));
			int nrow = nMaxJointKey / (int)MapSize.x;
			int ncol = nMaxJointKey - (int)(nrow * MapSize.x);
			TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
			TileLayer cocLayer = SodaUtil.getLayerByName(TileLayerNames.COC);
            if (strTag == TargetElemTags.COC2)
            {
                DestroyObject(cocLayer.Tiles[nMaxJointKey].gameObject);
                cocLayer.Tiles[nMaxJointKey] = null;

                Tile tile = SodaUtil.getTileByTag(TargetElemTags.COC2);
                tile.m_nRow = nrow;
                tile.m_nCol = ncol;
                tile.m_dirTag = string.Empty;
                UnityEngine.Vector2 posNew = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(ncol, nrow));
                tile.gameObject.transform.position = posNew;
                cocLayer.Tiles[nMaxJointKey] = tile;
                return;
            }
			// This path needs an element in the cell.
			GameObject goTile = elemLayer.Tiles[nMaxJointKey].gameObject;
			DestroyObject(goTile);

			elemLayer.Tiles[nMaxJointKey] = null;

			Tile newTile = SodaUtil.getTileByTag(strTag);
            if (newTile == null)
            {
                CookieLog.Log("delGrowEffect --- error!");
                return;
            }
			newTile.m_nRow = nrow;
			newTile.m_nCol = ncol;
			newTile.m_dirTag = string.Empty;
			UnityEngine.Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(ncol, nrow));
			newTile.gameObject.transform.position = pos;
			cocLayer.Tiles[nMaxJointKey] = newTile;
			
			// Shown again by delGrowEffect after 0.39 s.
			cocLayer.Tiles[nMaxJointKey].gameObject.SetActive(false);

            bool bflag = LevelDataMapUtil.instance.isTargetType(strTag);
            if (!bflag)
            {
                return;
            }
            if (strTag == TargetElemTags.COC1)
            {
                LevelDataMapUtil.instance.m_targetParams.addCocWhite(-1);
            }
            if (strTag == TargetElemTags.BLACKCOC)
            {
                LevelDataMapUtil.instance.m_targetParams.addCocBlack(-1);
            }
		}

		public IEnumerator delGrowEffect(int nMaxJointKey)
		{
			float ftime = 0.39f;
			yield return new WaitForSeconds(ftime);
			TileLayer cocLayer = SodaUtil.getLayerByName(TileLayerNames.COC);
			cocLayer.Tiles[nMaxJointKey].gameObject.SetActive(true);
		}

		/// <summary>
		/// Timer wrappers run the SodaUtil call as a coroutine on this component, so they stop if
		/// this object is destroyed or made inactive.
		/// </summary>
		public IEnumerator handleProp55CircleRemove(float ftime, int nRadius, int x0, int y0)
		{
			yield return new WaitForSeconds(ftime);
			SodaUtil.handleCircleRemoveElem(nRadius, x0, y0);
		}
		public void handleProp55Timer(float ftime, int nRadius, int x0, int y0)
		{
			StartCoroutine(handleProp55CircleRemove(ftime, nRadius, x0, y0));
		}

		public IEnumerator handleMovesToPropTimerFun(float ftime, List<Tile> allBasicTiles, List<int> randomIndexs, int nIndex)
		{
			yield return new WaitForSeconds(ftime);
			SodaUtil.handleMovesToProp(allBasicTiles, randomIndexs, nIndex);
		}
		public void handleMovesToPropTimer(float ftime, List<Tile> allBasicTiles, List<int> randomIndexs, int nIndex)
		{
			StartCoroutine(handleMovesToPropTimerFun(ftime, allBasicTiles, randomIndexs, nIndex));
		}

        public void delayResetScale(object obj)
        {
            StartCoroutine(setResetScale(obj));
        }
        /// <summary>
        /// Expects an object array of {Tile, TILEPOINT}. After 0.01 s the tile moves to the point
        /// and rescales to 1 over 0.15 s, then it is marked settled.
        /// </summary>
        public IEnumerator setResetScale(object obj)
        {
            yield return new WaitForSeconds(0.01f);
            object[] paramObjs = obj as object[];
            Tile tile = paramObjs[0] as Tile;
            TILEPOINT tilePoint = paramObjs[1] as TILEPOINT;

            if (tile != null)
            {
                LeanTween.move(tile.gameObject, tilePoint.pos, 0.15f);
                LTDescr d = LeanTween.scale(tile.gameObject, new UnityEngine.Vector3(1f, 1f, 1f), 0.15f);
                d.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(tile.gameObject);
            }
        }
        public void delayRemoveProp5Target(Tile tile, float ftime)
        {
            StartCoroutine(removeProp5TargetFun(tile, ftime));
        }
        /// <summary>
        /// Sets m_bUseProp5Complete after the delay; Update holds removal and drops until every
        /// scanned tile has it.
        /// </summary>
        public IEnumerator removeProp5TargetFun(Tile tile, float ftime)
        {
            yield return new WaitForSeconds(ftime);
            if (tile != null)
			{
				tile.m_bUseProp5Complete = true;
			}
        }
        public void delayUseProp5ReplaceProp(Tile targettile, Tile replacetile,float ftime)
        {
            StartCoroutine(UseProp5ReplacePropFun(targettile, replacetile, ftime));
        }
        /// <summary>
        /// After the delay, settles the replacement and lets SodaUtil put it in place of the
        /// target.
        /// </summary>
        IEnumerator UseProp5ReplacePropFun(Tile targettile, Tile replacetile, float ftime)
        {
            yield return new WaitForSeconds(ftime);
            if (targettile != null)
            {
                replacetile.m_bUseProp5Complete = true;
                replacetile.m_bStableFlag = true;
                SodaUtil.replaceTileSrcToDes(targettile, ref replacetile);
            }
        }

        public void delayUseProp5(Tile prop, float ftime)
        {
            StartCoroutine(UseProp5Fun(prop, ftime));
        }
        public IEnumerator delayHideBigBoardMoveMaskFun(float ftime)
        {
            yield return new WaitForSeconds(ftime);
            LevelDataMapUtil.instance.m_goBigBoardMoveMask.SetActive(false);
        }

        /// <summary>
        /// Creates one checkerboard block after a delay, with the same rules as the block pass in
        /// InitMetaCellMap, and records it for HideCellMapInfo.
        /// </summary>
        IEnumerator delayShowCellBlockFun(float ftime, GameObject cellMapObj, int nCol, int nRow,
            Sprite block1Sprite, Sprite block2Sprite)
        {
            yield return new WaitForSeconds(ftime);
            GameObject cellItem = new GameObject();
            cellItem.transform.SetParent(cellMapObj.transform);
            SpriteRenderer spriteRender = cellItem.AddComponent<SpriteRenderer>();
            if ((nRow + nCol) % 2 == 0)
            {
                spriteRender.sprite = block2Sprite;
                cellItem.name = "block2_" + nCol.ToString() + "_" + nRow.ToString();
            }
            else
            {
                spriteRender.sprite = block1Sprite;
                cellItem.name = "block1_" + nCol.ToString() + "_" + nRow.ToString();
            }

            spriteRender.sortingLayerName = "Default";
            spriteRender.sortingOrder = 10;

            spriteRender.material = LevelDataMapUtil.instance.m_customSpriteMaskMaterial;

            UnityEngine.Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(nCol, nRow));
            cellItem.transform.position = new Vector2(pos.x, pos.y);
            cellItem.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            m_listCellBlockItems.Add(cellItem);
        }

        public void delayShowPreviewTarget(float ftime)
        {
            StartCoroutine(delayShowPreviewTargetFun(ftime));
        }
        
        /// <summary>
        /// Shows the target preview in the game UI after the delay.
        /// </summary>
        IEnumerator delayShowPreviewTargetFun(float ftime)
        {
            yield return new WaitForSeconds(ftime);
            LevelDataMapUtil.instance.m_GameSceneUI.ShowTargetPreview();
        }

        IEnumerator UseProp5Fun(Tile prop, float ftime)
        {
            yield return new WaitForSeconds(ftime);
			if (prop != null)
			{
				SodaUtil.useProp(prop);
			}
        }
		/// <summary>
		/// Coroutine that Update starts to shuffle once the no-matches effect has played.
		/// </summary>
		public IEnumerator delayShuffle(float ftime)
		{
			yield return new WaitForSeconds(ftime);
			
			shuffle();
		}

        public void delayShuffle(object obj, float ftime)
        {
            StartCoroutine(delayShuffleFun(obj, ftime));
        }
        /// <summary>
        /// Expects {Tile, TILEPOINT centre, TILEPOINT end}. The move time comes from
        /// getShuffleTime2 of the centre-to-end distance, and SodaUtil.resetSuffleTileFlag runs
        /// when the tile arrives.
        /// </summary>
        public IEnumerator delayShuffleFun(object obj, float ftime)
        {
            yield return new WaitForSeconds(ftime);
            object[] paramObjs = obj as object[];
            Tile tile = paramObjs[0] as Tile;
            TILEPOINT tileCentPos = paramObjs[1] as TILEPOINT;
            TILEPOINT tileEndPos = paramObjs[2] as TILEPOINT;
            float fDis = UnityEngine.Vector3.Distance(tileCentPos.pos, tileEndPos.pos);
            float fMoveTime = SodaUtil.getShuffleTime2(fDis);
            LTDescr lTDescr = LeanTween.move(tile.gameObject, tileEndPos.pos, fMoveTime).setEase(LeanTweenType.easeOutQuad);
            lTDescr.setOnComplete(SodaUtil.resetSuffleTileFlag).setOnCompleteParam(tile.gameObject);
        }
        /// <summary>
        /// Spreads jam into a cell after a delay, unless it already has jam. It places a jam tile,
        /// scores it, counts a jam target, flies it to the UI and clears the element's
        /// m_bNeedGrowJam.
        /// </summary>
        IEnumerator delayGrowJamFun(int nkey, float ftime)
        {
            yield return new WaitForSeconds(ftime);
            bool bflag = SodaJamUtil.isJamGrid(nkey);
            if (bflag)
            {
                CookieLog.Log("-----IEnumerator delayGrowJamFun(int nkey, float ftime)------");
                yield break;
            }
            // Here the column is key % width; with width 8, key 21 gives row 2, column 5.
            int row = nkey / (int)GetInstance().MapSize.x;
            int col = nkey % (int)GetInstance().MapSize.x;
            UnityEngine.Vector2 posNewTile = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(col, row));
            string strDirTag = string.Empty;

			TileLayer jamLayer = SodaUtil.getLayerByName("jam");
            Tile jamTile = SodaUtil.getTileByTag("jam");
            jamTile.m_nRow = row;
            jamTile.m_nCol = col;
            jamTile.m_dirTag = strDirTag;
            jamTile.gameObject.transform.position = posNewTile;
			jamLayer.Tiles[nkey] = jamTile;        
            
            addTileScore(jamTile);

            LevelDataMapUtil.instance.addCollectTargetNum("jam", 1);

            UnityEngine.Vector2 posJamElem = SodaUtil.GetGridIndexPosInWorldSpace(
                    new UnityEngine.Vector2(col, row));
            playCollectTargetEffect("jam", posJamElem);

            TileLayer elemLayer = SodaUtil.getLayerByName(TileLayerNames.ELEM);
            Tile elemTile = elemLayer.Tiles[nkey];
            if (elemTile != null)
            {
                elemTile.m_bNeedGrowJam = false;
            }
        }
        public void delayGrowJam(int nkey, float ftime)
        {
            StartCoroutine(delayGrowJamFun(nkey, ftime));
        }
        /// <summary>
        /// Plays the jam-grow effect and sound at the cell after the delay, without changing any
        /// layer.
        /// </summary>
        IEnumerator delayPlayJamGrowEffectFun(int nkey, float ftime)
        {
            yield return new WaitForSeconds(ftime);
            int row = nkey / (int)GetInstance().MapSize.x;
            int col = nkey % (int)GetInstance().MapSize.x;
            UnityEngine.Vector2 posNewTile = SodaUtil.GetGridIndexPosInWorldSpace(new UnityEngine.Vector2(col, row));
            SodaUtil.useEffect(posNewTile, enumParticleEffectType.EnumPSEffectType_JAMGROW);
            AudioManager.instance.PlayChocolateGrowSound();
        }
        public void delayPlayJamGrowEffect(int nkey, float ftime)
        {
            StartCoroutine(delayPlayJamGrowEffectFun(nkey, ftime));
        }
        /// <summary>
        /// Passes the bomb and its target tile to SodaUtil.useProp5 after the delay.
        /// </summary>
        IEnumerator delayUseProp5Fun(Tile propTile, Tile tile, float ftime)
        {
            yield return new WaitForSeconds(ftime);
            SodaUtil.useProp5(propTile, tile);
        }
        public void delayUseProp5(Tile propTile, Tile tile, float ftime)
        {
            StartCoroutine(delayUseProp5Fun(propTile, tile, ftime));
        }
        
        /// <summary>
        /// Sends bees from the given world position after the delay.
        /// </summary>
        IEnumerator delayFlyBeesFun(UnityEngine.Vector2 pos, float fDelayTime)
        {
            yield return new WaitForSeconds(fDelayTime);
            SodaHoneycombUtil.flyBees(pos);
        }

        public void delayFlyBees(UnityEngine.Vector2 pos, float fDelayTime)
        {
            StartCoroutine(delayFlyBeesFun(pos, fDelayTime));
        }

	}
}
