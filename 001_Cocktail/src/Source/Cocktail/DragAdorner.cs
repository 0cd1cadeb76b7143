using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Cocktail
{
	/// <summary>
	/// Shows the dragged item, drawn by a data template, at the mouse position over the main window while it is dragged.
	/// </summary>
	public class DragAdorner : Adorner
	{
		private readonly ContentPresenter m_content;
		private readonly AdornerLayer m_adornerLayer;
		private double m_left;
		private double m_top;

		public DragAdorner(object content, DataTemplate template, UIElement adornedElement, AdornerLayer adornerLayer)
			: base(adornedElement)
		{
			m_adornerLayer = adornerLayer;
			m_content = new ContentPresenter { Content = content, ContentTemplate = template, Opacity = 0.7 };
			IsHitTestVisible = false;
			AddVisualChild(m_content);
			m_adornerLayer.Add(this);
		}

		/// <summary>
		/// Moves the dragged item to the given position in the adorned element.
		/// </summary>
		public void UpdatePosition(double left, double top)
		{
			m_left = left;
			m_top = top;
			m_adornerLayer.Update(AdornedElement);
		}

		/// <summary>
		/// Takes the dragged item off the window.
		/// </summary>
		public void Destroy()
		{
			m_adornerLayer.Remove(this);
		}

		protected override int VisualChildrenCount
		{
			get { return 1; }
		}

		protected override Visual GetVisualChild(int index)
		{
			return m_content;
		}

		protected override Size MeasureOverride(Size constraint)
		{
			m_content.Measure(constraint);
			return m_content.DesiredSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			m_content.Arrange(new Rect(m_content.DesiredSize));
			return finalSize;
		}

		public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
		{
			GeneralTransformGroup result = new GeneralTransformGroup();
			result.Children.Add(base.GetDesiredTransform(transform));
			result.Children.Add(new TranslateTransform(m_left, m_top));
			return result;
		}
	}
}
