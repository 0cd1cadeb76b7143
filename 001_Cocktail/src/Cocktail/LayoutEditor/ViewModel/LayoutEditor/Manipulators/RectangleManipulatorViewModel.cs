/*
 * Drives the on-canvas resize, move and rotate handles for a rectangular layer, turning mouse
 * input into writes on the layer's Left, Top, Width, Height and Rotation design values.
 * LeftButtonDown records the starting edges, the stored sizes and the aspect ratio, and opens an
 * undo atomic operation. Each MouseMove maps the pointer into the element's unrotated, unaligned
 * frame, recomputes the four edges for the active handle and pushes them out through
 * UpdateProperties. LeftButtonUp restores the sizes the handle did not own and closes the undo
 * operation. The edge fields and the dragging handle are state shared across these three calls, so
 * they must arrive in that order.
 */
using System;
using Cocktail.Model.Layers;
using Velmetix.Core;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Path = System.Windows.Shapes.Path;
using Cocktail.Model;

namespace Cocktail.ViewModel.LayoutEditor
{
	/// <summary>
	/// Every handler indexes the five Property references with ElementNames.DesignValue and casts
	/// the result to double, so they must be assigned before input arrives; a null reference or a
	/// non-double value throws.
	/// </summary>
	public class RectangleManipulatorViewModel : ManipulatorViewModel
	{
		public RectangleManipulatorViewModel(LayerViewModel layer, LayoutViewModel parentLayout) : base(layer, parentLayout)
		{
		}

		private Property topProperty;
		public Property TopProperty
		{
			get { return topProperty; }
			set { topProperty = value; }
		}

		private Property leftProperty;
		public Property LeftProperty
		{
			get { return leftProperty; }
			set { leftProperty = value; }
		}

		private Property widthProperty;
		public Property WidthProperty
		{
			get { return widthProperty; }
			set { widthProperty = value; }
		}

		private Property heightProperty;
		public Property HeightProperty
		{
			get { return heightProperty; }
			set { heightProperty = value; }
		}

		private Property rotationProperty;
		public Property RotationProperty
		{
			get { return rotationProperty; }
			set { rotationProperty = value; }
		}

		/// <summary>
		/// Drops the five property references before the base release; any input call after this
		/// would dereference null.
		/// </summary>
		public override void Release()
		{
			TopProperty = null;
			LeftProperty = null;
			WidthProperty = null;
			HeightProperty = null;
			RotationProperty = null;
			
			base.Release();
		}

		/// <summary>
		/// Left (m_x1), top (m_y1), right (m_x2) and bottom (m_y2) edges in the unaligned frame.
		/// They persist between moves, so each handle measures its delta from where the edge was
		/// left by the previous move. They may cross, with left beyond right, until
		/// UpdateProperties normalizes them.
		/// </summary>
		protected double m_x1, m_x2, m_y1, m_y2;
		protected Vector m_offset;
		/// <summary>
		/// Pointer position at mouse down, read only by the Center handle; it is shifted whenever a
		/// snap moves the rectangle.
		/// </summary>
		private Point m_pointClicked;

		/// <summary>
		/// Width/height and height/width, captured at mouse down or when Shift is newly pressed; a
		/// zero side makes both 1, and a 200x100 rectangle gives 2 and 0.5.
		/// </summary>
		private double m_aspectRatio;
		private double m_inverseAspectRatio;

		/// <summary>
		/// Design width and height at mouse down, possibly NaN for auto-sized elements;
		/// LeftButtonUp writes them back to the sides the handle did not resize.
		/// </summary>
		protected double m_storedWidth;
		protected double m_storedHeight;
		/// <summary>
		/// Shift state from the previous event, so MouseMove can detect the moment Shift goes down
		/// and recapture the aspect ratio.
		/// </summary>
		protected bool m_wasShiftKeyDown;

