// Stands in for SharpVectors (FileSvgReader, WpfDrawingSettings): renders the SVG file with the Svg package into a bitmap drawing.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SharpVectors.Renderers.Wpf;
using Svg;

namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }
        public bool TextAsGeometry { get; set; }
    }
}

namespace SharpVectors.Converters
{
    public class FileSvgReader
    {
        public FileSvgReader(WpfDrawingSettings settings, bool isEmbedded = false)
        {
        }

        // The file drawn at its own size, as one image inside a DrawingGroup.
        public DrawingGroup Read(string svgFileName)
        {
            SvgDocument document = SvgDocument.Open(svgFileName);
            System.Drawing.SizeF size = document.GetDimensions();
            using (System.Drawing.Bitmap bitmap = document.Draw())
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();

                DrawingGroup drawing = new DrawingGroup();
                drawing.Children.Add(new ImageDrawing(image, new Rect(0, 0, size.Width, size.Height)));
                return drawing;
            }
        }
    }
}
