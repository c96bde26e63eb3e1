/*
 * Filter kinds Custom, FIR and IIR; none of them has value 0.
 */
namespace GALRALIX.DT.Lib2.SP
{
    public enum DTSPTransformFilterType
    {
        Custom = 1,

        FIR = 2,

        IIR = 3,
    }
}
