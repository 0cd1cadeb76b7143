/*
 * Checks that attribute text is read leniently, with the given default returned when the text
 * cannot be parsed, and that a write which fails midway leaves the previous file contents
 * readable.
 */
using Cocktail.Model;
using Cocktail.Utility;
using Xunit;

namespace Cocktail.Tests
{
    public class ModelTests
    {
        [Fact]
        public void XmlValue_ReadsProjectAttributesLenientlyAndKeepsDefaultsOnBadValues()
        {
            Assert.Equal(300.5, XmlValue.ReadDouble("300.5", 1, "PixelDensity"));
            Assert.Equal(300, XmlValue.ReadDouble("dense", 300, "PixelDensity"));
            Assert.Equal(BaseUnits.Centimeters, XmlValue.ReadEnum("Centimeters", BaseUnits.Pixels, "BaseUnits"));
            // "7" counts as a bad value here, so the passed default, Inches, is returned.
            Assert.Equal(BaseUnits.Inches, XmlValue.ReadEnum("7", BaseUnits.Inches, "BaseUnits"));
            Assert.Equal(new Version(1, 2, 3), XmlValue.ReadVersion("1.2.3", null, "Version"));
        }

        [Fact]
        public void ResilientFile_FailedWriteKeepsPreviousVersion()
        {
            string path = Path.GetTempFileName();
            try
            {
                ResilientFile.Write(path, s => s.Write("v1"u8));
                ResilientFile.Write(path, s => s.Write("v2"u8));
                // The callback writes v3 and then throws, and the exception reaches the caller, so
                // the earlier v2 must still be what is read back.
                Assert.Throws<IOException>(() => ResilientFile.Write(path, s => { s.Write("v3"u8); throw new IOException(); }));

                using var reader = new StreamReader(ResilientFile.OpenRead(path));
                Assert.Equal("v2", reader.ReadToEnd());
            }
            finally
            {
                File.Delete(path);
                // Also removes the .tmp sibling of the target, in case a write left one behind.
                File.Delete(path + ".tmp");
            }
        }
    }
}
