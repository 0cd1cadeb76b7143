/*
 * Checks file-name cleaning: invalid characters are dropped or replaced, trailing dots and spaces
 * are trimmed, and a fallback name covers empty results.
 */
using Cocktail.Utility;
using Xunit;

namespace Cocktail.Tests
{
    public class FileUtilityTests
    {
        [Fact]
        public void CleanFileName_ReplacesInvalidCharsTrimsTrailingDotsAndFallsBack()
        {
            Assert.Equal("ab", FileUtility.CleanFileName("a/b. ."));
            Assert.Equal("a_b", FileUtility.CleanFileName("a/b", "_"));
            // Nothing is left after cleaning, so the fallback name comes back.
            Assert.Equal("Unnamed", FileUtility.CleanFileName("/.."));
        }
    }
}
