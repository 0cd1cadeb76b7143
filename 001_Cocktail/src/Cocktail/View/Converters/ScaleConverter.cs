/*
 * Maps a double v to v*128+64, so 0 gives 64 and 0.5 gives 128. Null yields UnsetValue, which
 * makes the binding fall back. Only one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace App.Views
{
    public sealed class ScaleConverter : IValueConverter
    {
        public ScaleConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return DependencyProperty.UnsetValue;
            return ((double)value * 128) + 64;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
