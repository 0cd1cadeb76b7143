// The table of strings the obfuscator moved out of MainWindow, ImagePrinter, ImagesExporterViewModel and LayersControl.
namespace Cocktail
{
	/// <summary>
	/// Holds the fixed texts of the main window, image printer, image exporter and layers control:
	/// file extensions and filters, menu headers and message pieces. Many messages come as numbered
	/// pieces that callers join around a value such as a folder path or an item id. The two methods
	/// build a whole message from their arguments.
	/// </summary>
	internal static class Strings
	{
		// MainWindow
		public const string InvalidProjectDirectory1 = "Unable to create the project folder \"";
		/// <summary>
		/// Closing piece placed after the folder path, giving: Unable to create the project folder
		/// "C:\Cards".
		/// </summary>
		public const string InvalidProjectDirectory2 = "\".";
		public const string ExtractProjectFromTemplateFailed1 = "Unable to extract a project from the template \"";
		/// <summary>
		/// Ends the message begun by ExtractProjectFromTemplateFailed1, even though the name prefix
		/// differs.
		/// </summary>
		public const string ExtractFromTemplateFailed2 = "\". Check that the file is a valid Cocktail template.";
		public const string NamePropertyKey = "Name";
		public const string CocktailExtension = ".cocktail";
		public const string ProjectFileFilter = "Cocktail Projects|*.cocktail|All Files|*.*";
		public const string UnsavedChanges = "You have unsaved changes.";
		public const string DiscardAndClose = "Discard and Close";
		public const string Save = "Save";
		public const string spreadsheets_d = "spreadsheets/d";
		public const string spreadsheets_d_ = "/d/";
		public const string slash = "/";
		public const string httpsGitHubComDaltaRoCocktailOverview = "https://GitHub.com/DaltaRo/Cocktail#overview";
		public const string SendingInfoFailed = "Sending the system information failed: ";
		public const string httpsGithubComDaltaRoCocktail = "https://github.com/DaltaRo/Cocktail";
		public const string TemplateExtension = ".kmp";
		public const string TemplateFileFilter = "Cocktail Template|*.kmp";

		// ImagePrinter
		public const string ModelWindow_PrintImageSet_Sending = "Sending ";
		public const string ModelWindow_PrintImageSet_SendEllipsis = "…";
		public const string ModelWindow_PrintImageSet_PrintingCancelled = "Printing cancelled.";
		public const string ModelWindow_PrintImageSet_PrintingCompleted = "Printing completed.";
		public const string ImageSetPrinter_PrintDocumentAsync_Size_retrieval_error_for = "Size retrieval error for item ";
		public const string ImageSetPrinter_PrintDocumentAsync_was_not_found_or_data_source_is_broken = ": it was not found or its data source is broken.";
		public const string ImageSetPrinter_PrintDocumentAsync_DataSource_retrieval_error = "Data source retrieval error for item ";
		public const string ImageSetPrinter_PrintDocumentAsync_was_not_found_or_datasource_is_broken = ": its data source was not found or is broken.";
		/// <summary>
		/// Read in order with the next three constants, the pieces frame the item id, data source
		/// name and layout id: Layout retrieval error with item 7 of data source "Cards": no layout
		/// with id "front".
		/// </summary>
		public const string TemplateImageSet_Print_Layout_retrieval_error_with_item = "Layout retrieval error with item ";
		public const string TemplateImageSet_Template_retrieval_error_from_source = " of data source \"";
		public const string TemplateImageSet_GetLayoutIdFromItemId_for_item = "\": no layout with id \"";
		public const string ImageSetPrinter_PrintDocumentAsync__25 = "\".";
		/// <summary>
		/// Takes the place of the "no layout" piece for a back layout, and is followed by the
		/// single-sided note rather than the closing "\".".
		/// </summary>
		public const string TemplateImageSet_GetDuplexLayoutIdFromItemId_for_item = "\": no back layout with id \"";
		public const string TemplateImageSet_Print_Duplex_flipped_single_page_instead = "\"; printing it single-sided instead.";

		// ImagesExporterViewModel
		public const string Export_Error_CreateFolderFailed = "Unable to create the export folder: ";
		/// <summary>
		/// Closing period that follows the folder text after Export_Error_CreateFolderFailed.
		/// </summary>
		public const string ReportOutputDir_Error_CreateFolderFailed_1 = ".";
		public const string ExportProgressTitle = "Export";
		public const string Export_Error_ImageExportFailed2 = "The image export stopped because of an unexpected error.";
		public const string ReportOutputDir_Error_ImageExportFailed_0 = "Unable to export the images";
		/// <summary>
		/// Fits the back argument of Export_Error_CardFailed5, giving "The back of the card with id
		/// ...".
		/// </summary>
		public const string Export_Error_Back1 = "back of the ";

		/// <summary>
		/// For item "7" of data source "Cards" at 0 by 0, this returns: Card '7' is invalid
		/// (dataSource 'Cards', width 0 height 0?).
		/// </summary>
		public static string Export_Error_BadExportSize1(string itemId, string dataSourceName, int width, int height)
		{
			return "Card '" + itemId + "' is invalid (dataSource '" + dataSourceName + "', width " + width + " height " + height + "?)";
		}

		/// <summary>
		/// The back text goes directly before "card" with no space added. It must therefore end in
		/// a space, as Export_Error_Back1 does, or be empty for a front, giving "The card with id
		/// ...".
		/// </summary>
		public static string Export_Error_CardFailed5(string back, string itemId, string dataSourceName, string layoutName)
		{
			return "The " + back + "card with id " + itemId + " with data source " + dataSourceName + " and layout " + layoutName + " was not exported and it was skipped";
		}

		// LayersControl
		public const string Menu_SuspendWarping = "Suspend Warping";
		public const string Menu_ResumeWarping = "Resume Warping";
	}
}
