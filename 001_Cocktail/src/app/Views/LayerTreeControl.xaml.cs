/*
 * Code-behind for a layer tree that keeps the session's selected item in step with the tree, and
 * handles routed commands to add, remove, reorder, copy and paste layers. It also handles inline
 * renaming and drag-and-drop of layers onto other layers or layouts. State is shared through
 * AppSession.Instance.SelectedItem, which the command handlers read, and through InDragDrop and
 * mLastOver, which carry one drag from its start in the preview mouse-move handler, through the
 * enter and leave highlights, to the drop or cancel that resets them. A drag that moves rather
 * than copies goes through the dragged layer's undo context, so it can be undone and repeated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Cocktail.Model;
using Cocktail.Model.Layers;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace App.Views
{
    public sealed partial class LayerTreeControl : UserControl
    {
        /// <summary>
        /// Layer last highlighted by a drag-enter. Drop and drag-cancel both use it to clear
        /// IsDragOver. Drag-leave clears the highlight but leaves this field set.
        /// </summary>
        private LayerViewModel? mLastOver;

        /// <summary>
        /// True from the moment a drag starts until it is dropped or canceled. While true, the
        /// mouse-move handler returns at once, so no second drag can start.
        /// </summary>
        public static readonly DependencyProperty InDragDropProperty =
            DependencyProperty.Register(nameof(InDragDrop), typeof(bool), typeof(LayerTreeControl),
                new PropertyMetadata(false));

        public LayerTreeControl()
        {
            InitializeComponent();
        }

        public bool InDragDrop
        {
            get => (bool)GetValue(InDragDropProperty);
            set => SetValue(InDragDropProperty, value);
        }

        private void TreeViewItem_OnSelected(object sender, RoutedEventArgs e)
        {
            // Only tree items bound to a LayerViewModel change the session selection. The event is
            // marked handled in every case, so the bubbling Selected event does not reach ancestor
            // items' handlers.
            if (e.OriginalSource is TreeViewItem { DataContext: LayerViewModel lvm })
            {
                AppSession.Instance.SelectedItem = lvm;
            }

            e.Handled = true;
        }

        private void AddGroupLayer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void AddGroupLayer(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext is LayoutViewModel lvm)
            {
                // The new group fills its container: both alignments stretch, and the NaN width
                // and height leave it without a fixed size, which is the WPF convention.
                var layer = new GroupLayer
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Width = double.NaN,
                    Height = double.NaN
                };

                // The group is appended after the layout's existing top-level layers. When the
                // DataContext is not a LayoutViewModel, nothing is added.
                lvm.Layers.Add(layer);
            }

            e.Handled = true;
        }

        private void RemoveLayer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = AppSession.Instance.SelectedItem is LayerViewModel;
        }

        private void RemoveLayer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (AppSession.Instance.SelectedItem is LayerViewModel lvm)
            {
                // Each branch deselects the layer, removes it, then selects the sibling now at the
                // same index, or the previous sibling if the last one went. For example, removing
                // index 2 of 3 leaves a count of 2, so index 1 is selected. Removing the only
                // layer gives -1, so the parent is selected. A parent of any other type leaves the
                // layer in place.
                if (lvm.Parent is LayoutViewModel parent)
                {
                    var index = parent.Layers.IndexOf(lvm.Model);
                    parent.Layers[index].IsSelected = false;
                    parent.Layers.Remove(lvm.Model);

                    var count = parent.Layers.Count;
                    index = index < count ? index : count - 1;
                    if (index >= 0)
                    {
                        parent.Layers[index].IsSelected = true;
                    }
                    else
                    {
                        parent.IsSelected = true;
                    }
                }
                else if (lvm.Parent is LayerViewModel parentItem)
                {
                    var index = parentItem.ChildLayers.IndexOf(lvm.Model);
                    parentItem.ChildLayers[index].IsSelected = false;
                    parentItem.ChildLayers.Remove(lvm.Model);

                    var count = parentItem.ChildLayers.Count;
                    index = index < count ? index : count - 1;
                    if (index >= 0)
                    {
                        parentItem.ChildLayers[index].IsSelected = true;
                    }
                    else
                    {
                        parentItem.IsSelected = true;
                    }
                }
            }

            e.Handled = true;
        }

        private void LowerLayer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Lowering moves a layer one index later among its siblings, so it is allowed only
            // when the layer is not last. With 4 siblings, index 3 gives 3 < 3, which is false.
            if (AppSession.Instance.SelectedItem is LayerViewModel { Parent: LayoutViewModel parent } selected)
            {
                e.CanExecute = parent.Layers.IndexOf(selected.Model) < parent.Layers.Count - 1;
            }
            else if (AppSession.Instance.SelectedItem is LayerViewModel { Parent: LayerViewModel parentItem } selectedItem)
            {
                e.CanExecute = parentItem.ChildLayers.IndexOf(selectedItem.Model) < parentItem.ChildLayers.Count - 1;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void LowerLayer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (AppSession.Instance.SelectedItem is LayerViewModel { Parent: LayoutViewModel parent } selected)
            {
                try
                {
                    var oldIndex = parent.Layers.IndexOf(selected.Model);
                    // A failed move is logged rather than thrown, and the command is still marked
                    // handled.
                    parent.Layers.Move(oldIndex, oldIndex + 1, typeof(Layer));
                }
                catch (Exception ex)
                {
                    AppSession.Instance.Log.Error("Error moving layer.\n" + ex.Message);
                }
            }
            else if (AppSession.Instance.SelectedItem is LayerViewModel { Parent: LayerViewModel parentItem } selectedItem)
            {
                try
                {
                    var oldIndex = parentItem.ChildLayers.IndexOf(selectedItem.Model);
                    parentItem.ChildLayers.Move(oldIndex, oldIndex + 1, typeof(Layer));
                }
                catch (Exception ex)
                {
                    AppSession.Instance.Log.Error("Error moving layer.\n" + ex.Message);
                }
            }

            e.Handled = true;
        }

        private void RaiseLayer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (AppSession.Instance.SelectedItem is LayerViewModel { Parent: LayoutViewModel parent } selected)
            {
                // Raising moves a layer one index earlier, so the first sibling (index 0) cannot
                // be raised.
                e.CanExecute = parent.Layers.IndexOf(selected.Model) > 0;
            }
            else if (AppSession.Instance.SelectedItem is LayerViewModel { Parent: LayerViewModel parentItem } selectedItem)
            {
                e.CanExecute = parentItem.ChildLayers.IndexOf(selectedItem.Model) > 0;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void RaiseLayer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (AppSession.Instance.SelectedItem is LayerViewModel { Parent: LayoutViewModel parent } selected)
            {
                try
                {
                    var oldIndex = parent.Layers.IndexOf(selected.Model);
                    parent.Layers.Move(oldIndex, oldIndex - 1, typeof(Layer));
                }
                catch (Exception ex)
                {
                    AppSession.Instance.Log.Error("Error moving layer.\n" + ex.Message);
                }
            }
            else if (AppSession.Instance.SelectedItem is LayerViewModel { Parent: LayerViewModel parentItem } selectedItem)
            {
                try
                {
                    var oldIndex = parentItem.ChildLayers.IndexOf(selectedItem.Model);
                    parentItem.ChildLayers.Move(oldIndex, oldIndex - 1, typeof(Layer));
                }
                catch (Exception ex)
                {
                    AppSession.Instance.Log.Error("Error moving layer.\n" + ex.Message);
                }
            }

            e.Handled = true;
        }

        private void CopyLayer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any selected item that implements IClipboardSource2 can be copied, not only layers.
            e.CanExecute = AppSession.Instance.SelectedItem is IClipboardSource2;
        }

        private void CopyLayer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (AppSession.Instance.SelectedItem is IClipboardSource2 source)
            {
                AppSession.Instance.Clipboard.Copy(source);
            }
        }

        private void PasteLayer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (AppSession.Instance.SelectedItem is IDropTarget target)
            {
                // Paste is enabled only when the clipboard holds a recognised kind that the
                // selected target accepts.
                var className = ClipboardService.GetClipboardClassName();
                if (className != ClipboardKind.NotSet &&
                    target.IsClipboardTypeSupported(className))
                {
                    e.CanExecute = true;
                    return;
                }
            }

            e.CanExecute = false;
        }

        private void PasteLayer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (AppSession.Instance.SelectedItem is IDropTarget target)
            {
                AppSession.Instance.Clipboard.Paste(target);
            }
        }

        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return, Tab and Escape all end editing in the same way. The name itself is not
            // touched here.
            if (e.Key is Key.Return or Key.Tab or Key.Escape)
            {
                if (sender is TextBox { DataContext: LayerViewModel lvm })
                {
                    lvm.EditingName = false;
                    e.Handled = true;
                }
            }
        }

        // This is on the DataTemplates
        private void LayersTreeView_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // While a drag is active, this handler does nothing.
            if (InDragDrop)
            {
                return;
            }

            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (layerTree.SelectedItem is LayerViewModel lvm)
                {
                    // While the name is being edited, dragging is left to the text box.
                    if (lvm.EditingName)
                    {
                        return;
                    }

                    // Verify that this is a valid drag and drop operation
                    // on the current item
                    if ((sender is FrameworkElement element) &&
                        (element.DataContext != layerTree.SelectedItem))
                    {
                        return;
                    }

                    // Initialize the drag & drop operation
                    var dataObject = new DataObject();
                    // The "LAYERTREE" key is what the drag-enter and drop handlers test for. The
                    // payload is the view model itself.
                    dataObject.SetData("LAYERTREE", lvm);
                    lvm.IsInDragAndDrop = true;

                    InDragDrop = true;
                    var dt = Resources["LayerDragVisual"] as DataTemplate;
                    if (dt != null)
                    {
                        ((MainWindow2)Application.Current.MainWindow).ShowAdorner(lvm, dt);
                    }

                    // DoDragDrop blocks until the drop completes or the drag is canceled. A result
                    // of None means no drop took effect, so the drag state is reset here.
                    // Otherwise the drop handler has already reset it.
                    if (DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Copy | DragDropEffects.Move) == DragDropEffects.None)
                    {
                        // Drag canceled
                        InDragDrop = false;
                        ((MainWindow2)Application.Current.MainWindow).HideAdorner();
                        if (mLastOver != null)
                        {
                            mLastOver.IsDragOver = false;
                            mLastOver = null;
                        }

                        lvm.IsInDragAndDrop = false;
                    }
                }
            }

            e.Handled = true;
        }

        private void TreeView_OnDrop(object sender, DragEventArgs e)
        {
            // Drag state is cleared before any check, so every early return below still leaves the
            // tree unhighlighted and ready for a new drag.
            InDragDrop = false;
            ((MainWindow2)Application.Current.MainWindow).HideAdorner();
            if (mLastOver != null)
            {
                mLastOver.IsDragOver = false;
                mLastOver = null;
            }

            if (e.Data.GetDataPresent("LAYERTREE"))
            {
                var tvm = (LayerViewModel)e.Data.GetData("LAYERTREE")!;
                tvm.IsInDragAndDrop = false;
                IDropTarget? dropTarget = null;
                if ((sender is FrameworkElement element) &&
                    (element.DataContext is IDropTarget target))
                {
                    dropTarget = target;
                }

                // Drops are ignored when the element under the pointer has no IDropTarget, or when
                // the target is the dragged layer itself.
                if (dropTarget == null || tvm == null || tvm == dropTarget)
                {
                    e.Handled = true;
                    return;
                }

                // If one node is a descendant of the other then no
                if (dropTarget is LayerViewModel targetLvm)
                {
                    // Check if one node is a descendant of the other
                    if (!IsOutsideOf(targetLvm, tvm))
                    {
                        e.Handled = true;
                        return;
                    }
                }

                var clipboard = AppSession.Instance.Clipboard;
                // The dragged layer is serialized through the clipboard service, and that result
                // is pasted back to make the layer that lands on the target. The last Paste
                // argument is true for the copy path and false for the move path.
                var json = clipboard.Copy(tvm);
                // Holding Ctrl copies the layer: the duplicate goes to the target and the original
                // stays. This path does not record an undo action here.
                if ((e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
                {
                    e.Effects = DragDropEffects.Copy;

                    var paste = clipboard.Paste(json, ClipboardKind.CocktailLayer, true);
                    if (paste is Layer layer0)
                    {
                        dropTarget.PasteObject(layer0);
                    }
                }
                else
                {
                    e.Effects = DragDropEffects.Move;

                    var paste = clipboard.Paste(json, ClipboardKind.CocktailLayer, false);
                    var gl = paste as Layer;
                    if (gl != null)
                    {
                        // The original position is captured before anything changes, so the move
                        // can remove the layer by index and undo can reinsert it there. It stays 0
                        // when the parent is neither a layout nor a layer.
                        var oldIndex = 0;
                        if (tvm.Parent is LayoutViewModel lvmParent)
                        {
                            oldIndex = lvmParent.Layers.IndexOf(tvm.Model);
                        }
                        else if (tvm.Parent is LayerViewModel parentItem)
                        {
                            oldIndex = parentItem.ChildLayers.IndexOf(tvm.Model);
                        }

                        // Pausing the undo context keeps the remove and paste from being recorded
                        // as separate steps. If the moved layer is selected, selection passes to
                        // its layout first. The actual edit is queued at Background priority, and
                        // the pause is lifted only when the queued work runs. RemoveAt(oldIndex)
                        // relies on the sibling list matching the captured position.
                        void RepeatAction()
                        {
                            tvm.UndoContext.IsPaused = true;
                            if (AppSession.Instance.SelectedItem is LayerViewModel selectedLvm &&
                                selectedLvm.Model == tvm.Model)
                            {
                                selectedLvm.ParentLayout.IsSelected = true;
                            }

                            Dispatcher.BeginInvoke(() =>
                            {
                                if (tvm.Parent is LayoutViewModel lvmParent)
                                {
                                    lvmParent.Layers.RemoveAt(oldIndex);
                                }
                                else if (tvm.Parent is LayerViewModel parentItem)
                                {
                                    parentItem.ChildLayers.RemoveAt(oldIndex);
                                }

                                dropTarget.PasteObject(gl);
                                tvm.UndoContext.IsPaused = false;
                            }, DispatcherPriority.Background);
                        }

                        // Undo takes the pasted layer out of the drop target's own list. For a
                        // plain layer target it falls back to that layer's parent list. It then
                        // reinserts the original model at its old index. As with the forward
                        // action, it runs on the dispatcher with the undo context paused.
                        void UndoAction()
                        {
                            tvm.UndoContext.IsPaused = true;
                            if (AppSession.Instance.SelectedItem is LayerViewModel selectedLvm &&
                                selectedLvm.Model == gl)
                            {
                                selectedLvm.ParentLayout.IsSelected = true;
                            }

                            Dispatcher.BeginInvoke(() =>
                            {
                                // remove the pasted layer from the drop target
                                if (dropTarget is LayoutViewModel ourVm)
                                {
                                    ourVm.Layers.Remove(gl);
                                }
                                else if (dropTarget is ILayerContainer ourContainer)
                                {
                                    ourContainer.ChildLayers.Remove(gl);
                                }
                                else if (dropTarget is LayerViewModel ourLvm)
                                {
                                    if (ourLvm.Parent is LayoutViewModel ourLvmParent)
                                    {
                                        ourLvmParent.Layers.Remove(gl);
                                    }
                                    else if (ourLvm.Parent is LayerViewModel ourLvmParentItem)
                                    {
                                        ourLvmParentItem.ChildLayers.Remove(gl);
                                    }
                                }

                                if (tvm.Parent is LayoutViewModel lvmParent)
                                {
                                    lvmParent.Layers.Insert(oldIndex, tvm.Model);
                                }
                                else if (tvm.Parent is LayerViewModel parentItem)
                                {
                                    parentItem.ChildLayers.Insert(oldIndex, tvm.Model);
                                }

                                tvm.UndoContext.IsPaused = false;
                            }, DispatcherPriority.Background);
                        }

                        // The move happens only through RepeatAction, which is handed with
                        // UndoAction to the dragged layer's undo context.
                        tvm.UndoContext.Execute(new UndoableActionPair(RepeatAction, UndoAction));
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Returns false when node is potentialParent or one of its descendants, walking up through
        /// LayerViewModel parents. For example, with C inside B inside A, IsOutsideOf(C, A) checks
        /// C, then B, then A, and returns false. The walk returns true once it reaches a parent
        /// that is not a layer, such as a layout.
        /// </summary>
        private bool IsOutsideOf(LayerViewModel node, LayerViewModel potentialParent)
        {
            if (node == potentialParent)
            {
                return false;
            }

            if (node.Parent is not LayerViewModel lg)
            {
                return true;
            }

            return IsOutsideOf(lg, potentialParent);
        }

        private void Border_OnDragEnter(object sender, DragEventArgs e)
        {
            // Only layer-tree drags highlight a layer, and the highlighted layer is remembered so
            // drop or cancel can clear it.
            if (e.Data.GetDataPresent("LAYERTREE"))
            {
                if ((sender is FrameworkElement element) &&
                    (element.DataContext is LayerViewModel lvm))
                {
                    lvm.IsDragOver = true;
                    mLastOver = lvm;
                }
            }

            e.Handled = true;
        }

        private void Border_OnDragLeave(object sender, DragEventArgs e)
        {
            // Clears the highlight for any leave, whatever data is being dragged.
            if ((sender is FrameworkElement element) &&
                (element.DataContext is LayerViewModel lvm))
            {
                lvm.IsDragOver = false;
            }

            e.Handled = true;
        }

        private void PasteIntoLayout_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Pastes into the control's own layout, whatever is selected. The command is enabled
            // only when the layout accepts the clipboard's kind.
            LayoutViewModel? layout = DataContext as LayoutViewModel;

            if (layout != null)
            {
                var classType = ClipboardService.GetClipboardClassName();
                if (classType != ClipboardKind.NotSet)
                {
                    if (layout.IsClipboardTypeSupported(classType))
                    {
                        e.CanExecute = true;
                        return;
                    }
                }
            }

            e.CanExecute = false;
        }

        private void PasteIntoLayout_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LayoutViewModel? layout = DataContext as LayoutViewModel;

            if (layout != null)
            {
                AppSession.Instance.Clipboard.Paste(layout);
            }
        }

        private void LayersTreeView_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-clicking selects the item under the pointer, layer or layout, before anything
            // else acts on it. The event is not marked handled, so it keeps routing.
            if (e.Source is FrameworkElement { DataContext: ViewModelBase lvm })
            {
                lvm.IsSelected = true;
            }
        }

        private void TextBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking selects the layer and switches it into name editing. Return, Tab or
            // Escape in the text box ends editing.
            if (e.OriginalSource is FrameworkElement { DataContext: LayerViewModel lvm })
            {
                lvm.IsSelected = true;
                lvm.EditingName = true;
            }

            e.Handled = true;
        }
    }
}
