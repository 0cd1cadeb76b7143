namespace Cocktail.ViewModel.LayoutEditor {
	/// <summary>
	/// The handle of a manipulator that the user grabbed: a side or corner of the box, its body,
	/// the rotation handle, or one end of a line.
	/// </summary>
	public enum ManipulatorHandle {
		None,
		Top,
		Bottom,
		Left,
		Right,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		Center,
		Rotation,
		FirstPoint,
		SecondPoint
	}

	/// <summary>
	/// Where the shape and warp manipulators line up the selected points.
	/// </summary>
	public enum PointAlign {
		Left,
		Right,
		Top,
		Bottom,
		CenterHorizontal,
		CenterVertical
	}
}
