/*
 * Edits one Set. The set's chosen elements sit in SetItems, kept in step with the model's Items. A
 * library of one element per row of every project data source sits in AllItems and is shown
 * through a filtered, sorted view. Data source events record pending additions, removals and
 * changes in three dictionaries keyed by UniqueId. Synchronize drains them when the editor is
 * selected or invalidated, dropping, loading or re-importing library entries. Rows are imported on
 * a worker thread, and element creation is marshalled to the UI dispatcher. An element's count
 * going from zero to non-zero, or back, adds it to or removes it from the set.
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
using System.Xml;
using System.Xml.Serialization;
using Cocktail.Model;
using Cocktail.Model.Data;
using Cocktail.Model.Export;

namespace App.Views
{
    /// <summary>
    /// Besides the library and set lists, it saves and loads the set as XML, exports and prints its
    /// items, and pastes sets from the clipboard.
    /// </summary>
    public sealed class SetEditorViewModel : DocumentBase, IModelHost, IClipboardSource, IClipboardSource2, IDropTarget
    {
        private SyncedCollection<DataSourceElementViewModel> setItems;

        public SetEditorViewModel(Set set, IUndoContext undoContext)
            : base(set, undoContext)
        {
            // Assigns the field, not the Model property, so the setter's PropertyCollection
            // rebuild and change notification do not run during construction.
            model = set;

            // CreateElementViewModel reuses an AllItems entry with the same SetElement when one
            // exists. AllItems is still empty here, so every element already in the set gets a new
            // view model.
            SetItems = new SyncedCollection<DataSourceElementViewModel>(set.Items, undoContext,
                element => CreateElementViewModel(element));
            // The view reads AllItems directly. FilterItem decides what is shown and
            // DisplayNameComparer orders it, and both run again on each Refresh.
            filteredLibraryItems = new ListCollectionView(AllItems);
            FilteredLibraryItems.Filter = FilterItem;
            FilteredLibraryItems.CustomSort = new SetEditorViewModel.DisplayNameComparer();

            // The temp folder is created up front. ImportRowsAsync separately creates one folder
            // per data source.
            string tempPath = Path.GetTempPath() + ResourceStrings.Lookup(66535609);
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);

            // Not awaited: the constructor returns while rows are still importing. Sources are
            // imported one after another, and refreshVisible is false because no range has been
            // shown yet.
            LoadDataSourcesAsync(AppSession.Instance.MainWindowVM.Project.DataSources, false);

            // Keeps at most one pending entry per source id. An addition cancels a pending removal
            // or change, and a removal cancels a pending addition or change. For example, a source
            // added and then removed before the next Synchronize leaves only a removal entry.
            AppSession.Instance.MainWindowVM.Project.DataSources.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (DataSourceViewModel newSource in e.NewItems)
                    {
                        if (removedDataSources.ContainsKey(newSource.Model.UniqueId))
                            removedDataSources.Remove(newSource.Model.UniqueId);
                        if (changedDataSources.ContainsKey(newSource.Model.UniqueId))
                            changedDataSources.Remove(newSource.Model.UniqueId);
                        if (!addedDataSources.ContainsKey(newSource.Model.UniqueId))
                            addedDataSources.Add(newSource.Model.UniqueId, newSource);
                    }
                }

                if (e.OldItems != null)
                {
                    foreach (DataSourceViewModel oldSource in e.OldItems)
                    {
                        if (addedDataSources.ContainsKey(oldSource.Model.UniqueId))
                            addedDataSources.Remove(oldSource.Model.UniqueId);
                        if (changedDataSources.ContainsKey(oldSource.Model.UniqueId))
                            changedDataSources.Remove(oldSource.Model.UniqueId);
                        if (!removedDataSources.ContainsKey(oldSource.Model.UniqueId))
                            removedDataSources.Add(oldSource.Model.UniqueId, oldSource);
                    }
                }

                // When the editor is not selected, the entries wait for OnInvalidated or a later
                // event that arrives while it is selected.
                if (IsSelected)
                    Synchronize();
            };

            AppSession.Instance.MainWindowVM.Project.Properties[ResourceStrings.Lookup(66526322)].ValueChanged += OnProjectPropertyChanged;
            // Layouts already in the project are hooked here. Layouts added later are hooked by
            // OnLayoutsChanged.
            foreach (LayoutViewModel layout in AppSession.Instance.MainWindowVM.Project.Layouts)
                layout.UndoContext.StateChanged += OnLayoutStateChanged;
            AppSession.Instance.MainWindowVM.Project.Layouts.CollectionChanged += OnLayoutsChanged;

            BuildFilters();

            // Matches the profile view model by reference to the model's profile. It stays null
            // when none matches.
            DefaultExportProfile = AppSession.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(profile => profile.Model == Model.DefaultExportProfile);
            Properties[ResourceStrings.Lookup(66521456)].ValueChanged += OnDefaultExportProfileChanged;
            // Makes the first Synchronize call BeginDrag again on every index in visibleIndices.
            needsVisibleRefresh = true;
        }

        /// <summary>
        /// Calls CancelDrag on every library item that has a DataSourceItem, then synchronizes at
        /// once, even when the editor is not selected.
        /// </summary>
        private void OnProjectPropertyChanged(object sender, ValueChangedEventArgs e)
        {
            foreach (DataSourceElementViewModel item in AllItems)
            {
                if (item.DataSourceItem != null)
                    item.CancelDrag();
            }
            needsVisibleRefresh = true;

            Synchronize();
        }

        public Set Model
        {
            get { return model; }
            // The setter builds a new PropertyCollection. Handlers on the previous collection do
            // not carry over, which is why LoadFromFile subscribes again after assigning.
            set
            {
                model = value;
                Properties = new PropertyCollection(model, UndoContext);
                OnPropertyChanged(ResourceStrings.Lookup(66533549));
            }
        }

        public SyncedCollection<DataSourceElementViewModel> SetItems
        {
            get { return setItems; }
            private set { setItems = value; }
        }

        public ObservableCollection<DataSourceElementViewModel> AllItems
        {
            get { return allItems; }
            set
            {
                allItems = value;
                OnPropertyChanged(ResourceStrings.Lookup(66532950));
            }
        }

        public ListCollectionView FilteredLibraryItems
        {
            get { return filteredLibraryItems; }
            private set { filteredLibraryItems = value; }
        }

        public ObservableCollection<FilterCriterion> Filters
        {
            get { return filters; }
            set { filters = value; }
        }

        /// <summary>
        /// Setting the mode re-runs FilterItem at once, which reads it to show only elements in the
        /// set or only those outside it.
        /// </summary>
        public SetItemsFilterMode SetItemsFilter
        {
            get { return setItemsFilter; }
            set
            {
                setItemsFilter = value;
                FilteredLibraryItems.Refresh();

                OnPropertyChanged(ResourceStrings.Lookup(66535593));
            }
        }

        public ExportProfileViewModel DefaultExportProfile
        {
            get { return defaultExportProfile; }
            set
            {
                defaultExportProfile = value;

                OnPropertyChanged(ResourceStrings.Lookup(66521456));
            }
        }

        public bool LoadingItems
        {
            get { return loadingItems; }
            private set { loadingItems = value; }
        }

        public ClipboardKind CliboardObjectType
        {
            get { return ClipboardKind.CocktailSet; }
        }

        public bool SupportsClipboardType(ClipboardKind kind)
        {
            return kind == ClipboardKind.CocktailSet;
        }

        /// <summary>
        /// Inserts the pasted set at this set's position in the project list, placing it ahead of
        /// this one. It then finds the new entry by model reference and selects it.
        /// </summary>
        public void PasteFromClipboard(object clipboardObject)
        {
            if (clipboardObject is Set)
            {
                int index = AppSession.Instance.MainWindowVM.Project.Sets.IndexOf(Model);
                AppSession.Instance.MainWindowVM.Project.Sets.Insert(index, (Set)clipboardObject);
                SetEditorViewModel pastedSet = AppSession.Instance.MainWindowVM.Project.Sets.FirstOrDefault(setViewModel => setViewModel.Model == (Set)clipboardObject);
                if (pastedSet != null)
                    pastedSet.IsSelected = true;
            }
        }

        #region Private Methods



        /// <summary>
        /// Returning the existing AllItems entry lets the set list and the library share one view
        /// model per SetElement. A new one is hooked to OnElementCountChanged, and inputs that are
        /// not a SetElement yield null.
        /// </summary>
        private DataSourceElementViewModel CreateElementViewModel(object source)
        {
            if (source is SetElement)
            {
                DataSourceElementViewModel existing = AllItems.FirstOrDefault(item => item.Model == (SetElement)source);

                if (existing != null)
                    return existing;
                else
                {
                    DataSourceElementViewModel created = new DataSourceElementViewModel(
                        (SetElement)source, UndoContext);
                    created.Properties[ResourceStrings.Lookup(66526662)].ValueChanged += OnElementCountChanged;
                    return created;
                }
            }
            else return null;
        }

        public ScrollState ScrollInfo
        {
            get { return scrollInfo; }
            set { scrollInfo = value; }
        }

        /// <summary>
        /// Runs on a thread-pool task. Start and end are positions in the filtered view, while
        /// visibleIndices records positions in AllItems.
        /// </summary>
        internal void QueueVisibleRangeUpdate(int startIndex, int endIndex)
        {
            Task.Run(() =>
            {
                try
                {
                    List<int> shownIndices = new List<int>();

                    // Elements of the set always get BeginDrag. One that is missing from AllItems
                    // is only logged.
                    foreach (DataSourceElementViewModel setItem in SetItems)
                    {
                        int index = AllItems.IndexOf(setItem);
                        if (index >= 0)
                        {
                            AllItems[index].BeginDrag();
                            shownIndices.Add(index);
                        }
                        else
                            AppSession.Instance.Log.Warning(setItem.Model.ItemId + ResourceStrings.Lookup(66535424) + Model.Name + ResourceStrings.Lookup(66535487) + setItem.DataSource.Model.Name + ResourceStrings.Lookup(66535488));
                    }

                    // Clamps the end to the last filtered position. For example, with an end of 50
                    // and 20 filtered items, the loop runs from start to 19.
                    endIndex = endIndex < FilteredLibraryItems.Count ? endIndex : FilteredLibraryItems.Count - 1;
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        DataSourceElementViewModel visibleItem = FilteredLibraryItems.GetItemAt(i) as DataSourceElementViewModel;
                        int index = AllItems.IndexOf(visibleItem);

                        if (!shownIndices.Contains(index))
                        {
                            AllItems[index].BeginDrag();

                            shownIndices.Add(index);
                        }
                    }

                    // Calls EndDrag on indices shown last time but not now, unless their element
                    // belongs to the set. For example, old {3,4,5} and new {4,5,6} give EndDrag
                    // only to index 3.
                    foreach (int hiddenIndex in visibleIndices.Except(shownIndices))
                    {
                        if (hiddenIndex < AllItems.Count && SetItems.IndexOf(AllItems[hiddenIndex].Model) < 0)
                            AllItems[hiddenIndex].EndDrag();
                    }

                    // Replaces the whole list, so the next pass compares against exactly this
                    // range plus the set items.
                    visibleIndices = shownIndices;
                }
                catch (Exception ex)
                {
                    AppSession.Instance.Log.Error(ResourceStrings.Lookup(66535572) + ex.ToString());
                }
            });
        }

        /// <summary>
        /// Prompts for a path on Save As or when the set has no file name yet. Cancelling returns
        /// false without writing anything.
        /// </summary>
        public override bool Save(bool saveAs = false)
        {
            if (saveAs || string.IsNullOrEmpty((string)Model.FileName))
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.InitialDirectory = AppSession.Instance.RootPath;
                dialog.FileName = Model.Name ?? ResourceStrings.Lookup(66521963);
                dialog.DefaultExt = ResourceStrings.Lookup(66538791);
                dialog.Filter = ResourceStrings.Lookup(66538834);

                if (dialog.ShowDialog() == true)
                {
                    Model.FileName = (FilePath)dialog.FileName;
                    ((Base)Model).OnPropertyChanged(ResourceStrings.Lookup(66523012));
                    // A new file name changes what the project refers to, so the project is
                    // flagged as changed.
                    AppSession.Instance.MainWindowVM.Project.HasUntrackedChanges = true;
                }
                else
                {
                    return false;
                }
            }

            // FileMode.Create overwrites an existing file. Stream and serializer exceptions
            // propagate to the caller.
            using (FileStream stream = new FileStream((string)Model.FileName, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Set), string.Empty);
                serializer.Serialize(stream, Model);
            }

            // Runs only after serialization succeeds, so a failed write leaves the undo context
            // unsaved.
            UndoContext.SetSaved();

            return true;
        }

        /// <summary>
        /// Any failure while reading gives an empty Set instead. A result that is not a Set becomes
        /// null through 'as', so the FileName assignment throws and also lands in the catch.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas()))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(Set), string.Empty);
                        Model = serializer.Deserialize(reader) as Set;
                    }
                }

                Model.FileName = (FilePath)fileName;
            }
            catch
            {
                // The fallback Set gets no FileName, so the next Save prompts for a path.
                Model = new Set();
            }

            // The Model setter already built a collection. This builds another, and the handler
            // below is attached to this latest one.
            Properties = new PropertyCollection(Model, UndoContext);

            // Only SetItems is rebuilt from the loaded Items. AllItems and the filters are left as
            // they were.
            SetItems = new SyncedCollection<DataSourceElementViewModel>(Model.Items, UndoContext,
                element => CreateElementViewModel(element));
            DefaultExportProfile = AppSession.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(profile => profile.Model == Model.DefaultExportProfile);
            Properties[ResourceStrings.Lookup(66521456)].ValueChanged += OnDefaultExportProfileChanged;
        }

        public void ExportSet()
        {
            // A null or empty item list logs a warning and opens no dialog.
            if (Model.Items == null || Model.Items.Count < 1)
            {
                AppSession.Instance.Log.Warning(ResourceStrings.Lookup(66532941));
                return;
            }

            ExportDialog dialog = new ExportDialog();
            dialog.Owner = Application.Current.MainWindow;
            dialog.CurrentExportProfile = DefaultExportProfile;
            if (dialog.ShowDialog() == true)
            {
                // Nothing is exported when the dialog closes with OK but no exporter chosen.
                if (dialog.SelectedExporter != null)
                    dialog.SelectedExporter.ExportSetElements(Model.Items, Model.Name);
            }
        }

        public void PrintSet()
        {
            ImageSheetPrinter printer = new ImageSheetPrinter() { Language = (string)AppSession.Instance.CurrentProject.DefaultLanguage };
            PrinterDialog dialog = new PrinterDialog();
            dialog.Owner = Application.Current.MainWindow;

            // The print job gets its own UndoContext, not this editor's.
            dialog.Printer = new PrintJob(printer, new UndoContext(null));
            if (dialog.ShowDialog() == true)
                dialog.Printer.Print(Model.Items, Model.Name + ResourceStrings.Lookup(66535618));
        }

        protected override void OnInvalidated()
        {
            base.OnInvalidated();

            Synchronize();
        }

        /// <summary>
        /// async void, so callers do not wait for it. The pending dictionaries are copied and
        /// cleared before the first await, and events that arrive during the awaits build a fresh
        /// batch for the next call.
        /// </summary>
        private async void Synchronize()
        {
            bool changed = false;
            bool refreshVisible = needsVisibleRefresh;
            needsVisibleRefresh = false;
            List<DataSourceViewModel> added = new List<DataSourceViewModel>(addedDataSources.Values);
            List<DataSourceViewModel> removed = new List<DataSourceViewModel>(removedDataSources.Values);
            List<DataSourceViewModel> modified = new List<DataSourceViewModel>(changedDataSources.Values);

            addedDataSources.Clear();
            removedDataSources.Clear();
            changedDataSources.Clear();

            // Removals run first. Each element of a removed source gets EndDrag, leaves AllItems
            // and visibleIndices, and is also removed from the set.
            if (removed.Count > 0)
            {
                changed = true;
                foreach (DataSourceViewModel dataSource in removed)
                {
                    List<DataSourceElementViewModel> items = AllItems.Where(item => item.DataSource == dataSource).ToList();
                    foreach (DataSourceElementViewModel item in items)
                    {
                        item.EndDrag();

                        int index = AllItems.IndexOf(item);
                        if (index >= 0)
                        {
                            visibleIndices.Remove(index);
                            AllItems.RemoveAt(index);
                        }

                        SetItems.Remove(item.Model);
                    }
                }
            }

            // New sources are subscribed to and imported with refreshVisible true, so
            // ImportRowsAsync re-applies BeginDrag to the visible indices.
            if (added.Count > 0)
            {
                changed = true;
                await LoadDataSourcesAsync(added, true);
            }

            // A changed source's elements leave AllItems but not the set. The re-import then finds
            // the set's elements through AddRowItem and puts their view models back.
            if (modified.Count > 0)
            {
                changed = true;
                foreach (DataSourceViewModel dataSource in modified)
                {
                    List<DataSourceElementViewModel> items = AllItems.Where(item => item.DataSource == dataSource).ToList();
                    foreach (DataSourceElementViewModel item in items)
                    {
                        int index = AllItems.IndexOf(item);
                        if (index >= 0)
                        {
                            visibleIndices.Remove(index);
                            AllItems.RemoveAt(index);
                        }
                    }

                    // A source without an IdColumn is not re-imported, so its elements stay out of
                    // the library.
                    if (!string.IsNullOrEmpty(dataSource.Model.IdColumn))
                        await ImportRowsAsync(UndoContext, dataSource.Model, false);
                }
            }

            if (refreshVisible)
            {
                // Iterates a copy because out-of-range indices are removed from visibleIndices
                // inside the loop.
                foreach (int index in visibleIndices.ToList())
                {
                    if (index >= AllItems.Count)
                        visibleIndices.Remove(index);
                    else
                        AllItems[index].BeginDrag();
                }
            }

            // Filter options depend on the current sources' columns and values, so they are
            // rebuilt only when some source was removed, added or changed.
            if (changed)
            {
                RebuildFilters();
                FilteredLibraryItems.Refresh();
            }
        }

        /// <summary>
        /// Applies the checks in this order: the source still exists, the SetItemsFilter mode, the
        /// ID is still among the source's AllIds, then every criterion. The first failing check
        /// hides the item.
        /// </summary>
        private bool FilterItem(object item)
        {
            DataSourceElementViewModel data = (DataSourceElementViewModel)item;
            DataSource dataSource = AppSession.Instance.CurrentProject.DataSources.FirstOrDefault(dataSource1 => dataSource1.UniqueId == data.Model.DataSourceId);
            if (dataSource == null) return false;

            // Only hides elements with a count of zero, and Exclude hides elements with a count
            // above zero. Any other mode skips both checks.
            if (data.Model.Count == 0 && SetItemsFilter == SetItemsFilterMode.Only)
                return false;

            if (data.Model.Count > 0 && SetItemsFilter == SetItemsFilterMode.Exclude)
                return false;

            if (!dataSource.AllIds.Contains(data.Model.ItemId)) return false;
            foreach (FilterCriterion filter in Filters)
            {
                // A criterion left on its first entry, the catch-all that BuildFilters inserts,
                // passes everything. Otherwise the item's field value must equal the choice. For
                // example, with "Red" chosen, an item whose value is "Blue" is hidden.
                if (filter.CurrentValue != filter.Values[0] && !filter.CurrentValue.Equals(dataSource.GetValue(filter.FieldName, data.Model.ItemId, null, true)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates one criterion per column header found in every data source whose merged distinct
        /// values are useful for filtering. Clearing does not detach handlers, so RebuildFilters
        /// does that first.
        /// </summary>
        private void BuildFilters()
        {
            Filters.Clear();
            if (AppSession.Instance.CurrentProject.DataSources.Count > 0)
            {
                // Sums NumRows over all sources, starting from the first source's count.
                var totalRows = AppSession.Instance.CurrentProject.DataSources.Skip(1).Aggregate(AppSession.Instance.CurrentProject.DataSources.First().NumRows, (sum, source) => sum + source.NumRows);
                foreach (DataSourceColumn column in AppSession.Instance.CurrentProject.DataSources.First().Columns.Values)
                {
                    // True only when each other source has a column with the same header. With a
                    // single source, the seed of true makes every column qualify.
                    Boolean inAllSources = AppSession.Instance.CurrentProject.DataSources.Skip(1).Aggregate(true, (found, source) => found && source.Columns.Values.Any(other => { return other.Header == column.Header; }));
                    if (inAllSources)
                    {
                        // Unions the distinct values across sources. FirstOrDefault cannot return
                        // null here, because inAllSources already confirmed the header in each
                        // source.
                        IEnumerable<string> uniqueValues = AppSession.Instance.CurrentProject.DataSources.Skip(1).Aggregate((IEnumerable<string>)column.UniqueValues, (values, source) => values.Union(source.Columns.Values.FirstOrDefault(other => { return other.Header == column.Header; }).UniqueValues));
                        // Needs at least two distinct values and fewer than half the total rows.
                        // For example, with 100 rows, 4 colours qualify but 60 names do not, since
                        // 60 is not below 50.
                        if (uniqueValues.Count() > 1 && uniqueValues.Count() < totalRows / 2)
                        {
                            // Finds the longest value and keeps the column only when it is under
                            // 32 characters.
                            if (uniqueValues.Aggregate(string.Empty, (longest, value) => longest.Length > value.Length ? longest : value).Length < 32)
                            {
                                FilterCriterion criterion = new FilterCriterion()
                                {
                                    FieldName = column.Header,
                                    Values = new ObservableCollection<string>(uniqueValues)
                                };
                                criterion.Values.Insert(0, ResourceStrings.Lookup(66532929));
                                // The catch-all is selected before PropertyChanged is hooked, so
                                // building the criterion triggers no refresh.
                                criterion.CurrentValue = criterion.Values[0];

                                Filters.Add(criterion);
                                criterion.PropertyChanged += OnFilterChanged;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-resolves the profile view model by reference whenever the model's default profile
        /// changes. A null profile clears it directly.
        /// </summary>
        private void OnDefaultExportProfileChanged(object sender, ValueChangedEventArgs e)
        {
            if (Model.DefaultExportProfile == null)
            {
                DefaultExportProfile = null;
                return;
            }

            DefaultExportProfile = AppSession.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(profile => profile.Model == Model.DefaultExportProfile);
        }

        private void OnFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            FilteredLibraryItems.Refresh();
        }

        /// <summary>
        /// Detaches the old criteria first, so discarded ones can no longer refresh the view.
        /// </summary>
        private void RebuildFilters()
        {
            foreach (FilterCriterion filter in Filters)
                filter.PropertyChanged -= OnFilterChanged;

            BuildFilters();
        }

        /// <summary>
        /// Hooks three source properties, the source's undo state and its ItemAdded event. Each
        /// source is then imported in turn, each import finishing before the next starts.
        /// </summary>
        private async Task LoadDataSourcesAsync(IEnumerable<DataSourceViewModel> dataSources, bool refreshVisible)
        {
            foreach (DataSourceViewModel dataSource in dataSources)
            {
                dataSource.Properties[ResourceStrings.Lookup(66532893)].ValueChanged += OnDataSourcePropertyChanged;
                dataSource.Properties[ResourceStrings.Lookup(66532876)].ValueChanged += OnDataSourcePropertyChanged;
                dataSource.Properties[ResourceStrings.Lookup(66532925)].ValueChanged += OnDataSourcePropertyChanged;
                dataSource.UndoContext.StateChanged += OnDataSourceStateChanged;
                dataSource.ItemAdded += OnDataSourceChanged;

                await ImportRowsAsync(UndoContext, dataSource.Model, refreshVisible);
            }
        }

        /// <summary>
        /// Only records the source as changed, unless an addition or change is already pending. It
        /// does not synchronize, so the change waits for the next Synchronize trigger.
        /// </summary>
        private void OnDataSourcePropertyChanged(object sender, ValueChangedEventArgs e)
        {
            DataSourceViewModel dataSource = e.Property.UndoContext.Owner as DataSourceViewModel;

            if (dataSource != null)
            {
                if (removedDataSources.ContainsKey(dataSource.Model.UniqueId))
                    removedDataSources.Remove(dataSource.Model.UniqueId);
                if (!addedDataSources.ContainsKey(dataSource.Model.UniqueId) &&
                    !changedDataSources.ContainsKey(dataSource.Model.UniqueId))
                    changedDataSources.Add(dataSource.Model.UniqueId, dataSource);
            }
        }

        /// <summary>
        /// LoadingItems is true from before the worker starts until all rows have been added. Its
        /// setter raises no change notification.
        /// </summary>
        private async Task ImportRowsAsync(IUndoContext undoContext, DataSource dataSource, bool refreshVisible)
        {
            LoadingItems = true;

            await Task.Run(() =>
            {
                string tempPath = Path.GetTempPath() + ResourceStrings.Lookup(66533735) + dataSource.UniqueId;
                if (!Directory.Exists(tempPath))
                    Directory.CreateDirectory(tempPath);

                // Row order fixes the order in which elements are appended to AllItems.
                for (int i = 0; i < dataSource.NumRows; i++)
                    AddRowItem(i, dataSource, undoContext);

                // Re-applies BeginDrag to the recorded visible indices that are in range, and
                // clears the pending refresh flag because that work is done here.
                if (refreshVisible)
                {
                    foreach (int index in visibleIndices)
                    {
                        if (index < AllItems.Count)
                            AllItems[index].BeginDrag();
                    }
                    needsVisibleRefresh = false;
                }
            });

            LoadingItems = false;
        }

        /// <summary>
        /// Rows at or beyond NumRows are ignored. Dispatcher.Invoke blocks until the UI thread has
        /// run each delegate, so rows are appended in order.
        /// </summary>
        private void AddRowItem(int rowIndex, DataSource dataSource, IUndoContext undoContext)
        {
            if (rowIndex < dataSource.NumRows)
            {
                // A set element for the same source and ID takes the place of a new library entry.
                // Its view model gets CancelDrag, is reattached to the source and added to
                // AllItems, so the set and library share it.
                DataSourceElementViewModel item = SetItems.FirstOrDefault(item1 => item1.Model.DataSourceId == dataSource.UniqueId && item1.Model.ItemId == dataSource.AllIds[rowIndex]);
                if (item != null)
                {
                    item.CancelDrag();
                    item.ReattachToSource();
                    Application.Current.Dispatcher.Invoke(() => { AllItems.Add(item); });
                    return;
                }

                string itemId = string.Empty;
                // The ID is read on the UI thread. An empty or null ID means no element is created
                // for that row.
                Application.Current.Dispatcher.Invoke(() => { itemId = dataSource.AllIds[rowIndex]; });
                if (!string.IsNullOrEmpty(itemId))
                {
                    Application.Current.Dispatcher.Invoke(() => {
                        DataSourceElementViewModel element = new DataSourceElementViewModel(
                            new SetElement()
                            {
                                DataSourceId = dataSource.UniqueId,
                                ItemId = dataSource.AllIds[rowIndex]
                            },
                            undoContext);
                        // New elements get the same count handler as those made by
                        // CreateElementViewModel, so raising a count adds them to the set.
                        element.CancelDrag();
                        element.Properties[ResourceStrings.Lookup(66526662)].ValueChanged += OnElementCountChanged;
                        AllItems.Add(element);
                    });
                }
            }
        }

        /// <summary>
        /// Only a change across zero moves an element. For example, 0→2 adds it to the set and 2→0
        /// removes it, while 2→3 changes nothing. Both moves refresh the filtered view.
        /// </summary>
        private void OnElementCountChanged(object sender, ValueChangedEventArgs e)
        {
            // The SetItems change is made while this editor's undo context is paused.
            UndoContext.IsPaused = true;
            SetElement element = e.Property.Owner as SetElement;

            if (element != null)
            {
                if ((int)e.OldValue == 0 && (int)e.NewValue > 0)
                {
                    if (!SetItems.UnderlyingCollection.Contains(element))
                    {
                        SetItems.Add(element);
                        FilteredLibraryItems.Refresh();
                    }
                }
                else if ((int)e.NewValue == 0 && (int)e.OldValue > 0)
                {
                    if (SetItems.UnderlyingCollection.Contains(element))
                    {
                        SetItems.Remove(element);
                        FilteredLibraryItems.Refresh();
                    }
                }
                UndoContext.IsPaused = false;
            }
        }

        /// <summary>
        /// Only raises the flag. The next Synchronize call applies it.
        /// </summary>
        private void OnLayoutStateChanged(object sender, System.EventArgs e)
        {
            needsVisibleRefresh = true;
        }

        /// <summary>
        /// Handles a source's ItemAdded event with the same bookkeeping as
        /// OnDataSourcePropertyChanged, then synchronizes if the editor is selected.
        /// </summary>
        private void OnDataSourceChanged(object sender, System.EventArgs e)
        {
            DataSourceViewModel dataSource = sender as DataSourceViewModel;

            if (dataSource != null)
            {
                if (removedDataSources.ContainsKey(dataSource.Model.UniqueId))
                    removedDataSources.Remove(dataSource.Model.UniqueId);
                if (!addedDataSources.ContainsKey(dataSource.Model.UniqueId) && !changedDataSources.ContainsKey(dataSource.Model.UniqueId))
                    changedDataSources.Add(dataSource.Model.UniqueId, dataSource);
            }

            if (IsSelected)
                Synchronize();
        }

        /// <summary>
        /// The sender is the source's undo context, and its Owner leads back to the
        /// DataSourceViewModel.
        /// </summary>
        private void OnDataSourceStateChanged(object sender, System.EventArgs e)
        {
            UndoContext context = sender as UndoContext;

            if (context != null)
            {
                DataSourceViewModel dataSource = context.Owner as DataSourceViewModel;
                if (dataSource != null)
                {
                    if (removedDataSources.ContainsKey(dataSource.Model.UniqueId))
                        removedDataSources.Remove(dataSource.Model.UniqueId);
                    if (!addedDataSources.ContainsKey(dataSource.Model.UniqueId) && !changedDataSources.ContainsKey(dataSource.Model.UniqueId))
                        changedDataSources.Add(dataSource.Model.UniqueId, dataSource);
                }
            }

            if (IsSelected)
                Synchronize();
        }

        /// <summary>
        /// New layouts are hooked and old ones unhooked. Library elements whose DataSourceItem uses
        /// a removed layout get CancelDrag, and a visible refresh is flagged for the next
        /// Synchronize.
        /// </summary>
        private void OnLayoutsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object newLayout in e.NewItems)
                    ((LayoutViewModel)newLayout).UndoContext.StateChanged += OnLayoutStateChanged;
            }

            if (e.OldItems != null)
            {
                foreach (LayoutViewModel layout in e.OldItems)
                {
                    layout.UndoContext.StateChanged -= OnLayoutStateChanged;
                    foreach (DataSourceElementViewModel element in AllItems)
                    {
                        if (element.DataSourceItem != null && (object)element.DataSourceItem.Layout == layout)
                            element.CancelDrag();

                        needsVisibleRefresh = true;
                    }
                }
            }
        }
        #endregion

        #region Data
        private bool loadingItems;

        private ListCollectionView filteredLibraryItems;
        private ObservableCollection<FilterCriterion> filters = new ObservableCollection<FilterCriterion>();

        private ScrollState scrollInfo = new ScrollState();

        private Set model;
        private ObservableCollection<DataSourceElementViewModel> allItems = new ObservableCollection<DataSourceElementViewModel>();

        /// <summary>
        /// Positions in AllItems, not in the filtered view, that last received BeginDrag from the
        /// visible-range pass.
        /// </summary>
        private List<int> visibleIndices = new List<int>();

        /// <summary>
        /// Set by project, layout and layout-state changes. Synchronize and ImportRowsAsync clear
        /// it once BeginDrag has been re-applied.
        /// </summary>
        private bool needsVisibleRefresh;

        /// <summary>
        /// Each dictionary is keyed by data source UniqueId, and the handlers keep any one id in at
        /// most one of the three.
        /// </summary>
        private readonly Dictionary<string, DataSourceViewModel> addedDataSources = new Dictionary<string, DataSourceViewModel>();

        private readonly Dictionary<string, DataSourceViewModel> removedDataSources = new Dictionary<string, DataSourceViewModel>();

        private readonly Dictionary<string, DataSourceViewModel> changedDataSources = new Dictionary<string, DataSourceViewModel>();

        private SetItemsFilterMode setItemsFilter;

        private ExportProfileViewModel defaultExportProfile;
        #endregion

        /// <summary>
        /// Orders elements by their DataSourceItem's DisplayName. Anything not an element view
        /// model, or lacking a DataSourceItem on either side, compares as equal, which is 0.
        /// </summary>
        public sealed class DisplayNameComparer : IComparer
        {
            public int Compare(object item1, object item2)
            {
                DataSourceElementViewModel first = item1 as DataSourceElementViewModel;
                if (first != null)
                {
                    DataSourceElementViewModel second = item2 as DataSourceElementViewModel;
                    if (second != null)
                    {
                        if (first.DataSourceItem != null && second.DataSourceItem != null)
                            return first.DataSourceItem.DisplayName.CompareTo(second.DataSourceItem.DisplayName);
                    }
                }

                return 0;
            }
        }
    }
}
