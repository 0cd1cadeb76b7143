/*
 * A multi-value converter between an HsvColor and six bound values in the order color, CMYK flag,
 * C, M, Y, K. Convert builds the HsvColor from the RGB channels and seeds CMYK only when the flag
 * is true. Otherwise it marks the color CMYK-authored when DefaultToCmyk is set. A missing color
 * becomes black. ConvertBack returns the six values in the same order, or DoNothing for all six
 * when given anything other than an HsvColor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Velmetix.Core
{
    public class ColorCmykToHsvConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            Color color = (values.Length > 0 && values[0] is Color c) ? c : Colors.Black;
            var hsv = new HsvColor();
            hsv.FromRgb(color.R, color.G, color.B, color.A);

            if (values.Length > 1 && values[1] is bool cmyk && cmyk)
            {
                hsv.SeedCmyk(Num(values, 2), Num(values, 3), Num(values, 4), Num(values, 5), true);
            }
            else if (CmykConversion.DefaultToCmyk)
            {
                hsv.CmykAuthored = true;
            }
            return hsv;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            return value is HsvColor hsv
                ? new[] { hsv.RgbColor, (object)hsv.CmykAuthored, hsv.C, hsv.M, hsv.Y, hsv.K }
                : new[] { Binding.DoNothing, Binding.DoNothing, Binding.DoNothing,
                          Binding.DoNothing, Binding.DoNothing, Binding.DoNothing };
        }

        /// <summary>
        /// A missing or null entry reads as 0. Numbers are converted with the invariant culture.
        /// </summary>
        private static double Num(object[] a, int i) =>
            i < a.Length && a[i] != null ? System.Convert.ToDouble(a[i], CultureInfo.InvariantCulture) : 0;
    }
}
