using System.Windows;
using System.Windows.Media;

namespace Cocktail.View {
	public partial class LayoutEditor {
		/// <summary>
		/// Set on the root of a layer's drawing (the layer templates of the resource dictionary): once it is loaded inside a
		/// layout editor, the editor takes it as the layer's visual (<see cref="Grid_Loaded"/>). Previews of the same layer
		/// elsewhere leave the layer's visual alone.
		/// </summary>
		public static readonly DependencyProperty IsLayerVisualProperty =
			DependencyProperty.RegisterAttached("IsLayerVisual", typeof(bool), typeof(LayoutEditor), new PropertyMetadata(false, OnIsLayerVisualChanged));

		public static bool GetIsLayerVisual(DependencyObject element) {
			return (bool)element.GetValue(IsLayerVisualProperty);
		}

		public static void SetIsLayerVisual(DependencyObject element, bool value) {
			element.SetValue(IsLayerVisualProperty, value);
		}

		private static void OnIsLayerVisualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is FrameworkElement element && (bool)e.NewValue) {
				element.Loaded += LayerVisual_Loaded;
			}
		}

		private static void LayerVisual_Loaded(object sender, RoutedEventArgs e) {
			for (DependencyObject parent = VisualTreeHelper.GetParent((DependencyObject)sender); parent != null; parent = VisualTreeHelper.GetParent(parent)) {
				if (parent is LayoutEditor editor) {
					editor.Grid_Loaded(sender, e);
					return;
				}
			}
		}
	}
}
