/*
 * Holds the settings of an ellipse drawing tool: position and size, marked read-only, plus a
 * stroke thickness, stroke brush and fill brush that lack that mark. The brush fields start from
 * WPF's Black and Transparent brushes, converted into BrushHolder.
 */
using System;
using Velmetix.Core;

namespace Cocktail.Model.Tools
{
    public class EllipseTool : ModelBase
    {
        /// <summary>
        /// Position and size start at zero, so a fresh tool describes an empty ellipse at the
        /// origin.
        /// </summary>
        double topValue = (double)0;
        double leftValue = (double)0;
        double widthValue = (double)0;
        double heightValue = (double)0;
        /// <summary>
        /// Stroke thickness defaults to 1 and the fill to transparent, so a new ellipse is a black
        /// outline.
        /// </summary>
        double thicknessValue = (double)1;
        BrushModel.BrushHolder strokeValue = System.Windows.Media.Brushes.Black;
        BrushModel.BrushHolder fillValue = System.Windows.Media.Brushes.Transparent;

        /// <summary>
        /// ReadOnly is set only on the attribute; the setters themselves accept any value,
        /// negatives included.
        /// </summary>
        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly=true)]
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
        /// Only this property and the two brushes lack ReadOnly, so they are the settings the
        /// attributes leave editable.
        /// </summary>
        [UnitProperty("Stroke Thickness", Editor = "ToolbarUnitTemplate")]
        public Double StrokeThickness
        {
            get
            {
                return thicknessValue;
            }
            set
            {
                thicknessValue = value;
            }
        }

        [BrushProperty("Stroke", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Stroke
        {
            get
            {
                return strokeValue;
            }
            set
            {
                strokeValue = value;
            }
        }

        [BrushProperty("Fill", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Fill
        {
            get
            {
                return fillValue;
            }
            set
            {
                fillValue = value;
            }
        }
    }
}
