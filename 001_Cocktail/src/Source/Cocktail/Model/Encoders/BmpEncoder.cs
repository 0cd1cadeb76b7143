/*
 * Saves a rendered bitmap as a single-frame BMP file. Encode appends a fixed suffix to the given
 * name, and File.Create overwrites any file already at that path.
 */
using Velmetix.Core;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace Cocktail.Model.Encoders
{
    public class BmpEncoder : ImageEncoder
    {
        public BmpEncoder()
        {
        }

        public override void Encode(System.Windows.Media.Imaging.RenderTargetBitmap bmp, string filename)
        {
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            // The suffix is added unconditionally, so callers pass the name without it.
            filename += Encoders.BmpEncoder_002.del19;
            using (Stream stm = File.Create(filename))
            {
                encoder.Save(stm);
            }
        }
    }
}
