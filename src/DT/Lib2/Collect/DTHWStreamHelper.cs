/*
 * Performs the actual byte I/O for stream devices, in blocking and async forms. A receive polls
 * the device's GetAvailableBytesToRead until waitallchars bytes are reported or the polling budget
 * runs out, then performs one read into the caller's buffer. A send writes the whole range in one
 * call. The IDTHWData overloads unwrap the data object into its byte array and size, starting at
 * offset 0. Receive returns -1 for nothing available and -2 for an exception; Send returns -1 for
 * a missing stream or a failure.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using GALRALIX.Lib.Net;
using GALRALIX.Lib.Utils;


namespace GALRALIX.DT.Lib2.Collect
{
	public static class DTHWStreamHelper
	{
		/// <summary>
		/// A direct cast: an IDTHWData that is not a DTHWData throws InvalidCastException.
		/// </summary>
		public static DTHWData GetHWData (IDTHWData da)
		{
			return (DTHWData)da;
		}

		public static int Receive (IDTHWStreamDevice device, Stream inputStream, IDTHWData da, int timeout = -1, int waitallchars = -1, object io_locker = null)
		{
			DTHWData data = GetHWData (da);
			return Receive (device, inputStream, data.data, 0, (int)(data.size), timeout, waitallchars, io_locker);
		}

		/// <summary>
		/// With a timeout under 10 there is no waiting, only the single check below. Otherwise the
		/// loop makes MaxWait = timeout/50 checks, raised to 5 when that is under 5 and to 10 when
		/// it is 5 to 9. It sleeps MaxWait1 = timeout/MaxWait ms between checks, kept between 1 and
		/// 50. For example, 1000 gives 20 checks of 50 ms, 300 gives 10 of 30 ms, and 100 gives 5
		/// of 20 ms.
		/// </summary>
		public static int Receive (IDTHWStreamDevice device, Stream inputStream, byte[] data_data, int offset, int data_size, int timeout, int waitallchars, object io_locker = null)
		{
            try
            {
                int hasdata = 0;
                if (timeout >= 10)
                {
                    int MaxWait = timeout / 50;
                    if (MaxWait < 5)
                        MaxWait = 5;
                    else if (MaxWait < 10)
                        MaxWait = 10;
                    int MaxWait1 = timeout / MaxWait;
                    if (MaxWait1 > 50)
                        MaxWait1 = 50;
                    if (MaxWait1 <= 0)
                        MaxWait1 = 1;
                    for (int i = 0; i < MaxWait; i++)
                    {
                        if (waitallchars <= device.GetAvailableBytesToRead())
                        {
                            hasdata = 1;
                            break;
                        }
                        DSAsyncHelper.Sleep(MaxWait1);
                    }
                }

                // After a short timeout or an exhausted loop, availability is checked once more;
                // fewer than waitallchars reported bytes gives -1 without reading.
                if (hasdata != 1)
                    if (waitallchars > device.GetAvailableBytesToRead())
			            return -1;

			    // A single Read may return fewer than data_size bytes, or 0 at end of stream. The
			    // buffer must have room for data_size bytes from offset.
			    int n = 0;

                // Holding the locker serializes this read with any other read or write that uses
                // the same locker object.
                if (io_locker != null)
                {
                    lock (io_locker)
                    {
                        n = inputStream.Read(data_data, offset, data_size);
                    }
                }
                else
                    n = inputStream.Read(data_data, offset, data_size);
                
			    return n;
            }
            catch
            {
                return -2; 
            }
        }

        public static async ValueTask<int> ReceiveAsync(IDTHWStreamDevice device, Stream inputStream, IDTHWData da, int timeout = -1, int waitallchars = -1, object io_locker = null)
        {
            DTHWData data = GetHWData(da);
            return await ReceiveAsync(device, inputStream, data.data, 0, (int)(data.size), timeout, waitallchars, io_locker);
        }

        /// <summary>
        /// Same polling budget and results as Receive, but the waits and the read are awaited
        /// instead of blocking the thread.
        /// </summary>
        public static async ValueTask<int> ReceiveAsync(IDTHWStreamDevice device, Stream inputStream, byte[] data_data, int offset, int data_size, int timeout, int waitallchars, object io_locker = null)
        {
            try
            {
                int hasdata = 0;
                if (timeout >= 10)
                {
                    int MaxWait = timeout / 50;
                    if (MaxWait < 5)
                        MaxWait = 5;
                    else if (MaxWait < 10)
                        MaxWait = 10;
                    int MaxWait1 = timeout / MaxWait;
                    if (MaxWait1 > 50)
                        MaxWait1 = 50;
                    if (MaxWait1 <= 0)
                        MaxWait1 = 1;
                    for (int i = 0; i < MaxWait; i++)
                    {
                        if (waitallchars <= device.GetAvailableBytesToRead())
                        {
                            hasdata = 1;
                            break;
                        }
                        await DSAsyncHelper.SleepAsync(MaxWait1);
                    }
                }

                if (hasdata != 1)
                    if (waitallchars > device.GetAvailableBytesToRead())
                        return -1;

                int n = 0;

                if (io_locker != null)
                {
                    n = await inputStream.ReadAsync(data_data, offset, data_size);
                }
                else
                    n = await inputStream.ReadAsync(data_data, offset, data_size);

                return n;
            }
            catch
            {
                return -2;
            }
        }

        /// <summary>
        /// Returns -1 for a null stream or a failed write. On success it returns data.size
        /// converted to int.
        /// </summary>
        public static int Send (IDTHWStreamDevice device, Stream outputStream, IDTHWData da, object io_locker = null)
		{
			DTHWData data = GetHWData (da);
			if (outputStream == null)
				return -1;
            try
            {
                return Send(device, outputStream, data.data, 0, (int)(data.size), io_locker);
            }
            catch
            {
                return -1;
            }

		}

		/// <summary>
		/// Write either writes the whole range or throws, so on success data_size itself is
		/// returned as the count sent.
		/// </summary>
		public static int Send (IDTHWStreamDevice device, Stream outputStream, byte[] data_data, int offset, int data_size, object io_locker = null)
		{
			if (outputStream == null)
				return -1;
            try
            {
                if (io_locker != null)
                {
                    lock (io_locker)
                    {
                        outputStream.Write(data_data, offset, data_size);
                    }
                }
                else
                    outputStream.Write(data_data, offset, data_size);

                return data_size;
            }
            catch
            {
                return -1;
            }
        }

        public static async ValueTask<int> SendAsync(IDTHWStreamDevice device, Stream outputStream, IDTHWData da, object io_locker = null)
        {
            DTHWData data = GetHWData(da);
            if (outputStream == null)
                return -1;
            try
            {
                return await SendAsync(device, outputStream, data.data, 0, (int)(data.size), io_locker);
            }
            catch
            {
                return -1;
            }

        }

        /// <summary>
        /// Awaited counterpart of the array Send, with the same results: data_size on success, -1
        /// for a null stream or an exception.
        /// </summary>
        public static async ValueTask<int> SendAsync(IDTHWStreamDevice device, Stream outputStream, byte[] data_data, int offset, int data_size, object io_locker = null)
        {
            if (outputStream == null)
                return -1;
            try
            {
                if (io_locker != null)
                {
                    await outputStream.WriteAsync(data_data, offset, data_size);
                }
                else
                    await outputStream.WriteAsync(data_data, offset, data_size);

                return data_size;
            }
            catch
            {
                return -1;
            }
        }

    }
}
