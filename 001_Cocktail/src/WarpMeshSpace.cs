/*
 * Converts between normalized mesh space, where 0 to 1 spans the rectangle, and local coordinates
 * inside that rectangle. Positions are offset by Left and Top as well as scaled, while vectors
 * such as Bezier handles are only scaled.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using Cocktail.Model;
using Cocktail.Model.Layers;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor
{
    /// <summary>
    /// Bounding rectangle the warp mesh is laid over during preview/transit.
    /// </summary>
    public readonly struct WarpMeshSpace
    {
        public WarpMeshSpace(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public double Left { get; }
        public double Top { get; }
        public double Width { get; }
        public double Height { get; }
        /// <summary>
        /// Every ToNormalized overload divides by Width and Height, so callers should check this
        /// first. A near-zero or NaN size would otherwise give infinities or NaN.
        /// </summary>
        public bool IsValid => Math.Abs(Width) > 1e-9 && Math.Abs(Height) > 1e-9
                               && !double.IsNaN(Width) && !double.IsNaN(Height);

        public Point ToLocal(Point normalized) => new Point(Left + normalized.X * Width, Top + normalized.Y * Height);
        public Point ToNormalized(Point local) => new Point((local.X - Left) / Width, (local.Y - Top) / Height);
        public Vector ToLocal(Vector normalized) => new Vector(normalized.X * Width, normalized.Y * Height);
        public Vector ToNormalized(Vector local) => new Vector(local.X / Width, local.Y / Height);

        /// <summary>
        /// Exact X and Y are treated as positions. Any other name ending in X, such as OutX, is a
        /// handle scaled by Width, and every remaining name, such as DownY, is scaled by Height.
        /// With Left 10 and Width 200, X 0.5 maps to 110 and OutX 0.1 maps to 20.
        /// </summary>
        public double ToLocal(string property, double normalized) => property switch
        {
            nameof(PointViewModel.X) => Left + normalized * Width,
            nameof(PointViewModel.Y) => Top + normalized * Height,
            _ => property.EndsWith(nameof(PointViewModel.X)) ? normalized * Width : normalized * Height
        };

        /// <summary>
        /// Inverse of the string overload above, using the same name rule: X 110 under Left 10 and
        /// Width 200 gives 0.5.
        /// </summary>
        public double ToNormalized(string property, double local) => property switch
        {
            nameof(PointViewModel.X) => (local - Left) / Width,
            nameof(PointViewModel.Y) => (local - Top) / Height,
            _ => property.EndsWith(nameof(PointViewModel.X)) ? local / Width : local / Height
        };
    }
}
