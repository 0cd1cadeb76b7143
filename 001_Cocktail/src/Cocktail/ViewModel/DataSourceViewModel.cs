namespace Cocktail.ViewModel;
using Cocktail.Model;
using Cocktail.Model.Data;
using Cocktail.Model.Export;
using Cocktail.ViewModel.Export;
using Cocktail.Utility;
using Cocktail.View;
using Google.Apis.Sheets.v4;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

/// <summary>
/// View model for a DataSource.
/// Keeps a reference to the latest parsing of the data and stores the corresponding columns/headers
/// Keeps track of the model's settings for this data set: what to display, how to display it, etc.
/// Most notably the mapping from IDs or field values to layout objects.
/// </summary>
public class DataSourceViewModel : TabItemViewModel, IClipboardObject, IClipboardTarget, INotifyDataErrorInfo, IExportable, IPrintable
{
    #region Fields

    #region Filtering fields
    /// <summary>
    /// Collection of records after filtering is applied.
    /// This should be bound to in the view.
    /// </summary>
    ListCollectionView filteredItems;

    /// <summary>
    /// Stores the filters being used by the DataSource.
    /// Binding is in the form of a FilterList, as the UI requires certain type information.
    /// </summary>
    ObservableCollection<FilterFieldViewModel> filters;
    #endregion

    /// <summary>
    /// Event emitted when data in the Data Source is refreshed
    /// </summary>
    public event RefreshedEventHandler? Refreshed;

    /// <summary>
    /// Delegate for the Refreshed event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void RefreshedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Event emitted when data is validated and has error messages
    /// </summary>
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    /// <summary>
    /// A list of messages to display on validation errors
    /// </summary>
    readonly Dictionary<string, ICollection<string>> errorMessages = [];

    /// <summary>
    /// Stores previous error message for the Default Language SetDefinition setting so the user isn't constantly spammed with the same error
    /// </summary>
    private string? dslResolveError;

    /// <summary>
    /// The project's default language property this view model listens to
    /// </summary>
    private Property? defaultLanguageProperty;
    #endregion

    #region Bound Properties
    /// <summary>
    /// DataSource model of the data in this view model
    /// </summary>
    Cocktail.Model.Data.DataSource dataModel;
    public Cocktail.Model.Data.DataSource Model
    {
        get { return dataModel; }
        set
        {
            dataModel = value;
            // Each assignment replaces Properties with a collection over the new model, so edits
            // made through it are recorded in this view model's undo context.
            this.Properties = new PropertyCollection(dataModel, this.UndoContext);
            OnPropertyChanged(nameof(Model));
        }
    }

    /// <summary>
    /// All elements of the data source
    /// </summary>
    ObservableCollection<DataSourceItemViewModel> allItems;
    public ObservableCollection<DataSourceItemViewModel> AllItems
    {
        get { return allItems; }
        set
        {
            allItems = value;
            OnPropertyChanged(nameof(AllItems));
        }
    }

    /// <summary>
    /// Currently selected element
    /// </summary>
    DataSourceItemViewModel? selectedItem;
    public DataSourceItemViewModel? SelectedItem
    {
        get { return selectedItem; }
        set
        {
            selectedItem = value;
            OnPropertyChanged(nameof(SelectedItem));
        }
    }
    #endregion

    #region Filtering properties
    /// <summary>
    /// Filtering list for AllItems.
    /// Set this list when you want to add filter results to AllItems.
    /// </summary>
    public ListCollectionView FilteredItems
    {
        get { return this.filteredItems; }
        private set { this.filteredItems = value; }
    }

    /// <summary>
    /// Filter Fields list for displaying filter combo boxes
    /// </summary>
    public ObservableCollection<FilterFieldViewModel> Filters
    {
        get { return this.filters; }
        set { this.filters = value; }
    }
    #endregion

    /// <summary>
    /// Default export profile to use for this DataSource. Users should be able to override this when exporting.
    /// </summary>
    ExportProfileViewModel? defaultExportProfile;
    public ExportProfileViewModel? DefaultExportProfile
    {
        get { return defaultExportProfile; }
        set
        {
            defaultExportProfile = value;
            OnPropertyChanged(nameof(DefaultExportProfile));
        }
    }

    #region IClipboardObject implementation
    public ClipboardType CliboardObjectType => ClipboardType.CocktailDataSource;

    public bool CanPaste(ClipboardType clipboardType)
    {
        return clipboardType == ClipboardType.CocktailDataSource;
    }

