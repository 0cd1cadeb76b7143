/*
 * Flag warp preset that maps a point of the unit square to a waved shape whose vertical swing
 * grows from the left edge to the right.
 */
using Cocktail.Model;

using System;
using System.Windows;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class FlagPreset : WarpPreset
    {
        double amplitude;

        double frequency = 2;

        public FlagPreset()
        {
        }

        [RangedFloatProperty("Amplitude", Min = -100, Max = 100, Step = 5)]
        public double Amplitude { get => amplitude; set => amplitude = value; }
        [RangedFloatProperty("Frequency", Min = 0.5, Max = 6, Step = 0.5)]
        public double Frequency { get => frequency; set => frequency = value; }

        public override string Name => "Flag"; 

        public override Point Position(double u, double v, double width, double height)
        {
            double a = Amplitude / 100;
            // Example: Amplitude 100, Frequency 2, height 200 and u 0.125 give a 1 and sine 1, so
            // the shift is 200 × 0.25 × 0.125 = 6.25; at u 0 there is no shift.
            return new Point(u * width, v * height + a * height * 0.25 * Math.Sin(2 * Math.PI * Frequency * u) * u);
        }
    }
}
