/*
 * Wraps a Project model for the UI, exposing its layouts, sets, data sources, export profiles and
 * folders as synced view-model collections, and deriving pixel ratios from its base unit and pixel
 * density. The constructor that takes a Project only wires the Base and PixelDensity handlers; the
 * collections stay null until InitializeCollections runs, so that call must come before paste,
 * find, remove, save or version checks. Removing an item first clears references to it held by
 * other items, then removes it and sets HasUntrackedChanges. Save writes each layout, set and
 * export profile through its own Save, serializes the Project as XML, and then marks the undo
 * contexts as saved.
 */
using Cocktail.Model;
using Cocktail.Model.Data;
using Cocktail.Model.Export;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Cocktail.Utility;
using Cocktail.ViewModel.Export;
using VersionMismatchDialog = App.Views.VersionMismatchDialog;

namespace Cocktail.ViewModel
{
    //We are creating a 'special' version of the model class that includes a UI
    //This allows us to more easily manipulate information in the UI and maintain a separation
    //of the UI and model classes.
    public sealed class ProjectViewModel : TabItemViewModel, IClipboardTarget
    {
        /// <summary>
        /// Backing field for Model; the Project constructor and the Model setter assign it, and
        /// every derived value and collection reads from it.
        /// </summary>
        private Project _model;
        /// <summary>
        /// Raised by removals and by three of the item factories, and cleared only by
        /// InitializeCollections and a successful Save.
        /// </summary>
        private bool _hasUntrackedChanges = false;

        /// <summary>
        /// A blank constructor, largely for serialization.
        /// </summary>
        public ProjectViewModel() : base(null, new UndoContext()) { }
        /// <summary>
        /// A constructor to use a base Project Model to covert it to a ProjectViewModel
        /// </summary>
        /// <param name="model">The Project to use as the base.</param>
        public ProjectViewModel(Project model) : base(model, new UndoContext())
        {
            // Properties was built by the base constructor from the same model, so the handlers
            // hook the change events for that model's Base and PixelDensity.
            _model = model;
            Properties["Base"].ValueChanged += baseUnitChanged;
            Properties["PixelDensity"].ValueChanged += pixelDensityChanged;
        }

        /// <summary>
        /// Builds every collection from the current Model and the shared project UndoContext, so it
        /// must run after Model is set. It must also run again if Model is replaced, because the
        /// setter does not rebuild collections.
        /// </summary>
        public void InitializeCollections()
        {
            // Folders that are not ProjectFolder instances get a null Name, because of the
            // null-conditional access.
            Folders = new SyncedCollection<ProjectFolderViewModel>(Model.Folders, UndoContext, x => new ProjectFolderViewModel(UndoContext) { Name = (x as ProjectFolder)?.ProjectPath });
            ExportProfiles = new SyncedCollection<ExportProfileViewModel>(Model.ExportProfiles, UndoContext, x => exportProfileFactory(x));
            // layoutFactory is the only item factory that does not set HasUntrackedChanges.
            Layouts = new SyncedCollection<LayoutViewModel>(Model.Layouts, UndoContext, x => layoutFactory(x));
            DataSources = new SyncedCollection<DataSourceViewModel>(Model.DataSources, UndoContext, x => dataSourceFactory(x));
            Sets = new SyncedCollection<SetViewModel>(Model.Sets, UndoContext, x => setFactory(x));

            MacroStore = new MacroStoreViewModel(Model.MacroStore, UndoContext);
            // Each grouping reuses the collection instance built above rather than a copy, and
            // carries the clipboard type that CanPaste accepts for it.
            ItemsByType = new List<ProjectFolderViewModel>
            {
                new ProjectFolderViewModel(UndoContext) { Name = "Layouts", Items = Layouts, GetClipboardType = ClipboardType.CocktailLayout },
                new ProjectFolderViewModel(UndoContext) { Name = "Sets", Items = Sets, GetClipboardType = ClipboardType.CocktailSet },
                new ProjectFolderViewModel(UndoContext) { Name = "DataSources", Items = DataSources, GetClipboardType = ClipboardType.CocktailDataSource },
                new ProjectFolderViewModel(UndoContext) { Name = "ExportProfiles", Items = ExportProfiles, GetClipboardType = ClipboardType.CocktailExportProfile },
            };
            // The data source, set and export profile factories set HasUntrackedChanges while
            // wrapping the existing items above, so it is reset here; a freshly loaded project
            // therefore starts clean.
            HasUntrackedChanges = false;
        }

