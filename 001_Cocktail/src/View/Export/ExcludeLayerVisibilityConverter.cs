using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cocktail.View
{
    /// <summary>
    /// Ensures an excluded layer has the Hidden property and returns correct visibility
    /// value for an include/ exclude ToggleButton.
    /// </summary>
    public class ExcludeLayerVisibilityConverter : IMultiValueConverter
    {
	    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	    {
		    // On object operands == compares references, so the button collapses only when both
		    // bindings give the same instance, or both give null.
		    if (values[0] == values[1])
		    {
			    return Visibility.Collapsed;
		    }
		    return Visibility.Visible;
	    }

	    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
	    {
		    throw new NotSupportedException();
	    }
    }
}
