using System.Collections.ObjectModel;

namespace Cocktail.ViewModel.Markup
{
  /// <summary>
  /// A markup node that holds blocks (section, list item).
  /// </summary>
  public interface IListContainerViewModel
  {
    ObservableCollection<BlockViewModel> Blocks { get; }
  }
}
