/*
 * Runs Bluetooth LE discovery and connection for heart-rate devices on Android. Connect resets
 * earlier scan state, finds an enabled adapter through the UI context or the default adapter, and
 * starts a scan filtered by a service UUID. A delayed stop on a main-looper handler ends the scan.
 * Each scan result goes to ConnectBTDevice, which reuses or creates a DTHWBluetoothLEDevice, opens
 * GATT with a per-device callback and runs ConnectDevice. GATT events come back through
 * BroadcastUpdate to UpdatedCharacterteristicValue, which decodes heart rate, sensor location and
 * names into the device data and raises the data events. Adapter, handler, scan callback, scanning
 * flag and LastScanDate are shared between these paths, and Connect and Disconnect reset them.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;
using Java.Util;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

// https://developer.android.com/guide/topics/connectivity/bluetooth-le
// https://github.com/xamarin/monodroid-samples/tree/master/connectivity/BLE

// https://www.bluetooth.com/specifications/gatt/services
// https://www.bluetooth.com/specifications/gatt/characteristics

namespace GALRALIX.DT.Lib2.Collect
{
	public partial class DTHWBluetoothLEConnect : DTHWEventConnect
	{
	    public EventHandler         onStatusChange = null;
	    /// <summary>
	    /// Raised by UpdateHRData with e.i set to the decoded heart rate and e.o to the raw
	    /// characteristic bytes.
	    /// </summary>
	    public EventHandler         onUpdatedHRValue = null;
	    public int                  iError = 0;

	    /// <summary>
	    /// Time the current scan started. StartScan returns early while it is under 12 seconds old.
	    /// StopScan, the delayed stop and the scan callbacks clear it.
	    /// </summary>
	    private DSDateTime          LastScanDate = null;

		private BluetoothAdapter    mBluetoothAdapter = null;
		private bool                isBluetoothAdapterScanning = false;

		/// <summary>
		/// Main-looper handler for the delayed scan stop. Replacing or nulling it turns stops
		/// already posted into no-ops through the identity check in StartScan.
		/// </summary>
		private Handler			    mHandler = null;
		internal DTHWBluetoothLEScanCallback	mBluetoothAdapterScanCallback = null;

	    /// <summary>
	    /// Created by a successful Connect and nulled by Connect and Disconnect. The scan callback
	    /// adds to it, so it exists only while a scan session is set up.
	    /// </summary>
	    protected List<BluetoothDevice> DeviceListFounded = null;

        // ui_context
        protected IDSUIContext ui_context = null;
        /// <summary>
        /// ConnectBTDevice returns false while no UI context is set, because ConnectGatt takes its
        /// Android context from here.
        /// </summary>
        public void SetUIContext(IDSUIContext c)
		{
			ui_context = c;
		}

        public IDSUIContext GetUIContext()
		{
			return (ui_context);
		}

		public string               sError = "";

	    public DTHWBluetoothLEConnect() : base()
	    {
	    }

	    public override async Task<int> Initialize()
	    {
		    return await base.Initialize();
	    }

	    /// <summary>
	    /// Uns the initialize.
	    /// </summary>
	    /// <returns>The initialize async.</returns>
	    public override async Task<int> UnInitialize()
	    {
			// Handlers and the UI context are dropped before the base teardown. Later connects
			// fail in ConnectBTDevice until SetUIContext is called again.
			onStatusChange = null;
			onUpdatedHRValue = null;
		    ui_context = null;

			return await base.UnInitialize();
	    }

	    /// <summary>
	    /// Connect to the Collect using the Multiplatform Bluetooth BLE service.
	    /// </summary>
	    /// <returns>The async.</returns>
	    public override async Task<int> Connect()
		{
		    // Uses the heart-rate service filter, no name filter and the stored UI context.
		    return await Connect(null, DeviceHRGattAttributes.HEART_RATE_SERVICE, null);
	    }

	    /// <summary>
	    /// Connect the specified serviceUUID and deviceName.
	    /// </summary>
	    /// <returns>The async.</returns>
	    /// <param name="serviceUUID">Service UUID.</param>
	    /// <param name="deviceName">Device name.</param>
	    public virtual async Task<int> Connect(string serviceUUID, string deviceName)
	    {
			return await Connect(null, serviceUUID, deviceName);
	    }

	    /// <summary>
	    /// Connect the specified searchServiceUUID and searchDeviceName.
	    /// </summary>
	    /// <returns>The async.</returns>
	    /// <param name="context">Context.</param>
	    /// <param name="searchServiceUUID">Search service UUID.</param>
	    /// <param name="searchDeviceName">Search device name.</param>
	    public virtual async Task<int> Connect(IDSUIContext context, string searchServiceUUID, string searchDeviceName)
		{
		    DSLog.Log(1, "DTHWBluetoothLEConnect", "Connect()", searchServiceUUID + ":" + searchDeviceName);

		    // Teardown comes before the new scan. Disposing the old callback makes its late
		    // results no-ops, and nulling mHandler cancels the effect of any pending delayed stop.
		    LastScanDate = null;

		    if (isBluetoothAdapterScanning)
		    {
			    StopScan();
		    }

		    mBluetoothAdapter = null;
		    isBluetoothAdapterScanning = false;
		    mHandler = null;
		    mBluetoothAdapterScanCallback?.Dispose();
		    mBluetoothAdapterScanCallback = null;
		    DeviceListFounded = null;

		    // Null, empty or the short form "180D" become the full heart-rate service UUID. Any
		    // other value is later parsed by ParcelUuid.FromString, so it must be a full UUID
		    // string.
		    if (searchServiceUUID == null || searchServiceUUID == "" || searchServiceUUID == "180D")
		    {
			    searchServiceUUID = DeviceHRGattAttributes.HEART_RATE_SERVICE;
		    }

			if(context == null)
			{
                context = GetUIContext();
			}

			Android.Content.Context    cont = context?.GetAndroidContext();

			// The LE feature check runs only when an Android context is available. Without one,
			// the default adapter is used unchecked.
			if (cont != null && !cont.PackageManager.HasSystemFeature("android.hardware.bluetooth_le"))
		    {
			    return (-1);
		    }

			BluetoothAdapter mbluetoothAdapter = null;

			if (cont != null)
		    {
			    BluetoothManager bluetoothManager = (BluetoothManager) cont.GetSystemService("bluetooth");

				if (bluetoothManager != null)
				{
					mbluetoothAdapter = bluetoothManager.Adapter;
				}

                // The context is stored only when it yields an Android context. In the
                // default-adapter branch the earlier UI context is kept.
                SetUIContext(context);
		    }
		    else
		    {
			    mbluetoothAdapter = BluetoothAdapter.DefaultAdapter;
		    }

		    // Returns -1 when no adapter is found or Bluetooth is off. EnableBluetoothRequest can
		    // ask the user to turn it on.
		    if (mbluetoothAdapter == null || !mbluetoothAdapter.IsEnabled)
		    {
			    return (-1);
		    }

		    mBluetoothAdapter = mbluetoothAdapter;
		    DeviceListFounded = new List<BluetoothDevice>();

		    mBluetoothAdapterScanCallback = new DTHWBluetoothLEScanCallback(this, searchServiceUUID, searchDeviceName);
		    StartScan(searchServiceUUID, true);

		    // StartScan has just set the status to Disconnected, so this overrides it. A result of
		    // 1 means the scan was started, not that a device connected.
		    ConnectionStatus = DTHWConnectionStatus.Connected;

		    return (1);
		}

	    public override async Task<int> Disconnect()
		{
			// Devices are disconnected before the adapter and scan callback are dropped, while
			// their GATT objects can still be closed.
			await DisconnectAllDevices();

		    DSLog.Log(1, "DTHWBluetoothLEConnect", "Disconnect()", "");

		    if (isBluetoothAdapterScanning)
		    {
			    StopScan();
		    }

		    mBluetoothAdapter = null;
		    isBluetoothAdapterScanning = false;
		    mHandler = null;

		    mBluetoothAdapterScanCallback?.Dispose();
		    mBluetoothAdapterScanCallback = null;

		    DeviceListFounded = null;
		    LastScanDate = null;
		    
            sError = "";
		    iError = 0;
		    error = 0;
		    ConnectionStatus = DTHWConnectionStatus.Disconnected;

			return await base.Disconnect();
	    }

	    /// <summary>
	    /// Starts the scan.
	    /// </summary>
	    /// <param name="serUUID">Ser U.</param>
	    /// <param name="enable">If set to <c>true</c> enable.</param>
	    public void StartScan(string serUUID, bool enable = true)
        {
		    // Status is reset on every call. Example: a scan started 5 seconds ago makes this call
		    // return at once and post no new stop.
		    ConnectionStatus = DTHWConnectionStatus.Disconnected;

            if(LastScanDate != null && LastScanDate.GetTotalSecondsDifference(DSDateTime.Now) < 12)
            {
                DSLog.Log(1, "DTHWBluetoothLEConnect", "StartScan()", "AlreadyScanning");
                return;
            }

			// Only the short form "180D" is expanded here. Unlike Connect, empty or null stays
			// empty and leads to an unfiltered scan below.
			if (serUUID == "180D")
			{
				serUUID = DeviceHRGattAttributes.HEART_RATE_SERVICE;
			}
			DSLog.Log(1, "DTHWBluetoothLEConnect", "StartScan()", serUUID + "");

			if (enable && mBluetoothAdapter != null)
			{
				if (mHandler == null)
				{
					mHandler = new Handler(Looper.MainLooper);
				}
				// A stop is posted on every call that gets this far, even when the check below
				// does not restart the scan, so any running scan ends LE_SCAN_PERIOD (30 s) after
				// the latest call. A stop posted before Connect or Disconnect dropped its handler
				// belongs to the old scan and does nothing.
				Handler handler = mHandler;
				mHandler.PostDelayed(() =>
				{
					if (handler != mHandler) return;
					isBluetoothAdapterScanning = false;

					if (mBluetoothAdapterScanCallback != null && mBluetoothAdapter != null)
					{
				        mBluetoothAdapter?.BluetoothLeScanner?.StopScan(mBluetoothAdapterScanCallback);
				    }

					LastScanDate = null;

					DSLog.Log(1, "DTHWBluetoothLEConnect", "StartScan()", "Failed 1");
				}, LE_SCAN_PERIOD);

			    // Restarts when the flag is clear, no start time is held, or the scan started over
			    // 60 seconds ago. Example: a scan started 20 seconds ago passes the 12-second
			    // guard but is not restarted here; only its stop time is pushed back.
			    if (!isBluetoothAdapterScanning || LastScanDate == null || LastScanDate.GetTotalSecondsDifference(DSDateTime.Now) > 60)
			    {
				    isBluetoothAdapterScanning = true;
				    LastScanDate = DSDateTime.Now;

				    // An empty UUID starts an unfiltered scan, so results for any advertising
				    // device reach the callback and are connected.
				    if ((serUUID ?? "") != "")
				    {
					    List<ScanFilter>     filters = new List<ScanFilter>();
                        ParcelUuid           uuid = ParcelUuid.FromString(serUUID);
					    ScanFilter          filter = new ScanFilter.Builder().SetServiceUuid(uuid).Build();

					    filters.Add(filter);
					    ScanSettings b = new ScanSettings.Builder().Build();

					    mBluetoothAdapter?.BluetoothLeScanner?.StartScan(filters, b, mBluetoothAdapterScanCallback);
				    }
				    else
				    {
					    mBluetoothAdapter?.BluetoothLeScanner?.StartScan(mBluetoothAdapterScanCallback);
				    }
			    }
            }
            else
            {
				// Reached when enable is false or no adapter is set; it stops any scan made with
				// the current callback.
				DSLog.Log(1, "DTHWBluetoothLEConnect", "StartScan()", "Failed 2");

				LastScanDate = null;
			    isBluetoothAdapterScanning = false;

			    if (mBluetoothAdapterScanCallback != null && mBluetoothAdapter != null)
			    {
				    mBluetoothAdapter?.BluetoothLeScanner?.StopScan(mBluetoothAdapterScanCallback);
			    }
		    }
        }

        /// <summary>
        /// Stops the scan.
        /// </summary>
        public void StopScan()
        {
		    // Clearing the start time lets the next StartScan start at once. Stops already posted
		    // to the handler still run.
		    LastScanDate = null;

		    DSLog.Log(1, "DTHWBluetoothLEConnect", "StopScan()", "");
		    isBluetoothAdapterScanning = false;

		    if (mBluetoothAdapterScanCallback != null && mBluetoothAdapter != null)
		    {
			    mBluetoothAdapter?.BluetoothLeScanner?.StopScan(mBluetoothAdapterScanCallback);
		    }
	    }

	    public bool ConnectBTDevice1(BluetoothDevice aPeripheral)
	    {
		    // Goes through the address so an already known device is found and its GATT object
		    // reused.
		    return ConnectBTDevice(aPeripheral.Address);
	    }

	    /// <summary>
	    /// Connect the bluetooth device specified with the parametred address
	    /// </summary>
	    /// <returns>The bluetooth device.</returns>
	    /// <param name="address">Address.</param>
	    public bool ConnectBTDevice(string address)
	    {
		    if (mBluetoothAdapter == null || address == null)
		    {
			    DSLog.Log(1, "DTHWBluetoothLEConnect", "ConnectBTDevice()", "BluetoothAdapter not initialized or unspecified address.");
			    return false;
		    }
		    // Looks up a device already known for this address. With a GATT object it reconnects
		    // that object instead of calling ConnectGatt again.
		    DTHWBluetoothLEDevice  dv = GetBluetoothLEDevice(GetConnectedDevice(address ?? ""));

		    if (dv != null && dv.mBluetoothGatt != null)
		    {
			    DSLog.Log(1, "DTHWBluetoothLEConnect", "ConnectBTDevice()", "Trying to use an existing mBluetoothGatt for connection.");

			    // Connect returns false when the reconnect cannot be started; the state is then
			    // left as it was.
			    if (dv.mBluetoothGatt.Connect())
			    {
				    dv.mDeviceConnectionState = State.Connecting;
				    return true;
			    }

			    return false;
		    }

		    BluetoothDevice device = mBluetoothAdapter.GetRemoteDevice(address);

		    if (device == null)
		    {
			    DSLog.Log(1, "DTHWBluetoothLEConnect", "ConnectBTDevice()", "Device not found. Unable to connect.");
			    return false;
		    }

		    return ConnectBTDevice(device, dv);
	    }

	    public bool ConnectBTDevice(BluetoothDevice aPeripheral, DTHWBluetoothLEDevice dv)
	    {
		    // Without a UI context there is no Android context for ConnectGatt, so nothing is
		    // created.
		    if (GetUIContext() == null)
		    {
			    return false;
		    }

		    if(dv == null)
		    {
		        // CreateDeviceFactory without a code always returns a new device.
		        // onDeviceFoundChange receives it before its code and Bluetooth fields are filled
		        // in below.
		        dv = (DTHWBluetoothLEDevice)CreateDeviceFactory();

				if(onDeviceFoundChange != null)
				{
				    onDeviceFoundChange(dv, EventArgs.Empty);
				}
            }
            else
            {
                // Detaches and closes the earlier connection before a new GATT object and callback
                // replace it.
                dv.Conn = null;
                dv.CloseConnection();
            }

            ConnectionStatus = DTHWConnectionStatus.Connected;
		    dv.ConnectionStatus = DTHWConnectionStatus.Connected;
		    dv.Code = aPeripheral.Address;
		    dv.mDevice = aPeripheral;
		    dv.bGattCallback = new DTHWBluetoothLEDeviceCallback(this, dv);
		    // autoConnect is false, so GATT tries a direct connection. Results arrive in the
		    // callback created just above.
		    dv.mBluetoothGatt = aPeripheral.ConnectGatt(GetUIContext()?.GetAndroidContext(), false, dv.bGattCallback);
            DSLog.Log(1, "DTHWBluetoothLEConnect", "ConnectBTDevice()", "Trying to create a new connection.");
		    dv.mDeviceConnectionState = State.Connecting;

		    // Blocks on ConnectDevice through .Result. A result of 0 or less closes the device,
		    // marks it Error and updates the overall status.
		    if (ConnectDevice(dv, false).Result <= 0)
		    {
			    dv.CloseConnection();
			    dv.ConnectionStatus = DTHWConnectionStatus.Error;
			    UpdateConnectionStatus();

				    return false;
		    }

		    return true;
	    }

	    /// <summary>
	    /// Disconnects an existing connection or cancel a pending connection
	    /// </summary>
	    public void CloseDevice(IDTHWDevice d)
	    {
		    // Accepts either an LE device or a wrapper whose ConnDevice is one; anything else is
		    // ignored.
		    DTHWBluetoothLEDevice dv = GetBluetoothLEDevice(d);

			if(dv == null)
			{
                return;
			}
							
            DSLog.Log(1, "DTHWBluetoothLEConnect", "CloseDevice(" + dv?.Code + ")", "");

		    if (mBluetoothAdapter == null || dv.mBluetoothGatt == null)
		    {
			    DSLog.Log(1, "DTHWBluetoothLEConnect", "CloseDevice()", "BluetoothAdapter not initialized");
		    }
		    else
		    {
			    // Each step swallows its own exception, so a failing Disconnect or Close still
			    // lets the references be cleared and the callback disposed.
			    try
			    {
				    dv.mBluetoothGatt.Disconnect();
			    }
			    catch
			    {
			    }

			    try
			    {
				    dv.mBluetoothGatt.Close();
			    }
			    catch
			    {
			    }
		    }

		    try
		    {
			    dv.mDevice = null;
		    }
		    catch
		    {
		    }

		    try
		    {
			    dv.mBluetoothGatt = null;
		    }
		    catch
		    {
		    }

		    if (dv.bGattCallback != null)
		    {
			    try
			    {
				    // Disposing the callback clears its conn, so GATT events that arrive after the
				    // close return early.
				    dv.bGattCallback.Dispose();
			    }
			    catch
			    {
			    }
		    }

		    try
		    {
			    dv.bGattCallback = null;
		    }
		    catch
		    {
		    }

		    dv.mDeviceConnectionState = State.Disconnected;
		    dv.ConnectionStatus = DTHWConnectionStatus.Disconnected;

		    // The whole connection is marked Disconnected even when other devices are still
		    // connected.
		    ConnectionStatus = DTHWConnectionStatus.Disconnected;
	    }

	    /// <summary>
	    /// Request a read on a given BluetoothGattCharacteristic. The read result is reported
	    /// asynchronously through the BluetoothGattCallback#onCharacteristicRead(...)
	    /// callback.
	    /// </summary>
	    /// <param name="characteristic">
	    /// The characteristic to read from.
	    /// </param>
	    public void ReadCharacteristic(BluetoothGatt mBluetoothGatt, BluetoothGattCharacteristic characteristic)
		{
		    if (mBluetoothAdapter == null || mBluetoothGatt == null)
		    {
			    DSLog.Log(1, "DTHWBluetoothLEConnect", "BluetoothAdapter not initialized", "");
			    return;
		    }
		    // The value arrives later in OnCharacteristicRead and goes through BroadcastUpdate
		    // like a notification.
		    mBluetoothGatt.ReadCharacteristic(characteristic);
		}

	    /// <summary>
	    /// Enables or disables notification on a give characteristic.
	    /// </summary>
	    /// <param name="characteristic">
	    /// Characteristic to act on.
	    /// </param>
	    /// <param name="enabled">
	    /// If true, enable notification.  False otherwise.
	    /// </param>
	    public void SetCharacteristicNotification(BluetoothGatt mBluetoothGatt, BluetoothGattCharacteristic characteristic, bool enabled)
		{
		    if (mBluetoothAdapter == null || mBluetoothGatt == null)
		    {
			    DSLog.Log(1, "DTHWBluetoothLEConnect", "SetCharacteristicNotification(...)", "BluetoothAdapter not initialized");
			    return;
		    }

		    // The property flags are tested separately, so a characteristic that is both readable
		    // and notifiable gets a read request as well as the subscription.
		    GattProperty prop = characteristic.Properties;

		    if ((prop & GattProperty.Read) > 0)
		    {
				if (enabled)
				{
					ReadCharacteristic(mBluetoothGatt, characteristic);
				}
				DSLog.Log(1, "SetCharacteristicNotification", "SetCharacteristicNotification(...)", "characteristic=" + characteristic.Uuid + ":enabled Read=" + enabled);
			}

		    if ((prop & GattProperty.Notify) > 0)
		    {
			    // This only enables local delivery. For heart-rate measurement the descriptor
			    // write below is what asks the device to send notifications.
			    mBluetoothGatt.SetCharacteristicNotification(characteristic, enabled);

			    if (characteristic.Uuid?.CompareTo(UUID_HEART_RATE_MEASUREMENT) == 0)
			    {
				    BluetoothGattDescriptor descriptor = characteristic.GetDescriptor(
					    UUID.FromString(DeviceHRGattAttributes.CLIENT_CHARACTERISTIC_CONFIG));

				    if (enabled)
				    {
					    // ToArray turns the IList<byte> constant into the byte[] that SetValue
					    // takes; the write then goes out through WriteDescriptor.
					    descriptor.SetValue(ToArray(BluetoothGattDescriptor.EnableNotificationValue));
				    }
				    else
				    {
					    descriptor.SetValue(ToArray(BluetoothGattDescriptor.DisableNotificationValue));
				    }
				    mBluetoothGatt.WriteDescriptor(descriptor);
			    }
			    DSLog.Log(1, "SetCharacteristicNotification", "SetCharacteristicNotification(..)", "characteristic=" + characteristic.Uuid + ":enabled Notify=" + enabled);
		    }
		}

	    public IList<BluetoothGattService> GetSupportedGattServices(IDTHWDevice d)
		{
			DTHWBluetoothLEDevice dv = GetBluetoothLEDevice(d);

			if (dv == null || dv.mBluetoothGatt == null)
			{
				// Null when the device is not an LE device or has no GATT object, so callers must
				// check before enumerating.
				return null;
			}
			return dv.mBluetoothGatt.Services;
		}
        public void BroadcastUpdate(DTHWBluetoothLEDevice device, string action)
		{
			BroadcastUpdate(device, action, null);
		}

		/// <summary>
		/// A null device is ignored. Disconnect marks the connection Disconnected and closes the
		/// device. Services-discovered has no effect here. Data needs a characteristic, so the
		/// two-argument overload never reaches the data path.
		/// </summary>
		public void BroadcastUpdate(DTHWBluetoothLEDevice device, string action, BluetoothGattCharacteristic characteristic)
		{            
			if (device == null)
			{
				return;
			}

			if (ACTION_GATT_CONNECTED == action)
			{
				ConnectionStatus = DTHWConnectionStatus.Connected;
			}
			else if (ACTION_GATT_DISCONNECTED == action)
			{
				ConnectionStatus = DTHWConnectionStatus.Disconnected;
				device.CloseConnection();
			}
			else if (ACTION_GATT_SERVICES_DISCOVERED == action)
			{
			}
			else if (ACTION_DATA_AVAILABLE == action)
			{
				if (characteristic != null)
				{
					UpdatedCharacterteristicValue(device, device.mDevice, characteristic);
				}
			}

		}

	    /// <summary>
	    /// Chooses a decoder by UUID. onDataChange is raised for every characteristic, known or
	    /// not, with the UUID text in e.s and the raw bytes in e.o.
	    /// </summary>
	    public void UpdatedCharacterteristicValue(DTHWBluetoothLEDevice device, BluetoothDevice aPeripheral, BluetoothGattCharacteristic aCharacteristic)
		{
			if (device == null)
			{
				return;
			}

			if (aCharacteristic.Uuid?.CompareTo(UUID_HEART_RATE_MEASUREMENT) == 0)
			{
				UpdateHRData(device, aCharacteristic.GetValue());
			}
			else if (aCharacteristic.Uuid?.CompareTo(UUID_BODY_SENSOR_LOCATION) == 0)
			{
                DSLog.Log(1, "DTHWBluetoothLEConnect", "UpdatedCharacterteristicValue() 1", aPeripheral.Address + ":" + aPeripheral.Name + ":" + aCharacteristic.Uuid);

				byte[] data = aCharacteristic.GetValue();
			    string s = "";

			    if (data != null && data.Length > 0)
			    {
				    // Values 0 to 6 map to names, 7 to 255 give "Reserved", and a null or empty
				    // value leaves an empty string.
				    switch (data[0])
				    {
				    case 0:
					    s = "Other";
					    break;
				    case 1:
					    s = "Chest";
					    break;
				    case 2:
					    s = "Wrist";
					    break;
				    case 3:
					    s = "Finger";
					    break;
				    case 4:
					    s = "Hand";
					    break;
				    case 5:
					    s = "Ear Lobe";
					    break;
				    case 6:
					    s = "Foot";
					    break;
				    default:
					    s = "Reserved";
					    break;
				    }
			    }

			    UpdateDeviceBodySensorLocationData(device, s);
            }
            else if (aCharacteristic.Uuid?.CompareTo(UUID_DEVICE_NAME_STRING) == 0)
			{
				// GetStringValue(0) decodes the value from offset 0 to the end.
				UpdateDeviceName(device, aCharacteristic.GetStringValue(0));
			}
			else if (aCharacteristic.Uuid?.CompareTo(UUID_MANUFACTURER_NAME_STRING) == 0)
			{
				UpdateDeviceManufacturer(device, aCharacteristic.GetStringValue(0));
			}

			if (onDataChange != null)
			{
				DSEventArgs e = new DSEventArgs();

				e.s = aCharacteristic.Uuid + "";
				e.o = aCharacteristic.GetValue();

				onDataChange(device, e);
			}
		}

		public void UpdateHRData(IDTHWDevice d, byte[] data)
		{
			DTHWBluetoothLEDevice dv = GetBluetoothLEDevice(d);

			if (data == null || data.Length == 0)
			{
				return;
			}

			int HeartRateValue = 0;

			// Bit 0 of the flags byte picks the value width; the 16-bit value is little-endian, as
			// the RR values are. Example: {0x00, 72} gives 72, and {0x01, 44, 1} gives 44 + 1 * 256 = 300.
			if ((data[0] & 0x01) == 0)
			{
				HeartRateValue = data[1];
			}
			else
			{
				HeartRateValue = data[1] + data[2] * 256;
			}

			// Stores the value with a tick timestamp of receipt, so readers can tell how fresh it
			// is.
			dv.Data.HeartRate = HeartRateValue;
			dv.Data.HeartRate_LastTimestamp = DSDateTime.NowTicks();

			if (onUpdatedHRValue != null)
			{
				DSEventArgs e = new DSEventArgs();

				e.i = HeartRateValue;
				e.o = data;

				onUpdatedHRValue(d, e);
			}

			return;
		}

		public void UpdateDeviceManufacturer(IDTHWDevice d, string s)
		{
			DTHWBluetoothLEDevice dv = GetBluetoothLEDevice(d);
			DSLog.Log(1, "DTHWBluetoothLEConnect", "UpdateDeviceManufacturer()", s);

			dv.Data.Manufacturer = s;
		}

	    public void UpdateDeviceName(IDTHWDevice d, string s)
		{
			DTHWBluetoothLEDevice dv = GetBluetoothLEDevice(d);
			DSLog.Log(1, "DTHWBluetoothLEConnect", "UpdateDeviceName()", s);

			dv.Data.Name = s;
		}

		public void UpdateDeviceBodySensorLocationData(IDTHWDevice d, string s)
		{
			DTHWBluetoothLEDevice dv = GetBluetoothLEDevice(d);
			DSLog.Log(1, "DTHWBluetoothLEConnect", "UpdateDeviceBodySensorLocationData()", s);

			dv.Data.BodySensorLocation = s;
		}

		#region Helper Methods

		/// <summary>
		/// Null gives null, and an empty list gives an empty array.
		/// </summary>
		public byte[] ToArray(IList<byte> data)
		{
			if (data == null)
			{
				return null;
			}
			byte[] r = new byte[data.Count];
			data.CopyTo(r, 0);
			return (r);
		}

        #endregion

        /// <summary>
        /// Always returns 1, whether Bluetooth was already on, no adapter was found or a request
        /// was shown; it does not wait for the user.
        /// </summary>
        public static async Task<int> EnableBluetoothRequest(IDSUIContext context)
		{
			BluetoothAdapter mbluetoothAdapter = null;

			if (context != null)
			{
				BluetoothManager bluetoothManager = (BluetoothManager) context.GetAndroidContext().GetSystemService("bluetooth");

				if (bluetoothManager != null)
				{
					mbluetoothAdapter = bluetoothManager.Adapter;
				}
			}
			else
			{
				mbluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			}

			if (mbluetoothAdapter != null)
			{
				if (!mbluetoothAdapter.IsEnabled)
				{
					// Use this check to determine whether Bluetooth is currently enabled, make a request for Bluetooth to be enabled, 
					// if it is not currently enabled.

					DSAsyncHelper.RunOnUIThread(() =>
					{
						Android.Content.Intent enableBtIntent = new Android.Content.Intent(BluetoothAdapter.ActionRequestEnable);

						// NewTask lets StartActivity run from a non-activity context such as the
						// application context used as fallback.
						enableBtIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
						(context.GetAndroidContext() ?? Android.App.Application.Context).StartActivity(enableBtIntent);
					});
				}
			}

			return (1);
		}

	    /// <summary>
	    /// Returns -1 unless the device resolves to an LE device with a BluetoothDevice set.
	    /// Otherwise it marks the device connected and links it back to this connection.
	    /// </summary>
	    public override async Task<int> ConnectDevice1(IDTHWDevice d)
	    {
		    DTHWBluetoothLEDevice dv = GetBluetoothLEDevice(d);

		    if (dv == null)
		    {
			    return (-1);
		    }

		    if (dv.mDevice == null)
		    {
			    return (-1);
		    }

		    dv.ConnectionStatus = DTHWConnectionStatus.Connected;

		    dv.Conn = this;

		    return (1);
	    }

		/// <summary>
		/// A direct LE device is returned as is. Otherwise its ConnDevice is tried, and null
		/// results when neither is an LE device.
		/// </summary>
		public virtual DTHWBluetoothLEDevice GetBluetoothLEDevice(IDTHWDevice d)
		{
			if (d == null)
			{
				return (null);
			}

			if (d is DTHWBluetoothLEDevice)
			{
				return (DTHWBluetoothLEDevice) d;
			}

			if(d.ConnDevice is DTHWBluetoothLEDevice)
			{
			    return (DTHWBluetoothLEDevice)d.ConnDevice;
			}

			return (null);
		}

		public override IDTHWDevice CreateDeviceFactory(string code = null, bool close_previous_connection = false)
		{
		    // A non-empty code returns the device already connected under that code, closing its
		    // connection first when asked. Otherwise a new unattached device is created.
		    if((code ?? "") != "")
		    {
				IDTHWDevice  dv = GetConnectedDevice(code);

				if (dv != null)
				{
                    if(close_previous_connection)
                    {
                        dv.CloseConnection();
                    }

					return (dv);
				}
		    }

            return(new DTHWBluetoothLEDevice());
	    }

	}

}
