using System;
using System.Windows;
using System.Windows.Data;

namespace App.Views;

public sealed class AwesomeMathConverter : IMultiValueConverter
{

    #region IMultiValueConverter Members

    public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value[0] != DependencyProperty.UnsetValue && value[1] != DependencyProperty.UnsetValue)
        {
            double l1;
            double l2;

            
            l1 = (double)value[0];
            l2 = (double)value[1];
            
            return new Rect(0, 0, l1, l2);
        }
        return new Rect(0, 0, 0, 0);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion
}
