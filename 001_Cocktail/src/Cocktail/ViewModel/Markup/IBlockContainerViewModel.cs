using System.Collections.ObjectModel;

namespace Cocktail.ViewModel.Markup
{
  /// <summary>
  /// A markup node that holds inlines (paragraph, bold, italic); the parser adds text to it.
  /// </summary>
  public interface IBlockContainerViewModel
  {
    ObservableCollection<InlineViewModel> Inlines { get; }
  }
}
