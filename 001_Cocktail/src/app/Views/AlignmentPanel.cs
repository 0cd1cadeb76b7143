/*
 * Lays children out as a row or column of cells, one per child, and places each child inside its
 * cell by its attached panel alignment. Measure sizes the children and the panel and clips the
 * panel to that size. Arrange first calls Recalculate, which sizes each cell from the child's
 * desired size plus its Canvas offset and stores it under the child's DataContext; each child is
 * then positioned in the rectangle GetCellRect returns. Because cells are keyed by DataContext, a
 * child without one has no stored cell. HorizontalContentAlignment and VerticalContentAlignment
 * position the whole run of cells in the available space.
 */
namespace App.Views {
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Linq;

	public sealed class AlignmentPanel : Cocktail.View.AlignmentCanvas, Cocktail.View.ICellPanel {
		/// <summary>
		/// The content alignments only affect arrange, since they move the run of cells without
		/// changing any size. Orientation affects measure because it decides whether child sizes
		/// are summed or maximised.
		/// </summary>
		public static readonly System.Windows.DependencyProperty
			VerticalContentAlignmentProperty =
				System.Windows.DependencyProperty.Register(
					"VerticalContentAlignment", typeof(
						System.Windows.VerticalAlignment), typeof(
						AlignmentPanel),
					new System.Windows.FrameworkPropertyMetadata(
						System.Windows.VerticalAlignment.Top,
						System.Windows.FrameworkPropertyMetadataOptions.
							AffectsArrange));
		public static readonly System.Windows.DependencyProperty
			HorizontalContentAlignmentProperty =
				System.Windows.DependencyProperty.Register(
					"HorizontalContentAlignment", typeof(
						System.Windows.HorizontalAlignment), typeof(
						AlignmentPanel),
					new System.Windows.FrameworkPropertyMetadata(
						System.Windows.HorizontalAlignment.Left,
						System.Windows.FrameworkPropertyMetadataOptions.
							AffectsArrange));
		public static readonly System.Windows.DependencyProperty
			OrientationProperty =
				System.Windows.DependencyProperty.Register(
					"Orientation", typeof(
						System.Windows.Controls.Orientation),
					typeof(AlignmentPanel),
					new System.Windows.FrameworkPropertyMetadata(
						System.Windows.Controls.Orientation.Horizontal,
						System.Windows.FrameworkPropertyMetadataOptions.
							AffectsMeasure));

