/*
 * Frequency codes. The value is a code and not the rate, so F100 is 7 and F0_25 is 1, and the rate
 * cannot be read from the number.
 */
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    public enum DTQHWFrequencyType
    {
        /// <summary>
        /// Takes DSUnitType.Unknown, which is 0, so it is also the default value of this enum.
        /// </summary>
        Uncnown = (int)DSUnitType.Unknown,

        F100 = 7,
        F200 = 8,
        F400 = 9,
        F800 = 10,

        F250 = 11,
        F500 = 12,
        F1000 = 13,
        F2000 = 14,
        F4000 = 15,

        F180 = 16,
        F300 = 17,
        F360 = 18,
        F600 = 19,
        F720 = 20,

        F1 = 3,
        F10 = 4,
        F25 = 5,
        F50 = 6,

        F30 = 21,
        F60 = 22,
        F120 = 23,

        F0 = 160,

        F0_125 = 27,
        F0_25 = 1,
        F0_5 = 2,
        F0_Min = 24,

        F0_1 = 25, 
        F0_05 = 26,
    }
}
