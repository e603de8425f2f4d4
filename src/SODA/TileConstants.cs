namespace SODA
{
	/// <summary>
	/// Layer names used in the level files; each equals the literal used elsewhere in the code.
	/// </summary>
	public static class TileLayerNames
	{
		public const string ELEM = "elem";
		public const string META = "meta";
		public const string DIR = "dir";
		public const string NOINIT = "noInit";
		public const string NUTINFO = "nutInfo";
		public const string BOARDNUM = "boardNum";
		public const string NET = "net";
		public const string NETTERRAIN = "netTerrain";
		public const string TRANS = "trans";
		public const string COOKIE = "cookie";
		public const string ICE = "ice";
		public const string COC = "coc";
		public const string BEAR = "bear";
		public const string ELEMBEAR = "elemBear";
		public const string JAM = "jam";
		public const string GINGERPOS = "gingerPos";
		public const string WHEEL = "wheel";
	}

	/// <summary>
	/// Tags (and tag parts) of target tiles.
	/// </summary>
	public static class TargetElemTags
	{
		public const string BEAR = "bear";
		public const string COC = "coc";
		public const string COC1 = "coc1";
		public const string COC2 = "coc2";
		public const string BLACKCOC = "blackcoc";
		public const string ICE = "ice";
		public const string ICE1 = "ice1";
		public const string ICE2 = "ice2";
		public const string COOKIE = "cookie";
		public const string JAM = "jam";
		public const string NUT = "nut";
		public const string NUT1 = "nut1";
		public const string NUT2 = "nut2";
		public const string MAN = "man";
	}

	/// <summary>
	/// Tags (and tag parts) of the items that sit on the elem layer but are not plain pieces.
	/// </summary>
	public static class MapBlockItemTag
	{
		public const string UNDER_LINE = "_";
		public const string NUT = "nut";
		public const string MAN = "man";
		public const string BIRD = "bird";
		public const string BALLOON = "balloon";
		public const string RAINBOWCAKE = "rainbowcake";
		public const string PRETZEL = "pretzel";
		public const string BUBBLE = "bubble";
	}
}
