using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Cocktail.ViewModel.LayoutEditor;
using Velmetix.Core;

namespace Cocktail.View
{
	/// <summary>
	/// Interaction logic for WarpManipulator.xaml
	/// </summary>
	public partial class WarpManipulator : ManipulatorViewBase, ISculptManipulatorView
	{
		/// <summary>
		/// Hit radii are in selection-view pixels. c_boxHitRadius also sets how near a grid point
		/// must be for row and column picking.
		/// </summary>
		private const double c_pointHitRadius = 11.0;
		private const double c_boxHitRadius = 14.0;
		private const double c_lineHitTolerance = 8.0;

		private readonly ObservableCollection<TransformedWarpPoint> m_transformedPoints = new ObservableCollection<TransformedWarpPoint>();
		private GeneralTransform m_mouseTransform;
		private bool m_isRotating;
		private Point m_centreVisual;
		private double m_angle0;

		// Marquee selection of whole points.
		private bool m_isMarqueeing;
		private Point m_marqueeStart;

		// The element (point / in / out / up / down handle) that stays highlighted and can be dragged
		// straight away.
		private WarpManipulatorViewModel.WarpHandleKind m_stickyKind = WarpManipulatorViewModel.WarpHandleKind.None;
		/// <summary>
		/// -1 together with None means nothing is highlighted.
		/// </summary>
		private int m_stickyIndex = -1;

		// One highlight ring per selected point, so multi-select is visible. Rebuilt from the view-model's
		// SelectedIndices.
		private readonly List<Ellipse> m_selectionRings = new List<Ellipse>();

		// The brush used to sculpt the warp.
		private readonly SculptBrushController m_sculpt;

		public static readonly DependencyProperty PointsProperty =
			DependencyProperty.Register(nameof(Points), typeof(IEnumerable), typeof(WarpManipulator),
			new PropertyMetadata(null, PointsPropertyChanged));

		/// <summary>
		/// Dependency property containing the result of the layouts warp.
		/// </summary>
		public static readonly DependencyProperty TransformedPointsProperty =
			DependencyProperty.Register(nameof(TransformedPoints),
			typeof(ObservableCollection<TransformedWarpPoint>), typeof(WarpManipulator),
			new PropertyMetadata(null));

		/// <summary>
		/// Dependency property containing the rotated hit box's left side in view coordinates.
		/// </summary>
		public static readonly DependencyProperty BoxLeftProperty =
			DependencyProperty.Register(nameof(BoxLeft), typeof(double), typeof(WarpManipulator),
			new PropertyMetadata(0.0));

		/// <summary>
		/// Dependency property containing the rotated hit box's top side in view coordinates.
		/// </summary>
		public static readonly DependencyProperty BoxTopProperty =
			DependencyProperty.Register(nameof(BoxTop), typeof(double), typeof(WarpManipulator),
			new PropertyMetadata(0.0));

		/// <summary>
		/// Dependency property containing the rotated hit box's width in view coordinates.
		/// </summary>
		public static readonly DependencyProperty BoxWidthProperty =
			DependencyProperty.Register(nameof(BoxWidth), typeof(double), typeof(WarpManipulator),
			new PropertyMetadata(0.0));

		/// <summary>
		/// Dependency property containing the rotated hit box's height in view coordinates.
		/// </summary>
		public static readonly DependencyProperty BoxHeightProperty =
			DependencyProperty.Register(nameof(BoxHeight), typeof(double), typeof(WarpManipulator),
			new PropertyMetadata(0.0));

		/// <summary>
		/// Dependency property containing the rotated hit box's rotation in degrees.
		/// </summary>
		public static readonly DependencyProperty BoxRotationProperty =
			DependencyProperty.Register(nameof(BoxRotation), typeof(double), typeof(WarpManipulator),
			new PropertyMetadata(0.0));

		/// <summary>
		/// Dependency property containing whether the rotated hit box should be displayed.
		/// </summary>
		public static readonly DependencyProperty BoxVisibilityProperty =
			DependencyProperty.Register(nameof(BoxVisibility), typeof(Visibility), typeof(WarpManipulator),
			new PropertyMetadata(Visibility.Hidden));

		/// <summary>
		/// Points raise a change for these properties only. A value drawn by the overlay but
		/// missing here would not trigger a redraw.
		/// </summary>
		private static readonly string[] c_trackedPointProperties = new[] {
			Names.X,
			Names.Y,
			Names.InX,
			Names.InY,
			Names.OutX,
			Names.OutY,
			Names.UpX,
			Names.UpY,
			Names.DownX,
			Names.DownY,
			Names.SmoothH,
			Names.SmoothV,
		};

		public WarpManipulator()
		{
			InitializeComponent();
			TransformedPoints = m_transformedPoints;
			// The controller reaches the view only through these callbacks: mapping input,
			// converting lengths, testing the box, capturing the mouse and refreshing.
			m_sculpt = new SculptBrushController(BrushCursor,
				() => this.DataContext as ISculptManipulator,
				MapInput,
				ToModelLength,
				IsNearBox,
				CaptureBrushMouse,
				ReleaseBrushMouse,
				RefreshOverlay);
			DataContextChanged += ControlBase_DataContextChanged;
		}

		private void ControlBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Detaching from the old view model stops its selection and sculpt changes from
			// driving this view.
			if (e.OldValue is WarpManipulatorViewModel oldViewModel)
			{
				oldViewModel.SelectionChanged -= this.ContolViewModel_SelectionChanged;
				oldViewModel.PropertyChanged -= this.ControlViewModel_PropertyChanged;
			}

			// A new document must never inherit a highlight from the one before it.
			ClearStickyElement();
			// A point published by the previous document would otherwise stay in the Point Editor.
			Globals.Instance.SelectedPoint = null;

