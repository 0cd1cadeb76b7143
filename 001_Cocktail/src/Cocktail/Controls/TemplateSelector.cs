/*
 * Walks up the visual tree from child, with child itself included, and returns the first element
 * of type TParentItem. Returns null if it reaches the root without a match.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views
{
    public sealed class TemplateSelector : DataTemplateSelector
    {
        public static TParentItem FindVisualParent<TParentItem>(DependencyObject child)
            where TParentItem : DependencyObject
        {
            for (var current = child; current != null; current = VisualTreeHelper.GetParent(current))
            {
                if (current is TParentItem parent)
                {
                    return parent;
                }
            }
            return default!;
        }
    }
}