    public void Paste(object obj)
    {
        object child = obj;
        if (child is Cocktail.Model.Data.DataSource dataSourceModel)
        {
            // The pasted data source is inserted at this source's position, so it lands just
            // before it. The entry whose Model is the pasted object is then looked up and
            // selected.
            int index = Globals.Instance.MainWindowVM.Project.DataSources.IndexOf(Model);
            Globals.Instance.MainWindowVM.Project.DataSources.Insert(index, child);
            
            DataSourceViewModel? childAsDataSourceViewModel = Globals.Instance.MainWindowVM.Project.DataSources.FirstOrDefault(dsvm => dsvm.Model == child);
            if(childAsDataSourceViewModel != null)
            {
                childAsDataSourceViewModel.IsSelected = true;
            }
        }
    }
    #endregion

    /// <summary>
    /// Construct a View Model for a DataSource.
    /// Fill out relevant data.
    /// </summary>
    /// <param name="model">Cocktail DataSource model to use as the backing model</param>
    public DataSourceViewModel(Cocktail.Model.Data.DataSource model, IUndoContext undoContext) : base(model, undoContext)
    {
        // These fields must be set before RebuildItems, which clears and fills AllItems.
        filters = [];
        dataModel = model;
        allItems = [];

        //Register ReauthorizationRequired event if applicable
        if (dataModel is GoogleSheetsDataSource googleSheetsDataSource)
        {
            googleSheetsDataSource.ReauthorizationRequired += HandleDataAuthenticationError;
        }

        //Build the displayable items from the current data
        RebuildItems();

        //Get the columns and attach to the filtering list
        ListCollectionView filteredView = new ListCollectionView(AllItems);
        // The view wraps AllItems, so the view follows when RebuildItems clears and refills that
        // collection. Every item is cast to DataSourceItemViewModel, so AllItems must hold nothing
        // else.
        filteredView.Filter = o => CompareItemToFilter((DataSourceItemViewModel)o);
        FilteredItems = filteredView;

        //Create a list of FilterFields based on the number of unique items in the columns
        InitializeFilterList();

        //Link to the project's currently selected default export profile
        DefaultExportProfile = Globals.Instance?.MainWindowVM?.Project?.ExportProfiles?.FirstOrDefault(ep => ep.Model == dataModel.DefaultExportProfile);

        //Register list element validation
        Properties[nameof(DefaultExportProfile)].ValueChanged += OnProjectDefaultExportProfileChanged;
        // A change to the ID column, the name column or the layout map runs a full Refresh(true),
        // which updates the model before the items are rebuilt.
        Properties[nameof(Cocktail.Model.Data.DataSource.IdColumn)].ValueChanged += Values_ErrorCheckedPropertyValueChanged;
        Properties[nameof(Cocktail.Model.Data.DataSource.NameColumn)].ValueChanged += Values_ErrorCheckedPropertyValueChanged;
        Properties[nameof(Cocktail.Model.Data.DataSource.DataSourceLayoutMap)].ValueChanged += Values_ErrorCheckedPropertyValueChanged;

        // This must run while errorMessages has no key named after a property. It adds entries
        // with Dictionary.Add, which throws on a duplicate key.
        SetupPropertyValidation();

        // This registers the layout-map handlers, and the next call records the current layout
        // error, so the error list is right from the start.
        ValidateLocalizationSheets();
        ValidateFrontLayoutResolution();

        // Handlers are registered before the first check, so any change after construction
        // triggers revalidation.
        RegisterForDefaultLanguageValidation();
        ValidateDefaultDefinitionLanguage();
    }

    /// <summary>
    /// Sets up event handlers for the DefaultDefinitionLanguage when in App Resolution mode
    /// </summary>
    private void RegisterForDefaultLanguageValidation()
    {
        //Register for Project default language changes to ensure we revalidate
        defaultLanguageProperty = Globals.Instance?.MainWindowVM?.Project?.Properties?[nameof(Project.DefaultLanguage)];
        // This is null when no project is loaded. Then project default language changes are not
        // observed.
        if (defaultLanguageProperty != null)
        {
            defaultLanguageProperty.ValueChanged += DefaultLangChanged;
        }

        //Register for Project LanguageSheetMaps changes to ensure we revalidate
        dataModel.LocalizationSheets.CollectionChanged += LangSheetMaps_CollectionChanged;
        foreach (var langSheetMap in dataModel.LocalizationSheets)
        {
            langSheetMap.PropertyChanged += LangSheetMap_PropertyChanged;
        }
    }