			// Setting Points runs PointsPropertyChanged, which moves the per-point subscriptions
			// to the new collection. A null view model leaves Points null.
			Points = (e.NewValue as WarpManipulatorViewModel)?.Points;
			if (e.NewValue is WarpManipulatorViewModel newViewModel)
			{
				newViewModel.SelectionChanged += this.ContolViewModel_SelectionChanged;
				newViewModel.PropertyChanged += this.ControlViewModel_PropertyChanged;
			}

			RebuildSelectionRings();
			UpdateSculptMode();
		}

		private void ControlViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(WarpManipulatorViewModel.SculptMode))
			{
				UpdateSculptMode();
			}
			else if (e.PropertyName == nameof(WarpManipulatorViewModel.Points))
			{
				// A replaced Points list on the view model forces the overlay to rebuild.
				m_forceUpdate = true;
			}
		}

		/// <summary>
		/// Hide the point handles while sculpting, and the brush while not.
		/// </summary>
		private void UpdateSculptMode()
		{
			// Without a warp view model the control acts as not sculpting.
			bool sculpting = (this.DataContext as WarpManipulatorViewModel)?.SculptMode ?? false;
			PointsControl.Visibility = sculpting ? Visibility.Hidden : Visibility.Visible;
			if (!sculpting)
			{
				m_sculpt.Hide();
			}
		}

		private void ContolViewModel_SelectionChanged(object? sender, EventArgs e)
		{
			UpdateSelectedPoint();
			RebuildSelectionRings();
		}

		/// <summary>
		/// Publish the single selected point to the Point Editor. With anything else selected there is no
		/// single point to show, so nothing is published.
		/// </summary>
		private void UpdateSelectedPoint()
		{
			WarpManipulatorViewModel? viewModel = this.DataContext as WarpManipulatorViewModel;
			// Zero or several selected points both clear the published point.
			if ((viewModel == null) || (viewModel.SelectedCount != 1))
			{
				Globals.Instance.SelectedPoint = null;
				return;
			}

			int index = viewModel.SelectedIndices.First();
			// An index outside Points publishes nothing rather than throwing.
			PointViewModel? selected = (index >= 0) && (index < viewModel.Points.Count)
				? viewModel.Points[index]
				: null;
			if (selected != null)
			{
				// Display names are one-based, so index 0 shows as Point [1].
				selected.SetDisplayName($"Point [{index + 1}]");
			}
			Globals.Instance.SelectedPoint = selected;
		}

		#region Property accessors

		/// <summary>
		/// Gets or sets the points to be displayed.
		/// </summary>
		public IEnumerable Points
		{
			get { return (IEnumerable)GetValue(PointsProperty); }
			set { SetValue(PointsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the transformed points.
		/// </summary>
		public ObservableCollection<TransformedWarpPoint> TransformedPoints
		{
			get { return (ObservableCollection<TransformedWarpPoint>)GetValue(TransformedPointsProperty); }
			set { SetValue(TransformedPointsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the rotated hit box's left side in view coordinates.
		/// </summary>
		public double BoxLeft
		{
			get { return (double)GetValue(BoxLeftProperty); }
			set { SetValue(BoxLeftProperty, value); }
		}

		/// <summary>
		/// Gets or sets the rotated hit box's top side in view coordinates.
		/// </summary>
		public double BoxTop
		{
			get { return (double)GetValue(BoxTopProperty); }
			set { SetValue(BoxTopProperty, value); }
		}

		/// <summary>
		/// Gets or sets the rotated hit box's width in view coordinates.
		/// </summary>
		public double BoxWidth
		{
			get { return (double)GetValue(BoxWidthProperty); }
			set { SetValue(BoxWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets the rotated hit box's height in view coordinates.
		/// </summary>
		public double BoxHeight
		{
			get { return (double)GetValue(BoxHeightProperty); }
			set { SetValue(BoxHeightProperty, value); }
		}

		/// <summary>
		/// Gets or sets the rotated hit box's rotation in degrees.
		/// </summary>
		public double BoxRotation
		{
			get { return (double)GetValue(BoxRotationProperty); }
			set { SetValue(BoxRotationProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the rotated hit box should be displayed.
		/// </summary>
		public Visibility BoxVisibility
		{
			get { return (Visibility)GetValue(BoxVisibilityProperty); }
			set { SetValue(BoxVisibilityProperty, value); }
		}

		private static void PointsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is not WarpManipulator manipulator)
			{
				return;
			}

			// The old collection and its points are detached before the new ones are attached.
			// This keeps each point subscribed once.
			if (e.OldValue is INotifyCollectionChanged oldNotifier)
			{
				oldNotifier.CollectionChanged -= manipulator.PointsCollectionChanged;
			}

			if (e.OldValue is IEnumerable oldPoints)
			{
				foreach (object point in oldPoints)
				{
					manipulator.UnsubscribePoint(point as PointViewModel);
				}
			}

			if (e.NewValue is INotifyCollectionChanged newNotifier)
			{
				newNotifier.CollectionChanged += manipulator.PointsCollectionChanged;
			}

			if (e.NewValue is IEnumerable newPoints)
			{
				foreach (object point in newPoints)
				{
					manipulator.SubscribePoint(point as PointViewModel);
				}
			}

			// A new warp replaced the points, so the cached transformed collection is stale.
			manipulator.m_forceUpdate = true;
		}

		#endregion // Property accessors

		#region Initializing Methods

		protected override void OnControlLoaded()
		{
			// Attached on load and detached on unload, so a reloaded control subscribes once.
			this.PointHandles.MouseLeftButtonUp += this.HandleMouseLeftButtonUp;
			this.PointHandles.MouseMove += this.HandleMouseMove;
			this.PointHandles.PreviewMouseLeftButtonDown += this.HandlePreviewMouseLeftButtonDown;
			// Handling this stops an enclosing ScrollViewer from scrolling to the overlay when a
			// child takes focus.
			RequestBringIntoView += (a, b) => { b.Handled = true; };
		}

		protected override void OnControlUnloaded()
		{
			this.PointHandles.MouseLeftButtonUp -= this.HandleMouseLeftButtonUp;
			this.PointHandles.MouseMove -= this.HandleMouseMove;
			this.PointHandles.PreviewMouseLeftButtonDown -= this.HandlePreviewMouseLeftButtonDown;
		}

		#endregion // Initializing Methods

		#region Event handlers

		private void SubscribePoint(PointViewModel point)
		{
			if (point == null)
			{
				return;
			}

			foreach (string name in c_trackedPointProperties)
			{
				point.Properties[name].ValueChanged += this.PointProperty_ValueChanged;
			}
		}

		private void UnsubscribePoint(PointViewModel point)
		{
			if (point == null)
			{
				return;
			}

			foreach (string name in c_trackedPointProperties)
			{
				point.Properties[name].ValueChanged -= this.PointProperty_ValueChanged;
			}
		}

		private void PointsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (object item in e.NewItems)
				{
					SubscribePoint(item as PointViewModel);
				}
			}

			if (e.OldItems != null)
			{
				foreach (object item in e.OldItems)
				{
					UnsubscribePoint(item as PointViewModel);
				}
			}

			m_forceUpdate = true;
		}

		private void PointProperty_ValueChanged(object? sender, ValueChangedEventArgs e)
		{
			// A tracked point property changed, so the overlay must be redrawn.
			m_forceUpdate = true;
		}

		private int PointsCount()
		{
			// An ICollection gives its count directly. Other sequences are walked once.
			if (Points is ICollection collection)
			{
				return collection.Count;
			}

			if (Points == null)
			{
				return 0;
			}

			int count = 0;
			foreach (object item in Points)
			{
				++count;
			}
			return count;
		}

		protected override bool HasContent()
		{
			return PointsCount() > 0;
		}

		/// <summary>
		/// Method to perform additional actions when the overlay transform has changed.
		/// </summary>
		/// <param name="transform">The new view transform</param>
		protected override void ApplyTransform(MatrixTransform transform)
		{
			// Cast throws if Points holds anything other than PointViewModel items.
			List<PointViewModel>? points = Points?.Cast<PointViewModel>().ToList();
			if (points == null)
			{
				return;
			}

			if (this.DataContext is not WarpManipulatorViewModel viewModel)
			{
				return;
			}

			int rows = viewModel.Rows;
			int cols = viewModel.Cols;

			// The collection is resized to match, and existing entries are updated in place rather
			// than replaced.
			while (m_transformedPoints.Count < points.Count)
			{
				m_transformedPoints.Add(new TransformedWarpPoint());
			}
			while (m_transformedPoints.Count > points.Count)
			{
				m_transformedPoints.RemoveAt(m_transformedPoints.Count - 1);
			}

			for (int i = 0; i < points.Count; ++i)
			{
				WarpMeshPoint local = viewModel.LocalPoint(i);
				TransformedWarpPoint transformed = m_transformedPoints[i];

				Point px = transform.Transform(new Point(local.X, local.Y));
				transformed.X = px.X;
				transformed.Y = px.Y;

				GetTransformedHandle(transform, local.X, local.Y, local.InX, local.InY, out double ix, out double iy);
				transformed.InX = ix;
				transformed.InY = iy;

				GetTransformedHandle(transform, local.X, local.Y, local.OutX, local.OutY, out double ox, out double oy);
				transformed.OutX = ox;
				transformed.OutY = oy;

				GetTransformedHandle(transform, local.X, local.Y, local.UpX, local.UpY, out double ux, out double uy);
				transformed.UpX = ux;
				transformed.UpY = uy;

				GetTransformedHandle(transform, local.X, local.Y, local.DownX, local.DownY, out double dx, out double dy);
				transformed.DownX = dx;
				transformed.DownY = dy;

				// Points are stored row-major. With cols 4, index 6 is row 1, col 2. The cols
				// guard avoids dividing by zero on an empty grid.
				int row = cols > 0 ? i / cols : 0;
				int col = cols > 0 ? i % cols : 0;
				// Edge points lose the handle that would point off the grid: the first column has
				// no In, the last no Out, the top row no Up and the bottom row no Down.
				transformed.InVisibility = col > 0 ? Visibility.Visible : Visibility.Hidden;
				transformed.OutVisibility = col < cols - 1 ? Visibility.Visible : Visibility.Hidden;
				transformed.UpVisibility = row > 0 ? Visibility.Visible : Visibility.Hidden;
				transformed.DownVisibility = row < rows - 1 ? Visibility.Visible : Visibility.Hidden;

				// A missing or non-bool value counts as not smooth.
				transformed.SmoothH = points[i].Properties[Names.SmoothH].Value is bool smoothH && smoothH;
				transformed.SmoothV = points[i].Properties[Names.SmoothV].Value is bool smoothV && smoothV;
			}

			UpdateCurveGeometry(rows, cols);
			UpdateTransformedBox(transform);
			RebuildSelectionRings();
		}

		private static void GetTransformedHandle(MatrixTransform transform, double x, double y, double handleX, double handleY, out double screenX, out double screenY)
		{
			// Handle values are offsets from their point. They are added in model space before
			// transforming, so the handle follows the view's rotation and scale. Point (10, 20)
			// with InX -5, InY 0 gives model (5, 20).
			Point screen = transform.Transform(new Point(x + handleX, y + handleY));
			screenX = screen.X;
			screenY = screen.Y;
		}

		private void UpdateTransformedBox(MatrixTransform transform)
		{
			if (this.DataContext is not WarpManipulatorViewModel viewModel
				|| !viewModel.TryGetModelFrame(out double left, out double top, out double width, out double height, out double rotation))
			{
				BoxVisibility = Visibility.Hidden;
				return;
			}

			Point screenLeftTop = transform.Transform(new Point(left, top));
			Matrix matrix = transform.Matrix;
			// Each scale is the length of a matrix row, and the rotation comes from the first row.
			// M11 0, M12 2 gives scaleX 2 and 90 degrees.
			double scaleX = Math.Sqrt((matrix.M11 * matrix.M11) + (matrix.M12 * matrix.M12));
			double scaleY = Math.Sqrt((matrix.M21 * matrix.M21) + (matrix.M22 * matrix.M22));
			double screenRotation = Math.Atan2(matrix.M12, matrix.M11) * 180 / Math.PI;

			BoxLeft = screenLeftTop.X;
			BoxTop = screenLeftTop.Y;
			BoxWidth = width * scaleX;
			BoxHeight = height * scaleY;
			BoxRotation = screenRotation;
			BoxVisibility = Visibility.Visible;
		}

		private void UpdateCurveGeometry(int rows, int cols)
		{
			// A partial grid would index past the end, so the curves are cleared until every point
			// is transformed.
			if ((rows < 1) || (cols < 1) || (m_transformedPoints.Count < rows * cols))
			{
				CurvePath.Data = null;
				return;
			}

			var geometry = new PathGeometry();
			for (int row = 0; row < rows; ++row)
			{
				for (int col = 0; col < cols; ++col)
				{
					TransformedWarpPoint start = m_transformedPoints[(row * cols) + col];
					var startPoint = new Point(start.X, start.Y);

					if (col < cols - 1)
					{
						TransformedWarpPoint end = m_transformedPoints[(row * cols) + col + 1];
						// Horizontal curves use the start's Out and the end's In as Bezier
						// controls. Vertical curves use Down and Up.
						AddBezier(geometry, startPoint, new Point(start.OutX, start.OutY), new Point(end.InX, end.InY), new Point(end.X, end.Y));
					}

					if (row < rows - 1)
					{
						TransformedWarpPoint end = m_transformedPoints[((row + 1) * cols) + col];
						AddBezier(geometry, startPoint, new Point(start.DownX, start.DownY), new Point(end.UpX, end.UpY), new Point(end.X, end.Y));
					}
				}
			}

			CurvePath.Data = geometry;
		}

		private static void AddBezier(PathGeometry geometry, Point start, Point c1, Point c2, Point end)
		{
			var figure = new PathFigure
			{
				StartPoint = start,
				IsClosed = false,
				IsFilled = false,
			};
			figure.Segments.Add(new BezierSegment(c1, c2, end, isStroked: true));
			geometry.Figures.Add(figure);
		}

		// Mouse input arrives in selection-view coordinates. Transforms map model -> overlay
		// (selection-view) -> control-view, so the inverse maps input back onto the model.
		private GeneralTransform? GetInverseViewTransform()
		{
			if ((Visual == null) || (SelectionView == null))
			{
				return null;
			}

			try
			{
				// TransformToVisual throws InvalidOperationException when the two visuals share no
				// common ancestor.
				return SelectionView.TransformToVisual(Visual);
			}
			catch (InvalidOperationException)
			{
				return null;
			}
		}

		private Point MapInput(Point selectionViewPoint)
		{
			// A drag reuses the mapping captured at the press. Without one, the current mapping is
			// fetched.
			GeneralTransform? transform = m_mouseTransform ?? GetInverseViewTransform();
			if (transform != null)
			{
				try
				{
					return transform.Transform(selectionViewPoint);
				}
				catch (InvalidOperationException)
				{
				}
			}
			// If no mapping is available, the input is used unchanged as a model point.
			return selectionViewPoint;
		}

		/// <summary>
		/// The model-space length of a horizontal selection-view distance at the given point.
		/// </summary>
		private double ToModelLength(Point selectionViewPoint, double length)
		{
			Point origin = MapInput(selectionViewPoint);
			// With the overlay drawn at twice model scale, a length of 10 gives 5.
			return (MapInput(new Point(selectionViewPoint.X + length, selectionViewPoint.Y)) - origin).Length;
		}

		/// <summary>
		/// Whether the point lies within the hit box, widened by the given margin.
		/// </summary>
		private bool IsNearBox(Point selectionViewPoint, double margin)
		{
			return (selectionViewPoint.X >= BoxLeft - margin)
				&& (selectionViewPoint.X <= BoxLeft + BoxWidth + margin)
				&& (selectionViewPoint.Y >= BoxTop - margin)
				&& (selectionViewPoint.Y <= BoxTop + BoxHeight + margin);
		}

		private void CaptureBrushMouse()
		{
			PointHandles.CaptureMouse();
		}

		private void ReleaseBrushMouse()
		{
			PointHandles.ReleaseMouseCapture();
		}

		private void RefreshOverlay()
		{
			m_forceUpdate = true;
			UpdateVisualTransform();
		}

		private void HandleHandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.Source is not Ellipse source)
			{
				return;
			}

			if (this.DataContext is not WarpManipulatorViewModel viewModel || Visual == null)
			{
				return;
			}

			// Walk up to the item canvas that carries the point's DataContext.
			FrameworkElement? pointCanvas = source.Parent as FrameworkElement;
			while ((pointCanvas != null) && !((pointCanvas is Canvas canvas) && (canvas.Name == "ItemPointCanvas")))
			{
				pointCanvas = pointCanvas.Parent as FrameworkElement;
			}
			if (pointCanvas is not Canvas pointCanvasContainer)
			{
				return;
			}

			// The item index equals the point index, because PointsControl shows Points in order.
			int index = PointsControl.Items.IndexOf(pointCanvasContainer.DataContext);
			if (index < 0)
			{
				return;
			}

			WarpManipulatorViewModel.WarpHandleKind kind = WarpManipulatorViewModel.WarpHandleKind.Point;
			if (source.Parent is Canvas handleCanvas && handleCanvas.Parent is Canvas itemCanvas)
			{
				// The in, out, up and down handle canvases are the item's children 5 to 8.
				int childIndex = itemCanvas.Children.IndexOf(handleCanvas);
				// Reordering the children of the item template changes which handle a click
				// selects. A hit on any other child, including the point's own ellipse, counts as
				// the point.
				kind = childIndex switch
				{
					5 => WarpManipulatorViewModel.WarpHandleKind.InHandle,
					6 => WarpManipulatorViewModel.WarpHandleKind.OutHandle,
					7 => WarpManipulatorViewModel.WarpHandleKind.UpHandle,
					8 => WarpManipulatorViewModel.WarpHandleKind.DownHandle,
					_ => WarpManipulatorViewModel.WarpHandleKind.Point,
				};
			}

			// Ctrl+click assembles a multi-selection one point at a time.
			bool extendSelection = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
			if ((kind == WarpManipulatorViewModel.WarpHandleKind.Point) && extendSelection)
			{
				viewModel.ToggleSelection(index);
				e.Handled = true;
				return;
			}

			// Pressing a point that is already part of a multi-selection keeps that selection so all of it
			// is dragged; anything else selects just this point.
			if ((kind != WarpManipulatorViewModel.WarpHandleKind.Point) || (viewModel.SelectedCount <= 1) || !viewModel.IsPointSelected(index))
			{
				viewModel.SetSelection(index);
			}

			// Capture the view->model mapping while the overlay is still settled; it changes when the
			// manipulator is moved, which must not restart the drag already in flight.
			m_mouseTransform = GetInverseViewTransform();

			viewModel.BeginDrag(kind, index, MapInput(e.GetPosition(SelectionView)));

			SetStickyHighlight(kind, index);

			PointHandles.CaptureMouse();
			e.Handled = true;
		}

		private void HandleBoxHandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.Source is not FrameworkElement source || source.Tag is not ManipulatorHandle hitHandle)
			{
				return;
			}

			if (this.DataContext is not WarpManipulatorViewModel viewModel || Visual == null)
			{
				return;
			}

			// Capture the view->model mapping while the overlay is still settled; it changes
			// when the manipulator is moved, which must not restart the resize in flight.
			m_mouseTransform = GetInverseViewTransform();

			viewModel.BeginBoxDrag(hitHandle, MapInput(e.GetPosition(SelectionView)));

			m_isRotating = hitHandle == ManipulatorHandle.Rotation;
			if (m_isRotating && viewModel.TryGetModelFrame(out double modelX, out double modelY, out double modelWidth, out double modelHeight, out _))
			{
				// Rotate around the box centre, measured in selection-view coordinates.
				var boxCentreModel = new Point(modelX + (modelWidth / 2.0), modelY + (modelHeight / 2.0));
				// The centre is converted model to selection view, the space mouse positions come
				// in. m_angle0 is the press angle the drag is measured against.
				m_centreVisual = Visual.TransformToVisual(SelectionView).Transform(boxCentreModel);

				Point initialMouse = e.GetPosition(SelectionView);
				m_angle0 = Math.Atan2(initialMouse.Y - m_centreVisual.Y, initialMouse.X - m_centreVisual.X) * 180 / Math.PI;
			}

			PointHandles.CaptureMouse();
			e.Handled = true;
		}

		private void HandleBodyMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this.DataContext is not WarpManipulatorViewModel viewModel || Visual == null)
			{
				return;
			}

			// Capture the view->model mapping while the overlay is still settled; it changes
			// when the manipulator is moved, which must not restart the drag already in flight.
			m_mouseTransform = GetInverseViewTransform();

			viewModel.BeginBodyDrag(MapInput(e.GetPosition(SelectionView)));
			PointHandles.CaptureMouse();
			e.Handled = true;
		}

		/// <summary>
		/// Start a sculpt stroke at the given position; the matching MouseLeftButtonUp ends it.
		/// </summary>
		public bool TryBeginSculptStroke(Point selectionViewPoint)
		{
			if (Visual == null)
			{
				return false;
			}

			m_mouseTransform = GetInverseViewTransform();
			// The mapping is kept only for a stroke that actually starts. Otherwise it is cleared
			// so later input is not mapped through it.
			if (m_sculpt.TryBegin(selectionViewPoint))
			{
				return true;
			}

			m_mouseTransform = null;
			return false;
		}

		/// <summary>
		/// Move the sculpt brush to the cursor.
		/// </summary>
		public void UpdateBrushAt(Point selectionViewPoint)
		{
			m_sculpt.Hover(selectionViewPoint);
		}

		private void HandleMouseMove(object sender, MouseEventArgs e)
		{
			// A marquee takes every move until release, so no drag or stroke runs during it.
			if (m_isMarqueeing)
			{
				UpdateMarquee(m_marqueeStart, e.GetPosition(SelectionView));
				e.Handled = true;
				return;
			}

			if (this.DataContext is not WarpManipulatorViewModel viewModel)
			{
				return;
			}

			// A stroke in progress pushes the warp with the brush.
			if (m_sculpt.Active)
			{
				// The brush works in selection-view coordinates, and the overlay is redrawn after
				// every push.
				Point sculptPoint = e.GetPosition(SelectionView);
				m_sculpt.Push(sculptPoint);
				m_forceUpdate = true;
				UpdateVisualTransform();
				e.Handled = true;
				return;
			}

			// Outside a stroke the brush still follows the cursor in sculpt mode.
			if (viewModel.SculptMode)
			{
				m_sculpt.Hover(e.GetPosition(SelectionView));
			}

			// Without a press in progress, moving the mouse changes nothing else.
			if (!viewModel.IsDragging)
			{
				return;
			}

			Point mouse = e.GetPosition(SelectionView);
			if (m_isRotating)
			{
				// Use the angle from the box centre to the original mouse position.
				double angle = Math.Atan2(mouse.Y - m_centreVisual.Y, mouse.X - m_centreVisual.X) * 180 / Math.PI;
				// This is the total angle since the press, not the step since the last move.
				viewModel.RotateBoxBy(angle - m_angle0);
			}
			else
			{
				viewModel.DragTo(MapInput(mouse));
			}

			m_forceUpdate = true;
			UpdateVisualTransform();
			e.Handled = true;
		}

		private void HandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (m_isMarqueeing)
			{
				m_isMarqueeing = false;
				MarqueeRect.Visibility = Visibility.Hidden;
				PointHandles.ReleaseMouseCapture();
				FinishMarquee(e.GetPosition(SelectionView));
				e.Handled = true;
				return;
			}

			if (this.DataContext is WarpManipulatorViewModel viewModel)
			{
				// A sculpt stroke ends on its own; otherwise the drag ends.
				if (!m_sculpt.End())
				{
					viewModel.EndDrag();
				}
				m_isRotating = false;
				// Clearing the mapping makes the next press capture a fresh one.
				m_mouseTransform = null;
				PointHandles.ReleaseMouseCapture();
				e.Handled = true;
			}
		}

		public void AdjustBrushRadius(int wheelDelta, Point selectionViewPoint)
		{
			m_sculpt.AdjustRadius(wheelDelta, selectionViewPoint);
		}

		/// <summary>
		/// Every point element the cursor is over, in point order: the point itself and its in, out, up and
		/// down handles. The tuple is name, kind and point index.
		/// </summary>
		public List<(string Name, WarpManipulatorViewModel.WarpHandleKind Kind, int Index)> GetPointElementsNear(Point selectionPoint)
		{
			var matches = new List<(string, WarpManipulatorViewModel.WarpHandleKind, int)>();
			for (int index = 0; index < m_transformedPoints.Count; ++index)
			{
				TransformedWarpPoint transformed = m_transformedPoints[index];
				if (HandleHit(selectionPoint, transformed.X, transformed.Y))
				{
					matches.Add(($"Anchor Point [{index + 1}]", WarpManipulatorViewModel.WarpHandleKind.Point, index));
				}
				if ((transformed.InVisibility == Visibility.Visible) && HandleHit(selectionPoint, transformed.InX, transformed.InY))
				{
					matches.Add(($"Anchor Point [{index + 1}] In Handle", WarpManipulatorViewModel.WarpHandleKind.InHandle, index));
				}
				if ((transformed.OutVisibility == Visibility.Visible) && HandleHit(selectionPoint, transformed.OutX, transformed.OutY))
				{
					matches.Add(($"Anchor Point [{index + 1}] Out Handle", WarpManipulatorViewModel.WarpHandleKind.OutHandle, index));
				}
				if ((transformed.UpVisibility == Visibility.Visible) && HandleHit(selectionPoint, transformed.UpX, transformed.UpY))
				{
					matches.Add(($"Anchor Point [{index + 1}] Up Handle", WarpManipulatorViewModel.WarpHandleKind.UpHandle, index));
				}
				if ((transformed.DownVisibility == Visibility.Visible) && HandleHit(selectionPoint, transformed.DownX, transformed.DownY))
				{
					matches.Add(($"Anchor Point [{index + 1}] Down Handle", WarpManipulatorViewModel.WarpHandleKind.DownHandle, index));
				}
			}
			return matches;
		}

		/// <summary>
		/// Whether the cursor is over the rotated hit box's corner or side handles or its rotation grip.
		/// Point and handle hits are handled by GetPointElementsNear.
		/// </summary>
		public bool IsTransformHandleNear(Point selectionPoint)
		{
			// A hidden or zero-size box has no handles to hit.
			if ((BoxVisibility != Visibility.Visible) || (BoxWidth <= 0) || (BoxHeight <= 0))
			{
				return false;
			}

			double radians = BoxRotation * (Math.PI / 180);
			double cos = Math.Cos(radians);
			double sin = Math.Sin(radians);

			// Local box coordinates: corners, edge midpoints and rotation grip, 30 px above the top.
			double w = BoxWidth;
			double h = BoxHeight;
			(double x, double y)[] locals =
			{
				(0, 0), (w / 2, 0), (w, 0),
				(0, h / 2), (w, h / 2),
				(0, h), (w / 2, h), (w, h),
				(w / 2, -30),
			};

			foreach ((double ax, double ay) in locals)
			{
				// Each local offset is rotated about the box's top-left corner. At 90 degrees,
				// local (w, 0) lands at (BoxLeft, BoxTop + w).
				double x = BoxLeft + (ax * cos) - (ay * sin);
				double y = BoxTop + (ax * sin) + (ay * cos);
				if ((selectionPoint - new Point(x, y)).Length <= c_boxHitRadius)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Select the point and keep the given element highlighted, so it can be dragged straight away.
		/// </summary>
		public void SetStickyElement(WarpManipulatorViewModel.WarpHandleKind kind, int index)
		{
			(this.DataContext as WarpManipulatorViewModel)?.SetSelection(index);
			SetStickyHighlight(kind, index);
		}

		private void SetStickyHighlight(WarpManipulatorViewModel.WarpHandleKind kind, int index)
		{
			m_stickyKind = kind;
			m_stickyIndex = index;
			RebuildSelectionRings();
		}

		/// <summary>
		/// Release the highlighted element.
		/// </summary>
		public void ClearStickyElement()
		{
			m_stickyKind = WarpManipulatorViewModel.WarpHandleKind.None;
			m_stickyIndex = -1;
			RebuildSelectionRings();
		}

		/// <summary>
		/// Begin a whole-point rubber band from the given selection-view point. The selection is resolved
		/// when the mouse comes up.
		/// </summary>
		public void BeginMarquee(Point selectionViewStart)
		{
			m_isMarqueeing = true;
			m_marqueeStart = selectionViewStart;
			// The marquee starts as a zero-size rectangle at the press point.
			UpdateMarquee(selectionViewStart, selectionViewStart);
			PointHandles.CaptureMouse();
		}

		private void HandlePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Preview runs before the handles' own MouseLeftButtonDown. Marking it handled here
			// starts the sticky drag and keeps the press from being read as a fresh selection.
			if ((m_stickyKind == WarpManipulatorViewModel.WarpHandleKind.None) || (this.DataContext is not WarpManipulatorViewModel viewModel) || (Visual == null))
			{
				return;
			}

			// The highlighted element must be under the cursor right now; otherwise it is released.
			Point selectionPoint = e.GetPosition(SelectionView);
			if (TryGetStickyAnchor(out Point anchor) && HandleHit(selectionPoint, anchor.X, anchor.Y))
			{
				m_mouseTransform = GetInverseViewTransform();
				viewModel.BeginDrag(m_stickyKind, m_stickyIndex, MapInput(selectionPoint));
				PointHandles.CaptureMouse();
				e.Handled = true;
			}
			else
			{
				// A press anywhere else drops the highlight and is left unhandled, so the normal
				// hit handlers still see it.
				ClearStickyElement();
			}
		}

		/// <summary>
		/// The selection-view position of the highlighted element - the in / out / up / down handle tip,
		/// or the point itself - used to check the cursor is still over it and to draw the ring.
		/// </summary>
		private bool TryGetStickyAnchor(out Point anchor)
		{
			anchor = default;
			// After points are removed the stored index can be stale, and it then finds no anchor.
			if ((m_stickyIndex < 0) || (m_stickyIndex >= m_transformedPoints.Count))
			{
				return false;
			}

			TransformedWarpPoint transformed = m_transformedPoints[m_stickyIndex];
			switch (m_stickyKind)
			{
				case WarpManipulatorViewModel.WarpHandleKind.Point:
					anchor = new Point(transformed.X, transformed.Y);
					return true;
				case WarpManipulatorViewModel.WarpHandleKind.InHandle:
					anchor = new Point(transformed.InX, transformed.InY);
					return true;
				case WarpManipulatorViewModel.WarpHandleKind.OutHandle:
					anchor = new Point(transformed.OutX, transformed.OutY);
					return true;
				case WarpManipulatorViewModel.WarpHandleKind.UpHandle:
					anchor = new Point(transformed.UpX, transformed.UpY);
					return true;
				case WarpManipulatorViewModel.WarpHandleKind.DownHandle:
					anchor = new Point(transformed.DownX, transformed.DownY);
					return true;
				default:
					return false;
			}
		}

		private void UpdateStickyHighlight()
		{
			if (StickyHighlight == null)
			{
				return;
			}

			// A selected point already has a ring, so the sticky highlight only marks handles.
			if ((m_stickyKind != WarpManipulatorViewModel.WarpHandleKind.None)
				&& (m_stickyKind != WarpManipulatorViewModel.WarpHandleKind.Point)
				&& TryGetStickyAnchor(out Point anchor))
			{
				// The highlight is centred on the anchor by offsetting half its own size.
				Canvas.SetLeft(StickyHighlight, anchor.X - (StickyHighlight.Width / 2));
				Canvas.SetTop(StickyHighlight, anchor.Y - (StickyHighlight.Height / 2));
				StickyHighlight.Visibility = Visibility.Visible;
			}
			else
			{
				StickyHighlight.Visibility = Visibility.Hidden;
			}
		}

		// One ring per selected point.
		private void RebuildSelectionRings()
		{
			// Rings are rebuilt from scratch each time, so old ones are taken off the canvas
			// first.
			foreach (Ellipse ring in m_selectionRings)
			{
				PointHandles.Children.Remove(ring);
			}
			m_selectionRings.Clear();
			if (this.DataContext is WarpManipulatorViewModel viewModel)
			{
				foreach (int index in viewModel.SelectedIndices)
				{
					// SelectedIndices can run ahead of m_transformedPoints until the next
					// ApplyTransform, so out-of-range indices get no ring.
					if ((index < 0) || (index >= m_transformedPoints.Count))
					{
						continue;
					}

					Ellipse ring = CreateSelectionRing();
					TransformedWarpPoint t = m_transformedPoints[index];
					Canvas.SetLeft(ring, t.X - (ring.Width / 2));
					Canvas.SetTop(ring, t.Y - (ring.Height / 2));
					PointHandles.Children.Add(ring);
					m_selectionRings.Add(ring);
				}
			}

			UpdateStickyHighlight();
		}

		private static Ellipse CreateSelectionRing()
		{
			var ring = new Ellipse
			{
				Width = 22,
				Height = 22,
			};
			// A fixed 22 px orange ring. Hit testing is off so presses pass through to the handles
			// beneath.
			ring.Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 128, 0));
			ring.StrokeThickness = 2.5;
			ring.Fill = null;
			ring.IsHitTestVisible = false;
			return ring;
		}

		private void UpdateMarquee(Point a, Point b)
		{
			// Min and Abs let the rectangle be dragged in any direction.
			Canvas.SetLeft(MarqueeRect, Math.Min(a.X, b.X));
			Canvas.SetTop(MarqueeRect, Math.Min(a.Y, b.Y));
			MarqueeRect.Width = Math.Abs(a.X - b.X);
			MarqueeRect.Height = Math.Abs(a.Y - b.Y);
			MarqueeRect.Visibility = Visibility.Visible;
		}

		private void FinishMarquee(Point end)
		{
			if (this.DataContext is not WarpManipulatorViewModel viewModel)
			{
				return;
			}

			double minX = Math.Min(m_marqueeStart.X, end.X);
			double minY = Math.Min(m_marqueeStart.Y, end.Y);
			double maxX = Math.Max(m_marqueeStart.X, end.X);
			double maxY = Math.Max(m_marqueeStart.Y, end.Y);

			var selection = new List<int>();
			for (int i = 0; i < m_transformedPoints.Count; ++i)
			{
				TransformedWarpPoint t = m_transformedPoints[i];
				// The bounds are inclusive. A click without movement selects only points exactly
				// at the press, and that usually clears the selection.
				if ((t.X >= minX) && (t.X <= maxX) && (t.Y >= minY) && (t.Y <= maxY))
				{
					selection.Add(i);
				}
			}
			viewModel.SetSelection(selection);
		}

		private bool HandleHit(Point mouse, double x, double y)
		{
			return (mouse - new Point(x, y)).Length <= c_pointHitRadius;
		}

		/// <summary>
		/// Select the given points without starting a drag.
		/// </summary>
		/// <param name="indices">Zero based indices of the points to select.</param>
		public void SelectIndices(IEnumerable<int> indices)
		{
			(this.DataContext as WarpManipulatorViewModel)?.SetSelection(indices);
		}

		/// <summary>
		/// The grid rows / columns under the cursor. On a grid point both its row and its column are
		/// returned, row first; on a grid line only that line's row or column.
		/// </summary>
		public List<(string Name, List<int> Indices)> GetRowColumnSelections(Point selectionPoint)
		{
			var result = new List<(string, List<int>)>();

			if (this.DataContext is not WarpManipulatorViewModel viewModel)
			{
				return result;
			}

			int cols = viewModel.Cols;
			int rows = viewModel.Rows;
			// Fewer than two rows or columns has no lines to pick, and a grid that is not fully
			// transformed would index past the end.
			if ((cols < 2) || (rows < 2) || (m_transformedPoints.Count < rows * cols))
			{
				return result;
			}

			// Prefer a point of the grid outright.
			int nearest = -1;
			double nearestDistance = double.MaxValue;
			for (int i = 0; i < rows * cols; i++)
			{
				TransformedWarpPoint p = m_transformedPoints[i];
				double d = (selectionPoint - new Point(p.X, p.Y)).Length;
				if (d < nearestDistance)
				{
					nearestDistance = d;
					nearest = i;
				}
			}

			// A grid point within c_boxHitRadius takes priority over any line. It yields both its
			// row and its column.
			if ((nearest >= 0) && (nearestDistance <= c_boxHitRadius))
			{
				int row = nearest / cols;
				int col = nearest % cols;
				result.Add(($"Row [{row + 1}]", GridRow(row, cols)));
				result.Add(($"Column [{col + 1}]", GridColumn(col, rows, cols)));
				return result;
			}

			// Otherwise the cursor must be on a segment between two points; the whole grid line is
			// selected.
			double best = double.MaxValue;
			bool bestIsRow = false;
			int bestIndex = -1;

			// Horizontal segments belong to a row.
			for (int row = 0; row < rows; row++)
			{
				for (int col = 0; col < cols - 1; col++)
				{
					TransformedWarpPoint a = m_transformedPoints[(row * cols) + col];
					TransformedWarpPoint b = m_transformedPoints[(row * cols) + col + 1];
					// With strict comparison, a tie keeps the earlier segment, so rows win over
					// columns.
					double d = DistanceToSegment(selectionPoint, new Point(a.X, a.Y), new Point(b.X, b.Y));
					if (d < best)
					{
						best = d;
						bestIsRow = true;
						bestIndex = row;
					}
				}
			}

			// Vertical segments belong to a column.
			for (int row = 0; row < rows - 1; row++)
			{
				for (int col = 0; col < cols; col++)
				{
					TransformedWarpPoint a = m_transformedPoints[(row * cols) + col];
					TransformedWarpPoint b = m_transformedPoints[((row + 1) * cols) + col];
					double d = DistanceToSegment(selectionPoint, new Point(a.X, a.Y), new Point(b.X, b.Y));
					if (d < best)
					{
						best = d;
						bestIsRow = false;
						bestIndex = col;
					}
				}
			}

			if ((best <= c_lineHitTolerance) && (bestIndex >= 0))
			{
				result.Add((bestIsRow ? $"Row [{bestIndex + 1}]" : $"Column [{bestIndex + 1}]",
					bestIsRow ? GridRow(bestIndex, cols) : GridColumn(bestIndex, rows, cols)));
			}

			return result;
		}

		private static List<int> GridRow(int row, int cols)
		{
			var indices = new List<int>(cols);
			for (int col = 0; col < cols; col++)
			{
				// Row 2 with cols 4 gives indices 8 to 11.
				indices.Add((row * cols) + col);
			}
			return indices;
		}

		private static List<int> GridColumn(int col, int rows, int cols)
		{
			var indices = new List<int>(rows);
			for (int row = 0; row < rows; row++)
			{
				// Column 1 with rows 3 and cols 4 gives 1, 5 and 9.
				indices.Add((row * cols) + col);
			}
			return indices;
		}

		private static double DistanceToSegment(Point p, Point a, Point b)
		{
			Vector ab = b - a;
			double lengthSquared = ab.LengthSquared;
			// A zero-length segment has no direction, so the distance to its start is used.
			if (lengthSquared < 1e-6)
			{
				return (p - a).Length;
			}

			// t is the projection onto the segment, clamped to its ends. For a (0,0), b (10,0) and
			// p (15,3), t 1.5 clamps to 1 and the distance is about 5.83.
			double t = Math.Max(0.0, Math.Min(1.0, ((p - a) * ab) / lengthSquared));
			Point closest = a + (t * ab);
			return (p - closest).Length;
		}
		#endregion // Event handlers
	}
}
