/*
 * Maps true to Visible and false to Collapsed. When the parameter parses as true, false maps to
 * Hidden instead, so the element keeps its layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace App.Views
{
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(bool)value)
            {
                // The parameter is read through ToString, so both the string "True" and a boxed
                // bool work; anything unparsable falls back to Collapsed.
                if (parameter != null && Boolean.TryParse(parameter.ToString(), out var invert))
                {
                    if (invert)
                    {
                        return Visibility.Hidden;
                    }
                }
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
