/*
 * Holds a text-geometry layer's settings on top of BaseRectangleLayer: text, padding,
 * shrink-to-fit, outline alignment, font family, size, style, weight and stretch, alignment, line
 * mode and spacing, and fill, stroke, background and opacity-mask brushes. Style, weight and
 * stretch are kept as strings rather than WPF structs, each chosen through its own editor.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Cocktail;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Fonts;
using Cocktail.Model.Properties;
using Velmetix.Core;

namespace Cocktail.Model.Layers
{
    [Serializable]
    [Identifier("Name", Type = "Text Geometry", Default = "Text Geometry *")]
    public class TextGeometryLayer : BaseRectangleLayer
    {
        [DataLinkExtendedStringProperty("Text")]
        public DataLink<string> Text { get; set; } = string.Empty;

        [DataLinkThicknessProperty("Padding")]
        public DataLink<ThicknessModel> Padding { get; set; } = new DataLink<ThicknessModel>(new ThicknessModel());

        /// <summary>
        /// Shrink-to-fit starts switched on, unlike the flip flags of SvgLayer, which start off.
        /// </summary>
        [DataLinkProperty("Shrink-To-Fit", InnerEditor = "BooleanTemplate")]
        public DataLink<bool> ShrinkToFit { get; set; } = true;

        [DataLinkEnumProperty("Outline Alignment", typeof(OutlinePosition))]
        public DataLink<OutlinePosition> OutlineAlignment { get; set; } = OutlinePosition.Center;
        
        /// <summary>
        /// The family is built from FontController's default name for each new layer, because
        /// property initializers run once per instance.
        /// </summary>
        [DataLinkProperty("Font", InnerEditor = "FontSelectionTemplate")]
        public DataLink<FontFamily> Font { get; set; } = new FontFamily(FontController.DEFAULT_FONT_FAMILY_NAME);

        [DataLinkFontSizeProperty("Font Size")]
        public DataLink<double> FontSize { get; set; } = 37.5;

        /// <summary>
        /// Style, weight and stretch all start from the same FontController.NORMAL_DISPLAY string.
        /// </summary>
        [DataLinkStringProperty("Font Style", InnerEditor = "FontStyleSelectionTemplate")]
        public DataLink<string> FontStyle { get; set; } = FontController.NORMAL_DISPLAY;

        [DataLinkStringProperty("Font Weight", InnerEditor = "FontWeightSelectionTemplate")]
        public DataLink<string> FontWeight { get; set; } = FontController.NORMAL_DISPLAY;

        [DataLinkStringProperty("Font Stretch", InnerEditor = "FontStretchSelectionTemplate")]
        public DataLink<string> FontStretch { get; set; } = FontController.NORMAL_DISPLAY;

        [DataLinkEnumProperty("Text Alignment", typeof(TextAlignment))]
        public DataLink<TextAlignment> Alignment { get; set; } = TextAlignment.Left;

        [DataLinkEnumProperty("", typeof(LineStackingStrategy))]
        public DataLink<LineStackingStrategy> LineMode { get; set; } = LineStackingStrategy.BlockLineHeight;

        /// <summary>
        /// NaN is the default and compares unequal to everything, itself included, so code reading
        /// this value has to test it with double.IsNaN; AllowNegative = false keeps negatives out
        /// of the editor.
        /// </summary>
        [DataLinkUnitProperty("Line Spacing", InnerEditor = "UnitSizeTemplate", AllowNegative = false)]
        public DataLink<double> LineSpacing { get; set; } = double.NaN;

        [DataLinkBrushProperty("Fill")]
        public DataLink<BrushHolder> Fill { get; set; } = new DataLink<BrushHolder>(Brushes.Transparent);

        [DataLinkBrushProperty("Stroke")]
        public DataLink<BrushHolder> Stroke { get; set; } = new DataLink<BrushHolder>(Brushes.Black);

        [DataLinkUnitProperty("Stroke Thickness")]
        public DataLink<double> StrokeThickness { get; set; } = 1.0;

        [DataLinkBrushProperty("Background")]
        public DataLink<BrushHolder> Background { get; set; } = new DataLink<BrushHolder>(Brushes.Transparent);

        [DataLinkBrushProperty("Opacity Mask")]
        public DataLink<BrushHolder> OpacityMask { get; set; } = new DataLink<BrushHolder>(Brushes.Black);
    }
}
