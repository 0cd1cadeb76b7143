/*
 * Multi-binding converter that builds a star outline as a PointCollection, alternating outer tips
 * and inner notches on ellipses fitted to the given width and height.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace App.Views
{
    public sealed class StarPointsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Inputs come in this order and must be exactly these boxed types, or the casts throw:
            // point count, width, height, inner width fraction, inner height fraction, stroke
            // thickness.
            int pointCount = (int)values[0];
            double width = (double)values[1];
            double height = (double)values[2];
            double innerWidthPercent = (double)values[3];
            double innerHeightPercent = (double)values[4];
            double strokeThickness = (double)values[5];

            double centerX = width / 2d;
            double centerY = height / 2d;
            double step = 360d / pointCount;
            // The outer radii shrink by the stroke thickness times tan(half step); for 5 points
            // and thickness 2 that is about 1.45.
            double inset = strokeThickness * Math.Tan(ToRadians(step * 0.5));
            double outerRadiusX = centerX - inset;
            double outerRadiusY = centerY - inset;
            double innerRadiusX = outerRadiusX * innerWidthPercent;
            double innerRadiusY = outerRadiusY * innerHeightPercent;

            PointCollection points = new PointCollection(pointCount);
            // Starting at 270° puts the first tip straight above the center, because screen y
            // grows downward. Example: 5 points in a 100×100 box with no stroke give a step of 72
            // and a first tip at (50, 0). With inner fraction 0.5, the first notch at 306° lands
            // at (64, 30), since the int casts truncate offsets toward zero. A point count of zero
            // or less adds no points.
            double angle = 270d;
            for (double i = 0d; i < pointCount; i++)
            {
                double x = (int)(outerRadiusX * Math.Cos(ToRadians(angle)));
                double y = (int)(outerRadiusY * Math.Sin(ToRadians(angle)));
                points.Add(new Point(x + centerX, y + centerY));

                double innerAngle = (angle + step / 2d) % 360d;
                x = (int)(innerRadiusX * Math.Cos(ToRadians(innerAngle)));
                y = (int)(innerRadiusY * Math.Sin(ToRadians(innerAngle)));
                points.Add(new Point(x + centerX, y + centerY));

                angle = (angle + step) % 360d;
            }
            return points;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static double ToRadians(double degrees)
        {
            return Math.PI / 180d * degrees;
        }
    }
}
