/*
 * Picks the DataTemplate a Property object carries for itself, refreshing the value of a property
 * that has a converter first; anything else gets no template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Velmetix.Core;

namespace App.Views
{
    public class PropertyTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)

        {
            if (container is FrameworkElement)
            {
                if (item is Property)
                {
                    var p = item as Property;

                    if (p.Metadata.Converter!=null)
                    {
                        // The refresh runs before the template is handed out, so a converted value
                        // is current when the template binds to it.
                        p.UpdateValue();
                    }

                    return p.DataTemplate;
                }
                
            }

            return null;
        }


    }
}
