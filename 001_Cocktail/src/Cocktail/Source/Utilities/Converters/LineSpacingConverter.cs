using System;
using System.Windows.Data;

namespace App.Views
{
    /// <summary>
    /// Converts the height multiplier and line height of a text block into something valid for a
    /// text block's LineHeight property.
    /// </summary>
    /// <remarks>
    /// With a LineStackingStrategy of BlockLineHeight the multiplier is added to the line height
    /// (a NaN multiplier counts as 0); otherwise the multiplier itself is returned (a NaN
    /// multiplier counts as 1).
    /// </remarks>
    public sealed class LineSpacingConverter : IMultiValueConverter
    {
        public LineSpacingConverter()
        { }

        public Object Convert(Object[] value, Type targetType, Object parameter,
            System.Globalization.CultureInfo culture)
        {
            System.Windows.LineStackingStrategy stackingStrategy =
                System.Windows.LineStackingStrategy.MaxHeight;
            // value[0] and value[1] must be boxed doubles, or the casts throw. The third value is
            // optional; without it the strategy stays MaxHeight.
            double multiplier = (double)value[0];
            double lineHeight = (double)value[1];
            if (value.Length > 2)
                stackingStrategy = (System.Windows.LineStackingStrategy)value[2];

            // BlockLineHeight
            if (stackingStrategy == System.Windows.LineStackingStrategy.BlockLineHeight)
            {
                if (Double.IsNaN(multiplier))
                    multiplier = 0;
                // For example, a multiplier of 4 and a line height of 20 give 24.
                return multiplier + lineHeight;
            }
            // MaxHeight
            else
            {
                // NaN falls back to 1 here rather than 0, so MaxHeight always returns a number.
                if (Double.IsNaN(multiplier))
                    multiplier = 1;
                return multiplier;
            }
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException(
                "This multi-converter currently doesn't support ConvertBack");
        }
    }
}
