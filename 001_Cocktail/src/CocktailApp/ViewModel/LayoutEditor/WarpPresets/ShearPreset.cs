/*
 * A warp preset that shears a rectangle along one axis, by an amount from -100 to 100 percent.
 */
using System.Windows;
using Cocktail.Model;
using Velmetix.Core;

namespace Cocktail.ViewModel.LayoutEditor;

public class ShearPreset : WarpPreset
{
    [RangedFloatProperty("Amount", Min = -100, Max = 100, Step = 5)]
    public double Amount
    {
        get { return field; }
        set { field = value; }
    }

    [EnumProperty("Orientation", typeof(WarpAxis))]
    public WarpAxis Orientation
    {
        get { return field; }
        set { field = value; }
    }

    public override string Name
    {
        get { return "Shear"; }
    }

    /// <summary>
    /// Maps unit coordinates to a point while the middle line stays fixed. Example, horizontal:
    /// with Amount 50, width 200 and v = 1, the x offset is 0.5 × 0.5 × 200 = 50, and v = 0 gives
    /// -50.
    /// </summary>
    public override Point Position(double u, double v, double width, double height)
    {
        var percent = Amount / 100;
        if (Orientation == WarpAxis.Vertical)
        {
            return new Point(u * width, v * height + percent * (u - 0.5) * height);
        }
        return new Point(u * width + percent * (v - 0.5) * width, v * height);
    }
}
