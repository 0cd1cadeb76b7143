namespace Cocktail.Model.Export
{
	// Which way landscape layouts are turned on export.
	public enum RotationType
	{
		None,
		Clockwise90,
		CounterClockwise90
	}
}