        /// <summary>
        /// The underlying project.
        /// </summary>
        public Project Model
        {
            get
            {
                return _model;
            }
            set
            {
                // Replacing the model rebuilds Properties so that property editing targets the new
                // Project. The Base and PixelDensity handlers are then hooked again on the new
                // collection, or unit changes would stop raising PixelsPerPoint and PixelsPerUnit.
                _model = value;
                Properties = new PropertyCollection(_model, UndoContext);
                Properties["Base"].ValueChanged += baseUnitChanged;
                Properties["PixelDensity"].ValueChanged += pixelDensityChanged;
                OnPropertyChanged("Model");
            }
        }

        private List<ProjectFolderViewModel> _itemsByType = new List<ProjectFolderViewModel>();
        public List<ProjectFolderViewModel> ItemsByType
        {
            get
            {
                return _itemsByType;
            }
            protected set
            {
                _itemsByType = value;
                OnPropertyChanged("ItemsByType");
            }
        }

        private List<ViewModelBase> _itemsByFolder = new List<ViewModelBase>();
        public List<ViewModelBase> ItemsByFolder
        {
            get
            {
                return _itemsByFolder;
            }
            protected set
            {
                _itemsByFolder = value;
                OnPropertyChanged("ItemsByFolder");
            }
        }

        private SyncedCollection<DataSourceViewModel> _dataSources;
        public SyncedCollection<DataSourceViewModel> DataSources
        {
            get
            {
                return _dataSources;
            }
            private set
            {
                _dataSources = value;
                OnPropertyChanged("DataSources");
            }
        }

        private SyncedCollection<ExportProfileViewModel> _exportProfiles;

        public SyncedCollection<ExportProfileViewModel> ExportProfiles
        {
            get
            {
                return _exportProfiles;
            }
            private set
            {
                _exportProfiles = value;
                OnPropertyChanged("ExportProfiles");
            }
        }

        private SyncedCollection<SetViewModel> _sets;

        public SyncedCollection<SetViewModel> Sets
        {
            get
            {
                return _sets;
            }
            private set
            {
                _sets = value;
                OnPropertyChanged("Sets");
            }
        }

        private SyncedCollection<LayoutViewModel> _layouts;
        public SyncedCollection<LayoutViewModel> Layouts
        {
            get { return _layouts; }
            private set
            {
                _layouts = value;
                OnPropertyChanged("Layouts");
            }
        }

        private MacroStoreViewModel _macroStore;
        public MacroStoreViewModel MacroStore
        {
            get
            {
                return _macroStore;
            }
            private set
            {
                _macroStore = value;
                OnPropertyChanged("MacroStore");
            }
        }

        /// <summary>
        /// Gets the ratio for the number of pixels in the desired unit
        /// </summary>
        public double PixelsPerUnit
        {
            get
            {
                // For Inches or Centimeters this is the stored density itself, in pixels per inch
                // or per centimetre. For example, 300 gives 300 pixels per unit, while Pixels
                // always gives 1.
                return Model.Base == BaseUnits.Pixels ? 1 : Model.PixelDensity;
            }
        }

        /// <summary>
        /// Gets the ratio for the number of pixels in a point
        /// </summary>
        public double PixelsPerPoint
        {
            get
            {
                // A point is 1/72 inch. At 300 pixels per inch, Inches gives 300 / 72 ≈ 4.17.
                // Centimeters stores about 118.11 pixels per centimetre for the same density, and
                // 118.11 × 2.54 / 72 ≈ 4.17, so both units agree.
                switch (Model.Base)
                {
                    case BaseUnits.Pixels: return 1;
                    case BaseUnits.Inches: return Model.PixelDensity / 72;
                    case BaseUnits.Centimeters: return Model.PixelDensity * 2.54 / 72;
                    // Any other BaseUnits value is treated like Pixels.
                    default: return 1;
                }
            }
        }
        /// <summary>
        /// Keeps the physical density constant when the unit moves into or out of centimetres, by
        /// rescaling the stored per-unit density. Switching between Pixels and Inches leaves the
        /// number unchanged.
        /// </summary>
        private void baseUnitChanged(object sender, ValueChangedEventArgs e)
        {
            if (e.OldValue is BaseUnits && e.NewValue is BaseUnits)
            {
                BaseUnits oldunit = (BaseUnits)e.OldValue;
                BaseUnits newUnit = (BaseUnits)e.NewValue;
                if (oldunit == BaseUnits.Centimeters && newUnit != BaseUnits.Centimeters)
                {
                    // Leaving centimetres converts from per-centimetre to per-inch, for example
                    // 118.11 × 2.54 ≈ 300.
                    _model.PixelDensity *= 2.54;
                    // The density is changed on the model directly, so this notification is what
                    // tells listeners that it moved.
                    _model.OnPropertyChanged("PixelDensity");
                }
                else if (oldunit != BaseUnits.Centimeters && newUnit == BaseUnits.Centimeters)
                {
                    // Entering centimetres converts from per-inch to per-centimetre, for example
                    // 300 / 2.54 ≈ 118.11.
                    _model.PixelDensity /= 2.54;
                    _model.OnPropertyChanged("PixelDensity");
                }
            }
            // Both derived ratios are raised even when the event values were not BaseUnits, since
            // either ratio may depend on the new state.
            OnPropertyChanged("PixelsPerPoint");
            OnPropertyChanged("PixelsPerUnit");
        }

