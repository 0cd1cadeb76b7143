namespace Cocktail.Model.Export
{
	/// <summary>
	/// Which placeholders a file name pattern accepts: per exported image, or per sheet.
	/// </summary>
	public enum TokenScope
	{
		Image,
		Sheet
	}
}
