/*
 * When constructed, builds a name-sorted catalogue of installed font families. For each family it
 * marks which of the stretches and weights listed in FontType occur among that family's system
 * typefaces.
 */
using System.Windows.Markup;
using System.Windows.Media;


namespace Cocktail.Utility
{
    public class FontTable
    {
        SortedDictionary<string, FontType> fontTypes = new SortedDictionary<string, FontType>();
        

        public FontTable()
        {
            foreach (var typeface in System.Windows.Media.Fonts.SystemTypefaces)
            {
                string FontName = typeface.FontFamily.ToString();
                if (!FontTypes.ContainsKey(FontName))
                {
                    FontTypes[FontName] = new FontType();
                    FontTypes[FontName].Font = typeface.FontFamily;
                }

                // The OrderedDictionary indexer gives null for a name not listed in FontType, and
                // the type pattern then skips it.
                if(FontTypes[FontName].FontStretchItems[typeface.Stretch.ToString()] is FontStretchItem item){
                                    item.Available = true;
                                }

                if(FontTypes[FontName].FontWeightItems[typeface.Weight.ToString()] is FontWeightItem weightItem){
                                    weightItem.Available = true;
                                }
            }
        }

        public SortedDictionary<string, FontType> FontTypes { get => fontTypes; set => fontTypes = value; }
    }
}
