/*
 * Editable point with X and Y values that converts implicitly to and from System.Windows.Point.
 * This lets brush models use a point object in the property editor and a plain value when building
 * WPF brushes.
 */
using Velmetix.Core;
using System.Windows;
using System.Xml.Serialization;

namespace Cocktail.Model.BrushModel
{
	public class PointModel : ModelBase
	{
		private double m_x;
		private double m_y;

		public PointModel() : base()
		{
		}

		[FloatProperty("X")]
		public double X
		{
			get
			{
				return m_x;
			}
			set
			{
				m_x = value;
			}
		}

		[FloatProperty("Y")]
		public double Y
		{
			get
			{
				return m_y;
			}
			set
			{
				m_y = value;
			}
		}

		// Add custom conversion operators
		public static implicit operator System.Windows.Point(PointModel rhs)
		{
			return new System.Windows.Point(rhs.X, rhs.Y);
		}
		public static implicit operator PointModel(System.Windows.Point rhs)
		{
			PointModel map = new PointModel
			{
				X = rhs.X,
				Y = rhs.Y
			};
			return map;
		}
	}
}
