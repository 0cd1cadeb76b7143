/*
 * Writes PDF and PSD files with the exporters to temp paths. It then reopens them with PdfSharp,
 * or reads their raw bytes, and checks the structure. The PDF tests drive PdfDocumentBuilder:
 * AddCard adds one page per call, and Save writes the file. The builder is disposed before the
 * file is reopened. The last test converts red to CMYK and back. Each test deletes its file in
 * finally.
 */
using Cocktail.Model.Export;
using ImageMagick;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Cocktail.Tests
{
    public class ExportWriterTests
    {
        /// <summary>
        /// A 2×2 image given as 12 bytes, three per pixel, and marked lossless.
        /// </summary>
        private static PdfDocumentBuilder.LayerInput RgbImage() => new PdfDocumentBuilder.LayerInput
        {
            Name = "Art", ImageBytes = new byte[] { 255, 0, 0, 0, 255, 0, 0, 0, 255, 9, 9, 9 },
            PixelWidth = 2, PixelHeight = 2, Lossless = true
        };

        [Fact]
        public void PdfDocumentBuilder_WritesOnePagePerCardWithItsSizeAndImage()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var builder = new PdfDocumentBuilder())
                {
                    // The first card is a 180×252 point portrait without OCG layers. The second is
                    // landscape and asks for OCG layers, which puts /OCProperties into the
                    // catalog.
                    builder.AddCard(180, 252, new PdfDocumentBuilder.CardItem[] { RgbImage() }, useOcgLayers: false);
                    builder.AddCard(252, 180, new PdfDocumentBuilder.CardItem[] { RgbImage() }, useOcgLayers: true);
                    builder.Save(path);
                }

                using var doc = PdfReader.Open(path, PdfDocumentOpenMode.Import);
                Assert.Equal(2, doc.PageCount);
                Assert.Equal(180, doc.Pages[0].Width.Point, 3);
                Assert.Equal(252, doc.Pages[0].Height.Point, 3);
                // The page's XObject resources hold the image under /L0, reached through an
                // indirect reference.
                var xobjects = doc.Pages[0].Elements.GetDictionary("/Resources").Elements.GetDictionary("/XObject");
                var image = (PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)xobjects.Elements["/L0"]).Value;
                Assert.Equal("/Image", image.Elements.GetName("/Subtype"));
                Assert.Equal(2, image.Elements.GetInteger("/Width"));
                // Only the second card asked for layers, yet /OCProperties sits in the
                // document-wide catalog.
                Assert.NotNull(doc.Internals.Catalog.Elements.GetDictionary("/OCProperties"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PdfDocumentBuilder_PdfX4_WritesTrappedNameVersionStringOutputIntentAndXmp()
        {
            string path = Path.GetTempFileName();
            try
            {
                // CMYK output with a three-byte ICC profile, with PDF/X-4 turned on.
                using (var builder = new PdfDocumentBuilder(cmyk: true, iccProfile: new byte[] { 1, 2, 3 }, pdfX4: true))
                {
                    // A 9-point bleed around the card is expected to give the page a /TrimBox.
                    builder.AddCard(180, 252, new PdfDocumentBuilder.CardItem[] { RgbImage() }, false, bleedPt: 9);
                    builder.Save(path);
                }

                using var doc = PdfReader.Open(path, PdfDocumentOpenMode.Import);
                var info = (PdfDictionary)doc.Info;
                // /Trapped must be a PDF name, while /GTS_PDFXVersion is read as a string.
                Assert.IsType<PdfName>(info.Elements["/Trapped"]);
                Assert.Equal("PDF/X-4", info.Elements.GetString("/GTS_PDFXVersion"));
                // PDF/X-4 also needs XMP metadata and an output intent in the catalog.
                Assert.NotNull(doc.Internals.Catalog.Elements["/Metadata"]);
                Assert.NotNull(doc.Internals.Catalog.Elements.GetArray("/OutputIntents"));
                Assert.NotNull(doc.Pages[0].Elements["/TrimBox"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PdfDocumentBuilder_WritesTextInsideACompositingGroup()
        {
            // The font comes from a fixed system path. The assert stops the test with this message
            // when the file is absent.
            const string font = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
            Assert.True(File.Exists(font), "the font file to register is missing: " + font);
            // Registering the font bytes under "DejaVu Sans" lets the run below resolve that
            // family name.
            PdfTextFonts.Register("DejaVu Sans", false, false, File.ReadAllBytes(font));
            var text = new PdfDocumentBuilder.LayerInput
            {
                Name = "Title",
                TextRuns = new[] { new PdfDocumentBuilder.TextRun
                {
                    // One 12 pt run with its baseline at 40 pt, drawing "Ace" from x = 10 pt.
                    FontFamily = "DejaVu Sans", SizePt = 12, BaselineYPt = 40,
                    Glyphs = new[] { new PdfDocumentBuilder.Glyph { Text = "Ace", XPt = 10 } }
                } }
            };
            string path = Path.GetTempFileName();
            try
            {
                using (var builder = new PdfDocumentBuilder())
                {
                    // Nesting the text in a compositing group puts its form inside the group's
                    // form.
                    var group = new PdfDocumentBuilder.CompositingGroup { Children = new PdfDocumentBuilder.CardItem[] { text } };
                    builder.AddCard(180, 252, new PdfDocumentBuilder.CardItem[] { group }, false);
                    builder.Save(path);
                }

                using var doc = PdfReader.Open(path, PdfDocumentOpenMode.Import);
                // The lookups walk from the page to group form /F1, then to text form /T0, then to
                // the text form's /Font resources.
                var pageXObjects = doc.Pages[0].Elements.GetDictionary("/Resources").Elements.GetDictionary("/XObject");
                var groupForm = (PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)pageXObjects.Elements["/F1"]).Value;
                var groupXObjects = groupForm.Elements.GetDictionary("/Resources").Elements.GetDictionary("/XObject");
                var textForm = (PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)groupXObjects.Elements["/T0"]).Value;
                var fonts = textForm.Elements.GetDictionary("/Resources").Elements.GetDictionary("/Font");
                Assert.NotNull(fonts);
                // Exactly one font is used, and its resource key is the name the content stream
                // must select.
                string fontName = Assert.Single(fonts.Elements.Keys);
                Assert.Equal("/Font", ((PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)fonts.Elements[fontName]).Value).Elements.GetName("/Type"));
                // UnfilteredValue gives the decompressed bytes. Latin-1 maps each byte to one
                // char, so the operators can be searched as text.
                string content = System.Text.Encoding.Latin1.GetString(textForm.Stream.UnfilteredValue);
                // "Tf" selects the font and size, and "Tj" shows the string.
                Assert.Contains(fontName + " 12 Tf", content);
                Assert.Contains("(Ace) Tj", content);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PsdDocumentBuilder_WriteLayered_WritesHeaderSizeAndOneLayerPerEntry()
        {
            string path = Path.GetTempFileName();
            try
            {
                // Two solid 30×20 layers, plus a composite of the same size.
                var layers = new List<(string, IMagickImage<byte>)>
                {
                    ("Background", new MagickImage(MagickColors.Red, 30, 20)),
                    ("Title", new MagickImage(MagickColors.Blue, 30, 20)),
                };
                using (var composite = new MagickImage(MagickColors.Purple, 30, 20))
                    PsdDocumentBuilder.WriteLayered(composite, layers, path);

                byte[] psd = File.ReadAllBytes(path);
                // PSD stores integers big-endian, so this reads four bytes starting at the given
                // offset.
                int BigEndian32(int at) => psd[at] << 24 | psd[at + 1] << 16 | psd[at + 2] << 8 | psd[at + 3];
                Assert.Equal("8BPS", System.Text.Encoding.ASCII.GetString(psd, 0, 4));
                // The header holds the signature at 0, the height at 14 and the width at 18. The
                // depth field spans bytes 22–23, so byte 23 holds 8.
                Assert.Equal(20, BigEndian32(14));
                Assert.Equal(30, BigEndian32(18));
                Assert.Equal(8, psd[23]);
                // The 26-byte header ends here. Each of the next sections starts with its own
                // 4-byte length, which is skipped together with its body.
                int at = 26;
                at += 4 + BigEndian32(at); // colour mode data
                at += 4 + BigEndian32(at); // image resources
                at += 8;                   // layer and mask info length, layer info length
                // The layer count is a signed 16-bit value that may be negative, so its absolute
                // value is checked against the two entries.
                Assert.Equal(2, Math.Abs((short)(psd[at] << 8 | psd[at + 1])));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ColorManagedExporter_ConvertsRedToCmykAndBackOnQ8Samples()
        {
            // Pure red, with a null profile, relative colorimetric intent and false as the last
            // flag, rounds to C 0, M 1, Y 1, K 0.
            var (c, m, y, k) = ColorManagedExporter.RgbToCmyk(255, 0, 0, null, CmykRenderingIntent.RelativeColorimetric, false);
            Assert.Equal((0.0, 1.0, 1.0, 0.0), (Math.Round(c, 2), Math.Round(m, 2), Math.Round(y, 2), Math.Round(k, 2)));

            // The reverse conversion gives back 255, 0, 0 as bytes.
            Assert.Equal(((byte)255, (byte)0, (byte)0),
                ColorManagedExporter.CmykToRgb(0, 1, 1, 0, null, CmykRenderingIntent.RelativeColorimetric, false));
        }
    }
}
