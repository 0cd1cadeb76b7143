/*
 * Runs the private sheet loaders of the CSV, Excel and Google Sheets data sources on a two-row
 * table whose header includes Variant, then checks AllIds. Each loader gets the same Id key column
 * and true as its last argument. The expected id "7|Default" shows that the sheet's "gold" cell is
 * not taken as the variant.
 */
using System.Reflection;
using ClosedXML.Excel;
using Cocktail.Model.Data;
using Google.Apis.Sheets.v4.Data;
using Xunit;

namespace Cocktail.Tests
{
    // A sheet may hold its own column headed Variant; the data source's own variant wins and the rows still load.
    public class DataSourceTests
    {
        /// <summary>
        /// Calls a non-public instance method by name through reflection. If the method is renamed
        /// or its access changes, GetMethod returns null and the Invoke call throws, so the test
        /// fails.
        /// </summary>
        private static void Load(DataSource source, string method, params object[] arguments)
        {
            source.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(source, arguments);
        }

        [Fact]
        public void Csv_SheetWithItsOwnVariantColumn_LoadsItsRows()
        {
            var source = new CsvDataSource();
            // The first row is the header and the second is the only data row.
            var table = new List<string[]> { new[] { "Id", "Variant" }, new[] { "7", "gold" } };

            Load(source, "LoadSheetRows", table, "en", new DataSourceColumn { Header = "Id" }, true);

            Assert.Equal(new[] { "7|Default" }, source.AllIds);
        }

        [Fact]
        public void Excel_SheetWithItsOwnVariantColumn_LoadsItsRows()
        {
            var source = new ExcelDataSource();
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("en");
            sheet.Cell(1, 1).Value = "Id";
            sheet.Cell(1, 2).Value = "Variant";
            sheet.Cell(2, 1).Value = "7";
            sheet.Cell(2, 2).Value = "gold";

            // The "en" worksheet added above is the one the map points the loader at.
            Load(source, "ProcessLanguageSheet", workbook, new LanguageSheetMap("en", "en"), new DataSourceColumn { Header = "Id" }, true);

            Assert.Equal(new[] { "7|Default" }, source.AllIds);
        }

        [Fact]
        public void GoogleSheets_SheetWithItsOwnVariantColumn_LoadsItsRows()
        {
            var source = new GoogleSheetsDataSource();
            // ValueRange.Values carries rows as lists of objects, which is the shape the Sheets
            // API returns.
            var rows = new ValueRange { Values = new List<IList<object>> { new List<object> { "Id", "Variant" }, new List<object> { "7", "gold" } } };

            Load(source, "LoadSheet", new LanguageSheetMap("en", "en"), new DataSourceColumn { Header = "Id" }, true, rows);

            Assert.Equal(new[] { "7|Default" }, source.AllIds);
        }
    }
}
