/*
 * Turns bound left and top values into a Thickness used as a margin, offsetting the element by
 * them with zero right and bottom.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Views;

    public sealed class MarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var left = values[0] as double?;
            var top = values[1] as double?;

                if (left.HasValue && top.HasValue)
                {
                    return new Thickness(left.Value, top.Value, 0, 0);
                }



            // If either value isn't a double, the as-casts give null and UnsetValue is returned,
            // so WPF treats the binding as having produced no value.
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert Margin back to Left and Top.");
        }
    }
