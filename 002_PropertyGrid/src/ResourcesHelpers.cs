/*
 * Value converters that turn equality tests into bool or Visibility for one-way XAML bindings. The
 * single-value converters give true or Visible when the value equals the parameter, or when there
 * is no parameter and the value is non-null. The multi-value converters pass the values array and
 * parameter to the ValuesEqual extension. Every ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

class EqualsToBoolConverter : IValueConverter
{
    /// <summary>
    /// Examples: "A" with "A" gives true; 5 with a null parameter gives true; a null value gives
    /// false. An int 5 with a string parameter "5" gives false, because Equals compares across
    /// types.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value != null && parameter != null)
        {
            if (value.Equals(parameter))
                return true;
        }
        else if (value != null && parameter == null)
            return true;

        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

class MultiValueEqualityConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return values.ValuesEqual(parameter);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

class MultiValueVisibilityConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Collapsed removes the element from layout; Hidden would still reserve its space.
        return values.ValuesEqual(parameter) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

class EqualsToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Same rules as EqualsToBoolConverter: a null value always gives Collapsed, and an unequal
        // pair also gives Collapsed.
        if (value != null && parameter != null)
        {
            if (value.Equals(parameter))
                return Visibility.Visible;
        }
        else if (value != null && parameter == null)
            return Visibility.Visible;

        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
