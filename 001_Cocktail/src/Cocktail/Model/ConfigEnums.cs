namespace Cocktail.View
{
	/// <summary>
	/// Where the rulers of the layout editor have their origin: at the selected layer's parent or at the layout.
	/// </summary>
	public enum RulerAlignmentMode
	{
		Parent,
		Layout
	}

	/// <summary>
	/// How the layout editor's grid lines up: with the parent's bounds, or relative to the parent's origin.
	/// </summary>
	public enum GridAlignmentMode
	{
		Parent,
		Relative
	}

	/// <summary>
	/// How a set's library lists its items.
	/// </summary>
	public enum SetLibraryViewMode
	{
		Details,
		Thumbnails
	}
}
