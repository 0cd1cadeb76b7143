namespace Cocktail.View {
	/// <summary>
	/// Names of the properties the layout editor reads: of the layout (Width, Height, Zoom), of the project (PixelDensity, Base)
	/// and of the settings (<see cref="Cocktail.Model.Config"/>).
	/// </summary>
	internal static class PropertyNames {
		public const string Width = "Width";
		public const string Height = "Height";
		public const string Zoom = "Zoom";
		public const string PixelDensity = "PixelDensity";
		public const string Base = "Base";
		public const string Resolution = "GridSpacing";
		public const string RulerAlignmentMode = "RulerAlignment";
		public const string GridAlignmentMode = "GridAlignment";
	}
}
