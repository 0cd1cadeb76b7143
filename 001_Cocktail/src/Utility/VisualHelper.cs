using System.Windows;
using System.Windows.Media;

namespace Cocktail.Utility
{
    public static class VisualHelper
    {
        /// <summary>
        /// The first element of type T in the visual tree below the given element (depth first), or null
        /// </summary>
        public static T FirstVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FirstVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
