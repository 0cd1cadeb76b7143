/*
 * Defines a canvas that places each child within the whole panel by the child's attached
 * horizontal and vertical alignment, then shifts it by Canvas.Left and Canvas.Top. Also defines an
 * interface for panels that report a child's cell from its DataContext. Changing an attached
 * alignment re-runs the parent's measure and arrange. ParentHorizontalAlignment and
 * ParentVerticalAlignment invalidate this panel's measure so that derived panels can read them
 * there.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cocktail.View
{
	/// <summary>
	/// A panel that lays out its children in cells; GetCellRect gives the cell of the child whose DataContext is given.
	/// </summary>
	public interface ICellPanel
	{
		Rect GetCellRect(object dataContext);
	}

	/// <summary>
	/// A Canvas whose children align within the space the panel gets: each child names its alignment with the attached
	/// HorizontalPanelAlignment / VerticalPanelAlignment, and the panel knows how it is itself aligned in its parent.
	/// </summary>
	public class AlignmentCanvas : Canvas
	{
		/// <summary>
		/// Defaults are Left and Top, so a panel whose container alignment is never set counts as
		/// not stretched.
		/// </summary>
		public static readonly DependencyProperty ParentHorizontalAlignmentProperty = DependencyProperty.Register("ParentHorizontalAlignment", typeof(HorizontalAlignment), typeof(AlignmentCanvas), new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsMeasure));
		public static readonly DependencyProperty ParentVerticalAlignmentProperty = DependencyProperty.Register("ParentVerticalAlignment", typeof(VerticalAlignment), typeof(AlignmentCanvas), new FrameworkPropertyMetadata(VerticalAlignment.Top, FrameworkPropertyMetadataOptions.AffectsMeasure));
		/// <summary>
		/// Attached to each child, with defaults Left and Top; a change invalidates the parent's
		/// measure and arrange so the child is placed again.
		/// </summary>
		public static readonly DependencyProperty HorizontalPanelAlignmentProperty = DependencyProperty.RegisterAttached("HorizontalPanelAlignment", typeof(HorizontalAlignment), typeof(AlignmentCanvas), new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsParentMeasure));
		public static readonly DependencyProperty VerticalPanelAlignmentProperty = DependencyProperty.RegisterAttached("VerticalPanelAlignment", typeof(VerticalAlignment), typeof(AlignmentCanvas), new FrameworkPropertyMetadata(VerticalAlignment.Top, FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsParentMeasure));

		public HorizontalAlignment ParentHorizontalAlignment
		{
			get { return (HorizontalAlignment)GetValue(ParentHorizontalAlignmentProperty); }
			set { SetValue(ParentHorizontalAlignmentProperty, value); }
		}

		public VerticalAlignment ParentVerticalAlignment
		{
			get { return (VerticalAlignment)GetValue(ParentVerticalAlignmentProperty); }
			set { SetValue(ParentVerticalAlignmentProperty, value); }
		}

		/// <summary>
		/// Measures each child with unlimited space and keeps the largest width and height. Those
		/// sizes are returned only along an infinite constraint; otherwise the panel claims the
		/// whole constraint. Example: children 50x20 and 30x40 under a 200 by infinite constraint
		/// give 200x40.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			double width = 0;
			double height = 0;
			foreach (UIElement child in InternalChildren)
			{
				if (child != null)
				{
					child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
					width = System.Math.Max(width, child.DesiredSize.Width);
					height = System.Math.Max(height, child.DesiredSize.Height);
				}
			}
			return new Size(double.IsInfinity(constraint.Width) ? width : constraint.Width, double.IsInfinity(constraint.Height) ? height : constraint.Height);
		}

		/// <summary>
		/// Places each child in the whole panel by its panel alignment, then moves it by its Canvas.Left / Canvas.Top.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeSize)
		{
			foreach (UIElement child in InternalChildren)
			{
				if (child == null)
				{
					continue;
				}
				// Starts from the desired size at the top-left corner. Stretch replaces a
				// dimension with the full arrange size, and Center or Right/Bottom move the
				// origin. Example: width 300 and a 100-wide child give x = 100 when centered and x
				// = 200 when right-aligned.
				double width = child.DesiredSize.Width;
				double height = child.DesiredSize.Height;
				double x = 0;
				double y = 0;
				switch (GetHorizontalPanelAlignment(child))
				{
					case HorizontalAlignment.Stretch:
						width = arrangeSize.Width;
						break;
					case HorizontalAlignment.Center:
						x = (arrangeSize.Width - width) * 0.5;
						break;
					case HorizontalAlignment.Right:
						x = arrangeSize.Width - width;
						break;
				}
				switch (GetVerticalPanelAlignment(child))
				{
					case VerticalAlignment.Stretch:
						height = arrangeSize.Height;
						break;
					case VerticalAlignment.Center:
						y = (arrangeSize.Height - height) * 0.5;
						break;
					case VerticalAlignment.Bottom:
						y = arrangeSize.Height - height;
						break;
				}
				// An unset Canvas.Left/Top reads as NaN and counts as no offset. A set offset is
				// added to the aligned position, so Left 10 on the centered child above gives x =
				// 110.
				child.Arrange(new Rect(x + (double.IsNaN(GetLeft(child)) ? 0 : GetLeft(child)), y + (double.IsNaN(GetTop(child)) ? 0 : GetTop(child)), width, height));
			}
			return arrangeSize;
		}

		/// <summary>
		/// Static accessors for the attached properties, in the Get/Set form the XAML parser looks
		/// for.
		/// </summary>
		public static HorizontalAlignment GetHorizontalPanelAlignment(UIElement element)
		{
			return (HorizontalAlignment)element.GetValue(HorizontalPanelAlignmentProperty);
		}

		public static void SetHorizontalPanelAlignment(UIElement element, HorizontalAlignment value)
		{
			element.SetValue(HorizontalPanelAlignmentProperty, value);
		}

		public static VerticalAlignment GetVerticalPanelAlignment(UIElement element)
		{
			return (VerticalAlignment)element.GetValue(VerticalPanelAlignmentProperty);
		}

		public static void SetVerticalPanelAlignment(UIElement element, VerticalAlignment value)
		{
			element.SetValue(VerticalPanelAlignmentProperty, value);
		}
	}
}
