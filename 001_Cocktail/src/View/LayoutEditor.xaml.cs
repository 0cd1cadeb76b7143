/*
 * Code-behind for a WPF layout-editing canvas. It routes mouse, keyboard, wheel and file-drop
 * input to the current tool, to the selected layer's manipulator, to a sculpt brush or to
 * right-click menus, and it redraws the rulers and the grid viewport around the canvas. Pan state
 * is set on a ruler mouse-down and read by the move, up and leave handlers; a held Space key lets
 * the left button start a pan. Several handlers record the scroll offsets before acting and put
 * them back in a Loaded-priority dispatcher callback, so tool actions do not move the viewport.
 * Ruler ticks and the grid are recomputed on scroll, zoom, and unit or resolution changes; Loaded
 * subscribes to those property events and Unloaded unsubscribes.
 */
using Cocktail.Model;
using Cocktail.Model.Layers;
using Cocktail.Utility;
using Cocktail.ViewModel;
using Cocktail.ViewModel.LayoutEditor;
using Velmetix.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Media = System.Windows.Media;

namespace Cocktail.View {
	public partial class LayoutEditor : UserControl {
		/// <summary>
		/// Dependency properties of the editor; LayoutOffsetY defaults to 0 and LayoutControlOffset
		/// to the point (0,0).
		/// </summary>
		public static readonly DependencyProperty LayoutOffsetYProperty =
			DependencyProperty.Register("LayoutOffsetY", typeof(double), typeof(LayoutEditor), new PropertyMetadata(0d));

		public static readonly DependencyProperty LayoutControlOffsetProperty =
			DependencyProperty.Register("LayoutControlOffset", typeof(Point), typeof(LayoutEditor),
				new PropertyMetadata(new Point(0, 0)));
		/// <summary>
		/// Holds the current LayoutViewModel; LayoutEditor_DataContextChanged assigns it from the
		/// DataContext, and most handlers read the tool, properties and layers through it.
		/// </summary>
		public static readonly DependencyProperty LayoutProperty =
			DependencyProperty.Register(nameof(Layout), typeof(LayoutViewModel), typeof(LayoutEditor), new PropertyMetadata(null));
		/// <summary>
		/// Pulsed true and then false by ZoomTransform_Changed and
		/// BindableScrollViewer_SizeChanged, so a binding sees one change to true and one back to
		/// false each time the grid must refresh.
		/// </summary>
		public static readonly DependencyProperty UpdateGridProperty =
			DependencyProperty.Register(nameof(UpdateGrid), typeof(bool), typeof(LayoutEditor), new PropertyMetadata(false));
		/// <summary>
		/// Tile rectangle of the background grid, written only by ResizeGrid from the resolution
		/// setting.
		/// </summary>
		public static readonly DependencyProperty GridViewportProperty =
			DependencyProperty.Register(nameof(GridViewport), typeof(Rect), typeof(LayoutEditor), new PropertyMetadata(null));

		/// <summary>
		/// True from a pan-starting mouse-down until EndPan; it gates the move handler and keeps a
		/// second mouse-down from restarting a pan midway.
		/// </summary>
		private bool _panning;
		/// <summary>
		/// Set by the Space key while no text control has focus; together with the left button it
		/// starts a pan in ShouldStartPan.
		/// </summary>
		private bool _spaceHeld;
		/// <summary>
		/// Mouse position relative to CanvasScrollViewer at the start of a pan; with _scrollStart
		/// it is the fixed origin that every later move is measured from.
		/// </summary>
		private Point _panStart;
		private Point _scrollStart;
		/// <summary>
		/// Cursor saved before the pan cursor is shown, so EndPan can put back whatever was there.
		/// </summary>
		private Cursor _previousCursor;
		/// <summary>
		/// Layout wired up by the last DataContext change, kept so its tool shortcuts and
		/// PropertyChanged handler can be removed when another layout arrives.
		/// </summary>
		private LayoutViewModel _currentLayout;
		/// <summary>
		/// Project property objects subscribed in LayoutEditor_Loaded, kept so Unloaded detaches
		/// from the same instances even if the project's property table changes meanwhile.
		/// </summary>
		private Property _pixelDensityProperty;
		private Property _baseUnitsProperty;

		public LayoutEditor() {
			InitializeComponent();
		}

		/// <summary>
		/// Raster extensions accepted in a drop, compared without regard to case so ".PNG" also
		/// matches; ".svg" is accepted separately in IsDroppableFile and goes to SvgLayer creation.
		/// </summary>
		private static readonly HashSet<string> _imageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tiff", ".tif"
		};

		private bool ShouldStartPan(MouseButtonEventArgs e) {
			// Middle button, or left button while space is held.
			return e.ChangedButton == MouseButton.Middle
				|| (e.ChangedButton == MouseButton.Left && _spaceHeld);
		}

		/// <summary>
		/// Starts a pan only when none is running and the button qualifies. The start mouse point
		/// and scroll offsets are stored, the cursor changes, and the scroll viewer captures the
		/// mouse so move and up events keep arriving when the pointer leaves the ruler. Marking the
		/// event handled keeps the press from reaching tools or selection.
		/// </summary>
		private void Ruler_MouseDownPan(object sender, MouseButtonEventArgs e) {
			if (_panning || !ShouldStartPan(e) || CanvasScrollViewer == null) {
				return;
			}
			_panning = true;
			_panStart = e.GetPosition(CanvasScrollViewer);
			_scrollStart = new Point(CanvasScrollViewer.HorizontalOffset, CanvasScrollViewer.VerticalOffset);
			_previousCursor = Cursor;
			Cursor = System.Windows.Input.Cursors.ScrollAll;
			CanvasScrollViewer.CaptureMouse();
			e.Handled = true;
		}

		private void Ruler_MouseMovePan(object sender, MouseEventArgs e) {
			if (!_panning || CanvasScrollViewer == null) {
				return;
			}
			// CanvasPan.Offset receives the start offsets, the start and current mouse points, and
			// the extent and viewport sizes, and returns the offsets to scroll to for this drag
			// position.
			var offset = CanvasPan.Offset(_scrollStart, _panStart, e.GetPosition(CanvasScrollViewer),
				new Size(CanvasScrollViewer.ExtentWidth, CanvasScrollViewer.ExtentHeight),
				new Size(CanvasScrollViewer.ViewportWidth, CanvasScrollViewer.ViewportHeight));
			CanvasScrollViewer.ScrollToHorizontalOffset(offset.X);
			CanvasScrollViewer.ScrollToVerticalOffset(offset.Y);
			e.Handled = true;
		}

		private void Ruler_MouseUpPan(object sender, MouseButtonEventArgs e) {
			if (!_panning) {
				return;
			}
			EndPan();
			e.Handled = true;
		}

		/// <summary>
		/// Leaving the ruler ends a running pan even if the button is still down, releasing capture
		/// and restoring the cursor.
		/// </summary>
		private void Ruler_MouseLeavePan(object sender, MouseEventArgs e) {
			EndPan();
		}

		/// <summary>
		/// Returns early when no pan is active, so the up, leave and Space-release handlers can all
		/// call it without checking first.
		/// </summary>
		private void EndPan() {
			if (!_panning) {
				return;
			}
			_panning = false;
			Cursor = _previousCursor;
			CanvasScrollViewer?.ReleaseMouseCapture();
		}

