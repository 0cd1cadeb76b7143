using Velmetix.Core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections;

namespace Velmetix.Controls
{
    /// <summary>
    /// Interaction logic for CollectionDetailsDialog.xaml
    /// </summary>
    public partial class CollectionDetailsDialog : Window
    {
        public CollectionDetailsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null or non-IList DataContext leaves the current ItemsCollection untouched.
        /// </summary>
        private void CollectionDetailsDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If incoming data context is a collection, accept it so it can be modified.
            if (DataContext is IList collection)
            {
                DetailsControl.ItemsCollection = collection;
            }
        }
    }
}
