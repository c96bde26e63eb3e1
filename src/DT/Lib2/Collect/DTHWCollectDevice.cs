/*
 * Holds one collecting device's state: its live signal S, finished Signals, connection, channel
 * bookkeeping and settings, with a list type that finds devices by position, code or signal. Clear
 * resets sizes, times and status, swaps in new empty channel info and settings, and disposes the
 * beat engine; Dispose drops the connection reference, then calls Clear. List lookups return null
 * or -1 on a miss.
 */
using System;
using System.Collections.Generic;

using GALRALIX.DT.Lib1.DO.Process;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Process;
using GALRALIX.DT.Proc;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
	public class DTHWCollectDevice : IDTHWDevice, IDisposable
	{
		#region public

		public double DataSize;
		public long   DataDeviceLast;
		public long   StartTime;
		public bool   IsPaused;
	    public bool   DataLost = true;

		public DTSignal S;
		public IList<DTSignal> Signals;

		public DTHWConnect Conn { get; set; }

		public DTHWConnectionStatus ConnectionStatus { get; set; }

		public DTHWDeviceChannelsInfo channels_info = new DTHWDeviceChannelsInfo();

		public DSHashtable Settings = new DSHashtable();

		private string code;

		public DTHRContinuesEngine BeatToBeatEngine;
		public double PrimaryFrequency;
		public int DebugMode;

		#endregion

		/// <summary>
		/// Uses a random number as text so a device made without a code still has one; nothing
		/// checks that it is unique in a list.
		/// </summary>
		public DTHWCollectDevice()
		{
			Code = DSConvert.Random(100, 1000000) + "";
		}

		public DTHWCollectDevice(DTSignal s)
			: this()
		{
			S = s;
		}

		/// <summary>
		/// Skips the parameterless constructor, so no random code is made; field initializers still
		/// create channels_info and Settings.
		/// </summary>
		public DTHWCollectDevice(string code)
		{
			Code = code;
		}

		/// <summary>
		/// Assigns references, so both devices then share one channels_info object; Code, Conn,
		/// Signals and the counters stay unchanged.
		/// </summary>
		public virtual void DoCopy(DTHWCollectDevice from)
		{
			if (from == null)
				return;

			S                    = from.S;
			BeatToBeatEngine     = from.BeatToBeatEngine;
			channels_info        = from.channels_info;
			Settings             = from.Settings;
			PrimaryFrequency     = from.PrimaryFrequency;
			ConnectionStatus     = from.ConnectionStatus;
		}

		public virtual void Clear()
		{
			DataSize = 0;
			DataDeviceLast = 0;

			StartTime = 0;

			DataLost = true;

			PrimaryFrequency = 0;

			// Makes IsConnected return false after Clear.
			ConnectionStatus = DTHWConnectionStatus.UnInitializated;

			S = null;
			Signals = null;
			// Emptied before replacement, so any other holder of the old object sees empty tables.
			if (channels_info != null)
				channels_info.Clear();
			channels_info = new DTHWDeviceChannelsInfo();
			Settings = new DSHashtable();

			// Set to null after disposal, so a later Clear skips it.
			if (BeatToBeatEngine != null)
				BeatToBeatEngine.Dispose();
			BeatToBeatEngine = null;
		}

		public virtual void CloseConnection()
		{
			// Only drops the reference; nothing is called on the connection.
			if (Conn != null)
			{
				Conn = null;
			}
		}

		public virtual void Dispose()
		{
			CloseConnection();

			Clear();
		}

		public virtual bool IsConnected()
		{
			return (ConnectionStatus == DTHWConnectionStatus.Connected || ConnectionStatus == DTHWConnectionStatus.ConnectedAndRecord || ConnectionStatus == DTHWConnectionStatus.ConnectedAndPaused);
		}

		//---------------- IDTHWDevice
		public virtual object DeviceHandler { get; set; }

		public virtual IDTHWDevice ConnDevice { get; set; }

		public virtual object ContentHandler { get { return this; } set {} }


		#region Device info

		private string name;

		public virtual string Name
		{
			get { if (name == null) return Code; return name; }
			set { name = value; }
		}

		public virtual string Code
		   { get { return code; } set { code = value; } }

		public virtual string Code1 { get; set;}

		/// <summary>
		/// Backed by channels_info.alerts, so Clear, which replaces channels_info, drops the
		/// events.
		/// </summary>
		public virtual DSArrayListEvent Events
		{
			get
			{
				if (channels_info == null)
					return null;
				return channels_info.alerts;
			}
			set
			{
				channels_info.alerts = value;
			}
		}

		#endregion
}

	public class DTHWCollectDeviceArrayList : DTHWDeviceList
	{
		public new DTHWCollectDevice this[int k]
		{
			get
			{
				if (k >= Count)
					return null;
				return (DTHWCollectDevice)(base[k]);
			}
			set
			{
				if (k == Count) { Add(value); return; }
				base[k] = value;
			}
		}

		public DTHWCollectDevice this[string code]
		{
			get
			{
				int i = GetIndex(code);
				if (i >= Count || i < 0)
					return null;
				return (DTHWCollectDevice)(base[i]);
			}
			set
			{
				// An unknown code appends the device; either way the device's Code becomes the
				// key, and a null or empty key on a non-empty list replaces the first device.
				int i = GetIndex(code);
				if (i < 0) { value.Code = code; Add(value); return; }

				value.Code = code;
				base[i] = value;
			}
		}

		/// <summary>
		/// Disposes every device of the list, then empties it.
		/// </summary>
		public void DisposeAndClear()
		{
			for (int i = 0; i < Count; i++)
			{
				base[i]?.Dispose();
			}
			Clear();
		}

		/// <summary>
		/// Returns -1 on an empty list and 0 for a null or empty code, else the first match or -1;
		/// for codes A and B, B gives 1, an empty code gives 0 and C gives -1.
		/// </summary>
		public int GetIndex(string code)
		{
			if (this == null || Count <= 0)
				return -1;
			if (code == null || code == "")
				return 0;
			for (int i = 0; i < Count; i++)
			{
				if (this[i] != null && this[i].Code == code)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Returns the first device whose S is sig, skipping null devices and devices with no
		/// signal; -1 if none matches.
		/// </summary>
		public int GetIndex(DTSignal sig)
		{
			if (sig == null || this == null)
				return -1;

			int ret = -1;

			for(int i = 0 ; i < Count; i++)
			{
				DTHWCollectDevice dev = this[i];

				if(dev == null)
					continue;
				if(dev.S == null)
					continue;
				if(dev.S == sig)
				{
					ret = i;
					break;
				}
			}
			return ret;
		}
	}
}
