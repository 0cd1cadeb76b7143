/*
 * Wraps an underline element's child inlines in a WPF Underline. FromMarkup reads the children
 * through ReadInlines. ToTextElement converts each one and leaves out any child that produces
 * null.
 */
namespace Cocktail.ViewModel.Markup
{
    using System.Collections.ObjectModel;
    using System.Windows.Documents;
    using System.Xml;
    using System.Windows;

    public class UnderlineViewModel : InlineViewModel
    {
        /// <summary>
        /// Null until FromMarkup assigns it. ToTextElement enumerates it and needs it to be set.
        /// </summary>
        private ObservableCollection<InlineViewModel> _inlines;

        public UnderlineViewModel()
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

        public static UnderlineViewModel FromMarkup(XmlReader reader, MarkupContext context)
        {
            return new UnderlineViewModel()
            {
                Inlines = ReadInlines(reader, context)
            };
        }

        public override FrameworkContentElement ToTextElement()
        {
            Underline underline = new Underline();

            foreach (var item in Inlines)
            {
                Inline inline = (Inline)item.ToTextElement();
                // Children that yield no inline are skipped.
                if (inline != null)
                {
                    underline.Inlines.Add(inline);
                }
            }

            return underline;
        }
    }
}
