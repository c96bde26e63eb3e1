/*
 * Maintains one outgoing socket session per device and sends encoded readings over it. Callers
 * call Initialize, then Connect. Connect builds the two channel-group headers (cg and cg1), opens
 * the link, performs a handshake and can start a background worker. The SendData* and
 * SendDataSync* methods pack the reading fields into little byte blocks, prefix a channel-group
 * header and a timestamp, and wrap them in cmd 9 frames. Frames are either sent at once or queued
 * for AsyncWorker, which runs DoWorker to answer incoming frames through ProcessQHWDataFrame and
 * drain the queue. ConnectionStatus, changed by Connect, Disconnect and incoming cmd 0x01/0x0a
 * frames, decides whether data frames may be sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.Device;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib1.SQLite;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.SQLite;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib1.Utils;
using GALRALIX.DT.Lib2;
using GALRALIX.DT.Lib2.Message;

namespace GALRALIX.DT.Lib2.Collect
{

    /// <summary>
    /// Every data send and every worker loop checks Enabled, ConnectionStatus and the
    /// conn/connDevice pair before touching the socket, so those fields act as the shared gate for
    /// all paths.
    /// </summary>
    public class DTQHWTransmitter : DTObjectBase
    {
        /// <summary>
        /// When set, AsyncWorker retries Connect(false, false) while the link is down, at most once
        /// every 120 seconds.
        /// </summary>
        public bool auto_reconnect;
        /// <summary>
        /// Ticks of the last frame that was successfully received or sent, set by the direct send
        /// paths and by DoWorker.
        /// </summary>
        public long LastDataTime;
        public DTQHWDevice device;

        /// <summary>
        /// Created lazily by Connect and released and set to null by Disconnect. Its presence
        /// before a reconnect decides whether Connect pauses for one second.
        /// </summary>
        public DTHWTelnetConnect conn;
        public DTHWTelnetDevice connDevice;
        /// <summary>
        /// Protocol wrapper rebuilt on every Connect. While it is null, every SendData and
        /// SendDataSync overload returns -1.
        /// </summary>
        public DTQHWProtocol qhwSocket;
        /// <summary>
        /// Only Connected, ConnectedAndRecord and ReadyAndNoDevices count as connected. Data frames
        /// need ConnectedAndRecord or ReadyAndNoDevices, which are reached through cmd 0x01 or 0x0a
        /// frames from the server.
        /// </summary>
        public DTHWConnectionStatus ConnectionStatus = DTHWConnectionStatus.Disconnected;
        /// <summary>
        /// Only the value 1 lets Connect open the socket and lets sends and DoWorker run. Any other
        /// value makes Connect skip all socket work yet still return 1.
        /// </summary>
        public int Enabled = 1;

        /// <summary>
        /// When empty or non-positive at Connect time, the address and port are filled from the
        /// property store with built-in fallbacks, and are then kept for later reconnects.
        /// </summary>
        public string SocketServerIP = "";
        public int SocketServerPort;
        public string DeviceSerialNumber = "";
        /// <summary>
        /// Concatenated as-is into the handshake string and handed to DTQHWProtocol as the client
        /// address.
        /// </summary>
        public string ClientAddr = "    ";
        /// <summary>
        /// Fitted to six characters in the handshake: longer keys are cut, and keys of two to five
        /// characters are padded with trailing spaces.
        /// </summary>
        public string DeviceSecureKey = "";

        /// <summary>
        /// Serialises the connect and disconnect sections that replace conn, connDevice and
        /// qhwSocket.
        /// </summary>
        readonly SemaphoreSlim _locker1 = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Header sources for channel group 0 (cg) and group 1 (cg1). Any other channelGroupID
        /// makes the data senders return -1.
        /// </summary>
        public DTQHWChannelGroup cg = new DTQHWChannelGroup();
        public DTQHWChannelGroup cg1 = new DTQHWChannelGroup();

        /// <summary>
        /// Chooses between queuing frames for the worker thread (true) and sending them directly on
        /// the caller's thread (false).
        /// </summary>
        public bool async_enable;
        /// <summary>
        /// Guarded by _locker. Senders refuse new frames once it holds more than 100, so it never
        /// grows past 101 entries.
        /// </summary>
        Queue<DTQHWDataFrame> async_queue;
        readonly object _locker = new object();
        Task async_thread;
        CancellationTokenSource async_thread_cancellationtoken;
        /// <summary>
        /// An AutoResetEvent that wakes AsyncWorker. Senders set it when the queue goes from empty
        /// to one entry or passes 50 entries, and EnableAsync(false) sets it so the worker can
        /// notice the stop.
        /// </summary>
        EventWaitHandle async_trigger;

        public DTQHWTransmitter(IDSContext c) : base((c == null) ? null : DSUIContextHelper.GetDSSessionContext(c))
        {

        }

        /// <summary>
        /// Only stores the device and the two flags and returns 1. No socket is opened until
        /// Connect is called.
        /// </summary>
        public virtual async Task<int> Initialize(DTQHWDevice d, bool async_enable1 = false, bool auto_reconnect1 = false)
        {
            async_enable = async_enable1;
            auto_reconnect = auto_reconnect1;
            device = d;
            return 1;
        }

        /// <summary>
        /// Disconnects only when a device was set, then drops the device so later Connect and
        /// Disconnect calls return -1.
        /// </summary>
        public virtual async Task<int> UnInitialize()
        {
            if (device != null)
            {
                await Disconnect();
            }
            device = null;
            return 1;
        }

        /// <summary>
        /// Turning the mode on creates the queue, the trigger and the worker task only if each is
        /// missing, so repeated calls don't start a second worker. Turning it off wakes the worker,
        /// blocks until its task ends, then discards the trigger and any queued frames. Always
        /// returns 1.
        /// </summary>
        public int EnableAsync(bool async_enable1)
        {
            async_enable = async_enable1;
            if (async_enable)
            {
                if (async_queue == null)
                {
                    async_queue = new Queue<DTQHWDataFrame>();
                };
                if (async_trigger == null)
                {
                    async_trigger = new AutoResetEvent(false);
                };
                // Seeds the connected flag that IsConnected reports in async mode, before the
                // worker starts updating it.
                isAsynConnected = conn.IsSocketConnected(connDevice);
                if (async_thread == null)
                {
                    async_thread_cancellationtoken = new CancellationTokenSource();
                    // The worker runs on its own thread with the token source created just above.
                    async_thread = DSAsyncHelper.RunAsyncNewThreadCultureAware(async () =>
                    {
                        await AsyncWorker();
                    }, async_thread_cancellationtoken);
                };
            }
            else
            {
                // Clearing the flag before setting the trigger makes AsyncWorker's next check see
                // async mode as off, so it returns and Wait below can finish.
                async_enable = false;
                if ((async_trigger != null) && (async_thread != null)) async_trigger.Set();
                if (async_thread != null) async_thread.Wait();
                async_thread = null;
                if (async_trigger != null) async_trigger.Close();
                async_trigger = null;
                if (async_queue != null) async_queue.Clear();
                async_queue = null;
            };
            return 1;
        }

        /// <summary>
        /// Packs five readings into a 10-byte payload of little 16-bit values, each cast with
        /// truncation. For example, temp 36.5 becomes 365, stored as 0x6D, 0x01. The payload is
        /// then passed on to SendData with the packet key.
        /// </summary>
        public virtual async ValueTask<int> SendData23(byte dID, int pk, int channelGroupID,
            int hr, int spo2, double temp, int battery, int eventt)
        {
            byte[] data = new byte[10];
            // Each value takes the low byte first and then the high byte of BitConverter's output,
            // so a heart rate of 72 gives 0x48, 0x00.
            data[0] = BitConverter.GetBytes((UInt16)(hr))[0];
            data[1] = BitConverter.GetBytes((UInt16)(hr))[1];
            data[2] = BitConverter.GetBytes((UInt16)(spo2))[0];
            data[3] = BitConverter.GetBytes((UInt16)(spo2))[1];
            // Temperature is sent in tenths as an unsigned value here, while SendData24 casts it
            // to Int16 instead.
            data[4] = BitConverter.GetBytes((UInt16)(temp * 10))[0];
            data[5] = BitConverter.GetBytes((UInt16)(temp * 10))[1];
            data[6] = BitConverter.GetBytes((UInt16)(battery))[0];
            data[7] = BitConverter.GetBytes((UInt16)(battery))[1];
            data[8] = BitConverter.GetBytes((UInt16)(eventt))[0];
            data[9] = BitConverter.GetBytes((UInt16)(eventt))[1];
            return await SendData(dID, pk, data, channelGroupID);
        }

        /// <summary>
        /// Builds a 28-byte payload. It holds the first five readings as in SendData23, then three
        /// signed 16-bit acceleration values, latitude and longitude as Int32 degrees times
        /// 10,000,000, a signed 16-bit elevation and an unsigned 16-bit speed. For example, gpsLatt
        /// 12.5 is stored as 125,000,000.
        /// </summary>
        public virtual async ValueTask<int> SendData24(byte dID, int pk, int channelGroupID,
            int hr, int spo2, double temp, int battery, int eventt,
            int accX, int accY, int accZ, double gpsLatt, double gpsLong, double elevation, double speed)
        {
            byte[] data = new byte[28];
            data[0] = BitConverter.GetBytes((UInt16)(hr))[0];
            data[1] = BitConverter.GetBytes((UInt16)(hr))[1];
            data[2] = BitConverter.GetBytes((UInt16)(spo2))[0];
            data[3] = BitConverter.GetBytes((UInt16)(spo2))[1];
            // Signed cast, so temperatures below zero keep their sign in two's complement.
            data[4] = BitConverter.GetBytes((Int16)(temp * 10))[0];
            data[5] = BitConverter.GetBytes((Int16)(temp * 10))[1];
            data[6] = BitConverter.GetBytes((UInt16)(battery))[0];
            data[7] = BitConverter.GetBytes((UInt16)(battery))[1];
            data[8] = BitConverter.GetBytes((UInt16)(eventt))[0];
            data[9] = BitConverter.GetBytes((UInt16)(eventt))[1];
            data[10] = BitConverter.GetBytes((Int16)(accX))[0];
            data[11] = BitConverter.GetBytes((Int16)(accX))[1];
            data[12] = BitConverter.GetBytes((Int16)(accY))[0];
            data[13] = BitConverter.GetBytes((Int16)(accY))[1];
            data[14] = BitConverter.GetBytes((Int16)(accZ))[0];
            data[15] = BitConverter.GetBytes((Int16)(accZ))[1];
            // The multiply and cast are repeated for every byte. A change to the scale must be
            // made in all four lines of each coordinate.
            data[16] = BitConverter.GetBytes((Int32)(gpsLatt * 10000000))[0];
            data[17] = BitConverter.GetBytes((Int32)(gpsLatt * 10000000))[1];
            data[18] = BitConverter.GetBytes((Int32)(gpsLatt * 10000000))[2];
            data[19] = BitConverter.GetBytes((Int32)(gpsLatt * 10000000))[3];
            data[20] = BitConverter.GetBytes((Int32)(gpsLong * 10000000))[0];
            data[21] = BitConverter.GetBytes((Int32)(gpsLong * 10000000))[1];
            data[22] = BitConverter.GetBytes((Int32)(gpsLong * 10000000))[2];
            data[23] = BitConverter.GetBytes((Int32)(gpsLong * 10000000))[3];
            data[24] = BitConverter.GetBytes((Int16)(elevation))[0];
            data[25] = BitConverter.GetBytes((Int16)(elevation))[1];
            data[26] = BitConverter.GetBytes((UInt16)(speed))[0];
            data[27] = BitConverter.GetBytes((UInt16)(speed))[1];
            return await SendData(dID, pk, data, channelGroupID);
        }

        /// <summary>
        /// Prefixes the payload with a 16-byte header and wraps it in a cmd 9 frame from this
        /// device to the client address. Byte 0 is the group id, bytes 1–5 hold the group's type,
        /// package type, frequency type and bits type, and bytes 6–9 hold the seconds since the
        /// Unix epoch. Bytes 10–13 hold the low 32 bits of pk and bytes 14–15 are zero. The payload
        /// starts at byte 16.
        /// </summary>
        public virtual async ValueTask<int> SendData(byte dID, long pk, IList<byte> data1, int channelGroupID)
        {
            // A data frame is only built once the server has put the session into a record state.
            // Before that, readings are dropped with -1 rather than queued.
            if ((data1 == null) || (data1.Count <= 0) || (qhwSocket == null) || (!IsConnectionStatusRecord)) return -1;
            byte[] data = new byte[data1.Count + 16];
            for (int i = 0; i < data1.Count; i++)
            {
                data[i + 16] = data1[i];
            };
            int n1 = 0;
            // The group id is written before it is validated. An id other than 0 or 1, or a null
            // group, still ends in -1 below.
            data[n1++] = (byte)(channelGroupID);
            if ((cg != null) && (channelGroupID == 0))
            {
                data[n1++] = BitConverter.GetBytes((UInt16)cg.channelgroup_type)[0];
                data[n1++] = BitConverter.GetBytes((UInt16)cg.channelgroup_type)[1];
                data[n1++] = (byte)cg.package_type;
                data[n1++] = (byte)(cg.frequency_type);
                data[n1++] = (byte)(cg.bits_type);
            }
            else if ((cg1 != null) && (channelGroupID == 1))
            {
                data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[0];
                data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[1];
                data[n1++] = (byte)cg1.package_type;
                data[n1++] = (byte)(cg1.frequency_type);
                data[n1++] = (byte)(cg1.bits_type);
            }
            else
            {
                return -1;
            };
            // The seconds count is truncated to UInt32 when written into the header.
            Int64 lsec = (Int64)DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - new DateTime(1970, 1, 1).Ticks);
            data[n1++] = BitConverter.GetBytes((UInt32)lsec)[0];
            data[n1++] = BitConverter.GetBytes((UInt32)lsec)[1];
            data[n1++] = BitConverter.GetBytes((UInt32)lsec)[2];
            data[n1++] = BitConverter.GetBytes((UInt32)lsec)[3];
            data[n1++] = BitConverter.GetBytes((UInt32)pk)[0];
            data[n1++] = BitConverter.GetBytes((UInt32)pk)[1];
            data[n1++] = BitConverter.GetBytes((UInt32)pk)[2];
            data[n1++] = BitConverter.GetBytes((UInt32)pk)[3];
            data[n1++] = 0;
            data[n1++] = 0;
            // The frame carries response code 0x81 and command 9, and it goes through the frame
            // overload so that it follows the queued or direct path.
            return await SendData(new DTQHWDataFrame(dID, qhwSocket.deviceAddr, qhwSocket.clientAddr, (byte)0x81, 9, data.Length, data), channelGroupID);
        }

        /// <summary>
        /// Frames with cmd 9 pass through only in a record state, and cmd 2 frames are rewrapped
        /// into cmd 9 frames. Any other command is sent unchanged whatever the status. The chosen
        /// frame is then either queued (async mode) or sent at once. The method returns 1 on queue
        /// or send, and -1 on rejection, a full queue or a failed send.
        /// </summary>
        public virtual async ValueTask<int> SendData(DTQHWDataFrame frame, int channelGroupID = 0)
        {
            if ((frame == null) || (frame.data == null) || (frame.Count <= 0) || (qhwSocket == null)) return -1;
            DTQHWDataFrame frame1 = null;
            // A cmd 9 frame received outside a record state leaves frame1 null, so the method
            // falls through to -1.
            if (frame.cmd == 9)
            {
                if (IsConnectionStatusRecord) frame1 = frame;
            }
            else if (frame.cmd == 2)
            {
                // The rewrapped frame gets the same group header and timestamp as SendData,
                // followed by bytes copied from the incoming frame's data.
                if (IsConnectionStatusRecord)
                {
                    byte[] data = new byte[frame.dataSize + 10];
                    for (int i = 0; i < frame.dataSize; i++)
                    {
                        data[i + 10] = frame.data[i];
                    };
                    int n1 = 0;
                    data[n1++] = (byte)(channelGroupID);
                    if ((cg != null) && (channelGroupID == 0))
                    {
                        data[n1++] = BitConverter.GetBytes((UInt16)cg.channelgroup_type)[0];
                        data[n1++] = BitConverter.GetBytes((UInt16)cg.channelgroup_type)[1];
                        data[n1++] = (byte)cg.package_type;
                        data[n1++] = (byte)(cg.frequency_type);
                        data[n1++] = (byte)(cg.bits_type);
                    }
                    else if ((cg1 != null) && (channelGroupID == 1))
                    {
                        data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[0];
                        data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[1];
                        data[n1++] = (byte)cg1.package_type;
                        data[n1++] = (byte)(cg1.frequency_type);
                        data[n1++] = (byte)(cg1.bits_type);
                    }
                    else
                    {
                        return -1;
                    };
                    Int64 lsec = (Int64)DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - new DateTime(1970, 1, 1).Ticks);
                    data[n1++] = BitConverter.GetBytes((UInt32)lsec)[0];
                    data[n1++] = BitConverter.GetBytes((UInt32)lsec)[1];
                    data[n1++] = BitConverter.GetBytes((UInt32)lsec)[2];
                    data[n1++] = BitConverter.GetBytes((UInt32)lsec)[3];
                    data[n1++] = frame.data[0];
                    data[n1++] = frame.data[1];
                    data[n1++] = frame.data[2];
                    data[n1++] = frame.data[3];
                    data[n1++] = frame.data[4];
                    data[n1++] = frame.data[5];
                    frame1 = new DTQHWDataFrame(frame.dID, qhwSocket.deviceAddr, qhwSocket.clientAddr, (byte)0x81, 9, data.Length, data);
                }
            }
            else
            {
                frame1 = frame;
            };
            if (frame1 != null)
            {
                // In async mode the frame is accepted as soon as it is queued. The actual send
                // result is only logged later by DoWorker, so callers always see 1 here.
                if (async_enable)
                {
                    if (async_queue != null)
                    {
                        int n1 = 0;
                        lock (_locker)
                        {
                            n1 = async_queue.Count;
                            // The count is checked before enqueueing, so the 102nd pending frame
                            // is refused while the 101st is still accepted.
                            if (n1 > 100) return -1;
                            async_queue.Enqueue(frame1);
                            n1 = async_queue.Count;
                        };
                        // Waking the worker only on the first frame or past 50 avoids signalling
                        // on every enqueue. In between, the worker's 100 ms wait picks the frames
                        // up.
                        if ((async_trigger != null) && ((n1 <= 1) || ((n1 > 50))))
                        {
                            async_trigger.Set();
                        };
                    };
                }
                else if ((Enabled == 1) && (IsConnectionStatusRecord) && (conn != null) && (connDevice != null) && (connDevice.IsConnected()) && (frame1 != null))
                {
                    // If the enable, status or socket checks above fail, no send is tried and the
                    // method still returns 1 below.
                    int n2 = 0;
                    try
                    {
                        n2 = await qhwSocket.cmSendFrameAsync(frame1);
                    }
                    catch (Exception ex)
                    {
                        Log("DTDEVICE:" + DeviceSerialNumber + ":DoWorker:SendFrame:Exception " + ex);
                        return -1;
                    };
                    if (n2 <= 0)
                    {
                        Log("DTDEVICE:" + DeviceSerialNumber + ":DoWorker:SendFrame:res=" + n2.ToString());
                        return -1;
                    };
                    // Only a positive send result refreshes LastDataTime. A failure is logged and
                    // reported as -1.
                    LastDataTime = DSDateTime.NowTicks();
                };
                return 1;
            };
            return -1;
        }

        /// <summary>
        /// Same 10-byte layout as SendData23, but handed to the blocking SendDataSync path.
        /// </summary>
        public virtual int SendData23Sync(byte dID, long pk, int channelGroupID,
            int hr, int spo2, double temp, int battery, int eventt)
        {
            byte[] data = new byte[10];
            int n1 = 0;
            data[n1++] = BitConverter.GetBytes((UInt16)(hr))[0];
            data[n1++] = BitConverter.GetBytes((UInt16)(hr))[1];
            data[n1++] = BitConverter.GetBytes((UInt16)(spo2))[0];
            data[n1++] = BitConverter.GetBytes((UInt16)(spo2))[1];
            data[n1++] = BitConverter.GetBytes((UInt16)(temp * 10))[0];
            data[n1++] = BitConverter.GetBytes((UInt16)(temp * 10))[1];
            data[n1++] = BitConverter.GetBytes((UInt16)(battery))[0];
            data[n1++] = BitConverter.GetBytes((UInt16)(battery))[1];
            data[n1++] = BitConverter.GetBytes((UInt16)(eventt))[0];
            data[n1++] = BitConverter.GetBytes((UInt16)(eventt))[1];
            return SendDataSync(dID, pk, data, channelGroupID);
        }

        public virtual int SendData24Sync(byte dID, long pk, int channelGroupID,
            int hr, int spo2, double temp, int battery, int eventt,
            int accX, int accY, int accZ, double gpsLatt, double gpsLong, double elevation, double speed)
        {
            byte[] data = new byte[28];
            int n1 = 0;
            data[n1++] = BitConverter.GetBytes((UInt16)(hr))[0];
            data[n1++] = BitConverter.GetBytes((UInt16)(hr))[1];
            data[n1++] = BitConverter.GetBytes((UInt16)(spo2))[0];
            data[n1++] = BitConverter.GetBytes((UInt16)(spo2))[1];
            data[n1++] = BitConverter.GetBytes((Int16)(temp * 10))[0];
            data[n1++] = BitConverter.GetBytes((Int16)(temp * 10))[1];
            data[n1++] = BitConverter.GetBytes((UInt16)(battery))[0];
            data[n1++] = BitConverter.GetBytes((UInt16)(battery))[1];
            data[n1++] = BitConverter.GetBytes((UInt16)(eventt))[0];
            data[n1++] = BitConverter.GetBytes((UInt16)(eventt))[1];
            data[n1++] = BitConverter.GetBytes((Int16)(accX))[0];
            data[n1++] = BitConverter.GetBytes((Int16)(accX))[1];
            data[n1++] = BitConverter.GetBytes((Int16)(accY))[0];
            data[n1++] = BitConverter.GetBytes((Int16)(accY))[1];
            data[n1++] = BitConverter.GetBytes((Int16)(accZ))[0];
            data[n1++] = BitConverter.GetBytes((Int16)(accZ))[1];
            data[n1++] = BitConverter.GetBytes((Int32)(gpsLatt * 10000000))[0];
            data[n1++] = BitConverter.GetBytes((Int32)(gpsLatt * 10000000))[1];
            data[n1++] = BitConverter.GetBytes((Int32)(gpsLatt * 10000000))[2];
            data[n1++] = BitConverter.GetBytes((Int32)(gpsLatt * 10000000))[3];
            data[n1++] = BitConverter.GetBytes((Int32)(gpsLong * 10000000))[0];
            data[n1++] = BitConverter.GetBytes((Int32)(gpsLong * 10000000))[1];
            data[n1++] = BitConverter.GetBytes((Int32)(gpsLong * 10000000))[2];
            data[n1++] = BitConverter.GetBytes((Int32)(gpsLong * 10000000))[3];
            data[n1++] = BitConverter.GetBytes((Int16)(elevation))[0];
            data[n1++] = BitConverter.GetBytes((Int16)(elevation))[1];
            data[n1++] = BitConverter.GetBytes((UInt16)(speed))[0];
            data[n1++] = BitConverter.GetBytes((UInt16)(speed))[1];
            return SendDataSync(dID, pk, data, channelGroupID);
        }

        /// <summary>
        /// Blocking counterpart of the pk overload of SendData. Its header carries only the low 16
        /// bits of pk and has no trailing zero bytes, so its frames differ in layout from the async
        /// path.
        /// </summary>
        public virtual int SendDataSync(byte dID, long pk, byte[] data1, int channelGroupID)
        {
            if ((data1 == null) || (data1.Length == 0) || (qhwSocket == null) || (!IsConnectionStatusRecord)) return -1;
            byte[] data = new byte[data1.Length + 11];
            for (int i = 0; i < data1.Length; i++)
            {
                data[i + 11] = data1[i];
            };
            int n1 = 0;
            data[n1++] = (byte)(channelGroupID);
            if ((cg != null) && (channelGroupID == 0))
            {
                data[n1++] = BitConverter.GetBytes((UInt16)cg.channelgroup_type)[0];
                data[n1++] = BitConverter.GetBytes((UInt16)cg.channelgroup_type)[1];
                data[n1++] = (byte)cg.package_type;
                data[n1++] = (byte)(cg.frequency_type);
                data[n1++] = (byte)(cg.bits_type);
            }
            else if ((cg1 != null) && (channelGroupID == 1))
            {
                data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[0];
                data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[1];
                data[n1++] = (byte)cg1.package_type;
                data[n1++] = (byte)(cg1.frequency_type);
                data[n1++] = (byte)(cg1.bits_type);
            }
            else
            {
                return -1;
            };
            Int64 lsec = (Int64)DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - new DateTime(1970, 1, 1).Ticks);
            data[n1++] = BitConverter.GetBytes((UInt32)lsec)[0];
            data[n1++] = BitConverter.GetBytes((UInt32)lsec)[1];
            data[n1++] = BitConverter.GetBytes((UInt32)lsec)[2];
            data[n1++] = BitConverter.GetBytes((UInt32)lsec)[3];
            data[n1++] = BitConverter.GetBytes((UInt16)pk)[0];
            data[n1++] = BitConverter.GetBytes((UInt16)pk)[1];
            return SendDataSync(new DTQHWDataFrame(dID, qhwSocket.deviceAddr, qhwSocket.clientAddr, (byte)0x81, 9, data.Length, data), channelGroupID);
        }

        /// <summary>
        /// Same routing as the async frame overload: cmd 9 needs a record state, cmd 2 is rewrapped
        /// and other commands pass unchanged. It then queues or sends. Only the direct send is
        /// blocking, through cmSendFrame.
        /// </summary>
        public virtual int SendDataSync(DTQHWDataFrame frame, int channelGroupID = 0)
        {
            if ((frame == null) || (frame.data == null) || (frame.Count <= 0) || (qhwSocket == null)) return -1;
            DTQHWDataFrame frame1 = null;
            // In async mode this still only enqueues, so the blocking call returns before the
            // frame reaches the socket.
            if (frame.cmd == 9)
            {
                if (IsConnectionStatusRecord) frame1 = frame;
            }
            else if (frame.cmd == 2)
            {
                if (IsConnectionStatusRecord)
                {
                    byte[] data = new byte[frame.dataSize + 9];
                    for (int i = 0; i < frame.dataSize; i++)
                    {
                        data[i + 9] = frame.data[i];
                    };
                    int n1 = 0;
                    data[n1++] = (byte)(channelGroupID);
                    if ((cg != null) && (channelGroupID == 0))
                    {
                        data[n1++] = BitConverter.GetBytes((UInt16)cg.channelgroup_type)[0];
                        data[n1++] = BitConverter.GetBytes((UInt16)cg.channelgroup_type)[1];
                        data[n1++] = (byte)cg.package_type;
                        data[n1++] = (byte)(cg.frequency_type);
                        data[n1++] = (byte)(cg.bits_type);
                    }
                    else if ((cg1 != null) && (channelGroupID == 1))
                    {
                        data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[0];
                        data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[1];
                        data[n1++] = (byte)cg1.package_type;
                        data[n1++] = (byte)(cg1.frequency_type);
                        data[n1++] = (byte)(cg1.bits_type);
                    }
                    else
                    {
                        return -1;
                    };
                    Int64 lsec = (Int64)DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - new DateTime(1970, 1, 1).Ticks);
                    data[n1++] = BitConverter.GetBytes((UInt32)lsec)[0];
                    data[n1++] = BitConverter.GetBytes((UInt32)lsec)[1];
                    data[n1++] = BitConverter.GetBytes((UInt32)lsec)[2];
                    data[n1++] = BitConverter.GetBytes((UInt32)lsec)[3];
                    data[n1++] = frame.data[0];
                    data[n1++] = frame.data[10];
                    frame1 = new DTQHWDataFrame(frame.dID, qhwSocket.deviceAddr, qhwSocket.clientAddr, (byte)0x81, 9, data.Length, data);
                }
            }
            else
            {
                frame1 = frame;
            };
            if (frame1 != null)
            {
                if (async_enable)
                {
                    if (async_queue != null)
                    {
                        int n1 = 0;
                        lock (_locker)
                        {
                            n1 = async_queue.Count;
                            if (n1 > 100) return -1;
                            async_queue.Enqueue(frame1);
                            n1 = async_queue.Count;
                        };
                        if ((async_trigger != null) && ((n1 <= 1) || ((n1 > 50))))
                        {
                            async_trigger.Set();
                        };
                    };
                }
                else if ((Enabled == 1) && (IsConnectionStatusRecord) && (conn != null) && (connDevice != null) && (connDevice.IsConnected()) && (frame1 != null))
                {
                    int n2 = 0;
                    try
                    {
                        n2 = qhwSocket.cmSendFrame(frame1);
                    }
                    catch (Exception ex)
                    {
                        Log("DTDEVICE:" + DeviceSerialNumber + ":DoWorker:SendFrame:Exception " + ex);
                        return -1;
                    };
                    if (n2 <= 0)
                    {
                        Log("DTDEVICE:" + DeviceSerialNumber + ":DoWorker:SendFrame:res=" + n2.ToString());
                        return -1;
                    };
                    LastDataTime = DSDateTime.NowTicks();
                };
                return 1;
            };
            return -1;
        }

        /// <summary>
        /// Return codes: -1 for no device or no usable serial, -3 when the socket can't be opened
        /// or isn't connected afterwards, -4 when the handshake send or reply fails, and 1 on
        /// success. With reconnect set, the old link is torn down first, and every failure path
        /// releases _locker1 before returning.
        /// </summary>
        public virtual async Task<int> Connect(bool reconnect, bool re_configure = true)
        {
            if (device == null) return -1;
            // Outside async mode every connect is a full reconfigure. Only async-mode callers such
            // as AsyncWorker can keep the current groups, status and worker.
            if (!async_enable)
            {
                re_configure = true;
            };
            if (reconnect)
            {
                int rm1 = 0;
                if (conn != null) rm1 = 1;
                await Disconnect(re_configure);
                if (rm1 == 1)
                {
                    // The one-second pause happens only when an earlier connection object existed
                    // before the disconnect.
                    await DSAsyncHelper.SleepAsync(1000);
                };
            };
            // A serial that can't be derived from the device's hardware fields stops the connect
            // before any socket work.
            DeviceSerialNumber = GetDeviceSN(device.hwSN, device.hwFamily);
            if ((DeviceSerialNumber ?? "") == "") return -1;
            // The groups are rebuilt from the device. cg1 falls back to a default group (id 1,
            // type 36, 16-bit values, five channels, package size 10, acknowledgement expected)
            // when the device gives no group with id 1.
            if (re_configure)
            {
                cg = new DTQHWChannelGroup();
                cg1 = new DTQHWChannelGroup();
                if ((device.cg != null) && (device.cg.channelgroup_id == 0))
                {
                    cg = device.cg;
                };
                if ((device.cg1 != null) && (device.cg1.channelgroup_id == 1))
                {
                    cg1 = device.cg1;
                }
                else
                {
                    bool md1 = false;
                    md1 = true;
                    if (md1 || (device.cg != null) && ((device.DeviceType == DTHWType.HW6C) || (device.DeviceType == DTHWType.HW6D) || (device.DeviceType == DTHWType.HW9A) || (device.DeviceType == DTHWType.HW9S2) ||
                        (device.DeviceType == DTHWType.HW9E) || (device.DeviceType == DTHWType.HW9S3) || (device.DeviceType == DTHWType.HW9N) || (device.DeviceType == DTHWType.ServerQSocket) ))
                    {
                        if (md1 || (cg.channelgroup_type == 4) || (cg.channelgroup_type == 2) || (cg.channelgroup_type == 6))
                        {
                            cg1 = new DTQHWChannelGroup();
                            cg1.channelgroup_id = 1;
                            if (md1) cg1.channelgroup_type = 36; else cg1.channelgroup_type = 35;
                            cg1.frequency = 0.125;
                            cg1.frequency_type = DTQHWFrequencyType.Uncnown;
                            cg1.bits = 16;
                            cg1.bits_type = DTQHWBitsType.U16;
                            cg1.package_type = 0;
                            cg1.acknowledge_awaiting = 1;
                            cg1.records_per_package = 1;
                            cg1.package_size = 10;
                            cg1.nb_channels = 5;
                        };
                    }
                }
            };
            // Everything from here to the Release calls changes conn, connDevice and qhwSocket,
            // which Disconnect changes under the same semaphore.
            await _locker1.WaitAsync();

            if (conn == null)
            {
                conn = new DTHWTelnetConnect();
                await conn.Initialize();
            };
            if (Enabled == 1)
            {
                // An existing live socket is reused unless a reconnect was asked for. Reaching
                // this branch sets reconnect, which also forces the handshake below.
                if ((reconnect) || (!(conn.IsSocketConnected(connDevice))))
                {
                    reconnect = true;
                    try
                    {
                        if ((SocketServerIP ?? "") == "")
                        {
                            SocketServerIP = GetPropString("REGKEY", "", "QHW_SOCKETSERVER_IP", "203.0.113.10");
                        }
                        if (SocketServerPort <= 0)
                        {
                            SocketServerPort = DSConvert.ToInt(GetPropString("REGKEY", "", "QHW_SOCKETSERVER_PORT", "2225"));
                        };
                        // The short blocking sleep gives the new socket time to settle before the
                        // protocol wrapper is built on it.
                        connDevice = (DTHWTelnetDevice)(await conn.Connect(SocketServerIP, SocketServerPort, "", ""));
                        DSAsyncHelper.Sleep(200);
                        qhwSocket = new DTQHWProtocol(conn, connDevice, device.hwProtocolVersion, DeviceSerialNumber, ClientAddr);
                    }
                    catch
                    {
                        qhwSocket = null;
                        _locker1.Release();
                        return -3;
                    }

                }
                else
                {
                    qhwSocket = new DTQHWProtocol(conn, connDevice, device.hwProtocolVersion, DeviceSerialNumber, ClientAddr);
                };
                // This check runs for both the new and the reused socket, so a dead reused socket
                // also returns -3.
                if ((conn == null) || (!(conn.IsSocketConnected(connDevice))))
                {
                    qhwSocket = null;
                    _locker1.Release();
                    return -3;
                };
                // The handshake runs only for a newly opened socket. A reused socket keeps its
                // earlier session.
                if (reconnect)
                {
                    try
                    {
                        // For example, "ABC" becomes "ABC" plus three spaces, "ABCDEFGH" becomes
                        // "ABCDEF", and an empty or null key becomes six spaces.
                        string DeviceSecureKey1 = DeviceSecureKey ?? "";
                        if (DeviceSecureKey1.Length > 6)
                        {
                            DeviceSecureKey1 = DeviceSecureKey1.Substring(0, 6);
                        }
                        else if (DeviceSecureKey1 == "")
                        {
                            DeviceSecureKey1 = "      ";
                        }
                        else if (DeviceSecureKey1.Length == 2)
                        {
                            DeviceSecureKey1 = DeviceSecureKey1 + "    ";
                        }
                        else if (DeviceSecureKey1.Length == 3)
                        {
                            DeviceSecureKey1 = DeviceSecureKey1 + "   ";
                        }
                        else if (DeviceSecureKey1.Length == 4)
                        {
                            DeviceSecureKey1 = DeviceSecureKey1 + "  ";
                        }
                        else if (DeviceSecureKey1.Length == 5)
                        {
                            DeviceSecureKey1 = DeviceSecureKey1 + " ";
                        };
                        IList<byte> data = null;
                        // EncodingType picks which of the three fixed tag strings is inserted
                        // between the client address and the key. Every other value uses the third
                        // tag.
                        if (qhwSocket.EncodingType==2)
                        {
                            data = Encoding.ASCII.GetBytes("DTDEVICE" + DeviceSerialNumber + ClientAddr + "Q140B0" + DeviceSecureKey1);
                        }
                        else if (qhwSocket.EncodingType == 3)
                        {
                            data = Encoding.ASCII.GetBytes("DTDEVICE" + DeviceSerialNumber + ClientAddr + "Q140C0" + DeviceSecureKey1);
                        } else
                        {
                            data = Encoding.ASCII.GetBytes("DTDEVICE" + DeviceSerialNumber + ClientAddr + "Q140A0" + DeviceSecureKey1);
                        };
                        // The identity string is encoded with the protocol's B64 package encoder
                        // and sent raw through conn, not as a protocol frame.
                        data = DTQHWProtocol.B64EncodePackage(data, 2, 2);
                        if (conn.Send(DTQHWProtocol.GetHWData(data)) <= 0)
                        {
                            await conn.Disconnect();
                            qhwSocket = null;
                            _locker1.Release();
                            return -4;
                        };
                        // The handshake succeeds only when one reply frame comes back within the
                        // protocol's frame timeout. Its contents are not inspected.
                        var rec1 = qhwSocket.B64ReceiveFrame(DTQHWProtocol.DEVICE_MAXERROR_DATASIZE, DTQHWProtocol.DEVICE_TIMEOUT_FRAMEDATA);
                        if ((rec1.Item1 <= 0) || (rec1.Item2 == null))
                        {
                            await conn.Disconnect();
                            qhwSocket = null;
                            _locker1.Release();
                            return -4;
                        }
                    }
                    catch
                    {
                        await conn.Disconnect();
                        qhwSocket = null;
                        _locker1.Release();
                        return -4;
                    }

                };
            };
            // The semaphore is released before EnableAsync, because the worker it starts can
            // itself call Connect and wait on the same semaphore.
            _locker1.Release();
            // A reconfigure marks the session Connected unless it is already in a connected state,
            // then starts or stops the worker to match async_enable.
            if (re_configure)
            {
                if (!(IsConnectionStatusConnected)) ConnectionStatus = DTHWConnectionStatus.Connected;
                EnableAsync(async_enable);
            };
            return 1;
        }

        /// <summary>
        /// Returns -1 without a device and 0 otherwise. With re_configure set, the status becomes
        /// Disconnected and the worker is stopped and waited for before the socket is closed.
        /// async_enable is restored so a later Connect restarts the same mode.
        /// </summary>
        public virtual async Task<int> Disconnect(bool re_configure = true)
        {
            if (device == null) return -1;
            if (re_configure)
            {
                ConnectionStatus = DTHWConnectionStatus.Disconnected;
                bool async_enable1 = async_enable;
                EnableAsync(false);
                async_enable = async_enable1;
            };
            // AsyncWorker calls Connect(false, false), which reaches this method without
            // re_configure, so the worker is not stopped from its own thread.
            await _locker1.WaitAsync();
            if (conn != null)
            {
                await conn.Disconnect();
                await conn.UnInitialize();
                conn = null;
            };
            qhwSocket = null;
            _locker1.Release();
            return 0;
        }

        /// <summary>
        /// Returns null when either argument is null or empty, or when the family contains none of
        /// the listed tags. Families containing HW6D, HW9, HW10 or HW4 use the serial unchanged.
        /// </summary>
        public string GetDeviceSN(string hwSN, string hwFamily)
        {
            if ((hwFamily ?? "") == "") return null;
            if ((hwSN ?? "") == "") return null;
            if ((hwFamily.IndexOf("HW6C") >= 0) || (hwFamily.IndexOf("HW6E") >= 0))
            {
                // Takes the first two characters, four characters ending seven from the end, and
                // the last six, skipping the character just before those six. For example,
                // "XY99ABCD-123456" gives "XYABCD123456". A serial shorter than 11 characters
                // throws ArgumentOutOfRangeException.
                return hwSN.Substring(0, 2) + hwSN.Substring(hwSN.Length - 6 - 1 - 4, 4) + hwSN.Substring(hwSN.Length - 6, 6);
            }
            else if ((hwFamily.IndexOf("HW6D") >= 0) ||
                (hwFamily.IndexOf("HW9") >= 0) ||
                (hwFamily.IndexOf("HW9A") >= 0) ||
                (hwFamily.IndexOf("HW9S") >= 0) ||
                (hwFamily.IndexOf("HW9E") >= 0) ||
                (hwFamily.IndexOf("HW9N") >= 0) ||
                (hwFamily.IndexOf("HW10") >= 0) ||
                (hwFamily.IndexOf("HW10C") >= 0) ||
                (hwFamily.IndexOf("HW4") >= 0))
            {
                return hwSN;
            };
            return null;
        }

        /// <summary>
        /// Runs one pass in two stages. First it reads and answers incoming frames while more than
        /// five bytes are waiting. Then it sends queued frames until the queue is empty or the link
        /// fails. Returns how many frames were received or sent, and AsyncWorker takes 0 as a sign
        /// to wait.
        /// </summary>
        public async Task<int> DoWorker()
        {
            int rn1 = 0;
            if (Enabled == 1)
            {
                DTQHWDataFrame frame = null;
                int res = 0;
                while (true)
                {
                    // Five or fewer available bytes are treated as no complete frame, so the
                    // receive stage stops without blocking on a partial read.
                    if ((Enabled != 1) || (!(IsConnectionStatusConnected)) || (conn == null) || (connDevice == null) || (!(connDevice.IsConnected())) ||
                        (connDevice.GetAvailableBytesToRead() <= 5)) break;
                    try
                    {
                        var rec = await qhwSocket.cmReceiveFrameAsync(DTQHWProtocol.DEVICE_MAXERROR_DATASIZE, DTQHWProtocol.DEVICE_TIMEOUT_FRAMEDATA);
                        res = rec.Item1;
                        frame = rec.Item2;
                    }
                    catch (Exception ex)
                    {
                        Log("DTDEVICE:" + DeviceSerialNumber + ":DoWorker:ReceiveFrame:Exception " + ex);
                        continue;
                    }
                    if ((res <= 0) || (frame == null))
                    {
                        Log("DTDEVICE:" + DeviceSerialNumber + ":DoWorker:ReceiveFrame:res=" + res.ToString());
                    }
                    else
                    {
                        LastDataTime = DSDateTime.NowTicks();
                        rn1++;
                        await Process(frame);
                    };
                };
                // Each frame is taken off the queue under the lock before the link checks run. A
                // frame dequeued just as the link drops is therefore discarded by the break.
                while (true)
                {
                    frame = null;
                    int n1 = 0;
                    lock (_locker)
                    {
                        n1 = async_queue.Count;
                        if (async_queue.Count > 0)
                        {
                            frame = async_queue.Dequeue();
                        };
                    };
                    // Queued frames are sent only while the status is a record state, even though
                    // some were queued without that check.
                    if ((Enabled != 1) || (!(IsConnectionStatusRecord)) || (conn == null) || (connDevice == null) || (!(connDevice.IsConnected())) || (n1 <= 0) || (frame == null)) break;
                    try
                    {
                        res = qhwSocket.cmSendFrame(frame);
                    }
                    catch (Exception ex)
                    {
                        Log("DTDEVICE:" + DeviceSerialNumber + ":DoWorker:SendFrame:Exception " + ex);
                        continue;
                    }
                    if ((res <= 0))
                    {
                        Log("DTDEVICE:" + DeviceSerialNumber + ":DoWorker:SendFrame:res=" + res.ToString());
                    }
                    else
                    {
                        LastDataTime = DSDateTime.NowTicks();
                        rn1++;
                    };
                };
            };
            return rn1;
        }

        /// <summary>
        /// Builds the reply through ProcessQHWDataFrame and sends it. Returns 1 when there is
        /// nothing to send and -1 when building failed or the reply is an error frame (cmd 0x80),
        /// in which case nothing is sent. Otherwise it returns the send result.
        /// </summary>
        public async Task<int> Process(DTQHWDataFrame inFrame)
        {
            DTQHWDataFrame outFrame = null;
            int res = 0;
            try
            {
                outFrame = await ProcessQHWDataFrame(inFrame);
                // Error frames from ProcessQHWDataFrame are counted as failures and never written
                // to the socket by this method.
                if ((outFrame != null) && (outFrame.cmd == 0x80))
                {
                    res = -1;
                }
                else
                {
                    res = 1;
                };
            }
            catch (Exception ex)
            {
                res = -1;
                Log("DTDEVICE:" + DeviceSerialNumber + ":Process:ProcessQHWDataFrame:Exception " + ex);
            };
            if (res < 0) return res;
            if ((outFrame == null) && (res > 0)) return res;
            if (outFrame == null) return -1;
            try
            {
                res = qhwSocket.cmSendFrame(outFrame);
            }
            catch (Exception ex)
            {
                res = -1;
                Log("DTDEVICE:" + DeviceSerialNumber + ":Process:SendFrame:Exception " + ex);
            };
            return res;
        }


        /// <summary>
        /// Handles four incoming commands. 0x00 is answered with the three ASCII bytes "1.2". 0x0a
        /// updates the status with no reply. 0x01 updates the status and returns an empty
        /// acknowledgement. 0x04 returns a 16-byte description of a channel group. Any other
        /// command gives null, meaning no reply.
        /// </summary>
        public async ValueTask<DTQHWDataFrame> ProcessQHWDataFrame(DTQHWDataFrame inFrame)
        {
            if (inFrame == null) return null;
            if (inFrame.cmd == 0x00)
            {
                byte[] adata1 = new byte[3] { (byte)('1'), (byte)('.'), (byte)('2') };
                return new DTQHWDataFrame(inFrame.dID, qhwSocket.deviceAddr, qhwSocket.clientAddr,
                    0x81, inFrame.cmd, adata1.Length, adata1);
            }
            else if (inFrame.cmd == 0x0a)
            {
                // Only an existing record state can move between ConnectedAndRecord (data[0] is 1)
                // and ReadyAndNoDevices (data[0] is 0), so the first record state must come from a
                // cmd 0x01 frame.
                if (IsConnectionStatusRecord)
                {
                    if ((inFrame.data != null) && (inFrame.Count >= 1))
                    {
                        if (inFrame.data[0] == 1)
                        {
                            ConnectionStatus = DTHWConnectionStatus.ConnectedAndRecord;
                        }
                        else if (inFrame.data[0] == 0)
                        {
                            ConnectionStatus = DTHWConnectionStatus.ReadyAndNoDevices;
                        };
                    }
                };
                return null;
            }
            else if (inFrame.cmd == 0x01)
            {
                // A cmd 0x01 frame with no data gets an error frame. Otherwise data[0] equal to 4
                // gives ConnectedAndRecord and any other value gives Connected, but only from an
                // already connected status.
                if ((inFrame.data != null) && (inFrame.Count >= 1))
                {
                    if (inFrame.data[0] == 4)
                    {
                        if (IsConnectionStatusConnected) ConnectionStatus = DTHWConnectionStatus.ConnectedAndRecord;
                    }
                    else
                    {
                        if (IsConnectionStatusConnected) ConnectionStatus = DTHWConnectionStatus.Connected;
                    }
                }
                else
                {
                    return GetErrorQHWDataFrame(inFrame.dID);
                };
                byte[] data = new byte[] { };
                return new DTQHWDataFrame(inFrame.dID, qhwSocket.deviceAddr, qhwSocket.clientAddr,
                    (byte)0x81, inFrame.cmd, data.Length, data);
            }
            else if (inFrame.cmd == 0x04)
            {
                // data[0] chooses group 0 or 1 and data[1] chooses between the full description
                // (0) and the alternative layout. The reply echoes both bytes. Group 0 then holds
                // type, frequency type and bits type at 2–5, and package type, records per
                // package, acknowledgement flag and package size at 10–15.
                if ((inFrame.data != null) && (inFrame.Count >= 2))
                {
                    int toGroupID = inFrame.data[0];
                    int groupOrPackageLen = inFrame.data[1];
                    int n1 = 0;
                    byte[] data = new byte[16];
                    data[n1++] = (byte)(toGroupID);
                    data[n1++] = (byte)(groupOrPackageLen);
                    if (toGroupID == 0)
                    {
                        if ((device.cg != null) && (device.cg.channelgroup_id == 0))
                        {
                            cg = device.cg;
                            // When data[1] is non-zero, bytes 2–10 are overwritten with fixed
                            // values, and bytes 4 and 7 follow the device's PowerFilter (0 gives
                            // 1, 2 gives 2, anything else gives 0).
                            if (groupOrPackageLen == 0)
                            {
                                data[n1++] = BitConverter.GetBytes((UInt16)cg.channelgroup_type)[0];
                                data[n1++] = BitConverter.GetBytes((UInt16)cg.channelgroup_type)[1];
                                data[n1++] = (byte)(cg.frequency_type);
                                data[n1++] = (byte)(cg.bits_type);
                                data[10] = (byte)cg.package_type;
                                data[11] = BitConverter.GetBytes((UInt16)cg.records_per_package)[0];
                                data[12] = BitConverter.GetBytes((UInt16)cg.records_per_package)[1];
                                data[13] = (byte)cg.acknowledge_awaiting;
                                data[14] = BitConverter.GetBytes((UInt16)cg.package_size)[0];
                                data[15] = BitConverter.GetBytes((UInt16)cg.package_size)[1];
                            }
                            else
                            {
                                data[2] = 2;
                                data[3] = 2;
                                if (device.PowerFilter == 0)
                                {
                                    data[4] = 1;
                                }
                                else if (device.PowerFilter == 2)
                                {
                                    data[4] = 2;
                                }
                                else
                                {
                                    data[4] = 0;
                                };
                                data[5] = 2;
                                data[6] = 1;
                                if (device.PowerFilter == 0)
                                {
                                    data[7] = 1;
                                }
                                else if (device.PowerFilter == 2)
                                {
                                    data[7] = 2;
                                }
                                else
                                {
                                    data[7] = 0;
                                };
                                data[8] = 0;
                                data[9] = 0;
                                data[10] = 0;
                            }
                        }
                        else
                        {
                            // A device without a group 0 resets cg to a fresh empty group and
                            // answers with a zero type byte.
                            cg = new DTQHWChannelGroup();
                            data[2] = 0;
                        };
                    }
                    else if (toGroupID == 1)
                    {
                        // For group 1 only the full description (data[1] equal to 0) is filled in.
                        // Otherwise the reply keeps just the two echoed bytes and zeros.
                        if (groupOrPackageLen == 0)
                        {
                            if ((device.cg1 != null) && (device.cg1.channelgroup_id == 1))
                            {
                                cg1 = device.cg1;
                                data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[0];
                                data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[1];
                                data[n1++] = (byte)(cg1.frequency_type);
                                data[n1++] = (byte)(cg1.bits_type);
                                data[10] = (byte)cg1.package_type;
                                data[11] = BitConverter.GetBytes((UInt16)cg1.records_per_package)[0];
                                data[12] = BitConverter.GetBytes((UInt16)cg1.records_per_package)[1];
                                data[13] = (byte)cg1.acknowledge_awaiting;
                                data[14] = BitConverter.GetBytes((UInt16)cg1.package_size)[0];
                                data[15] = BitConverter.GetBytes((UInt16)cg1.package_size)[1];
                            }
                            else
                            {
                                // With no device group 1, cg1 is rebuilt with the same defaults as
                                // in Connect, and its fields fill the reply, so the server and
                                // later data headers agree.
                                bool md1 = false;
                                md1 = true;
                                cg1 = new DTQHWChannelGroup();
                                if (md1 || (device.cg != null) && ((device.DeviceType == DTHWType.HW6C) || (device.DeviceType == DTHWType.HW6D) || (device.DeviceType == DTHWType.HW6T) ||
                                    (device.DeviceType == DTHWType.HW9A) || (device.DeviceType == DTHWType.HW9S2) || (device.DeviceType == DTHWType.HW9E) || (device.DeviceType == DTHWType.HW9S3) ||
                                    (device.DeviceType == DTHWType.HW9N) || (device.DeviceType == DTHWType.ServerQSocket)))
                                {
                                    if (md1 || (cg.channelgroup_type == 4) || (cg.channelgroup_type == 2) || (cg.channelgroup_type == 6))
                                    {
                                        cg1 = new DTQHWChannelGroup();
                                        cg1.channelgroup_id = 1;
                                        if (md1) cg1.channelgroup_type = 36; else cg1.channelgroup_type = 35;
                                        cg1.frequency = 0.125;
                                        cg1.frequency_type = DTQHWFrequencyType.Uncnown;
                                        cg1.bits = 16;
                                        cg1.bits_type = DTQHWBitsType.U16;
                                        cg1.package_type = 0;
                                        cg1.acknowledge_awaiting = 1;
                                        cg1.records_per_package = 1;
                                        cg1.package_size = 10;
                                        cg1.nb_channels = 5;
                                        data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[0];
                                        data[n1++] = BitConverter.GetBytes((UInt16)cg1.channelgroup_type)[1];
                                        data[n1++] = (byte)(cg1.frequency_type);
                                        data[n1++] = (byte)(cg1.bits_type);
                                        data[10] = (byte)cg1.package_type; 
                                        data[11] = BitConverter.GetBytes((UInt16)cg1.records_per_package)[0];
                                        data[12] = BitConverter.GetBytes((UInt16)cg1.records_per_package)[1];
                                        data[13] = (byte)cg1.acknowledge_awaiting;
                                        data[14] = BitConverter.GetBytes((UInt16)cg1.package_size)[0];
                                        data[15] = BitConverter.GetBytes((UInt16)cg1.package_size)[1];                                        
                                    }
                                    else
                                    {
                                        data[n1++] = 0;
                                    }
                                }
                                else
                                {
                                    data[n1++] = 0;
                                }
                            }
                        };
                    }
                    else
                    {
                        // Group ids other than 0 and 1 get the echoed bytes followed by zeros.
                        data[n1++] = 0;
                    };
                    return new DTQHWDataFrame(inFrame.dID, qhwSocket.deviceAddr, qhwSocket.clientAddr,
                        (byte)0x81, inFrame.cmd, data.Length, data);
                }
                else
                {
                    return GetErrorQHWDataFrame(inFrame.dID);
                };
            };
            return null;
        }

        /// <summary>
        /// Error replies use command 0x80 with no data. Process treats that command as a failure
        /// and doesn't send it.
        /// </summary>
        public DTQHWDataFrame GetErrorQHWDataFrame(byte dID)
        {
            byte[] adata1 = new byte[] { };
            return new DTQHWDataFrame(dID, qhwSocket.deviceAddr, qhwSocket.clientAddr,
                (byte)0x81, (byte)0x80, adata1.Length, adata1);
        }

        /// <summary>
        /// In async mode this reports the flag kept by EnableAsync and AsyncWorker, rather than
        /// checking the socket directly.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (conn == null) return false;
                if (async_enable)
                {
                    return isAsynConnected;
                }
                else
                {
                    return conn.IsSocketConnected(connDevice);
                };
            }
        }

        /// <summary>
        /// The state in which data frames may be built and sent.
        /// </summary>
        public bool IsConnectionStatusRecord
        {
            get
            {
                return ((ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord) || (ConnectionStatus == DTHWConnectionStatus.ReadyAndNoDevices));
            }
        }

        /// <summary>
        /// Any state after a successful Connect, with or without a record state.
        /// </summary>
        public bool IsConnectionStatusConnected
        {
            get
            {
                return ((ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord) || (ConnectionStatus == DTHWConnectionStatus.ReadyAndNoDevices) || (ConnectionStatus == DTHWConnectionStatus.Connected));
            }
        }

        /// <summary>
        /// isAsynConnected is written by EnableAsync and AsyncWorker. lastAutoReconectTime starts
        /// at 0, so the first automatic reconnect is attempted right away.
        /// </summary>
        bool isAsynConnected;
        long lastAutoReconectTime;

        /// <summary>
        /// Loops until async mode is turned off or the link is lost without auto-reconnect, then
        /// clears async_thread and returns. Each pass runs DoWorker. When that handles nothing, it
        /// waits up to 100 ms for the trigger and refreshes the connected flag if the wait times
        /// out.
        /// </summary>
        public async Task AsyncWorker()
        {
            while (true)
            {
                // A Disconnected status ends the worker even when auto_reconnect is set, because
                // reconnecting only applies while some connected status remains.
                if ((conn == null) || (!(async_enable)) || (async_queue == null) || (!(conn.IsSocketConnected(connDevice))) || (ConnectionStatus == DTHWConnectionStatus.Disconnected))
                {
                    isAsynConnected = false;
                    if ((auto_reconnect) && (async_enable) && (async_queue != null) && (ConnectionStatus != DTHWConnectionStatus.Disconnected))
                    {
                        // Reconnect attempts are at least 120 seconds apart. Connect(false, false)
                        // keeps the current groups and status and opens a new socket only when the
                        // old one is no longer connected.
                        if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - lastAutoReconectTime) > 120)
                        {
                            await Connect(false, false);
                            lastAutoReconectTime = DSDateTime.NowTicks();
                        };
                    }
                    else
                    {
                        isAsynConnected = false;
                        async_thread = null;
                        return;
                    }
                };
                // A pass that did work loops straight back without waiting, so a busy queue is
                // drained as fast as the socket allows.
                if ((await DoWorker()) <= 0)
                {
                    if ((conn == null) || (connDevice == null) || (connDevice.DeviceHandler == null)) isAsynConnected = false;
                    if (async_trigger.WaitOne(100) == false)
                    {
                        lock (_locker1)
                        {
                            if (conn == null) { isAsynConnected = false; continue; }
                            isAsynConnected = conn.IsSocketConnected(connDevice);
                        };
                    };
                };
            };
        }

        /// <summary>
        /// Every log call in this class goes through here, and the body does nothing with the
        /// message.
        /// </summary>
        public void Log(string s)
        {
        }

    }

}
