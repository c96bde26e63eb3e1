using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{

  /// <summary>
  /// Connection over in-memory queues of data frames instead of a byte stream; the device side can
  /// be simulated by pushing into the read queue and draining the write queue.
  /// </summary>
  public class DTQHWDataFrameConnect : DTHWEventConnect
  {

    #region "Worker"
    public DTQHWDataFrameConnect()
      : base()
    {
    }


    /// <summary>
    /// Initialize API Interface
    /// </summary>
    public override async Task<int> Initialize()
    {
      return await base.Initialize();
    }


    /// <summary>
    /// UnInitialize API Interface
    /// </summary>
    public override async Task<int> UnInitialize()
    {
      return await base.UnInitialize();
    }


    /// <summary>
    /// Open-Close Connection Device
    /// </summary>
    /// <returns>-1: common error</returns>
    public override async Task<int> Connect()
    {
      // Each parameterless connect gets a fresh pair of queues, so frames never carry over from an
      // earlier connection.
      Queue<DTQHWDataFrame> w_q = new Queue<DTQHWDataFrame>();
      Queue<DTQHWDataFrame> r_q = new Queue<DTQHWDataFrame>();

      if (await Connect(w_q, r_q) == null) return -1;
      return 1;
    }

    /// <summary>
    /// Connect API Queue
    /// </summary>
    /// <param name="w_queue">Write Queue</param>
    /// <param name="r_queue">Read Queue</param>
    /// <returns>-1: common error</returns>
    public virtual async Task<IDTHWDevice> Connect(Queue<DTQHWDataFrame> w_queue, Queue<DTQHWDataFrame> r_queue)
    {
      // Returns null on missing queues rather than throwing; Connect() maps null to -1.
      if (w_queue == null || r_queue == null) return null;

      DTHWQHWDataFrameDevice dv = (DTHWQHWDataFrameDevice)CreateDeviceFactory();
      dv.write_queue = w_queue;
      dv.read_queue = r_queue;

      // Codes are "Q" followed by a random number from DSConvert.Random(9999, 99999), so two
      // devices can draw the same code.
      dv.Code = "Q" + DSConvert.Random(9999, 99999).ToString();
      dv.ConnectionStatus = DTHWConnectionStatus.Disconnected;
      // The connector is marked connected before ConnectDevice runs; on failure only the device is
      // set to Error and UpdateConnectionStatus is left to settle the connector state.
      this.ConnectionStatus = DTHWConnectionStatus.Connected;
      dv.ConnectionStatus = DTHWConnectionStatus.Connected;
      if (await ConnectDevice(dv) <= 0)
      {
        // CloseConnection drops both queues and sets Disconnected, so Error must be set after it
        // or it would be overwritten.
        dv.CloseConnection();
        dv.ConnectionStatus = DTHWConnectionStatus.Error;
        UpdateConnectionStatus();
        return null;
      }
      return dv;
    }

    /// <summary>
    /// Close Connection Device
    /// </summary>
    public override async Task<int> Disconnect()
    {
      await DisconnectAllDevices();
      // error is reset before the base disconnect so a later connect starts clean.
      error = 0;
      ConnectionStatus = DTHWConnectionStatus.Disconnected;
      return await base.Disconnect();
    }


    /// <summary>
    /// Check oncoming bytes count
    /// </summary>
    /// <param name="d">Device BluetoothConnection Device</param>
    /// <returns>Quantity of byte on buffer or -1: error</returns>
    public override int GetAvailableBytesToRead(IDTHWDevice d)
    {
      DTHWQHWDataFrameDevice dv = GetQHWDataFrameDevice(d);
      if (dv == null) return -1;
      return dv.GetAvailableBytesToRead();
    }

    /// <summary>
    /// Receive API Queue Data
    /// </summary>
    /// <param name="d">Device BluetoothConnection Device</param>
    /// <param name="timeout">Waiting Time in ms , 0: no timeout</param>
    /// <param name="wait_delay">Waiting delay in ms before next Receive try</param>
    /// <returns>Receive DTQHWDataFrame or null: no data or timeout</returns>
    public virtual DTQHWDataFrame Receive(IDTHWDevice d, int timeout = 0, int wait_delay = 100)
    {
      // dv is not null-checked here; a device that resolves to null throws on read_queue.
      DTHWQHWDataFrameDevice dv = GetQHWDataFrameDevice(d);
      DTQHWDataFrame f = null;
      if (dv.read_queue != null)
      {
        // The dequeue happens under read_locker, but the wait happens outside it so producers can
        // enqueue meanwhile.
        lock (dv.read_locker)
        {
          if (dv.read_queue.Count > 0)
          {
            f = dv.read_queue.Dequeue();
          }
        }
        // A timeout of 0 or less means a single non-blocking try, not an endless wait.
        if (f == null && timeout <= 0) return null;
        if (f == null)
        {
          // Polls at least every 50 ms; each retry takes wait_delay off the budget, e.g. timeout
          // 250 with delay 100 tries at 0, 100 and 200 ms, then returns null.
          if (wait_delay < 50) wait_delay = 50;
          DSAsyncHelper.Sleep(wait_delay);
          // Retries recurse with delay reset to 100, so a long timeout gives a recursion depth of
          // about timeout/100.
          return Receive(d, timeout - wait_delay, 100);
        }
        else
          return f;
      }
      return null;
    }


    /// <summary>
    /// Receive API Queue Data Asynchronously
    /// </summary>
    /// <param name="d">Device BluetoothConnection Device</param>
    /// <param name="timeout">Waiting Time in ms , 0: no timeout</param>
    /// <param name="wait_delay">Waiting delay in ms before next Receive try</param>
    /// <returns>Receive DTQHWDataFrame or null: no data or timeout</returns>
    public virtual async ValueTask<DTQHWDataFrame> ReceiveAsync(IDTHWDevice d, int timeout = 0, int wait_delay = 100)
    {
      DTHWQHWDataFrameDevice dv = GetQHWDataFrameDevice(d);
      DTQHWDataFrame f = null;
      if (dv.read_queue != null)
      {
        lock (dv.read_locker)
        {
          if (dv.read_queue.Count > 0)
          {
            f = dv.read_queue.Dequeue();
          }
        }
        if (f == null && timeout <= 0) return null;
        if (f == null)
        {
          if (wait_delay < 50) wait_delay = 50;
          await DSAsyncHelper.SleepAsync(wait_delay);
          // Unlike Receive, the retry passes the default delay, so a custom wait_delay applies
          // only to the first wait.
          return await ReceiveAsync(d, timeout - wait_delay);
        }
        else
          return f;
      }
      return null;
    }



    /// <summary>
    /// Send API Queue Data
    /// </summary>
    /// <param name="d">Device IDTHWDevice Device</param>
    /// <param name="frame"></param>
    /// <returns></returns>
    public virtual long Send(IDTHWDevice d, DTQHWDataFrame frame)
    {
      DTHWQHWDataFrameDevice dv = GetQHWDataFrameDevice(d);
      if (dv.write_queue != null && frame != null)
      {
        lock (dv.write_locker) dv.write_queue.Enqueue(frame);
        // Returns the payload size stated in the frame, not the packed byte count.
        return frame.dataSize;
      }
      return -1;
    }


    /// <summary>
    /// Send API Queue Data Asynchronously
    /// </summary>
    /// <param name="d">Device BluetoothConnection Device</param>
    /// <param name="frame">Data Frame</param>
    /// <returns>-1: common error</returns>
    public virtual async ValueTask<long> SendAsync(IDTHWDevice d, DTQHWDataFrame frame)
    {
      // Runs synchronously; the enqueue never blocks beyond the lock.
      return Send(d, frame);
    }


    /// <summary>
    /// Clear in Stream
    /// </summary>
    public virtual void ClearInStream(IDTHWDevice d)
    {
      DTHWQHWDataFrameDevice dv = GetQHWDataFrameDevice(d);
      if (dv.read_queue != null) lock (dv.read_locker) dv.read_queue.Clear();
    }

    /// <summary>
    /// Clear out Stream
    /// </summary>
    public virtual void ClearOutStream(IDTHWDevice d)
    {
      DTHWQHWDataFrameDevice dv = GetQHWDataFrameDevice(d);
      if (dv.write_queue != null) lock (dv.write_locker) dv.write_queue.Clear();
    }

    /// <summary>
    /// Send to read queue (client simulation)
    /// </summary>
    /// <param name="d">Device BluetoothConnection Device</param>
    /// <param name="frame">The frame.</param>
    /// <returns></returns>
    public virtual long SendToInStream(IDTHWDevice d, DTQHWDataFrame frame)
    {
      DTHWQHWDataFrameDevice dv = GetQHWDataFrameDevice(d);
      
      // Client simulation: the frame goes straight into the read queue as if the device had sent
      // it, then listeners are told.
      if (dv.read_queue != null && frame != null)
      {
        lock (dv.read_locker)
        {
          dv.read_queue.Enqueue(frame);
        }
        // The event fires outside the lock so handlers may call Receive without deadlocking.
        if (onDataChange != null) onDataChange(dv, new GALRALIX.Lib.Ctrl.DSEventArgs { s = "QHWDataFrame", o = frame });
        return frame.dataSize;
      }
      return -1;
    }

    

    /// <summary>
    /// Waiting  and receive data frame from device out stream
    /// </summary>
    /// <param name="d">Device BluetoothConnection Device</param>
    /// <param name="timeout">Waiting Time in ms , 0: no timeout</param>
    /// <param name="wait_delay">Waiting delay in ms before next Receive try</param>
    /// <returns>data frame or null</returns>
    public virtual DTQHWDataFrame ReceiveFromOutStream(IDTHWDevice d, int timeout = 0, int wait_delay = 100)
    {
      // Client simulation: reads what the app sent, using the same polling rules as Receive.
      DTHWQHWDataFrameDevice dv = GetQHWDataFrameDevice(d);
      DTQHWDataFrame f = null;
      if (dv.write_queue != null)
      {
        lock (dv.write_locker)
        {
          if (dv.write_queue.Count > 0)
          {
            f = dv.write_queue.Dequeue();
          }
        }
        if (f == null && timeout <= 0) return null;
        if (f == null)
        {
          if (wait_delay < 50) wait_delay = 50;
          DSAsyncHelper.Sleep(wait_delay);
          return ReceiveFromOutStream(d, timeout - wait_delay, 100);
        }
        else
          return f;
      }
      return null;
    }


    /// <summary>
    /// Connect Device
    /// </summary>
    /// <param name="d">BluetoothConnection Device </param>
    /// <returns>-1: common error ; 1: OK</returns>
    public override async Task<int> ConnectDevice1(IDTHWDevice d)
    {
      DTHWQHWDataFrameDevice dv = GetQHWDataFrameDevice(d);
      if (dv == null) return -1;
      // Only the read queue is required for a connection; the write queue may be null, in which
      // case Send returns -1.
      if (dv.read_queue == null) return -1;

      dv.ConnectionStatus = DTHWConnectionStatus.Connected;
      dv.Conn = this;

      return 1;
    }


    /// <summary>
    /// Get DTHWQHWDataFrame Device
    /// </summary>
    /// <param name="d">Device</param>
    /// <returns>DTHWQHWDataFrame Device or null</returns>
    public virtual DTHWQHWDataFrameDevice GetQHWDataFrameDevice(IDTHWDevice d)
    {
      if (d == null) return null;
      // Accepts the device itself or a wrapper whose ConnDevice is one; anything else gives null.
      if (d is DTHWQHWDataFrameDevice) return (DTHWQHWDataFrameDevice)d;
      if (d.ConnDevice is DTHWQHWDataFrameDevice) return (DTHWQHWDataFrameDevice)d.ConnDevice;
      return null;
    }


    /// <summary>
    /// Create HeadWireless Device Factory
    /// </summary>
    /// <returns>HeadWireless Device or null</returns>
    public override IDTHWDevice CreateDeviceFactory(string code = null, bool close_previous_connection = false)
    {
      // A null or empty code always creates a new device; a known code reuses the connected one,
      // optionally after closing it.
      if ((code != null ? code : "") != "")
      {
        IDTHWDevice dv = GetConnectedDevice(code);
        if (dv != null)
        {
          if (close_previous_connection) dv.CloseConnection();
          return dv;
        }
      }
      return new DTHWQHWDataFrameDevice();
    }

    #endregion

  }
}
