/*
 * Turns a data-linked ThicknessModel into a Thickness through its cast; any other value gives
 * UnsetValue.
 */
using Cocktail.Model.Properties;
using System.Windows;

namespace Cocktail
{
   public class ThicknessModelDataLinkConverter : DataLinkToValueConveter
   {
      protected override object? ConvertToType(object? value, Type targetType)
      {
         if (value is ThicknessModel thickness)
            return (Thickness)thickness;
         return DependencyProperty.UnsetValue;
      }
   }
}
