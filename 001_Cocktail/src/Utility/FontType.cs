/*
 * Describes one font family together with fixed tables of nine stretches and ten weights. Each
 * entry carries an Available flag that FontTable sets when the family has a matching typeface. The
 * tables are OrderedDictionary instances keyed by name, so lookups are by string and enumeration
 * follows the listed order, narrowest to widest and lightest to heaviest.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;

using System.Security.Cryptography;
using Path = System.IO.Path;
using File = System.IO.File;

namespace Cocktail.Utility
{
    public class FontType
    {
        FontFamily fontFamily;
        /// <summary>
        /// Field initializers run for every new FontType, so each family gets its own item objects,
        /// and flags set for one family never show up in another. Keys must equal the ToString of
        /// the matching stretch or weight for FontTable's lookup to find them; a typeface whose
        /// name is not listed is never marked.
        /// </summary>
        OrderedDictionary fontStretchItems = new OrderedDictionary()
                {
                    { "UltraCondensed", new FontStretchItem() { Name = "UltraCondensed", Stretch = System.Windows.FontStretches.UltraCondensed } },
                    { "ExtraCondensed", new FontStretchItem() { Name = "ExtraCondensed", Stretch = System.Windows.FontStretches.ExtraCondensed } },
                    { "Condensed", new FontStretchItem() { Name = "Condensed", Stretch = System.Windows.FontStretches.Condensed } },
                    { "SemiCondensed", new FontStretchItem() { Name = "SemiCondensed", Stretch = System.Windows.FontStretches.SemiCondensed } },
                    { "Normal", new FontStretchItem() { Name = "Normal", Stretch = System.Windows.FontStretches.Normal } },
                    { "SemiExpanded", new FontStretchItem() { Name = "SemiExpanded", Stretch = System.Windows.FontStretches.SemiExpanded } },
                    { "Expanded", new FontStretchItem() { Name = "Expanded", Stretch = System.Windows.FontStretches.Expanded } },
                    { "ExtraExpanded", new FontStretchItem() { Name = "ExtraExpanded", Stretch = System.Windows.FontStretches.ExtraExpanded } },
                    { "UltraExpanded", new FontStretchItem() { Name = "UltraExpanded", Stretch = System.Windows.FontStretches.UltraExpanded } },
                };

        OrderedDictionary fontWeightItems = new OrderedDictionary()
                {
                    { "Thin", new FontWeightItem() { Name = "Thin", Weight = System.Windows.FontWeights.Thin } },
                    { "ExtraLight", new FontWeightItem() { Name = "ExtraLight", Weight = System.Windows.FontWeights.ExtraLight } },
                    { "Light", new FontWeightItem() { Name = "Light", Weight = System.Windows.FontWeights.Light } },
                    { "Normal", new FontWeightItem() { Name = "Normal", Weight = System.Windows.FontWeights.Normal } },
                    { "Medium", new FontWeightItem() { Name = "Medium", Weight = System.Windows.FontWeights.Medium } },
                    { "SemiBold", new FontWeightItem() { Name = "SemiBold", Weight = System.Windows.FontWeights.SemiBold } },
                    { "Bold", new FontWeightItem() { Name = "Bold", Weight = System.Windows.FontWeights.Bold } },
                    { "ExtraBold", new FontWeightItem() { Name = "ExtraBold", Weight = System.Windows.FontWeights.ExtraBold } },
                    { "Black", new FontWeightItem() { Name = "Black", Weight = System.Windows.FontWeights.Black } },
                    { "ExtraBlack", new FontWeightItem() { Name = "ExtraBlack", Weight = System.Windows.FontWeights.ExtraBlack } }
                };

        public FontType()
        {

        }

        /// <summary>
        /// FontTable sets this from the first typeface it meets for the family.
        /// </summary>
        public FontFamily Font { get => fontFamily; set => fontFamily = value; }
        /// <summary>
        /// Replacing a table through these setters drops the predefined entries. FontTable then
        /// still expects FontStretchItem and FontWeightItem values under the string keys.
        /// </summary>
        public OrderedDictionary FontStretchItems { get => fontStretchItems; set => fontStretchItems = value; }
        public OrderedDictionary FontWeightItems { get => fontWeightItems; set => fontWeightItems = value; }
    }
}
