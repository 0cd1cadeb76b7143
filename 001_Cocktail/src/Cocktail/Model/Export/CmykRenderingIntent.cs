/*
 * The four standard ICC rendering intents for mapping colours into CMYK.
 */
namespace Cocktail.Model.Export
{
	public enum CmykRenderingIntent
	{
		Perceptual,
		RelativeColorimetric,
		Saturation,
		AbsoluteColorimetric
	}
}
