namespace Cocktail.Model.Export
{
	// The order cards are placed on image sheets.
	public enum ExportSortType
	{
		Default,
		Id,
		Name,
		Random
	}
}
