/*
 * Opens telnet-style TCP connections to devices and wraps each socket in a device object that the
 * stream base class reads and writes. Create or Connect dials the host through GetConnect and
 * attaches the socket and stream to a DTHWTelnetDevice. It then runs the overridable CheckConnect
 * handshake and can log in using prompt-driven ReadString/WriteLine calls that strip telnet
 * negotiation. Sends either go straight to the stream or, after EnableAsync turns on write
 * queuing, are queued under _locker and drained by a background AsyncWorker. That worker writes
 * under _locker1, the same lock Receive passes to the stream helper, and cached
 * isAsynConnected/isAsynAvailable values let status checks avoid touching the socket while it
 * runs.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Concurrent;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
	public class DTHWTelnetConnect : DTHWStreamConnect
	{
		/// <summary>
		/// Connection target and credentials remembered by the host/port Connect so ReconnectDevice
		/// can dial the same endpoint again.
		/// </summary>
		public string c_hostname;
		public int c_port;
		public string c_username;
		public string c_password;

		/// <summary>
		/// Quiet period in milliseconds that ReadString sleeps between read passes; Login swaps in
		/// its own timeout for the duration of the login.
		/// </summary>
		public int TimeOutMs= 100;

		public DTHWTelnetConnect() : base()
		{
			// A 10 s default used for socket and stream timeouts in GetConnect and for Receive
			// when no timeout is passed.
			DefaultReceiveTimeout = 10000;
		}

		/// <summary>
		/// Builds a connection, initializes it and dials the host; when Connect yields no device
		/// the connection is uninitialized again and null is returned, so callers only get a device
		/// that passed CheckConnect and any login.
		/// </summary>
		public static async ValueTask<IDTHWDevice>
		Create(string hostname, int port, string username = null, string password = null)
		{
			DTHWTelnetConnect conn = new DTHWTelnetConnect();
			int res1 = await conn.Initialize();
			if (res1 > 0)
			{
				IDTHWDevice dev = await conn.Connect(hostname, port, username, password);
				if (dev == null)
				{
					await conn.UnInitialize();
					return null;
				}
				else
				{
					return dev;
				}
			}

			return null;
		}

		/// <summary>
		/// Same as the host overload but adopts an already connected socket; this path runs no
		/// CheckConnect and no login.
		/// </summary>
		public static async ValueTask<IDTHWDevice>
		Create(TcpClient tcpSocket1, NetworkStream tcpStream1)
		{
			DTHWTelnetConnect conn = new DTHWTelnetConnect();
			int res1 = await conn.Initialize();
			if (res1 > 0)
			{
				IDTHWDevice dev = await conn.Connect(tcpSocket1, tcpStream1);
				if (dev == null)
				{
					await conn.UnInitialize();
					return null;
				}
				else
				{
					return dev;
				}
			}

			return null;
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
		/// The parameterless override opens nothing: it only disconnects and reports -1, so
		/// connecting requires one of the overloads taking a host or a socket.
		/// </summary>
		public override async Task<int> Connect()
		{
			await Disconnect();

			return -1;
		}

		public struct DTHWTelnetConnect_GetConnect_Result
		{
			public int status;
			public TcpClient tcpSocket;
			public NetworkStream tcpStream;
		}
		/// <summary>
		/// Dials hostname:port and applies DefaultReceiveTimeout to both socket and stream. Status
		/// -1 means an empty host, a non-positive port or a failed connect; on failure whatever was
		/// opened is closed before returning.
		/// </summary>
		public async ValueTask<DTHWTelnetConnect_GetConnect_Result>
		GetConnect(string hostname, int port, string username = null, string password = null)
		{
			if ((hostname ?? "") == "" || port <= 0)
			{
				return new DTHWTelnetConnect_GetConnect_Result() { status = -1 };
			}

			TcpClient tcpSocket1 = null;
			NetworkStream tcpStream1 = null;

			try
			{
				tcpSocket1 = new TcpClient();
				await tcpSocket1.ConnectAsync(hostname, port);
				if (tcpSocket1 != null &&
						tcpSocket1.Connected
						)
				{
					tcpSocket1.ReceiveTimeout = DefaultReceiveTimeout;
					tcpSocket1.SendTimeout = DefaultReceiveTimeout;

					tcpStream1 = tcpSocket1.GetStream();
					tcpStream1.ReadTimeout = DefaultReceiveTimeout;
					tcpStream1.WriteTimeout = DefaultReceiveTimeout;
				}
			}
			catch (Exception ex)
			{
				if (tcpStream1 != null)
					tcpStream1.Close();
				if (tcpSocket1 != null)
					tcpSocket1.Dispose();

				return new DTHWTelnetConnect_GetConnect_Result() { status = -1 };
			}

			return new DTHWTelnetConnect_GetConnect_Result() { status = 1, tcpSocket = tcpSocket1, tcpStream = tcpStream1 };
		}

		public async ValueTask<IDTHWDevice>
		Connect(string hostname, int port, string username = null, string password = null)
		{
			c_hostname = hostname;
			c_port = port;
			c_username = username;
			c_password = password;

			// The raw socket and stream are handed to the socket overload, which wraps them in a
			// device object.
			DTHWTelnetConnect_GetConnect_Result ret1 = await GetConnect(hostname, port, username, password);
			TcpClient tcpSocket1 = ret1.tcpSocket;
			NetworkStream tcpStream1 = ret1.tcpStream;

			IDTHWDevice dev1 = await Connect(tcpSocket1, tcpStream1);
			DTHWTelnetDevice device = GetTelnetDevice(dev1);
			// No device could be built, for example because the dial failed and the socket is
			// null, so anything GetConnect opened is released here.
			if (device == null)
			{
				if (tcpStream1 != null)
					tcpStream1.Close();
				if (tcpSocket1 != null)
					tcpSocket1.Dispose();

				return null;
			}

			// Code combines the endpoint with a random suffix, e.g. host:23 S12345, so repeat
			// connections to the same endpoint are unlikely to share a code.
			device.Code = hostname + ":" + port.ToString() + " S" + DSConvert.Random(9999, 99999).ToString();

			// Subclasses override CheckConnect with a handshake; a result of zero or below closes
			// the device.
			int check1 = await CheckConnect(device);
			if (check1 <= 0)
			{
				await DisconnectDevice(device, true);
				return null;
			}

			try
			{
				// Login runs only when both username and password are non-empty; an exception from
				// a missing prompt closes the device and yields null.
				if ((username ?? "") != "" && (password ?? "") != "")
				{
					await Login(device, username, password, 5000);
				}
			}
			catch (Exception ex)
			{
				await DisconnectDevice(device, true);
				return null;
			}

			return device;
		}


		public async ValueTask<IDTHWDevice>
		Connect(TcpClient tcpSocket1, NetworkStream tcpStream1)
		{
			if (tcpSocket1 == null || !tcpSocket1.Connected)
				return null;

			// A missing stream is taken from the socket and given the default timeouts.
			if (tcpStream1 == null)
			{
				tcpStream1 = tcpSocket1.GetStream();
				tcpStream1.ReadTimeout = DefaultReceiveTimeout;
				tcpStream1.WriteTimeout = DefaultReceiveTimeout;
			}

			// The same NetworkStream serves as both input and output stream in the base connect.
			IDTHWDevice dev1 = await Connect(tcpStream1, tcpStream1, tcpSocket1);

			DTHWTelnetDevice device = GetTelnetDevice(dev1);
			if (device == null)
				return null;

			device.TcpSocket = tcpSocket1;
			device.TcpStream = tcpStream1;
			device.DeviceHandler = tcpSocket1;

			return device;
		}

		public virtual async ValueTask<int>
		CheckConnect(IDTHWDevice d)
		{
			return 1;
		}


		/// <summary>
		/// Redials using the endpoint saved by the host Connect. With rebuildConnection the device
		/// is marked Disconnected and closed in both branches before redialing; without it a live
		/// socket is kept and only a dead one is closed and redialed. Returns 1 on success and -1
		/// when there is no telnet device or the dial fails, in which case the connection status
		/// becomes Error.
		/// </summary>
		public override async Task<int>
		ReconnectDevice(IDTHWDevice d, bool rebuildConnection = true)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);

			if (device == null)
				return -1;
			if (rebuildConnection)
				device.ConnectionStatus = DTHWConnectionStatus.Disconnected;

			if (device.IsConnected())
			{
				if (rebuildConnection && device.IsConnected())
				device.CloseConnection();
			}
			else
			{
				device.CloseConnection();
			}

			try
			{
				if ( rebuildConnection || 
						device.IsConnected()==false
					)
				{
					int res1 = -1;

					DTHWTelnetConnect_GetConnect_Result ret1 = await GetConnect(c_hostname, c_port, c_username, c_password);
					TcpClient tcpSocket1 = ret1.tcpSocket;
					NetworkStream tcpStream1 = ret1.tcpStream;
					// A null socket means GetConnect failed.
					if (tcpSocket1 != null)
					{
						device.TcpSocket = tcpSocket1;
						device.TcpStream = tcpStream1;
						device.DeviceHandler = tcpSocket1;
						device.OutStream = tcpStream1;
						device.InStream = tcpStream1;

						res1 = 1;
					}

					if (res1 <= 0)
					{
						ConnectionStatus = DTHWConnectionStatus.Error;
						UpdateConnectionStatus();
						return -1;
					}

					device.Conn = this;
				}
			}
			catch (Exception ex)
			{
				ConnectionStatus = DTHWConnectionStatus.Error;
				UpdateConnectionStatus();
				return -1;
			}


			ConnectionStatus = DTHWConnectionStatus.Connected;

			device.ConnectionStatus = DTHWConnectionStatus.Connected;

			return 1;
		}



		public override async Task<int> Disconnect()
		{
			ConnectionStatus = DTHWConnectionStatus.Disconnected;

			return await base.Disconnect();
		}

		/// <summary>
		/// Turns queued writing on or off for one device; async_enable_read is always forced off.
		/// Enabling creates the queue and wake event once, caches socket status, and starts
		/// AsyncWorker on its own thread only if none is running. Disabling clears the flag, wakes
		/// the worker so it sees the flag and exits, waits for its task, then closes the event and
		/// drops the queue with anything still unsent.
		/// </summary>
		public async Task<int>
		EnableAsync(IDTHWDevice d, bool async_enable_read1, bool async_enable_write1)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);

			device.async_enable_read = false;
			device.async_enable_write = async_enable_write1;
			if (device.async_enable_write)
			{
				if (device.async_queue_write == null)
					device.async_queue_write = new Queue<IDTHWData>();

				if (device.async_trigger_write == null)
					device.async_trigger_write = new AutoResetEvent(false);

				device.isAsynConnected = IsSocketConnected(device, false);
				device.isAsynAvailable = GetAvailable(device, false);

				if (device.async_thread == null)
				{
					device.async_thread_cancellationtoken = new CancellationTokenSource();
					device.async_thread = DSAsyncHelper.RunAsyncNewThreadCultureAware(async () => { await AsyncWorker(device); }, device.async_thread_cancellationtoken);
				}
			}
			else
			{
				device.async_enable_write = false;

				if (device.async_trigger_write != null && device.async_thread != null)
					device.async_trigger_write.Set();

				if (device.async_thread != null)
					device.async_thread.Wait();
				device.async_thread = null;

				if (device.async_trigger_write != null)
					device.async_trigger_write.Close();
				device.async_trigger_write = null;

				if (device.async_queue_write != null)
				{
					device.async_queue_write.Clear();
				}
				device.async_queue_write = null;
			}


			return 1;
		}


		/// <summary>
		/// Drives a prompt-based login in which each prompt must end with ':' after trimming,
		/// otherwise an exception is thrown. The shared TimeOutMs is replaced by LoginTimeOutMs so
		/// each read waits that long for trailing data, and it is restored at the end. The
		/// accumulated text of all three reads is returned.
		/// </summary>
		public async Task<string>
		Login(IDTHWDevice d, string Username, string Password, int LoginTimeOutMs)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);

			int TimeOutMsOrg1 = TimeOutMs;
			TimeOutMs = LoginTimeOutMs;

			string s = ReadString(d);
			if (s == null || !s.TrimEnd().EndsWith(":"))
				throw new Exception("Failed to connect : no login prompt");
			WriteLine(d, Username);

			s = s + ReadString(d);
			if (s == null || !s.TrimEnd().EndsWith(":"))
				throw new Exception("Failed to connect : no password prompt");
			WriteLine(d, Password);

			s = s + ReadString(d);
			TimeOutMs = TimeOutMsOrg1;
			return s;
		}

		public void
		WriteLine(IDTHWDevice d, string cmd)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);
			// Lines end with a single line feed.
			WriteString(d, cmd + "\n");
		}

		/// <summary>
		/// Writes the text as ASCII straight to the TCP stream, so non-ASCII characters become '?'.
		/// Nothing is sent when the socket is not connected.
		/// </summary>
		public void
		WriteString(IDTHWDevice d, string cmd)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);
			bool conn1 = IsSocketConnected(device, false);

			if (conn1 == false)
				return;

			Byte[] buf = Encoding.ASCII.GetBytes(cmd.Replace("\0xFF", "\0xFF\0xFF"));
			device.TcpStream.Write(buf, 0, buf.Length);
		}

		/// <summary>
		/// Collects text until the line goes quiet: after each parse pass it sleeps TimeOutMs and
		/// repeats while more bytes have arrived. With the default 100 ms, bursts arriving less
		/// than 100 ms apart are joined into one string. Returns null when the socket is down.
		/// </summary>
		public string
		ReadString(IDTHWDevice d)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);
			bool conn1 = IsSocketConnected(device, false);

			if (conn1 == false)
				return null;

			DSStringBuilder all = new DSStringBuilder();
			do
			{
				ParseTelnet(d, all);

				DSAsyncHelper.Sleep(TimeOutMs);

			} while (device.TcpSocket.Available > 0);

			return all.ToString();
		}

		/// <summary>
		/// Consumes every byte currently available; ordinary bytes are appended as characters and a
		/// 255 (IAC) byte starts a command. For WILL/WONT/DO/DONT (251-254) the option byte is read
		/// and a reply is written at once: option 3 is accepted (DO gets WILL, the rest get DO) and
		/// any other option is refused (DO gets WONT, the rest get DONT). Other command bytes are
		/// dropped.
		/// </summary>
		private void
		ParseTelnet(IDTHWDevice d, DSStringBuilder sb)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);
			bool conn1 = IsSocketConnected(device, false);

			if (conn1 == false)
				return;

			while (device.TcpSocket.Available > 0)
			{
				int input = device.TcpStream.ReadByte();
				// -1 marks end of stream; the loop then relies on Available to stop.
				if (input == -1) continue;
				switch (input)
				{
					case 255:
						{
							int inputverb = device.TcpStream.ReadByte();
							switch (inputverb)
							{
								case -1:
									break;
								case 251:
								case 252:
								case 253:
								case 254:
									{
										int inputoption = device.TcpStream.ReadByte();
										if (inputoption == -1) break;
										device.TcpStream.WriteByte(255);
										if (inputoption == 3)
											device.TcpStream.WriteByte((byte)(inputverb == 253 ? 251 : 253));
										else
											device.TcpStream.WriteByte((byte)(inputverb == 253 ? 252 : 254));
										device.TcpStream.WriteByte((byte)inputoption);
										break;
									}
								case 255:
									{
										sb.Append(inputverb.ToString());
										break;
									}
								default:
									break;
							}
							break;
						}
					default:
						{
							sb.Append(((char)input).ToString());
							break;
						}
				}
			}
		}

		/// <summary>
		/// Receives through the shared stream helper. While queued writing is on, _locker1 is
		/// passed so the read does not overlap a write or status probe by AsyncWorker. Arguments of
		/// -1 select DefaultReceiveTimeout and a minimum of one character, and the cached
		/// connection and availability values are refreshed afterwards.
		/// </summary>
		public override int
		Receive(IDTHWDevice d, IDTHWData da, int timeout = -1, int waitallchars = -1)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);
			DTHWData data = GetHWData(da);

			object lockerobj1 = null;
			if (device.async_enable_write)
				lockerobj1 = device._locker1;

			if (timeout == -1)
				timeout = DefaultReceiveTimeout;
			if (waitallchars == -1)
				waitallchars = 1;

			if (device == null)
				return -1;

			int r = -1;
			if (device.InStream != null)
			{
				r = DTHWStreamHelper.Receive(device, device.InStream, da, timeout, waitallchars, lockerobj1);
			}
			else
			{
				r = -1;
			}

			device.isAsynConnected = IsSocketConnected(device, false);
			device.isAsynAvailable = GetAvailable(device, false);

			return r;
		}

		/// <summary>
		/// Awaitable twin of Receive with the same locking and defaults.
		/// </summary>
		public override async ValueTask<int>
		ReceiveAsync(IDTHWDevice d, IDTHWData da, int timeout = -1, int waitallchars = -1)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);
			DTHWData data = GetHWData(da);

			object lockerobj1 = null;
			if (device.async_enable_write)
				lockerobj1 = device._locker1;

			if (timeout == -1)
				timeout = DefaultReceiveTimeout;
			if (waitallchars == -1)
				waitallchars = 1;

			if (device == null)
				return -1;

			int r = -1;
			if (device.InStream != null)
			{
				r = await DTHWStreamHelper.ReceiveAsync(device, device.InStream, da, timeout, waitallchars, lockerobj1);
			}
			else
			{
				r = -1;
			}

			device.isAsynConnected = IsSocketConnected(device, false);
			device.isAsynAvailable = GetAvailable(device, false);

			return r;
		}


		/// <summary>
		/// With queued writing on, the data is enqueued under _locker and its size is reported as
		/// sent at once; the actual write happens later in AsyncWorker. The worker is woken only
		/// when the queue holds one item or more than 50, because the worker keeps looping without
		/// waiting while items remain. Otherwise the data is written directly, and
		/// error_write_count counts consecutive failures and is reset by any success.
		/// </summary>
		public override int
		Send(IDTHWDevice d, IDTHWData da)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);
			DTHWData data = GetHWData(da);

			if (device == null)
				return -1;

			if (device.async_enable_write &&
					device.async_queue_write != null
					)
			{
				int cnt1 = 0;

				lock (device._locker)
				{
					device.async_queue_write.Enqueue(data);

					cnt1 = device.async_queue_write.Count;
				}

				if (cnt1 > 1 && cnt1 <= 50)
				{
				}
				else
				{
					device.async_trigger_write.Set();
				}

				return (int)data.size;
			}

			int r = -1;
			if (device.OutStream != null)
			{
				r = DTHWStreamHelper.Send(device, device.OutStream, da, null);
			}
			else
			{
				r = -1;
			}

			if (r < 0)
				device.error_write_count++;
			else
			{
				device.error_write_count = 0;
			}

			return r;
		}

		/// <summary>
		/// Awaitable twin of Send with the same queueing rules.
		/// </summary>
		public override async ValueTask<int>
		SendAsync(IDTHWDevice d, IDTHWData da)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);
			DTHWData data = GetHWData(da);

			if (device == null)
				return -1;

			if (device.async_enable_write &&
					device.async_queue_write != null
					)
			{
				int cnt1 = 0;

				lock (device._locker)
				{
					device.async_queue_write.Enqueue(data);

					cnt1 = device.async_queue_write.Count;
				}

				if (cnt1 > 1 && cnt1 <= 50)
				{
				}
				else
				{
					device.async_trigger_write.Set();
				}

				return (int)data.size;
			}

			int r = -1;
			if (device.OutStream != null)
			{
				r = await DTHWStreamHelper.SendAsync(device, device.OutStream, da, null);
			}
			else
			{
				r = -1;
			}

			if (r < 0)
				device.error_write_count++;
			else
			{
				device.error_write_count = 0;
			}

			return r;
		}


		public override bool
		IsConnected()
		{
			return base.IsConnected();
		}

		/// <summary>
		/// True when the device has a socket and stream and the socket reports connected. With
		/// async_check while queued writing is on, the cached isAsynConnected is returned without
		/// touching the socket; otherwise the live check also refreshes both cached values.
		/// </summary>
		public bool
		IsSocketConnected(IDTHWDevice d, bool async_check = true)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);

			int r = -1;
			if ( device != null &&
					device.TcpSocket != null &&
					device.TcpStream != null
					)
			{
				r = 1;
			}
			else
			{
				r = -1;
			}

			if (r <= 0)
				return false;

			if (async_check && device.async_enable_write)
			{
				return device.isAsynConnected;
			}

			if (device.IsConnected())
			{
				device.isAsynConnected = true;
				device.isAsynAvailable = device.GetAvailableBytesToRead();
				return true;
			}
			else
			{
				device.isAsynConnected = false;
				device.isAsynAvailable = -1;
				return false;
			}
		}

		/// <summary>
		/// Returns the bytes waiting on the socket, or -1 when there is no socket or stream or the
		/// socket is disconnected; it follows the same cache rule as IsSocketConnected.
		/// </summary>
		public int
		GetAvailable(IDTHWDevice d, bool async_check = true)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);

			int r = -1;
			if (device.TcpSocket != null &&
					device.TcpStream != null
					)
			{
				r = 1;
			}
			else
			{
				r = -1;
			}

			if (r <= 0)
				return -1;

			if (async_check && device.async_enable_write)
			{
				return device.isAsynAvailable;
			}

			r = device.GetAvailableBytesToRead();
			device.isAsynAvailable = r;

			return r;
		}


		/// <summary>
		/// Background writer loop for one device. It exits and clears async_thread once the stream,
		/// socket or queue is gone or queued writing is disabled. Each pass dequeues at most one
		/// item under _locker, refreshes the cached status under _locker1, then sends with _locker1
		/// so receives cannot interleave; a failed or unwritable send bumps error_write_count and
		/// drops that item. When the queue is empty it waits up to 10 s for a wake-up, and on
		/// timeout it refreshes the cached status.
		/// </summary>
		private async Task
		AsyncWorker(IDTHWDevice d)
		{
			DTHWTelnetDevice device = GetTelnetDevice(d);

			while (true)
			{
				if (device.TcpStream == null ||
						device.async_enable_write == false ||
						device.async_queue_write == null ||
						device.TcpSocket == null
						)
				{
					device.isAsynConnected = false;
					device.isAsynAvailable = 0;

					device.async_thread = null;
					break;
				}

				IDTHWData out_data = null;

				int async_queue_write_count = 0;
				lock (device._locker)
				{
					async_queue_write_count = device.async_queue_write.Count;
					if (device.async_queue_write.Count > 0)
					{
						out_data = device.async_queue_write.Dequeue();
					}
				}

				if (async_queue_write_count > 0)
				{
					// A null item was dequeued, so the loop moves on to the next.
					if (out_data == null)
						continue;

					lock (device._locker1)
					{
						device.isAsynConnected = IsSocketConnected(device, false);
						device.isAsynAvailable = GetAvailable(d, false);
					}

					if (device.TcpStream.CanWrite == false)
					{
						device.error_write_count++;
						continue;
					}

					try
					{
						if (device.OutStream != null)
						{
							await DTHWStreamHelper.SendAsync(device, device.OutStream, out_data, device._locker1);
						}
					}
					catch (Exception ex)
					{
						device.error_write_count++;

						continue;
					}

					device.error_write_count = 0;
				}

				if (async_queue_write_count <= 0)
				{
					if (device.TcpSocket == null)
					{
						device.isAsynConnected = false;
						device.isAsynAvailable = 0;
					}

					if (device.async_trigger_write.WaitOne(10000) == false)
					{
						lock (device._locker1)
						{
							if (device.TcpSocket == null)
							{
								device.isAsynConnected = false;
								device.isAsynAvailable = 0;
								continue;
							}

							device.isAsynConnected = IsSocketConnected(device, false);

							device.isAsynAvailable = GetAvailable(d, false);
						}
					}
				}
			}
		}

		public override DTHWStreamDevice
		GetStreamDevice(IDTHWDevice d)
		{
			return GetTelnetDevice(d);
		}

		/// <summary>
		/// Accepts either the telnet device itself or a wrapper whose ConnDevice is one. Subclasses
		/// override this to return their own device type, and every method here goes through it.
		/// </summary>
		public virtual DTHWTelnetDevice
		GetTelnetDevice(IDTHWDevice d)
		{
			if (d == null)
				return null;
			if (d is DTHWTelnetDevice)
			{
				return (DTHWTelnetDevice)(d);
			}
			if (d.ConnDevice is DTHWTelnetDevice)
				return (DTHWTelnetDevice)(d.ConnDevice);
			return null;
		}




		/// <summary>
		/// Returns the already connected device registered under code, closing it first if
		/// requested. When code is empty or unknown it returns a new unconnected DTHWTelnetDevice.
		/// </summary>
		public override IDTHWDevice
		CreateDeviceFactory(string code = null, bool close_previous_connection = false)
		{
			if ((code ?? "") != "")
			{
				IDTHWDevice d1 = GetConnectedDevice(code);
				if (d1 != null)
				{
					if (close_previous_connection)
					{
						d1.CloseConnection();
					}

					return d1;
				}
			}

			return new DTHWTelnetDevice();
		}
	}



	/// <summary>
	/// Per-connection device state, including the write queue and worker handles driven by the
	/// connection class.
	/// </summary>
	public class DTHWTelnetDevice : DTHWStreamDevice
	{
		/// <summary>
		/// _locker guards async_queue_write; _locker1 serializes stream writes, receives and status
		/// probes while queued writing is on.
		/// </summary>
		public readonly object _locker = new object();
		public readonly object _locker1 = new object();

		public TcpClient TcpSocket = null;

		/// <summary>
		/// Setting the stream sets both InStream and OutStream, and reading it returns InStream
		/// cast back.
		/// </summary>
		public NetworkStream TcpStream
		{
			get { return (NetworkStream)InStream; }
			set { InStream = value; OutStream = value; }
		}

		public bool async_enable_read = false;

		public bool async_enable_write = false;
		public Queue<IDTHWData> async_queue_write = null;
		public EventWaitHandle async_trigger_write = null;
		public int error_write_count = 0;

		public Task async_thread = null;
		public CancellationTokenSource async_thread_cancellationtoken = null;

		/// <summary>
		/// Cached socket state read by IsSocketConnected/GetAvailable under async_check; the worker
		/// and live checks refresh it.
		/// </summary>
		public bool isAsynConnected = false;
		public int isAsynAvailable = 0;


		/// <summary>
		/// Stops queued writing before closing: the flag is cleared and the event set so the worker
		/// leaves its wait, the token is cancelled and disposed, and the event and queue are
		/// released without sending what remains. Stream and socket are then closed with errors
		/// ignored, and the base close runs last.
		/// </summary>
		public override void
		CloseConnection()
		{
			if (async_enable_write)
			{
				async_enable_write = false;

				if (async_trigger_write != null && async_thread != null)
					async_trigger_write.Set();

				if (async_thread != null && async_thread_cancellationtoken != null)
				{
					if (async_thread != null && !async_thread_cancellationtoken.IsCancellationRequested)
					{
						async_thread_cancellationtoken.Cancel();
					}
					async_thread_cancellationtoken.Dispose();
					async_thread_cancellationtoken = null;
				}
				async_thread = null;

				if (async_trigger_write != null)
					async_trigger_write.Close();
				async_trigger_write = null;

				if (async_queue_write != null)
				{
					async_queue_write.Clear();
				}
				async_queue_write = null;
			}

			isAsynConnected = false;
			isAsynAvailable = 0;

			if (TcpStream != null)
			{
				try
				{
					TcpStream.Close();
				}
				catch (Exception ex) { }
			}
			TcpStream = null;

			if (TcpSocket != null)
			{
				try
				{
					try
					{
						Socket s1 = TcpSocket.Client;
					}
					catch(Exception ex) { }

					TcpSocket.Dispose();
				}
				catch (Exception ex) { }
			}
			TcpSocket = null;

			base.CloseConnection();
		}


		public override void
		Dispose()
		{
			base.Dispose();
		}


		/// <summary>
		/// Returns -1 once the socket is disconnected; without a socket the base count is used.
		/// </summary>
		public override int
		GetAvailableBytesToRead()
		{
			if (TcpSocket != null)
			{
				if (TcpSocket.Connected == false)
					return -1;
				else
					return TcpSocket.Available;
			}
			else
			{
				return base.GetAvailableBytesToRead();
			}
		}

		/// <summary>
		/// Live check that also keeps ConnectionStatus in step. A dead or missing socket demotes
		/// any connected state to Disconnected. A live one promotes any other state to Connected
		/// and leaves the Record/Paused variants alone.
		/// </summary>
		public override bool
		IsConnected()
		{
			int r = -1;
			if (TcpSocket != null)
			{
				isAsynConnected = TcpSocket.Connected;
				isAsynAvailable = TcpSocket.Available;

				if (TcpSocket.Connected)
				{
					r = 1;
				}
			}
			else
			{
				r = -1;

				isAsynConnected = false;
				isAsynAvailable = -1;
			}

			if (r <= 0)
			{
				if (ConnectionStatus == DTHWConnectionStatus.Connected ||
					ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord ||
					ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused
					)
					ConnectionStatus = DTHWConnectionStatus.Disconnected;

				return false;
			}

			if (ConnectionStatus == DTHWConnectionStatus.Connected ||
				ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord ||
				ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused
				)
			{

			}
			else
			{
				ConnectionStatus = DTHWConnectionStatus.Connected;
			}

			return true;
		}
	}
}
