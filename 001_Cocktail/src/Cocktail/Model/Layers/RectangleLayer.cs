/*
 * Holds a rectangle layer's editable settings on top of what BaseRectangleLayer supplies: fill,
 * stroke, stroke thickness, two rounding values and an opacity mask. Each setting is wrapped in a
 * DataLink and tagged with the label its attribute carries.
 */
using System;
using Velmetix.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cocktail;
using Cocktail.Model.BrushModel;

namespace Cocktail.Model.Layers
{
    [Serializable]
    [Identifier("Name", Type = "Rectangle", Default = "Rectangle *")]
    public class RectangleLayer : BaseRectangleLayer
    {
        [DataLinkBrushProperty("Fill")]
        public DataLink<BrushHolder> Fill { get; set; } = new DataLink<BrushHolder>(Brushes.Transparent);

        [DataLinkBrushProperty("Stroke")]
        public DataLink<BrushHolder> Stroke { get; set; } = new DataLink<BrushHolder>(Brushes.Black);

        /// <summary>
        /// Plain numbers such as 1.0 and 0.0 become DataLink&lt;double&gt; values through an
        /// implicit conversion, so no constructor call is needed; both rounding values start at 0.
        /// </summary>
        [DataLinkUnitProperty("Stroke Thickness")]
        public DataLink<double> StrokeThickness { get; set; } = 1.0;

        [DataLinkUnitProperty("Round X")]
        public DataLink<double> RoundX { get; set; } = 0.0;

        [DataLinkUnitProperty("Round Y")]
        public DataLink<double> RoundY { get; set; } = 0.0;

        [DataLinkBrushProperty("Opacity Mask")]
        public DataLink<BrushHolder> OpacityMask { get; set; } = new DataLink<BrushHolder>(Brushes.Black);
    }
}
