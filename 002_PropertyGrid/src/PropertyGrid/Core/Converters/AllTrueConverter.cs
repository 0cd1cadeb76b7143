/*
 * A one-way multi-binding converter that returns true only when every value is a boxed true. Null,
 * non-bool or false values give false. An empty values array gives true. ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Velmetix.Core
{
    public class AllTrueConverter : IMultiValueConverter
    {
        public AllTrueConverter()
        {
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            foreach(object o in values)
            {
                if(!(o as bool?).GetValueOrDefault())
                {
                    return false;
                }
            }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
