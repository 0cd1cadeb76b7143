using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velmetix.Core;
using Cocktail.Utility;

namespace Cocktail.Model.Data
{
	// Data source backed by a CSV file. A `Name` column holds the data source's name as its
	// unique value; every named header column is tracked for its unique values.
	[Serializable, Identifier("Name", Type = "CSV", Default = "CSV *")]
	public class CsvDataSource : DataSource
	{
		public CsvDataSource()
		{ }

		[FilePathProperty("File Name", Filter = "CSV Files|*.csv;*.tsv;*.txt|All Files|*.*", ReadOnly = true)]
		public FilePath FileName { get; set; } = new FilePath();

		[EnumProperty("Delimiter", typeof(CsvDelimiter))]
		public CsvDelimiter Delimiter { get; set; }

		[StringProperty("Custom Delimiter")]
		public string CustomDelimiter { get; set; } = string.Empty;

		public override bool SupportsFileLocalization => true;

		public override async Task<bool> Initialize()
		{
			// The returned value does not reflect the load. LastUpdateSucceeded records that
			// instead.
			Update();
			return true;
		}

		// Loads the CSV file and populates the Columns collection and the cached rows. Conventions:
		//   - `Delimiter` = Comma / Semicolon / Tab / Space / Other (`CustomDelimiter` when Other).
		//   - Problems are logged; a missing or empty file aborts the import.
		public override void Update()
		{
			// Reset first, so an early return or a caught exception leaves it false. Early returns
			// also skip ReportUpdateResult.
			LastUpdateSucceeded = false;
			try
			{
				if (string.IsNullOrEmpty((string)FileName) || !FileName.FileExists)
				{
					Globals.Instance.Log.Error("Failed to update data source: " + Name + ". File does not exist at location: " + (string.IsNullOrEmpty((string)FileName) ? "<blank>" : FileName.FullPath) + ".");
					return;
				}

				// Null when Other has no custom character. Null is passed to CsvReader unchanged.
				char? delimiter = ResolveDelimiter();
				List<string[]> table = CsvReader.Parse((string)FileName, delimiter);
				if (table.Count == 0)
				{
					Globals.Instance.Log.Error("Failed to update data source: " + Name + ". File is empty: " + FileName.FullPath + ".");
					return;
				}

				// Runs before the columns are built, so the default language's sheet points at the
				// current file.
				SyncLocalizationSheets();

				// Change notifications stay off while columns are rebuilt, then one refresh
				// follows, even when the header is rejected.
				Columns.ChangeNotificationEnabled = false;
				bool imported = BuildColumnsFromHeader(table);
				if (imported)
					PopulateSheetRows(table, delimiter);
				Columns.ChangeNotificationEnabled = true;
				Columns.ForceRefresh();
			}
			catch (Exception e)
			{
				Globals.Instance.Log.Error("Failed to read data source: " + Name + " from file " + FileName.FullPath + ". Cocktail has probably been closed or moved since the last project save.", e);
			}

			ReportUpdateResult();
		}

		private char? ResolveDelimiter()
		{
			return Delimiter switch
			{
				CsvDelimiter.Comma => ',',
				CsvDelimiter.Semicolon => ';',
				CsvDelimiter.Tab => '\t',
				CsvDelimiter.Space => ' ',
				CsvDelimiter.Other => !string.IsNullOrEmpty(CustomDelimiter) ? CustomDelimiter[0] : (char?)null,
				_ => null
			};
		}

		// Points the default language's sheet at the CSV file and rebuilds SheetNames from the
		// file and every localization sheet.
		private void SyncLocalizationSheets()
		{
			string managedPath = FileName.RelativePath;
			string defaultLanguage = (string)Globals.Instance.CurrentProject.DefaultLanguage;
			if (!string.IsNullOrEmpty(defaultLanguage))
			{
				LanguageSheetMap mapping = LocalizationSheets.FirstOrDefault(m => m.Language == defaultLanguage);
				if (mapping == null)
					LocalizationSheets.Add(new LanguageSheetMap(defaultLanguage, managedPath));
				else
					mapping.Sheet = managedPath;
			}

			// SheetNames lists the file first, then each other sheet once. Blank paths are left
			// out.
			SheetNames.Clear();
			if (!string.IsNullOrEmpty(managedPath))
				SheetNames.Add(managedPath);
			foreach (LanguageSheetMap extra in LocalizationSheets)
			{
				if (!string.IsNullOrEmpty(extra.Sheet) && !SheetNames.Contains(extra.Sheet))
					SheetNames.Add(extra.Sheet);
			}
		}

