/*
 * A line is defined by two endpoints rather than a rectangle. For that reason, moving it into a
 * group transforms both endpoints instead of a box.
 */
using System;
using Velmetix.Core;
using System.Windows.Media;
using Cocktail.Model.BrushModel;

namespace Cocktail.Model.Layers
{
    /// <summary>
    /// A straight line from (X1, Y1) to (X2, Y2).
    /// </summary>
    [Serializable]
    [Identifier("Name", Type = "Line", Default = "Line *")]
    public class LineLayer : Layer
    {
        /// <summary>
        /// A parameterless constructor is needed for XmlSerializer to load the layer from a layout
        /// file.
        /// </summary>
        public LineLayer()
        {
        }

        /// <summary>
        /// Each assignment below converts the double into a design-value data link.
        /// </summary>
        public LineLayer(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        [DataLinkUnitProperty("X1")]
        public DataLink<double> X1 { get; set; } = 0.0;

        [DataLinkUnitProperty("Y1")]
        public DataLink<double> Y1 { get; set; } = 0.0;

        [DataLinkUnitProperty("X2")]
        public DataLink<double> X2 { get; set; } = 0.0;

        [DataLinkUnitProperty("Y2")]
        public DataLink<double> Y2 { get; set; } = 0.0;

        [DataLinkBrushProperty("Stroke")]
        public DataLink<BrushHolder> Stroke { get; set; } = new DataLink<BrushHolder>(Brushes.Black);

        /// <summary>
        /// The stroke thickness starts at 1, with a black stroke.
        /// </summary>
        [DataLinkUnitProperty("Stroke Thickness")]
        public DataLink<double> StrokeThickness { get; set; } = 1.0;
    }
}
