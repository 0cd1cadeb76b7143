namespace Cocktail.Model.Export
{
	// ICC rendering intents offered for CMYK conversion.
	public enum CmykRenderingIntent
	{
		Perceptual,
		RelativeColorimetric,
		Saturation,
		AbsoluteColorimetric
	}
}
