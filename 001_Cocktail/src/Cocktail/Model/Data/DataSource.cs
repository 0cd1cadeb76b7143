using Cocktail.Utility;
using Cocktail.LayoutGeneration;
using Cocktail.Model.Export;
using Velmetix.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace Cocktail.Model.Data;

/// <summary>
/// XmlInclude lets XmlSerializer read and write the three listed subclasses through
/// DataSource-typed members of the project file.
/// </summary>
[Serializable]
[XmlInclude(typeof(GoogleSheetsDataSource))]
[XmlInclude(typeof(ExcelDataSource))]
[XmlInclude(typeof(CsvDataSource))]
public abstract class DataSource : ModelBase
{
    // XML element of a data source inside the project file
    public const string ElementName = "DataSource";

    // The columns a data source adds itself: the variant of each row and the data source's name
    public const string idColumn = StandardColumns.Variants;
    public const string nameColumn = StandardColumns.Name;

    // Joins an item's ID and its variant into the row key
    protected const string InnerRowDelimiter = "|";

    private int m_numRows = 0;
    private string m_defaultLayoutId;
    private Layout m_defaultLayout = null;
    private Layout m_defaultBackLayout = null;
    private string m_defaultBackLayoutId;
    private string m_name;
    private string m_cleanName;
    private string m_nameColumn;
    private string m_cleanNameColumn;
    private ExportProfile m_defaultExportProfile = null;
    private string m_defaultExportProfileId;

    abstract public void Update();

    [Velmetix.Core.Property("Front Layout Map", Editor = "DataSourceLayoutMapTemplate", ExtendedEditor = "DataSourceLayoutMapExtendedTemplate")]
    public DataSourceLayoutMap DataSourceLayoutMap { get; set; } = new();

    [Velmetix.Core.Property("Back Layout Map", Editor = "DataSourceLayoutMapTemplate", ExtendedEditor = "DataSourceLayoutMapExtendedTemplate")]
    public DataSourceLayoutMap DataSourceBackLayoutMap { get; set; } = new();

    [Velmetix.Core.Property("Localization Map", Editor = "LanguageSheetMapTemplate", ExtendedEditor = "LanguageSheetMapExtendedTemplate", Priority = 1)]
    public ObservableCollection<LanguageSheetMap> LocalizationSheets { get; set; } = new();

    [XmlIgnore]
    public ObservableCollection<string> AllIds { get; set; } = new();

    // Locales we've already warned about as never loaded — so a layer that's
    // sparse for several locales gets one diagnostic per locale, not one per
    // Database layer instance or one per generation pass.
    private readonly System.Collections.Generic.HashSet<string> m_reportedEmptyLocales = new(System.StringComparer.OrdinalIgnoreCase);

    private ObservableCollection<string> m_sheetNames = new ObservableCollection<string>();

	[XmlIgnore]
    public ObservableCollection<string> SheetNames
    {
        get { return m_sheetNames; }
        set
        {
            m_sheetNames = value;
            OnPropertyChanged("SheetNames");
        }
    }

    [XmlIgnore]
    public virtual bool SupportsFileLocalization => false;

    private ObservableDictionary<string, DataSourceColumn> m_columns = new ObservableDictionary<string, DataSourceColumn>();
	[XmlIgnore]
    public ObservableDictionary<string, DataSourceColumn> Columns
    {
        get { return m_columns; }
        protected set
        {
            m_columns = value;
            OnPropertyChanged("Columns");
        }
    }
    
    [XmlIgnore]
    public int NumRows
    {
        get { return m_numRows; }
        set
        {
            m_numRows = value;
            OnPropertyChanged("NumRows");
        }
    }

