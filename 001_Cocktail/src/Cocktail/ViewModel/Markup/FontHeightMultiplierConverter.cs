/*
 * Scales a font height by an optional double parameter that defaults to 1, returning a GridLength
 * when the target is GridLength and a plain double otherwise; height 12 with 2.0 gives 24.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Cocktail.ViewModel.Markup
{
  public class FontHeightMultiplierConverter : IValueConverter
  {

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var fontHeight = (double)value;

      double padding = 1;

      if (parameter != null)
      {
        padding = (double)parameter;
      }

      return targetType == typeof(GridLength) ? new GridLength(fontHeight * padding) : (object)(fontHeight * padding);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
