using System.Collections.Generic;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Device backed by two frame queues; each queue is guarded by its own lock object.
    /// </summary>
    public class DTHWQHWDataFrameDevice : IDTHWStreamDevice
    {
        private string name;

        public Queue<DTQHWDataFrame> write_queue;
        public Queue<DTQHWDataFrame> read_queue;

        public readonly object write_locker = new object();
        public readonly object read_locker = new object();

        /// <summary>
        /// GALRALIX DT HeadWireless Device
        /// </summary>
        public DTHWConnect Conn { get; set; }

        /// <summary>
        /// Device Connection Status
        /// </summary>
        public DTHWConnectionStatus ConnectionStatus { get; set; }

        /// <summary>
        /// Device External User Name
        /// </summary>
        public virtual string Name
        {
            // Falls back to Code when no name was set, so the random "Q" code shows as the name.
            get { return this.name != null ? this.name : this.Code; }
            set { this.name = value; }
        }

        /// <summary>
        /// Device External ID
        /// </summary>
        public virtual string Code { get; set; }

        public virtual string Code1 { get; set; }

        /// <summary>
        /// For implementations of DTHWDevice this is the contained device
        /// in all other cases: the device itself
        /// </summary>
        public virtual object DeviceHandler { get { return this; } set { } }

        /// <summary>
        /// Application Content Module
        /// </summary>
        public virtual object ContentHandler { get; set; }


        /// <summary>
        /// Device External Connected Device
        /// </summary>
        public virtual IDTHWDevice ConnDevice { get { return this; } set { } }

        #region "Interfaces"


        /// <summary>
        /// Close Connection Device
        /// </summary>
        public virtual void CloseConnection()
        {
            // Queues are cleared before being dropped; whoever shares the same queue instances
            // sees them emptied.
            lock (write_locker)
            if (write_queue != null)
            {
                write_queue.Clear();
                write_queue = null;
            }
            lock (read_locker)
            if (read_queue != null)
            {
                read_queue.Clear();
                read_queue = null;
            }
            if (Conn != null)
            {
                Conn = null;
            }
            ConnectionStatus = DTHWConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Memory release Device
        /// </summary>
        public virtual void Dispose()
        {
            CloseConnection();
            Code = null;
            // Set after CloseConnection, which would otherwise leave the status Disconnected.
            ConnectionStatus = DTHWConnectionStatus.UnInitializated;
        }
        #endregion
        /// <summary>
        /// Check oncoming bytes count
        /// </summary>
        /// <returns>-1: not initialized ; 0: normalize , no byte to read
        /// > 1 byte count to read</returns>
        public int GetAvailableBytesToRead()
        {
            if (read_queue == null) return -1;
            // Reports frames times 20 as a byte estimate, not the real size of the queued frames.
            lock (read_locker) return read_queue.Count * 20;
        }

        /// <summary>
        /// Connection Status
        /// </summary>
        public virtual bool IsConnected()
        {
            int n_is_connected = -1;
            if (this.ConnectionStatus == DTHWConnectionStatus.Connected) n_is_connected = 1;
            else if (this.ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord) n_is_connected = 1;
            else if (this.ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused) n_is_connected = 1;
            // A null read queue overrides any connected status, so a closed device always reports
            // not connected.
            if (read_queue == null) n_is_connected = -1;

            if (n_is_connected <= 0)
            {
                // Any connected state is downgraded to Disconnected, while Error and other states
                // are kept.
                if (this.ConnectionStatus == DTHWConnectionStatus.Connected) this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
                else if (this.ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord) this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
                else if (this.ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused) this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
                return false;
            }
            else
            {
                // Reached only with a connected status, so this assignment never changes the
                // value.
                if (this.ConnectionStatus != DTHWConnectionStatus.Connected && this.ConnectionStatus != DTHWConnectionStatus.ConnectedAndRecord && this.ConnectionStatus != DTHWConnectionStatus.ConnectedAndPaused) this.ConnectionStatus = DTHWConnectionStatus.Connected;
                return true;
            }
        }

    }
}
