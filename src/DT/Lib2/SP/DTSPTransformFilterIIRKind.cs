/*
 * IIR filter families Butterworth, Chebyshev and Elliptic, numbered 1 to 3.
 */
namespace GALRALIX.DT.Lib2.SP
{
    public enum DTSPTransformFilterIIRKind
    {
        Butterworth = 1,

        Chebyshev = 2,

        Elliptic = 3,
    }
}
