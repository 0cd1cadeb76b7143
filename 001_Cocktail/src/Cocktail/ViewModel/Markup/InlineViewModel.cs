using System.Windows;
using System.Windows.Documents;

namespace Cocktail.ViewModel.Markup {
	/// <summary>
	/// Represents a text inline such as Bold, Italic, Underline or Strikethrough.
	/// </summary>
	public abstract class InlineViewModel : MarkupParser {
		/// <summary>
		/// Creates a new <see cref="InlineViewModel"/>.
		/// </summary>
		protected InlineViewModel() {
		}
    }
}
