/*
 * Builds the vertices of a regular polygon inscribed in an ellipse that fills the given width and
 * height, starting at the top centre and stepping clockwise on screen. It expects values[0] as the
 * int side count, then width and height as doubles. Only one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace App.Views
{
    public sealed class RadialPointsConverter : IMultiValueConverter
    {
        public RadialPointsConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int sides = (int)values[0];
            double ActualWidth = (double)values[1];
            double ActualHeight = (double)values[2];

            double offsetX = ActualWidth / 2;
            double offsetY = ActualHeight / 2;

            PointCollection points = new PointCollection(sides);
            var angleIncrement = 360d / sides;
            var turns = 270d;
            for (var i = 0d; i < sides; i++)
            {
                // Offsets are truncated to int. Example: 4 sides on 100x60 give offsets 50 and 30,
                // and the points (50,0), (100,30), (50,60) and (0,30).
                var x = (int)(offsetX * Math.Cos((Math.PI / 180) * turns));
                var y = (int)(offsetY * Math.Sin((Math.PI / 180) * turns));

                var newPoint = new Point(x + offsetX, y + offsetY);

                points.Add(newPoint);
                turns = (turns + angleIncrement) % 360;
            }

            return points;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException(ResourceStrings.Lookup(66521615));
        }
    }
}
