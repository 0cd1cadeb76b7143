/*
 * Holds one table cell: an optional text alignment read from the element's attributes and the
 * block content read by ReadBlocks. ToTextElement turns these into a WPF TableCell, applying the
 * alignment only for the three recognised values and adding each converted block in order.
 */
namespace Cocktail.ViewModel.Markup
{
    using System.Collections.ObjectModel;
    using System.Windows.Documents;
    using System.Xml;
    using System.Windows;


    public class TableCellViewModel : MarkupParser
    {
        /// <summary>
        /// Raw attribute text, kept unparsed until ToTextElement; null or empty means no alignment
        /// is applied.
        /// </summary>
        private string _textAlignment;
        private ObservableCollection<BlockViewModel> _blocks;

        public TableCellViewModel()
        {
        }

        public ObservableCollection<BlockViewModel> Blocks
        {
            get { return _blocks; }
            set
            {
                _blocks = value;
                OnPropertyChanged(nameof(Blocks));
            }
        }

        public static TableCellViewModel FromMarkup(XmlReader reader, MarkupContext context)
        {
            var model = new TableCellViewModel();

            if (reader.HasAttributes)
            {
                var count = reader.AttributeCount;

                // Read TextAlignment
                for (int i = 0; i < count; i++)
                {
                    reader.MoveToAttribute(i);

                    // Only this exact lowercase name is matched, and all other attributes are
                    // ignored.
                    if (reader.Name == "textalignment")
                    {
                        model._textAlignment = reader.Value;
                    }
                }

                // Returns to the element node so ReadBlocks can read the cell's children.
                reader.MoveToElement();
            }

            model.Blocks = ReadBlocks(reader, context);

            return model;
        }

        public override FrameworkContentElement ToTextElement()
        {
            TableCell cell = new TableCell();

            // Apply text alignment
            if (!string.IsNullOrEmpty(_textAlignment))
            {
                // Matching is exact and case-sensitive: "center", "left" and "right" are mapped,
                // while "Center" or "justify" leave the cell's default alignment.
                if (_textAlignment == "center")
                    cell.TextAlignment = TextAlignment.Center;

                if (_textAlignment == "left")
                    cell.TextAlignment = TextAlignment.Left;

                if (_textAlignment == "right")
                    cell.TextAlignment = TextAlignment.Right;
            }

            foreach (var item in Blocks)
            {
                // Every block must convert to a Block. There is no null check here, so the result
                // is added as returned.
                Block block = (Block)item.ToTextElement();
                cell.Blocks.Add(block);
            }

            return cell;
        }
    }
}
