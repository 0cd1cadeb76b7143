/*
 * Holds the settings for an SVG file placed in a rectangle layer: the file path, content
 * alignment, horizontal and vertical flips, WPF stretch mode and direction, and an opacity mask.
 * Content starts aligned left and top, with no flips.
 */
using System;
using Velmetix.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cocktail;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Properties;

namespace Cocktail.Model.Layers
{
    [Serializable]
    [Identifier("Name", Type = "Svg", Default = "Svg *")]
    public class SvgLayer : BaseRectangleLayer
    {
        [DataLinkEnumProperty("Horizontal Content Alignment", typeof(HorizontalAlignment))]
        public DataLink<HorizontalAlignment> HorizontalContentAlignment { get; set; } = new DataLink<HorizontalAlignment>(System.Windows.HorizontalAlignment.Left);

        [DataLinkEnumProperty("Vertical Content Alignment", typeof(VerticalAlignment))]
        public DataLink<VerticalAlignment> VerticalContentAlignment { get; set; } = new DataLink<VerticalAlignment>(System.Windows.VerticalAlignment.Top);

        /// <summary>
        /// The filter uses the file-dialog form of label|pattern pairs, SVG files first and all
        /// files second; the default is a FilePath built with no arguments.
        /// </summary>
        [DataLinkFilePathProperty("Svg File", Filter = "Svg Files|*.svg|All Files|*.*", OpenMode = true)]
        public DataLink<FilePath> FileName { get; set; } = new DataLink<FilePath>(new FilePath());

        [DataLinkProperty("Flip Horizontal", InnerEditor = "BooleanTemplate")]
        public DataLink<bool> FlipHorizontal { get; set; } = false;

        [DataLinkProperty("Flip Vertical", InnerEditor = "BooleanTemplate")]
        public DataLink<bool> FlipVertical { get; set; } = false;

        /// <summary>
        /// System.Windows.Media.Stretch is spelled out because inside this class Stretch names the
        /// property; Uniform scales content while keeping its aspect ratio.
        /// </summary>
        [DataLinkEnumProperty("Stretch", typeof(Stretch))]
        public DataLink<Stretch> Stretch { get; set; } = System.Windows.Media.Stretch.Uniform;

        /// <summary>
        /// Both lets stretching enlarge as well as shrink the content.
        /// </summary>
        [DataLinkEnumProperty("Stretch Direction", typeof(StretchDirection))]
        public DataLink<StretchDirection> StretchDirection { get; set; } = System.Windows.Controls.StretchDirection.Both;

        [DataLinkBrushProperty("Opacity Mask")]
        public DataLink<BrushHolder> OpacityMask { get; set; } = new DataLink<BrushHolder>(Brushes.Black);
    }
}
