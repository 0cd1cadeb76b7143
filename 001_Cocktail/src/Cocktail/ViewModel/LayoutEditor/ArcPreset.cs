using System;
using System.Windows;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class ArcPreset : WarpPreset
    {
        
        public ArcPreset():base()
        {

        }

        private Double m_angle;
        /// <summary>
        /// Sets/Gets the angle of the preset
        /// </summary>
        [Model.RangedFloatProperty("Angle", Min = -180, Max = 180, Step = 1)]
        public double Angle
        {
            get
            {
                return m_angle;
            }
            set
            {
                m_angle = value;
            }
        }

        /// <summary>
        /// Gets the name of the preset
        /// </summary>
        public override string Name
        {
            get
            {
                return "Arc";
            }
        }

        /// <summary>
        /// Warps a point at the given position to a new position based on the preset
        /// </summary>
        /// <param name="u">The x value</param>
        /// <param name="v">The y value</param>
        /// <param name="width">The width of the shape</param>
        /// <param name="height">The height of the shape</param>
        /// <returns>A Point</returns>
        public override Point Position(double u, double v, double width, double height)
        {
            // Degrees to radians, e.g. 90 becomes about 1.5708.
            double a = this.Angle * Math.PI / 180.0;
            // At a near-zero angle, width / a would blow up, so the point is only scaled without
            // bending.
            if (Math.Abs(a) < 1e-4)
                return new Point(u * width, v * height);

            // Chooses the radius so that an arc of angle a has length width. For example, width
            // 200 and 90 degrees give r of about 127.3.
            double r = width / a;

            double xo = height / 2.0 + r;
            
            // b runs from -a/2 at the left edge to +a/2 at the right edge. o is the radius for
            // this row: the top row (v = 0) sits at r + height/2.
            double b = (u - 0.5) * a, o = r - (v - 0.5) * height;
            
            return new Point(width / 2.0 + o * Math.Sin(b), xo - o * Math.Cos(b));
        }
    }
}
