/*
 * Represents a data-field placeholder in markup, read from an element's ColumnHeader and
 * OriginalText attributes together with the context it was parsed in. ToTextElement looks up the
 * cell in the context's data source, falling back to the original text, and shows it as a centred
 * inline TextBlock.
 */
using Velmetix.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;

namespace Cocktail.ViewModel.Markup
{
  public class DataViewModel : InlineViewModel
  {
    string m_columnHeader;
    string m_originalText;
    MarkupContext m_context;

    public static DataViewModel FromMarkup(XmlReader reader, MarkupContext context)
    {
      DataViewModel vm = new DataViewModel()
      {
        m_context = context
      };
      
      if (reader.HasAttributes)
      {
        int count = reader.AttributeCount;

        for(int i = 0; i < count; i++)
        {
          reader.MoveToAttribute(i);

          switch(reader.Name)
          {
            case "ColumnHeader":
              vm.m_columnHeader = reader.Value;
              break;
            case "OriginalText":
              vm.m_originalText = reader.Value;
              break;
          }
        }

        // Reset reader position back to item
        reader.MoveToElement();
      }

      // Consumes any child content so the caller's reader moves past this element; those children
      // are ignored.
      if (!reader.IsEmptyElement)
      {
        reader.ReadSubtree().Close();
      }

      return vm;
    }

    public override FrameworkContentElement ToTextElement()
    {
      // Attempt to find value from the DataSource
      string value = m_originalText;
      // The lookup needs a data source, an item id and a column header; when it runs, a null or
      // non-string cell replaces the original text.
      if(m_context != null && m_context.DataSource != null && m_context.ItemId != null && !string.IsNullOrEmpty(m_columnHeader))
      {
        value = m_context.DataSource.GetCell(m_columnHeader, m_context.ItemId, m_context.Language, true) as string;
      }

      if (!string.IsNullOrEmpty(value))
      {
        InlineUIContainer container = new InlineUIContainer(new TextBlock { Text = value });
        container.BaselineAlignment = BaselineAlignment.Center;
        return container;
      }
      else return null;
    }
  }
}
