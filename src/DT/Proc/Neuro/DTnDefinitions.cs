/*
 * Supplies EEG bad-signal thresholds: a fixed constant, and a second value read from context
 * properties and cached in a static field.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Proc.Neuro
{
    public static partial class DTnDefinitions
    {
        public const double EEG_BadSignalThreshold = 0.06;

        public static double GetEEGBadSignalThreshold2()
        {
            // Only a positive value counts as cached, so a stored zero or negative value makes
            // every call read the property again.
            if (EEG_BadSignalThreshold2 > 0) return EEG_BadSignalThreshold2;
            string s = MivoNexContext.G().GetPropString(
                                        "REGKEY",
                                        "",
                                        "EEG_BadSignalThreshold2",
                                        "0.110");
            // A null or empty string falls back to 0.11, the same as the lookup's default.
            if ((s != null) && (s != ""))
            {
                EEG_BadSignalThreshold2 = DSConvert.ToDouble(s, 0);
            } else
            {
                EEG_BadSignalThreshold2 = 0.11;
            }
            return EEG_BadSignalThreshold2;
        }
    }
}
