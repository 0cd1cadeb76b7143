/*
 * Twist warp preset: it rotates each grid point about the area's centre by Angle degrees, and the
 * rotation shrinks linearly with distance from the centre.
 */
using System;
using System.Windows;
using Cocktail.Model;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class TwistPreset : WarpPreset
    {
        public TwistPreset() { }

        [RangedFloatProperty("Angle", Min = -360.0, Max = 360.0, Step = 5.0)]
        public double Angle { get => angle; set => angle = value; }

        public override string Name => Cocktail.Core.Resources.az;

        public override Point Position(double u, double v, double width, double height)
        {
            double cx = width / 2.0;
            double cy = height / 2.0;
            double radius = Math.Sqrt((cx * cx) + (cy * cy));

            double dx = (u * width) - cx;
            double dy = (v * height) - cy;
            // Distance is divided by the half-diagonal, giving 0 at the centre and 1 at the
            // corners. Example: for 200×100 the radius is about 111.8, and corner (0,0) has
            // distance 1, so it is not rotated. A near-zero size yields 0 instead of dividing by
            // zero.
            double distance = radius > 1e-9 ? Math.Sqrt((dx * dx) + (dy * dy)) / radius : 0.0;
            double radians = ((Angle * Math.PI) / 180.0) * (1.0 - distance);
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);

            return new Point(cx + (dx * cos) - (dy * sin), cy + (dx * sin) + (dy * cos));
        }

        private double angle;
    }
}
