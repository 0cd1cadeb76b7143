/*
 * Holds the settings of a line drawing tool: two endpoints marked read-only, and a stroke
 * thickness and brush. Unlike the box-shaped tools, it stores two endpoints instead of a corner
 * and a size, and it has no fill.
 */
using System;
using Velmetix.Core;

namespace Cocktail.Model.Tools;

public class LineTool : ModelBase
{
    /// <summary>
    /// All four coordinates start at zero, so a fresh line has both ends at the origin and no
    /// length.
    /// </summary>
    double x1 = (double)0;
    double y1 = (double)0;
    double x2 = (double)0;
    double y2 = (double)0;
    double thickness = (double)1;
    /// <summary>
    /// The stroke starts black at thickness 1, converted from a WPF brush into BrushHolder.
    /// </summary>
    BrushModel.BrushHolder stroke = System.Windows.Media.Brushes.Black;

    [UnitProperty("X1", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
    public Double X1
    {
        get
        {
            return x1;
        }
        set
        {
            x1 = value;
        }
    }

    [UnitProperty("Y1", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
    public Double Y1
    {
        get
        {
            return y1;
        }
        set
        {
            y1 = value;
        }
    }

    [UnitProperty("X2", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
    public Double X2
    {
        get
        {
            return x2;
        }
        set
        {
            x2 = value;
        }
    }

    [UnitProperty("Y2", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
    public Double Y2
    {
        get
        {
            return y2;
        }
        set
        {
            y2 = value;
        }
    }

    [UnitProperty("Stroke Thickness", Editor = "ToolbarUnitTemplate")]
    public Double StrokeThickness
    {
        get
        {
            return thickness;
        }
        set
        {
            thickness = value;
        }
    }

    [BrushProperty("Stroke", Editor = "ToolBarBrushTemplate")]
    public BrushModel.BrushHolder Stroke
    {
        get
        {
            return stroke;
        }
        set
        {
            stroke = value;
        }
    }
}
