/*
 * Converts between typed unit text and stored values by scaling with the project's PixelsPerUnit.
 * For example, with a factor of 96, the text "2" is stored as 192, and 192 is shown as "2".
 */
using Velmetix.Core;

namespace Cocktail.Model
{
    public class UnitConverter : IPropertyTextConverter
    {
        public static double unitsPerInch()
        {
            var Value = Globals.Instance?.MainWindowVM?.Project?.PixelsPerUnit;
            // Any null link or a factor of 0 falls back to 1, so ToText never divides by zero.
            return Value == 0 ? 1 : Value ?? 1;
        }

        public bool FromText(string text, out object value)
        {
            if (double.TryParse(text, out var Value))
            {
                value = Value * unitsPerInch();
                return true;
            }
            value = null;
            return false;
        }

        public string ToText(object value) => ((double)value / unitsPerInch()).ToString();
    }
}
