/*
 * Chooses a tab title: values[0] if it is a string, otherwise values[1] if it is a string,
 * otherwise "<New Layout>".
 */
using System.Globalization;
using System.Windows.Data;

namespace Cocktail;

public class TabNameConverter : IMultiValueConverter
{
   object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
   {
      if (values[0] is string)
         return values[0] as string;
      else if (values[1] is string)
         return values[1] as string;
      return "<New Layout>";
   }

   object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
   {
      throw new NotImplementedException();
   }
}
