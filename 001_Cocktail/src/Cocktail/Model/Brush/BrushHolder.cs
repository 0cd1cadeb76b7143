/*
 * Holds one brush model per brush type and exposes the selected model together with the WPF Brush
 * built from it. Choosing BrushType picks the stored model for that type. Assigning
 * CurrentBrushModel rewires its BrushParamsChanged subscription, records the matching type and
 * regenerates Brush, so any later edit to that model's parameters rebuilds Brush and raises its
 * change notification. Models for unselected types stay in the dictionary, so switching back keeps
 * their earlier settings. Copy and the implicit conversion from a WPF Brush build a new holder by
 * replacing one dictionary entry and then selecting that type.
 */
using Velmetix.Core;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace Cocktail.Model.BrushModel
{
	[Serializable]
	public class BrushHolder : ModelBase
	{
		private BrushType m_brushType;
		private BrushModel m_currentBrushModel;
		
		public BrushHolder()
		{
			// Every brush type gets a default model up front, because the BrushType setter indexes
			// the dictionary and would throw KeyNotFoundException on a missing type.
			this.BrushModels.Add(BrushType.SolidColor, new SolidColor());
			this.BrushModels.Add(BrushType.LinearGradient, new LinearGradient());
			this.BrushModels.Add(BrushType.RadialGradient, new RadialGradient());
			this.BrushModels.Add(BrushType.Image, new Image());
			this.BrushModels.Add(BrushType.SVG, new SvgDrawing());
			this.BrushModels.Add(BrushType.Visual, new Visual());

			// Selecting SolidColor through the setter means the initial model is subscribed and
			// Brush is built before the constructor returns.
			this.BrushType = BrushType.SolidColor;
		}
		
		[EnumProperty("Brush Type", typeof(BrushType))]
		public BrushType BrushType
		{
			get
			{
				return m_brushType;
			}
			set
			{
				m_brushType = value;
				this.CurrentBrushModel = this.BrushModels[m_brushType];
				OnPropertyChanged("BrushType");
			}
		}

		[XmlElement(ElementName = "Brush")]
		[Property("")]
		public BrushModel CurrentBrushModel
		{
			get
			{
				return m_currentBrushModel;
			}
			set
			{
				// Unhooks the outgoing model first, so edits to a model that is no longer selected
				// do not rebuild Brush; the null check covers the first assignment, when nothing
				// is selected yet.
				if (m_currentBrushModel != null)
				{
					m_currentBrushModel.BrushParamsChanged -= OnBrushParamsChanged;
				}
				// A null value matches no type, leaves m_brushType as it was and stores null under
				// it, so the subscription on the next line throws.
				SetBrushBasedOnCurrentBrushModel(value);
				m_currentBrushModel.BrushParamsChanged += OnBrushParamsChanged;
				UpdateBrush();
				OnPropertyChanged("CurrentBrushModel");
			}
		}

		[XmlIgnore]
		[MediaBrushProperty("")]
		public Brush Brush { get; set; }

		[XmlIgnore]
		[Property("")]
		private Dictionary<BrushType, BrushModel> BrushModels {get; set;} = new Dictionary<BrushType, BrushModel> ();

		private void OnBrushParamsChanged()
		{
			UpdateBrush();
		}

		/// <summary>
		/// Converts the selected model through its implicit Brush operator; each type check runs in
		/// turn, and a Visual model leaves Brush null. The Brush notification is raised even when
		/// the value did not change.
		/// </summary>
		private void UpdateBrush()
		{
			SolidColor? solidColor = this.CurrentBrushModel as SolidColor;
			if (solidColor != null)
			{
				this.Brush = solidColor;
			}
			LinearGradient? linearGradient = this.CurrentBrushModel as LinearGradient;
			if (linearGradient != null)
			{
				this.Brush = linearGradient;
			}
			RadialGradient? radialGradient = this.CurrentBrushModel as RadialGradient;
			if (radialGradient != null)
			{
				this.Brush = radialGradient;
			}
			Image? image = this.CurrentBrushModel as Image;
			if (image != null)
			{
				this.Brush = image;
			}
			SvgDrawing? svgDrawing = this.CurrentBrushModel as SvgDrawing;
			if (svgDrawing != null)
			{
				this.Brush = svgDrawing;
			}
			Visual? visual = this.CurrentBrushModel as Visual;
			if (visual != null)
			{
				this.Brush = null;
			}

			OnPropertyChanged("Brush");
		}

		/// <summary>
		/// Sets the field rather than the BrushType property, because that setter assigns
		/// CurrentBrushModel and would re-enter this path. The model also replaces any earlier
		/// entry for its type; for example, assigning a new LinearGradient discards the previous
		/// linear model.
		/// </summary>
		private void SetBrushBasedOnCurrentBrushModel(BrushModel map)
		{
			if (map is SolidColor)
			{
				m_brushType = BrushType.SolidColor;
			}
			else if (map is LinearGradient)
			{
				m_brushType = BrushType.LinearGradient;
			}
			else if (map is RadialGradient)
			{
				m_brushType = BrushType.RadialGradient;
			}
			else if (map is Image)
			{
				m_brushType = BrushType.Image;
			}
			else if(map is SvgDrawing)
			{
				m_brushType = BrushType.SVG;
			}
			else if (map is Visual)
			{
				m_brushType = BrushType.Visual;
			}
			this.BrushModels[m_brushType] = map;
			this.m_currentBrushModel = this.BrushModels[m_brushType];
		}

		/// <summary>
		/// Starts from a fresh holder with default models for every type and replaces only the
		/// entry for the current type with a field-by-field copy, then selects it. The copy's other
		/// entries are defaults, not copies of this holder's unselected models.
		/// </summary>
		public BrushHolder Copy()
		{
			BrushHolder holder = new BrushHolder();
			switch(this.BrushType)
			{
				case BrushType.SolidColor:
					if (this.CurrentBrushModel is SolidColor oldSolidColor)
					{
						var newSolidColor = new SolidColor
						{
							Color = oldSolidColor.Color,
							CmykAuthored = oldSolidColor.CmykAuthored,
							AuthoredC = oldSolidColor.AuthoredC,
							AuthoredM = oldSolidColor.AuthoredM,
							AuthoredY = oldSolidColor.AuthoredY,
							AuthoredK = oldSolidColor.AuthoredK
						};
						holder.BrushModels[BrushType.SolidColor] = newSolidColor;
						holder.BrushType = BrushType.SolidColor;
					}
					break;
				case BrushType.LinearGradient:

					if (this.CurrentBrushModel is LinearGradient oldLinearGradient)
					{
						// The (Point) cast turns each PointModel into a value Point, and the
						// implicit operator turns it back into a new PointModel, so the copy
						// shares no point objects with the original.
						var newLinearGradient = new LinearGradient
						{
							Start = (Point)oldLinearGradient.Start,
							End = (Point)oldLinearGradient.End,
							GradientStops = CopyStops(oldLinearGradient.GradientStops)
						};
						holder.BrushModels[BrushType.LinearGradient] = newLinearGradient;
						holder.BrushType = BrushType.LinearGradient;
					}

					break;
				case BrushType.RadialGradient:

					if (this.CurrentBrushModel is RadialGradient oldRadialGradient)
					{
						var newRadialGradient = new RadialGradient
						{
							Center = (Point)oldRadialGradient.Center,
							Origin = (Point)oldRadialGradient.Origin,
							GradientStops = CopyStops(oldRadialGradient.GradientStops),
							RadiusX = oldRadialGradient.RadiusX,
							RadiusY = oldRadialGradient.RadiusY
						};
						holder.BrushModels[BrushType.RadialGradient] = newRadialGradient;
						holder.BrushType = BrushType.RadialGradient;
					}
					break;
				case BrushType.Image:

					if (this.CurrentBrushModel is Image oldImage)
					{
						var newImage = new Image
						{
							FileName = oldImage.FileName.Clone(),
							Stretch = oldImage.Stretch,
							TileMode = oldImage.TileMode
						};
						holder.BrushModels[BrushType.Image] = newImage;
						holder.BrushType = BrushType.Image;
					}
					break;

				case BrushType.SVG:

					if (this.CurrentBrushModel is SvgDrawing oldSvgDrawing)
					{
						var newSvgDrawing = new SvgDrawing
						{
							FileName = oldSvgDrawing.FileName.Clone(),
							Stretch = oldSvgDrawing.Stretch,
							TileMode = oldSvgDrawing.TileMode
						};
						holder.BrushModels[BrushType.SVG] = newSvgDrawing;
						holder.BrushType = BrushType.SVG;
					}
					break;

				case BrushType.Visual:

					if (this.CurrentBrushModel is Visual oldVisual)
					{
						var newVisual = new Visual
						{
							LayerId = oldVisual.LayerId,
							Stretch = oldVisual.Stretch,
							TileMode = oldVisual.TileMode
						};
						holder.BrushModels[BrushType.Visual] = newVisual;
						holder.BrushType = BrushType.Visual;
					}
					break;
			}
			return holder;
		}

		/// <summary>
		/// Creates new GradientStop instances with the same values, so editing a stop in the copy
		/// leaves the original's stops untouched; copying the authored fields overrides what each
		/// new stop's constructor computed.
		/// </summary>
		private static ObservableCollection<GradientStop> CopyStops(ObservableCollection<GradientStop> stops)
		{
			return new ObservableCollection<GradientStop>(stops.Select(a => new GradientStop
			{
				Identifier = a.Identifier, Color = a.Color, Stop = a.Stop, CmykAuthored = a.CmykAuthored,
				AuthoredC = a.AuthoredC, AuthoredM = a.AuthoredM, AuthoredY = a.AuthoredY, AuthoredK = a.AuthoredK
			}));
		}

     	// Add custom conversion operators
        public static implicit operator Brush(BrushHolder rhs)
        {
			// Returns the Brush as last built by UpdateBrush, which is null for a Visual model.
			return rhs.Brush;
        }

        /// <summary>
        /// Maps each WPF brush type to its model through that model's own implicit conversion. The
        /// model is stored before BrushType is set because the setter looks it up in the
        /// dictionary. Any other brush, including null, returns a holder with the default solid
        /// colour selected.
        /// </summary>
        public static implicit operator BrushHolder(Brush rhs)
        {
			BrushHolder newHolder = new BrushHolder();

			var solidColorBrush = rhs as System.Windows.Media.SolidColorBrush;
			if (solidColorBrush != null)
			{
				SolidColor newModel = solidColorBrush;
				newHolder.BrushModels[BrushType.SolidColor] = newModel;
				newHolder.BrushType = BrushType.SolidColor;
				return newHolder;
			}

			var linearBrush = rhs as System.Windows.Media.LinearGradientBrush;
			if (linearBrush != null)
			{
				LinearGradient newModel = linearBrush;
				newHolder.BrushModels[BrushType.LinearGradient] = newModel;
				newHolder.BrushType = BrushType.LinearGradient;
				return newHolder;
			}

			var radialBrush = rhs as System.Windows.Media.RadialGradientBrush;
			if (radialBrush != null)
			{
				RadialGradient newModel = radialBrush;
				newHolder.BrushModels[BrushType.RadialGradient] = newModel;
				newHolder.BrushType = BrushType.RadialGradient;
				return newHolder;
			}

			var imageBrush = rhs as System.Windows.Media.ImageBrush;
			if (imageBrush != null)
			{
				Image newModel = imageBrush;
				newHolder.BrushModels[BrushType.Image] = newModel;
				newHolder.BrushType = BrushType.Image;
				return newHolder;
			}

			var drawingBrush = rhs as System.Windows.Media.DrawingBrush;
			if (drawingBrush != null)
			{
				SvgDrawing newModel = drawingBrush;
				newHolder.BrushModels[BrushType.SVG] = newModel;
				newHolder.BrushType = BrushType.SVG;
				return newHolder;
			}

			return newHolder;
        }
		
	}

}
