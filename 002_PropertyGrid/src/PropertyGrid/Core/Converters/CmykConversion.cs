using System;
using System.Windows.Media;

namespace Velmetix.Core
{
    public static class CmykConversion
    {
        private static ICmykConverter? _current;
        public static ICmykConverter? Current { get => _current; set => _current = value; }

        // When a color arrives with no stored CMYK values, treat it as CMYK-authored
        // rather than RGB. Off by default.
        private static bool _defaultToCmyk = false;
        public static bool DefaultToCmyk { get => _defaultToCmyk; set => _defaultToCmyk = value; }

        // Dark, near-neutral colors are converted to K-only values.
        public static bool NeutralBlacksKOnly { get; set; } = true;

        // CMYK values for a color from the current converter; a dark neutral color becomes K-only when NeutralBlacksKOnly is set.
        public static (double c, double m, double y, double k)? RgbToAuthoredCmyk(Color color)
        {
            // Without a converter there is no result, even for neutral blacks.
            if (Current == null)
            {
                return null;
            }

            if (NeutralBlacksKOnly && TryNeutralBlackKOnly(color, out var k))
            {
                return (0, 0, 0, k);
            }

            return Current.RgbToCmyk(color);
        }

        /// <summary>
        /// Neutral black means the channels differ by at most 6 and none exceeds 16. K is one minus
        /// the channel mean over 255, so (10,12,8) gives a mean of 10 and K ≈ 0.961.
        /// </summary>
        public static bool TryNeutralBlackKOnly(Color c, out double k)
        {
            k = 0;
            int mx = Math.Max(c.R, Math.Max(c.G, c.B));
            int mn = Math.Min(c.R, Math.Min(c.G, c.B));
            if (mx - mn > 6 || mx > 16) return false;
            k = 1.0 - (c.R + c.G + c.B) / 3.0 / 255.0;
            return true;
        }

        private static bool _softProof = false;
        public static bool SoftProof
        {
            get => _softProof;
            // The event fires only when the value actually changes.
            set { if (_softProof != value) { _softProof = value; SoftProofChanged?.Invoke(); } }
        }
        public static event Action? SoftProofChanged;
    }
}
