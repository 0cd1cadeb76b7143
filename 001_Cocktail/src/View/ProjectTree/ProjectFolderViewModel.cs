using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Cocktail.ViewModel;
using Cocktail.View;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System.Collections.Generic;
using Cocktail.Model;
using Cocktail.Utility;

namespace Cocktail.ViewModel
{
    /// <summary>
    /// A project-tree folder. It keeps its items sorted by name and accepts a paste only of its own
    /// clipboard type.
    /// </summary>
    public class ProjectFolderViewModel : SelectableItemViewModel, INamedViewModel, Cocktail.Utility.IClipboardTarget
    {
        #region Fields

        private string _name;

        private IEnumerable<ViewModelBase> _items;

        /// <summary>
        /// Stores data for the tree view data binding
        /// </summary>
        private CollectionViewSource _sortedItems;

        /// <summary>
        /// Identifies the type of things to be pasted
        /// when clipboard contains something
        /// </summary>
        private ClipboardType _clipboardType;

        #endregion

        #region Constructors

        public ProjectFolderViewModel(IUndoContext undoContext) : base(null, undoContext)
        {
            // The property setter raises change notification; the field is used directly below.
            SortedItems = new CollectionViewSource();
            _sortedItems.SortDescriptions.Clear();
            // The key is the property name "Name", so each item sorts by its own Name property.
            _sortedItems.SortDescriptions.Add(new SortDescription(nameof(ProjectFolderViewModel.Name), ListSortDirection.Ascending));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Assigns or removes the name change handlers when items are added to or removed from
        /// the items collection.
        /// </summary>
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // If items were added, assign value changed event handlers to each
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only Add and Remove are handled; other actions attach or detach nothing.
                foreach (ViewModelBase i in e.NewItems)
                {
                    // A rename then re-sorts the view.
                    i.Properties[nameof(ProjectFolderViewModel.Name)].ValueChanged += this.Item_ValueChanged;
                }
            }

            // If items were removed, unassign event handlers
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ViewModelBase i in e.OldItems)
                {
                    i.Properties[nameof(ProjectFolderViewModel.Name)].ValueChanged -= this.Item_ValueChanged;
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets name of the project folder on the project tree
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(ProjectFolderViewModel.Name));
            }
        }

        /// <summary>
        /// Gets or sets the items in the folder
        /// </summary>
        public IEnumerable<ViewModelBase> Items
        {
            get => _items;
            set
            {
                _items = value;
                // Source is set before the handlers below, since they refresh the view built from
                // it.
                _sortedItems.Source = Items;

                // Assign event handlers for sorting when values are changed
                // in an item's properties
                foreach (var item in _items)
                {
                    // Items present now get an anonymous handler. Items added later get
                    // Item_ValueChanged, which removal detaches.
                    item.Properties[nameof(ProjectFolderViewModel.Name)].ValueChanged += (a, b) =>
                    {
                        _sortedItems.View.Refresh();
                    };
                }

                // If value is a collection, update sorting when collection is changed
                if (value is INotifyCollectionChanged collection)
                {
                    // Later additions and removals go through OnItemsCollectionChanged.
                    collection.CollectionChanged += this.OnItemsCollectionChanged;
                }


                OnPropertyChanged(nameof(ProjectFolderViewModel.Items));
            }
        }

        /// <summary>
        /// Gets or sets the SortedItems value.
        /// </summary>
        public CollectionViewSource SortedItems
        {
            get => _sortedItems;
            set
            {
                _sortedItems = value;
                OnPropertyChanged(nameof(ProjectFolderViewModel.SortedItems));
            }
        }

        /// <summary>
        /// Gets or sets clipboard type
        /// </summary>
        public ClipboardType GetClipboardType
        {
            // This is the one type the folder accepts; NotSet until assigned.
            get => _clipboardType;
            set => _clipboardType = value;
        }

        #endregion

        #region Interface Methods


        /// <inheritdoc/>
        public bool CanPaste(ClipboardType clipboardType)
        {
            // Only an exact match is accepted.
            return _clipboardType == clipboardType;
        }

        /// <inheritdoc/>
        public void Paste(object obj)
        {
            // The paste is handed to the project, not added to this folder's items.
            Globals.Instance.MainWindowVM.Project.Paste(obj);
        }
        #endregion



        /// <summary>
        /// Triggered when an item's property value is changed
        /// </summary>
        private void Item_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Refreshing re-sorts the view after a rename.
            _sortedItems.View.Refresh();
        }

    }
}
