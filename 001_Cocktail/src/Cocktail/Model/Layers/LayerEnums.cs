/*
 * Where an outline sits on a shape's edge, and the warp presets.
 */
namespace Cocktail.Model.Layers
{
    public enum OutlinePosition
    {
        Inside,
        Center,
        Outside
    }

    public enum WarpPresetType
    {
        None,
        Custom,
        Arc,
        Arch,
        Bulge,
        Wave,
        Perspective,
        Shear,
        Twist,
        Inflate,
        Flag
    }
}
