/*
 * Brush model for a single colour that converts to a frozen SolidColorBrush and back. It stores
 * CMYK authored values beside the colour when the project's default colour space is CMYK.
 */
using Velmetix.Core;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Cocktail.Model.BrushModel
{
	public class SolidColor : BrushModel
	{
		private System.Windows.Media.Color m_color = System.Windows.Media.Colors.Black;

		[ColorProperty("Color")]
		public System.Windows.Media.Color Color
		{
			get
			{
				return m_color;
			}
			set
			{
				m_color = value;
			}
		}


		public bool CmykAuthored { get; set; } = false;

		public double AuthoredC { get; set; } = 0;

		public double AuthoredM { get; set; } = 0;

		public double AuthoredY { get; set; } = 0;

		public double AuthoredK { get; set; } = 0;

		public SolidColor()
		{
			// Color is still black here, so any authored values describe black until the
			// conversion operator refreshes them after setting the real colour.
			this.CmykAuthored = Globals.Instance?.CurrentProject?.DefaultColorSpace == ProjectColorSpace.Cmyk;
			RefreshAuthored();
		}

		private void RefreshAuthored()
		{
			// Only CMYK-authored colours get values, and only when the conversion returns one;
			// otherwise the previous authored values stay.
			if (!this.CmykAuthored) return;
			var cmyk = CmykConversion.RgbToAuthoredCmyk(this.Color);
			if (cmyk.HasValue)
			{
				(double c, double m, double y, double k) = cmyk.Value;
				this.AuthoredC = c;
				this.AuthoredM = m;
				this.AuthoredY = y;
				this.AuthoredK = k;
			}
		}

		// Add custom conversion operators
		public static implicit operator Brush(SolidColor rhs)
		{
			var brush = new SolidColorBrush(rhs.Color);
			brush.Freeze();
			return brush;
		}

		public static implicit operator SolidColor(System.Windows.Media.SolidColorBrush rhs)
		{
			var newBrush = new SolidColor
			{
				Color = rhs.Color
			};
			newBrush.RefreshAuthored();
			return newBrush;
		}
	}
}
