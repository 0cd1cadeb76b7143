using Xunit;

namespace Cocktail.Tests
{
    public class CommandLineOptionsTests
    {
        [Fact]
        public void Parse_ProjectExportAndSets()
        {
            var options = CommandLineOptions.Parse(new[] { "cards.cocktail", "--export", "Print", "--set", "Heroes", "--set", "Villains" });

            Assert.Null(options.Error);
            Assert.True(options.IsCommandLineRun);
            Assert.Equal("cards.cocktail", options.ProjectFile);
            Assert.Equal("Print", options.ExportPath);
            Assert.Equal(new[] { "Heroes", "Villains" }, options.ExportItems);
        }

        [Fact]
        public void Parse_ProjectAloneOpensTheWindow()
        {
            var options = CommandLineOptions.Parse(new[] { "cards.cocktail" });

            Assert.False(options.IsCommandLineRun);
            Assert.Equal("cards.cocktail", options.ProjectFile);
        }

        [Theory]
        [InlineData(new[] { "cards.cocktail", "--export", "--bogus" }, "Unknown option: --bogus")]
        [InlineData(new[] { "cards.cocktail", "--export", "--set" }, "--set needs a set name.")]
        [InlineData(new[] { "--export" }, "--export needs a project file.")]
        [InlineData(new[] { "cards.cocktail", "--set", "Heroes" }, "--set can only be used with --export.")]
        public void Parse_RejectsBadArguments(string[] args, string error)
        {
            var options = CommandLineOptions.Parse(args);

            Assert.Equal(error, options.Error);
            Assert.True(options.IsCommandLineRun);
        }
    }
}
