/*
 * Links a set element to one item of a project data source and exposes both for binding. The
 * constructor stores the model and resolves the source at once through the application session's
 * current project. It matches each source's UniqueId against the model's DataSourceId, then each
 * item's Id against the model's ItemId. The drag methods and ReattachToSource act on whichever
 * item that lookup found, and leave the item alone when none was found. Selection and drag state
 * are flags that raise property-change notifications.
 */
using System.Linq;
using Cocktail.Model;
using Cocktail.Model.Data;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace App.Views
{
    public sealed class DataSourceElementViewModel : ViewModelBase
    {
        public DataSourceElementViewModel(SetElement model, IUndoContext undoContext) :
            base(model, undoContext)
        {
            Model = model;
            ResolveDataSource();
        }

        SetElement _Model;
        /// <summary>
        /// Setting Model neither re-resolves the source nor raises a notification, so changed ids
        /// only take effect through ResolveDataSource or ReattachToSource.
        /// </summary>
        public SetElement Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
            }
        }

        DataSourceViewModel _DataSource;
        public DataSourceViewModel DataSource
        {
            get { return _DataSource; }
            protected set
            {
                _DataSource = value;
                OnPropertyChanged(nameof(DataSource));
            }
        }

        DataItem _DataSourceItem;
        public DataItem DataSourceItem
        {
            get { return _DataSourceItem; }
            protected set
            {
                _DataSourceItem = value;
                OnPropertyChanged(nameof(DataSourceItem));
            }
        }

        /// <summary>
        /// Writes the base class's m_isSelected field and raises a notification on every set, even
        /// when the value is unchanged.
        /// </summary>
        public override bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                m_isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        bool _IsInDragAndDrop;
        public bool IsInDragAndDrop
        {
            get { return _IsInDragAndDrop; }
            set
            {
                _IsInDragAndDrop = value;
                OnPropertyChanged(nameof(IsInDragAndDrop));
            }
        }

        bool _IsDragOver;
        public bool IsDragOver
        {
            get { return _IsDragOver; }
            internal set
            {
                _IsDragOver = value;
                OnPropertyChanged(nameof(IsDragOver));
            }
        }

        /// <summary>
        /// The item is only searched when a source matched; FirstOrDefault takes the first match
        /// when several sources or items share an id.
        /// </summary>
        internal void ResolveDataSource()
        {
            DataSource = AppSession.Instance.MainWindowVM.Project.DataSources.FirstOrDefault(Item => Item.Model.UniqueId == Model.DataSourceId);
            if (DataSource != null)
            {
                DataSourceItem = DataSource.AllItems.FirstOrDefault(Item => Item.Id == Model.ItemId);
            }
        }

        internal void BeginDrag()
        {
            if (DataSourceItem != null)
            {
                DataSourceItem.IncreaseReference();
            }
        }

        internal void EndDrag()
        {
            if (DataSourceItem != null)
            {
                DataSourceItem.DecreaseReference();
            }
        }

        /// <summary>
        /// Unlike EndDrag, this does not call DecreaseReference; it calls InInitial on the item
        /// instead.
        /// </summary>
        internal void CancelDrag()
        {
            if (DataSourceItem != null)
            {
                DataSourceItem.InInitial();
            }
        }

        /// <summary>
        /// Repeats the lookup of ResolveDataSource and calls AddReference on the found item; a
        /// warning is logged when either the source or the item is missing.
        /// </summary>
        internal void ReattachToSource()
        {
            DataSource = AppSession.Instance.MainWindowVM.Project.DataSources.FirstOrDefault(Item => Item.Model.UniqueId == Model.DataSourceId);
            if (DataSource != null)
            {
                DataSourceItem = DataSource.AllItems.FirstOrDefault(Item => Item.Id == Model.ItemId);
                if (DataSourceItem != null)
                {
                    DataSourceItem.AddReference();
                    return;
                }
            }
            AppSession.Instance.Log.Warning("In SetElementVM.InReloadDataSource:\nData source and item has removed!");
        }
    }
}
