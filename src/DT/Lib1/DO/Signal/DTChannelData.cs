/*
 * Double-valued one-dimensional channel data; both constructors simply pass through to the
 * inherited double specialization.
 */
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    public class DTChannelData : DTChannelData1DDouble
    {
        #region constructors
        public DTChannelData() { }

        public DTChannelData(long l) : base(l) { }

        #endregion

        // ----------------------------------------------------------------------------
    }
}
