// Stand-in for Android.Bluetooth of Mono.Android. There is no radio here: the adapter knows the
// devices "in range" through its Devices list (empty unless a device stand-in adds one), and a
// device's far side plugs in through two members that are not Android's: GattServices (what an LE
// device offers; SendNotification sends a value to the phone) and RfcommAccept (called with the far
// end of each RFCOMM socket the phone connects). GATT callbacks arrive in order on a thread of their
// own, as on Android's binder thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Java.Util;

namespace Android.Bluetooth
{
	public enum State
	{
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		Disconnecting = 3,
		Off = 10,
		TurningOn = 11,
		On = 12,
		TurningOff = 13,
	}

	public enum ProfileState
	{
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		Disconnecting = 3,
	}

	public enum GattStatus
	{
		Success = 0,
		ReadNotPermitted = 2,
		Failure = 257,
	}

	[Flags]
	public enum GattProperty
	{
		Broadcast = 1,
		Read = 2,
		WriteNoResponse = 4,
		Write = 8,
		Notify = 16,
		Indicate = 32,
	}

	public enum Bond
	{
		None = 10,
		Bonding = 11,
		Bonded = 12,
	}

	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

		public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

		BluetoothAdapter() { BluetoothLeScanner = new LE.BluetoothLeScanner(this); }

		/// <summary>
		/// Settable here and true from the start; on Android it is read-only and follows the state
		/// of the radio.
		/// </summary>
		public bool IsEnabled { get; set; } = true;

		/// <summary>Not Android's: the devices within reach of this phone (bonded or not).</summary>
		public List<BluetoothDevice> Devices { get; } = new List<BluetoothDevice>();

		internal BluetoothDevice[] InRange()
		{
			lock (Devices) return Devices.ToArray();
		}

		public ICollection<BluetoothDevice> BondedDevices => InRange().Where(d => d.BondState == Bond.Bonded).ToList();

		public LE.BluetoothLeScanner BluetoothLeScanner { get; }

		/// <summary>
		/// No discovery runs and no found-device broadcasts are sent; the call only returns whether
		/// the adapter is enabled.
		/// </summary>
		public bool StartDiscovery() { return IsEnabled; }

		public bool CancelDiscovery() { return IsEnabled; }

