/*
 * Copies bytes from a web address, or from a stream already placed in InStream, into OutStream or
 * a storage file, and reports progress through events. Start drives a whole run: it opens the
 * input, then the output, copies 4096-byte blocks while raising DataCurrentSize, and closes only
 * the streams it opened itself. Status also serves as a control channel that the copy loop polls,
 * and each Error code n is returned from Start as -n.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;

namespace GALRALIX.Lib.Utils
{
	public class DSDownloader
	{
		// Downloader Status
		// 1 => nothing
		// 2 => download
		// 3 => pause
		// 5 => connecting
		// 7 => downloaded finish
		// 6 => error

		protected long status = 1;

		protected EventHandler onStatus;

		public event EventHandler StatusChanged
		{
			add
			{
				onStatus += value;
			}
			remove
			{
				onStatus -= value;
			}
		}

		protected virtual void OnStatusChanged(EventArgs e)
		{
			if (onStatus != null)
				onStatus(this, e);
		}

		protected EventHandler onData;

		public event EventHandler DataChanged
		{
			add
			{
				onData += value;
			}
			remove
			{
				onData -= value;
			}
		}

		protected virtual void OnDataChanged(EventArgs e)
		{
			if (onData != null)
				onData(this, e);
		}

		/// <summary>
		/// Every assignment raises StatusChanged, even when the value is the same. Setting 3 from
		/// outside pauses the copy loop, 2 resumes it, and any other value stops it.
		/// </summary>
		public long Status
		{
			get {
				return status;
			}
			set {
				this.status = value;
				this.OnStatusChanged(EventArgs.Empty);
			}
		}

		public DSDownloader()
		{
			Init();
		}

		public virtual void Init()
		{
		}

		protected long dataSize;

		/// <summary>
		/// DataSize and DataCurrentSize raise DataChanged on each set, so Start's reset to 0 and
		/// every written block each notify listeners.
		/// </summary>
		public long DataSize {
			get {
				return dataSize;
			}
			set {
				this.dataSize = value;
				this.OnDataChanged(EventArgs.Empty);
			}
		}

		protected long dataCurrentSize;

		public long DataCurrentSize {
			get {
				return dataCurrentSize;
			}
			set {
				this.dataCurrentSize = value;
				this.OnDataChanged(EventArgs.Empty);
			}
		}

		protected String inUrl;

		public String InUrl {
			get {
				return inUrl;
			}
			set {
				this.inUrl = value;
			}
		}

		protected Stream inStream;

		public Stream InStream {
			get {
				return inStream;
			}
			set {
				this.inStream = value;
			}
		}

		protected Stream outStream;

		public Stream OutStream {
			get {
				return outStream;
			}
			set {
				this.outStream = value;
			}
		}

		protected IDSStorageFile outFile;

		public IDSStorageFile OutFile {
			get {
				return outFile;
			}
			set {
				this.outFile = value;
			}
		}

		// error 1 = no connection available
		// error 2 = no input stream
		// error 3 = error open output file
		// error 4 = no output file
		// error 5 = error in process
		protected long error;

		/// <summary>
		/// Any positive code also sets Status to 6, so setting Error raises StatusChanged as well;
		/// 0 or below leaves Status alone.
		/// </summary>
		public long Error {
			get {
				return error;
			}
			set {
				this.error = value;
				if (this.error > 0)
					this.Status = 6;
			}
		}

		protected IWebProxy globalProxy;

		public IWebProxy GlobalProxy {
			get {
				return globalProxy;
			}
			set {
				this.globalProxy = value;
			}
		}

		// Returns -1 cannot open, -5 error in process
		public virtual async Task<long> Start()
		{
			bool doCloseInStream = false;
			bool doCloseOutStream = false;

			Status = 5; // connecting
			DataSize = 0;
			DataCurrentSize = 0;

			var hr = (WebRequest)null;
			var wr = (WebResponse)null;

			// Open the inputpath
			if (inUrl != null && inUrl.CompareTo("") != 0)
            {
				try { 
					hr = WebRequest.Create(inUrl);

					if (globalProxy != null && hr is HttpWebRequest)
						hr.Proxy = globalProxy;
			
					wr = await hr.GetResponseAsync();
					inStream = wr.GetResponseStream();
					// Marks the stream as owned by this run, so it is closed on every exit path; a
					// stream the caller put in InStream is left open.
					doCloseInStream = true;
				}
				catch (Exception)
				{
					Error = 1;
					return -1;
				}
			}

			if (inStream == null)
			{
				Error = 2;
				return -2;
			}

			// Open the output path

			if (outFile != null)
			{
				try {
					outStream = await outFile.OpenFile(FileAccess.ReadWrite, 1);
					doCloseOutStream = true;
				} catch (Exception) {
					Error = 3;

					if (doCloseInStream && inStream != null) {
						inStream.Close();
						inStream.Dispose();
						inStream = null;
					}

					return -3;
				}
			}

			if (outStream == null)
			{
				Error = 4;

				if (doCloseInStream && inStream != null) {
					inStream.Close();
					inStream.Dispose();
					inStream = null;
				}

				return -4;
			}

			// Reading Length can throw on non-seekable response streams; the size then stays 0 and
			// only DataCurrentSize shows progress.
			try {
				DataSize = inStream.Length;
			} catch (Exception) {
			}

			Status = 2;

			var buffer = new byte[4096];
			int bytes = 0;

			try {
				// The next block is read before Status is tested again, so a stop is noticed only
				// after one more Read returns.
				while ((bytes = inStream.Read(buffer, 0, 4096)) > 0 && (Status == 2 || Status == 3))
				{
					while (Status == 3)
						await DSAsyncHelper.SleepAsync(1500);
					// A block read before or during a pause is written only once Status is back to
					// 2; if Status was changed to anything else in the meantime, the block is
					// dropped and the loop ends.
					if (Status == 2) {
						outStream.Write(buffer, 0, bytes);

						DataCurrentSize += bytes;
					}

					while (Status == 3)
						await DSAsyncHelper.SleepAsync(1500);
	        		}
			} catch (Exception) {
				Error = 5;

				if (doCloseInStream && inStream != null) {
					inStream.Close();
					inStream.Dispose();
					inStream = null;
				}

				if (doCloseOutStream && outStream != null) {
					outStream.Close();
					outStream.Dispose();
					outStream = null;
				}

				return -5;
			}

			if (doCloseInStream && inStream != null) {
				inStream.Close();
				inStream.Dispose();
				inStream = null;
			}

			if (doCloseOutStream && outStream != null) {
				outStream.Close();
				outStream.Dispose();
				outStream = null;
			}

			// Status still at 2 or 3 means the input was read to its end, so the run is marked
			// finished. A Status changed from outside during the copy ends as 1.
			if (Status == 2 || Status == 3) // end of stream and not cancelled
				Status = 7;
			else
				Status = 1;

			return DataCurrentSize;
		}
	}
}
