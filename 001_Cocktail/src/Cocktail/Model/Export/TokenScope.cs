namespace Cocktail.Model.Export
{
	// Which placeholders a file name pattern accepts: per image, or per sheet (pages).
	public enum TokenScope
	{
		Image,
		Sheet
	}
}
