/*
 * Holds application-wide state in a lazily created singleton: the log, settings, main window view
 * model, clipboard, editor version, current project and the current selection. The private
 * constructor runs a fixed startup sequence. It creates a timestamped log file and makes it the
 * current Velmetix log before loading settings, building the view model and scanning system fonts.
 * The selection properties are chained: setting the tab item selects it, and selecting an item
 * deselects the previous one, switches the undo context and clears the selected point. Converters
 * read the font list, the font table and RootPath from here.
 */
using Cocktail.Model;
using Cocktail.Utility;
using Cocktail.Utility.Licensing;
using Velmetix;
using Velmetix.Core;
using System;
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Globalization;
using System.Globalization;
using System.IO;
using System.IO;
using System.Net.Http;
using System.Net.Http;
using System.Reflection;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Windows.Media;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Xml;
using ConfigViewModel = App.Views.ConfigDocument;
using Cocktail.Model.Data;
using Cocktail.ViewModel;
using Cocktail.Model;
using Cocktail.ViewModel.LayoutEditor;
#nullable enable


namespace Cocktail
{
    public class Globals : Base
    {
        #region Fields (30) 
        
        public const string ApplicationName = "Cocktail";
        // joins a layer's name and a property key into one key
        public const string PropValueSeperator = ".";
        public const string cDefaultProfileName = "ExportProfile";
        /// <summary>
        /// Exposed through FontTable and read by FontStretchColorConverter to find per-family
        /// stretch availability.
        /// </summary>
        private readonly FontTable fontTable = new FontTable();

        private MainWindowViewModel? mainWindowVM;
        private ClipboardManager clipboard;
        private AppServiceBase appService = new AppService();
        private Version editorVersion;
        private static LicenseInfo licenseInfo = new LicenseInfo();
        private Log log;
        private PointViewModel? selectedPoint;
        private string startupFile;
        /// <summary>
        /// Maps each system font family to whether it is usable as a text font. Filled once in the
        /// constructor and exposed as FontsList.
        /// </summary>
        private Dictionary<FontFamily, bool> mFonts;
        private static Globals? instance;
        private ConfigViewModel settings;
        private ViewModelBase? selectedItem;
        private Cocktail.ViewModel.TabItemViewModel? currentTabItem;
        private Project? currentProject;
        // Gets set to false before Globals exits its constructor
        private static bool isConstructing = false;


        #endregion Fields 

        #region Constructors (1) 

