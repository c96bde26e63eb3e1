/*
 * Turns collection event notifications into alert handling for a realtime window.
 * collect_EventChanged walks the alerts carried by the event arguments and builds a patient
 * display name whose format depends on the kind of collector that sent the event. For
 * cloud-enabled online sources it also records the alert through the online data access and loads
 * its alert setting, which GetAlertSetting caches in ht_alert_settings. Each accepted alert then
 * goes to the AddAlert hook and to PlayAlertSound, and the list is refreshed last. The static
 * GetAlertValue and GetAlertColor format an alert for display; AddAlert, IsAlertAlredyBeenAdded,
 * RefreshAlertList and CheckActiveAlerts are empty virtual hooks for subclasses.
 */
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Base;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.UI.Layout;
using GALRALIX.DT.Lib2.UI.Collect.Db;
using GALRALIX.DT.Lib2.UI.ECG;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO.Signal;
using static GALRALIX.DT.Lib2.UI.Layout.DTFrWPanelItem;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public class DTFrCwEventsBase : DTFrCwBase
    {
        /// <summary>
        /// Cache of alert settings keyed by the setting ID as a string. It starts null and is
        /// created on the first successful online lookup; lookups that find nothing are not stored,
        /// so they are retried on each call.
        /// </summary>
        protected DSHashtable<DTDBAlertSetting> ht_alert_settings;
        public DTFrCwEventsBase(IDSContext context) : base(context)
        {
        }
        public DTFrCwEventsBase() : base()
        {
        }

        /// <summary>
        /// Runs the base handler first, then stops if the window is closing; otherwise it handles
        /// each alert in order and finally refreshes the alert list.
        /// </summary>
        public override async Task collect_EventChanged(object sender, EventArgs e)
        {

            await base.collect_EventChanged(sender, e);
            if (ToCloseInProcess == 1)
            {
                return;
            }
            // Only DTCollectEventArgs with a non-null alerts list are handled; any other argument
            // skips straight to RefreshAlertList.
            if (e != null && e is DTCollectEventArgs && (((DTCollectEventArgs)e).alerts != null) && (((DTCollectEventArgs)e).alerts != null))
            {
                DSArrayListEvent events = ((DTCollectEventArgs)e).alerts;
                if (events == null)
                {
                    return;
                }
                // This starting value is replaced by each list entry inside the loop, so only the
                // alerts list is ever processed.
                IDTEvent alert = ((DTCollectEventArgs)e).alert;
                for (int i = 0; i < events.Count; i++)
                {
                    if (events == null)
                    {
                        return;
                    }
                    if (events[i] != null && events[i] != null)
                    {
                        alert = events[i];
                        // Only alerts that already carry a positive DBID are handled. With the
                        // default IsAlertAlredyBeenAdded returning false, each such alert is
                        // processed again every time the event fires.
                        if (alert != null && alert.DBID.ToInt64(0) > 0)
                        {
                            if(!await IsAlertAlredyBeenAdded(alert))
                            {
                                string pName = "";
                                DTHWCollectDevice device = null;
                                DTSignal sig = null;
                                DTDBAlertSetting dtAlertSetting = null;
                                // With a null or unmatched sender, pName stays empty and device
                                // and setting stay null, but the alert is still added and a
                                // default sound still plays.
                                if (sender != null)
                                {
                                    if (sender is DTCollectMultiDB && ((DTCollectEventArgs)e).device != null && ((DTCollectEventArgs)e).device is DTHWMultiDBDevice)
                                    {
                                        // Multi-DB source: the name is first name, last name, then
                                        // room in brackets when a room is set, e.g. fname "A",
                                        // lname "B", room "3" gives "A B (3)".
                                        device =(DTHWCollectDevice) ((DTCollectEventArgs)e).device;
                                        if (device == null)
                                            continue;
                                        sig = device.S;
                                        if (sig != null && sig.patientinfo != null)
                                        {
                                            string ptext = sig.patientinfo.lname;
                                            if (sig.patientinfo.fname != null && sig.patientinfo.fname != "")
                                            {
                                                ptext = sig.patientinfo.fname + " " + ptext;
                                            }
                                            if ((sig.patientinfo.room ?? "") != "")
                                            {
                                                ptext = ptext + " (" + sig.patientinfo.room + ")";
                                            }
                                            pName = ptext;
                                        }
                                    }
                                    else if ((sender is DTCollectMultiQSocket && ((DTCollectEventArgs)e).device != null && ((DTCollectEventArgs)e).device is DTHWMultiQSocketDevice) || (sender is DTCollectQHW && ((DTCollectEventArgs)e).device != null && ((DTCollectEventArgs)e).device is DTQHWDevice))
                                    {
                                        // Socket multi-device and QHW sources share this branch;
                                        // the name has no room but includes the middle name.
                                        device = (DTHWCollectDevice)((DTCollectEventArgs)e).device;
                                        if (device == null)
                                            continue;
                                        sig = device.S;
                                        // isOnline starts from the global collect option, is
                                        // forced false for DTQHWDevice, and is then replaced by
                                        // the device's own flag for DTHWMultiDeviceBase; the later
                                        // check wins if a device is both.
                                        bool isOnline = Collect.CollectOptions.IsHWClient;
                                        if (device is DTQHWDevice)
                                        {
                                            isOnline = false;
                                        }
                                        if (device is DTHWMultiDeviceBase)
                                        {
                                            isOnline = ((DTHWMultiDeviceBase)device).IsHWClient;
                                        }
                                        if (sig != null && sig.patientinfo != null && sig.measurementinfo != null)
                                        {
                                            // The name is built by prepending, so the result reads
                                            // first, middle, last, e.g. "A M B".
                                            string ptext = sig.patientinfo.lname;                                            
                                            if (sig.patientinfo.mname != null && sig.patientinfo.mname != "")
                                            {
                                                ptext = sig.patientinfo.mname + " " + ptext;
                                            }
                                            if (sig.patientinfo.fname != null && sig.patientinfo.fname != "")
                                            {
                                                ptext = sig.patientinfo.fname + " " + ptext;
                                            }
                                            pName = ptext;
                                            // The alert is sent online only when the Cloud app
                                            // setting is positive, the measurement has a positive
                                            // DBID, the alert DBID is below 20000, collect options
                                            // exist and the source is online.
                                            if (GetAppSettingInt("Cloud") > 0 && sig.measurementinfo.DBID.ToInt64(0) > 0 && alert.DBID.ToInt64(0) < 20000 && Collect.CollectOptions != null && isOnline)
                                            {
                                                DTDBUser user = await GetAppContext().GetOnlineDataAccess().GetUserAsync();
                                                // Without a logged-in user with a positive ID
                                                // nothing is sent, and the alert setting is not
                                                // loaded either.
                                                if (user != null && user.ID > 0 && sig != null)
                                                {
                                                    double sensitivity = 0;
                                                    // Start is the alert time as an offset in seconds
                                                    // from the measurement start, e.g. measurement at
                                                    // 1000 s and alert at 1090 s gives 90.
                                                    double start = alert.Date.TicksInSeconds - sig.measurementinfo.date.TicksInSeconds;
                                                    string start_date_time = (string)(alert.Date);
                                                    // IDs default to the signal's measurement, the
                                                    // signal itself and the alert's channel; a DTDBAlert
                                                    // replaces each one with its linked object's ID when
                                                    // that ID is positive, and supplies the category,
                                                    // which is otherwise 0.
                                                    long measurement_DBID = sig.measurementinfo.DBID.ToInt64(0); 
                                                    long channel_DBID = alert.ChannelDBID.ToInt64(0);
                                                    long signal_DBID = sig.DBID.ToInt64(0);
                                                    long cat = 0;
                                                    if(alert is DTDBAlert)
                                                    {
                                                        if(((DTDBAlert)alert).measurement_obj != null && ((DTDBAlert)alert).measurement_obj.ID > 0)
                                                        {
                                                            measurement_DBID = ((DTDBAlert)alert).measurement_obj.ID;
                                                        }
                                                        if (((DTDBAlert)alert).signal_obj != null && ((DTDBAlert)alert).signal_obj.ID > 0)
                                                        {
                                                            signal_DBID = ((DTDBAlert)alert).signal_obj.ID;
                                                        }
                                                        if (((DTDBAlert)alert).channel_obj != null && ((DTDBAlert)alert).channel_obj.ID > 0)
                                                        {
                                                            channel_DBID = ((DTDBAlert)alert).channel_obj.ID;
                                                        }
                                                        cat = ((DTDBAlert)alert).Cat;
                                                    }
                                                    // Records the alert online with state 1 and zero for
                                                    // kind, sensor, check and device IDs; sensitivity is
                                                    // always sent as 0.
                                                    DTDBAlert dtAlert = await GetAppContext().GetOnlineDataAccess().AddAlert(
                                                                        alert.Type, //AppType:
                                                                        1, //State,
                                                                        alert.AlertSetting, //Alert_Setting
                                                                        alert.ChCatType,
                                                                        alert.ChannelType,
                                                                        0, //Kind,
                                                                        0, //SensorDBID,
                                                                        0, //CheckDID,
                                                                        measurement_DBID, //MeasurementDBID,
                                                                        signal_DBID, //SignalDBID,
                                                                        channel_DBID, //ChannelDBID,
                                                                        0, //DeviceDBID,
                                                                        alert.ChannelIndex,//ChannelIndex,
                                                                        alert.Mode, //Mode,
                                                                        alert.Type1, //Type1,
                                                                        alert.Type2, //Type2,
                                                                        alert.SeverityLevel, //SeverityLevel,
                                                                        alert.AnnotationType, //AnnotationType,
                                                                        cat, //AnnotationCat,
                                                                        alert.ViewType, //ViewType,
                                                                        start_date_time, //Date,
                                                                        alert.DateTimeMode, //DateTimeMode,
                                                                        alert.Duration, //Duration,
                                                                        start, // Start
                                                                        sensitivity,//Sensitivity,
                                                                        alert.AlertValue, //Sample
                                                                        alert.AlertText,//AlertName
                                                                        alert.AlertUnits,//AlertUnits
                                                                        alert.Comments, //Comments,
                                                                        alert.Parameters //Parameters
                                                                    );
                                                    // On success the local alert takes the stored
                                                    // record's DBID, so AddAlert and later handling see
                                                    // the online ID.
                                                    if (dtAlert != null && dtAlert.DBID.ToInt64(0) > 0)
                                                    {
                                                        alert.DBID = dtAlert.DBID;
                                                    }
                                                    // The alert setting is only loaded on this online
                                                    // path; on every other path dtAlertSetting stays
                                                    // null and PlayAlertSound uses its built-in sound
                                                    // names.
                                                    dtAlertSetting = await GetAlertSetting(alert.AlertSetting);
                                                }
                                            }
                                        }
                                    }
                                }
                                // The alert is handed to the list hook before its sound is played.
                                await AddAlert(alert, pName, device);
                                await PlayAlertSound(alert, dtAlertSetting);
                                device = null;
                                sig = null;
                                dtAlertSetting = null;
                            }
                        }
                    }
                }
            }
            // Runs even when no alert was accepted, but not after the early return on closing.
            await RefreshAlertList();         
        }
        /// <summary>
        /// Notes make no sound. Severities 1 to 4 pick a built-in sound name, which is replaced by
        /// the setting's alert_sound, alert1_sound, alert2_sound or alert3_sound when that field is
        /// non-empty. For example, severity 3 with an empty alert2_sound plays "AlertHigh".
        /// </summary>
        public virtual async Task PlayAlertSound(IDTEvent alert, DTDBAlertSetting dtAlertSetting)
        {        
            if (alert == null)
            {
                return;
            }
            if (alert.Type2 != (int)DTEventType2.Note)
            {
                string alertSound = "";
                if (alert.SeverityLevel == 1)
                {
                    alertSound = "AlertLow";
                    if(dtAlertSetting!=null)
                    {
                        if((dtAlertSetting.alert_sound??"")!="")
                        {
                            alertSound = dtAlertSetting.alert_sound;
                        }
                    }
                }
                else if (alert.SeverityLevel == 2)
                {
                    alertSound = "AlertMedium";
                    if (dtAlertSetting != null)
                    {
                        if ((dtAlertSetting.alert1_sound ?? "") != "")
                        {
                            alertSound = dtAlertSetting.alert1_sound;
                        }
                    }
                }
                else if (alert.SeverityLevel == 3)
                {
                    alertSound = "AlertHigh";
                    if (dtAlertSetting != null)
                    {
                        if ((dtAlertSetting.alert2_sound ?? "") != "")
                        {
                            alertSound = dtAlertSetting.alert2_sound;
                        }
                    }
                }
                else if (alert.SeverityLevel == 4)
                {
                    alertSound = "AlertCritical";
                    if (dtAlertSetting != null)
                    {
                        if ((dtAlertSetting.alert3_sound ?? "") != "")
                        {
                            alertSound = dtAlertSetting.alert3_sound;
                        }
                    }
                }
                // alertSound is non-empty for severities 1 to 4, so the beep plays only for other
                // severity values.
                if ((alertSound ?? "") == "")
                {
                    DTCollectBroker.PlayWavResource("AlertBeep");
                }
                else
                {
                    DTCollectBroker.PlayWavResource(alertSound);
                }
            }
        }
        /// <summary>
        /// Empty hook for subclasses; nothing in this class calls it.
        /// </summary>
        public virtual async Task CheckActiveAlerts()
        {

        }
        /// <summary>
        /// Looks in the cache first; a null cache yields null through the ?[] access. On a miss it
        /// queries online only when Cloud is enabled and the ID is positive, always passing 1 and 1
        /// as the first two arguments. It returns null when the setting is not found.
        /// </summary>
        public virtual async Task<DTDBAlertSetting> GetAlertSetting(long alert_setting)
        {            
            DTDBAlertSetting dtAlertSetting = ht_alert_settings?[alert_setting.ToString()];
            if (dtAlertSetting == null)
            {
                if (GetAppSettingInt("Cloud") > 0 && alert_setting > 0)
                {
                    dtAlertSetting = await GetAppContext().GetOnlineDataAccess().GetAlertSetting(1,1, alert_setting);
                    if (dtAlertSetting!=null)
                    {
                        if(ht_alert_settings==null)
                        {
                            ht_alert_settings = new DSHashtable<DTDBAlertSetting>();
                        }
                        ht_alert_settings[alert_setting.ToString()] = dtAlertSetting;
                    }
                }
            }
            return dtAlertSetting;
        }
        public virtual  string GetAlertValue(IDTEvent alert)
        {
            // The instance overload always uses format type 1.
            return GetAlertValue(alert, 1);
        }
        public virtual DSColor GetAlertColor(IDTEvent alert)
        {
            // The instance overload always uses format type 1.
            return GetAlertColor(alert, 1);
        }
        /// <summary>
        /// The number of decimals defaults to 3 and is replaced by the channel's "round_value"
        /// setting when that converts to 0 or more. ECG, sleep and EEG alerts, checked in that
        /// order by channel type or category, return an event name for their annotation type. Any
        /// other alert returns its value and units, e.g. 72.456 with round_value 1 and units "bpm"
        /// gives "72.5 bpm".
        /// </summary>
        public static string GetAlertValue(IDTEvent alert, int type)
        {
            int round_value = 3;
            if (alert.ChannelType > 0)
            {
                DTChCatType cat = DTChCatType.Unknown;
                int type1 = 0;
                DTDefinitions.GetChannelType1Static(alert.ChannelType, out cat, out type1);
                // A setting that is missing or does not convert gives -1 here, which keeps the
                // default of 3.
                int round_value_from_settings = DSConvert.ToInt(DTDefinitions.GetChannelSettingStatic(cat, type1, "round_value", 1), -1);
                if (round_value_from_settings >= 0)
                {
                    round_value = round_value_from_settings;
                }
            }
            if (alert.ChannelType == (int) DTAvailableChannelType.Ch_ECG || alert.ChCatType == DTChCatType.ECG)
            {
                return DTDefinitions.GetECGEventNameStatic(alert.AnnotationType);
            }
            else if (alert.ChannelType == (int)DTAvailableChannelType.ECG_StSg || alert.ChCatType == DTChCatType.Sleep)
            {
                return DTDefinitions.GetSleepEventNameStatic(alert.AnnotationType);
            }
            else if (alert.ChannelType == (int)DTAvailableChannelType.ECG_StEq || alert.ChCatType == DTChCatType.EEG)
            {
                return DTDefinitions.GetEEGEventNameStatic(alert.AnnotationType);
            }
            else
            {
                return Math.Round(alert.AlertValue,round_value) + " " + alert.AlertUnits;
            }
        }
        /// <summary>
        /// Returns DSColor.Empty for notes and for alerts that are acknowledged, finalized or
        /// confirmed. Severities 1 to 4 each get a fixed colour, and any other severity gets white.
        /// </summary>
        public static DSColor GetAlertColor(IDTEvent alert, int type)
        {
            DSColor backgroundColor = DSColor.Empty;
            if (alert.Type2 == (int)DTEventType2.Note || alert.Status == (int)DTEventStatus.Acknowledge || alert.Status == (int)DTEventStatus.Finalize || alert.Status == (int)DTEventStatus.Comfirm)
            {
                return backgroundColor;
            }
            else if (alert.SeverityLevel == 1)
            {
                backgroundColor = DSColor.GetColorFromHexa("#6dcff6");
            }
            else if (alert.SeverityLevel == 2)
            {
                backgroundColor = DSColor.GetColorFromHexa("#fff568");
            }
            else if (alert.SeverityLevel == 3)
            {
                backgroundColor = DSColor.GetColorFromHexa("#f7941d");
            }
            else if (alert.SeverityLevel == 4)
            {
                backgroundColor = DSColor.GetColorFromHexa("#f6b0ae");
            }
            else
            {
                backgroundColor = DSColor.GetColorFromHexa("#FFFFFF");
            }           
            return backgroundColor;
        }
        /// <summary>
        /// Empty hook; a subclass receives each accepted alert with the patient name and source
        /// device, which may be empty or null.
        /// </summary>
        public virtual async Task AddAlert(IDTEvent alert, string pName, DTHWCollectDevice device)
        {            
        }
        /// <summary>
        /// The default answer of false means no alert is ever filtered out as a duplicate unless a
        /// subclass overrides this.
        /// </summary>
        public virtual async Task<bool> IsAlertAlredyBeenAdded(IDTEvent alert)
        {
            return false;
        }
        /// <summary>
        /// Empty hook called at the end of each handled event.
        /// </summary>
        public virtual async Task RefreshAlertList()
        {            
        }
    }
}
