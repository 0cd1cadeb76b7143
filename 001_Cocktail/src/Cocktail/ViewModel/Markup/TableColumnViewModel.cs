/*
 * Reads a col element's width attribute and turns it into a WPF TableColumn width. The text is
 * stored raw during parsing and only interpreted in ToTextElement. There, a trailing % becomes a
 * star weight, a trailing em becomes a binding on the enclosing Table's FontSize, and a plain
 * number becomes a fixed width.
 */
namespace Cocktail.ViewModel.Markup
{
    using System.Collections.Generic;
    using System.Windows.Documents;
    using System.Xml;
    using System.Windows;
    using System.Windows.Data;


    public class TableColumnViewModel : MarkupParser
    {
        private string _width;

        public TableColumnViewModel()
        {
        }

        public static TableColumnViewModel FromMarkup(XmlReader reader, MarkupContext context)
        {
            var model = new TableColumnViewModel();

            if (reader.HasAttributes)
            {
                var count = reader.AttributeCount;

                // Read Width
                for (int i = 0; i < count; i++)
                {
                    reader.MoveToAttribute(i);

                    if (reader.Name == "width")
                    {
                        model._width = reader.Value;
                    }
                }

                reader.MoveToElement();
            }

            // Any content inside a col element is skipped by reading and closing a subtree, which
            // leaves the reader on the element's end tag so the table's read loop continues after
            // it. An empty element needs no skipping.
            if (!reader.IsEmptyElement)
            {
                reader.ReadSubtree().Close();
            }

            return model;
        }

        public override FrameworkContentElement ToTextElement()
        {
            TableColumn column = new TableColumn();

            if (!string.IsNullOrEmpty(_width))
            {
                if (_width.EndsWith("%"))
                {
                    double number;
                    // Strips the % and uses the number as a star weight: "30%" gives 30*. Weights
                    // are relative, so a "30%" and a "60%" column split the width 1:2 whatever
                    // their sum.
                    if (double.TryParse(_width.Remove((_width.Length - 1), 1), out number))
                    {
                        column.Width = new GridLength(number, GridUnitType.Star);
                    }
                    else
                    {
                        // Text such as "wide%" that does not parse falls back to a single star
                        // share.
                        column.Width = new GridLength(1, GridUnitType.Star);
                    }
                }

                else if (_width.EndsWith("em"))
                {
                    // Dynamically multipliy the font size by the given amount to determine
                    // the final width of the column.

                    Binding binding = new Binding("FontSize")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Table), 1),
                    };

                    // The binding finds the nearest Table ancestor and reads its FontSize, so the
                    // column width follows that table's font size as it changes.
                    double number;
                    // Strips the two-letter suffix, so "3em" passes 3.0 as the converter
                    // parameter; an unparsable prefix passes 1.0.
                    if (double.TryParse(_width.Remove((_width.Length - 2), 2), out number))
                    {
                        binding.ConverterParameter = number;
                    }
                    else
                    {
                        binding.ConverterParameter = 1.0;
                    }

                    binding.Converter = new FontHeightMultiplierConverter();

                    column.SetBinding(TableColumn.WidthProperty, binding);
                }

                else
                {
                    double number;
                    // No recognised suffix: "120" gives a fixed width of 120 device-independent
                    // units, while text such as "10px" fails to parse and the column keeps its
                    // default width.
                    if (double.TryParse(_width, out number))
                    {
                        column.Width = new GridLength(number);
                    }
                }
            }

            return column;
        }
    }
}
