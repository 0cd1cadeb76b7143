using System;
using System.IO;
using System.Windows.Media.Imaging;
using ImageMagick;

namespace Cocktail.Model.Export
{
	// Converts rendered bitmaps to CMYK through ImageMagick with an ICC destination profile.
	public static class ColorManagedExporter
	{
		/// <summary>
		/// Builds a CMYK <see cref="MagickImage"/> out of a rendered WPF bitmap, converting to
		/// the supplied destination ICC profile with the given rendering intent. Falls
		/// back to a plain CMYK color space conversion when no destination profile is supplied.
		/// Caller owns the returned image (Dispose when finished).
		/// </summary>
		public static MagickImage ToCmyk(RenderTargetBitmap bmp, string destinationProfilePath,
			CmykRenderingIntent intent, bool blackPointCompensation, bool flattenTransparency = true)
		{
			MagickImage src = ToMagickImage(bmp);
			if (flattenTransparency)
			{
				// Transparency is composited onto white before conversion, so transparent areas
				// come out white rather than carrying alpha into the CMYK image.
				src.ColorAlpha(MagickColors.White);
			}

			ApplyDestinationProfile(src, destinationProfilePath, intent, blackPointCompensation);
			return src;
		}

		/// <summary>
		/// Converts a single RGB triple to CMYK components in [0,1] using the same code path the
		/// whole-page exports use.
		/// </summary>
		public static (double C, double M, double Y, double K) RgbToCmyk(byte r, byte g, byte b,
			string destinationProfilePath, CmykRenderingIntent intent, bool blackPointCompensation)
		{
			// A 1×1 image goes through ApplyDestinationProfile, so a single color converts the
			// same way as a whole page.
			using var src = new MagickImage(new MagickColor(r, g, b), 1, 1);
			ApplyDestinationProfile(src, destinationProfilePath, intent, blackPointCompensation);

			using var pixels = src.GetPixelsUnsafe();
			var p = pixels.GetValue(0, 0);
			// Each channel is divided by Quantum.Max to give 0–1; a channel at half of Quantum.Max
			// gives 0.5.
			return (p[0] / (double)Quantum.Max, p[1] / (double)Quantum.Max, p[2] / (double)Quantum.Max, p[3] / (double)Quantum.Max);
		}

		/// <summary>True/false from the ICC profile's color space — null when there's no
		/// readable profile at that path.</summary>
		public static bool? IsCmykProfile(string path)
		{
			// A missing file and an unreadable profile both yield null.
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return null;
			try
			{
				return new ColorProfile(path).ColorSpace == ColorSpace.CMYK;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The inverse of <see cref="RgbToCmyk"/>: builds a CMYK pixel tagged with the source profile
		/// and converts through it, returning the sRGB components. Components are 0-1.
		/// </summary>
		public static (byte R, byte G, byte B) CmykToRgb(double c, double m, double y, double k,
			string sourceProfilePath, CmykRenderingIntent intent, bool blackPointCompensation)
		{
			using var src = new MagickImage(MagickColors.White, 1, 1);
			src.ColorSpace = ColorSpace.CMYK;
			using (var pixels = src.GetPixelsUnsafe())
			{
				pixels.SetPixel(0, 0, new byte[] { Clamp8(c), Clamp8(m), Clamp8(y), Clamp8(k) });
			}

			// Without a readable source profile, a plain color space change to sRGB is used
			// instead.
			if (!string.IsNullOrEmpty(sourceProfilePath) && File.Exists(sourceProfilePath))
			{
				src.SetProfile(new ColorProfile(sourceProfilePath));
				// Intent and black-point compensation are set before the sRGB SetProfile call
				// below, because that call performs the conversion.
				src.RenderingIntent = MapIntent(intent);
				if (blackPointCompensation)
				{
					src.SetArtifact("profile:black-point-compensation", "on");
				}
				src.SetProfile(ColorProfiles.SRGB);
			}
			else
			{
				src.ColorSpace = ColorSpace.sRGB;
			}

			using var pixels2 = src.GetPixelsUnsafe();
			var p = pixels2.GetValue(0, 0);
			return (p[0], p[1], p[2]);
		}

		private static byte Clamp8(double v) => (byte)Math.Clamp(v * Quantum.Max, 0.0, Quantum.Max);

		private static void ApplyDestinationProfile(MagickImage src, string destinationProfilePath,
			CmykRenderingIntent intent, bool blackPointCompensation)
		{
			if (!string.IsNullOrEmpty(destinationProfilePath) && File.Exists(destinationProfilePath))
			{
				// Embed sRGB on an untagged canvas before converting.
				if (!src.HasProfile("icc"))
				{
					src.SetProfile(ColorProfiles.SRGB);
				}
				// Intent and black-point compensation must be set before the destination profile
				// is applied, since that SetProfile call does the conversion.
				src.RenderingIntent = MapIntent(intent);
				if (blackPointCompensation)
				{
					src.SetArtifact("profile:black-point-compensation", "on");
				}
				src.SetProfile(new ColorProfile(destinationProfilePath));
			}
			else
			{
				// With no usable destination profile, this is a plain color space change to CMYK,
				// as described on ToCmyk.
				src.ColorSpace = ColorSpace.CMYK;
			}
		}

		public static MagickImage ToMagickImage(RenderTargetBitmap bmp)
		{
			// The bitmap goes through an in-memory PNG so ImageMagick can read it with its alpha
			// intact.
			var pngEnc = new PngBitmapEncoder();
			pngEnc.Frames.Add(BitmapFrame.Create(bmp));
			using var ms = new MemoryStream();
			pngEnc.Save(ms);
			// Rewinding is needed so MagickImage reads the encoded PNG from the start.
			ms.Position = 0;
			return new MagickImage(ms);
		}

		private static RenderingIntent MapIntent(CmykRenderingIntent intent)
		{
			// Unknown values fall back to relative colorimetric, which is also TiffEncoder's
			// default.
			return intent switch
			{
				CmykRenderingIntent.Perceptual => RenderingIntent.Perceptual,
				CmykRenderingIntent.RelativeColorimetric => RenderingIntent.Relative,
				CmykRenderingIntent.Saturation => RenderingIntent.Saturation,
				CmykRenderingIntent.AbsoluteColorimetric => RenderingIntent.Absolute,
				_ => RenderingIntent.Relative,
			};
		}
	}
}
