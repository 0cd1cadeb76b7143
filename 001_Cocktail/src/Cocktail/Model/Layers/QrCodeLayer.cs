/*
 * A rectangle-placed layer that shows a QR code for its Data text, coloured by its Foreground and
 * Background brushes and scaled by Stretch. Every value is a data link, so each card can encode a
 * different value taken from a column.
 */
using System;
using Velmetix.Core;
using System.Windows.Controls;
using System.Windows.Media;
using Cocktail.Model.BrushModel;

namespace Cocktail.Model.Layers
{
    [Serializable]
    [Identifier("Name", Type = "QR Code", Default = "QR Code *")]
    public class QrCodeLayer : BaseRectangleLayer
    {
        /// <summary>
        /// Data starts empty until text or a linked column is set.
        /// </summary>
        [DataLinkStringProperty("Data")]
        public DataLink<string> Data { get; set; } = string.Empty;

        /// <summary>
        /// The default is Uniform, which in WPF scales the content while keeping its aspect ratio.
        /// </summary>
        [DataLinkEnumProperty("Stretch", typeof(Stretch))]
        public DataLink<Stretch> Stretch { get; set; } = System.Windows.Media.Stretch.Uniform;

        [DataLinkEnumProperty("Stretch Direction", typeof(StretchDirection))]
        public DataLink<StretchDirection> StretchDirection { get; set; } = System.Windows.Controls.StretchDirection.Both;

        /// <summary>
        /// By default the code is black on a white background.
        /// </summary>
        [DataLinkBrushProperty("Foreground")]
        public DataLink<BrushHolder> Foreground { get; set; } = new DataLink<BrushHolder>(Brushes.Black);

        [DataLinkBrushProperty("Background")]
        public DataLink<BrushHolder> Background { get; set; } = new DataLink<BrushHolder>(Brushes.White);

        [DataLinkBrushProperty("Opacity Mask")]
        public DataLink<BrushHolder> OpacityMask { get; set; } = new DataLink<BrushHolder>(Brushes.Black);
    }
}
