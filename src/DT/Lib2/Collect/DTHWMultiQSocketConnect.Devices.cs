/*
 * Holds the per-device state for a socket-based multi-device connection and resolves or creates
 * those devices. GetServerQSocketDevice maps any device handle to its DTHWMultiQSocketDevice.
 * CreateDeviceFactory either reuses a connected device by code or builds a new one. The small
 * internal classes are plain field holders: one integer per named ECG lead, EEG electrode or EMG
 * channel, and numeric vital and computed values. DTHWMultiQSocketDevice keeps sequence counters,
 * refresh timestamps, alert settings, filters, the protocol object and correction settings. DoCopy
 * carries that state from one device object to another.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Net.Sockets;
using GALRALIX.Net.Base;

using GALRALIX.DT.Extra;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Signal.Extra;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
	public partial class DTHWMultiQSocketConnect : DTHWMultiConnectBase2
	{
		/// <summary>
		/// Accepts either the device itself or a wrapper whose ConnDevice is the socket device. It
		/// returns null for null input or when neither matches, so callers must check the result.
		/// </summary>
		public virtual DTHWMultiQSocketDevice GetServerQSocketDevice (IDTHWDevice d)
		{
			if (d == null)
				return null;
			if (d is DTHWMultiQSocketDevice)
				return (DTHWMultiQSocketDevice)d;
			if (d.ConnDevice is DTHWMultiQSocketDevice)
				return (DTHWMultiQSocketDevice)d.ConnDevice;
			return null;
		}

        /// <summary>
        /// A non-empty code that matches a connected device returns that same object. A null or
        /// empty code, or no match, yields a new unconnected DTHWMultiQSocketDevice.
        /// </summary>
        public override IDTHWDevice CreateDeviceFactory(string code = null, bool close_previous_connection = false)
        {
            if (string.IsNullOrEmpty(code) == false)
            {
                IDTHWDevice device = GetConnectedDevice(code);
                if (device != null)
                {
                    // The device is returned even after its connection is closed, so reconnecting
                    // under the same code reuses the existing object.
                    if (close_previous_connection)
                        device.CloseConnection();
                    return device;
                }
            }
            return new DTHWMultiQSocketDevice();
        }
    }

    /// <summary>
    /// One integer per lead name; there is no logic, only storage.
    /// </summary>
    class DTHWQSocketECG
	{
		public int LL, I, II, III, RA, LA, aVR, aVL, aVF;
		public int V1, V2, V3, V4, V5, V6;
    }

	/// <summary>
	/// One integer per named electrode or channel, plus raw, reference and ground values.
	/// </summary>
	class DTHWQSocketEEG
	{
		public int Ch1, Ch2, Ch3, Ch4, Ch5, Ch6, Fp1, F3, C3, P3, O1, F7, T3, T5, M1, Fz, Cz, Pz, Fp2, F4, C4, P4, O2, F8, T4, T6, M2;
		public int PzRaw, FzRaw, Ref, Gnd;

	}
        class DTHWQSocketEEG2
        {
            public int AF3, F1, F5, FC1, FC3, FC5, FT7, C1, C5, CP1, CP3, CP5, TP7, P1, P5, PO3, PO5, PO7, CB1;
            public int AF7, FT9, FPz, AFz, FCz, CPz, POz, Oz;
            public int AF4, F2, F6, FC2, FC4, FC6, FT8, C2, C6, CP2, CP4, CP6, TP8, P2, P6, PO6, PO4, PO8, CB2;
            public int AF8, FT10;
    }
        class DTHWQSocketEMG
	{
		public int Ch1, Ch2, Ch3, Ch4;
	}
	/// <summary>
	/// Vital-sign values with mixed types: ushort for the SpO2 and body-position fields, double for
	/// temperature, motion and GPS, and int for battery.
	/// </summary>
	class DTHWQSocketVParam
	{
		public ushort SPO2;
		public ushort SPO2_2;
		public double Temperature;
		public double Accelerometer, Elevation, Speed;
		public double GPS_Longitude, GPS_Latitude;
		public ushort BodyPosition;
		public int Battery;

	}
	class DTHWQSocketCParam
	{
		public double EWS, HRV_Relax;
		public double ECG_QTc;
		public double ECG_STelevation;
		public double ECG_STdelta;
		public double CardiacOutput, StrokeVolume, TFC, SVRI;
		public ushort ECGEvents, ECGEvents2;
		public ushort EEGEvents, EEGEvents2;
		public ushort SleepEvents, SleepEvents2;

	}
	/// <summary>
	/// Per-device state kept between packets. None of it is cleared by the constructors, so the
	/// field initializers below are the starting values.
	/// </summary>
	public class DTHWMultiQSocketDevice : DTHWMultiDeviceBase
	{
        /// <summary>
        /// Four separate sequence counters, all starting at 0 and carried over by DoCopy.
        /// </summary>
        public long sequenceBrLast;
        public long sequenceBrLast1;
        public long sequenceBrLast2;
        public long sequenceBrLast3;

		public long DataDeviceLast2;
		public long EventsRefreshLast;
		public long EventsRefreshLastCParam;
		public long EventsRefreshLastVParam;

		public DTDBDevice HW = new DTDBDevice();

		public DSArrayList<DTDBAlertSetting> EventSettings;
		public DSArrayList<IDTEvent> TempAlertList;

		public DSHashtable<IDTQFilter> filters;
		public bool chEventsCalc = true;

		public DTQHWProtocol qhwSocket;
		public string hwProtocolVersion;
		public int IsConnectionLocked = 0;

		public double temperature_correction_multiplicative = 1.0;
		public double temperature_correction_additive = 0;
		public double bp_sys_correction_multiplicative = 1.0;
		public double bp_sys_correction_additive = 0;
		public double bp_dia_correction_multiplicative = 1.0;
		public double bp_dia_correction_additive = 0;
		public int qrs_detection_mode = 0;
		public int ecg_primary_type = 2;
		public int respiration_primary_type = 18;
		public int ppg_type = 0;
		public int eeg_type = 0;
		public double default_latitude = 0;
		public double default_longitude = 0;
  
        public int stream_error = 0;

        public DTHWMultiQSocketDevice ()
		{
		}
		public DTHWMultiQSocketDevice (DTSignal s)
			: base (s)
		{
		}
		public DTHWMultiQSocketDevice (string code)
			: base (code)
		{
		}

		/// <summary>
		/// A null source is ignored. Base state is copied first, and the fields below are copied
		/// only when the source is the same type. HW, EventSettings, TempAlertList, filters, Conn
		/// and qhwSocket are reference assignments, so both devices then share those objects.
		/// DataDeviceLast2, the EventsRefreshLast fields, hwProtocolVersion, IsConnectionLocked and
		/// stream_error are not copied and keep this device's values.
		/// </summary>
		public override void DoCopy (DTHWCollectDevice from)
		{
			if (from == null)
				return;
			base.DoCopy (from);
			if (from is DTHWMultiQSocketDevice) {
				sequenceBrLast = ((DTHWMultiQSocketDevice)from).sequenceBrLast;
				sequenceBrLast1 = ((DTHWMultiQSocketDevice)from).sequenceBrLast1;
				sequenceBrLast2 = ((DTHWMultiQSocketDevice)from).sequenceBrLast2;
				sequenceBrLast3 = ((DTHWMultiQSocketDevice)from).sequenceBrLast3;
				HW = ((DTHWMultiQSocketDevice)from).HW;
				EventSettings = ((DTHWMultiQSocketDevice)from).EventSettings;
				TempAlertList = ((DTHWMultiQSocketDevice)from).TempAlertList;
				chEventsCalc = ((DTHWMultiQSocketDevice)from).chEventsCalc;
				temperature_correction_multiplicative = ((DTHWMultiQSocketDevice)from).temperature_correction_multiplicative;
				temperature_correction_additive = ((DTHWMultiQSocketDevice)from).temperature_correction_additive;
				bp_sys_correction_multiplicative = ((DTHWMultiQSocketDevice)from).bp_sys_correction_multiplicative;
				bp_sys_correction_additive = ((DTHWMultiQSocketDevice)from).bp_sys_correction_additive;
				bp_dia_correction_multiplicative = ((DTHWMultiQSocketDevice)from).bp_dia_correction_multiplicative;
				bp_dia_correction_additive = ((DTHWMultiQSocketDevice)from).bp_dia_correction_additive;
				qrs_detection_mode = ((DTHWMultiQSocketDevice)from).qrs_detection_mode;
				ecg_primary_type = ((DTHWMultiQSocketDevice)from).ecg_primary_type;
				respiration_primary_type = ((DTHWMultiQSocketDevice)from).respiration_primary_type;
				ppg_type = ((DTHWMultiQSocketDevice)from).ppg_type;
				eeg_type = ((DTHWMultiQSocketDevice)from).eeg_type;
				default_latitude = ((DTHWMultiQSocketDevice)from).default_latitude;
				default_longitude = ((DTHWMultiQSocketDevice)from).default_longitude;
				Conn = ((DTHWMultiQSocketDevice)from).Conn;
				qhwSocket = ((DTHWMultiQSocketDevice)from).qhwSocket;
				filters = ((DTHWMultiQSocketDevice)from).filters;
			}
		}
		/// <summary>
		/// Only this device's references are dropped before the base clear. Lists and filters
		/// shared through DoCopy stay intact for any other device that still holds them.
		/// </summary>
		public override void Clear ()
		{
			EventSettings = null;
			TempAlertList = null;
			filters = null;


			base.Clear ();
		}
	}
}