    // Localized data per locale. Outer key = language code (e.g. "en", "fr"),
    // middle key = unique item id, inner = column header → cell value. Each
    // Update() loads every mapped language so the same item can be asked in any.
    protected Dictionary<string, Dictionary<string, Dictionary<string, object>>> m_cachedRows = new(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// UniqueId gets a fresh GUID on every construction. A value read from the project file
    /// replaces it through the setter.
    /// </summary>
    public DataSource() : base()
    {
        UniqueId = System.Guid.NewGuid().ToString();
        // These handlers attach to the map instances created by the property initializers.
        // Assigning a new DataSourceLayoutMap or DataSourceBackLayoutMap leaves them on the old
        // instances until SyncColumnValueMapReferences subscribes the current ones.
        DataSourceBackLayoutMap.PropertyChanged += OnBackLayoutMapChanged;
        DataSourceLayoutMap.ColumnToLayoutMap.CollectionChanged += OnColumnToLayoutMapCollectionChanged;
        DataSourceBackLayoutMap.ColumnToLayoutMap.CollectionChanged += OnColumnToLayoutMapCollectionChanged;
    }

    public string UniqueId { get; set; }

    [StringProperty("Name")]
    public string Name
    {
        get { return m_name; }
        set
        {
            m_name = value;
            m_cleanName = FileUtility.CleanFileName(m_name);
            // Keeps the name column's only unique value equal to Name, so anything keyed on that
            // column sees the current name.
            var nameCol = Columns[nameColumn];
            if (nameCol != null)
            {
                nameCol.UniqueValues.Clear();
                nameCol.UniqueValues.Add(m_name);
            }
        }
    }
    public string CleanName => m_cleanName;

    [Velmetix.Core.Property("")]
    public string ProjectPath { get; set; }

    [DataSourceNonNullableProperty("ID Column", AllowVariant = false, AllowDataSource = false)]
    public string IdColumn { get; set; } = null;

    [DataSourceColumnProperty("Name Column", AllowVariant = false, AllowDataSource = false)]
    public string NameColumn
    {
        get { return m_nameColumn; }
        set
        {
            m_nameColumn = value;
            m_cleanNameColumn = FileUtility.CleanFileName(m_nameColumn);
        }
    }
    public string CleanNameColumn => m_cleanNameColumn;

    [DataSourceColumnProperty("Variants Column", AllowVariant = false, AllowDataSource = false)]
    public string VariantsColumn { get; set; } = null;

    [XmlIgnore]
    [Velmetix.Core.Property("Default Front Layout", Editor = "LayoutSelectionTemplate", AllowRecursion = false)]
    public Layout DefaultLayout
    {
        get => m_defaultLayout;
        set
        {
            // Release the old layout's reference before switching, so a layout only counts this
            // source while it is the current default. A null layout stores string.Empty as the id,
            // not null.
            if (m_defaultLayout != null)
                m_defaultLayout.RemoveReference(this);
            m_defaultLayout = value;
            if (m_defaultLayout != null)
            {
                m_defaultLayout.AddReference(this);
                m_defaultLayoutId = value.UniqueId;
            }
            else
            {
                m_defaultLayoutId = string.Empty;
            }
            OnPropertyChanged("DefaultLayout");
        }
    }

    /// <summary>
    /// The id is resolved against the current project's Layouts only at the moment it is set, so
    /// layouts must already be loaded. An id with no match is kept while DefaultLayout stays null.
    /// A non-empty id needs Globals.Instance.CurrentProject to be set.
    /// </summary>
    public string DefaultLayoutId
    {
        get { return m_defaultLayoutId; }
        set
        {
            if (m_defaultLayout != null)
                m_defaultLayout.RemoveReference(this);
            m_defaultLayoutId = value;
            if (string.IsNullOrEmpty(m_defaultLayoutId))
            {
                m_defaultLayout = null;
            }
            else
            {
                m_defaultLayout = Globals.Instance.CurrentProject.Layouts.FirstOrDefault(a => a.UniqueId == m_defaultLayoutId);
                if (m_defaultLayout != null)
                    m_defaultLayout.AddReference(this);
            }
            OnPropertyChanged("DefaultLayout");
            OnPropertyChanged("DefaultLayoutId");
        }
    }

    // True when every value in the source column referenced by the layout map has a
    // {ColumnValueToLayoutMap} entry pointing to a non-null layout. A missing column, or an
    // unmapped value, counts as unresolvable — those rows have no layout to fall back on.
    public bool IsFrontLayoutResolvable()
    {
        // A default layout covers every row, so per-value mapping is not checked. A source column
        // with no unique values skips the loop and counts as resolvable.
        if (DefaultLayout != null)
            return true;

        var columnName = DataSourceLayoutMap?.Column;
        if (string.IsNullOrEmpty(columnName))
            return false;

        // Matched on Header, not on the Columns dictionary key.
        var sourceColumn = Columns.Values.FirstOrDefault(a => a.Header == columnName);
        if (sourceColumn == null)
            return false;

        foreach (var value in sourceColumn.UniqueValues)
        {
            var match = DataSourceLayoutMap.ColumnToLayoutMap.Any(a =>
                a.ColumnValue == value && a.Layout != null);
            if (!match)
                return false;
        }

        return true;
    }

    [XmlIgnore]
    [Velmetix.Core.Property("Default Back Layout", Editor = "LayoutSelectionTemplate", AllowRecursion = false)]
    public Layout DefaultBackLayout
    {
        get => m_defaultBackLayout;
        set
        {
            if (m_defaultBackLayout != null)
                m_defaultBackLayout.RemoveReference(this);
            m_defaultBackLayout = value;
            if(m_defaultBackLayout != null)
            {
                m_defaultBackLayout.AddReference(this);
                m_defaultBackLayoutId = value.UniqueId;
            }
            else
            {
                m_defaultBackLayoutId = string.Empty;
            }
            OnPropertyChanged("DefaultBackLayout");
            OnPropertyChanged("HasBackLayout");
        }
    }
    /// <summary>
    /// Same resolution rules as DefaultLayoutId, applied to the back face. HasBackLayout is raised
    /// as well because it depends on this id.
    /// </summary>
    public string DefaultBackLayoutId
    {
        get { return m_defaultBackLayoutId; }
        set
        {
            m_defaultBackLayoutId = value;
            if (string.IsNullOrEmpty(m_defaultBackLayoutId))
            {
				if (m_defaultBackLayout != null)
					m_defaultBackLayout.RemoveReference(this);
				m_defaultBackLayout = null;
            }
            else
            {
				if (m_defaultBackLayout != null)
					m_defaultBackLayout.RemoveReference(this);
				m_defaultBackLayout = Globals.Instance.CurrentProject.Layouts.FirstOrDefault(a => a.UniqueId == m_defaultBackLayoutId);
                if (m_defaultBackLayout != null)
                    m_defaultBackLayout.AddReference(this);
            }
            OnPropertyChanged("DefaultBackLayout");
            OnPropertyChanged("DefaultBackLayoutId");
            OnPropertyChanged("HasBackLayout");
        }
    }

    /// <summary>
    /// True as soon as either a back layout id or a usable back map column is set. It does not
    /// check that every value maps to a layout.
    /// </summary>
    public bool HasBackLayout
    {
        get
        {
            if (string.IsNullOrEmpty(DefaultBackLayoutId))
            {
                if (string.IsNullOrEmpty(DataSourceBackLayoutMap.Column) || DataSourceBackLayoutMap.Column.Equals(ProjectLayerMap.NoLayer))
                {
                    return false;
                }
            }
            return true;
        }
    }

    [DataSourceColumnProperty("Count Column", AllowVariant = false, AllowDataSource = false)]
    public string CountColumn { get; set; }

    void OnBackLayoutMapChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        OnPropertyChanged("HasBackLayout");
    }

