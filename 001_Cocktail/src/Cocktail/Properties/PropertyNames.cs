namespace Cocktail.Properties {
	/// <summary>
	/// Names of the layer properties that the layer view models hand to their manipulators.
	/// </summary>
	public static class Layout {
		public const string TopProperty = "Top";
		public const string LeftProperty = "Left";
		public const string WidthProperty = "Width";
		public const string HeightProperty = "Height";
		public const string RotationProperty = "Rotation";
	}

	/// <summary>
	/// Names of the view settings (<see cref="Cocktail.Model.Config"/>) that snapping reads.
	/// </summary>
	public static class ViewOptions {
		public const string SnappingEnabledProperty = "SnapToGrid";
		public const string GridSnappingEnabledProperty = "ShowGrid";
		public const string GridSpacingProperty = "GridSpacing";
		public const string GridAlignmentModeProperty = "GridAlignment";
	}
}
