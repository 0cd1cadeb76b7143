namespace Cocktail.Model.Fonts
{
    /// <summary>
    /// Font names shared by the text layers.
    /// </summary>
    public static class FontController
    {
        public const string DEFAULT_FONT_FAMILY_NAME = "Segoe UI";

        public const string NORMAL_DISPLAY = "Normal";
    }
}
