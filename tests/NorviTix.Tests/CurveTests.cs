/*
 * Checks EqMath's crossover and band magnitudes, in dB, against closed-form textbook values, then
 * checks that EqList.Response adds an enabled band and crossover together in dB.
 */
using BradeNor;

namespace NorviTix.Tests;

/// <summary>The EQ curve's response against the textbook magnitude of each filter type.</summary>
public class CurveTests
{
    /// <summary>
    /// Short aliases for the high-pass and low-pass type codes that HlpMagnitude takes first.
    /// </summary>
    const int H = CurveHead.HLP_TYPE_H, L = CurveHead.HLP_TYPE_L;

    [Theory]
    [InlineData(L, CurveHead.BW_24, 1000, 1000, -3.010)]   // Butterworth: -3 dB at the corner
    [InlineData(L, CurveHead.BW_24, 1000, 2000, -24.099)]  // -10 log10(1 + 2^8)
    [InlineData(H, CurveHead.BW_12, 1000, 500, -12.304)]   // -10 log10(1 + 2^4), mirrored
    [InlineData(H, CurveHead.BW_06, 1000, 100, -20.043)]   // first order: 6 dB per octave
    [InlineData(L, CurveHead.LK_24, 1000, 1000, -6.021)]   // Linkwitz-Riley: -6 dB at the corner
    [InlineData(H, CurveHead.LK_48, 1000, 2000, -0.034)]   // -20 log10(1 + 2^-8): Butterworth 4th order twice
    [InlineData(L, CurveHead.BL_12, 1000, 1000, -3.010)]   // Bessel, -3 dB normalised
    [InlineData(L, CurveHead.BL_12, 1000, 2000, -9.815)]   // 3 / (s^2 + 3s + 3) at twice the -3 dB frequency
    public void CrossoverMatchesTextbook(int hOrL, int code, double fc, double f, double db)
    {
        // The precision 2 compares to two decimal places, so the expected values carry one spare
        // digit.
        Assert.Equal(db, EqMath.HlpMagnitude(hOrL, (byte)code, fc, f), 2);
    }

    [Fact]
    public void BandsMatchTheirGainWhereTheTextbookSays()
    {
        var peq = new Eq { Fc = 1000, Gain = 6, Q = 1.41f, Type = CurveHead.PEQ_TYPE_PEQ };
        // A peaking band reaches its full gain at its centre and is back near 0 dB at 20 Hz, about
        // six octaves below.
        Assert.Equal(6, EqMath.Magnitude(peq, 1000), 3);
        Assert.Equal(0, EqMath.Magnitude(peq, 20), 1);
        var low = new Eq { Fc = 200, Gain = -6, Q = 0.707f, Type = CurveHead.PEQ_TYPE_LOWSLV };
        // The low shelf holds its gain well below its corner and flattens well above it; the high
        // shelf mirrors this.
        Assert.Equal(-6, EqMath.Magnitude(low, 20), 1);
        Assert.Equal(0, EqMath.Magnitude(low, 10000), 1);
        var high = new Eq { Fc = 5000, Gain = 4, Q = 0.707f, Type = CurveHead.PEQ_TYPE_HOWSLV };
        Assert.Equal(4, EqMath.Magnitude(high, 20000), 1);
        // All-pass and bypassed bands ignore their gain, so they must give exactly 0 dB.
        Assert.Equal(0, EqMath.Magnitude(new Eq { Fc = 1000, Gain = 6, Q = 1, Type = CurveHead.PEQ_TYPE_ALLPASS2 }, 1000), 6);
        Assert.Equal(0, EqMath.Magnitude(new Eq { Fc = 1000, Gain = 6, Q = 1, Bypass = 1 }, 1000), 6);
    }

    [Fact]
    public void ResponseSumsBandsAndCrossoversInDb()
    {
        var eq = new EqList { PeqCount = 1 };
        eq.setEq(0, CurveHead.PEQ_TYPE_PEQ, 1000, 6, 1.41f, 0);
        eq.setHlp(1, 100, CurveHead.BW_24, 0);
        eq.setHlp(2, 5000, CurveHead.LK_24, 1);
        // Only the high-pass set at index 1 is summed; the test expects the Linkwitz-Riley set
        // whose last argument is 1 to add nothing.
        double expect = EqMath.Magnitude(eq.MainPeqList[0], 200) + EqMath.HlpMagnitude(H, CurveHead.BW_24, 100, 200);
        Assert.Equal(expect, eq.Response(200), 6);
    }
}
