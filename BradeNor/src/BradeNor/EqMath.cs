using System.Numerics;
#nullable disable
namespace BradeNor;
/// <summary>
/// Magnitudes in dB. Bands are RBJ-cookbook biquads at CurveHead.Fs; crossovers are analog
/// prototypes evaluated on the s-axis (high-pass by the s -> 1/s transform).
/// </summary>
public static class EqMath
{
    static readonly int[][] Codes = {
        new[] { CurveHead.BW_06, CurveHead.BW_12, CurveHead.BW_18, CurveHead.BW_24, CurveHead.BW_30, CurveHead.BW_36, CurveHead.BW_42, CurveHead.BW_48 },
        new[] { CurveHead.BL_06, CurveHead.BL_12, CurveHead.BL_18, CurveHead.BL_24, CurveHead.BL_30, CurveHead.BL_36, CurveHead.BL_42, CurveHead.BL_48 },
        new[] { CurveHead.LK_06, CurveHead.LK_12, CurveHead.LK_18, CurveHead.LK_24, CurveHead.LK_30, CurveHead.LK_36, CurveHead.LK_42, CurveHead.LK_48 } };
    static readonly double[] BesselK = new double[9];

    /// <summary>
    /// One band's gain at f; bypassed bands, all-pass types and unknown types give 0 dB.
    /// </summary>
    public static double Magnitude(Eq band, double f)
    {
        if (band == null || band.Bypass != 0 || band.Type > CurveHead.PEQ_TYPE_HOWSLV) return 0;
        double w0 = 2 * Math.PI * Math.Min(band.Fc, CurveHead.Fs * 0.49) / CurveHead.Fs, cs = Math.Cos(w0);
        double al = Math.Sin(w0) / (2 * Math.Max(band.Q, 0.01)), A = Math.Pow(10, band.Gain / 40.0), sa = 2 * Math.Sqrt(A) * al;
        if (band.Type == CurveHead.PEQ_TYPE_PEQ)
            return Biquad(1 + al * A, -2 * cs, 1 - al * A, 1 + al / A, -2 * cs, 1 - al / A, f);
        double s = band.Type == CurveHead.PEQ_TYPE_LOWSLV ? 1 : -1; // s = -1 turns the low-shelf formulas into the high shelf
        return Biquad(A * (A + 1 - s * (A - 1) * cs + sa), 2 * s * A * (A - 1 - s * (A + 1) * cs), A * (A + 1 - s * (A - 1) * cs - sa),
            A + 1 + s * (A - 1) * cs + sa, -2 * s * (A - 1 + s * (A + 1) * cs), A + 1 + s * (A - 1) * cs - sa, f);
    }

    static double Biquad(double b0, double b1, double b2, double a0, double a1, double a2, double f)
    {
        Complex z = Complex.FromPolarCoordinates(1, -2 * Math.PI * f / CurveHead.Fs);
        return 20 * Math.Log10(Complex.Abs(b0 + z * (b1 + z * b2)) / Complex.Abs(a0 + z * (a1 + z * a2)));
    }

    /// <summary>
    /// Crossover gain at f: hOrL is CurveHead.HLP_TYPE_H or HLP_TYPE_L, code a BW_/BL_/LK_ value;
    /// an unknown code gives 0 dB.
    /// </summary>
    public static double HlpMagnitude(int hOrL, byte code, double fc, double f)
    {
        int fam = -1, n = 0;
        for (int i = 0; i < Codes.Length && fam < 0; i++)
            if ((n = Array.IndexOf(Codes[i], (int)code) + 1) > 0) fam = i;
        if (fam < 0 || fc <= 0 || f <= 0) return 0;
        double u = hOrL == CurveHead.HLP_TYPE_H ? fc / f : f / fc;
        // Linkwitz-Riley of even order 2N is Butterworth N squared (-6.02 dB at fc); odd orders, LK_06
        // included, fall back to Butterworth of the same order.
        if (fam == 2 && n % 2 == 0) return 2 * Butter(n / 2, u);
        return fam == 1 ? Bessel(n, u) : Butter(n, u);
    }

    static double Butter(int n, double u) => -10 * Math.Log10(1 + Math.Pow(u, 2 * n));

    // Bessel from its reverse Bessel polynomial, frequency-scaled so fc is the -3.01 dB point.
    static double Bessel(int n, double u)
    {
        if (BesselK[n] == 0)
        {
            double lo = 0, hi = 10;
            for (int i = 0; i < 100; i++) { double m = (lo + hi) / 2; if (BesselAbs2(n, m) < 2) lo = m; else hi = m; }
            BesselK[n] = (lo + hi) / 2;
        }
        return -10 * Math.Log10(BesselAbs2(n, u * BesselK[n]));
    }

    // |theta_n(jw) / theta_n(0)|^2 with theta_n(s) = sum (2n-k)! / (2^(n-k) k! (n-k)!) s^k.
    static double BesselAbs2(int n, double w)
    {
        Complex v = 0, s = new Complex(0, w);
        for (int k = n; k >= 0; k--) v = v * s + Fact(2 * n - k) / (Math.Pow(2, n - k) * Fact(k) * Fact(n - k));
        double c0 = Fact(2 * n) / (Math.Pow(2, n) * Fact(n));
        return Math.Pow(Complex.Abs(v) / c0, 2);
    }

    static double Fact(int k) { double r = 1; while (k > 1) r *= k--; return r; }
}
