/*
 * Filter pass shapes low-pass, band-pass, high-pass and band-stop, numbered 1 to 4.
 */
namespace GALRALIX.DT.Lib2.SP
{
    public enum DTSPTransformFilterShape
    {
        LowPass = 1,
        BandPass = 2,
        HighPass = 3,
        BandStop = 4,
    }
}
