/*
 * Wraps a strikethrough element's child inlines in a Span decorated with
 * TextDecorations.Strikethrough. FromMarkup only collects the children through ReadInlines.
 * ToTextElement converts each child and skips any that produce null.
 */
namespace Cocktail.ViewModel.Markup
{
    using System.Collections.ObjectModel;
    using System.Windows.Documents;
    using System.Xml;
    using System.Windows;


    public class StrikethroughViewModel : InlineViewModel
    {
        /// <summary>
        /// Starts null. FromMarkup assigns it and ToTextElement enumerates it, so it must be set
        /// before conversion.
        /// </summary>
        private ObservableCollection<InlineViewModel> _inlines;

        public StrikethroughViewModel()
        {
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

        public static StrikethroughViewModel FromMarkup(XmlReader reader, MarkupContext context)
        {
            return new StrikethroughViewModel()
            {
                Inlines = ReadInlines(reader, context)
            };
        }

        public override FrameworkContentElement ToTextElement()
        {
            Span span = new Span { TextDecorations = TextDecorations.Strikethrough };

            foreach (var item in Inlines)
            {
                Inline inline = (Inline)item.ToTextElement();
                // Children that convert to null are left out of the span.
                if (inline != null)
                {
                    span.Inlines.Add(inline);
                }
            }

            return span;
        }
    }
}
