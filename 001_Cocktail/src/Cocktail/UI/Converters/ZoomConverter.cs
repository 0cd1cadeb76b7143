using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Views
{
    /// <summary>
    /// A converter used to convert a size, a base size and a zoom value into a zoom factor.
    /// If both sizes are greater than zero, the ratio of the size to the base size is calculated,
    /// and multiplied by the zoom.
    /// </summary>
    public sealed class ZoomConverter : IMultiValueConverter
    {

        /// <summary>
        /// Converts a set of values, the size, the base size, and the current zoom value,
        /// and returns the ratio of the size to the base size multiplied by the zoom.
        /// </summary>
        /// <param name="values">The size, base size and zoom objects with which to convert</param>
        /// <param name="targetType">the type to convert to. In this case, only doubles</param>
        /// <param name="parameter">extra information. Not used in this converter</param>
        /// <param name="culture">culture information for the conversion</param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The first two values are cast straight to int, so any other boxed type, including
            // UnsetValue, throws InvalidCastException. The zoom must be a boxed double.
            var size = System.Convert.ToDouble((int)values[0]);
            var baseSize = System.Convert.ToDouble((int)values[1]);
            var zoom = (double)values[2];

            // A zero or negative size returns a zoom of 0, so the result is never a division by
            // zero or a negative factor.
            if (size <= 0 || baseSize <= 0)
            {
                // Avoid divide by zero.
                return 0d;
            }

            // For example, size 200, base 100 and zoom 1.5 give (200 / 100) * 1.5 = 3.0.
            var zoomPercentage = (size / baseSize) * zoom;

            return zoomPercentage;
        }

        /// <summary>
        /// Not supported in this converter.
        /// </summary>
        /// <param name="value">N / A</param>
        /// <param name="targetTypes">N / A</param>
        /// <param name="parameter">N / A</param>
        /// <param name="culture">N / A</param>
        /// <exception cref="NotSupportedException">N / A</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException(StringTable.ConvertBackNotSupported);
        }
    }
}
