/*
 * Process modes EveryTime, Entire and OnlyOne, numbered 1 to 3, with no zero member.
 */
namespace GALRALIX.DT.Lib2.SP
{
    public enum DTSPProcessType
    {
        EveryTime = 1,
        Entire = 2,
        OnlyOne = 3
    }
}
