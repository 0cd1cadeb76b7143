/*
 * Combines two bound numbers, a width and a height, into a Rect at the origin, for one-way
 * multi-binding.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace App.Views;

public sealed class AwesomeMathConverter : IMultiValueConverter
{

    #region IMultiValueConverter Members

    public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Until both bindings have produced a value, an empty 0×0 Rect is returned; otherwise each
        // value must be a boxed double, or the casts below throw.
        if (value[0] != DependencyProperty.UnsetValue && value[1] != DependencyProperty.UnsetValue)
        {
            double width;
            double height;

            
            width = (double)value[0];
            height = (double)value[1];
            
            return new Rect(0, 0, width, height);
        }
        return new Rect(0, 0, 0, 0);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion
}
