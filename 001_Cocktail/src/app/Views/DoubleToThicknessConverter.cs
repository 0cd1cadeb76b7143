/*
 * Converts a double to a uniform Thickness for one-way bindings, so 4.0 becomes 4 on every side. A
 * null or unset input returns UnsetValue, and the binding then uses its fallback.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Views;

public sealed class DoubleToThicknessConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value == null || value == DependencyProperty.UnsetValue)
		{
			return DependencyProperty.UnsetValue;
		}
		// The cast needs a boxed double; a boxed int would throw InvalidCastException.
		return new Thickness((double)value);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
