/*
 * Spectrum transform algorithms. Only the first member has an explicit value, so the rest count up
 * to FFT_FFT at 16, and inserting a member shifts every later value.
 */
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.SP
{
    public enum DTSPTransformSpectrumType
    {
        FFTr2tb = 1,
        FFTr2fb,
        FFTr4tb,
        FFTr4td,
        FFTr4fb,
        FFTr4fd,

        FFTReal,
        FFTRealI,

        FFT_DHTI,

        FFTGoertzel,

        FFTA_ComplexFFT,
        FFTA_ComplexFFT1,
        FFTA_Real,

        FFT_Hartley,
        FFT_HartleyI,

        FFT_FFT,
    }

    public enum DTSPTransformSpectrumType1
    {
        NORNAL = 1,
        REVERT = 2
    }
}
