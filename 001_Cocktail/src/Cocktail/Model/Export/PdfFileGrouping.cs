namespace Cocktail.Model.Export
{
	// One PDF per card, or one document for the whole run.
	public enum PdfFileGrouping
	{
		FilePerCard,
		SingleDocument
	}
}
