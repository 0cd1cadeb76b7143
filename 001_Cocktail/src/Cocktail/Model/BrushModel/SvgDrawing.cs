/*
 * A brush model that names an SVG file and holds stretch and tile settings. Casting it to a WPF
 * Brush reads and renders the file on every cast. Casting a DrawingBrush back to it keeps only the
 * layout settings. Changes to the file path reach the model's change handler through the
 * constructor's subscription.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Velmetix.Core;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace Cocktail.Model.BrushModel
{
	// Stores the path of an SVG file and converts it at draw time to a DrawingBrush.
	public class SvgDrawing : BrushModel
	{
		public SvgDrawing()
		{
			// Subscribes to the FilePath object created by the property initializer, so edits to
			// that object's path raise BrushModel_PropertyChanged.
			FileName.PropertyChanged += new PropertyChangedEventHandler(BrushModel_PropertyChanged);
		}

		[FilePathProperty("SvgDrawing", Filter = "Svg Files|*.svg|All Files|*.*", OpenMode = true)]
		public FilePath FileName { get; set; } = new FilePath();

		[EnumProperty("Stretch", typeof(Stretch))]
		public Stretch Stretch { get; set; }

		[EnumProperty("Tile Mode", typeof(TileMode))]
		public TileMode TileMode { get; set; } = TileMode.Tile;

		public static implicit operator Brush(SvgDrawing rhs)
		{
			// An unset path gives an empty, frozen brush and logs nothing.
			if (string.IsNullOrEmpty(rhs.FileName.FullPath))
			{
				DrawingBrush invalid = new DrawingBrush();
				invalid.Freeze();
				return invalid;
			}

			if (rhs.FileName.FileExists)
			{
				// The file is parsed and rendered anew on each conversion, and no result is
				// cached.
				DrawingGroup imageDrawing = new FileSvgReader(new WpfDrawingSettings { IncludeRuntime = true, TextAsGeometry = false }, false).Read(rhs.FileName.FullPath);
				if (imageDrawing != null)
				{
					DrawingBrush brush = new DrawingBrush(imageDrawing)
					{
						Stretch = rhs.Stretch,
						TileMode = rhs.TileMode
					};

					// When tiling, the viewport uses absolute units and matches the drawing's
					// bounds, so a 200 by 100 drawing repeats in 200 by 100 tiles.
					if (rhs.TileMode != TileMode.None)
					{
						brush.ViewportUnits = BrushMappingMode.Absolute;
						double width = imageDrawing.Bounds.Width;
						double height = imageDrawing.Bounds.Height;
						brush.Viewport = new Rect(0, 0, width, height);
					}

					brush.Freeze();
					return brush;
				}
			}
			else
				Globals.Instance.Log.Error("SVG " + (string)rhs.FileName + " not found.");

			// Reached when the file is missing or the reader returns null, and this fallback brush
			// is not frozen.
			return new DrawingBrush();
		}

		// A drawing brush does not know its SVG file: only its layout carries over.
		public static implicit operator SvgDrawing(DrawingBrush rhs)
		{
			return new SvgDrawing
			{
				Stretch = rhs.Stretch,
				TileMode = rhs.TileMode
			};
		}
	}
}
