/*
 * One-way converter: only Convert is supported, and ConvertBack always throws.
 */
#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Views;

/// <summary>
/// Passes a value through, turning null into an unset value
/// </summary>
public sealed class NullToUnsetConverter : IValueConverter
{
    public Object? Convert(
        [NotNull, AllowNull] Object? value,
        Type targetType,
        Object? parameter,
        CultureInfo culture
    ) {
        // UnsetValue makes the binding act as if it produced no value, so the target falls back to
        // its FallbackValue or default instead of receiving null.
        if (value == null)
        {
            return DependencyProperty.UnsetValue;
        }
        return value;
    }

    public Object? ConvertBack(
        [NotNull, AllowNull] Object? value,
        Type targetType,
        Object? parameter,
        CultureInfo culture) {
        throw new NotSupportedException();
    }
}
