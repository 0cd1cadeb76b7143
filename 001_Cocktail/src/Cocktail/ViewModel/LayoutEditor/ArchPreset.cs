using System;
using System.Windows;
using Cocktail.Model;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class ArchPreset : WarpPreset
    {
        
        public ArchPreset():base()
        {

        }

        private Double m_amount;
        /// <summary>
        /// Sets/Gets the amount of the preset
        /// </summary>
        [RangedFloatProperty("Amount", Min = -300, Max = 300, Step = 5)]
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
                return "Arch";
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
            // Amount is a percentage, so 100 becomes 1 and -300 becomes -3.
            double a = this.Amount / 100.0;
            // The term 1 - (2u - 1)^2 is 1 at u = 0.5 and 0 at both edges. With Amount 100 and
            // height 80, the centre column moves down by 40 while the edges stay put. x is never
            // changed.
            return new Point(u * width, (v * height) + a * (height * 0.5) * (1.0 - (2.0 * u - 1.0) * (2.0 * u - 1.0)));
        }
    }
}
