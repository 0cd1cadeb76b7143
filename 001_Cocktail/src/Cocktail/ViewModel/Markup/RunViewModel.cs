/*
 * Wraps one text or whitespace node of the markup and renders it as a WPF Run.
 */
using System.Windows;
using System.Windows.Documents;
using System.Xml;

namespace Cocktail.ViewModel.Markup {
    public class RunViewModel : InlineViewModel {

        #region Public properties
        private string text = string.Empty;

        /// <summary>
        /// The text of this Run.
        /// </summary>
        private string Text { get { return text; } set { text = value; OnPropertyChanged(nameof(Text)); } }

        #endregion
        public RunViewModel() { }

        /// <summary>
        /// Copies the current node's Value without advancing the reader, so the calling loop's next
        /// Read moves on. ParseNode calls it for text nodes, whitespace nodes and significant
        /// whitespace that starts with a line feed.
        /// </summary>
        public static RunViewModel FromMarkup(XmlReader reader, MarkupContext context) {
            RunViewModel runViewModel = new RunViewModel();
            runViewModel.Text = reader.Value;
            return runViewModel;
        }
        #region InlineViewModel Implementation

        public override FrameworkContentElement ToTextElement() {
            return new Run(Text);
        }

        #endregion

    }
}
