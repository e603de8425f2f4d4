using UnityEngine;

namespace SODA
{
	/// <summary>
	/// One layer of the board (elem, dir, net, ice...): a tile slot per cell, index
	/// row * MapSize.x + col, null for an empty cell.
	/// </summary>
	public class TileLayer : MonoBehaviour
	{
		public Tile[] Tiles;
		public string SortingLayer;
	}
}
