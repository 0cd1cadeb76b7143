/*
 * A user control renders its Text as vector outlines instead of as ordinary text, so the glyphs
 * can be filled, outlined inside, outside or centered, wrapped or squeezed to fit. MeasureOverride
 * does the real work: it builds a FormattedText from the control's font settings, chooses a width
 * and height from the explicit size, the alignment and the layout constraint, converts the text to
 * a Geometry and sets a padded clip. The Geometry field is shared state written by MeasureOverride
 * and read by OnRender, so drawing always reflects the most recent measure pass. For this reason
 * the text and style properties are registered with AffectsMeasure, and the static constructor
 * adds the same flag to the alignment properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cocktail.Model.Data;
using Cocktail.Model.Layers;

namespace Cocktail.View
{
    /// <summary>
    /// Interaction logic for TextGeometryControl.xaml
    /// </summary>
    public partial class TextGeometryControl : UserControl
    {
        // Dependency Property for DataSource (if needed)
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(DataSource), typeof(TextGeometryControl), new PropertyMetadata(null));

        /// <summary>
        /// Registered with plain PropertyMetadata, as are ItemId, CurrentLanguage and ReportErrors,
        /// so setting it neither re-measures nor redraws the control.
        /// </summary>
        public DataSource DataSource
        {
            get { return (DataSource)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        // Dependency Property for ItemId (if needed)
        public static readonly DependencyProperty ItemIdProperty =
            DependencyProperty.Register("ItemId", typeof(string), typeof(TextGeometryControl), new PropertyMetadata(null));

        public string ItemId
        {
            get { return (string)GetValue(ItemIdProperty); }
            set { SetValue(ItemIdProperty, value); }
        }

        // Dependency Property for Current Language
        public static readonly DependencyProperty CurrentLanguageProperty =
            DependencyProperty.Register("CurrentLanguage", typeof(string), typeof(TextGeometryControl), new PropertyMetadata(null));

        /// <summary>
        /// MeasureOverride formats with a fixed en-us culture and does not read this value.
        /// </summary>
        public string CurrentLanguage
        {
            get { return (string)GetValue(CurrentLanguageProperty); }
            set { SetValue(CurrentLanguageProperty, value); }
        }


        // Dependency Property for Text
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextGeometryControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// AffectsMeasure is what rebuilds the geometry on change; AffectsRender alone would only
        /// redraw the geometry from the previous measure.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        // Dependency Property for TextAlignment
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextGeometryControl),
            new FrameworkPropertyMetadata(TextAlignment.Left, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Passed to FormattedText; with ShrinkToFit it also shifts the origin the geometry is
        /// built from.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        // Dependency prop for shrink to fit
        public static readonly DependencyProperty ShrinkToFitProperty = DependencyProperty.Register("ShrinkToFit"
            , typeof(bool), typeof(TextGeometryControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// When true the text is never wrapped; it is squeezed horizontally to fit the available
        /// width instead, and never stretched wider.
        /// </summary>
        public bool ShrinkToFit
        {
            get { return (bool)GetValue(ShrinkToFitProperty); }
            set { SetValue(ShrinkToFitProperty, value); }
        }

        //dependency prop for padding
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding"
            , typeof(Thickness), typeof(TextGeometryControl), new FrameworkPropertyMetadata(new Thickness(), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Used only for the clip rectangle, which it extends outward past the measured area; it
        /// neither offsets the text nor adds to the returned size.
        /// </summary>
        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        // Dependency Property for OutlinePosition
        public static readonly DependencyProperty OutlinePositionProperty =
            DependencyProperty.Register("OutlinePosition", typeof(OutlinePosition), typeof(TextGeometryControl),
                new FrameworkPropertyMetadata(OutlinePosition.Center, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// OnRender handles Inside, Outside and Center; any other value draws nothing.
        /// </summary>
        public OutlinePosition OutlinePosition
        {
            get { return (OutlinePosition)GetValue(OutlinePositionProperty); }
            set { SetValue(OutlinePositionProperty, value); }
        }

        // Dependency Property for Fill
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(TextGeometryControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// With a null brush DrawGeometry paints no fill, so the default shows nothing until Fill
        /// is set.
        /// </summary>
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        // Dependency Property for Stroke
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(TextGeometryControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        // Dependency Property for StrokeThickness
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(TextGeometryControl),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Center draws a pen of exactly this width; Inside and Outside draw it doubled and clip
        /// one half away, so the visible band also equals StrokeThickness.
        /// </summary>
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public static readonly DependencyProperty LineHeightProperty =
            DependencyProperty.Register("LineHeight", typeof(double), typeof(TextGeometryControl),
           new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Copied to FormattedText.LineHeight on every measure.
        /// </summary>
        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        // Dependency Property for ReportErrors
        public static readonly DependencyProperty ReportErrorsProperty =
            DependencyProperty.Register("ReportErrors", typeof(bool), typeof(TextGeometryControl), new PropertyMetadata(false));

        public bool ReportErrors
        {
            get { return (bool)GetValue(ReportErrorsProperty); }
            set { SetValue(ReportErrorsProperty, value); }
        }

        // Geometry field
        Geometry Geometry;

        /// <summary>
        /// MeasureOverride reads both alignments to choose between the constraint and the text
        /// size, so changing either must trigger a new measure pass.
        /// </summary>
        static TextGeometryControl()
        {
            HorizontalAlignmentProperty.OverrideMetadata(
                typeof(TextGeometryControl),
                new FrameworkPropertyMetadata
                {
                    AffectsMeasure = true,
                    AffectsArrange = true,
                    AffectsRender = true
                });

            VerticalAlignmentProperty.OverrideMetadata(
                typeof(TextGeometryControl),
                new FrameworkPropertyMetadata
                {
                    AffectsMeasure = true,
                    AffectsArrange = true,
                    AffectsRender = true
                });
        }

        public TextGeometryControl()
        {
            // Loads the XAML part of the control.
            InitializeComponent();
        }

        /// <summary>
        /// Text extent taken before the final wrap width is applied; with ShrinkToFit no wrap width
        /// is ever set, so it is the natural unwrapped size.
        /// </summary>
        Size FormattedTextSize;

        /// <summary>
        /// Returns the chosen width and height and, as side effects, rebuilds Geometry and Clip,
        /// which OnRender depends on.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double height = 0;
            double width = 0;

            // FormattedText rejects null text, so a null Text is measured as an empty string.
            string textToMeasure = Text ?? string.Empty;

            // build FormattedText with current control font settings
            FormattedText formattedText = new FormattedText(
                textToMeasure,
                System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize,
                Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // apply text formatting properties
            formattedText.TextAlignment = TextAlignment;
            formattedText.LineHeight = LineHeight;
            // No ellipsis is inserted; text that overflows is cut by the clip instead.
            formattedText.Trimming = TextTrimming.None;

            // handle max width constraint
            if (!ShrinkToFit)
            {
                // An unconstrained parent passes an infinite width, which cannot serve as a wrap
                // width; the text's own width is used, so lines break only at explicit line
                // breaks.
                if (double.IsFinite(constraint.Width))
                {
                    formattedText.MaxTextWidth = constraint.Width;
                }
                else
                {
                    formattedText.MaxTextWidth = formattedText.Width;
                }

            }

            //formattedText calculations for ShrinkToFit
            double shrinkScale = 1;
            // Width within which the origin is shifted for centered or right-aligned text in
            // shrink mode.
            double alignWidth = 0;
            FormattedTextSize = new Size(formattedText.Width, formattedText.Height);

            // Equals is used because NaN, the value of an unset Height, never compares equal with
            // ==.
            if (this.Height.Equals(double.NaN))
            {
                // Fills a finite stretched height; otherwise takes the text height.
                if (this.VerticalAlignment == VerticalAlignment.Stretch && constraint.Height != Double.PositiveInfinity)
                {

                    height = constraint.Height;

                  
                }
                else
                {
                    height = FormattedTextSize.Height;
                }
            }
            else
            {
                // An explicit Height wins even when the text is taller; the clip then cuts the
                // overflow.
                height = this.Height;
            }

            if (this.Width.Equals(double.NaN))
            {
                if (this.HorizontalAlignment == HorizontalAlignment.Stretch && constraint.Width != Double.PositiveInfinity)
                {
                    width = constraint.Width;

                    if (ShrinkToFit)
                    {
                        // Example: constraint 100 and text 250 wide give 0.4. Text 80 wide gives
                        // 1.25, and empty text gives infinity; neither is below 1, so no scaling
                        // is applied.
                        shrinkScale = constraint.Width / FormattedTextSize.Width;
                    }
                    else
                    {
                        formattedText.MaxTextWidth = constraint.Width;
                    }

                    // When shrinking, the offset stays in unscaled units because the scale
                    // transform also scales it: centering at 250 × 0.5 = 125 becomes 125 × 0.4 =
                    // 50, the middle of 100.
                    alignWidth = shrinkScale < 1 ? FormattedTextSize.Width : width;
                }
                else
                {
                    // Auto-sized: the control is as wide as the text, so alignment has no extra
                    // room.
                    width = alignWidth = FormattedTextSize.Width;

                    if (!ShrinkToFit)
                    {
                        formattedText.MaxTextWidth = width;
                    }
                }
            }
            else
            {
                // An explicit Width is handled like a finite stretched constraint.
                width = this.Width;

                if (ShrinkToFit)
                {
                    shrinkScale = this.Width / FormattedTextSize.Width;
                }
                else
                {
                    formattedText.MaxTextWidth = width;
                }

                alignWidth = shrinkScale < 1 ? FormattedTextSize.Width : width;
            }

            // apply textposition matching textalignment
            Point textPosition = new Point(0, 0);

            // Without ShrinkToFit, MaxTextWidth gives FormattedText a box to align lines in; with
            // it, no box exists, so the origin is moved to the middle or right edge of alignWidth
            // instead.
            if (ShrinkToFit)
            {
                switch (TextAlignment)
                {
                    case TextAlignment.Center:
                        textPosition = new Point(alignWidth * 0.5, 0);
                        break;
                    case TextAlignment.Right:
                        textPosition = new Point(alignWidth, 0);
                        break;
                    case TextAlignment.Left:
                    // Justify needs no offset and is placed like Left.
                    case TextAlignment.Justify:
                    default:
                        break;
                }
            }

            // Rebuilt on every measure pass; this is the geometry OnRender draws.
            Geometry = formattedText.BuildGeometry(textPosition);

            // apply scaling if shrinking is enabled
            if (shrinkScale < 1)
            {
                // Scales only X, about the origin, so glyph height is kept and the alignment
                // offset shrinks with the text.
                Geometry.Transform = new ScaleTransform(shrinkScale, 1);
            }

            // clip to the measured area extended by the padding
            this.Clip = new RectangleGeometry(new Rect(-Padding.Left, -Padding.Top, width + Padding.Left + Padding.Right, height + Padding.Top + Padding.Bottom));

            // The returned size is the one chosen above, not the geometry's bounds.
            return new Size(width, height);
        }

        /// <summary>
        /// Draws the Geometry from the last measure pass; each mode is drawn by one of the three
        /// blocks below.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {

            // fill geometry paths
            if (OutlinePosition == OutlinePosition.Inside)
            {
                // background fill
                drawingContext.DrawGeometry(Fill, null, Geometry);

                // clip to geometry then draw inside outline only on clipped region
                drawingContext.PushClip(Geometry);
                // The doubled pen straddles the outline and the clip keeps only its inner half; it
                // is drawn after the fill so it stays on top.
                drawingContext.DrawGeometry(null, new Pen(Stroke, StrokeThickness * 2), Geometry);
                // Removes the clip pushed above; every PushClip needs a matching Pop.
                drawingContext.Pop();
            }

            // outside outline rendering with clip excluding inside area
            if (OutlinePosition == OutlinePosition.Outside)
            {
                // The rectangle minus the glyphs, so only the outer half of the pen survives.
                // Example: thickness 2 and ActualWidth 100 give x from -2 to 100.
                PathGeometry layoutRectangle = Geometry.Combine(new RectangleGeometry(new Rect(-StrokeThickness, -StrokeThickness, this.ActualWidth + StrokeThickness, this.ActualHeight + StrokeThickness)), Geometry, GeometryCombineMode.Exclude, null);
                drawingContext.PushClip(layoutRectangle);

                // draw outline
                drawingContext.DrawGeometry(null, new Pen(Stroke, StrokeThickness * 2), Geometry);
                // The clip is popped before the fill so the fill is drawn unclipped, over the
                // stroke.
                drawingContext.Pop();
                drawingContext.DrawGeometry(Fill, null, Geometry);
                // Returns so the Center check below is skipped.
                return;
            }

            //normal rendering
            if (OutlinePosition == OutlinePosition.Center)
            {
                // A single pen straddles the outline, half over the glyph and half outside it,
                // drawn over the fill.
                drawingContext.DrawGeometry(Fill, new Pen(Stroke, StrokeThickness), Geometry);
                return;
            }
        }
    }
}
