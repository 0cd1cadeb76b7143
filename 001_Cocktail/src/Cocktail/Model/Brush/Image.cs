/*
 * Brush model for a bitmap file that holds the file path, stretch and tile settings and converts
 * to a frozen ImageBrush. Changes raised by the FilePath object are forwarded as brush parameter
 * changes.
 */
using Velmetix.Core;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Cocktail.Model.BrushModel
{
	public class Image : BrushModel
	{
		private System.Windows.Media.Stretch m_stretch;
		/// <summary>
		/// The stretch field starts at the enum default, Stretch.None, while tiling starts as Tile.
		/// </summary>
		private System.Windows.Media.TileMode m_tileMode = System.Windows.Media.TileMode.Tile;
		private FilePath m_fileName = new FilePath();

		public Image() : base()
		{
			this.FileName.PropertyChanged += BrushModel_PropertyChanged;
		}

		[FilePathProperty("Image", Filter = "Image Files|*.bmp;*.jpg;*.png;*.gif;*.tiff;*.ico;*.wdp|All Files|*.*", OpenMode = true)]
		public FilePath FileName
		{ 
			get
			{
				return m_fileName;
			}
			set
			{
				// Moves the change subscription from the old path object to the new one, so only
				// the current path drives brush rebuilds.
				if (m_fileName != null)
				{
					m_fileName.PropertyChanged -= BrushModel_PropertyChanged;
				}
				m_fileName = value;
				m_fileName.PropertyChanged += BrushModel_PropertyChanged;
			}
		}

		[EnumProperty("Stretch", typeof(System.Windows.Media.Stretch))]
		public System.Windows.Media.Stretch Stretch
		{
			get
			{
				return m_stretch;
			}
			set
			{
				m_stretch = value;
			}
		}

		[EnumProperty("Tile Mode", typeof(System.Windows.Media.TileMode))]
		public System.Windows.Media.TileMode TileMode
		{
			get
			{
				return m_tileMode;
			}
			set
			{
				m_tileMode = value;
			}
		}

		public static implicit operator Brush(Image rhs)
		{
			// With no path, or with a path whose file is missing (which is logged), the result is
			// an empty frozen ImageBrush instead of an exception.
			if (string.IsNullOrEmpty(rhs.FileName.FullPath))
			{
				var imageBrush = new ImageBrush();
				imageBrush.Freeze();
				return imageBrush;
			}
			else
			{
				if (!rhs.FileName.FileExists)
				{
					Globals.Instance.Log.Error("Could not find image file \"" + rhs.FileName.RelativePath + "\".");
					var blankImageBrush = new ImageBrush();
					blankImageBrush.Freeze();
					return blankImageBrush;
				}
				BitmapImage lSource = new BitmapImage();
				lSource.BeginInit();
				lSource.UriSource = new Uri(rhs.FileName.FullPath);
				lSource.EndInit();

				if (lSource.CanFreeze)
				{
					lSource.Freeze();
				}

				var targetTileBrush = new ImageBrush(lSource)
				{
					Stretch = rhs.Stretch,
					TileMode = rhs.TileMode
				};
				// When tiling, the viewport is set in absolute units to the image's own width and
				// height, so one tile shows the image at its size: a source reporting 64 by 32
				// gives a tile of Rect(0, 0, 64, 32).
				if (rhs.TileMode != System.Windows.Media.TileMode.None)
				{
					targetTileBrush.ViewportUnits = System.Windows.Media.BrushMappingMode.Absolute;
					targetTileBrush.Viewport = new Rect(0, 0, targetTileBrush.ImageSource.Width, targetTileBrush.ImageSource.Height);
				}
				targetTileBrush.Freeze();
				return targetTileBrush;
			}
		}

		// Add custom conversion operators
		public static implicit operator Image(System.Windows.Media.ImageBrush rhs)
		{
			return new Image
			{
				FileName = rhs.ImageSource == null ? new FilePath() : (FilePath)rhs.ImageSource.ToString(),
				Stretch = rhs.Stretch,
				TileMode = rhs.TileMode
			};
		}
	}
}
