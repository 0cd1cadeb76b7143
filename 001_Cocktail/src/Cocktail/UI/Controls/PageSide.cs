namespace Cocktail.View
{
    /// <summary>
    /// The side of a card a preview shows.
    /// </summary>
    public enum PageSide
    {
        Front,
        Back
    }
}