		public override void LeftButtonDown(ManipulatorHandle controlPoint, Point point, Rect rect)
		{
			// The handle chosen here selects the branch taken in MouseMove and in LeftButtonUp.
			DraggingHandle = controlPoint;

			// Read before the NaN substitution below, so the auto-size NaN survives in the stored
			// copy and can be restored on button up.
			m_storedWidth = (double)WidthProperty[ElementNames.DesignValue].Value;
			m_storedHeight = (double)HeightProperty[ElementNames.DesignValue].Value;

			// The atomic operation started here is ended in LeftButtonUp.
			if (this.Layout.UndoContext.InAtomicOperation) 
				this.Layout.UndoContext.EndAtomicOperation();
			// Any open operation is closed first, so this drag gets its own undo step covering
			// every property write until LeftButtonUp.
			this.Layout.UndoContext.StartAtomicOperation();
			
			double width, height;

			// If the Height and Width values were NaN, implying that AutoSize was true, use the ActualWidth and ActualHeight of the element instead
			if (m_storedWidth.Equals(double.NaN))
			{
				// Writes the rendered size into the design value so the edge arithmetic below has
				// a real number; with no visual the property is left unchanged.
				var visual = Layer.Model.Visual;
				if (visual != null)
				{
					WidthProperty[ElementNames.DesignValue].Value = visual.ActualWidth;
				}
			}
			if (m_storedHeight.Equals(double.NaN))
			{
				var visual = Layer.Model.Visual;
				if (visual != null)
				{
					HeightProperty[ElementNames.DesignValue].Value = visual.ActualHeight;
				}
			}

			width = (double)WidthProperty[ElementNames.DesignValue].Value;
			height = (double)HeightProperty[ElementNames.DesignValue].Value;
			
			// Start edges come from the stored Left/Top with alignment removed; a Center-aligned
			// Left of 150 with a layer width of 100 gives m_x1 = 100 and m_x2 = 200.
			m_x1 = GetLeftWithoutAlignment((double)LeftProperty[ElementNames.DesignValue].Value);
			m_y1 = GetTopWithoutAlignment((double)TopProperty[ElementNames.DesignValue].Value);

			m_x2 = m_x1 + width;
			m_y2 = m_y1 + height;

			m_pointClicked = point;

			// NOTE The aspect ratios are set to 1 if an orientation is ZERO. That might not be the correct solution
			// but it keeps us from getting into weird, unhandled possible states.
			if (height == 0 || width == 0)
			{
				m_aspectRatio = 1;
				m_inverseAspectRatio = 1;
			}
			else
			{
				m_aspectRatio = width / height;
				m_inverseAspectRatio = height / width;
			}

			// store whether the shift key is down on mouse down. We use this later on mouse
			// move to see if it was down no down or up.
			m_wasShiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) ||
												Keyboard.IsKeyDown(Key.RightShift);
		}

		public override void LeftButtonUp(Point point, Rect rect)
		{
			// A release with no active handle changes nothing and leaves the undo context alone.
			if (DraggingHandle == ManipulatorHandle.None) return;

			// Height and Width are AutoSize type properties, so we need to set them back to
			// NaN if they are NaN.
			if ((DraggingHandle == ManipulatorHandle.Center || DraggingHandle == ManipulatorHandle.Rotation))
			{
				// Move and rotate must not change size, so both sizes go back to their mouse-down
				// values, which returns NaN to auto-sized elements. The edge branches below
				// restore only the side their handle does not own, and corner handles restore
				// nothing.
				WidthProperty[ElementNames.DesignValue].Value = m_storedWidth;
				HeightProperty[ElementNames.DesignValue].Value = m_storedHeight;
			}
			else if (DraggingHandle == ManipulatorHandle.Left || DraggingHandle == ManipulatorHandle.Right)
			{
				HeightProperty[ElementNames.DesignValue].Value = m_storedHeight;
			}
			else if (DraggingHandle == ManipulatorHandle.Top ||
							 DraggingHandle == ManipulatorHandle.Bottom)
			{
				WidthProperty[ElementNames.DesignValue].Value = m_storedWidth;
			}

			// Clearing the handle makes later MouseMove calls fall through to the None case until
			// the next press.
			DraggingHandle = ManipulatorHandle.None;
			this.Layout.UndoContext.EndAtomicOperation();
		}