    /// <summary>
    /// Unlike the layout properties, export profiles carry no reference counting here, so replacing
    /// one needs no release.
    /// </summary>
    [XmlIgnore]
    [Velmetix.Core.Property("Default Export Profile", Editor = "ExportProfileSelectionTemplate", AllowRecursion = false)]
    public ExportProfile DefaultExportProfile
    {
        get => m_defaultExportProfile;
        set
        {
            m_defaultExportProfile = value;
            if (m_defaultExportProfile != null)
            {
                m_defaultExportProfileId = value.UniqueId;
            }
            else
            {
                m_defaultExportProfileId = string.Empty;
            }
            OnPropertyChanged("DefaultExportProfile");
        }
    }

    public string DefaultExportProfileId
    {
        get { return m_defaultExportProfileId; }
        set
        {
            m_defaultExportProfileId = value;
            if (string.IsNullOrEmpty(m_defaultExportProfileId))
            {
                m_defaultExportProfile = null;
            }
            else
            {
                // An id with no matching profile is kept while DefaultExportProfile stays null.
                m_defaultExportProfile = Globals.Instance.CurrentProject.ExportProfiles.FirstOrDefault(a =>
                a.UniqueId == m_defaultExportProfileId);
            }
            OnPropertyChanged("DefaultExportProfile");
            OnPropertyChanged("DefaultExportProfileId");
        }
    }

