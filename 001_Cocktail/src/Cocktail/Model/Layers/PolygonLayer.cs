/*
 * A rectangle-placed polygon with between 3 and 1000 sides, starting at 5. It has fill, stroke and
 * opacity-mask brushes that data can drive.
 */
using System;
using Velmetix.Core;
using System.Windows.Media;
using Cocktail.Model.BrushModel;

namespace Cocktail.Model.Layers
{
    [Serializable]
    [Identifier("Name", Type = "Polygon", Default = "Polygon *")]
    public class PolygonLayer : BaseRectangleLayer
    {
        [DataLinkRangedIntProperty("Sides", Min = 3, Max = 1000)]
        public DataLink<int> Sides { get; set; } = 5;

        /// <summary>
        /// The fill is transparent by default, so only the black outline shows until a fill is
        /// chosen.
        /// </summary>
        [DataLinkBrushProperty("Fill")]
        public DataLink<BrushHolder> Fill { get; set; } = new DataLink<BrushHolder>(Brushes.Transparent);

        [DataLinkBrushProperty("Stroke")]
        public DataLink<BrushHolder> Stroke { get; set; } = new DataLink<BrushHolder>(Brushes.Black);

        [DataLinkUnitProperty("Stroke Thickness")]
        public DataLink<double> StrokeThickness { get; set; } = 1.0;

        [DataLinkBrushProperty("Opacity Mask")]
        public DataLink<BrushHolder> OpacityMask { get; set; } = new DataLink<BrushHolder>(Brushes.Black);
    }
}
