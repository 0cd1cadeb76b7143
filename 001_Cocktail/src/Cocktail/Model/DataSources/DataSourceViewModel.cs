using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cocktail.Model.Data;
using Velmetix.Core;
using System.Windows.Data;
using System.Linq;
using System.Windows;
using Velmetix.Core.Undo;
using System.Windows.Documents;
using Cocktail.Model.Export;

namespace App.Views;

/// <summary>
/// A Datasource is a generic entity of a database (Excel, Sql Server, etc) that allows
/// data to be pulled and used in project items.
/// </summary>
public sealed class DataSourceViewModel : DocumentBase, IModelHost, IClipboardSource, IClipboardSource2, IDropTarget
{
    public delegate void DataSourceUpdatedEventHandler(object sender, EventArgs e);
    #region Public Events
    public event DataSourceUpdatedEventHandler DataSourceUpdated;
    #endregion
    #region Integrate into window

    private ListCollectionView _filteredItems;

    private ObservableCollection<FilterCriterion> _filters;

    private DataSource _dataSource;

    /// <summary>
    /// Order matters: Filters and the item list must exist before the view's filter is attached.
    /// Filters stay empty until PopulateFilters runs, so at first only the id check in Filter
    /// applies.
    /// </summary>
    public DataSourceViewModel(DataSource dataSource, IUndoContext undoContext) : base(dataSource, undoContext)
    {
        _filters = new ObservableCollection<FilterCriterion>();
        _allItems = new ObservableCollection<DataItem>();

        _dataSource = dataSource;


        // Rows are loaded before the view is built, so the view sees the full list on creation.
        PopulateItems();

        // Create the ListCollectionview that contains
        // the filtered items
        ListCollectionView collectionView = new ListCollectionView(AllItems);
        // Assigning Filter evaluates every item at once, which is why the collections above are
        // created first.
        collectionView.Filter = Filter;

        FilteredItems = collectionView;

        // Set up the filter collection, and populate it with the
        // columns
        PopulateFilters();

        // Stays null when no project export profile wraps the model's default profile.
        DefaultExportProfile = AppSession.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(p => p.Model == _dataSource.DefaultExportProfile);


        // A change to the name, id or count column rebuilds the items and filters through
        // UpdateFromDataSource.
        Properties[nameof(DefaultExportProfile)].ValueChanged += DataSourceViewModel_ValueChanged;
        Properties[nameof(Model.NameColumn)].ValueChanged += OnColumnChanged;
        Properties[nameof(Model.IdColumn)].ValueChanged += OnColumnChanged;
        Properties[nameof(Model.CountColumn)].ValueChanged += OnColumnChanged;

    }

    private void OnColumnChanged(object sender, ValueChangedEventArgs e)
    {
        UpdateFromDataSource();
    }

    private void DataSource_DataSourceUpdated(object sender, DataSourceUpdatedEventArgs e)
    {
        UpdateFromDataSource();
    }





    public DataSource Model
    {
        get { return _dataSource; }
        set
        {
            _dataSource = value;
            Properties = new PropertyCollection(_dataSource, UndoContext);

            OnPropertyChanged();
        }
    }

    public ObservableCollection<DataItem> AllItems
    {
        get { return _allItems; }
        set
        {
            _allItems = value;
            OnPropertyChanged();
        }
    }

    public DataItem SelectedItem
    {
        get
        {
            return _selectedItem;
        }
        set
        {
            _selectedItem = value;
            OnPropertyChanged();
        }
    }

    public ListCollectionView FilteredItems
    {
        get { return _filteredItems; }
        private set
        {
            _filteredItems = value;
        }
    }


    public ObservableCollection<FilterCriterion> Filters
    {
        get { return _filters; }
        set { _filters = value; }
    }

    private ExportProfileViewModel _defaultExportProfile;
    private ObservableCollection<DataItem> _allItems;
    private DataItem _selectedItem;

    public ExportProfileViewModel DefaultExportProfile
    {
        get
        {
            return _defaultExportProfile;
        }
        set
        {
            _defaultExportProfile = value;

            OnPropertyChanged();
        }
    }


    public ClipboardKind CliboardObjectType
    {
        get { return ClipboardKind.CocktailDataSource; }
    }

    public bool IsClipboardTypeSupported(ClipboardKind type)
    {
        return type == ClipboardKind.CocktailDataSource;
    }


    public void PasteObject(object objectToPaste)
    {
        // The pasted source takes this source's index, so it lands just before this one in the
        // project list.
        if (objectToPaste is DataSource pastedDataSource)
        {
            // Put the pasted DataSource at the position of the selected one

            int selectedIndex = AppSession.Instance.MainWindowVM.Project.DataSources.IndexOf(Model);

            AppSession.Instance.MainWindowVM.Project.DataSources.Insert(selectedIndex, pastedDataSource);

            // Find the view model for it and select it
            DataSourceViewModel pastedViewModel = AppSession.Instance.MainWindowVM.Project.DataSources.FirstOrDefault(d => d.Model == pastedDataSource);

            // If no view model is found for the pasted source, nothing is selected.
            if (pastedViewModel != null)
            {
                pastedViewModel.IsSelected = true;
            }

        }
    }


