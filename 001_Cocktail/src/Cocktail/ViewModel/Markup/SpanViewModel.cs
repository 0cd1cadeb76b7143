/*
 * Turns a span element of the markup into a styled WPF Span. FromMarkup reads the element's font
 * family, size, style, weight and foreground and background colour attributes into nullable or
 * sentinel-valued properties. It then hands the reader to ReadInlines for the child content.
 * ToTextElement later copies only the values that were actually set onto a new Span and appends
 * the converted child inlines in order. Each attribute is parsed in its own try block, and errors
 * are logged only when the context asks for error reports, so a bad value leaves that property
 * unset instead of stopping the parse.
 */
namespace Cocktail.ViewModel.Markup
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Xml;
    using System.Windows.Documents;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Media;


    public class SpanViewModel : InlineViewModel
    {
        /// <summary>
        /// Null means no font family was given; ToTextElement then leaves the Span's own value, so
        /// the family is inherited from the enclosing content.
        /// </summary>
        private FontFamily _fontFamily;
        /// <summary>
        /// Starts as an empty collection, so ToTextElement can enumerate it even on an instance
        /// that never went through FromMarkup.
        /// </summary>
        private ObservableCollection<InlineViewModel> _inlines = new ObservableCollection<InlineViewModel>();
        /// <summary>
        /// PositiveInfinity is the "not set" marker that ToTextElement checks; a parsed fontsize
        /// replaces it, and an unparsable one leaves it in place.
        /// </summary>
        private double _fontSize = double.PositiveInfinity;
        private Brush _foreground;
        private Brush _background;
        /// <summary>
        /// Nullable so that an absent attribute (null) can be told apart from an explicit Normal
        /// style; the same holds for FontWeight below.
        /// </summary>
        private FontStyle? _fontStyle;
        private FontWeight? _fontWeight;

        public SpanViewModel()
        {
        }

        public FontFamily FontFamily
        {
            get { return _fontFamily; }
            set
            {
                _fontFamily = value;
                OnPropertyChanged(nameof(FontFamily));
            }
        }

        public double FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        public FontStyle? FontStyle
        {
            get { return _fontStyle; }
            set
            {
                _fontStyle = value;
                OnPropertyChanged(nameof(FontStyle));
            }
        }

        public FontWeight? FontWeight
        {
            get { return _fontWeight; }
            set
            {
                _fontWeight = value;
                OnPropertyChanged(nameof(FontWeight));
            }
        }

        public Brush Foreground
        {
            get { return _foreground; }
            set
            {
                _foreground = value;
                OnPropertyChanged(nameof(Foreground));
            }
        }

        public Brush Background
        {
            get { return _background; }
            set
            {
                _background = value;
                OnPropertyChanged(nameof(Background));
            }
        }

        public ObservableCollection<InlineViewModel> Inlines
        {
            get { return _inlines; }
            set
            {
                _inlines = value;
                OnPropertyChanged(nameof(Inlines));
            }
        }

        /// <summary>
        /// Expects the reader to be on the span element with its attributes not yet visited.
        /// Attributes are read by index and their names are compared exactly, so only the lowercase
        /// names below are recognised; any other attribute, or a differently cased one, is ignored
        /// without a log entry.
        /// </summary>
        public static SpanViewModel FromMarkup(XmlReader reader, MarkupContext context)
        {
            var model = new SpanViewModel();

            if (reader.HasAttributes)
            {
                var count = reader.AttributeCount;

                // Read FontFamily
                for (int i = 0; i < count; i++)
                {
                    reader.MoveToAttribute(i);

                    switch (reader.Name)
                    {
                        case "fontfamily":
                            try {
                            // Because each attribute has its own try block, a failing font family
                            // does not stop the later attributes from being read.
                            model.FontFamily = new FontFamily(reader.Value);
                            }
                            catch (System.Exception ex) {
                                        if(context.ReportErrors)
                                            Globals.Instance.Log.Error(Cocktail.ViewModel.Markup.MarkupStrings.ParserFail + context.Describe() + MarkupStrings.ParserTableRowAttribute, ex);
                            }
                            break;
                        case "fontsize":
                            try {
                            double size;
                            // TryParse does not throw: "14" sets a size of 14, while text such as
                            // "large" fails and FontSize keeps its PositiveInfinity marker.
                            if (double.TryParse(reader.Value, out size))
                            {
                                model.FontSize = size;
                            }
                            }
                            catch (System.Exception ex) {
                                        if(context.ReportErrors)
                                            Globals.Instance.Log.Error(Cocktail.ViewModel.Markup.MarkupStrings.ParserFail + context.Describe() + MarkupStrings.ParserNumberConvertError, ex);
                            }
                            break;
                        case "fontstyle":
                            try {
                            // The type converter throws on a name it does not know; the catch then
                            // leaves FontStyle null, so ToTextElement applies no style.
                            model.FontStyle = (FontStyle)System.ComponentModel.TypeDescriptor.GetConverter(typeof(FontStyle)).ConvertFromString(reader.Value);
                            }
                            catch (System.Exception ex) {
                                        if(context.ReportErrors)
                                            Globals.Instance.Log.Error(Cocktail.ViewModel.Markup.MarkupStrings.ParserFailUnknown + context.Describe() + MarkupStrings.ParserEnumConvertError, ex);
                            }
                            break;
                        case "fontweight":
                            try {
                            model.FontWeight = (FontWeight)System.ComponentModel.TypeDescriptor.GetConverter(typeof(FontWeight)).ConvertFromString(reader.Value);
                            }
                            catch (System.Exception ex) {
                                        if(context.ReportErrors)
                                            Globals.Instance.Log.Error(Cocktail.ViewModel.Markup.MarkupStrings.ParserFailUnknown + context.Describe() + Cocktail.ViewModel.Markup.MarkupStrings.ParserColorParseError, ex);
                            }
                            break;
                        case "foreground":
                            try {
                            // ColorConverter accepts named colours and hex forms such as "Red" or
                            // "#FF0000". The resulting colour is wrapped in a new SolidColorBrush.
                            Color color = (Color)ColorConverter.ConvertFromString(reader.Value);
                            model.Foreground = new SolidColorBrush(color);
                            }
                            catch (System.Exception ex) {
                                        if(context.ReportErrors)
                                            Globals.Instance.Log.Error(Cocktail.ViewModel.Markup.MarkupStrings.ParserFail + context.Describe() + Cocktail.ViewModel.Markup.MarkupStrings.ParserImageLoadError, ex);
                            }
                            break;
                        case "background":
                            try {
                            Color color = (Color)ColorConverter.ConvertFromString(reader.Value);
                            model.Background = new SolidColorBrush(color);
                            }
                            catch (System.Exception ex) {
                                        if(context.ReportErrors)
                                            Globals.Instance.Log.Error(Cocktail.ViewModel.Markup.MarkupStrings.ParserFail + context.Describe() + Cocktail.ViewModel.Markup.MarkupStrings.ParserImageLoadError, ex);
                            }
                            break;
                    }
                }

                // Moves the reader back from the last attribute to the element node. ReadInlines
                // needs to start on the element to see its children.
                reader.MoveToElement();
            }

            // Children are read only after all attributes, and ReadInlines advances the reader
            // through the element's content.
            model.Inlines = ReadInlines(reader, context);

            return model;
        }

        /// <summary>
        /// Builds a new Span on each call from the stored values.
        /// </summary>
        public override FrameworkContentElement ToTextElement()
        {
            Span span = new Span();

            // Only values that were given are assigned. Unset font and foreground properties stay
            // unassigned on the Span and inherit from the enclosing element.
            if (FontSize != double.PositiveInfinity) {
                span.FontSize = FontSize ;
            }
            if (Foreground != null) {
                span.Foreground = Foreground;
            }
            if (Background != null) {
                span.Background = Background;
            }
            if (FontFamily != null) {
                span.FontFamily = FontFamily;
            }
            if (FontWeight != null) {
                span.FontWeight = FontWeight.Value;
            }
            if (FontStyle != null) {
                span.FontStyle = FontStyle.Value;
            }

            foreach (var item in Inlines)
            {
                // Every child must produce an Inline or null, and a null result is dropped rather
                // than added.
                Inline newInline = (Inline)item.ToTextElement();
                if (newInline != null)
                {
                    span.Inlines.Add(newInline);
                }
            }

            return span;
        }
    }

}
