/*
 * Multi-binding converter that places a Bezier handle on screen. It adds the handle's offset to
 * its parent point, maps the sum through a transform, and returns the X or Y result picked by the
 * converter parameter; missing or mistyped inputs or an unmatched axis give 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Cocktail.View.Converters
{
    public partial class BezierHandleMatrixTransformConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 5) // 親の座標 + ハンドルの座標 + 行列
            {
                var matrix = Matrix.Identity;

                // values[4] may be any Transform or a bare Matrix; anything else, null included,
                // keeps the identity, so the summed point comes back unchanged.
                if (values[4] is Transform transform)
                {
                    if (transform is MatrixTransform matrixTransform)
                    {
                        matrix = matrixTransform.Matrix;
                    }
                    else
                    {
                        matrix = transform.Value;
                    }
                }
                else if (values[4] is Matrix matrixValue)
                {
                    matrix = matrixValue;
                }

                if (values[0] is double parentX
                    && values[1] is double parentY
                    && values[2] is double handleX
                    && values[3] is double handleY
                    && parameter is string axis)
                {
                    // ワールド座標系での絶対座標を計算
                    Point absoluteOffset = new (parentX + handleX, parentY + handleY);
                    // The offset is added before the matrix is applied: parent (10, 5), handle (2,
                    // -1) and a matrix scaling by 2 give (24, 8).
                    Point finalPoint = matrix.Transform(absoluteOffset);

                    if (axis == CoordinateX) 
                        return finalPoint.X;
                    
                    if (axis == CoordinateY)
                        return finalPoint.Y;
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
