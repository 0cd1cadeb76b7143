/*
 * Draws a warp layer's content bent by its mesh. Changing any dependency property or the control's
 * size calls UpdateMesh. UpdateMesh either shows the content unwarped, or hides it with opacity 0
 * and draws a 3D mesh textured with it. The content's host stays laid out and under the mouse, and
 * the overlay on top only shows pictures. FlattenForPrint can then swap the live 3D view for a
 * bitmap. The next UpdateMesh drops that bitmap again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Cocktail.ViewModel.LayoutEditor;

namespace Cocktail.View
{
	/// <summary>
	/// Shows its content bent by a warp layer's mesh: the content is laid out at the layer's size but not drawn; a mesh of
	/// triangles sampled from the control points (WarpPresetMesh.SampleCoons) carries it as a texture. With the warp suspended
	/// (or no usable mesh) the content is drawn as it is.
	/// </summary>
	[ContentProperty(nameof(Content))]
	public class MeshWarpControl : Grid
	{
		/// <summary>
		/// Each mesh cell is split into 8×8 quads of two triangles each. For example, a mesh of 3
		/// cells across and 2 down samples 24×16 quads: 25×17 = 425 vertices and 768 triangles.
		/// </summary>
		private const int c_samplesPerCell = 8;

		/// <summary>
		/// The overlay ignores hit tests, so the mouse reaches the content in m_host underneath at
		/// its unwarped position, even at opacity 0.
		/// </summary>
		private readonly Border m_host = new Border();
		private readonly Canvas m_overlay = new Canvas { IsHitTestVisible = false };
		private readonly Viewport3D m_viewport = new Viewport3D();
		private readonly Image m_flattened = new Image();

		public static readonly DependencyProperty ContentProperty =
			DependencyProperty.Register(nameof(Content), typeof(UIElement), typeof(MeshWarpControl), new PropertyMetadata(null, OnContentChanged));
		public static readonly DependencyProperty ControlPointsProperty =
			DependencyProperty.Register(nameof(ControlPoints), typeof(IList<WarpMeshPoint>), typeof(MeshWarpControl), new PropertyMetadata(null, OnMeshChanged));
		public static readonly DependencyProperty RowsProperty =
			DependencyProperty.Register(nameof(Rows), typeof(int), typeof(MeshWarpControl), new PropertyMetadata(0, OnMeshChanged));
		public static readonly DependencyProperty ColumnsProperty =
			DependencyProperty.Register(nameof(Columns), typeof(int), typeof(MeshWarpControl), new PropertyMetadata(0, OnMeshChanged));
		public static readonly DependencyProperty IsSuspendedProperty =
			DependencyProperty.Register(nameof(IsSuspended), typeof(bool), typeof(MeshWarpControl), new PropertyMetadata(false, OnMeshChanged));

		public MeshWarpControl()
		{
			// The host is added before the overlay, so the warped picture draws on top of it.
			Children.Add(m_host);
			m_overlay.Children.Add(m_viewport);
			m_overlay.Children.Add(m_flattened);
			Children.Add(m_overlay);
			// The texture viewbox and the view bounds depend on ActualWidth and ActualHeight, so a
			// resize must rebuild the mesh.
			SizeChanged += (sender, e) => UpdateMesh();
		}

		public UIElement Content
		{
			get => (UIElement)GetValue(ContentProperty);
			set => SetValue(ContentProperty, value);
		}

		/// <summary>The mesh's control points in the layer's coordinates, row by row.</summary>
		public IList<WarpMeshPoint> ControlPoints
		{
			get => (IList<WarpMeshPoint>)GetValue(ControlPointsProperty);
			set => SetValue(ControlPointsProperty, value);
		}

		/// <summary>The mesh's cells down (its points are one more).</summary>
		public int Rows
		{
			get => (int)GetValue(RowsProperty);
			set => SetValue(RowsProperty, value);
		}

		/// <summary>The mesh's cells across (its points are one more).</summary>
		public int Columns
		{
			get => (int)GetValue(ColumnsProperty);
			set => SetValue(ColumnsProperty, value);
		}

		public bool IsSuspended
		{
			get => (bool)GetValue(IsSuspendedProperty);
			set => SetValue(IsSuspendedProperty, value);
		}

		private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (MeshWarpControl)d;
			control.m_host.Child = (UIElement)e.NewValue;
			control.UpdateMesh();
		}

		private static void OnMeshChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MeshWarpControl)d).UpdateMesh();
		}

		private void UpdateMesh()
		{
			IList<WarpMeshPoint> points = ControlPoints;
			// Rows and Columns count cells, so one is added to get points per side. For example,
			// Rows 2 and Columns 3 need 3×4 = 12 control points.
			int rows = Rows + 1;
			int columns = Columns + 1;
			double width = ActualWidth;
			double height = ActualHeight;
			// A picture left from an earlier FlattenForPrint is cleared first, so it never covers
			// a rebuilt or hidden view.
			m_flattened.Source = null;
			// In any unusable case the plain content is shown and the 3D view is hidden. Too few
			// points or a zero size would make sampling or the texture viewbox meaningless.
			if (IsSuspended || Content == null || points == null || rows < 2 || columns < 2 || points.Count < rows * columns || width <= 0 || height <= 0)
			{
				m_host.Opacity = 1;
				m_viewport.Visibility = Visibility.Collapsed;
				return;
			}

			// The warped content may reach past the layer's box: the view covers both.
			Rect bounds = WarpPresetMesh.Bounds(points, rows, columns);
			bounds.Union(new Rect(0, 0, width, height));

			int samplesX = (columns - 1) * c_samplesPerCell;
			int samplesY = (rows - 1) * c_samplesPerCell;
			var mesh = new MeshGeometry3D();
			for (int j = 0; j <= samplesY; j++)
			{
				for (int i = 0; i <= samplesX; i++)
				{
					// s and t run from 0 to 1 over the whole mesh. They serve both to sample the
					// surface and as the texture coordinate, so each sample carries the content
					// pixel at the same fraction of the layer's box.
					double s = (double)i / samplesX;
					double t = (double)j / samplesY;
					Point p = WarpPresetMesh.SampleCoons(points, rows, columns, s, t);
					// Y is negated because the 3D y axis points up while layout y points down. The
					// camera's centre uses the same negation, so the two cancel.
					mesh.Positions.Add(new Point3D(p.X, -p.Y, 0));
					mesh.TextureCoordinates.Add(new Point(s, t));
					// Only samples not on the last row or column start a quad. Row j begins at
					// index j*(samplesX+1). With samplesX 8, sample (2,1) is 11, the one below is
					// 20, and the triangles are 11-20-12 and 12-20-21.
					if (i < samplesX && j < samplesY)
					{
						int topLeft = j * (samplesX + 1) + i;
						int bottomLeft = topLeft + samplesX + 1;
						mesh.TriangleIndices.Add(topLeft);
						mesh.TriangleIndices.Add(bottomLeft);
						mesh.TriangleIndices.Add(topLeft + 1);
						mesh.TriangleIndices.Add(topLeft + 1);
						mesh.TriangleIndices.Add(bottomLeft);
						mesh.TriangleIndices.Add(bottomLeft + 1);
					}
				}
			}

			// The absolute viewbox maps texture coordinates 0..1 onto the content's 0..width and
			// 0..height. The brush draws Content itself, so the zero opacity set on m_host does
			// not blank the texture.
			var texture = new VisualBrush(Content)
			{
				ViewboxUnits = BrushMappingMode.Absolute,
				Viewbox = new Rect(0, 0, width, height),
				Stretch = Stretch.Fill
			};
			var material = new DiffuseMaterial(texture);
			var scene = new Model3DGroup();
			// White ambient light lets the diffuse material show the texture's own colours without
			// shading.
			scene.Children.Add(new AmbientLight(Colors.White));
			// The back material is the same, so triangles folded over by the warp still show
			// content instead of vanishing.
			scene.Children.Add(new GeometryModel3D(mesh, material) { BackMaterial = material });

			m_viewport.Children.Clear();
			m_viewport.Children.Add(new ModelVisual3D { Content = scene });
			// The orthographic camera looks down -z at the centre of the bounds and is
			// bounds.Width wide. The viewport is sized to the bounds and placed at its corner, so
			// one 3D unit is one layout unit and mesh positions land at layer coordinates.
			m_viewport.Camera = new OrthographicCamera(
				new Point3D(bounds.X + bounds.Width * 0.5, -(bounds.Y + bounds.Height * 0.5), 10),
				new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), bounds.Width);
			m_viewport.Width = bounds.Width;
			m_viewport.Height = bounds.Height;
			Canvas.SetLeft(m_viewport, bounds.X);
			Canvas.SetTop(m_viewport, bounds.Y);
			m_viewport.Visibility = Visibility.Visible;
			// Opacity 0 rather than collapsing keeps the content laid out at the layer's size and
			// hit-testable, and the brush still renders it.
			m_host.Opacity = 0;
		}

		/// <summary>
		/// Replaces the 3D view by a picture of it at the given resolution (dots per inch), which prints like any image.
		/// </summary>
		public void FlattenForPrint(double resolution)
		{
			// With the view hidden, the content is already drawn plainly and nothing needs
			// flattening.
			if (m_viewport.Visibility != Visibility.Visible)
				return;

			// The pixel size is device-independent units times dots per inch over 96, rounded up.
			// For example, a 200-unit wide view at 300 dpi gives 625 pixels.
			var picture = new RenderTargetBitmap((int)Math.Ceiling(m_viewport.Width * resolution / 96), (int)Math.Ceiling(m_viewport.Height * resolution / 96),
				resolution, resolution, PixelFormats.Pbgra32);
			picture.Render(m_viewport);
			m_flattened.Source = picture;
			m_flattened.Width = m_viewport.Width;
			m_flattened.Height = m_viewport.Height;
			// The picture takes the viewport's exact place and size, so the printed result lines
			// up with what was on screen.
			Canvas.SetLeft(m_flattened, Canvas.GetLeft(m_viewport));
			Canvas.SetTop(m_flattened, Canvas.GetTop(m_viewport));
			// The live view is hidden so only the picture prints. A later UpdateMesh clears the
			// picture and shows the view again.
			m_viewport.Visibility = Visibility.Collapsed;
		}
	}
}
