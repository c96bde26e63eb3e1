/*
 * Adds public recording-mode and preview fields to the hardware collect device, with no logic of
 * its own attached.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTCameraCollectDeviceBase : DTHWCollectDevice
    {
        public int RecordMode;
        public int LastGoodRecordMode;
        public bool IsPreviewing;
        public DTCameraCollectDeviceBase()
        {
        }
    }
}
