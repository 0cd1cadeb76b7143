namespace Cocktail.LayoutGeneration
{
	// The column-selection value that stands for "no column chosen".
	public static class ProjectLayerMap
	{
		public const string NoLayer = "(none)";
	}
}