    /// <summary>
    /// Creates fresh DataItems for display in the left pane
    /// </summary>
    internal void PopulateItems()
    {
        // When NameColumn is empty the list is left empty. Rows are read by position, so AllIds
        // must hold at least NumRows entries.
        AllItems.Clear();

        if (!string.IsNullOrEmpty(Model.NameColumn))
        {

            for (int i = 0; i < Model.NumRows; i++)
            {
                string rowId = Model.AllIds[i];

                // Name is null when the cell holds anything other than a string.
                string name = Model.GetCellContents(Model.NameColumn, rowId) as string;
                var str = name;
                if (Model.HasGroupByColumn())
                {
                    string groupName = Model.GetCellContents(DataSource.GROUPINGGROUP_VIRTUAL_COLUMN_NAME, rowId) as string;
                    // The default group is not shown. For example, name "Apple" in group "Fruit"
                    // displays as "Apple (Fruit)".
                    if (!string.IsNullOrEmpty(groupName) && !groupName.Equals(DataSource.DEFAULT_GROUP_NAME))
                    {
                        str += $" ({groupName})";
                    }
                }

                DataItem item = new DataItem(this)
                {
                    Id = rowId,
                    Name = name,
                    DisplayName = str
                };
                AllItems.Add(item);
            }
        }
    }

    /// <summary>
    /// Called when something changes in the source document.  We need to re-apply
    /// the filter
    /// </summary>
    internal void UpdateFromDataSource()
    {
        // With no sheets loaded, only the binding path is reset. The existing items, filters and
        // selection are left as they are.
        if (Model.SheetNames.Count == 0)
        {
            // We were unable to load the data from the previous database.  Maybe the file was deleted,
            // for example.  In this scenario we want to prompt the user to provide a new file.
            Model.ResetBindingFilePath();
            return;
        }

        // Column selections are checked before the empty-name and empty-id test below.
        Model._EnsureValidColumnSelections();

        // We can't do anything until the columns are selected
        if (string.IsNullOrEmpty(Model.NameColumn) ||
           string.IsNullOrEmpty(Model.IdColumn))
        {
            return;
        }

        // Get the previously selected row so we can re-set it.
        string? previousId = null;
        // Only the Id is kept because PopulateItems replaces every DataItem. The old instance is
        // deselected before it is dropped.
        if (SelectedItem != null)
        {
            previousId = SelectedItem.Id;
            SelectedItem.IsSelected = false;
        }

        PopulateItems();

        // Select the previously selected row, if it's still present
        if (!string.IsNullOrEmpty(previousId))
        {
            // Selection is restored by Id. When ids repeat, the first match wins.
            DataItem selectedItem = AllItems.FirstOrDefault(i => i.Id == previousId);
            if (selectedItem != null)
            {
                selectedItem.IsSelected = true;
            }

        }


        // Reset filtering
        UpdateFilters();

        FilteredItems.Refresh();

        // Subscribers receive null event args here.
        OnDataSourceUpdated(null);
    }




    private bool Filter(object obj)
    {
        return Filter((DataItem)obj);

    }

    private bool Filter(DataItem item)
    {
        // Make sure that this item is part of the data source 
        if (!Model.AllIds.Contains(item.Id))
        {
            return false;
        }

        // Walk through each of the filters
        foreach (var filter in Filters)
        {
            // If the value isn't set to 'All' and it's not equal to this
            // item's value of this field, then it's no match
            if (filter.CurrentValue != filter.Values[0] &&
                !filter.CurrentValue.Equals(Model.GetCellContents(filter.FieldName, item.Id)))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Examines each of the columns in the datasource and builds a
    /// collection of possible filter values.
    /// </summary>
    private void PopulateFilters()
    {
        // For each column...
        foreach (DataSourceColumn column in Model.Columns.Values)
        {
            // Get a sorted collection of all possible values
            IEnumerable<string?> sortedSet = column.UniqueValues.AsEnumerable();

            // If there are 1 or 0 unique values, then we don't need a filter.
            if (sortedSet.Count() > 1)
            {
                // IMPORTANT: If there are more filter criteria than half the total rows
                // we don't bother to have a filter for it.
                if (sortedSet.Count() < Model.NumRows / 2)
                {
                    // Skip columns whose longest value has 32 or more characters.
                    int numCharsInSet = sortedSet.Aggregate(string.Empty, (max, cur) => max.Length > cur.Length ? max : cur).Length;
                    if (numCharsInSet < 32)
                    {
                        FilterCriterion filter = new()
                        {
                            FieldName = column.Header,
                            // Convert to an observable collection (better for data binding)
                            Values = new ObservableCollection<string?>(sortedSet)
                        };

                        string FILTERALLROWS = "<All>";
                        filter.Values.Insert(0, FILTERALLROWS);
                        filter.CurrentValue = filter.Values[0];

                        Filters.Add(filter);
                        // Any property change on a criterion re-runs the view filter.
                        // UpdateFilters detaches these handlers before clearing the list.
                        filter.PropertyChanged += Filters_PropertyChanged;
                    }
                }
            }
        }
    }

    private void Filters_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        FilteredItems.Refresh();
    }

    /// <summary>
    /// Handles whenever the filterable columns change.
    /// </summary>
    private void UpdateFilters()
    {
        foreach (FilterCriterion filter in Filters)
        {
            filter.PropertyChanged -= Filters_PropertyChanged;
        }

        Filters.Clear();

        PopulateFilters();
    }

    /// <summary>
    /// Keeps the view-model profile in step with the model. A model value of null clears it.
    /// </summary>
    private void DataSourceViewModel_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (_dataSource.DefaultExportProfile == null)
        {
            DefaultExportProfile = null;
            return;
        }

        DefaultExportProfile = AppSession.Instance.MainWindowVM.Project.ExportProfiles.FirstOrDefault(p => p.Model == _dataSource.DefaultExportProfile);
    }