    internal bool HasVariants() =>
        !string.IsNullOrEmpty(VariantsColumn) && !VariantsColumn.Equals(ProjectLayerMap.NoLayer);

    /// <summary>
    /// A matched entry wins even when its LayoutId is empty, so an explicitly unmapped value gets
    /// no front layout instead of the default. GetCell returns string.Empty for a missing cell,
    /// which matches an entry whose ColumnValue is empty. A non-string cell becomes null through
    /// "as".
    /// </summary>
    internal string GetFrontLayoutAddress(string itemId)
    {
        if (ColumnNameValid(DataSourceLayoutMap.Column))
        {
            var columnValue = GetCell(DataSourceLayoutMap.Column, itemId) as string;
            var colToLayoutMap = DataSourceLayoutMap.ColumnToLayoutMap.FirstOrDefault(a => a.ColumnValue == columnValue);
            if (colToLayoutMap != null)
                return colToLayoutMap.LayoutId;
        }
        return DefaultLayoutId;
    }

    /// <summary>
    /// Same resolution as GetFrontLayoutAddress, applied to the back map and DefaultBackLayoutId.
    /// </summary>
    internal string GetBackLayoutAddress(string itemId)
    {
        if (ColumnNameValid(DataSourceBackLayoutMap.Column))
        {
            var columnValue = GetCell(DataSourceBackLayoutMap.Column, itemId) as string;
            var colToLayoutMap = DataSourceBackLayoutMap.ColumnToLayoutMap.FirstOrDefault(a => a.ColumnValue == columnValue);
            if (colToLayoutMap != null)
                return colToLayoutMap.LayoutId;
        }
        return DefaultBackLayoutId;
    }

	// Reconstructs the rule the addressing model used to choose this card's layout, for
	// reporting — no new decision logic. Mirrors GetFrontLayoutAddress /
	// GetBackLayoutAddress branch-for-branch. 'back' selects the back map and the
	// default-back layout. The resolved layout path isn't known here (and may be a field
	// value rather than a file); the caller appends it.
	internal string GetLayoutAddressDescription(string itemId, bool back)
	{
		var map = back ? DataSourceBackLayoutMap : DataSourceLayoutMap;
		var defaultLayoutId = back ? DefaultBackLayoutId : DefaultLayoutId;
		var faceLabel = back ? "back" : "front";
		var faceLayout = faceLabel + " layout";
		var defaultClause = "default " + faceLabel + " layout";

		if (ColumnNameValid(map?.Column))
		{
			var columnValue = GetCell(map.Column, itemId) as string;
			var valueClause = "data column \"" + map.Column + "\" (value \"" + columnValue + "\")";
			var colToLayoutMap = map.ColumnToLayoutMap.FirstOrDefault(a => a.ColumnValue == columnValue);
			if (colToLayoutMap != null)
			{
				// An entry with an empty LayoutId is reported as explicitly unmapped.
				// GetFrontLayoutAddress and GetBackLayoutAddress return that empty id without
				// consulting the default.
				if (!string.IsNullOrEmpty(colToLayoutMap.LayoutId))
					return "mapped " + valueClause + " → ";
				return "no " + faceLayout + " for " + valueClause + " (explicitly unmapped)";
			}
			if (!string.IsNullOrEmpty(defaultLayoutId))
				return "no " + faceLayout + " mapped for " + valueClause + " — using the " + defaultClause + " → ";
			return "no " + faceLayout + " mapped for " + valueClause + " and no " + defaultClause + " is set";
		}

		if (!string.IsNullOrEmpty(defaultLayoutId))
			return "no data-source layer map column — using the " + defaultClause + " → ";
		return "no data-source layer map column and no " + defaultClause + " — no "
			+ faceLayout + " resolved";
	}

