/*
 * Builds the channel layout of a DTSignal for a QSocket recording from a channel-settings object,
 * the device's stored hardware record and optional collect options. SetSFC first fills the
 * signal-level patient, measurement and hardware-option info, then validates the four frequency
 * settings. It then adds ECG, pleth, EEG and EMG channels in that order, each group growing from a
 * first channel into extra channels whose count and types depend on which setting numbers cs
 * matches. Channels go both into the signal and into a name map, the device's own map when a
 * device is given, which SetChannels2 and SetChannels3 receive next. A last pass sets data offset
 * handling on every channel from the device's data chunk size.
 */
using System;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.IO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Ctrl;
using System.Net.Sockets;
using GALRALIX.Lib.Comm;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTHWMultiQSocketConnect : DTHWMultiConnectBase2
    {
        /// <summary>
        /// Builds or refreshes the signal for a new recording: patient, measurement and hardware
        /// details first, then the ECG, pleth, EEG and EMG channels, then the further channel
        /// groups via SetChannels2 and SetChannels3. An existing sig is reused and its info objects
        /// are kept unless replacements are passed in. Returns null, with no channels added, when
        /// an enabled channel has a frequency outside 0.0001 to 10000.
        /// </summary>
        public static DTSignal SetSFC(IDSContext DSC, DTSignal sig, DTHWMultiQSocketDevice device, DTDOCollectOptServerQSocket collectOpt, DTQHWChSettings cs, DTTestType test, int test1, int test2, DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
        {
            // Passed unchanged to every SetupChannelData call here and to SetChannels2 and
            // SetChannels3, so all channel groups are set up with the same value.
            double tSignal = 300;
            // Stays 0 without a device record, and the final pass then turns offset handling off
            // on every channel.
            double dataChunkSize = 0;
            if (device?.HW != null)
            {
                dataChunkSize = device.HW.data_chunk_size;
            }

            // A reused sig keeps its existing channels, and new channels are appended after them.
            // This is why the extra ECG leads are located from sig.Size rather than from index 0.
            if (sig == null)
            {
                sig = new DTSignal();
            }

            // A passed-in info object replaces the one on the signal; otherwise the signal's
            // current one is kept.
            if (patientinfo != null)
            {
                sig.patientinfo = patientinfo;
            }

            // Created only when still missing, so the writes below never meet a null info object.
            if (sig.patientinfo == null)
            {
                sig.patientinfo = new DTPatientInfo();
            }

            // Same rule as for patientinfo: replace when given, otherwise keep the existing
            // object.
            if (measurementinfo != null)
            {
                sig.measurementinfo = measurementinfo;
            }

            if (sig.measurementinfo == null)
            {
                sig.measurementinfo = new DTMeasurementInfo();
            }

            // signalinfo is never taken from the caller, only created when absent, because its
            // date is written just below.
            if (sig.signalinfo == null)
            {
                sig.signalinfo = new DTSignalInfo();
            }

            // Defaults apply when neither a device nor collect options are given. When both are
            // present, the device wins here.
            sig.measurementinfo.hw = DTHWType.ServerQSocket;
            // hw1 defaults to 1 and the serial to an empty string, and a device or collect options
            // then overwrite them.
            sig.measurementinfo.hw1 = 1;
            sig.measurementinfo.hw_sn = "";
            if (device != null)
            {
                // The hardware number stored on the device record is cast straight to DTHWType.
                sig.measurementinfo.hw = (DTHWType)device.HW.hardware;
                sig.measurementinfo.hw1 = device.HW.device_type1;
                sig.measurementinfo.hw_sn = device.HW.hw_sn;
            }
            else if (collectOpt != null)
            {
                // With options but no device, the serial stays empty, because collectOpt supplies
                // none.
                sig.measurementinfo.hw = collectOpt.DeviceType;
                sig.measurementinfo.hw1 = collectOpt.DeviceType1;
            }

            // The test codes are narrowed to bytes in an unchecked cast, so a value above 255
            // wraps around; for example, 300 is stored as 44.
            sig.measurementinfo.IsNew = true;
            sig.measurementinfo.test = test;
            sig.measurementinfo.test1 = (byte)test1;
            sig.measurementinfo.test2 = (byte)test2;

            // The same three test codes are also kept on the signal itself, not only on its
            // measurement info.
            sig.test = test;
            sig.test1 = (byte)test1;
            sig.test2 = (byte)test2;

            // The local time is read once and copied into measurementinfo, so both objects carry
            // exactly the same timestamp and mode.
            sig.signalinfo.date = DateTime.Now;
            sig.signalinfo.datetime_mode = 1;

            sig.measurementinfo.date = sig.signalinfo.date;
            sig.measurementinfo.datetime_mode = 1;

            // defs is used only further down to build the names of the extra EEG channels.
            DTDefinitions defs = DTDefinitions.G(MivoNexContext.Global);

            if (param != null)
            {
                // Only non-empty values overwrite a field, so values already on a reused
                // measurementinfo survive a missing or blank key.
                if ((param["patientcondition"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.patientcondition = param["patientcondition"]?.ToString() ?? "";
                }
                if ((param["patientcondition1"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.patientcondition1 = param["patientcondition1"]?.ToString() ?? "";
                }
                if ((param["whenisdone"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.whenisdone = param["whenisdone"]?.ToString() ?? "";
                }
                if ((param["medicaments"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.medicaments = param["medicaments"]?.ToString() ?? "";
                }
                if ((param["symptoms"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.symptoms = param["symptoms"]?.ToString() ?? "";
                }
                // The keys are checked one at a time, so a param table that holds only some of
                // these keys updates only those fields.
                if ((param["collectoptions"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.collectoptions = param["collectoptions"]?.ToString() ?? "";
                }
                // A hwoptions value from param becomes the base string that is parsed and merged
                // just below, so device values can still overwrite its keys.
                if ((param["hwoptions"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.hwoptions = param["hwoptions"]?.ToString() ?? "";
                }
                if ((param["testprocedure"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.testprocedure = param["testprocedure"]?.ToString() ?? "";
                }
            }

            // Existing hwoptions are parsed and merged rather than replaced. The device's version
            // and serial are written in, and a non-empty hw_sw from the device configuration takes
            // precedence over hw_version.
            DSHashtable hwOpt = DSHashtable.FromString(sig.measurementinfo.hwoptions ?? "", "&", "=");
            // An unparsable or empty string still yields a usable table, so the merge below never
            // works on null.
            if (hwOpt == null)
            {
                hwOpt = new DSHashtable();
            }
            if (device?.HW != null)
            {
                // Device values always replace these two keys. For example, a param string
                // "hw_sn=A&x=1" keeps x=1 but takes hw_sn from the device record.
                hwOpt["hw_sw"] = device.HW.hw_version;
                hwOpt["hw_sn"] = device.HW.hw_sn;
                if ((device.HW.configuration ?? "") != "")
                {
                    // The configuration string is parsed here and again, separately, in each
                    // channel block that needs filter settings.
                    DSHashtable cfg = DSHashtable.FromString(device.HW.configuration, "&", "=");
                    // A blank or missing key in the configuration leaves the value set above
                    // unchanged. hw_hw is written only from the configuration, so an earlier hw_hw
                    // in hwoptions survives when the configuration lacks it.
                    if ((cfg["hw_sw"]?.ToString() ?? "") != "")
                    {
                        hwOpt["hw_sw"] = cfg["hw_sw"]?.ToString() ?? "";
                    }
                    if ((cfg["hw_hw"]?.ToString() ?? "") != "")
                    {
                        hwOpt["hw_hw"] = cfg["hw_hw"]?.ToString() ?? "";
                    }
                }
            }


            // Written back as a '&'/'=' string so that the merged keys persist with the
            // measurement.
            sig.measurementinfo.hwoptions = DSEnumerableExtension.ToString(hwOpt, "&", "=", false);

            // Without a device the primary ECG type is 2.
            int ecg_primary_type = 2;
            if (device != null)
            {
                ecg_primary_type = device.ecg_primary_type;
            }
            // Values below 2 are raised to 2. The lead blocks below rely on the primary type being
            // one of the real lead types, 2 or higher.
            if (ecg_primary_type < 2) ecg_primary_type = 2;

            if (device != null)
            {
                // Cleared so no channel map from a previous recording carries over. The same map
                // is filled again below through channels.
                device.channels_info.Clear();
            }

            // Each channel is validated only when its setting is above 0. Both bounds are
            // inclusive, so 0.0001 and 10000 themselves pass.
            if (cs.c > 0)
            {
                // On this early return the signal's info objects have already been updated and the
                // device's channel map cleared. For example, cs.c of 1 with cs.f of 0 returns null
                // here.
                if (cs.f < 0.0001 || cs.f > 10000) return null;
            }
            if (cs.c1 > 0)
            {
                if (cs.f1 < 0.0001 || cs.f1 > 10000) return null;
            }
            if (cs.c2 > 0)
            {
                if (cs.f2 < 0.0001 || cs.f2 > 10000) return null;
            }
            if (cs.c3 > 0)
            {
                if (cs.f3 < 0.0001 || cs.f3 > 10000) return null;
            }

            // Setting 2 is folded into 1 only after validation, so the frequency check still sees
            // the value that was passed in.
            if (cs.c == 2) cs.c = 1;

            // These hold the first channel of the ECG, EEG and EMG groups. The extra channels of
            // each group copy their sampling, scaling and display settings from it.
            DTChannel ch_ecg1 = null;
            DTChannel ch_eeg1 = null;
            DTChannel ch_emg1 = null;
            // Without a device a local map is used, so AddChannel and the SetChannels calls always
            // have a map, though its entries exist only for the length of this call.
            DSHashtableChannel channels = null;
            if (device != null)
            {
                channels = device.channels_info.channel;
            }
            else
            {
                channels = new DSHashtableChannel();
            }
            // ch_prefix stays 0 for the whole method and is passed unchanged to every AddChannel
            // and SetChannels call.
            int ch_prefix = 0;
            #region ECG
            // The ECG channel is created only when cs.IsCh reports a match for this list, and the
            // same list is handed to SetCh to configure it.
            int[] ecg_channel_numbers = new[]
            {
                    1, 4, 6, 8, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 124, 114, 115, 116, 117
                };
            if (cs.IsCh(ecg_channel_numbers))
            {
                var ch_ecg = new DTChannel();
                cs.SetCh(ch_ecg, ecg_channel_numbers);

                // The first channel of the group is set up with zero invalid values. The extra
                // leads later copy whatever values ch_ecg1 holds at that point.
                SetupChannelData(ch_ecg, dataChunkSize, tSignal, 0, 0, 0);
                ch_ecg.ch_cattype = DTChCatType.ECG;
                // Set here from the primary type, then set again after the extra leads are added.
                ch_ecg.ch_type1 = ecg_primary_type;
                // The vertical axis starts at -5.0 in millivolts, and the extra leads copy this
                // start and label.
                ch_ecg.VStart = -5.0;
                ch_ecg.VLabel = "mv";
                DTQHWChannelTools.SetChBitECG(ch_ecg);
                ch_ecg.XStart = 0;
                // The sample period in seconds. For example, 500 Hz gives 0.002.
                ch_ecg.XStep = 1.0 / ch_ecg.frequency;
                ch_ecg.XLabel = "s";
                ch_ecg.zoom_min = 0.8;
                ch_ecg.view_type = 5;

                // filter info
                if (device != null && device.HW != null)
                {
                    if ((device.HW.configuration ?? "") != "")
                    {
                        DSHashtable cfg = DSHashtable.FromString(device.HW.configuration, "&", "=");
                        // Filter details are appended to any existing param with an '&' separator.
                        // A missing configuration key yields an empty value after the '='.
                        if ((ch_ecg.param ?? "") != "")
                        {
                            ch_ecg.param += "&";
                        }
                        // If the configuration has none of the three keys, the appended text is
                        // "LPFilter=&HPFilter=&NotchFilter=".
                        ch_ecg.param += "LPFilter=" + cfg["cg0_ECG_LPF"]?.ToString() + "&HPFilter=" + cfg["cg0_ECG_HPF"]?.ToString() + "&NotchFilter=" + cfg["cg0_ECG_PF"]?.ToString();
                        ch_ecg.filters_high_pass = DTQHWProtocol.GetECG_HPF(DSConvert.ToInt(cfg["cg0_ECG_HPF"]));
                        ch_ecg.filters_low_pass = DTQHWProtocol.GetECG_LPF(DSConvert.ToInt(cfg["cg0_ECG_LPF"]));
                        ch_ecg.filters_notch = DTQHWProtocol.GetPowerFilter(DSConvert.ToInt(cfg["cg0_ECG_PF"]));
                    }
                }

                // AddChannel's return value replaces the local, and ch_ecg1 keeps that returned
                // instance, so the extra leads copy from the channel that is actually held in the
                // signal.
                ch_ecg = AddChannel(ch_ecg, "ecg", sig, channels, ch_prefix);
                ch_ecg1 = ch_ecg;
                // The ECG channel becomes the primary channel by default. "ecg_I" may be moved to
                // another lead below.
                if (channels != null) channels["primary"] = ch_ecg;
                // At this point "primary" and "ecg_I" both point at the same channel.
                if (channels != null) channels["ecg_I"] = ch_ecg;
            }

            #endregion

            #region ECG more leads
            // Setting 16 matches here but leaves the count at 1, so no extra lead is added and
            // none of the type blocks below match; the primary stays alone.
            if (cs.IsCh(new[] { 16, 17, 18, 19, 20, 21, 22, 23, 24, 26, 27 }))
            {
                // Index of the last channel in sig before any extra lead is added. The extra leads
                // get indexes sig_counter + 1 onward, and the blocks below find them by those
                // offsets. Every number in this list is also in ecg_channel_numbers, so ch_ecg1 is
                // set when this block runs.
                int sig_counter = (int)(sig.Size - 1);
                // With a count of 1 the loop body never runs.
                int extra_ch_count = 1;

                // This check can only set the count to 1, and the checks after it can still raise
                // it.
                if (cs.IsCh(new[] { 16, 1, 4, 6, 8, 25, 28, 29, 30, 124, 114, 115, 116, 117 }))
                {
                    extra_ch_count = 1;
                }
                // These checks are not exclusive; when several setting numbers match, the last one
                // wins. extra_ch_count counts the primary lead too, so the loop adds one channel
                // fewer. For example, setting 20 gives 12 leads in total: the primary plus 11
                // added channels.
                if (cs.IsCh(new[] { 17, 21, 26 }))
                {
                    extra_ch_count = 3;
                }
                if (cs.IsCh(new[] { 18, 22 }))
                {
                    extra_ch_count = 4;
                }
                if (cs.IsCh(new[] { 19, 23 }))
                {
                    extra_ch_count = 5;
                }
                if (cs.IsCh(new[] { 20, 24, 27 }))
                {
                    extra_ch_count = 12;
                }

                // The loop adds extra_ch_count - 1 channels. For example, a count of 3 adds two
                // channels, named "ecg1" and "ecg2", at positions sig_counter + 1 and sig_counter
                // + 2.
                for (int channel_counter = 1; channel_counter < extra_ch_count; channel_counter++)
                {
                    // Extra leads copy the primary's sampling, scaling, display and filter
                    // settings, so all leads line up on the same time axis.
                    DTChannel sig_ch = new DTChannel { frequency = ch_ecg1.frequency, DataType = ch_ecg1.DataType, group = ch_ecg1.group};
                    // The extra lead takes its invalid value and range from ch_ecg1, not the zeros
                    // the first channel was given.
                    SetupChannelData(sig_ch, dataChunkSize, tSignal, ch_ecg1.invalid_value, ch_ecg1.invalid_min, ch_ecg1.invalid_max);
                    sig_ch.ch_cattype = ch_ecg1.ch_cattype;
                    // This is a placeholder type (21, 22, ...). The blocks below overwrite it with
                    // the real lead type by position.
                    sig_ch.ch_type1 = 20 + channel_counter;
                    // Marks the derived leads, as opposed to the primary channel, which keeps the
                    // default level.
                    sig_ch.hwremote_level = 2;
                    sig_ch.VStart = ch_ecg1.VStart;
                    sig_ch.VStep = ch_ecg1.VStep;
                    sig_ch.VLabel = ch_ecg1.VLabel;
                    sig_ch.Min = ch_ecg1.Min;
                    sig_ch.Max = ch_ecg1.Max;
                    sig_ch.XStart = ch_ecg1.XStart;
                    sig_ch.XStep = ch_ecg1.XStep;
                    sig_ch.XLabel = ch_ecg1.XLabel;
                    sig_ch.view_type = ch_ecg1.view_type;
                    sig_ch.zoom_min = ch_ecg1.zoom_min;

                    // The param string is shared as is, so every extra lead carries the same
                    // filter text as the primary.
                    sig_ch.param = ch_ecg1.param;
                    sig_ch.filters_low_pass = ch_ecg1.filters_low_pass;
                    sig_ch.filters_high_pass = ch_ecg1.filters_high_pass;
                    sig_ch.filters_notch = ch_ecg1.filters_notch;
                    sig_ch.sensor_type = ch_ecg1.sensor_type;

                    // The returned channel is not kept, so later code reaches each lead only by
                    // its position from sig_counter.
                    AddChannel(sig_ch, "ecg" + channel_counter.ToString(), sig, channels, ch_prefix);
                }

                // Set again because the lead blocks below compare against ecg_primary_type. Any
                // lead type equal to the primary's is swapped to 2, so no type appears twice.
                ch_ecg1.ch_type1 = ecg_primary_type;
                // "ecg_I" is reset to the primary before the lead blocks run, and an else branch
                // below may move it to the first extra channel.
                if (channels != null) channels["ecg_I"] = ch_ecg1;

                if (cs.IsCh(new[] { 17, 21, 26 }))
                {
                    // When the primary already has this lead's type, the slot takes type 2
                    // instead. "ecg_I" is then pointed at the first extra channel, which is where
                    // the type-2 lead ends up in that case.
                    if (ecg_primary_type != 3)
                    {
                        sig.GetChannel(sig_counter + 1).ch_type1 = 3;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 1).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 4)
                    {
                        sig.GetChannel(sig_counter + 2).ch_type1 = 4;
                        // These leads are put in a separate group, offset by 20 from the primary's
                        // group.
                        sig.GetChannel(sig_counter + 2).group = ch_ecg1.group + 20;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 2).ch_type1 = 2;
                    }
                }

                // Four leads in total: slots +1, +2 and +3 take types 3, 8 and 4, and only the
                // type-4 slot moves to the offset group. With primary type 2 nothing is swapped,
                // and "ecg_I" stays on the primary.
                if (cs.IsCh(new[] { 18, 22 }))
                {
                    // With primary type 3, slot +1 takes type 2 and "ecg_I" moves to it.
                    if (ecg_primary_type != 3)
                    {
                        sig.GetChannel(sig_counter + 1).ch_type1 = 3;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 1).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 8)
                    {
                        sig.GetChannel(sig_counter + 2).ch_type1 = 8;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 2).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 4)
                    {
                        sig.GetChannel(sig_counter + 3).ch_type1 = 4;
                        sig.GetChannel(sig_counter + 3).group = ch_ecg1.group + 20;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 3).ch_type1 = 2;
                    }
                }

                // Five leads in total: slots +1 to +4 take types 3, 8, 9 and 4, and only the
                // type-4 slot joins the offset group.
                if (cs.IsCh(new[] { 19, 23 }))
                {
                    if (ecg_primary_type != 3)
                    {
                        sig.GetChannel(sig_counter + 1).ch_type1 = 3;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 1).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 8)
                    {
                        sig.GetChannel(sig_counter + 2).ch_type1 = 8;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 2).ch_type1 = 2;
                    }
                    // The slot positions are fixed whatever the primary type is, so a swap changes
                    // only the type of one slot and never shifts the others.
                    if (ecg_primary_type != 9)
                    {
                        sig.GetChannel(sig_counter + 3).ch_type1 = 9;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 3).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 4)
                    {
                        sig.GetChannel(sig_counter + 4).ch_type1 = 4;
                        sig.GetChannel(sig_counter + 4).group = ch_ecg1.group + 20;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 4).ch_type1 = 2;
                    }
                }

                // Twelve leads in total: slots +1 to +11 take types 3, 8, 9, 10, 11, 12, 13, 4, 7,
                // 6 and 5. The last four of these slots move to the offset group.
                if (cs.IsCh(new[] { 20, 24, 27 }))
                {
                    if (ecg_primary_type != 3)
                    {
                        sig.GetChannel(sig_counter + 1).ch_type1 = 3;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 1).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 8)
                    {
                        sig.GetChannel(sig_counter + 2).ch_type1 = 8;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 2).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 9)
                    {
                        sig.GetChannel(sig_counter + 3).ch_type1 = 9;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 3).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 10)
                    {
                        sig.GetChannel(sig_counter + 4).ch_type1 = 10;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 4).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 11)
                    {
                        sig.GetChannel(sig_counter + 5).ch_type1 = 11;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 5).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 12)
                    {
                        sig.GetChannel(sig_counter + 6).ch_type1 = 12;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 6).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 13)
                    {
                        sig.GetChannel(sig_counter + 7).ch_type1 = 13;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 7).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 4)
                    {
                        sig.GetChannel(sig_counter + 8).ch_type1 = 4;
                        sig.GetChannel(sig_counter + 8).group = ch_ecg1.group + 20;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 8).ch_type1 = 2;
                    }
                    if (ecg_primary_type != 7)
                    {
                        sig.GetChannel(sig_counter + 9).ch_type1 = 7;
                        sig.GetChannel(sig_counter + 9).group = ch_ecg1.group + 20;
                        // These three leads are also shown with view type 3 rather than the
                        // primary's view type.
                        sig.GetChannel(sig_counter + 9).view_type = 3;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 9).ch_type1 = 2;
                    }
                    // For example, with primary type 6, slot +10 becomes type 2 and keeps the
                    // primary's group and view type, since only the non-swapped branch changes
                    // them.
                    if (ecg_primary_type != 6)
                    {
                        sig.GetChannel(sig_counter + 10).ch_type1 = 6;
                        sig.GetChannel(sig_counter + 10).group = ch_ecg1.group + 20;
                        sig.GetChannel(sig_counter + 10).view_type = 3;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 10).ch_type1 = 2;
                    }
                    // With primary type 5, slot +11 becomes type 2 and keeps the primary's group
                    // and view type.
                    if (ecg_primary_type != 5)
                    {
                        sig.GetChannel(sig_counter + 11).ch_type1 = 5;
                        sig.GetChannel(sig_counter + 11).group = ch_ecg1.group + 20;
                        sig.GetChannel(sig_counter + 11).view_type = 3;
                    }
                    else
                    {
                        if (channels != null) channels["ecg_I"] = sig.GetChannel(sig_counter + 1);
                        sig.GetChannel(sig_counter + 11).ch_type1 = 2;
                    }
                }
            }
            #endregion
            #region Pleath
            // A pleth channel needs both the collect options, when given, and IsDeviceSetting for
            // "chPPG" to allow it.
            if (collectOpt == null || collectOpt.chPPG > 0)
            {
                if (IsDeviceSetting(device, "chPPG"))
                {
                    #region Pleath
                    // Setting numbers 2 and 7 appear in this list but not in the ECG list, so
                    // these settings can produce a pleth channel with no ECG channel before it.
                    int[] ch_pl_channel_numbers = new[]
                    {
                        4, 2, 6, 7, 8, 21, 22, 23, 24, 25, 26, 27, 28,
                        29, 30, 124, 114, 115, 116, 117
                    };
                    if (cs.IsCh(ch_pl_channel_numbers))
                    {
                        var ch_pl = new DTChannel();
                        cs.SetCh(ch_pl, ch_pl_channel_numbers);

                        SetupChannelData(ch_pl, dataChunkSize, tSignal, 0, 0, 0);
                        ch_pl.ch_cattype = DTChCatType.PL;
                        // Pleth uses type 1 with an axis starting at 0 and no unit label.
                        ch_pl.ch_type1 = 1;
                        ch_pl.VStart = 0;
                        ch_pl.VLabel = "";
                        DTQHWChannelTools.SetChBitPPG(ch_pl);
                        ch_pl.XStart = 0;
                        ch_pl.XStep = 1.0 / ch_pl.frequency;
                        ch_pl.XLabel = "s";
                        ch_pl.view_type = 5;

                        if (device != null && device.HW != null)
                        {
                            if ((device.HW.configuration ?? "") != "")
                            {
                                DSHashtable cfg = DSHashtable.FromString(device.HW.configuration, "&", "=");
                                if ((ch_pl.param ?? "") != "")
                                {
                                    ch_pl.param += "&";
                                }
                                // The param text names the sensor type and notch filter, while the
                                // high- and low-pass fields are still filled from their own
                                // configuration keys.
                                ch_pl.param += "SensorType=" + cfg["cg0_PPG_SensorType"]?.ToString() + "&NotchFilter=" + cfg["cg0_PPG_PF"]?.ToString();
                                ch_pl.filters_high_pass = DTQHWProtocol.GetPPG_HPF(DSConvert.ToInt(cfg["cg0_PPG_HPF"]));
                                ch_pl.filters_low_pass = DTQHWProtocol.GetPPG_LPF(DSConvert.ToInt(cfg["cg0_PPG_LPF"]));
                                ch_pl.filters_notch = DTQHWProtocol.GetPowerFilter(DSConvert.ToInt(cfg["cg0_PPG_PF"]));
                                // For example, a device ppg_type of 3 is used even when the
                                // configuration names a different sensor type; a value of 0 or
                                // below falls back to the configuration.
                                if (device != null && device.ppg_type > 0)
                                {
                                    // A PPG type set on the device takes precedence over the
                                    // sensor type in the configuration.
                                    ch_pl.sensor_type = device.ppg_type;
                                }
                                else
                                {
                                    ch_pl.sensor_type = DSConvert.ToInt(cfg["cg0_PPG_SensorType"]);
                                }
                            }
                        }

                        // Pleth has a single channel, and no template for extra channels is kept.
                        ch_pl = AddChannel(ch_pl, "pl", sig, channels, ch_prefix);
                    }

                    #endregion
                }
            }
            #endregion

            // Unlike the measurement info above, collectOpt overrides the device here for h and
            // h1. These values only steer the EEG and EMG type lookups.
            DTHWType h = DTHWType.Unknown;
            if (device?.HW != null)
            {
                h = (DTHWType)device.HW.hardware;
            }
            if (collectOpt != null)
            {
                h = (DTHWType)collectOpt.DeviceType;
            }
            int h1 = 1;
            if (device?.HW != null)
            {
                h1 = device.HW.device_type1;
            }
            if (collectOpt != null)
            {
                h1 = (int)collectOpt.DeviceType1;
            }
            // With a device, its eeg_type is used even when it is 0, its field default, so ms1 is
            // 1 only when neither a device nor options are given.
            int ms1 = 1;
            if (device != null)
            {
                ms1 = device.eeg_type;
            }
            else if (collectOpt != null)
            {
                ms1 = (int)collectOpt.chEEGType;
            }
            // Fixed at 1, so the EMG type lookup never depends on the device or the options.
            int ms2 = 1;
            #region EEG
            // Gated like the pleth block, by the options' chEEG and by IsDeviceSetting for
            // "chEEG".
            if (collectOpt == null || collectOpt.chEEG > 0)
            {
                if (IsDeviceSetting(device, "chEEG"))
                {
                    int[] ch_eeg_channel_numbers = new[]
                    {
                        112, 113, 114, 115, 116, 117, 124
                    };
                    if (cs.IsCh(ch_eeg_channel_numbers))
                    {
                        var ch_eeg = new DTChannel();
                        cs.SetCh(ch_eeg, ch_eeg_channel_numbers);

                        SetupChannelData(ch_eeg, dataChunkSize, tSignal, 0, 0, 0);
                        // Index 0 requests the type of the first EEG channel. Only Item2 and the
                        // two reference items of the returned tuple are used here.
                        var ch_eeg_type = DTQHWChannelTools.GetEEGChType(cs.GetChs(ch_eeg_channel_numbers), h, h1, ms1, 0);
                        ch_eeg.ch_cattype = DTChCatType.EEG;
                        ch_eeg.ch_type1 = ch_eeg_type.Item2;
                        ch_eeg.channel_type_ref1 = ch_eeg_type.Item4;
                        ch_eeg.channel_type_ref2 = ch_eeg_type.Item5;
                        ch_eeg.VLabel = "mv";
                        DTQHWChannelTools.SetChBitEEG(ch_eeg);
                        ch_eeg.XStart = 0;
                        ch_eeg.XStep = 1.0 / ch_eeg.frequency;
                        ch_eeg.XLabel = "s";
                        // A smaller minimum zoom than ECG (0.8) or EMG (0.2).
                        ch_eeg.zoom_min = 0.05;
                        ch_eeg.view_type = 5;

                        // filter info
                        if (device != null && device.HW != null)
                        {
                            if ((device.HW.configuration ?? "") != "")
                            {
                                DSHashtable cfg = DSHashtable.FromString(device.HW.configuration, "&", "=");
                                if ((ch_eeg.param ?? "") != "")
                                {
                                    ch_eeg.param += "&";
                                }
                                ch_eeg.param += "SensorType=" + cfg["cg0_EEG_SensorType"]?.ToString() + "&LPFilter=" + cfg["cg0_EEG_LPF"]?.ToString() + "&HPFilter=" + cfg["cg0_EEG_HPF"]?.ToString() + "&NotchFilter=" + cfg["cg0_EEG_PF"]?.ToString();
                                ch_eeg.filters_high_pass = DTQHWProtocol.GetEEG_HPF(DSConvert.ToInt(cfg["cg0_EEG_HPF"]));
                                ch_eeg.filters_low_pass = DTQHWProtocol.GetEEG_LPF(DSConvert.ToInt(cfg["cg0_EEG_LPF"]));
                                ch_eeg.filters_notch = DTQHWProtocol.GetPowerFilter(DSConvert.ToInt(cfg["cg0_EEG_PF"]));

                                // As with pleth, a positive device type overrides the configured
                                // sensor type.
                                if (device != null && device.eeg_type > 0)
                                {
                                    ch_eeg.sensor_type = device.eeg_type;
                                }
                                else
                                {
                                    ch_eeg.sensor_type = DSConvert.ToInt(cfg["cg0_EEG_SensorType"]);
                                }
                            }
                        }

                        // The returned instance becomes the template for the extra EEG channels.
                        ch_eeg = AddChannel(ch_eeg, "eeg", sig, channels, ch_prefix);
                        ch_eeg1 = ch_eeg;
                    }

                    //eeg multichannels
                    if (cs.IsCh(ch_eeg_channel_numbers))
                    {
                        // As with the ECG leads, the last matching setting wins, and the count
                        // includes the first EEG channel. For example, 114 gives 23 in total, so
                        // 22 channels are added.
                        int extra_ch_count = 1;

                        // Each setting number is checked on its own, so when several match, the
                        // one checked last decides the count.
                        if (cs.IsCh(112))
                        {
                            extra_ch_count = 4;
                        }
                        if (cs.IsCh(113))
                        {
                            extra_ch_count = 3;
                        }
                        if (cs.IsCh(114))
                        {
                            extra_ch_count = 23;
                        }
                        if (cs.IsCh(115))
                        {
                            extra_ch_count = 9;
                        }
                        if (cs.IsCh(116))
                        {
                            extra_ch_count = 36;
                        }
                        if (cs.IsCh(117))
                        {
                            extra_ch_count = 68;
                        }
                        if (cs.IsCh(124))
                        {
                            extra_ch_count = 3;
                        }

                        // This uses the same IsCh check as the first EEG block, so ch_eeg1 is set
                        // whenever this loop runs. Indexes 1 to extra_ch_count - 1 are passed on
                        // to the type lookup.
                        for (int channel_counter = 1; channel_counter < extra_ch_count; channel_counter++)
                        {
                            DTChannel sig_ch = new DTChannel();
                            sig_ch.frequency = ch_eeg1.frequency;
                            sig_ch.DataType = ch_eeg1.DataType;
                            sig_ch.group = ch_eeg1.group;
                            // Like the extra ECG leads, each EEG channel takes its invalid value
                            // and range from the first channel.
                            SetupChannelData(sig_ch, dataChunkSize, tSignal, ch_eeg1.invalid_value, ch_eeg1.invalid_min, ch_eeg1.invalid_max);
                            // The channel index is passed so that each extra channel gets its own
                            // type and references from the lookup.
                            var ch_eeg_type = DTQHWChannelTools.GetEEGChType(cs.GetChs(ch_eeg_channel_numbers), h, h1, ms1, channel_counter);
                            sig_ch.ch_cattype = ch_eeg1.ch_cattype;
                            sig_ch.ch_type1 = ch_eeg_type.Item2;
                            sig_ch.channel_type_ref1 = ch_eeg_type.Item4;
                            sig_ch.channel_type_ref2 = ch_eeg_type.Item5;
                            sig_ch.hwremote_level = 2;
                            sig_ch.VStart = ch_eeg1.VStart;
                            sig_ch.VStep = ch_eeg1.VStep;
                            sig_ch.VLabel = ch_eeg1.VLabel;
                            sig_ch.Min = ch_eeg1.Min;
                            sig_ch.Max = ch_eeg1.Max;
                            sig_ch.XStart = ch_eeg1.XStart;
                            sig_ch.XStep = ch_eeg1.XStep;
                            sig_ch.XLabel = ch_eeg1.XLabel;
                            sig_ch.view_type = ch_eeg1.view_type;
                            // Outside debug mode, some channels get view type 6 instead of the
                            // primary's view type: type 20 with setting 114, type 35 with setting
                            // 115, and every channel from index 21 on.
                            if (device != null && device.DebugMode <= 0 )
                            {
                                if ((sig_ch.ch_type1 == 20) && cs.IsCh(114))
                                {
                                    sig_ch.view_type = 6;
                                }
                                if ((sig_ch.ch_type1 == 35) && cs.IsCh(115))
                                {
                                    sig_ch.view_type = 6;
                                }
                                // For example, with setting 116 the loop runs indexes 1 to 35, and
                                // indexes 21 to 35 get view type 6 outside debug mode.
                                if (channel_counter >= (21))
                                {
                                    sig_ch.view_type = 6;
                                }
                            }
                            // These types are stored as raw EEG. SetCh is applied again, the
                            // category is changed, and view type 3 is used, except in debug mode.
                            if (sig_ch.ch_type1 == 65 ||
                                sig_ch.ch_type1 == 70 ||
                                sig_ch.ch_type1 == 120 ||
                                sig_ch.ch_type1 == 136)
                            {
                                // SetCh runs again on this already set-up channel, and then the
                                // raw bit settings are applied on top of it.
                                cs.SetCh(sig_ch, ch_eeg_channel_numbers);
                                DTQHWChannelTools.SetChBitEEGraw(sig_ch);
                                sig_ch.ch_cattype = DTChCatType.EEGraw;
                                // View type 3 here replaces any 6 set just above, and debug mode
                                // then raises it to 5.
                                sig_ch.view_type = 3;
                                if (device != null && device.DebugMode > 0)
                                {
                                    sig_ch.view_type = 5;
                                }
                            }
                            // These copies come after the raw branch, so raw channels also take
                            // the first channel's zoom, filters and sensor type.
                            sig_ch.zoom_min = ch_eeg1.zoom_min;
                            sig_ch.param = ch_eeg1.param;
                            sig_ch.filters_low_pass = ch_eeg1.filters_low_pass;
                            sig_ch.filters_high_pass = ch_eeg1.filters_high_pass;
                            sig_ch.filters_notch = ch_eeg1.filters_notch;
                            sig_ch.sensor_type = ch_eeg1.sensor_type;

                            // The name is built after the category change, so raw channels are
                            // named from the EEGraw definition with its prefix stripped. For
                            // example, a name "EEG:X" becomes "eeg_X".
                            string ch_name = "eeg_" + defs.GetChannelName(sig_ch.ch_cattype, sig_ch.ch_type1)?.Replace("EEG:", "")?.Replace("EEGraw:", "");
                            // The name depends on the definition lookup, so a type without a
                            // definition yields just "eeg_".
                            sig_ch = AddChannel(sig_ch, ch_name, sig, channels, ch_prefix);
                        }
                    }
                }
            }
            #endregion
            #region EMG
            // Gated like pleth and EEG, by the options' chEMG and by IsDeviceSetting for "chEMG".
            if (collectOpt == null || collectOpt.chEMG > 0)
            {
                if (IsDeviceSetting(device, "chEMG"))
                {
                    int[] ch_emg_channel_numbers = new[]
                    {
                        112, 114, 116, 117
                    };
                    if (cs.IsCh(ch_emg_channel_numbers))
                    {
                        var ch_emg = new DTChannel();
                        cs.SetCh(ch_emg, ch_emg_channel_numbers);

                        SetupChannelData(ch_emg, dataChunkSize, tSignal, 0, 0, 0);
                        // ms2 is always 1 here, and the EMG lookup returns the type directly
                        // rather than as a tuple.
                        var ch_emg_type = DTQHWChannelTools.GetEMGChType(cs.GetChs(ch_emg_channel_numbers), h, h1, ms2, 0);
                        ch_emg.ch_cattype = DTChCatType.EMG;
                        ch_emg.ch_type1 = ch_emg_type;
                        ch_emg.VLabel = "mv";
                        DTQHWChannelTools.SetChBitEMG(ch_emg);
                        ch_emg.XStart = 0;
                        ch_emg.XStep = 1.0 / ch_emg.frequency;
                        ch_emg.XLabel = "s";
                        // The extra EMG channels later copy this zoom from ch_emg1.
                        ch_emg.zoom_min = 0.2;
                        ch_emg.view_type = 5;

                        // filter info
                        if (device != null && device.HW != null)
                        {
                            if ((device.HW.configuration ?? "") != "")
                            {
                                DSHashtable cfg = DSHashtable.FromString(device.HW.configuration, "&", "=");
                                if ((ch_emg.param ?? "") != "")
                                {
                                    ch_emg.param += "&";
                                }
                                ch_emg.param += "LPFilter=" + cfg["cg0_EMG_LPF"]?.ToString() + "&HPFilter=" + cfg["cg0_EMG_HPF"]?.ToString() + "&NotchFilter=" + cfg["cg0_EMG_PF"]?.ToString();
                                ch_emg.filters_high_pass = DTQHWProtocol.GetEMG_HPF(DSConvert.ToInt(cfg["cg0_EMG_HPF"]));
                                ch_emg.filters_low_pass = DTQHWProtocol.GetEMG_LPF(DSConvert.ToInt(cfg["cg0_EMG_LPF"]));
                                ch_emg.filters_notch = DTQHWProtocol.GetPowerFilter(DSConvert.ToInt(cfg["cg0_EMG_PF"]));
                            }
                        }

                        ch_emg = AddChannel(ch_emg, "emg", sig, channels, ch_prefix);
                        // The returned instance is kept as ch_emg1 and, at index 0 of the loop
                        // below, is changed in place.
                        ch_emg1 = ch_emg;
                    }

                    //emg multichannels
                    if (cs.IsCh(new[] {112, 114, 116, 117}))
                    {
                        // The count includes ch_emg1: 112 and 114 give 2 channels in total, and
                        // 116 and 117 give 4.
                        int extra_ch_count = 1;

                        if (cs.IsCh(112))
                        {
                            extra_ch_count = 2;
                        }
                        if (cs.IsCh(114))
                        {
                            extra_ch_count = 2;
                        }
                        if (cs.IsCh(116))
                        {
                            extra_ch_count = 4;
                        }
                        if (cs.IsCh(117))
                        {
                            extra_ch_count = 4;
                        }

                        // Unlike the EEG loop, this one starts at 0. Index 0 is ch_emg1 itself,
                        // which is already in the signal, so it is updated in place and not added
                        // again. Every number in this list is also in ch_emg_channel_numbers, so
                        // ch_emg1 is set here.
                        for (int channel_counter = 0; channel_counter < extra_ch_count; channel_counter++)
                        {
                            DTChannel sig_ch = new DTChannel();
                            if (channel_counter == 0)
                            {
                                // Index 0 works on ch_emg1 itself, and the freshly created channel
                                // is dropped.
                                sig_ch = ch_emg1;
                            }
                            else
                            {
                                sig_ch.frequency = ch_emg1.frequency;
                                sig_ch.DataType = ch_emg1.DataType;
                                sig_ch.group = ch_emg1.group;
                                SetupChannelData(sig_ch, dataChunkSize, tSignal, ch_emg1.invalid_value, ch_emg1.invalid_min, ch_emg1.invalid_max);
                                var ch_emg_type = DTQHWChannelTools.GetEMGChType(cs.GetChs(ch_emg_channel_numbers), h, h1, ms2, channel_counter);
                                // The category is copied from ch_emg1, so when ch_emg1 was turned
                                // into EEGraw at index 0, the extra channels after it start as
                                // EEGraw too.
                                sig_ch.ch_cattype = ch_emg1.ch_cattype;
                                sig_ch.ch_type1 = ch_emg_type;
                                sig_ch.hwremote_level = 2;
                                sig_ch.VStart = ch_emg1.VStart;
                                sig_ch.VStep = ch_emg1.VStep;
                                sig_ch.VLabel = ch_emg1.VLabel;
                                sig_ch.Min = ch_emg1.Min;
                                sig_ch.Max = ch_emg1.Max;
                                sig_ch.XStart = ch_emg1.XStart;
                                sig_ch.XStep = ch_emg1.XStep;
                                sig_ch.XLabel = ch_emg1.XLabel;
                                sig_ch.view_type = ch_emg1.view_type;
                                // Outside the first two EMG channels, the extra channels get view
                                // type 6.
                                if (channel_counter >= 2)
                                {
                                    sig_ch.view_type = 6;
                                }
                            }
                            // Raw-type EMG channels are recategorised as EEGraw. This can also
                            // apply to ch_emg1 at index 0.
                            if (sig_ch.ch_type1 == 65 ||
                                sig_ch.ch_type1 == 70)
                            {
                                // Unlike the EEG branch, the view type is not forced to 3 here; it
                                // is changed only in debug mode.
                                cs.SetCh(sig_ch, ch_emg_channel_numbers);
                                DTQHWChannelTools.SetChBitEEGraw(sig_ch);
                                sig_ch.ch_cattype = DTChCatType.EEGraw;
                                if (device != null && device.DebugMode > 0)
                                {
                                    sig_ch.view_type = 5;
                                }
                            }
                            // For index 0 these assignments copy ch_emg1 onto itself, so nothing
                            // changes.
                            sig_ch.zoom_min = ch_emg1.zoom_min;
                            sig_ch.param = ch_emg1.param;
                            sig_ch.filters_low_pass = ch_emg1.filters_low_pass;
                            sig_ch.filters_high_pass = ch_emg1.filters_high_pass;
                            sig_ch.filters_notch = ch_emg1.filters_notch;
                            sig_ch.sensor_type = ch_emg1.sensor_type;

                            if (channel_counter > 0)
                            {
                                // Only the extra channels are added, named "emg1" up to "emg3".
                                sig_ch = AddChannel(sig_ch, "emg" + channel_counter.ToString(), sig, channels, ch_prefix);
                            }
                        }
                    }
                }
            }
            #endregion

            // The first channel serves as the template for the axis settings in the later groups.
            // When the signal has no channels yet, a bare template with a seconds axis is used
            // instead.
            DTChannel ch_tmp = sig.GetChannel(0);
            // With a reused signal, index 0 can be a channel from before this call rather than one
            // added here.
            if (ch_tmp == null)
            {
                ch_tmp = new DTChannel();
                ch_tmp.XLabel = "s";
                ch_tmp.XStart = 0;
            }
            // Both calls get the same map, prefix, template, tSignal and dataChunkSize that the
            // groups above used, and SetChannels2 runs before SetChannels3.
            SetChannels2(DSC, sig, device, collectOpt, channels, cs, ch_prefix, ch_tmp, test, test1, param, patientinfo, measurementinfo, tSignal, dataChunkSize);
            SetChannels3(DSC, sig, device, collectOpt, channels, cs, ch_prefix, ch_tmp, test, test1, param, patientinfo, measurementinfo, tSignal, dataChunkSize);

            // When no group claimed "primary", the first channel in the signal takes that role.
            if ((device != null) && (device.channels_info.channel["primary"] == null) && (sig != null) && (sig.Size > 0))
            {
                // Without a device there is no fallback, because only the device's map is checked
                // and filled here.
                device.channels_info.channel["primary"] = sig.GetChannel(0);
            }

            // remove data offset
            if ((sig != null) && (sig.GetChannelCount() > 0))
            {
                // Every channel in the signal is visited, including any that were there before
                // this call, and channels without a data object are skipped.
                for (int ch_i = 0; ch_i < sig.GetChannelCount(); ch_i++)
                {
                    if ((sig.GetChannel(ch_i) != null) && (sig.GetChannel(ch_i).data != null))
                    {
                        // Offset handling is enabled only when the device reports a positive data
                        // chunk size, and it is turned off for every channel otherwise.
                        if (dataChunkSize <= 0)
                        {
                            sig.GetChannel(ch_i).data.offset_enable = 0;
                        }
                        else
                        {
                            sig.GetChannel(ch_i).data.offset_enable = 1;
                        }
                    }
                }
            }

            // A sig passed in is returned as the same instance, now holding the new info and
            // channels.
            return sig;
        }
    }
}
