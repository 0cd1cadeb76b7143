/*
 * Code-behind whose list elements have a pair of data-source id and ListCollectionView as
 * DataContext. Its Loaded handlers look the id up among the project's data sources, then set the
 * header text and build a GridView with one column per shown data-source column. The wheel and
 * bring-into-view handlers stop the inner lists from scrolling themselves and pass the wheel to
 * the enclosing element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Cocktail.ViewModel;
using ListView = System.Windows.Controls.ListView;

namespace Cocktail.View
{
    public partial class SetDetailsMode
    {
        public SetDetailsMode()
        {
            InitializeComponent();
        }

        // update expander header with data source name

        private void OnTextBlockLoaded(object sender, EventArgs e)
        {
            // When no data source matches the key, the TextBlock keeps its existing text.
            var tb = sender as TextBlock;
            if (tb.DataContext is KeyValuePair<string, ListCollectionView> kvp)
            {
                var ds = Globals.Instance.MainWindowVM.Project.DataSources.FirstOrDefault(s => s.Model.UniqueId == kvp.Key);
                if (ds != null)
                {
                    tb.Text = ds.Name;
                }
            }
        }

        // dynamic listview layout per data source

        private void OnListViewLoaded(object sender, EventArgs e)
        {
            var list = sender as ListView;
            if (list.DataContext is not KeyValuePair<string, ListCollectionView> kvp)
            {
                return;
            }
            var ds = Globals.Instance.MainWindowVM.Project.DataSources.FirstOrDefault(s => s.Model.UniqueId == kvp.Key);

            if (ds != null)
            {
                // A new GridView is built on each Loaded event, replacing any earlier View.
                var gv = new GridView();

                // Leading fixed 90-unit column with an empty header, rendered by the
                // favourite-icon template from resources.
                gv.Columns.Add(new GridViewColumn
                {
                    Header = string.Empty,
                    Width = 90,
                    CellTemplate = (DataTemplate)FindResource("FavoriteIconCellTemplate")
                });

                foreach (var kvp2 in ds.Model.Columns)
                {
                    var h = kvp2.Value.Header;
                    // always show the source row column, but hide the
                    // editor-internal metadata columns
                    bool isMetadata = h.StartsWith("@", StringComparison.Ordinal) || h.EndsWith("@", StringComparison.Ordinal);
                    if (h == Model.Layout.SpreadsheetProtocol.SourceRowHeader || !isMetadata)
                    {
                        // Width NaN auto-sizes the column. Each cell binds through the row item's
                        // DataSourceCellValues indexer keyed by header text, so a header Price
                        // binds DataSourceCellValues[Price].
                        gv.Columns.Add(new GridViewColumn
                        {
                            Header = h,
                            Width = Double.NaN,
                            DisplayMemberBinding = new Binding("DataSourceCellValues[" + h + "]")
                        });
                    }
                }

                list.View = gv;
            }
        }

        // helpers for smoother scrolling

        private void OnListPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender != null && !e.Handled)
            {
                // Handling the original stops the list's own scroll viewer from scrolling; a copy
                // raised on the logical parent lets the outer container scroll instead.
                e.Handled = true;
                // The copy keeps the device, timestamp and delta, and is routed as the bubbling
                // MouseWheelEvent with the list as its source.
                var mew = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent,
                    Source = sender
                };
                var par = ((Control)sender).Parent as UIElement;
                par.RaiseEvent(mew);
            }
        }

        void OnListRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Handling the request stops enclosing ScrollViewers from scrolling to the element
            // that asked to be brought into view.
            if (!e.Handled)
            {
                e.Handled = true;
            }
        }
    }
}
