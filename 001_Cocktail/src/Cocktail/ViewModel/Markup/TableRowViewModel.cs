/*
 * Reads a tr element into a list of cell view models and converts them into a WPF TableRow.
 * ReadCells walks the element's direct children, sends cell and td elements to
 * TableCellViewModel.FromMarkup, and skips anything else. ToTextElement converts each cell in the
 * order it was read.
 */
namespace Cocktail.ViewModel.Markup
{
    using System.Collections.ObjectModel;
    using System.Windows.Documents;
    using System.Xml;
    using System.Windows;


    public class TableRowViewModel : MarkupParser
    {
        private ObservableCollection<TableCellViewModel> _cells;

        public TableRowViewModel()
        {
        }

        public ObservableCollection<TableCellViewModel> Cells
        {
            get { return _cells; }
            set
            {
                _cells = value;
                OnPropertyChanged(nameof(Cells));
            }
        }

        /// <summary>
        /// The reader must be on the row element. For a self-closing row, done starts true and an
        /// empty collection is returned without reading further.
        /// </summary>
        protected static ObservableCollection<TableCellViewModel> ReadCells(XmlReader reader, MarkupContext context)
        {
            var cells = new ObservableCollection<TableCellViewModel>();

            try
            {
                var done = reader.IsEmptyElement;
                // The first EndElement seen is taken as the row's own closing tag. Each child
                // parser must therefore leave the reader on its own end tag, or on the element if
                // it is empty; otherwise the row would end early.
                while (!done && reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:

                            switch (reader.Name)
                            {
                                // Both element names are accepted and parsed the same way.
                                case "cell":
                                case "td":
                                    cells.Add(TableCellViewModel.FromMarkup(reader, context));
                                    break;

                                default:
                                    // Unknown elements are logged even when ReportErrors is off.
                                    // Their whole subtree is skipped so that nested tags are not
                                    // read as row content.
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
                // An exception ends the loop, but cells parsed before it are still returned,
                // giving a partial row instead of nothing.
                if (context.ReportErrors)
                    Globals.Instance.Log.Error(MarkupStrings.ParserFail + context.Describe() + MarkupStrings.ParserTableParse, ex);
            }

            return cells;
        }

        public static TableRowViewModel FromMarkup(XmlReader reader, MarkupContext context)
        {
            return new TableRowViewModel()
            {
                Cells = ReadCells(reader, context)
            };
        }

        public override FrameworkContentElement ToTextElement()
        {
            TableRow row = new TableRow();

            foreach (var item in Cells)
            {
                // Each cell view model yields a TableCell, which is added to the row in reading
                // order.
                TableCell cell = (TableCell)item.ToTextElement();
                row.Cells.Add(cell);
            }

            return row;
        }
    }
}
