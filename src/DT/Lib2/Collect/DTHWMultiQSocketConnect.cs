/*
 * Connects a server-side collector to the database and exposes the devices stored there as socket
 * devices, with no live hardware link of its own. Connect(da) must run first: it stores the
 * data-access object and checks the user's rights, and every later device call returns -1 while
 * that object is null. Recording, settings, patient and last-parameter calls resolve the server
 * device through GetServerDevice and write to the database. SendMessage is the only call that
 * reaches the device's socket, and it is serialized by a shared semaphore plus a per-device lock
 * counter.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Sample;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.Lib.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect
{
	public partial class DTHWMultiQSocketConnect : DTHWMultiConnectBase2
	{
		#region Members

		/// <summary>
		/// Set by Connect(da), even to null; GetDBDevices, GetPatient and GetDevice dereference it
		/// without a null check.
		/// </summary>
		private DTDBDataAccess dataAccess = null;
		/// <summary>
		/// One permit, so only one SendMessage per connection instance touches any device socket at
		/// a time.
		/// </summary>
		private readonly SemaphoreSlim _locker = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Static, so every instance in the process shares one value.
		/// </summary>
		public static String ClientAddr;

		#endregion Members

		#region Construction

		public DTHWMultiQSocketConnect()
		{
			// Filled only when null or empty, from four DSConvert.Random(0, 10) results joined as
			// text; later constructions keep the first value.
			if ((ClientAddr ?? "") == "")
				ClientAddr = DSConvert.Random(0, 10).ToString()+ DSConvert.Random(0, 10).ToString()+ DSConvert.Random(0, 10).ToString()+ DSConvert.Random(0, 10).ToString();
		}

		#endregion Construction

		#region Functions

		public override async Task<Int32> Initialize()
		{
			return await base.Initialize();
		}

		public override async Task<Int32> UnInitialize()
		{
			return await base.UnInitialize();
		}

		#endregion // Functions

		#region Connection

		/// <summary>
		/// The parameterless overload always reports failure and leaves the status Disconnected, so
		/// callers must use Connect(DTDBDataAccess).
		/// </summary>
		public override async Task<Int32> Connect()
		{
			ConnectionStatus = DTHWConnectionStatus.Disconnected;
			error = 1;
			
			return -1;
		}

		public override async Task<Int32> Disconnect()
		{
			await DisconnectAllDevices();
			error = 0;
			ConnectionStatus = DTHWConnectionStatus.Disconnected;
			return await base.Disconnect();
		}

		/// <summary>
		/// Succeeds only for a loaded user with a positive DBID who belongs to at least one of the
		/// two user groups checked; any other case sets error to 1 and returns -1.
		/// </summary>
		public virtual async Task<Int32> Connect(DTDBDataAccess da)
		{
			this.dataAccess = da;
			if (da == null)
			{
				error = 1;
				return -1;
			}
			DTDBUser user = await da.GetUserAsync(false);
			if ((user == null) 
			    || (DSConvert.ToInt64(user.DBID, 0)<=0)
				|| ((user.IsContainUserGroup(DTUG.NM_T_156_VitalSignRemote_Basic, 0) <= 0)&& (user.IsContainUserGroup(DTUG.NM_T_235_Sleep, 0) <= 0))
			)
			{
				error = 1;
				return -1;
			}
			
			error = 0;
			ConnectionStatus = DTHWConnectionStatus.Connected;
			return 1;
		}

		public override async Task<Int32> ConnectAllDevices()
		{
			return 1;
		}

		public override async Task<Int32> DisconnectAllDevices()
		{
			return 1;
		}

		#endregion Connection

		#region Record

		/// <summary>
		/// Devices that are not hardware clients succeed without a database write; clients get
		/// record mode 2 tied to result_id, which RecordingStop resets to mode 1 with result 0.
		/// </summary>
		public override async Task<Int32> RecordingStart(IDTHWDevice d, Int64 result_id)
		{
			DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)GetServerDevice(d);
			if ((device == null) || (dataAccess == null) || (device.HW == null) || (device.HW.ID <= 0))
				return -1;
			
			if (!device.IsHWClient)
				return 1;
			
			await dataAccess.EditDeviceRecordMode((Int32)device.HW.ID, "", 2, result_id);
			return 1;
		}

		public override async Task<Int32> RecordingStop(IDTHWDevice d)
		{
			DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)GetServerDevice(d);
			if ((device == null) || (dataAccess == null) || (device.HW == null) || (device.HW.ID <= 0))
				return -1;
			
			if (!device.IsHWClient)
				return 1;
			
			
			await dataAccess.EditDeviceRecordMode((Int32)device.HW.ID, "", 1, 0);
			 
			return 1;
		}

		#endregion Record

		#region Settings

		/// <summary>
		/// Needs both the socket and the connection object on the device, as well as the database
		/// state checked above.
		/// </summary>
		public virtual async ValueTask<Int32> SendMessage(IDTHWDevice d, Int32 msg_type, String msg)
		{
			DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)GetServerDevice(d);
			if ((device == null) || (dataAccess == null) || (device.HW == null) || (device.HW.ID <= 0))
				return -1;

			if ((device.qhwSocket == null)|| (device.Conn == null))
			{
				return -1;
			}

			if (msg == null) msg = "";
			// Builds the frame as byte 60, the message type truncated to a byte, up to 160 ASCII
			// bytes, then a trailing 0; for "Hi" with type 5 that is the five bytes 60, 5, 'H',
			// 'i', 0.
			if (msg.Length > 160) msg = msg.Substring(0, 160);
			byte[] datat = DSConvert.StringToASCIIByteArray(msg);
			byte[] bdata = new byte[datat.Length + 3];
			for (int i = 0; i < datat.Length; i++)
			{
				bdata[i + 2] = datat[i];
			}
			bdata[0] = 60;
			bdata[1] = (byte)msg_type;
			bdata[bdata.Length - 1] = 0;
			// The semaphore is taken first, then the device counter is polled every 100 ms until
			// it reaches zero and is claimed, so other users of IsConnectionLocked are waited out.
			await _locker.WaitAsync();
			try
			{
				while (device.IsConnectionLocked > 0)
				{
					await DSAsyncHelper.SleepAsync(100);
				}
				device.IsConnectionLocked++;
				// If this call throws, the device lock counter and the semaphore are still released
				// before the exception propagates.
				try
				{
					await device.qhwSocket.cmSetSensorValue(1, 49, bdata);
				}
				finally
				{
					device.IsConnectionLocked--;
				}
			}
			finally
			{
				_locker.Release();
			}

			return 1;
		}

		public virtual async ValueTask<Int32> SetDeviceSettings(IDTHWDevice d, String configuration, String settings, String view_settings, String channels_settings, String device_settings, String patient_settings)
		{
			DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)GetServerDevice(d);
			if ((device == null) || (dataAccess == null) || (device.HW == null) || (device.HW.ID <= 0))
				return -1;
			DTDBDevice result = await dataAccess.EditDeviceSettings(device.HW.ID, device.HW.hw_sn, configuration, settings, view_settings, channels_settings, device_settings, patient_settings);
			if (result == null)
				return -1;
			
			return 1;
		}

		public virtual async ValueTask<Int32> SetDeviceLastParameters(IDTHWDevice d)
		{
			DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)GetServerDevice(d);
			if ((device == null) || (dataAccess == null) || (device.HW == null) || (device.HW.ID <= 0))
				return -1;

			// Devices in record mode 3 or 4 are refused unless AutoPlay is 3.
			if ((((device.HW.record_mode == 3) || (device.HW.record_mode == 4)) && (AutoPlay != 3))) return -1;

			DSDateTime ldt = DSDateTime.Now;
			Int64 lt = DSDateTime.NowTicks();
			DSHashtable param = null;

			// Only channels with frequency 10 or lower, other than the AVPU view type, holding a
			// valid last value received within the last 600 seconds, are included.
			System.Collections.IList cl = device.channels_info?.channel?.GetKeyList();
			for (Int32 i = 0; i < cl?.Count; i++)
			{
				Object key = cl[i];
				DTChannel cha = device.channels_info?.channel[key];
				if ((cha == null) || (cha.frequency > 10) || (cha.view_type == DTSignalViewType.VT_5_Data_AVPU)) continue;
				

				Double value = DSConvert.ToDouble(device.channels_info.last_value[key], 0);
				if (cha.IsInvalidValue(value)) continue;
				
				Int64 rt = DSConvert.ToInt64(device.channels_info.last_realdata_time[key], 0);
				if (DSDateTime.GetTimeSpanSeconds(lt - rt) > 600) continue;
				
				if (param == null)
				{
					param = new DSHashtable();
				}
				DSHashtable ht = new DSHashtable();
				ht["type"] = cha.ch_cattype;
				ht["type1"] = cha.ch_type1;
				// The raw value is scaled by the channel: with VStart 0, VStep 0.5 and a raw value
				// of 120 the stored value is 60.
				ht["value"] = cha.VStart + value * cha.VStep;
				ht["ltime"] = rt;
				// Each channel's fields are serialized into one string keyed by channel, and the
				// whole table is serialized again below with the same separators.
				param[key] = ht?.ToString("&", "=");
			}

			// Stays null when no channel qualified, and null is then passed on as the parameter
			// text.
			String last_parameters = param?.ToString("&", "=");

			// The date saved is the one taken before the channel loop, not the time of the write.
			return await SetDeviceLastParameters(d, ldt, last_parameters);
		}

		public virtual async ValueTask<Int32> SetDeviceLastParameters(IDTHWDevice d, DSDateTime last_parameters_date, String last_parameters)
		{
			DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)GetServerDevice(d);
			if ((device == null) || (dataAccess == null) || (device.HW == null) || (device.HW.ID <= 0))
				return -1;
			 DTDBDevice result = await dataAccess.EditDeviceLastParameters(device.HW.ID, device.HW.hw_sn, last_parameters_date, last_parameters);
			if (result == null)
				return -1;
			
			return 1;
		}

		public virtual async ValueTask<Int32> SetDevicePatient(IDTHWDevice d, Int64 patient)
		{
			DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)GetServerDevice(d);
			if ((device == null) || (dataAccess == null) || (device.HW == null) || (device.HW.ID <= 0))
				return -1;
			
			DTDBDevice result = await dataAccess.EditDevicePatient(device.HW.ID, device.HW.hw_sn, patient);
			if (result == null)
				return -1;
			return 1;
		}

		#endregion Settings

		#region Device

		/// <summary>
		/// Builds the full device list, so onDeviceFoundChange fires once per device even when only
		/// the count is wanted.
		/// </summary>
		public override async ValueTask<Int32> GetDeviceCount()
		{
			DTHWDeviceList list = await GetDevices();
			if (list != null) return list.Count;
			return 0;
		}

		public override async ValueTask<DTHWDeviceList> GetDevices()
		{
			return await GetDevices(DTTestType.Unknown, 0, 0, null);
		}

		public virtual async ValueTask<DSArrayList<DTDBDevice>> GetDBDevices()
		{
			DSArrayList<DTDBDevice> clist = await dataAccess.GetDevices(0, 1, 0, 1, -9, 0, 0, -1, 0);
			// Returns null when the list is null or the data-access error is positive and not 102;
			// a 102 error with a non-null list still returns the list.
			if ((clist == null) || ((clist == null) && (dataAccess.Error != 102)) || ((dataAccess.Error > 0) && (dataAccess.Error != 102)))
				return null;
			return clist;
		}

		/// <summary>
		/// The test arguments and param are not used to filter; every database device with a
		/// positive ID becomes a new socket device.
		/// </summary>
		public virtual async ValueTask<DTHWCollectDeviceArrayList> GetDevices(DTTestType testA, Int32 test1, Int32 test2, DSHashtable param)
		{
			_ = testA;

			DSArrayList<DTDBDevice> clist = await GetDBDevices();
			if (clist == null)
				return null;
			DTHWCollectDeviceArrayList rclist = new DTHWCollectDeviceArrayList();
			for (Int32 i = 0; i < clist.Count; i++)
			{
				DTDBDevice cdev = clist[i];
				if ((cdev == null)||(cdev.ID <= 0))
					continue;
				DTHWMultiQSocketDevice rcdev = new DTHWMultiQSocketDevice(cdev.ID.ToString() ?? "");
				rcdev.HW = cdev;
				// AutoPlay 1 or 3 marks new devices Connected; any other value marks them
				// ConnectedAndPaused.
				if ((AutoPlay == 1)||(AutoPlay == 3))
				{
					rcdev.ConnectionStatus = DTHWConnectionStatus.Connected;
				}
				else
				{
					rcdev.ConnectionStatus = DTHWConnectionStatus.ConnectedAndPaused;
				}
				rclist.Add(rcdev);
				if (onDeviceFoundChange != null)
				{
					onDeviceFoundChange(rcdev, EventArgs.Empty);
				}
			}
			return rclist;
		}

		public async ValueTask<DTDBPatient> GetPatient(Int32 t, Int32 t1, Int64 id)
		{
			DTDBPatient clist = await dataAccess.GetPatient(t, t1, id);
			// Uses the same null and error-102 rule as GetDBDevices.
			if ((clist == null) || ((clist == null) && (dataAccess.Error != 102)) || ((dataAccess.Error > 0) && (dataAccess.Error != 102)))
				return null;
			return clist;
		}

		public async ValueTask<DTDBDevice> GetDevice(Int32 t, Int32 t1, Int64 id)
		{
			DTDBDevice clist = await dataAccess.GetDevice(t, t1, id);
			// Uses the same null and error-102 rule as GetDBDevices.
			if ((clist == null) || ((clist == null) && (dataAccess.Error != 102)) || ((dataAccess.Error > 0) && (dataAccess.Error != 102)))
				return null;
			return clist;
		}

		#endregion Device

	}
}
