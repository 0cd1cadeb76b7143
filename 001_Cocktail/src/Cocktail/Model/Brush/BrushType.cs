/*
 * The kinds of fill a brush setting can hold, from solid colour to visual.
 */
namespace Cocktail.Model.BrushModel
{
	public enum BrushType
	{
		SolidColor,
		LinearGradient,
		RadialGradient,
		Image,
		SVG,
		Visual
	}
}
