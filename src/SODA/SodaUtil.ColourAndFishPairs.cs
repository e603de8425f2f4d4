/*
 * Resolves swaps that pair a special piece with a colour bomb, a second piece type, or a fish. The
 * "and5" handlers scan the sub-board's elem layer and skip cells that are covered or already
 * queued for removal. A plain same-colour cell is queued for replacement through
 * useProp5ReplaceProp, and setUseProp5ReplacePropComplete later swaps the replacement in. Other
 * cells whose tag holds the colour prefix go to useProp5. The "and6" handlers mark both swapped
 * tiles for removal and replace matching cells at once. For fish pairs, useFishAndPropSwap tweens
 * both tiles together, setFishAndPropSwapComplete dispatches on their tags, and the line-fish
 * handlers fly an effect to a random target whose completion callback clears a row or column.
 * Shared flags on m_tileMapInstance tie these steps together.
 */
using System;

using UnityEngine;

namespace SODA
{
	public partial class SodaUtil {
				
    /// <summary>
    /// setUseProp5ReplacePropComplete
    /// </summary>
    public static void setUseProp5ReplacePropComplete(object obj) {
      // This is a completion callback. The array holds the target, its replacement and an
      // optional effect. If the target is null, only the effect is removed.
      object[] pInfo = obj as object[];
      // The object must be an object[] with at least three entries. A shorter array throws at
      // these reads, and entries of the wrong type become null through the as casts.
      Tile targetTile = pInfo[0] as Tile;
      Tile replaceTile = pInfo[1] as Tile;
      ParticleEffectObj effect = pInfo[2] as ParticleEffectObj;
      
      if (targetTile != null) {
        // The replacement is marked complete and stable before it is put in, so the board check does
        // not treat it as moving.
        replaceTile.m_bUseProp5Complete = true;        
        replaceTile.m_bStableFlag = true;
        
        // replaceTile is passed by ref, so this call may change which tile the local refers to.
        // The row and column read below come from whatever it holds after the call.
        replaceTileSrcToDes(targetTile, ref replaceTile);  
      }
      
      if (effect != null) {
        // The effect gets a quarter-second removal delay even when there is no target tile, which
        // is why this step runs before the early return.
        effect.delayRemoveEffect(0.25f);
      }
      
      // Without a target there is no replacement in place, so the board lookups and the landing
      // effect are skipped.
      if (targetTile == null) {
        return;
      }
      
      // replace net or netTerrain to show particle effect
      Tile effecttile = replaceTile;
      int r = replaceTile.m_nRow;
      int c = replaceTile.m_nCol;
      TileLayer netLayer = getLayerByName("net");
      TileLayer netTerrainLayer = getLayerByName("netTerrain");
      // Row-major key into the flat layer arrays. For example, with a map width of 9, row 2 and
      // column 3 give 9*2+3 = 21.
      int nkey = (int)m_tileMapInstance.MapSize.x * r + c;
      Tile netTile = netLayer.Tiles[nkey];
      // The effect goes on the topmost covering. netTerrain is checked last, so it wins when both
      // it and net are present, and the replacement tile is used only when neither exists.
      if (netTile != null) {
        effecttile = netTile;
      }
      Tile netTerrainTile = netTerrainLayer.Tiles[nkey];
      if (netTerrainTile != null) {
        effecttile = netTerrainTile;
      }
      // The bomb-style effect plays on the chosen tile. No tile state is changed here.
      ParticleEffectObj currParticleObj = ParticleEffectObj.CreateAndShow(effecttile, enumParticleEffectType.EnumPSEffectType_BOMBT2);
    } // setUseProp5ReplacePropComplete()
    
    /// <summary>
    /// useProp5ReplaceProp
    /// </summary>
    public static void useProp5ReplaceProp(Tile proptile, Tile targettile, Tile replacetile) {      
      // A target already queued for removal is left alone: no replacement is recorded and no
      // effect plays for it.
      if (targettile.m_bIsNeedRemove) {
        return;
      }

        // The replacement is tagged as coming from this prop and starts incomplete.
        // setUseProp5ReplacePropComplete sets it complete again once the swap-in happens.
        replacetile.m_bUsedProp5Flag = true;
        replacetile.m_bUseProp5Complete = false;
        targettile.m_bUseProp5Complete = false;

        // The effect runs from the prop tile to the target first. The replacement is then stored
        // on the target so later code can find what should take its place.
        useProp5Effect(proptile, targettile);
        targettile.m_useProp5ReplaceProp = replacetile;
      
    } // useProp5ReplaceProp()
    
