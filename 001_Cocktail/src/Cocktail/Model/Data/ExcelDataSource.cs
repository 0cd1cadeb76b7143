/*
 * Loads an Excel workbook into this data source's columns and cached rows. Update opens the file
 * with shared read access and refreshes the list of sheet names. It then rebuilds the columns from
 * the header row of the default-language sheet and, only if that works, reads the rows. Rows come
 * first from the default-language sheet, which alone fills AllIds, NumRows and the copy-id column,
 * and then from every other localization sheet into its own per-language cache. Each data row
 * becomes one cached row per variant, keyed by ID plus variant name. Most errors are logged rather
 * than thrown.
 */
using ClosedXML.Excel;
using Velmetix.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Cocktail.Model.Data;

[Serializable]
[Identifier("Name", Type = "Excel", Default = "Excel *")]
public class ExcelDataSource : DataSource
{
    /// <summary>
    /// Aliases the inherited idColumn constant; this class uses it as the column that holds each
    /// cached row's variant name, written only from the default-language sheet.
    /// </summary>
    private const string CopyId = idColumn;

    [FilePathProperty("File Name", Filter = "Excel 2007+ Files|*.xlsx;*.xlsm|All Files|*.*", ReadOnly = true)]
    public FilePath FileName { get; set; } = new FilePath();

    public ExcelDataSource()
    {
    }

    /// <summary>
    /// Runs Update synchronously and returns true whatever its outcome, because Update logs its
    /// failures instead of throwing.
    /// </summary>
    public override async Task<bool> Initialize()
    {
        Update();
        return true;
    }

