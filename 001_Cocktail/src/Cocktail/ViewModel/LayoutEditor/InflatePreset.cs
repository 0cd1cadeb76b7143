/*
 * Inflate warp preset that bulges the shape vertically about its middle row.
 */
using Cocktail.Model;

using System.Windows;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class InflatePreset : WarpPreset
    {
        double amount;

        public InflatePreset()
        {
        }

        [RangedFloatProperty("Amount", Min = -100, Max = 100, Step = 5)]
        public double Amount { get => amount; set => amount = value; }

        public override string Name => "Inflate";

        public override Point Position(double u, double v, double width, double height)
        {
            // Example: Amount 100, height 200, u 0.5 and v 1 give 1 × 100 × 1 × 1 = 100, pushing
            // the bottom edge down. At v 0 the top goes up, and at u 0 or 1 nothing moves.
            double a = Amount / 100 * height * 0.5 * (1 - (2 * u - 1) * (2 * u - 1)) * (2 * v - 1);
            return new Point(u * width, v * height + a);
        }
    }
}
