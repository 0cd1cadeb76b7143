/*
 * Represents a forced line break in the markup and renders it as a WPF LineBreak.
 */
using System.Windows;
using System.Windows.Documents;
using System.Xml;

namespace Cocktail.ViewModel.Markup {

    public class LineBreakViewModel : InlineViewModel {

        #region Constructor

        public LineBreakViewModel() {
        }

        #endregion
        #region Public static functions

        public static LineBreakViewModel FromMarkup(XmlReader reader, MarkupContext context) {
            // Any content inside a break element is skipped, which leaves the reader on its end
            // tag.
            if (!reader.IsEmptyElement) {
                reader.ReadSubtree().Close();
            }
            return new LineBreakViewModel();
        }

        #endregion

        #region InlineViewModel implementation

        public override FrameworkContentElement ToTextElement() {
            return new LineBreak();
        }

        #endregion
    }
}
