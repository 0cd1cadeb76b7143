/*
 * WPF value converter between enum values and integers. Convert returns the enum's int value, or 0
 * when the value is not an enum. ConvertBack builds an enum of the target type, but a Type passed
 * as the parameter takes precedence.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Velmetix.Core {
    public class EnumToIntConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            int ret = 0;

            if (value.GetType().IsEnum) {
                ret = (int)value;
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            Enum ret = null;

            if (targetType.IsEnum) {
                ret = (Enum)Enum.ToObject(targetType, value);
            }

            if (parameter is Type type) {
                ret = (Enum)Enum.ToObject(type, value);
            }

            return ret;
        }
    }
}
