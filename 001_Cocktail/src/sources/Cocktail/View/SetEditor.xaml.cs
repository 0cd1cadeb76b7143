/*
 * Code-behind for a set editor control. It handles commands that raise or lower the count of
 * library entries and that reorder or clear the set, plus mouse drag-and-drop that moves an entry
 * within the set list. Each handler reads its SetViewModel from DataContext. A drag starts in
 * OnStartDrag, which records the dragged entry and raises InDragDrop. OnHandleDragOver then
 * records the entry under the cursor, and the drop handlers use both fields to remove and reinsert
 * the model, clear the flags and hide the main window's drag adorner. Bulk edits and drag moves
 * are wrapped in StartAtomicOperation and EndAtomicOperation on the undo context, and two
 * converters turn a thumbnail zoom into tile height and width.
 */
using Cocktail.Model;
using Cocktail.ViewModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Cocktail.View
{
    /// <summary>
    /// Interaction logic for SetEditor.xaml
    /// </summary>
    public partial class SetEditor : UserControl
    {
        public SetEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Zoom factor for thumbnails, defaulting to 1.0; the size converters below turn such a
        /// zoom into tile dimensions.
        /// </summary>
        public static readonly DependencyProperty ThumbnailZoomProperty =
          DependencyProperty.Register("ThumbnailZoom", typeof(double), typeof(SetEditor),
            new PropertyMetadata(1.0));

        public double ThumbnailZoom
        {
            get { return (double)this.GetValue(ThumbnailZoomProperty); }
            set { this.SetValue(ThumbnailZoomProperty, value); }
        }


        /// <summary>
        /// Last entry the cursor passed over during a drag. OnDrop_SetElement inserts the dragged
        /// model before it, and it is set back to null after a successful move or a cancelled drag.
        /// </summary>
        private SetElementViewModel dragOverItem_;
        /// <summary>
        /// Entry picked up in OnStartDrag; the drop handlers move its model and reset its
        /// IsInDragAndDrop flag.
        /// </summary>
        private SetElementViewModel dragItem_;

        private void OnFilterChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is not null)
            {
                SetViewModel setViewModel = this.DataContext as SetViewModel;

                // force reload libraryitems
                filteredSetLibrary_.SetCurrentValue(ContentControl.ContentProperty, null);
                // Assigning the same view model again would not count as a change, so Content is
                // first set to null and then back, which makes the presenter rebuild its content.
                filteredSetLibrary_.SetCurrentValue(ContentControl.ContentProperty, setViewModel);
            }
        }

        #region FilteredSetLibrary

        void OnCanAddOne(object sender, CanExecuteRoutedEventArgs e)
        {
            // Adding one is always allowed; OnAddOne itself ignores sources whose data context is
            // not a SetElementViewModel.
            e.CanExecute = true;
        }

        void OnAddOne(object sender, ExecutedRoutedEventArgs e)
        {
            // OriginalSource is the element that raised the command, so its DataContext identifies
            // which entry to change.
            if (e.OriginalSource is FrameworkElement feSender)
            {
                if (feSender.DataContext is SetElementViewModel setElementViewModel)
                {
                    setElementViewModel.Count += 1;
                }
            }
        }

        void OnCanAdd(object sender, CanExecuteRoutedEventArgs e)
        {
            SetViewModel setViewModel = this.DataContext as SetViewModel;
            if (setViewModel is not null)
            {
                // Add-all is enabled only when the filter leaves at least one library item; with
                // no view model CanExecute is left as it was.
                e.CanExecute = setViewModel.FilteredLibraryItems.Count > 0;
            }
        }

        void OnAddAll(object sender, ExecutedRoutedEventArgs e)
        {
            // add each 
            SetViewModel setViewModel = this.DataContext as SetViewModel;

            if (setViewModel is not null)
            {
                // The atomic operation groups all the increments so that a single undo reverts the
                // whole add-all.
                setViewModel.UndoContext.StartAtomicOperation();

                // The entries are copied first so the increments run over a fixed snapshot rather
                // than over the filtered collection that count changes may affect.
                List<SetElementViewModel> items = new List<SetElementViewModel>();
                foreach (SetElementViewModel set in setViewModel.FilteredLibraryItems)
                {
                    items.Add(set);
                }

                foreach (SetElementViewModel set in items)
                {
                    set.Count += 1;
                }

                setViewModel.UndoContext.EndAtomicOperation();
            }
        }

        void OnCanSubCount(object sender, CanExecuteRoutedEventArgs e)
        {

            if (e.OriginalSource is FrameworkElement feSender)
            {
                if (feSender.DataContext is SetElementViewModel setElementViewModel)
                {
                    // A missing property bag or count entry reads as not executable through the
                    // null-conditional lookups, and a count of 0 also disables the command, so it
                    // cannot take a count below zero.
                    e.CanExecute = setElementViewModel.Properties?[SetElement.countProperties]?.Value is int count && count > 0;
                }
            }
        }

        void OnSubCount(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement feSender)
            {
                if (feSender.DataContext is SetElementViewModel setElementViewModel)
                {
                    setElementViewModel.Count -= 1;
                }
            }
        }


        #endregion

        #region SetThumbnail

        void OnCanMoveItemDown(object sender, CanExecuteRoutedEventArgs e)
        {
            SetViewModel setViewModel = this.DataContext as SetViewModel;
            if (setViewModel is not null)
            {
                if (setItems_.SelectedItem is SetElementViewModel sevm)
                {
                    // Enabled unless the selection is already last: with 3 items and the selection
                    // at index 2, 2 < 2 is false.
                    e.CanExecute = (setViewModel.SetItems.IndexOf(sevm.Model) < (setViewModel.SetItems.Count - 1));
                    return;
                }
            }

            // No view model or no selected SetElementViewModel disables the command.
            e.CanExecute = false;

        }

        void OnExcuteMoveItemDown(object sender, ExecutedRoutedEventArgs e)
        {
            SetViewModel setViewModel = this.DataContext as SetViewModel;
            if (setViewModel is not null)
            {
                if (setItems_.SelectedItem is SetElementViewModel sevm)
                {
                    int idx = setViewModel.SetItems.IndexOf(sevm.Model);
                    // Moves the model one place toward the end; the CanExecute check keeps idx + 1
                    // inside the list.
                    setViewModel.SetItems.Move(idx, idx + 1, typeof(SetElement));
                }
            }

            e.Handled = true;
        }

        void OnCanMoveItemUp(object sender, CanExecuteRoutedEventArgs e)
        {
            SetViewModel setViewModel = this.DataContext as SetViewModel;
            if (setViewModel is not null)
            {
                if (setItems_.SelectedItem is SetElementViewModel sevm)
                {
                    // Enabled unless the selection is at index 0, which keeps idx - 1 in the
                    // execute handler inside the list.
                    e.CanExecute = (setViewModel.SetItems.IndexOf(sevm.Model) > 0);
                    return;
                }
            }

            e.CanExecute = false;
        }

        void OnExecuteMoveItemUp(object sender, ExecutedRoutedEventArgs e)
        {
            SetViewModel setViewModel = this.DataContext as SetViewModel;
            if (setViewModel is not null)
            {
                if (setItems_.SelectedItem is SetElementViewModel sevm)
                {
                    int idx = setViewModel.SetItems.IndexOf(sevm.Model);
                    setViewModel.SetItems.Move(idx, idx - 1, typeof(SetElement));
                }
            }

            e.Handled = true;
        }

        void OnCanClearSet(object sender, CanExecuteRoutedEventArgs e)
        {
            SetViewModel setViewModel = this.DataContext as SetViewModel;
            if (setViewModel is not null)
            {
                e.CanExecute = setViewModel.SetItems.Count > 0;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        void OnClearSets(object sender, ExecutedRoutedEventArgs e)
        {
            SetViewModel setViewModel = this.DataContext as SetViewModel;
            if (setViewModel is not null)
            {
                // Clearing works by writing 0 to each entry's count property, grouped as one
                // undoable step.
                setViewModel.UndoContext.StartAtomicOperation();

                // Snapshot of the set, so the loop does not enumerate SetItems while the count
                // changes are applied.
                var list = new List<SetElementViewModel>(setViewModel.SetItems);

                foreach (var sevm in list)
                {
                    sevm.Properties[SetElement.countProperties].Value = 0;
                }

                setViewModel.UndoContext.EndAtomicOperation();
            }

            e.Handled = true;
        }

        void OnStartDrag(object sender, MouseEventArgs e)
        {
            // Mouse moves are ignored while a drag is running, since DoDragDrop below has not yet
            // returned.
            if (InDragDrop)
            {
                return;
            }


            // Allow base objects to handle the event. 
            base.OnMouseMove(e);

            // Only drag when the user is holding down the primary mouse button on mouse move. 
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SetElementViewModel selectedObject = setItems_.SelectedItem as SetElementViewModel;
                if (selectedObject is not null)
                {
                    // Only the element bound to the selected entry may start the drag; moves over
                    // other entries' elements return without handling the event.
                    if (sender is FrameworkElement feSender)
                    {
                        // needed for drag drop credit cards! special case
                        if (feSender.DataContext != setItems_.SelectedItem)
                        {
                            return;
                        }
                    }

                    DataObject data = new DataObject();
                    // The entry is stored under the format name "SetElementViewModel", which
                    // OnHandleDragOver checks for.
                    data.SetData("SetElementViewModel", selectedObject);

                    // allow removal of the item
                    selectedObject.IsInDragAndDrop = true;

                    dragItem_ = selectedObject;

                    InDragDrop = true;

                    // The adorner shown with the cursor is drawn from the DragDropSetElement
                    // template, and only if the resources contain it.
                    DataTemplate dt = this.Resources["DragDropSetElement"] as DataTemplate;
                    if (dt is not null)
                    {
                        MainWindow mainWnd = System.Windows.Application.Current.MainWindow as MainWindow;
                        mainWnd.ShowDragAdorner(selectedObject, dt);
                    }

                    // DoDragDrop runs until the drag ends; when it returns None, the flag,
                    // highlight and adorner are reset here instead of in a drop handler.
                    if (DragDrop.DoDragDrop(this, data, DragDropEffects.Move) == DragDropEffects.None)
                    {
                        // DragDrop was canceled (Key)
                        InDragDrop = false;

                        MainWindow mainWnd = System.Windows.Application.Current.MainWindow as MainWindow;
                        mainWnd.HideDragAdorner();

                        if (dragOverItem_ is not null)
                        {
                            dragOverItem_.IsDragOver = false;
                            dragOverItem_ = null;
                        }

                        // reset the flag
                        selectedObject.IsInDragAndDrop = false;
                    }
                }
            }

            e.Handled = true;
        }

        void OnDrop_SetElement(object sender, DragEventArgs e)
        {
            SetViewModel setViewModel = this.DataContext as SetViewModel;
            if (setViewModel is not null)
            {
                InDragDrop = false;

                if (dragItem_ is not null)
                {
                    dragItem_.IsInDragAndDrop = false;
                }
                
                if (dragOverItem_ is not null)
                { 
                    dragOverItem_.IsDragOver = false;
                }

                MainWindow mainWnd = System.Windows.Application.Current.MainWindow as MainWindow;
                mainWnd.HideDragAdorner();

                // A drop with no recorded drag, or an entry dropped on itself, leaves the order
                // unchanged.
                if ((dragItem_ == null) ||
                    (dragItem_ == dragOverItem_))
                {
                    // this can if you drag it outside of the list...
                    e.Handled = true;
                    return;
                }

                // Remove and Insert form one undo step.
                dragItem_.UndoContext.StartAtomicOperation();

                e.Effects = DragDropEffects.Move;
                setViewModel.SetItems.Remove(dragItem_.Model);

                // The model is removed before the target index is read, so the dragged entry lands
                // just before the hovered one. In A B C D, dragging A onto C removes A (B C D),
                // finds C at 1 and gives B A C D; with no hovered entry it is appended.
                int idx = dragOverItem_ is not null ? setViewModel.SetItems.IndexOf(dragOverItem_.Model) : setViewModel.SetItems.Count;

                setViewModel.SetItems.Insert(idx, dragItem_.Model);

                dragItem_.UndoContext.EndAtomicOperation();

                if (dragOverItem_ is not null)
                {
                    dragOverItem_ = null;
                }
            }

            e.Handled = true;
        }

        void OnDrop_EmptyList(object sender, DragEventArgs e)
        {
            SetViewModel setViewModel = this.DataContext as SetViewModel;
            if (setViewModel is not null)
            {
                InDragDrop = false;

                if (dragItem_ is not null)
                {
                    dragItem_.IsInDragAndDrop = false;
                }

                if (dragOverItem_ is not null)
                {
                    dragOverItem_.IsDragOver = false;
                    dragOverItem_ = null;
                }

                MainWindow mainWnd = System.Windows.Application.Current.MainWindow as MainWindow;
                mainWnd.HideDragAdorner();

                if (dragItem_ == null)
                {
                    e.Handled = true;
                    return;
                }

                dragItem_.UndoContext.StartAtomicOperation();

                e.Effects = DragDropEffects.Move;
                setViewModel.SetItems.Remove(dragItem_.Model);
                // Removing and then adding moves the dragged entry to the end of the set as one
                // undoable step.
                setViewModel.SetItems.Add(dragItem_.Model);

                dragItem_.UndoContext.EndAtomicOperation();
            }

            e.Handled = true;
        }


        /// <summary>
        /// True from the start of a drag until a drop handler or a cancelled drag clears it;
        /// OnStartDrag checks it so no second drag starts.
        /// </summary>
        public bool InDragDrop
        {
            get { return (bool)GetValue(InDragDropProperty); }
            set { SetValue(InDragDropProperty, value); }
        }

        // Using a DependencyProperty as the backing store for InDragDrop.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InDragDropProperty =
            DependencyProperty.Register("InDragDrop", typeof(bool), typeof(SetEditor), new PropertyMetadata(false));

        void OnHandleDragOver(object sender, DragEventArgs e)
        {
            // Drags that carry no SetElementViewModel are marked handled without highlighting
            // anything.
            if (e.Data.GetDataPresent("SetElementViewModel") == false)
            {
                e.Handled = true;
                return;
            }

            if (sender is FrameworkElement feSender)
            {
                if (feSender.DataContext is SetElementViewModel sevm)
                {
                    sevm.IsDragOver = true;
                    // The most recently hovered entry becomes the drop target used by
                    // OnDrop_SetElement.
                    dragOverItem_ = sevm;
                }
            }

            e.Handled = true;
        }


        void OnHandleDragLeave(object sender, DragEventArgs e)
        {
            if (sender is FrameworkElement feSender)
            {
                if (feSender.DataContext is SetElementViewModel sevm)
                {
                    // Only the highlight is cleared; dragOverItem_ keeps the entry until a drop or
                    // a cancellation.
                    sevm.IsDragOver = false;
                }
            }

            e.Handled = true;
        }

        #endregion
    }

    /// <summary>
    /// Static routed commands for adding and removing set items.
    /// </summary>
    public static class SetEditorCommands
    {
        public readonly static RoutedCommand AddSetItemCommand = new RoutedCommand();
        public readonly static RoutedCommand RemoveSetItemCommand = new RoutedCommand();
    }

    public class SetElementHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value is null)
            {
                // fallback
                return DependencyProperty.UnsetValue;
            }

            // Height is 128 per unit of zoom plus a fixed 64: zoom 1.0 gives 192 and 0.5 gives
            // 128. The cast expects the bound value to be a double.
            var height = 128 * (double)value + 64;
            return height;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way only.
            throw new NotSupportedException();
        }
    }

    public class SetElementWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value is null)
            {
                // fallback
                return DependencyProperty.UnsetValue;
            }

            // Width uses the same 128 scale plus 12: zoom 1.0 gives 140 and 0.5 gives 76.
            var width = 128 * (double)value + 12;
            return width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
