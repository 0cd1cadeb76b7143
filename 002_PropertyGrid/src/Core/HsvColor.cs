/*
 * Keeps one color in three synchronized forms: a WPF Color for RGB and alpha, float hue,
 * saturation and value, and double CMYK coordinates. It raises PropertyChanged for each form an
 * edit touches. An RGB edit runs UpdateHsv, an HSV edit runs UpdateRgb, and both end in
 * PushCmykFromRgb. A CMYK edit marks the coordinates authored and converts them back through the
 * RgbColor setter, while updatingFromCmyk keeps that RGB update from overwriting the values just
 * entered.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Velmetix.Core {
    /// <summary>
    /// Color wrapper that reliably exposes HSV and alpha parts of color object.
    /// </summary>
    public class HsvColor : INotifyPropertyChanged {
        /// <summary>
        /// Derived from rgbColor by UpdateHsv, or set directly, after which UpdateRgb rebuilds
        /// rgbColor.
        /// </summary>
        private float h;
        private float s;
        private float v;
        /// <summary>
        /// Color is a struct, so the R, G, B and A setters change this field in place before
        /// recomputing HSV.
        /// </summary>
        private Color rgbColor;

        //The colour's CMYK coordinates, kept beside the RGB value
        private double c = 0;
        private double m = 0;
        private double y = 0;
        private double k = 0;
        /// <summary>
        /// While true, PushCmykFromRgb asks for authored coordinates that match the RGB before
        /// synthesizing new ones.
        /// </summary>
        private bool cmykAuthored;
        private bool updatingFromCmyk; // Guard against the CMYK -> RGB push echoing back through the RGB setters

        public event PropertyChangedEventHandler PropertyChanged;

        public HsvColor() {

        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public HsvColor(HsvColor hsvColor) {
            // Copies fields directly, so no PropertyChanged is raised and no conversion runs; CMYK
            // and the authored flag are taken over as they are.
            rgbColor.R = hsvColor.R;
            rgbColor.G = hsvColor.G;
            rgbColor.B = hsvColor.B;
            rgbColor.A = hsvColor.A;

            h = hsvColor.H;
            s = hsvColor.S;
            v = hsvColor.V;

            // And the CMYK side
            c = hsvColor.C;
            m = hsvColor.M;
            y = hsvColor.Y;
            k = hsvColor.K;
            cmykAuthored = hsvColor.CmykAuthored;
        }

        public void FromRgb(byte red, byte green, byte blue, byte alpha = 255) {
            // Replaces the whole color, alpha included, then recomputes HSV and CMYK before
            // announcing the RGB properties.
            rgbColor = new Color() { R = red, G = green, B = blue, A = alpha };

            UpdateHsv();
            OnPropertyChanged("RgbColor");
            OnPropertyChanged("R");
            OnPropertyChanged("G");
            OnPropertyChanged("B");
            OnPropertyChanged("A");
        }

        public void FromHsv(float hue, float saturation, float value, float alpha = 1f) {
            h = hue;
            s = saturation;
            v = value;
            // Alpha is set through the 0..1 ScA channel; UpdateRgb then rebuilds only the color
            // channels and leaves alpha as set.
            rgbColor.ScA = alpha;

            UpdateRgb();
            OnPropertyChanged("H");
            OnPropertyChanged("S");
            OnPropertyChanged("V");
            OnPropertyChanged("A");
        }

        private void UpdateHsv() {
            // HSV is computed from the float ScR, ScG and ScB channels, not the bytes. The largest
            // channel picks the formula: for magenta (1, 0, 1), red wins the tie, delta is 1, and
            // hue is (60 * -1 + 360) % 360 = 300.
            float r = rgbColor.ScR;
            float g = rgbColor.ScG;
            float b = rgbColor.ScB;

            float max, delta;
            if (r >= g && r >= b) {
                max = r;
                float min = (g < b ? g : b);
                delta = max - min;

                // Equal channels always take this first branch, so delta is 0 only here, and the
                // green and blue branches never divide by zero.
                if (delta == 0) {
                    h = 0;
                } else {
                    h = (60f * ((g - b) / delta) + 360f) % 360f;
                }
            } else if (g >= r && g >= b) {
                max = g;
                float min = (r < b ? r : b);
                delta = max - min;

                h = 60f * (((b - r) / delta) + 2);
            } else {
                max = b;
                float min = (r < g ? r : g);
                delta = max - min;

                h = 60f * (((r - g) / delta) + 4);
            }

            // Black is given saturation 0 instead of dividing by zero.
            s = (max == 0) ? 0 : delta / max;
            v = max;

            OnPropertyChanged("H");
            OnPropertyChanged("S");
            OnPropertyChanged("V");
            PushCmykFromRgb();
        }

        private void UpdateRgb() {
            // c and m are locals holding chroma and the second-largest channel; they shadow the
            // CMYK fields, which change here only through PushCmykFromRgb.
            float c = v * s;
            float x = h / 60f;
            float m = c * (1f - Math.Abs((x % 2f) - 1f));
            float final = v - c;

            float r, g, b;
            r = 0.0f; g = 0.0f; b = 0.0f;

            // x picks the 60-degree sector. Hue 120, saturation 1, value 1 gives c 1, x 2, m 0 and
            // final 0, which is green (0, 1, 0). Hue 360 gives x 6 and lands in the last branch as
            // red.
            if (x >= 0 && x < 1) {
                r = c;
                g = m;
            } else if (x >= 1 && x < 2) {
                r = m;
                g = c;
            } else if (x >= 2 && x < 3) {
                g = c;
                b = m;
            } else if (x >= 3 && x < 4) {
                g = m;
                b = c;
            } else if (x >= 4 && x < 5) {
                r = m;
                b = c;
            } else if (x >= 5) {
                r = c;
                b = m;
            }

            // Adding final makes the largest channel equal the value.
            rgbColor.ScR = r + final;
            rgbColor.ScG = g + final;
            rgbColor.ScB = b + final;

            OnPropertyChanged("RgbColor");
            OnPropertyChanged("R");
            OnPropertyChanged("G");
            OnPropertyChanged("B");
            OnPropertyChanged("A");
            PushCmykFromRgb();
        }

        /// <summary>
        /// Recompute the CMYK coordinates from RgbColor. Authored values win when we have them, otherwise
        /// the current conversion synthesizes them. Does nothing without a conversion.
        /// </summary>
        private void PushCmykFromRgb() {
            // While PushRgbFromCmyk runs, the RgbColor setter calls back here; returning keeps the
            // coordinates just entered.
            if (updatingFromCmyk || CmykConversion.Current == null) {
                return;
            }

            (double C, double M, double Y, double K)? authored = cmykAuthored ? CmykConversion.RgbToAuthoredCmyk(rgbColor) : null;

            // A null authored result also falls back to synthesis.
            if (authored.HasValue) {
                c = authored.Value.C; m = authored.Value.M; y = authored.Value.Y; k = authored.Value.K;
            } else {
                (double C, double M, double Y, double K) synthesized = CmykConversion.Current.RgbToCmyk(rgbColor);
                c = synthesized.C; m = synthesized.M; y = synthesized.Y; k = synthesized.K;
            }

            OnPropertyChanged("C"); OnPropertyChanged("M"); OnPropertyChanged("Y"); OnPropertyChanged("K");
        }

        private void PushRgbFromCmyk() {
            if (CmykConversion.Current == null) {
                return;
            }

            // Assigning RgbColor runs UpdateHsv and then PushCmykFromRgb. The flag makes
            // PushCmykFromRgb skip, so HSV follows the new RGB while c, m, y and k stay as
            // entered.
            updatingFromCmyk = true;
            RgbColor = CmykConversion.Current.CmykToRgb(c, m, y, k);
            updatingFromCmyk = false;
        }

        /// <summary>
        /// A CMYK coordinate was edited - store it as authored and refresh RGB.
        /// </summary>
        private void SetCmykValue(ref double field, double value) {
            field = value;
            // CmykAuthored is announced only on the first CMYK edit, when the flag turns on.
            if (!cmykAuthored) {
                cmykAuthored = true;
                OnPropertyChanged("CmykAuthored");
            }

            PushRgbFromCmyk();
        }

        /// <summary>
        /// Adopt externally supplied CMYK coordinates without touching RGB
        /// and without marking them authored the way the editing setters would.
        /// </summary>
        public void SeedCmyk(double c, double m, double y, double k, bool authored) {
            // HSV is left alone too and nothing is recomputed, so the coordinates may not match
            // the color until an RGB or HSV edit runs PushCmykFromRgb.
            this.c = c;
            this.m = m;
            this.y = y;
            this.k = k;
            cmykAuthored = authored;

            OnPropertyChanged("C"); OnPropertyChanged("M"); OnPropertyChanged("Y"); OnPropertyChanged("K");
            OnPropertyChanged("CmykAuthored");
        }

        /// <summary>
        /// Each setter stores the coordinate and converts CMYK to RGB, and only then announces the
        /// coordinate itself.
        /// </summary>
        public double C { get => c; set { SetCmykValue(ref c, value); OnPropertyChanged("C"); } }
        public double M { get => m; set { SetCmykValue(ref m, value); OnPropertyChanged("M"); } }
        public double Y { get => y; set { SetCmykValue(ref y, value); OnPropertyChanged("Y"); } }

        /// <summary>
        /// Black
        /// </summary>
        public double K { get => k; set { SetCmykValue(ref k, value); OnPropertyChanged("K"); } }

        /// <summary>
        /// Whether the CMYK coordinates were authored rather than derived from RGB. The first edit of any
        /// CMYK coordinate turns this on.
        /// </summary>
        public bool CmykAuthored {
            get => cmykAuthored;
            set {
                // Toggling recomputes CMYK from the current RGB. Turning it on lets authored
                // coordinates take over; turning it off replaces them with synthesized ones.
                if (cmykAuthored == value) {
                    return;
                }

                cmykAuthored = value;
                PushCmykFromRgb();
                OnPropertyChanged("CmykAuthored");
            }
        }

        /// <summary>
        /// Color converted to RGB
        /// </summary>
        public Color RgbColor { get => rgbColor; set { rgbColor = value; UpdateHsv(); OnPropertyChanged("RgbColor"); OnPropertyChanged("R"); OnPropertyChanged("G"); OnPropertyChanged("B"); OnPropertyChanged("A"); } }

        /// <summary>
        /// Red value
        /// </summary>
        public byte R { get => rgbColor.R; set { rgbColor.R = value; UpdateHsv(); OnPropertyChanged("RgbColor"); OnPropertyChanged("R"); } }

        /// <summary>
        /// Green value
        /// </summary>
        public byte G { get => rgbColor.G; set { rgbColor.G = value; UpdateHsv(); OnPropertyChanged("RgbColor"); OnPropertyChanged("G"); } }

        /// <summary>
        /// Blue value
        /// </summary>
        public byte B { get => rgbColor.B; set { rgbColor.B = value; UpdateHsv(); OnPropertyChanged("RgbColor"); OnPropertyChanged("B"); } }

        /// <summary>
        /// Alpha - 0..255
        /// </summary>
        public byte A { get => rgbColor.A; set { rgbColor.A = value; UpdateHsv(); OnPropertyChanged("RgbColor"); OnPropertyChanged("A"); } }

        /// <summary>
        /// Hue - 0..360
        /// </summary>
        public float H { get => h; set { h = value; UpdateRgb(); OnPropertyChanged("H"); } }

        /// <summary>
        /// Saturation - 0..1
        /// </summary>
        public float S { get => s; set { s = value; UpdateRgb(); OnPropertyChanged("S"); } }

        /// <summary>
        /// Value - 0..1
        /// </summary>
        public float V { get => v; set { v = value; UpdateRgb(); OnPropertyChanged("V"); } }

        /// <summary>
        /// Adds hue to hsvColor.H. Bounds it to 0-360.
        /// </summary>
        public void AddHue(float hue) {
            // C#'s % keeps the sign of the dividend, so the extra + 360 and second % bring
            // negative results into range: 10 + (-30) gives -20, then 340; 350 + 20 gives 370,
            // then 10.
            H = (((h + hue) % 360f) + 360f) % 360f;
        }

        /// <summary>
        /// Checks is object with same value
        /// </summary>
        public override bool Equals(object obj) {
            // Equality compares the RgbColor strings, so HSV or CMYK differences that leave the
            // RGB bytes unchanged do not count.
            return obj is HsvColor color &&
                   obj.ToString() == ToString();
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public override string ToString() {
            return RgbColor.ToString();
        }

        public void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
