/*
 * Role of an SP object: source, transform or display, numbered 1 to 3.
 */
namespace GALRALIX.DT.Lib2.SP
{
    public enum DTSPObjectType
    {
        Source = 1,
        Transform = 2,
        Display = 3,
    }
}
