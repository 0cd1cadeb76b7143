/*
 * A rectangle layer that contains child layers and paints a background behind them. With a Stretch
 * other than None, content laid out at NaturalWidth by NaturalHeight is scaled into the rectangle
 * and placed by the content alignments.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Velmetix.Core;
using Cocktail.Model.BrushModel;

namespace Cocktail.Model.Layers
{
    /// <summary>
    /// A rectangle layer that holds child layers. With a Stretch other than None the content,
    /// laid out at its natural size, is scaled into the layer's rectangle.
    /// </summary>
    [Serializable]
    [Identifier("Name", Type = "Group", Default = "Group *")]
    public class GroupLayer : BaseRectangleLayer
    {
        /// <summary>
        /// The child layers, in list order. Layout's brush scan recurses into this collection.
        /// </summary>
        public ObservableCollection<Layer> Layers { get; set; } = new ObservableCollection<Layer>();

        [DataLinkBrushProperty("Background")]
        public DataLink<BrushHolder> Background { get; set; } = new DataLink<BrushHolder>(Brushes.Transparent);

        /// <summary>
        /// A black mask is fully opaque, so the whole group shows by default.
        /// </summary>
        [DataLinkBrushProperty("Opacity Mask")]
        public DataLink<BrushHolder> OpacityMask { get; set; } = new DataLink<BrushHolder>(Brushes.Black);

        [DataLinkEnumProperty("Stretch", typeof(Stretch))]
        public DataLink<Stretch> Stretch { get; set; } = System.Windows.Media.Stretch.None;

        /// <summary>
        /// Unlike most sizes here, the natural size is a plain number rather than a data link, so a
        /// data column cannot drive it.
        /// </summary>
        [UnitProperty("Natural Width", AllowNegative = false)]
        public double NaturalWidth { get; set; }

        [UnitProperty("Natural Height", AllowNegative = false)]
        public double NaturalHeight { get; set; }

        [DataLinkEnumProperty("Horizontal Content Alignment", typeof(HorizontalAlignment))]
        public DataLink<HorizontalAlignment> HorizontalContentAlignment { get; set; } = new DataLink<HorizontalAlignment>(System.Windows.HorizontalAlignment.Left);

        [DataLinkEnumProperty("Vertical Content Alignment", typeof(VerticalAlignment))]
        public DataLink<VerticalAlignment> VerticalContentAlignment { get; set; } = new DataLink<VerticalAlignment>(System.Windows.VerticalAlignment.Top);
    }
}
