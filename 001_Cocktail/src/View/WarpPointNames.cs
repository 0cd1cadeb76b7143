namespace Cocktail.View
{
	/// <summary>
	/// Property names of a warp mesh point (Cocktail.Model.Layers.WarpPoint) that the warp manipulator follows.
	/// </summary>
	internal static class Names
	{
		public const string X = "X";
		public const string Y = "Y";
		public const string InX = "InX";
		public const string InY = "InY";
		public const string OutX = "OutX";
		public const string OutY = "OutY";
		public const string UpX = "UpX";
		public const string UpY = "UpY";
		public const string DownX = "DownX";
		public const string DownY = "DownY";
		public const string SmoothH = "SmoothHorizontal";
		public const string SmoothV = "SmoothVertical";
	}
}
