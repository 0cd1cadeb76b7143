/*
 * Holds the placement data that rectangle-based layers share: position, size, rotation and
 * alignment within the parent. Each value is a data link, so it can take a design value or a
 * spreadsheet column's value.
 */
using System;
using System.Windows;
using Velmetix.Core;

namespace Cocktail.Model.Layers
{
    /// <summary>
    /// A layer placed by a rectangle (left, top, width, height) that can rotate.
    /// </summary>
    [Serializable]
    public class BaseRectangleLayer : Layer
    {
        [DataLinkUnitProperty("Left")]
        public DataLink<double> Left { get; set; } = 0.0;

        [DataLinkUnitProperty("Top")]
        public DataLink<double> Top { get; set; } = 0.0;

        /// <summary>
        /// Width and Height are marked as not allowing negatives, and both start at zero, so a new
        /// layer has no size until one is set.
        /// </summary>
        [DataLinkUnitProperty("Width", AllowNegative = false)]
        public DataLink<double> Width { get; set; } = 0.0;

        [DataLinkUnitProperty("Height", AllowNegative = false)]
        public DataLink<double> Height { get; set; } = 0.0;

        /// <summary>
        /// The editor limits rotation to 0 to 360 in steps of 5.
        /// </summary>
        [DataLinkRangedFloatProperty("Rotation", Min = 0, Max = 360, Step = 5)]
        public DataLink<double> Rotation { get; set; } = 0.0;

        [DataLinkEnumProperty("Horizontal Alignment", typeof(HorizontalAlignment))]
        public DataLink<HorizontalAlignment> HorizontalAlignment { get; set; } = new DataLink<HorizontalAlignment>(System.Windows.HorizontalAlignment.Left);

        [DataLinkEnumProperty("Vertical Alignment", typeof(VerticalAlignment))]
        public DataLink<VerticalAlignment> VerticalAlignment { get; set; } = new DataLink<VerticalAlignment>(System.Windows.VerticalAlignment.Top);
    }
}
