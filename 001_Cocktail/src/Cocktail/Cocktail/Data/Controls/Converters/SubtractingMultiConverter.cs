/*
 * Returns the first bound double minus twice the second; for example, 100 and 8 give 84.
 * Converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace App.Views
{
    public sealed class SubtractingMultiConverter : IMultiValueConverter
    {
        public object? Convert(object[] values, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            // If either input is still unresolved, UnsetValue is passed through so the binding
            // falls back and no unset value reaches the casts.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }

            double a = (double)values[0];
            double b = (double)values[1];
            return a - (b * 2);
        }

        public object[]? ConvertBack(object value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo? culture)
        {
            throw new NotSupportedException();
        }
    }
}
