using System;
using System.Collections.Generic;

// The level file classes: a level file under Resources/levels/ is a BinaryFormatter stream of a
// LevelData (one map) or a LevelDataMultiLevel (several maps, or one big board). Public fields
// only, because the stream stores field names.

/// <summary>
/// A level with a single map.
/// </summary>
[Serializable]
public class LevelData
{
	public int nVersion;
	public int nLevelID;
	public int nMapSizex;
	public int nMapSizey;
	public List<LayerData> listLayerData;
}

/// <summary>
/// A level with one map per stage; a single sub-level larger than 9x9 is a big board.
/// </summary>
[Serializable]
public class LevelDataMultiLevel
{
	public int nVersion;
	public int nLevelID;
	public List<SubLevelData> listSubLevelData;
}

/// <summary>
/// One map of a LevelDataMultiLevel.
/// </summary>
[Serializable]
public class SubLevelData
{
	public int nMapSizex;
	public int nMapSizey;
	public List<LayerData> listLayerData;
}

/// <summary>
/// One named layer of a map (elem, dir, meta, net, ice ...) and the tiles placed on it.
/// </summary>
[Serializable]
public class LayerData
{
	public string strLayerName;
	public List<TileParam> listTileParam;
}

/// <summary>
/// One tile of a layer: its cell, its tag, and its place in the fall order of its drop path.
/// </summary>
[Serializable]
public class TileParam
{
	public int nRow;
	public int nCol;
	public string strTag;
	public int nFallIndex;
}
