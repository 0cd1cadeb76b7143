/*
 * View model for a Layer in a tree whose parent is either the owning LayoutViewModel or another
 * LayerViewModel. ParentLayout walks up that chain to the layout. Selecting a layer makes it the
 * session's selected item, and deselecting it ends name editing. Pasting a Layer inserts it just
 * before this one in the parent's list and selects its new view model. Release tears down child
 * layers, the manipulator and the parent link, in that order.
 */
using Velmetix.Core.Undo;
using System.Linq;
using Velmetix.Core;
using Cocktail.Model;

namespace App.Views
{
    public class LayerViewModel : ViewModelBase, IClipboardSource2, IDropTarget
    {
        /// <summary>
        /// These two override fields use plain accessors and raise no PropertyChanged, so bindings
        /// do not see their changes.
        /// </summary>
        private bool m_isEnabledOverridden;
        private bool m_isEnabledOverrideValue;

        private CanvasItemContext m_manipulator;
        private readonly Layer m_model;
        private ViewModelBase m_parent;
        private SyncedCollection<LayerViewModel>? m_childLayers;
        private bool m_editingName;
        private bool m_isInDragAndDrop;
        private bool m_isDragOver;


        public LayerViewModel(Layer model, IUndoContext undoContext, ViewModelBase parent) : base(model, undoContext)
        {
            m_model = model;
            Parent = parent;
        }

        public Layer Model => this.m_model;

        public ViewModelBase Parent
        {
            get { return this.m_parent; }
            private set
            {
                this.m_parent = value;
                this.OnPropertyChanged(ResourceStrings.Lookup(66531990));
            }
        }

        /// <summary>
        /// Recurses through parent layers. Example: a layer inside a layer inside a layout returns
        /// that layout; a chain ending in any other parent returns null.
        /// </summary>
        public LayoutViewModel? ParentLayout
        {
            get
            {
                if (Parent is LayoutViewModel layout) return layout;
                else if (Parent is LayerViewModel layer) return layer.ParentLayout;
                else return null;
            }
        }

        public override bool IsSelected
        {
            get { return this.m_isSelected; }
            set
            {
                // Selecting never touches EditingName; deselecting while editing turns editing off
                // before the flag changes.
                if (value) AppSession.Instance.SelectedItem = this;
                else if (this.EditingName) this.EditingName = false;
                this.m_isSelected = value;
                this.OnPropertyChanged(ResourceStrings.Lookup(66533593));
            }
        }

        public bool IsInDragAndDrop
        {
            get { return this.m_isInDragAndDrop; }
            set
            {
                this.m_isInDragAndDrop = value;
                this.OnPropertyChanged(ResourceStrings.Lookup(66531973));
            }
        }

        public bool EditingName
        {
            get { return this.m_editingName; }
            set
            {
                this.m_editingName = value;
                this.OnPropertyChanged(ResourceStrings.Lookup(66532031));
            }
        }

        public bool IsEnabledOverridden { get => this.m_isEnabledOverridden; set => this.m_isEnabledOverridden = value; }
        public bool IsEnabledOverrideValue { get => this.m_isEnabledOverrideValue; set => this.m_isEnabledOverrideValue = value; }

        public SyncedCollection<LayerViewModel>? ChildLayers
        {
            get { return this.m_childLayers; }
            set
            {
                this.m_childLayers = value;
                this.OnPropertyChanged(ResourceStrings.Lookup(66532013));
            }
        }

        public CanvasItemContext Manipulator
        {
            get { return m_manipulator; }
            set { m_manipulator = value; }
        }

        public ClipboardKind CliboardObjectType => ClipboardKind.CocktailLayer;

        public bool IsDragOver
        {
            get { return this.m_isDragOver; }
            internal set
            {
                m_isDragOver = value;
                this.OnPropertyChanged(ResourceStrings.Lookup(66532035));
            }
        }

        /// <summary>
        /// True only for the CocktailLayer kind.
        /// </summary>
        public bool IsLayerKind(ClipboardKind objType)
        {
            return objType == ClipboardKind.CocktailLayer;
        }

        public virtual void PasteObject(object droppedObject)
        {
            if (droppedObject is Layer layer)
            {
                if (this.Parent is LayoutViewModel layout)
                {
                    // The parent list is indexed and inserted into by model, so inserting at this
                    // layer's index places the pasted layer just before it.
                    var index = layout.Layers.IndexOf(this.Model);
                    layout.Layers.Insert(index, layer);
                    // The new view model is found by comparing models; if none matches, nothing
                    // gets selected.
                    var matching = layout.Layers.FirstOrDefault((l) => l.Model == layer);
                    if (matching != null) matching.IsSelected = true;
                }
                else if (this.Parent is LayerViewModel layerViewModel)
                {
                    var index = layerViewModel.ChildLayers.IndexOf(this.Model);
                    layerViewModel.ChildLayers.Insert(index, layer);
                    var matching = layerViewModel.ChildLayers.FirstOrDefault((l) => l.Model == layer);
                    if (matching != null) matching.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Children are released before their collection, and both the collection and the
        /// manipulator are cleared without change notification, so a second call skips them.
        /// </summary>
        public override void Release()
        {
            if (this.m_childLayers != null)
            {
                foreach (var child in m_childLayers)
                {
                    child.Release();
                }
                m_childLayers.Release();
                m_childLayers = null;
            }

            if (this.Manipulator != null)
            {
                Manipulator.Release();
                Manipulator = null;
            }
            
            m_parent = null;
            base.Release();
        }
    }
}
