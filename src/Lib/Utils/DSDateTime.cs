/*
 * Wraps a DateTime in a reference type whose null value stands for "no date". The factory methods,
 * constructors and implicit conversions turn DateTime.MinValue, DateTime.MaxValue, empty text or
 * unparsable text into null or into a MinValue-holding wrapper. The comparison operators put null
 * before every date, and the formatters print "" for the sentinel values. DSDateTimePeriod holds
 * two optional ends built from these wrappers and renders them as plain or HTML text.
 */
using System;

namespace GALRALIX.Lib.Utils
{
    public class DSDateTime
    {
        /// <summary>
        /// The wrapped value read by every property, formatter and operator. The parameterless and
        /// string constructors can leave it at default(DateTime), which equals DateTime.MinValue,
        /// so the formatters then print "".
        /// </summary>
        public DateTime o;

        public DSDateTime() {
        }

        /// <summary>
        /// Ticks are 100-nanosecond units counted from the start of year 1. A count outside the
        /// DateTime range makes the DateTime constructor throw, and this constructor does not catch
        /// it.
        /// </summary>
        public DSDateTime(Int64 ticks)
        {
            o = new DateTime(ticks);
        }

        /// <summary>
        /// A year of zero or less gives DateTime.MinValue instead of an exception. Other invalid
        /// parts, such as month 13, still throw.
        /// </summary>
        public DSDateTime(int year, int month, int day)
        {
            if (year <=0)
            {
                o = DateTime.MinValue;
                return;
            }

            o = new DateTime(year, month, day);
        }

        /// <summary>
        /// When the parts are invalid, the value falls back to the current local time. If day was
        /// 31, it retries with day 30, so day 31 of April becomes day 30 with the same time. Day 31
        /// of February keeps the current time, because day 30 fails too.
        /// </summary>
        public DSDateTime(int year, int month, int day, int hour, int minute = 0, int second = 0, int millisecond = 0)
        {
            try
            {
                o = new DateTime(year, month, day, hour, minute, second, millisecond);
            } catch {
                o = DateTime.Now;

                if (day == 31)
                    try
                    {
                        o = new DateTime(year, month, 30, hour, minute, second, millisecond);
                    }
                    catch { }
            }
        }

        public DSDateTime(DateTime dt)
        {
            o = dt;
        }

        /// <summary>
        /// Parsing uses the current culture. Text that DateTime.Parse rejects, including null, is
        /// caught and leaves o at DateTime.MinValue rather than throwing.
        /// </summary>
        public DSDateTime(string s)
        {
            try
            {
                o = DateTime.Parse(s);
            } catch {
            }
        }

        /// <summary>
        /// Maps the MinValue and MaxValue sentinels to null (Empty), so callers can detect a
        /// missing date with a null check.
        /// </summary>
        public static DSDateTime FromO(DateTime d)
        {
            if (d == DateTime.MinValue || d == DateTime.MaxValue)
                return Empty;

            return new DSDateTime(d);
        }

        /// <summary>
        /// Null, empty and unparsable text all yield null, whereas the string constructor would
        /// return a wrapper holding MinValue.
        /// </summary>
        public static DSDateTime FromString(string s)
        {
            if (s == null || s == "")
                return Empty;

            try
            {
                return new DSDateTime(DateTime.Parse(s));
            } catch {
                return Empty;
            }
        }

        /// <summary>
        /// A DateTime goes through the implicit conversion, so the sentinels become null. A
        /// DSDateTime is returned as the same instance. Anything else is passed to
        /// DSConvert.GetString, and the result is parsed by FromString.
        /// </summary>
        public static DSDateTime FromObject(object o)
        {
            if (o == null)
                return null;

            if (o is DateTime)
                return (DSDateTime)(DateTime)o;

            if (o is DSDateTime)
                return (DSDateTime)o;

            return FromString(DSConvert.GetString(o));
        }



        public static DSDateTime Now {
            get {
                return new DSDateTime(DateTime.Now);
            }
        }

