/*
 * Defines a collector that sets its data transfer type to 1 and exposes a DataChanged event, plus
 * a device class for transferred files that only forwards to its base. Subscribers are held in one
 * private delegate. OnDataChanged invokes it with the collector as sender, and Dispose drops it
 * before base cleanup.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.HW;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTTransferBase : DTCollectBase
    {
        #region [Property, Event]

        public long dataSize;

        private EventHandler onData;

        #endregion

        #region [초기화]
        public DTTransferBase(IDSContext c)
            : base(c)
        {
            // Both constructors set DataTransferType to 1 after the base constructor has run.
            DataTransferType = 1;
        }

        public DTTransferBase(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co)
            : base(c, conn1, co)
        {
            DataTransferType = 1;
        }
        #endregion

        #region [측정]

        public override async Task<DTHWCollectDeviceArrayList> DoCollect()
        {
            return null;
        }
        #endregion

        public override void Dispose()
        {
            // Clearing the delegate releases every subscriber, so none is called or kept
            // referenced after disposal.
            onData = null;
            base.Dispose();
        }

        #region [DataChanged]

        public event EventHandler DataChanged
        {
            add { onData += value; }
            remove { onData -= value; }
        }

        protected virtual void OnDataChanged(EventArgs e)
        {
            // The null check makes raising the event a no-op when nobody is subscribed.
            if (onData != null)
                onData(this, e);
        }
        #endregion

        #region [Private]

        private DTHWDeviceTransferFile GetDevice(int k)
        {
            // The cast throws InvalidCastException if the device at index k is not a
            // DTHWDeviceTransferFile.
            DTHWDeviceTransferFile d1 =
                (DTHWDeviceTransferFile)Devices[k];
            return d1;
        }
        #endregion

    }

    public class DTHWDeviceTransferFile : DTHWCollectDevice
    {
        #region [초기화]
        public DTHWDeviceTransferFile()
            : base()
        {
        }
        public DTHWDeviceTransferFile(DTSignal s)
            : base(s)
        {
        }

        public DTHWDeviceTransferFile(string code)
            : base(code)
        {
        }
        #endregion

        #region [Clear]

        public override void Clear()
        {
            base.Clear();
        }
        #endregion
        
    }
}
