/*
 * Chooses which board tile a fish prop should hit, and carries out the board effects when two
 * special props are swapped together. Every cell is addressed by a flat key, MapSize.x * row +
 * col, into each TileLayer's Tiles array. Blasts are clipped to the sub-board given by
 * m_tileMapInstance, and the line blasts stop a ray after a pretzel cell. Some combos first tween
 * both tiles to their midpoint and only blast in the LeanTween completion callback. The two-5
 * combo sets the m_bTwoProp5Time and m_bSwapJamProp5 flags on m_tileMapInstance, expands a square
 * ring one radius per timer step, and clears both flags when the last ring is done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
	//参数都是单例还有进关卡数据
public partial class SodaUtil
{	 
	/// <summary>
	/// Walks the level's target types in a fixed priority order: nut rows, net, netTerrain, coc,
	/// cookie, ice, goal-tagged elem, trans, bubble, jam cells, then any pretzel. It returns the
	/// first layer that yields an enabled tile, and that tile is written to tile. tile only matters
	/// when the result is not TileType_NULL. After a failed search it holds the last tile checked,
	/// or null if no list had any tiles.
	/// </summary>
	public static enumTILETYPE selectRandomTile_TargetFirst(ref Tile fishProp, ref Tile tile, bool bSelJamGrid)
	{
		tile = null;
		// levelId is needed only by the LevelTargetInfoLoader queries for elem targets and jam
		// levels further down.
		int levelId = LevelDataMapUtil.instance.m_nLevelID;
		bool bIsTarget = false;
		
		//nut1
		bIsTarget = LevelDataMapUtil.instance.isTargetType("nut1");
		bIsTarget |= LevelDataMapUtil.instance.isTargetType("nut2");
		if (bIsTarget)
		{
			// The nut search picks its own tile; a found nut tile is reported as TileType_ELEM.
			bool bFoundNutTile = selectRandomTile_nutRow(out tile);
			if (bFoundNutTile)
			{
				return enumTILETYPE.TileType_ELEM;
			}
		}

		List<Tile> tileList;
		//net
		bIsTarget = LevelDataMapUtil.instance.isTargetType("net");
		int count = 0;
		bool bFlag = false;
		if (bIsTarget)
		{
			getAllTilesByLayerName("net", out tileList);
			// sortFishTargetList reorders the candidates using fishProp. Each layer's pick is the
			// first enabled tile in that order, so the sort alone decides which target a fish
			// prefers.
			sortFishTargetList(ref fishProp, ref tileList);
			count = tileList.Count;
			for (int i = 0; i < count; i++)
			{
				tile = tileList[i];
				if (isTileFishTargetEnable(tile))
				{
					bFlag = true;
					return enumTILETYPE.TileType_NET;
				}
			}
		}
		
		//netTerrain
		bIsTarget = LevelDataMapUtil.instance.isTargetType("netTerrain");
		if (bIsTarget)
		{
			getAllTilesByLayerName("netTerrain", out tileList);
			sortFishTargetList(ref fishProp, ref tileList);
			count = tileList.Count;
			for (int i = 0; i < count; i++)
			{
				tile = tileList[i];
				if (isTileFishTargetEnable(tile))
				{
					bFlag = true;
					return enumTILETYPE.TileType_NETTERRAIN;
				}
			}
		}

		//coc
		bIsTarget = LevelDataMapUtil.instance.isTargetType("coc1");
		// Either coc1 or blackcoc as a target makes the whole coc layer a candidate.
		bool bBlackCoc = LevelDataMapUtil.instance.isTargetType("blackcoc");
		if (bIsTarget || bBlackCoc)
		{
			getAllTilesByLayerName("coc", out tileList);
			sortFishTargetList(ref fishProp, ref tileList);
			count = tileList.Count;
			for (int i = 0; i < count; i++)
			{
				tile = tileList[i];
				if (isTileFishTargetEnable(tile))
				{
					bFlag = true;
					return enumTILETYPE.TileType_COC;
				}
			}
		}
		
		//cookie
		bIsTarget = LevelDataMapUtil.instance.isTargetType("cookie1");
		if (bIsTarget)
		{
			getAllTilesByLayerName("cookie", out tileList);
			sortFishTargetList(ref fishProp, ref tileList);
			count = tileList.Count;
			for (int i = 0; i < count; i++)
			{
				tile = tileList[i];
				if (isTileFishTargetEnable(tile))
				{
					bFlag = true;
					return enumTILETYPE.TileType_COOKIE;
				}
			}
		}

		//ice
		bIsTarget = LevelDataMapUtil.instance.isTargetType("ice1");
		if (bIsTarget)
		{
			getAllTilesByLayerName("ice", out tileList);
			sortFishTargetList(ref fishProp, ref tileList);
			count = tileList.Count;
			for (int i = 0; i < count; i++)
			{
				tile = tileList[i];
				if (isTileFishTargetEnable(tile))
				{
					bFlag = true;
					return enumTILETYPE.TileType_ICE;
				}
			}
		}
		
		//elem
		bIsTarget = LevelTargetInfoLoader.getInstance().hasElemLayerTarget(levelId);
		// A balloon target also opens the elem layer. Even so, a tile qualifies only when its own
		// m_strTag is itself a target type.
		bool bBalloon = LevelDataMapUtil.instance.isTargetType("balloon");
		if (bIsTarget || bBalloon)
		{
			getAllTilesByLayerName("elem", out tileList);
			sortFishTargetList(ref fishProp, ref tileList);
			count = tileList.Count;
			for (int i = 0; i < count; i++)
			{
				tile = tileList[i];
				if (isTileFishTargetEnable(tile))
				{
					bool bIsGoalTag = LevelDataMapUtil.instance.isTargetType(tile.m_strTag);
					if(bIsGoalTag)
					{
						bFlag = true;
						return enumTILETYPE.TileType_ELEM;
					}
				}
			}
		}
		
		//trance
		bIsTarget = LevelDataMapUtil.instance.isTargetType("trans1");
		if (bIsTarget)
		{
			getAllTilesByLayerName("trans", out tileList);
			sortFishTargetList(ref fishProp, ref tileList);
			count = tileList.Count;
			for (int i = 0; i < count; i++)
			{
				tile = tileList[i];
				if (isTileFishTargetEnable(tile))
				{
					bFlag = true;
					return enumTILETYPE.TileType_TRANCE;
				}
			}
		}

		//bubble
		bIsTarget = LevelDataMapUtil.instance.isTargetType("bubble");
		if (bIsTarget)
		{
			getAllTilesByLayerName("bubble", out tileList);
			sortFishTargetList(ref fishProp, ref tileList);
			count = tileList.Count;
			for (int i = 0; i < count; i++)
			{
				tile = tileList[i];
				if (isTileFishTargetEnable(tile))
				{
					bFlag = true;
					return enumTILETYPE.TileType_BUBBLE;
				}
			}
		}

		//jamLevel
		bool bJamLevel = LevelTargetInfoLoader.getInstance().isJamLevel(levelId);
		if (bJamLevel)
		{
			getAllTilesByLayerName("elem", out tileList);
			sortFishTargetList(ref fishProp, ref tileList);
			count = tileList.Count;
			for (int i = 0; i < count; i++)
			{
				tile = tileList[i];
				if (isTileFishTargetEnable(tile))
				{
					int key = (int)(TileMap.GetInstance().MapSize.x * tile.m_nRow + tile.m_nCol);
					bool bJam = false;
					if (bSelJamGrid)
					{
						bJam = SodaJamUtil.isJamGrid(key);
						if(bJam)
						{
							bFlag = true;
							return enumTILETYPE.TileType_ELEM;
						}
					}
					else if (fishProp.m_bJamBeeFlag)
					{
						bJam = SodaJamUtil.isCanGrowJam(key);
						if(bJam)
						{
							bFlag = true;
							return enumTILETYPE.TileType_ELEM;
						}
					}
				}
			}
		}

		//pretzel
		getAllTilesByLayerName("elem", out tileList);
		count = tileList.Count;
		for(int i = 0; i < count; i++)
		{
			tile = tileList[i];
			if (isTileFishTargetEnable(tile) && tile.m_strTag == "pretzel")
			{
				return enumTILETYPE.TileType_ELEM;
			}
		}
		
		return enumTILETYPE.TileType_NULL;
	}
 
	/// <summary>
	/// Ignores level targets and tries layers in the fixed order net, netTerrain, coc, trans,
	/// cookie, ice, elem. The first layer where a random probe lands on an enabled tile decides the
	/// result.
	/// </summary>
	public static enumTILETYPE selectRandomTile(ref Tile tile)
	{
		List<Tile> tileList;
		
		//net
		getAllTilesByLayerName("net", out tileList);
		int count = tileList.Count;
		bool bFind = true;
		int nCount = 0;
		if (count > 0)
		{
			nCount = 0;
			do
			{
				// Draws are with replacement. A layer whose only enabled tile keeps being missed
				// is given up on, even though a target exists.
				int nRnd = UnityEngine.Random.Range(0, count);
				tile = tileList[nRnd];
				
				// The bound is checked before the enabled test. For count = 3, draws made while
				// nCount is 0 to 30 are tested (31 in all), and the 32nd draw breaks out with
				// bFind false.
				if (nCount > 10 * count)
				{
					bFind = false;
					break;
				}
				nCount++;
			} while (!isTileFishTargetEnable(tile));
			if (bFind)
			{
				return enumTILETYPE.TileType_NET;
			}
		}
		
		//netTerrain
		getAllTilesByLayerName("netTerrain", out tileList);
		count = tileList.Count;
		bFind = true;
		nCount = 0;
		if (count > 0)
		{
			nCount = 0;
			do
			{
				int nRnd = UnityEngine.Random.Range(0, count);
				tile = tileList[nRnd];
				
				if (nCount > 10 * count)
				{
					bFind = false;
					break;
				}
				nCount++;
			} while (!isTileFishTargetEnable(tile));
			if (bFind)
			{
				return enumTILETYPE.TileType_NETTERRAIN;
			}
		}

		//coc
		bFind = true;
		getAllTilesByLayerName("coc", out tileList);
		count = tileList.Count;
		if (count > 0)
		{
			nCount = 0;
			do
			{
				int nRnd = UnityEngine.Random.Range(0, count);
				tile = tileList[nRnd];
				
				if (nCount > 10 * count)
				{
					bFind = false;
					break;
				}
				nCount++;
			} while (!isTileFishTargetEnable(tile));
			if (bFind)
			{
				return enumTILETYPE.TileType_COC;
			}
		}

		//trance
		bFind = true;
		getAllTilesByLayerName("trans", out tileList);
		count = tileList.Count;
		if (count > 0)
		{
			nCount = 0;
			do
			{
				int nRnd = UnityEngine.Random.Range(0, count);
				tile = tileList[nRnd];
				
				if (nCount > 10 * count)
				{
					bFind = false;
					break;
				}
				nCount++;
			} while (!isTileFishTargetEnable(tile));
			if (bFind)
			{
				return enumTILETYPE.TileType_TRANCE;
			}
		}
		
		//cookie
		bFind = true;
		getAllTilesByLayerName("cookie", out tileList);
		count = tileList.Count;
		if (count > 0)
		{
			nCount = 0;
			do
			{
				int nRnd = UnityEngine.Random.Range(0, count);
				tile = tileList[nRnd];
				
				if (nCount > 10 * count)
				{
					bFind = false;
					break;
				}
				nCount++;
			} while (!isTileFishTargetEnable(tile));
			if (bFind)
			{
				return enumTILETYPE.TileType_COOKIE;
			}
		}
		
		//ice
		bFind = true;
		getAllTilesByLayerName("ice", out tileList);
		count = tileList.Count;
		if (count > 0)
		{
			nCount = 0;
			do
			{
				int nRnd = UnityEngine.Random.Range(0, count);
				tile = tileList[nRnd];
				
				if (nCount > 10 * count)
				{
					bFind = false;
					break;
				}
				nCount++;
			} while (!isTileFishTargetEnable(tile));
			if (bFind)
			{
				return enumTILETYPE.TileType_ICE;
			}
		}
		
		//elem
		bFind = true;
		getAllTilesByLayerName("elem", out tileList);
		count = tileList.Count;
		if (count > 0)
		{
			nCount = 0;
			do
			{
				int nRnd = UnityEngine.Random.Range(0, count);
				tile = tileList[nRnd];
				
				if (nCount > 10 * count)
				{
					bFind = false;
					break;
				}
				nCount++;
			} while (!isTileFishTargetEnable(tile));
			if (bFind)
			{
				return enumTILETYPE.TileType_ELEM;
			}
		}
		
		// On failure tile is reset to null, so the caller never keeps a tile the probe rejected.
		tile = null;
		return enumTILETYPE.TileType_NULL;
	}
 
	/// <summary>
	/// Three fish result: one for each swapped tile, and a third built from the destination tile's
	/// tag, placed half a unit right of and above the destination cell's centre (the +0.5 offset).
	/// </summary>
	public static void twoFishSwap(ref Tile srcTile, ref Tile desTile)
	{
		string tag = desTile.tag;
		// The third fish is a new tile fetched by the destination tile's tag. It is moved onto the
		// destination cell before all three fish fire.
		Tile thirdFishTile = getTileByTag(tag);
		thirdFishTile.m_bGridElemFlag = false;
		
		Vector2 pos = GetGridIndexPosInWorldSpace(new Vector2(desTile.m_nCol, desTile.m_nRow));
		thirdFishTile.gameObject.transform.position = new Vector3(pos.x + 0.5f, pos.y + 0.5f, 0);
		
		Vector3 posSrc = srcTile.gameObject.transform.position;
		Vector3 posDes = desTile.gameObject.transform.position;
		// The creation effect plays halfway between the two swapped tiles' current positions.
		Vector3 posMid = (posSrc + posDes) / 2.0f;	
		Vector2 v3 = new Vector2(posMid.x,posMid.y);
		useEffect(v3, enumParticleEffectType.EnumPSEffectType_CreateProp);
		//! jamProp		
		
		bool bSrcJam = SodaJamUtil.isJamGridByTile(srcTile);
		bool bDesJam = SodaJamUtil.isJamGridByTile(desTile);
		if (bSrcJam || bDesJam)
		{
			srcTile.m_bJamBeeFlag = true;
			desTile.m_bJamBeeFlag = true;
			thirdFishTile.m_bJamBeeFlag = true;
		}
		
		// The fish are fired in order: source, destination, then the third one.
		useFish(srcTile);
		useFish(desTile);
		useFish(thirdFishTile);
	}
	
//! 4hv与T的交换
	public static void use4HVAndTSwap(ref Tile srcTile, ref Tile desTile)
	{
		Vector3 v1 = srcTile.gameObject.transform.position;
		Vector3 v2 = desTile.gameObject.transform.position;
		Vector3 v = (v1 + v2) / 2.0f;
		srcTile.m_bStableFlag = false;
		desTile.m_bStableFlag = false;
		
		LTDescr ltDescr = LeanTween.move(srcTile.gameObject, v, 0.25f);
		LeanTween.move(desTile.gameObject, v, 0.25f);
		object[] o = new object[2];
		o[0] = srcTile;
		o[1] = desTile;
		ltDescr.setOnComplete(set4HVAndTSwapComplete).setOnCompleteParam(o);
	}
	
	/// <summary>
	/// The as casts yield null for anything that is not a Tile. The stable flags are restored
	/// individually, but the blast runs only when both tiles survived the tween.
	/// </summary>
	public static void set4HVAndTSwapComplete(object obj)
	{
		object[] o = obj as object[];
		Tile srcTile = o[0] as Tile;
		Tile desTile = o[1] as Tile;
		if (srcTile != null)
			srcTile.m_bStableFlag = true;
		if (desTile != null)
			desTile.m_bStableFlag = true;
		if (srcTile != null && desTile != null)
			swap4VandT(ref srcTile, ref desTile);
	}
	
	/// <summary>
	/// The horizontal and vertical variants share one blast, because it always covers both
	/// directions.
	/// </summary>
	public static void swap4HandT(ref Tile srcTile, ref Tile desTile)
	{
		swap4VandT(ref srcTile, ref desTile);
	}
	
	/// <summary>
	/// Clears three full columns and three full rows centred on the destination cell, inside the
	/// sub-board. Jam at the destination is handled first, and both props are reset to
	/// PropType_NULL. Elem tiles not covered by a trans tile get m_nRemoveType 3 before
	/// useRemovePropInKey removes the cell. A pretzel cell is still processed, then ends its ray.
	/// </summary>
	public static void swap4VandT(ref Tile srcTile, ref Tile desTile)
	{
		AudioManager.instance.PlayCrossLineBlastSound();
		int gridCol = desTile.m_nCol;
		int gridRow = desTile.m_nRow;
		Vector2 gridPos = GetGridIndexPosInWorldSpace(new Vector2(gridCol, gridRow));
		useEffect(gridPos, enumParticleEffectType.EnumPSEffectType_EFFECT4HV_T);			
		// key here is the destination cell; the jam rule for this combo gets that one cell. key is
		// then reused for every cell the loops visit.
		int key = (int)(m_tileMapInstance.MapSize.x * gridRow + gridCol);
		SodaJamUtil.checkJamGridProp4HVandT(key);
		
		srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
		desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
		TileLayer elemLayer = getLayerByName("elem");
		TileLayer transLayer = getLayerByName("trans");
		int desRow = desTile.m_nRow;
		int desCol = desTile.m_nCol;
		int nStartX = m_tileMapInstance.getSubBoardStartX();
		int nStartY = m_tileMapInstance.getSubBoardStartY();
		int nEndX = m_tileMapInstance.getSubBoardEndX();
		int nEndY = m_tileMapInstance.getSubBoardEndY();
		//v
		for (int i = -1; i <= 1; i++)
		{
			int newCol = desCol + i;
			// Valid columns run from nStartX to nEndX - 1. Columns outside the sub-board are
			// skipped whole.
			if (newCol < nStartX || newCol > nEndX - 1)
				continue;
			// The downward ray includes the destination row and the upward ray starts one row
			// above it, so no cell is cleared twice in a column.
			for (int row = desRow; row >= nStartY; row--)
			{
				key = (int)(m_tileMapInstance.MapSize.x * row + newCol);
				bool bPretzel = SodaPretzelUtil.isPretzelKey(key);
				Tile elemTile = elemLayer.Tiles[key];
				Tile transTile = transLayer.Tiles[key];
				if (elemTile != null && transTile == null)
				{
					elemTile.m_nRemoveType = 3;
				}
				useRemovePropInKey(key, true);
				if (bPretzel)
					break;
			}
			for (int row = desRow + 1; row < nEndY; row++)
			{
				key = (int)(m_tileMapInstance.MapSize.x * row + newCol);
				bool bPretzel = SodaPretzelUtil.isPretzelKey(key);
				Tile elemTile = elemLayer.Tiles[key];
				Tile transTile = transLayer.Tiles[key];
				if (elemTile != null && transTile == null)
				{
					elemTile.m_nRemoveType = 3;
				}
				useRemovePropInKey(key, true);
				if (bPretzel)
					break;
			}
		}
		//h
		for (int i = -1; i <= 1; i++)
		{
			int newRow = desRow + i;
			// Valid rows run from nStartY to nEndY - 1. Out-of-range rows are skipped.
			if (newRow < nStartY || newRow > nEndY - 1)
				continue;
			// The horizontal rays start one column away from desCol, because the vertical pass has
			// already walked the destination column.
			for (int col = desCol - 1; col >= nStartX; col--)
			{
				key = (int)(m_tileMapInstance.MapSize.x * newRow + col);
				bool bPretzel = SodaPretzelUtil.isPretzelKey(key);
				Tile elemTile = elemLayer.Tiles[key];
				Tile transTile = transLayer.Tiles[key];
				if (elemTile != null && transTile == null)
				{
					elemTile.m_nRemoveType = 3;
				}
				useRemovePropInKey(key, true);
				if (bPretzel)
					break;
			}
			for (int col = desCol + 1; col < nEndX; col++)
			{
				key = (int)(m_tileMapInstance.MapSize.x * newRow + col);
				bool bPretzel = SodaPretzelUtil.isPretzelKey(key);
				Tile elemTile = elemLayer.Tiles[key];
				Tile transTile = transLayer.Tiles[key];
				if (elemTile != null && transTile == null)
				{
					elemTile.m_nRemoveType = 3;
				}
				useRemovePropInKey(key, true);
				if (bPretzel)
					break;
			}
		}
	}
	
	/// <summary>
	/// Clears one cross, the destination's column and row, within the sub-board. Each of its four
	/// rays processes a pretzel cell and then stops. Unlike the 4HV+T blast, elem tiles get
	/// m_nRemoveType 3 here even when a trans tile covers them.
	/// </summary>
	public static void swap4Vand4H(ref Tile srcTile, ref Tile desTile)
	{
		AudioManager.instance.PlayCrossLineBlastSound();
		useEffect(desTile, enumParticleEffectType.EnumPSEffectType_EFFECT4HV);			
		
		srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
		desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
		int key = (int)(m_tileMapInstance.MapSize.x * desTile.m_nRow + desTile.m_nCol);
		SodaJamUtil.checkJamGridProp4Vand4H(key);
		
		TileLayer elemLayer = getLayerByName("elem");
		
		int desRow = desTile.m_nRow;
		int desCol = desTile.m_nCol;
		
		int nStartX = m_tileMapInstance.getSubBoardStartX();
		int nStartY = m_tileMapInstance.getSubBoardStartY();
		int nEndX = m_tileMapInstance.getSubBoardEndX();
		int nEndY = m_tileMapInstance.getSubBoardEndY();
		// The first ray includes the destination cell itself. The other three start one step away,
		// so the centre is processed only once.
		for (int row = desRow; row >= nStartY; row--)
		{
			key = (int)(m_tileMapInstance.MapSize.x * row + desCol);
			bool bPretzel = SodaPretzelUtil.isPretzelKey(key);
			Tile elemTile = elemLayer.Tiles[key];
			if (elemTile != null)
			{
				elemTile.m_nRemoveType = 3;
			}
			useRemovePropInKey(key, true);
			if (bPretzel)
				break;
		}
		for (int row = desRow + 1; row < nEndY; row++)
		{
			key = (int)(m_tileMapInstance.MapSize.x * row + desCol);
			bool bPretzel = SodaPretzelUtil.isPretzelKey(key);
			Tile elemTile = elemLayer.Tiles[key];
			if (elemTile != null)
			{
				elemTile.m_nRemoveType = 3;
			}
			useRemovePropInKey(key, true);
			if (bPretzel)
				break;
		}

		for (int col = desCol - 1; col >= nStartX; col--)
		{
			key = (int)(m_tileMapInstance.MapSize.x * desRow + col);
			bool bPretzel = SodaPretzelUtil.isPretzelKey(key);
			Tile elemTile = elemLayer.Tiles[key];
			if (elemTile != null)
			{
				elemTile.m_nRemoveType = 3;
			}
			useRemovePropInKey(key, true);
			if (bPretzel)
				break;
		}
		for (int col = desCol + 1; col < nEndX; col++)
		{
			key = (int)(m_tileMapInstance.MapSize.x * desRow + col);
			bool bPretzel = SodaPretzelUtil.isPretzelKey(key);
			Tile elemTile = elemLayer.Tiles[key];
			if (elemTile != null)
			{
				elemTile.m_nRemoveType = 3;
			}
			useRemovePropInKey(key, true);
			if (bPretzel)
				break;
		}
	}
	
	/// <summary>
	/// Two vertical or two horizontal line props both produce the same single cross.
	/// </summary>
	public static void two4VSwap(ref Tile srcTile, ref Tile desTile)
	{
		swap4Vand4H(ref srcTile, ref desTile);
	}
	
	public static void two4HSwap(ref Tile srcTile, ref Tile desTile)
	{
		swap4Vand4H(ref srcTile, ref desTile);
	}
	
	//! BombT
	public static void useTwoBombTSwap(ref Tile srcTile, ref Tile desTile)
	{
		Vector3 v1 = srcTile.gameObject.transform.position;
		Vector3 v2 = desTile.gameObject.transform.position;
		Vector3 v = (v1 + v2) / 2.0f;
		srcTile.m_bStableFlag = false;
		desTile.m_bStableFlag = false;
		
		LTDescr ltDescr = LeanTween.move(srcTile.gameObject, v, 0.25f);
		LeanTween.move(desTile.gameObject, v, 0.25f);
		object[] o = new object[2];
		o[0] = srcTile;
		o[1] = desTile;
		ltDescr.setOnComplete(setTwoBombTSwapComplete).setOnCompleteParam(o);
	}
	
	/// <summary>
	/// The colour-bomb sound plays even if a tile was lost during the tween. The square blast needs
	/// both tiles.
	/// </summary>
	public static void setTwoBombTSwapComplete(object obj)
	{
		object[] o = obj as object[];
		Tile srcTile = o[0] as Tile;
		Tile desTile = o[1] as Tile;
		if (srcTile != null)
			srcTile.m_bStableFlag = true;
		if (desTile != null)
			desTile.m_bStableFlag = true;
		
		AudioManager.instance.PlayColorBombSound();
		if (srcTile != null && desTile != null)
			twoTSwap(ref srcTile, ref desTile);
	}
	
	/// <summary>
	/// Removes a 5x5 square centred on the destination, clipped to the sub-board. A destination at
	/// the sub-board corner, for example, leaves a 3x3 quadrant of 9 cells. Elem tiles holding a
	/// PropType_2T are skipped outright, so their cell is not passed to useRemovePropInKey at all.
	/// </summary>
	public static void twoTSwap(ref Tile srcTile, ref Tile desTile)
	{
		srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
		TileLayer elemLayer = getLayerByName("elem");
		Tile elemTile;
		int key;
		int nStartX = m_tileMapInstance.getSubBoardStartX();
		int nStartY = m_tileMapInstance.getSubBoardStartY();
		int nEndX = m_tileMapInstance.getSubBoardEndX();
		int nEndY = m_tileMapInstance.getSubBoardEndY();
		for (int i = -2; i <=2; i++)
		{
			int nRow = desTile.m_nRow + i;
			if (nRow < nStartY || nRow > nEndY - 1)
				continue;
			for (int j = -2; j <= 2; j++)
			{
				int nCol = desTile.m_nCol + j;
				if (nCol < nStartX || nCol > nEndX - 1)
					continue;
				key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
				elemTile = elemLayer.Tiles[key];
				if (elemTile != null)
				{
					if(elemTile.m_enumPropType == enumPROPTYPE.PropType_2T)
						continue;
					elemTile.m_nRemoveType = 3;
				}
				useRemovePropInKey(key, true);
			}
		}
	}
	
	//! BombFive
	public static void two5Swap(ref Tile srcTile, ref Tile desTile)
	{
		AudioManager.instance.PlaySuperBombSound();
		useEffect(desTile, enumParticleEffectType.EnumPSEffectType_EFFECTSWAPTWO5);	
		
		// Both swapped tiles are marked for removal at once. The ring removal starts later, from
		// the timer.
		markTileNeedRemove(ref srcTile);
		markTileNeedRemove(ref desTile);
		bool bSrcJam = SodaJamUtil.isJamGridByTile(srcTile);
		bool bDesJam = SodaJamUtil.isJamGridByTile(desTile);
		// When exactly one of the two cells has jam, jam is grown into the other after 0.15 s.
		// m_bSwapJamProp5 then stays set so that the later ring steps also spread jam.
		if (bSrcJam || bDesJam)
		{	
			int nSrcKey = (int)(m_tileMapInstance.MapSize.x * srcTile.m_nRow + srcTile.m_nCol);
			int nDesKey = (int)(m_tileMapInstance.MapSize.x * desTile.m_nRow + desTile.m_nCol);
			if (!bSrcJam && bDesJam)
			{
				SodaJamUtil.delayGrowJam(nSrcKey, 0.15f);
			}
			if (bSrcJam && !bDesJam)
			{
				SodaJamUtil.delayGrowJam(nDesKey, 0.15f);
			}
			m_tileMapInstance.m_bSwapJamProp5 = true;
		}
		
		// The ring starts at radius 1 around the destination after 0.7 s. m_bTwoProp5Time stays
		// true until handleCircleRemoveElem decides the last ring is done.
		m_tileMapInstance.m_bTwoProp5Time = true;
		int nRadius = 1;
		m_tileMapInstance.handleProp55Timer(0.7f, nRadius, desTile.m_nCol, desTile.m_nRow);
	}
	
	/// <summary>
	/// Processes one square ring, the cells where |col - x0| or |row - y0| equals nRadius, then
	/// schedules the next radius. Radius 1 is the 8 neighbours of the centre, and radius 2 is the
	/// next 16 cells. In each cell only the top cover is marked, checked as netTerrain, net, trans,
	/// cookie, coc. If there is none, the elem tile loses its prop and reward prop and is marked,
	/// together with any ice under it.
	/// </summary>
	public static void handleCircleRemoveElem(int nRadius, int x0, int y0)
	{
		TileLayer elemLayer = getLayerByName("elem");
		TileLayer cocLayer = getLayerByName("coc");
		TileLayer iceLayer = getLayerByName("ice");
		TileLayer netLayer = getLayerByName("net");
		TileLayer transLayer = getLayerByName("trans");
		TileLayer cookieLayer = getLayerByName("cookie");
		TileLayer netTerrainLayer = getLayerByName("netTerrain");
		
		int startX = m_tileMapInstance.getSubBoardStartX();
		int startY = m_tileMapInstance.getSubBoardStartY();
		int endX = m_tileMapInstance.getSubBoardEndX();
		int endY = m_tileMapInstance.getSubBoardEndY();
		for (int row = y0 - nRadius; row <= y0 + nRadius; row++)
		{
			for (int col = x0 - nRadius; col <= x0 + nRadius; col++)
			{
				bool bX = Math.Abs(col - x0) == nRadius;
				bool bY = Math.Abs(row - y0) == nRadius;
				// Cells strictly inside the ring were handled by earlier radii and are skipped.
				if (!(bX || bY))
					continue;
				if (col < startX)
					continue;
				if (col > endX - 1)
					continue;
				if (row < startY)
					continue;
				if (row > endY - 1)
					continue;
				int key = (int)(m_tileMapInstance.MapSize.x * row + col);
				
				if (netTerrainLayer != null)
				{
					Tile netTerrainTile = netTerrainLayer.Tiles[key];
					if (netTerrainTile != null)
					{
						markTileNeedRemove(ref netTerrainTile);
						// Finding a cover ends this cell's work, so layers beneath it survive this
						// ring.
						continue;
					}
				}
				if (netLayer != null)
				{
					Tile netTile = netLayer.Tiles[key];
					if (netTile != null)
					{
						markTileNeedRemove(ref netTile);
						continue;
					}
				}
				if (transLayer != null)
				{
					Tile transTile = transLayer.Tiles[key];
					if (transTile != null)
					{
						markTileNeedRemove(ref transTile);
						continue;
					}
				}
				if (cookieLayer != null)
				{
					Tile cookieTile = cookieLayer.Tiles[key];
					if (cookieTile != null)
					{
						markTileNeedRemove(ref cookieTile);
						continue;
					}
				}
				if (cocLayer != null)
				{
					Tile cocTile = cocLayer.Tiles[key];
					if (cocTile != null)
					{
						markTileNeedRemove(ref cocTile);
						continue;
					}
				}
				
				Tile elemTile = elemLayer.Tiles[key];
				if (elemTile != null)
				{ 	
					elemTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					elemTile.m_enumRewardPropType = enumPROPTYPE.PropType_NULL;

					markTileNeedRemove(ref elemTile);
					if (iceLayer != null)
					{
						Tile iceTile = iceLayer.Tiles[key];
						if (iceTile != null)
						{
							markTileNeedRemove(ref iceTile);
						}
						else
						{
							// Jam spreads only into ring cells with no ice. The check sits inside
							// the ice-layer test, so a level without an ice layer spreads no jam
							// here.
							bool bJamSwap5 = m_tileMapInstance.m_bSwapJamProp5;
							if(bJamSwap5)
							{
								SodaJamUtil.delayGrowJam(key, 0.1f);
							}
						}
					}
				}
			}
		}
		
		nRadius++;
		// distance is the largest of endX - x0, x0, endY - y0 and y0. For endX = endY = 9, x0 = 2
		// and y0 = 3, that is 7, so radii 1 to 7 are processed. Both flags are cleared when
		// nRadius reaches 8.
		int distance = (endX - x0);
		if (distance < x0)					//左边
			distance = x0;
		if (distance < endY - y0)	//下边
			distance = endY - y0;
		if (distance < y0)
			distance = y0;
		if (nRadius > distance)
		{
			m_tileMapInstance.m_bTwoProp5Time = false;
			m_tileMapInstance.m_bSwapJamProp5 = false;	//! 结束清除超采的免疫消除格子的标志:C
			return;
		}
		// Each further ring follows 0.2 s after the previous one.
		m_tileMapInstance.handleProp55Timer(0.2f, nRadius, x0, y0);
	}
	
	//! SWAP BombFive and BombSix
	public static void swap5and6(ref Tile srcTile, ref Tile desTile)
	{
		Vector3 v1 = srcTile.gameObject.transform.position;
		Vector3 v2 = desTile.gameObject.transform.position;
		Vector3 v = (v1 + v2) / 2.0f;
		
		int endY = m_tileMapInstance.getSubBoardEndY();
		int endX = m_tileMapInstance.getSubBoardEndX();
		int startY = m_tileMapInstance.getSubBoardStartY();
		int startX = m_tileMapInstance.getSubBoardStartX();
		TileLayer elemLayer = getLayerByName("elem");
		TileLayer cocLayer = getLayerByName("coc");
		TileLayer iceLayer = getLayerByName("ice");
		TileLayer netLayer = getLayerByName("net");
		TileLayer transLayer = getLayerByName("trans");
		TileLayer cookieLayer = getLayerByName("cookie");
		TileLayer netTerrainLayer = getLayerByName("netTerrain");
		for (int row = startY; row < endY; row++)
		{
			for (int col = startX; col < endX; col++)
			{
				int key = (int)(m_tileMapInstance.MapSize.x * row + col);
				if (netTerrainLayer != null)
				{
					Tile netTerrainTile = netTerrainLayer.Tiles[key];
					if (netTerrainTile != null)
					{
						netTerrainTile.m_bRemoveAll = true;
						markTileNeedRemove(ref netTerrainTile);
					}
				}
				if (netLayer != null)
				{
					Tile netTile = netLayer.Tiles[key];
					if (netTile != null)
					{
						netTile.m_bRemoveAll = true;
						markTileNeedRemove(ref netTile);
					}
				}
				if (transLayer != null)
				{
					Tile transTile = transLayer.Tiles[key];
					if (transTile != null)
					{
						transTile.m_bRemoveAll = true;
						markTileNeedRemove(ref transTile);
					}
				}
				
				Tile elemTile = elemLayer.Tiles[key];
				if (elemTile != null)
				{
					elemTile.m_bRemoveAll = true;
					markTileNeedRemove(ref elemTile);
				}
				if (cocLayer != null)
				{
					Tile cocTile = cocLayer.Tiles[key];
					if (cocTile != null)
					{
						cocTile.m_bRemoveAll = true;
						markTileNeedRemove(ref cocTile);
					}
				}
				if (iceLayer != null)
				{
					Tile iceTile = iceLayer.Tiles[key];
					if (iceTile != null)
					{
						iceTile.m_bRemoveAll = true;
						markTileNeedRemove(ref iceTile);
					}
				}
				if (cookieLayer != null)
				{
					Tile cookieTile = cookieLayer.Tiles[key];
					if (cookieTile != null)
					{
						cookieTile.m_bRemoveAll = true;
						markTileNeedRemove(ref cookieTile);
					}
				}
			}
		}
	}
	
	//! BombFive and BombSix 使用步骤1 : 移除所有位置上的tag
	public static void two6Swap(ref Tile srcTile, ref Tile desTile)
	{
		// The colour type is the source tag up to its first underscore, so the tag "a_b" gives
		// "a". The tag must contain an underscore: with none, IndexOf returns -1 and Substring
		// throws.
		string tag = srcTile.tag;
		int idx = tag.IndexOf('_');
		string strType = tag.Substring(0, idx);
		
		int endY = m_tileMapInstance.getSubBoardEndY();
		int endX = m_tileMapInstance.getSubBoardEndX();
		int startY = m_tileMapInstance.getSubBoardStartY();
		int startX = m_tileMapInstance.getSubBoardStartX();
		TileLayer elemLayer = getLayerByName("elem");
		TileLayer netLayer = getLayerByName("net");
		TileLayer netTerrainLayer = getLayerByName("netTerrain");
		for (int row = startY; row < endY; row++)
		{
			for (int col = startX; col < endX; col++)
			{
				int key = (int)(m_tileMapInstance.MapSize.x * row + col);
				Tile netTile = netLayer.Tiles[key];
				if (netTile != null)
				{
					netLayer.Tiles[key].m_bRemoveAll = true;
					markTileNeedRemove(ref netTile);
				}
				Tile netTerrainTile = netTerrainLayer.Tiles[key];
				if (netTerrainTile != null)
				{
					netTerrainLayer.Tiles[key].m_bRemoveAll = true;
					markTileNeedRemove(ref netTerrainTile);
				}
				
				Tile elemTile = elemLayer.Tiles[key];
				if (elemTile != null)
				{
					// Every elem tile on the sub-board is swapped for a fresh tile of strType.
					// m_bRemoveAll is then set on whatever the layer holds at that key after the
					// replacement, and the new tile is the one marked for removal.
					Tile swapTile = getTileByTag(strType);
					replaceTileSrcToDes(elemTile, ref swapTile);
					elemLayer.Tiles[key].m_bRemoveAll = true;
					markTileNeedRemove(ref swapTile);
				}
			}
		}
	}
}
}
