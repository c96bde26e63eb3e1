/*
 * A multi-device connection with the connected list switched off, so devices are not tracked and
 * the inherited list lookups return nothing. Most connection operations are stubs that return
 * fixed codes. CreateDeviceFactory falls back to a new DTHWMultiDeviceBase, and GetServerDevice
 * resolves a device, or its ConnDevice, to a DTHWMultiDeviceBase. The session context DSC is the
 * input to GetAppContext.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWMultiConnectBase2 : DTHWMultiConnectBase
    {
        public int AutoPlay = 1;

        public DTHWMultiConnectBase2() : base()
        {
            // Set in the constructor so every base-class list path is bypassed from the start.
            this.EnableDeviceListConnected = false;
        }

        public override async Task<int> Initialize()
        {
            return await base.Initialize();
        }

        public override async Task<int> UnInitialize()
        {
            return await base.UnInitialize();
        }

        /// <summary>
        /// A direct connect fails: the status is Disconnected, error is 1 and the result is -1.
        /// </summary>
        public override async Task<int> Connect()
        {
            this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            this.error = 1;
            return -1;
        }
        
        /// <summary>
        /// Does not close devices or call the base disconnect; it only resets the error and the
        /// status.
        /// </summary>
        public async override Task<int> Disconnect()
        {            
            error = 0;
            this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            return 1;
        }

        public async override ValueTask<int> GetDeviceCount()
        {
            var l = await this.GetDevices();

            if (l != null)
            {
                return l.Count;
            }
            return 0;
        }

        public async override ValueTask<DTHWDeviceList> GetDevices()
        {
            return null;
        }
        
        public async override Task<int> DisconnectDevice(IDTHWDevice device, bool fullDisconnect = true)
        {            
            return 0;
        }
        
        public async override Task<int> ConnectAllDevices()
        {            
            return 1;
        }

        public async override Task<int> DisconnectAllDevices()
        {            
            return 1;
        }


        public virtual async Task<int> RecordingStart(IDTHWDevice device, long measurement_id)
        {
            return 0;
        }

        public virtual async Task<int> RecordingStop(IDTHWDevice device)
        {
            return 0;
        }

        /// <summary>
        /// Checks the device itself first, then its ConnDevice, and returns null when neither is a
        /// DTHWMultiDeviceBase.
        /// </summary>
        public virtual DTHWMultiDeviceBase GetServerDevice(IDTHWDevice d)
        {
            if (d == null)
            {
                return null;
            }
            if (d is DTHWMultiDeviceBase)
            {
                return (DTHWMultiDeviceBase)(d);
            }

            if (d.ConnDevice is DTHWMultiDeviceBase)
            {
                return (DTHWMultiDeviceBase)(d.ConnDevice);
            }

            return null;
        }

        /// <summary>
        /// Because the list is disabled, the inherited GetConnectedDevice returns null, so the
        /// result falls through to a new DTHWMultiDeviceBase.
        /// </summary>
        public override IDTHWDevice CreateDeviceFactory(string code = null, bool close_previous_connection = false)
        {
            if ((code ?? "") != "")
            {
                IDTHWDevice d = GetConnectedDevice(code);

                if (d != null)
                {
                    if (close_previous_connection)
                    {
                        d.CloseConnection();
                    }
                    return d;
                }
            }

            return new DTHWMultiDeviceBase();
        }

        public override IDTHWDevice GetDefaultDevice()
        {
            return null;
        }

        public virtual IDSSessionContext DSC { get; set; }

        /// <summary>
        /// Resolves the application context from DSC through MivoNexContext.G.
        /// </summary>
        public virtual MivoNexContext GetAppContext()
        {
            return MivoNexContext.G(DSC);
        }
    }
}
