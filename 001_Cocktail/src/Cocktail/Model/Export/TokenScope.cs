namespace Cocktail.Model.Export
{
<<<<<<< HEAD
	// Which placeholders a file name pattern accepts: per image, or per sheet (pages).
=======
	/// <summary>
	/// Which placeholders a file name pattern accepts: per exported image, or per sheet.
	/// </summary>
>>>>>>> export
	public enum TokenScope
	{
		Image,
		Sheet
	}
}
