/*
 * Plain record of public fields that pairs a channel group, newly created with each instance, with
 * two integers and a signal reference; it has no logic of its own.
 */
using GALRALIX.DT.Lib1.Const;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.ECQHW;
using GALRALIX.DT.Util;
using GALRALIX.DT.Lib2.Collect;

namespace GALRALIX.DT.Lib2.IO.BMF
{
    public class DTQHWChannelGroupData 
    {
        public DTQHWChannelGroup cg = new DTQHWChannelGroup();
        public int channelgroup_type1;
        public int kksize;
        public GALRALIX.DT.Lib1.DO.Signal.DTSignal signal;
    }
}
