namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// Units of a DSRange: 0 and 1 are positions (sample index, stream position), 2 to 7 are
    /// time units.
    /// </summary>
    public static class DSUnits
    {
        public const int UnitsIndex = 0;
        public const int UnitsPosition = 1;
        public const int UnitsSec = 2;
        public const int UnitsMin = 3;
        public const int UnitsHour = 4;
        public const int UnitsDay = 5;
        public const int UnitsYear = 6;
        public const int UnitsMilliSec = 7;
    }

    /// <summary>
    /// DSRange units for a range given as a start and a length of time, in seconds.
    /// </summary>
    public static class DSRangeUnits
    {
        public const int Duration = DSUnits.UnitsSec;
    }

    /// <summary>
    /// Time bases of a recording's dates: -1 local time, 0 UTC, 1 network time.
    /// </summary>
    public static class DSDateTimeMode
    {
        public const int Local = -1;
    }

    /// <summary>
    /// How a record is deleted on the server: HIDE_ONLY hides it and keeps its data.
    /// </summary>
    public static class DSDeleteOptions
    {
        public const int HIDE_ONLY = 1;
    }
}
