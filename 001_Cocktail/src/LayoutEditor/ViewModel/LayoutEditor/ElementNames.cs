namespace Cocktail.ViewModel.LayoutEditor
{
	/// <summary>
	/// Names of the properties the tools and manipulators read and raise.
	/// </summary>
	public static class ElementNames
	{
		public const string Top = "Top";
		public const string Left = "Left";
		public const string Width = "Width";
		public const string Height = "Height";
		public const string ToolState = "ToolState";
		/// <summary>The child property of a data link that holds its design-time value.</summary>
		public const string DesignValue = "DesignValue";
	}
}
