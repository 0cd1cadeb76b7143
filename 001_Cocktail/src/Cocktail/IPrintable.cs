namespace Cocktail
{
	// A document or item that the main window's Print command prints
	public interface IPrintable
	{
		void Print();
	}
}
