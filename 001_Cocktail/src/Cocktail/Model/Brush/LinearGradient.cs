/*
 * Brush model for a linear gradient, made of start and end points plus a collection of stops, that
 * converts to a frozen LinearGradientBrush and back. Changes raised by the points or by any stop
 * in the collection, and additions or removals of stops, are all forwarded as brush parameter
 * changes.
 */
using Velmetix.Core;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Cocktail.Model.BrushModel
{
	public class LinearGradient : BrushModel
	{
		private PointModel m_start;
		private PointModel m_end;
		private ObservableCollection<GradientStop> m_gradientStops = new ObservableCollection<GradientStop>();

		public LinearGradient() : base()
		{
			foreach (var stop in this.GradientStops)
			{
				stop.PropertyChanged += BrushModel_PropertyChanged;
			}
			this.GradientStops.CollectionChanged += GradientStops_CollectionChanged;
			// Defaults run from (0,0) to (1,1), a top-left to bottom-right diagonal in the brush's
			// default bounding-box-relative coordinates, matching the 0 to 1 range on the point
			// properties.
			m_start = new PointModel() { X = 0, Y = 0 };
			m_start.PropertyChanged += BrushModel_PropertyChanged;
			m_end = new PointModel() { X = 1, Y = 1 };
			m_end.PropertyChanged += BrushModel_PropertyChanged;
		}

		[PointProperty("Start", MaxX = 1, MaxY = 1)]
		public PointModel Start
		{
			get
			{
				return m_start;
			}
			set
			{
				// Unsubscribing the old point stops edits to a detached point from rebuilding the
				// brush.
				if (m_start != null)
				{
					m_start.PropertyChanged -= BrushModel_PropertyChanged;
				}
				m_start = value;
				m_start.PropertyChanged += BrushModel_PropertyChanged;
			}
		}

		[PointProperty("End", MaxX = 1, MaxY = 1)]
		public PointModel End
		{
			get
			{
				return m_end;
			}
			set
			{
				if (m_end != null)
				{
					m_end.PropertyChanged -= BrushModel_PropertyChanged;
				}
				m_end = value;
				m_end.PropertyChanged += BrushModel_PropertyChanged;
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
		public static implicit operator Brush(LinearGradient rhs)
		{
			// Builds fresh WPF stops from each model stop's colour and offset, so the frozen brush
			// shares nothing with the editable model.
			GradientStopCollection gradientStopCollection = new GradientStopCollection();
			foreach (var stop in rhs.GradientStops)
			{
				gradientStopCollection.Add(new System.Windows.Media.GradientStop(stop.Color, stop.Stop));
			}
			System.Windows.Media.LinearGradientBrush linearGradientBrush = new System.Windows.Media.LinearGradientBrush(gradientStopCollection, rhs.Start, rhs.End);
			linearGradientBrush.Freeze();
			return linearGradientBrush;
		}

		public static implicit operator LinearGradient(System.Windows.Media.LinearGradientBrush rhs)
		{
			var newModel = new LinearGradient
			{
				Start = rhs.StartPoint,
				End = rhs.EndPoint
			};
			// Each WPF stop goes through GradientStop's implicit conversion, and adding it to the
			// collection fires CollectionChanged, which subscribes the new stop.
			foreach (var stop in rhs.GradientStops)
			{
				GradientStop newStop = stop;
				newModel.GradientStops.Add(newStop);
			}
			return newModel;
		}

		private void GradientStops_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Keeps only the stops currently in the collection subscribed, then reports the change
			// once for the whole collection edit.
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
