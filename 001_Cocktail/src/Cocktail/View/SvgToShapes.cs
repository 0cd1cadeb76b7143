using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Cocktail.Model;
using Cocktail.Model.Layers;
using Cocktail.ViewModel;
using Cocktail.ViewModel.LayoutEditor;

namespace Cocktail.View
{
	/// <summary>
	/// Converts an SVG layer into one or more <see cref="ShapeLayer"/> instances.
	///
	/// An SVG that contains several drawings produces multiple shapes wrapped in a
	/// <see cref="GroupLayer"/>. A single-drawing SVG produces a single <see cref="ShapeLayer"/>.
	/// </summary>
	public static class SvgToShapes
	{
		/// <summary>
		/// True if this layer is an SVG layer inside a layout whose visual has been rendered
		/// and can therefore be converted to shapes.
		/// </summary>
		public static bool CanConvert(LayerViewModel layer)
		{
			// These are the same guards Convert checks before it does anything.
			if (!(layer?.Model is SvgLayer)) return false;
			if (!(layer.Parent is LayoutViewModel)) return false;
			if (layer.Model.Visual == null) return false;
			return true;
		}

		/// <summary>
		/// Convert an SVG layer in-place inside its parent layout, preserving its position in
		/// the layer list and replacing it with one or more shape layers. Every filled or stroked
		/// drawing of the rendered SVG is turned into shape sub-paths via
		/// <see cref="GeometryToSubPaths"/>, one <see cref="ShapeLayer"/> per drawing. All shapes
		/// end up inside a <see cref="GroupLayer"/> unless the SVG has exactly one drawing.
		/// </summary>
		public static void Convert(LayerViewModel layer)
		{
			if (!(layer?.Model is SvgLayer svgLayer)) return;
			if (!(layer.Parent is LayoutViewModel parentLayout)) return;

			FrameworkElement svgRoot = layer.Model.Visual;
			FrameworkElement viewport = FindSvgImageAncestor(svgRoot);
			if (svgRoot == null || viewport == null)
			{
				Globals.Instance.Log.Error("SVG layer \"" + svgLayer.Name + "\" has no rendered geometry to convert.");
				return;
			}

			var drawings = new List<(Geometry geometry, Brush fill, Pen stroke, Matrix transform)>();
			int skippedClips = 0;
			WalkVisualTreeForGeometry(svgRoot, viewport, drawings, ref skippedClips);
			var shapes = new List<ShapeLayer>();
			int drawingsIndex = 0;
			foreach ((Geometry geometry, Brush fill, Pen stroke, Matrix worldTransform) in drawings)
			{
				// Drawings with neither a fill nor a stroke brush would be invisible, so they
				// produce no shape.
				if (fill == null && stroke?.Brush == null) continue;
				if (geometry == null || geometry.IsEmpty()) continue;

				var subPaths = GeometryToSubPaths.Convert(geometry, new MatrixTransform(worldTransform));
				if (subPaths.Count == 0) continue;

				var shapeLayer = new ShapeLayer
				{
					Name = svgLayer.Name + " " + (++drawingsIndex),
				};
				foreach (var sp in subPaths) shapeLayer.SubPaths.Add(sp);

				// Fill rule lookup only; the sub-paths above already came from the geometry. If no
				// path geometry is available, EvenOdd is used.
				PathGeometry paths = geometry as PathGeometry ?? PathGeometry.CreateFromGeometry(geometry);
				shapeLayer.FillRule = paths?.FillRule ?? FillRule.EvenOdd;

				// A missing fill becomes transparent so the shape always has a fill link.
				shapeLayer.Fill = new DataLink<Model.BrushModel.BrushHolder>(fill != null ? (Model.BrushModel.BrushHolder)fill : (Model.BrushModel.BrushHolder)Brushes.Transparent);
				if (stroke?.Brush != null)
				{
					shapeLayer.Stroke = new DataLink<Model.BrushModel.BrushHolder>((Model.BrushModel.BrushHolder)stroke.Brush);
					shapeLayer.StrokeThickness = new DataLink<double>(stroke.Thickness * ScaleFactorOf(worldTransform));
				}
				else
				{
					shapeLayer.Stroke = new DataLink<Model.BrushModel.BrushHolder>((Model.BrushModel.BrushHolder)Brushes.Transparent);
					shapeLayer.StrokeThickness = new DataLink<double>(0d);
				}
				shapes.Add(shapeLayer);
			}

			if (shapes.Count == 0)
			{
				Globals.Instance.Log.Error("SVG layer \"" + svgLayer.Name + "\" appears to be empty; nothing to convert.");
				return;
			}

			Layer converted;
			if (shapes.Count == 1)
			{
				// A single shape keeps its viewport coordinates and is not wrapped in a group.
				converted = shapes[0];
			}
			else
			{
				Rect overall = ComputeOverallBounds(shapes);
				var group = new GroupLayer
				{
					Name      = svgLayer.Name,
					Left      = new DataLink<double>(overall.Left),
					Top       = new DataLink<double>(overall.Top),
					Width     = new DataLink<double>(overall.Width),
					Height    = new DataLink<double>(overall.Height),
					HorizontalContentAlignment = new DataLink<HorizontalAlignment>(HorizontalAlignment.Left),
					VerticalContentAlignment = new DataLink<VerticalAlignment>(VerticalAlignment.Top)
				};
				// Re-origin all shape coordinates so the group children use group-local
				// positions.
				foreach (var shape in shapes)
				{
					// Shifts points so the group's top-left becomes the origin. For example, with
					// overall.Left 20, x 25 becomes 5. Tangent handles are relative and need no
					// change.
					TranslateShape(shape, -overall.Left, -overall.Top);
					group.Layers.Add(shape);
				}
				converted = group;
			}

			// Replace the SVG layer in its parent layout, preserving its list position.
			int index = parentLayout.Layers.IndexOf(svgLayer);
			// If the SVG layer is not in the list, the converted layer is appended at the end.
			if (index < 0) index = parentLayout.Layers.Count;

			parentLayout.UndoContext.StartAtomicOperation();
			// Insert before removing so the original index still points at the SVG layer's slot.
			// Both edits sit inside one atomic operation, so a single undo restores the SVG layer.
			parentLayout.Layers.Insert(index, converted);
			parentLayout.Layers.Remove(svgLayer);
			parentLayout.UndoContext.EndAtomicOperation();

			// Select the converted layer for immediate editing.
			var vm = parentLayout.Layers.FirstOrDefault(x => x.Model == converted);
			if (vm != null)
			{
				// Expand a converted group so its children are visible right away.
				vm.IsSelected = true;
				if (vm is BaseGroupLayerViewModel groupVm) groupVm.IsExpanded = true;
			}

			if (skippedClips > 0)
			{
				Globals.Instance.Log.Info(
					"Converted SVG layer \"" + svgLayer.Name +
					"\" into " + shapes.Count + " closed shape(s); " + skippedClips +
					" clipped-out drawing(s) skipped so their clip bounds don't show up as outlines.");
			}
		}

