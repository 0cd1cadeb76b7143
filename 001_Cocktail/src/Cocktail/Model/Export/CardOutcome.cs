namespace Cocktail.Model.Export
{
	// What happened to one card (or sheet) in an export.
	public enum CardOutcome
	{
		Exported,
		Skipped,
		Failed
	}
}
