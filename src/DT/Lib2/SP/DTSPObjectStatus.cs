/*
 * Status codes with one member, Normal at 1, so the default 0 has no name.
 */
namespace GALRALIX.DT.Lib2.SP
{
    public enum DTSPObjectStatus
    {
        Normal = 1,
    }
}
