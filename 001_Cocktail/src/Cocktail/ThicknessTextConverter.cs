/*
 * Joins four side strings into comma-separated text, such as "1,2,3,4", and splits edited text
 * back into the four sides.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cocktail
{

   public class ThicknessTextConverter : IMultiValueConverter
   {
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         if (values.Length >= 4)
         {
            // All four values must be strings; a number or null in any position gives UnsetValue.
            if (values[0] is string left
               && values[1] is string top
               && values[2] is string right
               && values[3] is string bottom)
            {
               return left + "," + top + "," + right + "," + bottom;
            }
         }
         return DependencyProperty.UnsetValue;
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         object[] result = new object[4];
         for (int i = 0; i < 4; i++)
         {
            result[i] = DependencyProperty.UnsetValue;
         }

         if (value is string pattern)
         {
            // Commas and spaces both separate sides, and empty pieces are dropped, so "5, 10"
            // gives "5" and "10". The remaining two sides stay UnsetValue, and any pieces beyond
            // four are ignored.
            string[] sides = pattern.Split([',', ' '], StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < sides.Length && i < 4; i++)
            {
               result[i] = sides[i];
            }
         }
         return result;
      }
   }
}
