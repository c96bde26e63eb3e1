/*
 * Android Bluetooth LE device record that the BLE connection class drives: it holds the
 * BluetoothDevice, its GATT handle and callback, and the readings in Data. Code is taken from the
 * device address. IsConnected checks the stored status and also that the device and GATT callback
 * are present, so a status left at Connected after either is cleared reads as disconnected.
 */
using Android.Bluetooth;

using GALRALIX.DT.Lib2.Collect;

using GALRALIX.Lib.Utils;


using Xamarin.Forms.Internals;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWBluetoothLEDevice : IDTHWStreamDevice
    {
        public DTHWConnectionStatus ConnectionStatus { get; set; } = DTHWConnectionStatus.Disconnected;
        public DTHWConnect Conn { get; set; } = null;
        public DTHWBluetoothLEDeviceInfo Data;
        public virtual object DeviceHandler
        {
            get => mDevice;
            set => mDevice = (BluetoothDevice)value;
        }
        /// <summary>
        /// Derived from mDevice.Address, or empty when no device is set; the setter discards
        /// values, so assigning Code, as Dispose does, leaves it unchanged.
        /// </summary>
        public virtual string Code
        {
            get
            {
                if (mDevice == null)
                {
                    return "";
                }
                return mDevice.Address;
            }
            set { }

        }

        public string sServiceUUID = "";
        public string sDeviceName = "";
        public BluetoothDevice mDevice;
        public BluetoothGatt mBluetoothGatt;
        internal DTHWBluetoothLEConnect.DTHWBluetoothLEDeviceCallback bGattCallback;

        public State mDeviceConnectionState;

        string name;
        /// <summary>
        /// A name set explicitly wins; until then the Bluetooth device's own name is returned, or
        /// null when there is no device.
        /// </summary>
        public virtual string Name { get { if (name == null) return mDevice?.Name; return name; } set => name = value; }
        public virtual string Code1 { get; set; }
        public virtual IDTHWDevice ConnDevice { get => this; set { } }

        public virtual object ContentHandler { get; set; }
        /// <summary>
        /// When a DTHWBluetoothLEConnect owns this device, it is asked to release the device first.
        /// The service UUID and the Data readings are then cleared and the device is detached from
        /// the connection.
        /// </summary>
        public virtual void CloseConnection()
        {
            if (Conn != null)
            {
                if (Conn is DTHWBluetoothLEConnect)
                {
                    ((DTHWBluetoothLEConnect)Conn).CloseDevice(this);
                }
            }
            sServiceUUID = "";

            Data.Manufacturer = "";
            Data.Name = "";
            Data.BodySensorLocation = "";
            Data.HeartRate = 0;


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

        /// <summary>
        /// Returns -1 in every case, the same value the RF device returns when it has no open
        /// socket.
        /// </summary>
        public int GetAvailableBytesToRead()
        {
            return -1;
        }

        /// <summary>
        /// True only when the status is Connected, ConnectedAndRecord or ConnectedAndPaused and
        /// both mDevice and bGattCallback are set. A connected status that fails the second test is
        /// reset to Disconnected as a side effect.
        /// </summary>
        public virtual bool IsConnected()
        {
            int f = -1;
            if (ConnectionStatus == DTHWConnectionStatus.Connected || ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord || ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused)
            {
                f = 1;
            }

            if (mDevice == null || bGattCallback == null)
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
