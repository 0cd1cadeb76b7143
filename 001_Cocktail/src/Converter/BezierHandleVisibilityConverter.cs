/*
 * Multi-binding converter that shows a Bezier handle only when its offset from the anchor is not
 * effectively zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cocktail.View.Converters
{
    public class BezierHandleVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2)
            {
                var deltaX = System.Convert.ToDouble(values[0]);
                var deltaY = System.Convert.ToDouble(values[1]);

                // One component beyond 0.001 is enough: an offset of (0, 0.0005) collapses the
                // handle, while (0, 0.002) shows it.
                if (Math.Abs(deltaX) > 0.001 || Math.Abs(deltaY) > 0.001)
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
