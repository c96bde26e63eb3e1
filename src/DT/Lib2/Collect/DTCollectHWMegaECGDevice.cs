/*
 * Holds per-device collection state: the failure counter m and two sample indices, with kksize1
 * counting received frames and kksize the write index derived from it, all reset by Clear.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO.Ch;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.SignalProcessing;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTCollectHWMegaECGDevice : DTHWCollectDevice
    {
        //signal processing
        public int m = 0; //cpt
        public int kksize = 0; //cpt
        public int kksize1 = 0; //cpt
        //data acq
        public int channels = 5;

        public override void Clear()
        {

            base.Clear();
            m = 0; //cpt
            kksize = 0; //cpt
            kksize1 = 0; //cpt
        }
    }
}