		public BluetoothDevice GetRemoteDevice(string address)
		{
			// Any string is accepted, whereas Android throws on an address that is not well
			// formed. An address not in the Devices list gives a fresh device with no name, which
			// is never in range.
			return InRange().FirstOrDefault(d => string.Equals(d.Address, address, StringComparison.OrdinalIgnoreCase))
				?? new BluetoothDevice(address, null);
		}
	}

	public sealed class BluetoothManager : Java.Lang.Object
	{
		public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
	}

	public class BluetoothDevice : Java.Lang.Object
	{
		/// <summary>Not Android's: a device stand-in is made with its address and name.</summary>
		public BluetoothDevice(string address, string name)
		{
			Address = address;
			Name = name;
		}

		public string Address { get; }

		public string Name { get; set; }

		public Bond BondState { get; set; } = Bond.None;

		/// <summary>Not Android's: the GATT services an LE device offers.</summary>
		public List<BluetoothGattService> GattServices { get; } = new List<BluetoothGattService>();

		/// <summary>Not Android's: the far side of RFCOMM; given the service UUID and the device's end
		/// of the link (reading gives what the phone sent, writing sends to the phone).</summary>
		public Action<UUID, Stream> RfcommAccept { get; set; }

		internal readonly List<BluetoothGatt> gatts = new List<BluetoothGatt>();

		internal bool InRange => BluetoothAdapter.DefaultAdapter.IsEnabled && BluetoothAdapter.DefaultAdapter.InRange().Contains(this);

		/// <summary>
		/// The context and autoConnect are ignored. A device out of range gets a failed,
		/// disconnected callback at once, whereas Android with autoConnect set keeps waiting for
		/// the device to come within reach.
		/// </summary>
		public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback)
		{
			var g = new BluetoothGatt(this, callback);
			g.Connect();
			return g;
		}

		public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(UUID uuid)
		{
			return new BluetoothSocket(this, uuid);
		}

		/// <summary>Not Android's: the device notifies a characteristic's new value to every phone
		/// connection that enabled notifications for it.</summary>
		public void SendNotification(BluetoothGattCharacteristic characteristic, byte[] value)
		{
			BluetoothGatt[] list;
			lock (gatts) list = gatts.ToArray();
			foreach (var g in list) g.Notified(characteristic, value);
		}

		public override string ToString() { return Address; }
	}

	public abstract class BluetoothGattCallback : Java.Lang.Object
	{
		public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }

		public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }

		public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }

		public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }

		public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
	}

	public sealed class BluetoothGatt : Java.Lang.Object
	{
		readonly BluetoothGattCallback callback;
		readonly HashSet<BluetoothGattCharacteristic> notifying = new HashSet<BluetoothGattCharacteristic>();
		Task callbacks = Task.CompletedTask;
		bool connected, closed;

		internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
		{
			Device = device;
			this.callback = callback;
		}

		public BluetoothDevice Device { get; }

		public IList<BluetoothGattService> Services { get; private set; } = new List<BluetoothGattService>();

		void Callback(Action<BluetoothGattCallback> a)
		{
			lock (this) callbacks = callbacks.ContinueWith(_ => { if (callback != null) a(callback); });
		}

		public bool Connect()
		{
			if (closed) return false;
			if (Device.InRange)
			{
				connected = true;
				lock (Device.gatts) if (!Device.gatts.Contains(this)) Device.gatts.Add(this);
				Callback(c => c.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected));
			}
			else
			{
				Callback(c => c.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected));
			}
			return true;
		}

		public void Disconnect()
		{
			if (!connected) return;
			connected = false;
			lock (Device.gatts) Device.gatts.Remove(this);
			Callback(c => c.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
		}

		public void Close()
		{
			connected = false;
			closed = true;
			lock (Device.gatts) Device.gatts.Remove(this);
		}

		public bool DiscoverServices()
		{
			if (!connected) return false;
			lock (Device.GattServices) Services = Device.GattServices.ToList();
			Callback(c => c.OnServicesDiscovered(this, GattStatus.Success));
			return true;
		}

		public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			if (!connected || (characteristic.Properties & GattProperty.Read) == 0) return false;
			Callback(c => c.OnCharacteristicRead(this, characteristic, GattStatus.Success));
			return true;
		}

		/// <summary>
		/// Here this alone makes notifications arrive. Android also needs the client configuration
		/// descriptor written to the device, which WriteDescriptor here only acknowledges without
		/// storing or sending the value.
		/// </summary>
		public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
		{
			if (!connected) return false;
			lock (notifying)
			{
				if (enable) notifying.Add(characteristic);
				else notifying.Remove(characteristic);
			}
			return true;
		}

		public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
		{
			if (!connected) return false;
			Callback(c => c.OnDescriptorWrite(this, descriptor, GattStatus.Success));
			return true;
		}

		internal void Notified(BluetoothGattCharacteristic characteristic, byte[] value)
		{
			if (!connected) return;
			lock (notifying) if (!notifying.Contains(characteristic)) return;
			var copy = (byte[])value.Clone();
			Callback(c =>
			{
				characteristic.SetValue(copy);
				c.OnCharacteristicChanged(this, characteristic);
			});
		}
	}

	public enum GattServiceType
	{
		Primary = 0,
		Secondary = 1,
	}

	[Flags]
	public enum GattPermission
	{
		Read = 1,
		Write = 16,
	}

	[Flags]
	public enum GattDescriptorPermission
	{
		Read = 1,
		Write = 16,
	}

	public class BluetoothGattService : Java.Lang.Object
	{
		public BluetoothGattService(UUID uuid, GattServiceType serviceType) { Uuid = uuid; }

		public UUID Uuid { get; }

		public IList<BluetoothGattCharacteristic> Characteristics { get; } = new List<BluetoothGattCharacteristic>();

		public bool AddCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			Characteristics.Add(characteristic);
			return true;
		}
	}

	public class BluetoothGattCharacteristic : Java.Lang.Object
	{
		byte[] value;

		public BluetoothGattCharacteristic(UUID uuid, GattProperty properties, GattPermission permissions)
		{
			Uuid = uuid;
			Properties = properties;
		}

		public UUID Uuid { get; }

		public GattProperty Properties { get; }

		public IList<BluetoothGattDescriptor> Descriptors { get; } = new List<BluetoothGattDescriptor>();

		public bool AddDescriptor(BluetoothGattDescriptor descriptor)
		{
			Descriptors.Add(descriptor);
			return true;
		}

		public BluetoothGattDescriptor GetDescriptor(UUID uuid)
		{
			return Descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));
		}

		public byte[] GetValue() { return value; }

		public bool SetValue(byte[] v)
		{
			value = v;
			return true;
		}

		public string GetStringValue(int offset)
		{
			if (value == null || offset > value.Length) return null;
			return Encoding.UTF8.GetString(value, offset, value.Length - offset);
		}
	}

	public class BluetoothGattDescriptor : Java.Lang.Object
	{
		public static readonly IList<byte> EnableNotificationValue = new byte[] { 1, 0 };
		public static readonly IList<byte> DisableNotificationValue = new byte[] { 0, 0 };

		byte[] value;

		public BluetoothGattDescriptor(UUID uuid, GattDescriptorPermission permissions) { Uuid = uuid; }

		public UUID Uuid { get; }

		public byte[] GetValue() { return value; }

		public bool SetValue(byte[] v)
		{
			value = v;
			return true;
		}
	}

	/// <summary>One direction of an RFCOMM link: bytes written at one end are read at the other.</summary>
	internal sealed class BytePipe
	{
		readonly Queue<byte> bytes = new Queue<byte>();
		bool closed;

		public int Available
		{
			get { lock (bytes) return bytes.Count; }
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			lock (bytes)
			{
				if (closed) throw new Java.IO.IOException("Broken pipe");
				for (int i = 0; i < count; i++) bytes.Enqueue(buffer[offset + i]);
				Monitor.PulseAll(bytes);
			}
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			lock (bytes)
			{
				while (bytes.Count == 0 && !closed) Monitor.Wait(bytes);
				// Once the pipe is closed and empty, Read returns 0, whereas reading from a closed
				// Android Bluetooth socket throws an IOException.
				if (bytes.Count == 0) return 0;
				int n = 0;
				while (n < count && bytes.Count > 0) buffer[offset + n++] = bytes.Dequeue();
				return n;
			}
		}

		public void Close()
		{
			lock (bytes)
			{
				closed = true;
				Monitor.PulseAll(bytes);
			}
		}
	}

	/// <summary>An end of an RFCOMM link, as a stream.</summary>
	public sealed class BluetoothStream : Stream
	{
		readonly BytePipe input, output;

		internal BluetoothStream(BytePipe input, BytePipe output)
		{
			this.input = input;
			this.output = output;
		}

		public bool IsDataAvailable() { return input != null && input.Available > 0; }

		public override bool CanRead => input != null;
		public override bool CanWrite => output != null;
		public override bool CanSeek => false;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

		public override int Read(byte[] buffer, int offset, int count) { return input.Read(buffer, offset, count); }

		public override void Write(byte[] buffer, int offset, int count) { output.Write(buffer, offset, count); }

		public override void Flush() { }

		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }

		public override void SetLength(long value) { throw new NotSupportedException(); }

		protected override void Dispose(bool disposing)
		{
			input?.Close();
			output?.Close();
			base.Dispose(disposing);
		}
	}

	public sealed class BluetoothSocket : Java.Lang.Object
	{
		readonly UUID uuid;
		BytePipe toPhone, toDevice;

		internal BluetoothSocket(BluetoothDevice device, UUID uuid)
		{
			RemoteDevice = device;
			this.uuid = uuid;
		}

		public BluetoothDevice RemoteDevice { get; }

		public bool IsConnected { get; private set; }

		public BluetoothStream InputStream { get; private set; }

		public BluetoothStream OutputStream { get; private set; }

		public void Connect()
		{
			if (!RemoteDevice.InRange || RemoteDevice.RfcommAccept == null)
				throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
			toPhone = new BytePipe();
			toDevice = new BytePipe();
			InputStream = new BluetoothStream(toPhone, null);
			OutputStream = new BluetoothStream(null, toDevice);
			IsConnected = true;
			RemoteDevice.RfcommAccept(uuid, new BluetoothStream(toDevice, toPhone));
		}

		public void Close()
		{
			IsConnected = false;
			toPhone?.Close();
			toDevice?.Close();
		}
	}
}

