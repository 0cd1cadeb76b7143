/*
 * User control for editing a list of mappings from column values to layouts. When its data context
 * is a property holding an observable collection of mapping models, it wraps that collection in a
 * synced collection of row items that share the property's undo context. The add and remove
 * buttons then change that collection. A filter hides the index and name columns from the column
 * list. Each layout pass stretches the last grid column to fill the remaining width and publishes
 * the available width as TotalWidth.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Cocktail.Model.Data;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ColumnValueMappingView.xaml
    /// </summary>
    public sealed partial class ColumnValueMappingView : UserControl
    {

        IUndoContext _undoContext;
        bool loaded = false;
        public ColumnValueMappingView()
        {
            InitializeComponent();
            // The loaded flag stops the handler from re-entering while RefreshColumnsWidth resizes
            // a column, and it is cleared afterwards so later layout passes still refresh.
            columnListView.LayoutUpdated +=
                (sender, e) => {
                    if (!loaded)
                    {
                        loaded = true;
                        RefreshColumnsWidth(columnListView);
                        loaded = false;
                    }
                };
        }

        public static readonly DependencyProperty TotalWidthProperty = DependencyProperty.Register(nameof(TotalWidth), typeof(double), typeof(ColumnValueMappingView), new PropertyMetadata(0d));

        public double TotalWidth
        {
            get { return (double)GetValue(TotalWidthProperty); }
            internal set { SetValue(TotalWidthProperty, value); }
        }

        /// <summary>
        /// Example: a parent 400 wide with padding of 10 on each side leaves 400 − 25 = 375. With
        /// other columns of 100 and 150, the last column gets 125 and TotalWidth becomes 375. If
        /// the other columns already exceed that space, the last column keeps its width. At least
        /// one column is expected.
        /// </summary>
        private void RefreshColumnsWidth(ListView listView)
        {
            if (listView.View is GridView GridView && VisualTreeHelper.GetParent(listView) is FrameworkElement Container)
            {

                double WidthCanvas = 0;
                if (Container is Control ControlContainer)
                {
                    WidthCanvas = ControlContainer.Padding.Left + ControlContainer.Padding.Right;
                }

                // A fixed 5 units is taken off in addition to the padding, which only counts when
                // the parent is a Control.
                WidthCanvas += 5;

                double ActualWidth = Container.ActualWidth - WidthCanvas;

                double TotalWidthBackup = ActualWidth;
                for (int i = 0; i < GridView.Columns.Count - 1; ++i)
                {
                    ActualWidth -= GridView.Columns[i].ActualWidth;
                }

                if (ActualWidth >= 0)
                {
                    GridView.Columns[GridView.Columns.Count - 1].Width = ActualWidth;
                }

                TotalWidth = TotalWidthBackup;
            }
        }

        private void AddColumnToLayoutMapButton_Click(object sender, RoutedEventArgs e)
        {
            if (ColumnValueToLayoutMapCollection != null)
            {
                ColumnValueToLayoutMapCollection.Add(new ColumnValueToLayoutMap());
            }
        }

        public SyncedCollection<ColumnValueMapItem> ColumnValueToLayoutMapCollection
        {
            get { return (SyncedCollection<ColumnValueMapItem>)GetValue(ColumnValueToLayoutMapCollectionProperty); }
            set { SetValue(ColumnValueToLayoutMapCollectionProperty, value); }
        }

        public static readonly DependencyProperty ColumnValueToLayoutMapCollectionProperty =
            DependencyProperty.Register(nameof(ColumnValueToLayoutMapCollection), typeof(SyncedCollection<ColumnValueMapItem>), typeof(ColumnValueMappingView), new PropertyMetadata(null));

        /// <summary>
        /// The clicked element's DataContext identifies the row, and its wrapped model is removed.
        /// The event is marked handled even when nothing was removed.
        /// </summary>
        private void RemoveColumnToLayoutMapButton_Click(object sender, RoutedEventArgs e)
        {
            if (ColumnValueToLayoutMapCollection != null)
            {
                if (e.OriginalSource is FrameworkElement FrameworkElement &&
                    FrameworkElement.DataContext is ColumnValueMapItem Template)
                {
                    ColumnValueToLayoutMapCollection.Remove(Template.Model);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Reads DataContext rather than e.NewValue, and any other context leaves the current
        /// collection in place. The factory builds one row item per mapping model with the stored
        /// undo context and returns null for anything else.
        /// </summary>
        private void ExcelDataSourceSetting_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is Property Template)
            {
                if (Template[nameof(DataSourceLayoutMap.ColumnToLayoutMap)].Value is ObservableCollection<ColumnValueToLayoutMap> Collection)
                {
                    _undoContext = Template.UndoContext;
                    ColumnValueToLayoutMapCollection = new SyncedCollection<ColumnValueMapItem>(Collection, _undoContext,
                        (csm) =>
                        {
                            if (csm is ColumnValueToLayoutMap ColumnValueToLayout)
                            {
                                return new ColumnValueMapItem(ColumnValueToLayout, _undoContext);
                            }
                            return null;
                        });
                }
            }
        }

        /// <summary>
        /// Hides items that are not a DataSourceColumn, and columns whose header equals "Index" or
        /// DataSource.nameColumn under an exact, case-sensitive comparison.
        /// </summary>
        private void _ColumnCollectionList_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is DataSourceColumn Column)
            {
                if (Column.Header.Equals("Index"))
                {
                    e.Accepted = false;
                    return;
                }
                if (Column.Header.Equals(DataSource.nameColumn))
                {
                    e.Accepted = false;
                    return;
                }
                e.Accepted = true;
            }
            else
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Row view model pairing one mapping model with an undo context; the remove button uses
        /// its Model to find the entry to delete.
        /// </summary>
        public sealed class ColumnValueMapItem : ViewModelBase
        {
            public ColumnValueMapItem(ColumnValueToLayoutMap model, IUndoContext undoContext) :
                base(model, undoContext)
            {
                Model = model;
            }

            ColumnValueToLayoutMap _Model;
            public ColumnValueToLayoutMap Model
            {
                get { return _Model; }
                protected set
                {
                    _Model = value;
                }
            }
        }
    }
}
