/*
 * Window functions for FIR filters, numbered 1 to 4.
 */
namespace GALRALIX.DT.Lib2.SP
{
    public enum DTSPTransformFilterFIRWin
    {
        Rectangular = 1,
        Hanning = 2,
        Hamming = 3,
        Blackman = 4,
    }
}
