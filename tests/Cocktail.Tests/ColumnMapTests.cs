/*
 * Checks how ColumnMap turns a header row into named columns, and how it reads data rows through
 * those names.
 */
using Cocktail.Model.Data;
using Xunit;

namespace Cocktail.Tests
{
    public class ColumnMapTests
    {
        [Fact]
        public void Create_SkipsBlankAndDuplicateHeaders_KeepingSourceColumns()
        {
            // The blank " " header and the repeated "id" are skipped, because "id" matches "Id"
            // without regard to case. Cost still keeps its source index 4.
            var map = ColumnMap.Create(new[] { "Id", " ", "Name", "id", "Cost" });

            Assert.Equal(new[] { "Id", "Name", "Cost" }, map.AllEntries().Select(e => e.Name()));
            Assert.Equal(new[] { "id" }, map.Duplicates());
            Assert.Equal(4, map.Index("COST"));
            Assert.Equal(-1, map.Index("Missing"));
        }

        [Fact]
        public void Row_ReadsCellsByHeader_AndPadsShortRows()
        {
            var map = ColumnMap.Create(new[] { "Id", "", "Name", "Cost" });

            // This row has three cells for four columns, so the missing Cost cell reads as empty.
            var row = map.Row(new[] { "7", "ignored", "Fire Bolt" });

            Assert.Equal("7", row["Id"]);
            Assert.Equal("Fire Bolt", row["Name"]);
            Assert.Equal(string.Empty, row["Cost"]);
        }
    }
}
