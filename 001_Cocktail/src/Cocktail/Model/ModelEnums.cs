namespace Cocktail.Model
{
    /// <summary>
    /// How a data-linked value takes its value: the design value, the cell of the
    /// linked column, or the cell looked up in the value map.
    /// </summary>
    public enum LinkType
    {
        None,
        Direct,
        Mapped
    }

    public enum Edition
    {
        Standard
    }

    public enum BaseUnits
    {
        Pixels,
        Inches,
        Centimeters
    }

    public enum ProjectColorSpace
    {
        Rgb,
        Cmyk
    }

    public enum OrientationMode
    {
        Portrait,
        Landscape
    }
}
