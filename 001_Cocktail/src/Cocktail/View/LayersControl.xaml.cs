/*
 * Code-behind for a WPF control that shows a layout's layers as a tree and edits them through
 * routed commands, context-menu items, in-place renaming and drag-and-drop. Most handlers act on
 * the layer in Globals.Instance.SelectedItem, which the tree-selection and right-click handlers
 * keep current. Reordering, nesting, grouping, cloning and clipboard work is passed to
 * LayerViewModelHelper, the clipboard manager or the view models, and these handlers mainly decide
 * when each command is enabled. A drag starts in OnMouseMove, which carries the layer under the
 * "COCKTAIL_LAYER" key. OnDrop copies or moves a serialized duplicate into the target. The
 * InDragDrop property and the _currentDragOverItem field hold the drag state that both paths
 * reset.
 */
using Cocktail.Model;
using Cocktail.Model.Layers;
using Cocktail.Utility;
using Cocktail.View;
using Cocktail.ViewModel;
using System;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cocktail.View
{
    public partial class LayersControl : UserControl
    {
        /// <summary>
        /// Defaults to false. OnMouseMove sets it when a drag begins and returns early while it is
        /// true, so a second drag cannot start during one. OnDrop clears it, and so does
        /// OnMouseMove when DoDragDrop returns None.
        /// </summary>
        public static readonly DependencyProperty InDragDropProperty =
            DependencyProperty.Register("InDragDrop",
                typeof(bool), typeof(LayersControl),
                new PropertyMetadata(false));

        public bool InDragDrop
        {
            get => (bool)GetValue(InDragDropProperty);
            set => SetValue(InDragDropProperty, value);
        }

        /// <summary>
        /// The layer whose IsDragOver highlight is on, set by layerlist_DragOver. It is cleared,
        /// and its highlight turned off, by OnDrop or by a cancelled drag in OnMouseMove.
        /// </summary>
        private LayerViewModel? _currentDragOverItem;
        public LayersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selection changes in the tree are routed events, so OriginalSource is the TreeViewItem
        /// that was selected and its DataContext is the layer. Marking the event handled stops it
        /// from bubbling further up the tree.
        /// </summary>
        private void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is TreeViewItem item)
            {
                if (item.DataContext is LayerViewModel vm)
                {
                    Globals.Instance.SelectedItem = vm;
                }
            }
            e.Handled = true;
        }

        private void NewGroup_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Adds the new group at the end of the layout's top-level Layers, whatever is selected.
        /// NaN width and height leave the size automatic in WPF, and with Stretch alignment the
        /// group fills its container. Nothing is added when the DataContext is not a
        /// LayoutViewModel.
        /// </summary>
        private void NewGroup_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (DataContext is LayoutViewModel layout)
            {
                GroupLayer group = new GroupLayer()
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Width = double.NaN,
                    Height = double.NaN
                };

                layout.Layers.Add(group);
            }
            e.Handled = true;
        }

        /// <summary>
        /// A shared CanExecute for commands that need a layer selected, such as clone.
        /// </summary>
        private void SelectedItemIsLayer_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Globals.Instance.SelectedItem is LayerViewModel;
        }

        private void CloneLayer_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is LayerViewModel layer)
            {
                LayerViewModelHelper.CloneLayer(layer);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The layer's model is looked up in whichever collection holds it: the layout's Layers for
        /// a top-level layer, or the parent's ChildLayers for a nested one. At index 0 the command
        /// is disabled, and at index 2 it is enabled. When the parent is neither type, CanExecute
        /// is left unset.
        /// </summary>
        private void LayerCanMoveUp_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is LayerViewModel layer)
            {
                if (layer.Parent is LayoutViewModel parentLayout)
                {
                    e.CanExecute = parentLayout.Layers.IndexOf(layer.Model) > 0;
                }
                else if (layer.Parent is LayerViewModel parentLayer)
                {
                    e.CanExecute = parentLayer.ChildLayers.IndexOf(layer.Model) > 0;
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void MoveLayerUp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is LayerViewModel layer)
            {
                try
                {
                    if (layer.Parent is LayoutViewModel parentLayout)
                    {
                        int idx = parentLayout.Layers.IndexOf(layer.Model);

                        // Swaps with the previous sibling, so a layer at index 3 ends up at index
                        // 2. The catch logs the failure with the layer name and does not rethrow
                        // it, so the command always completes.
                        parentLayout.Layers.Move(idx, idx - 1, typeof(Layer));
                    }
                    else if (layer.Parent is LayerViewModel parentLayer)
                    {
                        int idx = parentLayer.ChildLayers.IndexOf(layer.Model);

                        parentLayer.ChildLayers.Move(idx, idx - 1, typeof(Layer));
                    }
                }
                catch (Exception ex)
                {
                    Globals.Instance.Log.Error("Unable to move layer " + layer.Model.Name + " up", ex);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Enabled unless the layer is already last. With 4 siblings, index 3 is disabled because 3
        /// &lt; 3 is false.
        /// </summary>
        private void LayerCanMoveDown_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is LayerViewModel layer)
            {
                if (layer.Parent is LayoutViewModel parentLayout)
                {
                    e.CanExecute = parentLayout.Layers.IndexOf(layer.Model) < parentLayout.Layers.Count - 1;
                }
                else if (layer.Parent is LayerViewModel parentLayer)
                {
                    e.CanExecute = parentLayer.ChildLayers.IndexOf(layer.Model) < parentLayer.ChildLayers.Count - 1;
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void MoveLayerDown_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is LayerViewModel layer)
            {
                try
                {
                    if (layer.Parent is LayoutViewModel parentLayout)
                    {
                        int idx = parentLayout.Layers.IndexOf(layer.Model);

                        // Moves one step toward the end: index 1 becomes index 2. A failure is
                        // only logged.
                        parentLayout.Layers.Move(idx, idx + 1, typeof(Layer));
                    }
                    else if (layer.Parent is LayerViewModel parentLayer)
                    {
                        int idx = parentLayer.ChildLayers.IndexOf(layer.Model);

                        parentLayer.ChildLayers.Move(idx, idx + 1, typeof(Layer));
                    }
                }
                catch (Exception ex)
                {
                    Globals.Instance.Log.Error("Unable to move layer " + layer.Model.Name + " down", ex);
                }
            }
            e.Handled = true;
        }

        private void LayerCanMoveIn_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The "as" cast passes null when nothing or a non-layer is selected, so the helper
            // decides the disabled case.
            e.CanExecute = LayerViewModelHelper.CanMoveLayerIn(Globals.Instance.SelectedItem as LayerViewModel);
        }

        private void MoveLayerIn_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is LayerViewModel layer)
            {
                LayerViewModelHelper.MoveLayerIn(layer);
            }
            e.Handled = true;
        }

        private void LayerCanMoveOut_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = LayerViewModelHelper.CanMoveLayerOut(Globals.Instance.SelectedItem as LayerViewModel);
        }

        private void MoveLayerOut_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is LayerViewModel layer)
            {
                LayerViewModelHelper.MoveLayerOut(layer);
            }
            e.Handled = true;
        }

        private void LayerCanGroup_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = LayerViewModelHelper.CanGroupLayers(Globals.Instance.SelectedItem as LayerViewModel);
        }

        private void GroupLayer_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is LayerViewModel layer)
            {
                LayerViewModelHelper.GroupLayer(layer);
            }
            e.Handled = true;
        }

        private void LayerCanUngroup_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = LayerViewModelHelper.CanUngroupLayer(Globals.Instance.SelectedItem as LayerViewModel);
        }

        private void UngroupLayer_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is LayerViewModel layer)
            {
                LayerViewModelHelper.UngroupLayer(layer);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Runs each time the layer context menu opens, so the items reflect the current selection.
        /// Each item is found by its Tag string, and only the first MenuItem with that tag is
        /// updated. The suspend and reset items appear only for warp layers. The normalize item
        /// appears only for shape layers.
        /// </summary>
        private void OnOpenLayerContextMenu(object sender, RoutedEventArgs e)
        {
            if (sender is not ContextMenu menu)
                return;

            bool isWarpLayer = Globals.Instance.SelectedItem is ViewModel.LayoutEditor.WarpLayerViewModel;

            // Suspend / resume warping
            var suspendWarpItem = menu.Items.OfType<MenuItem>().FirstOrDefault(x => x.Tag as string == "LayerIsPositioned");

            if (suspendWarpItem != null)
            {
                suspendWarpItem.Visibility = (isWarpLayer) ? Visibility.Visible : Visibility.Collapsed;
                if (isWarpLayer)
                {
                    ViewModel.LayoutEditor.WarpLayerViewModel warpVM = Globals.Instance.SelectedItem as ViewModel.LayoutEditor.WarpLayerViewModel;
                    // The header offers the opposite of the current state: a suspended warp shows
                    // "resume", an active warp shows "suspend".
                    suspendWarpItem.Header = warpVM.SuspendWarp ? Strings.Menu_ResumeWarping : Strings.Menu_SuspendWarping;
                }
            }

            // Reset warp
            var resetWarpItem = menu.Items.OfType<MenuItem>().FirstOrDefault(x => x.Tag as string == "LayerIsWarped");
            if (resetWarpItem != null)
            {
                resetWarpItem.Visibility = (isWarpLayer) ? Visibility.Visible : Visibility.Collapsed;
            }

            // Normalize Position
            var normalizePositionItem = menu.Items.OfType<MenuItem>().FirstOrDefault(x => x.Tag as string == "LayerIsWarpable");
            if (normalizePositionItem != null)
            {
                normalizePositionItem.Visibility = Globals.Instance.SelectedItem is ViewModel.LayoutEditor.ShapeLayerViewModel ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void OnNormalizePosition(object sender, RoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is ViewModel.LayoutEditor.ShapeLayerViewModel shapeLayer)
            {
                shapeLayer.NormalizePosition();
            }
            e.Handled = true;
        }

        private void OnSuspendWarp(object sender, RoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is ViewModel.LayoutEditor.WarpLayerViewModel warpLayer)
            {
                // Toggles the flag. The menu header updates the next time the menu opens.
                warpLayer.SuspendWarp = !warpLayer.SuspendWarp;
            }
            e.Handled = true;
        }

        private void OnResetWarp(object sender, RoutedEventArgs e)
        {
            if (Globals.Instance.SelectedItem is ViewModel.LayoutEditor.WarpLayerViewModel warpLayer)
            {
                warpLayer.ResetWarp();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Tab, Enter and Escape all just end name editing. This handler treats Escape no
        /// differently from Enter.
        /// </summary>
        private void layerNameTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Tab || e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Escape)
            {
                if (sender is TextBox { DataContext: LayerViewModel layer })
                {
                    layer.EditingName = false;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// A double-click selects the layer and switches its row into name-editing mode.
        /// layerNameTextBox_KeyDown ends that mode.
        /// </summary>
        private void OnLayerItemMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement fe && fe.DataContext is LayerViewModel layer)
            {
                layer.IsSelected = true;
                layer.EditingName = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Uses the preview event so the item under the pointer becomes selected before its context
        /// menu opens, and the menu commands then act on it. Any ViewModelBase is accepted, not
        /// only layers.
        /// </summary>
        private void OnLayerItemPreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.Source is FrameworkElement fe && fe.DataContext is Velmetix.Core.ViewModelBase vm)
            {
                vm.IsSelected = true;
            }
        }

        /// <summary>
        /// A drag starts only with the left button held, a layer selected, its name not being
        /// edited, and the pointer over the selected item's own element. Moves over other items
        /// return early.
        /// </summary>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (InDragDrop)
                return;

            base.OnMouseMove(e);
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                Cocktail.ViewModel.LayerViewModel layer = layerlist.SelectedItem as Cocktail.ViewModel.LayerViewModel;
                if (layer != null)
                {
                    if (layer.EditingName)
                        return;

                    if (sender is FrameworkElement fe && fe.DataContext != layerlist.SelectedItem)
                        return;

                    DataObject data = new DataObject();
                    // This custom format key is how layerlist_DragOver and OnDrop recognize a
                    // layer drag. The view model reference itself is carried, not a copy.
                    data.SetData("COCKTAIL_LAYER", layer);
                    
                    layer.IsInDragAndDrop = true;

                    this.InDragDrop = true;
                    DataTemplate Template = Resources["LayerDragDropContainerTemplate"] as DataTemplate;
                    if (Template != null)
                    {
                        (System.Windows.Application.Current.MainWindow as MainWindow).ShowDragAdorner(layer, Template);
                    }
                    // WPF's DoDragDrop blocks until the drop finishes. A result of None means no
                    // drop was accepted, so this branch resets the same flag, adorner, highlight
                    // and IsInDragAndDrop state that OnDrop resets. Any other result means OnDrop
                    // already did it.
                    if (DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Move) == DragDropEffects.None)
                    {
                        this.InDragDrop = false;
                        (System.Windows.Application.Current.MainWindow as MainWindow).HideDragAdorner();
                        if (_currentDragOverItem != null)
                        {
                            _currentDragOverItem.IsDragOver = false;
                            _currentDragOverItem = null;
                        }

                        layer.IsInDragAndDrop = false;
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// The drag state is reset before any check, so every exit path leaves the tree
        /// unhighlighted and the adorner hidden.
        /// </summary>
        private void OnDrop(object sender, System.Windows.DragEventArgs e)
        {
            this.InDragDrop = false;

            (System.Windows.Application.Current.MainWindow as MainWindow).HideDragAdorner();

            if (_currentDragOverItem != null)
            {
                _currentDragOverItem.IsDragOver = false;
                _currentDragOverItem = null;
            }

            if (e.Data.GetDataPresent("COCKTAIL_LAYER"))
            {
                LayerViewModel source = (LayerViewModel)e.Data.GetData("COCKTAIL_LAYER");

                source.IsInDragAndDrop = false;

                IClipboardTarget target = null;
                // The drop target is the DataContext of the element the drop landed on, which may
                // be a layer or the layout itself. Anything else is ignored.
                if (sender is FrameworkElement fe && fe.DataContext is IClipboardTarget dropTarget)
                {
                    target = dropTarget;
                }

                // Dropping a layer onto itself does nothing.
                if (target == null || source == null || (source == target))
                {
                    e.Handled = true;
                    return;
                }

                LayerViewModel targetVm = target as LayerViewModel;
                if (targetVm != null)
                {
                    // This refuses drops onto the source or any of its descendants. For example,
                    // dragging group G onto its own child C is rejected.
                    if (!IsOutsideOf(targetVm, source))
                    {
                        e.Handled = true;
                        return;
                    }
                }

                // Both copy and move go through a serialize and deserialize round trip, so the
                // target always receives a new Layer object rather than source.Model.
                // RenameDuplicate adjusts the new layer's name against the source and target
                // before pasting.
                string serialized = Globals.Instance.Clipboard.SerializeData(source);

                // Holding Ctrl makes a copy, and the source stays where it was. Otherwise the drop
                // is a move.
                if ((e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
                {
                    e.Effects = DragDropEffects.Copy;

                    Layer copy = Globals.Instance.Clipboard.DeserializeCopy(serialized, ClipboardType.CocktailLayer, true) as Layer;
                    if (copy != null)
                    {
                        LayerViewModelHelper.RenameDuplicate(copy, source, target);
                        target.Paste(copy);
                    }
                }
                else
                {
                    e.Effects = DragDropEffects.Move;

                    Layer copy = Globals.Instance.Clipboard.DeserializeCopy(serialized, ClipboardType.CocktailLayer, false) as Layer;
                    if (copy != null)
                    {
                        LayerViewModelHelper.RenameDuplicate(copy, source, target);

                        // The source's position is captured once, at drop time. Both the do and
                        // undo delegates reuse it. For example, a source at Layers[2] is removed
                        // from index 2 and restored to index 2 on undo.
                        int index = 0;
                        LayoutViewModel sourceLayout = source.Parent as LayoutViewModel;
                        if (sourceLayout != null)
                            index = sourceLayout.Layers.IndexOf(source.Model);
                        else
                        {
                            LayerViewModel sourceLayer = source.Parent as LayerViewModel;
                            if (sourceLayer != null)
                                index = sourceLayer.ChildLayers.IndexOf(source.Model);
                        }

                        // The move is recorded as one undoable pair. The first delegate removes
                        // the source and pastes the copy. The second removes the copy and
                        // reinserts the original model.
                        source.UndoContext.Execute(new Velmetix.Core.Undo.UndoableActionPair(
                            delegate
                            {
                                // The undo context is paused here and resumed only inside the
                                // queued callback, after both collection changes. So the pair is
                                // the only recorded action, not the remove and paste themselves.
                                source.UndoContext.IsPaused = true;

                                LayerViewModel selected = Globals.Instance.SelectedItem as LayerViewModel;
                                // If the layer about to be removed is selected, selection moves to
                                // its layout first, so it does not stay on a detached item.
                                if (selected != null && selected.Model == source.Model)
                                    selected.ParentLayout.IsSelected = true;

                                // The remove and paste are queued at Background priority on the UI
                                // thread. They run after this drop handler and the drag-and-drop
                                // call have returned.
                                this.Dispatcher.BeginInvoke(delegate ()
                                {
                                    if (source.Parent is LayoutViewModel layout)
                                        layout.Layers.RemoveAt(index);
                                    else if (source.Parent is LayerViewModel vm)
                                        vm.ChildLayers.RemoveAt(index);

                                    target.Paste(copy);

                                    source.UndoContext.IsPaused = false;

                                }, System.Windows.Threading.DispatcherPriority.Background);
                            },
                            delegate
                            {
                                source.UndoContext.IsPaused = true;

                                LayerViewModel selected = Globals.Instance.SelectedItem as LayerViewModel;
                                if (selected != null && selected.Model == copy)
                                    selected.ParentLayout.IsSelected = true;

                                this.Dispatcher.BeginInvoke(delegate ()
                                {
                                    // Undo searches for the copy where Paste may have put it: in
                                    // the layout, inside a group target, or for a plain layer
                                    // target, in that layer's parent collection.
                                    if (target is LayoutViewModel targLayoutVM)
                                        targLayoutVM.Layers.Remove(copy);
                                    else if (target is ViewModel.LayoutEditor.BaseGroupLayerViewModel targGroupVM)
                                        targGroupVM.ChildLayers.Remove(copy);
                                    else if (target is LayerViewModel targLayerVM)
                                    {
                                        if (targLayerVM.Parent is LayoutViewModel targParentLayout)
                                            targParentLayout.Layers.Remove(copy);
                                        else if (targLayerVM.Parent is LayerViewModel targParentVm)
                                            targParentVm.ChildLayers.Remove(copy);
                                    }

                                    if (source.Parent is LayoutViewModel layout)
                                        layout.Layers.Insert(index, source.Model);
                                    else if (source.Parent is LayerViewModel vm)
                                        vm.ChildLayers.Insert(index, source.Model);

                                    source.UndoContext.IsPaused = false;

                                }, System.Windows.Threading.DispatcherPriority.Background);
                            }));
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Walks up from child through LayerViewModel parents. It returns false as soon as one
        /// equals parent, and true when the chain reaches a non-layer parent such as the layout.
        /// For example, with G containing C, IsOutsideOf(C, G) checks C, then G, and returns false.
        /// For a sibling D of G at the top level, it returns true.
        /// </summary>
        private bool IsOutsideOf(LayerViewModel child, LayerViewModel parent)
        {
            if (child == parent)
                return false;

            LayerViewModel curr = child.Parent as LayerViewModel;

            return (curr == null) ? true : IsOutsideOf(curr, parent);
        }

        /// <summary>
        /// Highlights the item under the pointer and records it so OnDrop can clear it. The
        /// previously highlighted item is cleared by layerlist_DragLeave, not here.
        /// </summary>
        private void layerlist_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("COCKTAIL_LAYER"))
            {
                if (sender is FrameworkElement fe)
                {
                    if (fe.DataContext is LayerViewModel vm)
                    {
                        vm.IsDragOver = true;
                        _currentDragOverItem = vm;
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Turns off the highlight on the item being left, but leaves _currentDragOverItem set.
        /// OnDrop or a cancelled drag clears that field.
        /// </summary>
        private void layerlist_DragLeave(object sender, DragEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                if (fe.DataContext is LayerViewModel vm)
                {
                    vm.IsDragOver = false;
                }
            }
            e.Handled = true;
        }

        private void OnLayerCopy_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Copy is enabled for any selected object that can go on the clipboard, not only
            // layers.
            e.CanExecute = (Globals.Instance.SelectedItem is IClipboardObject);
        }

        private void OnLayerCopy_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            IClipboardObject obj = Globals.Instance.SelectedItem as IClipboardObject;
            if (obj != null)
            {
                Globals.Instance.Clipboard.Copy(obj);
            }
        }

        private void OnLayerPaste_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Paste needs three things: a selected paste target, clipboard content of a known
            // type, and a target that accepts that type. Any failed check disables the command.
            IClipboardTarget targ = Globals.Instance.SelectedItem as IClipboardTarget;
            if (targ != null)
            {
                ClipboardType type = ClipboardManager.GetDataType();
                if (type != ClipboardType.NotSet && targ.CanPaste(type))
                {
                    e.CanExecute = true;
                    return;
                }
            }
            e.CanExecute = false;
        }

        private void OnLayerPaste_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            IClipboardTarget targ = Globals.Instance.SelectedItem as IClipboardTarget;
            if (targ != null)
            {
                Globals.Instance.Clipboard.Paste(targ);
            }
        }

        private void OnListPaste_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Unlike the layer paste commands, this one targets the layout bound to the control. A
            // paste on the list itself therefore lands at the layout level, whatever is selected.
            LayoutViewModel layout = this.DataContext as LayoutViewModel;
            if (layout != null)
            {
                ClipboardType type = ClipboardManager.GetDataType();
                if (type != ClipboardType.NotSet && layout.CanPaste(type))
                {
                    e.CanExecute = true;
                    return;
                }
            }
            e.CanExecute = false;
        }

        private void OnListPaste_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            LayoutViewModel layout = this.DataContext as LayoutViewModel;
            if (layout != null)
            {
                Globals.Instance.Clipboard.Paste(layout);
            }
        }
    }
}
