/*
 * Writes a rendered bitmap to a new file as a PNG, adds the .png extension to the given name and
 * overwrites any file already there.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Cocktail.Model.Encoders
{
	public class PngEncoder : ImageEncoder
	{
		public PngEncoder()
		{

		}

		public override void Encode(RenderTargetBitmap bmp, string filename)
		{
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bmp));
			filename += ".png";
			using Stream stream = File.Create(filename);
			encoder.Save(stream);
		}
	}
}
