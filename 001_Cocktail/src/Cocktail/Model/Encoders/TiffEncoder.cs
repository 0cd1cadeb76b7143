/*
 * Writes a rendered bitmap as a TIFF in one of two ways. By default it is written as plain RGB
 * through the WPF encoder. When ExportCMYK is set, it is converted to CMYK through ImageMagick
 * with the chosen ICC profile, rendering intent and black point compensation. The three CMYK
 * settings depend on ExportCMYK being true and are read only on that path.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Cocktail.Model.Export;
using Velmetix.Core;

namespace Cocktail.Model.Encoders
{
	public class TiffEncoder : ImageEncoder
	{
		private bool _exportCmyk;
		private FilePath _colorProfile = new();
		private CmykRenderingIntent _renderingIntent = CmykRenderingIntent.RelativeColorimetric;
		private bool _blackPointCompensation = true;

		public TiffEncoder()
		{

		}

		[Property("Export CMYK", Editor = "BooleanTemplate")]
		public bool ExportCMYK
		{
			get { return _exportCmyk; }
			set { _exportCmyk = value; }
		}

		[Dependant(nameof(ExportCMYK), true)]
		[FilePathProperty("Color Profile", Filter = "Color Profiles|*.icc;*.icm|All Files|*.*", OpenMode = true, DefaultDirectory = "ColorProfiles")]
		public FilePath ColorProfile
		{
			get { return _colorProfile; }
			set { _colorProfile = value; }
		}

		[EnumProperty("Rendering Intent", typeof(CmykRenderingIntent))]
		[Dependant(nameof(ExportCMYK), true)]
		public CmykRenderingIntent RenderingIntent
		{
			get { return _renderingIntent; }
			set { _renderingIntent = value; }
		}

		[Property("Black Point Compensation", Editor = "BooleanTemplate")]
		[Dependant(nameof(ExportCMYK), true)]
		public bool BlackPointCompensation
		{
			get { return _blackPointCompensation; }
			set { _blackPointCompensation = value; }
		}

		public override void Encode(RenderTargetBitmap bmp, string filename)
		{
			filename += ".tif";

			if (ExportCMYK)
			{
				// An empty relative path means no profile was chosen, so null is passed and the
				// converter falls back to a plain CMYK color-space conversion.
				var profilePath = string.IsNullOrEmpty(ColorProfile.RelativePath)
					? null
					: ColorProfile.FullPath;
				using var magick = ColorManagedExporter.ToCmyk(bmp, profilePath, RenderingIntent, BlackPointCompensation);
				magick.Write(filename, ImageMagick.MagickFormat.Tiff);
				// Returns early so the WPF encoder below does not write over the file that was
				// just written.
				return;
			}

			var encoder = new TiffBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bmp));

			using var fs = File.Create(filename);
			encoder.Save(fs);
		}
	}
}
