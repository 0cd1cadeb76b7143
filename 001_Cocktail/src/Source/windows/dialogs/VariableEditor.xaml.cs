/*
 * A control that lists data-source columns through a filtered collection view, with two flags that
 * can hide the variant column and the internal column. When its data context becomes a Property
 * owned by a DataSource, it subscribes to that source's Columns collection. Each change there
 * refreshes the ListCollectionViews inside the items host's CompositeCollection so the filter is
 * applied again.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Velmetix.Core;
using Cocktail.Model.Data;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for VariableEditor.xaml
    /// </summary>
    public sealed partial class VariableEditor : UserControl
    {
        /// <summary>
        /// Both flags default to true, so by default neither special column is hidden.
        /// </summary>
        public static readonly DependencyProperty AllowVariantColumnProperty = DependencyProperty.Register(nameof(AllowVariantColumn), typeof(bool), typeof(VariableEditor), new PropertyMetadata(true));

        public bool AllowVariantColumn
        {
            get => (bool)GetValue(AllowVariantColumnProperty);
            set => SetValue(AllowVariantColumnProperty, value); 
        }

        public static readonly DependencyProperty AllowDataSourceColumnProperty = DependencyProperty.Register(nameof(AllowDataSourceColumn), typeof(bool), typeof(VariableEditor), new PropertyMetadata(true));

        public bool AllowDataSourceColumn
        {
            get => (bool)GetValue(AllowDataSourceColumnProperty);
            set => SetValue(AllowDataSourceColumnProperty, value);
        }

        public VariableEditor()
        {
            InitializeComponent();
        }
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a Property whose Owner is a DataSource is watched; any other data context adds
            // no subscription.
            if (e.NewValue is Property property && property.Owner is DataSource source)
            {
                source.Columns.CollectionChanged += VariableCollection_Changed;
            }
        }
        private void VariableCollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is DataSourceColumn column)
            {
                // Columns are matched by header text against resource strings;
                // AllowDataSourceColumn governs the column whose header is the internal-column
                // string.
                if (column.Header.Equals(Cocktail.Properties.DataStrings.VariantColumn) && !AllowVariantColumn)
                {
                    e.Accepted = false;
                    return;
                }
                if (column.Header.Equals(Cocktail.Properties.DataStrings.InternalColumn) && !AllowDataSourceColumn)
                {
                    e.Accepted = false;
                    return;
                }
                e.Accepted = true;
                return;
            }
            // Items that are not a DataSourceColumn are rejected.
            e.Accepted = false;
            return;
        }
        private void VariableCollection_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only ListCollectionView containers inside a CompositeCollection are refreshed; any
            // other ItemsSource shape leaves the view unchanged.
            if (ItemsHost.ItemsSource is CompositeCollection collection)
            {
                foreach(object item in collection)
                {
                    if (item is CollectionContainer container)
                    {
                        if (container.Collection is ListCollectionView view)
                        {
                            ((CollectionView)view).Refresh();
                        }
                    }
                }
            }
        }
    }
}
