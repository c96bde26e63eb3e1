/*
 * Raises alarm events for one device's channels and queues them on the device's pending list; a
 * separate method later moves that list into a caller's alert collection, and another attaches a
 * configured filter to a channel. DeviceConnectionLost records the value 7 on the "ecg_events"
 * channel and passes it to CheckAlert with channel type 1096. CheckAlert grades the value against
 * each matching alert setting and applies delays using timestamps kept in device.channels_info. It
 * then either calls CreateEvent or closes the previous alert and may queue a clear event.
 * CreateEvent writes the timestamps and the alert object that the next CheckAlert pass reads, so
 * the two methods share that state and must see it in this order.
 */
using System;
using System.Text;
using System.Net.Sockets;
using GALRALIX.Lib.Base.Socket;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.DB;
using System.Runtime.InteropServices;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Proc;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTHWMultiQSocketConnect : DTHWMultiConnectBase2
    {
        /* Event functions */
        public void DeviceConnectionLost(DTHWMultiQSocketDevice device, DTSignal sig)
        {
            // v is fixed at 7, so both v > 0 branches below always run.
            int v = 7;
            // Both steps index device.channels_info, so nothing is recorded or checked when the
            // device or its channel info is missing.
            if(device == null || device.channels_info == null) { return; }

            if(v > 0)
            {
                //ecg Events
                device.channels_info.last_value["ecg_events"] = v;
                // Pairs the stored value with the time it arrived, in the same ticks that
                // DSDateTime.NowTicks gives the delay checks in CheckAlert.
                device.channels_info.last_realdata_time["ecg_events"] = DSDateTime.NowTicks();
            }

            //Events
            if (v > 0)
            {
                // The same v is passed as value, minimum and maximum, so the check_min_max tests
                // in CheckAlert can only repeat the plain value test. In CheckAlert, channel type
                // 1096 with v 7 also decides whether a clear event is queued.
                CheckAlert(device, 1096, sig, device.channels_info.channel["ecg_events"], "ecg_events", v, v, v);
            }
        }

        /// <summary>
        /// Runs every alert setting on the device for this channel type. A value in a band either
        /// raises or holds back an event, depending on the delay timestamps. A value in no band
        /// resets those timestamps and closes the last alert raised for that setting.
        /// </summary>
        private void CheckAlert(DTHWMultiQSocketDevice device, int channel_type, DTSignal sig, DTChannel ch, string ch_code, double v, double vMin, double vMax)
        {
            if (device == null || device.channels_info == null) { return; }

            // With no settings list there is nothing to grade against, so nothing is raised or
            // reset.
            DSArrayList<DTDBAlertSetting> alert_settings = device.EventSettings;
            if(alert_settings == null) { return; }

            for (int j = 0; j < alert_settings.Count; j++)
            {
                DTDBAlertSetting item = alert_settings[j];
                // The setting ID becomes part of every per-setting key below ("ecg_events_12" for
                // ID 12), so settings without a positive ID are never used.
                if (item == null || item.ID <= 0 || item.channel_type != channel_type) { continue; }

                // -1 means no band has matched; any value from 0 up means an event level was
                // found.
                int alert_severeness = -1;
                // A band counts only if either of its bounds is nonzero, so 0..0 switches it off.
                // Bounds are inclusive: with alert3 at 10..20, v 15 gives Level4. vMin and vMax
                // are tested only when check_min_max is positive and they are nonzero.
                if (item.alert3_min != 0 || item.alert3_max != 0)
                {
                    if (
                        ((v >= item.alert3_min) && (v <= item.alert3_max)) ||
                        (item.check_min_max > 0 && vMin != 0 && (vMin >= item.alert3_min) && (vMin <= item.alert3_max)) ||
                        (item.check_min_max > 0 && vMax != 0 && (vMax >= item.alert3_min) && (vMax <= item.alert3_max))
                        )
                        alert_severeness = (int)DTEventAlertSeverenessLevel.Level4;
                }
                // Bands are tried from the highest level down, and each lower band is tried only
                // while no higher one has matched. With alert3 at 10..20 and alert2 at 5..30, v 25
                // gives Level3.
                if (alert_severeness < 0 && (item.alert2_min != 0 || item.alert2_max != 0))
                {
                    if (
                        ((v >= item.alert2_min) && (v <= item.alert2_max)) ||
                        (item.check_min_max > 0 && vMin != 0 && (vMin >= item.alert2_min) && (vMin <= item.alert2_max)) ||
                        (item.check_min_max > 0 && vMax != 0 && (vMax >= item.alert2_min) && (vMax <= item.alert2_max))
                        )
                        alert_severeness = (int)DTEventAlertSeverenessLevel.Level3;
                }
                if (alert_severeness < 0 && (item.alert1_min != 0 || item.alert1_max != 0))
                {
                    if (
                        ((v >= item.alert1_min) && (v <= item.alert1_max)) ||
                        (item.check_min_max > 0 && vMin != 0 && (vMin >= item.alert1_min) && (vMin <= item.alert1_max)) ||
                        (item.check_min_max > 0 && vMax != 0 && (vMax >= item.alert1_min) && (vMax <= item.alert1_max))
                        )
                        alert_severeness = (int)DTEventAlertSeverenessLevel.Level2;
                }
                if (alert_severeness < 0 && (item.alert_min != 0 || item.alert_max != 0))
                {
                    if (
                        ((v >= item.alert_min) && (v <= item.alert_max)) ||
                        (item.check_min_max > 0 && vMin != 0 && (vMin >= item.alert_min) && (vMin <= item.alert_max)) ||
                        (item.check_min_max > 0 && vMax != 0 && (vMax >= item.alert_min) && (vMax <= item.alert_max))
                        )
                        alert_severeness = (int)DTEventAlertSeverenessLevel.Level1;
                }

                // The value lists are checked after the ranges, and any list match replaces the
                // level the ranges gave, even a higher one. The search looks for v wrapped in
                // commas, so a list written ",3,7," matches v 7, but "3,7" does not.
                if (item.alert3_values != null && item.alert3_values.IsNotEmpty() && item.alert3_values.IndexOf("," + v.ToString() + ",") >= 0)
                    alert_severeness = (int)DTEventAlertSeverenessLevel.Level4;
                else if (item.alert2_values != null && item.alert2_values.IsNotEmpty() && item.alert2_values.IndexOf("," + v.ToString() + ",") >= 0)
                    alert_severeness = (int)DTEventAlertSeverenessLevel.Level3;
                else if (item.alert1_values != null && item.alert1_values.IsNotEmpty() && item.alert1_values.IndexOf("," + v.ToString() + ",") >= 0)
                    alert_severeness = (int)DTEventAlertSeverenessLevel.Level2;
                else if (item.alert_values != null && item.alert_values.IsNotEmpty() && item.alert_values.IndexOf("," + v.ToString() + ",") >= 0)
                    alert_severeness = (int)DTEventAlertSeverenessLevel.Level1;

                if (alert_severeness >= 0)
                {
                    // The channel-wide and per-setting "in band since" times are set only on the
                    // first match. They then stay put until a pass with no match sets them back to
                    // 0.
                    if (device.channels_info.last_alert_new[ch_code] <= 0)
                    {
                        device.channels_info.last_alert_new[ch_code] = DSDateTime.NowTicks();
                    }
                    if (device.channels_info.last_alert_new[(ch_code + "_" + item.ID.ToString())] <= 0)
                    {
                        device.channels_info.last_alert_new[(ch_code + "_" + item.ID.ToString())] = DSDateTime.NowTicks();
                    }

                    // last_alert is written by CreateEvent. Once an event has been raised for this
                    // setting, a next_alert_delay of 0 or less blocks any further one until the
                    // timestamp is cleared. With a delay of 60, an event raised 30 seconds ago
                    // holds this one back.
                    if (device.channels_info.last_alert[(ch_code + "_" + item.ID.ToString())] > 0)
                    {
                        if (item.next_alert_delay <= 0) { continue; }
                        if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - device.channels_info.last_alert[(ch_code + "_" + item.ID.ToString())]) < item.next_alert_delay)
                            continue;
                    }
                    // The value must have stayed in band for new_alert_delay seconds since it
                    // first entered. The start time was just set when it was 0, so the first match
                    // with a positive delay is always held back.
                    if ((device.channels_info.last_alert_new[(ch_code + "_" + item.ID.ToString())] > 0) && (item.new_alert_delay > 0))
                    {
                        if (item.new_alert_delay <= 0) { continue; }
                        if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - device.channels_info.last_alert_new[(ch_code + "_" + item.ID.ToString())]) < item.new_alert_delay)
                            continue;
                    }
                    // Reached only after both delays have allowed it. CreateEvent refreshes
                    // last_alert, which starts the next_alert_delay wait again.
                    CreateEvent(device, channel_type, sig, ch, ch_code, v, vMin, vMax, item, alert_severeness);
                }
                else
                {
                    // Out of band, so the new_alert_delay countdown starts over on the next match.
                    // The channel-wide start time is also cleared by any single setting that does
                    // not match.
                    device.channels_info.last_alert_new[ch_code] = 0;
                    device.channels_info.last_alert_new[(ch_code + "_" + item.ID.ToString())] = 0;
                    // The status of the alert last raised for this setting is changed to Closed
                    // only if it is still New or Silent.
                    if (device.channels_info.last_alert_obj[(ch_code + "_" + item.ID.ToString())] != null)
                    {
                        IDTEvent alert = (IDTEvent)device.channels_info.last_alert_obj[(ch_code + "_" + item.ID.ToString())];
                        if (alert.Status == (int)DTEventStatus.New || alert.Status == (int)DTEventStatus.Silent)
                            alert.Status = (int)DTEventStatus.Closed;
                        // The return below leaves CheckAlert entirely when the stored alert is not
                        // a DTDBAlert. That skips the rest of the settings and the reset of
                        // last_alert_obj for this one.
                        if(item != null && item.enable_clear_alert > 0)
                        { 
	                        //Add clear event
	                        if (!(alert is DTDBAlert))
	                            return;
	                        DTDBAlert alarm_event = (DTDBAlert)alert;
	                        bool skip = false;
	                        // The clear event copies the name, severity, type, mode and links of
	                        // the closed alarm, and Cat holds that alarm's ID. Unlike
	                        // CreateEvent's alarms, it is logged with Type2 Patient and status
	                        // Closed.
	                        DTDBAlert eventAlert = new DTDBAlert();
	                        eventAlert.ID = 0;
	                        eventAlert.Name = alarm_event.Name;
	                        eventAlert.Status = (int)DTEventStatus.Closed;
	                        if (item != null)
	                        {
	                            eventAlert.user = item.user;
	                            eventAlert.cuser = item.cuser;
	                            eventAlert.patient_obj = item.patient_obj;
	                        }
	                        eventAlert.CDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
	                        eventAlert.Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
	                        eventAlert.DateTimeMode = (int)DTEventDateTimeMode.Data;
	                        if (ch != null)
	                        {
	                            // Time is the channel's current length, samples times XStep; 5000
	                            // samples at 0.004 gives 20. Without a channel, it is the seconds
	                            // since device.StartTime, and it stays unset when StartTime is not
	                            // positive.
	                            eventAlert.Time = ch.GetSize(0) * ch.XStep;
	                            eventAlert.ChCatType = ch.ch_cattype;
	                        }
	                        else if (device.StartTime > 0)
	                        {
	                            eventAlert.Time = DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - device.StartTime);
	                        }
	                        eventAlert.Offset = 0.0;
	                        eventAlert.Duration = 0.0;
	                        eventAlert.SeverityLevel = alarm_event.SeverityLevel;
	                        eventAlert.Type = alarm_event.Type;
	                        eventAlert.Type1 = (int)DTEventLogType.Real;
	                        eventAlert.Type2 = (int)DTEventLogType.Patient;
	                        eventAlert.Cat = (int)alarm_event.ID;
	                        eventAlert.measurement_obj = alarm_event.measurement_obj;
	                        eventAlert.signal_obj = alarm_event.signal_obj;
	                        eventAlert.channel_obj = alarm_event.channel_obj;
	                        if (ch != null && DSConvert.ToInt64(ch.DBID, 0) > 0)
	                        {
	                            eventAlert.ChannelIndex = (int)ch.GetSize(0);
	                        }
	                        eventAlert.ChannelLog = 0;
	                        eventAlert.session_obj = null;
	                        eventAlert.Mode = alarm_event.Mode;
	                        eventAlert.ChCatType = alarm_event.ChCatType;
	                        eventAlert.ChannelType = channel_type;
	                        if (item != null)
	                        {
	                            eventAlert.AlertSetting = (int)item.ID;
	                        }
	                        eventAlert.AlertValue = v;
	                        eventAlert.AnnotationType = (int)DTAnnotationType.Unknown;
	                        // For channel types 1096, 1149 and 1150 the clear event keeps the
	                        // closed alarm's value and annotation rather than the current v. For
	                        // 1096 with v 7 over an Asystole annotation, the event is built but
	                        // never queued.
	                        if (channel_type == 1096 || channel_type == 1149 || channel_type == 1150)
	                        {
	                            eventAlert.AlertValue = alarm_event.AlertValue;
	                            eventAlert.AnnotationType = alarm_event.AnnotationType;
	                            if (channel_type == 1096 && v == 7 && alarm_event.AnnotationType == (int)DTAnnotationType.Asystole)
	                            {
	                                skip = true;
	                            }
	                        }
	                        eventAlert.AlertUnits = "";
	                        if (ch != null)
	                        {
	                            eventAlert.AlertUnits = ch.VLabel;
	                        }
	                        eventAlert.AlertText = "";
	                        eventAlert.Comments = "";
	                        eventAlert.Parameters = "";
	                        eventAlert.ID = DSConvert.Random(1, 20000);
	                        // The pending list is created on demand because UpdateDeviceAlert sets
	                        // it to null each time it takes the list.
	                        if (device.TempAlertList == null)
	                        {
	                            device.TempAlertList = new DSArrayList<IDTEvent>();
	                        }
	                        if (!skip)
	                            device.TempAlertList.Add(eventAlert);
                        }
                    }
                    // Only when new_alert_delay_clear is positive is last_alert also reset, so the
                    // next in-band value is not held back by next_alert_delay.
                    if (device.channels_info.last_alert_obj[(ch_code + "_" + item.ID.ToString())] != null && item.new_alert_delay_clear > 0)
                    {
                        device.channels_info.last_alert[(ch_code + "_" + item.ID.ToString())] = 0;
                        device.channels_info.last_alert_new[(ch_code + "_" + item.ID.ToString())] = 0;
                    }
                    // Dropping the reference means the close and the clear event happen once per
                    // alert, not on every out-of-band pass.
                    device.channels_info.last_alert_obj[(ch_code + "_" + item.ID.ToString())] = null;
                }
            }            
        }

        /// <summary>
        /// Writes the "last raised" times that CheckAlert's repeat delay reads, then builds a New
        /// alarm, or a Silent one when the setting's notification type is Silent. It queues the
        /// alarm on the device and stores it under the per-setting key so CheckAlert can later
        /// close it.
        /// </summary>
        public void CreateEvent(DTHWMultiQSocketDevice device, int channel_type, DTSignal sig, DTChannel ch, string ch_code, double v, double vMin, double vMax, DTDBAlertSetting dtAlertSetting, int severity_level)
        {
            if(device == null || device.channels_info == null) { return; }

            // The channel-wide time is written even without a setting; the per-setting time needs
            // the setting's ID for its key.
            device.channels_info.last_alert[ch_code] = DSDateTime.NowTicks();
            if (dtAlertSetting != null)
            {
                device.channels_info.last_alert[(ch_code + "_" + dtAlertSetting.ID.ToString())] = DSDateTime.NowTicks();
            }

            //New event
            DTChCatType cat_type = DTChCatType.Unknown;
            int type1 = 0;
            DTDBAlert eventAlert = new DTDBAlert();
            eventAlert.ID = 0;
            eventAlert.Name = DTDefinitions.G(DSC).GetChannelName1(channel_type, out cat_type, out type1, 1);
            eventAlert.Status = (int)DTEventStatus.New;
            if(dtAlertSetting != null && dtAlertSetting.notification_type == (int)DTEventNotification.Silent) { eventAlert.Status = (int)DTEventStatus.Silent; }
            if (dtAlertSetting != null)
            {
                eventAlert.user = dtAlertSetting.user;
                eventAlert.cuser = dtAlertSetting.cuser;
                eventAlert.patient_obj = dtAlertSetting.patient_obj;
            }
            eventAlert.CDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            eventAlert.Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            eventAlert.DateTimeMode = (int)DTEventDateTimeMode.Data;
            if (ch != null)
            {
                eventAlert.Time = ch.GetSize(0) * ch.XStep;
                // For type 1096 the event is placed 4 back in Time, and ChannelIndex below goes
                // back 4 × frequency samples. At frequency 250 that is 1000 samples, the same span
                // when XStep is 1/frequency.
                if(channel_type == 1096) { eventAlert.Time -= 4; }
                eventAlert.ChCatType = ch.ch_cattype;
            }
            else if (device.StartTime > 0)
            {
                eventAlert.Time = DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - device.StartTime);
            }
            eventAlert.Offset = 0.0;
            eventAlert.Duration = 0.0;
            eventAlert.Type = (int)DTEventType.Alarm; 
            eventAlert.SeverityLevel = severity_level;
            eventAlert.Type1 = (int)DTEventLogType.Real;
            eventAlert.Type2 = (int)DTEventLogType.Device;
            // The measurement and signal objects carry only IDs. Each stays 0 when the signal, its
            // measurement info or a DBID is missing or cannot be read as a number.
            DTDBMeasurement measurement_obj = new DTDBMeasurement();
            if(sig != null && sig.measurementinfo != null)
            {
                measurement_obj.ID = DSConvert.ToInt64(sig.measurementinfo.DBID, 0);
            }
            eventAlert.measurement_obj = measurement_obj;
            DTDBSignal signal_obj = new DTDBSignal();
            if(sig != null)
            {
                signal_obj.ID = DSConvert.ToInt64(sig.DBID, 0);
            }
            eventAlert.signal_obj = signal_obj;
            eventAlert.channel_obj = null;
            // The channel link and ChannelIndex are set only for a channel with a positive DBID;
            // otherwise channel_obj stays null.
            if(ch != null && DSConvert.ToInt64(ch.DBID, 0) > 0)
            {
                eventAlert.channel_obj = new DTDBChannel();
                eventAlert.channel_obj.ID = DSConvert.ToInt64(ch.DBID, 0);
                eventAlert.ChannelIndex = (int)ch.GetSize(0);
                if(channel_type == 1096) { eventAlert.ChannelIndex -= (int)(4.0 * ch.frequency); }
            }
            eventAlert.ChannelLog = 0;
            eventAlert.session_obj = null;
            eventAlert.Mode = (int)DTEventMode.Real;
            eventAlert.ChannelType = channel_type;
            if (dtAlertSetting != null)
            {
                eventAlert.AlertSetting = (int)dtAlertSetting.ID;
            }
            eventAlert.AlertValue = v;
            eventAlert.AlertUnits = "";
            if (ch != null)
            {
                eventAlert.AlertUnits = ch.VLabel;
            }
            eventAlert.AlertText = "";
            eventAlert.Comments = "";
            eventAlert.Parameters = "";

            // The text field numbers run one below the level: Level1 takes alert_text, Level2
            // alert1_text, Level3 alert2_text, and Level4 alert3_text.
            if(severity_level == (int)DTEventAlertSeverenessLevel.Level1)
            {
                eventAlert.AlertText = (dtAlertSetting != null ? dtAlertSetting.alert_text : null);
            }
            else if(severity_level == (int)DTEventAlertSeverenessLevel.Level2)
            {
                eventAlert.AlertText = (dtAlertSetting != null ? dtAlertSetting.alert1_text : null);
            }
            else if (severity_level == (int)DTEventAlertSeverenessLevel.Level3)
            {
                eventAlert.AlertText = (dtAlertSetting != null ? dtAlertSetting.alert2_text : null);
            }
            else if (severity_level == (int)DTEventAlertSeverenessLevel.Level4)
            {
                eventAlert.AlertText = (dtAlertSetting != null ? dtAlertSetting.alert3_text : null);
            }

            // The ID is set from DSConvert.Random after all fields are filled. The clear events
            // built in CheckAlert take it as Cat.
            eventAlert.ID = DSConvert.Random(1, 20000);
            if (device.TempAlertList == null)
            {
                device.TempAlertList = new DSArrayList<IDTEvent>();
            }
            device.TempAlertList.Add(eventAlert);
            if (dtAlertSetting != null)
            {
                // Without a setting there is no per-setting key, so CheckAlert has nothing to
                // close for this alarm.
                device.channels_info.last_alert_obj[(ch_code + "_" + dtAlertSetting.ID.ToString())] = eventAlert;
            }
        }

        /// <summary>
        /// Moves the pending alarms into alerts, leaving out any already there by the same DBID and
        /// Date or by the same Date, ChannelType and AlertSetting. The pending list is detached first, so
        /// each alarm is offered only once, even when -2 is returned. Returns the number added,
        /// with the last one added and its date as outputs.
        /// </summary>
        public int UpdateDeviceAlert(DTHWMultiQSocketDevice device, DSArrayList<IDTEvent> alerts, DSDateTime sdate, out DSDateTime alert_last_date, out IDTEvent alert_last)
        {
            alert_last_date = sdate;
            alert_last = null;
            
            // The pending list is taken and replaced with null before any check, so alarms queued
            // from now on go into a fresh list.
            DSArrayList<IDTEvent> alert_new = device.TempAlertList;
            device.TempAlertList = null;
            if (alert_new == null || alerts == null) return -2;
            int retcount = 0;
            for (int i =0; i < alert_new.Count; i++)
            {
                IDTEvent item = alert_new[i];
                // Pending items without a positive DBID are never added, and because the list was
                // already detached they are dropped for good.
                if (item == null || DSConvert.ToInt64(item.DBID, 0) <= 0) { continue; }
                int found = 0;
                // Each pending item is compared against the whole list, including items this loop
                // has just added. Two pending duplicates therefore add only one entry.
                for (int j = 0; j < alerts.Count; j++)
                {
                    if (alerts[j] != null && alerts[j] != null && alerts[j].DBID == item.DBID && alerts[j].Date == item.Date)
                    {
                        found++;
                        break;
                    }
                    if (alerts[j].Date == item.Date && alerts[j].ChannelType == item.ChannelType && alerts[j].AlertSetting == item.AlertSetting)
                    {
                        found++;
                        break;
                    }
                }
                // Only unmatched items count. alert_last_date and alert_last keep sdate and null
                // when nothing is added.
                if (found == 0)
                {
                    retcount++;
                    alerts.Add(item);
                    alert_last_date = item.Date;
                    alert_last = item;
                }
            }
            return retcount;
        }

        /// <summary>
        /// Looks up the "filter1_type" setting for the channel's category and type1. A value of 0,
        /// or one that cannot be read as a number, leaves the channel and the device unchanged.
        /// </summary>
        public static void SetFilters(IDSContext DSC, DTChannel chE, DTHWMultiQSocketDevice device, string ch_code)
        {
            IDTQFilter filter1 = null;
            if(chE == null || device == null) { return; }
            int filter1_type = DSConvert.ToInt(DTDefinitions.G(DSC).GetChannelSetting(chE.ch_cattype, chE.ch_type1, "filter1_type", 1), 0);
            if (filter1_type > 0)
            {
                string filters = DSConvert.GetString(DTDefinitions.G(DSC).GetChannelSetting(chE.ch_cattype, chE.ch_type1, "filter1_settings", 1));
                // DTQFilterCreator builds the filter from its type, the "filter1_settings" text
                // and the channel. A null result also leaves everything unchanged.
                filter1 = DTQFilterCreator.GetFilter(filter1_type, filters, chE);
                if (filter1 != null)
                {
                    if(device.filters == null) { device.filters = new DSHashtable<IDTQFilter>(); }
                    // The key is built from category and type1, not from ch_code: category 3 with
                    // type1 12 gives "ch:3,12:filter1". Two channels of the same kind share one
                    // entry, and the later call replaces the earlier filter.
                    device.filters["ch:" + ((int)chE.ch_cattype).ToString() + "," + chE.ch_type1.ToString() + ":filter1"] = filter1;
                    // The channel records the type and settings only after a filter was actually
                    // stored. Its fields therefore always describe the filter held on the device.
                    chE.filter1_type = filter1_type;
                    chE.filter1_settings = filters;
                }
            }
        }
    }
}
