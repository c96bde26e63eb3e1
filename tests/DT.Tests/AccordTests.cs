using GALRALIX.DT.Proc.Maths;
using Xunit;

namespace DT.Tests
{
    public class AccordTests
    {
        // The spectrum step of DTFFT that hands on to the Accord FFT, on one period of a sine over 8 samples.
        // By hand: X[k] = sum sin(2 pi n / 8) e^(-2 pi i k n / 8) = -4i at k = 1, +4i at k = 7, 0 elsewhere.
        [Fact]
        public void AccordFftOfOneSinePeriodHasOnlyTheFirstBin()
        {
            double[] re = new double[8], im = new double[8], oRe = new double[8], oIm = new double[8];
            for (int n = 0; n < 8; n++)
                re[n] = Math.Sin(2 * Math.PI * n / 8);

            DTFFT.Accord_FFT(8, re, im, oRe, oIm, 0);

            for (int k = 0; k < 8; k++)
            {
                Assert.Equal(0, oRe[k], 9);
                Assert.Equal(k == 1 ? -4 : k == 7 ? 4 : 0, oIm[k], 9);
            }
        }
    }
}
