namespace Cocktail.Model.Export
{
	// How raster images are compressed inside a PDF.
	public enum PdfImageCompression
	{
		Jpeg,
		Lossless
	}
}
