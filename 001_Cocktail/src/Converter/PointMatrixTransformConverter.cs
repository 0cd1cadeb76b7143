/*
 * Multi-binding converter that maps a point given as separate X and Y doubles through a Transform
 * or Matrix. It returns one coordinate of the result, picked by comparing the converter parameter
 * with the class's CoordinateX and CoordinateY values. Bad or missing inputs give 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Cocktail.View.Converters
{
    public partial class PointMatrixTransformConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 3) // X座標、Y座標、変換行列
            {
                var matrix = Matrix.Identity;

                if (values[2] is Transform transform)
                {
                    if (transform is MatrixTransform matrixTransform)
                        matrix = matrixTransform.Matrix;
                    else
                        matrix = transform.Value;
                }
                else if (values[2] is Matrix matrixValue)
                {
                    matrix = matrixValue;
                }

                if (values[0] is double x
                    && values[1] is double y
                    && parameter is string axis)
                {
                    Point point = new (x, y);
                    // Matrix.Transform applies the offset part too: a matrix that only translates
                    // by (5, -3) maps (1, 1) to (6, -2), and CoordinateX then returns 6.
                    Point transformedPoint = matrix.Transform(point);

                    if (axis == CoordinateX)
                        return transformedPoint.X;
                    
                    if (axis == CoordinateY)
                        return transformedPoint.Y;
                }
            }

            return 0d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
