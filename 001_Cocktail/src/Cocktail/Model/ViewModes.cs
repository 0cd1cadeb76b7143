/*
 * View settings: ruler and grid alignment, and the set library's display.
 */
namespace Cocktail.View
{
	public enum RulerAlignmentMode
	{
		Parent,
		Layout
	}

	public enum GridAlignmentMode
	{
		Parent,
		Relative
	}

	public enum SetLibraryViewMode
	{
		Details,
		Thumbnails
	}
}
