/*
 * Holds the serial device record, whose connection state is nothing but its status field, and
 * DTHWData, the byte buffer that the connections' Send and Receive work on. DTHWData pairs an
 * array with an explicit size: Count and the transfers use size, while the search and enumeration
 * members use the whole array. Its static helpers turn any byte list into a DTHWData or a byte[],
 * wrapping in place where they can.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWCOMDevice : IDTHWStreamDevice
    {

        string name;
        public virtual string Code { get; set; }
        public virtual string Code1 { get; set; }
        public virtual string Name { get { if (name == null) return Code; return name; } set => name = value; }
        public DTHWConnect Conn
        {
            get;
            set;
        } = null;
        public DTHWConnectionStatus ConnectionStatus
        {
            get;
            set;
        } = DTHWConnectionStatus.Disconnected;


        public virtual object DeviceHandler { get; set; }
        public virtual object ContentHandler { get; set; }

        public virtual IDTHWDevice ConnDevice { get => this; set { } }

        public virtual void CloseConnection()
        {
            if (Conn != null)
            {
                Conn = null;
            }
            ConnectionStatus = DTHWConnectionStatus.Disconnected;

        }

        public virtual void Dispose()
        {
            CloseConnection();
            Code = null;
            ConnectionStatus = DTHWConnectionStatus.UnInitializated;
        }

        /// <summary>
        /// Depends only on the status: true for Connected, ConnectedAndRecord or ConnectedAndPaused
        /// and false otherwise, since no socket or handle is checked.
        /// </summary>
        public virtual bool IsConnected()
        {
            int f = -1;
            if (ConnectionStatus == DTHWConnectionStatus.Connected || ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord || ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused)
            {
                f = 1;
            }

            if (f <= 0)
            {
                if (ConnectionStatus == DTHWConnectionStatus.Connected || ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord || ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused)
                {
                    ConnectionStatus = DTHWConnectionStatus.Disconnected;
                }
                return false;
            }
            else
            {
                if ((ConnectionStatus != DTHWConnectionStatus.Connected) && (ConnectionStatus != DTHWConnectionStatus.ConnectedAndRecord) && (ConnectionStatus != DTHWConnectionStatus.ConnectedAndPaused))
                {
                    ConnectionStatus = DTHWConnectionStatus.Connected;
                }
            }

            return true;
        }

        public int GetAvailableBytesToRead()
        {
            return -1;
        }
    }

    /// <summary>
    /// Fixed-length view in the manner of an array: elements can be read and written by index, but
    /// Add, Remove, Insert and RemoveAt throw NotSupportedException.
    /// </summary>
    public class DTHWData : IDTHWData, IList<byte>
    {
        public byte[] data;
        /// <summary>
        /// Count of bytes in use. Send writes exactly this many and Receive treats it as the buffer
        /// capacity, so it must not exceed data.Length.
        /// </summary>
        public uint size;

        public DTHWData()
        {

        }
        public DTHWData(uint s)
        {
            size = s;
            data=new byte[size];
        }
        /// <summary>
        /// Wraps the given array without copying, so later writes through this object change the
        /// caller's array; null gives an empty buffer of size 0.
        /// </summary>
        public DTHWData(byte[] ba)
        {
            if (ba == null)
            {
                size = 0;
                data = new byte[0];
                return;
            }
            size = (uint)ba.Length;
            data = ba;
        }

        public byte this[int i] { get => data[i]; set => data[i]=value; }

        /// <summary>
        /// Taken from size, whereas Contains, IndexOf, CopyTo and enumeration cover all of data:
        /// with a 16-byte array and size 4, Count is 4 but enumeration yields 16 bytes.
        /// </summary>
        public int Count => (int)size;

        public bool IsReadOnly => false;

        public void Clear()
        {
            size = 0;
            data=new byte[0];
        }

        public void CopyTo(byte[] array, int index)
        {
            data.CopyTo(array, index);
        }

        public bool Contains(byte value)
        {
            return Array.IndexOf(data, value) >= 0;
        }

        public int IndexOf(byte value)
        {
            return Array.IndexOf(data, value);
        }
        public void Add(byte value)
        {
            throw new NotSupportedException();
        }

        public bool Remove(byte value)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, byte value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<byte> GetEnumerator()
        {
            return ((IEnumerable<byte>)data).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return data.GetEnumerator();
        }

        /// <summary>
        /// An existing DTHWData comes back as the same instance. Any other list is wrapped through
        /// GetByteArray, which copies only when the list is not already a byte[].
        /// </summary>
        public static DTHWData GetHWData(IList<byte> data)
        {
            if (data == null)
            {
                return null;
            }
            if (data is DTHWData)
            {
                return (DTHWData)data;
            }
            return new DTHWData(GetByteArray(data));

        }

        /// <summary>
        /// A byte[], or a DTHWData's own array, is returned without copying, and a DTHWData's array
        /// can be longer than its size. Any other list is copied into a new array of its Count.
        /// </summary>
        public static byte[] GetByteArray(IList<byte> data)
        {
            if (data == null)
            {
                return null;
            }
            if (data is byte[])
            {
                return (byte[])data;
            }
            if (data is DTHWData)
            {
                return ((DTHWData)data).data;
            }
            byte[] ba = new byte[data.Count];
            data.CopyTo(ba, 0);
            return ba;

        }
    }
}
