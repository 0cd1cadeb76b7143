using System;
using System.Windows;
using System.Windows.Data;

namespace Cocktail.ViewModel.Markup
{
  public class FontHeightMultiplierConverter : IValueConverter
  {

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var value2 = (double)value;

      double padding = 1;

      if (parameter != null)
      {
        padding = (double)parameter;
      }

      return targetType == typeof(GridLength) ? new GridLength(value2 * padding) : (object)(value2 * padding);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
