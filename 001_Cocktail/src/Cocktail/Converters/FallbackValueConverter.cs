using System;
using System.Windows.Data;

namespace App.Views;

/// <summary>
/// Returns the second value when the first value is not null, otherwise the third value.
/// </summary>
public sealed class FallbackValueConverter : IMultiValueConverter
{
    public FallbackValueConverter()
    {
    }

    /// <summary>
    /// Selects a value based on whether the first value is null.
    /// </summary>
    /// <param name="values">The tested value, the value used when it is set and the fallback value.</param>
    /// <returns>The selected value.</returns>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Only a null reference selects the fallback. DependencyProperty.UnsetValue from an
        // unresolved binding is not null, so it picks values[1]. values[2] is read only when
        // values[0] is null.
        if (values[0] != null)
        {
            return values[1];
        }
        return values[2];
    }

    /// <summary>
    /// Not supported.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
