/*
 * Picks the editing template a Property supplies for itself, refreshing its value first when its
 * metadata has a converter; other items get null.
 */
using System.Windows;
using System.Windows.Controls;
using Velmetix.Core;

namespace App.Views;

internal sealed class PropertyTemplateSelector : DataTemplateSelector
{
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (container is FrameworkElement)
        {
            if (item is Property property)
            {
                if (property.Metadata.Converter != null)
                {
                    property.UpdateValue();
                }

                return property.DataTemplate;
            }
        }

        return null;
    }
}
