using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Views
{
    /// <summary>
    /// A converter used to convert four distinct doubles into a thickness
    /// </summary>
    public sealed class ThicknessConverter : IMultiValueConverter
    {

        /// <summary>
        /// Converts a set of left double, top double, right double, and bottom double into a Thickness
        /// </summary>
        /// <param name="values">The doubles to be converted into a Thickness</param>
        /// <param name="targetType">the type to convert to. In this case, only Thickness</param>
        /// <param name="parameter">extra information. Not used in this converter</param>
        /// <param name="culture">culture information for the conversion</param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // All four values must be boxed doubles. An int, a null or an unresolved binding
            // (UnsetValue) fails the checks and yields UnsetValue. Values past the fourth are
            // ignored.
            if (values.Length >= 4)
            {
                if (values[0] is double)
                {
                    var left = (double)values[0];
                    if (values[1] is double)
                    {
                        var top = (double)values[1];
                        if (values[2] is double)
                        {
                            var right = (double)values[2];
                            if (values[3] is double)
                            {
                                var botttom = (double)values[3];

                                // The order follows the Thickness constructor: left, top, right,
                                // bottom. For example, 1, 2, 3, 4 gives Left=1, Top=2, Right=3,
                                // Bottom=4.
                                return new Thickness(left, top, right, botttom);
                            }
                        }
                    }
                }
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Not supported in this converter.
        /// </summary>
        /// <param name="value">the Thickness to be converted into a set of doubles</param>
        /// <param name="targetTypes">the types to convert to. In this case, only doubles</param>
        /// <param name="parameter">extra information. Not used in this converter</param>
        /// <param name="culture">culture information for the conversion</param>
        /// <exception cref="NotSupportedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
