/*
 * Connects scan and GATT events from the Android Bluetooth LE stack to the owning
 * DTHWBluetoothLEConnect. Each scan result is added to the connection's found-device list and
 * handed to ConnectBTDevice1, and scan callbacks clear LastScanDate so the next StartScan is not
 * held back by its 12-second guard. A per-device GATT callback turns connection changes, service
 * discovery, reads and notifications into BroadcastUpdate calls tagged with the action strings
 * declared here. On discovery it switches on heart-rate notifications. DeviceHRGattAttributes
 * holds the attribute UUID strings and a small UUID-to-name table.
 */
using System;
using Android.Bluetooth;
using Java.Util;
using System.Collections.Generic;
using static Android.Bluetooth.BluetoothGattCharacteristic;
using GALRALIX.Lib.Utils;
using Android.OS;
using Android.Bluetooth.LE;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTHWBluetoothLEConnect
    {
		/// <summary>
		/// These action strings are only compared by value in BroadcastUpdate to choose a branch,
		/// so a new action needs a matching branch there or it is ignored.
		/// </summary>
		public static readonly string		ACTION_GATT_CONNECTED = "com.xamarin.bluetooth.le.ACTION_GATT_CONNECTED";
		public static readonly string		ACTION_GATT_DISCONNECTED = "com.xamarin.bluetooth.le.ACTION_GATT_DISCONNECTED";
		public static readonly string		ACTION_GATT_SERVICES_DISCOVERED = "com.xamarin.bluetooth.le.ACTION_GATT_SERVICES_DISCOVERED";
		public static readonly string		ACTION_DATA_AVAILABLE = "com.xamarin.bluetooth.le.ACTION_DATA_AVAILABLE";
		public static readonly string		EXTRA_DATA = "com.xamarin.bluetooth.le.EXTRA_DATA";

        /// <summary>
        /// Used as the PostDelayed delay in StartScan, so it is in milliseconds: a scan is stopped
        /// 30 seconds after the latest StartScan call.
        /// </summary>
        public static readonly long         LE_SCAN_PERIOD = 30000;

        // https://www.bluetooth.com/specifications/gatt/services
        // https://www.bluetooth.com/specifications/gatt/characteristics


        public static readonly UUID UUID_HEART_RATE_MEASUREMENT = UUID.FromString(DeviceHRGattAttributes.HEART_RATE_MEASUREMENT);
        public static readonly UUID UUID_MANUFACTURER_NAME_STRING = UUID.FromString(DeviceHRGattAttributes.MANUFACTURER_NAME_STRING);
        public static readonly UUID UUID_BODY_SENSOR_LOCATION = UUID.FromString(DeviceHRGattAttributes.BODY_SENSOR_LOCATION);
        public static readonly UUID UUID_DEVICE_NAME_STRING = UUID.FromString(DeviceHRGattAttributes.DEVICE_NAME_STRING);



        /// <summary>
        /// One instance exists per Connect call and is passed to both StartScan and StopScan on the
        /// LE scanner, so the same object must be used to stop the scan it started.
        /// </summary>
        internal class DTHWBluetoothLEScanCallback : ScanCallback
		{
			DTHWBluetoothLEConnect		conn = null;
			public string				searchServiceUUID = "";
			public string				searchDeviceName = "";

			public DTHWBluetoothLEScanCallback(DTHWBluetoothLEConnect c, string searchServiceUUID1, string searchDeviceName1)
			{
				conn = c;
				searchServiceUUID = searchServiceUUID1;
				searchDeviceName = searchDeviceName1;
			}

			public override void OnBatchScanResults(IList<ScanResult> results)
			{
			    base.OnBatchScanResults(results);
			    DSLog.Log(1, "DTHWBluetoothLEConnect", "DTHWBluetoothLEScanCallback.OnBatchScanResults()", "" + results?.Count);
			}

			public override void OnScanFailed([global::Android.Runtime.GeneratedEnumAttribute] ScanFailure errorCode)
			{
			    base.OnScanFailed(errorCode);
			    DSLog.Log(1, "DTHWBluetoothLEConnect", "DTHWBluetoothLEScanCallback.OnScanFailed()", "" + errorCode);

                // Clearing LastScanDate after a failure lets the next StartScan start a new scan
                // at once instead of returning during the 12-second window.
                if(conn != null)
                {
					conn.LastScanDate = null;
                }
			}

			public override void OnScanResult([global::Android.Runtime.GeneratedEnumAttribute] ScanCallbackType callbackType, ScanResult result)
			{
                // Dispose sets conn to null, so results that arrive after Connect or Disconnect
                // has dropped this callback are ignored.
                if(conn == null)
                {
					return;
                }

                // Any result clears the scan start time. The next StartScan then passes its
                // 12-second guard and its restart check sees a null date.
                conn.LastScanDate = null;

                base.OnScanResult(callbackType, result);

				if (result == null || result.Device == null)
				{
					DSLog.Log(1, "DTHWBluetoothLEConnect", "DiscoveredPeripheral()", "aPeripheral==null");
					return;
				}

				BluetoothDevice		aPeripheral = result.Device;
			    DSLog.Log(1, "DTHWBluetoothLEConnect", "DTHWBluetoothLEScanCallback.OnScanResult()", aPeripheral.Address + ":" + aPeripheral.Name);
				// A device already in the list by Contains is not added again. It is still
				// connected again below.
				if(!conn.DeviceListFounded.Contains(aPeripheral))
				{
					conn.DeviceListFounded.Add(aPeripheral);
				}

				// Every result leads to a connect attempt. For an address already held with a GATT
				// object, ConnectBTDevice reuses that object instead of opening a new one.
				conn.ConnectBTDevice1(aPeripheral);
			}

			/// <summary>
			/// Clears the back-reference first so late scan results return early, and clears
			/// LastScanDate so a following StartScan is not blocked.
			/// </summary>
			public void Dispose()
			{
				if(conn != null)
				{
                    conn.LastScanDate = null;
				}
				conn = null;
				base.Dispose();
			}
		}

        /// <summary>
        /// Created by ConnectBTDevice for each new GATT connection. It holds the device it serves,
        /// so events are always reported against that device.
        /// </summary>
        internal class DTHWBluetoothLEDeviceCallback : BluetoothGattCallback
	    {
		    DTHWBluetoothLEConnect      conn = null;
            DTHWBluetoothLEDevice       device = null;

            public DTHWBluetoothLEDeviceCallback(DTHWBluetoothLEConnect s, IDTHWDevice d)
		    {
			    conn = s;
				// Resolves once: GetBluetoothLEDevice accepts either an LE device or a device
				// whose ConnDevice is one.
				device = conn.GetBluetoothLEDevice(d);
		    }

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
		    {
			    if (gatt == null || conn == null)
			    {
				    return;
			    }

			    string intentAction;

			    switch (newState)
			    {
			    case ProfileState.Connected:
				    {
					    intentAction = ACTION_GATT_CONNECTED;
					    // The state is set before BroadcastUpdate, which marks the whole
					    // connection Connected.
					    device.mDeviceConnectionState = State.Connected;
					    conn.BroadcastUpdate(device, intentAction);
					    // DiscoverServices is called while the log text is built, so discovery
					    // starts here and its result arrives later in OnServicesDiscovered.
					    DSLog.Log(1, "DTHWBluetoothLEConnect", "OnConnectionStateChange()", "DeviceAddress=" + gatt.Device.Address + ":DeviceName=" + gatt.Device.Name + ":Connected to GATT server.");
					    // Attempts to discover services after successful connection.
					    DSLog.Log(1, "DTHWBluetoothLEConnect", "OnConnectionStateChange()", "DeviceAddress=" + gatt.Device.Address + ":DeviceName=" + gatt.Device.Name + ":Attempting to start service discovery:" + device.mBluetoothGatt.DiscoverServices());
                            if(conn.onConnectChange != null)
                            {
							conn.onConnectChange(device, EventArgs.Empty);
                            }
					    break;
				    }
			        case ProfileState.Disconnected:
				    {
						intentAction = ACTION_GATT_DISCONNECTED;
						device.mDeviceConnectionState = State.Disconnected;
					    DSLog.Log(1, "DTHWBluetoothLEConnect", "OnConnectionStateChange()", "DeviceAddress=" + gatt.Device.Address + ":DeviceName=" + gatt.Device.Name + ":Disconnected from GATT server.");
						// The disconnect handler runs before BroadcastUpdate, which closes the
						// device's connection. Handlers therefore still see the device before it
						// is closed.
						if(conn?.onDisconnectChange != null)
						{
							conn.onDisconnectChange(device, EventArgs.Empty);
						}
						conn?.BroadcastUpdate(device, intentAction);
					    break;
				    }
			    }
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
		    {
                if(gatt == null || conn == null)
                {
                    return;
                }

                // A failed discovery is only logged. Nothing is subscribed and the connection
                // status is not changed.
                if (status == GattStatus.Success)
			    {
				    conn.BroadcastUpdate(device, DTHWBluetoothLEConnect.ACTION_GATT_SERVICES_DISCOVERED);
				    DSLog.Log(1, "DTHWBluetoothLEConnect", "DiscoveredService()", "DeviceAddress=" + gatt.Device.Address + ":DeviceName=" + gatt.Device.Name + ":GattStatus=" + status);

				    //notifying Heart ratte characteristic

				    foreach(BluetoothGattService s in gatt.Services)
				    {
					    DSLog.Log(1, "DTHWBluetoothLEConnect", "DiscoveredService() 1", "DeviceAddress=" + gatt.Device.Address + ":DeviceName=" + gatt.Device.Name + ":Service=" + s.Uuid);

					    foreach (BluetoothGattCharacteristic c in s.Characteristics)
					    {
						    DSLog.Log(1, "DTHWBluetoothLEConnect", "DiscoveredService() 2", "DeviceAddress=" + gatt.Device.Address + ":DeviceName=" + gatt.Device.Name + ":Service=" + s.Uuid + ":Characteristic=" + c.Uuid);

						    // Every heart-rate measurement characteristic in every service is
						    // subscribed. SetCharacteristicNotification also asks for a read when
						    // the characteristic is readable.
						    if (c.Uuid?.CompareTo(UUID.FromString(DeviceHRGattAttributes.HEART_RATE_MEASUREMENT)) == 0)
						    {
							    conn.ConnectionStatus = DTHWConnectionStatus.Connected;
							    conn.SetCharacteristicNotification(gatt, c, true);
						    }
					    }
				    }
			    }
			    else
			    {
				    DSLog.Log(1, "DTHWBluetoothLEConnect", "DiscoveredService()", "DeviceAddress=" + gatt.Device.Address + ":DeviceName=" + gatt.Device.Name + ": onServicesDiscovered received: " + status);
			    }
            }

            public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
			{
				if (gatt == null || conn == null)
				{
					return;
				}

				// Only successful reads reach the data path; failed reads are dropped silently.
				if (status == GattStatus.Success)
				{
					conn.BroadcastUpdate(device, DTHWBluetoothLEConnect.ACTION_DATA_AVAILABLE, characteristic);
				}
			}

			public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
			{
				if (gatt == null || conn == null)
				{
					return;
				}

				// Notifications are always forwarded as ACTION_DATA_AVAILABLE, which ends in
				// UpdatedCharacterteristicValue.
				conn.BroadcastUpdate(device, DTHWBluetoothLEConnect.ACTION_DATA_AVAILABLE, characteristic);
			}

			/// <summary>
			/// Called from CloseDevice. Once conn is null, every override above returns early for
			/// events that arrive later.
			/// </summary>
			public void Dispose()
			{
                device = null;
				conn = null;
				base.Dispose();
			}
        }

        /// <summary>
        /// Full 128-bit UUID strings. Values are matched as exact strings in Lookup and parsed with
        /// UUID.FromString elsewhere.
        /// </summary>
        public class DeviceHRGattAttributes
        {
            public static string HEART_RATE_MEASUREMENT = "00002a37-0000-1000-8000-00805f9b34fb";
            public static string CLIENT_CHARACTERISTIC_CONFIG = "00002902-0000-1000-8000-00805f9b34fb";
            public static string BODY_SENSOR_LOCATION = "00002a38-0000-1000-8000-00805f9b34fb";
            public static string MANUFACTURER_NAME_STRING = "00002a29-0000-1000-8000-00805f9b34fb";
            public static string DEVICE_NAME_STRING = "00002a00-0000-1000-8000-00805f9b34fb";
            public static string HEART_RATE_CONTROL_POINT = "00002a39-0000-1000-8000-00805f9b34fb";

            public static string GENERIC_ACCESS_SERVICE = "00001800-0000-1000-8000-00805f9b34fb";
            public static string GENERIC_ATTRIBUTE_SERVICE = "00001801-0000-1000-8000-00805f9b34fb";
            public static string DEVICE_INFORMATION_SERVICE = "0000180a-0000-1000-8000-00805f9b34fb";
            public static string BATTERY_SERVICE = "0000180f-0000-1000-8000-00805f9b34fb";
            public static string HEART_RATE_SERVICE = "0000180d-0000-1000-8000-00805f9b34fb";
            public static string BLOOD_PREsSURE_SERVICE = "00001810-0000-1000-8000-00805f9b34fb";

            /// <summary>
            /// Holds only four names; any other UUID falls back to the caller's default in Lookup.
            /// </summary>
            private static Dictionary<string, string> Attributes = new Dictionary<string, string>
            {
                { HEART_RATE_SERVICE, "Heart Rate Service" },
                { DEVICE_INFORMATION_SERVICE, "Device Information Service" },
                { HEART_RATE_MEASUREMENT, "Heart Rate Measurement" },
                { MANUFACTURER_NAME_STRING, "Manufacturer Name String" },
            };

            /// <summary>
            /// Matches the key as an exact, case-sensitive string: Lookup(HEART_RATE_SERVICE, "?")
            /// gives "Heart Rate Service", while the same UUID in upper case gives "?". A null key
            /// makes TryGetValue throw ArgumentNullException.
            /// </summary>
            public static string Lookup(string key, string defaultName)
            {
                string name;

                if (Attributes.TryGetValue(key, out name) && name != null)
                {
                    return name;
                }
                return defaultName;
            }
        }
    }
}