        private Globals()
        {
            // While this flag is set, Instance returns the still-null field instead of starting a
            // second construction. Code that reads Globals.Instance during this constructor
            // therefore gets null.
            Globals.isConstructing = true;


            // Creates the Logs folder under AppDataPath if it is missing.
            string logFolder = Globals.AppDataPath + @"\Logs";
            if(!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            // Despite its name, the variable now holds a file path. The invariant culture keeps
            // names such as "20240101_093000.log" free of locale-specific digits or separators.
            logFolder += @"\" + DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            logFolder += ".log";
            this.Log = new Log(logFolder);
            // Set before anything else runs, so the rest of startup, including the font scan
            // below, can write to Log.Current.
            Velmetix.Core.Log.Current = this.Log;

            LoadSettings();
               

            this.MainWindowVM = new MainWindowViewModel();

            this.Clipboard = new ClipboardManager();

            this.EditorVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            mFonts = new Dictionary<FontFamily, bool>();
            // Every system family is added, each exactly once. The flag is true only when a glyph
            // typeface can be read and is not a symbol font. A family that throws is logged as a
            // warning and kept with false.
            foreach (FontFamily f in Fonts.SystemFontFamilies)
            {
                bool add = false;
                try
                {
                    var glyph = new Typeface(f, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal);
                    if (glyph.TryGetGlyphTypeface(out var typeFace))
                    {
                        if (!typeFace.Symbol)
                        {
                            add = true;
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log.Current?.Warning("Font Manager: font family " + f.Source + " was skipped due to an unexpected exception " + ex.GetType().Name + ": " + ex.Message);
                }

                mFonts.Add(f, add);
            }

            Globals.isConstructing = false;
        }

        #endregion Constructors 

        #region Properties (15) 

        public MainWindowViewModel? MainWindowVM
        {
            get { return mainWindowVM; }
            set { mainWindowVM = value; }
        }

        public ClipboardManager Clipboard
        {
            get { return clipboard; }
            private set
            {
                clipboard = value;
            }
        }

        public ConfigViewModel Settings
        {
            get { return settings; }
            private set
            {
                settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        public Version EditorVersion
        {
            get { return editorVersion; }
            private set { editorVersion = value; }
        }

        public Log Log
        {
            get { return log; }
            set { log = value; }
        }

        public ViewModelBase? SelectedItem
        {
            get 
            {
                return selectedItem; 
            }
            set 
            {
                // Clears IsSelected on the old item only when a different item (or null) replaces
                // it, so re-setting the same item leaves it selected.
                if(selectedItem != null && selectedItem != value)
                {
                    selectedItem.IsSelected = false;
                }

                bool itemChanged = selectedItem != value;

                selectedItem = value;

                if(selectedItem != null)
                {
                    // Undo and redo follow the selection. Selecting null leaves the previous undo
                    // context in place.
                    Framework.Instance.UndoManager.CurrentContext = selectedItem.UndoContext;
                } 
                
                // The point selection belongs to the previous item, so it is cleared only on a
                // real change. The change notification is raised either way.
                if (itemChanged)
                {
                    SelectedPoint = null;
                }

                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public PointViewModel? SelectedPoint
        {
            get { return selectedPoint; }
            set
            {
                selectedPoint = value;
                OnPropertyChanged(nameof(SelectedPoint));
            }
        }

        public Cocktail.ViewModel.TabItemViewModel? CurrentTabItem
        {
            get { return currentTabItem; }
            set
            {
                currentTabItem = value;

                // Selecting a tab also makes it the selected item, so the undo context and point
                // selection follow it. Setting null leaves SelectedItem unchanged.
                if (currentTabItem != null && SelectedItem != currentTabItem)
                {
                    SelectedItem = currentTabItem;
                }

                OnPropertyChanged(nameof(CurrentTabItem));
            }
        }

        public string RootPath
        {
            get
            {
                // Uses the directory of the project's "FileName" property. For example,
                // "...\proj\card.ctl" gives "...\proj\". Without a project file, it uses the
                // process's current directory.
                var pathProp = MainWindowVM?.Project?.Properties?["FileName"]?.Value;
                if (pathProp != null && !string.IsNullOrEmpty(pathProp.ToString()))
                {
                    string? path = System.IO.Path.GetDirectoryName(pathProp.ToString());
                    // The trailing backslash lets callers append a relative path directly.
                    path += @"\";
                    return path;
                }
                else
                {
                    string currentDirectory = System.IO.Directory.GetCurrentDirectory() + @"\";
                    return currentDirectory;
                }
            }
        }

        /// <summary>
        /// Creates the folder on first access if it does not exist, so callers can build sub-paths
        /// without checking.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                string appDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Neodynamic";
                if (!Directory.Exists(appDir))
                {
                    Directory.CreateDirectory(appDir);
                }

                return appDir;
            }
        }

        public static LicenseInfo LicenseInfo
        {
            get { return licenseInfo; }
            set { licenseInfo = value; }
        }

        public Project? CurrentProject
        {
            get { return currentProject; }
            set
            {
                currentProject = value;
                OnPropertyChanged(nameof(CurrentProject));
            }
        }

        public string StartupFile
        {
            get { return startupFile; }
            set { startupFile = value; }
        }
        #endregion Properties 

        #region Methods (3) 

        // Public Methods (1) 

        public void LoadSettings()
        {
            string appDir = AppDataPath + @"\Settings";
            // Every call replaces the whole settings object before loading, and the setter raises
            // a change notification for bindings.
            Settings = new ConfigViewModel();
            Settings.LoadConfig(appDir);
        }

        internal AppServiceBase GetAppService()
        {
            return appService;
        }

        /// <summary>
        /// Replaces the default AppService created with the field, for example with another
        /// AppServiceBase implementation.
        /// </summary>
        internal void SetAppService(AppServiceBase service)
        {
            appService = service;
        }

        #endregion Methods 

        #region Singleton Pattern (2) 

        public static Globals Instance
        {
            get
            {
                // Creates the single instance on first access. The isConstructing check stops
                // re-entry from inside the constructor.
                if (Globals.instance == null && !Globals.isConstructing)
                {
                    Globals.instance = new Globals();
                }
                return instance!;
            }
        }

        #endregion Singleton Pattern 

        public Dictionary<FontFamily, bool> FontsList
        {
            get
            {
                return mFonts;
            }
            set
            {
                mFonts = value;
            }
        }
        public FontTable FontTable
        {
            get
            {
                return fontTable;
            }
        }
    } 
}
