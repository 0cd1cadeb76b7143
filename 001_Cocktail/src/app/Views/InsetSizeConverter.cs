/*
 * Computes a displayed size from three bound values: an inset flag, a border thickness and the
 * base size, removing the thickness from both sides when inset.
 */
using System;
using System.Windows.Data;

namespace App.Views;

public sealed class InsetSizeConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (values[2] is double size)
        {
            // Example: size 100, inset true and thickness 5 give 100 - 2*5 = 90; otherwise the
            // size passes through unchanged.
            if (values[0] is bool isInset && isInset && values[1] is double thickness)
            {
                return size - 2 * thickness;
            }

            return size;
        }

        return double.NaN;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException("Cannot convert Margin back to Left and Top.");
    }
}
