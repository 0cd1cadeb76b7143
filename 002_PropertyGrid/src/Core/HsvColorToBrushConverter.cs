/*
 * One-way converter that paints an HsvColor as a new SolidColorBrush of its RgbColor; converting
 * back throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;

namespace Velmetix.Core {
    /// <summary>
    /// Converts HsvColor to Brush that represents the color
    /// </summary>
    [ValueConversion(typeof(HsvColor), typeof(Brush))]
    public class HsvColorToBrushConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is HsvColor hsvColor) {
                return new SolidColorBrush(hsvColor.RgbColor);
            } else {
                // Null or any other type yields UnsetValue, so the binding uses its fallback value
                // instead of a brush.
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
