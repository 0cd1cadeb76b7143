/*
 * Turns a Color or an HsvColor into text and parses text back into a Color. Color text comes from
 * Color.ToString, so opaque red reads "#FFFF0000". ConvertBack accepts anything ColorConverter
 * parses, such as names or hex. It gives UnsetValue for non-string input or when parsing throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Velmetix.Core
{
    [ValueConversion(typeof(Color), typeof(string))]
    public class ColorToStringConverter : IValueConverter
    {
        public ColorToStringConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if(value is Color)
            {
                Color c = (Color)value;
                return c.ToString();
            }
            else if(value is HsvColor hsv)
            {
                return hsv.ToString();
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if(value is string)
            {
                try
                {
                    return (Color)ColorConverter.ConvertFromString((string)value);
                }
                catch { }
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
