using System;
using System.Windows;
using Cocktail.Model;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class BulgePreset : WarpPreset
    {
        private Double m_amount;
        /// <summary>
        /// Sets/Gets the amount of the preset
        /// </summary>
        [RangedFloatProperty("Amount", Min = -100, Max = 100, Step = 5)]
        public double Amount
        {
            get
            {
                return m_amount;
            }
            set
            {
                m_amount = value;
            }
        }
        /// <summary>
        /// Gets the name of the preset
        /// </summary>
        public override string Name
        {
            get
            {
                return "Bulge";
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
            double a = this.Amount / 100.0;

            double cx = width / 2.0;
            double cy = height / 2.0;
            // Distance from the centre to a corner, used to normalise r into the range 0 to 1.
            double maxR = Math.Sqrt(cx * cx + cy * cy);

            double dx = u * width - cx;
            double dy = v * height - cy;
            // Guards against a zero-size shape, where dividing by maxR would give NaN.
            double r = maxR > 1e-9 ? Math.Sqrt(dx * dx + dy * dy) / maxR : 0.0;

            // Full effect at the centre, fading out towards the corners
            double scale = 1.0 + a * (1.0 - r);

            // With Amount 50, a point halfway to a corner (r = 0.5) is pushed out by a factor of
            // 1.25. Corners always keep a scale of 1. Negative amounts pinch, and -100 collapses
            // the centre.
            return new Point(cx + dx * scale, cy + dy * scale);
        }
    }
}
