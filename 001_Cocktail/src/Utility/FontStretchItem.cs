/*
 * Holds one named font stretch and whether FontTable found a system typeface of that stretch for
 * its family; Available starts false.
 */
namespace Cocktail.Utility
{
    public class FontStretchItem
    {
        string name;
        System.Windows.FontStretch fontStretch;
        bool available;

        public FontStretchItem()
        {

        }

        public string Name { get => name; set => name = value; }
        public System.Windows.FontStretch Stretch { get => fontStretch; set => fontStretch = value; }
        public bool Available { get => available; set => available = value; }
    }
}
