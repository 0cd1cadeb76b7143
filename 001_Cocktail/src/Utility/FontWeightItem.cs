/*
 * Holds one named font weight and whether FontTable found a system typeface of that weight for its
 * family; Available starts false.
 */
namespace Cocktail.Utility
{
    public class FontWeightItem
    {
        string name;
        System.Windows.FontWeight fontWeight;
        bool available;

        public FontWeightItem()
        {

        }

        public string Name { get => name; set => name = value; }
        public System.Windows.FontWeight Weight { get => fontWeight; set => fontWeight = value; }
        public bool Available { get => available; set => available = value; }
    }
}
