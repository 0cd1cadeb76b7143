/*
 * Renders markup text in two forms: as inlines appended to `cachedView`, and as blocks in a
 * `FlowDocument` placed in `cachedEditor`. Any change to `Text`, `DataSource`, `ItemId` or
 * `CurrentLanguage` rebuilds both from scratch. A new `MarkupFlowDocument` supplies a fresh
 * document whose data context is this control. The text is macro-expanded when the project has a
 * macro store, then interpreted twice with a `MarkupContext` built from the control's properties.
 * `MarkupTextWidthConverter` chooses between a measured width and a fallback width based on
 * alignment.
 */
using Cocktail.Model.Data;
using Cocktail.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Cocktail.ViewModel.Markup;
using System.Collections.Generic;
using System.Windows.Documents;

namespace Cocktail.View;

/// <summary>
/// The markup rendering control for document elements and layout markup.
/// This class mainly provides control over the drawing and will be used as
/// a render target for the global markup interpreter result.
/// </summary>
public partial class MarkupTextControl : System.Windows.Controls.UserControl
{
    #region Dependency properties

    /// <summary>
    /// Has no change callback; a new value takes effect only at the next rebuild triggered by one
    /// of the text properties.
    /// </summary>
    public static readonly DependencyProperty ReportErrorsProperty =
        DependencyProperty.Register(nameof(ReportErrors), typeof(bool),
            typeof(MarkupTextControl), new PropertyMetadata(false));

    /// <summary>
    /// `DataSource`, `ItemId`, `CurrentLanguage` and `Text` share one callback, so changing any of
    /// them rebuilds the whole output.
    /// </summary>
    public static readonly DependencyProperty DataSourceProperty =
        DependencyProperty.Register(nameof(DataSource), typeof(DataSource),
            typeof(MarkupTextControl), new PropertyMetadata(null, OnTextDependencyPropertyChanged_));

    public static readonly DependencyProperty ItemIdProperty = DependencyProperty.Register(nameof(ItemId), typeof(string),
            typeof(MarkupTextControl), new PropertyMetadata(null, OnTextDependencyPropertyChanged_));

    public static readonly DependencyProperty CurrentLanguageProperty = DependencyProperty.Register(nameof(CurrentLanguage),
            typeof(string), typeof(MarkupTextControl), new PropertyMetadata(null, OnTextDependencyPropertyChanged_));

    /// <summary>
    /// Defaults to an empty string, not null, so a rebuild still runs the interpreter when no text
    /// was set.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(MarkupTextControl), new PropertyMetadata(string.Empty, OnTextDependencyPropertyChanged_));

    public static readonly DependencyProperty HorizontalContentAlignentProperty =
        DependencyProperty.Register(nameof(HorizontalContentAlignent),
            typeof(HorizontalAlignment), typeof(MarkupTextControl), new PropertyMetadata(HorizontalAlignment.Left));

    public static readonly DependencyProperty TextAlignmentProperty =
        DependencyProperty.Register(nameof(TextAlignment), typeof(TextAlignment),
            typeof(MarkupTextControl), new PropertyMetadata(TextAlignment.Left));

    public static readonly DependencyProperty LineModeProperty =
        DependencyProperty.Register(nameof(LineMode), typeof(LineStackingStrategy),
            typeof(MarkupTextControl), new PropertyMetadata(LineStackingStrategy.BlockLineHeight));

    public static readonly DependencyProperty LineSpacingProperty =
        DependencyProperty.Register(nameof(LineSpacing), typeof(double),
            typeof(MarkupTextControl), new PropertyMetadata(double.NaN));

    public static readonly DependencyProperty ParagraphSpacingProperty =
        DependencyProperty.Register(nameof(ParagraphSpacing), typeof(double),
            typeof(MarkupTextControl), new PropertyMetadata((double)0));

    public bool ReportErrors
    {
        get => (bool)GetValue(ReportErrorsProperty);
        set => SetValue(ReportErrorsProperty, value);
    }
    public DataSource DataSource
    {
        get => (DataSource)GetValue(DataSourceProperty);
        set => SetValue(DataSourceProperty, value);
    }
    public string ItemId
    {
        get => (string)GetValue(ItemIdProperty);
        set => SetValue(ItemIdProperty, value);
    }
    public string CurrentLanguage
    {
        get => (string)GetValue(CurrentLanguageProperty);
        set => SetValue(CurrentLanguageProperty, value);
    }
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
    public HorizontalAlignment HorizontalContentAlignent
    {
        get => (HorizontalAlignment)GetValue(HorizontalContentAlignentProperty);
        set => SetValue(HorizontalContentAlignentProperty, value);
    }
    public TextAlignment TextAlignment
    {
        get => (TextAlignment)GetValue(TextAlignmentProperty);
        set => SetValue(TextAlignmentProperty, value);
    }
    public LineStackingStrategy LineMode
    {
        get => (LineStackingStrategy)GetValue(LineModeProperty);
        set => SetValue(LineModeProperty, value);
    }
    public double LineSpacing
    {
        get => (double)GetValue(LineSpacingProperty);
        set => SetValue(LineSpacingProperty, value);
    }
    public double ParagraphSpacing
    {
        get => (double)GetValue(ParagraphSpacingProperty);
        set => SetValue(ParagraphSpacingProperty, value);
    }

