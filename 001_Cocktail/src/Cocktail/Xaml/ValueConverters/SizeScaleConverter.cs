/*
 * One-way converter from a numeric scale factor to a pixel length; ConvertBack always throws.
 */
#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Views;

/// <summary>
/// Scales a size factor to a size in pixels, including a fixed margin
/// </summary>
public sealed class SizeScaleConverter : IValueConverter
{
    public Object? Convert(
        [NotNull, AllowNull] Object? value,
        Type targetType,
        Object? parameter,
        CultureInfo culture
    ) {
        if (value == null)
        {
            return DependencyProperty.UnsetValue;
        }
        // Gives 128 pixels per unit plus 12, so 1.5 gives 204. The unbox needs a boxed Double, so
        // an Int32 value throws InvalidCastException.
        return 128.0 * (Double)value + 12.0;
    }

    public Object? ConvertBack(
        [NotNull, AllowNull] Object? value,
        Type targetType,
        Object? parameter,
        CultureInfo culture) {
        throw new NotSupportedException();
    }
}
