/*
 * Multi-value converter that joins four string bindings into one semicolon-separated string and
 * splits such a string back into up to four parts. The parts are a base colour and its hue,
 * saturation and lightness offsets.
 */
#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Views;

public sealed class BoundValueToColorConverter : IMultiValueConverter
{
    public Object? Convert(
        [NotNull, AllowNull] Object?[] values,
        Type targetType,
        Object? parameter,
        CultureInfo culture
    ) {
        // Returns UnsetValue unless at least four values are given and the first four are all
        // strings; extra values are ignored. For example, "Red", "10", "0" and "-5" give
        // "Red;10;0;-5".
        if (values.Length >= 4) {
            if (values[0] is String baseColor)
            {
                if (values[1] is String offsetHue)
                {
                    if (values[2] is String offsetSaturation)
                    {
                        if (values[3] is String offsetLightness)
                        {
                            return baseColor + ";" + offsetHue + ";" + offsetSaturation + ";" + offsetLightness;
                        }
                    }
                }
            }
        }
        return DependencyProperty.UnsetValue;
    }

    public Object[] ConvertBack(
        [NotNull, AllowNull] Object? value,
        Type[] targetTypes,
        Object? parameter,
        CultureInfo culture
    ) {
        // Each slot defaults to UnsetValue, so a binding with no matching part gets no value. The
        // split accepts semicolons, commas or spaces and drops empty pieces, so "Red, 10;;0"
        // yields Red, 10, 0 and an unset fourth slot.
        Object[] result = new Object[4];
        for (Int32 i = 0; i < 4; ++i)
        {
            result[i] = DependencyProperty.UnsetValue;
        }
        if (value is String combined)
        {
            String[] split = combined.Split(new Char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (Int32 i = 0; i < split.Length && i < 4; ++i)
            {
                result[i] = split[i];
            }
        }
        return result;
    }
}
