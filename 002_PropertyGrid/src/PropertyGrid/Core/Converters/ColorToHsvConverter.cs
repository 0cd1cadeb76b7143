/*
 * A two-way converter between Color and HsvColor. Each Convert builds a new HsvColor from the
 * color, and ConvertBack returns its RgbColor. Input of another type in either direction gives
 * UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Velmetix.Core
{
    [ValueConversion(typeof(Color), typeof(HsvColor))]
    public class ColorToHsvConverter : IValueConverter
    {
        public ColorToHsvConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is Color color)
            {
                return new HsvColor() { RgbColor = color };
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value is HsvColor hsv ? hsv.RgbColor : DependencyProperty.UnsetValue;
        }
    }
}
