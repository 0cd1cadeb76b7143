/*
 * Builds the editing view for one set, merging every row of the project's data sources with the
 * elements already counted into the set. Each row becomes a SetElementViewModel in AllItems, and
 * the set's own elements are reused rather than duplicated. Data-source, layout and
 * export-property events do not rebuild anything straight away; they record pending work in three
 * keyed dictionaries or raise a refresh flag, and UpdateItems applies that work when the tab is
 * selected or the set changes while selected. Items are filtered by count mode and field filters,
 * then grouped per data source for display. Changing an item's count adds it to or removes it from
 * the set.
 */
using Microsoft.Win32;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Xml.Serialization;
using Cocktail.Model.Data;
using Cocktail.Model.Export;
using Cocktail.Properties;
using Cocktail.Utility;
using Cocktail.View;
using Cocktail.ViewModel.Export;
using Model = Cocktail.Model;

namespace Cocktail.ViewModel
{
    /// <summary>
    /// The set's tab view model, which also handles saving to a file, pasting sets, export, print
    /// and validation. It stays subscribed to project-wide collections until Release undoes those
    /// subscriptions.
    /// </summary>
    public class SetViewModel : TabItemViewModel, IErrorViewModel, IClipboardObject, IClipboardTarget, INotifyDataErrorInfo, IExportable, IPrintable
    {
        /// <summary>
        /// Errors keyed by property name for set properties and by ItemId for set elements, so both
        /// kinds share one key space.
        /// </summary>
        private readonly Dictionary<string, ICollection<string>> validationErrors = new Dictionary<string, ICollection<string>>();
        private ObservableCollection<FilterFieldViewModel> _filters = new ObservableCollection<FilterFieldViewModel>();
        private SyncedCollection<DataSourceViewModel> _dataSources;
        private SyncedCollection<LayoutViewModel> _layouts;
        private Property _exportPropertySheet;
        private Model.Set m_Model;
        /// <summary>
        /// Every item shown in the set: one per data-source row, with the set's own elements reused
        /// in place of new ones.
        /// </summary>
        private ObservableCollection<SetElementViewModel> _allItems = new ObservableCollection<SetElementViewModel>();
        private ListCollectionView _allItemsByDataSource;
        /// <summary>
        /// Positions in AllItems whose data updates have been started, replaced on each
        /// LoadLibraryItems call so the next call can find items that went out of range.
        /// </summary>
        private List<int> _loadedIndicies = new List<int>();
        /// <summary>
        /// Marks that loaded items need StartUpdate again on the next UpdateItems; UpdateItems
        /// reads it and clears it.
        /// </summary>
        private bool _setModified;
        /// <summary>
        /// Pending data-source work keyed by UniqueId. The handlers keep each id in at most one of
        /// these three dictionaries: adding moves it out of the remove and change lists, removing
        /// moves it out of the add and change lists, and a change is ignored while an add is
        /// pending.
        /// </summary>
        private readonly Dictionary<string, DataSourceViewModel> _dataSourcesToAdd = new Dictionary<string, DataSourceViewModel>();
        private readonly Dictionary<string, DataSourceViewModel> _dataSourcesToRemove = new Dictionary<string, DataSourceViewModel>();
        private readonly Dictionary<string, DataSourceViewModel> _changedDataSources = new Dictionary<string, DataSourceViewModel>();
        /// <summary>
        /// Data sources this instance added handlers to, so that Release can detach exactly those.
        /// </summary>
        private readonly List<DataSourceViewModel> _subscribedDataSources = new List<DataSourceViewModel>();
        private SetItemsFilter _setItemsFilter;
        private ExportProfileViewModel _defaultExportProfile;

        #region Events

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion  //  Events

        public SetViewModel(Model.Set model, IUndoContext undoContext) : base(model, undoContext)
        {
            m_Model = model;
            // SetItems mirrors the model's element list, and CreateLibraryItem returns the view
            // model already in AllItems for an element when there is one, so set items and rows
            // share instances.
            SetItems = new SyncedCollection<SetElementViewModel>(model.Items, undoContext, a => CreateLibraryItem(a));

            // The main view filters and sorts AllItems in place; AllItems is filled later, from
            // worker threads through the dispatcher.
            var filteredCollection = new ListCollectionView(AllItems);
            filteredCollection.Filter = a => FilterLibraryItems((SetElementViewModel)a);
            filteredCollection.CustomSort = new SortItemsByName();
            FilteredLibraryItems = filteredCollection;

            var tempPath = Path.GetTempPath() + "dataSourcesTemp";
            if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);

            // Subscribes to every current data source and starts loading its rows; the constructor
            // carries on without waiting for the loads to finish.
            LoadDataSources(
                Globals.Instance.MainWindowVM.Project.DataSources,
                false);

            _dataSources = Globals.Instance.MainWindowVM.Project.DataSources;
            _layouts = Globals.Instance.MainWindowVM.Project.Layouts;
            _exportPropertySheet = Globals.Instance.MainWindowVM.Project.Properties["ExportProperties"];

            // From here on, data-source additions and removals only queue work for UpdateItems.
            _dataSources.CollectionChanged += DataSources_CollectionChanged;

