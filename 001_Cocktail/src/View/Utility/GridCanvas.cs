/*
 * Lays children out row by row in equal cells, Columns per row. Measure sets the cell size,
 * records each child's cell keyed by its DataContext and returns the grid size. Arrange reads
 * those cells back and places each child by its panel alignment, offset by Canvas Left and Top.
 * GetCellRect exposes the same recorded cells to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cocktail.View
{
	/// <summary>
	/// Arranges Canvas children in a grid, then allows those children to align within their cells to
	/// fill space within the Canvas.
	/// </summary>
	public class GridCanvas : AlignmentCanvas, ICellPanel
	{
		/// <summary>
		/// Keeps track of the cells of the children. The key is the DataContext of each child.
		/// </summary>
		private readonly Dictionary<object, Rect> _cells = new Dictionary<object, Rect>();

		/// <summary>
		/// AffectsMeasure makes a change re-run MeasureOverride, which rebuilds the cell table.
		/// </summary>
		public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(int), typeof(GridCanvas), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsMeasure));

		public int Columns
		{
			get { return (int)GetValue(ColumnsProperty); }
			set { SetValue(ColumnsProperty, value); }
		}

		protected override Size MeasureOverride(Size constraint)
		{
			Size infinity = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
			int numRows;
			int numCols;
			double cellHeight = 0;
			double cellWidth = 0;

			// For example, 7 children with Columns 3 gives 3 columns and 7/3 = 2 rows plus 1 for
			// the remainder, so 3 rows. With 2 children, only 2 columns are used; no children or
			// Columns of 0 or less gives 1x1.
			numCols = InternalChildren.Count < Columns ? InternalChildren.Count : Columns;
			if (numCols < 1)
			{
				numCols = 1;
			}
			numRows = InternalChildren.Count / numCols;
			if (InternalChildren.Count % numCols > 0)
			{
				numRows++;
			}
			if (numRows < 1)
			{
				numRows = 1;
			}

			foreach (UIElement child in base.InternalChildren)
			{
				if (child != null)
				{
					// An infinite size makes DesiredSize the child's natural size, which sizes
					// cells when the constraint is infinite.
					child.Measure(infinity);

					if (constraint.Height.Equals(Double.PositiveInfinity))
					{
						// With infinite height and a parent that stretches vertically, cellHeight
						// stays 0, so the measured height is 0.
						if (ParentVerticalAlignment != VerticalAlignment.Stretch)
						{
							if (cellHeight < child.DesiredSize.Height)
							{
								cellHeight = child.DesiredSize.Height;
							}
						}
					}
					else
					{
						// A finite constraint is split evenly regardless of child sizes: height
						// 300 over 3 rows gives cells 100 tall.
						cellHeight = constraint.Height / numRows;
					}

					if (constraint.Width.Equals(Double.PositiveInfinity))
					{
						if (ParentHorizontalAlignment != HorizontalAlignment.Stretch)
						{
							if (cellWidth < child.DesiredSize.Width)
							{
								cellWidth = child.DesiredSize.Width;
							}
						}
					}
					else
					{
						cellWidth = constraint.Width / numCols;
					}
				}				
			}

			GenerateChildCells(cellWidth, cellHeight, numCols);

			return new Size(cellWidth * numCols, cellHeight * numRows);
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			FrameworkElement element;
			Rect cell;
			double cellWidth;
			double cellHeight;
			double x;
			double y;
			HorizontalAlignment horAlign;
			VerticalAlignment vertAlign;

			foreach (object el in InternalChildren)
			{
				element = el as FrameworkElement;
				if (element != null)
				{
					// This depends on cells recorded in the last measure; a child with a null or
					// unrecorded DataContext gets an empty Rect at 0,0.
					cell = GetCellRect(element.DataContext);
					cellWidth = element.DesiredSize.Width;
					cellHeight = element.DesiredSize.Height;
					x = 0;
					y = 0;

					horAlign = GetHorizontalPanelAlignment(element);
					vertAlign = GetVerticalPanelAlignment(element);

					// Left, Right and Center keep the desired width. For a cell at X 100 and 200
					// wide with a 50-wide child, Left gives x 100, Right 250 and Center 175.
					if (horAlign == HorizontalAlignment.Stretch && cellWidth < arrangeSize.Width)
					{
						cellWidth = cell.Width;
						x = cell.X;
					}
					if (horAlign == HorizontalAlignment.Left)
					{
						x = cell.X;
					}
					if (horAlign == HorizontalAlignment.Right)
					{
						x = cell.Width - element.DesiredSize.Width + cell.X;
					}
					if (horAlign == HorizontalAlignment.Right)
					{
						x = cell.Width - element.DesiredSize.Width + cell.X;
					}
					if (horAlign == HorizontalAlignment.Center)
					{
						x = cell.Width * 0.5 - element.DesiredSize.Width * 0.5 + cell.X;
					}
					if (horAlign == HorizontalAlignment.Stretch)
					{
						cellWidth = cell.Width;
					}
					if (vertAlign == VerticalAlignment.Stretch && cellHeight < arrangeSize.Height)
					{
						cellHeight = cell.Height;
						y = cell.Y;
					}
					if (vertAlign == VerticalAlignment.Top)
					{
						y = cell.Y;
					}
					else if (vertAlign == VerticalAlignment.Bottom)
					{
						// Bottom aligns the child's lower edge with the cell's: a cell at Y 40 and
						// 100 tall with a 30-tall child gives y 110.
						y = cell.Height - element.DesiredSize.Height + cell.Y;
					}
					if (vertAlign == VerticalAlignment.Center)
					{
						y = cell.Height * 0.5 - element.DesiredSize.Height * 0.5 + cell.Y;
					}

					// Canvas Left and Top act as extra offsets within the cell; an unset value
					// (NaN) counts as 0.
					x += double.IsNaN(GetLeft(element)) ? 0 : GetLeft(element);
					y += double.IsNaN(GetTop(element)) ? 0 : GetTop(element);

					Rect finalRect = new Rect(x, y, cellWidth, cellHeight);
					element.Arrange(finalRect);
				}
			}
			return arrangeSize;
		}

		private void GenerateChildCells(double cellWidth, double cellHeight, int numCols)
		{
			// Cleared on each measure so children that have been removed leave no entries.
			_cells.Clear();
			int row = 0;
			int col = 0;
			foreach (UIElement child in base.InternalChildren)
			{
				FrameworkElement element = child as FrameworkElement;
				if (element != null)
				{
					// use the element's datacontext as the key because sometimes the element's themselves can change
					// but the element's datacontext stays the same, at least within the lifetime of what we need the
					// cells for.
					if (element.DataContext != null)
					{
						_cells[element.DataContext] = new Rect(cellWidth * col, cellHeight * row, cellWidth, cellHeight);
					}
					// Every FrameworkElement advances the position, even without a DataContext, so
					// with 3 columns the fifth one lands in row 1, column 1.
					col++;
					if (col >= numCols)
					{
						row++;
						col = 0;
					}
				}
			}
		}

		public Rect GetCellRect(object dataContext)
		{
			Rect result;
			if (dataContext != null && _cells.TryGetValue(dataContext, out result))
			{
				return result;
			}

			// A null or unknown key yields an empty Rect at the origin.
			return new Rect();
		}
	}
}
