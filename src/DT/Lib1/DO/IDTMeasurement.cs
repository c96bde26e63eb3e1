/*
 * Describes one stored measurement: its test type, result date and test codes. DBID is read-only;
 * the other members are settable.
 */
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO
{
    public interface IDTMeasurement
    {
        string DBID { get; }
        int DateTimeMode { get; set; }
        DSDateTime ResDate { get; set; }
        DTTestType TestType { get; set; }
        int Test1 { get; set; }
        int Test2 { get; set; }
    }
}
