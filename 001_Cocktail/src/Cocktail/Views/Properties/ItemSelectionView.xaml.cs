/*
 * Code-behind for an item selection control whose data context is expected to be a
 * DataSourceViewModel. When the data context becomes one, the view subscribes to its undo
 * context's StateChanged event, so both editors re-resolve their layout after every undo-state
 * change. Selection changes in the items list are copied onto the item view models' IsSelected
 * flags.
 */
#nullable enable
using System;
using System.Windows;
using System.Windows.Controls;
using Cocktail.ViewModel;

namespace App.Views
{
    public sealed partial class ItemSelectionView : UserControl
    {
        public ItemSelectionView() {
            InitializeComponent();
        }

        private void OnUndoContextStateChanged(
            Object? sender,
            EventArgs e) {
            if (this.DataContext is DataSourceViewModel)
            {
                this.PrimaryEditor.ResolveLayout();
                this.SecondaryEditor.ResolveLayout();
            }
        }

        private void OnDataContextChanged(
            Object sender,
            DependencyPropertyChangedEventArgs e) {
            if (this.DataContext is DataSourceViewModel viewModel)
            {
                viewModel.UndoContext.StateChanged += OnUndoContextStateChanged;
            }
        }

        private void ItemsList_SelectionChanged(
            Object sender,
            SelectionChangedEventArgs e) {
            if (this.DataContext is DataSourceViewModel)
            {
                // Only single-item additions or removals are copied; changes of several items at
                // once, such as a range selection, leave IsSelected untouched.
                if (e.AddedItems.Count == 1)
                {
                    if (e.AddedItems[0] is DataSourceItemViewModel addedItem)
                    {
                        addedItem.IsSelected = true;
                    }
                }
                if (e.RemovedItems.Count == 1)
                {
                    if (e.RemovedItems[0] is DataSourceItemViewModel removedItem)
                    {
                        removedItem.IsSelected = false;
                    }
                }
            }
        }
    }
}
