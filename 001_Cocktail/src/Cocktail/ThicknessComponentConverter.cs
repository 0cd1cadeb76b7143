/*
 * Builds a Thickness from four bound doubles in left, top, right, bottom order. Fewer values, or
 * any value that is not a boxed double, give UnsetValue.
 */
using System.Windows;
using System.Windows.Data;

namespace Cocktail
{

   public class ThicknessComponentConverter : IMultiValueConverter
   {
      public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         if (values.Length >= 4)
         {
            if (values[0] is double left
               && values[1] is double top
               && values[2] is double right
               && values[3] is double bottom)
            {
               return new Thickness(left, top, right, bottom);
            }
         }
         return DependencyProperty.UnsetValue;
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }
}
