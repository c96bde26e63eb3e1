/*
 * Represents a device whose input and output are plain Streams, together with its code, display
 * name, handler object and connection status. DTHWStreamConnect sets the streams, and
 * DTHWStreamHelper polls GetAvailableBytesToRead before each read. CloseConnection releases both
 * streams and the links to the handler and connection. IsConnected combines the status with
 * whether any stream is present, and corrects the status when the two disagree.
 */
using System.IO;
using GALRALIX.Lib.Net;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWStreamDevice : IDTHWStreamDevice
    {
        string name = null;

        protected object deviceHandler;

        public virtual DTHWConnect Conn { get; set; }
        public virtual DTHWConnectionStatus ConnectionStatus { get; set; }

        /// <summary>
        /// Until a name is set, Name reports Code. Assigning null restores that fallback.
        /// </summary>
        public virtual string Name
        {
            get
            {
                if (name == null)
                    return Code;
                return name;
            }
            set
            {
                name = value;
            }
        }
        public virtual string Code { get; set; }
        public virtual string Code1 { get; set; }

        public virtual Stream OutStream { get; set; }
        public virtual Stream InStream { get; set; }

        public virtual object DeviceHandler
        {
            get { return deviceHandler; }
            set
            {
                deviceHandler = value;
            }
        }

        /// <summary>
        /// Always returns the device itself, and the setter does nothing. Helpers that resolve a
        /// device through ConnDevice therefore reach this same object.
        /// </summary>
        public virtual IDTHWDevice ConnDevice
        {
            get { return this; }
            set { }
        }

        public virtual object ContentHandler { get; set; }

        /// <summary>
        /// Exceptions from Close are swallowed so the second stream is still released and the
        /// status still reaches Disconnected. Both streams, the handler and Conn are nulled, so the
        /// device no longer refers to its connection.
        /// </summary>
        public virtual void CloseConnection()
        {
            if (OutStream != null)
            {
                try
                {
                    OutStream.Close();
                }
                catch
                {
                }
                OutStream = null;
            }
            if (InStream != null)
            {
                try
                {
                    InStream.Close();
                }
                catch
                {
                }
                InStream = null;
            }

            if (deviceHandler != null)
                deviceHandler = null;

            if (Conn != null)
                Conn = null;

            ConnectionStatus = DTHWConnectionStatus.Disconnected;
        }
        /// <summary>
        /// After closing, Code is cleared and the status becomes UnInitializated rather than
        /// Disconnected, which separates a disposed device from one that is merely closed.
        /// </summary>
        public virtual void Dispose()
        {
            CloseConnection();
            Code = null;
            ConnectionStatus = DTHWConnectionStatus.UnInitializated;
        }

        /// <summary>
        /// A NetworkStream cannot report its length, so it gives only 1 (data waiting) or -1
        /// (none); other non-seekable streams give 1; seekable streams give the unread byte count,
        /// e.g. Length 100 at Position 40 gives 60.
        /// </summary>
        public virtual int GetAvailableBytesToRead()
        {
            if (InStream != null && InStream is System.Net.Sockets.NetworkStream)
            {
                if (((System.Net.Sockets.NetworkStream)InStream).DataAvailable == false)
                    return -1;
                return 1;
            }
            if (InStream != null && !InStream.CanSeek)
                return 1;
            if (InStream != null)
                return (int)(InStream.Length - InStream.Position);
            // With no input stream the result is -1, which the helper's check treats as too few
            // bytes for any waitallchars of 0 or more.
            return -1;
        }

        /// <summary>
        /// Returns true only when the status is Connected, ConnectedAndRecord or ConnectedAndPaused
        /// and at least one stream is set. For example, status Connected with both streams null
        /// returns false and downgrades the status to Disconnected.
        /// </summary>
        public virtual bool IsConnected()
        {
            int IsConnected = -1;
            if (this.ConnectionStatus == DTHWConnectionStatus.Connected || this.ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord || this.ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused)
                IsConnected = 1;
            if (InStream == null&&OutStream==null)
                IsConnected = -1;
            if (IsConnected <= 0)
            {
                if (this.ConnectionStatus == DTHWConnectionStatus.Connected || this.ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord || this.ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused)
                    this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
                return false;
            }
            if (this.ConnectionStatus != DTHWConnectionStatus.Connected && this.ConnectionStatus != DTHWConnectionStatus.ConnectedAndRecord && this.ConnectionStatus != DTHWConnectionStatus.ConnectedAndPaused)
                this.ConnectionStatus = DTHWConnectionStatus.Connected;
            return true;
        }
    }
}
