/*
 * Describes an interval over a signal as From, To and Step values that may be sample indices or
 * time values in some unit, with reserved constants just above int.MinValue standing for open or
 * special bounds. Each calculation first tests for these sentinels and passes them through
 * untouched, so only real numbers are shifted or scaled. GetRangeIndex and GetRangeTime convert
 * between time units and sample indices using a frequency and GetUnitCoeff, while ValueToString
 * and ValueFromString turn a bound and its unit into text such as "5s" and back. DSDuration reuses
 * the class to hold a length in To with From fixed at 0.
 */
using System;
using System.Collections.Generic;
using Accord.Statistics;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Linq;
using Accord.Math;
using PCLStorage;
using C1.Android.TouchManager;
using Xamarin.Forms.PlatformConfiguration;

namespace GALRALIX.Lib.Utils
{
    public class DSRange
    {
        /// <summary>
        /// Sentinel bound values; code throughout tests them by exact equality before doing any
        /// arithmetic on a bound.
        /// </summary>
        public const long vStart = (int.MinValue + 1);
        public const long vEnd = (int.MinValue + 2);
        public const long vEnd2 = (int.MinValue + 3);
        public const long vInvalid = (int.MinValue + 4);
        public const long vAll = (int.MinValue + 5);
        public const long vOffset0 = (int.MinValue + 6);
        public const long vOffsetFrom = (int.MinValue + 7);        

        /// <summary>
        /// Names recognised by the implicit conversion from string; sAll and sInvalid are also what
        /// ValueToString writes for their sentinels.
        /// </summary>
        public const string sReverse = "Reverse";
        public const string sAll = "All";
        public const string sEmpty = "Empty";
        public const string sInvalid = "Invalid";

        /// <summary>
        /// The defaults make a new range span everything: start sentinel to end sentinel with step
        /// 1, which IsAll reports as true.
        /// </summary>
        public double From = vStart;
        public double To = vEnd;
        public double Step = 1;
        public double Frequency = 1;
        public IList<long> IndexMap = null;
        public long OffsetOutputIndex = 0;
        /// <summary>
        /// Unit code; GetRangeIndex and GetRangeTime treat codes 2 to 7 as time units, and Seconds
        /// sets 2.
        /// </summary>
        public int Units = 0;
        public DSRange()
        {
        }

        public virtual double Position { get => From; set => From = value; }
        public virtual double Duration 
        {   
            // A vStart start counts as 0 and any other sentinel start gives 0; a sentinel end is
            // returned itself instead of a length. Example: From 10, To 25 gives 15; From vStart,
            // To 8 gives 8.
            get
            {
                double _from = From;
                if( _from == vStart )
                    _from = 0;
                else if (_from == vEnd || _from == vEnd2 || _from == vAll || _from == vInvalid)
                    return 0;

                double _to = To;
                if (_to == vStart)
                    return 0;
                else if (_to == vEnd || _to == vEnd2 || _to == vAll || _to == vInvalid)
                    return _to;

                return _to - _from;
            }
            // Moves To to the start plus value, so From 10 and value 5 gives To 15; a sentinel
            // value is stored in To directly, and a sentinel start other than vStart leaves the
            // range unchanged.
            set
            {
                double _from = From;
                if (_from == vStart)
                    _from = 0;
                else if (_from == vEnd || _from == vEnd2 || _from == vAll || _from == vInvalid)
                    return;

                if ( value == vEnd || value== vEnd2 ||value == vAll || value == vStart || value == vInvalid )
                {
                    To = value;
                    return;
                }

                To = _from + value;
            }
        }

        public static DSRange ReverseRange = DSRange.C(DSRange.vStart, DSRange.vEnd, -1d);
        public static DSRange AllRange = DSRange.C(DSRange.vStart, DSRange.vEnd, 1d);
        public static DSRange EmptyRange = DSRange.C(0,0,1);
        public static DSRange InvalidRange = DSRange.C(vInvalid, vInvalid, 1);

        public static DSRange C(double from_index, double to_index, double step = 1)
        {
            return new DSRange() { From = from_index, To = to_index, Step = step };
        }

        public static DSRange Seconds(double from_sec, double to_sec)
        {
            return new DSRange() { From = from_sec, To = to_sec, Units = 2, Step = 1 };
        }

        /// <summary>
        /// One-element range: C(4) is [4,5) with step 1.
        /// </summary>
        public static DSRange C(long index)
        {
            return new DSRange() { From = index, To = index + 1, Step = 1 };
        }
        
