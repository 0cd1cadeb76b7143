using System.Windows.Media;

namespace Velmetix.Core
{
    /// <summary>
    /// Text (#AARRGGBB or a colour name) to and from <see cref="Color"/>.
    /// </summary>
    public class MediaColorConverter : IPropertyTextConverter
    {
        public bool FromText(string text, out object value)
        {
            value = null;
            try
            {
                value = (Color)ColorConverter.ConvertFromString(text);
                return true;
            }
            catch { }
            return false;
        }

        public string ToText(object value)
        {
            return value is Color c ? c.ToString() : value?.ToString();
        }
    }
}
