using System;
using System.Collections.Generic;
using System.Windows.Media;

using Velmetix.Core;

namespace Cocktail.Model.Export
{
    /// <summary>
    /// Velmetix CMYK converter backed by Cocktail's colour-managed exporter.
    /// The CMYK side of every conversion is the project's configured working
    /// profile, rendering intent and black point compensation.
    ///
    /// Results are memoised per call signature, with the caches reset whenever
    /// the project's working profile, intent or black point compensation
    /// changes. The caches are keyed on a pre-computed integer encoding so a
    /// hit avoids the colour transform.
    /// </summary>
    public sealed class IccCmykConverter : ICmykConverter
    {
        private readonly Dictionary<int, (double C, double M, double Y, double K)> m_rgbToCmykCache = new Dictionary<int, (double, double, double, double)>();
        private readonly Dictionary<int, Color> m_cmykToRgbCache = new Dictionary<int, Color>();
        private readonly Dictionary<int, Color> m_proofCache = new Dictionary<int, Color>();
        private string m_lastProfileFullPath;
        private string m_profilePath; // the working profile when it is a CMYK one, else null (plain CMYK conversion)
        private CmykRenderingIntent m_lastIntent;
        private bool m_lastBpc;

        public IccCmykConverter()
        {
        }

        /// <summary>
        /// Must run at the start of every public conversion. A change in the working profile,
        /// intent or black point compensation clears all three caches, so no result computed under
        /// old settings is reused.
        /// </summary>
        private void EnsureFresh()
        {
            Project project = Globals.Instance.CurrentProject;

            // Re-read the working-profile fields on every entry and
            // invalidate the caches the moment any of them shifts.
            string current = project != null && !System.String.IsNullOrEmpty(project.WorkingColorProfile.RelativePath)
                ? project.WorkingColorProfile.FullPath
                : null;
            CmykRenderingIntent currentIntent = project?.WorkingRenderingIntent ?? CmykRenderingIntent.RelativeColorimetric;
            bool currentBpc = project?.WorkingBlackPointCompensation ?? true;

            if (current != m_lastProfileFullPath ||
                currentIntent != m_lastIntent ||
                currentBpc != m_lastBpc)
            {
                m_lastProfileFullPath = current;
                m_lastIntent = currentIntent;
                m_lastBpc = currentBpc;
                m_rgbToCmykCache.Clear();
                m_cmykToRgbCache.Clear();
                m_proofCache.Clear();

                // A profile that is not CMYK leaves m_profilePath null, and conversions then run
                // without a profile. The warning is logged only when the settings change, not on
                // every call.
                m_profilePath = ColorManagedExporter.IsCmykProfile(current) == false ? null : current;
                if (ColorManagedExporter.IsCmykProfile(current) == false)
                {
                    Globals.Instance.Log.Warning(AF("uCXRaQIITKG2N/jESCaTas09VCpU5XO1C4KA9YtkmtEJrzruIki4PzK1rSKad94H") + project?.WorkingColorProfile.RelativePath + AF("wcU0joQpEKxLE5+K6Iow2w=="));
                }
            }
        }

        public (double C, double M, double Y, double K) RgbToCmyk(Color color)
        {
            EnsureFresh();

            // The key is 24-bit RGB with alpha ignored. For example, R 0x12, G 0x34, B 0x56 gives
            // key 0x123456.
            int key = (color.R << 16) | (color.G << 8) | color.B;

            if (!m_rgbToCmykCache.TryGetValue(key, out var cached))
            {
                cached = ColorManagedExporter.RgbToCmyk(color.R, color.G, color.B, m_profilePath, m_lastIntent, m_lastBpc);
                m_rgbToCmykCache[key] = cached;
            }

            return cached;
        }

        public Color CmykToRgb(double c, double m, double y, double k)
        {
            EnsureFresh();

            // Quantise to 8 bits per channel for the cache key.
            int key = Quantise(c) |
                      (Quantise(m) << 8) |
                      (Quantise(y) << 16) |
                      (Quantise(k) << 24);

            if (!m_cmykToRgbCache.TryGetValue(key, out var cached))
            {
                (byte r, byte g, byte b) = ColorManagedExporter.CmykToRgb(c, m, y, k, m_profilePath, m_lastIntent, m_lastBpc);
                cached = Color.FromRgb(r, g, b);
                m_cmykToRgbCache[key] = cached;
            }

            return cached;
        }

        /// <summary>
        /// Round-trip through the active CMYK profile so the resulting colour
        /// reflects the ink values that would print. Cached per ARGB so
        /// repeated calls for the same colour don't re-run the transform.
        /// </summary>
        public Color Proof(Color color)
        {
            EnsureFresh();

            // Alpha is part of this key because the result keeps the input alpha. An alpha of 128
            // or more sets the sign bit, which is harmless here because only equality matters for
            // the lookup.
            int key = color.A * 0x01000000 | (color.R << 16) | (color.G << 8) | color.B;

            if (!m_proofCache.TryGetValue(key, out var cached))
            {
                // The colour goes to CMYK and back under the same profile, intent and black point
                // compensation, so the result shows what those ink values give.
                var (cc, cm, cy, ck) = ColorManagedExporter.RgbToCmyk(color.R, color.G, color.B, m_profilePath, m_lastIntent, m_lastBpc);
                (byte r, byte g, byte b) = ColorManagedExporter.CmykToRgb(cc, cm, cy, ck, m_profilePath, m_lastIntent, m_lastBpc);
                cached = Color.FromArgb(color.A, r, g, b);
                m_proofCache[key] = cached;
            }

            return cached;
        }

        private static int Quantise(double v)
        {
            // Clamping before the cast keeps the result in 0–255. A value of 1.2 gives 255, and
            // -0.1 gives 0.
            return ((int)System.Math.Clamp(v * 255.0, 0.0, 255.0)) & 0xff;
        }
    }
}