    /// <summary>
    /// Builds one SetElement per row with Count 1. A string count cell replaces that: "3" gives 3,
    /// and text that isn't a number keeps 1.
    /// </summary>
    public void ExportImages()
    {
        bool? result;
        List<Cocktail.Model.SetElement> setItems = new List<Cocktail.Model.SetElement>();

        // Add all the items to the set
        for (int i = 0; i < Model.NumRows; i++)
        {
            string id = Model.AllIds[i];

            Cocktail.Model.SetElement set = new Cocktail.Model.SetElement() { DataSourceId = Model.UniqueId, ItemId = id, Count = 1 };

            if (!string.IsNullOrEmpty(Model.CountColumn))
            {
                string value = Model.GetCellContents(Model.CountColumn, id) as string;
                if (value != null)
                {
                    int count = int.TryParse(value, out int parsed) ? parsed : set.Count;
                    set.Count = count;
                }
            }
            setItems.Add(set);
        }

        // An empty data source logs a warning and never opens the dialog.
        if (setItems.Count < 1)
        {
            AppSession.Instance.Log.Warning("No items in set");
            return;
        }

        // Prompt the user
        ExportSetLabelsWindow dlg = new ExportSetLabelsWindow
        {
            Owner = System.Windows.Application.Current.MainWindow,
            CurrentExportProfile = DefaultExportProfile
        };

        result = dlg.ShowDialog();
        // Export runs only when the dialog is confirmed and an exporter was chosen.
        if (result == true && dlg.SelectedExporter != null)
        {
            dlg.SelectedExporter.ExportSetElements(setItems, Model.Name);
        }
    }


    /// <summary>
    /// Builds the same per-row set as ExportImages, but it still opens the dialog when there are no
    /// rows.
    /// </summary>
    public void ExportSetOnlineLabels()
    {
        bool? result;
        List<Cocktail.Model.SetElement> setItems = new List<Cocktail.Model.SetElement>();

        // Add all the items to the set
        for (int i = 0; i < Model.NumRows; i++)
        {
            var id = Model.AllIds[i];

            Cocktail.Model.SetElement set = new Cocktail.Model.SetElement() { DataSourceId = Model.UniqueId, ItemId = id, Count = 1 };

            if (!string.IsNullOrEmpty(Model.CountColumn))
            {
                string value = Model.GetCellContents(Model.CountColumn, id) as string;
                if (value != null)
                {
                    int count = int.TryParse(value, out int parsed) ? parsed : set.Count;
                    set.Count = count;
                }
            }
            setItems.Add(set);
        }

        // Prompt the user
        PrinterDialog dlg = new PrinterDialog
        {
            Owner = System.Windows.Application.Current.MainWindow,
            Printer = new PrintJob(new ImageSheetPrinter { Language = AppSession.Instance.CurrentProject.DefaultLanguage }, new UndoContext(null))
        };

        result = dlg.ShowDialog();
        if (result == true)
        {
            dlg.Printer.PrintSet(setItems, Model.Name);
        }
    }


    /// <summary>
    /// Saves the whole project file. The undo context is marked saved only if that save succeeds.
    /// </summary>
    public override bool Save(bool isTemplate = false)
    {
        if (AppSession.Instance.MainWindowVM.Project.SaveProjectFile(false))
        {
            UndoContext.SetSaved();
            return true;
        }
        return false;
    }

    protected void OnDataSourceUpdated(EventArgs e)
    {
        DataSourceUpdated?.Invoke(this, e);
    }

    #endregion
}
