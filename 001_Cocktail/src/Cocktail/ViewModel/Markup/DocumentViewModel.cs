/*
 * Parses a markup string into block view models. The text is wrapped in a root element and
 * carriage-return line ends become <break/> elements. Control characters that XML forbids are
 * removed, and any '&' that does not start a known entity or character reference is escaped.
 * ReadBlocks then parses the result from an in-memory stream. On a parse failure, the error is
 * logged only when the context asks for it, and the document is returned with its initial empty
 * Blocks.
 */
using Cocktail.Model;
using Velmetix.Core;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using System.Xml.Serialization;

namespace Cocktail.ViewModel.Markup
{
  public class DocumentViewModel : MarkupParser
  {
    ObservableCollection<BlockViewModel> m_blocks = new ObservableCollection<BlockViewModel>();

    public ObservableCollection<BlockViewModel> Blocks { get { return m_blocks; } set { m_blocks = value; OnPropertyChanged("Blocks"); } }

    public static DocumentViewModel FromMarkup(string text, MarkupContext context)
    {
      DocumentViewModel vm = new DocumentViewModel();

      string markup = "<root>" + text + "</root>";
      // "\r\n" is replaced before a lone "\r" so that one line end gives one break; plain "\n" is
      // left alone.
      markup = markup.Replace("\r\n", "<break/>").Replace("\r", "<break/>");
      markup = System.Text.RegularExpressions.Regex.Replace(markup, "[\\x00-\\x08\\x0B\\x0C\\x0E-\\x1F]", string.Empty);
      markup = System.Text.RegularExpressions.Regex.Replace(markup, "&(?!(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)", "&amp;");

      using (MemoryStream ms = new MemoryStream())
      {
        var writer = new StreamWriter(ms);
        writer.Write(markup);
        writer.Flush();

        ms.Position = 0;

        using (XmlReader reader = XmlReader.Create(ms))
        {
          try
          {
            vm.Blocks = ReadBlocks(reader, context);
          }
          catch (Exception)
          {
            if(context.ReportErrors)
            {
              Globals.Instance.Log.Error("Parsing error. " + context.Describe() + ". Markup Text: " + text);
            }
          }
        }
      }

      return vm;
    }

    public override FrameworkContentElement ToTextElement()
    {
      throw new NotImplementedException();
    }
  }
}
