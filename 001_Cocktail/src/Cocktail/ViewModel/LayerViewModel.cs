/*
 * Wraps a layer model for the editor, tracking selection, name editing, drag state, a manipulator
 * and a collection of child layer view models. Validation errors are gathered into one dictionary:
 * this layer's own property errors sit under their property names, and each child's errors sit
 * under the child's model name, a dot and the child's own key, so errors bubble up through every
 * level of nesting. Each child's error handler is stored per child so the same delegate can be
 * detached when the child is removed. ErrorsChanged and PropertyChanged use lock-free add and
 * remove, and PropertyChanged subscribers are also attached to the base class event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Velmetix;
using Velmetix.Core;
using Cocktail.Utility;
using Cocktail.ViewModel.LayoutEditor;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel
{
    public class LayerViewModel : ViewModelBase, IClipboardObject, IClipboardTarget, INotifyDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Keys are either a property name of this layer or a child's model name, a dot and that
        /// child's key; values are the error messages. HasErrors is true exactly when this holds at
        /// least one entry.
        /// </summary>
        private Dictionary<String, ICollection<string>> m_validationErrors = new Dictionary<String, ICollection<String>>();

        //Local variables
        private Model.Layer m_model;
        private ViewModelBase m_parent;
        private Boolean m_editingName;
        /// <summary>
        /// Plain stored flags with no change notification; BrushHolderViewModel sets both to true
        /// on its preview layer.
        /// </summary>
        private Boolean m_isEnabledOverridden, m_isEnabledOverrideValue;
        private SyncedCollection<LayerViewModel> m_childLayers;
        private Boolean m_isInDragAndDrop;

        /// <summary>
        /// Backing delegates for the custom ErrorsChanged and PropertyChanged accessors below; the
        /// handlers in this class invoke these fields directly.
        /// </summary>
        private EventHandler<DataErrorsChangedEventArgs> ErrorsChangedEvent;
        private PropertyChangedEventHandler PropertyChangedEvent;

        /// <summary>
        /// Scratch slot reused for whichever handler is being attached or detached at the moment;
        /// the handlers kept for later removal live in m_childErrorsChangedHandlers.
        /// </summary>
        private EventHandler<DataErrorsChangedEventArgs> m_dataErrorsChanged;
        /// <summary>
        /// Maps each child to the exact delegate subscribed to its ErrorsChanged, because a lambda
        /// can only be unsubscribed through the same delegate instance.
        /// </summary>
        private Dictionary<LayerViewModel, EventHandler<DataErrorsChangedEventArgs>> m_childErrorsChangedHandlers = new Dictionary<LayerViewModel, EventHandler<DataErrorsChangedEventArgs>>();

        public LayerViewModel(Model.Layer model, IUndoContext undoContext, ViewModelBase parent)
            : base(model, undoContext)
        {
            m_model = model as Model.Layer;

            // Parent must be set here, before anything asks for ParentLayout;
            // BaseGroupLayerViewModel's constructor uses ParentLayout as soon as this base
            // constructor returns.
            Parent = parent;

            // Runs during construction, so this layer's existing property errors are in the
            // dictionary before any view binds to it.
            SetupPropertyValidation();
        }
        public Model.Layer Model
        {
            get { return m_model; }
        }
        public ViewModelBase Parent
        {
            get
            {
                return m_parent;
            }
            private set
            {
                m_parent = value;
                OnPropertyChanged("Parent");
            }
        }
        public LayoutViewModel ParentLayout 
        { 
            get
            {
                // Climbs through parent layers recursively until it reaches the layout; returns
                // null when the chain ends in anything else or in no parent.
                if (Parent is LayoutViewModel layout) return layout;
                else if (Parent is LayerViewModel layer) return layer.ParentLayout;
                
                return null;
            }
        }

        public override bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                // Selecting makes this layer the global selection; deselecting also ends name
                // editing.
                if (value) Globals.Instance.SelectedItem = this;
                else if (EditingName) EditingName = false;

                m_isSelected = value;

                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsInDragAndDrop
        {
            get
            {
                return m_isInDragAndDrop;
            }
            set
            {
                m_isInDragAndDrop = value;

                OnPropertyChanged("IsInDragAndDrop");
            }
        }

        public Boolean EditingName
        {
            get
            {
                return m_editingName;
            }
            set
            {
                m_editingName = value;
                OnPropertyChanged("EditingName");
            }
        }

        public Boolean IsEnabledOverridden
        {
            get
            {
                return m_isEnabledOverridden;
            }

            set
            {
                m_isEnabledOverridden = value;
            }
        }

        public Boolean IsEnabledOverrideValue
        {
            get
            {
                return m_isEnabledOverrideValue;
            }

            set
            {
                m_isEnabledOverrideValue = value;
            }
        }

        public SyncedCollection<LayerViewModel> ChildLayers
        {
            get
            {
                return m_childLayers;
            }
            set
            {
                m_childLayers = value;

                // Raise the PropertyChanged event.
                OnPropertyChanged("ChildLayers");

                // Handler for children already present at assignment; children added later get a
                // lambda built in ChildLayers_CollectionChanged instead.
                m_dataErrorsChanged = ChildLayers_ErrorsChanged;

                m_childLayers.CollectionChanged += ChildLayers_CollectionChanged;

                // Call the add method on current objects already in the group.
                if (m_childLayers != null)
                {
                    foreach (var s in m_childLayers)
                    {
                        s.ErrorsChanged += m_dataErrorsChanged;
                        // Remembered so ChildLayers_CollectionChanged can detach this exact
                        // delegate when the child is removed.
                        m_childErrorsChangedHandlers[s] = m_dataErrorsChanged;

                        if (s.HasErrors)
                        {
                            foreach (var kvP in s.ValidationErrors)
                            {
                                // Example: a child named Logo with an error on Width is stored
                                // here as Logo.Width; if Logo has its own child Star with an error
                                // on Fill, Logo holds Star.Fill and this layer holds
                                // Logo.Star.Fill.
                                var name = s.Model.Name + "." + kvP.Key;

                                m_validationErrors[name] = kvP.Value;

                                OnPropertyChanged("HasErrors");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the error dictionary and the per-child subscriptions in step with the collection;
        /// only Remove and Add actions are handled, and HasErrors is raised for every change.
        /// </summary>
        private void ChildLayers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (LayerViewModel item in e.OldItems)
                {
                    //Remove item from validation errors list
                    LayerViewModel layer = item;

                    // Fetches the delegate attached when the child was added; TryGetValue leaves
                    // the out value null when the child is not in the map.
                    m_childErrorsChangedHandlers.TryGetValue(layer, out m_dataErrorsChanged);

                    item.ErrorsChanged -= m_dataErrorsChanged;
                    m_childErrorsChangedHandlers.Remove(layer);

                    // ToList takes a snapshot so entries can be removed while iterating. Matching
                    // uses the child's name plus a dot, so removing Logo drops Logo.Width but not
                    // Logo2.Width; ErrorsChanged is raised for each dropped key.
                    foreach (var kvP in m_validationErrors.ToList())
                    {
                        if (kvP.Key.StartsWith(item.Model.Name + ".", StringComparison.Ordinal))
                        {
                            m_validationErrors.Remove(kvP.Key);
                            ErrorsChangedEvent?.Invoke(this, new DataErrorsChangedEventArgs(kvP.Key));
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (LayerViewModel item in e.NewItems)
                {
                    //Add new items to validation errors list

                    m_dataErrorsChanged = (s, en) => Property_ErrorsChanged(s, en, item.Model.Name);

                    item.ErrorsChanged += m_dataErrorsChanged;
                    m_childErrorsChangedHandlers[item] = m_dataErrorsChanged;

                    // Copies errors the child already has when it is added, since ErrorsChanged
                    // only reports later changes.
                    if (item.HasErrors)
                    {
                        foreach (var kvP in item.ValidationErrors)
                        {
                            var name = item.Model.Name + "." + kvP.Key;

                            m_validationErrors[name] = kvP.Value;

                            ErrorsChangedEvent?.Invoke(this, new DataErrorsChangedEventArgs(name));
                        }
                    }
                }
            }

            OnPropertyChanged("HasErrors");
        }

        private ManipulatorViewModel m_manipulator;
        public ManipulatorViewModel Manipulator 
        {
            get
            {
                return m_manipulator;
            }
            set
            {
                m_manipulator = value;
            }
        }

        public ClipboardType CliboardObjectType
        {
            get
            {
                return ClipboardType.CocktailLayer;
            }
        }

        public Boolean CanPaste(ClipboardType clipboardType)
        {
            return (clipboardType == ClipboardType.CocktailLayer);
        }

        /// <summary>
        /// Inserts the pasted layer into the parent's collection at the position this layer's model
        /// occupies, so it lands just before this layer among its siblings, then selects the view
        /// model the collection created for it. Objects that are not layer models are ignored.
        /// </summary>
        public virtual void Paste(object obj)
        {
            if (obj is Model.Layer layer)
            {
                if (Parent is LayoutViewModel parentLayout)
                {
                    int index = parentLayout.Layers.IndexOf(Model);
                    parentLayout.Layers.Insert(index, obj);

                    var item = parentLayout.Layers.FirstOrDefault(a => a.Model == obj);
                    if (item != null) item.IsSelected = true;
                }
                else if (Parent is LayerViewModel parentLayer)
                { 
                    int index = parentLayer.ChildLayers.IndexOf(Model);
                    parentLayer.ChildLayers.Insert(index, obj);
                    
                    var item = parentLayer.ChildLayers.FirstOrDefault(a => a.Model == obj);
                    if (item != null) item.IsSelected = true;
                }
            }
        }

        private Boolean m_isDragOver = false;
        public Boolean IsDragOver
        {
            get
            {
                return m_isDragOver;
            }
            internal set
            {
                m_isDragOver = value;

                OnPropertyChanged("IsDragOver");
            }
        }

        #region Destructor
        /// <summary>
        /// Releases each child before the collection that holds them, then the manipulator, and
        /// drops the parent reference before the base class finishes.
        /// </summary>
        public override void Release()
        {
            //Release child layers
            if (m_childLayers != null)
            {
                foreach (var item in m_childLayers)
                {
                    item.Release();
                }
                m_childLayers.Release();
                m_childLayers = null;
            }

            if (Manipulator != null)
            {
                Manipulator.Release();
                Manipulator = null;
            }

            m_parent = null;

            base.Release();
        }
        #endregion

        #region INotifyDataErrorInfo Members
        public Dictionary<String, ICollection<String>> ValidationErrors
        {
            get
            {
                return m_validationErrors;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add
            {
                EventHandler<DataErrorsChangedEventArgs> handler =
                    this.ErrorsChangedEvent;
                EventHandler<DataErrorsChangedEventArgs> previous;
                EventHandler<DataErrorsChangedEventArgs> newHandler;
                // Lock-free add: read the current delegate, combine, and swap the result in only
                // if the field still holds what was read; if another thread changed it in between,
                // CompareExchange returns the newer value and the loop retries with it.
                do
                {
                    previous = handler;
                    newHandler = (EventHandler<DataErrorsChangedEventArgs>)
                        Delegate.Combine(previous, value);
                    handler = Interlocked.CompareExchange(ref ErrorsChangedEvent, newHandler, previous);
                }

                while (handler != previous);
            }
            remove
            {
                EventHandler<DataErrorsChangedEventArgs> handler =
                    this.ErrorsChangedEvent;
                EventHandler<DataErrorsChangedEventArgs> previous;
                EventHandler<DataErrorsChangedEventArgs> newHandler;
                // Same retry loop as add, using Delegate.Remove.
                do
                {
                    previous = handler;
                    newHandler = (EventHandler<DataErrorsChangedEventArgs>)
                        Delegate.Remove(previous, value);
                    handler = Interlocked.CompareExchange(ref ErrorsChangedEvent, newHandler, previous);
                }

                while (handler != previous);
            }
        }

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Subscribers also join the base class event, so they receive notifications raised
                // there as well as those from OnPropertyChanged below, which invokes only this
                // class's delegate.
                base.PropertyChanged += value; // what the base classes raise (IsExpanded, Properties...)
                PropertyChangedEventHandler handler = this.PropertyChangedEvent;
                PropertyChangedEventHandler previous;
                PropertyChangedEventHandler newHandler;
                do
                {
                    previous = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(
                    previous, value);
                    handler = Interlocked.CompareExchange(ref PropertyChangedEvent, newHandler, previous);
                }

                while (handler != previous);
            }
            remove
            {
                // Mirrors add, so a removed handler stops hearing both sources.
                base.PropertyChanged -= value;
                PropertyChangedEventHandler handler = this.PropertyChangedEvent;
                PropertyChangedEventHandler previous;
                PropertyChangedEventHandler newHandler;
                do
                {
                    previous = handler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(
                    previous, value);
                    handler = Interlocked.CompareExchange(ref PropertyChangedEvent, newHandler, previous);
                }

                while (handler != previous);
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler eventHandler = this.PropertyChangedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// For each property, a handler capturing that property's name is built, but it is attached
        /// only when the property's value is a DataLink, to the entry for the link's value type.
        /// Errors already present are copied in under the property name.
        /// </summary>
        public void SetupPropertyValidation()
        {
            //Iterate through all properties
            foreach (var prop in Properties)
            {
                var name = prop.Key;

                m_dataErrorsChanged = (s, en) => Property_ErrorsChanged(s, en, name);

                var property = prop.Value;

                if (property.Value is Model.DataLink dataLink)
                {
                    property[dataLink.ValueType].ErrorsChanged += m_dataErrorsChanged;
                }

                if (property.HasErrors) m_validationErrors.Add(name, (ICollection<string>)property.GetErrors((property.Value as Model.DataLink)?.ValueType));
            }

            OnPropertyChanged("HasErrors");
        }

        /// <summary>
        /// Returns null rather than an empty collection for an empty name or a key with no errors;
        /// Property_ErrorsChanged treats that null as the signal to remove a child's entry.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName) ||
                   !m_validationErrors.ContainsKey(propertyName))
                return null;
            return (m_validationErrors[propertyName]);
        }

        public Boolean HasErrors
        {
            // Not raised automatically; each method that changes the dictionary raises HasErrors
            // itself.
            get { return m_validationErrors.Count() > 0; }
        }

        /// <summary>
        /// Two kinds of sender: a Property updates the entry under the captured name, reading
        /// errors from the sub-entry the event names; a child LayerViewModel updates the entry
        /// keyed by the child's model name, a dot and the child's key. For any other sender only
        /// HasErrors is raised.
        /// </summary>
        private void Property_ErrorsChanged(object sender, DataErrorsChangedEventArgs e, string name)
        {
            if (sender is Property)
            {
                if (Properties[name][e.PropertyName].HasErrors)
                {
                    m_validationErrors[name] = (ICollection<string>)Properties[name][e.PropertyName].GetErrors(e.PropertyName);
                }
                else
                {
                    m_validationErrors.Remove(name);
                }

                ErrorsChangedEvent?.Invoke(this, new DataErrorsChangedEventArgs(name));
            }
            else if (sender is LayerViewModel vm)
            {
                var propertyName = vm.Model.Name + "." + e.PropertyName;
                if (vm.GetErrors(e.PropertyName) != null)
                {
                    m_validationErrors[propertyName] = (ICollection<string>)vm.GetErrors(e.PropertyName);
                }
                else
                {
                    m_validationErrors.Remove(propertyName);
                }

                ErrorsChangedEvent?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }

            OnPropertyChanged("HasErrors");
        }
        /// <summary>
        /// Passes this layer's own name, which only matters for a Property sender; for a child
        /// sender the key comes from the child.
        /// </summary>
        private void ChildLayers_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            Property_ErrorsChanged(sender, e, Model.Name);
        }
    }
}