    /// <summary>
    /// Unregisters event handlers associated with RegisterForDefaultLanguageValidation (DefaultLangChanged, LangSheetMaps_CollectionChanged, LangSheetMap_PropertyChanged)
    /// </summary>
    private void UnregisterForDefaultLanguageValidation()
    {
        //Unregister for Project default language changes
        if (defaultLanguageProperty != null)
        {
            defaultLanguageProperty.ValueChanged -= DefaultLangChanged;
            // Clearing the reference makes a second unregister call a no-op for this handler.
            defaultLanguageProperty = null;
        }

        //Unregister for Project LanguageSheetMaps changes to ensure we revalidate
        dataModel.LocalizationSheets.CollectionChanged -= LangSheetMaps_CollectionChanged;
        foreach (var langSheetMap in dataModel.LocalizationSheets)
        {
            langSheetMap.PropertyChanged -= LangSheetMap_PropertyChanged;
        }
    }

    /// <summary>
    /// Validator for when the Project's default language changes
    /// Revalidates the Language mapping in use.
    /// </summary>
    /// <param name="sender">Event Sender</param>
    /// <param name="e">Event Args</param>
    private void DefaultLangChanged(object? sender, ValueChangedEventArgs e)
    {
        ValidateDefaultDefinitionLanguage();
    }

    /// <summary>
    /// Validator for when the Project's Language SheetMaps change.
    /// Revalidates the Language mapping in use.
    /// </summary>
    /// <param name="sender">Event Sender</param>
    /// <param name="e">Event Args</param>
    private void LangSheetMaps_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        //Update events handling changes to any of the language sheet maps to ensure validation occurs on language sheet change
        if (e.OldItems != null)
        {
            // Every added or removed item is cast to LanguageSheetMap, so any other item type
            // throws InvalidCastException. Handlers move with the items, so removed maps no longer
            // trigger validation.
            foreach (object? oldItem in e.OldItems)
            {
                ((LanguageSheetMap)oldItem).PropertyChanged -= LangSheetMap_PropertyChanged;
            }
        }

        if (e.NewItems != null)
        {
            foreach (object? newItem in e.NewItems)
            {
                ((LanguageSheetMap)newItem).PropertyChanged += LangSheetMap_PropertyChanged;
            }
        }

