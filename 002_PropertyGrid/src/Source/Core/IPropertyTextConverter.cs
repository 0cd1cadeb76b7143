namespace Velmetix.Core
{
    /// <summary>
    /// Turns a property's value into the text the grid shows, and text typed by the user back into a value.
    /// </summary>
    public interface IPropertyTextConverter
    {
        bool FromText(string text, out object value);

        string ToText(object value);
    }
}
