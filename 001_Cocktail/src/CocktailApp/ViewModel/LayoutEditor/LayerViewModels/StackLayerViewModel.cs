/*
 * Keeps the children of a stack layer aligned with the stack's content alignment, and controls
 * which child alignment property can be edited. A change to the stack's horizontal or vertical
 * content alignment, or to its orientation, is pushed to every child whose model is a
 * BaseRectangleLayer. SetReadWrite then disables the child's alignment along the stack's
 * orientation and enables the other one. Children added later get the alignment along the
 * orientation copied and locked through the CollectionChanged handler, and removed children get
 * both alignment properties enabled again. The background and opacity-mask brushes are wrapped
 * here too, and Release frees them together with the collection subscription.
 */
using System.Collections.Specialized;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Velmetix.Core.Undo;
using System.Windows.Controls;

namespace Cocktail.ViewModel.LayoutEditor;

public class StackLayerViewModel : BaseGroupLayerViewModel
{
    public BrushHolderViewModel Background
    {
        get;
        set;
    }

    public BrushHolderViewModel OpacityMask
    {
        get;
        set;
    }

    public StackLayerViewModel(StackLayer layer, IUndoContext undoContext, Velmetix.Core.ViewModelBase parent)
        : base (layer, undoContext, parent)
    {
        // Each content-alignment handler copies only its own axis to the children, and both
        // handlers also refresh the enabled flags.
        Properties["HorizontalContentAlignment"]["DesignValue"].ValueChanged += HorizontalAlignmentChange;
        Properties["VerticalContentAlignment"]["DesignValue"].ValueChanged += VerticalAlignmentChange;

        // An orientation change copies both content alignments to every rectangle child, because
        // the locked axis swaps, and SetReadWrite recomputes which alignment can be edited.
        Properties["Orientation"]["DesignValue"].ValueChanged += (a, b) =>
        {
            foreach (var c in ChildLayers)
            {
                if (c.Model is BaseRectangleLayer baseRect)
                {
                    SetReadWrite(c);
                    if (Model is StackLayer stackNew)
                    {
                        if (baseRect.HorizontalAlignment.DesignValue != stackNew.HorizontalContentAlignment.DesignValue)
                        {
                            baseRect.HorizontalAlignment.DesignValue = stackNew.HorizontalContentAlignment.DesignValue;
                            // The change is announced explicitly and only when the value differs,
                            // so children that already match raise no notification.
                            baseRect.HorizontalAlignment.OnPropertyChanged("DesignValue");
                        }
                        if (baseRect.VerticalAlignment.DesignValue != stackNew.VerticalContentAlignment.DesignValue)
                        {
                            baseRect.VerticalAlignment.DesignValue = stackNew.VerticalContentAlignment.DesignValue;
                            baseRect.VerticalAlignment.OnPropertyChanged("DesignValue");
                        }
                    }
                }
            }
        };


        // Children present at construction only get their enabled flags set here, because
        // CollectionChanged covers only later additions. Their alignment values stay as they are
        // until a content alignment or the orientation changes.
        foreach (var item in ChildLayers)
        {
            if (item.Model is BaseRectangleLayer)
            {
                SetReadWrite(item);
            }
        }

        // Detached again in Release; otherwise the collection would keep calling this handler
        // after the view model is released.
        ChildLayers.CollectionChanged += ChildLayers_CollectionChanged;

        // Both brush wrappers are built from the layer's DesignValue at construction time, share
        // the layer's undo context and use this view model as their parent.
        Background = new BrushHolderViewModel(layer.Background.DesignValue, undoContext, this);
        OpacityMask = new BrushHolderViewModel(layer.OpacityMask.DesignValue, undoContext, this);
    }

    /// <summary>
    /// The brush wrappers are released and set to null before base.Release runs, so Background and
    /// OpacityMask read null afterward.
    /// </summary>
    public override void Release()
    {
        Background.Release();
        Background = null;
        OpacityMask.Release();
        OpacityMask = null;
        ChildLayers.CollectionChanged -= ChildLayers_CollectionChanged;
        base.Release();
    }

