/*
 * A one-way converter that gives true only for a non-empty string. Null, empty strings and
 * non-string values give false. Whitespace counts as non-empty. ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace Velmetix.Core
{
    public class EmptyStringToBooleanConverter : IValueConverter
    {
        public EmptyStringToBooleanConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string str && !string.IsNullOrEmpty(str))
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
