namespace Cocktail.ViewModel
{
    /// <summary>
    /// A view model that reports whether it holds validation errors.
    /// </summary>
    public interface IErrorViewModel
    {
        bool HasErrors { get; }
    }
}
