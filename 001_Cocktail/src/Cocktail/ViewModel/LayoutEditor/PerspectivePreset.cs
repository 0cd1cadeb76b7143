namespace Cocktail.ViewModel.LayoutEditor
{
	/// <summary>
	/// A perspective warp that scales each row (or column) about the midline of the
	/// target box by a factor that changes linearly across the perpendicular axis,
	/// turning the box into a trapezoid. Amount sets how steep the taper is and its
	/// sign picks which side narrows.
	/// </summary>
	public class PerspectivePreset : WarpPreset
	{
		private double _amount;
		/// <summary>
		/// The range -100..100 maps to a slope of -1..+1. At either end, one edge of the box scales
		/// by zero and collapses onto the midline, which makes the trapezoid a triangle.
		/// </summary>
		[Cocktail.Model.RangedFloatProperty("Amount", Min = -100, Max = 100, Step = 5)]
		public double Amount
		{
			get { return _amount; }
			set { _amount = value; }
		}
		
		private WarpAxis _orientation;
		[Velmetix.Core.EnumProperty("Orientation", typeof(WarpAxis))]
		public WarpAxis Orientation
		{
			get { return _orientation; }
			set { _orientation = value; }
		}
		
		public PerspectivePreset()
		{
		}
		
		public override string Name
		{
			get { return "Perspective X/Y"; }
		}
		
		public override System.Windows.Point Position(double u, double v, double width, double height)
		{
			// Slope in [-1, +1]: magnitude sets how steeply the trapezoid tapers,
			// sign picks which side narrows.
			double k = Amount / 100.0;
			
			//   Horizontal: x' = cx + (x - cx) * (1 + k * (2v - 1))
			//               the row at v = 0 is scaled by (1 - k), the row at v = 1 by (1 + k).
			//   Vertical:   y' = cy + (y - cy) * (1 + k * (2u - 1))
			//               the column at u = 0 is scaled by (1 - k), the column at u = 1 by (1 + k).
			if (Orientation == WarpAxis.Horizontal) {
				double cx = width / 2.0;
				// Only x moves; y stays v * height. Example: Amount 50 and width 200 give k = 0.5
				// and cx = 100. At v = 0 and u = 0, x = 100 - 100 * 0.5 = 50. At v = 1 and u = 0,
				// x = 100 - 100 * 1.5 = -50, outside the box.
				return new System.Windows.Point(cx + (u * width - cx) * (1.0 + k * (2 * v - 1)), v * height);
			} else {
				// Any Orientation other than Horizontal takes this branch and tapers along y.
				double cy = height / 2.0;
				return new System.Windows.Point(u * width, cy + (v * height - cy) * (1.0 + k * (2 * u - 1)));
			}
		}
	}
}
