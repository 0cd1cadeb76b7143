namespace Cocktail.Model.Export
{
	// The PDF standard an export aims at.
	public enum PdfComplianceTarget
	{
		StandardPdf,
		PdfX4
	}
}