		// Resolves a sheet path (stored project-relative) to an absolute file system path for
		// CsvReader. Returns null when no path is set so callers can gate availability.
		private static string ResolveRelativePath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;

			return new FilePath { RelativePath = path }.FullPath;
		}

		// Builds the `Columns` collection from the header row. A new `Name` column gets a single
		// unique value set to the data source's name; every named header column is discovered via
		// `ColumnMap.Create`. Duplicate non-blank headers are reported; the first occurrence wins.
		private bool BuildColumnsFromHeader(List<string[]> table)
		{
			string[] header = table[0];
			var newColumns = new List<DataSourceColumn>();
			var keptColumns = new Dictionary<string, DataSourceColumn>();
			// An existing Name column is kept with its unique values. Only a new one is seeded
			// with the data source name.
			DataSourceColumn preserved = Columns[StandardColumns.Name];
			if (preserved != null)
				keptColumns.Add(preserved.Header, preserved);
			else
			{
				// -1 marks a column with no position in the CSV.
				preserved = new DataSourceColumn { Header = StandardColumns.Name, SourceIndex = -1 };
				newColumns.Add(preserved);
				preserved.UniqueValues.Add(Name);
			}

			var map = ColumnMap.Create(header);
			// A header with no usable names stops here, before any column is changed.
			if (!map.Emit(Name))
				return false;

			foreach (var entry in map.AllEntries())
			{
				if (Columns[entry.Name()] is DataSourceColumn column)
				{
					column.SourceIndex = entry.Index();
					keptColumns[column.Header] = column;
					// Existing column objects are reused, but their index and values are refreshed
					// because columns may have moved.
					column.UniqueValues.Clear();
				}
				else
				{
					column = new DataSourceColumn
					{
						Header = entry.Name(),
						SourceIndex = entry.Index()
					};
					newColumns.Add(column);
				}

				// Populate unique values from the CSV data.
				var seen = new HashSet<string>();
				// Row 0 is the header. Rows too short for this column add nothing. Values are
				// compared case-sensitively, so "a" and "A" are both listed.
				for (int rowIdx = 1; rowIdx < table.Count; rowIdx++)
				{
					string[] row = table[rowIdx];
					if (entry.Index() < row.Length && seen.Add(row[entry.Index()]))
						column.UniqueValues.Add(row[entry.Index()]);
				}
			}

			// Variants is rebuilt from the default sheet's rows in LoadSheetRows.
			if (Columns[StandardColumns.Variants] != null)
				Columns.Remove(StandardColumns.Variants);

			// Prune columns that no longer exist in the CSV, then add the new ones.
			foreach (string key in Columns.Keys.Except(keptColumns.Keys).ToArray())
				Columns.Remove(key);

			foreach (DataSourceColumn column in newColumns)
				Columns[column.Header] = column;

			return true;
		}

		// Populates the cached rows of the default sheet and of every other localization sheet.
		// Each sheet's column-to-index mapping is derived from its own header row. Sheets that
		// are missing are logged and skipped.
		private void PopulateSheetRows(List<string[]> defaultTable, char? delimiter)
		{
			// Cleared before the checks, so an invalid or missing ID column leaves the source with
			// no rows.
			m_cachedRows.Clear();
			AllIds.Clear();
			NumRows = 0;

			try
			{
				if (!DataSource.ColumnNameValid(IdColumn))
				{
					Globals.Instance.Log.Error("Failed to update data source: " + Name + ". Invalid ID column name.");
					return;
				}

				DataSourceColumn idCol = Columns[IdColumn];
				if (idCol is null)
				{
					Globals.Instance.Log.Error("ID column " + IdColumn + " not found in data source " + Name + ".");
					return;
				}

				string defaultSheetKey = (string)(Globals.Instance.CurrentProject.DefaultLanguage ?? (StringWrapper)string.Empty);

				// The default sheet loads before any localized one, since those take missing
				// variants from it.
				LoadSheetRows(defaultTable, defaultSheetKey, idCol, idIsUnique: true);

				foreach (LanguageSheetMap map in LocalizationSheets)
				{
					// Skips maps without a language and the default language, whose rows came from
					// defaultTable.
					if (string.IsNullOrEmpty(map.Language) || map.Language == defaultSheetKey)
						continue;

					string resolved = ResolveRelativePath(map.Sheet);
					if (string.IsNullOrEmpty(resolved) || !System.IO.File.Exists(resolved))
					{
						Globals.Instance.Log.Error("Failed to update data source: " + Name + " for language '" + map.Language +
							"'. Sheet file not found at " + (string.IsNullOrEmpty(map.Sheet) ? "<blank>" : map.Sheet) +
							". Rows for this language fall back to the default sheet at export time.");
						continue;
					}

					List<string[]> sheetTable = CsvReader.Parse(resolved, delimiter);
					// An empty sheet is skipped without a log entry, unlike a missing one.
					if (sheetTable.Count == 0)
						continue;

					LoadSheetRows(sheetTable, map.Language, idCol, idIsUnique: false);
				}
			}
			catch (Exception e)
			{
				Globals.Instance.Log.Error("Failed to update data source: " + Name + ". Index out of bounds, probably.", e);
			}
		}

