/*
 * Builds a WPF Table from a table element. FromMarkup reads the cellspacing attribute, then
 * ReadTable walks the element's children, collecting tr elements as rows and col elements as
 * column definitions. ToTextElement adds the columns to Table.Columns, places all rows into a
 * single TableRowGroup, and applies cellspacing only if it parses as a number. Rows and columns
 * are kept in separate lists, so how they are interleaved in the markup does not matter, only
 * their order within each kind.
 */
namespace Cocktail.ViewModel.Markup
{
    using System.Collections.Generic;
    using System.Windows.Documents;
    using System.Xml;
    using System.Windows;
    using System.Printing;


    public class TableViewModel : BlockViewModel
    {
        /// <summary>
        /// The spacing between cells in the table.
        /// </summary>
        private string _cellSpacing;

        /// <summary>
        /// The rows that make up the table.
        /// </summary>
        private readonly List<TableRowViewModel> _rows = new List<TableRowViewModel>();

        /// <summary>
        /// The columns that make up the table.
        /// </summary>
        private readonly List<TableColumnViewModel> _columns = new List<TableColumnViewModel>();

        public TableViewModel()
        {
        }

        /// <summary>
        /// Fills the given table's lists from the reader, which must be on the table element. Both
        /// lists are cleared first, so reading into the same instance again replaces rather than
        /// appends. An empty table element ends the method with both lists empty.
        /// </summary>
        protected static void ReadTable(XmlReader reader, TableViewModel table, MarkupContext context)
        {
            try
            {
                var done = reader.IsEmptyElement;

                table._rows.Clear();
                table._columns.Clear();

                // The loop stops at the first EndElement, taken as the table's own closing tag.
                // Row and column parsers leave the reader on their own end tags, so a nested row's
                // closing tag does not end the table.
                while (!done && reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:

                            switch (reader.Name)
                            {
                                // <tr>
                                case "tr":
                                    table._rows.Add(TableRowViewModel.FromMarkup(reader, context));
                                    break;

                                // <col>
                                case "col":
                                    table._columns.Add(TableColumnViewModel.FromMarkup(reader, context));
                                    break;

                                default:
                                    // Unrecognised children are logged regardless of ReportErrors
                                    // and skipped as a whole subtree.
                                    Globals.Instance.Log.Error(Cocktail.ViewModel.Markup.MarkupStrings.ParserUnsupported + reader.Name + Cocktail.ViewModel.Markup.MarkupStrings.ParserIn + context.Describe() + MarkupStrings.ParserIgnore);
                                    reader.ReadSubtree().Close();
                                    break;
                            }
                            break;

                        case XmlNodeType.EndElement:
                            done = true;
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception ends reading, but rows and columns read so far stay in the lists.
                if (context.ReportErrors)
                    Globals.Instance.Log.Error(MarkupStrings.ParserFail + context.Describe() + MarkupStrings.ParserListParse, ex);
            }
        }

        public static TableViewModel FromMarkup(XmlReader reader, MarkupContext context)
        {
            var model = new TableViewModel();

            if (reader.HasAttributes)
            {
                var count = reader.AttributeCount;

                // Read CellSpacing
                for (int i = 0; i < count; i++)
                {
                    reader.MoveToAttribute(i);

                    if (reader.Name == "cellspacing")
                    {
                        // Stored as text; parsing waits until ToTextElement.
                        model._cellSpacing = reader.Value;
                    }
                }

                // Returns to the element node so ReadTable can check IsEmptyElement and read the
                // children.
                reader.MoveToElement();
            }

            ReadTable(reader, model, context);

            return model;
        }

        public override FrameworkContentElement ToTextElement()
        {
            Table table = new Table();

            // Apply the CellSpacing property
            if (!string.IsNullOrEmpty(_cellSpacing))
            {
                double number;
                // "4" gives a cell spacing of 4, while an unparsable value leaves the Table's
                // default.
                if (double.TryParse(_cellSpacing, out number))
                {
                    table.CellSpacing = number;
                }
            }

            // Create the row group to house all the table's rows.

            TableRowGroup group = new TableRowGroup();

            // Add the table's columns.

            foreach (var item in _columns)
            {
                // Columns are added in markup order, so the first col element describes the first
                // column.
                TableColumn column = (TableColumn)item.ToTextElement();
                table.Columns.Add(column);
            }

            foreach (var item in _rows)
            {
                TableRow row = (TableRow)item.ToTextElement();
                group.Rows.Add(row);
            }

            // The group is added after it is filled, so the table holds exactly one row group
            // containing every row.
            table.RowGroups.Add(group);

            return table;
        }
    }
}
