/*
 * Holds a star layer's settings on top of BaseRectangleLayer: inner width and height percentages,
 * point count, fill and stroke brushes, stroke thickness and an opacity mask.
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
    [Identifier("Name", Type = "Star", Default = "Star *")]
    public class StarLayer : BaseRectangleLayer
    {
        [DataLinkRangedFloatProperty("% Inner Width")]
        public DataLink<double> InnerWidthPercent { get; set; } = 0.0;

        [DataLinkRangedFloatProperty("% Inner Height")]
        public DataLink<double> InnerHeightPercent { get; set; } = 0.0;

        /// <summary>
        /// The editor keeps the count between 3 and 1000, and the default sits on that floor.
        /// </summary>
        [DataLinkRangedIntProperty("Points", Min = 3, Max = 1000)]
        public DataLink<int> Points { get; set; } = 3;

        [DataLinkBrushProperty("Fill")]
        public DataLink<BrushHolder> Fill { get; set; } = new DataLink<BrushHolder>(Brushes.Transparent);

        [DataLinkBrushProperty("Stroke")]
        public DataLink<BrushHolder> Stroke { get; set; } = new DataLink<BrushHolder>(Brushes.Black);

        [DataLinkUnitProperty("Stroke Thickness")]
        public DataLink<double> StrokeThickness { get; set; } = 1.0;

        /// <summary>
        /// Brushes.Black is fully opaque, so as a WPF opacity mask, which reads only alpha, it
        /// hides nothing.
        /// </summary>
        [DataLinkBrushProperty("Opacity Mask")]
        public DataLink<BrushHolder> OpacityMask { get; set; } = new DataLink<BrushHolder>(Brushes.Black);
    }
}
