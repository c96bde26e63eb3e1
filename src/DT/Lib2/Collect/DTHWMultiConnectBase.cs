/*
 * Manages a connection that holds several devices in DeviceListConnected and matches them by
 * device Code. ConnectDevice can reconnect first, then attaches the device through ConnectDevice1
 * and appends it when its code is not already listed. It then sets the status and raises
 * OnDeviceConnectedEvent and onConnectChange. DisconnectDevice either only closes the device or
 * also removes it from the list, then recomputes the status and raises onDisconnectChange. When
 * EnableDeviceListConnected is false, the list is neither read nor written. GetDevices returns
 * null here, so GetDeviceCount is 0 and ConnectAllDevices returns -1 unless a subclass supplies
 * devices.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWMultiConnectBase : DTHWConnect
    {
        /// <summary>
        /// Null when no devices are tracked; it is created on the first successful ConnectDevice
        /// and set back to null when the last entry is removed or all devices are disconnected.
        /// </summary>
        public DTHWDeviceList DeviceListConnected;
        /// <summary>
        /// onConnectChange and onDisconnectChange are raised here with the device as sender;
        /// UnInitialize clears all four handlers.
        /// </summary>
        public EventHandler onDeviceFoundChange;
        public EventHandler onDeviceDisperseChange;
        public EventHandler onConnectChange;
        public EventHandler onDisconnectChange;
        /// <summary>
        /// When false, the connected list is bypassed, so lookups return null or -1 and
        /// UpdateConnectionStatus does nothing.
        /// </summary>
        protected bool EnableDeviceListConnected = true;

        public DTHWMultiConnectBase() : base()
        {

        }

        public override async Task<int> Initialize()
        {
            return await base.Initialize();
        }

        public override async Task<int> UnInitialize()
        {
            onDeviceFoundChange = null;
            onDeviceDisperseChange = null;
            onConnectChange = null;
            onDisconnectChange = null;

            return await base.UnInitialize();
        }

        /// <summary>
        /// A plain connect is not supported at this level and returns -1.
        /// </summary>
        public async override Task<int> Connect()
        {
            return -1;
        }

        /// <summary>
        /// The first entry is the earliest-added device still in the list, because removal keeps
        /// the order of the rest.
        /// </summary>
        public override IDTHWDevice GetDefaultDevice()
        {
            if (EnableDeviceListConnected && DeviceListConnected != null && DeviceListConnected.Count > 0)
            {
                return DeviceListConnected[0];
            }
            return null;
        }
        
        public async override Task<int> Disconnect()
        {
            // Devices are closed and the list is dropped before the status is set and the base
            // disconnect runs.
            await this.DisconnectAllDevices();

            this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            return await base.Disconnect();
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

        /// <summary>
        /// Reconnects the default device; when there is none, the status becomes Disconnected and
        /// -1 is returned. The call below always passes true.
        /// </summary>
        public virtual async Task<int> ReconnectDevice(bool rebuildConnection = true)
        {
            IDTHWDevice d = GetDefaultDevice();

            if (d == null)
            {
                this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
                return -1;
            }
            return await ReconnectDevice(d, true);
        }
        
        /// <summary>
        /// This version only rejects null and reports success.
        /// </summary>
        public async override Task<int> ReconnectDevice(IDTHWDevice d, bool rebuildConnection = true)
        {
            if (d == null)
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Returns 1 on success, -1 when the reconnect step fails and -2 when ConnectDevice1 fails;
        /// on failure the list and the status are unchanged.
        /// </summary>
        public async override Task<int> ConnectDevice(IDTHWDevice d, bool rebuildConnection = false)
        {
            IDTHWDevice device = d;
            int connectedidx = -1;

            if (EnableDeviceListConnected && this.DeviceListConnected != null)
            {
                for (int i = 0; i < this.DeviceListConnected.Count; i++)
                {
                    // d must be non-null, since its Code is read here whenever the list exists; if
                    // codes repeat, the last match wins.
                    if (this.DeviceListConnected[i] != null && this.DeviceListConnected[i].Code == device.Code)
                    {
                        connectedidx = i;
                    }
                }
            }
            int ret = 1;
            // With the default false, the reconnect is skipped and ret stays 1.
            if (rebuildConnection)
            {
                ret = await ReconnectDevice(d, rebuildConnection);
            }

            if (ret <= 0)
            {
                return -1;
            }

            ret = await ConnectDevice1(device);

            if (ret <= 0)
            {
                return -2;
            }

            // A device whose code is already listed is not added again, so the list keeps one
            // entry per code and the older object stays in it.
            if (EnableDeviceListConnected && connectedidx < 0)
            {
                if (this.DeviceListConnected == null)
                {
                    this.DeviceListConnected = new DTHWDeviceList();
                }

                this.DeviceListConnected.Add(device);
            }
            this.ConnectionStatus = DTHWConnectionStatus.Connected;

            // The connected hook runs before the onConnectChange handlers.
            this.OnDeviceConnectedEvent(device);

            if (this.onConnectChange != null)
            {
                this.onConnectChange(d, EventArgs.Empty);
            }
            return 1;
        }

        /// <summary>
        /// A null device does nothing and still returns 1.
        /// </summary>
        public async override Task<int> DisconnectDevice(IDTHWDevice d, bool fullDisconnect = true)
        {
            var device = d;

            if (device != null)
            {
                // The close hook is raised before the device is closed.
                this.OnDeviceCloseEvent(d);

                // A partial disconnect closes the device but keeps its list entry, so
                // GetConnectedDevice(code) still finds it.
                if(!fullDisconnect)
                {
                    device.CloseConnection();
                }
                else
                {
                    if (EnableDeviceListConnected && this.DeviceListConnected != null)
                    {
                        int connected = -1;
                        for (int i = 0; i < this.DeviceListConnected.Count; i++)
                        {
                            if (this.DeviceListConnected[i] != null && this.DeviceListConnected[i].Code == device.Code)
                            {
                                connected = i;
                            }
                        }
                        if (connected >= 0)
                        {
                            // Removing the only entry sets the list to null rather than leaving it
                            // empty, matching the null-means-none handling in the getters.
                            if (this.DeviceListConnected.Count <= 1)
                            {
                                this.DeviceListConnected = null;
                            }
                            else
                            {
                                this.DeviceListConnected.RemoveAt(connected);
                            }
                        }
                    }

                    device.CloseConnection();
                    // This clears only the local variable; the caller's reference and the sender d
                    // passed to handlers are unaffected.
                    device = null;
                }
                // The status is recomputed from the devices that remain.
                UpdateConnectionStatus();

                if (this.onDisconnectChange != null)
                {
                    this.onDisconnectChange(d, EventArgs.Empty);
                }
            }
            return 1;
        }
        
        /// <summary>
        /// Connects each listed device in order with default arguments and ignores the individual
        /// results. Returns the number of devices attempted, or -1 when GetDevices yields null.
        /// </summary>
        public override async Task<int> ConnectAllDevices()
        {
            DTHWDeviceList devL = await this.GetDevices();

            if (devL != null)
            {
                for (int i = 0; i < devL.Count; i++)
                {
                    await this.ConnectDevice(devL[i]);
                }
                return devL.Count;
            }
            return -1;
        }

        /// <summary>
        /// Closes and nulls each non-null entry, then drops the list; the status ends as
        /// Disconnected even when the list is disabled or absent.
        /// </summary>
        public async override Task<int> DisconnectAllDevices()
        {
            if (EnableDeviceListConnected && this.DeviceListConnected != null)
            {
                for (int i = 0; i < this.DeviceListConnected.Count; i++)
                {
                    if (this.DeviceListConnected[i] != null)
                    {
                        this.DeviceListConnected[i].CloseConnection();
                        this.DeviceListConnected[i] = null;
                    }
                }
                this.DeviceListConnected = null;
            }
            this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            return 1;
        }

        /// <summary>
        /// Derives the status from the list. With no connected device, a connected status becomes
        /// ReadyAndNoDevices. With at least one connected device, a non-connected status becomes
        /// Connected unless it is Searching or Stopping. Example: one listed device whose
        /// IsConnected() is false, while this connection reports connected, gives
        /// ReadyAndNoDevices.
        /// </summary>
        public virtual int UpdateConnectionStatus()
        {
            if (!EnableDeviceListConnected)
            {
                return 1;
            }
            int connected = -1;
            if (this.DeviceListConnected != null)
            {
                for (int i = 0; i < this.DeviceListConnected.Count; i++)
                {
                    if (this.DeviceListConnected[i] != null && this.DeviceListConnected[i].IsConnected())
                    {
                        connected = i;
                        break;
                    }
                }
            }
            if (connected == -1)
            {
                if (IsConnected())
                {
                    this.ConnectionStatus = DTHWConnectionStatus.ReadyAndNoDevices;
                }
            }
            else
            {
                if (!IsConnected() && this.ConnectionStatus != DTHWConnectionStatus.Searching &&
                    this.ConnectionStatus != DTHWConnectionStatus.Stopping)
                {
                    this.ConnectionStatus = DTHWConnectionStatus.Connected;
                }
            }
            return 1;
        }

        /// <summary>
        /// Counts every list entry, including closed or null ones.
        /// </summary>
        public virtual int GetConnectedDeviceCount()
        {
            if (EnableDeviceListConnected && this.DeviceListConnected != null)
            {
                return this.DeviceListConnected.Count;
            }
            return 0;
        }
        public virtual DTHWDeviceList GetConnectedDevices()
        {
            if (!EnableDeviceListConnected)
            {
                return null;
            }
            return this.DeviceListConnected;
        }
        /// <summary>
        /// The index is not range-checked and goes straight to the list indexer.
        /// </summary>
        public virtual IDTHWDevice GetConnectedDevice(int index)
        {
            if (!EnableDeviceListConnected)
            {
                return null;
            }
            if (this.DeviceListConnected == null)
            {
                return null;
            }
            return this.DeviceListConnected[index];
        }
        /// <summary>
        /// Returns the last index whose Code equals code, or -1 when nothing matches or the list is
        /// disabled or null.
        /// </summary>
        public virtual int GetConnectedDeviceIndex(string code)
        {
            if (!EnableDeviceListConnected)
            {
                return -1;
            }
            if (this.DeviceListConnected == null)
            {
                return -1;
            }
            int connected = -1;
            for (int i = 0; i < this.DeviceListConnected.Count; i++)
            {
                if (this.DeviceListConnected[i] != null && this.DeviceListConnected[i].Code == code)
                {
                    connected = i;
                }
            }
            return connected;
        }

        /// <summary>
        /// Uses the same last-match search as GetConnectedDeviceIndex but returns the entry itself.
        /// </summary>
        public virtual IDTHWDevice GetConnectedDevice(string code)
        {
            if (!EnableDeviceListConnected)
            {
                return null;
            }
            if (this.DeviceListConnected == null)
            {
                return null;
            }
            int index = -1;
            for (int i = 0; i < this.DeviceListConnected.Count; i++)
            {
                if (this.DeviceListConnected[i] != null && this.DeviceListConnected[i].Code == code)
                {
                    index = i;
                }
            }
            if (index >= 0)
            {
                return this.DeviceListConnected[index];
            }
            return null;
        }

        /// <summary>
        /// A plain cast: null gives null, and an IDTHWData that is not a DTHWData throws
        /// InvalidCastException.
        /// </summary>
        public virtual DTHWData GetHWData(IDTHWData da)
        {
            return (DTHWData)da;
        }

        /// <summary>
        /// A null or empty string counts as success without sending anything; the size comes from
        /// the string length.
        /// </summary>
        public virtual int SendString(string s)
        {
            if (s == null || s.Length <= 0)
            {
                return 1;
            }
            DTHWData b = new DTHWData();
            b.data = DSConvert.StringToASCIIByteArray(s);
            b.size = (uint)s.Length;

            return Send(b);
        }

        /// <summary>
        /// Null is returned for a non-positive waitallchars or maxchars, a failed receive or an
        /// empty result. Example: waitallchars 4 allocates 4 bytes, asks Receive for 4, and
        /// converts b.size bytes as set after the receive.
        /// </summary>
        public virtual string ReceiveString(int timeout, int waitallchars, int maxchars)
        {
            if (waitallchars <= 0 || maxchars <= 0)
            {
                return null;
            }
            if (maxchars < waitallchars)
            {
                maxchars = waitallchars;
            }
            DTHWData b = new DTHWData();
            b.data = new byte[waitallchars];
            b.size = (uint)waitallchars;

            int r = Receive(b, timeout, waitallchars);

            if (r <= 0 || b.size <= 0)
            {
                return null;
            }
            return DSConvert.GetASCIIString(b.data, 0, (int)b.size, true);
        }

        /// <summary>
        /// Returns the connected device with that code and can close its connection first; an empty
        /// or null code, or no match, gives null, because this version creates nothing.
        /// </summary>
        public virtual IDTHWDevice CreateDeviceFactory(string code = null, bool close_previous_connection = false)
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

            return null;
        }

        /// <summary>
        /// Marks the device connected and binds it to this connection; ConnectDevice calls it after
        /// any reconnect step.
        /// </summary>
        public async virtual Task<int> ConnectDevice1(IDTHWDevice d)
        {
            var device = d;

            if (device == null)
            {
                return -1;
            }

            device.ConnectionStatus = DTHWConnectionStatus.Connected;
            device.Conn = this;
            return 1;
        }

    }
}