        /// <summary>
        /// True only for a start of vStart or 0, an end of vEnd, vEnd2 or vAll, and step 1, so the
        /// whole range reversed with step -1 does not count; Add relies on this to skip
        /// composition.
        /// </summary>
        public bool IsAll
        {
            get
            {
                if (From == DSRange.vStart || From == 0)
                {
                    if (To == DSRange.vEnd || To == DSRange.vEnd2 || To == DSRange.vAll)
                    {
                        return(Step == 1);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Maps only the four names sReverse, sEmpty, sAll and sInvalid, each to its shared static
        /// instance, so changing a field of the result changes it for every later conversion; any
        /// other text, including a different letter case, gives null.
        /// </summary>
        public static implicit operator DSRange(string d)
        {
            if (d == null)
                return null;
            switch (d)
            {
                case sReverse:      return ReverseRange;
                case sEmpty:        return EmptyRange;
                case sAll:          return AllRange;
                case sInvalid:      return InvalidRange;
                default:            break;
            }
            return null;
        }

        /// <summary>
        /// Only time units (codes 2 to 7) convert; any other range is returned as the same object,
        /// not a copy. A zero frequency falls back to the range's own Frequency, and real bounds
        /// are multiplied by frequency times GetUnitCoeff, e.g. From 2 and To 5 in minutes at
        /// frequency 100 become 12000 and 30000.
        /// </summary>
        public DSRange GetRangeIndex( double frequency=0)
        {
            DSRange d = this;
            if (d == null)
                return null;
            if (d.Units >= 2 && d.Units <= 7)
            {
                if (frequency == 0)
                    frequency = d.Frequency;
                DSRange r = new DSRange();
                // The subtype is kept so a DSPosition or DSDuration converts to the same kind.
                if (d is DSPosition) r = new DSPosition();
                if (d is DSDuration) r = new DSDuration();
                r.From = d.From;
                if (r.From != 0 && r.From != DSRange.vStart && r.From != DSRange.vEnd && r.From != DSRange.vEnd2 && r.From != DSRange.vInvalid && r.From != DSRange.vAll)
                {
                    r.From *= ((double)frequency * GetUnitCoeff(d.Units));
                }
                r.To = d.To;
                if (r.To != DSRange.vStart && r.To != DSRange.vEnd && r.To != DSRange.vEnd2 && r.To != DSRange.vInvalid && r.To != DSRange.vAll)
                {
                    r.To *= ((double)frequency * GetUnitCoeff(d.Units));
                }
                r.Step = d.Step;
                r.OffsetOutputIndex = d.OffsetOutputIndex;
                r.Units = DSUnits.UnitsIndex;
                return r;
            }
            else
                return d;
        }

        /// <summary>
        /// The reverse of GetRangeIndex: time-unit ranges come back as the same object, and
        /// anything else is read as sample indices and divided by frequency alone, with Units set
        /// to UnitsSec; e.g. From 500 and To 1000 at frequency 250 give 2 and 4.
        /// </summary>
        public DSRange GetRangeTime(double frequency = 0)
        {
            DSRange d = this;
            if (d == null)
                return null;
            if (d.Units >= 2 && d.Units <= 7)
                return d;
            else
            {
                if (frequency == 0)
                    frequency = d.Frequency;
                DSRange r = new DSRange();
                if (d is DSPosition) r = new DSPosition();
                if (d is DSDuration) r = new DSDuration();
                r.From = d.From;
                if (r.From != 0 && r.From != DSRange.vStart && r.From != DSRange.vEnd && r.From != DSRange.vEnd2 && r.From != DSRange.vInvalid && r.From != DSRange.vAll)
                {
                    r.From /= ((double)frequency);
                }
                r.To = d.To;
                if (r.To != DSRange.vStart && r.To != DSRange.vEnd && r.To != DSRange.vEnd2 && r.To != DSRange.vInvalid && r.To != DSRange.vAll)
                {
                    r.To /= ((double)frequency);
                }
                r.Step = d.Step;
                r.OffsetOutputIndex = d.OffsetOutputIndex;
                r.Units = DSUnits.UnitsSec;
                return r;
            }
        }

        /// <summary>
        /// Seconds in one unit: 60 for minutes, 3600 for hours, 86400 for days, 31,536,000 for a
        /// 365-day year, 0.001 for milliseconds; index, seconds, position and any unknown code give
        /// 1.
        /// </summary>
        public static double GetUnitCoeff( int units )
        {
            if (units == DSUnits.UnitsIndex || units == DSUnits.UnitsSec || units == DSUnits.UnitsPosition)
                return 1;
            double coeff = 1;
            if (units == DSUnits.UnitsMin)
                coeff = 60;
            else if (units == DSUnits.UnitsDay)
                coeff = 24 * 3600;
            else if (units == DSUnits.UnitsMilliSec)
                coeff = 1 / 1000d;
            else if (units == DSUnits.UnitsHour)
                coeff = 3600;
            else if (units == DSUnits.UnitsYear)
                coeff = 24 * 3600 * 365;
            return coeff;
        }

        /// <summary>
        /// Zero and sentinels become fixed words; other values use double's default formatting,
        /// which follows the current culture, plus a unit suffix (s, min, days, ms, h or y), e.g.
        /// 1.5 in hours gives "1.5h"; index units get no suffix.
        /// </summary>
        public static string ValueToString( double value, int units )
        {
            if (value == 0)
                return "0";
            if (value == vStart)
                return "Start";
            if( value == vEnd )
                return "End";
            if( value == vEnd2 )
                return "End2";
            if( value == vAll )
                return DSRange.sAll;
            if( value == vInvalid )
                return DSRange.sInvalid;

            string s = "" + value;
            if (units == DSUnits.UnitsSec)
                s += "s";
            else if (units == DSUnits.UnitsMin)
                s += "min";
            else if (units == DSUnits.UnitsDay)
                s += "days";
            else if (units == DSUnits.UnitsMilliSec)
                s += "ms";
            else if (units == DSUnits.UnitsHour)
                s += "h";
            else if (units == DSUnits.UnitsYear)
                s += "y";

            return s;
        }

        public static (double, int) ValueFromString(string s)
        {
            if (s == null)
                return ( 0d, DSUnits.UnitsIndex );

            int units = DSUnits.UnitsIndex;
            if (s == "0" || s== DSRange.sEmpty)
                return (0d, DSUnits.UnitsIndex);
            if (s == "Start")
                return (DSRange.vStart, DSUnits.UnitsIndex);
            if (s == "End")
                return (DSRange.vEnd, DSUnits.UnitsIndex);
            if (s == "End2")
                return (DSRange.vEnd2, DSUnits.UnitsIndex);
            if (s == DSRange.sAll)
                return (DSRange.vAll, DSUnits.UnitsIndex);
            if (s == DSRange.sInvalid)
                return (DSRange.vInvalid, DSUnits.UnitsIndex);

            // Order matters because later tests match inside earlier words: "days" precedes "day"
            // and "d", and "ms" precedes "s", so "3days" leaves "3" rather than "3s" and "20ms"
            // gives 20 milliseconds.
            if (s.Contains("min"))
            {
                s = s.Replace("min", "");
                units = DSUnits.UnitsMin;
            }
            else if (s.Contains("sec"))
            {
                s = s.Replace("sec", "");
                units = DSUnits.UnitsSec;
            }
            else if (s.Contains("days"))
            {
                s = s.Replace("days", "");
                units = DSUnits.UnitsDay;
            }
            else if (s.Contains("day"))
            {
                s = s.Replace("day", "");
                units = DSUnits.UnitsDay;
            }
            else if (s.Contains("hours"))
            {
                s = s.Replace("hours", "");
                units = DSUnits.UnitsHour;
            }
            else if (s.Contains("hour"))
            {
                s = s.Replace("hour", "");
                units = DSUnits.UnitsHour;
            }
            else if (s.Contains("years"))
            {
                s = s.Replace("years", "");
                units = DSUnits.UnitsYear;
            }
            else if (s.Contains("year"))
            {
                s = s.Replace("year", "");
                units = DSUnits.UnitsYear;
            }
            else if (s.Contains("d"))
            {
                s = s.Replace("d", "");
                units = DSUnits.UnitsDay;
            }
            else if (s.Contains("h"))
            {
                s = s.Replace("h", "");
                units = DSUnits.UnitsHour;
            }
            else if (s.Contains("y"))
            {
                s = s.Replace("y", "");
                units = DSUnits.UnitsYear;
            }
            else if (s.Contains("ms"))
            {
                s = s.Replace("ms", "");
                units = DSUnits.UnitsMilliSec;
            }
            else if (s.Contains("s"))
            {
                s = s.Replace("s", "");
                units = DSUnits.UnitsSec;
            }
            else if (s.Contains("ix"))
            {
                s = s.Replace("ix", "");
                units = DSUnits.UnitsIndex;
            }
            double v = DSConvert.ToDouble(s, 0);

            return (v, units);
        }
    }


    /// <summary>
    /// A single point of a signal: From is the position and To is unused (a range index of a
    /// position always spans one sample).
    /// </summary>
    public class DSPosition : DSRange
    {
        public DSPosition() : base() { }

        /// <summary>
        /// The first sample of a signal.
        /// </summary>
        public static DSPosition StartPosition { get { return new DSPosition() { From = DSRange.vStart }; } }
    }

    public class DSDuration : DSRange
    {
        public DSDuration() : base() { }
        public DSDuration( double d, int t = DSUnits.UnitsIndex) : base()
        {
            Duration = d;
            Units = t;
        }

        /// <summary>
        /// The length lives in To with From pinned at 0, so setting Duration also resets From, and
        /// reading it returns To whatever From holds.
        /// </summary>
        public override double Duration { get => To; set { From = 0; To = value; } }

        public static DSDuration AllDuration = DSDuration.C(DSRange.vAll);
        public static DSDuration EmptyDuration = DSDuration.C(0);
        public static DSDuration InvalidDuration = DSDuration.C(DSRange.vInvalid);

        public static DSDuration C(long index)
        {
            return new DSDuration() { Duration = index };
        }
        public static DSDuration Seconds(double position_sec)
        {
            return new DSDuration() { Duration = position_sec, Units = DSUnits.UnitsSec };
        }

        public static implicit operator string(DSDuration d)
        {
            if (d == null)
                return null;
            return d.ToString();
        }
        /// <summary>
        /// Text goes through FromString, so "5s" becomes 5 in seconds units and ToString writes it
        /// back the same way; the numeric conversions below always produce index units.
        /// </summary>
        public static implicit operator DSDuration(string d)
        {
            if (d == null)
                return null;
            return DSDuration.FromString(d);
        }
        public static implicit operator DSDuration(double d)
        {
            return new DSDuration(d,DSUnits.UnitsIndex);
        }
        public static implicit operator DSDuration(double? d)
        {
            if (d == null)
                return null;
            return new DSDuration((double)d,DSUnits.UnitsIndex);
        }

        public static implicit operator DSDuration(int d)
        {
            return new DSDuration((double) d,DSUnits.UnitsIndex);
        }
        public static implicit operator DSDuration(int? d)
        {
            if (d == null)
                return null;
            return new DSDuration((double) d,DSUnits.UnitsIndex);
        }
        /// <summary>
        /// Index and position units truncate Duration to a whole count; codes from UnitsSec to
        /// UnitsYear scale real lengths by frequency times GetUnitCoeff, e.g. 1.5 seconds at
        /// frequency 250 gives 375. Sentinels and other units are truncated unscaled, and a zero
        /// frequency falls back to Frequency.
        /// </summary>
        public long GetIndex(double frequency = 0)
        {
            if (Units == DSUnits.UnitsIndex || Units == DSUnits.UnitsPosition)
                return (long)Duration;

            double dur = Duration;

            if (Units >= DSUnits.UnitsSec && Units<=DSUnits.UnitsYear)
            {
                if (frequency == 0)
                    frequency = Frequency;
                if (dur != DSRange.vStart && dur != DSRange.vEnd && dur != DSRange.vEnd2 && dur != DSRange.vInvalid && dur != DSRange.vAll)
                {
                    dur *= ((double)frequency * DSRange.GetUnitCoeff(Units));
                }
            }
            return (long)dur;
        }

        /// <summary>
        /// Seconds and sentinel lengths come back as stored; other time units are multiplied out to
        /// seconds, e.g. 2 minutes gives 120; anything else is treated as samples and divided by
        /// the frequency, e.g. 500 at 250 gives 2.
        /// </summary>
        public double GetTime(double frequency = 0)
        {
            if (Units == DSUnits.UnitsSec || Duration == DSRange.vStart || Duration == DSRange.vEnd || Duration == DSRange.vEnd2 || Duration == DSRange.vInvalid || Duration == DSRange.vAll)
                return Duration;

            if (Units >= DSUnits.UnitsSec && Units <= DSUnits.UnitsYear)
            {
                return Duration * GetUnitCoeff(Units);
            }

            if (frequency == 0)
                frequency = Frequency;
            return Duration / frequency;
        }

        public override string ToString()
        {
            DSDuration d = this;
            if (d == null)
                return null;

            return DSRange.ValueToString(d.Duration, d.Units);
        }

        public static DSDuration FromString(string s)
        {
            if (s == null)
                return null;
            DSDuration d = new DSDuration();
            (double v, int u) = DSRange.ValueFromString(s);
            d.Duration = v;
            d.Units = u;
            return d;
        }
    }
}
