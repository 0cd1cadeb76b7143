using Velmetix.Core;

namespace Cocktail.Model
{
    public class UnitConverter : IPropertyTextConverter
    {
        private static double NPixelsPerUnit()
        {
            var Value = Globals.Instance?.MainWindowVM?.Project?.PixelsPerUnit;
            return Value == 0 ? 1 : Value ?? 1;
        }

        public bool FromText(string text, out object value)
        {
            if (double.TryParse(text, out var Value))
            {
                value = Value * NPixelsPerUnit();
                return true;
            }
            value = null;
            return false;
        }

        public string ToText(object value) => ((double)value / NPixelsPerUnit()).ToString();
    }
}
