/*
 * Column picker whose combo box lists data source columns through a filtered view. The filter
 * drops items that are not columns and can hide the Variants and Name standard columns through two
 * flags that default to true. When the DataContext becomes a Property owned by a DataSource, the
 * control listens for changes to that source's column list. After each change it refreshes every
 * filtered view inside the combo's CompositeCollection, so the filter runs again on the new
 * columns.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Cocktail.Model.Data;
using Velmetix.Core;

namespace Cocktail.View
{
    /// <summary>
    /// SelectColumnControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ColumnSelectionControl : UserControl
    {
        public ColumnSelectionControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty AllowVariantColumnProperty = 
            DependencyProperty.Register(
                nameof(AllowVariantColumn),
                typeof(bool),
                typeof(ColumnSelectionControl),
                new PropertyMetadata(true));
        public bool AllowVariantColumn { get => (bool)GetValue(AllowVariantColumnProperty); set => SetValue(AllowVariantColumnProperty, value); }

        public static readonly DependencyProperty AllowDataSourceColumnProperty = 
            DependencyProperty.Register(
                nameof(AllowDataSourceColumn),
                typeof(bool),
                typeof(ColumnSelectionControl),
                new PropertyMetadata(true));
        public bool AllowDataSourceColumn { get => (bool)GetValue(AllowDataSourceColumnProperty); set => SetValue(AllowDataSourceColumnProperty, value); }


        private void ColumnSelectionSource_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is DataSourceColumn column)
            {
                // AllowVariantColumn false removes only the column whose header equals
                // StandardColumns.Variants, and AllowDataSourceColumn false removes only the
                // StandardColumns.Name column; every other column is accepted.
                if (column.Header.Equals(StandardColumns.Variants) && !AllowVariantColumn)
                {
                    e.Accepted = false;
                    return;
                }

                if (column.Header.Equals(StandardColumns.Name) && !AllowDataSourceColumn)
                {
                    e.Accepted = false;
                    return;
                }

                e.Accepted = true;
            }
            else
            {
                e.Accepted = false;
                return;
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is Property property
                && property.Owner is DataSource dataSource)
            {
                dataSource.Columns.CollectionChanged += DataSource_Columns_CollectionChanged;
            }
        }

        private void DataSource_Columns_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // The refresh is queued on the application dispatcher instead of running inside the
            // change notification, so it runs on the UI thread after the collection change has
            // finished.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var source = ColumnSelectCombo.ItemsSource as CompositeCollection;
                if (source != null)
                {
                    foreach(var obj in source)
                    {
                        // Only containers that wrap a CollectionView are refreshed; other entries
                        // of the CompositeCollection are left alone.
                        if (obj is CollectionContainer collectionContainer
                            && collectionContainer.Collection is CollectionView collection)
                        {
                            collection.Refresh();
                        }
                    }
                }
            });
        }
    }
}
