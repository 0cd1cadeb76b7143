namespace Cocktail.Model.Export
{
	// Sample depth of the written PSD or lossless PDF images.
	public enum PsdBitDepth
	{
		Eight,
		Sixteen
	}
}
