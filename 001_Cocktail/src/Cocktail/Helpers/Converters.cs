/*
 * Multi-binding converter that yields the transform from the first bound visual into the
 * coordinate space of the second. If either value is not a Visual, it returns
 * DependencyProperty.UnsetValue, so the binding falls back instead of failing.
 */
using System.Globalization;

namespace Cocktail
{
	public class ManipulatorTransformConverter : System.Windows.Data.IMultiValueConverter
	{
		public ManipulatorTransformConverter()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			System.Windows.Media.Visual? parentVisual = values[0] as System.Windows.Media.Visual;
			if (parentVisual != null)
			{
				System.Windows.Media.Visual? visualVisual = values[1] as System.Windows.Media.Visual;
				if (visualVisual != null)
				{
					return parentVisual.TransformToAncestor(visualVisual);
				}
			}

			return System.Windows.DependencyProperty.UnsetValue;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
