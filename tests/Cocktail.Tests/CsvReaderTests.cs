/*
 * Each test writes a small CSV file to a temp path, parses it with CsvReader.Parse and checks the
 * rows it gets back. The file is deleted in finally even when an assert fails.
 */
using Cocktail.Utility;
using Xunit;

namespace Cocktail.Tests
{
    public class CsvReaderTests
    {
        [Fact]
        public void Parse_ReadsHeaderAndQuotedFieldsWithCommasQuotesAndLineBreaks()
        {
            string path = Path.GetTempFileName();
            // The quoted fields hold a comma, doubled quotes and a bare \n. Each must stay inside
            // its one field rather than split it or start a new row. The rows themselves end with
            // \r\n.
            File.WriteAllText(path, "Name,Text,Cost\r\n\"Fire, Bolt\",\"Deals \"\"3\"\"\nto one\",2\r\nShield,Blocks,1\r\n");
            try
            {
                List<string[]> rows = CsvReader.Parse(path);

                Assert.Equal(3, rows.Count);
                Assert.Equal(new[] { "Name", "Text", "Cost" }, rows[0]);
                Assert.Equal(new[] { "Fire, Bolt", "Deals \"3\"\nto one", "2" }, rows[1]);
                Assert.Equal(new[] { "Shield", "Blocks", "1" }, rows[2]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Parse_DetectsSemicolonDelimiter()
        {
            string path = Path.GetTempFileName();
            // The quoted "x;y" must stay one field even though semicolon is the delimiter here.
            File.WriteAllText(path, "A;B\n\"x;y\";2\n");
            try
            {
                List<string[]> rows = CsvReader.Parse(path);

                Assert.Equal(new[] { "A", "B" }, rows[0]);
                Assert.Equal(new[] { "x;y", "2" }, rows[1]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
