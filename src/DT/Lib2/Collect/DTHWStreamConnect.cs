/*
 * Treats a pair of .NET Streams as a collectable device. Connect(Stream, Stream, handler) wraps
 * the streams in a DTHWStreamDevice under a random code and registers it through ConnectDevice;
 * ConnectDevice1 marks it connected and links it back to this connection. Send and Receive resolve
 * the device and hand the work to DTHWStreamHelper, writing to OutStream and reading from
 * InStream. The reversed variants write into InStream or read from OutStream. Failures come back
 * as -1, and seek failures also set error to 1.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using GALRALIX.Lib.Net;
using GALRALIX.Lib.Utils;

namespace  GALRALIX.DT.Lib2.Collect
{
	public class DTHWStreamConnect : DTHWMultiConnectBase
	{
		public static uint Refresh_Buffer_Defaut = 0x8000;

		public DTHWStreamConnect ()
		{
		}
			
		public override async Task<int> Initialize ()
		{
			return await base.Initialize ();
		}
		public override async Task<int> UnInitialize ()
		{
			return await base.UnInitialize ();
		}
		/// <summary>
		/// The parameterless form always yields -1, because a stream connection can only be made
		/// from supplied streams.
		/// </summary>
		public override async Task<int> Connect ()
		{
			return await Task.FromResult (-1);
		}

		/// <summary>
		/// Called with no code, CreateDeviceFactory always builds a new DTHWStreamDevice, which the
		/// cast requires. The code is "S" followed by DSConvert.Random(9999, 99999), for example
		/// "S12345"; nothing here checks that it is unique.
		/// </summary>
		public virtual async Task<IDTHWDevice> Connect (Stream iStream, Stream oStream, object deviceHandler)
		{
			DTHWStreamDevice dv = (DTHWStreamDevice)CreateDeviceFactory ();
			dv.OutStream = oStream;
			dv.InStream = iStream;
			dv.DeviceHandler = deviceHandler;
			dv.Code = "S" + DSConvert.Random (9999, 99999).ToString ();
			dv.ConnectionStatus = DTHWConnectionStatus.Disconnected;
			ConnectionStatus = DTHWConnectionStatus.Connected;
			dv.ConnectionStatus = DTHWConnectionStatus.Connected;
			// When ConnectDevice reports zero or less, CloseConnection closes both streams and
			// sets Disconnected. Error is set afterwards so the final status records the failure,
			// and the method returns null instead of the device.
			if (await ConnectDevice (dv, false) <= 0) {
				dv.CloseConnection ();
				dv.ConnectionStatus = DTHWConnectionStatus.Error;
				UpdateConnectionStatus ();
				return null;
			}
			return dv;
		}

		/// <summary>
		/// Devices are disconnected before the error flag is reset and the connection is marked
		/// Disconnected, and only then does the base run its own teardown.
		/// </summary>
		public override async Task<int> Disconnect ()
		{
			await DisconnectAllDevices ();
			error = 0;
			ConnectionStatus = DTHWConnectionStatus.Disconnected;
			return await base.Disconnect ();

		}
		/// <summary>
		/// Returns -1 when the handle does not resolve to a stream device; otherwise the device's
		/// own availability rule decides.
		/// </summary>
		public override int GetAvailableBytesToRead (IDTHWDevice d)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			if (dv == null)
				return -1;
			return dv.GetAvailableBytesToRead ();
		}
			
		/// <summary>
		/// A timeout of -1 becomes DefaultReceiveTimeout, and a waitallchars of -1 becomes 1,
		/// meaning wait for at least one available byte. The result is -1 when there is no device
		/// or no InStream; otherwise it is the helper's result: bytes read, -1 for nothing
		/// available, or -2 when the stream throws.
		/// </summary>
		public override int Receive (IDTHWDevice d, IDTHWData da, int timeout = -1, int waitallchars = -1)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			DTHWData data = GetHWData (da);
			if (timeout == -1)
				timeout = DefaultReceiveTimeout;
			if (waitallchars == -1)
				waitallchars = 1;
			if (dv == null)
				return -1;
			if (dv.InStream != null) {
				return DTHWStreamHelper.Receive (dv, dv.InStream, da, timeout, waitallchars);
			}
			return -1;
		}
		public override async ValueTask<int> ReceiveAsync (IDTHWDevice d, IDTHWData da, int timeout = -1, int waitallchars = -1)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			DTHWData data = GetHWData (da);
			if (timeout == -1)
				timeout = DefaultReceiveTimeout;
			if (waitallchars == -1)
				waitallchars = 1;
			if (dv == null)
				return -1;
			if (dv.InStream != null) {
				return await DTHWStreamHelper.ReceiveAsync (dv, dv.InStream, da, timeout, waitallchars);
			}
			return -1;
		}

		/// <summary>
		/// Writes to OutStream and returns the byte count on success; it returns -1 when there is
		/// no device, no OutStream, or the write fails.
		/// </summary>
		public override int Send (IDTHWDevice d, IDTHWData da)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			DTHWData data = GetHWData (da);
			if (dv == null)
				return -1;
			if (dv.OutStream != null)
				return DTHWStreamHelper.Send (dv, dv.OutStream, da);
			return -1;
		}

		public override async ValueTask<int> SendAsync (IDTHWDevice d, IDTHWData da)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			DTHWData data = GetHWData (da);
			if (dv == null)
				return -1;
			if (dv.OutStream != null)
				return await DTHWStreamHelper.SendAsync (dv, dv.OutStream, da);
			return -1;
		}

		/// <summary>
		/// Same as Send but in the opposite direction: the bytes are written into the device's
		/// InStream.
		/// </summary>
		public virtual int SendToInStream (IDTHWDevice d, IDTHWData da)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			DTHWData data = GetHWData (da);
			if (dv == null)
				return -1;
			if (dv.InStream != null)
				return DTHWStreamHelper.Send (dv, dv.InStream, da);
			return -1;
		}
		public virtual async ValueTask<int> SendToInStreamAsync (IDTHWDevice d, IDTHWData da)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			DTHWData data = GetHWData (da);
			if (dv == null)
				return -1;
			if (dv.InStream != null)
				return await DTHWStreamHelper.SendAsync (dv, dv.InStream, da);
			return -1;
		}

		/// <summary>
		/// Same defaults and results as Receive, but it reads from OutStream, so data written by
		/// Send can be read back when the stream allows.
		/// </summary>
		public virtual int ReceiveFromOutStream (IDTHWDevice d, IDTHWData da, int timeout = -1, int waitallchars = -1)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			DTHWData data = GetHWData (da);
			if (timeout == -1)
				timeout = DefaultReceiveTimeout;
			if (waitallchars == -1)
				waitallchars = 1;
			if (dv == null)
				return -1;
			if (dv.OutStream != null) {
				return DTHWStreamHelper.Receive (dv, dv.OutStream, da, timeout, waitallchars);
			}
			return -1;
		}
		public virtual async ValueTask<int> ReceiveFromOutStreamAsync (IDTHWDevice d, IDTHWData da, int timeout = -1, int waitallchars = -1)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			DTHWData data = GetHWData (da);
			if (timeout == -1)
				timeout = DefaultReceiveTimeout;
			if (waitallchars == -1)
				waitallchars = 1;
			if (dv == null)
				return -1;
			if (dv.OutStream != null) {
				return await DTHWStreamHelper.ReceiveAsync (dv, dv.OutStream, da, timeout, waitallchars);
			}
			return -1;
		}

		/// <summary>
		/// Moves OutStream to the absolute position k and returns the new position. With no
		/// OutStream it returns 0. If the stream throws, for instance because it cannot seek, it
		/// returns -1 and sets error to 1.
		/// </summary>
		public virtual long SendSeek (IDTHWDevice d, long k)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			if (dv == null)
				return -1;
			long ss = 0;

			try{
				if(dv.OutStream!=null)
					ss = dv.OutStream.Seek(k, SeekOrigin.Begin);
			}catch{
				error = 1;
				return -1;
			}    

			return ss;
		}

		/// <summary>
		/// The InStream counterpart of SendSeek, with the same return values: 0 without a stream,
		/// -1 and error set to 1 on an exception.
		/// </summary>
		public virtual long ReceiveSeek (IDTHWDevice d, long k)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
			if (dv == null)
				return -1;
			long ss = 0;

			try {
			    if(dv.InStream!=null)
					ss = dv.InStream.Seek(k, SeekOrigin.Begin);
			}catch{
				error = 1;
				return -1;
			}    
			return ss;
		}

		/// <summary>
		/// Sets the device's Conn to this connection so later calls can reach it from the device.
		/// It returns -1 only when the handle is not a stream device.
		/// </summary>
		public override async Task<int> ConnectDevice1 (IDTHWDevice d)
		{
			DTHWStreamDevice dv = GetStreamDevice (d);
     	    if (dv == null)
				return -1; 
			dv.ConnectionStatus = DTHWConnectionStatus.Connected;
		    dv.Conn = this;
			return 1;
		}

		/// <summary>
		/// Same resolution rule as the socket variant: the device itself, then its ConnDevice, else
		/// null.
		/// </summary>
		public virtual DTHWStreamDevice GetStreamDevice (IDTHWDevice d)
		{
			if (d == null)
				return null;
			if (d is DTHWStreamDevice)
				return (DTHWStreamDevice)d;
			if (d.ConnDevice is DTHWStreamDevice)
				return (DTHWStreamDevice)d.ConnDevice;
			return null;
		}

        /// <summary>
        /// Reuses a connected device whose code matches, optionally closing it first; otherwise it
        /// returns a new DTHWStreamDevice.
        /// </summary>
        public override IDTHWDevice CreateDeviceFactory(string code = null, bool close_previous_connection = false)
        {
            if (string.IsNullOrEmpty(code) == false)
            {
                IDTHWDevice device = GetConnectedDevice(code);
                if (device != null)
                {
                    if (close_previous_connection)
                        device.CloseConnection();
                    return device;
                }
            }
            return new DTHWStreamDevice();
        }
    }
}
