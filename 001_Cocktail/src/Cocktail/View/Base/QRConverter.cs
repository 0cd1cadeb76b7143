/*
 * Renders a string as a QR code for a multi-binding. It takes the text, width and height,
 * foreground and background brushes, and a flag, in that order, and builds the code at error
 * correction level Q.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using QRCoder;
using System.Windows.Media;

namespace App.Views
{
    public class QrCodeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Width and height are unboxed before any null check, so they must be bound as
            // doubles.
            double width = (double)values[1];

            double height = (double)values[2];

            string data = values[0] as string;

            if (data != null)
            {
                Brush foreground = values[3] as Brush;

                if (foreground != null)
                {
                    Brush background = values[4] as Brush;

                    if (background != null)
                    {
                        bool isqr = (bool)values[5];

                        QRCodeGenerator qrGenerator = new QRCodeGenerator();
                        QRCodeData qrCodeData = qrGenerator.CreateQrCode(data, QRCodeGenerator.ECCLevel.Q);
                        XamlQRCode qrCode = new XamlQRCode(qrCodeData);
                        return qrCode.GetGraphic(new Size(width, height), foreground, background, isqr);
                    }
                }
            }
       
            // Null text or non-Brush colours give UnsetValue rather than an empty image.
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: a picture cannot be turned back into its inputs.
            throw new NotSupportedException();
        }
    }
}
