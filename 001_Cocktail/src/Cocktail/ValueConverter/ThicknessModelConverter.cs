/*
 * Converts a ThicknessModel to a WPF Thickness through the model's explicit conversion, and
 * returns UnsetValue for any other input.
 */
using Cocktail.Model.Properties;
using System;
using System.Windows;

namespace App.Views
{
    public sealed class ThicknessModelConverter : ValueConverterBase
    {
        protected override object ConvertValue(object value, Type targetType)
        {
            if (value is ThicknessModel tm)
            {
                return (Thickness)tm;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
