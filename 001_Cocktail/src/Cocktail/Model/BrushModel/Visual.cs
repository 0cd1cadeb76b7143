/*
 * A brush model that points to a layer by its id string and holds stretch and tile settings. Only
 * the layer id raises a change notification.
 */
using Velmetix.Core;
using System.Windows;
using System.Windows.Media;

namespace Cocktail.Model.BrushModel
{
	public class Visual : BrushModel
	{
		public Visual()
		{ }

		[Property("Layer", Editor = "LayerSelectionTemplate", AllowRecursion = false)]
		public string LayerId
		{
			get => m_layerId;
			set
			{
				m_layerId = value;
				OnPropertyChanged("LayerId");
			}
		}

		[EnumProperty("Stretch", typeof(Stretch))]
		public Stretch Stretch { get; set; }

		[EnumProperty("Tile Mode", typeof(TileMode))]
		public TileMode TileMode { get; set; } = TileMode.Tile;

		private string m_layerId;
	}
}
