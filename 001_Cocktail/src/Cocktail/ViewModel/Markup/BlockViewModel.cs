/*
 * Base type for block-level markup view models, adding nothing to MarkupParser.
 */
using Velmetix.Core;

namespace Cocktail.ViewModel.Markup
{
  public abstract class BlockViewModel : MarkupParser
  {

  }
}