		public System.Windows.VerticalAlignment
			VerticalContentAlignment {
			get { return (System.Windows.VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
			set { SetValue(VerticalContentAlignmentProperty, value); } }
		public System.Windows.HorizontalAlignment
			HorizontalContentAlignment {
			get { return (System.Windows.HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
			set { SetValue(HorizontalContentAlignmentProperty, value); } }
		public System.Windows.Controls.Orientation
			Orientation {
			get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); } }

		/// <summary>
		/// Each child gets unlimited space. The exception is a child with no explicit Width or
		/// Height that is stretched along that axis: it gets the panel's available size there.
		/// </summary>
		protected override System.Windows.Size MeasureOverride(
			System.Windows.Size availableSize)
		{
			double height = 0;
			double width = 0;
			foreach (System.Windows.UIElement child in
				base.InternalChildren)
			{
				if (child != null)
				{
					var fe = child as System.Windows.FrameworkElement;
					var availWidth = double.PositiveInfinity;
					var availHeight = double.PositiveInfinity;
					if (fe != null)
					{
						var halign =
							Cocktail.View.AlignmentCanvas.GetHorizontalPanelAlignment(
								child);
						var valign = Cocktail.View.AlignmentCanvas.
							GetVerticalPanelAlignment(child);
						// Unlike ==, double.Equals returns true when both values are NaN, so this
						// detects a Width that was never set.
						if (fe.Width.Equals(double.NaN) &&
							halign ==
							System.Windows.HorizontalAlignment.Stretch)
						{
							availWidth = availableSize.Width;
						}
						if (fe.Height.Equals(double.NaN) &&
							valign ==
							System.Windows.VerticalAlignment.Stretch)
						{
							availHeight = availableSize.Height;
						}
					}
					System.Windows.Size childReq = new Size(
						availWidth,
						availHeight);
					child.Measure(childReq);
					// With unlimited height the panel sizes to its content unless its container
					// stretches it, in which case height stays 0 here. A vertical panel sums child
					// heights and a horizontal one takes the tallest; with a finite height the
					// panel takes all of it. Example: vertical, unbounded, children 20 and 30 high
					// give 50.
					if (availableSize.Height.Equals(
						double.PositiveInfinity))
					{
						if (base.ParentVerticalAlignment !=
							System.Windows.VerticalAlignment.Stretch)
						{
							if (this.Orientation ==
								System.Windows.Controls.
									Orientation.Vertical)
							{
								height += child.DesiredSize.Height;
							}
							else if (height < child.DesiredSize.Height)
							{
								height = child.DesiredSize.Height;
							}
						}
					}
					else
					{
						height = availableSize.Height;
					}
					// Width follows the same rules with the axes swapped: a horizontal panel sums
					// child widths and a vertical one takes the widest.
					if (availableSize.Width.Equals(
						double.PositiveInfinity))
					{
						if (base.ParentHorizontalAlignment !=
							System.Windows.HorizontalAlignment.Stretch)
						{
							if (this.Orientation ==
								System.Windows.Controls.
									Orientation.Horizontal)
							{
								width += child.DesiredSize.Width;
							}
							else if (width < child.DesiredSize.Width)
							{
								width = child.DesiredSize.Width;
							}
						}
					}
					else
					{
						width = availableSize.Width;
					}
				}
			}
			// Clipping to the measured size hides any child whose cell position or Canvas offset
			// reaches past the panel.
			Clip = new RectangleGeometry(new Rect(0, 0, width, height));
			return new System.Windows.Size(width, height);
		}

		protected override System.Windows.Size ArrangeOverride(
			System.Windows.Size finalSize)
		{
			// Cells must be rebuilt from the final size before any child is placed, because
			// GetCellRect below reads them.
			Recalculate(
				finalSize.Width,
				finalSize.Height);
			foreach (System.Windows.UIElement child in
				base.InternalChildren)
			{
				var fe = child as System.Windows.FrameworkElement;
				if (fe != null)
				{
					// A child whose DataContext has no stored cell gets an empty Rect at 0,0, so
					// it is placed relative to the panel's corner.
					var r = GetCellRect(fe.DataContext);
					double width = child.DesiredSize.Width;
					double height = child.DesiredSize.Height;
					double x = 0;
					double y = 0;
					var halign =
						Cocktail.View.AlignmentCanvas.GetHorizontalPanelAlignment(
							child);
					System.Windows.VerticalAlignment valign =
						Cocktail.View.AlignmentCanvas.GetVerticalPanelAlignment(
							child);
					// Horizontal placement starts from the desired width. Stretch takes the cell
					// width, Left uses the cell's left edge, Right its right edge minus the child
					// width, and Center the middle. Example: cell X 100, width 80 and a 20-wide
					// child give x = 160 for Right and 130 for Center.
					if (halign ==
						System.Windows.HorizontalAlignment.Stretch &&
						width < finalSize.Width)
					{
						width = r.Width;
					}
					if (halign ==
						System.Windows.HorizontalAlignment.Left)
					{
						x = r.X;
					}
					if (halign ==
						System.Windows.HorizontalAlignment.Right)
					{
						x = r.X + r.Width - child.DesiredSize.Width;
					}
					if (halign ==
						System.Windows.HorizontalAlignment.Right)
					{
						x = r.X + r.Width - child.DesiredSize.Width;
					}
					if (halign ==
						System.Windows.HorizontalAlignment.Center)
					{
						x = r.X + r.Width * .5f - child.DesiredSize.Width *
							.5f;
					}
					if (halign ==
						System.Windows.HorizontalAlignment.Stretch)
					{
						width = r.Width;
					}
					// Vertical placement follows the same rules: Top uses the cell's top, Bottom
					// its bottom minus the child height, Center the middle. In a horizontal panel
					// every cell spans the full height, so these align children within the panel.
					if (valign ==
						System.Windows.VerticalAlignment.Stretch &&
						height < finalSize.Height)
					{
						height = r.Height;
					}
					if (valign ==
						System.Windows.VerticalAlignment.Top)
					{
						y = r.Y;
					}
					else if (valign ==
						System.Windows.VerticalAlignment.Bottom)
					{
						y = r.Height - child.DesiredSize.Height + r.Y;
					}
					if (valign ==
						System.Windows.VerticalAlignment.Center)
					{
						y = r.Height * .5f - child.DesiredSize.Height *
							.5f + r.Y;
					}
					// The Canvas offset is added again on top of the cell position, after the
					// offset has already widened or narrowed the cell in Recalculate. An unset
					// offset is NaN and counts as 0.
					x += double.IsNaN(System.Windows.Controls.Canvas.GetLeft(child)) ? 0 : System.Windows.Controls.Canvas.GetLeft(child);
					y += double.IsNaN(System.Windows.Controls.Canvas.GetTop(child)) ? 0 : System.Windows.Controls.Canvas.GetTop(child);
					Rect frect = new System.Windows.Rect(
						x,
						y,
						width,
						height);
					child.Arrange(frect);
				}
			}
			return finalSize;
		}

		/// <summary>
		/// Builds one cell per non-null child. Along the layout axis a cell is the child's desired
		/// size plus its Canvas offset, floored at 0; across the axis it takes the full available
		/// size. The cells are then laid end to end from a start set by the content alignment, and
		/// each is stored under its child's DataContext.
		/// </summary>
		void Recalculate(
			double availableWidth,
			double availableHeight)
		{
			double width = 0;
			double height = 0;
			_rects.Clear();

			List<System.Windows.Size> rectList = new
				List<System.Windows.Size>();
			foreach (System.Windows.UIElement child in
				InternalChildren)
			{
				if (child != null)
				{
					double childLeft = double.IsNaN(GetLeft(child)) ? 0 : GetLeft(child);
					double childTop = double.IsNaN(GetTop(child)) ? 0 : GetTop(child);
					double childWidth = child.DesiredSize.Width;
					double childHeight = child.DesiredSize.Height;
					if (HorizontalContentAlignment ==
						HorizontalAlignment.Right)
					{
						// With Right or Bottom content alignment the offset is negated, so a
						// positive offset shrinks the cell. Example: Left 10 and width 50 give a
						// 60-wide cell under Left alignment and 40 under Right.
						childLeft *= -1;
					}
					if (VerticalContentAlignment ==
						VerticalAlignment.Bottom)
					{
						childTop *= -1;
					}
					if (this.Orientation == Orientation.Horizontal)
					{
						rectList.Add(
							new System.Windows.Size(
								System.Math.Max(0, childLeft + childWidth),
								availableHeight));
					}
					else
					{
						rectList.Add(
							new System.Windows.Size(
								availableWidth,
								System.Math.Max(0, childTop + childHeight)));
					}
				}
			}

			if (this.Orientation == Orientation.Horizontal)
			{
				double startLeft = 0;
				width = rectList.
					Aggregate(0d, ((x, y) => x + y.Width));
				switch (HorizontalContentAlignment)
				{
					case HorizontalAlignment.Left:
						startLeft = 0;
						break;
					case HorizontalAlignment.Right:
						// Right puts the run flush with the right edge and Center splits the
						// leftover space evenly; Left and Stretch start at 0. Example: available
						// 300 and cells totalling 200 start at 100 for Right and 50 for Center. A
						// run wider than the space gets a negative start.
						startLeft = availableWidth - width;
						break;
					case HorizontalAlignment.Center:
						startLeft = availableWidth * 0.5 - width * 0.5;
						break;
				}
				double left = startLeft;
				int index = 0;
				foreach (object childobj in this.InternalChildren)
				{
					var fe = childobj as System.Windows.FrameworkElement;
					if (fe != null)
					{
						// A child without a DataContext still advances the position but stores no
						// cell; a later child with the same DataContext overwrites the earlier
						// cell.
						if (fe.DataContext != null)
							_rects[fe.DataContext] = new System.Windows.Rect(
								left,
								0,
								rectList[index].Width,
								rectList[index].Height);
						left += rectList[index].Width;
						index++;
					}
				}
			}
			else
			{
				// Same scheme on the vertical axis: Bottom starts at availableHeight minus the
				// total height, Center at half the leftover, and Top or Stretch at 0.
				double startTop = 0;
				height = rectList.
					Aggregate(0d, ((x, y) => x + y.Height));
				switch (VerticalContentAlignment)
				{
					case VerticalAlignment.Top:
						startTop = 0;
						break;
					case VerticalAlignment.Bottom:
						startTop = availableHeight - height;
						break;
					case VerticalAlignment.Center:
						startTop = availableHeight * 0.5 - height * 0.5;
						break;
				}
				double top = startTop;
				int index = 0;
				foreach (object childobj in this.InternalChildren)
				{
					var fe = childobj as System.Windows.FrameworkElement;
					if (fe != null)
					{
						if (fe.DataContext != null)
							_rects[fe.DataContext] = new System.Windows.Rect(
								0,
								top,
								rectList[index].Width,
								rectList[index].Height);
						top += rectList[index].Height;
						index++;
					}
				}
			}
		}

		/// <summary>
		/// Cell rectangles from the last arrange pass, keyed by child DataContext; Recalculate
		/// clears and rebuilds them each time.
		/// </summary>
		private readonly Dictionary<
			object,
			System.Windows.Rect> _rects =
				new Dictionary<
					object,
					System.Windows.Rect>();

		/// <summary>
		/// Returns the stored cell for a DataContext, or an empty Rect at 0,0 for null or unknown
		/// ones. The result reflects only the most recent arrange pass.
		/// </summary>
		public Rect GetCellRect(object o)
		{
			Rect r;
			return o != null && _rects.TryGetValue(o, out r) ? r : new Rect();
		}
	}
}
