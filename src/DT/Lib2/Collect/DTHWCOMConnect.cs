/*
 * Serial-port connection on DTHWMultiConnectBase whose working paths keep statuses and links in
 * step. ConnectDevice1 marks a DTHWCOMDevice Connected and ties it to this connection,
 * UpdateConnectionStatus derives this connection's status from its connected-device list, and
 * Disconnect closes every device and the two held streams. The Connect overloads, GetDevices and
 * the Send and Receive methods return -1 or null without touching a port. Lookup and creation
 * follow the Bluetooth connection's rules.
 */
using GALRALIX.Lib.Utils;

using System;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWCOMConnect : DTHWMultiConnectBase
    {
        public bool do_log = false;

        /// <summary>
        /// Two streams held by the connection; in the code here only Disconnect uses them, closing
        /// and releasing them.
        /// </summary>
        System.IO.Stream ifs = null;
        System.IO.Stream ifs1 = null;

        public DTHWCOMConnect()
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

        public override async Task<int> Connect()
        {
            return -1;
        }
        public async Task<IDTHWDevice> Connect(int com_port, int baudRate)
        {
            return await Connect(com_port, baudRate, 0, 8, 1, 0, 0);
        }

        public async Task<IDTHWDevice> Connect(int com_port, int baudRate, int parity = 0, int bit = 8, int stopBits = 1, int enableDtrRts = 0, int handshake = 0)
        {
            return null;
        }

        public async Task<int> Connect(IDTHWDevice d, int baudRate, int parity = 0, int bit = 8, int stopBits = 1, int enableDtrRts = 0, int handshake = 0)
        {
            DTHWCOMDevice dcom = GetCOMDevice(d);

            return -1;
        }

        /// <summary>
        /// Devices are disconnected before the streams close. Close errors are swallowed and both
        /// fields are cleared either way, so a second call finds nothing to close.
        /// </summary>
        public override async Task<int> Disconnect()
        {
            await DisconnectAllDevices();

            try
            {
                if (ifs != null)
                {
                    ifs.Close();
                    ifs.Dispose();
                }
                if (ifs1 != null)
                {
                    ifs1.Close();
                    ifs1.Dispose();
                }
            }
            catch
            {

            }
            ifs = null;
            ifs1 = null;

            ConnectionStatus = DTHWConnectionStatus.Disconnected;
            return await base.Disconnect();
        }

        public override async ValueTask<int> GetDeviceCount()
        {
            return await base.GetDeviceCount();
        }

        public override async ValueTask<DTHWDeviceList> GetDevices()
        {
            return null;
        }

        /// <summary>
        /// Touches no port: a rebuild only resets the device status to Disconnected. Returns 1 for
        /// any COM device and -1 when the argument is not one.
        /// </summary>
        public override async Task<int> ReconnectDevice(IDTHWDevice d, bool rebuildConnection = true)
        {
            DTHWCOMDevice dcom = GetCOMDevice(d);
            if (dcom == null)
            {
                return -1;
            }
            if (rebuildConnection)
            {
                dcom.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            }
            return 1;
        }

        /// <summary>
        /// Finds the first device in DeviceListConnected that reports connected. With none, a
        /// connection that still reports connected is set to Disconnected. With one, a connection
        /// that does not report connected is set to Connected, unless it is Searching or Stopping.
        /// For example, [null, a Disconnected device, a Connected device] gives es = 2. The result
        /// is 1 in every case.
        /// </summary>
        public override int UpdateConnectionStatus()
        {
            int es = -1;
            if (DeviceListConnected != null)
            {
                for (int i = 0; i < DeviceListConnected.Count; i++)
                {
                    if (DeviceListConnected[i] != null)
                    {
                        // Devices of other types in the list, such as DTHWBTDevice, may reset
                        // their own status during this call.
                        if (DeviceListConnected[i].IsConnected())
                        {
                            es = i;
                            break;
                        }
                    }
                }
            }
            if (es == -1)
            {
                if (IsConnected())
                {
                    ConnectionStatus = DTHWConnectionStatus.Disconnected;
                    return 1;
                }
            }
            else
            {
                if (!IsConnected())
                {
                    if (ConnectionStatus == DTHWConnectionStatus.Searching || ConnectionStatus == DTHWConnectionStatus.Stopping)
                    {

                    }
                    else
                    {
                        ConnectionStatus = DTHWConnectionStatus.Connected;
                    }
                }

            }

            return 1;
        }

        public override int GetAvailableBytesToRead(IDTHWDevice d)
        {
            DTHWCOMDevice dcom = GetCOMDevice(d);

            return -2;
        }

        public override int Receive(IDTHWDevice d, IDTHWData da, int timeout = -1, int waitallchars = -1)
        {
            DTHWCOMDevice dcom = GetCOMDevice(d);
            DTHWData data = GetHWData(da);

            return -1;
        }

        public override async ValueTask<int> ReceiveAsync(IDTHWDevice d, IDTHWData da, int timeout = -1, int waitallchars = -1)
        {
            DTHWCOMDevice dcom = GetCOMDevice(d);
            DTHWData data = GetHWData(da);

            return -1;
        }

        public override int Send(IDTHWDevice d, IDTHWData da)
        {
            DTHWCOMDevice dcom = GetCOMDevice(d);
            DTHWData data = GetHWData(da);

            return -1;
        }

        public override async ValueTask<int> SendAsync(IDTHWDevice d, IDTHWData da)
        {
            DTHWCOMDevice dcom = GetCOMDevice(d);
            DTHWData data = GetHWData(da);

            return -1;
        }

        //连接设备
        public async override Task<int> ConnectDevice1(IDTHWDevice d)
        {
            // No port is opened: the device is only marked Connected and linked to this
            // connection, which is what UpdateConnectionStatus and IsConnected later read. Returns
            // -1 for a non-COM argument.
            DTHWCOMDevice dcom = GetCOMDevice(d);
            if (dcom == null)
            {
                return -1;
            }

            //创建新的连接
            dcom.ConnectionStatus = DTHWConnectionStatus.Connected;
            dcom.Conn = this;

            return 1;
        }

        //获得COMDevice对象
        public virtual DTHWCOMDevice GetCOMDevice(IDTHWDevice d)
        {
            // Same rule as the Bluetooth lookup: the record itself or a wrapper whose ConnDevice
            // is a DTHWCOMDevice, else null.
            if (d == null)
            {
                return null;
            }
            if (d is DTHWCOMDevice)
            {
                return (DTHWCOMDevice)d;
            }
            if (d.ConnDevice is DTHWCOMDevice)
            {
                return (DTHWCOMDevice)d.ConnDevice;
            }
            return null;
        }

        /// <summary>
        /// Reuses a connected record with the same non-empty code, closing it first when asked;
        /// otherwise returns a new DTHWCOMDevice with no code.
        /// </summary>
        public override IDTHWDevice CreateDeviceFactory(string code = null, bool close_previous_connection = false)
        {
            if ((code ?? "") != "")
            {
                IDTHWDevice d = GetConnectedDevice(code);
                if (d != null)
                {
                    if(close_previous_connection)
                    {
                        d.CloseConnection();

                    }
                    return d;
                }
            }
            return new DTHWCOMDevice();
        }
    }

}
