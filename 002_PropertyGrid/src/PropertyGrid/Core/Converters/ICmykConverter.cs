using System.Windows.Media;

namespace Velmetix.Core
{
    /// <summary>
    /// Converts colours between RGB and CMYK through a colour profile, and soft-proofs them.
    /// </summary>
    public interface ICmykConverter
    {
        (double C, double M, double Y, double K) RgbToCmyk(Color color);

        Color CmykToRgb(double c, double m, double y, double k);

        Color Proof(Color color);
    }
}