        ValidateDefaultDefinitionLanguage();
    }

    /// <summary>
    /// Validator for when any of the Project's Language Sheet Maps change.
    /// Ignores changes in the AppTile Layout reference column.
    /// Revalidates the Language mapping in use.
    /// </summary>
    /// <param name="sender">Event Sender</param>
    /// <param name="e">Event Args</param>
    private void LangSheetMap_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only properties named IdColumn or NameColumn trigger revalidation. Every other change on
        // a sheet map is ignored.
        if (e.PropertyName == nameof(Cocktail.Model.Data.DataSource.IdColumn) || e.PropertyName == nameof(Cocktail.Model.Data.DataSource.NameColumn))
        {
            ValidateDefaultDefinitionLanguage();
        }
    }

    /// <summary>
    /// Validates the Default Language setting and mapping if this data source is used for App Resolution.
    /// </summary>
    private void ValidateDefaultDefinitionLanguage()
    {
        bool changed;
        // Remove returns true only when an entry existed, so notifications are raised only when an
        // error is actually cleared.
        if (!dataModel.IsDefaultLanguageUnmapped())
        {
            changed = errorMessages.Remove("UniqueDefinitionLanguage");
        }
        else
        {
            string? appResLang = (string?)Globals.Instance?.CurrentProject?.DefaultLanguage;
            // With no mapped languages the whole "data references" clause is dropped. With "en"
            // and "fr" it reads "or 'en, fr(D)' data references."
            string referencedLangs = string.Join(", ", dataModel.MappedLanguages());

            string appResPropertyError = "A Language Sheet based on this Data Source has been set as the Default Language for Tile Definitions in App Resolution. " +
                $"However, it isn't a name-based definition or is set to use '{appResLang}(U)' or is missing the '(N)' Reference or " +
                $"the 'Name' column values {(string.IsNullOrEmpty(referencedLangs) ? string.Empty : $"or '{referencedLangs}(D)' data references. ")}" +
                $"This may lead to missing translated definitions in App Resolution.";

            // The message embeds the project default language and the mapped languages. An
            // identical repeat does not re-notify, but a change in either value replaces the text
            // and raises notifications.
            changed = !errorMessages.TryGetValue("UniqueDefinitionLanguage", out var msgs) || !msgs.Contains(appResPropertyError);
            errorMessages["UniqueDefinitionLanguage"] = [appResPropertyError];
        }

        if (changed)
        {
            // Only property notifications are raised here. ErrorsChanged is not raised for this
            // key.
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(ValidationErrors));
        }
    }

    /// <summary>
    /// Registers handlers on the data source and its layout map so that layout resolution is revalidated when they change
    /// </summary>
    private void ValidateLocalizationSheets()
    {
        //Update events handling changes to any of the language sheets to ensure validation occurs on data source change
        dataModel.PropertyChanged += DataSourceSheet_PropertyChanged;
        // Without a layout map no handlers are attached here. Release applies the same null check
        // when detaching.
        if (dataModel.DataSourceLayoutMap != null)
        {
            dataModel.DataSourceLayoutMap.PropertyChanged += DataSourceLayoutMap_PropertyChanged;
            dataModel.DataSourceLayoutMap.ColumnToLayoutMap.CollectionChanged += ColumnToLayoutMap_CollectionChanged;
            foreach (var langSheetmap in dataModel.DataSourceLayoutMap.ColumnToLayoutMap)
            {
                langSheetmap.PropertyChanged += ColumnToLayoutMap_PropertyChanged;
            }
        }
    }

    /// <summary>
    /// Validator for when any of the source sheet translation mappings changes
    /// </summary>
    /// <param name="sender">Event Sender</param>
    /// <param name="e">Event Args</param>
    private void DataSourceSheet_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Cocktail.Model.Data.DataSource.LocalizationSheets) || e.PropertyName == nameof(Cocktail.Model.Data.DataSource.DataSourceLayoutMap))
        {
            ValidateFrontLayoutResolution();
        }
    }

    /// <summary>
    /// Validator for when a change to the DataSourceLayoutMap occurs
    /// </summary>
    /// <param name="sender">Event Sender</param>
    /// <param name="e">Event Args</param>
    private void DataSourceLayoutMap_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The nameof resolves to "ColumnToLayoutMap", the last identifier only.
        if (e.PropertyName == nameof(Cocktail.Model.Data.DataSource.DataSourceLayoutMap.ColumnToLayoutMap))
        {
            ValidateFrontLayoutResolution();
        }
    }

    /// <summary>
    /// Validator for when changes to the collection of templates performed
    /// </summary>
    /// <param name="sender">Event Sender</param>
    /// <param name="e">Event Args</param>
    private void ColumnToLayoutMap_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        //Update events handling changes to any of the language sheet maps to ensure validation occurs on language sheet change
        if (e.OldItems != null)
        {
            foreach (object? oldItem in e.OldItems)
            {
                ((ColumnValueToLayoutMap)oldItem).PropertyChanged -= ColumnToLayoutMap_PropertyChanged;
            }
        }

        if (e.NewItems != null)
        {
            foreach (object? newItem in e.NewItems)
            {
                ((ColumnValueToLayoutMap)newItem).PropertyChanged += ColumnToLayoutMap_PropertyChanged;
            }
        }

        ValidateFrontLayoutResolution();
    }

    /// <summary>
    /// Validator for when changes to the name/guid/value to tiel template mapping occurs
    /// </summary>
    /// <param name="sender">Event Sender</param>
    /// <param name="e">Event Args</param>
    private void ColumnToLayoutMap_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ColumnValueToLayoutMap.LayoutId) || e.PropertyName == nameof(ColumnValueToLayoutMap.ColumnValue) || e.PropertyName == nameof(ColumnValueToLayoutMap.Layout))
        {
            ValidateFrontLayoutResolution();
        }
    }

    /// <summary>
    /// Validates the Layout to supply the column values to
    /// </summary>
    private void ValidateFrontLayoutResolution()
    {
        //Attempt to resolve the map
        bool changed;
        // The message is fixed text, so it is added only when absent. Repeated failed checks do
        // not raise notifications again.
        if (dataModel.IsFrontLayoutResolvable())
        {
            changed = errorMessages.Remove("DatasourceLayoutColumn");
        }
        else if (!errorMessages.ContainsKey("DatasourceLayoutColumn"))
        {
            errorMessages["DatasourceLayoutColumn"] = ["A tile column has been set to use a Tile Template Binding, however no values in the column are currently mapped to a Tile Template.  Please add tile templates in the 'Tile Template Bindings' section before exporting data for this dataset."];
            changed = true;
        }
        else
        {
            changed = false;
        }

        if (changed)
        {
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(ValidationErrors));
        }
    }

    /// <summary>
    /// Release the event registrations held on the model and the project
    /// </summary>
    public override void Release()
    {
        // Release undoes every registration made in the constructor and helpers. Until it runs,
        // the model and the project keep this view model alive through their handler references.
        if (dataModel is GoogleSheetsDataSource googleSheetsDataSource)
        {
            googleSheetsDataSource.ReauthorizationRequired -= HandleDataAuthenticationError;
        }

        UnregisterForDefaultLanguageValidation();

        dataModel.PropertyChanged -= DataSourceSheet_PropertyChanged;
        if (dataModel.DataSourceLayoutMap != null)
        {
            dataModel.DataSourceLayoutMap.PropertyChanged -= DataSourceLayoutMap_PropertyChanged;
            dataModel.DataSourceLayoutMap.ColumnToLayoutMap.CollectionChanged -= ColumnToLayoutMap_CollectionChanged;
            foreach (var langSheetmap in dataModel.DataSourceLayoutMap.ColumnToLayoutMap)
            {
                langSheetmap.PropertyChanged -= ColumnToLayoutMap_PropertyChanged;
            }
        }

        // The base release runs last, after this class's handlers are detached.
        base.Release();
    }

    #region Validation Functions
    /// <summary>
    /// True while reauthorization is in progress
    /// </summary>
    private bool isReauthorizing = false;

    private void HandleDataAuthenticationError(object? s, EventArgs e)
    {
        // The work is queued to the UI dispatcher so the modal dialog opens on the UI thread. When
        // there is no current Application, nothing is queued.
        Application.Current?.Dispatcher.BeginInvoke(new Action(async () =>
        {
            // The flag is checked on the UI thread inside the queued action. Repeated events while
            // a dialog or reauthorization is pending are dropped rather than stacking dialogs.
            if (!isReauthorizing && dataModel is GoogleSheetsDataSource googleSheetsDataSouce)
            {
                isReauthorizing = true;
                try
                {
                    ChoiceDialog choiceDialog = new ChoiceDialog()
                    {
                        Owner = Application.Current.MainWindow,
                        Message = $"{dataModel.Name} is currently unable to access its data. How would you like to proceed?",
                        Option1 = "Grant new permissions...",
                        Option2 = "Ignore for now"
                    };
                    choiceDialog.ShowDialog();

                    // Reauthorize is called only when the first option was chosen, because &&
                    // short-circuits.
                    if (choiceDialog.Choice == Choice.Option1 && await googleSheetsDataSouce.Reauthorize())
                    {
                        // Refresh(false) rebuilds items and filters from the model without calling
                        // Update.
                        Refresh(false);
                    }
                }
                finally
                {
                    // The flag is reset even if the dialog or Reauthorize throws, so later events
                    // can prompt again.
                    isReauthorizing = false;
                }
            }
        }));
    }

    /// <summary>
    /// This is async void, so callers cannot await it. It shares isReauthorizing with the event
    /// handler, so the two paths never run reauthorization at the same time.
    /// </summary>
    public async void Reauthorize()
    {
        if (!isReauthorizing && dataModel is GoogleSheetsDataSource googleSheetsDataSouce)
        {
            isReauthorizing = true;
            try
            {
                if (await googleSheetsDataSouce.Reauthorize())
                {
                    Refresh(false);
                }
            }
            finally
            {
                isReauthorizing = false;
            }
        }
    }

    /// <summary>
    /// Event handler for the ListBox and response to validity changes.
    /// </summary>
    /// <param name="sender">Object reporting the error condition.</param>
    /// <param name="e">Arguments related to error condition.</param>
    /// <param name="sourceProperty">The source property this source sheet element corresponds to..</param>
    private void Values_ErrorsChanged(object? sender, DataErrorsChangedEventArgs e, string sourceProperty)
    {
        // Errors are stored under sourceProperty, the key the handler was registered with, not
        // under e.PropertyName. ErrorsChanged is raised only for Property senders.
        if (sender is Property)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(e.PropertyName));

            // Add/remove last error.
            if (Properties[sourceProperty].HasErrors)
            {
                // Errors are cast to string, so a non-string entry throws InvalidCastException.
                errorMessages[sourceProperty] = Properties[sourceProperty].GetErrors(e.PropertyName).Cast<string>().ToList();
                OnPropertyChanged(nameof(ValidationErrors));
            }
            else
            {
                errorMessages.Remove(sourceProperty);
                OnPropertyChanged(nameof(ValidationErrors));
            }
        }
        else if (sender is SetElementViewModel setElement)
        {
            if (setElement.HasErrors)
            {
                errorMessages[sourceProperty] = setElement.GetErrors(e.PropertyName).Cast<string>().ToList();
                OnPropertyChanged(nameof(ValidationErrors));
            }
            else
            {
                errorMessages.Remove(sourceProperty);
                OnPropertyChanged(nameof(ValidationErrors));
            }
        }
    }
    #endregion

    #region Property Change Events
    private void Project_DataSourceUpdated(object? sender, DataSourceUpdatedEventArgs e)
    {
        Refresh(true);
    }

    /// <summary>
    /// Handle property changes and event propagation for errors in errror checked fields
    /// </summary>
    /// <param name="sender">Property with the change</param>
    /// <param name="e">Arguments for the value changed event</param>
    private void Values_ErrorCheckedPropertyValueChanged(object? sender, ValueChangedEventArgs e)
    {
        Refresh(true);
    }
    #endregion

    #region Refresh and Initialization
    /// <summary>
    /// Rebuild the list of displayable items from the data source
    /// </summary>
    internal void RebuildItems()
    {
        // Clearing sends a Reset to FilteredItems. With no name column the list stays empty.
        AllItems.Clear();

        string? nameColumn = Model.NameColumn;
        if (!String.IsNullOrEmpty(nameColumn))
        {
            // Ids are read by index, so AllIds must hold at least NumRows entries.
            for (int i = 0; i < Model.NumRows; i++)
            {
                string id = Model.AllIds[i];

                //Grab the value to put in the combo box (config name)
                string? name = Model.GetCell(nameColumn, id) as string;

                //Create a version of the name for display that includes the resource file key in brackets: name (resKey) if the resource file column is used
                string? displayName = name;
                // A non-string name cell gives a null name. The "Default" variant, empty variants
                // and null variants add no suffix. For example, name "Goblin" with variant "Elite"
                // displays as "Goblin (Elite)", and a null name with that variant displays as "
                // (Elite)".
                if (Model.HasVariants())
                {
                    string? resourceFileKey = Model.GetCell(StandardColumns.Variants, id) as string;
                    if (!String.IsNullOrEmpty(resourceFileKey) && !resourceFileKey.Equals("Default"))
                    {
                        displayName += $" ({resourceFileKey})";
                    }
                }

                //Build the item
                var newItem = new DataSourceItemViewModel(this)
                {
                    Id = id,
                    Name = name,
                    DisplayName = displayName
                };

                //Add the item to the combo box selection list
                AllItems.Add(newItem);
            }
        }
    }

    /// <summary>
    /// Shows the data source's screen, where its rows are filtered by the column filters.
    /// </summary>
    internal void AddFilter()
    {
        Globals.Instance.MainWindowVM.AddTabItem(this);
    }

    /// <summary>
    /// Refresh the datasource and update data corresponding elements
    /// </summary>
    internal void Refresh(bool updateModel)
    {
        //Initialize/Update the model
        if (updateModel)
        {
            //First time being initialized
            if (dataModel.SheetNames.Count == 0)
            {
                //Initialize the model asyncronously, which will request authentication as needed if user needs to grant permissions from the Google cloud console
                dataModel.Initialize().ContinueWith(t => { if (t.IsFaulted) Log.Current?.Error($"Failed to initialize data source: {dataModel.Name}.  Please attempt to refresh the data.", t.Exception?.GetBaseException()); else Refresh(false); }, TaskScheduler.FromCurrentSynchronizationContext());
                // An empty SheetNames list marks a model that was never initialized. The
                // continuation runs on the captured synchronization context, so Refresh must be
                // called from a thread that has one, usually the UI thread. Returning here keeps
                // the rest from running on unloaded data, and the continuation calls
                // Refresh(false) when loading succeeds.
                return;
            }

            dataModel.Update();
        }

        //Check for general validity before attempting a full list refresh.
        string? error = string.IsNullOrEmpty(Model.IdColumn) ? "no ID column is set" : string.IsNullOrEmpty(Model.NameColumn) ? "no name column is set" : null;

        // The ID column is checked first, so when both columns are missing only the ID error is
        // reported.
        if (error != null)
        {
            // An error is logged only when rows exist and the text differs from the last one
            // logged. Clearing dslResolveError below lets the same error log again after a valid
            // refresh.
            if (Model.NumRows > 0 && dslResolveError != error)
            {
                dslResolveError = error;
                Log.Current?.Error($"The data source {Model.Name} is missing required values ({error}). Please fix the data, or the identifying, naming, and app resolution values in the Configure Data Source dialog ({error}).");
            }
            return;
        }

        dslResolveError = null;

        //Data filtering will be reset for this data (probably fine for now; could restore it later if the filters are different)

        string? previousSelectionId = null;

        // Items are matched back by Id after the rebuild, since the rebuilt list holds new
        // objects. The old item is deselected first so it does not stay selected.
        if (SelectedItem != null)
        {
            previousSelectionId = SelectedItem.Id;
            //Unselect existing item before recreating the items
            SelectedItem.IsSelected = false;
        }

        //Refresh the list of displayable items
        RebuildItems();

        //Set selection back to previous
        if (!String.IsNullOrEmpty(previousSelectionId))
        {
            DataSourceItemViewModel? reselectItem = AllItems.FirstOrDefault(item => item.Id == previousSelectionId);
            if (reselectItem != null)
            {
                reselectItem.IsSelected = true;
            }
        }

        // The filters are rebuilt from the current columns, which discards the user's filter
        // choices. The view is then refreshed so the new filters apply.
        ResetFilter();
        FilteredItems.Refresh();

        ValidateFrontLayoutResolution();

        OnRefreshed(null);
    }

    /// <summary>
    /// Raise the Refreshed event
    /// </summary>
    /// <param name="e">Event args</param>
    protected virtual void OnRefreshed(EventArgs? e = null)
    {
        // Handlers receive null event args when no args are given, so they must not dereference e.
        Refreshed?.Invoke(this, e!);
    }

    /// <summary>
    /// Method to setup error messages when creating a new DataSource
    /// </summary>
    public void SetupPropertyValidation()
    {
        foreach (var nameProperty in Properties)
        {
            Property prop = Properties[nameProperty.Key];

            // Each handler captures its own key, since the foreach variable is fresh per
            // iteration. Calling this method again would subscribe twice and throw on Add.
            prop.ErrorsChanged += (s, e) => Values_ErrorsChanged(s, e, nameProperty.Key);

            if (prop.HasErrors)
            {
                errorMessages.Add(nameProperty.Key, prop.GetErrors(null).Cast<string>().ToList());
                OnPropertyChanged(nameof(ValidationErrors));

            }
        }
    }

    public bool HasErrors
    {
        get
        {
            // Any key counts, including the "UniqueDefinitionLanguage" and
            // "DatasourceLayoutColumn" entries that no single property owns.
            return errorMessages.Count > 0;
        }
    }

    public IEnumerable GetErrors(string? propertyName)
    {
        // An empty or null name, or an unknown key, returns null rather than an empty sequence.
        return string.IsNullOrEmpty(propertyName) || !errorMessages.ContainsKey(propertyName) ? null! : errorMessages[propertyName];
    }

    public Dictionary<string, ICollection<string>> ValidationErrors
    {
        get
        {
            // This is the live dictionary. Changes show through it immediately, and bindings
            // update after a ValidationErrors notification.
            return errorMessages;
        }
    }
    #endregion

    /// <summary>
    /// Create a list of filters based on unique items in columns.
    /// </summary>
    private void InitializeFilterList()
    {
        //Get the columns and add their unique values to the FilterList
        foreach (DataSourceColumn col in Model.Columns.Values)
        {
            // A column becomes a filter only with at least 2 distinct values and fewer than
            // NumRows / 2 using integer division. For example, 100 rows allow 2–49 values, and
            // fewer than 6 rows never produce a filter because 5 / 2 = 2.
            var uniqueValues = col.UniqueValues.AsEnumerable();

            //Check to see that we should also add the column as a filter option
            if (uniqueValues.Count() > 1 && uniqueValues.Count() < Model.NumRows / 2)
            {
                // This is the length of the longest unique value. The column qualifies only when
                // every value is shorter than 32 characters.
                int totalStringLength = uniqueValues.Aggregate(string.Empty, (a, b) => a.Length > b.Length ? a : b).Length;
                if (totalStringLength < 32)
                {//Likely an enum in this case

                    //Create a list of the unique items for the FilterField and add it to the FilterList
                    FilterFieldViewModel f = new FilterFieldViewModel
                    {
                        FieldName = col.Header,
                        Values = new ObservableCollection<string>(uniqueValues)
                    };
                    // Index 0 holds the "Show All" entry. CompareItemToFilter treats a selection
                    // equal to Values[0] as no filter.
                    f.Values.Insert(0, "Show All");
                    f.CurrentValue = f.Values[0];

                    Filters.Add(f);
                    // The handler is attached after the filter is added. ResetFilter detaches it
                    // before discarding the filter.
                    f.PropertyChanged += Filter_ValueChanged;
                }
            }
        }
    }

    /// <summary>
    /// Respond to filter change events
    /// </summary>
    /// <param name="o">Filter field</param>
    /// <param name="e">Event args</param>
    private void Filter_ValueChanged(object? o, PropertyChangedEventArgs e)
    {
        (FilteredItems as ListCollectionView)?.Refresh();
    }

    /// <summary>
    /// Reset the filter based on new columns
    /// </summary>
    private void ResetFilter()
    {
        foreach (FilterFieldViewModel filter in Filters)
        {
            // Handlers are detached before Clear so discarded filters no longer refresh the view.
            filter.PropertyChanged -= Filter_ValueChanged;
        }
        Filters.Clear();
        InitializeFilterList();
    }

    /// <summary>
    /// Check to see if a dataSourceItem passes all filter criteria
    /// </summary>
    /// <param name="dataSourceItem"></param>
    /// <returns>True if item should be displayed, false if not</returns>
    private bool CompareItemToFilter(DataSourceItemViewModel dataSourceItem)
    {
        // Items whose Id is no longer in the model are hidden, even when no filter is active.
        if (!Model.AllIds.Contains(dataSourceItem.Id))
        {
            return false;
        }

        // The selection is compared with the raw cell value through Equals, so cells that are not
        // strings never match a selected value. One mismatching filter hides the item.
        foreach (FilterFieldViewModel fvm in Filters)
        {
            //No filter
            if (fvm.CurrentValue == fvm.Values[0])
            {
                continue;
            }

            //Filter by cell values in the datasource.  This allows column values that don't produce layouts to be filtered out as well.
            if (!fvm.CurrentValue.Equals(Model.GetCell(fvm.FieldName, dataSourceItem.Id)))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// When the project's default export profile changes, notify potential listeners about updating theirs.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnProjectDefaultExportProfileChanged(object? sender, ValueChangedEventArgs e)
    {
        //This data source doesn't use the project default export profile
        if (dataModel.DefaultExportProfile == null)
        {
            // A data source without its own export profile clears the displayed default.
            DefaultExportProfile = null;
            return;
        }

        DefaultExportProfile = Globals.Instance?.MainWindowVM?.Project?.ExportProfiles?.FirstOrDefault(ep => ep.Model == dataModel.DefaultExportProfile);
    }

    #region Exporting
    internal List<SetElement> BuildSet()
    {
        List<SetElement> setElements = [];

        for (int i = 0; i < Model.NumRows; i++)
        {
            string id = Model.AllIds[i];

            //Be sure to create a copy or reference won't get updated
            SetElement newElement = new SetElement()
            {
                DataSourceId = Model.UniqueId,
                ItemId = id,
                Count = 1
            };

            //List the element multiple times when the count column is used or specifies more than 1 (otherwise we should have an optimization mode)
            if (!String.IsNullOrEmpty(Model.CountColumn))
            {
                // A parsed value is used as is, including zero or negative counts. For example,
                // "3" gives 3, an empty cell keeps 1 without a warning, and "three" logs a warning
                // while Count stays at 1.
                string? count = Model.GetCell(Model.CountColumn, id) as string;
                if (!String.IsNullOrEmpty(count))
                {
                    if (int.TryParse(count, out int countNum))
                    {
                        newElement.Count = countNum;
                    }
                    else
                    {
                        Globals.Instance.Log.Warning($"Invalid value found for 'Quantity' field, set as non-numeric on row '{id}' from the '{Model.Name}' data source definition.  No copies of element will be exported.  Value = {count}, Quantity column = {Model.CountColumn}.");
                    }
                }
            }
            //Create the set
            setElements.Add(newElement);
        }

        return setElements;
    }

    /// <summary>
    /// Export all tiles
    /// </summary>
    public void Export()
    {
        List<SetElement> setElements = BuildSet();

        // Nothing is exported when the data source has no rows.
        if (setElements.Count < 1)
        {
            Globals.Instance.Log.Warning($"Data source {Model.Name} has no elements that can be exported");
            return;
        }

        ExportDialog exportDialog = new ExportDialog()
        {
            Owner = Application.Current.MainWindow,
            CurrentExportProfile = DefaultExportProfile
        };

        var dialogResult = exportDialog.ShowDialog();

        //Export
        if (dialogResult == true && exportDialog.SelectedExporter != null)
        {
            // Confirming the dialog without choosing an exporter exports nothing.
            exportDialog.SelectedExporter.Export(setElements, Model.Name);
        }
    }
    #endregion

    #region Printing
    /// <summary>
    /// Print all tiles
    /// </summary>
    public void Print()
    {
        List<SetElement> setElements = BuildSet();

        if (setElements.Count < 1)
        {
            Globals.Instance.Log.Warning($"Data source {Model.Name} has no elements that can be printed");
            return;
        }

        // The printer gets its own undo context, separate from this tab's, and prints in the
        // project default language.
        PrintOptionsDialog printOptionsDialog = new PrintOptionsDialog
        {
            Owner = Application.Current.MainWindow,
            Printer = new ImageSheetPrinterViewModel(new ImageSheetPrinter() { Language = (string?)Globals.Instance.CurrentProject.DefaultLanguage }, new Velmetix.Core.Undo.UndoContext(null))
        };

        if (printOptionsDialog.ShowDialog() == true)
        {
            //While it may seem strange, it's less confusing to leave filter parameters in the main UI and have missing tiles whether you are printing or not.
            printOptionsDialog.Printer.Print(setElements, dataModel.Name);
        }
    }
    #endregion

    public override bool Save(bool saveAs = false)
    {
        // This saves the whole project, and saveAs is not used. Only this tab's undo context is
        // marked saved, and only on success.
        bool result = Globals.Instance.MainWindowVM.Project.Save(false);
        if (result)
        {
            UndoContext.SetSaved();
        }
        return result;
    }
}
