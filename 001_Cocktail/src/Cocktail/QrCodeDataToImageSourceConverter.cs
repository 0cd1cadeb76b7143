using QRCoder;
using Velmetix.Core;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Cocktail;

/// <summary>
/// Converts QR code data and visuals colors to a image map source.
/// </summary>
public class QrCodeDataToImageSourceConverter : IMultiValueConverter
{
   public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
   {
      if (BindingValue.AnyMissing(values, 6)
         || !BindingValue.TryDouble(values[1], out var width)
         || !BindingValue.TryDouble(values[2], out var height))
         return DependencyProperty.UnsetValue;

      if (values[0] is string data
         && values[3] is Brush darkBrush
         && values[4] is Brush lightBrush)
      {
         bool addQuiteZone = BindingValue.BoolOr(values[5], false);

         // Generate the QR data matrix first so an oversized payload is reported clearly.
         var generator = new QRCodeGenerator();
         QRCodeData code;
         try
         {
            code = generator.CreateQrCode(data, QRCodeGenerator.ECCLevel.Q);
         }
         catch (Exception ex)
         {
            Log.Current?.Error("QR code could not be generated from the element's Text (" +
               data.Length + " characters): " + ex.GetType().Name + " - " + ex.Message);
            return DependencyProperty.UnsetValue;
         }

         var qRCode = new XamlQRCode(code);
         return qRCode.GetGraphic(new Size(width, height), darkBrush, lightBrush, addQuiteZone);
      }

      return DependencyProperty.UnsetValue;
   }

   public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
   {
      throw new NotSupportedException("ConvertBack is not supported.");
   }
}
