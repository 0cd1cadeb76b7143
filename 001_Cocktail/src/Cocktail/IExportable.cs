namespace Cocktail
{
	// A document or item that the main window's Export command exports
	public interface IExportable
	{
		void Export();
	}
}
