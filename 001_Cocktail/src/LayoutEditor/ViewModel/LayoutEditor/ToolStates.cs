/*
 * Drawing phases of the layout editor's tools: one enum per tool, each starting with None.
 */
namespace Cocktail.ViewModel.LayoutEditor
{
	public enum SelectToolState
	{
		None
	}

	public enum RectangleToolState
	{
		None,
		DraggingRectangle
	}

	public enum LineToolState
	{
		None,
		DraggingLine
	}

	public enum ShapeToolState
	{
		None,
		DraggingPoint,
		AwaitingNextPoint
	}
}