            if (_exportPropertySheet != null)
            {
                _exportPropertySheet.ValueChanged += ExportPropertySheet_ValueChanged;
            }

            foreach (var layout in _layouts)
            {
                layout.UndoContext.StateChanged += OnLayoutUndoContextStateChanged;
            }

            _layouts.CollectionChanged += Layouts_CollectionChanged;

            CreateFilters();

            // Resolves the model's stored profile to the project's matching view model by
            // reference; with no match it stays null.
            DefaultExportProfile = Globals.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(a => a.Model == m_Model.DefaultExportProfile);

            Properties["DefaultExportProfile"].ValueChanged += DefaultExportProfile_ValueChanged;

            SetupPropertyValidation();

            // Set so that the first UpdateItems after selection restarts updates on loaded items.
            _setModified = true;
        }

        /// <summary>
        /// An export-setting change affects every item that has a data-source item. Each of those
        /// ends its data update with an undo item, then UpdateItems runs at once, whether or not
        /// the tab is selected.
        /// </summary>
        private void ExportPropertySheet_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            foreach (var libraryItem in AllItems)
            {
                if (libraryItem.DataSourceItem != null)
                {
                    libraryItem.EndDataUpdateWithUndoItem();
                }
            }

            _setModified = true; // Force refresh
            UpdateItems();
        }

        #region Properties

        public Model.Set Model {
            get => m_Model;
            // Replacing the model rebuilds the property collection, but handlers attached by the
            // constructor and SetupPropertyValidation remain on the old properties.
            set {
                m_Model = value;
                Properties = new PropertyCollection(m_Model, UndoContext);

                OnPropertyChanged(nameof(Model));
            }
        }

        public SyncedCollection<SetElementViewModel> SetItems { get; private set; }

        public ObservableCollection<SetElementViewModel> AllItems {
            get => _allItems;
            set {
                _allItems = value;
                OnPropertyChanged(nameof(AllItems));
            }
        }

        public ListCollectionView AllItemsByDataSource {
            get => _allItemsByDataSource;
            set { 
                _allItemsByDataSource = value; 
                OnPropertyChanged(nameof(AllItemsByDataSource));
            }
        }

        public ListCollectionView FilteredLibraryItems { get; private set; }

        public ObservableCollection<FilterFieldViewModel> Filters {
            get => _filters;
            set => _filters = value;
        }

        /// <summary>
        /// Changing the count mode re-evaluates the main view and every per-source group.
        /// </summary>
        public SetItemsFilter SetItemsFilter {
            get => _setItemsFilter;
            set {
                _setItemsFilter = value;
                FilteredLibraryItems.Refresh();
                OnFilteredItemsChanged();

                OnPropertyChanged(nameof(SetItemsFilter));
            }
        }

        public ExportProfileViewModel DefaultExportProfile {
            get => _defaultExportProfile;
            set
            {
                _defaultExportProfile = value;
                OnPropertyChanged(nameof(DefaultExportProfile));
            }
        }

        public bool LoadingItems { get; private set; } = false;

        public ClipboardType CliboardObjectType {
            get { return ClipboardType.CocktailSet; }
        }

        #endregion  //  Properties

        public bool CanPaste(ClipboardType clipboardType)
        {
            return clipboardType == ClipboardType.CocktailSet;
        }

        /// <summary>
        /// Only set models are accepted. The copy is inserted at this set's own index, so it lands
        /// just before it; the project then wraps it in a view model, which is found by model
        /// reference and selected.
        /// </summary>
        public void Paste(object obj)
        {
            Model.Set setModel = obj as Model.Set;
            if (setModel != null)
            {
                var currentIndex = Globals.Instance.MainWindowVM.Project.Sets.IndexOf(Model);
                Globals.Instance.MainWindowVM.Project.Sets.Insert(currentIndex, setModel);

                var newSet = Globals.Instance.MainWindowVM.Project.Sets.FirstOrDefault(a => a.Model == setModel);
                if (newSet != null)
                {
                    newSet.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the grouped view: one filtered, sorted view per project data source, holding
        /// the AllItems entries whose data source has the same UniqueId. For example, with sources
        /// A and B where only A has items, B's group is built but hidden by the outer filter
        /// because it is empty.
        /// </summary>
        public void CreateFilteredCollections()
        {
            var filteredLibraryItemsByDataSource = new List<KeyValuePair<string, ListCollectionView>>();

            foreach (var dataSource in Globals.Instance.MainWindowVM.Project.DataSources)
            {
                var items = new List<SetElementViewModel>();

                foreach (var item in AllItems)
                {
                    if (item.DataSource?.Model.UniqueId == dataSource.Model.UniqueId)
                    {
                        // Copies cell values onto the item before grouping; live filtering below
                        // watches the item's "Value" property.
                        item.CopyDataSourceCellValues();
                        items.Add(item);
                    }
                }

                ListCollectionView filteredCollection = new ListCollectionView(items);
                filteredCollection.Filter = a => FilterLibraryItems((SetElementViewModel)a);
                filteredCollection.CustomSort = new SortItemsByName();
                filteredCollection.IsLiveFiltering = true;
                filteredCollection.LiveFilteringProperties.Add("Value");

                filteredLibraryItemsByDataSource.Add(new KeyValuePair<string, ListCollectionView>(
                    dataSource.Model.UniqueId,
                    filteredCollection));
            }

            var allItemsByDataSource = new ListCollectionView(filteredLibraryItemsByDataSource);
            // The outer view holds key/value pairs of source UniqueId and group view, and hides
            // each group with nothing left after filtering.
            allItemsByDataSource.Filter = (object a) => !((KeyValuePair<string, ListCollectionView>)a).Value.IsEmpty;
            allItemsByDataSource.CustomSort = new SortItemsByName();

            AllItemsByDataSource = allItemsByDataSource;
        }

        #region Methods

        /// <summary>
        /// Factory used by SetItems. It returns null for anything that is not a SetElement, and it
        /// reuses an AllItems entry with the same model. Only new view models get the count
        /// handler, so a reused row keeps the single handler it already has.
        /// </summary>
        private SetElementViewModel CreateLibraryItem(object obj)
        {
            var item = obj as Model.SetElement;

            if (item != null)
            {
                var viewModel = AllItems.FirstOrDefault(a => a.Model == item);
                if (viewModel != null) return viewModel;

                viewModel = new SetElementViewModel(item, UndoContext);
                viewModel.Properties[Cocktail.Model.SetElement.countProperties].ValueChanged += SetItem_ValueChanged;

                return viewModel;
            }

            return null;
        }

        public ScrollInfoViewModel ScrollInfo { get; set; } = new ScrollInfoViewModel();

        /// <summary>
        /// Starts data updates for the visible range of the filtered view plus every set element,
        /// and ends them for previously loaded items that dropped out of both. The index work runs
        /// on the calling thread, and the update calls run on a worker.
        /// </summary>
        internal void LoadLibraryItems(int firstItem, int lastItem)
        {
            var indiciesToKeep = new List<int>();
            var libraryItemsToKeep = new List<SetElementViewModel>();
            var libraryItemsToClear = new List<SetElementViewModel>();

            try
            {
                // Set elements are always kept loaded, whatever the scroll range; one missing from
                // AllItems is only logged.
                foreach (SetElementViewModel setItem in SetItems)
                {
                    var index = AllItems.IndexOf(setItem);
                    if (index >= 0)
                    {
                        libraryItemsToKeep.Add(AllItems[index]);
                        indiciesToKeep.Add(index);
                    }
                    else
                    {
                        Globals.Instance.Log.Warning($"While loading library items in set '{Model.Name}', could not find item with ItemId = {setItem.Model.ItemId}");
                    }
                }

                // Clamps the requested range to the filtered view. For example, first -3 and last
                // 50 with 20 filtered items becomes 0 to 19. With no filtered items last becomes
                // -1 and the loop is skipped.
                firstItem = firstItem > 0 ? firstItem : 0;
                lastItem = lastItem < FilteredLibraryItems.Count ? lastItem : FilteredLibraryItems.Count - 1;

                for (int i = firstItem; i <= lastItem; ++i)
                {
                    var viewModel = FilteredLibraryItems.GetItemAt(i) as SetElementViewModel;
                    var endIndex = AllItems.IndexOf(viewModel);

                    // The range converts positions in the filtered view into positions in
                    // AllItems, and an index already kept by a set element is skipped.
                    if (endIndex >= 0 && !indiciesToKeep.Contains(endIndex))
                    {
                        libraryItemsToKeep.Add(AllItems[endIndex]);
                        indiciesToKeep.Add(endIndex);
                    }
                }

                // Only indices that were loaded last time and are not kept now are candidates. An
                // index past the end of AllItems is dropped, and an item whose model has since
                // joined the set is left alone.
                foreach (var index in _loadedIndicies.Except(indiciesToKeep))
                {
                    if (index < AllItems.Count && SetItems.IndexOf(AllItems[index].Model) < 0)
                    {
                        libraryItemsToClear.Add(AllItems[index]);
                    }
                }

                // The new kept list becomes the loaded list before any update has run, so the next
                // call compares against this request.
                _loadedIndicies = indiciesToKeep;
            }
            catch (Exception e)
            {
                Globals.Instance.Log.Error($"Error while loading library items in set '{Model.Name}'", e);
                // On failure the loaded list keeps its old value and no update work is queued.
                return;
            }

            // Note: we don't need to wait for the work to complete.  Instead we will run it in a separate thread
            //     and let it complete whenever.
#pragma warning disable CS4014
            Task.Run(() =>
            {
                try
                {
                    foreach (var item in libraryItemsToKeep)
                    {
                        item.StartUpdate();
                    }

                    foreach (var item in libraryItemsToClear)
                    {
                        item.EndDataUpdateWithoutUndoItem();
                    }
                }
                catch (Exception e)
                {
                    Globals.Instance.Log.Error($"Error while loading library items in set '{Model.Name}' in data source", e);
                }
            });
#pragma warning restore CS4014
        }

        /// <summary>
        /// When saveAs is requested or no file name is stored, the user picks a path first, and
        /// cancelling returns false with nothing written. A new path marks the project as changed,
        /// because the set's file name changed. The set is serialized as XML with an empty default
        /// namespace, and the undo context is marked saved only after a successful write.
        /// </summary>
        public override bool Save(bool saveAs = false)
        {
            if (saveAs || string.IsNullOrEmpty(Model.FileName))
            {
                var saveFileDlg = new SaveFileDialog()
                {
                    InitialDirectory = Globals.Instance.RootPath,
                    FileName = Model.Name ?? Resources.mnuFileNewSet,
                    DefaultExt = ".cts",
                    Filter = "Set Files|*.cts|All Files|*.*",
                };

                if (saveFileDlg.ShowDialog() == true)
                {
                    Model.FileName = saveFileDlg.FileName;
                    Model.OnPropertyChanged("FileName");
                    Globals.Instance.MainWindowVM.Project.HasUntrackedChanges = true;
                }
                else
                {
                    return false;
                }
            }

            try 
            {
              ResilientFile.Write(Model.FileName, stream => {
                XmlSerializer serializer =
                    new XmlSerializer(typeof(Model.Set), string.Empty);
                serializer.Serialize(stream, Model);
              });
            }
            catch (Exception e) 
            {
              Globals.Instance.Log.Error("While saving set '" + 
                                         (Model.Name ?? "UNNAMED") + "' to file " +
                                         Model.FileName, e);
              return false;
            }

            UndoContext.SetSaved();

            return true;
        }

        /// <summary>
        /// A set with no elements only logs a warning. Otherwise the dialog opens with the default
        /// profile preselected, and the chosen exporter, if any, receives the set's elements and
        /// name.
        /// </summary>
        public void Export()
        {
            if (Model.Items == null || Model.Items.Count < 1)
            {
                Globals.Instance.Log.Warning($"Could not track data for set '{Model.Name}'");
                return;
            }

            var exportDlg = new ExportDialog
            {
                Owner = Application.Current.MainWindow,
                CurrentExportProfile = DefaultExportProfile
            };
            if ((exportDlg.ShowDialog() ?? false) && exportDlg.SelectedExporter != null)
            {
                exportDlg.SelectedExporter.Export(Model.Items, Model.Name);
            }
        }

        /// <summary>
        /// The printer view model gets its own fresh undo context, so option edits made in the
        /// dialog are kept out of the set's history.
        /// </summary>
        public void Print()
        {
            var imageSheetPrinter = new ImageSheetPrinter()
            {
                Language = Globals.Instance.CurrentProject.DefaultLanguage
            };

            var printerOptionDlg = new PrintOptionsDialog
            {
                Owner = Application.Current.MainWindow,
                Printer = new ImageSheetPrinterViewModel(imageSheetPrinter, new UndoContext(null))
            };

            if (printerOptionDlg.ShowDialog() ?? false)
            {
                printerOptionDlg.Printer.Print(Model.Items, Model.Name + " (set)");
            }
        }

        protected override void OnSelected()
        {
            base.OnSelected();

            UpdateItems();
        }

        /// <summary>
        /// Applies pending work in a fixed order: removed sources, then added, then changed, then
        /// restarting loaded items, then rebuilding the filters and grouped views. The pending
        /// dictionaries and the flag are copied and cleared first, so events that arrive during the
        /// awaits queue work for the next call instead of being lost.
        /// </summary>
        private async void UpdateItems()
        {
            // Get updated views configured by associated datasources and layouts
            var itemsChanged = false;
            var setModified = _setModified;
            _setModified = false;

            var addedDataSources = new List<DataSourceViewModel>(_dataSourcesToAdd.Values);
            var removedDataSources = new List<DataSourceViewModel>(_dataSourcesToRemove.Values);
            var changedDataSources = new List<DataSourceViewModel>(_changedDataSources.Values);

            _dataSourcesToAdd.Clear();
            _dataSourcesToRemove.Clear();
            _changedDataSources.Clear();

            if (removedDataSources.Count > 0)
            {
                itemsChanged = true;

                foreach (var dataSource in removedDataSources)
                {
                    // Every item of a removed source leaves AllItems, the loaded indices and the
                    // set, after its data update is ended without an undo item.
                    var items = AllItems.Where(a => a.DataSource == dataSource).ToList();
                    foreach (var item in items)
                    {
                        item.EndDataUpdateWithoutUndoItem();

                        var indexAll = AllItems.IndexOf(item);
                        if (indexAll >= 0)
                        {
                            _loadedIndicies.Remove(indexAll);
                            AllItems.RemoveAt(indexAll);
                        }

                        SetItems.Remove(item.Model);
                    }
                }
            }

            if (addedDataSources.Count > 0)
            {
                itemsChanged = true;

                await LoadDataSources(addedDataSources, true);
            }

            // A changed source has all its rows taken out of AllItems and is reloaded only if it
            // still has an id column, so a source whose id column was cleared shows no rows.
            if (changedDataSources.Count > 0)
            {
                itemsChanged = true;

                foreach (var dataSource in changedDataSources)
                {
                    var itemsByDataSource = AllItems.Where(a => a.DataSource == dataSource).ToList();
                    foreach (var item in itemsByDataSource)
                    {
                        var index = AllItems.IndexOf(item);
                        if (index >= 0)
                        {
                            _loadedIndicies.Remove(index);
                            AllItems.RemoveAt(index);
                        }
                    }

                    if (!string.IsNullOrEmpty(dataSource.Model.IdColumn))
                    {
                        await LoadDataSources(UndoContext, dataSource.Model, false);
                    }
                }
            }

            // Restarts updates on loaded items; an index now beyond AllItems (for example after
            // removals shrank the list) is dropped rather than used.
            if (setModified)
            {
                foreach (var index in _loadedIndicies.ToList())
                {
                    if (index >= AllItems.Count)
                    {
                        _loadedIndicies.Remove(index);
                        continue;
                    }

                    AllItems[index].StartUpdate();
                }
            }

            // Filters are recreated because the field values across sources may have changed.
            if (itemsChanged)
            {
                CreateFilteredCollections();
                RefreshFilters();

                FilteredLibraryItems.Refresh();
                OnFilteredItemsChanged();
            }
        }

        /// <summary>
        /// An item is shown only if its data source still exists in the project, it passes the
        /// count mode (Only hides count 0, Exclude hides counts above 0), its ItemId is still among
        /// the source's ids, and every filter set away from its first "any" entry equals the item's
        /// cell for that field.
        /// </summary>
        private bool FilterLibraryItems(SetElementViewModel item)
        {
            var dataSource = Globals.Instance.CurrentProject.DataSources.FirstOrDefault(a => a.UniqueId == item.Model.DataSourceId);
            if (dataSource == null)
            {
                return false;
            }

            if ((item.Model.Count == 0 && SetItemsFilter == SetItemsFilter.Only) ||
                 (item.Model.Count > 0 && SetItemsFilter == SetItemsFilter.Exclude))
            {
                return false;
            }

            if (!dataSource.AllIds.Contains(item.Model.ItemId))
            {
                return false;
            }

            foreach (var filter in Filters)
            {
                if (filter.CurrentValue != filter.Values[0] && !filter.CurrentValue.Equals(dataSource.GetCell(filter.FieldName, item.Model.ItemId, null, true)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one drop-down filter per column header of the first data source. A header
        /// qualifies when every other source has a column with the same header. The union of its
        /// distinct values must number at least 2 and fewer than half the total row count. The
        /// longest value must also be under 32 characters. For example, with 200 rows in total, a
        /// header with 3 short values qualifies, and one with 100 values does not.
        /// </summary>
        private void CreateFilters()
        {
            Filters.Clear();

            if (Globals.Instance.CurrentProject.DataSources.Count > 0)
            {
                var numTotalItems = Globals.Instance.CurrentProject.DataSources.Skip(1).Aggregate(
                    Globals.Instance.CurrentProject.DataSources.First().NumRows,
                    (a, b) => a + b.NumRows);

                foreach (var col in Globals.Instance.CurrentProject.DataSources.First().Columns.Values)
                {
                    var anyHaveCol = Globals.Instance.CurrentProject.DataSources.Skip(1).Aggregate(true, (a, b) => a && b.Columns.Values.Any(c => a && c.Header == col.Header));
                    if (anyHaveCol)
                    {
                        var values = Globals.Instance.CurrentProject.DataSources.Skip(1).Aggregate(
                            col.UniqueValues.AsEnumerable(), 
                            (a, b) => a.Union(b.Columns.Values.FirstOrDefault(c => c.Header == col.Header).UniqueValues));

                        if (values.Count() > 1 && values.Count() < numTotalItems / 2)
                        {
                            var maxChars = values.Aggregate(string.Empty, (a, b) => a.Length > b.Length ? a : b);
                            if (maxChars.Length < 32)
                            {
                                var filter = new FilterFieldViewModel
                                {
                                    FieldName = col.Header,
                                    Values = new ObservableCollection<string>(values)
                                };

                                // Position 0 holds the "any" entry, and FilterLibraryItems treats
                                // it as no restriction.
                                filter.Values.Insert(0, Resources.barAvailablePartFilterAny);
                                filter.CurrentValue = filter.Values[0];

                                Filters.Add(filter);
                                // Any filter change re-evaluates the views; RefreshFilters
                                // detaches this handler before filters are rebuilt.
                                filter.PropertyChanged += Filter_PropertyChanged;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches every handler that the constructor and LoadDataSources attached and drops the
        /// shared collections, so that the project's collections stop calling into this instance.
        /// </summary>
        public override void Release()
        {
            foreach (var dataSource in _subscribedDataSources)
            {
                dataSource.Properties[nameof(DataSource.NameColumn)]?.ValueChanged -= OldDataSource_ValueChanged;
                dataSource.Properties["IdColumn"]?.ValueChanged -= OldDataSource_ValueChanged;
                dataSource.Properties[nameof(DataSource.VariantsColumn)]?.ValueChanged -= OldDataSource_ValueChanged;
                dataSource.UndoContext.StateChanged -= DataSource_UndoContextStateChanged;
                dataSource.Refreshed -= DataSource_Refreshed;
            }

            _subscribedDataSources.Clear();

            if (_dataSources != null)
            {
                _dataSources.CollectionChanged -= DataSources_CollectionChanged;
                _dataSources = null;
            }

            if (_exportPropertySheet != null)
            {
                _exportPropertySheet.ValueChanged -= ExportPropertySheet_ValueChanged;
                _exportPropertySheet = null;
            }

            if (_layouts != null)
            {
                _layouts.CollectionChanged -= Layouts_CollectionChanged;

                foreach (var layout in _layouts)
                {
                    layout.UndoContext.StateChanged -= OnLayoutUndoContextStateChanged;
                }

                _layouts = null;
            }

            base.Release();
        }

        /// <summary>
        /// Keeps the view-model property matching the model's stored profile; a cleared model value
        /// clears it directly.
        /// </summary>
        private void DefaultExportProfile_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (m_Model.DefaultExportProfile == null)
            {
                DefaultExportProfile = null;
                return;
            }

            DefaultExportProfile = Globals.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(a => a.Model == m_Model.DefaultExportProfile);
        }

        private void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FilteredLibraryItems.Refresh();
            OnFilteredItemsChanged();
        }

        private void RefreshFilters()
        {
            foreach (var filter in Filters)
            {
                filter.PropertyChanged -= Filter_PropertyChanged;
            }

            CreateFilters();
        }

        #endregion  //  Methods

        /// <summary>
        /// Refreshes each per-source group and then the outer view, so groups that became empty or
        /// non-empty are hidden or shown.
        /// </summary>
        private void OnFilteredItemsChanged()
        {
            if (AllItemsByDataSource != null)
            {
                foreach (KeyValuePair<string, ListCollectionView> data in AllItemsByDataSource.SourceCollection)
                {
                    data.Value.Refresh();
                }

                AllItemsByDataSource.Refresh();
            }
        }

        /// <summary>
        /// Subscribes to each source's column-setting changes, undo state, and refreshes, and
        /// records it for Release. Then it loads the source's rows and rebuilds the grouped views
        /// one source at a time, so groups appear as each source finishes.
        /// </summary>
        private async Task LoadDataSources(IEnumerable<DataSourceViewModel> dataSources, bool borrow)
        {
            foreach (var dataSource in dataSources)
            {
                dataSource.Properties[nameof(DataSource.NameColumn)].ValueChanged += OldDataSource_ValueChanged;
                dataSource.Properties["IdColumn"].ValueChanged += OldDataSource_ValueChanged;
                dataSource.Properties[nameof(DataSource.VariantsColumn)].ValueChanged += OldDataSource_ValueChanged;
                dataSource.UndoContext.StateChanged += DataSource_UndoContextStateChanged;
                dataSource.Refreshed += DataSource_Refreshed;
                _subscribedDataSources.Add(dataSource);

                await LoadDataSources(UndoContext, dataSource.Model, borrow);
                CreateFilteredCollections();
            }
        }

        /// <summary>
        /// Edits to a data source queue it as changed, unless it is pending as new, and cancel any
        /// pending removal. The update is applied immediately only when this tab is selected.
        /// </summary>
        private void DataSource_UndoContextStateChanged(object sender, EventArgs e)
        {
            var undoContext = sender as UndoContext;
            if (undoContext != null)
            {
                var owner = undoContext.Owner as DataSourceViewModel;
                if (owner != null)
                {
                    if (_dataSourcesToRemove.ContainsKey(owner.Model.UniqueId))
                    {
                        _dataSourcesToRemove.Remove(owner.Model.UniqueId);
                    }

                    if (!_dataSourcesToAdd.ContainsKey(owner.Model.UniqueId) &&
                        !_changedDataSources.ContainsKey(owner.Model.UniqueId))
                    {
                        _changedDataSources.Add(owner.Model.UniqueId, owner);
                    }
                }
            }

            if (IsSelected)
            {
                UpdateItems();
            }
        }

        /// <summary>
        /// Column-setting changes only queue the source as changed; the update waits for the next
        /// UpdateItems.
        /// </summary>
        private void OldDataSource_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var dataSource = e.Property.UndoContext.Owner as DataSourceViewModel;
            if (dataSource != null)
            {
                if (_dataSourcesToRemove.ContainsKey(dataSource.Model.UniqueId))
                {
                    _dataSourcesToRemove.Remove(dataSource.Model.UniqueId);
                }

                if (!_dataSourcesToAdd.ContainsKey(dataSource.Model.UniqueId) && !_changedDataSources.ContainsKey(dataSource.Model.UniqueId))
                {
                    _changedDataSources.Add(dataSource.Model.UniqueId, dataSource);
                }
            }
        }

        /// <summary>
        /// Adds one AllItems entry per row on a worker thread while LoadingItems is true. When
        /// borrow is set, it also restarts updates on loaded items and clears the refresh flag.
        /// UpdateItems has already read the flag, so the clear affects only the next call.
        /// </summary>
        private async Task LoadDataSources(IUndoContext undoContext, Model.Data.DataSource dataSource, bool borrow)
        {
            LoadingItems = true;

            await Task.Run(() =>
            {
                var tempPath = Path.GetTempPath() + "dataSourcesTemp" + dataSource.UniqueId;
                if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);

                for (int i = 0; i < dataSource.NumRows; ++i)
                {
                    AddRowItem(i, dataSource, undoContext);
                }

                if (borrow)
                {
                    foreach (var itemIndex in _loadedIndicies)
                    {
                        if (itemIndex < AllItems.Count)
                        {
                            AllItems[itemIndex].StartUpdate();
                        }
                    }

                    _setModified = false;
                }
            });

            LoadingItems = false;
        }

        /// <summary>
        /// After a data source is added, gives set elements and rows that still lack a data source
        /// a chance to bind to one.
        /// </summary>
        private void RefreshItemsWithoutDataSource()
        {
            foreach (var setItem in SetItems)
            {
                if (setItem?.DataSource == null)
                {
                    setItem?.SetDataSourceItem();
                }
            }

            foreach (var item in AllItems)
            {
                if (item?.DataSource == null)
                {
                    item?.SetDataSourceItem();
                }
            }
        }

        /// <summary>
        /// Added sources go into the add list and are taken out of the remove and change lists;
        /// removed sources do the reverse. Both are applied at once only while this tab is
        /// selected.
        /// </summary>
        private void DataSources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DataSourceViewModel dataSource in e.NewItems)
                {
                    if (_dataSourcesToRemove.ContainsKey(dataSource.Model.UniqueId))
                    {
                        _dataSourcesToRemove.Remove(dataSource.Model.UniqueId);
                    }

                    if (_changedDataSources.ContainsKey(dataSource.Model.UniqueId))
                    {
                        _changedDataSources.Remove(dataSource.Model.UniqueId);
                    }

                    if (!_dataSourcesToAdd.ContainsKey(dataSource.Model.UniqueId))
                    {
                        _dataSourcesToAdd.Add(dataSource.Model.UniqueId, dataSource);
                    }
                }

                RefreshItemsWithoutDataSource();
            }

            if (e.OldItems != null)
            {
                foreach (DataSourceViewModel dataSource in e.OldItems)
                {
                    if (_dataSourcesToAdd.ContainsKey(dataSource.Model.UniqueId))
                    {
                        _dataSourcesToAdd.Remove(dataSource.Model.UniqueId);
                    }

                    if (_changedDataSources.ContainsKey(dataSource.Model.UniqueId))
                    {
                        _changedDataSources.Remove(dataSource.Model.UniqueId);
                    }

                    if (!_dataSourcesToRemove.ContainsKey(dataSource.Model.UniqueId))
                    {
                        _dataSourcesToRemove.Add(dataSource.Model.UniqueId, dataSource);
                    }
                }
            }

            if (IsSelected)
            {
                UpdateItems();
            }
        }

        private void DataSource_Refreshed(object sender, EventArgs e)
        {
            var dataSource = sender as DataSourceViewModel;
            if (dataSource != null)
            {
                if (_dataSourcesToRemove.ContainsKey(dataSource.Model.UniqueId))
                {
                    _dataSourcesToRemove.Remove(dataSource.Model.UniqueId);
                }

                if (!_dataSourcesToAdd.ContainsKey(dataSource.Model.UniqueId) && !_changedDataSources.ContainsKey(dataSource.Model.UniqueId))
                {
                    _changedDataSources.Add(dataSource.Model.UniqueId, dataSource);
                }
            }

            if (IsSelected)
            {
                UpdateItems();
            }
        }

        /// <summary>
        /// Tracks undo changes on every layout. When a layout is removed, items that used it end
        /// their data updates with undo items, and the set is marked for refresh.
        /// </summary>
        private void Layouts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (LayoutViewModel layout in e.NewItems)
                {
                    layout.UndoContext.StateChanged += OnLayoutUndoContextStateChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (LayoutViewModel layout in e.OldItems)
                {
                    layout.UndoContext.StateChanged -= OnLayoutUndoContextStateChanged;

                    foreach (var libraryItem in AllItems)
                    {
                        if (libraryItem.DataSourceItem != null && libraryItem.DataSourceItem.Layout == layout)
                        {
                            libraryItem.EndDataUpdateWithUndoItem();
                        }

                        _setModified = true; // Force refresh
                    }
                }
            }
        }

        /// <summary>
        /// Any layout edit only raises the refresh flag; items restart on the next UpdateItems.
        /// </summary>
        private void OnLayoutUndoContextStateChanged(object sender, EventArgs e)
        {
            _setModified = true; // Force refresh
        }

        /// <summary>
        /// Called from a worker thread, so every change to AllItems and the id lookup go through
        /// the UI dispatcher. A row that matches a set element by source UniqueId and ItemId reuses
        /// that element. Any other row with a non-empty id gets a new element with the count
        /// handler attached.
        /// </summary>
        private void AddRowItem(int index, Model.Data.DataSource dataSource, IUndoContext undoContext)
        {
            if (index >= dataSource.NumRows) return;

            var item = SetItems.FirstOrDefault(a => a.Model.DataSourceId == dataSource.UniqueId && a.Model.ItemId == dataSource.AllIds[index]);
            if (item != null)
            {
                item.EndDataUpdateWithUndoItem();
                item.UpdateDataSourceItem();
                Application.Current.Dispatcher.Invoke(() => AllItems.Add(item));
            }
            else
            {
                string id = string.Empty;
                Application.Current.Dispatcher.Invoke(() => id = dataSource.AllIds[index]);

                if (!string.IsNullOrEmpty(id))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var viewModel = new SetElementViewModel(new Model.SetElement {
                            DataSourceId = dataSource.UniqueId,
                            ItemId = dataSource.AllIds[index],
                        }, undoContext);

                        viewModel.EndDataUpdateWithUndoItem();
                        viewModel.Properties[Cocktail.Model.SetElement.countProperties].ValueChanged += SetItem_ValueChanged;
                        AllItems.Add(viewModel);
                    });
                }
            }
        }

        /// <summary>
        /// Keeps set membership in step with an element's count: 0 to 2 adds it, 2 to 3 changes
        /// nothing, and 3 to 0 removes it. The set's undo context is paused while membership
        /// changes.
        /// </summary>
        private void SetItem_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            UndoContext.IsPaused = true;

            var setModel = e.Property.Owner as Model.SetElement;
            if (setModel != null)
            {
                if ((int)e.OldValue == 0 && (int)e.NewValue > 0)
                {
                    if (!SetItems.UnderlyingCollection.Contains(setModel))
                    {
                        SetItems.Add(setModel);
                        FilteredLibraryItems.Refresh();
                    }
                }
                else if ((int)e.NewValue == 0 && (int)e.OldValue > 0)
                {
                    if (SetItems.UnderlyingCollection.Contains(setModel))
                    {
                        SetItems.Remove(setModel);
                        FilteredLibraryItems.Refresh();
                    }
                }
            }

            UndoContext.IsPaused = false;
        }

        #region Data Validation

        /// <summary>
        /// Attaches error handlers to every set property and every current set element, and seeds
        /// the error dictionary with errors already present. A set element's seeded entry is its
        /// item-not-found message.
        /// </summary>
        public void SetupPropertyValidation()
        {
            foreach (var propertyPair in Properties)
            {
                var property = Properties[propertyPair.Key];
                property.ErrorsChanged += (sender, args) =>
                {
                    OnPropertyErrorsChanged(sender, args, propertyPair.Key);
                };

                if (property.HasErrors)
                {
                    validationErrors.Add(propertyPair.Key, (ICollection<string>)propertyPair.Value.GetErrors(string.Empty));
                    OnPropertyChanged(nameof(ValidationErrors));
                }
            }

            foreach (var setItem in SetItems)
            {
                setItem.ErrorsChanged += (sender, args) =>
                {
                    OnPropertyErrorsChanged(sender, args, setItem.Model.ItemId);
                };

                if (setItem.HasErrors)
                {
                    validationErrors[setItem.Model.ItemId] = new List<string>() { setItem.GetItemNotFoundErrorMessage() };
                    OnPropertyChanged(nameof(ValidationErrors));
                }
            }
        }

        /// <summary>
        /// The property argument is the dictionary key: a property name for Property senders, or
        /// the element's ItemId for set elements. The key's entry is replaced while the sender
        /// still has errors and removed once it has none.
        /// </summary>
        private void OnPropertyErrorsChanged(object sender, DataErrorsChangedEventArgs args, string property)
        {
            if (sender is Property)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(args.PropertyName));

                if (Properties[property].HasErrors)
                {
                    validationErrors[property] = (ICollection<string>)Properties[property].GetErrors(args.PropertyName);
                    OnPropertyChanged("ValidationErrors");
                }
                else
                {
                    validationErrors.Remove(property);
                    OnPropertyChanged("ValidationErrors");
                }
            }
            // Use of SetElementViewModel HasErrors
            else if (sender is SetElementViewModel)
            {
                var item = sender as SetElementViewModel;
                if (item.HasErrors)
                {
                    validationErrors[property] = (ICollection<string>)item.GetErrors(args.PropertyName);
                    OnPropertyChanged("ValidationErrors");
                }
                else
                {
                    validationErrors.Remove(property);
                    OnPropertyChanged("ValidationErrors");
                }
            }
        }

        /// <summary>
        /// Only named entries are returned; a null or empty name yields null rather than all
        /// errors.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        { 
            if (string.IsNullOrEmpty(propertyName) || !validationErrors.ContainsKey(propertyName)) 
                return null; 

            return validationErrors[propertyName]; 
        }

        public bool HasErrors => validationErrors.Count > 0;

        public Dictionary<string, ICollection<string>> ValidationErrors => validationErrors;

        #endregion  //  Data Validation

        #region Sorting

        /// <summary>
        /// Orders items by their data-source item's display name. It returns 0, meaning equal, for
        /// anything that is not a pair of SetElementViewModels which both have data-source items.
        /// </summary>
        public class SortItemsByName : IComparer
        {
            public int Compare(object x, object y)
            {
                var xItem = x as SetElementViewModel;
                if (xItem != null)
                {
                    var yItem = y as SetElementViewModel;
                    if (yItem != null && xItem.DataSourceItem != null && yItem.DataSourceItem != null)
                    {
                        return xItem.DataSourceItem.DisplayName.CompareTo(yItem.DataSourceItem.DisplayName);
                    }
                }

                return 0;
            }
        }

        #endregion //sorting  
    }
}