    public MarkupTextControl()
    {
        InitializeComponent();
        //cache initialization
        cachedEditor.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        // Scrollbars are turned off so the editor never shows scrolling inside the rendered text.
        cachedEditor.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
    }

    private static void OnTextDependencyPropertyChanged_(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MarkupTextControl @this)
        {
            #region make document

            // Old inlines are removed first; otherwise each rebuild would append to the previous
            // content.
            @this.cachedView.Inlines.Clear();

            try
            {
                // A new `FlowDocument` is taken on each rebuild. It is detached from its viewer
                // before being given to `cachedEditor`, because a WPF `FlowDocument` can have only
                // one parent. If this throws, the rebuild stops with `cachedView` already emptied.
                var mflowdoc = new MarkupFlowDocument();
                mflowdoc.FlowDocumentElement.DataContext = @this;
                var dummyDoc = mflowdoc.FlowDocumentElement;
                mflowdoc.FlowDocumentViewer.Document = null;
                @this.cachedEditor.Document = dummyDoc;
            }
            catch { return; }

            #endregion

            // A null `Text` leaves both outputs empty.
            if (@this.Text is string str)
            {
                #region execute markup interpreter and render flow document

                // Any missing link in the chain yields null, and the text is then used without
                // expansion.
                var macroStore = Globals.Instance?.MainWindowVM?.Project?.MacroStore;
                string text = macroStore != null ? macroStore.Expand(str) : str;

                var ctx = new MarkupContext()
                {
                    DataSource = @this.DataSource,
                    ItemId = @this.ItemId,
                    Language = @this.CurrentLanguage,
                    ReportErrors = @this.ReportErrors
                };

                var paragraphs = new List<Inline>();
                var blocks = new List<Block>();

                var doc = DocumentViewModel.FromMarkup(text, ctx);
                // Only the first pass honours `ReportErrors`; the second runs with it off, and its
                // output feeds the inline view.
                ctx.ReportErrors = false;
                var doc2 = DocumentViewModel.FromMarkup(text, ctx);

                //non-wrapping document. If the markup text is a single paragraph,
                //the paragraph itself needs to be added to an existing block instead 
                //of the flow document, unlike the markup document which will always
                //place the blocks inside a flow document

                foreach (BlockViewModel b in doc2.Blocks)
                {
                    // Only `Paragraph` blocks contribute to the inline view; their inlines are
                    // flattened into one run, so other block kinds are left out.
                    if (b.ToTextElement() is Paragraph p)
                    {
                        foreach (var i in p.Inlines) paragraphs.Add(i);
                    }
                }

                foreach (BlockViewModel b in doc.Blocks)
                {
                    // Every block of the first pass is added to the editor document, in order.
                    var block = (Block)b.ToTextElement();

                    blocks.Add(block);
                }

                @this.cachedView.Inlines.AddRange(paragraphs);
                // `cachedEditor.Document` is the fresh document assigned earlier in this rebuild.
                @this.cachedEditor.Document.Blocks.AddRange(blocks);

                #endregion
            }
        }
    }

    #endregion
}

/// <summary>
/// Expects `values[0]` and `values[1]` as boxed doubles, since the casts throw otherwise, and
/// `values[2]` as the horizontal alignment.
/// </summary>
public class MarkupTextWidthConverter : IMultiValueConverter
{
    #region Methods

    public MarkupTextWidthConverter() { }

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var width = (double)values[0];
        var fallbackWidth = (double)values[1];

        if (values[2] is HorizontalAlignment alignment)
        {
            // An unbounded stretch cannot be used as a width; for example `Stretch` with infinity
            // and a fallback of 200 returns 200, while `Left` with infinity returns infinity.
            if (alignment == HorizontalAlignment.Stretch && width == double.PositiveInfinity)
            {
                return fallbackWidth;
            }
            return width;
        }

        // When the alignment is not a `HorizontalAlignment`, `UnsetValue` tells the binding to use
        // its fallback or default.
        return DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        // The conversion is one-way; converting back always throws.
        throw new NotSupportedException(nameof(MarkupTextWidthConverter));
    }

    #endregion
}
