/*
 * Holds the settings of an image tool: read-only position and size, the image file path, and how
 * the image is scaled into its box. Stretch and StretchDirection are WPF enums shown through
 * EnumProperty, with defaults of Uniform and Both.
 */
using System;
using Velmetix.Core;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace Cocktail.Model.Tools;

public class ImageTool : ModelBase
{
    double topValue = (double)0;
    double leftValue = (double)0;
    double widthValue = (double)0;
    double heightValue = (double)0;
    /// <summary>
    /// The path starts as a new FilePath object rather than null.
    /// </summary>
    FilePath fileNameValue = new();
    /// <summary>
    /// Uniform with Both keeps the aspect ratio and lets the image grow or shrink to fit. For
    /// example, a 200x100 image in a 50x50 box renders at 50x25.
    /// </summary>
    Stretch stretchValue = Stretch.Uniform;
    StretchDirection stretchDirectionValue = StretchDirection.Both;

    [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
    public Double Top
    {
        get
        {
            return topValue;
        }
        set
        {
            topValue = value;
        }
    }

    [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
    public Double Left
    {
        get
        {
            return leftValue;
        }
        set
        {
            leftValue = value;
        }
    }

    [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
    public Double Width
    {
        get
        {
            return widthValue;
        }
        set
        {
            widthValue = value;
        }
    }

    [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
    public Double Height
    {
        get
        {
            return heightValue;
        }
        set
        {
            heightValue = value;
        }
    }

    /// <summary>
    /// Unlike Set.FileName, this path is not marked read-only. OpenMode is set, and the filter
    /// lists common image extensions plus an All Files choice.
    /// </summary>
    [FilePathProperty("Image", Filter = "Image Files|*.bmp;*.jpg;*.png;*.gif;*.tiff;*.ico;*.wdp|All Files|*.*", OpenMode = true)]
    public FilePath FileName
    {
        get
        {
            return fileNameValue;
        }
        set
        {
            fileNameValue = value;
        }
    }

    [EnumProperty("Stretch", typeof(Stretch))]
    public Stretch Stretch
    {
        get
        {
            return stretchValue;
        }
        set
        {
            stretchValue = value;
        }
    }

    [EnumProperty("Stretch Direction", typeof(StretchDirection))]
    public StretchDirection StretchDirection
    {
        get
        {
            return stretchDirectionValue;
        }
        set
        {
            stretchDirectionValue = value;
        }
    }
}
