/*
 * Serializable settings for rulers, the grid, snapping, rotation snap, the set library view mode
 * and the PDF render cache. Each setting carries an attribute that gives its display name and
 * editor.
 */
using System;
using System.Windows.Media;
using Velmetix.Core;
using Cocktail.Model.BrushModel;
using Cocktail.View;
using System.Xml.Serialization;

namespace Cocktail.Model
{
	[Serializable]
	public class Config : ModelBase
	{
		[Property("")]
		public string Name { get; set; } = "Cocktail";

		[EnumProperty("Ruler Alignment", typeof(RulerAlignmentMode))]
		public RulerAlignmentMode RulerAlignment { get; set; } = RulerAlignmentMode.Parent;

		[UnitProperty("Grid Spacing")]
		public double GridSpacing { get; set; } = 100.0;

		[EnumProperty("Grid Alignment", typeof(GridAlignmentMode))]
		public GridAlignmentMode GridAlignment { get; set; } = GridAlignmentMode.Parent;

		[BrushProperty("Grid Color", SolidColorOnly = true)]
		public BrushHolder GridColor { get; set; } = Brushes.Black;

		[Property("Show Rulers", Editor = "BooleanTemplate")]
		public bool ShowRulers { get; set; }

		[Property("Show Grid", Editor = "BooleanTemplate")]
		public bool ShowGrid { get; set; }

		/// <summary>
		/// Dependant ties this option to ShowGrid being true.
		/// </summary>
		[Property("Snap To Grid", Editor = "BooleanTemplate"), Dependant("ShowGrid", true)]
		public bool SnapToGrid { get; set; }

		[FloatProperty("Rotation Snap")]
		public double RotationSnap { get; set; } = 1.0;

		[EnumProperty("Set Library View Mode", typeof(SetLibraryViewMode))]
		public SetLibraryViewMode SetLibraryViewMode { get; set; }

		/// <summary>
		/// Values from 0 to 1048576 MB are accepted, but the slider reaches only 8192, so larger
		/// values lie beyond the slider.
		/// </summary>
		[RangedIntProperty("PDF Render Cache (MB)", Min = 0, Max = 1048576, SliderMax = 8192, LowRate = 64, HighRate = 512)]
		public int PdfRenderCacheMB { get; set; } = 256;
	}
}