    public override void Update()
    {
        // Cleared first so that any early exit or caught exception before the end is reported as a
        // failure by ReportUpdateResult.
        LastUpdateSucceeded = false;

        try
        {
            // FileShare.ReadWrite lets the workbook be read while another process still has it
            // open for writing.
            using (FileStream fs = new FileStream((string)FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var workbook = new XLWorkbook(fs);
                UpdateSheetNames(workbook);

                if (SheetNames.Count > 0)
                {
                    // Notifications are suspended while columns are removed and re-added, and
                    // ForceRefresh then publishes the result once.
                    Columns.ChangeNotificationEnabled = false;
                    // Rows are read only after the headers succeed, because UpdateRows looks up
                    // the ID column in Columns.
                    if (UpdateHeaders(workbook))
                    {
                        UpdateRows(workbook);
                    }
                    Columns.ChangeNotificationEnabled = true;
                    Columns.ForceRefresh();
                }
                else
                {
                    Globals.Instance.Log.Error("Data Source '" + Name + "': no sheets found, leaving as is.");
                }
            }
        }
        catch (Exception e)
        {
            Globals.Instance.Log.Error("Error parsing Excel file for Data Source '" + Name + "', leaving as is.", e);
        }

        ReportUpdateResult();
    }

    /// <summary>
    /// Reconciles Columns with the header row. A column found both in Columns and in the sheet
    /// keeps its object but gets a new SourceIndex and refilled unique values. New headers get new
    /// columns, and other existing columns are removed. The name column is kept, or created with
    /// SourceIndex -1 and Name as its only value.
    /// </summary>
    protected bool UpdateHeaders(XLWorkbook workbook)
    {
        string sheetName = SheetNames[0];
        string language = (string)Globals.Instance.CurrentProject.DefaultLanguage;
        if (!string.IsNullOrEmpty(language) && LocalizationSheets.Count > 0)
        {
            // The language match ignores case and the first matching map wins; with no match the
            // first sheet of the workbook is used.
            LanguageSheetMap map = LocalizationSheets.FirstOrDefault(a => string.Equals(a.Language, language, StringComparison.OrdinalIgnoreCase));
            if (map != null)
            {
                sheetName = map.Sheet;
            }
        }

        List<DataSourceColumn> added = new List<DataSourceColumn>();
        Dictionary<string, DataSourceColumn> unadded = new Dictionary<string, DataSourceColumn>();

        DataSourceColumn nameCol = Columns[nameColumn];
        if (nameCol != null)
        {
            unadded.Add(nameCol.Header, nameCol);
        }
        else
        {
            nameCol = new DataSourceColumn() { Header = nameColumn, SourceIndex = -1 };
            added.Add(nameCol);
            nameCol.UniqueValues.Add(Name);
        }

        var ws = workbook.Worksheet(sheetName);
        // RowsUsed skips empty rows, so the header is the first non-empty row, not necessarily row
        // 1.
        var headerRow = ws.RowsUsed().FirstOrDefault();
        if (headerRow == null)
        {
            Globals.Instance.Log.Error("Cannot read headers for Excel sheet '" + sheetName + "' from Data Source '" + Name + "', aborting");
            return false;
        }

        // The count runs to the last used header cell, so blank cells before it become empty
        // strings; headers in A and C give three entries, the middle one empty.
        int numHeaders = headerRow.LastCellUsed()?.Address.ColumnNumber ?? 0;
        var headers = new List<string>(numHeaders);
        for (int j = 1; j <= numHeaders; j++)
        {
            headers.Add(headerRow.Cell(j).GetString());
        }

        ColumnMap columnMap = ColumnMap.Create(headers);
        // Returning here leaves Columns untouched, since nothing has been changed yet.
        if (!columnMap.Emit(Name))
        {
            return false;
        }

        // Every used row after the header is a data row; the list is built once and reused for
        // each column.
        var rows = ws.RowsUsed().Skip(1).ToList();

        foreach (var columnEntry in columnMap.AllEntries())
        {
            DataSourceColumn column = Columns[columnEntry.Name()];
            if (column != null)
            {
                column.SourceIndex = columnEntry.Index();
                unadded.Add(column.Header, column);
                // The reused column's old values are dropped so it reflects only the current
                // sheet.
                column.UniqueValues.Clear();
            }
            else
            {
                column = new DataSourceColumn() { Header = columnEntry.Name(), SourceIndex = columnEntry.Index() };
                added.Add(column);
            }

            // The local set makes each distinct value reach UniqueValues once, in the order first
            // seen.
            var values = new HashSet<string>();
            foreach (var row in rows)
            {
                // The ColumnMap index is a position in the zero-based headers list, while
                // ClosedXML cells are one-based, hence the +1.
                var cell = row.Cell(columnEntry.Index() + 1);

                try
                {
                    string value = GetExcelCellValueAsString(cell.Value);
                    if (values.Add(value))
                    {
                        column.UniqueValues.Add(value);
                    }
                }
                catch (Exception e)
                {
                    if (cell.HasFormula)
                    {
                        Globals.Instance.Log.Error($"Error reading cell value {cell.Address} which has formula: '{cell.FormulaA1}', the error: ");
                    }
                    else
                    {
                        Globals.Instance.Log.Error("Error reading cell value, the error: " + e.Message);
                    }
                }
            }
        }

        // Remove the copy id column, it is rebuilt from the rows
        if (Columns[CopyId] != null)
        {
            // This runs even if the sheet has a header with the same name; the default-sheet pass
            // of ProcessLanguageSheet recreates the column.
            Columns.Remove(CopyId);
        }

        // Remove columns we don't need
        var removedNames = Columns.Keys.Except(unadded.Keys).ToArray();
        // Only columns recorded in unadded survive: the name column and those matched in the
        // sheet. The keys were copied with ToArray so Columns is not changed while it is being
        // enumerated.
        for (int j=0; j < removedNames.Length; j++)
        {
            Columns.Remove(removedNames[j]);
        }

        // Add new columns
        for (int j=0; j < added.Count; j++)
        {
            DataSourceColumn column = added[j];
            Columns[column.Header] = column;
        }

        return true;
    }

    /// <summary>
    /// Rebuilds the names in workbook order, and seeds the mapping from default language to first
    /// sheet only when no mapping exists, so existing maps are kept.
    /// </summary>
    protected void UpdateSheetNames(XLWorkbook workbook)
    {
        SheetNames.Clear();
        foreach (var worksheet in workbook.Worksheets)
        {
            SheetNames.Add(worksheet.Name);
        }

        if (SheetNames.Count > 0 && LocalizationSheets.Count == 0 && !string.IsNullOrEmpty((string)Globals.Instance.CurrentProject.DefaultLanguage))
        {
            LocalizationSheets.Add(
                    new LanguageSheetMap((string)Globals.Instance.CurrentProject.DefaultLanguage, SheetNames[0]));
        }
    }

    /// <summary>
    /// Booleans go through bool.ToString, giving "True" or "False"; every other type uses the cell
    /// value's own ToString.
    /// </summary>
    private static string GetExcelCellValueAsString(XLCellValue value)
    {
        if (value.Type == XLDataType.Boolean)
        {
            return value.GetBoolean().ToString();
        }

        return value.ToString();
    }

    /// <summary>
    /// The caches are cleared before any checks, so a bad ID column or a missing default sheet
    /// leaves the source with no rows.
    /// </summary>
    protected void UpdateRows(XLWorkbook workbook)
    {
        m_cachedRows.Clear();
        AllIds.Clear();
        NumRows = 0;

        try
        {
            if (!DataSource.ColumnNameValid(IdColumn))
            {
                Globals.Instance.Log.Error("Data Source '" + Name + "': ID Column does not have a valid name, cannot read rows from Excel sheet, aborting");
                return;
            }

            DataSourceColumn idColumn = Columns[IdColumn];
            if (idColumn == null)
            {
                Globals.Instance.Log.Error("ID Column '" + IdColumn + "' not found in Data Source '" + Name + "', aborting");
                return;
            }

            LanguageSheetMap defaultMap = ResolveDefaultSheet();
            if (defaultMap == null)
            {
                // No sheet to read from, nothing to populate
                return;
            }

            // The default sheet goes first because it alone fills AllIds, NumRows and the copy-id
            // column.
            ProcessLanguageSheet(workbook, defaultMap, idColumn, isDefaultLanguageSource: true);

            // The set ignores case and treats a null language as empty. Seeding it with the
            // default language means that, with maps "en" (default) and "EN", the "EN" sheet is
            // skipped with a warning.
            var processed = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { defaultMap.Language ?? string.Empty };
            foreach (var languageSheetMap in LocalizationSheets)
            {
                // The default map object itself is skipped silently, since it was already
                // processed.
                if (ReferenceEquals(languageSheetMap, defaultMap))
                {
                    continue;
                }

                if (!processed.Add(languageSheetMap.Language ?? string.Empty))
                {
                    Globals.Instance.Log.Warning("Data Source '" + Name + "': duplicate LocalizationSheets entry for language '" + languageSheetMap.Language + "', skipping later one");
                    continue;
                }

                ProcessLanguageSheet(workbook, languageSheetMap, idColumn, isDefaultLanguageSource: false);
            }
        }
        catch (Exception e)
        {
            Globals.Instance.Log.Error("Error parsing excel rows for Data Source '" + Name + "', leaving as is.", e);
        }
    }

    /// <summary>
    /// Reads one sheet into a new dictionary keyed by full ID. The dictionary is registered in
    /// m_cachedRows before reading, so a sheet that aborts still leaves an empty entry for its
    /// language.
    /// </summary>
    private void ProcessLanguageSheet(XLWorkbook workbook, LanguageSheetMap languageMap, DataSourceColumn idColumn, bool isDefaultLanguageSource)
    {
        var cachedRowsPerId = new Dictionary<string, Dictionary<string, object>>();
        m_cachedRows.Add(languageMap.Language, cachedRowsPerId);

        DataSourceColumn variantsColumn = null;
        if (DataSource.ColumnNameValid(VariantsColumn))
        {
            variantsColumn = Columns[VariantsColumn];
        }

        if (idColumn != null)
        {
            var ws = workbook.Worksheet(languageMap.Sheet);
            var rows = ws.RowsUsed().ToList();
            if (rows.Count == 0)
            {
                Globals.Instance.Log.Warning("Cannot read headers for Excel sheet '" + languageMap.Sheet + "' from Data Source '" + Name + "', aborting");
                return;
            }

            int numHeaders = rows[0].LastCellUsed()?.Address.ColumnNumber ?? 0;
            var headerRow = new List<string>(numHeaders);
            for (int j = 1; j <= numHeaders; j++)
            {
                headerRow.Add(rows[0].Cell(j).GetString());
            }
            ColumnMap columnMap = ColumnMap.Create(headerRow);

            // The ID is found by header text in this sheet, so each language sheet may order its
            // columns differently.
            int idIndex = columnMap.Index(idColumn.Header);
            if (idIndex < 0)
            {
                Globals.Instance.Log.Error("ID Column '" + idColumn.Header + "' not found in Excel sheet '" + languageMap.Sheet + "' of Data Source '" + Name + "', skipping this language");
                return;
            }

            // Stays -1 when there is no valid variants column or this sheet lacks that header.
            int variantIndex = variantsColumn != null ? columnMap.Index(VariantsColumn) : -1;
            List<string> copies = new List<string>();

            var dataRows = rows.Skip(1);
            // Counts used rows with the header as 1, so the first data row is reported as 2; blank
            // rows are not counted.
            int dataRowNumber = 1;
            foreach (var row in dataRows)
            {
                dataRowNumber++;
                List<string> cells = new List<string>(numHeaders);
                for (int j = 1; j <= numHeaders; j++)
                {
                    cells.Add(GetExcelCellValueAsString(row.Cell(j).Value));
                }

                IEnumerable<string> variantNames = null;
                // cells has exactly numHeaders entries, so an ID column beyond the last header
                // yields an empty ID and the row is skipped.
                string id = idIndex < cells.Count ? cells[idIndex] : string.Empty;
                if (string.IsNullOrWhiteSpace(id))
                {
                    Globals.Instance.Log.Warning("Data row " + dataRowNumber.ToString() + " in sheet '" + languageMap.Sheet + "' from Data Source '" + Name + "' has an empty -" + idColumn.Header + "-, skipping this row");
                    continue;
                }

                if (variantIndex >= 0 && variantIndex < cells.Count)
                {
                    // Splits on commas and semicolons and drops empty parts: "a, b;;c" gives "a",
                    // " b" and "c", trimmed below.
                    variantNames = cells[variantIndex].Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                }
                // secondary-language sheets without their own variants take them from the default sheet
                else if (variantsColumn != null && !isDefaultLanguageSource)
                {
                    variantNames = VariantsFromDefaultSheet(id, idColumn);
                }

                if (variantNames == null || !variantNames.Any())
                {
                    // A row without variants gets a single "Default" variant, so every accepted ID
                    // yields at least one cached row.
                    variantNames = new List<string>() { "Default" };
                }

                foreach (var v in variantNames)
                {
                    // Only spaces are trimmed; tabs and other whitespace stay in the name.
                    string name = v.Trim(' ');

                    copies.Add(name);

                    var copyCells = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                    // ID column and Copy ID column only come from the default source sheet; any
                    // other sheet may supply its own ID, but ours wins if both have it.
                    if (isDefaultLanguageSource)
                    {
                        // Seeded before the sheet cells, so the add-if-absent loop below cannot
                        // replace it with a sheet column of the same header.
                        copyCells.Add(nameColumn, Name);
                    }

                    foreach (var cell in columnMap.Row(cells))
                    {
                        // add if doesn't exist, otherwise leave alone
                        if (!copyCells.ContainsKey(cell.Key))
                        {
                            copyCells.Add(cell.Key, cell.Value);
                        }
                    }

                    if (isDefaultLanguageSource)
                    {
                        // Assigned after the sheet cells, so it overwrites any sheet column with
                        // the same header.
                        copyCells[CopyId] = name;
                    }

                    // For ID "A1" and variant "Red" the key is "A1", then the delimiter, then
                    // "Red".
                    string fullId = id + InnerRowDelimiter + name;

                    try
                    {
                        // A duplicate key makes Dictionary.Add throw; the catch logs it and the
                        // first row wins, with AllIds and NumRows not incremented.
                        cachedRowsPerId.Add(fullId, copyCells);

                        // unique ids are only tracked for the default language
                        if (isDefaultLanguageSource)
                        {
                            AllIds.Add(fullId);
                            NumRows++;
                        }
                    }
                    catch (Exception e)
                    {
                        Globals.Instance.Log.Error("ID '" + fullId + "' already added to the Data Source '" + Name + "', value won't be added, the error is: ", e);
                    }
                }
            }

            // Secondary sheets stop here, so the copy-id column reflects only the default sheet.
            if (!isDefaultLanguageSource)
            {
                return;
            }

            DataSourceColumn copyIdColumn = Columns[CopyId];
            if (copyIdColumn == null)
            {
                copyIdColumn = new DataSourceColumn() { Header = CopyId, SourceIndex = -1 };
                Columns[CopyId] = copyIdColumn;
            }
            copyIdColumn.UniqueValues.Clear();
            // copies has one entry per variant seen, repeats and rejected keys included; Distinct
            // reduces it to one value each, in first-seen order.
            foreach (var copy in copies.Distinct())
            {
                copyIdColumn.UniqueValues.Add(copy);
            }
        }
    }
}
