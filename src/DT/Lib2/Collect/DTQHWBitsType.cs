/*
 * Sample formats for hardware data. The codes are not ordered by width: U8 is 4, U10 is 1.
 */
namespace GALRALIX.DT.Lib2.Collect
{
    public enum DTQHWBitsType
    {
        Unknown = 0,

        U8 = 4,
        U10 = 1,
        U12 = 2,
        U16 = 3,
        U24 = 5,

        F32 = 8,

        I32 = 6,
        I64 = 7,

        F64 = 9,

        I16 = 10,

        Custom = 16,
        ByteArray = 17,
    }
}
