/*
 * A collect device that carries reconnect bookkeeping (last data time, last reconnect time,
 * failure count and a client flag) and copies most of it in DoCopy.
 */
using System.Linq;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Net;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWMultiDeviceBase : DTHWCollectDevice
    {
        public DSDateTime DataDeviceLast1;
        public DSDateTime LastReConnect;
        public int ConnectFailures;
        public bool IsHWClient = true;

        public DTHWMultiDeviceBase() : base()
        {
        }

        public DTHWMultiDeviceBase(DTSignal s) : base(s)
        {
        }

        public DTHWMultiDeviceBase(string code) : base(code)
        {
        }

        /// <summary>
        /// A null source is ignored. The extra fields are copied only from another
        /// DTHWMultiDeviceBase, and ConnectFailures is not copied.
        /// </summary>
        public override void DoCopy(DTHWCollectDevice from)
        {
            if (from == null)
            {
                return;
            }

            base.DoCopy(from);

            if (from is DTHWMultiDeviceBase)
            {
                var mdfrom = (DTHWMultiDeviceBase)from;

                this.DataDeviceLast1 = mdfrom.DataDeviceLast1;
                this.LastReConnect = mdfrom.LastReConnect;
                this.IsHWClient = mdfrom.IsHWClient;
            }
        }
    }
}
