/*
 * A one-way converter that creates a new SolidColorBrush on each call. Any other input, null
 * included, is logged as a warning through Log.Current when a logger is set. It then yields
 * UnsetValue, so the binding uses its fallback. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Velmetix.Core
{
    [ValueConversion(typeof(Color), typeof(Brush))]
    public class ColorToBrushConverter : IValueConverter
    {
        public ColorToBrushConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is Color color)
            {
                return new SolidColorBrush(color);
            }
            else
            {
                Log.Current?.Warning("Expected a Color, received a " + value?.GetType()?.ToString() + ". This can happen due to odd binding issues, it might not result in problems.");
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
