namespace Cocktail.Model.Export
{
	// What shows through transparent parts of an exported card.
	public enum ExportBackground
	{
		White,
		Transparent
	}
}
