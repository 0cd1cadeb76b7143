/*
 * Binds a LinkType to a bool: the result is true when the value equals the LinkType given as
 * ConverterParameter. Converting back, true yields that parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace App.Views
{
    [ValueConversion(typeof(Cocktail.Model.LinkType), typeof(bool))]
    public sealed class LinkTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Cocktail.Model.LinkType design)
            {
                if (parameter is Cocktail.Model.LinkType comparison)
                {
                    return (design == comparison);
                }
            }
            // If the value or the parameter is not a LinkType, UnsetValue is returned so the
            // binding uses its fallback.
            return DependencyProperty.UnsetValue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is true)
            {
                return parameter;
            }
            // False returns UnsetValue, so the binding writes nothing and the source keeps its
            // current LinkType.
            return DependencyProperty.UnsetValue;
        }
    }
}
