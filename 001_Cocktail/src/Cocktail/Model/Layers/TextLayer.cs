/*
 * Holds a text layer's settings on top of BaseRectangleLayer: the text, font family, size, style,
 * weight and stretch, alignment, line mode, line and paragraph spacing, and foreground, background
 * and opacity-mask brushes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Cocktail;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Fonts;
using Velmetix.Core;

namespace Cocktail.Model.Layers
{
    [Serializable]
    [Identifier("Name", Type = "Text", Default = "Text *")]
    public class TextLayer : BaseRectangleLayer
    {
        [DataLinkExtendedStringProperty("Text")]
        public DataLink<string> Text { get; set; } = string.Empty;

        /// <summary>
        /// Unlike TextGeometryLayer, the font uses a font-family attribute, and there is no
        /// padding, shrink-to-fit, outline or stroke; text colour comes from Foreground.
        /// </summary>
        [DataLinkFontFamilyProperty("Font", InnerEditor = "FontSelectionTemplate")]
        public DataLink<FontFamily> Font { get; set; } = new FontFamily(FontController.DEFAULT_FONT_FAMILY_NAME);

        /// <summary>
        /// 37.5 matches the default size in TextGeometryLayer.
        /// </summary>
        [DataLinkFontSizeProperty("Font Size")]
        public DataLink<double> FontSize { get; set; } = 37.5;

        /// <summary>
        /// Style, weight and stretch are held as display strings, all starting from
        /// FontController.NORMAL_DISPLAY.
        /// </summary>
        [DataLinkStringProperty("Font Style", InnerEditor = "FontStyleSelectionTemplate")]
        public DataLink<string> FontStyle { get; set; } = FontController.NORMAL_DISPLAY;

        [DataLinkStringProperty("Font Weight", InnerEditor = "FontWeightSelectionTemplate")]
        public DataLink<string> FontWeight { get; set; } = FontController.NORMAL_DISPLAY;

        [DataLinkStringProperty("Font Stretch", InnerEditor = "FontStretchSelectionTemplate")]
        public DataLink<string> FontStretch { get; set; } = FontController.NORMAL_DISPLAY;

        [DataLinkEnumProperty("Text Alignment", typeof(TextAlignment))]
        public DataLink<TextAlignment> Alignment { get; set; } = TextAlignment.Left;

        [DataLinkEnumProperty("Line Mode", typeof(LineStackingStrategy))]
        public DataLink<LineStackingStrategy> LineMode { get; set; } = LineStackingStrategy.BlockLineHeight;

        /// <summary>
        /// The editor bounds both spacings to 0 through 150000. NaN fails every comparison, so the
        /// NaN default of LineSpacing passes no range check and must be tested with double.IsNaN;
        /// ParagraphSpacing starts at 0.
        /// </summary>
        [DataLinkRangedUnitProperty("Line Spacing", InnerEditor = "UnitSizeTemplate", Min = 0, Max = 150000)]
        public DataLink<double> LineSpacing { get; set; } = double.NaN;

        [DataLinkRangedUnitProperty("Paragraph Spacing", InnerEditor = "UnitTemplate", Min = 0, Max = 150000)]
        public DataLink<double> ParagraphSpacing { get; set; } = 0.0;

        [DataLinkBrushProperty("Foreground")]
        public DataLink<BrushHolder> Foreground { get; set; } = new DataLink<BrushHolder>(Brushes.Black);

        [DataLinkBrushProperty("Background")]
        public DataLink<BrushHolder> Background { get; set; } = new DataLink<BrushHolder>(Brushes.Transparent);

        [DataLinkBrushProperty("Opacity Mask")]
        public DataLink<BrushHolder> OpacityMask { get; set; } = new DataLink<BrushHolder>(Brushes.Black);
    }
}
