namespace Cocktail.ViewModel
{
	/// <summary>
	/// A view model shown in the project tree under its name.
	/// </summary>
	public interface INamedViewModel
	{
		string Name { get; }
	}
}
