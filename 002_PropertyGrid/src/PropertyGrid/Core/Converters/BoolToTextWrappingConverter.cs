/*
 * Maps a bool to TextWrapping and back. True gives Wrap; anything else, including null or non-bool
 * values, gives NoWrap. ConvertBack returns true only for Wrap, so WrapWithOverflow maps to false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TextWrapping = System.Windows.TextWrapping;

namespace Velmetix.Core
{
    public class BoolToTextWrappingConverter : IValueConverter
    {
        public BoolToTextWrappingConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool b = (value is bool d) ? d : false;
            return b ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is TextWrapping ? (TextWrapping)value == TextWrapping.Wrap : false;
        }
    }
}
