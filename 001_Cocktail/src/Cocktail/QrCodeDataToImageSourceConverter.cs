/*
 * Turns a text payload, a target size, two brushes and a quiet-zone flag into a frozen bitmap of a
 * QR code. QRCoder builds the module matrix first, at error-correction level Q, and then renders
 * it as PNG bytes. The module size is chosen from the smaller side. Generation failures are logged
 * and give UnsetValue.
 */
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
      // Six values are required: data, width, height, dark brush, light brush and the quiet-zone
      // flag.
      if (BindingValue.AnyMissing(values, 6)
         || !BindingValue.TryDouble(values[1], out var width)
         || !BindingValue.TryDouble(values[2], out var height))
         return DependencyProperty.UnsetValue;

      if (values[0] is string data
         && values[3] is Brush darkBrush
         && values[4] is Brush lightBrush)
      {
         // If the flag cannot be read, it defaults to false.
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

         // QRCoder's XamlQRCode is not in its .NET build: draw the modules as a PNG of about the requested size.
         var qRCode = new PngByteQRCode(code);
         // Module size is the smaller side divided by the matrix size and truncated, with a
         // minimum of 1. For example, 200 by 150 with 33 modules gives 150 / 33 = 4 pixels.
         int pixelsPerModule = Math.Max(1, (int)(Math.Min(width, height) / code.ModuleMatrix.Count));
         byte[] png = qRCode.GetGraphic(pixelsPerModule, ToRgba(darkBrush, Colors.Black), ToRgba(lightBrush, Colors.White), addQuiteZone);
         var image = new System.Windows.Media.Imaging.BitmapImage();
         image.BeginInit();
         // OnLoad decodes the stream during EndInit, so the MemoryStream is not needed afterwards.
         image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
         image.StreamSource = new System.IO.MemoryStream(png);
         image.EndInit();
         image.Freeze();
         return image;
      }

      return DependencyProperty.UnsetValue;
   }

   private static byte[] ToRgba(Brush brush, Color fallback)
   {
      // Only solid brushes keep their colour; gradients and other brushes fall back to black or
      // white. Bytes are ordered R, G, B, A.
      Color color = brush is SolidColorBrush solid ? solid.Color : fallback;
      return new[] { color.R, color.G, color.B, color.A };
   }

   public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
   {
      throw new NotSupportedException("ConvertBack is not supported.");
   }
}
