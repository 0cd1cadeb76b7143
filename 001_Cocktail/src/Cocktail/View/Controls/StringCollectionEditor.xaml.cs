/*
 * Edits a list of StringWrapper values held in the Value of a Property that arrives as
 * DataContext. When the DataContext becomes such a Property, the list is wrapped in a
 * SyncedCollection of StringItemViewModel that shares the Property's undo context. The add and
 * remove handlers change the list only through that synced collection.
 */
using Velmetix.Core;
using Velmetix.Core.Undo;
using System.Collections.ObjectModel;
using System.Windows;
using Cocktail.Model;
using System.Windows.Controls;

namespace App.Views
{
    public sealed partial class StringCollectionEditor : UserControl
    {
        public StringCollectionEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Taken from the Property before the SyncedCollection is built, because
        /// CreateItemViewModel reads it for every item.
        /// </summary>
        IUndoContext undoContext;

        public static readonly DependencyProperty StringWrapperCollectionProperty = DependencyProperty.Register(ResourceStrings.Lookup(66534312), typeof(SyncedCollection<StringItemViewModel>), typeof(StringCollectionEditor), new PropertyMetadata(null));

        public SyncedCollection<StringItemViewModel> StringWrapperCollection
        {
            get { return (SyncedCollection<StringItemViewModel>)GetValue(StringWrapperCollectionProperty); }
            set { SetValue(StringWrapperCollectionProperty, value); }
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            if (this.StringWrapperCollection != null)
            {
                // Passes a new model object, not a view model, to the synced collection.
                StringWrapperCollection.Add(new StringWrapper());
            }
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // The row is found through the DataContext of the clicked element, and the item is
            // removed by its model.
            if (this.StringWrapperCollection != null && e.OriginalSource is FrameworkElement element && element.DataContext is StringItemViewModel swvm)
            {
                StringWrapperCollection.Remove(swvm.Model);
            }
            // Marked handled even when nothing was removed.
            e.Handled = true;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext leaves the previous collection and undo context in place.
            if (this.DataContext is Property property && property.Value is ObservableCollection<StringWrapper> collection)
            {
                undoContext = property.UndoContext;
                
                StringWrapperCollection = new SyncedCollection<StringItemViewModel>(collection, undoContext, CreateItemViewModel);
            }
        }

        private StringItemViewModel CreateItemViewModel(object value)
        {
            if (value is StringWrapper model)
            {
                return new StringItemViewModel(model, undoContext);
            }

            // Values that are not StringWrapper produce no view model.
            return null;
        }

        /// <summary>
        /// Per-item view model that keeps its StringWrapper so that OnRemoveClick can remove an
        /// item by model.
        /// </summary>
        public sealed class StringItemViewModel : ViewModelBase
        {
            private StringWrapper m_model;
            public StringItemViewModel(StringWrapper model, IUndoContext undoContext) : base(model, undoContext)
            {
                this.Model = model;
            }

            public StringWrapper Model
            {
                get => this.m_model;
                protected set => this.m_model = value;
            }

        }
    }
}