		/// <summary>
		/// The pointer is made relative to the element and unaligned (GetCurrentPoint), rotated
		/// back into the element's unrotated frame (AlignmentTransform), and then snapped. This
		/// lets every edge handle work with axis-aligned deltas.
		/// </summary>
		public override void MouseMove(Point point, Rect rect)
		{
			// Do alignment snapping to others
			Point pt = this.GetCurrentPoint(point, rect);
			pt = this.AlignmentTransform(pt);

			var snappedPoint = this.SnapPoint(pt);

			// Current size and unaligned top-left are read fresh on each move; the centre of this
			// rectangle is the rotation pivot used below.
			double w = (double)WidthProperty[ElementNames.DesignValue].Value;
			double h = (double)HeightProperty[ElementNames.DesignValue].Value;

			double x1 = GetLeftWithoutAlignment((double)LeftProperty[ElementNames.DesignValue].Value);
			double y1 = GetTopWithoutAlignment((double)TopProperty[ElementNames.DesignValue].Value);

			double rotation = (double)RotationProperty[ElementNames.DesignValue].Value;

			bool isShiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) ||
														Keyboard.IsKeyDown(Key.RightShift);

			// The ratio is recaptured from the current size only on the move where Shift goes from
			// up to down, so holding Shift keeps it fixed while the size changes.
			if (isShiftKeyDown && !m_wasShiftKeyDown)
			{
				if (h == 0 || w == 0)
				{
					m_aspectRatio = 1;
					m_inverseAspectRatio = 1;
				}
				else
				{
					m_aspectRatio = w / h;
					m_inverseAspectRatio = h / w;
				}
			}

			m_wasShiftKeyDown = isShiftKeyDown;

