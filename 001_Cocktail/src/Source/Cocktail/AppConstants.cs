namespace Cocktail
{
	/// <summary>
	/// Fixed texts of the program: its title and the file filters of the layout, set and export profile open dialogs
	/// (the same files their save dialogs write).
	/// </summary>
	public static class AppConstants
	{
		public const string Title = "Cocktail";
		public const string ProjectLayoutFilter = "Template Layout files (.tlayout)|*.tlayout|All Files (*.*)|*.*";
		public const string ProjectSetFilter = "Set Files|*.cts|All Files|*.*";
		public const string ProjectExportProfileFilter = "Cocktail export profile files (.cex)|*.cex|All Files (*.*)|*.*";
	}
}
