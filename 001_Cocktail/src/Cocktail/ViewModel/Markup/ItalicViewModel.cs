/*
 * Holds the children of an italic span and turns them into a WPF Italic inline. Parsing fills
 * Inlines from the element's content through ReadInlines, and rendering converts each child in
 * order.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using Cocktail.Model.Data;

namespace Cocktail.ViewModel.Markup {

    public class ItalicViewModel : InlineViewModel, IBlockContainerViewModel {

        #region Public properties

        private ObservableCollection<InlineViewModel> inlines;
        #endregion
        public ItalicViewModel() {
        }

        /// <summary>
        /// Collection of <see cref="InlineViewModel"/> representing the inline data contained in this Model.
        /// </summary>
        public ObservableCollection<InlineViewModel> Inlines { get { return inlines; } set { inlines = value; OnPropertyChanged(nameof(Inlines)); } }

        #region Public functions

        /// <summary>
        /// Used for both the 'i' and 'italic' element names. Leaves the reader on this element's
        /// end tag, or on the element itself when it is empty.
        /// </summary>
        public static ItalicViewModel FromMarkup(XmlReader reader, MarkupContext context) {
            return new ItalicViewModel() {
                Inlines = ReadInlines(reader, context)
            };
        }

        public override FrameworkContentElement ToTextElement() {
            Italic italic = new Italic();

            foreach (InlineViewModel inlineViewModel in Inlines) {
                // Children that yield null, such as an image that failed to load, are left out
                // rather than inserted.
                Inline inline = (Inline)inlineViewModel.ToTextElement();
                if (inline != null) {
                    italic.Inlines.Add(inline);
                }
            }

            return italic;
        }

        #endregion

    }
}
