/*
 * Provides FindAncestor, a generic visual-tree search for the nearest element of a given type. It
 * overrides no SelectTemplate, so as a selector it keeps the base behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using Cocktail;
using Cocktail.Model;
using System.Windows.Media;

namespace App.Views
{
    public class AncestorTemplateSelector :DataTemplateSelector 
    {
        public AncestorTemplateSelector()
            : base()
        {
            
        }
        /// <summary>
        /// Starts the search with child itself, so a child already of type TParentItem is returned;
        /// the search returns null when the root is passed without a match.
        /// </summary>
        public static TParentItem FindAncestor<TParentItem>(DependencyObject child) where TParentItem : DependencyObject
        {
            DependencyObject parent = child;
            while (parent != null)
            {
                TParentItem correctlyTyped = parent as TParentItem;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }
    }
}
