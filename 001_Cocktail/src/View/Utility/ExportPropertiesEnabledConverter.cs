/*
 * Returns the negation of values[1] only when values[0] is true and both are bools. Any other
 * combination returns UnsetValue, so the binding uses its fallback or default value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cocktail.View
{
	public class ExportPropertiesEnabledConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var exporterOnly = values[0];
			if (exporterOnly is bool)
			{
				var enabled = (bool)exporterOnly;
				var dialogEnabled = values[1];
				if (dialogEnabled is bool)
				{
					var dialog = (bool)dialogEnabled;
					if (enabled)
					{
						return !dialog;
					}
				}
			}

			return DependencyProperty.UnsetValue;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