        /// <summary>
        /// The derived ratios have no backing field, so bindings only refresh when these
        /// notifications are raised.
        /// </summary>
        private void pixelDensityChanged(object sender, ValueChangedEventArgs e)
        {
            OnPropertyChanged("PixelsPerPoint");
            OnPropertyChanged("PixelsPerUnit");
        }

        private SyncedCollection<ProjectFolderViewModel> _folders;
        public SyncedCollection<ProjectFolderViewModel> Folders
        {
            get
            {
                return _folders;
            }
            set
            {
                _folders = value;
                OnPropertyChanged("Folders");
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
                // Selecting registers this project as the global selected item; deselecting does
                // not clear that global reference.
                m_isSelected = value;
                if (m_isSelected)
                {
                    Globals.Instance.SelectedItem = this;
                }
                OnPropertyChanged("IsSelected");
            }
        }
        public bool HasUntrackedChanges
        {
            get
            {
                return _hasUntrackedChanges;
            }
            set
            {
                _hasUntrackedChanges = value;
                OnPropertyChanged("HasUntrackedChanges");
            }
        }
        /// <summary>
        /// Determines whether items of the specified kind can be added to this project.
        /// </summary>
        /// <param name="kind">The kind of item.</param>
        /// <returns>
        ///   <c>true</c> if items of the specified kind can be added; otherwise, <c>false</c>.
        /// </returns>
        public bool CanPaste(ClipboardType kind)
        {
            // Accepts exactly the four clipboard types that Paste handles and that the ItemsByType
            // groupings carry.
            return 
                (  kind == ClipboardType.CocktailLayout
                || kind == ClipboardType.CocktailSet
                || kind == ClipboardType.CocktailDataSource
                || kind == ClipboardType.CocktailExportProfile);
        }
        /// <summary>
        /// Adds the item to the project and selects it.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Paste(object item)
        {
            // Each branch adds the model to the synced collection, then looks up the view model
            // whose Model is that same instance and selects it. If no wrapper is found, the item
            // is added but nothing is selected; an object of any other type is ignored.
            if (item is Layout)
            {
                Layouts.Add(item as Layout);
                LayoutViewModel model = Layouts.FirstOrDefault(x => x.Model == item as Layout);
                if (model != null)
                {
                    model.IsSelected = true;
                }
            }
            if (item is Set)
            {
                Sets.Add(item as Set);
                SetViewModel model = Sets.FirstOrDefault(x => x.Model == item as Set);
                if (model != null)
                {
                    model.IsSelected = true;
                }
            }
            if (item is DataSource)
            {
                DataSources.Add(item as DataSource);
                DataSourceViewModel model = DataSources.FirstOrDefault(x => x.Model == item as DataSource);
                if (model != null)
                {
                    model.IsSelected = true;
                }
            }
            if (item is ExportProfile)
            {
                ExportProfiles.Add(item as ExportProfile);
                ExportProfileViewModel model = ExportProfiles.FirstOrDefault(x => x.Model == item as ExportProfile);
                if (model != null)
                {
                    model.IsSelected = true;
                }
            }
        }
        /// <summary>
        /// Finds the view model that wraps the specified layout.
        /// </summary>
        /// <returns>
        /// The <see cref="LayoutViewModel"/>.
        /// </returns>
        public LayoutViewModel FindLayout(Layout layout)
        {
            // The lookup compares Model with ==, so a view model is only found for the same model
            // instance. It returns null when no match exists.
            return Layouts.FirstOrDefault(x => x.Model == layout);
        }
        /// <summary>
        /// Finds the view model that wraps the specified set.
        /// </summary>
        /// <returns>
        /// The <see cref="SetViewModel"/>.
        /// </returns>
        public SetViewModel FindSet(Set set)
        {
            return Sets.FirstOrDefault(x => x.Model == set);
        }
        /// <summary>
        /// Uses the same match on the model instance as the other lookups, and also returns null
        /// when no profile matches.
        /// </summary>
        internal ExportProfileViewModel FindExportProfile(ExportProfile profile)
        {
            return ExportProfiles.FirstOrDefault(x => x.Model == profile);
        }
        /// <summary>
        /// Finds the view model that wraps the specified data source.
        /// </summary>
        /// <returns>
        /// The <see cref="DataSourceViewModel"/>.
        /// </returns>
        public DataSourceViewModel FindDataSource(DataSource source)
        {
            return DataSources.FirstOrDefault(x => x.Model == source);
        }
        /// <summary>
        /// Removes the layout.
        /// </summary>
        /// <param name="layoutModel">The layout model.</param>
        public void RemoveLayout(LayoutViewModel layoutModel)
        {
            // Before removing the layout, every data source drops any use of it: its front and
            // back default layouts, and entries in both column-to-layout maps. Each change is
            // logged by name.
            foreach(DataSourceViewModel dsm in DataSources)
            {
                if(dsm.Model.DefaultLayout == layoutModel.Model)
                {
                    dsm.Model.DefaultLayout = null;
                    dsm.Model.OnPropertyChanged(nameof(DataSource.DefaultLayout));
                    Globals.Instance.Log.Info("Removed '" + layoutModel.Model.Name + "' from Default Layout of '" + dsm.Model.Name + "'");
                }
                // The matching entries are copied with ToList first, so the loop below removes
                // from the map without enumerating the query over that same map.
                IEnumerable< ColumnValueToLayoutMap > collection = dsm.Model.DataSourceLayoutMap.ColumnToLayoutMap.Where(x => x.Layout == layoutModel.Model).ToList();
                foreach (var item in collection)
                {
                    dsm.Model.DataSourceLayoutMap.ColumnToLayoutMap.Remove(item);
                    Globals.Instance.Log.Info("Removed '" + layoutModel.Model.Name + "' from Default Layouts of '" + dsm.Model.Name + "'");
                }

                if (dsm.Model.DefaultBackLayout == layoutModel.Model)
                {
                    dsm.Model.DefaultBackLayout = null;
                    dsm.Model.OnPropertyChanged(nameof(DataSource.DefaultBackLayout));
                    Globals.Instance.Log.Info("Removed '" + layoutModel.Model.Name + "' from Default Back Layout of '" + dsm.Model.Name + "'");
                }
                IEnumerable<ColumnValueToLayoutMap> collection1 = dsm.Model.DataSourceBackLayoutMap.ColumnToLayoutMap.Where(x => x.Layout == layoutModel.Model).ToList();
                foreach (var item in collection1)
                {
                    dsm.Model.DataSourceBackLayoutMap.ColumnToLayoutMap.Remove(item);
                    Globals.Instance.Log.Info("Removed '" + layoutModel.Model.Name + "' from Default Back Layouts of '" + dsm.Model.Name + "'");
                }
            }
            // The removal goes through the model, so the synced collection removes the matching
            // view model.
            Layouts.Remove(layoutModel.Model);
            HasUntrackedChanges = true;
        }
        /// <summary>
        /// Removes the set.
        /// </summary>
        /// <param name="setModel">The set model.</param>
        public void RemoveSet(SetViewModel setModel)
        {
            // Unlike the other removals, no references are cleared first, because nothing shown
            // here holds a set as a default.
            Sets.Remove(setModel.Model);
            HasUntrackedChanges = true;
        }
        /// <summary>
        /// Removes the export profile.
        /// </summary>
        /// <param name="profile">The profile.</param>
        public void RemoveExportProfile(ExportProfileViewModel profile)
        {
            // Both data sources and sets can name a default export profile, so both are cleared
            // before the profile is removed, which leaves no reference to a removed profile.
            foreach (DataSourceViewModel dsm in DataSources)
            {
                if (dsm.Model.DefaultExportProfile == profile.Model)
                {
                    dsm.Model.DefaultExportProfile = null;
                    dsm.Model.OnPropertyChanged(nameof(DataSource.DefaultExportProfile));
                    Globals.Instance.Log.Info("Removed '" + profile.Model.Name + "' from Default Export Profile of '" + dsm.Model.Name + "'");
                }
            }
            foreach (SetViewModel sm in Sets)
            {
                if(sm.Model.DefaultExportProfile == profile.Model)
                {
                    sm.Model.DefaultExportProfile = null;
                    sm.Model.OnPropertyChanged(nameof(Set.DefaultExportProfile));
                    Globals.Instance.Log.Info("Removed '" + profile.Model.Name + "' from Default Export Profile of '" + sm.Model.Name + "'");
                }
            }
            ExportProfiles.Remove(profile.Model);
            HasUntrackedChanges = true;
        }
        /// <summary>
        /// Removes the data source.
        /// </summary>
        /// <param name="dataSourceModel">The data source model.</param>
        public void RemoveDataSource(DataSourceViewModel dataSourceModel)
        {
            // Each layout is told to drop its references to the data source before the data source
            // leaves the project.
            foreach(LayoutViewModel lm in Layouts)
            {
                lm.Model.RemoveReference(dataSourceModel.Model);
            }
            DataSources.Remove(dataSourceModel.Model);
            HasUntrackedChanges = true;
        }
        /// <summary>
        /// Saves the project, asking for a file name when none is set or when forced.
        /// </summary>
        /// <param name="forceSaveAs">If set to <c>true</c>, we will force the SaveAs Dialog to show</param>
        /// <returns><c>true</c> if the project was saved; otherwise, <c>false</c>.</returns>
        public override bool Save(bool forceSaveAs = false)
        {

            // should do this first as saves UI objects
            foreach (LayoutViewModel model in Layouts)
            {
                // Layouts, sets and export profiles are saved before the project file is written.
                // The first one that fails stops the save and returns false, so the project file
                // is left untouched in that case.
                if (!model.Save(false)) { return false; }
            }
            foreach (SetViewModel model in Sets)
            {
                if (!model.Save(false)) { return false; }
            }
            foreach (ExportProfileViewModel model in ExportProfiles)
            {
                if (!model.Save(false)) { return false; }
            }

            // A dialog appears only when forced or when no file name has been recorded yet. A
            // later plain Save reuses the chosen path without asking again.
            if (forceSaveAs || String.IsNullOrEmpty(Model.FileName))
            {
                // Configure save file dialog box
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                // Falls back to "cocktail" when the project has no name.
                dlg.FileName = Model.Name ?? "cocktail"; // Default file name
                dlg.DefaultExt = ".cocktail"; // Default file extension
                dlg.Filter = "Cocktail Project (.cocktail)|*.cocktail"; // Filter files by extension
                // The dialog opens in the global root path only when one is set; otherwise it
                // keeps its own default folder.
                if (!string.IsNullOrEmpty(Globals.Instance.RootPath))
                {
                    dlg.InitialDirectory = Globals.Instance.RootPath;
                }
                // Show save file dialog box
                bool? result = dlg.ShowDialog();

                // Process save file dialog box results
                if (result == true)
                {
                    // Save document
                    Model.FileName = dlg.FileName;
                    // The new path is stored on the model and announced before writing, so the
                    // file name is already updated even if the write below throws.
                    Model.OnPropertyChanged("FileName");
                }
                else
                {
                    // Cancelling the dialog writes nothing and leaves every saved state unchanged.
                    return false;
                }
            }
            // FileMode.Create truncates an existing file, so the whole project is rewritten. If
            // the stream or serializer throws, the exception propagates and nothing below marks
            // anything as saved.
            using (var stream = new FileStream(Model.FileName, FileMode.Create))
            {
                // Uses an empty default namespace; Load builds its serializer with the same
                // arguments so that it can read this output back.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Project), string.Empty);
                xmlSerializer.Serialize(stream, Model);
            }
            // Data sources and the macro store have their own undo contexts, which the child saves
            // above do not mark, so they are marked here along with the project's own context.
            foreach(DataSourceViewModel source in DataSources)
            {
                source.UndoContext.SetSaved();
            }
            MacroStore.UndoContext.SetSaved();
            HasUntrackedChanges = false;
            UndoContext.SetSaved();
            return true;
        }