        public static DSDateTime Today {
            get {
                return new DSDateTime(DateTime.Today);
            }
        }

        public Int64 Ticks
        {
            get
            {
                return o.Ticks;
            }
        }

        /// <summary>
        /// Converts the absolute tick count into seconds since the start of year 1, so 10,000,000
        /// ticks give 1.0. TicksInDays does the same in days, at 864,000,000,000 ticks per day.
        /// </summary>
        public double TicksInSeconds
        {
            get
            {
                var ts = new TimeSpan(o.Ticks);
                return ts.TotalSeconds;
            }
        }

        public double TicksInDays
        {
            get
            {
                var ts = new TimeSpan(o.Ticks);
                return ts.TotalDays;
            }
        }

        public int Day
        {
            get
            {
                return o.Day;
            }
        }

        public int Month
        {
            get
            {
                return o.Month;
            }
        }

        public int Year
        {
            get
            {
                return o.Year;
            }
        }

        public int Hour
        {
            get
            {
                return o.Hour;
            }
        }

        public int Minute
        {
            get
            {
                return o.Minute;
            }
        }

        public int Second
        {
            get
            {
                return o.Second;
            }
        }

        public int Millisecond
        {
            get
            {
                return o.Millisecond;
            }
        }

        /// <summary>
        /// Null is the "no date" marker used throughout the class. A test such as d == Empty
        /// therefore goes through the null handling of the == operators.
        /// </summary>
        public static DSDateTime Empty {
            get {
                return null;
            }
        }

        public DateTime DateTime
        {
            get
            {
                return o;
            }
        }