    /// <summary>
    /// Only Add and Remove are handled; Replace, Move and Reset leave alignments and enabled flags
    /// untouched. Items that are not LayerViewModel, or whose model is not a BaseRectangleLayer,
    /// are skipped.
    /// </summary>
    void ChildLayers_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Remove)
        {
            // Re-enable the alignment properties of removed children
            foreach (var item in e.OldItems)
            {
                var oldItem = item as LayerViewModel;
                if (oldItem != null && oldItem.Model is BaseRectangleLayer baseRect)
                {
                    // A removed child no longer follows the stack, so both alignments become
                    // editable again while their values stay as they were.
                    oldItem.Properties["HorizontalAlignment"]["DesignValue"].Enabled = true;
                    oldItem.Properties["VerticalAlignment"]["DesignValue"].Enabled = true;
                }
            }
        }
        else if (e.Action == NotifyCollectionChangedAction.Add)
        {
            foreach (var item in e.NewItems)
            {
                var newItem = item as LayerViewModel;
                if (newItem != null)
                {
                    var baseNewItem = newItem.Model as BaseRectangleLayer;
                    if (baseNewItem != null)
                    {
                        var stackNew = Model as StackLayer;
                        if (stackNew != null)
                        {
                            // Example: with Horizontal orientation and a
                            // HorizontalContentAlignment of Center, a new child gets
                            // HorizontalAlignment Center, which is then locked, while its
                            // VerticalAlignment stays editable and unchanged. Vertical orientation
                            // does the same on the other axis.
                            if (stackNew.Orientation.DesignValue == Orientation.Horizontal)
                            {
                                baseNewItem.HorizontalAlignment.DesignValue = stackNew.HorizontalContentAlignment.DesignValue;
                                baseNewItem.HorizontalAlignment.OnPropertyChanged("DesignValue");
                                newItem.Properties["HorizontalAlignment"]["DesignValue"].Enabled = false;
                                newItem.Properties["VerticalAlignment"]["DesignValue"].Enabled = true;
                            }
                            else
                            {
                                baseNewItem.VerticalAlignment.DesignValue = stackNew.VerticalContentAlignment.DesignValue;
                                baseNewItem.VerticalAlignment.OnPropertyChanged("DesignValue");
                                newItem.Properties["HorizontalAlignment"]["DesignValue"].Enabled = true;
                                newItem.Properties["VerticalAlignment"]["DesignValue"].Enabled = false;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the stack's VerticalContentAlignment to each rectangle child whose value differs and
    /// refreshes that child's enabled flags; the sender and event arguments are not used.
    /// </summary>
    void VerticalAlignmentChange(object? sender, Velmetix.Core.ValueChangedEventArgs e)
    {
        foreach (var item in ChildLayers)
        {
            if (item.Model is BaseRectangleLayer baseRect)
            {
                SetReadWrite(item);

                if (Model is StackLayer stack)
                {
                    if (baseRect.VerticalAlignment.DesignValue != stack.VerticalContentAlignment.DesignValue)
                    {
                        baseRect.VerticalAlignment.DesignValue = stack.VerticalContentAlignment.DesignValue;
                        baseRect.VerticalAlignment.OnPropertyChanged("DesignValue");
                    }
                }
            }
        }
    }

    /// <summary>
    /// The horizontal counterpart of VerticalAlignmentChange, copying HorizontalContentAlignment to
    /// each rectangle child that differs.
    /// </summary>
    void HorizontalAlignmentChange(object? sender, Velmetix.Core.ValueChangedEventArgs e)
    {
        foreach (var item in ChildLayers)
        {
            if (item.Model is BaseRectangleLayer baseRect)
            {
                SetReadWrite(item);
                if (Model is StackLayer stack)
                {
                    if (baseRect.HorizontalAlignment.DesignValue != stack.HorizontalContentAlignment.DesignValue)
                    {
                        baseRect.HorizontalAlignment.DesignValue = stack.HorizontalContentAlignment.DesignValue;
                        baseRect.HorizontalAlignment.OnPropertyChanged("DesignValue");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disables the child's alignment along the stack's orientation and enables the other one; if
    /// the model is not a StackLayer, the flags are left alone.
    /// </summary>
    void SetReadWrite(LayerViewModel item)
    {
        if (Model is StackLayer stack)
        {
            if (stack.Orientation.DesignValue == Orientation.Horizontal)
            {
                item.Properties["HorizontalAlignment"]["DesignValue"].Enabled = false;
                item.Properties["VerticalAlignment"]["DesignValue"].Enabled = true;
            }
            if (stack.Orientation.DesignValue == Orientation.Vertical)
            {
                item.Properties["HorizontalAlignment"]["DesignValue"].Enabled = true;
                item.Properties["VerticalAlignment"]["DesignValue"].Enabled = false;
            }
        }
    }
}
