/*
 * Multi-binding converter that collapses an element when its first two bound values are equal and
 * shows it otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace App.Views
{
    public sealed class EqualityToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Static object.Equals treats two nulls as equal, so both null gives Collapsed; fewer
            // than two values throws.
            if (Equals(values[0], values[1]))
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
