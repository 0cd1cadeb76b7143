namespace Cocktail.Utility
{
    /// <summary>
    /// The kinds of objects that go on the clipboard; the name of each is the clipboard data format.
    /// </summary>
    public enum ClipboardType
    {
        NotSet,
        CocktailLayer,
        CocktailLayout,
        CocktailSet,
        CocktailDataSource,
        CocktailExportProfile,
        Everything
    }

    /// <summary>
    /// Implemented by copyable view models. The reported type selects how CocktailTypeSerializer
    /// writes the object and which folder accepts the paste.
    /// </summary>
    public interface IClipboardObject
    {
        ClipboardType CliboardObjectType { get; }
    }

    public interface IClipboardTarget
    {
        bool CanPaste(ClipboardType clipboardType);

        void Paste(object obj);
    }
}
