/*
 * Group layer view model: builds a rectangle manipulator bound to the group's top, left, width,
 * height and rotation properties, and keeps a synced collection of child layer view models
 * mirroring the model's layer list. Child view models are created through the parent layout's
 * factory with this group as their parent. Pasting into a group appends inside it rather than
 * beside it, and removing the selected child clears the global selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Windows;
using System.Collections.Specialized;
using Cocktail.Model.Layers;
using Velmetix.Core;
using System.Linq;
using Velmetix.Core.Undo;
using Cocktail.ViewModel.LayoutEditor;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class BaseGroupLayerViewModel : LayerViewModel
    {
        /// <summary>
        /// ParentLayout, used for the manipulator below, resolves because the base constructor has
        /// already stored the parent.
        /// </summary>
        public BaseGroupLayerViewModel(GroupLayer layer, IUndoContext undoContext, ViewModelBase parent)
            : base(layer, undoContext, parent)
        {
            //Setup the manipulator

            #region Setup manipulator
            Manipulator = new ViewModel.LayoutEditor.RectangleManipulatorViewModel(this, ParentLayout)
            {
                TopProperty = Properties["Top"],
                LeftProperty = Properties["Left"],
                WidthProperty = Properties["Width"],
                HeightProperty = Properties["Height"],
                RotationProperty = Properties["Rotation"]
            };
            #endregion

            // Assigning through the base setter also wires error forwarding from each child; the
            // factory builds one view model per model item.
            ChildLayers = new SyncedCollection<LayerViewModel>((IList)layer.Layers, UndoContext, CreateLayerViewModel);
            ChildLayers.CollectionChanged += BaseGroupLayerViewModel_CollectionChanged;
        }

        #region Destructor
        public override void Release()
        {
            // Detached before base.Release, which releases the collection and sets it to null.
            ChildLayers.CollectionChanged -= BaseGroupLayerViewModel_CollectionChanged;

            base.Release();
        }
        #endregion

        /// <summary>
        /// Unlike the base version, which inserts next to this layer, a group takes the pasted
        /// layer as its last child, selects it and expands itself so the new item is visible.
        /// </summary>
        public override void Paste(object obj)
        {
            object obj2 = obj;

            if (obj2 is Model.Layer layer)
            {
                ChildLayers.Add(layer);

                var item = ChildLayers.FirstOrDefault(a => a.Model == obj2);

                if (item != null) item.IsSelected = true;

                IsExpanded = true;
            }

        }
        
        /// <summary>
        /// Depth-first search by UniqueId through nested groups; returns the first match in
        /// collection order, or null when there is none.
        /// </summary>
        internal LayerViewModel FindLayer(string id)
        {
            foreach (var item in ChildLayers)
            {
                if (item.Model.UniqueId.Equals(id))
                {
                    return item;
                }
                else if (item is BaseGroupLayerViewModel baseGroup)
                {
                    var layer = baseGroup.FindLayer(id);
                    if (layer != null)
                        return layer;
                }
            }
            return null;
        }

        private LayerViewModel CreateLayerViewModel(Object model)
        { 
            return ParentLayout.CreateLayerViewModel(model, this);
        }

        /// <summary>
        /// Clears the global selection when the selected layer is removed from this group, so the
        /// selection does not point at a removed layer.
        /// </summary>
        private void BaseGroupLayerViewModel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ViewModel.LayerViewModel item in e.OldItems)
                {
                    if (item == Globals.Instance.SelectedItem)
                    {
                        Globals.Instance.SelectedItem = null;
                    }
                }
            }
        }

    }
}