namespace Android.Bluetooth.LE
{
	public enum ScanCallbackType
	{
		AllMatches = 1,
		FirstMatch = 2,
		MatchLost = 4,
	}

	public enum ScanFailure
	{
		AlreadyStarted = 1,
		ApplicationRegistrationFailed = 2,
		InternalError = 3,
		FeatureUnsupported = 4,
	}

	public abstract class ScanCallback : Java.Lang.Object
	{
		public virtual void OnBatchScanResults(IList<ScanResult> results) { }

		public virtual void OnScanFailed([Android.Runtime.GeneratedEnum] ScanFailure errorCode) { }

		public virtual void OnScanResult([Android.Runtime.GeneratedEnum] ScanCallbackType callbackType, ScanResult result) { }
	}

	public sealed class ScanResult : Java.Lang.Object
	{
		public ScanResult(BluetoothDevice device, int rssi)
		{
			Device = device;
			Rssi = rssi;
		}

		public BluetoothDevice Device { get; }

		public int Rssi { get; }
	}

	public sealed class ScanFilter : Java.Lang.Object
	{
		public Android.OS.ParcelUuid ServiceUuid { get; private set; }

		internal bool Matches(BluetoothDevice d)
		{
			if (ServiceUuid == null) return true;
			lock (d.GattServices) return d.GattServices.Any(s => s.Uuid.Equals(ServiceUuid.Uuid));
		}

