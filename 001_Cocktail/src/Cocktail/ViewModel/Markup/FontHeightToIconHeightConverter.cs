/*
 * Passes the font height through unchanged as the icon height; only one-way binding is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Cocktail.ViewModel.Markup
{
  public class FontHeightToIconHeightConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (double)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