		/// <summary>
		/// Walk visuals recursively to collect every GeometryDrawing in the SVG tree, computing
		/// the transform to the viewport along the way.
		///
		/// Elements that are not visible or have an opacity of zero are skipped entirely, along
		/// with their descendants.
		/// </summary>
		private static void WalkVisualTreeForGeometry(
			Visual visual,
			FrameworkElement viewport,
			List<(Geometry geometry, Brush fill, Pen stroke, Matrix transform)> output,
			ref int skippedClipCount)
		{
			if (visual is UIElement ui)
			{
				// Returning here also skips every descendant of a hidden or fully transparent
				// element.
				if (ui.Visibility != Visibility.Visible || ui.Opacity <= 0.0)
				{
					return;
				}
			}

			DrawingGroup drawing = VisualTreeHelper.GetDrawing(visual);
			if (drawing != null)
			{
				// TransformToAncestor returns a GeneralTransform. If the result is not an affine
				// Transform, identity is used instead. The viewport is found by walking up from
				// the walk's root, so it is always an ancestor here.
				var transformToViewport = visual.TransformToAncestor(viewport) as Transform;
				Matrix transformToRoot = transformToViewport?.Value ?? Matrix.Identity;
				CollectDrawings(drawing, Matrix.Identity, transformToRoot, output, ref skippedClipCount);
			}

			int n = VisualTreeHelper.GetChildrenCount(visual);
			for (int i = 0; i < n; i++)
			{
				if (VisualTreeHelper.GetChild(visual, i) is Visual child)
				{
					WalkVisualTreeForGeometry(child, viewport, output, ref skippedClipCount);
				}
			}
		}