    /// <summary>
    /// Wires this data source's back-layout listener and keeps each
    /// ColumnValueToLayoutMap's parent DataSource synced — XML
    /// deserialization constructs the entries with a null parent,
    /// and the same can happen when a row is constructed and
    /// added before parent linkage propagates.
    /// </summary>
    internal void SyncColumnValueMapReferences()
    {
        // Entries read from XML start with no parent, so every existing entry is assigned before
        // subscribing. Entries added later get their parent in
        // OnColumnToLayoutMapCollectionChanged.
        foreach (var entry in DataSourceLayoutMap.ColumnToLayoutMap)
            entry.DataSource = this;
        foreach (var entry in DataSourceBackLayoutMap.ColumnToLayoutMap)
            entry.DataSource = this;
        DataSourceBackLayoutMap.PropertyChanged += OnBackLayoutMapChanged;
        DataSourceLayoutMap.ColumnToLayoutMap.CollectionChanged += OnColumnToLayoutMapCollectionChanged;
        DataSourceBackLayoutMap.ColumnToLayoutMap.CollectionChanged += OnColumnToLayoutMapCollectionChanged;
    }

    // Returns the variant-membership column (comma- or semicolon-separated) of the row for
    // 'id' from the default-language sheet — the rows every item has, whatever sheet it is
    // defined on — or null if the rows aren't loaded yet. Used by DataSourceLayer to decide which
    // variant layers apply to that item.
    protected IEnumerable<string> VariantsFromDefaultSheet(string id, DataSourceColumn idColumn)
    {
        char[] splits = { ',', ';' };
        var language = (string)Globals.Instance.CurrentProject.DefaultLanguage;
        if (string.IsNullOrEmpty(language)
            || !m_cachedRows.TryGetValue(language, out var cache)
            || cache == null)
            return null;
        // The cache is scanned linearly and matched on the ID column's value, not on the row key.
        // The first row whose ID matches supplies the variants.
        foreach (var kv in cache)
        {
            var row = kv.Value;
            if (row == null || !row.TryGetValue(idColumn.Header, out var idObj))
                continue;
            if ((idObj?.ToString()) != id)
                continue;
            // Only call this when HasVariants() is true. With VariantsColumn null,
            // Dictionary.TryGetValue throws ArgumentNullException.
            if (!row.TryGetValue(VariantsColumn, out var variants) || variants == null)
                return null;
            // RemoveEmptyEntries drops empty pieces but does not trim them: "red, blue;;green"
            // gives "red", " blue", "green". A cell holding only separators yields an empty
            // sequence rather than null.
            return variants.ToString().Split(splits, StringSplitOptions.RemoveEmptyEntries);
        }
        return null;
    }

