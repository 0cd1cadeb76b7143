/*
 * Writes a rendered bitmap to a new file as a JPEG, using a Quality setting that is exposed as a
 * ranged property from 1 to 100.
 */
using System;
using System.Windows.Media.Imaging;
using System.IO;

namespace Cocktail.Model.Encoders
{
	public class JpgEncoder : ImageEncoder
	{
		private int _quality = 100;

		public JpgEncoder()
		{

		}

		[RangedIntProperty("Quality", Min = 1, Max = 100, SliderMax = 100, LowRate = 1, HighRate = 10)]
		public int Quality
		{
			get { return _quality; }
			set { _quality = value; }
		}

		public override void Encode(RenderTargetBitmap bmp, string filename)
		{
			// The setter accepts any int, so the value is clamped here; for example, 0 encodes at
			// 1 and 150 encodes at 100.
			var encoder = new JpegBitmapEncoder { QualityLevel = Math.Clamp(Quality, 1, 100) };
			encoder.Frames.Add(BitmapFrame.Create(bmp));
			filename += ".jpg";
			using Stream stream = File.Create(filename);
			encoder.Save(stream);
		}
	}
}
