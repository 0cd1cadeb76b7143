/*
 * Converts a stored 0..1 fraction to rounded percent text and back. Rounding is to even, so 0.125
 * shows as "12". Text that does not parse becomes UnsetValue, so the bound value is left
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Velmetix.Core
{
    // 0..1 channel value to and from a 0-100 integer for the CMYK inputs.
    public class CmykPercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => Math.Round(System.Convert.ToDouble(value, culture) * 100).ToString(culture);

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (double.TryParse(value?.ToString(), out double d))
            {
                // Out-of-range input is clamped after scaling: "150" gives 1.0 and "-5" gives 0.
                return Math.Clamp(d / 100.0, 0, 1);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