		private void LoadSheetRows(List<string[]> table, string language, DataSourceColumn idCol, bool idIsUnique)
		{
			var ids = new Dictionary<string, Dictionary<string, object>>();
			// Registered before the checks, so a sheet lacking the ID column still has an empty
			// row set under its language.
			m_cachedRows[language] = ids;

			if (idCol is null)
				return;

			ColumnMap columns = ColumnMap.Create(table[0]);
			// Each sheet finds columns through its own header, so sheets may order columns
			// differently.
			int idIndex = columns.Index(idCol.Header);
			if (idIndex < 0)
			{
				Globals.Instance.Log.Error("ID column " + idCol.Header +
					" not found in " + (idIsUnique ? "default sheet" : "sheet for language '" + language + "'") + " of data source " + Name + ".");
				return;
			}

			int variantsCol = DataSource.ColumnNameValid(VariantsColumn) ? columns.Index(VariantsColumn) : -1;

			var variantsSeen = new List<string>();
			for (int rowIdx = 1; rowIdx < table.Count; rowIdx++)
			{
				string[] row = table[rowIdx];
				// Skip rows with a blank ID cell.
				string idValue = idIndex < row.Length ? row[idIndex] : string.Empty;
				if (string.IsNullOrWhiteSpace(idValue))
				{
					// Row numbers are 1-based and count the header: table index 1 is reported as
					// "Row 2".
					Globals.Instance.Log.Warning("Row " + (rowIdx + 1) + " in " + (idIsUnique ? string.Empty : "sheet for language '" + language + "' of ") + "data source '" + Name + "' has a blank '" + idCol.Header + "' — row skipped.");
					continue;
				}

				// Variant names for this row, separated by commas or semicolons. Empty Variants
				// cells fall back to a single default variant.
				IReadOnlyList<string> rowVariants = null;
				if (variantsCol >= 0 && variantsCol < row.Length)
					rowVariants = row[variantsCol].Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
				// Localized sheets without their own variants take them from the default sheet.
				else if (!idIsUnique && DataSource.ColumnNameValid(VariantsColumn))
					rowVariants = VariantsFromDefaultSheet(idValue, idCol)?.ToList();
				if (rowVariants is null || !rowVariants.Any())
					rowVariants = new List<string> { "Default" };

				foreach (string variantName in rowVariants)
				{
					string variant = variantName.Trim(new[] { ' ' });
					variantsSeen.Add(variant);
					// Keys ignore case, so a later column matching an earlier key is dropped.
					var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
					if (idIsUnique)
						dict.Add(StandardColumns.Name, Name);

					foreach (var kv in columns.Row(row))
						if (!dict.ContainsKey(kv.Key))
							dict.Add(kv.Key, kv.Value);

					if (idIsUnique)
						dict[StandardColumns.Variants] = variant;

					// Each ID gets one cached row per variant. ID "7" with "A,B" gives two keys:
					// 7, the delimiter, then A; and 7, the delimiter, then B.
					string key = idValue + InnerRowDelimiter + variant;
					try
					{
						// A repeated key throws. It is logged, the first row stays, and AllIds and
						// NumRows count only rows actually added.
						ids.Add(key, dict);
						if (idIsUnique)
						{
							AllIds.Add(key);
							NumRows++;
						}
					}
					catch (Exception e)
					{
						Globals.Instance.Log.Error("Failed to add ID " + key + " from data source: " + Name + ". Please fix.", e);
					}
				}
			}

			// Only the default sheet refreshes the unique values of the Variants column.
			if (idIsUnique)
			{
				DataSourceColumn varCol = Columns[StandardColumns.Variants];
				if (varCol == null)
				{
					varCol = new DataSourceColumn { Header = StandardColumns.Variants, SourceIndex = -1 };
					Columns[StandardColumns.Variants] = varCol;
				}
				varCol.UniqueValues.Clear();
				// Distinct is case-sensitive, so "A" and "a" are both listed.
				foreach (string v in variantsSeen.Distinct())
					varCol.UniqueValues.Add(v);
			}
		}
	}
}
