/*
 * Holds one set of calibration values and converts it to and from a single pipe-separated text
 * line. ToString writes ten fields in a fixed order, and FromString reads them back by position,
 * so the two methods must keep the same order.
 */
using GALRALIX.Lib.Utils;
using System;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTCollectQHW4CalibrationParams
    {
        public int Type = 1; // 0-Profile, 1-Single 
        public double Shift = 0.0f;
        public double ShiftR = 0.0f; // 2024-07-01
        public double ShiftI = 0.0f; // 2024-07-01
        public double PhaseShift = 0.0f;
        public double Resistance = 0.0f;
        public double Reactance = 0.0f;
        public double Resistance1 = 0.0f;
        public double Reactance1 = 0.0f;
        public double Gain = 1.0f;

        /// <summary>
        /// The text order is Type, Gain, Shift, PhaseShift, Resistance, Reactance, Resistance1,
        /// Reactance1, ShiftR, ShiftI, which is not the declaration order; a string with only the
        /// first eight fields still parses and leaves ShiftR and ShiftI at 0.
        /// </summary>
        public override string ToString()
        {
            return Type.ToString() + "|" + Gain.ToString() + "|" + Shift.ToString() + "|" + PhaseShift.ToString() + "|" +
                Resistance.ToString() + "|" + Reactance.ToString() + "|" + Resistance1.ToString() + "|" + Reactance1.ToString() + "|" +
                ShiftR.ToString() + "|" + ShiftI.ToString();
        }
        /// <summary>
        /// Returns null for a null or empty string; any field missing from the end keeps its
        /// default, e.g. "0|2.5" gives Type 0, Gain 2.5 and every other value 0.
        /// </summary>
        public static DTCollectQHW4CalibrationParams FromString(string s)
        {
            if (s == null || s == "")
                return null;

            DTCollectQHW4CalibrationParams x = new DTCollectQHW4CalibrationParams();

            string[] ss = s.Split('|');
            if (ss != null && ss.Length > 0)
                x.Type = DSConvert.ToInt(ss[0]);
            if (ss != null && ss.Length > 1)
            {
                x.Gain = DSConvert.ToDouble(ss[1]);
            }

            if (ss != null && ss.Length > 2)
                x.Shift = DSConvert.ToDouble(ss[2]);
            if (ss != null && ss.Length > 3)
                x.PhaseShift = DSConvert.ToDouble(ss[3]);
            if (ss != null && ss.Length > 4)
                x.Resistance = DSConvert.ToDouble(ss[4]);
            if (ss != null && ss.Length > 5)
                x.Reactance = DSConvert.ToDouble(ss[5]);

            if (ss != null && ss.Length > 6)
                x.Resistance1 = DSConvert.ToDouble(ss[6]);
            if (ss != null && ss.Length > 7)
                x.Reactance1 = DSConvert.ToDouble(ss[7]);
            
            if (ss != null && ss.Length > 8)
                x.ShiftR = DSConvert.ToDouble(ss[8]);
            if (ss != null && ss.Length > 9)
                x.ShiftI = DSConvert.ToDouble(ss[9]);

            return x;
        }

    }

}
