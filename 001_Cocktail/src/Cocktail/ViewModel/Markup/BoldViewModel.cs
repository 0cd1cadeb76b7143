/*
 * Represents a bold run of markup: FromMarkup reads the element's child inlines through the shared
 * reader and context, and ToTextElement turns them into a WPF Bold.
 */
using Velmetix.Core;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Xml;

namespace Cocktail.ViewModel.Markup
{
  public class BoldViewModel : InlineViewModel, IBlockContainerViewModel
  {
    ObservableCollection<InlineViewModel> m_inlines;

    public ObservableCollection<InlineViewModel> Inlines { get { return m_inlines; } set { m_inlines = value; OnPropertyChanged("Inlines"); } }

    public static BoldViewModel FromMarkup(XmlReader reader, MarkupContext context)
    {
      BoldViewModel vm = new BoldViewModel()
      {
        Inlines = ReadInlines(reader, context)
      };      

      return vm;
    }

    public override FrameworkContentElement ToTextElement()
    {
      Bold bold = new Bold();

      foreach (var vmInline in Inlines)
      {
        // Children that render nothing return null and are skipped.
        Inline inline = (Inline)vmInline.ToTextElement();
        if (inline != null)
        {
          bold.Inlines.Add(inline);
        }
      }

      return bold;
    }
  }
}
