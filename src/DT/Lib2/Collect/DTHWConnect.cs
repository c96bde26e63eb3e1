/*
 * Defines a base hardware connection that holds a connection status, two device callbacks and
 * overridable connect, send and receive operations, most of which return fixed codes until a
 * subclass overrides them. The overloads without a device pass GetDefaultDevice() to the overloads
 * that take one, and GetDefaultDevice returns null here. The byte-list overloads wrap the list
 * with DTHWData.GetHWData. The async send and receive call the synchronous Send and Receive, so a
 * subclass that overrides only those also gets async versions that work. Dispose runs Disconnect
 * and then UnInitialize synchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect {
	/* Connection HardWare Definitions */
	public class DTHWConnect : IDisposable {
		/* errorcode */
		public int          error               = 0;
		/* public value */
		public int	        DefaultReceiveTimeout = 10000;

		/// <summary>
		/// Set through OnDeviceClose and raised by OnDeviceCloseEvent; UnInitialize sets it back to
		/// null.
		/// </summary>
		protected GALRALIX.Lib.Utils.TypedEventHandler<DTHWConnect, IDTHWDevice>
							deviceCloseCallback     = null;
		protected GALRALIX.Lib.Utils.TypedEventHandler<DTHWConnect, IDTHWDevice>
							deviceConnectedCallback = null;

		public DTHWConnectionStatus
							ConnectionStatus { get; set; }

		public DTHWConnect() {
		}
		~DTHWConnect() {}

		public virtual async Task<int>
						Connect() { return -1; }
		public virtual async Task<int>
						Disconnect() { return 1; }
		public virtual void Dispose()    {
			// Disconnect runs before UnInitialize, so any callback that a subclass raises while
			// disconnecting still reaches its handler before both callbacks are cleared.
			GALRALIX.Lib.Utils.DSAsyncHelper.RunSync(Disconnect());
			GALRALIX.Lib.Utils.DSAsyncHelper.RunSync(UnInitialize());
		}

		public virtual async Task<int>
						ConnectDevice(IDTHWDevice d, bool rebuildConnection=false) {
			// The base version ignores d and only marks the whole connection as Connected.
			ConnectionStatus	= DTHWConnectionStatus.Connected;
			return 1;
		}
		public virtual async Task<int>
						DisconnectDevice(IDTHWDevice d, bool fullDisconnect=true) {
			// The base version ignores d and fullDisconnect and marks the whole connection as
			// Disconnected.
			ConnectionStatus	= DTHWConnectionStatus.Disconnected;
			return 1;
		}
		public virtual async Task<int>
						ReconnectDevice(IDTHWDevice d, bool rebuildConnection=true) {
			// A null device gives -1; any other device gives 1 and leaves ConnectionStatus
			// unchanged.
			if(d == null)
				return -1;
						return 1;
		}

        public virtual async Task<int>
						ConnectAllDevices() { return -1; }
        public virtual async Task<int>
						DisconnectAllDevices() { return 1; }
        public virtual async Task<int>
						Initialize() { return 1; }
        public virtual async Task<int>
						UnInitialize() {
			deviceConnectedCallback	= null;
			deviceCloseCallback		= null;
			return 1;
		}

		public virtual bool IsConnected() {
			// Three statuses count as connected; any other status, such as Disconnected, gives
			// false.
			return (ConnectionStatus == DTHWConnectionStatus.Connected ||
					ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord ||
					ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused);
		}

		// default port operation
		public virtual int GetAvailableBytesToRead() {
			// In the base class the default device is null, so this returns -2.
			return GetAvailableBytesToRead(GetDefaultDevice());
		}
		public virtual int Receive(IDTHWData data, int timeout=-1, int waitallchars=-1) {
			return Receive(GetDefaultDevice(), data, timeout, waitallchars);
		}
		public virtual int Send(IDTHWData data) {
			return Send(GetDefaultDevice(), data);
		}

		public static async ValueTask<int>
						ThreadSleepAsync(int milliseconds) {
			// Zero and negative values return at once without a delay, and the result is 1 either
			// way.
			if(milliseconds < 1)
				return 1;
			await Task.Delay(milliseconds);
			return 1;
		}
		public static int
						ThreadSleep(int milliseconds) {
			if(milliseconds < 1)
				return 1;
			System.Threading.Thread.Sleep(milliseconds);
			return 1;
		}


		// default port operation
		public virtual async ValueTask<int>
						ReceiveAsync(IDTHWData data, int timeout=-1, int waitallchars=-1) {
			return await ReceiveAsync(GetDefaultDevice(), data, timeout, waitallchars);
		}
		public virtual async ValueTask<int>
						SendAsync(IDTHWData data) {
			return await SendAsync(GetDefaultDevice(), data);
		}

		public virtual async ValueTask<int>
						ReceiveBytesAsync(IDTHWDevice d,
							  IList<byte> /*out*/ data,
			                  int timeout=-1,
			                  int waitallchars=-1) {
			// The caller's list is wrapped by DTHWData.GetHWData and passed on to the device
			// overload along with the timeouts.
			return await ReceiveAsync(d, DTHWData.GetHWData(data), timeout, waitallchars);
			}
		public virtual async ValueTask<int>
						SendBytesAsync(IDTHWDevice d, IList<byte> data) {
			return await SendAsync(d, DTHWData.GetHWData(data));
		}

		public virtual int
						ReceiveBytes(IDTHWDevice d,
			                      IList<byte> /*out*/ data,
			                      int timeout=-1,
			                      int waitallchars=-1) {
			return Receive(d, DTHWData.GetHWData(data), timeout, waitallchars);
		}
		public virtual int
						SendBytes(IDTHWDevice d, IList<byte> data) {
			return Send(d, DTHWData.GetHWData(data));
		}

		public virtual int
						GetAvailableBytesToRead(IDTHWDevice d) {
			// Only a ConnDevice that implements IDTHWStreamDevice is asked for its count; a null
			// device, a null ConnDevice or a device that is not a stream gives -2.
			if(d != null && d.ConnDevice != null &&
				(object)(d.ConnDevice) is IDTHWStreamDevice)	
					return ((IDTHWStreamDevice)(object)(d.ConnDevice)).GetAvailableBytesToRead();
			return -2;
		}

		public virtual bool
						IsConnected(IDTHWDevice d) {
			// With no device or no ConnDevice the result is false; otherwise the answer comes from
			// ConnDevice itself.
			if(d == null || d.ConnDevice == null)
				return false;
			else
				return d.ConnDevice.IsConnected();
		}

		public virtual int
						Receive(IDTHWDevice d, IDTHWData data, int timeout=-1, int waitallchars=-1) {
			return -1;
		}
		public virtual int
						Send(IDTHWDevice d, IDTHWData data) {
			return -1;
		}
		public virtual async ValueTask<int>
						ReceiveAsync(IDTHWDevice d, IDTHWData data, int timeout=-1, int waitallchars=-1) {
			// Nothing is awaited, so the call blocks for the whole synchronous Receive and then
			// completes.
			return Receive(d, data, timeout, waitallchars);
		}
		public virtual async ValueTask<int>
						SendAsync(IDTHWDevice d, IDTHWData data) {
			return Send(d, data);
		}

		public virtual IDTHWDevice
						GetDefaultDevice() {
			// Because this returns null, every default-port overload in the base class passes a
			// null device.
			return null;
		}

		public virtual async ValueTask<int>
						GetDeviceCount() {
			return 1;
		}
		public virtual async ValueTask<DTHWDeviceList>
						GetDevices() {
			return null;
		}

		/// <summary>
		/// Returns ConnDevice when it is set and d itself when it is not, so callers always receive
		/// a device unless d is null.
		/// </summary>
		public virtual IDTHWDevice
						GetConnDevice(IDTHWDevice d) {
			if(d == null)
				return null;
			if(d.ConnDevice != null && d.ConnDevice != null)
				return d.ConnDevice;
			else
				return d;
		}

		public virtual void SetConnectionStatus(DTHWConnectionStatus cs) {
			ConnectionStatus    = cs;
		}
		public virtual string
						GetErrorString() {
			return null;
		}



		public GALRALIX.Lib.Utils.TypedEventHandler<DTHWConnect, IDTHWDevice>
						OnDeviceClose {
			get { 
				return deviceCloseCallback;
			}
			set {
				deviceCloseCallback = value;
			}
		}
		/// <summary>
		/// Only raised when a handler is set, and the sender is always this connection.
		/// </summary>
		protected void OnDeviceCloseEvent(IDTHWDevice d) {
			if(deviceCloseCallback != null) {
				deviceCloseCallback(this, d);
			}
		}

		public GALRALIX.Lib.Utils.TypedEventHandler<DTHWConnect, IDTHWDevice>
						OnDeviceConnected {
			get { 
				return deviceConnectedCallback;
			}
			set {
				deviceConnectedCallback = value;
			}
		}
		protected void OnDeviceConnectedEvent(IDTHWDevice d) {
			if(deviceConnectedCallback != null) {
				deviceConnectedCallback(this, d);
			}
		}
	}
}