    // Logs the load outcome for this data source. Per-item "not defined" warnings are emitted
    // separately by DataSourceLayer, which actually knows which items each layer is asked about.
    protected void ReportUpdateResult()
    {
        // Cleared on every reported update, so each missing locale can warn once again after a
        // reload.
        m_reportedEmptyLocales.Clear();
        // Zero rows counts as a failed load. The translation check is skipped because there is
        // nothing to compare against.
        LastUpdateSucceeded = NumRows > 0;

        if (NumRows == 0)
        {
            Globals.Instance.Log.Error($"Data source \"{Name}\" can't be loaded");
            return;
        }

        ReportMissingTranslations();
    }

    // Warns about items loaded for the default language that another loaded language lacks.
    private void ReportMissingTranslations()
    {
        var defaultLanguage = (string)Globals.Instance?.CurrentProject?.DefaultLanguage;
        if (string.IsNullOrEmpty(defaultLanguage) || !m_cachedRows.TryGetValue(defaultLanguage, out var default_cache) || default_cache == null)
            return;

        foreach (var kv in m_cachedRows)
        {
            if (kv.Value == null || string.Equals(kv.Key, defaultLanguage, System.StringComparison.OrdinalIgnoreCase))
                continue;
            // At most 20 items are named per language; the rest are summed into one line. Example:
            // 25 missing gives 20 warnings plus "And 5 more items…", and 21 missing gives "And 1
            // more item…".
            int logged = 0;
            int missingTotal = 0;
            // Only IDs in AllIds are checked, so items present only in another language are never
            // reported.
            foreach (var id in AllIds)
            {
                if (kv.Value.ContainsKey(id))
                    continue;
                missingTotal++;
                // Guard against runaway logging on extremely misaligned lang sheets
                if (logged >= 20)
                    continue;
                logged++;
                var nameForId = ResolveNameFor(id, default_cache);
                Globals.Instance.Log.Warning(id + $" ({nameForId}) not defined for {kv.Key}, using {defaultLanguage} instead");
            }
            if (missingTotal > logged)
                Globals.Instance.Log.Warning("And " + (missingTotal - logged).ToString() + " more item" + (missingTotal - logged == 1 ? string.Empty : "s") + " not defined for " + kv.Key + $" in \"{Name}\", using {defaultLanguage} instead");
        }
    }

    // Resolves an item's NameColumn value from the default-language cache, for diagnostics.
    private string ResolveNameFor(string id, Dictionary<string, Dictionary<string, object>> defaultCache)
    {
        // NameColumn is used as the header key of the cached row. A missing row or an empty name
        // gives the placeholder.
        if (!string.IsNullOrEmpty(NameColumn)
            && defaultCache.TryGetValue(id, out var row)
            && row != null
            && row.TryGetValue(NameColumn, out var nameObj))
        {
            var s = nameObj?.ToString();
            if (!string.IsNullOrEmpty(s)) return s;
        }
        return "name unavailable";
    }

    // Reads cached row data for 'header' and 'itemId', looked up per-locale via the
    // appropriate per-language cache. Locale defaults to the project's default
    // language; callers that already iterate per locale (Database layer) pass it
    // explicitly. allowFallback=true falls back to the project's default locale
    // when the requested locale is missing the column/value; false stops there
    // so callers can detect "this locale lacks this item" and re-query a
    // language-appropriate key column.
    public object GetCell(string header, string itemId, string locale = null, bool allowFallback = true)
    {
        // Absent and empty cells both come back as string.Empty; use TryGetCell to tell them
        // apart.
        if (!TryGetCell(header, itemId, out var value, locale, allowFallback))
            return string.Empty;
        return value;
    }

