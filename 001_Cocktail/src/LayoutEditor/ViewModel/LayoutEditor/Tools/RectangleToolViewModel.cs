using Cocktail.Model;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Cocktail.ViewModel.LayoutEditor
{
	/// <summary>
	/// Draws a new rectangle layer by dragging. While drawing, the Top/Left/Width/Height preview
	/// lives on the tool's own model rather than on a layer.
	/// </summary>
	public class RectangleToolViewModel : ToolViewModel
	{
		private RectangleToolState toolState;
		
		public RectangleToolState ToolState
		{
			get { return toolState; }
			protected set 
			{
				toolState = value;
				OnPropertyChanged(ElementNames.ToolState);	
			}
		}

		protected double Top
		{
			get { return (double)Properties[ElementNames.Top].Value; }
			set { Properties[ElementNames.Top].Value = value; }
		}

		protected double Left
		{
			get { return (double)Properties[ElementNames.Left].Value; }
			set { Properties[ElementNames.Left].Value = value; }
		}

		protected double Width
		{
			get { return (double)Properties[ElementNames.Width].Value; }
			set { Properties[ElementNames.Width].Value = value; }
		}

		protected double Height
		{
			get { return (double)Properties[ElementNames.Height].Value; }
			set { Properties[ElementNames.Height].Value = value; }
		}

		protected double m_top, m_left, m_width, m_height;
		protected Point m_point1, m_point2;

		private RectangleTool model;
		private double aspectRatio, inverseAspectRatio;

		public RectangleToolViewModel(LayoutViewModel layout) : base(layout)
		{
		}

		protected override void Init()
		{
			ShortcutKey = new KeyGesture(Key.F3, ModifierKeys.None, Cocktail.Globals.ApplicationName + "Commands.Tool.Rectangle");
			Name = Cocktail.Globals.ApplicationName + "ToolNames.Tool.Rectangle";
			Description = Cocktail.Globals.ApplicationName + "ToolDescriptions.Tool.Rectangle" + ShortcutKey.DisplayString;
			Icon = Application.Current.Resources["Icon.Tool.Rectangle"] as Geometry;

			model = new RectangleTool();

			Properties = new PropertyCollection(model, UndoManager.NullContext);
		}

		// Hit point1 first
		// point2 is updated with the mouse position from then on
		public override void LeftButtonDown(Point point)
		{
			// A second press while a drag is active is ignored.
			if (ToolState == RectangleToolState.None)
			{
				m_point1 = ToolViewModel.SnapPoint(point);

				IsActive = true;
				ToolState = RectangleToolState.DraggingRectangle;

				// The ratio starts at 1. It is recomputed from the current size on the first Shift
				// press, or stays 1 (a square) if the size is zero.
				aspectRatio = 1;
				inverseAspectRatio = 1;

				m_wasShiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) ||
														Keyboard.IsKeyDown(Key.RightShift);
			}
		}

		protected bool m_wasShiftKeyDown;

		// Hit point2 last
		// Add the rectangle to the layout
		public override void LeftButtonUp(Point point)
		{
			if (ToolState == RectangleToolState.DraggingRectangle)
			{
				m_point2 = ToolViewModel.SnapPoint(point);
				UpdateRect();

				IsActive = false;
				ToolState = RectangleToolState.None;

				// Only add the rectangle to the layout if it has a non-zero size.
				if (Width > 0 && Height > 0)
				{
					BaseRectangleLayer layer = CreateLayer();
					m_layout.AddLayer(layer);
					Width = 0;
					Height = 0;
				}
			}
		}

		public override void MouseMove(Point point)
		{
			// Hit point2 to update the rectangle
			if (ToolState == RectangleToolState.DraggingRectangle)
			{
				m_point2 = ToolViewModel.SnapPoint(point);
				UpdateRect();
			}
			// Otherwise give a preview of the rectangle being hit
			else
			{
				// Before a drag, point1 follows the cursor, so the preview's top-left tracks the
				// mouse.
				m_point1 = ToolViewModel.SnapPoint(point);
				Left = m_point1.X;
				Top = m_point1.Y;
			}
		}

		public override void Cancel()
		{
			this.ToolState = RectangleToolState.None;
			this.IsActive = false;
			Width = 0;
			Height = 0;
		}

		// Update the rectangle dimensions
		public void UpdateRect()
		{
			bool isShiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) ||
														Keyboard.IsKeyDown(Key.RightShift);

			// Generate point2 so that dragging down and right creates a square
			if (isShiftKeyDown)
			{
				if (!m_wasShiftKeyDown)
				{
					if (Height > 0 && Width > 0)
					{
						aspectRatio = Width / Height;
						inverseAspectRatio = Height / Width;
					}
					else
					{
						aspectRatio = 1;
						inverseAspectRatio = 1;
					}
				}

				// If X is positive and Y is negative...
				if (m_point2.X > m_point1.X && m_point2.Y < m_point1.Y)
				{
					double minheight1 = (m_point1.Y - m_point2.Y);

					// Choose the larger of the pts for normalization
					double minwidth1 = (m_point2.X - m_point1.X) * inverseAspectRatio;
					double xdistance = (m_point1.Y - m_point2.Y) * aspectRatio;
					if (minwidth1 < minheight1)
						m_point2.Y = m_point1.Y - minwidth1;
					else
						m_point2.X = m_point1.X + xdistance;
				}

				// If X/Y is positive...
				if (m_point2.X > m_point1.X && m_point2.Y > m_point1.Y)
				{
					double minheight2 = m_point2.Y - m_point1.Y;

					// Choose the smaller of the pts for normalization
					double minwidth2 = (m_point2.X - m_point1.X) * inverseAspectRatio;
					double ydistance = (m_point2.Y - m_point1.Y) * aspectRatio;
					// With a ratio of 2 (inverse 0.5), a drag of (+100, +80) gives 50 < 80, so
					// point2.Y becomes +50, giving 100 by 50.
					if (minwidth2 < minheight2)
						m_point2.Y = m_point1.Y + minwidth2;
					else
						m_point2.X = m_point1.X + ydistance;
				}

				// If X is negative and Y is positive...
				if (m_point2.X < m_point1.X && m_point2.Y > m_point1.Y)
				{
					double minHeight3 = m_point2.Y - m_point1.Y;

					// Choose the larger of the pts for normalization
					double minwidth3 = (m_point1.X - m_point2.X) * inverseAspectRatio;
					double xdistance = (m_point2.Y - m_point1.Y) * aspectRatio;
					if (minwidth3 < minHeight3)
						m_point2.Y = m_point1.Y + minwidth3;
					else
						m_point2.X = m_point1.X - xdistance;
				}

				// If X/Y is negative...
				if (m_point2.X < m_point1.X && m_point2.Y < m_point1.Y)
				{
					double minheight4 = m_point1.Y - m_point2.Y;

					// Choose the larger of the pts for normalization
					double minwidth4 = (m_point1.X - m_point2.X) * inverseAspectRatio;
					double newXnew = (m_point1.Y - m_point2.Y) * aspectRatio;
					if (minwidth4 < minheight4)
						m_point2.Y = m_point1.Y - minwidth4;
					else
						m_point2.X = m_point1.X - newXnew;
				}
			}

			// store whether the shift key is down/now so we can check on mouse move if the
			// shift key was down and is now being lifted (then we need to update aspect).
			m_wasShiftKeyDown = isShiftKeyDown;

			// Update the rectangle LTWH property
			if (m_point1.X < m_point2.X)
			{
				Left = m_point1.X;
				Width = m_point2.X - m_point1.X;
			}
			else
			{
				Left = m_point2.X;
				Width = m_point1.X - m_point2.X;
			}

			if (m_point1.Y < m_point2.Y)
			{
				Top = m_point1.Y;
				Height = m_point2.Y - m_point1.Y;
			}
			else
			{
				Top = m_point2.Y;
				Height = m_point1.Y - m_point2.Y;
			}
		}

		/// <summary>
		/// Create a rectangle to be added to the layout
		/// </summary>
		protected virtual BaseRectangleLayer CreateLayer()
		{
			// Create the rectangle object and populate its properties
			RectangleLayer layer = new RectangleLayer()
			{
				Left = this.Left,
				Top = this.Top,
				Width = this.Width,
				Height = this.Height,
				StrokeThickness = model.StrokeThickness
			};

			BrushHolder strokeBrush = (BrushHolder)model.Stroke.Brush.Clone();
			layer.Stroke = strokeBrush;

			BrushHolder fillBrush = (BrushHolder)model.Fill.Brush.Clone();
			layer.Fill = fillBrush;

			return layer;
		}                
	}
}
