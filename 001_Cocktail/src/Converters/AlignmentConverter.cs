using System;
using System.Windows;
using System.Windows.Data;

namespace App.Views;

/// <summary>Returns the available size for a stretched element whose own size is infinite.</summary>
public sealed class AlignedSizeConverter : IMultiValueConverter
{
    public AlignedSizeConverter()
    {
    }

	/// <summary>Converts the element size to the available size when the element stretches and its size is infinite.</summary>
    /// <param name="values">Element size, available size and horizontal alignment.</param>
    /// <returns>The size to use.</returns>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // values[0] and values[1] must be boxed doubles. Any other type, UnsetValue included,
        // makes these casts throw InvalidCastException.
        double size = (double)values[0];
        double available = (double)values[1];
        object alignmentValue = values[2];
        if (alignmentValue is HorizontalAlignment)
        {
            HorizontalAlignment horizontalAlignment = (HorizontalAlignment)alignmentValue;
            // For example, size +∞ with Stretch and 300 available returns 300. A finite size
            // passes through unchanged.
            if (horizontalAlignment == HorizontalAlignment.Stretch && size == double.PositiveInfinity)
            {
                return available;
            }
            return size;
        }
		// A third value that is not a HorizontalAlignment yields UnsetValue, so the binding treats
		// the result as missing.
		return DependencyProperty.UnsetValue;
    }

    /// <summary>Not supported.</summary>
    public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException("Use of converter.ConvertBack() not implement or not supported.");
    }
}
