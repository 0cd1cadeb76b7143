namespace Cocktail.Model.Export
{
	// The kinds of exporter an export profile can run.
	public enum ExporterType
	{
		Images,
		ImageSheet,
		Psd,
		Pdf
	}
}