    // Same lookup as GetCell, but distinguishes a genuinely absent value
    // (returns false) from one that's present — e.g. a language sheet that was
    // mapped but produced no rows, so a different-language asset falls back
    // rather than rendering the header as its text.
    public bool TryGetCell(string header, string itemId, out object value, string locale = null, bool allowFallback = true)
    {
        // value stays string.Empty whenever the method returns false.
        value = string.Empty;
        var defaultLocale = (string)Globals.Instance?.CurrentProject?.DefaultLanguage;
        if (locale == null)
            locale = defaultLocale;

        // With no default language, or an empty locale passed in, the first cached locale is used.
        // Dictionary enumeration order is unspecified, so which locale that is isn't fixed. With
        // nothing cached the lookup fails.
        if (string.IsNullOrEmpty(locale))
        {
            locale = m_cachedRows.Keys.FirstOrDefault();
            if (locale == null)
                return false;
        }

        // A cached locale that lacks the item or header falls through to the fallback without a
        // warning. Only a locale missing from the cache altogether is reported.
        if (m_cachedRows.TryGetValue(locale, out var perLocale))
        {
            if (perLocale.TryGetValue(itemId, out var item)
                && item.TryGetValue(header, out var got))
            {
                value = got;
                return true;
            }
        }
        else
        {
            // No cache at all for this locale — the language sheet was mapped
            // but failed to load or is empty. Warn once, then fall back to the
            // default locale below.
            ReportMissingLanguageCache(locale);
        }

        // The locale comparison is ordinal and case-sensitive while m_cachedRows ignores case. So
        // "EN" against a default of "en" skips only a repeat of the lookup that already failed.
        if (allowFallback
            && !string.IsNullOrEmpty(defaultLocale)
            && locale != defaultLocale
            && m_cachedRows.TryGetValue(defaultLocale, out var fallback)
            && fallback.TryGetValue(itemId, out var fbItem)
            && fbItem.TryGetValue(header, out var fbValue))
        {
            value = fbValue;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps layout reference counts paired with map entries. Removed entries release their layout;
    /// added ones take a reference and get this source as parent if they have none. A later change
    /// to an entry's Layout does not pass through here.
    /// </summary>
    private void OnColumnToLayoutMapCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
        {
            foreach (ColumnValueToLayoutMap layout in e.OldItems)
            {
                if (layout.Layout != null)
                    layout.Layout.RemoveReference(this);
            }
        }

        if (e.NewItems != null)
        {
            foreach (ColumnValueToLayoutMap layout in e.NewItems)
            {
                if (layout.DataSource == null)
                    layout.DataSource = this;
                if (layout.Layout != null)
                    layout.Layout.AddReference(this);
            }
        }
    }

    // A language sheet was mapped but loaded zero rows, so Update() never cached
    // it — different-language assets then fall back to the default language
    // (and, at render time, to the header when the source column is the name
    // column). Warn once per locale.
    private void ReportMissingLanguageCache(string locale)
    {
        // HashSet.Add returns false for a locale already reported, compared case-insensitively,
        // until ReportUpdateResult clears the set.
        if (string.IsNullOrEmpty(locale) || !m_reportedEmptyLocales.Add(locale))
            return;
        var cached = string.Join(", ", m_cachedRows.Keys);
        Globals.Instance?.Log?.Warning(
            $"Data source \"{Name}\" has no loaded rows for locale “{locale}”"
            + (string.IsNullOrEmpty(cached) ? string.Empty : " (cached: " + cached + ")")
            + " — check the Localization Map sheet has rows. Falling back to the default language.");
    }

    /// <summary>
    /// ProjectLayerMap.NoLayer is a sentinel meaning no column, so it is treated like an empty
    /// name.
    /// </summary>
    protected static bool ColumnNameValid(string columnName)
    {
        return !string.IsNullOrEmpty(columnName) && !columnName.Equals(ProjectLayerMap.NoLayer);
    }

    // Runs once a data source read from the project file is initialized
    public void OnLoadedFromProject() => SyncColumnValueMapReferences();

    // Runs once a pasted data source is initialized
    public void ReloadData() => SyncColumnValueMapReferences();

    // Required for GoogleSheetsDataSource, give it here for consistency
    public virtual Task<bool> Initialize()
    {
        // The base class has nothing to initialize and reports false.
        return Task.FromResult(false);
    }

	[XmlIgnore]
	public bool LastUpdateSucceeded { get; protected set; }

    /// <summary>
    /// Sheets with no language are skipped, and a language mapped by two sheets appears twice.
    /// </summary>
    public IEnumerable<string> MappedLanguages() =>
        LocalizationSheets.Where(a => !string.IsNullOrEmpty(a.Language)).Select(a => a.Language);

    /// <summary>
    /// An empty map returns false, so this flags only a map that has sheets but none for the
    /// default language. ResolveDefaultSheet logs the empty case.
    /// </summary>
    public bool IsDefaultLanguageUnmapped()
    {
        var defaultLanguage = (string)Globals.Instance?.CurrentProject?.DefaultLanguage;
        if (string.IsNullOrEmpty(defaultLanguage) || LocalizationSheets.Count == 0)
            return false;
        return !LocalizationSheets.Any(a =>
            string.Equals(a.Language, defaultLanguage, System.StringComparison.OrdinalIgnoreCase));
    }

    // Picks the sheet this data source uses as its default-language identity
    // metadata (IDs, name column, variants column): the sheet whose mapped
    // language matches the project's default.
    //
    // Returns null if the mapping is empty or no sheet claims the default
    // language. Logs a clear diagnostic in that case — without one, the
    // pipeline silently skips the data source and assets nested in it
    // disappear, which is hard to trace from a generation perspective.
    protected LanguageSheetMap ResolveDefaultSheet()
    {
        // Matching ignores case, and the first sheet claiming the default language wins.
        // Globals.Instance.CurrentProject must be set because it is dereferenced without a null
        // check.
        var defaultLanguage = (string)Globals.Instance.CurrentProject.DefaultLanguage;
        if (LocalizationSheets.Count == 0)
        {
            Globals.Instance.Log.Error($"Data source \"{Name}\" has no Localization Map configured — its assets can't be generated. Add a sheet in the Localization Map for the default language.");
            return null;
        }
        var picked = LocalizationSheets.FirstOrDefault(a =>
            string.Equals(a.Language, defaultLanguage, System.StringComparison.OrdinalIgnoreCase));
        if (picked == null)
        {
            var mapped = string.Join(", ", MappedLanguages());
            Globals.Instance.Log.Error($"Data source \"{Name}\" has no sheet mapped to the project's default language (\"{defaultLanguage ?? "(unset)"}\")" + (string.IsNullOrEmpty(mapped) ? string.Empty : $" (mapped languages: {mapped})") + ". Its assets can't be generated until one is added.");
        }
        return picked;
    }
}

/// <summary>
/// Neither setter raises PropertyChanged. Replacing ColumnToLayoutMap leaves the owning
/// DataSource's CollectionChanged handler on the old collection.
/// </summary>
public class DataSourceLayoutMap : ModelBase
{
    private string m_column;
    private ObservableCollection<ColumnValueToLayoutMap> m_columnToLayoutMap = new();

    [Velmetix.Core.Property("")]
    public string Column { get => m_column; set => m_column = value; }

    [Velmetix.Core.Property("")]
    public ObservableCollection<ColumnValueToLayoutMap> ColumnToLayoutMap { get => m_columnToLayoutMap; set => m_columnToLayoutMap = value; }
}

/// <summary>
/// UniqueValues is what IsFrontLayoutResolvable checks against the layout map. ToString returns the
/// header for display.
/// </summary>
public class DataSourceColumn : ModelBase
{
    private string m_header;
    private int m_sourceIndex;
    private ObservableCollection<string> m_uniqueValues = new();

    public DataSourceColumn()
    {
    }

    [Velmetix.Core.Property("")]
    public string Header { get => m_header; set => m_header = value; }

    public int SourceIndex { get => m_sourceIndex; set => m_sourceIndex = value; }

    [Velmetix.Core.Property("")]
    public ObservableCollection<string> UniqueValues { get => m_uniqueValues; set => m_uniqueValues = value; }

    public override string ToString()
    {
        return Header;
    }
}
