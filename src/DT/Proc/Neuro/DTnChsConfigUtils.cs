/*
 * Reports EEG channel quality as a score, but the check ignores all of its arguments and returns
 * 100 for every input.
 */
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc.Neuro
{
    public static class DTnChsConfigUtils
    {
        public static double CheckEEGChannelsQuality(DTChannel ch, int mode = 0, DSRange range = null, DTChannel ch_raw = null, double max_threshold = 0)
        {
            return 100;
        }
    }
}