			switch (DraggingHandle)
			{
				// Left edge: dx is how far the pointer is from the current left edge. The width
				// shrinks by dx, and the new centre is found in the unrotated frame, then rotated
				// about the old centre. With no rotation, x1 = 100, w = 200 and the pointer at 120
				// give dx = 20, width 180 and centre 210, so m_x1 = 120 and m_x2 = 300. With Shift
				// and a 2:1 ratio, dy = -10 and the height drops from 100 to 90.
				case ManipulatorHandle.Left:
					double dx = snappedPoint.X - m_x1;
					double dy = 0.0;
					if (isShiftKeyDown)
						dy = m_inverseAspectRatio * -dx;

					double x_new = x1 + dx;
					double x_center = 0.5 * w + x1;
					double y_center = 0.5 * h + y1;

					double width = w - dx;
					double height = h + dy;
					Point new_point = new Point(0.5 * width + x_new, y_center);

					// WPF Matrix operations append, so this is translate to origin, rotate by the
					// given degrees and translate back: a rotation about the old centre.
					Matrix matrix = new Matrix();
					matrix.Translate(-x_center, -y_center);
					matrix.Rotate(rotation);
					matrix.Translate(x_center, y_center);

					Point p = matrix.Transform(new_point);

					m_y1 = p.Y - (height * 0.5);
					m_x1 = p.X - (width * 0.5);

					m_x2 = p.X + (width * 0.5);
					m_y2 = p.Y + (height * 0.5);

					// UpdateProperties runs before the crossing check, so a crossed rectangle is
					// written normalized, and the handle then switches to the opposite edge for
					// the next move.
					UpdateProperties();

					// Check to see if the manipulator has gone past the far edge
					if (m_x1 > m_x2)
						DraggingHandle = ManipulatorHandle.Right;

					// make sure to update cached Height value when Shifted
					if (isShiftKeyDown)
						m_storedHeight = height;

					break;
				// Right edge mirrors the Left case, measuring from m_x2 and keeping x1 fixed in
				// the unrotated frame. With Shift the height follows the width, so dxr = 20 on a
				// 200x100 rectangle adds 10 to the height.
				case ManipulatorHandle.Right:
					double dxr = snappedPoint.X - m_x2;
					double dyr = 0.0;
					if (isShiftKeyDown)
						dyr = m_inverseAspectRatio * dxr;

					double y_center_r = 0.5 * h + y1;
					double x_center_r = 0.5 * w + x1;
					double width_r = w + dxr;
					double height_r = h + dyr;
					Point new_point_r = new Point((0.5 * width_r) + x1, y_center_r);

					Matrix matrixr = new Matrix();
					matrixr.Translate(-x_center_r, -y_center_r);
					matrixr.Rotate(rotation);
					matrixr.Translate(x_center_r, y_center_r);

					Point p1 = matrixr.Transform(new_point_r);

					m_y1 = p1.Y - (height_r * 0.5);
					m_x1 = p1.X - (width_r * 0.5);

					m_x2 = p1.X + (width_r * 0.5);
					m_y2 = p1.Y + (height_r * 0.5);

					UpdateProperties();

					// Check to see if the manipulator has gone past the far edge
					if (m_x1 > m_x2)
						DraggingHandle = ManipulatorHandle.Left;

					// make sure to update cached Height value when Shifted
					if (isShiftKeyDown)
						m_storedHeight = height_r;

					break;
				// Top edge is the vertical counterpart of Left: dy_t moves the top, the height
				// shrinks by it, and with Shift the width changes by -dy_t times width/height.
				case ManipulatorHandle.Top:
					double dx_t = 0.0;
					double dy_t = snappedPoint.Y - m_y1;
					if (isShiftKeyDown)
						dx_t = m_aspectRatio * -dy_t;

					double x_center_t = 0.5 * w + x1;
					double y_center_t = 0.5 * h + y1;

					double width_t = w + dx_t;
					double new_height = h - dy_t;
					double y_new = y1 + dy_t;
					Point new_point_t = new Point(x_center_t, 0.5 * new_height + y_new);

					Matrix matrix_t = new Matrix();
					matrix_t.Translate(-x_center_t, -y_center_t);
					matrix_t.Rotate(rotation);
					matrix_t.Translate(x_center_t, y_center_t);

					Point p_t = matrix_t.Transform(new_point_t);

					m_y1 = p_t.Y - (new_height * 0.5);
					m_x1 = p_t.X - (width_t * 0.5);

					m_x2 = p_t.X + (width_t * 0.5);
					m_y2 = p_t.Y + (new_height * 0.5);

					UpdateProperties();

					// Check to see if the manipulator has gone past the far edge
					if (m_y1 > m_y2)
						DraggingHandle = ManipulatorHandle.Bottom;

					// make sure to update cached Width value when Shifted
					if (isShiftKeyDown)
						m_storedWidth = width_t;

					break;
				// Bottom edge is the vertical counterpart of Right, keeping y1 fixed in the
				// unrotated frame.
				case ManipulatorHandle.Bottom:
					double dx_b = 0.0;
					double dy_b = snappedPoint.Y - m_y2;
					if (isShiftKeyDown)
						dx_b = m_aspectRatio * dy_b;

					double x_center_b = 0.5 * w + x1;
					double y_center_b = 0.5 * h + y1;

					double width_b = w + dx_b;
					double height_b = h + dy_b;
					Point new_point_b = new Point(x_center_b, 0.5 * height_b + y1);

					Matrix matrix_b = new Matrix();
					matrix_b.Translate(-x_center_b, -y_center_b);
					matrix_b.Rotate(rotation);
					matrix_b.Translate(x_center_b, y_center_b);

					Point p_b = matrix_b.Transform(new_point_b);

					m_y1 = p_b.Y - (height_b * 0.5);
					m_x1 = p_b.X - (width_b * 0.5);

					m_x2 = p_b.X + (width_b * 0.5);
					m_y2 = p_b.Y + (height_b * 0.5);

					UpdateProperties();

					// Check to see if the manipulator has gone past the far edge
					if (m_y1 > m_y2)
						DraggingHandle = ManipulatorHandle.Top;

					// make sure to update cached Width value when Shifted
					if (isShiftKeyDown)
						m_storedWidth = width_b;

					break;
				// Corner handles move two edges at once. With Shift, one delta is kept and the
				// other is replaced by its ratio-scaled counterpart; here the test reduces to
				// dy_tl > dx_tl * height/width. On a 200x100 rectangle, dx = 20 and dy = 5 fail
				// the test, so dy becomes 10 and the corner follows the 2:1 diagonal.
				case ManipulatorHandle.TopLeft:
					double dx_tl = snappedPoint.X - m_x1;
					double dy_tl = snappedPoint.Y - m_y1;

					if (isShiftKeyDown)
					{
						// If the difference in X is LARGER than the difference in Y...
						double minyDistance = m_aspectRatio * dy_tl;
						double minxDistance = m_inverseAspectRatio * dx_tl;
						if (h - minxDistance > h - dy_tl)
							dx_tl = minyDistance;
						else
							dy_tl = minxDistance;

					}
					double X_TL_new = x1 + dx_tl;
					double Y_TL_new = y1 + dy_tl;

					double x_center_tl = 0.5 * w + x1;
					double y_center_tl = 0.5 * h + y1;

					double width_tl = w - dx_tl;
					double height_tl = h - dy_tl;
					Point new_point_tl = new Point(0.5 * width_tl + X_TL_new, 0.5 * height_tl + Y_TL_new);

					Matrix matrix_tl = new Matrix();
					matrix_tl.Translate(-x_center_tl, -y_center_tl);
					matrix_tl.Rotate(rotation);
					matrix_tl.Translate(x_center_tl, y_center_tl);

					Point p_tl = matrix_tl.Transform(new_point_tl);

					m_y1 = p_tl.Y - (height_tl * 0.5);
					m_x1 = p_tl.X - (width_tl * 0.5);

					m_x2 = p_tl.X + (width_tl * 0.5);
					m_y2 = p_tl.Y + (height_tl * 0.5);

					// The crossing test here compares the pointer, not the edges, and picks the
					// opposite or an adjacent corner depending on which axes the pointer has
					// passed.
					UpdateProperties();

					// Check to see if the manipulator has gone past the far edge
					if (snappedPoint.X > m_x2 && snappedPoint.Y > m_y2)
						DraggingHandle = ManipulatorHandle.BottomRight;
					else if (snappedPoint.X > m_x2)
						DraggingHandle = ManipulatorHandle.TopRight;
					else if (snappedPoint.Y > m_y2)
						DraggingHandle = ManipulatorHandle.BottomLeft;

					break;
				// Top-right keeps the left edge x1 in the unrotated frame. The Shift deltas are
				// negated because moving right and up both grow the rectangle: dx = 20 and dy = -5
				// on a 200x100 rectangle keep dy and set dx to 10.
				case ManipulatorHandle.TopRight:
					double dx_tr = snappedPoint.X - m_x2;
					double dy_tr = snappedPoint.Y - m_y1;

					if (isShiftKeyDown)
					{
						// If the difference in X is LARGER than the difference in Y...
						double minyDistance = m_aspectRatio * -dy_tr;
						double minxDistance = m_inverseAspectRatio * -dx_tr;
						if (h - minxDistance > h - dy_tr)
							dx_tr = minyDistance;
						else
							dy_tr = minxDistance;
					}
					double Y_TR_new = y1 + dy_tr;

					double x_center_tr = 0.5 * w + x1;
					double y_center_tr = 0.5 * h + y1;

					double width_tr = w + dx_tr;
					double height_tr = h - dy_tr;
					Point new_point_tr = new Point(0.5 * width_tr + x1, 0.5 * height_tr + Y_TR_new);

					Matrix matrix_tr = new Matrix();
					matrix_tr.Translate(-x_center_tr, -y_center_tr);
					matrix_tr.Rotate(rotation);
					matrix_tr.Translate(x_center_tr, y_center_tr);

					Point p_tr = matrix_tr.Transform(new_point_tr);

					m_y1 = p_tr.Y - (height_tr * 0.5);
					m_x1 = p_tr.X - (width_tr * 0.5);

					m_x2 = p_tr.X + (width_tr * 0.5);
					m_y2 = p_tr.Y + (height_tr * 0.5);

					UpdateProperties();

					// Check to see if the manipulator has gone past the far edge
					if (m_x1 > snappedPoint.X && snappedPoint.Y > m_y2)
						DraggingHandle = ManipulatorHandle.BottomLeft;
					else if (m_x1 > snappedPoint.X)
						DraggingHandle = ManipulatorHandle.TopLeft;
					else if (snappedPoint.Y > m_y2)
						DraggingHandle = ManipulatorHandle.BottomRight;

					break;
				// Bottom-left keeps the top edge y1 in the unrotated frame; with Shift the test
				// reduces to -dx_bl * height/width > dy_bl.
				case ManipulatorHandle.BottomLeft:
					double dx_bl = snappedPoint.X - m_x1;
					double dy_bl = snappedPoint.Y - m_y2;
					if (isShiftKeyDown)
					{
						// If the difference in X is LARGER than the difference in Y...
						double minyDistance = m_aspectRatio * -dy_bl;
						double minxDistance = m_inverseAspectRatio * -dx_bl;
						if (h + minxDistance > h + dy_bl)
							dx_bl = minyDistance;
						else
							dy_bl = minxDistance;
					}
					double X_BL_new = x1 + dx_bl;

					double x_center_bl = 0.5 * w + x1;
					double y_center_bl = 0.5 * h + y1;

					double width_bl = w - dx_bl;
					double height_bl = h + dy_bl;
					Point new_point_bl = new Point(0.5 * width_bl + X_BL_new, 0.5 * height_bl + y1);

					Matrix matrix_bl = new Matrix();
					matrix_bl.Translate(-x_center_bl, -y_center_bl);
					matrix_bl.Rotate(rotation);
					matrix_bl.Translate(x_center_bl, y_center_bl);

					Point p_bl = matrix_bl.Transform(new_point_bl);

					m_y1 = p_bl.Y - (height_bl * 0.5);
					m_x1 = p_bl.X - (width_bl * 0.5);

					m_x2 = p_bl.X + (width_bl * 0.5);
					m_y2 = p_bl.Y + (height_bl * 0.5);

					UpdateProperties();

					// Check to see if the manipulator has gone past the far edge
					if (snappedPoint.X > m_x2 && m_y1 > snappedPoint.Y)
						DraggingHandle = ManipulatorHandle.TopRight;
					else if (snappedPoint.X > m_x2)
						DraggingHandle = ManipulatorHandle.BottomRight;
					else if (m_y1 > snappedPoint.Y)
						DraggingHandle = ManipulatorHandle.TopLeft;

					break;
				// Bottom-right keeps x1 and y1, so the new centre is half the new size from the
				// old top-left before rotation. With Shift, dx = 20 and dy = 5 on a 200x100
				// rectangle keep dy and set dx to 10.
				case ManipulatorHandle.BottomRight:
					double dx_br = snappedPoint.X - m_x2;
					double dy_br = snappedPoint.Y - m_y2;

					if (isShiftKeyDown)
					{
						// If the difference in X is LARGER than the difference in Y...
						double minyDistance = m_aspectRatio * dy_br;
						double minxDistance = m_inverseAspectRatio * dx_br;
						if (h + minxDistance > h + dy_br)
							dx_br = minyDistance;
						else
							dy_br = minxDistance;
					}
					double x_center_brx = 0.5 * w + x1;
					double y_center_bry = 0.5 * h + y1;

					double width_br = w + dx_br;
					double height_br = h + dy_br;
					Point new_point_br = new Point(0.5 * width_br + x1, 0.5 * height_br + y1);

					Matrix matrix_br = new Matrix();
					matrix_br.Translate(-x_center_brx, -y_center_bry);
					matrix_br.Rotate(rotation);
					matrix_br.Translate(x_center_brx, y_center_bry);

					Point p_br = matrix_br.Transform(new_point_br);

					m_y1 = p_br.Y - (height_br * 0.5);
					m_x1 = p_br.X - (width_br * 0.5);

					m_x2 = p_br.X + (width_br * 0.5);
					m_y2 = p_br.Y + (height_br * 0.5);

					UpdateProperties();

					// Check to see if the manipulator has gone past the far edge
					if (m_x1 > snappedPoint.X && m_y1 > snappedPoint.Y)
						DraggingHandle = ManipulatorHandle.TopLeft;
					else if (m_x1 > snappedPoint.X)
						DraggingHandle = ManipulatorHandle.BottomLeft;
					else if (m_y1 > snappedPoint.Y)
						DraggingHandle = ManipulatorHandle.TopRight;

					break;
				// The angle uses the pointer made element-relative but not rotated back. A point
				// straight above the centre gives atan2 = 90, mapped to (-90 - 270 + 720) % 360 =
				// 0; a point to the right gives 90 and one below gives 180, so angles grow
				// clockwise on screen. Adding 720 keeps the dividend positive, and the (int) cast
				// drops the fraction first.
				case ManipulatorHandle.Rotation:
					Point p_r = GetCurrentPoint(point, rect);

					double center_x = m_x1 + w * 0.5;
					double theta = (180.0 * Math.Atan2(m_y1 + h * 0.5 - p_r.Y, p_r.X - center_x)) / Math.PI;
					theta = (-(int)theta - 270 + 720) % 360;

					RotationProperty[ElementNames.DesignValue].Value = SnapRotation(theta);

					break;
				// Moving applies the raw pointer delta since m_pointClicked to the aligned
				// position, so the grab offset is kept. With an aligned position of (100, 50), a
				// click at (10, 10) and the pointer at (15, 12), the candidate is (105, 52).
				case ManipulatorHandle.Center:
					Point adjusted_pt = new Point(this.GetLeft(m_x1, w), this.GetTop(m_y1, h));

					// Grabs the difference between where the user originally clicked, and where they
					// are now dragging the mouse to. This is how much we will shift the world pt by.
					Vector transVector = new Vector((point.X - m_pointClicked.X), (point.Y - m_pointClicked.Y));
					Point curPointNotSnapped = new Point(adjusted_pt.X + transVector.X, adjusted_pt.Y + transVector.Y);
					Point curPointSnapped = SnapPoint(curPointNotSnapped);

					// did we have a snap?
					if (curPointSnapped != adjusted_pt)
					{
						// Snapping works on aligned positions, while the edge fields hold
						// unaligned ones, so the snapped point is unaligned before being stored.
						Point controlsLoc = new Point(GetLeftWithoutAlignment(curPointSnapped.X), GetTopWithoutAlignment(curPointSnapped.Y));
						m_x1 = controlsLoc.X;
						m_x2 = m_x1 + w;
						m_y1 = controlsLoc.Y;
						m_y2 = m_y1 + h;

						// We need to offset the recorded start points so that the movements remain smooth and controlled.
						m_pointClicked.X += curPointSnapped.X - adjusted_pt.X;
						m_pointClicked.Y += curPointSnapped.Y - adjusted_pt.Y;
					}

					// Runs even when nothing moved, rewriting the unchanged edges.
					UpdateProperties();
					break;
				case ManipulatorHandle.None:
				default:
					break;
			}
		}

		/// <summary>
		/// Normalizes possibly crossed edges to a non-negative width and height, then writes
		/// Left/Top in the layer's alignment convention; x1 = 300 and x2 = 250 become left 250,
		/// width 50.
		/// </summary>
		private void UpdateProperties()
		{
			double left = m_x1;
			double top = m_y1;

			double width = m_x2 - m_x1;
			double height = m_y2 - m_y1;

			if (m_x1 > m_x2)
			{
				left = m_x2;
				width = m_x1 - m_x2;
			}

			if (m_y1 > m_y2)
			{
				top = m_y2;
				height = m_y1 - m_y2;
			}

			LeftProperty[ElementNames.DesignValue].Value = GetLeft(left, width);
			TopProperty[ElementNames.DesignValue].Value = GetTop(top, height);
			WidthProperty[ElementNames.DesignValue].Value = width;
			HeightProperty[ElementNames.DesignValue].Value = height;
		}

		/// <summary>
		/// Converts a left edge into the stored Left: the centre for Center and Stretch, the right
		/// edge for Right, and unchanged otherwise or for layers that are not BaseRectangleLayer.
		/// Left 100, width 40 and Center give 120.
		/// </summary>
		private double GetLeft(double left, double width)
		{
			BaseRectangleLayer? layer = Layer.Model as BaseRectangleLayer;
			if (layer != null)
			{
				if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Center || layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Stretch)
				{
					return left + width * 0.5;
				}
				else if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Right)
				{
					return left + width;
				}
			}

			return left;
		}

		/// <summary>
		/// Vertical counterpart of GetLeft, with Bottom selecting the far edge.
		/// </summary>
		private double GetTop(double top, double height)
		{
			BaseRectangleLayer? layer = Layer.Model as BaseRectangleLayer;
			if (layer != null)
			{
				if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Center || layer.VerticalAlignment.DesignValue == VerticalAlignment.Stretch)
				{
					return top + height * 0.5;
				}
				else if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Bottom)
				{
					return top + height;
				}
			}

			return top;
		}

		/// <summary>
		/// Inverse of GetLeft, but it takes the width from the layer model's Width design value
		/// rather than a parameter, so it reflects the layer's size at the moment of the call.
		/// </summary>
		private double GetLeftWithoutAlignment(double left)
		{
			BaseRectangleLayer? layer = Layer.Model as BaseRectangleLayer;
			if (layer != null)
			{
				if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Center || layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Stretch)
				{
					return left - layer.Width.DesignValue * 0.5;
				}
				else if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Right)
				{
					return left - layer.Width.DesignValue;
				}
			}

			return left;
		}

		/// <summary>
		/// Vertical inverse of GetTop, using the layer model's Height design value.
		/// </summary>
		private double GetTopWithoutAlignment(double top)
		{
			BaseRectangleLayer? layer = Layer.Model as BaseRectangleLayer;
			if (layer != null)
			{
				if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Center || layer.VerticalAlignment.DesignValue == VerticalAlignment.Stretch)
				{
					return top - layer.Height.DesignValue * 0.5;
				}
				else if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Bottom)
				{
					return top - layer.Height.DesignValue;
				}
			}

			return top;
		}

		// Returns 'point' with alignment info removed
		private Point GetCurrentPoint(Point point, Rect rect)
		{
			// Makes the pointer relative to rect's origin, then shifts it by half or all of rect's
			// size to match the alignment; rect (50, 20, 200, 100) and point (160, 80), centred
			// both ways, give (10, 10).
			double x = point.X - rect.X;
			double y = point.Y - rect.Y;

			BaseRectangleLayer? layer = Layer.Model as BaseRectangleLayer;
			if (layer != null)
			{
				// Hori
				if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Center || layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Stretch)
				{
					x -= rect.Width * 0.5;
				}
				else if (layer.HorizontalAlignment.DesignValue == HorizontalAlignment.Right)
				{
					x -= rect.Width;
				}

				// Vert
				if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Center || layer.VerticalAlignment.DesignValue == VerticalAlignment.Stretch)
				{
					y -= rect.Height * 0.5;
				}
				else if (layer.VerticalAlignment.DesignValue == VerticalAlignment.Bottom)
				{
					y -= rect.Height;
				}
			}

			return new Point(x, y);
		}

		/// <summary>
		/// Rotates a point by minus the current rotation about the element's centre, taking pointer
		/// positions into the unrotated frame where the edge handles compute. It reads the
		/// properties as they stand before this move's update.
		/// </summary>
		private Point AlignmentTransform(Point pt)
		{
			Matrix m = new Matrix();
			double center_x = GetLeftWithoutAlignment((double)LeftProperty[ElementNames.DesignValue].Value) + (double)WidthProperty[ElementNames.DesignValue].Value * 0.5;
			double center_y = GetTopWithoutAlignment((double)TopProperty[ElementNames.DesignValue].Value) + (double)HeightProperty[ElementNames.DesignValue].Value * 0.5;
			double rotation = (double)RotationProperty[ElementNames.DesignValue].Value;

			m.Translate(-center_x, -center_y);
			m.Rotate(-rotation);
			m.Translate(center_x, center_y);

			return m.Transform(pt);
		}
	}
}
