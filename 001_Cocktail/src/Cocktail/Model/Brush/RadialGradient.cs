/*
 * Brush model for a radial gradient, made of an origin, a center, two radii and a stop collection,
 * that converts to a frozen RadialGradientBrush and back. As in the linear model, changes raised
 * by the points or stops, and any addition or removal in the stop collection, are forwarded as
 * brush parameter changes.
 */
using Velmetix.Core;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Cocktail.Model.BrushModel
{
	public class RadialGradient : BrushModel
	{
		private PointModel m_origin;
		private PointModel m_center;
		private double m_radiusX = 1;
		private double m_radiusY = 1;
		private ObservableCollection<GradientStop> m_gradientStops = new ObservableCollection<GradientStop>();
		
		public RadialGradient() : base()
		{
			foreach( var stop in this.GradientStops)
			{
				stop.PropertyChanged += BrushModel_PropertyChanged;
			}
			this.GradientStops.CollectionChanged += GradientStops_CollectionChanged;
			// With center at 0.5 and radii of 1 in the brush's default bounding-box-relative
			// units, the ellipse spans -0.5 to 1.5 on each axis, so even the corners, about 0.71
			// from the center, lie inside it.
			m_origin = new PointModel() { X = 0.5, Y = 0.5 };
			m_origin.PropertyChanged += BrushModel_PropertyChanged;
			m_center = new PointModel() { X = 0.5, Y = 0.5 };
			m_center.PropertyChanged += BrushModel_PropertyChanged;
		}

		[PointProperty("Origin", MaxX = 1, MaxY = 1)]
		public PointModel Origin
		{
			get
			{
				return m_origin;
			}
			set
			{
				// Moving the subscription from the old point to the new one keeps only the
				// attached point driving brush rebuilds.
				if (m_origin != null)
				{
					m_origin.PropertyChanged -= BrushModel_PropertyChanged;
				}
				m_origin = value;
				m_origin.PropertyChanged += BrushModel_PropertyChanged;
			}
		}

		[PointProperty("Center", MaxX = 1, MaxY = 1)]
		public PointModel Center
		{
			get
			{
				return m_center;
			}
			set
			{
				if (m_center != null)
				{
					m_center.PropertyChanged -= BrushModel_PropertyChanged;
				}
				m_center = value;
				m_center.PropertyChanged += BrushModel_PropertyChanged;
			}
		}

		[FloatProperty("Radius X", Min = 0, Max = 1)]
		public double RadiusX
		{
			get
			{
				return m_radiusX;
			}
			set
			{
				m_radiusX = value;
			}
		}

		[FloatProperty("Radius Y", Min = 0, Max = 1)]
		public double RadiusY
		{
			get
			{
				return m_radiusY;
			}
			set
			{
				m_radiusY = value;
			}
		}

		[CollectionProperty("Gradient Stops", typeof(GradientStop))]
		public ObservableCollection<GradientStop> GradientStops
		{
			get
			{
				return m_gradientStops;
			}
			set
			{
				m_gradientStops = value;
			}
		}

		// Add custom conversion operators
		public static implicit operator Brush(RadialGradient rhs)
		{
			// Copies each stop's colour and offset into new WPF stops and the points into value
			// Points before freezing, so the brush is independent of later edits to this model.
			GradientStopCollection gradientStopCollection = new GradientStopCollection();
			foreach (var stop in rhs.GradientStops)
			{
				gradientStopCollection.Add( new System.Windows.Media.GradientStop(stop.Color, stop.Stop));
			}
			System.Windows.Media.RadialGradientBrush radialGradientBrush = new System.Windows.Media.RadialGradientBrush(gradientStopCollection)
			{
				Center = (System.Windows.Point)rhs.Center,
				GradientOrigin = (System.Windows.Point)rhs.Origin,
				RadiusX = rhs.RadiusX,
				RadiusY = rhs.RadiusY
			};
			radialGradientBrush.Freeze();
			return radialGradientBrush;
		}
		public static implicit operator RadialGradient(System.Windows.Media.RadialGradientBrush rhs)
		{
			var newModel = new RadialGradient
			{
				Center = rhs.Center,
				Origin = rhs.GradientOrigin,
				RadiusX = rhs.RadiusX,
				RadiusY = rhs.RadiusY
			};

			// The cast uses GradientStop's implicit conversion, which recomputes authored CMYK
			// from the stop colour; adding the stop to the collection subscribes it.
			foreach (var stop in rhs.GradientStops)
			{
				GradientStop newStop = (GradientStop)stop;
				newModel.GradientStops.Add(newStop);
			}
			return newModel;
		}

		private void GradientStops_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Unhooks removed stops and hooks added ones so only stops in the collection trigger
			// rebuilds, then signals one change for the edit.
			if (e.OldItems != null)
			{
				foreach (GradientStop stop in e.OldItems)
				{
					stop.PropertyChanged -= BrushModel_PropertyChanged;
				}
			}
			if (e.NewItems != null)
			{
				foreach (GradientStop stop in e.NewItems)
				{
					stop.PropertyChanged += BrushModel_PropertyChanged;
				}
			}
			OnBrushParamsChanged();
		}
	}
}
