/*
 * Turns a double into a uniform Thickness on all four sides, using 0 for anything else.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace App.Views;

public sealed class ThicknessConverter : ValueConverterBase
{

    protected override object Convert(object value, Type targetType)
    {
        return new Thickness((value as double?) ?? 0);
    }
}
