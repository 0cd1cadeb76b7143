/*
 * Holds a project's settings and its collections of layouts, sets, data sources and export
 * profiles, and reads and writes them as a custom XML document. Loading goes through ReadXml. Root
 * attributes fill the settings, then each child element is handled by name: layouts, export
 * profiles and sets are loaded from the separate files the project refers to, while data sources
 * are deserialized inline and initialized in the background. Additions to the observable
 * collections are marshalled to the WPF UI thread whenever an application is running. Three color
 * settings push their values into the static CmykConversion only while this instance is the main
 * window's project; ApplyColorManagement pushes those three at once. Callers that need the data
 * sources await WhenDataSourcesLoaded after ReadXml has started them.
 */
using Cocktail.Model.Export;
using Cocktail.Utility;
using QRCoder;
using Velmetix.Core;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Cocktail.Model {
    [Identifier("Name", Type = "Project", Default = "Project *")]
    public class Project : ModelBase, IXmlSerializable {
        /// <summary>
        /// Replaced as a whole when the Version element is read. WriteXml does not write this
        /// value; it writes DataVersion.Current instead.
        /// </summary>
        private DataVersion version = new DataVersion();

        // Identification
        private string name = null!;
        /// <summary>
        /// Brace-wrapped GUID text, new for each instance. ReadXml overwrites it with whatever the
        /// UniqueId attribute holds, which is null if that attribute is missing.
        /// </summary>
        private string uniqueId = Guid.NewGuid().ToString("B");
        private string fileName = null!;

        // Settings
        private BaseUnits units;
        /// <summary>
        /// Stays at 300 when a loaded project has no PixelDensity attribute.
        /// </summary>
        private double pixelDensity = 300.0;

        /// <summary>
        /// ReadXml replaces this with a new FilePath built from the attribute text, and WriteXml
        /// writes back only its RelativePath.
        /// </summary>
        private FilePath workingColorProfile = new FilePath();
        private ProjectColorSpace defaultColorSpace;
        /// <summary>
        /// Like the next three fields, this keeps its initial value when the matching attribute is
        /// absent or fails to parse on load.
        /// </summary>
        private Cocktail.Model.Export.CmykRenderingIntent workingRenderingIntent =
                Cocktail.Model.Export.CmykRenderingIntent.RelativeColorimetric;
        /// <summary>
        /// Written as bool.ToString, so the XML holds "True" or "False", and these read back
        /// through bool.TryParse.
        /// </summary>
        private bool workingBlackPointCompensation = true;
        private bool softProof;
        private bool neutralBlacksKOnly = true;

        /// <summary>
        /// Neither ReadXml nor WriteXml reads or writes this collection.
        /// </summary>
        private ObservableCollection<ProjectFolder> folders =
                new ObservableCollection<ProjectFolder>();

        // Main collections
        private ObservableCollection<Layout> layouts =
                new ObservableCollection<Layout>();
        private ObservableCollection<Set> sets =
                new ObservableCollection<Set>();
        /// <summary>
        /// Filled only by StartDataSourceLoad after each source finishes initializing, so right
        /// after ReadXml returns it can still be missing sources that appear in the file.
        /// </summary>
        private ObservableCollection<Cocktail.Model.Data.DataSource> dataSources =
                new ObservableCollection<Cocktail.Model.Data.DataSource>();
        private ObservableCollection<ExportProfile> exportProfiles =
                new ObservableCollection<ExportProfile>();

        /// <summary>
        /// Replaced by the deserialized store when a MacroStore element containing StringMacros is
        /// read.
        /// </summary>
        private MacroStore macroStores = new MacroStore();

        // Settings
        private ObservableCollection<StringWrapper> languages =
                new ObservableCollection<StringWrapper>() {
                    (StringWrapper)"English" };
        /// <summary>
        /// Index into languages. It is only ever assigned a result of FindIndex that was checked to
        /// be &gt;= 0, so it is never negative, but it can point past the end if the list later
        /// shrinks.
        /// </summary>
        private int defaultLanguageIndex;

        // Data source initialization tasks — one per started DataSource. WhenDataSourcesLoaded
        // returns a single Task that completes once every discovery has reported back.
        private readonly List<Task> dataSourceInitTasks = new List<Task>();

        /// <summary>
        /// Every new Project registers itself as Globals' CurrentProject, including one built only
        /// to load a file. A CMYK converter is created only when none exists; an existing converter
        /// is kept.
        /// </summary>
        public Project() {
            Globals.Instance.CurrentProject = this;

            if (CmykConversion.Current == null) {
                CmykConversion.Current = new IccCmykConverter();
            }
        }

        /// <summary>
        /// Pushes the project's color management settings into CmykConversion.
        /// </summary>
        public void ApplyColorManagement() {
            // Repeats the constructor's check in case CmykConversion.Current is null by the time
            // this runs.
            if (CmykConversion.Current == null) {
                CmykConversion.Current = new IccCmykConverter();
            }

            // Unlike the property setters, this writes whether or not this is the main window's
            // project. WorkingRenderingIntent and WorkingBlackPointCompensation are not passed on
            // here.
            CmykConversion.DefaultToCmyk = DefaultColorSpace ==
                    ProjectColorSpace.Cmyk;
            CmykConversion.SoftProof = SoftProof;
            CmykConversion.NeutralBlacksKOnly = NeutralBlacksKOnly;
        }

        // True when this Project is the one currently tied into CmykConversion as the
        // static "current" project. Touching one of the bool-backed color management
        // properties on a non-current Project (e.g. during load of a different project's
        // XML) must NOT clobber the static — otherwise opening another project would
        // silently flip the editor's color management settings.
        private bool IsCurrentProject() =>
                ReferenceEquals(Globals.Instance?.MainWindowVM?.Project?.Model, this);

        public DataVersion Version {
            get => version;
            set => version = value;
        }

        [StringProperty("Name")]
        public string Name {
            get => name;
            set => name = value;
        }

        public string UniqueId {
            get => uniqueId;
            set => uniqueId = value;
        }

        [StringProperty("File Name",
            ReadOnly = true)]
        public string FileName {
            get => fileName;
            set => fileName = value;
        }

        [EnumProperty("Base Units",
            typeof(BaseUnits))]
        public BaseUnits Base {
            get => units;
            set => units = value;
        }

        [RangedFloatProperty("Pixel Density",
            Min = 1,
            Max = float.MaxValue,
            Editor = "PixelDensityTemplate")]
        public double PixelDensity {
            get => pixelDensity;
            set => pixelDensity = value;
        }

        [CmykProfileProperty("Working Color Profile",
            "DefaultColorSpace",
            activeWhenValue: ProjectColorSpace.Cmyk,
            Filter =
            "Color Profiles|*.icc;*.icm|" +
            "All Files|*.*",
            OpenMode = true,
            DefaultDirectory = "ColorProfiles")]
        [Dependant("DefaultColorSpace", ProjectColorSpace.Cmyk, 
                DependantAttribute.DependantType.Default)]
        public FilePath WorkingColorProfile {
            get => workingColorProfile;
            set => workingColorProfile = value;
        }

        [EnumProperty("Default Color Space",
                typeof(ProjectColorSpace))]
        public ProjectColorSpace DefaultColorSpace {
            get => defaultColorSpace;
            set {
                defaultColorSpace = value;
                // While another project is in the main window, only the field changes; calling
                // ApplyColorManagement copies the value to CmykConversion later.
                if (IsCurrentProject()) {
                    CmykConversion.DefaultToCmyk = value
                            == ProjectColorSpace.Cmyk;
                }
            }
        }

        [EnumProperty("Working Rendering Intent",
                typeof(Cocktail.Model.Export.CmykRenderingIntent))]
        [Dependant("DefaultColorSpace", ProjectColorSpace.Cmyk,
                DependantAttribute.DependantType.Default)]
        public Cocktail.Model.Export.CmykRenderingIntent WorkingRenderingIntent {
            get => workingRenderingIntent;
            set => workingRenderingIntent = value;
        }

        [PropertyAttribute("Working Black Point Compensation",
            Editor = "BooleanTemplate")]
        [Dependant("DefaultColorSpace", ProjectColorSpace.Cmyk,
                DependantAttribute.DependantType.Default)]
        public bool WorkingBlackPointCompensation {
            get => workingBlackPointCompensation;
            set => workingBlackPointCompensation = value;
        }

        [PropertyAttribute("Soft Proof Colors",
            Editor = "BooleanTemplate")]
        [Dependant("DefaultColorSpace", ProjectColorSpace.Cmyk,
                DependantAttribute.DependantType.Default)]
        public bool SoftProof {
            get => softProof;
            set {
                softProof = value;
                // Same guard as DefaultColorSpace, so reading a second project's SoftProof
                // attribute leaves the static untouched.
                if (IsCurrentProject()) {
                    CmykConversion.SoftProof = value;
                }
            }
        }

        [PropertyAttribute("Neutral Blacks as K-only",
            Editor = "BooleanTemplate")]
        [Dependant("DefaultColorSpace", ProjectColorSpace.Cmyk,
                DependantAttribute.DependantType.Default)]
        public bool NeutralBlacksKOnly {
            get => neutralBlacksKOnly;
            set {
                neutralBlacksKOnly = value;
                // Same guard again, for the K-only black setting.
                if (IsCurrentProject()) {
                    CmykConversion.NeutralBlacksKOnly = value;
                }
            }
        }

        // Folders (file system directories) used to store various items in this
        // project
        [PropertyAttribute("Folders")]
        public ObservableCollection<ProjectFolder> Folders {
            get => folders;
            set => folders = value;
        }

        // Main collections.
        [PropertyAttribute("Layouts")]
        public ObservableCollection<Layout> Layouts {
            get => layouts;
            set => layouts = value;
        }

        [PropertyAttribute("Sets")]
        public ObservableCollection<Set> Sets {
            get => sets;
            set => sets = value;
        }

        [PropertyAttribute("Data Sources")]
        public ObservableCollection<Cocktail.Model.Data.DataSource> DataSources {
            get => dataSources;
            set => dataSources = value;
        }

        [PropertyAttribute("Export Profiles")]
        public ObservableCollection<ExportProfile> ExportProfiles {
            get => exportProfiles;
            set => exportProfiles = value;
        }

        [PropertyAttribute("MacroStore")]
        public MacroStore MacroStore {
            get => macroStores;
            set => macroStores = value;
        }

        [PropertyAttribute("Languages",
            Editor = "StringCollectionTemplate")]
        public ObservableCollection<StringWrapper> Languages {
            get => languages;
            set => languages = value;
        }

        [PropertyAttribute("Default Language",
            Editor = "LanguageSelectionTemplate")]
        public StringWrapper? DefaultLanguage {
            // Clamp to the real index range so an out-of-range index can't drive
            // Languages[defaultLanguageIndex] into an ArgumentOutOfRangeException.
            // Null tells the caller there's no usable default.
            get => languages.Count > defaultLanguageIndex
                ? languages[defaultLanguageIndex]
                : null;
            // Example: with Languages [English, German], setting "German" stores index 1 and the
            // getter then returns German. If Languages is later cleared down to [English], Count 1
            // > 1 is false and the getter returns null.
            set {
                // A null value changes nothing; the warning reports the default that stays in
                // place.
                if (value == null) {
                    Globals.Instance.Log.Warning("Cocktail attempted to set " +
                            "default language to a null value. "+
                            $"Setting to {DefaultLanguage?.Text ?? "null"} instead.");
                    return;
                }

                // Compares by Text, so a new StringWrapper with a matching name is accepted. When
                // names repeat, the first match wins. Setting "French" against [English, German]
                // gives -1, which logs a warning and keeps the old index.
                int index = languages.ToList().FindIndex(l =>
                        l.Text == value.Text);
                if (index >= 0) {
                    defaultLanguageIndex = index;
                } else {
                    Globals.Instance.Log.Warning($"Cocktail attempted to set " +
                            $"default language to {value.Text} but this language " +
                            "is not in the Languages list. Setting to " +
                            $"{DefaultLanguage?.Text ?? "null"} instead.");
                }
            }
        }

        // Used by XmlSerializer
        public XmlSchema GetSchema() {
            // No schema is offered; the format is defined entirely by ReadXml and WriteXml.
            return null!;
        }

        /// <summary>
        /// Deserializes one layout file and adds it to Layouts. A second file with the same
        /// UniqueId as a loaded layout gets a new GUID, while reloading the same file is refused.
        /// </summary>
        public void LoadLayoutFile(string fileName) {
            using Stream stream = ResilientFile.OpenRead(fileName);
            XmlSerializer serializer = new XmlSerializer(typeof(Cocktail.Model.Layout),
                    string.Empty);
            Layout? layout = serializer.Deserialize(stream) as Layout;
            // Compares against layouts already in the collection; on an empty collection there is
            // no match and the layout is simply added.
            Layout? existingLayout = Layouts.FirstOrDefault(m =>
                    m.UniqueId.Equals(layout!.UniqueId));
            if (existingLayout != null) {
                // A different path means a distinct file that shares the same id, so the new
                // layout gets a fresh brace GUID and both stay loaded. The same full path means
                // the file is already loaded, so the duplicate is logged and dropped.
                if (existingLayout.FileName.FullPath != ((FilePath)fileName).FullPath) {
                    layout!.UniqueId = Guid.NewGuid().ToString("B");
                } else {
                    Globals.Instance.Log.Error(
                            $"Layout {layout!.Name} in {fileName}" +
                            $" already loaded. Ignoring duplicate.");
                    return;
                }
            }

            // Records the source path so that WriteXml can write it as this layout's FileName
            // reference.
            layout!.FileName.RelativePath = fileName;
            // Dispatcher.Invoke is synchronous, so the layout is in Layouts when this method
            // returns.
            InvokeOnDispatcher(() =>
            {
                Layouts.Add(layout);
            });
        }

        /// <summary>
        /// Mirrors LoadLayoutFile for export profiles: same UniqueId check, same re-id or skip
        /// rule, same synchronous add.
        /// </summary>
        public void LoadExportProfile(string fileName) {
            using Stream stream = ResilientFile.OpenRead(fileName);
            XmlSerializer serializer = new XmlSerializer(
                    typeof(Cocktail.Model.Export.ExportProfile),
                    string.Empty);
            ExportProfile? exportProfile =
                    serializer.Deserialize(stream) as ExportProfile;
            ExportProfile? existingExportProfile =
                    ExportProfiles.FirstOrDefault(m =>
                    m.UniqueId.Equals(exportProfile!.UniqueId));
            if (existingExportProfile != null) {
                // A different full path gets a new id and is kept; the same path is logged and
                // skipped.
                if (existingExportProfile.FileName.FullPath != ((FilePath)fileName).FullPath) {
                    exportProfile!.UniqueId = Guid.NewGuid().ToString("B");
                } else {
                    Globals.Instance.Log.Error(
                            $"Export profile {exportProfile!.Name} in " +
                            $"{fileName} already loaded. Ignoring duplicate.");
                    return;
                }
            }

            exportProfile!.FileName.RelativePath = fileName;
            InvokeOnDispatcher(() =>
            {
                ExportProfiles.Add(exportProfile);
            });
        }

        /// <summary>
        /// No UniqueId comparison happens for sets; every call adds the deserialized set.
        /// </summary>
        public void LoadSetFile(string fileName) {
            Set? set;
            using (Stream stream = ResilientFile.OpenRead(fileName)) {
                XmlSerializer serializer = new XmlSerializer(
                        typeof(Cocktail.Model.Set), string.Empty);
                set = serializer.Deserialize(stream) as Set;
                set!.FileName.RelativePath = fileName;
                // The add happens inside the using block, and Invoke waits for it, so the set is
                // in Sets before the stream is closed.
                InvokeOnDispatcher(() =>
                {
                    Sets.Add(set);
                });
            }
        }

        // Kicks off asynchronous data discovery for a single DataSource and registers a fresh
        // CompletionSource so anyone awaiting WhenDataSourcesLoaded sees a per-DataSource
        // completion signal. The DataSource is added to the DataSources collection on the
        // UI thread once its initialization has finished; initialization errors are logged.
        private void StartDataSourceLoad(Cocktail.Model.Data.DataSource dataSource) {
            // The completion is registered before Initialize starts, so a WhenDataSourcesLoaded
            // call made right after ReadXml already includes this source.
            // RunContinuationsAsynchronously keeps awaiting code from running inline inside
            // TrySetResult on this pool thread.
            var completion = new TaskCompletionSource(
                    TaskCreationOptions.RunContinuationsAsynchronously);
            // The list is also read by WhenDataSourcesLoaded, possibly from another thread, so
            // both sides lock on it.
            lock (dataSourceInitTasks) {
                dataSourceInitTasks.Add(completion.Task);
            }

            // A plain ContinueWith runs after Initialize finishes, whether it succeeded or
            // faulted. TaskScheduler.Default puts the continuation on the thread pool, not the UI
            // thread.
            dataSource.Initialize().ContinueWith(previous =>
            {
                // A failed initialization is only logged; the source is still added below.
                if (previous.IsFaulted) {
                    Velmetix.Core.Log.Current?.Error(
                            $"Failed to initialize data source '{dataSource.Name}'.",
                            previous.Exception?.GetBaseException());
                }

                // The finally sets the completion even if the dispatch itself throws, so awaiting
                // callers are released for this source.
                try {
                    InvokeOnDispatcher(() =>
                    {
                        try {
                            // OnLoadedFromProject runs before the Add, so collection observers see
                            // the source only after that call. If either call throws, the error is
                            // logged and the source may not be in DataSources.
                            dataSource.OnLoadedFromProject();
                            DataSources.Add(dataSource);
                        } catch (Exception ex) {
                            Velmetix.Core.Log.Current?.Error(
                                    $"Failed to add '{dataSource.Name}' to project.",
                                    ex);
                        }
                    });
                } finally {
                    completion.TrySetResult();
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Resolves once every DataSource that was started during project load has
        /// finished initializing. Returns immediately if no data sources were declared.
        /// </summary>
        public Task WhenDataSourcesLoaded() {
            // Task.WhenAll takes a snapshot of the list, so sources started after this call are
            // not awaited. The lock keeps that snapshot from racing an Add. With no sources
            // started, the task is already complete.
            lock (dataSourceInitTasks) {
                return Task.WhenAll(dataSourceInitTasks);
            }
        }

        // Marshals an action to the WPF UI thread if there's an Application.Current, otherwise
        // runs inline. Used for DataSources.Add (ObservableCollection, so UI thread required).
        private static void InvokeOnDispatcher(Action action) {
            // Outside a running WPF application the action runs inline on the caller's thread.
            // Otherwise Dispatcher.Invoke blocks the caller until the UI thread has run it.
            Application? app = Application.Current;
            if (app == null) {
                action();
            } else {
                app.Dispatcher.Invoke(action);
            }
        }

        // Loads the project together with its referenced layouts, profiles and sets.
        public void ReadXml(XmlReader reader) {
            // Only this entry point runs PostDeserialize. Callers of the internal overload must
            // call it themselves once loading is done.
            ReadXml(reader, loadAuxFiles: true);
            PostDeserialize();
        }

        // Counts the elements that ReadXml reports progress for, so a progress report
        // can be scaled to [1, totalSteps].
        internal int CountProjectElements(XmlReader reader) {
            // The rule matches ReadXml's reports: one each for Version, DefaultLanguage and
            // MacroStore, plus one per Language, Profile, Layout, DataSource and Set. For example,
            // two languages and three layouts with nothing else listed give 3 + 2 + 3 = 8. The
            // reader is read to the end, so loading needs a new reader.
            int count = 0;
            reader.MoveToContent();
            while (reader.Read()) {
                if (reader.NodeType != XmlNodeType.Element) continue;
                switch (reader.Name) {
                    case "Version":
                    case "DefaultLanguage":
                    case "MacroStore":
                        count++;
                        break;
                    case "Languages":
                        // When ReadToNextSibling returns false the reader is on the group's end
                        // tag, and the outer Read carries on from there.
                        if (reader.ReadToDescendant("Language")) {
                            do { count++; } while (reader.ReadToNextSibling("Language"));
                        }
                        break;
                    case "Profiles":
                        if (reader.ReadToDescendant("Profile")) {
                            do { count++; } while (reader.ReadToNextSibling("Profile"));
                        }
                        break;
                    case "Layouts":
                        if (reader.ReadToDescendant("Layout")) {
                            do { count++; } while (reader.ReadToNextSibling("Layout"));
                        }
                        break;
                    case "DataSources":
                        // Uses the same element name constant that ReadXml loops over, so the
                        // count and the reports stay equal.
                        if (reader.ReadToDescendant(Cocktail.Model.Data.DataSource.ElementName)) {
                            do { count++; } while (
                                    reader.ReadToNextSibling(Cocktail.Model.Data.DataSource.ElementName));
                        }
                        break;
                    case "Sets":
                        if (reader.ReadToDescendant("Set")) {
                            do { count++; } while (reader.ReadToNextSibling("Set"));
                        }
                        break;
                }
            }
            return count;
        }

        // Synchronous XML load. When loadAuxFiles is false, the referenced layouts,
        // export profiles and sets are not loaded.
        internal void ReadXml(XmlReader r, bool loadAuxFiles,
                IProgress<ProgressData>? progress = null) {
            r.MoveToContent();
            // The root's depth marks where the project element ends; the loop below stops once the
            // reader climbs back to it.
            int depth = r.Depth;
            // Name and UniqueId are taken as-is, null when missing. The attributes below are all
            // optional, and a missing one leaves the field at its initial value.
            Name = r.GetAttribute("Name")!;
            UniqueId = r.GetAttribute("UniqueId")!;

            string root_BaseUnitsStr = r.GetAttribute("BaseUnits");
            if (root_BaseUnitsStr != null) {
                Base = XmlValue.ReadEnum(root_BaseUnitsStr, Base, "BaseUnits");
            }

            string? root_PixelDensityStr = r.GetAttribute("PixelDensity");
            if (root_PixelDensityStr != null) {
                PixelDensity = XmlValue.ReadDouble(root_PixelDensityStr,
                        PixelDensity, nameof(PixelDensity));
            }

            string? root_WorkingColorProfileStr =
                    r.GetAttribute(nameof(WorkingColorProfile));
            if (root_WorkingColorProfileStr != null) {
                WorkingColorProfile = new FilePath {
                    RelativePath = root_WorkingColorProfileStr
                };
            }

            string root_DefaultColorSpaceStr = r.GetAttribute(
                    nameof(DefaultColorSpace));
            if (root_DefaultColorSpaceStr != null) {
                // Enum.TryParse is case-sensitive here, so "Cmyk" parses but "cmyk" does not,
                // leaving the initial color space in place. Numeric text is accepted as well.
                if (Enum.TryParse(
                        root_DefaultColorSpaceStr,
                        out ProjectColorSpace colorSpaceParse)) {
                    // Goes through the property setter, which updates CmykConversion only if this
                    // is already the main window's project.
                    DefaultColorSpace = colorSpaceParse;
                }
            }

            string? root_WorkingRenderingIntentStr = r.GetAttribute(nameof(WorkingRenderingIntent));
            if (root_WorkingRenderingIntentStr != null &&
                    Enum.TryParse(root_WorkingRenderingIntentStr,
                            out Cocktail.Model.Export.CmykRenderingIntent renderingIntent)) {
                WorkingRenderingIntent = renderingIntent;
            }

            string? root_WorkingBlackPointCompensationStr =
                    r.GetAttribute(nameof(WorkingBlackPointCompensation));
            // bool.TryParse ignores case, so the "True" or "False" written by WriteXml reads back,
            // while text such as "1" fails and keeps the initial value.
            if (root_WorkingBlackPointCompensationStr != null &&
                    bool.TryParse(root_WorkingBlackPointCompensationStr,
                            out bool workingBpc)) {
                WorkingBlackPointCompensation = workingBpc;
            }

            string? root_SoftProofStr = r.GetAttribute(nameof(SoftProof));
            if (root_SoftProofStr != null &&
                    bool.TryParse(root_SoftProofStr, out bool softProof)) {
                SoftProof = softProof;
            }

            string? root_NeutralBlacksKOnlyStr = r.GetAttribute(nameof(NeutralBlacksKOnly));
            if (root_NeutralBlacksKOnlyStr != null &&
                    bool.TryParse(root_NeutralBlacksKOnlyStr, out bool neutralBlacksKOnly)) {
                NeutralBlacksKOnly = neutralBlacksKOnly;
            }

            // Counts reports in the same order and by the same rule as CountProjectElements, so
            // the first report is 1 and the last equals that method's total.
            int progressSteps = 0;
            // Stops at the root's end tag, where the depth drops back to the root's, or at end of
            // input.
            while (r.Read() && r.Depth > depth) {
                if (r.NodeType == XmlNodeType.Element) {
                    switch (r.Name) {
                        case "Version":
                            // Version is the first child WriteXml writes, so it is normally set
                            // before the default branch needs it for the unknown-element hint.
                            progress?.Report(new ProgressData(++progressSteps,false));
                            {
                                string? fEditionStr = r.GetAttribute(
                                        "Edition");
                                string? fVersionStr = r.GetAttribute(
                                        "Number");
                                Version = new DataVersion() {
                                    Edition =
                                                XmlValue.ReadEnum(fEditionStr,
                                                Version.Edition,
                                                "Edition"),
                                    Number =
                                                XmlValue.ReadVersion(fVersionStr,
                                                Version.Number,
                                                "Version")
                                };
                            }
                            break;
                        case "Languages":
                            // Clearing drops the initial "English" entry so the file's list
                            // replaces it. An empty Languages element leaves the list empty, and
                            // the DefaultLanguage getter then returns null.
                            InvokeOnDispatcher(()=>
                                    Languages.Clear());

                            if (r.ReadToDescendant("Language")) {
                                do {
                                    StringWrapper language = new StringWrapper();
                                    progress?.Report(new ProgressData(++progressSteps,false));
                                    // Each Language contributes only its Name attribute, which is
                                    // null if missing.
                                    language.Text = r.GetAttribute("Name")!;
                                    InvokeOnDispatcher(() =>
                                    {
                                        Languages.Add(language);
                                    });
                                } while (
                                        r.ReadToNextSibling("Language"));
                            }

                            break;
                        case "DefaultLanguage":
                            progress?.Report(new ProgressData(++progressSteps,false));
                            // A subtree reader isolates the element's text. Closing it moves the
                            // outer reader to the element's end, so the main loop resumes at the
                            // next sibling.
                            XmlReader locDefaultLanguageXmlReader =
                                    r.ReadSubtree();
                            locDefaultLanguageXmlReader.Read();
                            // The setter only accepts a name already in Languages. This works
                            // because WriteXml writes Languages first; if DefaultLanguage came
                            // earlier, the setter would log a warning and keep index 0.
                            DefaultLanguage =
                                    (StringWrapper)locDefaultLanguageXmlReader.
                                    ReadElementContentAsString();
                            locDefaultLanguageXmlReader.Close();
                            break;

                        case "Profiles":
                            if (r.ReadToDescendant("Profile")) {
                                do {
                                    progress?.Report(new ProgressData(++progressSteps,false));
                                    string? fileName = r.GetAttribute("FileName");
                                    // With loadAuxFiles false the entry still counts toward
                                    // progress but no file is opened. Each file's exception is
                                    // logged on its own, so one bad profile does not stop the rest
                                    // of the project loading.
                                    if (loadAuxFiles && !string.IsNullOrEmpty(fileName)) {
                                        try {
                                            LoadExportProfile(fileName);
                                        } catch (Exception ex) {
                                            Globals.Instance.Log.Error(
                                                    $"Failed to load export profile at "
                                                    + $"'{fileName}'.", ex);
                                        }
                                    }
                                } while (r.ReadToNextSibling("Profile"));
                            }
                            break;
                        case "Layouts":
                            if (r.ReadToDescendant("Layout")) {
                                do {
                                    progress?.Report(new ProgressData(++progressSteps,false));
                                    string? fileName = r.GetAttribute("FileName");
                                    // Same rule as profiles: skipped when auxiliary files are off,
                                    // and failures are logged one by one.
                                    if (loadAuxFiles && !string.IsNullOrEmpty(fileName)) {
                                        try {
                                            LoadLayoutFile(fileName);
                                        } catch (Exception ex) {
                                            Globals.Instance.Log.Error(
                                                    $"Failed to load layout at '{fileName}'.",
                                                    ex);
                                        }
                                    }
                                } while (r.ReadToNextSibling("Layout"));
                            }

                            break;
                        case "DataSources":
                            if (r.ReadToDescendant(
                                    Cocktail.Model.Data.DataSource.ElementName)) {
                                // One-based position of the element in the file, counted for
                                // failed elements too, so the number in a log message matches the
                                // XML.
                                int dsIndex = 0;
                                do {
                                    progress?.Report(new ProgressData(++progressSteps,false));
                                    dsIndex++;

                                    // ReadOuterXml moves the reader past the element, so the
                                    // next sibling is checked directly after MoveToContent.
                                    string dataSourceXml = r.ReadOuterXml();
                                    // ReadOuterXml can leave the reader on whitespace.
                                    // MoveToContent skips to the next element or end tag, which
                                    // the loop condition then tests.
                                    r.MoveToContent();

                                    Cocktail.Model.Data.DataSource? dataSource;
                                    // Deserializing from a copy on its own reader means a
                                    // malformed element cannot shift the outer reader, which has
                                    // already moved past it.
                                    try {
                                        using StringReader textReader = new StringReader(dataSourceXml);
                                        using XmlReader xmlReader = XmlReader.Create(textReader);
                                        XmlSerializer serializer = new XmlSerializer(
                                                typeof(Cocktail.Model.Data.DataSource));
                                        dataSource = serializer.Deserialize(xmlReader)
                                                as Cocktail.Model.Data.DataSource;
                                    } catch (Exception ex) {
                                        Velmetix.Core.Log.Current?.Error(
                                                "Failed to deserialize DataSource element "
                                                + dsIndex + ".", ex);
                                        // In a do-while, continue jumps to the loop condition, so
                                        // the next DataSource sibling is still processed.
                                        continue;
                                    }

                                    // A null result is logged and skipped in the same way as a
                                    // failed deserialize.
                                    if (dataSource == null) {
                                        Velmetix.Core.Log.Current?.Error(
                                                "DataSource element " + dsIndex
                                                + " deserialized to null (unknown type name "
                                                + "in saved XML?). Skipping.");
                                        continue;
                                    }

                                    // Discovery is async; StartDataSourceLoad adds the data
                                    // source to DataSources once it has been initialized.
                                    StartDataSourceLoad(dataSource);
                                } while (r.NodeType == XmlNodeType.Element &&
                                        r.Name == Cocktail.Model.Data.DataSource.ElementName);
                            }

                            break;
                        case "MacroStore":
                            // Only a StringMacros element inside MacroStore is deserialized. If
                            // none is found, the current store is kept, and progress is still
                            // reported, matching the single count this element gets.
                            if (r.ReadToDescendant("StringMacros")) {
                                XmlReader locStringMacros = r.ReadSubtree();
                                XmlSerializer serializer = new XmlSerializer(
                                        typeof(Cocktail.Model.MacroStore));
                                MacroStore =
                                        serializer.Deserialize(
                                        locStringMacros) as MacroStore;
                            }

                            progress?.Report(new ProgressData(++progressSteps,false));
                            break;
                        case "Sets":
                            if (r.ReadToDescendant("Set")) {
                                do {
                                    progress?.Report(new ProgressData(++progressSteps,false));
                                    string? fileName = r.GetAttribute("FileName");
                                    if (loadAuxFiles && !string.IsNullOrEmpty(fileName)) {
                                        try {
                                            LoadSetFile(fileName);
                                        } catch (Exception ex) {
                                            Globals.Instance.Log.Error(
                                                    $"Failed to load set at '{fileName}'.",
                                                    ex);
                                        }
                                    }
                                } while (r.ReadToNextSibling("Set"));
                            }

                            break;
                        default:
                            // The hint is built from the Version read so far. The loop then goes
                            // on from the next node, which may be a child of the unknown element.
                            Globals.Instance.Log.Warning(
                                    $"Cocktail attempted to load a project, "
                                    + $"but found unknown element {r.Name}. " +
                                    DataVersion.UnknownElementHint(Version));
                            break;
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer) {
            // All attributes must be written before the first child element, so the settings come
            // first. Enums are written by name, which ReadXml's parsing accepts.
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("UniqueId", UniqueId);
            writer.WriteAttributeString("BaseUnits", Base.ToString());

            writer.WriteAttributeString("PixelDensity",
                    XmlValue.Write(PixelDensity));
            writer.WriteAttributeString("WorkingColorProfile",
                    WorkingColorProfile.RelativePath);
            writer.WriteAttributeString("DefaultColorSpace",
                    DefaultColorSpace.ToString());
            writer.WriteAttributeString("WorkingRenderingIntent",
                    WorkingRenderingIntent.ToString());
            writer.WriteAttributeString("WorkingBlackPointCompensation",
                    WorkingBlackPointCompensation.ToString());
            writer.WriteAttributeString("SoftProof",
                    SoftProof.ToString());
            writer.WriteAttributeString("NeutralBlacksKOnly",
                    NeutralBlacksKOnly.ToString());

            // Stamps the running DataVersion.Current rather than the loaded Version, so saving
            // again records the current version.
            DataVersion version = DataVersion.Current;
            writer.WriteStartElement("Version");
            writer.WriteAttributeString("Edition",
                    version.Edition.ToString());
            writer.WriteAttributeString("Number",
                    version.Number.ToString());
            writer.WriteEndElement();
            {
                writer.WriteStartElement("Languages");
                foreach (StringWrapper language in Languages) {
                    writer.WriteStartElement("Language");
                    writer.WriteAttributeString("Name", language.Text);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                // Written after Languages so that, on reload, the DefaultLanguage setter can find
                // this name in the list it matches against.
                writer.WriteStartElement("DefaultLanguage");
                writer.WriteString((string)DefaultLanguage);
                writer.WriteEndElement();
            }

            {
                writer.WriteStartElement("Profiles");
                foreach (ExportProfile profile in ExportProfiles) {
                    writer.WriteStartElement("Profile");
                    // Only the file reference is written. The profile's own contents are not
                    // written here, and reloading calls LoadExportProfile with this path.
                    writer.WriteAttributeString("FileName",
                            profile.FileName.RelativePath);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
            {
                writer.WriteStartElement("Layouts");
                foreach (Layout layout in Layouts) {
                    writer.WriteStartElement("Layout");
                    // Same reference-only form as profiles; ReadXml passes this path to
                    // LoadLayoutFile.
                    writer.WriteAttributeString("FileName", 
                            layout.FileName.RelativePath);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            {
                writer.WriteStartElement("DataSources");
                foreach (Cocktail.Model.Data.DataSource dataSource in DataSources) {
                    // Data sources are written in full inside the project file. ReadXml copies
                    // each one back out with ReadOuterXml, matching on DataSource.ElementName.
                    XmlSerializer serializer = new XmlSerializer(
                            typeof(Cocktail.Model.Data.DataSource));
                    serializer.Serialize(writer, dataSource);
                }

                writer.WriteEndElement();
            }

            {
                // The serializer's output sits inside a MacroStore wrapper, and on load ReadXml
                // searches inside that wrapper for a StringMacros descendant.
                writer.WriteStartElement("MacroStore");
                XmlSerializer serializer = new XmlSerializer(
                            typeof(Cocktail.Model.MacroStore));
                serializer.Serialize(writer, this.MacroStore);
                writer.WriteEndElement();
            }

            {
                writer.WriteStartElement("Sets");
                foreach (Set set in Sets) {
                    writer.WriteStartElement("Set");
                    // Sets are saved as file references as well, and each is reloaded through
                    // LoadSetFile.
                    writer.WriteAttributeString("FileName",
                            set.FileName.RelativePath);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        public void PostDeserialize() {
            // Only layouts get this pass. They are already in Layouts, because LoadLayoutFile adds
            // them synchronously during ReadXml.
            foreach (Layout layout in Layouts) {
                layout.PostDeserialize();
            }
        }
    }
}
