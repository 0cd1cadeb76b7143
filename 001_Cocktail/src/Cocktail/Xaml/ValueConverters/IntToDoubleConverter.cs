/*
 * Converts boxed Int32 values to Double for a binding target and converts them back.
 */
#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace App.Views;

/// <summary>
/// Converts an integer into a double and back
/// </summary>
public sealed class IntToDoubleConverter : IValueConverter
{
    public Object? Convert(
        [NotNull, AllowNull] Object? value,
        Type targetType,
        Object? parameter,
        CultureInfo culture
    ) {
        // Unboxing needs a boxed Int32 exactly: another type throws InvalidCastException, and null
        // throws NullReferenceException.
        return (Double)(Int32)value;
    }

    public Object? ConvertBack(
        [NotNull, AllowNull] Object? value,
        Type targetType,
        Object? parameter,
        CultureInfo culture) {
        // The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
        return (Int32)(Double)value;
    }
}