		/// <summary>
		/// Space arms panning only when no text box or combo box has focus, so typing a space still
		/// reaches those controls; elsewhere the key is marked handled.
		/// </summary>
		private void CocktailWindow_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Space && !IsTextInputFocused()) {
				_spaceHeld = true;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Releasing Space disarms panning and ends a pan already in progress, even while the mouse
		/// button stays down.
		/// </summary>
		private void CocktailWindow_KeyUp(object sender, KeyEventArgs e) {
			if (e.Key != Key.Space) {
				return;
			}
			_spaceHeld = false;
			if (_panning) {
				EndPan();
			}
		}

		/// <summary>
		/// TextBoxBase matches text boxes and rich text boxes; ComboBox is checked as well.
		/// </summary>
		private static bool IsTextInputFocused() {
			return Keyboard.FocusedElement is System.Windows.Controls.Primitives.TextBoxBase || Keyboard.FocusedElement is ComboBox;
		}

		public LayoutViewModel Layout {
			get => (LayoutViewModel)GetValue(LayoutProperty);
			set => SetValue(LayoutProperty, value);
		}
		bool UpdateGrid {
			get { return (bool)GetValue(UpdateGridProperty); }
			set { SetValue(UpdateGridProperty, value); }
		}
		Rect GridViewport {
			get { return (Rect)GetValue(GridViewportProperty); }
			set { SetValue(GridViewportProperty, value); }
		}

		/// <summary>
		/// Checks run in a fixed order: right-click menus, Alt layer cycling, Shift sub-path
		/// cycling, a sculpt stroke, a geometric shape pick on empty canvas, and finally the
		/// current tool's LeftButtonDown. Each earlier branch that succeeds returns, so the tool
		/// only sees clicks that nothing before it consumed.
		/// </summary>
		private void CocktailWindow_MouseDown(object sender, MouseButtonEventArgs e) {
			Focus(); // the editor's keys (nudge, delete, ...) need the keyboard focus inside it
			// Right-click with the select tool opens the context menu of whatever is under the cursor.
			if (e.ChangedButton == MouseButton.Right && Layout?.CurrentTool is SelectToolViewModel) {
				// Short-circuit evaluation opens at most one menu, trying the shape manipulator,
				// then the warp, then the layer. The handler returns here whether or not a menu
				// opened.
				if (TryOpenShapeContextMenu(e) || TryOpenWarpContextMenu(e) || TryOpenLayerContextMenu(e)) {
					e.Handled = true;
				}
				return;
			}

			if (e.ChangedButton == MouseButton.Left && Layout?.CurrentTool is SelectToolViewModel) {
				// Alt + Left-click: cycle through the layers under the cursor
				if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt && CycleSelectionAt(e.GetPosition(LayoutCanvas))) {
					e.Handled = true;
					return;
				}
				// Shift + Left-click: cycle through sub-paths
				if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && TryCycleShapeSubPath(e)) {
					e.Handled = true;
					return;
				}
				// Sculpt mode: a left-drag over the canvas reshapes the shape/warp
				// under the brush instead of selecting/moving a handle.
				ISculptManipulatorView sculptView;
				if (TryGetSculptTargetView(out sculptView) && sculptView.TryBeginSculptStroke(e.GetPosition(ManipulatorCanvas))) {
					e.Handled = true;
					return;
				}
				// Plain click outside any layer or handle: pick the top-most shape under the click.
				if (Keyboard.Modifiers == ModifierKeys.None) {
					// If the element under the pointer belongs to a layer or a manipulator, the
					// normal selection path handles the click; the geometric pick runs only over
					// elements without such a DataContext.
					var hit = Mouse.DirectlyOver as FrameworkElement;
					bool overLayer = hit?.DataContext is LayerViewModel or ManipulatorViewModel;
					if (!overLayer) {
						var picked = CanvasLayerPick(e.GetPosition(LayoutCanvas));
						if (picked != null) {
							picked.IsSelected = true;
							e.Handled = true;
							return;
						}
					}
				}
			}

			// Prevent ScrollViewer from affecting selection when active tool is selected
			// and the click is not on the scroll bars
			if (e.ChangedButton == MouseButton.Left && Layout.CurrentTool != null) {
				// Only presses whose source is one of the two canvases or the scroll viewer itself
				// reach the tool; presses on scroll bars have other sources and are left to the
				// scroll viewer.
				if (e.Source == LayoutCanvas || e.Source == ManipulatorCanvas || e.OriginalSource is ScrollViewer) {
					// Offsets are captured before the tool runs so the deferred callback can undo
					// any scroll the click triggers.
					var h = CanvasScrollViewer.HorizontalOffset;
					var v = CanvasScrollViewer.VerticalOffset;

					// Perform the click action immediately before any scroll is applied
					Layout.CurrentTool.LeftButtonDown(e.GetPosition(LayoutCanvas));

					// Prevent any residual automatic scroll shifts
					Dispatcher.BeginInvoke(new Action(() => {
						// The 0.1 tolerance ignores floating-point jitter; Loaded priority runs
						// the check after pending layout work, so the restore applies after any
						// scroll that layout caused.
						if (Math.Abs(CanvasScrollViewer.HorizontalOffset - h) > 0.1 || Math.Abs(CanvasScrollViewer.VerticalOffset - v) > 0.1) {
							CanvasScrollViewer.ScrollToHorizontalOffset(h);
							CanvasScrollViewer.ScrollToVerticalOffset(v);
						}
					}), System.Windows.Threading.DispatcherPriority.Loaded);
				}
			}
		}

		private void CocktailWindow_DragOver(object sender, DragEventArgs e) {
			// Copy is offered only when at least one file has a supported extension; other data,
			// or only unsupported files, shows None.
			e.Effects = GetDroppedFiles(e).Count > 0 ? DragDropEffects.Copy : DragDropEffects.None;
			e.Handled = true;
		}

		private void CocktailWindow_Drop(object sender, DragEventArgs e) {
			if (Layout == null) {
				return;
			}
			var files = GetDroppedFiles(e);
			if (files.Count == 0) {
				return;
			}
			AddImagesAt(files, e.GetPosition(LayoutCanvas));
			e.Handled = true;
		}

		/// <summary>
		/// Returns an empty list rather than null when the payload is not a file-drop string array,
		/// so callers only need to test Count.
		/// </summary>
		private static List<string> GetDroppedFiles(DragEventArgs e) {
			if (!e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetData(DataFormats.FileDrop) is not string[] paths) {
				return new List<string>();
			}
			return paths.Where(IsDroppableFile).ToList();
		}

		/// <summary>
		/// Path.GetExtension includes the leading dot, which matches the form of the set entries;
		/// files with any other extension, or none, are rejected.
		/// </summary>
		private static bool IsDroppableFile(string path) {
			string extension = Path.GetExtension(path);
			return _imageExtensions.Contains(extension) || string.Equals(extension, ".svg", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Adds one layer per dropped file, placed at the drop point in canvas
		/// coordinates and cascaded. SVG files become SvgLayers, other files
		/// ImageLayers; a single undo command covers the whole drop.
		/// </summary>
		private void AddImagesAt(List<string> files, Point dropPoint) {
			// Pixels-per-unit of the project; 1 when unknown.
			double PixelsPerUnit = Globals.Instance.MainWindowVM?.Project?.PixelsPerUnit ?? 1.0;
			// Artboard size is read as boxed doubles from the layout's properties and caps the
			// size of each dropped layer.
			double artboardWidth = (double)Layout.Properties[PropertyNames.Width].Value;
			double artboardHeight = (double)Layout.Properties[PropertyNames.Height].Value;
			// The atomic operation brackets every AddLayer call, so one undo removes the whole
			// drop rather than one file at a time.
			Layout.UndoContext.StartAtomicOperation();
			LayerViewModel lastLayer = null;
			// Each file is shifted 15 further units right and down: the first lands at the drop
			// point, the third at drop point plus 30 on both axes.
			const double offset = 15;
			double cascade = 0;
			foreach (var path in files) {
				Layer layer = Path.GetExtension(path).Equals(".svg", StringComparison.OrdinalIgnoreCase)
					? CreateDroppedSvgLayer(path, dropPoint, cascade, PixelsPerUnit, artboardWidth, artboardHeight)
					: CreateDroppedImageLayer(path, dropPoint, cascade, PixelsPerUnit, artboardWidth, artboardHeight);
				lastLayer = Layout.AddLayer(layer);
				cascade += offset;
			}
			Layout.UndoContext.EndAtomicOperation();
			// Only the last added layer becomes selected; an empty file list leaves lastLayer null
			// and changes no selection.
			if (lastLayer != null) {
				lastLayer.IsSelected = true;
			}
		}

		/// <summary>
		/// Loads the bitmap completely (OnLoad) and bypasses the image cache, so a file changed on
		/// disk is read again, then sizes the layer from its pixel dimensions through
		/// SvgInsertionScale. Any exception while loading, such as a relative path the absolute Uri
		/// constructor rejects, falls back to half the artboard.
		/// </summary>
		private static Cocktail.Model.Layers.ImageLayer CreateDroppedImageLayer(string path, Point dropPoint,
			double cascade, double pixelsPerUnit, double artboardWidth, double artboardHeight) {
			double width;
			double height;
			try {
				var bitmap = new Media.Imaging.BitmapImage();
				bitmap.BeginInit();
				bitmap.CacheOption = Media.Imaging.BitmapCacheOption.OnLoad;
				bitmap.CreateOptions = Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
				bitmap.UriSource = new Uri(path, UriKind.Absolute);
				bitmap.EndInit();
				(width, height) = SvgInsertionScale(bitmap.PixelWidth, bitmap.PixelHeight,
					pixelsPerUnit, artboardWidth, artboardHeight);
			} catch {
				(width, height) = DefaultDroppedImageSize(artboardWidth, artboardHeight);
			}
			// The frame's top-left is the drop point plus the cascade; Uniform stretch keeps the
			// picture's aspect inside a frame whose aspect may differ after the fallback size.
			return new Cocktail.Model.Layers.ImageLayer {
				Left = dropPoint.X + cascade,
				Top = dropPoint.Y + cascade,
				Width = width,
				Height = height,
				FileName = new Cocktail.Model.FilePath { RelativePath = path },
				Stretch = Media.Stretch.Uniform
			};
		}

		/// <summary>
		/// Builds an SvgLayer frame from the rendered size of the SVG document, scaled
		/// via SvgInsertionScale and placed at the drop point. Falls back to half the
		/// artboard when the document cannot be read.
		/// </summary>
		private static Cocktail.Model.Layers.SvgLayer CreateDroppedSvgLayer(string path, Point dropPoint,
			double cascade, double pixelsPerUnit, double artboardWidth, double artboardHeight) {
			double width;
			double height;
			try {
				// The converter turns the file path into an ImageSource; its Width and Height give
				// the rendered document size, and a null source or a zero size uses the default
				// size instead.
				var source = new FilenameToSvgSourceConverter().Convert(path, typeof(Media.ImageSource), null, CultureInfo.InvariantCulture) as Media.ImageSource;
				if (source != null && source.Width > 0 && source.Height > 0) {
					(width, height) = SvgInsertionScale(source.Width, source.Height, pixelsPerUnit, artboardWidth, artboardHeight);
				} else {
					(width, height) = DefaultDroppedImageSize(artboardWidth, artboardHeight);
				}
			} catch {
				(width, height) = DefaultDroppedImageSize(artboardWidth, artboardHeight);
			}

			return new Cocktail.Model.Layers.SvgLayer {
				Left = dropPoint.X + cascade,
				Top = dropPoint.Y + cascade,
				Width = width,
				Height = height,
				FileName = new Cocktail.Model.FilePath { RelativePath = path },
				Stretch = Media.Stretch.Uniform
			};
		}

		/// <summary>
		/// Converts a native image size in pixels to user units by dividing by the
		/// pixels-per-unit (when positive), then shrinks the result to fit the artboard,
		/// preserving aspect. Zero/negative artboard dims apply the scale unclamped.
		/// Pure; returns (width, height) in user space.
		/// </summary>
		private static (double Width, double Height) SvgInsertionScale(double nativeWidthSvg, double nativeHeightSvg,
			double pixelsPerUnit, double artboardWidth, double artboardHeight) {
			// Divides by pixels-per-unit only when it is positive; otherwise pixel values are used
			// as units. Example: 1200×600 px at 2 px per unit gives 600×300.
			double width = pixelsPerUnit > 0 ? nativeWidthSvg / pixelsPerUnit : nativeWidthSvg;
			double height = pixelsPerUnit > 0 ? nativeHeightSvg / pixelsPerUnit : nativeHeightSvg;
			if (artboardWidth > 0 && artboardHeight > 0) {
				// Only shrinks, never enlarges, using the smaller ratio so both sides fit.
				// Continuing the example with a 400×400 artboard: ratio = min(400/600, 400/300) ≈
				// 0.667, giving 400×200.
				if (width > artboardWidth || height > artboardHeight) {
					double ratio = Math.Min(artboardWidth / width, artboardHeight / height);
					width *= ratio;
					height *= ratio;
				}
			}
			return (width, height);
		}

		private static (double Width, double Height) DefaultDroppedImageSize(double artboardWidth, double artboardHeight) {
			// Each axis is handled on its own: an 800×600 artboard gives 400×300, and a
			// non-positive dimension falls back to 100 for that axis only.
			return (artboardWidth > 0 ? artboardWidth * 0.5 : 100d,
				artboardHeight > 0 ? artboardHeight * 0.5 : 100d);
		}

		/// <summary>
		/// Collects the unique LayerViewModels hit at the given point in canvas coordinates.
		/// Walks the visual tree first, then appends shape layers via geometric hit test
		/// since not every shape is found by VisualTreeHelper.
		/// </summary>
		private List<LayerViewModel> CollectHitLayers(Point point) {
			// The hit test has no filter and always continues, so every visual under the point is
			// visited; each is mapped to its nearest LayerViewModel ancestor and added once. WPF
			// reports hits from the front-most visual backwards, so the list starts with the layer
			// drawn on top.
			var hits = new List<LayerViewModel>();
			VisualTreeHelper.HitTest(LayoutCanvas, null, result => {
				var layer = FindLayerAncestor(result.VisualHit);
				if (layer != null && !hits.Contains(layer)) {
					hits.Add(layer);
				}
				return HitTestResultBehavior.Continue;
			}, new PointHitTestParameters(point));
			// Fall back for shape layers, hit-tested against their geometry.
			foreach (var model in EnumerateAllLayers(Layout?.Layers)) {
				if (model is ShapeLayerViewModel shapeVM && !hits.Contains(model) && ShapeContainsPoint(shapeVM, point)) {
					hits.Add(model);
				}
			}
			return hits;
		}

		/// <summary>
		/// Depth-first pre-order: each layer comes before its children, and the children before the
		/// next sibling, so A{B,C},D yields A, B, C, D. A null collection at any level yields
		/// nothing.
		/// </summary>
		private static IEnumerable<LayerViewModel> EnumerateAllLayers(IEnumerable<LayerViewModel> layers) {
			if (layers == null) {
				yield break;
			}
			foreach (var layer in layers) {
				yield return layer;
				foreach (var child in EnumerateAllLayers(layer.ChildLayers)) {
					yield return child;
				}
			}
		}

		/// <summary>
		/// Overwrites topLayer on every match, so the result is the last shape containing the point
		/// in pre-order; it is null when none does. Non-shape layers are ignored.
		/// </summary>
		private LayerViewModel CanvasLayerPick(Point point) {
			LayerViewModel topLayer = null;
			foreach (var model in EnumerateAllLayers(Layout?.Layers)) {
				if (model is ShapeLayerViewModel shapeVM && ShapeContainsPoint(shapeVM, point)) {
					topLayer = model;
				}
			}
			return topLayer;
		}

		/// <summary>
		/// Rebuilds the shape's outline in the visual's own coordinates and tests the point there.
		/// The canvas point is mapped by inverting the visual-to-canvas transform; Inverse is null
		/// when that transform cannot be inverted, for example at zero scale, and the method then
		/// returns false.
		/// </summary>
		private bool ShapeContainsPoint(ShapeLayerViewModel vm, Point point) {
			if (vm?.Model?.Visual is not FrameworkElement visual || vm.Model is not ShapeLayer shapeLayer || shapeLayer.SubPaths == null) {
				return false;
			}
			var canvasToLocalTransform = visual.TransformToVisual(LayoutCanvas)?.Inverse;
			if (canvasToLocalTransform == null) {
				return false;
			}
			var localPoint = canvasToLocalTransform.Transform(point);
			// Nonzero fill counts overlapping sub-paths and self-intersecting areas as inside,
			// whereas EvenOdd would treat overlaps as holes.
			var geometry = new PathGeometry { FillRule = FillRule.Nonzero };
			foreach (var subPath in shapeLayer.SubPaths) {
				var pts = subPath.Points;
				// A closed figure needs at least two anchors; shorter or null point lists add
				// nothing.
				if (pts == null || pts.Count < 2) {
					continue;
				}

				var figure = new PathFigure {
					IsClosed = true,
					StartPoint = new Point(pts[0].X, pts[0].Y)
				};
				// Each segment is a cubic Bezier whose first control is the previous anchor plus
				// its out-handle and whose second control is the current anchor plus its
				// in-handle, so handles are offsets from their anchor. Example: previous (0,0)
				// with Out (10,0), current (20,20) with In (0,-10) gives controls (10,0) and
				// (20,10), ending at (20,20).
				for (int k = 1; k < pts.Count; k++) {
					var previousPoint = pts[k - 1];
					var currentPoint = pts[k];
					figure.Segments.Add(new BezierSegment(
						new Point(previousPoint.X + previousPoint.OutX, previousPoint.Y + previousPoint.OutY),
						new Point(currentPoint.X + currentPoint.InX, currentPoint.Y + currentPoint.InY),
						new Point(currentPoint.X, currentPoint.Y),
						false));
				}
				// The closing segment returns from the last anchor to the first by the same handle
				// rule, so the first point's in-handle shapes the closure.
				var lastPoint = pts[pts.Count - 1];
				var firstPoint = pts[0];
				figure.Segments.Add(new BezierSegment(
					new Point(lastPoint.X + lastPoint.OutX, lastPoint.Y + lastPoint.OutY),
					new Point(firstPoint.X + firstPoint.InX, firstPoint.Y + firstPoint.InY),
					figure.StartPoint,
					false));

				// Skip rotation wrap when the subpath has no rotation to
				// avoid an extra Bounds computation per subpath.
				if (Math.Abs(subPath.Rotation) > 1e-9) {
					// Rotation, in degrees, is about the centre of the figure's own bounding box;
					// a temporary PathGeometry supplies Bounds, and the figure is removed from it
					// again before joining the combined geometry. Every anchor and both controls
					// of each segment are transformed, so the curve rotates as a whole.
					var bounds = new PathGeometry();
					bounds.Figures.Add(figure);
					var bbox = bounds.Bounds;
					bounds.Figures.Clear();
					if (!bbox.IsEmpty) {
						var rotateTransform = new RotateTransform(subPath.Rotation,
							bbox.X + bbox.Width * 0.5, bbox.Y + bbox.Height * 0.5);
						figure.StartPoint = rotateTransform.Transform(figure.StartPoint);
						foreach (var segment in figure.Segments) {
							if (segment is BezierSegment bezierSegment) {
								bezierSegment.Point1 = rotateTransform.Transform(bezierSegment.Point1);
								bezierSegment.Point2 = rotateTransform.Transform(bezierSegment.Point2);
								bezierSegment.Point3 = rotateTransform.Transform(bezierSegment.Point3);
							}
						}
					}
				}
				geometry.Figures.Add(figure);
			}
			// A geometry with no figures reports no hit; FillContains tests only the filled
			// interior, not a stroke.
			return geometry.Figures.Count > 0 && geometry.FillContains(localPoint);
		}

		/// <summary>
		/// Selects the next layer under the point after the currently selected one,
		/// or the first one when the selection is not under the point.
		/// </summary>
		private bool CycleSelectionAt(Point point) {
			// Example: hits [A, B, C] with B selected selects C; with C selected it wraps to A;
			// with a selection not in the list it selects A. Repeated Alt+clicks therefore step
			// down through stacked layers.
			var hits = CollectHitLayers(point);
			if (hits.Count == 0) {
				return false;
			}
			var selectedLayer = Globals.Instance.SelectedItem as LayerViewModel;
			int current = selectedLayer != null ? hits.IndexOf(selectedLayer) : -1;
			int next = current >= 0 ? (current + 1) % hits.Count : 0;
			hits[next].IsSelected = true;
			return true;
		}

		/// <summary>
		/// Each item calls align with its own PointAlign; the local function's mode parameter is
		/// bound per call, so each click handler keeps the mode it was created with.
		/// </summary>
		private static MenuItem CreateAlignMenu(Action<PointAlign> align) {
			var menu = new MenuItem { Header = "Align" };
			void addItem(string header, PointAlign mode) {
				var item = new MenuItem { Header = header };
				void itemClick(object s, RoutedEventArgs args) { align(mode); }
				item.Click += itemClick;
				menu.Items.Add(item);
			}
			addItem("Left", PointAlign.Left);
			addItem("Center", PointAlign.CenterHorizontal);
			addItem("Right", PointAlign.Right);
			menu.Items.Add(new Separator());
			addItem("Top", PointAlign.Top);
			addItem("Middle", PointAlign.CenterVertical);
			addItem("Bottom", PointAlign.Bottom);
			return menu;
		}

		/// <summary>
		/// Contextual right-click menu for a selected shape layer's point manipulator:
		/// smooth toggle for the current selection, handle reset, subdivide for 2+
		/// points, straighten/distribute for 3+ points, align, select-all, delete and sculpt.
		/// </summary>
		private void AddShapeManipulatorMenu(ContextMenu menu, ShapeManipulatorViewModel viewModel) {
			// Items depend on how many points are selected: two or more add Subdivide and Align,
			// three or more add Straighten and Distribute, and one or more adds Delete. A leading
			// separator is added only when the menu already has items.
			if (viewModel == null) {
				return;
			}
			if (menu.Items.Count > 0) {
				menu.Items.Add(new Separator());
			}
			var smoothItem = new MenuItem { Header = "Smooth", IsCheckable = true, IsChecked = viewModel.SelectionAllSmooth() };
			// The smooth state is read again at click time: if every selected node is smooth the
			// click clears it, otherwise it sets smooth on all of them.
			void smoothClick(object s, RoutedEventArgs args) { viewModel.SetSmoothOnSelection(!viewModel.SelectionAllSmooth()); }
			smoothItem.Click += smoothClick;
			menu.Items.Add(smoothItem);
			var resetItem = new MenuItem { Header = viewModel.SelectedCount > 0 ? "Reset Selected Nodes" : "Reset Nodes" };
			void resetClick(object s, RoutedEventArgs args) {
				viewModel.ResetHandlesOnSelection();
			}
			resetItem.Click += resetClick;
			menu.Items.Add(resetItem);
			if (viewModel.SelectedCount >= 2) {
				var subdivideItem = new MenuItem { Header = "Subdivide Segment" };
				void subdivideClick(object s, RoutedEventArgs args) { viewModel.SubdivideSelection(); }
				subdivideItem.Click += subdivideClick;
				menu.Items.Add(subdivideItem);
			}
			if (viewModel.SelectedCount >= 3) {
				var straightenItem = new MenuItem { Header = "Straighten Selection" };
				void straightenClick(object s, RoutedEventArgs args) { viewModel.StraightenSelection(); }
				straightenItem.Click += straightenClick;
				menu.Items.Add(straightenItem);
				var distributeItem = new MenuItem { Header = "Distribute Selection" };
				void distributeClick(object s, RoutedEventArgs args) { viewModel.DistributeSelection(); }
				distributeItem.Click += distributeClick;
				menu.Items.Add(distributeItem);
			}
			if (viewModel.SelectedCount >= 2) {
				menu.Items.Add(CreateAlignMenu(viewModel.AlignSelection));
			}
			menu.Items.Add(new Separator());
			var selectAllItem = new MenuItem { Header = "Select All" };
			// Select All passes indices 0 through Points.Count−1, replacing whatever was selected.
			void selectAllClick(object s, RoutedEventArgs args) { viewModel.SetSelection(Enumerable.Range(0, viewModel.Points.Count)); }
			selectAllItem.Click += selectAllClick;
			menu.Items.Add(selectAllItem);
			if (viewModel.SelectedCount > 0) {
				var deleteItem = new MenuItem { Header = viewModel.SelectedCount > 1 ? "Delete Selected Points" : "Delete Selected Point" };
				void deleteClick(object s, RoutedEventArgs args) { viewModel.DeleteSelectedPoints(); }
				deleteItem.Click += deleteClick;
				menu.Items.Add(deleteItem);
			}
			menu.Items.Add(CreateSculptMenu(viewModel));
		}

		/// <summary>
		/// Contextual right-click menu for a selected warp layer's control-point
		/// manipulator: grid resampling, sculpt, horizontal/vertical smoothing of the
		/// selection, straighten/distribute, align and select-all. When a warp view is
		/// given, one item per grid row/column through the clicked point selects that
		/// line; a Symmetry submenu sets the symmetry mode.
		/// </summary>
		private void AddWarpLayerMenu(ContextMenu menu, WarpLayerViewModel viewModel, WarpManipulator warpView, Point menuPoint) {
			// Nothing is added when the warp has no points manipulator.
			var pointsViewModel = viewModel?.PointsManipulator;
			if (pointsViewModel == null) {
				return;
			}
			menu.Items.Add(new Separator());
			var resampleMenu = new MenuItem { Header = "Warp Grid" };
			// Columns and rows can be added up to 16 and removed down to 1; items at a limit are
			// disabled rather than hidden. Each item resamples to one cell more or fewer on that
			// axis.
			var addColumnItem = new MenuItem { Header = "Add Column", IsEnabled = viewModel.CellsX < 16 };
			void addColumnClick(object s, RoutedEventArgs args) { viewModel.ResampleToCells(viewModel.CellsX + 1, viewModel.CellsY); }
			addColumnItem.Click += addColumnClick;
			resampleMenu.Items.Add(addColumnItem);
			var removeColumnItem = new MenuItem { Header = "Remove Column", IsEnabled = viewModel.CellsX > 1 };
			void removeColumnClick(object s, RoutedEventArgs args) { viewModel.ResampleToCells(viewModel.CellsX - 1, viewModel.CellsY); }
			removeColumnItem.Click += removeColumnClick;
			resampleMenu.Items.Add(removeColumnItem);
			var addRowItem = new MenuItem { Header = "Add Row", IsEnabled = viewModel.CellsY < 16 };
			void addRowClick(object s, RoutedEventArgs args) { viewModel.ResampleToCells(viewModel.CellsX, viewModel.CellsY + 1); }
			addRowItem.Click += addRowClick;
			resampleMenu.Items.Add(addRowItem);
			var removeRowItem = new MenuItem { Header = "Remove Row", IsEnabled = viewModel.CellsY > 1 };
			void removeRowClick(object s, RoutedEventArgs args) { viewModel.ResampleToCells(viewModel.CellsX, viewModel.CellsY - 1); }
			removeRowItem.Click += removeRowClick;
			resampleMenu.Items.Add(removeRowItem);
			resampleMenu.Items.Add(new Separator());
			var gridSizeItem = new MenuItem { Header = "Grid Size..." };
			void gridSizeClick(object s, RoutedEventArgs args) {
				// The dialog opens with the current counts and is owned by the editor's window;
				// the grid is resampled only when it returns true.
				var dialog = new WarpGridSizeDialog(viewModel.CellsX, viewModel.CellsY) { Owner = Window.GetWindow(this) };
				if (dialog.ShowDialog() == true) {
					viewModel.ResampleToCells(dialog.Columns, dialog.Rows);
				}
			}
			gridSizeItem.Click += gridSizeClick;
			resampleMenu.Items.Add(gridSizeItem);
			menu.Items.Add(resampleMenu);
			menu.Items.Add(CreateSculptMenu(pointsViewModel));
			menu.Items.Add(new Separator());
			// Unlike the shape menu's Smooth item, the horizontal and vertical flags are captured
			// when the menu is built; since the menu is rebuilt on each right-click, the captured
			// values match the selection shown.
			bool allHorizontal = pointsViewModel.SelectionAllSmoothHorizontal();
			var smoothHorItem = new MenuItem { Header = "Smooth Horizontal", IsCheckable = true, IsChecked = allHorizontal };
			void smoothHorClick(object s, RoutedEventArgs args) { pointsViewModel.SetSmoothHorizontalOnSelection(!allHorizontal); }
			smoothHorItem.Click += smoothHorClick;
			menu.Items.Add(smoothHorItem);
			bool allVertical = pointsViewModel.SelectionAllSmoothVertical();
			var smoothVerItem = new MenuItem { Header = "Smooth Vertical", IsCheckable = true, IsChecked = allVertical };
			void smoothVerClick(object s, RoutedEventArgs args) { pointsViewModel.SetSmoothVerticalOnSelection(!allVertical); }
			smoothVerItem.Click += smoothVerClick;
			menu.Items.Add(smoothVerItem);
			if (pointsViewModel.SelectedCount >= 3) {
				var straightenItem = new MenuItem { Header = "Straighten Selection" };
				void straightenClick(object s, RoutedEventArgs args) { pointsViewModel.StraightenSelection(); }
				straightenItem.Click += straightenClick;
				menu.Items.Add(straightenItem);
				var distributeItem = new MenuItem { Header = "Distribute Selection" };
				void distributeClick(object s, RoutedEventArgs args) { pointsViewModel.DistributeSelection(); }
				distributeItem.Click += distributeClick;
				menu.Items.Add(distributeItem);
			}
			if (pointsViewModel.SelectedCount >= 2) {
				menu.Items.Add(CreateAlignMenu(pointsViewModel.AlignSelection));
			}
			var selectAllItem = new MenuItem { Header = "Select All" };
			void selectAllClick(object s, RoutedEventArgs args) { pointsViewModel.SetSelection(Enumerable.Range(0, pointsViewModel.Points.Count)); }
			selectAllItem.Click += selectAllClick;
			menu.Items.Add(selectAllItem);
			if (warpView != null) {
				// GetRowColumnSelections yields a label and index set for each grid row or column
				// through the clicked point; lineModel gives each handler its own copy of the
				// indices.
				foreach (var (label, indices) in warpView.GetRowColumnSelections(menuPoint)) {
					var lineModel = indices;
					var lineItem = new MenuItem { Header = "Select " + label };
					void lineClick(object s, RoutedEventArgs args) { warpView.SelectIndices(lineModel); }
					lineItem.Click += lineClick;
					menu.Items.Add(lineItem);
				}
			}
			var symmetryMenu = new MenuItem { Header = "Symmetry" };
			// Symmetry modes are listed explicitly; the item matching the current mode is shown
			// checked, and clicking any item sets that mode.
			foreach (var mode in new[] { WarpManipulatorViewModel.SymmetryMode.None, WarpManipulatorViewModel.SymmetryMode.Horizontal, WarpManipulatorViewModel.SymmetryMode.Vertical, WarpManipulatorViewModel.SymmetryMode.Both }) {
				var modeLocal = mode;
				var item = new MenuItem { Header = mode.ToString(), IsCheckable = true, IsChecked = pointsViewModel.Symmetry == modeLocal };
				void itemClick(object s, RoutedEventArgs args) { pointsViewModel.Symmetry = modeLocal; }
				item.Click += itemClick;
				symmetryMenu.Items.Add(item);
			}
			menu.Items.Add(symmetryMenu);
		}

		/// <summary>
		/// Walks up visual parents until a FrameworkElement whose DataContext is a LayerViewModel;
		/// it returns null when the root is passed without a match.
		/// </summary>
		private static LayerViewModel FindLayerAncestor(DependencyObject element) {
			for (; element != null; element = VisualTreeHelper.GetParent(element)) {
				if (element is FrameworkElement frameworkElement && frameworkElement.DataContext is LayerViewModel layer) {
					return layer;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a path such as "Group / Layer / Star" by recursing through LayerViewModel
		/// parents; an unnamed layer shows as "Layer", and the recursion stops at the first parent
		/// that is not a layer.
		/// </summary>
		private static string GetLayerPath(LayerViewModel layer) {
			string name = layer.Model?.Name;
			if (string.IsNullOrEmpty(name)) {
				name = "Layer";
			}
			if (layer.Parent is LayerViewModel parentLayer) {
				return GetLayerPath(parentLayer) + " / " + name;
			}
			return name;
		}

		// MARK: - Sculpt brush

		/// <summary>
		/// The sculptable manipulator of the current selection at the time of the
		/// call — a warp layer's points or a shape layer's points — or null when
		/// there is none or its warp is suspended. Resolved against the current
		/// Globals.SelectedItem rather than captured, so a Sculpt toggle or menu
		/// command acts on whatever is selected now.
		/// </summary>
		private ISculptManipulator CurrentSculptTarget() {
			var selection = Globals.Instance.SelectedItem;
			if (selection is WarpLayerViewModel warpVM) {
				return warpVM.SuspendWarp ? null : warpVM.PointsManipulator;
			}
			if (selection is ShapeLayerViewModel shapeVM) {
				// A shape manipulator that does not implement ISculptManipulator yields null here,
				// so sculpt commands stay disabled for it.
				return shapeVM.Manipulator as ISculptManipulator;
			}
			return null;
		}

		private void ToggleSculpt_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// The toggle command is enabled only when a sculpt target exists for the current
			// selection.
			e.CanExecute = CurrentSculptTarget() != null;
		}

		private void ToggleSculpt_Executed(object sender, ExecutedRoutedEventArgs e) {
			var viewModel = CurrentSculptTarget();
			if (viewModel != null) {
				viewModel.SculptMode = !viewModel.SculptMode;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Right-click "Sculpt" submenu: Push / Relax toggles that both arm the brush
		/// and select that tool. Re-creating the menu on each right-click keeps the
		/// check marks in sync with the current mode.
		/// </summary>
		private static MenuItem CreateSculptMenu(ISculptManipulator pointsViewModel) {
			// An item is checked only when sculpting is on and that item's tool is active.
			var menu = new MenuItem { Header = "Sculpt" };
			foreach ((string label, SculptTool tool) in new (string, SculptTool)[] {
				("Push", SculptTool.Push), ("Relax", SculptTool.Relax) }) {
				var item = new MenuItem {
					Header = label, IsCheckable = true,
					IsChecked = pointsViewModel.SculptMode && pointsViewModel.SculptTool == tool
				};
				void clickHandler(object s, RoutedEventArgs args) {
					if (pointsViewModel.SculptMode && pointsViewModel.SculptTool == tool) {
						pointsViewModel.SculptMode = false; // re-click the active tool turns the brush off
					} else {
						// The tool is set before the mode, so when sculpting turns on the chosen
						// tool is already in place.
						pointsViewModel.SculptTool = tool;
						pointsViewModel.SculptMode = true;
					}
				}
				item.Click += clickHandler;
				menu.Items.Add(item);
			}
			return menu;
		}

		private void CocktailWindow_MouseWheel(object sender, MouseWheelEventArgs e) {
			ISculptManipulatorView sculptView;

			// Without Ctrl and with a sculpt target view, the wheel resizes the brush around the
			// pointer instead of zooming; holding either Ctrl key forces zooming.
			if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && TryGetSculptTargetView(out sculptView)) {
				sculptView.AdjustBrushRadius(e.Delta, e.GetPosition(ManipulatorCanvas));
				e.Handled = true;
				return;
			}

			// Zoom only when the canvas pane is hovered.
			if (Layout != null && CanvasScrollViewer != null && CanvasScrollViewer.IsMouseOver) {
				var mousePosition = e.GetPosition(LayoutCanvas);
				// The pointer's canvas point is mapped through ZoomTransform before and after the
				// zoom property changes; the scroll offsets are then shifted by how far that point
				// moved, keeping zoom centred on the pointer.
				var preMousePosition = ZoomTransform.Transform(mousePosition);
				// Each wheel unit adds 0.001 zoom, so a standard notch of 120 adds 0.12: 1.0
				// becomes 1.12. The result is clamped to 0.1–4, so −120 at 0.15 gives 0.03, which
				// becomes 0.1.
				double zoom = e.Delta * 0.001 + (double)Layout.Properties[PropertyNames.Zoom].Value;
				if (zoom > 4) zoom = 4;
				else if (zoom < 0.1) zoom = 0.1;
				Layout.Properties[PropertyNames.Zoom].Value = zoom;
				var postMousePosition = ZoomTransform.Transform(mousePosition);
				Vector delta = postMousePosition - preMousePosition;    // Scroll towards the mouse
				CanvasScrollViewer.ScrollToVerticalOffset(CanvasScrollViewer.VerticalOffset + delta.Y);
				CanvasScrollViewer.ScrollToHorizontalOffset(CanvasScrollViewer.HorizontalOffset + delta.X);
				e.Handled = true;
			}
		}

		/// <summary>
		/// On left release the order matters: first finish any manipulator handle drag in its scene
		/// view's coordinates, then call the tool's LeftButtonUp in canvas coordinates, and finally
		/// restore the scroll offsets recorded before both.
		/// </summary>
		private void CocktailWindow_MouseUp(object sender, MouseButtonEventArgs e) {
			if (e.ChangedButton == MouseButton.Left) {
				// Save position before manipulator mouse-up drop actions shift scrollbar coordinates
				double h = CanvasScrollViewer.HorizontalOffset;
				double v = CanvasScrollViewer.VerticalOffset;

				// Finish active handle interactions
				if (Layout.CurrentTool is SelectToolViewModel) {
					var selectedLayer = Globals.Instance.SelectedItem as LayerViewModel;
					if (selectedLayer != null && selectedLayer.Manipulator != null && selectedLayer.Manipulator.DraggingHandle != ManipulatorHandle.None) {
						// The viewport is the scene view's full size unless the scene view is an
						// ICellPanel, in which case only the cell holding this layer's data is
						// used.
						var sceneView = GetSceneView(selectedLayer.Model.Visual);
						var viewport = new Rect(0, 0, sceneView.ActualWidth, sceneView.ActualHeight);
						if (sceneView is ICellPanel cellPanel) {
							viewport = cellPanel.GetCellRect(selectedLayer.Model.Visual.DataContext);
						}

						selectedLayer.Manipulator.LeftButtonUp(e.GetPosition(sceneView), viewport);
					}
				}

				if (Layout.CurrentTool != null)
					Layout.CurrentTool.LeftButtonUp(e.GetPosition(LayoutCanvas));

				// Restore offset once dispatch updates are complete
				Dispatcher.BeginInvoke(new Action(() => {
					if (Math.Abs(CanvasScrollViewer.HorizontalOffset - h) > 0.1 || Math.Abs(CanvasScrollViewer.VerticalOffset - v) > 0.1) {
						CanvasScrollViewer.ScrollToHorizontalOffset(h);
						CanvasScrollViewer.ScrollToVerticalOffset(v);
					}
				}), System.Windows.Threading.DispatcherPriority.Loaded);
			}
		}

		/// <summary>
		/// Mirrors the mouse-up path on every move: a handle drag on the selected layer's
		/// manipulator gets the position relative to its scene view, and then the current tool gets
		/// it in canvas coordinates.
		/// </summary>
		private void CocktailWindow_MouseMove(object sender, MouseEventArgs e) {
			if (Layout.CurrentTool is SelectToolViewModel) {
				var selectedLayer = Globals.Instance.SelectedItem as LayerViewModel;
				if (selectedLayer != null && selectedLayer.Manipulator != null && selectedLayer.Manipulator.DraggingHandle != ManipulatorHandle.None) {
					var sceneView = GetSceneView(selectedLayer.Model.Visual);
					var viewport = new Rect(0, 0, sceneView.ActualWidth, sceneView.ActualHeight);
					if (sceneView is ICellPanel cellPanel) {
						viewport = cellPanel.GetCellRect(selectedLayer.Model.Visual.DataContext);
					}

					selectedLayer.Manipulator.MouseMove(e.GetPosition(sceneView), viewport);
				}
			}

			if (Layout.CurrentTool != null)
				Layout.CurrentTool.MouseMove(e.GetPosition(LayoutCanvas));
		}

		// Do not bring selected content into view in this editor viewport.
		// The outer ScrollViewer is driven explicitly by document zoom and user scrolling.
		private void LayoutCanvas_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) {
			// Marking the request handled stops the scroll viewer from scrolling to bring a newly
			// focused or selected element into view.
			e.Handled = true;
		}

		/// <summary>
		/// Handle elements carry their ManipulatorHandle in Tag and the manipulator as DataContext.
		/// The press is passed to the manipulator with a position relative to the layer's scene
		/// view; the move and up handlers then act only while the manipulator's DraggingHandle is
		/// not None.
		/// </summary>
		private void Viewbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			var scene = e.Source as FrameworkElement;
			if (scene != null && scene.Tag is ManipulatorHandle handle) {
				var vm = scene.DataContext as ManipulatorViewModel;
				if (vm != null) {
					var sceneView = GetSceneView(vm.Layer.Model.Visual);
					var viewport = new Rect(0, 0, sceneView.ActualWidth, sceneView.ActualHeight);
					if (sceneView is ICellPanel cellPanel) {
						viewport = cellPanel.GetCellRect(vm.Layer.Model.Visual.DataContext);
					}

					vm.LeftButtonDown(handle, e.GetPosition(sceneView), viewport);
				}
			}
		}

		private void Tool_MouseDown(object sender, MouseButtonEventArgs e) {
			// Selecting the tool's view model makes it current, and the press is marked handled so
			// it does not reach the canvas beneath.
			if (e.Source is FrameworkElement element && element.DataContext is ToolViewModel tool) {
				tool.IsSelected = true;
			}
			e.Handled = true;
		}

		private void Tool_Loaded(object sender, EventArgs e) {
			if (sender is Grid grid && grid.DataContext is ToolViewModel tool) {
				// Each tool's shortcut key and command binding go on the main window, so they work
				// wherever focus is; DataContextChanged removes them again for the previous
				// layout.
				Application.Current.MainWindow.InputBindings.Add(tool.ShortcutKeyBinding);
				Application.Current.MainWindow.CommandBindings.Add(tool.ShortcutCommandBinding);
			}
		}

		/// <summary>
		/// Rewiring happens only when the new DataContext is a LayoutViewModel: the old layout's
		/// shortcuts and PropertyChanged handler are removed before the new one is stored and
		/// subscribed.
		/// </summary>
		private void LayoutEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (sender is LayoutEditor layoutEditor) {
				if (layoutEditor.DataContext is LayoutViewModel vm) {
					if (_currentLayout != null) {
						foreach (ToolViewModel tool in _currentLayout.Tools) {
							Application.Current.MainWindow.InputBindings.Remove(tool.ShortcutKeyBinding);
							Application.Current.MainWindow.CommandBindings.Remove(tool.ShortcutCommandBinding);
						}
						_currentLayout.PropertyChanged -= LayoutViewModel_PropertyChanged;
					}
					_currentLayout = vm;
					Layout = vm;
					if (vm != null) {
						vm.PropertyChanged += LayoutViewModel_PropertyChanged;
					}
				}
			}
		}

		/// <summary>
		/// A pixels-per-unit change resizes content; offsets are captured now and restored after
		/// layout if they moved by more than 0.1.
		/// </summary>
		private void LayoutViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Keep the scroll position when the artboard unit changes.
			if (e.PropertyName == nameof(_currentLayout.PixelsPerUnit)) {
				var h = CanvasScrollViewer.HorizontalOffset;
				var v = CanvasScrollViewer.VerticalOffset;
				Dispatcher.BeginInvoke(new Action(() => {
					if (Math.Abs(CanvasScrollViewer.HorizontalOffset - h) > 0.1 || Math.Abs(CanvasScrollViewer.VerticalOffset - v) > 0.1) {
						CanvasScrollViewer.ScrollToHorizontalOffset(h);
						CanvasScrollViewer.ScrollToVerticalOffset(v);
					}
				}), System.Windows.Threading.DispatcherPriority.Loaded);
			}
		}

		private void Grid_Loaded(object sender, RoutedEventArgs e) {
			if (sender is FrameworkElement view) {
				if (view.DataContext is LayerViewModel layerVM) {
					// Registers the loaded view as the layer model's Visual; hit testing,
					// ShapeContainsPoint and GetSceneView all reach the layer's element through
					// it.
					layerVM.Model.Visual = view;
				}
			}
		}

		private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = Globals.Instance.SelectedItem is LayerViewModel;
		}

		/// <summary>
		/// With points selected on a shape manipulator, Delete removes those points only. Otherwise
		/// the layer is removed from its parent and the neighbour at the same index is selected, or
		/// the previous one when the last was removed: from [A, B, C], deleting C selects B and
		/// deleting B selects C. Removing the only child selects the parent.
		/// </summary>
		private void Delete_Executed(object sender, ExecutedRoutedEventArgs e) {
			if (Globals.Instance.SelectedItem is ShapeLayerViewModel shapeVM) {
				if (shapeVM.Manipulator is ShapeManipulatorViewModel pointsVM && pointsVM.SelectedCount > 0) {
					pointsVM.DeleteSelectedPoints();
					e.Handled = true;
					return;
				}
			}

			if (Globals.Instance.SelectedItem is LayerViewModel layerVM && layerVM.Parent is LayoutViewModel parentVM) {
				int index = parentVM.Layers.IndexOf(layerVM.Model);
				// The layer is deselected before removal so the selection moves from it
				// explicitly.
				parentVM.Layers[index].IsSelected = false;
				parentVM.Layers.Remove(layerVM.Model);
				int count = parentVM.Layers.Count;
				index = index < count ? index : count - 1;
				if (index >= 0) {
					parentVM.Layers[index].IsSelected = true;
				}
				// No layers left to promote — select the artboard instead.
				else {
					parentVM.IsSelected = true;
				}
			}
			// Nested layer — promote a sibling so the selection never goes empty.
			else if (Globals.Instance.SelectedItem is LayerViewModel nestedLayerVM && nestedLayerVM.Parent is LayerViewModel parentLayerVM) {
				int index = parentLayerVM.ChildLayers.IndexOf(nestedLayerVM.Model);
				parentLayerVM.ChildLayers[index].IsSelected = false;
				parentLayerVM.ChildLayers.Remove(nestedLayerVM.Model);
				int count = parentLayerVM.ChildLayers.Count;
				index = index < count ? index : count - 1;
				if (index >= 0) {
					parentLayerVM.ChildLayers[index].IsSelected = true;
				}
				// No siblings left to promote — select the parent instead.
				else {
					parentLayerVM.IsSelected = true;
				}
			}
			e.Handled = true;
		}

		private void SelectAllPoints_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			var selection = Globals.Instance.SelectedItem;
			// Enabled for any shape layer, and for a warp layer only while its warp is not
			// suspended.
			e.CanExecute = selection is ShapeLayerViewModel || (selection is WarpLayerViewModel warpVM && !warpVM.SuspendWarp);
		}

		private void SelectAllPoints_Executed(object sender, ExecutedRoutedEventArgs e) {
			var selection = Globals.Instance.SelectedItem;
			if (selection is ShapeLayerViewModel shapeVM && shapeVM.Manipulator is ShapeManipulatorViewModel shapePoints) {
				shapePoints.SetSelection(Enumerable.Range(0, shapePoints.Points.Count));
			} else if (selection is WarpLayerViewModel warpVM && !warpVM.SuspendWarp) {
				var warpPoints = warpVM.PointsManipulator;
				if (warpPoints != null) {
					warpPoints.SetSelection(Enumerable.Range(0, warpPoints.Points.Count));
				}
			}
			e.Handled = true;
		}

		private void Nudge_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = Globals.Instance.SelectedItem is LayerViewModel;
		}

		private void Nudge_Executed(object sender, ExecutedRoutedEventArgs e) {
			if (Globals.Instance.SelectedItem is not LayerViewModel layerVM || e.Parameter is not string direction) {
				return;
			}
			// Shift makes a nudge 10 units instead of 1; the direction string comes from the
			// command parameter.
			double step = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift ? 10 : 1;
			double dx = 0;
			double dy = 0;
			switch (direction) {
				case "Left":
					dx = -step;
					break;
				case "Right":
					dx = step;
					break;
				case "Up":
					dy = -step;
					break;
				case "Down":
					dy = step;
					break;
			}
			// Precedence: selected warp points move first, then selected shape points; with no
			// selected points the whole layer moves through LayerOperations.MoveLayer.
			if (layerVM is WarpLayerViewModel warpVM && !warpVM.SuspendWarp && warpVM.PointsManipulator != null && warpVM.PointsManipulator.SelectedCount > 0) {
				warpVM.PointsManipulator.NudgeSelected(dx, dy);
				e.Handled = true;
				return;
			}
			if (layerVM is ShapeLayerViewModel shapeVM && shapeVM.Manipulator is ShapeManipulatorViewModel pointsVM && pointsVM.SelectedCount > 0) {
				pointsVM.NudgeSelected(dx, dy);
				e.Handled = true;
				return;
			}
			LayerOperations.MoveLayer(layerVM, dx, dy);
			e.Handled = true;
		}

		private void Duplicate_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = Globals.Instance.SelectedItem is LayerViewModel;
		}

		private void Duplicate_Executed(object sender, ExecutedRoutedEventArgs e) {
			if (Globals.Instance.SelectedItem is LayerViewModel layerVM) {
				LayerOperations.DuplicateLayer(layerVM);
				e.Handled = true;
			}
		}

		private void ToggleGroup_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			var layerVM = Globals.Instance.SelectedItem as LayerViewModel;
			// Enabled when the selected layer can be grouped or ungrouped; a null selection is
			// passed to both checks unchanged.
			e.CanExecute = LayerOperations.CanGroup(layerVM) || LayerOperations.CanUngroup(layerVM);
		}

		private void ToggleGroup_Executed(object sender, ExecutedRoutedEventArgs e) {
			var layerVM = Globals.Instance.SelectedItem as LayerViewModel;
			// Ungrouping is tried before grouping, so a layer that allows both is ungrouped.
			if (LayerOperations.CanUngroup(layerVM)) {
				LayerOperations.UngroupLayer(layerVM);
				e.Handled = true;
				return;
			}
			if (LayerOperations.CanGroup(layerVM)) {
				LayerOperations.Group(layerVM);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Starts at the element's parent, so the element itself is never returned, and climbs to
		/// the first FrameworkElement whose Tag equals "CocktailVisualObject"; it returns null at
		/// the root.
		/// </summary>
		private FrameworkElement GetSceneView(DependencyObject element) {
			var parent = VisualTreeHelper.GetParent(element);
			if (parent == null) {
				return null;
			}
			if (parent is FrameworkElement frameworkElement && frameworkElement.Tag != null && frameworkElement.Tag.Equals("CocktailVisualObject")) {
				return frameworkElement;
			}
			return GetSceneView(parent);
		}

		private void Viewbox_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
			if (sender != null) {
				if (!e.Handled) {
					e.Handled = true;
					// Swallows the wheel event in the preview phase and raises a fresh MouseWheel
					// event with the same device, time and delta on CanvasScrollViewer, with the
					// Viewbox as source; the Handled check prevents re-processing an event already
					// consumed.
					var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) {
						RoutedEvent = UIElement.MouseWheelEvent,
						Source = sender
					};
					CanvasScrollViewer.RaiseEvent(eventArg);
				}
			}
		}

		/// <summary>
		/// Subscribes one handler to pixel density, base units and grid resolution changes; the
		/// project properties are looked up with null checks, while the resolution setting is
		/// accessed directly.
		/// </summary>
		private void LayoutEditor_Loaded(object sender, RoutedEventArgs e) {
			UpdateRulerTick();
			var projectProperties = Globals.Instance?.MainWindowVM?.Project?.Properties;
			_pixelDensityProperty = projectProperties?[PropertyNames.PixelDensity];
			_baseUnitsProperty = projectProperties?[PropertyNames.Base];
			if (_pixelDensityProperty != null) {
				_pixelDensityProperty.ValueChanged += Layout_PropertyChanged;
			}
			if (_baseUnitsProperty != null) {
				_baseUnitsProperty.ValueChanged += Layout_PropertyChanged;
			}
			Globals.Instance.Settings.Properties[PropertyNames.Resolution].ValueChanged += Layout_PropertyChanged;
			ResizeGrid();
		}

		private void LayoutEditor_Unloaded(object sender, RoutedEventArgs e) {
			if (_pixelDensityProperty != null) {
				_pixelDensityProperty.ValueChanged -= Layout_PropertyChanged;
				_pixelDensityProperty = null;
			}
			if (_baseUnitsProperty != null) {
				_baseUnitsProperty.ValueChanged -= Layout_PropertyChanged;
				_baseUnitsProperty = null;
			}
			Globals.Instance.Settings.Properties[PropertyNames.Resolution].ValueChanged -= Layout_PropertyChanged;
		}

		// MARK: - Ruler Tracking

		/// Redraws the tick marks and labels of both rulers for the current
		/// unit system, zoom and scroll position.
		private void UpdateRulerTick() {
			// Ruler drawing needs a layout DataContext; without one the rulers keep whatever they
			// last showed.
			if (!(DataContext is LayoutViewModel)) {
				return;
			}
			double rulerHeight = HorizontalRuler.ActualHeight;
			ZoomGrid?.UpdateLayout();
			// Pixel density is used as pixels per unit: centimetres and inches take unitSize from
			// it with 10 or 8 ticks per label, while other units use unitSize 1 and a base spacing
			// of 10.
			double pixelDensity = Globals.Instance.CurrentProject.PixelDensity;
			double zoom = ZoomTransform.ScaleX;
			double unitSize = 1;
			int ticksPerLabel = 10;
			// Step tables scale the base tick spacing; metric steps follow a 5-2-1 series and
			// imperial ones halve down to 1/32.
			double[] metricSteps = { 5, 2, 1, 0.5, 0.2, 0.1, 0.05, 0.02 };
			double[] imperialSteps = { 10, 2, 1, 0.5, 0.25, 0.125, 0.0625, 0.03125 };
			// Tick kinds index tickLengths per position in a label cycle: position 0 gets 20; for
			// inches positions 2 and 6 get 6, position 4 gets 8 and odd positions get 4; for
			// centimetres position 5 gets 6 and others 4.
			double[] tickLengths = { 4, 6, 8, 10, 20 };
			int[] inchTickKinds = { 4, 0, 1, 0, 2, 0, 1, 0 };
			int[] centimeterTickKinds = { 4, 0, 0, 0, 0, 1, 0, 0, 0, 0 };
			int[] tickKinds = { 4, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
			double[] steps = metricSteps;
			double tickSpacing;
			if (Globals.Instance.CurrentProject.Base == BaseUnits.Centimeters) {
				unitSize = pixelDensity;
				tickKinds = centimeterTickKinds;
				tickSpacing = unitSize / ticksPerLabel;
			} else if (Globals.Instance.CurrentProject.Base == BaseUnits.Inches) {
				ticksPerLabel = 8;
				steps = imperialSteps;
				tickKinds = inchTickKinds;
				unitSize = pixelDensity;
				tickSpacing = unitSize / ticksPerLabel;
			} else {
				tickSpacing = unitSize * 10;
			}

			// Pick a tick step that keeps the on-screen spacing readable.
			double spacing = tickSpacing * zoom;
			// The on-screen spacing is compared with ascending thresholds and the step for the
			// last one exceeded wins. Example in pixel units: zoom 1 gives spacing 10, exceeding
			// 2.5 and 5, so step = metricSteps[2] = 1 and spacing stays 10; zoom 0.2 gives 2, no
			// threshold, step 5, spacing 10.
			double[] thresholds = { 2.5, 5, 20, 35, 100, 200, 400 };
			double step = steps[0];
			for (int i = 0; i < thresholds.Length; i++) {
				if (spacing > thresholds[i]) {
					step = steps[i + 1];
				}
			}
			spacing *= step;
			// A zero, negative or non-finite spacing would keep the drawing loop from advancing,
			// so both rulers are cleared and drawing stops.
			if (!double.IsFinite(spacing) || spacing <= 0) {
				HorizontalRuler?.Children.Clear();
				VerticalRuler?.Children.Clear();
				return;
			}

			if (HorizontalRuler != null && ZoomTransform != null) {
				HorizontalRuler.Children.Clear();
				// All children are cleared on each redraw, so the mouse marker line is added back
				// first.
				HorizontalRuler.Children.Add(HorizontalRulerMarker);
				// ticksBefore counts whole spacings from the ruler edge to the origin and the tick
				// counter starts one lower, so the origin tick is numbered 0. Example: origin·zoom
				// = 250, spacing 100 gives ticksBefore 2; the first tick is −2 at 50 minus the
				// scroll offset.
				Point origin = LayoutCanvas.TransformToAncestor(ZoomGrid).Transform(GetRulerOrigin());
				int ticksBefore = (int)(origin.X * zoom / spacing);
				int tick = -ticksBefore - 1;
				double x = origin.X * zoom - CanvasScrollViewer.HorizontalOffset - ticksBefore * spacing;
				for (; x <= HorizontalRuler.ActualWidth; x += spacing) {
					tick++;
					if (x < 0 || x > HorizontalRuler.ActualWidth) {
						continue;
					}
					// C# remainder keeps the dividend's sign, so ticks left of the origin give
					// negative kinds, hence Math.Abs when indexing the tables; a kind of 0 marks a
					// labelled tick.
					int kind = tick % ticksPerLabel;
					if (kind == 0) {
						// The label is the distance in units: tick·spacing/(zoom·unitSize). In
						// pixel units at zoom 1 with spacing 10, tick 10 reads 100.
						var label = new TextBlock {
							Text = (tick * spacing / (zoom * unitSize)).ToString("0.##"),
							Foreground = Brushes.Black,
							FontSize = 11
						};
						Canvas.SetLeft(label, x + 2);
						Canvas.SetTop(label, -1);
						HorizontalRuler.Children.Add(label);
					}
					var line = new System.Windows.Shapes.Line {
						X1 = x,
						X2 = x,
						Y1 = rulerHeight,
						Y2 = rulerHeight - tickLengths[tickKinds[Math.Abs(kind)]],
						Stroke = Brushes.Black,
						StrokeThickness = 1
					};
					HorizontalRuler.Children.Add(line);
				}
			}

			// The vertical ruler repeats the horizontal logic along Y; labels rotate −90° about
			// their top-right corner and shift left by half of character count times font size.
			double rulerWidth = VerticalRuler.ActualWidth;
			if (VerticalRuler != null && ZoomTransform != null) {
				VerticalRuler.Children.Clear();
				VerticalRuler.Children.Add(VerticalRulerMarker);
				Point origin = LayoutCanvas.TransformToAncestor(ZoomGrid).Transform(GetRulerOrigin());
				int ticksBefore = (int)(origin.Y * zoom / spacing);
				int tick = -ticksBefore - 1;
				double y = origin.Y * zoom - CanvasScrollViewer.VerticalOffset - ticksBefore * spacing;
				for (; y <= VerticalRuler.ActualHeight; y += spacing) {
					tick++;
					if (y < 0 || y > VerticalRuler.ActualHeight) {
						continue;
					}
					int kind = tick % ticksPerLabel;
					if (kind == 0) {
						var label = new TextBlock {
							Text = (tick * spacing / (zoom * unitSize)).ToString("0.##"),
							Foreground = Brushes.Black,
							FontSize = 11,
							RenderTransformOrigin = new Point(1, 0),
							RenderTransform = new RotateTransform(-90)
						};
						Canvas.SetTop(label, y + 3);
						Canvas.SetLeft(label, label.Text.Length * label.FontSize / -2);
						VerticalRuler.Children.Add(label);
					}
					var line = new System.Windows.Shapes.Line {
						X1 = rulerWidth,
						X2 = rulerWidth - tickLengths[tickKinds[Math.Abs(kind)]],
						Y1 = y,
						Y2 = y,
						Stroke = Brushes.Black,
						StrokeThickness = 1
					};
					VerticalRuler.Children.Add(line);
				}
			}
		}

		/// <summary>
		/// The ruler zero is the artboard's top-left unless a layer is selected and ruler alignment
		/// is Parent. Then it moves to the selected rectangle layer's alignment anchor within the
		/// artboard, or within a rectangular parent when grid alignment is also Parent. Stretch
		/// counts as Center: in an 800×600 artboard, Right/Bottom gives (800,600) and Center gives
		/// (400,300).
		/// </summary>
		Point GetRulerOrigin() {
			Point topLeft = new Point(0, 0);
			var layoutVM = Globals.Instance.CurrentTabItem as LayoutViewModel;
			if (layoutVM != null) {
				var selectedLayer = Globals.Instance.SelectedItem as LayerViewModel;
				if (selectedLayer != null && (RulerAlignmentMode)Globals.Instance.Settings.Properties[PropertyNames.RulerAlignmentMode].Value == RulerAlignmentMode.Parent) {
					double pw = (double)layoutVM.Properties[PropertyNames.Width].Value;
					double ph = (double)layoutVM.Properties[PropertyNames.Height].Value;
					if (selectedLayer.Parent is LayerViewModel parentLayer && parentLayer.Model is BaseRectangleLayer && (GridAlignmentMode)Globals.Instance.Settings.Properties[PropertyNames.GridAlignmentMode].Value == GridAlignmentMode.Parent) {
						Cocktail.ViewModel.LayoutEditor.ManipulatorViewModel.CalculateGlobalParentTopLeft(parentLayer, ref topLeft, ref pw, ref ph);
					}
					var rect = selectedLayer.Model as BaseRectangleLayer;
					if (rect != null) {
						var hAlign = (System.Windows.HorizontalAlignment)rect.HorizontalAlignment;
						var vAlign = (System.Windows.VerticalAlignment)rect.VerticalAlignment;
						if (hAlign == System.Windows.HorizontalAlignment.Center || hAlign == System.Windows.HorizontalAlignment.Stretch) {
							topLeft.X += pw * 0.5;
						} else if (hAlign == System.Windows.HorizontalAlignment.Right) {
							topLeft.X += pw;
						}

						if (vAlign == System.Windows.VerticalAlignment.Center || vAlign == System.Windows.VerticalAlignment.Stretch) {
							topLeft.Y += ph * 0.5;
						} else if (vAlign == System.Windows.VerticalAlignment.Bottom) {
							topLeft.Y += ph;
						}
					}
				}
			}
			return topLeft;
		}

		/// Sets the grid tile viewport from the grid resolution setting.
		public void ResizeGrid() {
			// The tile is offset by half its size: resolution 20 gives Rect(10, 10, 20, 20).
			double resolution = (double)Globals.Instance.Settings.Properties[PropertyNames.Resolution].Value;
			double size = resolution * 0.5;
			GridViewport = new Rect(size, size, resolution, resolution);
		}

		private void CanvasScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
			if (sender is ScrollViewer) {
				// Scrolling redraws the rulers so tick positions follow the visible content.
				UpdateRulerTick();
				ResizeGrid();
			}
		}

		private void ZoomTransform_Changed(object sender, EventArgs e) {
			if (sender is ScaleTransform) {
				UpdateRulerTick();
				ResizeGrid();
				// Zoom changes redraw the rulers and the grid tile and then pulse UpdateGrid,
				// leaving it false.
				UpdateGrid = true;
				UpdateGrid = false;
			}
		}

		/// <summary>
		/// The marker lines follow the pointer on both rulers, and any active sculpt brush preview
		/// follows it on the manipulator canvas.
		/// </summary>
		private void LayoutEditor_MouseMove(object sender, MouseEventArgs e) {
			ISculptManipulatorView sculptView;
			if (sender is UIElement) {
				var position = Mouse.GetPosition(HorizontalRuler);
				HorizontalRulerMarker.X1 = position.X;
				HorizontalRulerMarker.X2 = position.X;

				position = Mouse.GetPosition(VerticalRuler);
				VerticalRulerMarker.Y1 = position.Y;
				VerticalRulerMarker.Y2 = position.Y;
			}
			if (TryGetSculptTargetView(out sculptView)) {
				sculptView.UpdateBrushAt(e.GetPosition(ManipulatorCanvas));
			}
		}

		private void LayoutEditor_MouseEnter(object sender, MouseEventArgs e) {
			VerticalRulerMarker.Visibility = Visibility.Visible;
			HorizontalRulerMarker.Visibility = Visibility.Visible;
		}

		private void LayoutEditor_MouseLeave(object sender, MouseEventArgs e) {
			VerticalRulerMarker.Visibility = Visibility.Collapsed;
			HorizontalRulerMarker.Visibility = Visibility.Collapsed;
		}

		private void Layout_PropertyChanged(object sender, ValueChangedEventArgs e) {
			// Shared by the pixel density, base units and resolution subscriptions, so any of them
			// redraws the rulers and grid.
			UpdateRulerTick();
			ResizeGrid();
		}

		private void ResourceDictionary_MergedDictionariesChanged(object sender, EventArgs e) {
			UpdateRulerTick();
		}

		private void BindableScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e) {
			// Only size changes from the synced scroll viewer pulse the grid refresh.
			if (sender is App.Views.SyncedScrollViewer) {
				UpdateGrid = true;
				UpdateGrid = false;
			}
		}
	}
}
