/*
 * Single-value converter that hands its input back as it is in every case, and holds a settable
 * TransformMatrix that starts as the identity.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Cocktail.View.Converters
{
    public class MatrixTransformConverter : IValueConverter
    {
        private Matrix _transformMatrix = Matrix.Identity;
        public Matrix TransformMatrix
        {
            get => _transformMatrix;
            set => _transformMatrix = value;            
        }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double d &&
                parameter is string axis)
            {
                return d;
            }
            return value;
        }


        /// <summary>
        /// Converting back is not supported, so a TwoWay binding through this converter throws
        /// NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
