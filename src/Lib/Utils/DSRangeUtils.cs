/*
 * Extension helpers that build a new DSRange from an existing one while keeping the DSPosition or
 * DSDuration subtype: ExtendRange shifts the bounds by time deltas and Copy duplicates the fields.
 */
using Accord.Statistics;
using System.Runtime.CompilerServices;
using System.Timers;
using Accord.Math;
using PCLStorage;
using C1.Android.TouchManager;

namespace GALRALIX.Lib.Utils
{
    public static class DSRangeUtils
    {
        /// <summary>
        /// Deltas are in seconds. For index units they become samples using the channel's frequency
        /// when a channel is given, else the range's own; for time units they are divided by
        /// GetUnitCoeff, e.g. -120 on a minutes range moves a bound by -2. Both deltas zero returns
        /// the same object.
        /// </summary>
        public static DSRange ExtendRange(this DSRange d, double delta_from_sec, double delta_to_sec, IDSChannel ch = null)
        {
            if (d == null)
                return d;
            if (delta_from_sec== 0 && delta_to_sec == 0)
                return d;

            double frq = d.Frequency;
            if (ch != null)
                frq = ch.Frequency;
            DSRange r = new DSRange();
            if (d is DSPosition) r = new DSPosition();
            if (d is DSDuration) r = new DSDuration();
            double ds = delta_from_sec;
            double de = delta_to_sec;

            if( d.Units == DSUnits.UnitsIndex)
            {
                ds = delta_from_sec * frq;
                de = delta_to_sec * frq;
            }
            else
            {
                ds = delta_from_sec / DSRange.GetUnitCoeff(d.Units);
                de = delta_to_sec / DSRange.GetUnitCoeff(d.Units);
            }

            r.From = d.From;
            if (r.From != DSRange.vStart && r.From != DSRange.vEnd && r.From != DSRange.vEnd2 && r.From != DSRange.vInvalid && r.From != DSRange.vAll)
            {
                r.From += ds;
                // Only the start is clamped at 0; the end is shifted with no clamp.
                if (r.From < 0)
                    r.From = 0;
            }
            
            r.To = d.To;
            if (r.To != DSRange.vStart && r.To != DSRange.vEnd && r.To != DSRange.vEnd2 && r.To != DSRange.vInvalid && r.To != DSRange.vAll)
            {
                r.To += de;
            }
            
            r.Step = d.Step;
            r.Units = d.Units;
            // The result records the frequency actually used for the conversion.
            r.Frequency = frq;
            return r;
        }

        public static DSRange Copy(this DSRange d)
        {
            if (d == null)
                return d;
            double frq = d.Frequency;
            DSRange r = new DSRange();
            if (d is DSPosition) r = new DSPosition();
            if (d is DSDuration) r = new DSDuration();

            r.From = d.From;
            r.To = d.To;
            // The IndexMap list is shared with the source, not copied, so changing its contents
            // affects both ranges.
            r.IndexMap = d.IndexMap;
            r.OffsetOutputIndex = d.OffsetOutputIndex;
            r.Step = d.Step;

            r.Units = d.Units;
            r.Frequency = frq;
            return r;
        }

    }

}
