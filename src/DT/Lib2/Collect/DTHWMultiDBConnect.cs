/*
 * Turns active recordings on a database server into live monitoring devices. It signs in with a
 * data access object, lists active measurements as devices, and opens one measurement so its
 * channels are mapped into named slots on the device. It then fills those channels by polling new
 * channel logs and alerts. The stored dataAccess field is the shared state for every server call.
 * The needed order is Connect(da) first, then GetDevices, then StartDevice for a device, then
 * repeated UpdateDevice and UpdateDeviceAlert calls. Each of those calls feeds the date and
 * package number it returns into the next call.
 */
using System;
using System.Data;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Processing;

namespace GALRALIX.DT.Lib2.Collect
{ public class DTHWMultiDBConnect : DTHWMultiConnectBase2
    {
        /// <summary>
        /// Set only by Connect(da) and read without a null check by GetDevices, StartDevice,
        /// UpdateDevice and UpdateDeviceAlert. Those methods therefore need Connect(da) to have run
        /// with a non-null object before they are called. Disconnect does not reset this field, so
        /// the same object stays in place after a disconnect.
        /// </summary>
        private DTDBDataAccess dataAccess = null;

        /// <summary>
        /// Does no setup of its own. dataAccess stays null until Connect(da) stores one, so the
        /// server query methods cannot run on a freshly built instance.
        /// </summary>
        public DTHWMultiDBConnect()
            : base()
        {
        }

        /// <summary>
        /// Adds nothing to the base initialisation. No server connection is opened here; that only
        /// happens through Connect(da).
        /// </summary>
        public async override Task<int> Initialize()
        {
            return await base.Initialize();
        }

        /// <summary>
        /// Adds nothing to the base teardown and leaves dataAccess as it is.
        /// </summary>
        public async override Task<int> UnInitialize()
        {
            return await base.UnInitialize();
        }

        /// <summary>
        /// The parameterless connect always fails. A connection needs the overload that takes a
        /// data access object.
        /// </summary>
        public async override Task<int> Connect()
        {
            // The status is forced to Disconnected even if an earlier Connect(da) had succeeded. A
            // call to this overload therefore overrides a working sign-in in the status the base
            // class exposes.
            this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            // Error code 1 is the same value Connect(da) uses for a refused or null sign-in, so
            // callers cannot tell the two failures apart by the code.
            this.error = (int)1;
            return -1;
        }

        /// <summary>
        /// All devices are disconnected before the status is reset and the base disconnect runs.
        /// </summary>
        public async override Task<int> Disconnect()
        {
            // In this class DisconnectAllDevices only returns 1. Per-device cleanup, such as
            // disposing a beat-to-beat engine, therefore happens only through DisconnectDevice and
            // not here.
            await this.DisconnectAllDevices();
            this.error = (int)0;
            this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            // The result of the base disconnect becomes the result of this method, after the error
            // and status have already been reset locally.
            return await base.Disconnect();
        }

        /// <summary>
        /// Signs in with an existing data access object. It succeeds only for a user with a
        /// positive database ID who belongs to the basic remote vital-sign group or the sleep
        /// group. The data access is stored before the checks, so it is kept even when the sign-in
        /// is refused. Returns 1 on success, and -1 with error 1 otherwise.
        /// </summary>
        public virtual async Task<int> Connect(DTDBDataAccess da)
        {
            // Storing before the null test means a call with null also replaces any earlier data
            // access with null. The query methods would then have nothing to call until a later
            // Connect(da) stores a real object.
            this.dataAccess = da;
            // A null data access is refused with the same error 1 as a user who fails the checks
            // below, and the connection status is left unchanged.
            if (da == null)
            {
                this.error = (int)1;
                return -1;
            }
            // The user record is fetched through the stored data access. A null result, for
            // example when nobody is signed in there, is refused by the test below.
            DTDBUser user = await da.GetUserAsync(false);
            // DBID goes through DSConvert.ToInt64 with a default of 0, so a missing or non-numeric
            // ID counts as 0 and is refused. A group test counts as passed when IsContainUserGroup
            // returns more than 0. For example, a user in only the sleep group gets 0 for the
            // first group and a positive value for the second. The combined group condition is
            // then false, and the sign-in goes on.
            if ((user == null) || (DSConvert.ToInt64(user.DBID, 0) <= 0)
                || ((user.IsContainUserGroup(DTUG.NM_T_156_VitalSignRemote_Basic, 0) <= 0) && (user.IsContainUserGroup(DTUG.NM_T_235_Sleep, 0) <= 0))
                )
            {
                // On refusal the connection status is not touched, so a previous Connected status
                // stays visible while error is 1.
                this.error = (int)1;
                return -1;
            }
            // This is the only path that clears error and sets Connected. The status therefore
            // reaches Connected only after a user with a valid ID and one of the two groups has
            // been found.
            this.error = (int)0;
            this.ConnectionStatus = DTHWConnectionStatus.Connected;
            return 1;
        }

        /// <summary>
        /// Counting runs a full device query, so it raises onDeviceFoundChange for every device
        /// again.
        /// </summary>
        public async override ValueTask<int> GetDeviceCount()
        {
            // The count is taken from a fresh device list, so every device object is rebuilt just
            // to count them.
            DTHWDeviceList l = await this.GetDevices();
            // A failed query returns a null list, which is counted as 0. A count of 0 therefore
            // does not distinguish a server failure from having no active recordings.
            if (l != null) return l.Count;
            return 0;
        }

        public async override ValueTask<DTHWDeviceList> GetDevices()
        {
            // Delegates with an Unknown test type and empty extra arguments. Unknown is cast to
            // its enum value and sent as the server's filter index, like any other type.
            return await this.GetDevices(DTTestType.Unknown, 0, 0, null);
        }
        /// <summary>
        /// Lists active recordings as devices, one per measurement with a positive ID. Each
        /// device's ID and result ID are the measurement ID. With AutoPlay above zero, devices
        /// start connected, otherwise connected and paused. onDeviceFoundChange fires once for each
        /// device added. Returns null when the query fails, with error 102 treated as success.
        /// </summary>
        public virtual async ValueTask<DTHWCollectDeviceArrayList> GetDevices(DTTestType t_test, int test1, int test2, DSHashtable param)
        {
            // The test type's enum value is passed straight through as the server's filter index.
            int index = (int)t_test;
            // All arguments except the index are fixed. The value 11 is also passed to
            // OpenMeasurement and to the channel log query, so the three calls use the same
            // setting.
            DSArrayList<DTDBMeasurement> ll = await this.dataAccess.GetChannelLogResultActive((int)0, (int)1, (int)0, (int)11
                , 0, 0, 0, index, (int)0, (long)0, (long)0);
            // A null list always gives null. With a non-null list, any positive error other than
            // 102 also gives null. For example, Error 102 with a list of three measurements goes
            // on and builds the devices.
            if ((ll == null) || (ll == null && this.dataAccess.Error != (int)102)
                || (this.dataAccess.Error > 0 && this.dataAccess.Error != (int)102)
                )
            {
                return null;
            }
            // Each call builds new device objects. A device returned earlier is not updated by a
            // later call, so a caller that keeps devices must match them by ID.
            DTHWCollectDeviceArrayList l = new DTHWCollectDeviceArrayList();
            for (int i = 0; i < ll.Count; i++)
            {
                DTDBMeasurement d = ll[i];
                // Null measurements and those with an ID of zero or less are skipped entirely.
                // They get no device and raise no event.
                if ((d != null) && (d.ID > 0))
                {
                    // The measurement ID becomes the device code as text. For example, ID 42 gives
                    // the code "42", which is also the kind of code CreateDeviceFactory looks up.
                    DTHWMultiDBDevice dd = new DTHWMultiDBDevice(d.ID.ToString());
                    dd.id = d.ID;
                    // Without a patient object, patientID and name keep whatever defaults the
                    // device has.
                    if (d.patient_obj != null)
                    {
                        dd.patientID = d.patient_obj.ID;
                        dd.name = d.patient_obj.Name;
                    }
                    // resultID is what StartDevice, UpdateDevice and UpdateDeviceAlert use to find
                    // this recording, so it must hold the measurement ID for those calls to reach
                    // the right data.
                    dd.resultID = d.ID;
                    dd.deviceSN = d.hw_sn;
                    dd.userID = d.user;
                    // AutoPlay is read once per device while the list is built. Changing it later
                    // does not change the status of devices already returned.
                    if (AutoPlay > 0)
                    {
                        dd.ConnectionStatus = DTHWConnectionStatus.Connected;
                    }
                    else
                    {
                        dd.ConnectionStatus = DTHWConnectionStatus.ConnectedAndPaused;
                    }
                    l.Add(dd);
                    // The device is the event sender. Handlers run inside the loop, before the
                    // method returns and before later measurements are turned into devices.
                    if (this.onDeviceFoundChange != null) this.onDeviceFoundChange(dd, EventArgs.Empty);
                }
            }
            // An empty list, as opposed to null, means the query succeeded but no measurement had
            // a positive ID.
            return l;
        }

        /// <summary>
        /// Opens the device's recording from the server and maps its channels by type into
        /// device.channels_info under fixed names. Those names are the keys UpdateDevice writes
        /// last values to. The channel map is cleared first, so a repeated start rebuilds it.
        /// Returns the first signal of the measurement, or null if the measurement or its first
        /// signal is missing. The incoming sig argument is never used.
        /// </summary>
        public async ValueTask<DTSignal> StartDevice(DTSignal sig, DTHWMultiDBDevice device, DSHashtable param)
        {
            // The argument is discarded, so the returned signal always comes from the server and
            // never from the caller.
            sig = null;
            // OpenMeasurement receives a data_mode of 1, because the second assignment replaces
            // the first.
            int data_mode = 0;
            data_mode = 1;
            // Later lines read device without a check, so callers must pass a device. Only the
            // clearing step is guarded.
            if (device != null)
            {
                // The slot tests further down assume that the channel indexer returns null for a
                // key that is not set. Without this clear, a restart would find every slot still
                // filled and map nothing new.
                device.channels_info.Clear();
            }
            // The recording is opened with the resultID that GetDevices stored, cast to int, and
            // with the same 11 setting as the device list query.
            DTMeasurement m = await this.dataAccess.OpenMeasurement((int)device.resultID, (int)11, data_mode, true);
            // On this early return the channel map stays empty and onConnectChange is not raised,
            // so listeners see no connection for this device.
            if (m == null || m.GetSize() <= 0) return null;
            // Only the first signal of the measurement is used. Channels in any other signal are
            // neither mapped nor buffered.
            sig = m[0];
            if (sig == null) return null;
            // Without a param table, the signal keeps the collect options it came with from the
            // server.
            if (param != null)
            {
                // A non-empty collectoptions entry replaces the signal's own options. An empty or
                // missing entry leaves them as they are.
                if ((param["collectoptions"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.collectoptions = param["collectoptions"]?.ToString() ?? "";
                }
            }
            for (int i = 0; i < sig.Size; i++)
            {
                // Null channels are skipped, so they take no slot and get no buffer size.
                DTChannel ch = sig.GetChannel(i);
                if (ch != null)
                {
                    // Each channel buffers 300 seconds of samples. For example, 250 Hz gives 75000
                    // samples.
                    ch.SetBufferSize(ch.frequency * 300);
                    // Only the first channel of each kind is mapped, because every branch requires
                    // its slot to be still empty. The branch order matters where a channel could
                    // match more than one test.
                    if ((ch != null) && (ch.ch_cattype == DTChCatType.SPO2) && (device.channels_info.channel["spo2"] == null))
                    {
                        // Any SPO2 channel matches, whatever its ch_type1. A second SPO2 channel
                        // fails this test and cannot match any later branch, so it is left out of
                        // the named slots and stays reachable only through channel_list.
                        device.channels_info.channel["spo2"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)2) && (device.channels_info.channel["bp_sys"] == null))
                    {
                        // Blood pressure channels are split only by ch_type1. Codes 2, 3 and 6
                        // fill the first set of slots and codes 4, 5 and 7 fill the second. A
                        // blood pressure channel with any other code is left unmapped.
                        device.channels_info.channel["bp_sys"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)3) && (device.channels_info.channel["bp_dia"] == null))
                    {
                        device.channels_info.channel["bp_dia"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)6) && (device.channels_info.channel["bp_cuff"] == null))
                    {
                        device.channels_info.channel["bp_cuff"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)4) && (device.channels_info.channel["bp2_sys"] == null))
                    {
                        device.channels_info.channel["bp2_sys"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)5) && (device.channels_info.channel["bp2_dia"] == null))
                    {
                        device.channels_info.channel["bp2_dia"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)7) && (device.channels_info.channel["bp2_cuff"] == null))
                    {
                        device.channels_info.channel["bp2_cuff"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Temperature) && (device.channels_info.channel["temperature"] == null))
                    {
                        // Any temperature channel matches here regardless of ch_type1. The
                        // respiration temperature channel is unaffected because it has a different
                        // category.
                        device.channels_info.channel["temperature"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BodyPosition) && (ch.ch_type1 == (int)2) && (device.channels_info.channel["body_position"] == null))
                    {
                        // Only body position channels with ch_type1 2 are mapped. Other body
                        // position codes fall through and stay unmapped.
                        device.channels_info.channel["body_position"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.RespirationFlow) && (ch.ch_type1 == (int)1) && (device.channels_info.channel["respiration"] == null))
                    {
                        // The generic respiration slot can already hold an impedance, pressure or
                        // temperature channel that came earlier. In that case this test fails and
                        // a type 1 flow channel is not mapped at all. If the type 1 channel comes
                        // first, a later impedance, pressure or temperature channel replaces it in
                        // the generic slot.
                        device.channels_info.channel["respiration"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.RespirationFlow) && (ch.ch_type1 == (int)18) && (device.channels_info.channel["respiration_impedance"] == null))
                    {
                        // The impedance, pressure and temperature respiration channels also fill
                        // the generic respiration slot. A later channel of these kinds overwrites
                        // it, because only the specific slot is checked.
                        device.channels_info.channel["respiration"] = ch;
                        device.channels_info.channel["respiration_impedance"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.RespirationFlow) && (ch.ch_type1 == (int)17) && (device.channels_info.channel["respiration_pressure"] == null))
                    {
                        device.channels_info.channel["respiration"] = ch;
                        device.channels_info.channel["respiration_pressure"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.RespirationFlow) && (ch.ch_type1 == (int)16) && (device.channels_info.channel["respiration_temp"] == null))
                    {
                        device.channels_info.channel["respiration"] = ch;
                        device.channels_info.channel["respiration_temp"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Effort) && (ch.ch_type1 == (int)2) && (device.channels_info.channel["respiration_effort_belt"] == null))
                    {
                        // Effort belts are told apart only by ch_type1: 2 fills the first belt
                        // slot and 3 fills the second.
                        device.channels_info.channel["respiration_effort_belt"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Effort) && (ch.ch_type1 == (int)3) && (device.channels_info.channel["respiration_effort_belt2"] == null))
                    {
                        device.channels_info.channel["respiration_effort_belt2"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Respiration) && (ch.ch_type1 == (int)7) && (device.channels_info.channel["respiration_rate"] == null))
                    {
                        // Respiration rate is a different category from RespirationFlow, and only
                        // ch_type1 7 is mapped for it.
                        device.channels_info.channel["respiration_rate"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.EWS) && (device.channels_info.channel["ews"] == null))
                    {
                        device.channels_info.channel["ews"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Battery) && (device.channels_info.channel["battery"] == null))
                    {
                        device.channels_info.channel["battery"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Direction) && (ch.ch_type1 == (int)0) && (device.channels_info.channel["accelerometer"] == null))
                    {
                        // Only direction channels with ch_type1 0 fill the accelerometer slot.
                        device.channels_info.channel["accelerometer"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Altitude) && (device.channels_info.channel["elevation"] == null))
                    {
                        device.channels_info.channel["elevation"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Speed) && (device.channels_info.channel["speed"] == null))
                    {
                        device.channels_info.channel["speed"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.GPSLocation) && (ch.ch_type1 == (int)2) && (device.channels_info.channel["gps_longitude"] == null))
                    {
                        // GPS channels are told apart by ch_type1: 2 fills longitude and 1 fills
                        // latitude. Any other GPS code is left unmapped.
                        device.channels_info.channel["gps_longitude"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.GPSLocation) && (ch.ch_type1 == (int)1) && (device.channels_info.channel["gps_latitude"] == null))
                    {
                        device.channels_info.channel["gps_latitude"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HeartRate) && (device.channels_info.channel["hr"] == null))
                    {
                        device.channels_info.channel["hr"] = ch;
                    }
                    else if ((ch != null) && ((ch.ch_cattype == DTChCatType.RR) || ((ch.ch_cattype == DTChCatType.RR1))) && (device.channels_info.channel["rr"] == null))
                    {
                        // Both RR categories share one slot. Whichever of the two comes first in
                        // the signal is kept.
                        device.channels_info.channel["rr"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.PL) && (device.channels_info.channel["pl"] == null))
                    {
                        device.channels_info.channel["pl"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECG) && (device.channels_info.channel["ecg"] == null))
                    {
                        // The ecg slot found here is the first choice for the primary channel
                        // below.
                        device.channels_info.channel["ecg"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10017) && (device.channels_info.channel["hrv_sdnn"] == null))
                    {
                        // HRV channels are told apart only by their ch_type1 codes. An HRV channel
                        // with a code not listed in these branches is left unmapped.
                        device.channels_info.channel["hrv_sdnn"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10020) && (device.channels_info.channel["hrv_vlf"] == null))
                    {
                        device.channels_info.channel["hrv_vlf"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10021) && (device.channels_info.channel["hrv_lf"] == null))
                    {
                        device.channels_info.channel["hrv_lf"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10022) && (device.channels_info.channel["hrv_hf"] == null))
                    {
                        device.channels_info.channel["hrv_hf"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10031) && (device.channels_info.channel["hrv_tp"] == null))
                    {
                        device.channels_info.channel["hrv_tp"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10426) && (device.channels_info.channel["hrv_lfhf"] == null))
                    {
                        device.channels_info.channel["hrv_lfhf"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10345) && (device.channels_info.channel["hrv_relax"] == null))
                    {
                        device.channels_info.channel["hrv_relax"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)10049) && (device.channels_info.channel["qrs"] == null))
                    {
                        // ECG parameter channels follow the same rule as HRV: a fixed code per
                        // slot, with unlisted codes left unmapped.
                        device.channels_info.channel["qrs"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)10047) && (device.channels_info.channel["qrs_st_interval"] == null))
                    {
                        device.channels_info.channel["qrs_st_interval"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)11390) && (device.channels_info.channel["qrs_qt_interval"] == null))
                    {
                        device.channels_info.channel["qrs_qt_interval"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)11391) && (device.channels_info.channel["qrs_st_elevation"] == null))
                    {
                        device.channels_info.channel["qrs_st_elevation"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)11392) && (device.channels_info.channel["qrs_st_delta"] == null))
                    {
                        device.channels_info.channel["qrs_st_delta"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)10045) && (device.channels_info.channel["qrs_pr_interval"] == null))
                    {
                        device.channels_info.channel["qrs_pr_interval"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Sleep) && (ch.ch_type1 == (int)11475) && (device.channels_info.channel["sleep_quality"] == null))
                    {
                        device.channels_info.channel["sleep_quality"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Stage) && (ch.ch_type1 == (int)4) && (device.channels_info.channel["sleep_stage"] == null))
                    {
                        device.channels_info.channel["sleep_stage"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Events) && (ch.ch_type1 <= 1) && (device.channels_info.channel["event"] == null))
                    {
                        // The test ch_type1 <= 1 takes codes 0, 1 and any negative value into the
                        // general event slot. Codes 2, 3 and 4 go to their own slots below.
                        device.channels_info.channel["event"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Events) && (ch.ch_type1 == 2) && (device.channels_info.channel["ecg_events"] == null))
                    {
                        device.channels_info.channel["ecg_events"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Events) && (ch.ch_type1 == 4) && (device.channels_info.channel["eeg_events"] == null))
                    {
                        device.channels_info.channel["eeg_events"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Events) && (ch.ch_type1 == 3) && (device.channels_info.channel["sleep_events"] == null))
                    {
                        device.channels_info.channel["sleep_events"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ICG) && (ch.ch_type1 == 2) && (device.channels_info.channel["cardiac_output"] == null))
                    {
                        // ICG channels are mapped only for ch_type1 codes 2, 4, 5 and 10.
                        device.channels_info.channel["cardiac_output"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ICG) && (ch.ch_type1 == 4) && (device.channels_info.channel["stroke_volume"] == null))
                    {
                        device.channels_info.channel["stroke_volume"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ICG) && (ch.ch_type1 == 5) && (device.channels_info.channel["TFC"] == null))
                    {
                        device.channels_info.channel["TFC"] = ch;
                    }
                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ICG) && (ch.ch_type1 == 10) && (device.channels_info.channel["SVRI"] == null))
                    {
                        device.channels_info.channel["SVRI"] = ch;
                    }
                }
            }
            // The primary channel is picked in the order ecg, pl, eeg, hr, spo2, respiration, and
            // then the first channel of the signal. Its frequency becomes the device's primary
            // frequency.
            device.channels_info.channel["primary"] = device.channels_info.channel["ecg"];
            if (device.channels_info.channel["primary"] == null)
                device.channels_info.channel["primary"] = device.channels_info.channel["pl"];
            if (device.channels_info.channel["primary"] == null)
                device.channels_info.channel["primary"] = device.channels_info.channel["eeg"];
            if (device.channels_info.channel["primary"] == null)
                device.channels_info.channel["primary"] = device.channels_info.channel["hr"];
            if (device.channels_info.channel["primary"] == null)
                device.channels_info.channel["primary"] = device.channels_info.channel["spo2"];
            if (device.channels_info.channel["primary"] == null)
                device.channels_info.channel["primary"] = device.channels_info.channel["respiration"];
            if ((device.channels_info.channel["primary"] == null) && (sig != null) && (sig.Size > 0))
                device.channels_info.channel["primary"] = sig.GetChannel(0);
            // When no primary channel exists, for example in a signal with no channels,
            // PrimaryFrequency keeps its earlier value.
            if (device.channels_info.channel["primary"] != null)
            {
                device.PrimaryFrequency = device.channels_info.channel["primary"].frequency;
            }
            // The full channel list is exposed as well, so channels with no named slot can still
            // be reached.
            device.channels_info.channel_list = sig?.Channels;
            // The event fires only after every slot and the channel list are set, so a handler can
            // read the whole channel map.
            if (this.onConnectChange != null) this.onConnectChange(device, EventArgs.Empty);
            // The caller passes this signal back to UpdateDevice, which writes new samples into
            // its channels by matching channel DBIDs.
            return sig;
        }

        /// <summary>
        /// Only a full disconnect disposes the beat-to-beat engine. The lock on the device
        /// serialises this with other code that locks the same device. onDisconnectChange fires in
        /// every case.
        /// </summary>
        public async Task<int> DisconnectDevice(DTHWMultiDBDevice device, bool fullDisconnect = true)
        {
            // The whole check and dispose run under the lock, so two threads cannot both see the
            // engine and dispose it twice.
            lock (device)
            {
                // With fullDisconnect false the engine is kept, so a later start can reuse it.
                if ((device.BeatToBeatEngine != null) && (fullDisconnect))
                {
                    device.BeatToBeatEngine?.Dispose();
                    device.BeatToBeatEngine = null;
                }
            }
            // The event is raised after the lock is released, so handlers run without holding it.
            if (this.onDisconnectChange != null) this.onDisconnectChange(device, EventArgs.Empty);
            // The result is always 0, whatever the engine state was.
            return 0;
        }

        /// <summary>
        /// Reports success without starting anything. Devices are started one at a time through
        /// StartDevice.
        /// </summary>
        public async override Task<int> ConnectAllDevices()
        {
            return 1;
        }
        /// <summary>
        /// Reports success without touching any device. This is the call Disconnect awaits.
        /// </summary>
        public async override Task<int> DisconnectAllDevices()
        {
            return 1;
        }

        /// <summary>
        /// Result of one UpdateDevice poll. The caller stores it and passes date_last and
        /// package_nb_last back on the next poll.
        /// </summary>
        public struct DTHWMultiDBConnect_UpdateDevice_Result
        {
            /// <summary>
            /// Status values are 1, -1 and -2. Only a result with status 1 carries meaningful date,
            /// package and size values.
            /// </summary>
            public int status;
            /// <summary>
            /// Failure results set only status, so this stays null in them instead of holding the
            /// input date.
            /// </summary>
            public DSDateTime date_last;
            /// <summary>
            /// Highest package number seen so far. It never goes down while status is 1.
            /// </summary>
            public long package_nb_last;
            /// <summary>
            /// One past the highest sample index written by the last log that grew a channel. It is
            /// 0 when no log grew one during the poll.
            /// </summary>
            public double size_last;
        }
        /// <summary>
        /// Polls the server for channel logs of the device's recording newer than sdate and writes
        /// their samples into the channels of sig. It also stores the latest value per channel in
        /// channels_info. The result carries the new date and package number to pass in on the next
        /// call. Status is -1 for a recording ID of zero or less, -2 when the query fails or sig is
        /// null, and 1 otherwise. On status 1 with nothing new, the input date and package number
        /// are returned unchanged.
        /// </summary>
        public async ValueTask<DTHWMultiDBConnect_UpdateDevice_Result> UpdateDevice(DTHWMultiDBDevice device, DTSignal sig, DSDateTime sdate, long spackage_nb)
        {
            // Starting from the inputs means a poll with nothing new hands back the same start
            // point unchanged.
            DSDateTime date_last = sdate;
            double size_last = (long)0;
            long package_nb_last = spackage_nb;

            // The check runs before any query. The -1 result carries a null date and package
            // number 0, not the inputs, so it must not be fed back as the next start point.
            if ((int)device.resultID <= 0)
            {
                return new DTHWMultiDBConnect_UpdateDevice_Result() { status = -1 };
            }
            // Passed to the server as the date mode for sdate. It is not used elsewhere in this
            // method.
            int rdatetime_mode = 1;
            // The query is limited to the device's result ID and to logs after sdate. The negative
            // last count is passed through as the server's limit value.
            DSArrayList<DTDBChannelLog> ll = await this.dataAccess.GetChannelLogs((int)0, (int)4, DTChCatType.Unknown, (int)0, (int)11, 0, 0,
                    (int)device.resultID, (long)0, (long)0, (int)0,
                    sdate, null,
                    (int)0, (int)0, (int)0, (int)0, (int)0, (int)-3000
                    , rdatetime_mode
                    );
            // Error 102 from the data layer is treated as a non-failure, so any other positive
            // error aborts the poll. A null list always aborts.
            if ((ll == null) || (ll == null && this.dataAccess.Error != (int)102)
                || (this.dataAccess.Error > 0 && this.dataAccess.Error != (int)102) || (sig == null))
            {
                // The query still runs when sig is null, but the result is then dropped. Like the
                // -1 case, this result carries default values rather than the inputs.
                return new DTHWMultiDBConnect_UpdateDevice_Result() { status = -2 };
            }
            // Holds one past the highest index that grew the current log's channel. It is what
            // decides whether that log's last value is recorded.
            long uupdated = 0;
            for (int i = 0; i < ll.Count; i++)
            {
                DTDBChannelLog d = ll[i];
                // Logs without a positive ID or without a channel object are skipped, and they do
                // not move the start point.
                if ((d != null) && (d.ID > 0) && (d.channel_obj != null))
                {
                    // Two different fields are used: d.data_mode picks the decoder branch further
                    // down, while d.mode decides whether the log is handled at all and whether it
                    // has min and max strings.
                    int mode = d.data_mode;
                    string data = d.data;
                    // The min and max strings stay empty unless the log is in mode 4, so the
                    // decoders below then get empty input for them.
                    string data_min = "";
                    string data_max = "";
                    // A log with empty text or a Size of zero or less is skipped before any date
                    // or package update, so it never advances the start point.
                    if ((data != null) && (data != "") && (d.Size > 0))
                    {
                        // Only log modes 1 and 4 are processed. Mode 4 also carries min and max
                        // strings.
                        if ((d.mode == 1) || (d.mode == 4))
                        {
                            // date_last and package_nb_last only move forward. They become the
                            // start point for the next poll, so letting them go backwards would
                            // re-fetch old samples.
                            if ((date_last == null) || ((d.date != null) && (date_last < d.date)))
                            {
                                // The server date is converted with the log's own datetime mode
                                // before it is kept.
                                date_last = DTUtils.G(this.DSC).GetDate(d.date, d.datetime_mode);
                            }
                            // A current value of zero or less is always replaced, even by a log's
                            // 0. For example, starting from 0, a log with 17 sets 17 and a later
                            // log with 12 leaves 17. This runs before the channel lookup, so a log
                            // for a channel missing from sig still moves the start point and is
                            // not fetched again.
                            if ((package_nb_last <= 0) || ((d.package_nb > 0) && (package_nb_last < d.package_nb)))
                            {
                                package_nb_last = d.package_nb;
                            }
                            // The min and max strings are read only for mode 4 logs.
                            if (d.mode == 4)
                            {
                                data_min = d.data_min;
                                data_max = d.data_max;
                            }

                            // Stays null when no channel of sig carries this log's channel ID. The
                            // whole sample write for this log is then skipped.
                            DTChannel ch = null;
                            // The log is matched to a channel by comparing the channel's DBID
                            // string with the log's channel ID as text. Logs whose channel is not
                            // in the signal are ignored.
                            for (int j = 0; j < sig.Size; j++)
                            {
                                if (sig.GetChannel(j) != null)
                                {
                                    // The comparison is exact on text. For example, a log channel
                                    // ID 305 matches a DBID of "305" but not "0305".
                                    if (sig.GetChannel(j).DBID == (d.channel_obj?.ID.ToString() ?? ""))
                                    {
                                        ch = sig.GetChannel(j);
                                        break;
                                    }
                                }
                            }
                            if (ch != null)
                            {
                                // uupdated is reset for each log, so after the loop size_last
                                // reflects the last log that grew its channel.
                                uupdated = 0;
                                // The extremes start at opposite ends, so the first valid value
                                // replaces both.
                                double ch_max = double.MinValue;
                                double ch_min = double.MaxValue;
                                double d_val = (double)0;
                                double last_d_val = (double)0;
                                // When offset mode is on and the newest sample of this log would
                                // sit more than 60000 samples past the channel's current offset,
                                // the offset moves up to 2000 samples before that newest sample.
                                // For example, start_nb 100000 and Size 500 give a new offset of
                                // 98500. If SetOffset leaves the offset at zero or below, offset
                                // mode is switched off for the channel.
                                if ((ch.data.offset_enable > 0) && ((d.start_nb + d.Size - ch.data.offset) > 60000))
                                {
                                    // The new offset is cast to int, so the sample numbers must
                                    // fit in an int for it to be right.
                                    ch.data.SetOffset((int)(d.start_nb + d.Size - 2000));
                                    if (ch.data.offset <= (int)0) ch.data.offset_enable = (int)0;
                                }
                                long m_offset = (long)0;
                                // n_size comes from the log's Size, the number of samples it
                                // claims. The text may hold fewer, and that case is handled below.
                                long n_size = d.Size;
                                // m_offset is always zero here, so samples are written at the
                                // absolute indexes the server reports in start_nb.
                                long n_start_nb = d.start_nb - m_offset;
                                // The log's data_mode picks the decoder. Data and DataArray hold
                                // comma-separated text, DataArray2 or a DSData channel hold
                                // IDSData objects, and DataArray4 or DataArray2DoubleArray hold
                                // doubles. The text branch is tested first, so it wins over a
                                // DSData channel type.
                                if ((mode == (int)DTDB_ChLMode.Data) || (mode == (int)DTDB_ChLMode.DataArray))
                                {
                                    // A trailing comma is added so that the split always yields at
                                    // least Size fields for a complete payload. For example,
                                    // "1,2,3" becomes "1,2,3," and splits into four parts, the
                                    // last one empty.
                                    if ((data.CompareTo("") != 0)
                                        && (data.Substring(data.Length - 1, 1).CompareTo(",") != 0))
                                    {
                                        data = data + ",";
                                    }
                                    if (d.mode == 4)
                                    {
                                        if ((data_min.CompareTo("") != 0)
                                            && (data_min.Substring(data_min.Length - 1, 1).CompareTo(",") != 0))
                                        {
                                            data_min = data_min + ",";
                                        }
                                        if ((data_max.CompareTo("") != 0)
                                            && (data_max.Substring(data_max.Length - 1, 1).CompareTo(",") != 0))
                                        {
                                            data_max = data_max + ",";
                                        }
                                    }
                                    string[] sa = null;
                                    string[] sa_min = null;
                                    string[] sa_max = null;
                                    if (data != null) sa = data.Split(',');
                                    if (d.mode == 4)
                                    {
                                        if (data_min != null) sa_min = data_min.Split(',');
                                        if (data_max != null) sa_max = data_max.Split(',');
                                    }
                                    for (int ls = 0; ls < n_size; ls++)
                                    {
                                        // uupdated records one past the highest index that grows
                                        // the channel beyond its current SizeC. It stays zero if
                                        // every sample lands at or below what is already stored,
                                        // and then no last-value bookkeeping happens for this log.
                                        if (ch.SizeC < (n_start_nb + ls + 1))
                                        {
                                            uupdated = n_start_nb + ls + 1;
                                        }
                                        // Missing fields, where the text has fewer values than
                                        // Size, are skipped, and the slot keeps whatever it held
                                        // before. Unparsable fields become the channel's invalid
                                        // value.
                                        if ((sa != null) && (sa.Length > ls))
                                        {
                                            // The channel's invalid value is the fallback. For
                                            // example, an empty or non-numeric field becomes
                                            // invalid_value rather than 0, and IsInvalidValue then
                                            // keeps it out of the min and max.
                                            d_val = DSConvert.ToDouble(sa[ls], ch.invalid_value);
                                            // Every write is preceded by SetSizeC with the index
                                            // plus one. For example, start_nb 1200 and ls 3 call
                                            // SetSizeC(1204) and write index 1203.
                                            ch.SetSizeC((n_start_nb + ls + 1));
                                            // Index 0 of the second dimension holds the sample
                                            // itself. Indexes 1 and 2 hold the min and max in mode
                                            // 4.
                                            ch[n_start_nb + ls, 0, 0, 0] = d_val;
                                            last_d_val = d_val;
                                            // Invalid samples are still written, but they are left
                                            // out of the running min and max.
                                            if (!ch.IsInvalidValue(d_val))
                                            {
                                                if (ch_min > d_val) ch_min = d_val;
                                                if (ch_max < d_val) ch_max = d_val;
                                            }
                                        }
                                        // Min and max columns are written only when the channel
                                        // itself is in mode 4. The log's mode only controls
                                        // whether the min and max strings were read.
                                        if ((ch.mode == 4))
                                        {
                                            // Each min or max field is parsed with the same
                                            // fallback and stored at the same sample index as the
                                            // main value, in column 1 or 2.
                                            if ((sa_min != null) && (sa_min.Length > ls))
                                            {
                                                d_val = DSConvert.ToDouble(sa_min[ls], ch.invalid_value);
                                                ch.SetSizeC((n_start_nb + ls + 1));
                                                ch[n_start_nb + ls, 1, 0, 0] = d_val;

                                                if (!ch.IsInvalidValue(d_val))
                                                {
                                                    if (ch_min > d_val) ch_min = d_val;
                                                    if (ch_max < d_val) ch_max = d_val;
                                                }
                                            }
                                            if ((sa_max != null) && (sa_max.Length > ls))
                                            {
                                                d_val = DSConvert.ToDouble(sa_max[ls], ch.invalid_value);
                                                ch.SetSizeC((n_start_nb + ls + 1));
                                                ch[n_start_nb + ls, 2, 0, 0] = d_val;

                                                if (!ch.IsInvalidValue(d_val))
                                                {
                                                    if (ch_min > d_val) ch_min = d_val;
                                                    if (ch_max < d_val) ch_max = d_val;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if ((mode == (int)DTDB_ChLMode.DataArray2) || (ch.data_type == DSDataType.DSData))
                                {
                                    // Each string is passed by reference, so the decoder may
                                    // change it. The min and max strings are empty here unless the
                                    // log is in mode 4.
                                    IDSData[,,] o_data_array = this.dataAccess.DecodeArray3DSData("data_array", ref data,
                                        ch.data_type, ch.data_type1, ch.mode, (int)d.Size, (int)ch.YSize, (int)ch.ZSize);
                                    IDSData[,,] o_data_min_array = this.dataAccess.DecodeArray3DSData("data_min_array", ref data_min,
                                        ch.data_type, ch.data_type1, ch.mode, (int)d.Size, (int)ch.YSize, (int)ch.ZSize);
                                    IDSData[,,] o_data_max_array = this.dataAccess.DecodeArray3DSData("data_max_array", ref data_max,
                                        ch.data_type, ch.data_type1, ch.mode, (int)d.Size, (int)ch.YSize, (int)ch.ZSize);
                                    IDSData d_ = null;
                                    for (int ls = 0; ls < n_size; ls++)
                                    {
                                        if (ch.SizeC < (n_start_nb + ls + 1))
                                        {
                                            uupdated = n_start_nb + ls + 1;
                                        }
                                        // Length on a 3D array counts every element, not only the
                                        // first dimension. This check therefore only keeps ls
                                        // inside the total element count.
                                        if ((o_data_array != null) && (ls >= 0) && (ls < o_data_array.Length))
                                        {
                                            // Only element [ls, 0, 0] of each decoded sample is
                                            // stored, so any other Y or Z positions the decoder
                                            // fills are not written to the channel.
                                            d_ = o_data_array[ls, 0, 0];
                                            ch.SetSizeC((n_start_nb + ls + 1));
                                            // A null decoded object is still stored, which clears
                                            // that slot. It simply does not take part in min, max
                                            // or last value.
                                            ch.SetObj(d_, n_start_nb + ls);
                                            if (d_ != null)
                                            {
                                                // The value used for the running min, max and last
                                                // value is element (0, 0) of the decoded object.
                                                d_val = d_.GetValue(0, 0);
                                                last_d_val = d_val;
                                                if (!ch.IsInvalidValue(d_val))
                                                {
                                                    if (ch_min > d_val) ch_min = d_val;
                                                    if (ch_max < d_val) ch_max = d_val;
                                                }
                                            }
                                        }
                                        if ((ch.mode == 4))
                                        {
                                            if ((o_data_min_array != null) && (ls >= 0) && (ls < o_data_min_array.Length))
                                            {
                                                d_ = o_data_min_array[ls, 0, 0];
                                                ch.SetSizeC((n_start_nb + ls + 1));
                                                // The min and max objects go into columns 1 and 2 of
                                                // the same sample index, the same as the text
                                                // branch.
                                                ch.SetObj(d_, n_start_nb + ls, 1, 0);
                                                if (d_ != null)
                                                {
                                                    d_val = d_.GetValue(0, 0);

                                                    if (!ch.IsInvalidValue(d_val))
                                                    {
                                                        if (ch_min > d_val) ch_min = d_val;
                                                        if (ch_max < d_val) ch_max = d_val;
                                                    }
                                                }
                                            }
                                            if ((o_data_max_array != null) && (ls >= 0) && (ls < o_data_max_array.Length))
                                            {
                                                d_ = o_data_max_array[ls, 0, 0];
                                                ch.SetSizeC((n_start_nb + ls + 1));
                                                ch.SetObj(d_, n_start_nb + ls, 2, 0);
                                                if (d_ != null)
                                                {
                                                    d_val = d_.GetValue(0, 0);

                                                    if (!ch.IsInvalidValue(d_val))
                                                    {
                                                        if (ch_min > d_val) ch_min = d_val;
                                                        if (ch_max < d_val) ch_max = d_val;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if ((mode == (int)DTDB_ChLMode.DataArray4) || (mode == (int)DTDB_ChLMode.DataArray2DoubleArray))
                                {
                                    // The double decoder gets no data_type1 argument, unlike the
                                    // DSData decoder. Otherwise it is called the same way, once
                                    // for each of the three strings.
                                    double[,,] o_data_array = this.dataAccess.DecodeArray3Double("data_array", ref data,
                                        ch.data_type, ch.mode, (int)d.Size, (int)ch.YSize, (int)ch.ZSize);
                                    double[,,] o_data_min_array = this.dataAccess.DecodeArray3Double("data_min_array", ref data_min,
                                        ch.data_type, ch.mode, (int)d.Size, (int)ch.YSize, (int)ch.ZSize);
                                    double[,,] o_data_max_array = this.dataAccess.DecodeArray3Double("data_max_array", ref data_max,
                                        ch.data_type, ch.mode, (int)d.Size, (int)ch.YSize, (int)ch.ZSize);
                                    for (int ls = 0; ls < n_size; ls++)
                                    {
                                        if (ch.SizeC < (n_start_nb + ls + 1))
                                        {
                                            uupdated = n_start_nb + ls + 1;
                                        }
                                        if ((o_data_array != null) && (ls >= 0) && (ls < o_data_array.Length))
                                        {
                                            // Doubles are written directly with no invalid-value
                                            // fallback. A missing sample simply leaves its slot as
                                            // it was, because of the length check.
                                            d_val = o_data_array[ls, 0, 0];
                                            ch.SetSizeC((n_start_nb + ls + 1));
                                            ch[n_start_nb + ls, 0, 0, 0] = d_val;
                                            last_d_val = d_val;
                                            if (!ch.IsInvalidValue(d_val))
                                            {
                                                if (ch_min > d_val) ch_min = d_val;
                                                if (ch_max < d_val) ch_max = d_val;
                                            }
                                        }
                                        if ((ch.mode == 4))
                                        {
                                            if ((o_data_min_array != null) && (ls >= 0) && (ls < o_data_min_array.Length))
                                            {
                                                d_val = o_data_min_array[ls, 0, 0];
                                                ch.SetSizeC((n_start_nb + ls + 1));
                                                ch[n_start_nb + ls, 1, 0, 0] = d_val;

                                                if (!ch.IsInvalidValue(d_val))
                                                {
                                                    if (ch_min > d_val) ch_min = d_val;
                                                    if (ch_max < d_val) ch_max = d_val;
                                                }
                                            }
                                            if ((o_data_max_array != null) && (ls >= 0) && (ls < o_data_max_array.Length))
                                            {
                                                d_val = o_data_max_array[ls, 0, 0];
                                                ch.SetSizeC((n_start_nb + ls + 1));
                                                ch[n_start_nb + ls, 2, 0, 0] = d_val;

                                                if (!ch.IsInvalidValue(d_val))
                                                {
                                                    if (ch_min > d_val) ch_min = d_val;
                                                    if (ch_max < d_val) ch_max = d_val;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Only a log that grew its channel updates last_data_time,
                                // size_last and the last-value slots. A log that only rewrote
                                // indexes already stored changes the samples but none of these.
                                if (uupdated > 0)
                                {
                                    // The time stamp is local time at processing, not the server's
                                    // log date.
                                    sig.last_data_time = DSDateTime.NowTicks();
                                    size_last = uupdated;
                                    // Date and package number are advanced again here, with the
                                    // same rule as before the channel lookup.
                                    if ((date_last == null) || ((d.date != null) && (date_last < d.date)))
                                    {
                                        date_last = DTUtils.G(this.DSC).GetDate(d.date, d.datetime_mode);
                                    }
                                    if ((package_nb_last <= 0) || ((d.package_nb > 0) && (package_nb_last < d.package_nb)))
                                    {
                                        package_nb_last = d.package_nb;
                                    }

                                    // The stored raw sample is scaled to physical units. For
                                    // example, with VStart 0, VStep 0.1 and raw 972, the result is
                                    // 97.2. last_d_val is the last raw value written in this log,
                                    // or 0 if none was written.
                                    double last_val = ch.VStart + last_d_val * ch.VStep;
                                    // li is the absolute index of the last sample in this log. For
                                    // example, start_nb 1200 and Size 25 give 1224.
                                    long li = n_start_nb + n_size - 1;
                                    // The last value is always stored, even when invalid, so the
                                    // display can show a gap. The time and index of real data only
                                    // advance for valid values.
                                    if ((ch != null) && (ch.ch_cattype == DTChCatType.SPO2))
                                    {
                                        // The slot is chosen by the same category and ch_type1
                                        // rules as in StartDevice, but without the
                                        // first-channel-only test. Two channels of the same kind
                                        // both write this slot, and the one whose log is processed
                                        // later wins.
                                        device.channels_info.last_value["spo2"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["spo2"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["spo2"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)2))
                                    {
                                        // The blood pressure slots use the same ch_type1 split as
                                        // StartDevice: 2, 3 and 6 for the first set and 4, 5 and 7
                                        // for the second.
                                        device.channels_info.last_value["bp_sys"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["bp_sys"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["bp_sys"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)3))
                                    {
                                        device.channels_info.last_value["bp_dia"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["bp_dia"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["bp_dia"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)6))
                                    {
                                        device.channels_info.last_value["bp_cuff"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["bp_cuff"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["bp_cuff"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)4))
                                    {
                                        device.channels_info.last_value["bp2_sys"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["bp2_sys"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["bp2_sys"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)5))
                                    {
                                        device.channels_info.last_value["bp2_dia"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["bp2_dia"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["bp2_dia"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BloodPressure) && (ch.ch_type1 == (int)7))
                                    {
                                        device.channels_info.last_value["bp2_cuff"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["bp2_cuff"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["bp2_cuff"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Temperature))
                                    {
                                        device.channels_info.last_value["temperature"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["temperature"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["temperature"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.BodyPosition) && (ch.ch_type1 == (int)2))
                                    {
                                        device.channels_info.last_value["body_position"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["body_position"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["body_position"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.RespirationFlow) && (ch.ch_type1 == (int)1))
                                    {
                                        // Only flow channels with ch_type1 1 write the generic
                                        // respiration value. The impedance, pressure and
                                        // temperature channels below write only their own keys,
                                        // although StartDevice also puts them in the generic
                                        // channel slot.
                                        device.channels_info.last_value["respiration"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["respiration"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["respiration"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.RespirationFlow) && (ch.ch_type1 == (int)16))
                                    {
                                        device.channels_info.last_value["respiration_temp"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["respiration_temp"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["respiration_temp"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.RespirationFlow) && (ch.ch_type1 == (int)18))
                                    {
                                        device.channels_info.last_value["respiration_impedance"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["respiration_impedance"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["respiration_impedance"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.RespirationFlow) && (ch.ch_type1 == (int)17))
                                    {
                                        device.channels_info.last_value["respiration_pressure"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["respiration_pressure"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["respiration_pressure"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Effort) && (ch.ch_type1 == (int)2))
                                    {
                                        device.channels_info.last_value["respiration_effort_belt"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["respiration_effort_belt"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["respiration_effort_belt"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Effort) && (ch.ch_type1 == (int)3))
                                    {
                                        device.channels_info.last_value["respiration_effort_belt2"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["respiration_effort_belt2"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["respiration_effort_belt2"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Respiration) && (ch.ch_type1 == (int)7))
                                    {
                                        device.channels_info.last_value["respiration_rate"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["respiration_rate"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["respiration_rate"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.EWS))
                                    {
                                        device.channels_info.last_value["ews"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["ews"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["ews"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HeartRate))
                                    {
                                        // No branch here handles ECG or PL channels. Their samples
                                        // are written, but no last value, time or index is kept
                                        // for them.
                                        device.channels_info.last_value["hr"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["hr"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["hr"] = li;
                                        }
                                    }
                                    else if ((ch != null) && ((ch.ch_cattype == DTChCatType.RR) || ((ch.ch_cattype == DTChCatType.RR1))))
                                    {
                                        device.channels_info.last_value["rr"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["rr"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["rr"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Events) && (ch.ch_type1 <= 1))
                                    {
                                        // As in StartDevice, ch_type1 codes of 1 or less,
                                        // negatives included, share the general event key.
                                        device.channels_info.last_value["event"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["event"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["event"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Battery))
                                    {
                                        device.channels_info.last_value["battery"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["battery"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["battery"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Direction) && (ch.ch_type1 == (int)0))
                                    {
                                        device.channels_info.last_value["accelerometer"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["accelerometer"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["accelerometer"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Altitude))
                                    {
                                        device.channels_info.last_value["elevation"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["elevation"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["elevation"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Speed))
                                    {
                                        device.channels_info.last_value["speed"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["speed"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["speed"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.GPSLocation) && (ch.ch_type1 == (int)2))
                                    {
                                        device.channels_info.last_value["gps_longitude"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["gps_longitude"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["gps_longitude"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.GPSLocation) && (ch.ch_type1 == (int)1))
                                    {
                                        device.channels_info.last_value["gps_latitude"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["gps_latitude"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["gps_latitude"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10017))
                                    {
                                        device.channels_info.last_value["hrv_sdnn"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["hrv_sdnn"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["hrv_sdnn"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10020))
                                    {
                                        device.channels_info.last_value["hrv_vlf"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["hrv_vlf"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["hrv_vlf"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10021))
                                    {
                                        device.channels_info.last_value["hrv_lf"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["hrv_lf"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["hrv_lf"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10022))
                                    {
                                        device.channels_info.last_value["hrv_hf"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["hrv_hf"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["hrv_hf"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10031))
                                    {
                                        device.channels_info.last_value["hrv_tp"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["hrv_tp"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["hrv_tp"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10426))
                                    {
                                        device.channels_info.last_value["hrv_lfhf"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["hrv_lfhf"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["hrv_lfhf"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.HRV) && (ch.ch_type1 == (int)10345))
                                    {
                                        device.channels_info.last_value["hrv_relax"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["hrv_relax"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["hrv_relax"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)10049))
                                    {
                                        device.channels_info.last_value["qrs"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["qrs"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["qrs"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)10047))
                                    {
                                        device.channels_info.last_value["qrs_st_interval"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["qrs_st_interval"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["qrs_st_interval"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)11390))
                                    {
                                        device.channels_info.last_value["qrs_qt_interval"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["qrs_qt_interval"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["qrs_qt_interval"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)11391))
                                    {
                                        device.channels_info.last_value["qrs_st_elevation"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["qrs_st_elevation"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["qrs_st_elevation"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)11392))
                                    {
                                        device.channels_info.last_value["qrs_st_delta"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["qrs_st_delta"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["qrs_st_delta"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ECGParam) && (ch.ch_type1 == (int)10045))
                                    {
                                        device.channels_info.last_value["qrs_pr_interval"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["qrs_pr_interval"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["qrs_pr_interval"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Sleep) && (ch.ch_type1 == (int)11475))
                                    {
                                        device.channels_info.last_value["sleep_quality"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["sleep_quality"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["sleep_quality"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Stage) && (ch.ch_type1 == (int)4))
                                    {
                                        device.channels_info.last_value["sleep_stage"] = last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["sleep_stage"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["sleep_stage"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Events) && (ch.ch_type1 == 2))
                                    {
                                        // Event and ICG values are truncated to an unsigned
                                        // integer before they are stored.
                                        device.channels_info.last_value["ecg_events"] = (uint)last_val;
                                        // Only the stored value is truncated. The validity test
                                        // still uses the scaled double, so, for example, 3.7 is
                                        // stored as 3 and tested as 3.7.
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["ecg_events"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["ecg_events"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Events) && (ch.ch_type1 == 4))
                                    {
                                        device.channels_info.last_value["eeg_events"] = (uint)last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["eeg_events"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["eeg_events"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.Events) && (ch.ch_type1 == 3))
                                    {
                                        device.channels_info.last_value["sleep_events"] = (uint)last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["sleep_events"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["sleep_events"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ICG) && (ch.ch_type1 == 2))
                                    {
                                        device.channels_info.last_value["cardiac_output"] = (uint)last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["cardiac_output"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["cardiac_output"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ICG) && (ch.ch_type1 == 4))
                                    {
                                        device.channels_info.last_value["stroke_volume"] = (uint)last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["stroke_volume"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["stroke_volume"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ICG) && (ch.ch_type1 == 5))
                                    {
                                        device.channels_info.last_value["TFC"] = (uint)last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["TFC"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["TFC"] = li;
                                        }
                                    }
                                    else if ((ch != null) && (ch.ch_cattype == DTChCatType.ICG) && (ch.ch_type1 == 10))
                                    {
                                        device.channels_info.last_value["SVRI"] = (uint)last_val;
                                        if (!ch.IsInvalidValue(last_val))
                                        {
                                            device.channels_info.last_realdata_time["SVRI"] = DSDateTime.NowTicks();
                                            device.channels_info.last_realdata_index["SVRI"] = li;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // date_last and package_nb_last hold the newest values seen across all logs with text,
            // whether or not their channel was found or grew.
            return new DTHWMultiDBConnect_UpdateDevice_Result() { status = 1, date_last = date_last, package_nb_last = package_nb_last, size_last = size_last };
        }

        /// <summary>
        /// Result of one alert poll. The caller passes alert_last_date back as sdate on the next
        /// call.
        /// </summary>
        public struct DTHWMultiDBConnect_UpdateDeviceAlert_Result
        {
            public int status;
            /// <summary>
            /// In failure results this stays null, not sdate, because only status is set.
            /// </summary>
            public DSDateTime alert_last_date;
            /// <summary>
            /// The alert added last in this call, or null when nothing new was added.
            /// </summary>
            public IDTEvent alert_last;
        }
        /// <summary>
        /// Fetches alerts of the device's recording newer than sdate and appends the ones not
        /// already in alerts, matched by DBID. The caller owns alerts, and it grows in place.
        /// alert_last and alert_last_date describe the last alert added, in server order. If
        /// nothing was added, they stay null and sdate.
        /// </summary>
        public async ValueTask<DTHWMultiDBConnect_UpdateDeviceAlert_Result> UpdateDeviceAlert(DTHWMultiDBDevice device, DSArrayList<IDTEvent> alerts, DSDateTime sdate)
        {
            // Starting from sdate means a poll that adds nothing returns the same start date.
            DSDateTime alert_last_date = sdate;
            IDTEvent alert_last = null;

            // Checked before the query, so the alerts list is not touched for a device without a
            // recording ID.
            if ((int)device.resultID <= 0)
            {
                return new DTHWMultiDBConnect_UpdateDeviceAlert_Result() { status = -1 };
            }
            // The recording filter is the device's resultID. The date filter is sdate, as in
            // UpdateDevice, and the other arguments are fixed.
            DSArrayList<DTDBAlert> ll = await this.dataAccess.GetAlerts(0, 4, 0, 1,
                0, DTChCatType.Unknown, 0, 0, 0L, (long)0, (int)device.resultID, 0L, 0L, 0, 0, 1, 0, 0, 0L, 0,
                sdate, null, -100, null
                );
            // The same error rule as UpdateDevice applies: a null list or any positive error other
            // than 102 fails. A null alerts list also fails, after the query has run.
            if ((ll == null) || (ll == null && this.dataAccess.Error != (int)102)
                || (this.dataAccess.Error > 0 && this.dataAccess.Error != (int)102) || (alerts == null))
            {
                return new DTHWMultiDBConnect_UpdateDeviceAlert_Result() { status = -2 };
            }
            int uupdated = 0;
            for (int i = 0; i < ll.Count; i++)
            {
                // Server alert records are handled through IDTEvent, so the same objects go
                // straight into the caller's list.
                IDTEvent d = ll[i];
                // Alerts without a positive database ID or without a positive channel ID are
                // ignored.
                if ((d != null) && (DSConvert.ToInt64(d.DBID, 0) > 0) && (DSConvert.ToInt64(d.ChannelDBID, 0) > 0))
                {
                    int f = 0;
                    // The duplicate check compares DBID strings, and its cost grows with the size
                    // of alerts for each fetched alert.
                    for (int j = 0; j < alerts.Count; j++)
                    {
                        // The scan stops at the first matching DBID. For example, with alerts
                        // holding DBIDs "7" and "9", a fetched "9" is skipped and a fetched "11"
                        // is added.
                        if ((alerts[j] != null) && (alerts[j] != null) && (alerts[j].DBID == d.DBID)) { f++; break; }
                    }
                    if (f == 0)
                    {
                        uupdated++;
                        // Each new alert is appended at once, so a second copy of it later in the
                        // same server list is found by the scan and skipped.
                        alerts.Add(d);
                        // The date is converted with the alert's own date mode, the same way
                        // UpdateDevice converts log dates.
                        alert_last_date = DTUtils.G(this.DSC).GetDate(d.Date, d.DateTimeMode);
                        alert_last = d;
                    }
                }

            }
            // The result does not say how many alerts were added. A caller can compare the list
            // size before and after, or check alert_last for null.
            return new DTHWMultiDBConnect_UpdateDeviceAlert_Result() { status = 1, alert_last = alert_last, alert_last_date = alert_last_date };
        }

        /// <summary>
        /// Accepts either the database device itself or a wrapper whose ConnDevice is one. Any
        /// other device gives null.
        /// </summary>
        public virtual DTHWMultiDBDevice GetServerDBDevice(IDTHWDevice d)
        {
            if (d == null) return null;
            // The direct type is checked first, so a database device that also has a ConnDevice is
            // returned as it is.
            if (d is DTHWMultiDBDevice)
            {
                return (DTHWMultiDBDevice)d;
            }
            else if (d.ConnDevice is DTHWMultiDBDevice)
            {
                return (DTHWMultiDBDevice)d.ConnDevice;
            }
            return null;
        }
        /// <summary>
        /// An existing connected device with the same code is reused, and its connection is closed
        /// first when asked. A new device is only created for an empty code or an unknown one.
        /// </summary>
        public override IDTHWDevice CreateDeviceFactory(string code = null, bool close_previous_connection = false)
        {
            // Null and an empty code are treated the same, and both go straight to creating a new
            // device.
            if (((code ?? "") != ""))
            {
                // The lookup uses the base class's connected devices. A code like the measurement
                // ID text from GetDevices is what can match here.
                IDTHWDevice d = GetConnectedDevice(code);
                if (d != null)
                {
                    // The connection is closed on the same object that is returned, so the caller
                    // gets the existing device with its connection already closed.
                    if (close_previous_connection) d.CloseConnection();
                    return d;
                }
            }
            // The new device is built without the code, so its ID fields are only set when
            // something fills them later, as GetDevices does for the devices it builds.
            return new DTHWMultiDBDevice();
        }
    }
}
