/*
 * One-way converter from a float hue to the opaque color with full saturation and value, built
 * through a temporary HsvColor; for example, hue 120 gives pure green.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Velmetix.Core {
    /// <summary>
    /// Converts hue float to color
    /// </summary>
    [ValueConversion(typeof(float), typeof(Color))]
    public class HueToColorConverter : IValueConverter {
        /// <summary>
        /// Converts hue value (float) to color
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Only a boxed float matches. A double or int logs a warning when a log exists, and
            // returns UnsetValue.
            if (value is float hue) {
                HsvColor hsvColor = new HsvColor();
                hsvColor.FromHsv(hue, 1, 1);
                return hsvColor.RgbColor;
            } else {
                Log.Current?.Warning("Failed to get value from " + ValueFormatter.GetErrorVariableString(value) + " to hue converter");
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
