namespace Cocktail.Model.Data
{
	// Columns every data source adds to the ones its sheet has: the data source's name and the
	// variant of each row.
	public static class StandardColumns
	{
		public const string Name = "Sheet";
		public const string Variants = "Variant";
	}
}