		/// <summary>
		/// Recurse into a DrawingGroup or image-contained drawing and collect every leaf
		/// GeometryDrawing with its accumulated world transform. Image drawings (<see cref="ImageDrawing"/>)
		/// are traversed via their <c>ImageSource</c>'s drawing tree; drawings that cannot be
		/// vectorised are dropped and counted.
		/// </summary>
		private static void CollectDrawings(
			Drawing           drawing,
			Matrix            localTransform,
			Matrix            transformToRoot,
			List<(Geometry geometry, Brush fill, Pen stroke, Matrix transform)> output,
			ref int           skippedImageCount)
		{
			if (drawing is DrawingGroup group)
			{
				// WPF matrices apply left to right, so a nested group's own transform is applied
				// before the transforms of its enclosing groups.
				var next = group.Transform != null ? Matrix.Multiply(group.Transform.Value, localTransform) : localTransform;
				foreach (var child in group.Children) CollectDrawings(child, next, transformToRoot, output, ref skippedImageCount);
			}
			else if (drawing is GeometryDrawing gd && gd.Geometry != null)
			{
				output.Add((gd.Geometry, gd.Brush, gd.Pen, Matrix.Multiply(localTransform, transformToRoot)));
			}
			else if (drawing is ImageDrawing id
				&& id.ImageSource is DrawingImage innerImage
				&& innerImage.Drawing != null)
			{
				var innerBounds = innerImage.Drawing.Bounds;
				var outerRect   = id.Rect;
				if (innerBounds.Width > 0 && innerBounds.Height > 0 && !outerRect.IsEmpty)
				{
					// Maps the inner drawing's bounds onto the image rect. For example, with
					// bounds (10,10,50×50) and rect (0,0,100×100), the point (60,60) is shifted to
					// (50,50), then scaled by 2 to (100,100).
					var imgMatrix = new Matrix();
					imgMatrix.Translate(-innerBounds.X, -innerBounds.Y);
					imgMatrix.Scale(outerRect.Width / innerBounds.Width, outerRect.Height / innerBounds.Height);
					imgMatrix.Translate(outerRect.X, outerRect.Y);
					// The image mapping is applied first, then the transforms of the enclosing
					// groups.
					CollectDrawings(innerImage.Drawing, Matrix.Multiply(imgMatrix, localTransform), transformToRoot, output, ref skippedImageCount);
				}
				else skippedImageCount++;
			}
			else if (drawing is GlyphRunDrawing grd && grd.GlyphRun != null)
			{
				// Text glyphs are emitted as a filled path built from the glyph run's geometry.
				var geom = grd.GlyphRun.BuildGeometry();
				var brush = grd.ForegroundBrush;
				if (geom != null && !geom.IsEmpty())
				{
					output.Add((geom, brush, null, Matrix.Multiply(localTransform, transformToRoot)));
				}
				else skippedImageCount++;
			}
			else if (drawing is ImageDrawing)
			{
				skippedImageCount++;
			}
		}

		/// <summary>
		/// Combined axis-aligned bounds of every point and tangent handle of the given shape
		/// layers, used for the group's Left/Top/Width/Height.
		/// </summary>
		private static Rect ComputeOverallBounds(List<ShapeLayer> shapes)
		{
			// Sentinels start inverted; if no point is visited, minX stays greater than maxX.
			double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
			foreach (var s in shapes)
			{
				foreach (var sp in s.SubPaths)
				{
					foreach (var p in sp.Points)
					{
						UpdateBounds(p.X,          p.Y,          ref minX, ref minY, ref maxX, ref maxY);
						UpdateBounds(p.X + p.InX,  p.Y + p.InY,  ref minX, ref minY, ref maxX, ref maxY);
						UpdateBounds(p.X + p.OutX, p.Y + p.OutY, ref minX, ref minY, ref maxX, ref maxY);
					}
				}
			}
			if (minX > maxX) return Rect.Empty; // empty input set
			return new Rect(minX, minY, maxX - minX, maxY - minY);
		}

		/// <summary>
		/// Translate every sub-path point of a shape by the given delta. Tangent handles are
		/// relative to their points and move with them.
		/// </summary>
		private static void TranslateShape(ShapeLayer shape, double dx, double dy)
		{
			foreach (var sp in shape.SubPaths)
			{
				foreach (var p in sp.Points)
				{
					p.X += dx;
					p.Y += dy;
				}
			}
		}

		/// <summary>
		/// Square root of |M11*M22 - M12*M21| - the uniform scale factor implied by a 2-D
		/// affine transform. Used to compensate stroke thickness when the source SVG scales
		/// content.
		/// </summary>
		private static double ScaleFactorOf(Matrix m)
		{
			// The square root of the area scale serves as a single thickness factor. For example,
			// scales of 2 and 3 give det 6, so a 1px stroke becomes about 2.449px.
			double det = System.Math.Abs(m.M11 * m.M22 - m.M12 * m.M21);
			// A degenerate transform has determinant 0; falling back to 1 keeps the stroke from
			// collapsing to zero.
			return det > 0 ? System.Math.Sqrt(det) : 1.0;
		}

		/// <summary>
		/// The search starts at the element itself and returns the nearest element named
		/// "SvgImage", or null.
		/// </summary>
		private static FrameworkElement FindSvgImageAncestor(DependencyObject start)
		{
			for (DependencyObject d = start; d != null; d = VisualTreeHelper.GetParent(d))
			{
				if (d is FrameworkElement fe && fe.Name == "SvgImage") return fe;
			}
			return null;
		}

		private static void UpdateBounds(double x, double y, ref double minX, ref double minY, ref double maxX, ref double maxY)
		{
			if (x < minX) minX = x;
			if (x > maxX) maxX = x;
			if (y < minY) minY = y;
			if (y > maxY) maxY = y;
		}
	}
}