    /// <summary>
    /// fish and prop swap
    /// </summary>
    public static void fishAnd5Swap(ref Tile srcTile, ref Tile desTile) {
      // For this swap type, the piece whose tag marks it as the fish or the special piece gives
      // checktag; the other tile (bombTile) is the colour bomb. The check on the destination decides
      // which side is which.
      m_tileMapInstance.m_bCheckUseProp5 = true;
      
      // The midpoint of the two swapped tiles' world positions, the halfway point between them.
      Vector3 srctilepos = srcTile.gameObject.transform.position;
      Vector3 destilepos = desTile.gameObject.transform.position;
      Vector3 vswappos = (srctilepos+destilepos)/2.0f;
      
      bool bSrcIsFish = true;
      string srcStr = srcTile.gameObject.tag;
      string desStr = desTile.gameObject.tag;
      // The side is decided from the destination's GameObject tag, but checktag below comes from
      // m_strTag. If the destination's tag lacks "_fish", the source is taken as the fish whatever
      // its own tag is.
      if (desStr.Contains("_fish")) {
        bSrcIsFish = false;
      }
      
      Tile bombTile = null;
      Tile fish_t = null;
      string checktag = string.Empty;
      string checktag2 = string.Empty;
      int idx;
      
      if (bSrcIsFish) {
          checktag = srcTile.m_strTag;
          bombTile = desTile;
          fish_t = srcTile;
      }
      else {
          checktag = desTile.m_strTag;
          bombTile = srcTile;
          fish_t = desTile;
      }
      
      // The colour prefix is everything before the first underscore, so a tag such as "A_fish"
      // gives "A". A tag with no underscore makes IndexOf return -1, and Substring then throws
      // ArgumentOutOfRangeException.
      idx = checktag.IndexOf('_');
      checktag2 = checktag.Substring(0, idx);
      
      TileLayer elemLayer = getLayerByName("elem");
      TileLayer cookieLayer = getLayerByName("cookie");
      TileLayer cocLayer = getLayerByName("coc");
      TileLayer transLayer = getLayerByName("trans");
      TileLayer netLayer = getLayerByName("net");
      TileLayer netTerrainLayer = getLayerByName("netTerrain");
      
      // The row and column ranges are start-inclusive and end-exclusive, so only the active
      // sub-board is scanned.
      int nStartCol = m_tileMapInstance.getSubBoardStartX();
      int nStartRow = m_tileMapInstance.getSubBoardStartY();
      int nEndCol = m_tileMapInstance.getSubBoardEndX();
      int nEndRow = m_tileMapInstance.getSubBoardEndY();
      for (int i = nStartRow; i < nEndRow; ++i) {
        for (int j = nStartCol; j < nEndCol; ++j) {
          int nkey = (int)m_tileMapInstance.MapSize.x * i + j;
          Tile elemTile = elemLayer.Tiles[nkey];
          if (elemTile == null) {
            continue;
          }
          // Cells already queued for removal, or covered by a cookie, coc or trans tile, are left
          // untouched by this swap.
          if (elemTile.m_bIsNeedRemove) {
            continue;
          }
          
          Tile tileCookie = cookieLayer.Tiles[nkey];
          if (tileCookie != null) {
            continue;
          }
          
          Tile tileCoc = cocLayer.Tiles[nkey];
          if (tileCoc != null) {
            continue;
          }
          
          Tile tileTrans = transLayer.Tiles[nkey];
          if (tileTrans != null) {
            continue;
          }
          
          Tile netTile = netLayer.Tiles[nkey];
          Tile netTerrainTile = netTerrainLayer.Tiles[nkey];
          
          // An exact match means a plain piece of the fish's colour with no net or netTerrain over
          // it. That piece is queued to become a new piece carrying the fish's full tag, marked as
          // a fish prop.
          if (elemTile.m_strTag == checktag2 && netTile == null && netTerrainTile == null) {
            Tile addTile = getTileByTag(checktag);
            addTile.m_enumPropType = enumPROPTYPE.PropType_FISH;
            useProp5ReplaceProp(bombTile, elemTile, addTile);
            // Every affected cell is also passed, together with both swapped tiles, to the jam
            // check, so jam spreading is decided per target.
            SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, elemTile);
          }
          else if (elemTile.m_strTag.Contains(checktag2)) {           
            useProp5(bombTile, elemTile);
            SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, elemTile);
          }
          else {
          }
        }
      }
    } // fishAnd5Swap()

    /// <summary>
    /// swapTand5
    /// </summary>
    public static void swapTand5(ref Tile srcTile, ref Tile desTile) {
      // Set at the start whether or not any cell matches. All three "and5" handlers set this flag.
      m_tileMapInstance.m_bCheckUseProp5 = true;
            
      Vector3 srctilepos = srcTile.gameObject.transform.position;
      Vector3 destilepos = desTile.gameObject.transform.position;
      Vector3 vswappos = (srctilepos + destilepos) / 2.0f;
            
      bool bSrcIsT = true;
      string srcStr = srcTile.m_strTag;
      string desStr = desTile.m_strTag;
      // Here the side is read from m_strTag. A destination whose tag contains "_T" is the T piece,
      // and the source is then the bomb.
      if (desStr.Contains("_T")) {
        bSrcIsT = false;
      }
      
      Tile bombTile = null;
      string checktag = string.Empty;
      string checktag2 = string.Empty;
      int idx;
      
      if (bSrcIsT) {
        checktag = srcTile.m_strTag;
        bombTile = desTile;
      }
      else {
        checktag = desTile.m_strTag;
        bombTile = srcTile;
      }

      idx = checktag.IndexOf('_');
      checktag2 = checktag.Substring(0, idx);

      TileLayer elemLayer = getLayerByName("elem");
      TileLayer cookieLayer = getLayerByName("cookie");
      TileLayer cocLayer = getLayerByName("coc");
      TileLayer transLayer = getLayerByName("trans");
      TileLayer netLayer = getLayerByName("net");
      TileLayer netTerrainLayer = getLayerByName("netTerrain");

      int nStartCol = m_tileMapInstance.getSubBoardStartX();
      int nStartRow = m_tileMapInstance.getSubBoardStartY();
      int nEndCol = m_tileMapInstance.getSubBoardEndX();
      int nEndRow = m_tileMapInstance.getSubBoardEndY();

      for (int i = nStartRow; i < nEndRow; ++i) {
        for (int j = nStartCol; j < nEndCol; ++j) {
          int nkey = (int)m_tileMapInstance.MapSize.x * i + j;
          Tile elemTile = elemLayer.Tiles[nkey];
          if (elemTile == null) {
            continue;
          }
          if (elemTile.m_bIsNeedRemove) {
            continue;
          }

          Tile tileCookie = cookieLayer.Tiles[nkey];
          if (tileCookie != null) {
            continue;
          }

          Tile tileCoc = cocLayer.Tiles[nkey];
          if (tileCoc != null) {
            continue;
          }

          Tile tileTrans = transLayer.Tiles[nkey];
          if (tileTrans != null) {
            continue;
          }

          Tile netTile = netLayer.Tiles[nkey];
          Tile netTerrainTile = netTerrainLayer.Tiles[nkey];

          // Plain same-colour cells are queued to become T pieces that carry the T piece's full
          // tag.
          if (elemTile.m_strTag == checktag2 && netTile == null && netTerrainTile == null) {
            Tile addTile = getTileByTag(checktag);
            addTile.m_enumPropType = enumPROPTYPE.PropType_T;
            useProp5ReplaceProp(bombTile, elemTile, addTile);
            SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, elemTile);
          }
          else if (elemTile.m_strTag.Contains(checktag2)) {
            // Same-colour cells that are not replaced, such as specials or netted pieces, are hit
            // directly by the bomb tile.
            useProp5(bombTile, elemTile);
            SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, elemTile);
          }
          else {
          }         
        }
      }
    } // swapTand5()
    
    /// <summary>
    /// swap4Hand5()
    /// </summary>
    public static void swap4Hand5(ref Tile srcTile, ref Tile desTile) {
      // Both line directions share one body, because swap4Vand5 detects either "_4V" or "_4H" on
      // the destination.
      swap4Vand5(ref srcTile, ref desTile);
    } // swap4Hand5()
    
    /// <summary>
    /// swap4Vand5()
    /// </summary>
    public static void swap4Vand5(ref Tile srcTile, ref Tile desTile) {
      m_tileMapInstance.m_bCheckUseProp5 = true;
  
      bool bSrcIsLine = true;
      string srcStr = srcTile.m_strTag;
      string desStr = desTile.m_strTag;
      // A destination holding either line suffix is the line piece. Otherwise the source is
      // assumed to be the line piece and the destination the bomb.
      if (desStr.Contains("_4V") || desStr.Contains("_4H")) {
        bSrcIsLine = false;
      }

      Tile bombTile = null;
      string checktag = string.Empty;
      string checktag2 = string.Empty;
      int idx;
      
      if (bSrcIsLine) {
        checktag = srcTile.m_strTag;
        bombTile = desTile;
      }
      else {
        checktag = desTile.m_strTag;
        bombTile = srcTile;
      }

      // The same prefix rule as the other handlers applies: a tag with no underscore throws here.
      idx = checktag.IndexOf('_');
      checktag2 = checktag.Substring(0, idx);

      TileLayer elemLayer = getLayerByName("elem");
      TileLayer cookieLayer = getLayerByName("cookie");
      TileLayer cocLayer = getLayerByName("coc");
      TileLayer transLayer = getLayerByName("trans");
      TileLayer netLayer = getLayerByName("net");
      TileLayer netTerrainLayer = getLayerByName("netTerrain");

      int nStartCol = m_tileMapInstance.getSubBoardStartX();
      int nStartRow = m_tileMapInstance.getSubBoardStartY();
      int nEndCol = m_tileMapInstance.getSubBoardEndX();
      int nEndRow = m_tileMapInstance.getSubBoardEndY();

      for (int i = nStartRow; i < nEndRow; ++i) {
        for (int j = nStartCol; j < nEndCol; ++j) {
          int nkey = (int)m_tileMapInstance.MapSize.x * i + j;
          Tile elemTile = elemLayer.Tiles[nkey];
          if (elemTile == null) {
            continue;
          }
          if (elemTile.m_bIsNeedRemove) {
            continue;
          }

          Tile tileCookie = cookieLayer.Tiles[nkey];
          if (tileCookie != null) {
            continue;
          }

          Tile tileCoc = cocLayer.Tiles[nkey];
          if (tileCoc != null) {
            continue;
          }

          Tile tileTrans = transLayer.Tiles[nkey];
          if (tileTrans != null) {
            continue;
          }

          Tile netTile = netLayer.Tiles[nkey];
          Tile netTerrainTile = netTerrainLayer.Tiles[nkey];

          // Only plain, uncovered, same-colour cells get a new line piece. Each one has its own
          // coin flip for direction.
          if (elemTile.m_strTag == checktag2 && netTile == null && netTerrainTile == null) {
            Tile addTile = null;
            // The integer overload of Random.Range excludes its upper bound and returns 0 to 99.
            // Values below 50 choose horizontal, so each direction has an even chance.
            int rndV = UnityEngine.Random.Range(0, 100);
            if (rndV < 50) {
              // The tag is rebuilt from the colour prefix rather than taken from checktag, so the
              // swapped piece's own direction does not carry over.
              string strLineTag = checktag2 + "_4H";
              addTile = getTileByTag(strLineTag);
              addTile.m_enumPropType = enumPROPTYPE.PropType_4H;
            }
            else {
              string strLineTag = checktag2 + "_4V";
              addTile = getTileByTag(strLineTag);
              addTile.m_enumPropType = enumPROPTYPE.PropType_4V;
            }

            useProp5ReplaceProp(bombTile, elemTile, addTile);
            SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, elemTile);
          }
          else if (elemTile.m_strTag.Contains(checktag2)) {
            // Other same-colour cells are hit by the bomb directly. The jam check runs for them as
            // well.
            useProp5(bombTile, elemTile);
            SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, elemTile);
          }
          else {
          }
        }
      }
    } // swap4Vand5()
    
    
    /// <summary>
    /// swapTand6() where:t+6
    /// </summary>
    public static void swapTand6(ref Tile srcTile, ref Tile desTile) {
      // The midpoint of the two swapped tiles' positions.
      Vector3 srctilepos = srcTile.gameObject.transform.position;
      Vector3 destilepos = desTile.gameObject.transform.position;
      Vector3 vswappos = (srctilepos + destilepos) / 2.0f;
            
      bool bSrcIsT = true;
      string srcStr = srcTile.gameObject.tag;
      string desStr = desTile.gameObject.tag;
      // Sides come from GameObject tags. A destination containing "_T" is the T piece; otherwise
      // the source is.
      if (desStr.Contains("_T")) {
        bSrcIsT = false;
      }
      
      // Both swapped tiles are marked for removal before the scan, which does not check the mark.
      markTileNeedRemove(ref srcTile);
      markTileNeedRemove(ref desTile);
      
      string checktag;
      string checktag2;
      string checktag3;
      string type2;
      int idx;
      if (bSrcIsT) {
        checktag = srcTile.gameObject.tag;
        checktag2 = desTile.gameObject.tag;
      }
      else {
        checktag = desTile.gameObject.tag;
        checktag2 = srcTile.gameObject.tag;
      }
      
      // checktag3 is the T piece's colour prefix and type2 is the other piece's prefix. Both
      // follow the first-underscore rule and throw on a tag without one.
      idx = checktag.IndexOf('_');
      checktag3 = checktag.Substring(0, idx);
      idx = checktag2.IndexOf('_');
      type2 = checktag2.Substring(0, idx);

      TileLayer elemLayer = getLayerByName("elem");
      
      int nStartCol = m_tileMapInstance.getSubBoardStartX();
      int nStartRow = m_tileMapInstance.getSubBoardStartY();
      int nEndCol = m_tileMapInstance.getSubBoardEndX();
      int nEndRow = m_tileMapInstance.getSubBoardEndY();
      for (int i = nStartRow; i < nEndRow; ++i) {
        for (int j = nStartCol; j < nEndCol; ++j) {
          int nkey = (int)m_tileMapInstance.MapSize.x * i + j;
          // Unlike the "and5" handlers, this scan ignores the cookie, coc, trans and net layers
          // and the removal mark. Every non-empty elem cell is tested.
          Tile elemTile = elemLayer.Tiles[nkey];
          if (elemTile != null) {
            // Only exact matches count, so plain pieces of either colour are converted while
            // specials of those colours are left alone.
            if (elemTile.gameObject.tag == checktag3 || elemTile.gameObject.tag == type2) {
              // Every match, including cells of the second colour, becomes a T piece with the T
              // piece's full tag.
              Tile newTile = getTileByTag(checktag);
              newTile.m_enumPropType = enumPROPTYPE.PropType_T;
              // The replacement happens at once. There is no deferred handoff through
              // useProp5ReplaceProp here.
              replaceTileSrcToDes(elemTile, ref newTile);
            }
          }
        }
      }
    } // swapTand6()
    
    /// <summary>
    /// swap4Hand6() where:4H+6
    /// </summary>
    public static void swap4Hand6(ref Tile srcTile, ref Tile desTile) {
      Vector3 srctilepos = srcTile.gameObject.transform.position;
      Vector3 destilepos = desTile.gameObject.transform.position;
      Vector3 vswappos = (srctilepos + destilepos) / 2.0f;
            
      bool bSrcIsLine = true;
      string srcStr = srcTile.gameObject.tag;
      string desStr = desTile.gameObject.tag;
      // Only "_4H" on the destination switches sides. Any other destination makes the source the
      // line piece.
      if (desStr.Contains("_4H")) {
        bSrcIsLine = false;
      }
      
      markTileNeedRemove(ref srcTile);
      markTileNeedRemove(ref desTile);
      
      string checktag;
      string checktag2;
      string checktag3;
      string type2;
      int idx;
      if (bSrcIsLine) {
        checktag = srcTile.gameObject.tag;
        checktag2 = desTile.gameObject.tag;
      }
      else {
        checktag = desTile.gameObject.tag;
        checktag2 = srcTile.gameObject.tag;
      }
      
      idx = checktag.IndexOf('_');
      checktag3 = checktag.Substring(0, idx);
      idx = checktag2.IndexOf('_');
      type2 = checktag2.Substring(0, idx);

      TileLayer elemLayer = getLayerByName("elem");
      
      int nStartCol = m_tileMapInstance.getSubBoardStartX();
      int nStartRow = m_tileMapInstance.getSubBoardStartY();
      int nEndCol = m_tileMapInstance.getSubBoardEndX();
      int nEndRow = m_tileMapInstance.getSubBoardEndY();
      for (int i = nStartRow; i < nEndRow; ++i) {
        for (int j = nStartCol; j < nEndCol; ++j) {
          int nkey = (int)m_tileMapInstance.MapSize.x * i + j;
          Tile elemTile = elemLayer.Tiles[nkey];
          if (elemTile != null) {
            // Plain pieces of either prefix are matched. As in swapTand6, no covering layers are
            // checked.
            if (elemTile.gameObject.tag == checktag3 || elemTile.gameObject.tag == type2) {
              Tile newTile = null;
              int rndV = UnityEngine.Random.Range(0, 100);
              // On the horizontal branch the full tag of the swapped line piece is reused. The
              // vertical branch builds its tag from the prefix plus "_4V".
              if (rndV < 50) {
                newTile = getTileByTag(checktag);
                newTile.m_enumPropType = enumPROPTYPE.PropType_4H;
              }
              else {
                string strLineTag = checktag3 + "_4V";
                newTile = getTileByTag(strLineTag);
                newTile.m_enumPropType = enumPROPTYPE.PropType_4V;
              }

              // Each matched cell is swapped for its new line piece right away.
              replaceTileSrcToDes(elemTile, ref newTile);
            }
          }
        }
      }
    } // swap4Hand6()
    
    /// <summary>
    /// swap4Vand6() where:4V+6
    /// </summary>
    public static void swap4Vand6(ref Tile srcTile, ref Tile desTile) {            
      bool bSrcIsLine = true;
      string srcStr = srcTile.gameObject.tag;
      string desStr = desTile.gameObject.tag;
      // Only "_4V" on the destination switches sides, mirroring the horizontal version.
      if (desStr.Contains("_4V")) {
        bSrcIsLine = false;
      }
      
      markTileNeedRemove(ref srcTile);
      markTileNeedRemove(ref desTile);
      
      string checktag;
      string checktag2;
      string checktag3;
      string type2;
      int idx;
      if (bSrcIsLine) {
        checktag = srcTile.gameObject.tag;
        checktag2 = desTile.gameObject.tag;
      }
      else {
        checktag = desTile.gameObject.tag;
        checktag2 = srcTile.gameObject.tag;
      }
      
      idx = checktag.IndexOf('_');
      checktag3 = checktag.Substring(0, idx);
      idx = checktag2.IndexOf('_');
      type2 = checktag2.Substring(0, idx);

      TileLayer elemLayer = getLayerByName("elem");
      
      int nStartCol = m_tileMapInstance.getSubBoardStartX();
      int nStartRow = m_tileMapInstance.getSubBoardStartY();
      int nEndCol = m_tileMapInstance.getSubBoardEndX();
      int nEndRow = m_tileMapInstance.getSubBoardEndY();
      for (int i = nStartRow; i < nEndRow; ++i) {
        for (int j = nStartCol; j < nEndCol; ++j) {
          int nkey = (int)m_tileMapInstance.MapSize.x * i + j;
          Tile elemTile = elemLayer.Tiles[nkey];
          if (elemTile != null) {
            if (elemTile.gameObject.tag == checktag3 || elemTile.gameObject.tag == type2) {
              Tile newTile = null;
              int rndV = UnityEngine.Random.Range(0, 100);
              // The vertical branch reuses the line piece's full tag, while the horizontal branch
              // builds prefix plus "_4H". Each direction has an even chance.
              if (rndV < 50) {
                newTile = getTileByTag(checktag);
                newTile.m_enumPropType = enumPROPTYPE.PropType_4V;
              }
              else {
                string strLineTag = checktag3 + "_4H";
                newTile = getTileByTag(strLineTag);
                newTile.m_enumPropType = enumPROPTYPE.PropType_4H;
              }

              // Each matched cell is replaced with its new line piece immediately.
              replaceTileSrcToDes(elemTile, ref newTile);
            }
          }
        }
      }
    } // swap4Vand6()
    
    /// <summary>
    /// fishAnd4VSwap()
    /// </summary>
    public static void fishAnd4VSwap(ref Tile srcTile, ref Tile desTile) {
      // The flag stays true until the flight's completion callback clears it, or until the
      // no-target return below.
      m_tileMapInstance.m_bUseFishPropTime = true;
      Tile fishTile = srcTile;
      
      string srcStr = srcTile.gameObject.tag;
      string desStr = desTile.gameObject.tag;
      // A destination tag containing "_fish" makes the destination the fish; otherwise the source
      // is the fish.
      if (desStr.Contains("_fish")) {
        fishTile = desTile;
      }
     
      // The grid is marked unstable before the target search. It is not reset in this method, even
      // on the failure path.
      m_tileMapInstance.m_bGridStableFlag = false;      
      Tile targetTile = null;      
      // targetTile is filled in through ref. The third argument is false when the fish carries a
      // bee.
      enumTILETYPE fishType = fishSelectRandomTile(ref fishTile, ref targetTile, !fishTile.m_bJamBeeFlag);
      
      // No target was found: the swapped tiles are not destroyed, and the fish time ends here.
      if (fishType == enumTILETYPE.TILETYPE_NONE) {
        CookieLog.Log("---- useFish4V --fishTarget==null?--error!----");
        m_tileMapInstance.m_bUseFishPropTime = false;
        return;
      }
      
      // The target is flagged so it is not chosen again. The completion callback calls
      // resetFishTargetGrid on its cell.
      targetTile.m_bFishTarget = true;
      Vector3 begintilepos = fishTile.transform.position;
      Vector3 endtilepos = targetTile.transform.position;
      float f = Vector3.Distance(begintilepos, endtilepos);
      // The flight time is derived from the straight-line distance between fish and target. The
      // tween and both effect removals use it, so they all end together.
      float ftime = getFishFlyTime(f);
      
      // 实现fish targetTIle 闪烁效果
      ParticleEffectObj targetSelEffect = ParticleEffectObj.CreateAndShow(targetTile, enumParticleEffectType.EnumPSEffectType_FishSel);
      targetSelEffect.delayRemoveEffect(ftime);
      
      ParticleEffectObj flyEffect = ParticleEffectObj.CreateAndShow(fishTile, enumParticleEffectType.EnumPSEffectType_FISHFLY_HV);
      GameObject flyEffectGo = flyEffect.getEffectGO();
      flyEffect.delayRemoveEffect(ftime);
      
      // With the bee flag set, the flight effect carries a bee. fishSelectRandomTile was called
      // with false in this case.
      if (fishTile.m_bJamBeeFlag) {
        SodaJamUtil.addBeeJamToTile(flyEffect);
      }

      LTBezierPath flyPath = getFishFlyPath(begintilepos, endtilepos);
      // The effect object, not a tile, follows the Bezier points and turns to face along the path.
      LTDescr flyTween = LeanTween.move(flyEffectGo, flyPath.pts, ftime).setOrientToPath2d(true);
      FISHTARGETINFO fishTargetInfo = new FISHTARGETINFO();
      // Vector3 is a struct, so the position is copied. The callback works from this stored point
      // after the tiles are gone.
      fishTargetInfo.pos = targetTile.transform.position;
      // Whether the fish should spread jam is captured now, because the fish tile is destroyed
      // below.
      fishTargetInfo.bJamFish = fishTile.m_bNeedGrowJam;      
      object[] pnParamObjs = { fishTargetInfo };
      // The callback reads index 0 of this array as the target info.
      flyTween.setOnComplete(setUseFishVComplete).setOnCompleteParam(pnParamObjs);
            
      // Both swapped tiles are cleared of their prop type and destroyed only after the tween is
      // set up. The flight depends on the effect object, not the tiles.
      srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
      GameObject.DestroyObject(srcTile.gameObject);
      desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
      GameObject.DestroyObject(desTile.gameObject);
    } // fishAnd4VSwap()

    /// <summary>
    /// setUseFishVComplete()
    /// </summary>
    public static void setUseFishVComplete(object obj) {
      AudioManager.instance.PlayLineBlastSound();
      
      object[] pInfo = obj as object[];
      FISHTARGETINFO fishTargetInfo = pInfo[0] as FISHTARGETINFO;
      // Grid x is the column and y is the row. Clamping keeps the index inside the grid before the
      // key is built.
      Vector2 gridIndex = TransformPositionToGridIndex(fishTargetInfo.pos);
      gridIndex = ClampGridIndex(gridIndex);
      int tilerow = (int)gridIndex.y;
      int tilecol = (int)gridIndex.x;
      
      Vector2 p = new Vector2(fishTargetInfo.pos.x, fishTargetInfo.pos.y);
      useEffect(p, enumParticleEffectType.EnumPSEffectType_EFFECT4V);
      
      int tilekey = (int)m_tileMapInstance.MapSize.x * tilerow + tilecol;
      // Clears the target mark set before the flight.
      resetFishTargetGrid(tilekey);
      
      // If the landing cell is jam, every cleared cell grows jam, just as with a jam fish.
      bool bJam = SodaJamUtil.isJamGrid(tilekey);
      TileLayer elemLayer = getLayerByName("elem");
      
      int nStartCol = m_tileMapInstance.getSubBoardStartX();
      int nStartRow = m_tileMapInstance.getSubBoardStartY();
      int nEndCol = m_tileMapInstance.getSubBoardEndX();
      int nEndRow = m_tileMapInstance.getSubBoardEndY();

      // Clears downward from the target row to the sub-board start, then the next loop goes
      // upward. A pretzel key stops that direction after its own cell is cleared, and 2T pieces
      // are skipped without being cleared.
      for (int i = tilerow; i >= nStartRow; --i) {
        // check pretzel
        int key = (int)m_tileMapInstance.MapSize.x * i + tilecol;
        // Read before the cell is cleared, so a pretzel cell is still cleared before the loop
        // stops.
        bool bIsPretzelKey = SodaPretzelUtil.isPretzelKey(key);

        Tile elemTile = elemLayer.Tiles[key];
        if (elemTile != null) {
          // continue skips clearing, jam growth and the pretzel stop, so a 2T piece never ends the
          // sweep.
          if (elemTile.m_enumPropType == enumPROPTYPE.PropType_2T) {
            continue;
          }

          if (elemTile.m_enumPropType == enumPROPTYPE.PropType_NULL) {
            // Only plain pieces get removal type 3. Special pieces keep their own removal type.
            elemTile.m_nRemoveType = 3;
          }
        }

        // Called even for empty elem cells, so anything else on that key is still handled.
        useRemovePropInKey(key, true);
        if (fishTargetInfo.bJamFish || bJam) {
          SodaJamUtil.delayGrowJam(key, 0.1f);
        }

        // pretzel is end cut
        if (bIsPretzelKey) {
          break;
        }
      } // for (i)

      // Starts one row past the target because the first loop already cleared it. For example,
      // with target row 4 on rows 0 to 8, the loops visit 4 down to 0, then 5 to 8.
      for (int i = tilerow + 1; i < nEndRow; ++i) {
        int key = (int)m_tileMapInstance.MapSize.x * i + tilecol;
        bool bIsPretzelKey = SodaPretzelUtil.isPretzelKey(key);

        Tile elemTile = elemLayer.Tiles[key];
        if (elemTile != null) {
          if (elemTile.m_enumPropType == enumPROPTYPE.PropType_2T) {
            continue;
          }

          if (elemTile.m_enumPropType == enumPROPTYPE.PropType_NULL) {
            elemTile.m_nRemoveType = 3;
          }
        }

        useRemovePropInKey(key, true);
        if (fishTargetInfo.bJamFish || bJam) {
          SodaJamUtil.delayGrowJam(key, 0.1f);
        }

        // pretzel is end cut
        if (bIsPretzelKey) {
          break;
        }
      } // for (i)      
      
      // Both flags are reset only after the sweep, so the board stays unstable until the fish
      // lands.
      m_tileMapInstance.m_bUseFishPropTime = false;      
      // Resetting the stable timer makes stability be measured again from this moment.
      m_tileMapInstance.m_fStableTime = 0;
    } // setUseFishVComplete()
    
    /// <summary>
    /// fishAnd4HSwap()
    /// </summary>
    public static void fishAnd4HSwap(ref Tile srcTile, ref Tile desTile) {
      // Cleared on the no-target path or at the end of setUseFishHComplete.
      m_tileMapInstance.m_bUseFishPropTime = true;      
      Tile fishTile = srcTile;
      
      string srcStr = srcTile.gameObject.tag;
      string desStr = desTile.gameObject.tag;
      if (desStr.Contains("_fish")) {
        fishTile = desTile;
      }
     
      m_tileMapInstance.m_bGridStableFlag = false;      
      Tile targetTile = null;      
      // The target choice works as in the vertical version: the bee flag turns off the third
      // argument.
      enumTILETYPE fishType = fishSelectRandomTile(ref fishTile, ref targetTile, !fishTile.m_bJamBeeFlag);
      
      if (fishType == enumTILETYPE.TILETYPE_NONE) {
        CookieLog.Log("---- useFish4H --fishTarget==null?--error!----");
        m_tileMapInstance.m_bUseFishPropTime = false;
        return;
      }
      
      // Flagged here, then released by resetFishTargetGrid when the fish lands.
      targetTile.m_bFishTarget = true;
      Vector3 begintilepos = fishTile.transform.position;
      Vector3 endtilepos = targetTile.transform.position;
      float f = Vector3.Distance(begintilepos, endtilepos);
      float ftime = getFishFlyTime(f);
      
      // 实现fish targetTIle 闪烁效果
      ParticleEffectObj targetSelEffect = ParticleEffectObj.CreateAndShow(targetTile, enumParticleEffectType.EnumPSEffectType_FishSel);
      targetSelEffect.delayRemoveEffect(ftime);
	  
	  ParticleEffectObj flyEffect = ParticleEffectObj.CreateAndShow(fishTile, enumParticleEffectType.EnumPSEffectType_FISHFLY_HV);
      GameObject flyEffectGo = flyEffect.getEffectGO();
      // 加蜜蜂
      flyEffect.delayRemoveEffect(ftime);
      
      // Bee-carrying fish show the bee on the flight effect.
      if (fishTile.m_bJamBeeFlag) {
        SodaJamUtil.addBeeJamToTile(flyEffect);
      }
      
      LTBezierPath flyPath = getFishFlyPath(begintilepos, endtilepos);
      LTDescr flyTween = LeanTween.move(flyEffectGo, flyPath.pts, ftime).setOrientToPath2d(true);
      FISHTARGETINFO fishTargetInfo = new FISHTARGETINFO();
      // The copied position and jam flag outlive the tiles destroyed below.
      fishTargetInfo.pos = targetTile.transform.position;
      fishTargetInfo.bJamFish = fishTile.m_bNeedGrowJam;      
      object[] pnParamObjs = { fishTargetInfo };
      // The horizontal callback clears the target's row instead of its column.
      flyTween.setOnComplete(setUseFishHComplete).setOnCompleteParam(pnParamObjs);
            
      srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
      GameObject.DestroyObject(srcTile.gameObject);
      desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
      GameObject.DestroyObject(desTile.gameObject);
    } // fishAnd4HSwap()

    /// <summary>
    /// setUseFishHComplete()
    /// </summary>
    public static void setUseFishHComplete(object obj) {
      AudioManager.instance.PlayLineBlastSound();
      
      object[] pInfo = obj as object[];
      FISHTARGETINFO fishTargetInfo = pInfo[0] as FISHTARGETINFO;
      // The row and column are taken from the index as returned.
      Vector2 gridIndex = TransformPositionToGridIndex(fishTargetInfo.pos);
      int tilerow = (int)gridIndex.y;
      int tilecol = (int)gridIndex.x;
      
      Vector2 p = new Vector2(fishTargetInfo.pos.x, fishTargetInfo.pos.y);
      useEffect(p, enumParticleEffectType.EnumPSEffectType_EFFECT4H);
      
      int tilekey = (int)m_tileMapInstance.MapSize.x * tilerow + tilecol;
      resetFishTargetGrid(tilekey);
      
      // A jam landing cell turns on jam growth for every cleared cell.
      bool bJam = SodaJamUtil.isJamGrid(tilekey);
      TileLayer elemLayer = getLayerByName("elem");
      
      int nStartCol = m_tileMapInstance.getSubBoardStartX();
      int nStartRow = m_tileMapInstance.getSubBoardStartY();
      int nEndCol = m_tileMapInstance.getSubBoardEndX();
      int nEndRow = m_tileMapInstance.getSubBoardEndY();

      // Sweeps left from the target column to the sub-board start. For example, column 3 with
      // start 0 visits 3, 2, 1, 0.
      for (int i = tilecol; i >= nStartCol; --i) {
        int key = (int)m_tileMapInstance.MapSize.x * tilerow + i;
        bool bIsPretzelKey = SodaPretzelUtil.isPretzelKey(key);

        Tile elemTile = elemLayer.Tiles[key];
        if (elemTile != null) {
          // A 2T piece is skipped without clearing and without the pretzel stop.
          if (elemTile.m_enumPropType == enumPROPTYPE.PropType_2T) {
            continue;
          }

          if (elemTile.m_enumPropType == enumPROPTYPE.PropType_NULL) {
            elemTile.m_nRemoveType = 3;
          }
        }

        useRemovePropInKey(key, true);
        if (fishTargetInfo.bJamFish || bJam) {
          SodaJamUtil.delayGrowJam(key, 0.1f);
        }

        // pretzel is end cut
        if (bIsPretzelKey) {
          break;
        }
      } // for (i)

      // Sweeps right toward the sub-board end column, which is excluded, with the same 2T,
      // removal-type and pretzel rules as the leftward loop.
      for (int i = tilecol; i < nEndCol; ++i) {
        int key = (int)m_tileMapInstance.MapSize.x * tilerow + i;
        bool bIsPretzelKey = SodaPretzelUtil.isPretzelKey(key);

        Tile elemTile = elemLayer.Tiles[key];
        if (elemTile != null) {
          if (elemTile.m_enumPropType == enumPROPTYPE.PropType_2T) {
            continue;
          }

          if (elemTile.m_enumPropType == enumPROPTYPE.PropType_NULL) {
            elemTile.m_nRemoveType = 3;
          }
        }

        useRemovePropInKey(key, true);
        if (fishTargetInfo.bJamFish || bJam) {
          SodaJamUtil.delayGrowJam(key, 0.1f);
        }

        // pretzel is end cut
        if (bIsPretzelKey) {
          break;
        }
      } // for (i)
      
      // Ends the fish phase and restarts stability timing once the row is cleared.
      m_tileMapInstance.m_bUseFishPropTime = false;      
      m_tileMapInstance.m_fStableTime = 0;
    } // setUseFishHComplete()

    /// <summary>
    /// useFishAndPropSwap()
    /// </summary>
    public static void useFishAndPropSwap(ref Tile srcTile, ref Tile desTile) {
      Vector3 srctilepos = srcTile.gameObject.transform.position;
      Vector3 destilepos = desTile.gameObject.transform.position;
      Vector3 vswappos = (srctilepos + destilepos) / 2.0f;
      
      // Both tiles are held unstable while they move, and the completion callback marks them
      // stable again.
      srcTile.m_bStableFlag = false;
      desTile.m_bStableFlag = false;
      
      // 开始移动
      LTDescr pTweenP1 = LeanTween.move(srcTile.gameObject, vswappos, 0.25f);
      // Both tweens last the same 0.25 seconds, so only the first carries the completion callback.
      LTDescr pTweenP2 = LeanTween.move(desTile.gameObject, vswappos, 0.25f);
      // The callback reads this order by index: source first, then destination.
      object[] pObjParams = { srcTile, desTile };
      pTweenP1.setOnComplete(setFishAndPropSwapComplete).setOnCompleteParam(pObjParams);
    } // useFishAndPropSwap()
    
    /// <summary>
    /// setFishAndPropSwapComplete()
    /// </summary>
    public static void setFishAndPropSwapComplete(object obj) {
      object[] pInfo = obj as object[];
      Tile srcTile = pInfo[0] as Tile;
      Tile desTile = pInfo[1] as Tile;
      
      // Each tile that still exists is marked stable again, even if the other one does not.
      if (srcTile != null) {
        srcTile.m_bStableFlag = true;
      }
      
      if (desTile != null) {
        desTile.m_bStableFlag = true;
      }
      
      // Both tiles are needed to dispatch, so nothing further happens if either is missing.
      if (srcTile == null || desTile == null) {
        return;
      }
      
      bool bSrcJam = SodaJamUtil.isJamGridByTile(srcTile);
      bool bDesJam = SodaJamUtil.isJamGridByTile(desTile);
      
      // If either cell is jam, both tiles are marked. The fish handlers read m_bNeedGrowJam into
      // bJamFish and m_bJamBeeFlag for the bee.
      if (bSrcJam || bDesJam) {
        srcTile.m_bNeedGrowJam = true;
        desTile.m_bNeedGrowJam = true;
        
        srcTile.m_bJamBeeFlag = true;
        desTile.m_bJamBeeFlag = true;
      }
      
      // Tags are read once before any handler runs. They stay valid locally after a handler
      // destroys the GameObjects.
      string srcStr = srcTile.gameObject.tag;
      string desStr = desTile.gameObject.tag;
      // These checks are independent ifs, not else-if. A pair matching more than one pattern runs
      // more than one handler.
      if (srcStr.Contains("_T") || desStr.Contains("_T")) {
        fishAndTSwap(ref srcTile, ref desTile);
      }
      
      if (srcStr.Contains("_4H") || desStr.Contains("_4H")) {
        fishAnd4HSwap(ref srcTile, ref desTile);
      }
      
      if (srcStr.Contains("_4V") || desStr.Contains("_4V")) {
        fishAnd4VSwap(ref srcTile, ref desTile);
      }
      
      // The two-fish case needs both tags to contain "_fish". The other cases need only one side
      // to match.
      if (srcStr.Contains("_fish") && desStr.Contains("_fish")) {
        twoFishSwap(ref srcTile, ref desTile);
      }
    } // setFishAndPropSwapComplete()
    
	}
}
