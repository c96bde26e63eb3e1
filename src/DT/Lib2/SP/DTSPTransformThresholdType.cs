/*
 * Small enums for transforms: AUTO or MANUAL thresholds, TOTAL or MOVING value spans, and which
 * statistic, from MIN to AMPLITUDE, is taken.
 */
namespace GALRALIX.DT.Lib2.SP
{
    public enum DTSPTransformThresholdType
    {
        AUTO = 1,
        MANUAL = 2,
    }

    public enum DTSPTransformValType
    {
        TOTAL = 1,
        MOVING = 2,
        MOVING1 = 3
    };

    public enum DTSPTransformValType1
    {
        MIN = 1,
        MAX = 2,
        AVERAGE = 3,
        DIV = 4,
        COUNT = 5,
        SD = 6,
        AMPLITUDE = 7
    };
}
