/*
 * Keeps rectangle-shaped children of a stack layer aligned with the stack. Along the stack's
 * orientation, a child's alignment takes the stack's content alignment and its alignment property
 * is disabled for editing, while the other axis stays editable. The constructor sets the enabled
 * flags for the current children. It then subscribes to design-value changes of the orientation
 * and both content alignments, and to changes in the child collection. Added children get the
 * copied alignment and flags, and removed children get both alignment properties re-enabled. The
 * three value handlers reapply flags and alignments across all rectangle children.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls;
using Cocktail.Model;
using Cocktail.Model.Layers;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace App.Views
{
    public sealed class StackLayerViewModel : ChildLayerGroup
    {
        public StackLayerViewModel(StackLayer model, IUndoContext undoContext, ViewModelBase parent) :
            base(model, undoContext, parent)
        {
            // Each handler is attached to the DesignValue sub-property, so it fires when the
            // design-time value of that stack setting changes.
            Properties[nameof(StackLayer.HorizontalContentAlignment)][nameof(DataLink<double>.DesignValue)].ValueChanged += _HorizontalContentAlignment_ValueChanged;
            Properties[nameof(StackLayer.VerticalContentAlignment)][nameof(DataLink<double>.DesignValue)].ValueChanged += _VerticalContentAlignment_ValueChanged;
            Properties[nameof(StackLayer.Orientation)][nameof(DataLink<double>.DesignValue)].ValueChanged += _Orientation_ValueChanged;
            // Existing children only get their enabled flags here. Their alignment values are not
            // copied until an orientation or content alignment change, or until they are added
            // again.
            foreach (var child in ChildLayers)
            {
                if (child.Model is BaseRectangleLayer)
                {
                    SetReadWrite(child);
                }
            }

            ChildLayers.CollectionChanged += _ChildLayers_CollectionChanged;
            Background = new BrushPropertyViewModel(model.Background.DesignValue, undoContext, this);
            OpacityMask = new BrushPropertyViewModel(model.OpacityMask.DesignValue, undoContext, this);
        }

        BrushPropertyViewModel _Background;
        public BrushPropertyViewModel Background
        {
            get { return _Background; }
            set
            {
                _Background = value;
            }
        }

        BrushPropertyViewModel _OpacityMask;
        public BrushPropertyViewModel OpacityMask
        {
            get { return _OpacityMask; }
            set
            {
                _OpacityMask = value;
            }
        }

        /// <summary>
        /// The brush view models are released and cleared before the collection handler is detached
        /// and the base releases the rest.
        /// </summary>
        public override void Release()
        {
            Background.Release();
            OpacityMask.Release();
            Background = null;
            OpacityMask = null;
            ChildLayers.CollectionChanged -= _ChildLayers_CollectionChanged;
            base.Release();
        }

        /// <summary>
        /// Only Remove and Add are handled; Replace, Move and Reset pass through without changes.
        /// Layers whose model is not a BaseRectangleLayer are skipped in both branches.
        /// </summary>
        private void _ChildLayers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A removed child no longer follows the stack, so both of its alignment properties
            // become editable again.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in e.OldItems)
                {
                    if (item is BaseLayerVM BaseLayer && BaseLayer.Model is BaseRectangleLayer)
                    {
                        BaseLayer.Properties[nameof(Model.HorizontalAlignment)][nameof(DataLink<double>.DesignValue)].Enabled = true;
                        BaseLayer.Properties[nameof(Model.VerticalAlignment)][nameof(DataLink<double>.DesignValue)].Enabled = true;
                    }
                }
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems)
                {
                    if (item is BaseLayerVM BaseLayer && BaseLayer.Model is BaseRectangleLayer RectangleLayer)
                    {
                        if (Model is StackLayer StackLayer)
                        {
                            // Example: in a horizontal stack with HorizontalContentAlignment
                            // Center, an added child's HorizontalAlignment becomes Center and is
                            // locked, and its VerticalAlignment is unlocked. Any orientation other
                            // than Horizontal takes the vertical branch.
                            if(StackLayer.Orientation.DesignValue == Orientation.Horizontal)
                            {
                                RectangleLayer.HorizontalAlignment.DesignValue = StackLayer.HorizontalContentAlignment.DesignValue;
                                // The notification is raised on the DataLink right after the
                                // direct DesignValue assignment, so bindings to the child's
                                // alignment see the copied value.
                                RectangleLayer.HorizontalAlignment.OnPropertyChanged(nameof(DataLink<double>.DesignValue));
                                BaseLayer.Properties[nameof(Model.HorizontalAlignment)][nameof(DataLink<double>.DesignValue)].Enabled = false;
                                BaseLayer.Properties[nameof(Model.VerticalAlignment)][nameof(DataLink<double>.DesignValue)].Enabled = true;
                            }
                            else
                            {
                                RectangleLayer.VerticalAlignment.DesignValue = StackLayer.VerticalContentAlignment.DesignValue;
                                RectangleLayer.VerticalAlignment.OnPropertyChanged(nameof(DataLink<double>.DesignValue));
                                BaseLayer.Properties[nameof(Model.HorizontalAlignment)][nameof(DataLink<double>.DesignValue)].Enabled = true;
                                BaseLayer.Properties[nameof(Model.VerticalAlignment)][nameof(DataLink<double>.DesignValue)].Enabled = false;
                            }
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// The locked axis switches with the orientation, so the flags are reapplied and both
        /// content alignments are copied into every rectangle child.
        /// </summary>
        private void _Orientation_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            foreach (BaseLayerVM child in ChildLayers)
            {
                if (child.Model is BaseRectangleLayer BaseRectangleLayer)
                {
                    SetReadWrite(child);
                    if (Model is StackLayer StackLayer)
                    {
                        // The assignment and notification are skipped when the two design values
                        // already match, which avoids redundant change events.
                        if (BaseRectangleLayer.HorizontalAlignment.DesignValue != StackLayer.HorizontalContentAlignment.DesignValue)
                        {
                            BaseRectangleLayer.HorizontalAlignment.DesignValue = StackLayer.HorizontalContentAlignment.DesignValue;
                            BaseRectangleLayer.HorizontalAlignment.OnPropertyChanged(nameof(DataLink<double>.DesignValue));
                        }
                        if (BaseRectangleLayer.VerticalAlignment != StackLayer.VerticalContentAlignment)
                        {
                            BaseRectangleLayer.VerticalAlignment.DesignValue = StackLayer.VerticalContentAlignment.DesignValue;
                            BaseRectangleLayer.VerticalAlignment.OnPropertyChanged(nameof(DataLink<double>.DesignValue));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the horizontal alignment is copied here, whatever the orientation. SetReadWrite
        /// runs as well, so the flags keep matching the current orientation.
        /// </summary>
        private void _HorizontalContentAlignment_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            foreach (BaseLayerVM child in ChildLayers)
            {
                if (child.Model is BaseRectangleLayer BaseRectangleLayer)
                {
                    SetReadWrite(child);
                    if (Model is StackLayer StackLayer)
                    {
                        if (BaseRectangleLayer.HorizontalAlignment.DesignValue != StackLayer.HorizontalContentAlignment.DesignValue)
                        {
                            BaseRectangleLayer.HorizontalAlignment.DesignValue = StackLayer.HorizontalContentAlignment.DesignValue;
                            BaseRectangleLayer.HorizontalAlignment.OnPropertyChanged(nameof(DataLink<double>.DesignValue));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of the horizontal handler: it refreshes the flags and copies the stack's
        /// vertical content alignment into each rectangle child.
        /// </summary>
        private void _VerticalContentAlignment_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            foreach (BaseLayerVM child in ChildLayers)
            {
                if (child.Model is BaseRectangleLayer BaseRectangleLayer)
                {
                    SetReadWrite(child);
                    if (Model is StackLayer StackLayer)
                    {
                        if (BaseRectangleLayer.VerticalAlignment != StackLayer.VerticalContentAlignment)
                        {
                            BaseRectangleLayer.VerticalAlignment.DesignValue = StackLayer.VerticalContentAlignment.DesignValue;
                            BaseRectangleLayer.VerticalAlignment.OnPropertyChanged(nameof(DataLink<double>.DesignValue));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Locks the alignment on the stack's axis. Horizontal disables HorizontalAlignment and
        /// enables VerticalAlignment, and Vertical does the reverse. The nameof on the stack's
        /// model only supplies the string key that is looked up in the child's Properties.
        /// </summary>
        private void SetReadWrite(BaseLayerVM BaseLayer)
        {
            if (Model is StackLayer StackLayer)
            {
                if (StackLayer.Orientation.DesignValue == Orientation.Horizontal)
                {
                    BaseLayer.Properties[nameof(Model.HorizontalAlignment)][nameof(DataLink<double>.DesignValue)].Enabled = false;
                    BaseLayer.Properties[nameof(Model.VerticalAlignment)][nameof(DataLink<double>.DesignValue)].Enabled = true;
                }
                if (StackLayer.Orientation.DesignValue == Orientation.Vertical)
                {
                    BaseLayer.Properties[nameof(Model.HorizontalAlignment)][nameof(DataLink<double>.DesignValue)].Enabled = true;
                    BaseLayer.Properties[nameof(Model.VerticalAlignment)][nameof(DataLink<double>.DesignValue)].Enabled = false;
                }
            }
        }
    }
}
