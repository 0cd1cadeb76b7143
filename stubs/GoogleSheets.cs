// Stands in for Google.Apis.Sheets.v4: spreadsheet id X is the workbook X.xlsx in %COCKTAIL_SHEETS_DIR% (default: the app-data folder), read with ClosedXML.
using System.IO;
using System.Net;
using ClosedXML.Excel;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Util;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService
    {
        public static class Scope
        {
            public const string SpreadsheetsReadonly = "https://www.googleapis.com/auth/spreadsheets.readonly";
        }

        /// <summary>
        /// This stub ignores the initializer, so no credential or application name reaches any
        /// request, unlike the real service, which authorizes its calls with it.
        /// </summary>
        public SheetsService(BaseClientService.Initializer initializer)
        {
        }

        public SpreadsheetsResource Spreadsheets { get; } = new SpreadsheetsResource();
    }

    public class SpreadsheetsResource
    {
        public ValuesResource Values { get; } = new ValuesResource();

        public GetRequest Get(string spreadsheetId)
        {
            return new GetRequest { SpreadsheetId = spreadsheetId };
        }

        private static XLWorkbook Open(string spreadsheetId)
        {
            string folder = Environment.GetEnvironmentVariable("COCKTAIL_SHEETS_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                // Globals.AppDataPath
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Neodynamic");
            }
            string file = Path.Combine(folder, spreadsheetId + ".xlsx");
            if (!File.Exists(file))
            {
                throw new GoogleApiException("sheets", "Requested entity was not found: " + file) { HttpStatusCode = HttpStatusCode.NotFound };
            }
            return new XLWorkbook(file);
        }

        // Cell texts of a range ("'Sheet'", "'Sheet'!1:10", "Sheet!A1:C10"), by rows or by columns,
        // without trailing empty cells and lines, as the Sheets API gives them.
        private static ValueRange Read(XLWorkbook workbook, string range, bool byColumns)
        {
            int bang = range.EndsWith("'") ? -1 : range.LastIndexOf('!');
            IXLWorksheet sheet = workbook.Worksheet((bang < 0 ? range : range.Substring(0, bang)).Trim('\''));
            int firstRow = 1, firstColumn = 1;
            int lastRow = sheet.LastRowUsed()?.RowNumber() ?? 0, lastColumn = sheet.LastColumnUsed()?.ColumnNumber() ?? 0;
            if (bang >= 0)
            {
                IXLRangeAddress address = sheet.Range(range.Substring(bang + 1)).RangeAddress;
                firstRow = address.FirstAddress.RowNumber;
                firstColumn = address.FirstAddress.ColumnNumber;
                lastRow = Math.Min(lastRow, address.LastAddress.RowNumber);
                lastColumn = Math.Min(lastColumn, address.LastAddress.ColumnNumber);
            }

            var values = new List<IList<object>>();
            for (int i = 0; i <= (byColumns ? lastColumn - firstColumn : lastRow - firstRow); ++i)
            {
                var line = new List<object>();
                for (int j = 0; j <= (byColumns ? lastRow - firstRow : lastColumn - firstColumn); ++j)
                {
                    IXLCell cell = byColumns ? sheet.Cell(firstRow + j, firstColumn + i) : sheet.Cell(firstRow + i, firstColumn + j);
                    line.Add(cell.GetFormattedString());
                }
                while (line.Count > 0 && (string)line[line.Count - 1] == string.Empty)
                {
                    line.RemoveAt(line.Count - 1);
                }
                values.Add(line);
            }
            while (values.Count > 0 && values[values.Count - 1].Count == 0)
            {
                values.RemoveAt(values.Count - 1);
            }
            // An empty sheet or range gives an empty Values list here, whereas the real API leaves
            // Values null when a range holds no data.
            return new ValueRange { Values = values };
        }

        public class GetRequest
        {
            public string SpreadsheetId { get; set; }

            /// <summary>
            /// Opens the local workbook instead of calling the Sheets API, and fills in only each
            /// sheet's title; the real Spreadsheet carries many more properties.
            /// </summary>
            public Spreadsheet Execute()
            {
                using (XLWorkbook workbook = Open(SpreadsheetId))
                {
                    return new Spreadsheet { Sheets = workbook.Worksheets.Select(a => new Sheet { Properties = new SheetProperties { Title = a.Name } }).ToList() };
                }
            }
        }

        public class ValuesResource
        {
            public GetRequest Get(string spreadsheetId, string range)
            {
                return new GetRequest { SpreadsheetId = spreadsheetId, Range = range };
            }

            public BatchGetRequest BatchGet(string spreadsheetId)
            {
                return new BatchGetRequest { SpreadsheetId = spreadsheetId };
            }

            public class GetRequest
            {
                public enum MajorDimensionEnum
                {
                    DIMENSIONUNSPECIFIED,
                    ROWS,
                    COLUMNS
                }

                public string SpreadsheetId { get; set; }
                public string Range { get; set; }
                public MajorDimensionEnum? MajorDimension { get; set; }

                public ValueRange Execute()
                {
                    using (XLWorkbook workbook = Open(SpreadsheetId))
                    {
                        return Read(workbook, Range, MajorDimension == MajorDimensionEnum.COLUMNS);
                    }
                }
            }

            public class BatchGetRequest
            {
                public string SpreadsheetId { get; set; }
                public Repeatable<string> Ranges { get; set; }

                public BatchGetValuesResponse Execute()
                {
                    using (XLWorkbook workbook = Open(SpreadsheetId))
                    {
                        // Every range of a batch is read by rows. This stub's BatchGetRequest has
                        // no MajorDimension, which the real request offers.
                        return new BatchGetValuesResponse { ValueRanges = Ranges.Select(a => Read(workbook, a, false)).ToList() };
                    }
                }
            }
        }
    }
}

namespace Google.Apis.Sheets.v4.Data
{
    public class Spreadsheet
    {
        public IList<Sheet> Sheets { get; set; }
    }

    public class Sheet
    {
        public SheetProperties Properties { get; set; }
    }

    public class SheetProperties
    {
        public string Title { get; set; }
    }

    public class ValueRange
    {
        public IList<IList<object>> Values { get; set; }
    }

    public class BatchGetValuesResponse
    {
        public IList<ValueRange> ValueRanges { get; set; }
    }
}
