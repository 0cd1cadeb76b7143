/*
 * Editable model of one gradient stop that converts to a frozen WPF GradientStop and back. It also
 * keeps CMYK authored values alongside the colour when the current project defaults to CMYK.
 */
using Velmetix.Core;
using System.Windows.Media;

namespace Cocktail.Model.BrushModel
{
	[Serializable]
	[Identifier("Identifier", Default = "GradientStop*")]
	public class GradientStop : ModelBase
	{
		[ColorProperty("Color")]
		public System.Windows.Media.Color Color { get; set; } = System.Windows.Media.Colors.Black;

		public GradientStop()
		{
			// Runs after the property initializers, so Color is still black here and the authored
			// values describe black; the conversion from a WPF stop calls RefreshAuthored again
			// after setting the real colour.
			this.CmykAuthored = Globals.Instance?.CurrentProject?.DefaultColorSpace == ProjectColorSpace.Cmyk;
			RefreshAuthored();
		}

		private void RefreshAuthored()
		{
			// Leaves the authored values untouched when the stop is not CMYK-authored or when the
			// conversion yields no value.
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

		[Property("")]
		public string Identifier { get; set; }

		[FloatProperty("Stop", Min = 0, Max = 1)]
		public double Stop { get; set; }

		public bool CmykAuthored { get; set; }

		public double AuthoredC { get; set; }

		public double AuthoredM { get; set; }

		public double AuthoredY { get; set; }

		public double AuthoredK { get; set; }

		// Add custom conversion operators
		public static implicit operator System.Windows.Media.GradientStop(GradientStop rhs)
		{
			var stop = new System.Windows.Media.GradientStop(rhs.Color, rhs.Stop);
			stop.Freeze();
			return stop;
		}
		public static implicit operator GradientStop(System.Windows.Media.GradientStop rhs)
		{
			var model = new GradientStop
			{
				Stop = rhs.Offset,
				Color = rhs.Color
			};
			model.RefreshAuthored();
			return model;
		}
	}
}