		public sealed class Builder : Java.Lang.Object
		{
			readonly ScanFilter f = new ScanFilter();

			public Builder SetServiceUuid(Android.OS.ParcelUuid serviceUuid)
			{
				f.ServiceUuid = serviceUuid;
				return this;
			}

			public ScanFilter Build() { return f; }
		}
	}

	public sealed class ScanSettings : Java.Lang.Object
	{
		public sealed class Builder : Java.Lang.Object
		{
			public ScanSettings Build() { return new ScanSettings(); }
		}
	}

	/// <summary>Reports each LE device in range (one offering GATT services) that matches the
	/// filters every half second (as its advertisements come) until StopScan.</summary>
	public sealed class BluetoothLeScanner : Java.Lang.Object
	{
		readonly BluetoothAdapter adapter;
		readonly Dictionary<ScanCallback, CancellationTokenSource> scans = new Dictionary<ScanCallback, CancellationTokenSource>();

		internal BluetoothLeScanner(BluetoothAdapter adapter) { this.adapter = adapter; }

		public void StartScan(ScanCallback callback)
		{
			StartScan(null, null, callback);
		}

		/// <summary>
		/// The settings are ignored, so the half-second reporting period does not change with scan
		/// mode. Filters can test only a service UUID.
		/// </summary>
		public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
		{
			var cts = new CancellationTokenSource();
			lock (scans)
			{
				if (scans.ContainsKey(callback))
				{
					Task.Run(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
					return;
				}
				scans[callback] = cts;
			}
			Task.Run(async () =>
			{
				while (!cts.IsCancellationRequested)
				{
					foreach (var d in adapter.InRange())
					{
						bool le;
						lock (d.GattServices) le = d.GattServices.Count > 0;
						if (!le) continue;
						if (filters != null && filters.Count > 0 && !filters.Any(f => f.Matches(d))) continue;
						// Every result carries a fixed RSSI of -60 and no scan record or
						// advertising data.
						if (!cts.IsCancellationRequested) callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(d, -60));
					}
					try { await Task.Delay(500, cts.Token); } catch (TaskCanceledException) { }
				}
			});
		}

		public void StopScan(ScanCallback callback)
		{
			lock (scans)
			{
				if (scans.TryGetValue(callback, out var cts))
				{
					cts.Cancel();
					scans.Remove(callback);
				}
			}
		}
	}
}