        /// <summary>
        /// Rebuilds midnight of the same day from the parts using the seven-argument constructor.
        /// The parts come from a valid date, so the constructor's fallback does not apply.
        /// </summary>
        public DSDateTime DateOnly
        {
            get
            {
                return new DSDateTime(Year, Month, Day, 0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Gives the last whole second of the day, 23:59:59.000, so an end-of-day bound leaves out
        /// the final 999 milliseconds.
        /// </summary>
        public DSDateTime DateEnd
        {
            get
            {
                return new DSDateTime(Year, Month, Day, 23, 59, 59, 0);
            }
        }

        /// <summary>
        /// Each Add method returns a new wrapper and leaves this one unchanged. A result beyond the
        /// DateTime range makes the underlying DateTime method throw.
        /// </summary>
        public DSDateTime AddDays(double value)
        {
            return new DSDateTime(o.AddDays(value));
        }

        public DSDateTime AddHours(double value)
        {
            return new DSDateTime(o.AddHours(value));
        }

        public DSDateTime AddMilliseconds(double value)
        {
            return new DSDateTime(o.AddMilliseconds(value));
        }

        public DSDateTime AddMinutes(double value)
        {
            return new DSDateTime(o.AddMinutes(value));
        }

        public DSDateTime AddMonths(int value)
        {
            return new DSDateTime(o.AddMonths(value));
        }

        public DSDateTime AddSeconds(double value)
        {
            return new DSDateTime(o.AddSeconds(value));
        }

        public DSDateTime AddTicks(long value)
        {
            return new DSDateTime(o.AddTicks(value));
        }

        public DSDateTime AddYears(int value)
        {
            return new DSDateTime(o.AddYears(value));
        }

        public string ToString(string format)
        {
            return o.ToString(format);
        }

        /// <summary>
        /// Compares the underlying DateTime values, and a null argument gives false.
        /// </summary>
        public bool Equals(DSDateTime value)
        {
            return !(value is null) && o.Equals(value.DateTime);
        }

        /// <summary>
        /// A DSDateTime argument is compared by value. Any other object goes to DateTime.Equals, so
        /// a boxed DateTime with the same ticks also counts as equal, which matches the hash taken
        /// from o.
        /// </summary>
        public override bool Equals(object value)
        {
            return value is DSDateTime d ? Equals(d) : o.Equals(value);
        }

        public override int GetHashCode()
        {
            return o.GetHashCode();
        }

        /// <summary>
        /// MinValue and MaxValue print as "". Otherwise the time part is removed only when it is
        /// exactly midnight, so a midnight value prints as yyyy-MM-dd while 08:30:00 on the same
        /// day prints the full text.
        /// </summary>
        public override string ToString()
        {
            if (o == DateTime.MinValue || o == DateTime.MaxValue)
                return "";

            return o.ToString("yyyy-MM-dd HH:mm:ss").Replace(" 00:00:00", "");
        }

        /// <summary>
        /// The date and time in the given format with invariant digits; an empty date gives "".
        /// </summary>
        public string ToStringDateTime(string format = "yyyy-MM-dd HH:mm:ss")
        {
            if (o == DateTime.MinValue || o == DateTime.MaxValue)
                return "";

            return o.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date only, "yyyy-MM-dd"; an empty date gives "".
        /// </summary>
        public string DateString
        {
            get { return ToStringDateTime("yyyy-MM-dd"); }
        }

        /// <summary>
        /// ToStringDateTime() encoded for a URL query.
        /// </summary>
        public string GetUrlString()
        {
            // Uri.EscapeDataString turns the space into %20 and each colon into %3A.
            return Uri.EscapeDataString(ToStringDateTime());
        }

        public string ToLongString()
        {
            if (o == DateTime.MinValue || o == DateTime.MaxValue)
                return "";

            return o.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string ToShortDateString()
        {
            if (o == DateTime.MinValue || o == DateTime.MaxValue)
                return "";

            return o.ToString("yyyy-MM-dd");
        }

        public string ToTimeString()
        {
            if (o == DateTime.MinValue || o == DateTime.MaxValue)
                return "";

            return o.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Adds ten-thousandths of a second and the UTC offset. For a value whose Kind is
        /// Unspecified or Local, "zzz" shows the local machine's offset.
        /// </summary>
        public string TooLongTimeString()
        {
            if (o == DateTime.MinValue || o == DateTime.MaxValue)
                return "";

            return o.ToString("HH:mm:ss.ffffzzz");
        }

        /// <summary>
        /// Null becomes DateTime.MinValue, the same sentinel that the reverse conversion turns back
        /// into null, so a round trip keeps "no date".
        /// </summary>
        public static implicit operator DateTime(DSDateTime d)
        {
            if (d == null || d == Empty)
                return DateTime.MinValue;

            return d.o;
        }

        /// <summary>
        /// Both this check and FromO turn MinValue and MaxValue into null.
        /// </summary>
        public static implicit operator DSDateTime(DateTime d)
        {
            if (d == DateTime.MinValue || d == DateTime.MaxValue)
                return Empty;

            return FromO(d);
        }

        /// <summary>
        /// A missing date gives a null string rather than "", and a present one uses ToString().
        /// </summary>
        public static implicit operator string(DSDateTime d)
        {
            if (d == null || d == Empty)
                return null;

            return d.ToString();
        }

        /// <summary>
        /// Empty text returns null at once. Other text is parsed by FromString, which also yields
        /// null when parsing fails.
        /// </summary>
        public static implicit operator DSDateTime(string d)
        {
            if (d == null || d == "")
                return Empty;

            return FromString(d);
        }

        /// <summary>
        /// Two nulls are equal, and a null and a non-null are not. Otherwise the DateTime values
        /// decide.
        /// </summary>
        public static bool operator == (DSDateTime d1, DSDateTime d2)
        {
            if (d1 is null && d2 is null)
                return true;

            if (!(d1 is null) && d2 is null)
                return false;

            if (d1 is null && !(d2 is null))
                return false;

            return d1.DateTime == d2.DateTime;
        }


        /// <summary>
        /// Allows comparison with a string, a DateTime or a DSDateTime. Strings and DateTimes are
        /// converted first, so an empty string or DateTime.MinValue compares equal to a null d1.
        /// Any other argument gives false.
        /// </summary>
        public static bool operator == (DSDateTime d1, object d2a)
        {
            DSDateTime d2;

            if (d2a is string)
                d2 = FromString((string)d2a);
            else if (d2a is DateTime)
                d2 = FromO((DateTime)d2a);
            else if (d2a is DSDateTime)
                d2 = (DSDateTime)d2a;
            else
                return false;


            if (d1 is null && d2 is null)
                return true;

            if (!(d1 is null) && d2 is null)
                return false;

            if (d1 is null && !(d2 is null))
                return false;

            return d1.DateTime == d2.DateTime;
        }


        public static bool operator != (DSDateTime d1, DSDateTime d2)
        {
            if (d1 is null && d2 is null)
                return false;

            if (!(d1 is null) && d2 is null)
                return true;

            if (d1 is null && !(d2 is null))
                return true;

            return d1.DateTime != d2.DateTime;
        }


        /// <summary>
        /// Mirrors the object overload of ==, except that an argument of an unsupported type gives
        /// true.
        /// </summary>
        public static bool operator != (DSDateTime d1, object d2a)
        {
            DSDateTime d2;

            if (d2a is string)
                d2 = FromString((string)d2a);
            else if (d2a is DateTime)
                d2 = FromO((DateTime)d2a);
            else if (d2a is DSDateTime)
                d2 = (DSDateTime)d2a;
            else
                return true;


            if (d1 is null && d2 is null)
                return false;

            if (!(d1 is null) && d2 is null)
                return true;

            if (d1 is null && !(d2 is null))
                return true;

            return d1.DateTime != d2.DateTime;
        }


        /// <summary>
        /// Ordering treats null as earlier than any date. null &lt; date is true, date &lt; null is
        /// false, and two nulls are neither less nor greater.
        /// </summary>
        public static bool operator < (DSDateTime d1, DSDateTime d2)
        {
            if (d1 is null && d2 is null)
                return false;

            if (!(d1 is null) && d2 is null)
                return false;

            if (d1 is null && !(d2 is null))
                return true;

            return d1.DateTime < d2.DateTime;
        }


        public static bool operator > (DSDateTime d1, DSDateTime d2)
        {
            if (d1 is null && d2 is null)
                return false;

            if (!(d1 is null) && d2 is null)
                return true;

            if (d1 is null && !(d2 is null))
                return false;

            return d1.DateTime > d2.DateTime;
        }


        /// <summary>
        /// Because nulls sort first, null &lt;= anything is true and a date &lt;= null is false.
        /// The &gt;= operator mirrors this.
        /// </summary>
        public static bool operator <= (DSDateTime d1, DSDateTime d2)
        {
            if (d1 is null && d2 is null)
                return true;

            if (!(d1 is null) && d2 is null)
                return false;

            if (d1 is null && !(d2 is null))
                return true;

            return d1.DateTime <= d2.DateTime;
        }


        public static bool operator >= (DSDateTime d1, DSDateTime d2)
        {
            if (d1 is null && d2 is null)
                return true;

            if (!(d1 is null) && d2 is null)
                return true;

            if (d1 is null && !(d2 is null))
                return false;

            return d1.DateTime >= d2.DateTime;
        }

        /// <summary>
        /// Returns d2 minus this date in seconds, positive when d2 is later. For example, 10:00:00
        /// and 10:01:30 on the same day give 90. A null d2 gives 0.
        /// </summary>
        public double GetTotalSecondsDifference(DSDateTime d2)
        {
            var d1 = this;

            if (d1 == null || d2 == null)
                return 0;

            if (d1 == null)
                return d2.TicksInSeconds;

            if (d2 == null)
                return -d1.TicksInSeconds;

            return new TimeSpan(d2.Ticks - d1.Ticks).TotalSeconds;
        }

        /// <summary>
        /// Subtracts a raw tick count from this date's ticks and returns the result in seconds. If
        /// the difference is 30,000,000 ticks, the result is 3.0. A count of 0 returns 0.
        /// </summary>
        public double GetTotalSecondsDifferenceR(Int64 timespan_ticks)
        {
            var d1 = this;

            if (d1 == null || timespan_ticks == 0)
                return 0;

            if (d1 == null)
                return GetTimeSpanSeconds(timespan_ticks);

            if (timespan_ticks == 0)
                return -d1.TicksInSeconds;

            return new TimeSpan(d1.Ticks - timespan_ticks).TotalSeconds;
        }

        /// <summary>
        /// Works like the seconds version but returns days, so two dates 36 hours apart give 1.5.
        /// </summary>
        public double GetTotalDaysDifference(DSDateTime d2)
        {
            var d1 = this;

            if (d1 == null || d2 == null)
                return 0;

            if (d1 == null)
                return d2.TicksInDays;

            if (d2 == null)
                return -d1.TicksInDays;

            return new TimeSpan(d2.Ticks - d1.Ticks).TotalDays;
        }

        /// <summary>
        /// Converts ticks to seconds in two steps: integer division by 1000, then floating division
        /// by 10,000. The first step cuts to whole tenths of a millisecond, so 15,000,999 ticks
        /// become 15,000 and then 1.5.
        /// </summary>
        public static double GetTimeSpanSeconds(Int64 timespan_ticks)
        {
            timespan_ticks = timespan_ticks / 1000;
            return ((double)timespan_ticks) / 10000;
        }

        /// <summary>
        /// Returns the current local time as a raw tick count, on the same scale as Ticks.
        /// </summary>
        static public Int64 NowTicks()
        {
            return DateTime.Now.Ticks;
        }
    }

    /// <summary>
    /// A range with an optional start (fdate) and end (tdate). An end is printed only when it is
    /// non-null with Year &gt; 0. Each text method returns null when neither end qualifies.
    /// </summary>
    public class DSDateTimePeriod
    {
        /// <summary>
        /// For a null end, ?.Year gives a null int?, and the lifted comparison with 0 is false.
        /// With only a start, the result is the start's text. With both ends, the result is "start
        /// -- end".
        /// </summary>
        public override string ToString()
        {
            string s = null;

            if (fdate?.Year > 0 || tdate?.Year > 0)
            {
                s = s ?? "";
                if (fdate?.Year > 0)
                    s += fdate?.ToString();

                if (fdate?.Year > 0)
                    if (tdate?.Year > 0)
                        s += " -- ";

                if (tdate?.Year > 0)
                    s += tdate?.ToString();

                s = s ?? "";
            }

            return s;
        }

        /// <summary>
        /// Appending to a null string treats it as "", so the result starts with ": &lt;i&gt;". The
        /// ends are separated by "  -  " with two spaces on each side.
        /// </summary>
        public string ToHtmlString()
        {
            string s = null;

            if (fdate?.Year > 0 || tdate?.Year > 0)
            {
                s += ": <i>";

                if (fdate?.Year > 0)
                    s += fdate?.ToString();

                if (fdate?.Year > 0)
                    if (tdate?.Year > 0)
                        s += "  -  ";

                if (tdate?.Year > 0)
                    s += tdate?.ToString();

                s += "</i>";
            }
            return s;
        }

        /// <summary>
        /// Works like ToHtmlString except that the end is cut to midnight through DateOnly. Its
        /// ToString then drops the time, so only the end's date shows, while the start keeps any
        /// non-midnight time.
        /// </summary>
        public string ToHtmlDateString()
        {
            string s = null;

            if (fdate?.Year > 0 || tdate?.Year > 0)
            {
                s += ": <i>";

                if (fdate?.Year > 0)
                    s += fdate?.ToString();

                if (fdate?.Year > 0)
                    if (tdate?.Year > 0)
                        s += "  -  ";

                if (tdate?.Year > 0)
                    s += tdate?.DateOnly?.ToString();

                s += "</i>";
            }

            return s;
        }

        public string period = "";
        public string timeperiod = "";

        /// <summary>
        /// Either end may be null, which the text methods treat as an open side of the range.
        /// </summary>
        public DSDateTime fdate = null;
        public DSDateTime tdate = null;
    }
}
