/*
 * Static helpers over the shared tile map instance detect matches among settled elements, choose
 * where reward props appear, compute drop paths, spawn replacement tiles, apply removal hits to a
 * grid cell and raise the soda layer. They all read and write the same layered grid, fetched by
 * name through getLayerByName, with each cell addressed as MapSize.x * row + col. CheckAutoMatch
 * ranks each settled chain in the order 5+, T, 4, square, 3. It uses the isCanAutoMatch* helpers
 * to upgrade a shape when one of its members also forms a better one, and getModifyPropTilepos to
 * choose which tile turns into the reward prop. For drops, initDropPath_newFunc computes paths
 * before dropOldElement_newFunc starts the moves, and dropNewElement and sodaNewElement fill empty
 * cells at the ends of the m_dictTilesDir direction lists. useRemovePropInKey lets the first net,
 * netTerrain, trans, cookie or coc cover on a cell absorb a hit before the element itself is
 * touched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
    public partial class SodaUtil
    {
        /// <summary>
        /// Returns true when a net or netTerrain tile at nKey takes the hit. The net layer is
        /// checked first, and the netTerrain layer is reached only if the net tile is absent, was
        /// already marked, or has m_bRemoveAll set.
        /// </summary>
        public static bool handleNetTile(int nKey)
        {
            // The layer may be missing on a level, so each layer is null-checked before it is
            // indexed.
            TileLayer layerNet = getLayerByName("net");
            if (layerNet != null)
            {
                Tile curTile = layerNet.Tiles[nKey];
                if (curTile != null && !curTile.m_bIsNeedRemove)
                {
                    curTile.m_bIsNeedRemove = true;
                    // A tile with m_bRemoveAll set is still marked, but the hit also passes
                    // through to the netTerrain layer below it.
                    bool bRemoveAll = curTile.m_bRemoveAll;
                    if (!bRemoveAll)
                        return true;
                }
            }

            TileLayer layerNetTerrain = getLayerByName("netTerrain");
            if (layerNetTerrain != null)
            {
                Tile curTile = layerNetTerrain.Tiles[nKey];
                if (curTile != null && !curTile.m_bIsNeedRemove)
                {
                    curTile.m_bIsNeedRemove = true;
                    bool bRemoveAll = curTile.m_bRemoveAll;
                    if (!bRemoveAll)
                        return true;
                }
            }

            // False means no cover at this key took the hit this call; a cover may still have been
            // marked if m_bRemoveAll let the hit pass through.
            return false;
        }

        /// <summary>
        /// For each tile of curChain, rebuilds its horizontal and vertical runs and asks
        /// get5PlusChain for a combined chain. It succeeds only when that chain has at least 6
        /// tiles (Count &gt; 5), and it stops at the first member that qualifies.
        /// </summary>
        public static bool isCanAutoMatch6(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            List<Tile> tempHrzChain = new List<Tile>();
            List<Tile> tempVerChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; i++)
            {
                Tile elemTile = curChain[i];

                tempHrzChain.Clear();
                tempVerChain.Clear();

                int nLenH = getHorizontalChain(elemTile, tempHrzChain);
                int nLenV = getVerticalChain(elemTile, tempVerChain);

                // Because get5PlusChain takes resChain as an out argument, the caller's resChain
                // variable ends up holding whatever list that call produces, not only the cleared
                // original.
                resChain.Clear();
                bool bFindflag = get5PlusChain(ref tempHrzChain, ref tempVerChain, out resChain);

                if (bFindflag && resChain.Count > 5)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as isCanAutoMatch6, but a 5-tile chain is already enough (Count &gt;= 5).
        /// CheckAutoMatch uses it to upgrade T, 4, square and 3 shapes to a PropType_5 reward.
        /// </summary>
        public static bool isCanAutoMatch5(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            List<Tile> tempHrzChain = new List<Tile>();
            List<Tile> tempVerChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; i++)
            {
                Tile elemTile = curChain[i];

                tempHrzChain.Clear();
                tempVerChain.Clear();

                int nLenH = getHorizontalChain(elemTile, tempHrzChain);
                int nLenV = getVerticalChain(elemTile, tempVerChain);

                resChain.Clear();
                bool bFindflag = get5PlusChain(ref tempHrzChain, ref tempVerChain, out resChain);

                if (bFindflag && resChain.Count >= 5)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Succeeds as soon as getTChain finds a T shape through any member of curChain, and leaves
        /// that T shape in resChain. The chain size is not checked here.
        /// </summary>
        public static bool isCanAutoMatchT(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            List<Tile> tempHrzChain = new List<Tile>();
            List<Tile> tempVerChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; i++)
            {
                Tile elemTile = curChain[i];

                tempHrzChain.Clear();
                tempVerChain.Clear();

                int nLenH = getHorizontalChain(elemTile, tempHrzChain);
                int nLenV = getVerticalChain(elemTile, tempVerChain);

                resChain.Clear();
                bool bFindflag = getTChain(ref tempHrzChain, ref tempVerChain, out resChain);

                if (bFindflag)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for a 4-in-a-row through any member of curChain. bVflag reports the orientation of
        /// the run that was found: it is true when the horizontal run through that member has
        /// length 4, and CheckAutoMatch maps true to PropType_4V and false to PropType_4H.
        /// </summary>
        public static bool isCanAutoMatch4(ref List<Tile> curChain, ref List<Tile> resChain, out bool bVflag)
        {
            List<Tile> tempHrzChain = new List<Tile>();
            List<Tile> tempVerChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; i++)
            {
                Tile elemTile = curChain[i];

                tempHrzChain.Clear();
                tempVerChain.Clear();

                int nLenH = getHorizontalChain(elemTile, tempHrzChain);
                int nLenV = getVerticalChain(elemTile, tempVerChain);

                resChain.Clear();
                bool bFindflag = get4Chain(ref tempHrzChain, ref tempVerChain, out resChain);

                if (bFindflag)
                {
                    if (nLenH == 4)
                        bVflag = true;
                    else
                        bVflag = false;

                    return true;
                }
            }
            // The out flag must be assigned on every path, so it is reset to false when no member
            // forms a 4-chain.
            bVflag = false;
            return false;
        }

        /// <summary>
        /// Returns true at the first member of curChain that getSquareChain reports as part of a
        /// square, with the square's tiles left in resChain.
        /// </summary>
        public static bool isCanAutoMatchSquare(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            // A scratch list, reused for every member and never returned to the caller.
            List<Tile> resSquareChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; i++)
            {
                Tile elemTile = curChain[i];
                resChain.Clear();
                bool bRet = getSquareChain(ref elemTile, ref resChain, ref resSquareChain);
                if (bRet)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans the visible sub-board for settled elements that already form a match and turns
        /// each match into removals or a reward prop, adding a weight to m_nAutoMatchNum (+5 for a
        /// 5-chain, +3 for a T, +2 for a 4-chain or square, +1 for a plain 3-chain). The method
        /// returns false on every path, so callers can learn whether anything matched only from
        /// m_nAutoMatchNum or the tile flags.
        /// </summary>
        static public bool CheckAutoMatch()
        {
            TileLayer layerelem = getLayerByName("elem");
            if (layerelem == null)
                return false;

            List<Tile> hrzCheckList = new List<Tile>();
            List<Tile> verCheckList = new List<Tile>();

            List<Tile> resChain = new List<Tile>();
            List<Tile> resChain2 = new List<Tile>();

            List<Tile> squCheckList = new List<Tile>();
            List<Tile> resSquare = new List<Tile>();

            // The end coordinates are exclusive bounds; i runs over columns and j over rows,
            // matching the index formula below.
            int xStart = m_tileMapInstance.getSubBoardStartX();
            int yStart = m_tileMapInstance.getSubBoardStartY();
            int xEnd = m_tileMapInstance.getSubBoardEndX();
            int yEnd = m_tileMapInstance.getSubBoardEndY();

            for (int i = xStart; i < xEnd; i++)
            {
                for (int j = yStart; j < yEnd; j++)
                {
                    int index = (int)(m_tileMapInstance.MapSize.x * j + i);
                    Tile curElem = layerelem.Tiles[index];
                    if (curElem == null) continue;

                    int nDropCount = curElem.m_dropPath.Count;

                    // A tile is checked only when it is not already marked for removal, its prop
                    // move has finished, and it has no pending drop path. A tile still falling
                    // cannot start a match.
                    bool bIsSettled = !curElem.m_bIsNeedRemove && curElem.m_bMovePropElemComplete && nDropCount <= 0;
                    if (!bIsSettled) continue;

                    hrzCheckList.Clear();
                    verCheckList.Clear();
                    resChain.Clear();

                    int nLenH = getHorizontalChain(curElem, hrzCheckList);
                    int nLenV = getVerticalChain(curElem, verCheckList);

                    // Shapes are tried from strongest to weakest. Once a shape is found, its
                    // members are re-checked with the isCanAutoMatch* helpers so that an
                    // overlapping stronger shape takes precedence.
                    bool bFindflag = get5PlusChain(ref hrzCheckList, ref verCheckList, out resChain);
                    if (bFindflag)
                    {
                        // The prop type is set on the chosen tile before rewardPropElems is
                        // called, and that tile's index in the same chain is passed along with the
                        // chain.
                        int nModifytile = getModifyPropTilepos(ref resChain);
                        resChain[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                        // m_strSamekindSubTag is cleared only on PropType_5 rewards; the T, 4, and
                        // FISH branches leave it unchanged.
                        resChain[nModifytile].m_strSamekindSubTag = string.Empty;
                        m_tileMapInstance.rewardPropElems(ref resChain, true, nModifytile);
                        m_tileMapInstance.m_nAutoMatchNum += 5;
                    }
                    else
                    {
                        // resChain is passed as an out argument again here, so it now holds the
                        // T-shape result, not the 5+ chain from the earlier check.
                        bool bFindflagT = getTChain(ref hrzCheckList, ref verCheckList, out resChain);
                        if (bFindflagT)
                        {
                            resChain2.Clear();
                            // If any tile of the T also lies on a 5-chain, the 5-chain is rewarded
                            // in place of the T.
                            bool bCanMatch5 = isCanAutoMatch5(ref resChain, ref resChain2);
                            if(bCanMatch5)
                            {
                                int nModifytile = getModifyPropTilepos(ref resChain2);
                                resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                resChain2[nModifytile].m_strSamekindSubTag = string.Empty;
                                m_tileMapInstance.rewardPropElems(ref resChain2, true, nModifytile);
                                m_tileMapInstance.m_nAutoMatchNum += 5;
                            }
                            else
                            {
                                int nModifytile = getModifyPropTilepos(ref resChain);
                                resChain[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                m_tileMapInstance.rewardPropElems(ref resChain, true, nModifytile);
                                m_tileMapInstance.m_nAutoMatchNum += 3;
                            }                            
                        }
                        else
                        {
                            // In the 4-chain branch, the orientation comes from this tile's own
                            // horizontal run. For example, nLenH = 4 gives PropType_4V, and any
                            // other length gives PropType_4H.
                            bool bFindflag4 = get4Chain(ref hrzCheckList, ref verCheckList, out resChain);
                            if (bFindflag4)
                            {
                                resChain2.Clear();
                                bool bCanMatch5 = isCanAutoMatch5(ref resChain, ref resChain2);
                                if (bCanMatch5)
                                {
                                    int nModifytile = getModifyPropTilepos(ref resChain2);
                                    resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                    resChain2[nModifytile].m_strSamekindSubTag = string.Empty;
                                    m_tileMapInstance.rewardPropElems(ref resChain2, true, nModifytile);
                                    m_tileMapInstance.m_nAutoMatchNum += 5;
                                }
                                else
                                {
                                    bool bCanMatchT = isCanAutoMatchT(ref resChain, ref resChain2);
                                    if (bCanMatchT)
                                    {
                                        int nModifytile = getModifyPropTilepos(ref resChain2);
                                        resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                        m_tileMapInstance.rewardPropElems(ref resChain2, true, nModifytile);
                                        m_tileMapInstance.m_nAutoMatchNum += 3;
                                    }
                                    else
                                    {
                                        int nModifytile = getModifyPropTilepos(ref resChain);
                                        if (nLenH == 4)
                                            resChain[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                                        else
                                            resChain[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_4H;

                                        m_tileMapInstance.rewardPropElems(ref resChain, true, nModifytile);
                                        m_tileMapInstance.m_nAutoMatchNum += 2;
                                    }                                    
                                }                                
                            }
                            else
                            {
                                // Squares are checked only after the straight 4-chain test fails.
                                // Their members are then checked for 5, T and 4 in turn, and FISH
                                // is the fallback reward.
                                squCheckList.Clear();
                                bool bFindFlagSquare = getSquareChain(ref curElem, ref squCheckList,ref resSquare);
                                if (bFindFlagSquare)
                                {
                                    resChain2.Clear();
                                    bool bCanMatch5 = isCanAutoMatch5(ref squCheckList, ref resChain2);
                                    if (bCanMatch5)
                                    {
                                        int nModifytile = getModifyPropTilepos(ref resChain2);
                                        resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                        resChain2[nModifytile].m_strSamekindSubTag = string.Empty;
                                        m_tileMapInstance.rewardPropElems(ref resChain2, true, nModifytile);
                                        m_tileMapInstance.m_nAutoMatchNum += 5;
                                    }
                                    else
                                    {
                                        bool bCanMatchT = isCanAutoMatchT(ref squCheckList, ref resChain2);
                                        if (bCanMatchT)
                                        {
                                            int nModifytile = getModifyPropTilepos(ref resChain2);
                                            resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_T;

                                            m_tileMapInstance.rewardPropElems(ref resChain2, true, nModifytile);
                                            m_tileMapInstance.m_nAutoMatchNum += 3;
                                        }
                                        else
                                        {
                                            bool bVflag = false;
                                            bool bCanMatch4 = isCanAutoMatch4(ref squCheckList, ref resChain2, out bVflag);
                                            if (bCanMatch4)
                                            {
                                                int nModifytile = getModifyPropTilepos(ref resChain2);
                                                if (bVflag)
                                                    resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                                                else
                                                    resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_4H;
                                                m_tileMapInstance.rewardPropElems(ref resChain2, true, nModifytile);
                                                m_tileMapInstance.m_nAutoMatchNum += 2;
                                            }
                                            else
                                            {
                                                // No stronger shape was found through the square, so
                                                // the square's own tiles get the FISH prop.
                                                int nModifytile = getModifyPropTilepos(ref squCheckList);
                                                squCheckList[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_FISH;
                                                m_tileMapInstance.rewardPropElems(ref squCheckList, true, nModifytile);
                                                m_tileMapInstance.m_nAutoMatchNum += 2;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A plain 3-chain is the last shape tried. Its members are
                                    // still checked for 5, T, 4 and square, since one of them may
                                    // form a better shape.
                                    bool bFindflag3 = get3Chain(ref hrzCheckList, ref verCheckList, out resChain);
                                    if (bFindflag3)
                                    {
                                        resChain2.Clear();
                                        bool bCanMatch5 = isCanAutoMatch5(ref resChain, ref resChain2);
                                        if (bCanMatch5)
                                        {
                                            int nModifytile = getModifyPropTilepos(ref resChain2);
                                            resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                            resChain2[nModifytile].m_strSamekindSubTag = string.Empty;
                                            m_tileMapInstance.rewardPropElems(ref resChain2, true, nModifytile);
                                            m_tileMapInstance.m_nAutoMatchNum += 5;
                                        }
                                        else
                                        {
                                            bool bCanMatchT = isCanAutoMatchT(ref resChain, ref resChain2);
                                            if (bCanMatchT)
                                            {
                                                int nModifytile = getModifyPropTilepos(ref resChain2);
                                                resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                                m_tileMapInstance.rewardPropElems(ref resChain2, true, nModifytile);
                                                m_tileMapInstance.m_nAutoMatchNum += 3;
                                            }
                                            else
                                            {
                                                bool bVflag = false;
                                                bool bCanMatch4 = isCanAutoMatch4(ref resChain, ref resChain2, out bVflag);
                                                if (bCanMatch4)
                                                {
                                                    int nModifytile = getModifyPropTilepos(ref resChain2);
                                                    if (bVflag)
                                                        resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                                                    else
                                                        resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_4H;
                                                    m_tileMapInstance.rewardPropElems(ref resChain2, true, nModifytile);
                                                    m_tileMapInstance.m_nAutoMatchNum += 2;
                                                }
                                                else
                                                {
                                                    bool bCanMatchSquare = isCanAutoMatchSquare(ref resChain, ref resChain2);
                                                    if (bCanMatchSquare)
                                                    {
                                                        int nModifytile = getModifyPropTilepos(ref resChain2);
                                                        resChain2[nModifytile].m_enumRewardPropType = enumPROPTYPE.PropType_FISH;
                                                        m_tileMapInstance.rewardPropElems(ref resChain2, true, nModifytile);
                                                        m_tileMapInstance.m_nAutoMatchNum += 2;
                                                    }
                                                    else
                                                    {
                                                        // The chain is cleared without making a prop. Every
                                                        // member gets m_nRemoveType 31, but members that
                                                        // still have drop path points are not marked for
                                                        // removal.
                                                        for (int m = 0; m < resChain.Count; m++)
                                                        {
                                                            Tile curElemNew = resChain[m];
                                                            curElemNew.m_nRemoveType = 31;
                                                            if (curElemNew.m_dropPath.Count > 0)
                                                                continue;

                                                            markTileNeedRemove(ref curElemNew);
                                                        }

                                                        // The jam and rainbow cake checks run after the
                                                        // removals are marked, so they see the final set of
                                                        // tiles in resChain.
                                                        SodaJamUtil.checkGrowJam(ref resChain);
                                                        SodaJamUtil.checkJamFish(ref resChain);
                                                        SodaRainbowCakeUtil.checkRainbowCake(ref resChain);

                                                        m_tileMapInstance.m_nAutoMatchNum += 1;
                                                    }
                                                }                                                
                                            }
                                        }
                                    }
                                }
                            }                            
                        }
                    }
                }
            }

            // The result is always false; the matches found are reported through m_nAutoMatchNum
            // and the tile flags.
            return false;
        }

        /// <summary>
        /// Picks the index within chain of the tile that will become the reward prop. It tries
        /// random indices until it finds a tile with no net or netTerrain cover and no existing
        /// prop. The chain must not be empty, and both net layers are indexed without a null check.
        /// </summary>
        public static int getModifyPropTilepos(ref List<Tile> chain)
        {
            int nCount = chain.Count;
            int nTarSelc = 0;
            TileLayer netLayer = getLayerByName("net");
            TileLayer netterrainLayer = getLayerByName("netTerrain");

            // At most 100 random tries are made. If none succeeds, the last random index is
            // returned even though that tile is covered or already holds a prop.
            int k = 0;
            do
            {
                k++;
                // The integer Random.Range excludes its upper bound, so nTarSelc always lies from
                // 0 to nCount - 1.
                nTarSelc = UnityEngine.Random.Range(0, nCount);
                Tile targetTile = chain[nTarSelc];
                int nRow = targetTile.m_nRow;
                int nCol = targetTile.m_nCol;
                int index = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);

                Tile netTile = netLayer.Tiles[index];
                Tile netTerrainTile = netterrainLayer.Tiles[index];

                bool bFind = (netTile == null && netTerrainTile == null && targetTile.m_enumPropType == enumPROPTYPE.PropType_None);
                if (bFind)
                    break;
            } while (k < 100);

            return nTarSelc;
        }

        /// <summary>
        /// Two element types count as the same kind only when their type strings are exactly equal.
        /// </summary>
        public static bool isSameKindByType(string strTypeA, string strTypeB)
        {
            if (strTypeA == strTypeB)
                return true;

            return false;
        }

        /// <summary>
        /// Clears m_acrossVector, then computes drop paths for the whole board before any element
        /// starts moving. This lets each drop(true) call use paths already worked out against the
        /// board state from before the drop.
        /// </summary>
        public static void dropOldElement_newFunc()
        {
            m_tileMapInstance.m_acrossVector.Clear();
            initDropPath_newFunc();

            TileLayer layerelem = getLayerByName("elem");

            foreach (string strTag in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> curList = m_tileMapInstance.m_dictTilesDir[strTag];

                // Each direction list is walked from its last entry back to its first, the same
                // order initDropPath_newFunc uses.
                for (int i = curList.Count - 1; i >= 0; i--)
                {
                    int nRow = curList[i].m_nRow;
                    int nCol = curList[i].m_nCol;
                    int index = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
                    Tile elemTile = layerelem.Tiles[index];
                    if (elemTile == null)
                        continue;

                    {
                        // Elements that report canDrop() false keep their cell and do not receive
                        // a drop call.
                        if (!elemTile.canDrop())
                            continue;

                        elemTile.drop(true);
                    }
                }
            }
        }

        /// <summary>
        /// Computes a drop path for every droppable element and repeats the whole pass recursively
        /// while any element's path changed. It always returns true.
        /// </summary>
        public static bool initDropPath_newFunc()
        {
            bool bRet = false;
            TileLayer layerelem = getLayerByName("elem");

            foreach (string strTag in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> curList = m_tileMapInstance.m_dictTilesDir[strTag];

                for (int i = curList.Count - 1; i >= 0; i--)
                {
                    int nRow = curList[i].m_nRow;
                    int nCol = curList[i].m_nCol;
                    int index = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
                    Tile elemTile = layerelem.Tiles[index];
                    if (elemTile == null)
                        continue;

                    {
                        if (!elemTile.canDrop())
                            continue;

                        // The results of initDropPath are OR-ed together, so one changed path is
                        // enough to request another pass. nRow and nCol are passed by ref but are
                        // read again from the list on the next iteration.
                        bRet |= elemTile.initDropPath(ref nRow, ref nCol, true);

                        // A path longer than 30 points clears the flag accumulated so far, which
                        // can end the repeat passes. Elements processed after it can still set the
                        // flag again.
                        if (elemTile.m_dropPath.Count > 30)
                        {
                            CookieLog.Log("--- elemTile.m_dropPath.Count:   " + elemTile.m_dropPath.Count);
                            bRet = false;
                        }                     

                    }
                }
            }

            // The repeat is done by recursion, so the depth grows by one for each pass that
            // reports a change.
            if (bRet)
                initDropPath_newFunc();            

            return true;
        }

        /// <summary>
        /// Starts drops for all droppable elements the same way dropOldElement_newFunc does, but
        /// without computing paths first, and calls drop() with no argument.
        /// </summary>
        public static void dropOldElement_oldFunc()
        {
            m_tileMapInstance.m_acrossVector.Clear();

            int nDropCount = 0;
            TileLayer layerelem = getLayerByName("elem");

            foreach (string strTag in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> curList = m_tileMapInstance.m_dictTilesDir[strTag];

                for (int i = curList.Count - 1; i >= 0; i--)
                {
                    int nRow = curList[i].m_nRow;
                    int nCol = curList[i].m_nCol;
                    int index = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
                    Tile elemTile = layerelem.Tiles[index];
                    if (elemTile == null)
                        continue;

                    if (!elemTile.canDrop())
                        continue;

                    elemTile.drop();
                }
            }
        }

        /// <summary>
        /// Fills empty head cells (entry 0 of each direction list) with new tiles that fall in from
        /// just outside the head cell, repeating passes until a pass spawns nothing.
        /// </summary>
        public static void dropNewElement()
        {
            TileLayer layerelem = getLayerByName("elem");
            if (layerelem == null)
                return;

            TileLayer layerNutInfo = getLayerByName("nutInfo");

            // The spawn offsets are reset only at the start of the call, so they build up across
            // passes within one call.
            foreach (string strTag in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> curList = m_tileMapInstance.m_dictTilesDir[strTag];
                Tile curTile = curList[0];

                curTile.m_nRoundx = 0;
                curTile.m_nRoundy = 0;
            }

            TileLayer layersoda = getLayerByName("soda");

            // The integer range excludes its upper bound, so between 3 and 5 prop tiles may be
            // created in one call.
            int nPropBuildNum = UnityEngine.Random.Range(3, 6);
            int k = 0;

            // The loop ends only when a full pass over all direction lists spawns no tile.
            while (true)
            {
                bool bNoneSpawned = true;

                foreach (string strTag in m_tileMapInstance.m_dictTilesDir.Keys)
                {
                    List<Tile> curList = m_tileMapInstance.m_dictTilesDir[strTag];
                    Tile curTileHead = curList[0];

                    int nRowTop = curTileHead.m_nRow;
                    int nColTop = curTileHead.m_nCol;
                    int indexTop = (int)(m_tileMapInstance.MapSize.x * nRowTop + nColTop);

                    // A head cell that holds a soda tile is skipped, so new tiles never spawn
                    // under soda.
                    if (layersoda != null)
                    {
                        if(layersoda.Tiles[indexTop]!= null)
                            continue;
                    }

                    Tile elemTile = layerelem.Tiles[indexTop];
                    if (elemTile == null && isCanDropGrid(nRowTop, nColTop))
                    {
                        // Each spawn moves the start point one more cell away from the head,
                        // against the drop direction. For example, with DropDir_TB the first tile
                        // starts at row + 1 and a second tile spawned at the same head in a later
                        // pass starts at row + 2.
                        enumDropDir eDropDir = getGridDropDir(nRowTop, nColTop);
                        switch (eDropDir)
                        {
                            case enumDropDir.DropDir_TB:
                                curTileHead.m_nRoundx = 0;
                                curTileHead.m_nRoundy += 1;
                                break;
                            case enumDropDir.DropDir_BT:
                                curTileHead.m_nRoundx = 0;
                                curTileHead.m_nRoundy += -1;
                                break;
                            case enumDropDir.DropDir_LR:
                                curTileHead.m_nRoundx += -1;
                                curTileHead.m_nRoundy = 0;
                                break;
                            case enumDropDir.DropDir_RL:
                                curTileHead.m_nRoundx += 1;
                                curTileHead.m_nRoundy = 0;
                                break;
                        }

                        int nRoundx = curTileHead.m_nRoundx;
                        int nRoundy = curTileHead.m_nRoundy;

                        string strElemTag;

                        Tile nextTile = null;
                        bool bModifyNutTile = false;

                        // A head cell whose nutInfo tile is tagged "nutIn" first tries to spawn a
                        // nut. If getRandomNutTile fails, a normal tile is spawned in its place.
                        if (layerNutInfo != null)
                        {
                            Tile nutInfoTile = layerNutInfo.Tiles[indexTop];
                            if (nutInfoTile != null)
                            {
                                if (nutInfoTile.tag == "nutIn")
                                {
                                    bool getRet = getRandomNutTile(out nextTile, nColTop);
                                    if (getRet)
                                        bModifyNutTile = true;
                                }
                            }
                        }

                        bool bBuildProp = false;
                        // Random props are only spawned while m_bSwapTwoProp6Flag is set, and
                        // never in place of a nut.
                        if(m_tileMapInstance.m_bSwapTwoProp6Flag && !bModifyNutTile)
                        {
                            // Values from 0 to 19 pass, giving a 20% chance for each spawn, and k
                            // limits the number of props to nPropBuildNum.
                            int nRandomV = UnityEngine.Random.Range(0, 100);
                            if (nRandomV < 20 && k < nPropBuildNum)
                            {
                                k++;
                                bBuildProp = true;
                                nextTile = getRandomPropTile(out strElemTag);
                                CookieLog.Log(string.Format("--dropNewElement--createProp--{0}", k));
                            }
                        }

                        if (!bBuildProp && !bModifyNutTile)
                        {
                            nextTile = getRandomTile(out strElemTag);
                        }

                        int index = (int)(m_tileMapInstance.MapSize.x * nRowTop + nColTop);

                        nextTile.m_nRow = nRowTop;
                        nextTile.m_nCol = nColTop;
                        nextTile.m_dirTag = strTag;

                        // The tile is placed at the offset start position but is registered at the
                        // head cell at once, so the board sees the cell as filled while the tile
                        // is still falling.
                        Vector2 posStart = GetGridIndexPosInWorldSpace(new Vector2(nColTop + nRoundx, nRowTop + nRoundy));
                        nextTile.gameObject.transform.position = posStart;

                        layerelem.Tiles[index] = nextTile;
                        Vector2 posEnd = GetGridIndexPosInWorldSpace(new Vector2(nColTop, nRowTop));

                        // The drop path has two points, start and head cell, so the fall runs in a
                        // straight line.
                        nextTile.m_dropPath.Add(posStart);
                        nextTile.m_dropPath.Add(posEnd);
                        nextTile.drop();

                        bNoneSpawned = false;
                        // Spawning marks the grid as unstable.
                        m_tileMapInstance.m_bGridStableFlag = false;
                    }
                }

                // A pass that spawned nothing means every head cell is filled or blocked.
                if (bNoneSpawned)
                    break;
            }

        }

        /// <summary>
        /// Spawns at most one tile per call: it uses the last entry of the first direction list
        /// whose last cell holds soda, is empty in the elem layer and can receive a drop.
        /// </summary>
        public static void sodaNewElement()
        {
            TileLayer layerelem = getLayerByName("elem");
            if (layerelem == null)
                return;

            TileLayer layersoda = getLayerByName("soda");
            if (layersoda == null)
                return;

            // New tiles start one row below the target cell, in row - 1, and move into it.
            int nOderDropDepth = 1;

            foreach (string strTag in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> curList = m_tileMapInstance.m_dictTilesDir[strTag];
                // Unlike dropNewElement, the last entry of each direction list is used here, not
                // entry 0.
                int nRowTop = curList[curList.Count - 1].m_nRow;
                int nColTop = curList[curList.Count - 1].m_nCol;
                int index = (int)(m_tileMapInstance.MapSize.x * nRowTop + nColTop);

                Tile layerSodaTile = layersoda.Tiles[index];
                if (layerSodaTile == null)
                    continue;

                Tile elemTile = layerelem.Tiles[index];
                if (elemTile == null && isCanDropGrid(nRowTop, nColTop))
                {
                    string strElemTag;
                    Tile nextTile = getRandomTile(out strElemTag);

                    int indexNext = (int)(m_tileMapInstance.MapSize.x * nRowTop + nColTop);

                    nextTile.m_nRow = nRowTop;
                    nextTile.m_nCol = nColTop;
                    nextTile.m_dirTag = strTag;

                    Vector2 posStart = GetGridIndexPosInWorldSpace(new Vector2(nColTop, nRowTop - nOderDropDepth));
                    nextTile.gameObject.transform.position = posStart;

                    layerelem.Tiles[indexNext] = nextTile;
                    Vector2 posEnd = GetGridIndexPosInWorldSpace(new Vector2(nColTop, nRowTop));

                    nextTile.m_dropPath.Add(posStart);
                    nextTile.m_dropPath.Add(posEnd);
                    nextTile.drop();
                    // The break limits the call to a single spawn, even if other direction lists
                    // also qualify.
                    break;
                }
            }
        }

        /// <summary>
        /// The plain overload applies a normal hit, with bBoosterFlag false.
        /// </summary>
        public static void useRemovePropInKey(int nKey)
        {
            useRemovePropInKey(nKey, false);
        }

        /// <summary>
        /// Applies one hit to cell nKey. The elem layer must exist, because it is indexed without a
        /// null check. An active "elem_5" prop is queued and no other work is done. Otherwise the
        /// first of net, netTerrain, trans, cookie and coc present absorbs the hit and the method
        /// returns. Ice and bubble are hit along with the element below them.
        /// </summary>
        public static void useRemovePropInKey(int nKey, bool bBoosterFlag)
        {
            TileLayer layerelem = getLayerByName("elem");

            Tile elemTile = layerelem.Tiles[nKey];

            // A movable "elem_5" is added to m_listActiveProp5s and gets its two effects, and the
            // cover layers are not touched.
            if (elemTile != null && elemTile.isCanMoveProp() && 
                elemTile.m_strTag == "elem_5")
            {
                m_tileMapInstance.m_listActiveProp5s.Add(elemTile);
                ParticleEffectObj.CreateAndShow(elemTile, enumParticleEffectType.EnumPSEffectType_BOMBT2);
                ParticleEffectObj.CreateAndShow(elemTile, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
                return;
            }            

            TileLayer layercoc = getLayerByName("coc");
            TileLayer layerIce = getLayerByName("ice");
            TileLayer layerNet = getLayerByName("net");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer cookieLayer = getLayerByName("cookie");
            TileLayer netterrain = getLayerByName("netTerrain");
            TileLayer bubbleLayer = getLayerByName("bubble");
            
            if (elemTile != null)
            {
                // An element already marked for removal ends the call. If m_bHasRemoved was set,
                // it is cleared and logged first.
                if (elemTile.m_bIsNeedRemove)
                {
                    if (elemTile.m_bHasRemoved)
                    {
                        elemTile.m_bHasRemoved = false;
                        CookieLog.Log("--1---?????????--------" + nKey.ToString());
                    }

                    return;
                }

                // Nut and rainbow cake elements are never hit through this path, and neither are
                // covers on their cells.
                if (elemTile.m_strTag.Contains("nut"))
                    return;

                if (elemTile.m_strTag.Contains("rainbowcake"))
                    return;
            }

            if (layerNet != null)
            {
                Tile netTile = layerNet.Tiles[nKey];
                if (netTile != null)
                {
                    // While a cover absorbs the hit, the element's m_bUsedProp5Flag is cleared.
                    if (elemTile != null)
                        elemTile.m_bUsedProp5Flag = false;

                    // A cover that is already marked still blocks the hit: the method returns
                    // without touching the element.
                    if (!netTile.m_bIsNeedRemove)
                    {
                        // A booster removes the cover at once, with sound. A normal hit only marks
                        // it, and removal is left to markTileNeedRemove.
                        if (bBoosterFlag)
                        {
                            AudioManager.instance.PlayNetBreakSound();
                            netTile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(netTile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref netTile);
                        }                        
                    }

                    return;
                }
            }

            if (netterrain != null)
            {
                Tile netTerrainTile = netterrain.Tiles[nKey];
                if (netTerrainTile != null)
                {
                    if (elemTile != null)
                        elemTile.m_bUsedProp5Flag = false;

                    if (!netTerrainTile.m_bIsNeedRemove)
                    {
                        if (bBoosterFlag)
                        {
                            AudioManager.instance.PlayNetBreakSound();
                            netTerrainTile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(netTerrainTile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref netTerrainTile);
                        }                        

                        // m_bRemoveNetTerrainFlag is set for both booster and normal hits, but
                        // only when the netTerrain tile was not already marked.
                        m_tileMapInstance.m_bRemoveNetTerrainFlag = true;
                    }

                    return;
                }
            }


            if (layerTrans != null)
            {
                Tile transTile = layerTrans.Tiles[nKey];
                if (transTile != null)
                {
                    if (elemTile != null)
                        elemTile.m_bUsedProp5Flag = false;

                    if (!transTile.m_bIsNeedRemove)
                    {
                        // Only the "trans1" variant is removed at once by a booster; other trans
                        // tags are only marked, like a normal hit.
                        if (bBoosterFlag && transTile.tag == "trans1")
                        {
                            AudioManager.instance.PlayBeeGlueSound();
                            transTile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(transTile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref transTile);
                        }                            
                    }

                    return;
                }
            }


            if (cookieLayer != null)
            {
                Tile cookieTile = cookieLayer.Tiles[nKey];
                if (cookieTile != null)
                {
                    if (elemTile != null)
                        elemTile.m_bUsedProp5Flag = false;

                    if (!cookieTile.m_bIsNeedRemove)
                    {
                        if (bBoosterFlag && cookieTile.tag == "cookie1")
                        {
                            AudioManager.instance.PlayBoxBreakSound();
                            cookieTile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(cookieTile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref cookieTile);
                        }                            
                    }

                    return;
                }
            }


            if (layercoc != null)
            {
                Tile cocTile = layercoc.Tiles[nKey];
                if (cocTile != null)
                {
                    if (elemTile != null)
                        elemTile.m_bUsedProp5Flag = false;

                    if (!cocTile.m_bIsNeedRemove)
                    {
                        // Every chocolate tag except "coc2" is removed at once by a booster, and
                        // "coc2" is only marked.
                        if (bBoosterFlag && cocTile.tag != "coc2")
                        {
                            AudioManager.instance.PlayChocolateBreakSound();
                            cocTile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(cocTile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref cocTile);
                        }                            

                        // The black or white chocolate flag is set from the tile's tag on any hit
                        // that reaches an unmarked chocolate tile.
                        if (cocTile.tag == "blackcoc")
                            m_tileMapInstance.m_bDelBlackCocFlag = true;
                        else
                            m_tileMapInstance.m_bDelWhiteCocFlag = true;
                    }

                    return;
                }
            }


            // Ice has no return, so the element under it is also hit in the same call.
            if (layerIce != null)
            {
                Tile iceTile = layerIce.Tiles[nKey];
                if (iceTile != null)
                {
                    if (!iceTile.m_bIsNeedRemove)
                    {
                        if(bBoosterFlag && iceTile.tag == "ice1")
                        {
                            AudioManager.instance.PlayIceBreakSound(1);
                            iceTile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(iceTile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref iceTile);
                        }                                                    
                    }
                }
            }


            // Bubble also lets the hit through to the element, and a booster always removes it at
            // once.
            if (bubbleLayer != null)
            {
                Tile bubbleTile = bubbleLayer.Tiles[nKey];
                if (bubbleTile != null)
                {
                    if (!bubbleTile.m_bIsNeedRemove)
                    {
                        if(bBoosterFlag)
                        {
                            AudioManager.instance.PlayIceBreakSound(1);
                            bubbleTile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(bubbleTile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref bubbleTile);
                        }                                                     
                    }
                }
            }

            // The element is reached only when no net, netTerrain, trans, cookie or coc tile sits
            // on the cell.
            if (elemTile != null && !elemTile.m_bIsNeedRemove)
            {
                bool bHasRemoveType = elemTile.m_nRemoveType != 0;

                // A booster removes the element at once only when it has no remove type and no
                // prop. Props and typed removals go through markTileNeedRemove so their own
                // handling runs.
                if(bBoosterFlag && !bHasRemoveType && (elemTile.m_enumPropType == enumPROPTYPE.PropType_None))
                {
                    elemTile.m_bIsNeedRemove = true;
                    m_tileMapInstance.removeTile(elemTile.gameObject);
                }                        
                else
                {
                    markTileNeedRemove(ref elemTile);
                }                        

                return;
            }
        }

        /// <summary>
        /// Returns the highest row index that holds any soda tile, or -1 when no soda tile exists.
        /// The soda layer must exist, because it is indexed without a null check.
        /// </summary>
        public static int getSodaLine()
        {
            TileLayer layersoda = getLayerByName("soda");

            int nSodaHeightIndex = -1;

            // Rows are scanned from MapSize.y - 1 down to 0, so the first hit is the topmost soda
            // row.
            for (int i = (int)(m_tileMapInstance.MapSize.y - 1); i >= 0; i--)
            {
                for (int j = 0; j < m_tileMapInstance.MapSize.x; j++)
                {
                    int index = (int)(m_tileMapInstance.MapSize.x * i + j);
                    Tile layerSodaTile = layersoda.Tiles[index];
                    if (layerSodaTile != null)
                    {
                        nSodaHeightIndex = i;

                        return nSodaHeightIndex;
                    }
                       
                }
            }

            return nSodaHeightIndex;
        }

        /// <summary>
        /// Raises the soda level by one row, filling row getSodaLine() + 1 with a soda tile in
        /// every non-meta column. With no soda on the board, getSodaLine returns -1 and row 0 is
        /// filled.
        /// </summary>
        public static void useSodaBottle(Tile bottletile)
        {
            int nSodaHeightIndex = getSodaLine();

            // Once soda fills the top row (MapSize.y - 1), there is no row left to fill. For
            // example, with MapSize.y = 9, soda at row 8 stops here, and soda at row 3 fills row
            // 4.
            if (nSodaHeightIndex >= m_tileMapInstance.MapSize.y - 1)
            {
                return;
            }

            TileLayer layersoda = getLayerByName("soda");

            // create new soda tile
            for (int i = 0; i < m_tileMapInstance.MapSize.x; i++)
            {
                // Meta grid cells are skipped and get no soda tile.
                bool bIsMeta = isMetaGrid(nSodaHeightIndex + 1, i);
                if (bIsMeta)
                    continue;

                string strTag = getDirTagByGrid(nSodaHeightIndex + 1, i);
                int index = (int)(m_tileMapInstance.MapSize.x * (nSodaHeightIndex+1) + i);

                Tile sodatile = getTileByTag("soda");

                sodatile.m_nRow = nSodaHeightIndex + 1;
                sodatile.m_nCol = i;
                sodatile.m_dirTag = strTag;

                Vector2 posStart = GetGridIndexPosInWorldSpace(new Vector2(i, nSodaHeightIndex + 1));
                sodatile.gameObject.transform.position = posStart;

                // The new soda tile is stored directly in the layer, without checking what the
                // cell held before.
                layersoda.Tiles[index] = sodatile;
            }
        }
    }
}