        /// <summary>
        /// Matches the colours of the layouts' elements with the project's colour management settings.
        /// </summary>
        internal void ColorMatchLayoutElements()
        {
            Model.ApplyColorManagement();
        }

        /// <summary>
        /// Like TrySave, but without a SaveAs dialog and without marking anything as saved.
        /// </summary>
        /// <param name="dest_path">The destination path.</param>
        /// <returns><c>true</c> if the project was written; otherwise, <c>false</c>.</returns>
        public bool SaveToPath(string dest_path)
        {

            // should do this first as saves UI objects
            foreach (LayoutViewModel model in Layouts)
            {
                // Saves the children in the same order and with the same early exit as Save. Only
                // the project file step differs: it uses no dialog, leaves FileName unchanged, and
                // marks no undo context or HasUntrackedChanges as saved.
                if (!model.Save(false)) { return false; }
            }
            foreach (SetViewModel model in Sets)
            {
                if (!model.Save(false)) { return false; }
            }
            foreach (ExportProfileViewModel model in ExportProfiles)
            {
                if (!model.Save(false)) { return false; }
            }

            // An existing file at dest_path is overwritten.
            using (var stream = new FileStream(dest_path, FileMode.Create))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Project), string.Empty);
                xmlSerializer.Serialize(stream, Model);
            }
            return true;
        }

        /// <summary>
        /// Reads a ProjectViewModel from a file, with the FileName property already set.
        /// </summary>
        /// <param name="filename">A string containing the full path to the file to open.</param>
        public static ProjectViewModel Load(string filename)
        {
            // Opens the file read-only while still allowing other readers, and deserializes it
            // with the same serializer settings that Save uses.
            Cocktail.Model.Project p = null;
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Project), string.Empty);
                p = (xmlSerializer.Deserialize(stream)) as Project;
            }
            // The path is recorded on the model so that a later Save writes back to the same file
            // without a dialog.
            p.FileName = filename;
            // The returned view model has its unit handlers wired, but InitializeCollections must
            // still be called before its collections can be used.
            return new ProjectViewModel(p);
        }
        /// <summary>
        /// Warns the user if this file has a higher Version number
        /// than supported by this editor, then lets each layout check its version.
        /// </summary>
        internal void CheckVersionAndRefresh()
        {
            // The warning appears only when the file records a version and that version is newer
            // than the editor's. The dialog is modal and owned by the main window, so loading
            // pauses until it is closed.
            if (Model.Version != null && Model.Version.Number > Globals.Instance.EditorVersion)
            {
                Globals.Instance.Log.Warning($"{Model.FileName} has a file format version {Model.Version.Number} newer than this editor supports. Features may not behave as expected. Consider downloading the latest build of the editor from https://www.jalrorio.com/ ");
                VersionMismatchDialog warning = new VersionMismatchDialog()
                {
                    Owner = Application.Current.MainWindow,
                    DataVersion = Model.Version,
                    FileName = Model.FileName
                };
                warning.ShowDialog();
            }
            // Every layout checks its own version whether or not the project warning appeared, so
            // Layouts must already be initialized.
            foreach (LayoutViewModel layout in Layouts)
            {
                layout.CheckVersion();
            }
        }

        /// <summary>
        /// Wraps each DataSource in a view model with its own UndoContext, separate from the
        /// project's, which is why Save marks each one separately. Any other object yields null.
        /// </summary>
        private DataSourceViewModel dataSourceFactory(object x)
        {
            DataSource source = x as DataSource;
            if(source != null)
            {
                // Wrapping marks the project as changed, so data sources added later, for example
                // by Paste, flag unsaved work.
                HasUntrackedChanges = true;
                return new DataSourceViewModel(source, new UndoContext());
            }
            return null;
        }

        /// <summary>
        /// Static, and unlike the other factories it leaves HasUntrackedChanges alone, so adding a
        /// layout alone does not set that flag.
        /// </summary>
        private static LayoutViewModel layoutFactory(object x)
        {
            Layout layout = x as Layout;
            if(layout != null)
            {
                return new LayoutViewModel(layout, new UndoContext());
            }
            return null;
        }

        /// <summary>
        /// Like the data source factory, each Set gets its own UndoContext and flags the project as
        /// changed; any other object yields null.
        /// </summary>
        private SetViewModel setFactory(object x)
        {
            Set set = x as Set;
            if (set != null)
            {
                HasUntrackedChanges = true;
                return new SetViewModel(set, new UndoContext());
            }
            return null;
        }
        /// <summary>
        /// Each ExportProfile gets its own UndoContext and flags the project as changed; any other
        /// object yields null.
        /// </summary>
        private ExportProfileViewModel exportProfileFactory(object x)
        {
            ExportProfile p = x as ExportProfile;
            if (p != null)
            {
                HasUntrackedChanges = true;
                return new ExportProfileViewModel(p, new UndoContext());
            }
            return null;
        }
    }
}
