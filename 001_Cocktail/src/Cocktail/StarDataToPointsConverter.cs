/*
 * Builds the vertex list of a star inside a width by height box. The vertices alternate between an
 * outer ellipse and an inner ellipse scaled by separate width and height ratios. A size term
 * shrinks the outer radii by ratioSize times the tangent of half the angular step.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Cocktail;

/// <summary>
/// Converts poly star data to points.
/// </summary>
public class StarDataToPointsConverter : IMultiValueConverter
{
   public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
   {
      // The star alternates outer and inner radii about the same centre.
      if (BindingValue.AnyMissing(values, 6)
         || !BindingValue.TryInt(values[0], out var pointCount)
         || !BindingValue.TryDouble(values[1], out var width)
         || !BindingValue.TryDouble(values[2], out var height)
         || !BindingValue.TryDouble(values[3], out var ratioWidth)
         || !BindingValue.TryDouble(values[4], out var ratioHeight)
         || !BindingValue.TryDouble(values[5], out var ratioSize))
         return DependencyProperty.UnsetValue;

      double halfWidth = width / 2;
      double halfHeight = height / 2;
      double angle = 270; // Start at the top vertex.
      double step = 360d / pointCount;

      // For example, 4 points give a step of 90 degrees, so the radii shrink by ratioSize *
      // tan(45°) = ratioSize.
      double effectRadius = ratioSize * Math.Tan((Math.PI / 180) * (step * 0.5));
      double outerRadiusWidth = halfWidth - effectRadius;
      double outerRadiusHeight = halfHeight - effectRadius;
      double innerRadiusWidth = outerRadiusWidth * ratioWidth;
      double innerRadiusHeight = outerRadiusHeight * ratioHeight;

      // Each iteration adds two points, so the collection ends with 2 * pointCount vertices.
      var result = new PointCollection(pointCount);
      for (double i = 0; i < pointCount; i++)
      {
         // Outer vertex.
         int x = (int)(outerRadiusWidth * Math.Cos((Math.PI / 180) * angle));
         int y = (int)(outerRadiusHeight * Math.Sin((Math.PI / 180) * angle));
         result.Add(new Point(x + halfWidth, y + halfHeight));

         // Inner vertex sits half a step further round.
         double innerAngle = (angle + step * 0.5) % 360;
         // With 4 points, a 100 by 100 box, a size of 0 and ratios of 0.5, the first inner vertex
         // at 315 degrees is (67, 33).
         int innerX = (int)(innerRadiusWidth * Math.Cos((Math.PI / 180) * innerAngle));
         int innerY = (int)(innerRadiusHeight * Math.Sin((Math.PI / 180) * innerAngle));
         result.Add(new Point(innerX + halfWidth, innerY + halfHeight));

         angle = (angle + step) % 360;
      }
      return result;
   }

   public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
   {
      throw new NotSupportedException("ConvertBack is not supported.");
   }
}
