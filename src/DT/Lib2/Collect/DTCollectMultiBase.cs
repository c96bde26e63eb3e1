/*
 * Adds per-device control to a continuous data collector. Both constructors switch the data
 * transfer type to continuous. The signal-based Restart, ReConnect and Pause overloads look up the
 * device with GetDevice, cast it, and forward to the matching device overload, returning -1 when
 * no device is found. The device overloads and the connection open and close methods are virtual
 * and here only report 1, leaving the real work to a derived class. Start in both forms goes
 * through ReConnect.
 */
using GALRALIX.DT.Lib1.DO.Signal;
using System;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTCollectMultiBase : DTCollectBase2
    {
        protected int new_data_count = 0;

        public long devicesRefreshLast = 0, devicesDataRefreshLast = 0, eventRefreshLast = 0, eventSettingsRefreshLast = 0;
        /// <summary>
        /// MAX DEVICES ON APP
        /// </summary>
        public const int MAX_DEVICES = 64;

        public bool PauseIfBackground = false;

        public DTCollectMultiBase(GALRALIX.Lib.Ctrl.IDSContext c) : base(c)
        {
            DataTransferType = DTCollectDataTransferType.Continuous;
        }

        public DTCollectMultiBase(GALRALIX.Lib.Ctrl.IDSContext c, DTHWConnect conn1, GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase co) :
            base(c, conn1, co)
        {
            DataTransferType = DTCollectDataTransferType.Continuous;
        }

        public virtual async Task<int> Restart(DTSignal sig)
        {
            // The cast throws InvalidCastException if GetDevice returns a device of another type;
            // only a null result reaches the -1 path.
            DTHWMultiDeviceBase a = (DTHWMultiDeviceBase)GetDevice(sig);
            if (a != null)
                return await Restart(a);

            return -1;
        }
        public virtual async Task<int> ReConnect(DTSignal sig)
        {
            DTHWMultiDeviceBase a = (DTHWMultiDeviceBase)GetDevice(sig);
            if (a != null)
                return await ReConnect(a);
            return -1;
        }
        public virtual async Task<int> Pause(DTSignal sig)
        {
            DTHWMultiDeviceBase a = (DTHWMultiDeviceBase)GetDevice(sig);
            if (a != null)
                return await Pause(a);

            return -1;
        }

        public virtual async Task<int> Start(DTSignal sig)
        {
            // Start has no behaviour of its own, so overriding ReConnect also changes what Start
            // does.
            return await this.ReConnect(sig);
        }

        public virtual async Task<int> Restart(DTHWMultiDeviceBase device)
        {
            return 1;
        }
        public virtual async Task<int> ReConnect(DTHWMultiDeviceBase device)
        {
            return 1;
        }
        public virtual async Task<int> Pause(DTHWMultiDeviceBase device)
        {
            return 1;
        }

        public virtual async Task<int> Start(DTHWMultiDeviceBase device)
        {
            return await this.ReConnect(device);
        }

        public virtual DTHWMultiDeviceBase GetDevice(int k)
        {
            // Returns null while the Devices list is unset; otherwise the entry at index k is cast
            // to the multi-device type.
            if (Devices == null)
                return null;
            return (DTHWMultiDeviceBase)Devices[k];
        }

        public virtual async Task<int> OpenConnections(DTHWMultiConnectBase2 hwConn)
        {
            return 1;

        }

        public virtual async Task<int> CloseConnections(DTHWMultiConnectBase2 hwConn)
        {
            return 1;

        }

    }
}
