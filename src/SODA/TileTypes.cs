using UnityEngine;
using System.Collections.Generic;

namespace SODA
{
	/// <summary>
	/// Prop (special piece) kind of a tile. PropType_NULL (0) is a plain piece; PropType_None is
	/// the same value under a second name. 2T is a T bomb after its first blast.
	/// </summary>
	public enum enumPROPTYPE
	{
		PropType_NULL = 0,
		PropType_None = PropType_NULL,
		PropType_4H,
		PropType_4V,
		PropType_T,
		PropType_5,
		PropType_FISH,
		PropType_2T
	}

	/// <summary>
	/// Kind of tile picked as a random target. TILETYPE_NONE and TileType_NULL are the same value
	/// (0): nothing found.
	/// </summary>
	public enum enumTILETYPE
	{
		TileType_NULL = 0,
		TILETYPE_NONE = TileType_NULL,
		TileType_ELEM,
		TileType_NET,
		TileType_NETTERRAIN,
		TileType_COC,
		TileType_COOKIE,
		TileType_ICE,
		TileType_TRANCE,
		TileType_BUBBLE
	}

	/// <summary>
	/// Fall direction of a cell: TB top to bottom (row decreasing), BT bottom to top (row
	/// increasing), LR column increasing, RL column decreasing.
	/// </summary>
	public enum enumDropDir
	{
		DropDir_TB = 0,
		DropDir_BT,
		DropDir_LR,
		DropDir_RL
	}

	/// <summary>
	/// A board cell, row first.
	/// </summary>
	public struct Grid
	{
		public int nRow;
		public int nCol;

		public Grid (int nRow, int nCol)
		{
			this.nRow = nRow;
			this.nCol = nCol;
		}
	}

	/// <summary>
	/// One swap of two cells (source and destination), kept for shuffle/undo lists.
	/// </summary>
	public struct SwapGrid
	{
		public Grid src;
		public Grid des;
	}

	/// <summary>
	/// A world position passed to tween callbacks (shuffle moves).
	/// </summary>
	public class TILEPOINT
	{
		public Vector3 pos;
	}

	/// <summary>
	/// Target of a flying fish: world position of the target cell and whether the fish carries a
	/// jam bee.
	/// </summary>
	public class FISHTARGETINFO
	{
		public Vector3 pos;
		public bool bJamFish;
	}

	/// <summary>
	/// A crossing of a piece from one fall path to another. TileMap keeps a list of them, which
	/// the board code clears; no crossing is recorded.
	/// </summary>
	public class Across
	{
	}

	/// <summary>
	/// A bear hidden under the board: anchor cell, covered cells, size and centre.
	/// </summary>
	public class BEAR
	{
		public Grid grid;
		public List<Grid> useGrids;
		public int width;
		public int height;
		public bool bHorizontalFlag;
		public float fCenterCol;
		public float fCenterRow;
		public bool bFindFlag;

		public BEAR (bool bFindFlag)
		{
			this.bFindFlag = bFindFlag;
		}
	}

	/// <summary>
	/// A wheel on the board: anchor cell, covered cells and size.
	/// </summary>
	public class WHEEL
	{
		public Grid grid;
		public List<Grid> useGrids;
		public int width;
		public int height;
	}

	/// <summary>
	/// One 9x9 window of a big board: its index, centre, start cell and size.
	/// </summary>
	public class subBoardInfo
	{
		public int m_nSubBoardIndex;
		public int m_nCentx;
		public int m_nCenty;
		public int m_nStartx;
		public int m_nStarty;
		public int m_nWidth;
		public int m_nHeight;
	}

	/// <summary>
	/// One pooled GameObject and whether it is in use.
	/// </summary>
	public class CACHEGAMEOBJECT
	{
		public bool bUsed;
		public GameObject go;
	}
}
