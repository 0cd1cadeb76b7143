/*
 * A rectangle layer that shows an image loaded from a file path, which may come from data. The
 * image is scaled into the rectangle by Stretch, and StretchDirection limits whether it may grow,
 * shrink or both.
 */
using System;
using Velmetix.Core;
using System.Windows.Controls;
using System.Windows.Media;
using Cocktail.Model.BrushModel;

namespace Cocktail.Model.Layers
{
    [Serializable]
    [Identifier("Name", Type = "Image", Default = "Image *")]
    public class ImageLayer : BaseRectangleLayer
    {
        /// <summary>
        /// The filter sets the open dialog's file choices, with an All Files entry allowing other
        /// extensions.
        /// </summary>
        [DataLinkFilePathProperty("Image File", Filter = "Image Files|*.bmp;*.jpg;*.png;*.gif;*.tiff;*.ico;*.wdp|All Files|*.*", OpenMode = true)]
        public DataLink<FilePath> FileName { get; set; } = new DataLink<FilePath>(new FilePath());

        [DataLinkEnumProperty("Stretch", typeof(Stretch))]
        public DataLink<Stretch> Stretch { get; set; } = System.Windows.Media.Stretch.Uniform;

        [DataLinkEnumProperty("Stretch Direction", typeof(StretchDirection))]
        public DataLink<StretchDirection> StretchDirection { get; set; } = System.Windows.Controls.StretchDirection.Both;

        /// <summary>
        /// The default black mask leaves the image fully visible.
        /// </summary>
        [DataLinkBrushProperty("Opacity Mask")]
        public DataLink<BrushHolder> OpacityMask { get; set; } = new DataLink<BrushHolder>(Brushes.Black);
    }
}
