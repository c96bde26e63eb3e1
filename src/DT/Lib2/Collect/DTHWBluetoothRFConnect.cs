/*
 * Classic Bluetooth RFCOMM connection for Android, built on DTHWMultiConnectBase, with
 * DTHWBTDevice as the per-device record holding the socket and its two streams. GetConnect picks a
 * device from the adapter's bonded list by exact name or name prefix. CreateDeviceFactory then
 * wraps it, reusing an already connected record for the same address. OpenDevice creates and
 * connects the socket and fills the streams, and ReconnectDevice calls it and sets the statuses.
 * Send's IsBrokenPipe flag feeds DTHWBTDevice.IsConnected, so a failed write makes the device read
 * as disconnected.
 */
using Android.Bluetooth;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.Hardware.BT;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWBluetoothRFConnect : DTHWMultiConnectBase
    {
        /// <summary>
        /// Cached default adapter used by GetConnect and tried first in OpenDevice and
        /// ReconnectDevice; Disconnect sets it back to null so the next lookup fetches it again.
        /// </summary>
        public BluetoothAdapter adapter;

        public DTHWBluetoothRFConnect()
            : base()
        {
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
        /// An empty name lets GetConnect pick from all bonded devices; returns 1 when a device was
        /// connected and -1 otherwise.
        /// </summary>
        public override async Task<int> Connect()
        {
            IDTHWDevice d = await Connect("");
            if (d == null)
            {
                return -1;
            }
            return 1;
        }


        public override async ValueTask<int> GetDeviceCount()
        {
            return await base.GetDeviceCount();
        }

        /// <summary>
        /// Lists every bonded device as a DTHWBTDevice and raises onDeviceFoundChange for each one
        /// in turn. Returns null, not an empty list, when there is no adapter, the adapter is off,
        /// nothing is bonded or anything in the block throws, so callers must test for null.
        /// </summary>
        public override async ValueTask<DTHWDeviceList> GetDevices()
        {
            DTHWDeviceList l = null;
            try
            {
                BluetoothAdapter adap = BluetoothAdapter.DefaultAdapter;
                if (adap == null)
                {
                    return null;
                }
                if (!adap.IsEnabled)
                {
                    return null;
                }
                adap.StartDiscovery();
                ICollection<BluetoothDevice> list = adap.BondedDevices;
                if (list == null || list.Count <= 0)
                {
                    return null;
                }
                foreach (BluetoothDevice device in list)
                {
                    if (l == null)
                    {
                        l = new DTHWDeviceList();
                    }

                    // Without close_previous_connection, a record already connected at this
                    // address is reused as is, so listing devices does not drop a live link.
                    DTHWBTDevice bd = (DTHWBTDevice)CreateDeviceFactory(device.Address);
                    bd.Device = device;
                    bd.Code = device.Address;
                    l.Add(bd);
                    if (onDeviceFoundChange != null)
                    {
                        onDeviceFoundChange(bd, EventArgs.Empty);
                    }
                }
            }
            catch
            {
                return null;
            }

            return l;
        }


        /// <summary>
        /// Makes two passes over the bonded list, and each pass keeps the last match in enumeration
        /// order. Pass one takes exact name matches, or every device when the name is null or
        /// empty, so the last bonded device wins. Pass two runs only when a name was given and
        /// nothing matched, and takes names starting with it: for "HR" with "HR-100" and "HRM"
        /// bonded, the later of the two is returned. Null means no adapter, adapter off, nothing
        /// bonded, no match or an exception.
        /// </summary>
        public async Task<BluetoothDevice> GetConnect(string deviceName)
        {
            BluetoothDevice bd = null;

            try
            {
                if (adapter == null)
                {
                    adapter = BluetoothAdapter.DefaultAdapter;
                }
                if (adapter == null)
                {
                    return null;
                }
                if (!adapter.IsEnabled)
                {
                    return null;
                }
                adapter.StartDiscovery();
                ICollection<BluetoothDevice> list = adapter.BondedDevices;
                if (list == null || list.Count <= 0)
                {
                    return null;
                }
                foreach (BluetoothDevice device in list)
                {
                    if (device == null)
                    {
                        continue;
                    }
                    if ((deviceName == null) || (deviceName == "") || (deviceName == device.Name))
                    {
                        bd = device;
                    }
                }
                if (bd == null)
                {
                    if ((deviceName != null) && (deviceName != ""))
                    {
                        foreach (BluetoothDevice device in list)
                        {
                            if (device == null)
                            {
                                continue;
                            }
                            if (device.Name == null)
                            {
                                continue;
                            }
                            if (device.Name.IndexOf(deviceName) == 0)
                            {
                                bd = device;
                            }
                        }
                    }
                }
                if (bd == null)
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return null;
            }

            return bd;
        }


        //蓝牙接口
        public async Task<IDTHWDevice> Connect(string deviceName)
        {
            // Resolves the device by name, then gets its record from CreateDeviceFactory with
            // close_previous_connection set, so any link already open to that address is closed
            // before ConnectDevice runs.
            BluetoothDevice device = await GetConnect(deviceName);
            if (device == null)
            {
                return null;
            }
            DTHWBTDevice dv = (DTHWBTDevice)CreateDeviceFactory(device.Address, true);

            dv.Device = device;
            dv.Code = device.Address;
            dv.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            ConnectionStatus = DTHWConnectionStatus.Connected;
            dv.ConnectionStatus = DTHWConnectionStatus.Connected;

            // On failure the record's socket and device are released and the record is left in
            // Error rather than Disconnected. UpdateConnectionStatus then refreshes this
            // connection's status, and the caller gets null.
            if (await ConnectDevice(dv, false) <= 0)
            {
                dv.CloseConnection();

                dv.ConnectionStatus = DTHWConnectionStatus.Error;
                UpdateConnectionStatus();

                return null;
            }

            return dv;
        }

        /// <summary>
        /// Opens an insecure RFCOMM socket to the fixed service UUID and connects it, replacing any
        /// socket the record already holds. Codes: -1 the argument is not a Bluetooth record, -6
        /// socket creation threw, -7 no socket was returned, -8 connecting or reading the streams
        /// threw, -9 a stream is missing, 1 connected. Statuses are left for the caller to set.
        /// </summary>
        public virtual async Task<int> OpenDevice(IDTHWDevice d)
        {
            DTHWBTDevice device = GetBTDevice(d);
            if (device == null)
            {
                return -1;
            }

            // The old socket is closed first, ignoring errors, so reopening does not leave the
            // previous link open.
            if (device.mmSocket != null)
            {
                try
                {
                    device.mmSocket.Close();
                }
                catch
                {
                }
                device.mmSocket = null;
            }

            Java.Util.UUID uuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
            try
            {
                device.mmSocket = device.Device.CreateInsecureRfcommSocketToServiceRecord(uuid);
            }
            catch (Exception e)
            {
                return -6;
            }
            if (device.mmSocket == null)
            {
                return -7;
            }
            DSAsyncHelper.Sleep(200);

            try
            {
                (adapter ?? BluetoothAdapter.DefaultAdapter)?.CancelDiscovery();
                // Discovery is cancelled first because Android's blocking RFCOMM connect is slow
                // or can fail while the adapter is discovering, and both GetConnect and GetDevices
                // start discovery.
                device.mmSocket.Connect();
                device.inStream = device.mmSocket.InputStream;
                device.outStream = device.mmSocket.OutputStream;
            }
            catch (Exception e)
            {
                return -8;
            }

            if (device.inStream == null || device.outStream == null)
            {
                return -9;
            }
            // Clearing the flag is what lets DTHWBTDevice.IsConnected report true once the status
            // is Connected.
            device.IsBrokenPipe = false;

            return 1;
        }

        /// <summary>
        /// Reopens the socket when rebuildConnection is true or the device no longer reads as
        /// connected; otherwise it only marks both statuses Connected. A record with no
        /// BluetoothDevice is resolved from its stored address, or, with no address, from
        /// GetConnect with an empty name. Returns 1 on success, or -1 with this connection set to
        /// Error when nothing could be resolved or opened.
        /// </summary>
        public override async Task<int> ReconnectDevice(IDTHWDevice d, bool rebuildConnection = true)
        {
            DTHWBTDevice device = GetBTDevice(d);
            if (device == null)
            {
                return -1;
            }
            if (rebuildConnection)
            {
                // Forcing Disconnected makes the IsConnected test below fail, so a rebuild always
                // reopens the socket.
                device.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            }

            if (device.IsConnected())
            {
                if (rebuildConnection)
                {
                    if (device.IsConnected())
                    {
                    }
                }
            }
            try
            {
                if ((rebuildConnection) || (!device.IsConnected()))
                {
                    //如果连接没有建连，那么手动建连
                    if (device.Device == null)
                    {
                        BluetoothDevice dv = null;
                        if (!string.IsNullOrEmpty(device.Code))
                        {
                            // A stored address is looked up directly.
                            BluetoothAdapter adap = adapter ?? BluetoothAdapter.DefaultAdapter;
                            if (adap != null)
                            {
                                dv = adap.GetRemoteDevice(device.Code);
                            }
                        }
                        else
                        {
                            string pin = "";
                            dv = await GetConnect(pin);
                        }
                        if (dv != null)
                        {
                            device.Device = dv;
                            device.Code = dv.Address;
                        }
                    }
                    int s1 = -1;
                    if (device.Device != null)
                    {
                        s1 = await OpenDevice(device);
                    }

                    if (s1 <= 0)
                    {
                        ConnectionStatus = DTHWConnectionStatus.Error;
                        UpdateConnectionStatus();

                        return -1;
                    }

                    // The record is tied to this connection only after a successful open.
                    device.Conn = this;
                }
            }
            catch
            {
                ConnectionStatus = DTHWConnectionStatus.Error;
                UpdateConnectionStatus();

                return -1;
            }

            ConnectionStatus = DTHWConnectionStatus.Connected;
            device.ConnectionStatus = DTHWConnectionStatus.Connected;


            return 1;
        }

        /// <summary>
        /// Disconnects every device, drops the cached adapter and marks this connection
        /// Disconnected before the base class finishes.
        /// </summary>
        public override async Task<int> Disconnect()
        {
            await DisconnectAllDevices();

            adapter = null;
            ConnectionStatus = DTHWConnectionStatus.Disconnected;


            return await base.Disconnect();
        }

        /// <summary>
        /// Reports readiness, not a byte count: -1 without an open, connected socket, 1 when any
        /// data is waiting, 0 otherwise.
        /// </summary>
        public override int GetAvailableBytesToRead(IDTHWDevice d)
        {
            DTHWBTDevice dc = GetBTDevice(d);

            if (dc == null || dc.inStream == null || dc.mmSocket == null || !dc.mmSocket.IsConnected)
            {
                return -1;
            }
            if (dc.mmSocket.InputStream.IsDataAvailable())
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Polls up to ten times, appending whatever is available to dd.data after the bytes
        /// already read. It stops once at least waitallchars bytes (1 by default) are in or the
        /// dd.size buffer is full. A timeout of -1 means DefaultReceiveTimeout. Each pause is a
        /// tenth of the timeout, capped at 100: a timeout of 500 gives pauses of 50, and 3000 gives
        /// 100. Returns the count read, -1 when too few bytes arrived, -3 without a live socket and
        /// -2 after a logged exception.
        /// </summary>
        public override int Receive(IDTHWDevice d, IDTHWData da, int timeout = -1, int waitallchars = -1)
        {
            DTHWBTDevice dc = GetBTDevice(d);
            DTHWData dd = GetHWData(da);
            if (timeout == -1)
            {
                timeout = DefaultReceiveTimeout;
            }
            if (waitallchars == -1)
            {
                waitallchars = 1;
            }
            try
            {
                if (dc == null || dc.inStream == null || dc.mmSocket == null || !dc.mmSocket.IsConnected)
                {
                    return -3;
                }
                int maxtimes = 10;
                int waittime = (int)timeout / maxtimes;
                if (waittime > 100)
                {
                    waittime = 100;
                }

                int dsize = (int)dd.size;
                int readcount = 0;
                int readcount1 = 0;
                for (int i = 0; i < maxtimes; i++)
                {
                    if (dc.mmSocket.InputStream.IsDataAvailable())
                    {
                        readcount = dc.inStream.Read(dd.data, readcount1, dsize - readcount1);
                    }
                    else
                    {
                        readcount = 0;
                    }
                    if (readcount > 0)
                    {
                        readcount1 += readcount;
                    }

                    // If waitallchars is larger than the buffer, the full-buffer check ends the
                    // loop instead and the result is -1.
                    if (waitallchars <= readcount1)
                    {
                        break;
                    }
                    else
                    {
                        if (readcount1 >= dsize)
                        {
                            break;
                        }
                    }
                    DSAsyncHelper.Sleep(waittime);
                }

                if (waitallchars > readcount1)
                {
                    return -1;
                }
                return readcount1;
            }
            catch (Exception e)
            {
                DSLog.Log(1, "DTHWBluetoothRFConnect", "Receive()", e);
            }

            return -2;
        }

        /// <summary>
        /// Runs Receive synchronously and wraps its result; SendAsync does the same with Send.
        /// </summary>
        public override async ValueTask<int> ReceiveAsync(IDTHWDevice d, IDTHWData da, int timeout = -1, int waitallchars = -1)
        {
            return Receive(d, da, timeout, waitallchars);
        }

        /// <summary>
        /// Writes exactly dd.size bytes from the start of dd.data and returns that count.
        /// IsBrokenPipe is set when the socket is missing or disconnected (-3) or the write fails
        /// (-1), and cleared on success.
        /// </summary>
        public override int Send(IDTHWDevice d, IDTHWData da)
        {
            DTHWBTDevice dc = GetBTDevice(d);
            DTHWData dd = GetHWData(da);
            try
            {
                if (dc == null || dc.outStream == null || dc.mmSocket == null || !dc.mmSocket.IsConnected)
                {
                    if (dc != null)
                    {
                        dc.IsBrokenPipe = true;
                    }
                    return -3;
                }
                dc.outStream.Write(dd.data, 0, (int)dd.size);
            }
            catch
            {
                dc.IsBrokenPipe = true;
                return -1;

            }

            dc.IsBrokenPipe = false;
            return (int)dd.size;
        }

        public override async ValueTask<int> SendAsync(IDTHWDevice d, IDTHWData da)
        {
            return Send(d, da);
        }

        //获得BTDevice对象
        public virtual DTHWBTDevice GetBTDevice(IDTHWDevice d)
        {
            // Accepts either the record itself or a wrapper whose ConnDevice is one; anything
            // else, or null, gives null, which the callers turn into an error code.
            if (d == null)
            {
                return null;
            }
            if (d is DTHWBTDevice)
            {
                return (DTHWBTDevice)d;
            }
            if (d.ConnDevice is DTHWBTDevice)
            {
                return (DTHWBTDevice)d.ConnDevice;
            }
            return null;
        }

        /// <summary>
        /// With a non-empty code, a record already connected under that code is returned, after its
        /// connection is closed when close_previous_connection is set. Otherwise a fresh
        /// DTHWBTDevice with no code is made, and the caller fills in Device and Code.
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
            return new DTHWBTDevice();
        }
    }

    /// <summary>
    /// Per-device record for an RFCOMM link: the BluetoothDevice, its socket and the socket's two
    /// streams, plus the status that IsConnected checks against them.
    /// </summary>
    public class DTHWBTDevice : IDTHWStreamDevice
    {
        string name;
        public virtual string Code { get; set; }
        public virtual string Code1 { get; set; }
        /// <summary>
        /// Falls back to Code, the device address, when no name has been set.
        /// </summary>
        public virtual string Name { get { if (name == null) return Code; return name; } set => name = value; }

        public Stream inStream = null;
        public Stream outStream = null;
        public BluetoothDevice Device = null;
        public BluetoothSocket mmSocket = null;

        public DTHWConnect Conn { get; set; } = null;
        public DTHWConnectionStatus ConnectionStatus { get; set; } = DTHWConnectionStatus.Disconnected;

        /// <summary>
        /// Starts true, so a new record reads as disconnected until OpenDevice clears it; Send sets
        /// it again when a write fails.
        /// </summary>
        public bool IsBrokenPipe = true;

        public virtual object DeviceHandler { get => Device; set => Device = (BluetoothDevice)value; }
        public virtual object ContentHandler { get; set; }

        public virtual IDTHWDevice ConnDevice { get => this; set { } }

        /// <summary>
        /// Closes the socket, ignoring errors, drops both streams and disposes the BluetoothDevice
        /// wrapper, so a later ReconnectDevice must look the device up again from Code. Dispose
        /// also clears Code, which leaves only the GetConnect fallback.
        /// </summary>
        public virtual void CloseConnection()
        {
            IsBrokenPipe = true;
            if (mmSocket != null)
            {
                try
                {
                    mmSocket.Close();
                }
                catch
                {

                }
            }
            mmSocket = null;
            inStream = null;
            outStream = null;
            if (Device != null)
            {
                Device.Dispose();
                Device = null;
            }

            if (Conn != null)
            {
                Conn = null;
            }
            ConnectionStatus = DTHWConnectionStatus.Disconnected;
        }

        public virtual void Dispose()
        {
            CloseConnection();
            Code = null;
            ConnectionStatus = DTHWConnectionStatus.UnInitializated;
        }

        public int GetAvailableBytesToRead()
        {
            if (inStream == null || mmSocket == null || !mmSocket.IsConnected)
            {
                return -1;
            }
            if (mmSocket.InputStream.IsDataAvailable())
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// True only when the status is one of the three connected states, the socket exists and is
        /// connected, the input stream is set and IsBrokenPipe is clear. A connected status that
        /// fails these checks is reset to Disconnected as a side effect.
        /// </summary>
        public virtual bool IsConnected()
        {
            int f = -1;
            if (ConnectionStatus == DTHWConnectionStatus.Connected || ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord || ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused)
            {
                f = 1;
            }

            if (inStream == null || mmSocket == null || !mmSocket.IsConnected || IsBrokenPipe)
            {
                f = -1;
            }

            if (f <= 0)
            {
                if (ConnectionStatus == DTHWConnectionStatus.Connected || ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord || ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused)
                {
                    ConnectionStatus = DTHWConnectionStatus.Disconnected;
                }
                return false;
            }
            else
            {
                if (ConnectionStatus != DTHWConnectionStatus.Connected && ConnectionStatus != DTHWConnectionStatus.ConnectedAndRecord && ConnectionStatus != DTHWConnectionStatus.ConnectedAndPaused)
                {
                    ConnectionStatus = DTHWConnectionStatus.Connected;
                }
            }

            return true;
        }
    }

}
