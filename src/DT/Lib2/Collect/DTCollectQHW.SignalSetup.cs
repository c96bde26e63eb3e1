/*
 * Fills a signal object for a QHW-family acquisition and builds its channel list from the channel
 * settings cs and the per-modality counts in collectOpt. It first stamps patient and measurement
 * records, device identifiers, test codes and a shared timestamp, merges non-empty caller
 * parameters and rewrites the hardware-options string. Then ECG, PPG, EEG, EMG, respiration, PVR,
 * Doppler and bio-impedance blocks each add channels through AddChannel into sig and into a
 * name-keyed table, which is the device's channels_info.channel when a device is given, so later
 * code can look up slots such as "primary", "ecg_I" or "respiration". Multi-lead ECG, EEG and EMG
 * channels are cloned from the first channel of their kind. SetChannels2 through SetChannels5 then
 * run in that order on the same state, and a final fallback points "primary" at channel 0.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Base;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib;
using GALRALIX.Lib.Files;
using GALRALIX.Lib.Utils;
using GALRALIX.Data;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Signal;
using System;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTCollectQHW : DTCollectBase2
    {
        /// <summary>
        /// Returns the same sig when one is passed, otherwise a new DTSignal, after filling it.
        /// device, collectOpt and cs are dereferenced unconditionally (device.DeviceType,
        /// collectOpt.chECG, cs.IsCh), so callers must supply all three. param and patientinfo may
        /// be null. Channel order in sig follows the block order below: RR, ECG and its leads, PPG,
        /// EEG, EMG, respiration, PVR, Doppler, bio-impedance, then whatever SetChannels2..5 add.
        /// The lead relabelling and the final "primary" fallback both rely on this order.
        /// </summary>
        static public DTSignal SetSFC(DTSignal sig, DTQHWDevice device, DTDOCollectOptQHW collectOpt, DTQHWChSettings cs, DTTestType test, int test1, int test2, GALRALIX.Lib.Utils.DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
        {
            // Every channel's data is prepared through SetupChannelData with this start of 0 and
            // duration of 300. The same pair is also forwarded to SetChannels2..5, so all channels
            // share one time frame.
            double size_duration = 300;
            double start_time = 0;

            // When sig is null a fresh signal is created, and the null guards below then give it
            // empty info records. This lets callers pass null and still get a fully populated
            // signal back.
            if (sig == null)
            {
                sig = new DTSignal();
            }

            // A non-null patientinfo or measurementinfo argument replaces what sig already holds.
            // A null argument keeps the existing record, and a new empty one is created only when
            // sig has none. Every field written below therefore lands on whichever record survives
            // this step.
            if (patientinfo != null)
            {
                sig.patientinfo = patientinfo;
            }
            if (sig.patientinfo == null)
            {
                sig.patientinfo = new DTPatientInfo();
            }
            if (measurementinfo != null)
            {
                sig.measurementinfo = measurementinfo;
            }
            if (sig.measurementinfo == null)
            {
                sig.measurementinfo = new DTMeasurementInfo();
            }
            if (sig.signalinfo == null)
            {
                sig.signalinfo = new DTSignalInfo();
            }
            // Device identity and test codes go into the measurement record. The three test codes
            // are also copied onto sig itself, so both places report the same test, test1 and
            // test2.
            sig.measurementinfo.hw = device.DeviceType;
            sig.measurementinfo.hw1 = device.DeviceType1;
            sig.measurementinfo.hw_sn = device.hwSN;
            sig.measurementinfo.IsNew = true;
            sig.measurementinfo.test = test;
            sig.measurementinfo.test1 = test1;
            sig.measurementinfo.test2 = test2;
            sig.test = test;
            sig.test1 = test1;
            sig.test2 = test2;
            // DateTime.Now is read once, and measurementinfo.date copies signalinfo.date. The two
            // timestamps are therefore identical rather than a few ticks apart.
            sig.signalinfo.date = DateTime.Now;
            sig.signalinfo.datetime_mode = 1;
            sig.measurementinfo.date = sig.signalinfo.date;
            sig.measurementinfo.datetime_mode = 1;

            // def is used only in the EEG section, where it turns a channel category and type into
            // the text that names each extra EEG channel.
            DTDefinitions def = DTDefinitions.G(MivoNexContext.Global);

            // Each key is copied only when its text is non-empty. A missing, null or blank entry
            // leaves the existing measurementinfo value, which may come from the passed
            // measurementinfo, untouched. For example, if param holds only "symptoms", only that
            // field changes.
            if (param != null)
            {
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
                if ((param["collectoptions"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.collectoptions = param["collectoptions"]?.ToString() ?? "";
                }
                if ((param["hwoptions"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.hwoptions = param["hwoptions"]?.ToString() ?? "";
                }
                if ((param["testprocedure"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.testprocedure = param["testprocedure"]?.ToString() ?? "";
                }
            }

            // -->> Hardware options
            DSHashtable hwOptions = DSHashtable.FromString(sig.measurementinfo.hwoptions ?? "", "&", "=");
            // The existing hwoptions text is parsed as "&"-separated "key=value" pairs, with null
            // treated as an empty string. A null parse result is replaced by an empty table, so
            // the writes below always have a target.
            if (hwOptions == null)
            {
                hwOptions = new DSHashtable();
            }
            // Only these five keys are overwritten with the device's current values, and any other
            // pairs in the original string are kept. For example, "mode=2&hw_sn=old" keeps mode=2
            // and gets hw_sn replaced by device.hwSN.
            hwOptions["hw_sw"] = device.hwSW;
            hwOptions["hw_hw"] = device.hwHW;
            hwOptions["hw_sn"] = device.hwSN;
            hwOptions["hw_family"] = device.hwFamily;
            hwOptions["hw_modules"] = device.ModuleAvailability;
            // The table is serialized back into the same "&" and "=" format, so later reads of
            // hwoptions can parse it with the same separators.
            sig.measurementinfo.hwoptions = hwOptions.ToString("&", "=", false);
            // <<--

            // -->> ECG setup
            int ecg_type = 1;
            // ecg_type starts at 1 and is taken from collectOpt only for the HW6E, HW10, HW9A and
            // HW9E option types. It becomes the ch_type1 of the main ECG channel and decides which
            // extra lead swaps its type to 2 further down.
            if (collectOpt != null)
            {
                if ((collectOpt is DTDOCollectOptHW6E) ||
                    (collectOpt is DTDOCollectOptHW10) ||
                    (collectOpt is DTDOCollectOptHW9A) ||
                    (collectOpt is DTDOCollectOptHW9E))
                {
                    ecg_type = collectOpt.ecg_type;
                    if (ecg_type < 2)
                    {
                        // When cs.c is in the range 17 to 24, an ecg_type below 2 is raised to 2.
                        // For example, HW10 options with ecg_type 1 and cs.c = 18 give 2, while
                        // cs.c = 25 keeps 1.
                        if (cs.c >= 17 && cs.c <= 24)
                        {
                            ecg_type = 2;
                        }
                    }
                }
            }
            // <<--

            if (device != null && device.DeviceType != DTHWType.HW7T)
            {
                // For every device type except HW7T, the device's channel bookkeeping is reset. It
                // is pointed at sig.Channels, and its named slots are nulled so stale channels
                // from an earlier setup cannot leak in. For HW7T none of this happens, so its
                // slots keep earlier values, which matters for the "primary" fallback at the end.
                device.channels_info.Clear();
                if (sig.Channels == null) sig.Channels = new DTChannelList();
                device.channels_info.channel_list = sig.Channels;
                device.channels_info.channel["primary"] = null;
                device.channels_info.channel["rr"] = null;
                device.channels_info.channel["pl"] = null;
                device.channels_info.channel["pl_2"] = null;
                device.channels_info.channel["ecg"] = null;
                device.channels_info.channel["ecg_I"] = null;
                // The device's primary frequency is taken from cs.f on the same non-HW7T path.
                device.PrimaryFrequency = cs.f;
            }

            // ht_channels_info is the name-keyed table every AddChannel call below writes into.
            // With a device it is the device's own table. Without one, a detached table is used,
            // so names are still recorded but not visible on any device.
            DSHashtableChannel ht_channels_info = null;
            if (device != null)
            {
                ht_channels_info = device.channels_info.channel;
            }
            else
            {
                ht_channels_info = new DSHashtableChannel();
            }

            // group is 2 only for HW4 collect options and 0 otherwise. It is passed to every
            // AddChannel call and to SetChannels2..5.
            int group = 0;
            if (collectOpt is DTDOCollectOptHW4)
            {
                group = 2;
            }

            // ECG
            DTChannel ch_ecg = null;
            DTChannel ch_eeg = null;
            DTChannel ch_emg = null;
            // Adds the RR-interval channel, named "rr", when cs reports channel code 32.
            if (cs.IsCh(32))
            {
                DTChannel ch = new DTChannel();
                cs.SetCh(ch, new int[] { 3 });
                // frequency is set after cs.SetCh, so this value of 1 wins over any frequency
                // SetCh assigns. With frequency 1, XStep below becomes 1.0. Values are held as
                // UInt16 and displayed in the range 0 to 5000 ms.
                ch.frequency = 1;
                ch.DataType = DSDataType.UInt16;
                ch.data = new DTChannelData1DInt32();
                SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);
                ch.ch_cattype = DTChCatType.RR;
                ch.ch_type1 = 1;
                ch.VStart = 0;
                ch.VStep = 1;
                ch.XStep = 1.0 / ch.frequency;
                ch.Min = 0;
                ch.Max = 5000;
                ch.XLabel = "nb";
                ch.VLabel = "ms";
                ch = AddChannel(ch, "rr", sig, ht_channels_info, group);
            }

            // ECG channels are built only when collectOpt.chECG is positive. The main ECG channel
            // is added first, then up to seven extra leads cloned from it.
            if (collectOpt.chECG > 0)
            {
                // The same code list is used for both the IsCh test and SetCh, so the channel is
                // configured from whichever listed code cs matches.
                if (cs.IsCh(new int[] { 1, 4, 6, 8, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 124, 114, 115, 116, 117 }))
                {
                    DTChannel ch = new DTChannel();
                    cs.SetCh(ch, new int[] { 1, 4, 6, 8, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 124, 114, 115, 116, 117 });

                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    ch.ch_cattype = DTChCatType.ECG;
                    ch.ch_type1 = ecg_type;
                    ch.VStart = -5;
                    ch.VLabel = "mv";
                    DTQHWChannelTools.SetChBitECG(ch);

                    ch.XStart = 0;
                    // XStep is the sample period in seconds; for example, a frequency of 500 gives
                    // 0.002 s. A frequency of 0 would give positive infinity through double
                    // division rather than an exception. The same formula is used on every channel
                    // below.
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = "s";

                    ch.zoom_min = 0.8;
                    ch.view_type = 5;
                    // A positive HideECGPPG collect option sets view_type_collect to 3, while
                    // view_type stays 5. The same option is checked the same way for the PPG
                    // channels and, together with chRespType 18, for respiration.
                    if (DSConvert.ToInt(collectOpt?.GetCollectOption("HideECGPPG"), 0) > 0)
                    {
                        ch.view_type_collect = 3;
                    }
                    // AddChannel's return value replaces ch, and that returned channel is what
                    // ch_ecg and the device slots hold. The clones and the relabelling below
                    // therefore work on the registered instance.
                    ch = AddChannel(ch, "ecg", sig, ht_channels_info, group);
                    ch_ecg = ch;

                    // The main ECG channel initially fills the "primary", "ecg" and "ecg_I" slots.
                    // "ecg_I" may be moved to an extra lead further down when ecg_type collides
                    // with a lead type.
                    if (device != null)
                    {
                        device.channels_info.channel["primary"] = ch;
                    }
                    if (device != null)
                    {
                        device.channels_info.channel["ecg"] = ch;
                    }
                    if (device != null)
                    {
                        device.channels_info.channel["ecg_I"] = ch;
                    }

                    if (collectOpt != null)
                    {
                        if ((ch.param ?? "") != "")
                        {
                            ch.param += "&";
                        }
                        // Filter settings are appended in "key=value" form after an "&" when param
                        // already has text. For example, with an empty param and settings whose
                        // text is 2, 1 and 1, param becomes "LPFilter=2&HPFilter=1&NotchFilter=1".
                        // This happens before the leads are cloned, so each lead copies this text.
                        ch.param += "LPFilter=" + collectOpt.ECG_LPF.ToString() + "&HPFilter=" + collectOpt.ECG_HPF.ToString() + "&NotchFilter=" + collectOpt.PowerFilter.ToString();

                        ch.filters_low_pass = DTQHWProtocol.GetECG_LPF(collectOpt.ECG_LPF);
                        ch.filters_high_pass = DTQHWProtocol.GetECG_HPF(collectOpt.ECG_HPF);
                        ch.filters_notch = DTQHWProtocol.GetPowerFilter(collectOpt.PowerFilter);
                    }
                }

                // Extra leads exist only for these codes. Each of them is also in the main ECG
                // list above, so ch_ecg is already set when the loop clones from it.
                if (cs.IsCh(new int[] { 16, 17, 18, 19, 20, 21, 22, 23, 24, 26, 27 }))
                {
                    // channel_index is read right after the main ECG channel was added and before
                    // any lead exists. The relabelling reaches lead k as
                    // sig.GetChannel(channel_index + k), so it relies on the leads sitting
                    // directly after the main ECG channel in sig.
                    var channel_index = (int)(sig.Size - 1);
                    var nb_channels = 1;
                    // The checks run in sequence and the last match wins. Each code maps to one
                    // lead count, which includes the main channel: for example, codes 18 and 22
                    // give 3 (main plus ecg1 and ecg2), and codes 20, 24 and 27 give 8.
                    if (cs.IsCh(new int[] { 16, 1, 4, 6, 8, 25, 28, 29, 30, 124, 114, 115, 116, 117 })) nb_channels = 1;
                    if (cs.IsCh(new int[] { 17, 21, 26 })) nb_channels = 2;
                    if (cs.IsCh(new int[] { 18, 22 })) nb_channels = 3;
                    if (cs.IsCh(new int[] { 19, 23 })) nb_channels = 4;
                    if (cs.IsCh(new int[] { 20, 24, 27 })) nb_channels = 8;
                    // The loop starts at 1 because the main channel is lead 0. Each clone copies
                    // frequency, data type, group, invalid-value settings, axes, view, param,
                    // filters and sensor type from ch_ecg, and is registered as "ecg1", "ecg2" and
                    // so on.
                    for (var i = 1; i < nb_channels; i++)
                    {
                        DTChannel ch = new DTChannel()
                        {
                            frequency = ch_ecg.frequency,
                            DataType = ch_ecg.DataType,
                            group = ch_ecg.group
                        };
                        SetupChannelData(ch, start_time, size_duration, ch_ecg.invalid_value, ch_ecg.invalid_min, ch_ecg.invalid_max, 0, 1, 1);

                        ch.ch_cattype = ch_ecg.ch_cattype;
                        // 20 + i is only a placeholder type. The set-specific blocks below
                        // overwrite it with the final lead type for every lead that the chosen
                        // code creates.
                        ch.ch_type1 = 20 + i;
                        ch.hwremote_level = 2;
                        ch.VStart = ch_ecg.VStart;
                        ch.VStep = ch_ecg.VStep;
                        ch.VLabel = ch_ecg.VLabel;
                        ch.Min = ch_ecg.Min;
                        ch.Max = ch_ecg.Max;
                        ch.XStart = ch_ecg.XStart;
                        ch.XStep = ch_ecg.XStep;
                        ch.XLabel = ch_ecg.XLabel;
                        ch.view_type = ch_ecg.view_type;
                        ch.zoom_min = ch_ecg.zoom_min;
                        ch.param = ch_ecg.param;
                        ch.filters_low_pass = ch_ecg.filters_low_pass;
                        ch.filters_high_pass = ch_ecg.filters_high_pass;
                        ch.filters_notch = ch_ecg.filters_notch;
                        ch.sensor_type = ch_ecg.sensor_type;
                        AddChannel(ch, "ecg" + i.ToString(), sig, ht_channels_info, group);
                    }

                    // The main channel keeps ecg_type. Each extra lead gets a fixed type (3, 8, 9,
                    // 10, 11, 12, 13 in order), except that a lead whose fixed type equals
                    // ecg_type takes 2 instead. No two ECG channels in the set share a type.
                    // "ecg_I" defaults to the main channel.
                    ch_ecg.ch_type1 = ecg_type;
                    if (device != null)
                    {
                        device.channels_info.channel["ecg_I"] = ch_ecg;
                    }
                    if (cs.IsCh(new int[] { 17, 21, 26 }))
                    {
                        // Two-lead case. With ecg_type 2, lead 1 becomes type 3, "ecg_I" stays on
                        // the main channel and "ecg_II" points to lead 1. With ecg_type 3 the
                        // roles swap: lead 1 becomes type 2, "ecg_I" moves to lead 1 and "ecg_II"
                        // points to the main "ecg" channel.
                        if (ecg_type != 3)
                        {
                            sig.GetChannel(channel_index + 1).ch_type1 = 3;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 1).ch_type1 = 2;
                        }
                        if (ecg_type != 3)
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_II"] = sig.GetChannel(channel_index + 1);
                            }
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_II"] = device.channels_info.channel["ecg"];
                            }
                        }
                    }
                    // Three-lead case. It follows the same swap rule as the two-lead case, adding
                    // lead 2 with fixed type 8. The "ecg_II" choice depends only on whether
                    // ecg_type equals 3.
                    if (cs.IsCh(new int[] { 18, 22 }))
                    {
                        if (ecg_type != 3)
                        {
                            sig.GetChannel(channel_index + 1).ch_type1 = 3;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 1).ch_type1 = 2;
                        }
                        if (ecg_type != 8)
                        {
                            sig.GetChannel(channel_index + 2).ch_type1 = 8;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 2).ch_type1 = 2;
                        }
                        if (ecg_type != 3)
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_II"] = sig.GetChannel(channel_index + 1);
                            }
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_II"] = device.channels_info.channel["ecg"];
                            }
                        }
                    }
                    // Four-lead case. It follows the three-lead pattern and adds lead 3 with fixed
                    // type 9.
                    if (cs.IsCh(new int[] { 19, 23 }))
                    {
                        if (ecg_type != 3)
                        {
                            sig.GetChannel(channel_index + 1).ch_type1 = 3;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 1).ch_type1 = 2;
                        }
                        if (ecg_type != 8)
                        {
                            sig.GetChannel(channel_index + 2).ch_type1 = 8;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 2).ch_type1 = 2;
                        }
                        if (ecg_type != 9)
                        {
                            sig.GetChannel(channel_index + 3).ch_type1 = 9;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 3).ch_type1 = 2;
                        }
                        if (ecg_type != 3)
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_II"] = sig.GetChannel(channel_index + 1);
                            }
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_II"] = device.channels_info.channel["ecg"];
                            }
                        }
                    }
                    // Eight-lead case. Leads 1 to 7 take fixed types 3, 8, 9, 10, 11, 12 and 13,
                    // and any lead equal to ecg_type takes 2. For example, ecg_type 10 gives lead
                    // 4 type 2 while the main channel is 10. "ecg_II" again depends only on
                    // ecg_type 3.
                    if (cs.IsCh(new int[] { 20, 24, 27 }))
                    {
                        if (ecg_type != 3)
                        {
                            sig.GetChannel(channel_index + 1).ch_type1 = 3;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 1).ch_type1 = 2;
                        }
                        if (ecg_type != 8)
                        {
                            sig.GetChannel(channel_index + 2).ch_type1 = 8;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 2).ch_type1 = 2;
                        }
                        if (ecg_type != 9)
                        {
                            sig.GetChannel(channel_index + 3).ch_type1 = 9;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 3).ch_type1 = 2;
                        }
                        if (ecg_type != 10)
                        {
                            sig.GetChannel(channel_index + 4).ch_type1 = 10;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 4).ch_type1 = 2;
                        }
                        if (ecg_type != 11)
                        {
                            sig.GetChannel(channel_index + 5).ch_type1 = 11;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 5).ch_type1 = 2;
                        }
                        if (ecg_type != 12)
                        {
                            sig.GetChannel(channel_index + 6).ch_type1 = 12;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 6).ch_type1 = 2;
                        }
                        if (ecg_type != 13)
                        {
                            sig.GetChannel(channel_index + 7).ch_type1 = 13;
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_I"] = sig.GetChannel(channel_index + 1);
                            }
                            sig.GetChannel(channel_index + 7).ch_type1 = 2;
                        }
                        if (ecg_type != 3)
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_II"] = sig.GetChannel(channel_index + 1);
                            }
                        }
                        else
                        {
                            if (device != null)
                            {
                                device.channels_info.channel["ecg_II"] = device.channels_info.channel["ecg"];
                            }
                        }
                    }
                }
            }

            // PPG channels are built only when collectOpt.chPPG is positive. Up to three are
            // added: "pl" for the first code list, "pl_2" for the second and "pl_3" for code 30.
            if (collectOpt.chPPG > 0)
            {
                if (cs.IsCh(new int[] { 4, 2, 6, 7, 8, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 124, 114, 115, 116, 117 }))
                {
                    DTChannel ch = new DTChannel();
                    cs.SetCh(ch, new int[] { 4, 2, 6, 7, 8, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 124, 114, 115, 116, 117 });
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    ch.ch_cattype = DTChCatType.PL;
                    ch.ch_type1 = 1;
                    if (cs.IsCh(5))
                    {
                        ch.ch_type1 = 2;
                    }
                    ch.VStart = 0;
                    ch.VLabel = "";
                    DTQHWChannelTools.SetChBitPPG(ch);

                    ch.XStart = 0;
                    // Besides the filter text, the main PPG channel alone gets sensor_type from
                    // chPPGType. "pl_2" and "pl_3" leave sensor_type untouched.
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = "s";
                    ch.view_type = 5;
                    if (DSConvert.ToInt(collectOpt?.GetCollectOption("HideECGPPG"), 0) > 0)
                    {
                        ch.view_type_collect = 3;
                    }

                    if (collectOpt != null)
                    {
                        if ((ch.param ?? "") != "")
                        {
                            ch.param += "&";
                        }
                        ch.param += "LPFilter=" + collectOpt.PPG_LPF.ToString() + "&HPFilter=" + collectOpt.PPG_HPF.ToString() + "&NotchFilter=" + collectOpt.PowerFilter.ToString();

                        ch.filters_low_pass = DTQHWProtocol.GetPPG_LPF(collectOpt.PPG_LPF);
                        ch.filters_high_pass = DTQHWProtocol.GetPPG_HPF(collectOpt.PPG_HPF);
                        ch.filters_notch = DTQHWProtocol.GetPowerFilter(collectOpt.PowerFilter);
                        ch.sensor_type = collectOpt.chPPGType;
                    }

                    // The device's "pl" and "pl_2" slots, nulled at the start, are not assigned
                    // anywhere in this method, so they stay null unless AddChannel or a later
                    // SetChannels call fills them.
                    ch = AddChannel(ch, "pl", sig, ht_channels_info, group);
                }

                // Second PPG channel, type 2, for codes 6, 7, 8, 28, 29 and 30. Its setup mirrors
                // the main channel except for the type and hwremote_level 2.
                if (cs.IsCh(new int[] { 6, 7, 8, 28, 29, 30 }))
                {
                    DTChannel ch = new DTChannel();
                    cs.SetCh(ch, new int[] { 6, 7, 8, 28, 29, 30 });
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    ch.ch_cattype = DTChCatType.PL;
                    ch.ch_type1 = 2;
                    ch.hwremote_level = 2;
                    ch.VStart = 0;
                    ch.VLabel = "";
                    DTQHWChannelTools.SetChBitPPG(ch);

                    ch.XStart = 0;
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = "s";
                    ch.view_type = 5;
                    if (DSConvert.ToInt(collectOpt?.GetCollectOption("HideECGPPG"), 0) > 0)
                    {
                        ch.view_type_collect = 3;
                    }

                    if (collectOpt != null)
                    {
                        if ((ch.param ?? "") != "")
                        {
                            ch.param += "&";
                        }
                        ch.param += "LPFilter=" + collectOpt.PPG_LPF.ToString() + "&HPFilter=" + collectOpt.PPG_HPF.ToString() + "&NotchFilter=" + collectOpt.PowerFilter.ToString();

                        ch.filters_low_pass = DTQHWProtocol.GetPPG_LPF(collectOpt.PPG_LPF);
                        ch.filters_high_pass = DTQHWProtocol.GetPPG_HPF(collectOpt.PPG_HPF);
                        ch.filters_notch = DTQHWProtocol.GetPowerFilter(collectOpt.PowerFilter);
                    }

                    ch = AddChannel(ch, "pl_2", sig, ht_channels_info, group);
                }

                // Third PPG channel, type 3, only for code 30. It defaults to view_type 3 and
                // switches to 5 in debug mode or with HW10C collect options.
                if (cs.IsCh(new int[] { 30 }))
                {
                    DTChannel ch = new DTChannel();
                    cs.SetCh(ch, new int[] { 30 });
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    ch.ch_cattype = DTChCatType.PL;
                    ch.ch_type1 = 3;
                    ch.hwremote_level = 2;
                    ch.VStart = 0;
                    ch.VLabel = "";
                    DTQHWChannelTools.SetChBitPPG(ch);

                    ch.XStart = 0;
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = "s";
                    ch.view_type = 3;
                    if ((device != null && device.DebugMode > 0) || (collectOpt is DTDOCollectOptHW10C))
                    {
                        ch.view_type = 5;
                    }
                    if (DSConvert.ToInt(collectOpt?.GetCollectOption("HideECGPPG"), 0) > 0)
                    {
                        ch.view_type_collect = 3;
                    }

                    if (collectOpt != null)
                    {
                        if ((ch.param ?? "") != "")
                        {
                            ch.param += "&";
                        }
                        ch.param += "LPFilter=" + collectOpt.PPG_LPF.ToString() + "&HPFilter=" + collectOpt.PPG_HPF.ToString() + "&NotchFilter=" + collectOpt.PowerFilter.ToString();

                        ch.filters_low_pass = DTQHWProtocol.GetPPG_LPF(collectOpt.PPG_LPF);
                        ch.filters_high_pass = DTQHWProtocol.GetPPG_HPF(collectOpt.PPG_HPF);
                        ch.filters_notch = DTQHWProtocol.GetPowerFilter(collectOpt.PowerFilter);
                    }

                    ch = AddChannel(ch, "pl_3", sig, ht_channels_info, group);
                }
            }

            // -->> EEG
            DTHWType DeviceType = DTHWType.Unknown;
            // For EEG and EMG typing, the device type comes from collectOpt, not from device.
            // Unknown and 1 are the fallbacks when collectOpt is null, although the chEEG read
            // below dereferences collectOpt anyway. emgType is fixed at 2.
            if (collectOpt != null)
            {
                DeviceType = collectOpt.DeviceType;
            }
            int DeviceType1 = 1;
            if (collectOpt != null)
            {
                DeviceType1 = collectOpt.DeviceType1;
            }
            int eegType = 1;
            if (collectOpt != null)
            {
                eegType = collectOpt.chEEGType;
            }
            int emgType = 2;
            // temp_eeg is passed both to IsCh/SetCh and to GetChs. The EEG type helper therefore
            // sees the exact subset of these codes that cs matches.
            var temp_eeg = new int[] { 112, 113, 114, 115, 116, 117, 124 };
            if (collectOpt.chEEG > 0)
            {
                if (cs.IsCh(temp_eeg))
                {
                    DTChannel ch = new DTChannel();
                    cs.SetCh(ch, temp_eeg);
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    // Index 0 asks the helper for the first EEG channel's type. Item2 becomes
                    // ch_type1, and Item4 and Item5 become the two reference types. The same call
                    // with index i types each extra channel below.
                    var ch_type = DTQHWChannelTools.GetEEGChType(cs.GetChs(temp_eeg), DeviceType, DeviceType1, eegType, 0);

                    ch.ch_cattype = DTChCatType.EEG;
                    ch.ch_type1 = ch_type.Item2;
                    ch.channel_type_ref1 = ch_type.Item4;
                    ch.channel_type_ref2 = ch_type.Item5;
                    ch.VLabel = "mv";
                    DTQHWChannelTools.SetChBitEEG(ch);

                    ch.XStart = 0;
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = "s";

                    ch.zoom_min = 0.05;
                    ch.view_type = 5;

                    if (ch != null)
                    {
                        // The param text and filters are written after AddChannel, on the returned
                        // channel. Since ch_eeg is that same object, the clones below still copy
                        // the filter text.
                        ch = AddChannel(ch, "eeg", sig, ht_channels_info, group);
                        ch_eeg = ch;

                        if (collectOpt != null)
                        {
                            if ((ch.param ?? "") != "")
                            {
                                ch.param += "&";
                            }
                            ch.param += "LPFilter=" + collectOpt.EEG_LPF.ToString() + "&HPFilter=" + collectOpt.EEG_HPF.ToString() + "&NotchFilter=" + collectOpt.PowerFilter.ToString();

                            ch.filters_low_pass = DTQHWProtocol.GetEEG_LPF(collectOpt.EEG_LPF);
                            ch.filters_high_pass = DTQHWProtocol.GetEEG_HPF(collectOpt.EEG_HPF);
                            ch.filters_notch = DTQHWProtocol.GetPowerFilter(collectOpt.PowerFilter);
                            ch.sensor_type = eegType;
                        }
                    }
                }

                if (cs.IsCh(temp_eeg))
                {
                    var nb_channels = 1;
                    // The last match wins. The count includes the main EEG channel: code 115 gives
                    // 9, meaning the main "eeg" channel plus 8 clones, and code 117 gives 68.
                    if (cs.IsCh(new int[] { 112 })) nb_channels = 4;
                    if (cs.IsCh(new int[] { 113 })) nb_channels = 3;
                    if (cs.IsCh(new int[] { 114 })) nb_channels = 23;
                    if (cs.IsCh(new int[] { 115 })) nb_channels = 9;
                    if (cs.IsCh(new int[] { 116 })) nb_channels = 36;
                    if (cs.IsCh(new int[] { 117 })) nb_channels = 68;
                    if (cs.IsCh(new int[] { 124 })) nb_channels = 3;

                    // The loop starts at 1 because the main channel is index 0. Each clone
                    // inherits frequency, data type, group, invalid values, axes and view from
                    // ch_eeg, and gets its own type from the helper for index i.
                    for (var i = 1; i < nb_channels; i++)
                    {
                        DTChannel ch = new DTChannel()
                        {
                            frequency = ch_eeg.frequency,
                            DataType = ch_eeg.DataType,
                            group = ch_eeg.group
                        };
                        SetupChannelData(ch, start_time, size_duration, ch_eeg.invalid_value, ch_eeg.invalid_min, ch_eeg.invalid_max, 0, 1, 1);

                        var ch_type = DTQHWChannelTools.GetEEGChType(cs.GetChs(temp_eeg), DeviceType, DeviceType1, eegType, i);

                        ch.ch_cattype = ch_eeg.ch_cattype;
                        ch.ch_type1 = ch_type.Item2;
                        ch.channel_type_ref1 = ch_type.Item4;
                        ch.channel_type_ref2 = ch_type.Item5;
                        ch.hwremote_level = 2;
                        ch.VStart = ch_eeg.VStart;
                        ch.VStep = ch_eeg.VStep;
                        ch.VLabel = ch_eeg.VLabel;
                        ch.Min = ch_eeg.Min;
                        ch.Max = ch_eeg.Max;
                        ch.XStart = ch_eeg.XStart;
                        ch.XStep = ch_eeg.XStep;
                        ch.XLabel = ch_eeg.XLabel;
                        ch.view_type = ch_eeg.view_type;
                        // Outside debug mode (DebugMode 0 or below), view_type_collect is set to 6
                        // for three cases: type 20 under code 114, type 35 under code 115, and
                        // every clone from index 21 on. For example, code 116 marks clones 21 to
                        // 35, which is 15 channels.
                        if ((device != null) && (device.DebugMode <= 0) && ((ch.ch_type1 == 20) && cs.IsCh(new int[] { 114 })))
                        {
                            ch.view_type_collect = 6;
                        }
                        if ((device != null) && (device.DebugMode <= 0) && ((ch.ch_type1 == 35) && cs.IsCh(new int[] { 115 })))
                        {
                            ch.view_type_collect = 6;
                        }
                        if ((device != null) && (device.DebugMode <= 0) && (i >= 21))
                        {
                            ch.view_type_collect = 6;
                        }
                        // Types 65, 70, 120 and 136 are recast as EEGraw. SetCh is applied again
                        // from temp_eeg, 65 and 70 get the raw2 bit setup while 120 and 136 get
                        // the plain raw one, and view_type is 3 outside debug mode.
                        if ((ch.ch_type1 == 65) || (ch.ch_type1 == 70) || (ch.ch_type1 == 120) || (ch.ch_type1 == 136))
                        {
                            cs.SetCh(ch, temp_eeg);
                            if ((ch.ch_type1 == 65) || (ch.ch_type1 == 70))
                            {
                                DTQHWChannelTools.SetChBitEEGraw2(ch);
                            }
                            else
                            {
                                DTQHWChannelTools.SetChBitEEGraw(ch);
                            }
                            ch.ch_cattype = DTChCatType.EEGraw;
                            ch.view_type = 3;
                            if ((device != null) && (device.DebugMode > 0))
                            {
                                ch.view_type = 5;
                            }
                        }
                        ch.zoom_min = ch_eeg.zoom_min;
                        ch.param = ch_eeg.param;
                        ch.filters_low_pass = ch_eeg.filters_low_pass;
                        ch.filters_high_pass = ch_eeg.filters_high_pass;
                        ch.filters_notch =ch_eeg.filters_notch;
                        ch.sensor_type = ch_eeg.sensor_type;

                        // The filter values were just copied from ch_eeg. For EEGraw channels they
                        // are reset to 0 afterwards, so the order of these two steps matters. The
                        // copied param text is kept.
                        if (ch.ch_cattype == DTChCatType.EEGraw)
                        {
                            ch.filters_low_pass = 0;
                            ch.filters_high_pass = 0;
                            ch.filters_notch = 0;
                        }

                        // The name is "eeg_" plus the definition's channel name with any "EEG:" or
                        // "EEGraw:" prefix removed. If GetChannelName returns null, the
                        // null-conditional chain yields null and the name is just "eeg_".
                        var name = "eeg_" + def.GetChannelName(ch.ch_cattype, ch.ch_type1)?.Replace("EEG:", "")?.Replace("EEGraw:", "");
                        AddChannel(ch, name, sig, ht_channels_info, group);
                    }
                }
            }
            // <<--

            // -->> EMG
            var temp_emg = new int[] { 112, 114, 116, 117 };
            // EMG channels are built only when collectOpt.chEMG is positive, for codes 112, 114,
            // 116 and 117. The main channel is "emg", and extras are "emg1", "emg2" and so on.
            if (collectOpt.chEMG > 0)
            {
                if (cs.IsCh(temp_emg))
                {
                    DTChannel ch = new DTChannel();
                    cs.SetCh(ch, temp_emg);
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    // Unlike the EEG helper, GetEMGChType returns the type directly, with emgType
                    // fixed at 2. The main EMG channel is shown only in debug mode (view_type 5
                    // versus 3), and a positive HideEMG collect option sets view_type_collect to
                    // 3.
                    var ch_type = DTQHWChannelTools.GetEMGChType(cs.GetChs(temp_emg), DeviceType, DeviceType1, emgType, 0);

                    ch.ch_cattype = DTChCatType.EMG;
                    ch.ch_type1 = ch_type;
                    ch.VLabel = "mv";
                    DTQHWChannelTools.SetChBitEMG(ch);

                    ch.XStart = 0;
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = "s";

                    double factor = 1;
                    ch.zoom_min = 0.2 * factor;
                    ch.view_type = 3;
                    if (device != null && device.DebugMode > 0)
                    {
                        ch.view_type = 5;
                    }
                    if (DSConvert.ToInt(collectOpt?.GetCollectOption("HideEMG"), 0) > 0)
                    {
                        ch.view_type_collect = 3;
                    }

                    if (ch != null)
                    {
                        ch = AddChannel(ch, "emg", sig, ht_channels_info, group);
                        ch_emg = ch;

                        if (collectOpt != null)
                        {
                            if ((ch.param ?? "") != "")
                            {
                                ch.param += "&";
                            }
                            ch.param += "LPFilter=" + collectOpt.EMG_LPF.ToString() + "&HPFilter=" + collectOpt.EMG_HPF.ToString() + "&NotchFilter=" + collectOpt.PowerFilter.ToString();

                            ch.filters_low_pass = DTQHWProtocol.GetEMG_LPF(collectOpt.EMG_LPF);
                            ch.filters_high_pass = DTQHWProtocol.GetEMG_HPF(collectOpt.EMG_HPF);
                            ch.filters_notch = DTQHWProtocol.GetPowerFilter(collectOpt.PowerFilter);
                            ch.sensor_type = emgType;
                        }
                    }
                }

                if (cs.IsCh(temp_emg))
                {
                    // The count includes the main channel: codes 112 and 114 give 2 (emg plus
                    // emg1), and codes 116 and 117 give 4.
                    var nb_channels = 1;
                    if (cs.IsCh(new int[] { 112 })) nb_channels = 2;
                    if (cs.IsCh(new int[] { 114 })) nb_channels = 2;
                    if (cs.IsCh(new int[] { 116 })) nb_channels = 4;
                    if (cs.IsCh(new int[] { 117 })) nb_channels = 4;

                    // This loop starts at 0, and iteration 0 reuses ch_emg itself. The shared
                    // steps below (raw check and the copying of zoom, param, filters and sensor
                    // type from ch_emg) therefore run on the already-added main channel, but only
                    // iterations from 1 call AddChannel.
                    for (var i = 0; i < nb_channels; i++)
                    {
                        DTChannel ch = new DTChannel();

                        if (i == 0)
                        {
                            ch = ch_emg;
                        } else
                        {
                            ch.frequency = ch_emg.frequency;
                            ch.DataType = ch_emg.DataType;
                            ch.group = ch_emg.group;
                            SetupChannelData(ch, start_time, size_duration, ch_emg.invalid_value, ch_emg.invalid_min, ch_emg.invalid_max, 0, 1, 1);

                            var ch_type = DTQHWChannelTools.GetEMGChType(cs.GetChs(temp_emg), DeviceType, DeviceType1, emgType, i);

                            ch.ch_cattype = ch_emg.ch_cattype;
                            ch.ch_type1 = ch_type;
                            ch.hwremote_level = 2;
                            ch.VStart = ch_emg.VStart;
                            ch.VStep = ch_emg.VStep;
                            ch.VLabel = ch_emg.VLabel;
                            ch.Min = ch_emg.Min;
                            ch.Max = ch_emg.Max;
                            ch.XStart = ch_emg.XStart;
                            ch.XStep = ch_emg.XStep;
                            ch.XLabel = ch_emg.XLabel;
                            ch.view_type = ch_emg.view_type;
                            // Clones from index 2 on get view_type 6, while emg1 keeps the main
                            // channel's view.
                            if (i >= 2)
                            {
                                ch.view_type = 6;
                            }
                        }

                        // EMG types 65 and 70 are recast as EEGraw with the raw2 bit setup. When i
                        // is 0 this changes the registered main channel in place, and its zeroed
                        // filters are then what later clones copy.
                        if ((ch.ch_type1 == 65) || (ch.ch_type1 == 70))
                        {
                            cs.SetCh(ch, temp_emg);
                            if ((ch.ch_type1 == 65) || (ch.ch_type1 == 70))
                            {
                                DTQHWChannelTools.SetChBitEEGraw2(ch);
                            }
                            else
                            {
                                DTQHWChannelTools.SetChBitEEGraw(ch);
                            }
                            ch.ch_cattype = DTChCatType.EEGraw;
                            if ((device != null) && (device.DebugMode > 0))
                            {
                                ch.view_type = 5;
                            }
                        }
                        ch.zoom_min = ch_emg.zoom_min;
                        ch.param = ch_emg.param;
                        ch.filters_low_pass = ch_emg.filters_low_pass;
                        ch.filters_high_pass = ch_emg.filters_high_pass;
                        ch.filters_notch = ch_emg.filters_notch;
                        ch.sensor_type = ch_emg.sensor_type;

                        if (ch.ch_cattype == DTChCatType.EEGraw)
                        {
                            ch.filters_low_pass = 0;
                            ch.filters_high_pass = 0;
                            ch.filters_notch = 0;
                        }

                        if (i > 0)
                        {
                            AddChannel(ch, "emg" + i.ToString(), sig, ht_channels_info, group);
                        }
                    }
                }
            }
            // <<--

            // -->> Respiration flow
            if (cs.IsCh(new int[] { 25, 26, 27, 28, 29, 30, 114, 115, 116, 117 }))
            {
                // One respiration channel is added for any of these codes. Its type and name
                // follow chRespType: 16 gives "respiration_temp", 18 gives "respiration_impedance"
                // only when cs also matches 30 or 114 to 117, and every other case gives type 17,
                // "respiration_pressure".
                DTChannel ch = new DTChannel();
                cs.SetCh(ch, new int[] { 25, 26, 27, 28, 29, 30, 114, 115, 116, 117 });
                SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                ch.ch_cattype = DTChCatType.RespirationFlow;
                ch.ch_type1 = 16;
                ch.hwremote_level = 2;
                ch.view_type = 5;
                // View rules apply in order and each can override the last. Vascular tests hide
                // the channel (3); so does a chRespType other than 16 or 17 outside Sleep tests.
                // Debug mode forces it visible (5) at the end.
                if (test == DTTestType.ArterialVascular || test == DTTestType.DopplerVascular)
                {
                    ch.view_type = 3;
                }
                if (collectOpt.chRespType != 16 && collectOpt.chRespType != 17 && test != DTTestType.Sleep)
                {
                    ch.view_type = 3;
                }
                // This hides the channel during collection only when HideECGPPG is positive and
                // chRespType is 18.
                if (DSConvert.ToInt(collectOpt?.GetCollectOption("HideECGPPG"), 0) > 0)
                {
                    if (collectOpt != null)
                    {
                        if (collectOpt.chRespType == 18)
                        {
                            ch.view_type_collect = 3;
                        }
                    }
                }
                if (device != null && device.DebugMode > 0)
                {
                    ch.view_type = 5;
                }
                ch.VStart = 0;
                ch.VLabel = "";
                DTQHWChannelTools.SetChBitResp(ch);


                ch.XStart = 0;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = "s";

                if (collectOpt.chRespType == 16)
                {
                    ch.ch_type1 = 16;
                    ch = AddChannel(ch, "respiration_temp", sig, ht_channels_info, group);
                } else if (collectOpt.chRespType == 18 && cs.IsCh(new int[] { 114, 115, 116, 117, 30 }))
                {
                    ch.ch_type1 = 18;
                    ch = AddChannel(ch, "respiration_impedance", sig, ht_channels_info, group);
                } else
                {
                    ch.ch_type1 = 17;
                    ch = AddChannel(ch, "respiration_pressure", sig, ht_channels_info, group);
                }
                // The device's "respiration" slot points at whichever respiration channel was just
                // added. The impedance block below may repoint it.
                if (device != null)
                {
                    device.channels_info.channel["respiration"] = ch;
                }
            }
            // Impedance respiration flow
            if (cs.IsCh(new int[] { 25, 26, 27, 28, 29 }))
            {
                // A separate impedance respiration channel of type 18 for codes 25 to 29. For
                // example, with chRespType 18 and code 25, the block above adds
                // "respiration_pressure", this one adds "respiration_impedance", and "respiration"
                // ends on this channel. Because the two code lists split, the name
                // "respiration_impedance" is never added twice.
                DTChannel ch = new DTChannel();
                cs.SetCh(ch, new int[] { 25, 26, 27, 28, 29 });
                SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                ch.ch_cattype = DTChCatType.RespirationFlow;
                ch.ch_type1 = 18;
                ch.hwremote_level = 2;
                ch.view_type = 5;
                if (test == DTTestType.ArterialVascular || test == DTTestType.DopplerVascular)
                {
                    ch.view_type = 3;
                }
                // The channel is hidden outside Sleep tests unless impedance is the selected
                // respiration type (18). Debug mode still forces it visible.
                if (collectOpt.chRespType != 18 && test != DTTestType.Sleep)
                {
                    ch.view_type = 3;
                }
                if (device != null && device.DebugMode > 0)
                {
                    ch.view_type = 5;
                }
                ch.VStart = 0;
                ch.VLabel = "";
                DTQHWChannelTools.SetChBitResp(ch);


                ch.XStart = 0;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = "s";

                ch = AddChannel(ch, "respiration_impedance", sig, ht_channels_info, group);

                // The "respiration" slot moves here only when impedance is the selected type.
                // Otherwise it stays on the channel added above.
                if (device != null && collectOpt.chRespType == 18)
                {
                    device.channels_info.channel["respiration"] = ch;
                }

                if (collectOpt != null)
                {
                    if ((ch.param ?? "") != "")
                    {
                        ch.param += "&";
                    }
                }
            }
            // <<--

            // -->> PVR
            if (cs.IsCh(new int[] { 29, 58, 30 }))
            {
                // A PVR channel, "pvr", of PL type 4 for codes 29, 58 and 30. It is hidden (view
                // 3) when DebugMode is exactly 0, so a negative DebugMode leaves it at 5.
                DTChannel ch = new DTChannel();
                cs.SetCh(ch, new int[] { 29, 58, 30 });
                SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                ch.ch_cattype = DTChCatType.PL;
                ch.ch_type1 = 4;
                ch.hwremote_level = 2;
                ch.view_type = 5;
                if (device != null && device.DebugMode == 0)
                {
                    ch.view_type = 3;
                }
                ch.VStart = 0;
                ch.VLabel = "";
                DTQHWChannelTools.SetChBitPPG(ch);


                ch.XStart = 0;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = "s";

                ch = AddChannel(ch, "pvr", sig, ht_channels_info, group);

                // A second PVR channel of type 5 is added when chPVR exceeds 1 with code 29 or 30,
                // or whenever cs.c equals 58 regardless of chPVR.
                if ((collectOpt.chPVR > 1 && cs.IsCh(new int[] { 29, 30 }))
                    || cs.c == 58)
                {
                    ch = new DTChannel();
                    cs.SetCh(ch, new int[] { 29, 30, 58 });
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    ch.ch_cattype = DTChCatType.PL;
                    ch.ch_type1 = 5;
                    ch.hwremote_level = 2;
                    ch.view_type = 5;
                    // Only vascular tests keep view 5 here, and a DebugMode of exactly 0 hides the
                    // channel again even then.
                    switch (test)
                    {
                        case DTTestType.ArterialVascular:
                        case DTTestType.DopplerVascular:
                            break;
                        default: ch.view_type = 3; break;
                    }
                    if (device != null && device.DebugMode == 0)
                    {
                        ch.view_type = 3;
                    }
                    ch.VStart = 0;
                    ch.VLabel = "";
                    DTQHWChannelTools.SetChBitPPG(ch);


                    ch.XStart = 0;
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = "s";

                    ch = AddChannel(ch, "pvr2", sig, ht_channels_info, group);
                }

                // Code 30 with chPVR above 1 adds two more PVR channels, "pvr3" (type 6) and
                // "pvr4" (type 7). For example, code 30 with chPVR 2 yields four PVR channels of
                // types 4 to 7, while code 29 yields only "pvr" and "pvr2".
                if (collectOpt.chPVR > 1 && cs.IsCh(new int[] { 30 }))
                {
                    ch = new DTChannel();
                    cs.SetCh(ch, new int[] { 30 });
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    ch.ch_cattype = DTChCatType.PL;
                    ch.ch_type1 = 6;
                    ch.hwremote_level = 2;
                    ch.view_type = 5;
                    switch (test)
                    {
                        case DTTestType.ArterialVascular:
                        case DTTestType.DopplerVascular:
                            break;
                        default: ch.view_type = 3; break;
                    }
                    if (device != null && device.DebugMode == 0)
                    {
                        ch.view_type = 3;
                    }
                    ch.VStart = 0;
                    ch.VLabel = "";
                    DTQHWChannelTools.SetChBitPPG(ch);


                    ch.XStart = 0;
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = "s";

                    ch = AddChannel(ch, "pvr3", sig, ht_channels_info, group);
                }

                if (collectOpt.chPVR > 1 && cs.IsCh(new int[] { 30 }))
                {
                    ch = new DTChannel();
                    cs.SetCh(ch, new int[] { 30 });
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    ch.ch_cattype = DTChCatType.PL;
                    ch.ch_type1 = 7;
                    ch.hwremote_level = 2;
                    ch.view_type = 5;
                    switch (test)
                    {
                        case DTTestType.ArterialVascular:
                        case DTTestType.DopplerVascular:
                            break;
                        default: ch.view_type = 3; break;
                    }
                    if (device != null && device.DebugMode == 0)
                    {
                        ch.view_type = 3;
                    }
                    ch.VStart = 0;
                    ch.VLabel = "";
                    DTQHWChannelTools.SetChBitPPG(ch);


                    ch.XStart = 0;
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = "s";

                    ch = AddChannel(ch, "pvr4", sig, ht_channels_info, group);
                }
            }
            // <<--

            // -->> Vascular
            if (cs.IsCh(new int[] { 8, 29 }))
            {
                // A Doppler wave channel for codes 8 and 29. It is shown only for Doppler vascular
                // tests or in debug mode.
                DTChannel ch = new DTChannel();
                cs.SetCh(ch, new int[] { 8, 29 });
                SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                ch.ch_cattype = DTChCatType.DopplerWave;
                ch.ch_type1 = 1;
                ch.hwremote_level = 2;
                ch.view_type = 5;

                if (test != DTTestType.DopplerVascular)
                {
                    ch.view_type = 3;
                }

                if (device != null && device.DebugMode > 0)
                {
                    ch.view_type = 5;
                }

                ch.VStart = 0;
                ch.VLabel = "";
                DTQHWChannelTools.SetChBitPPG(ch);

                ch.XStart = 0;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = "s";

                ch = AddChannel(ch, "doppler", sig, ht_channels_info, group);
            }
            // <<--


            // -->> Bio impedance
            if (collectOpt.chBioImpedance > 0)
            {
                // The bio-impedance group of eight channels is built only when chBioImpedance is
                // positive and cs matches code 33 or 34. Only the first, "resistance_r", is
                // configured through cs.SetCh. The other seven copy frequency, group and X axis
                // from it.
                if (cs.IsCh(new int[] { 33, 34 }))
                {
                    DTChannel ch = new DTChannel();
                    cs.SetCh(ch, new int[] { 33, 34 });
                    // The bio-impedance channels pass int.MaxValue in the SetupChannelData slot
                    // that the ECG and EEG clones fill from invalid_value. The segment channels
                    // further down pass 0 instead.
                    SetupChannelData(ch, start_time, size_duration, 2147483647, 0, 0, 0, 1, 1);

                    ch.XStart = 0;
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = "s";

                    ch.ch_cattype = DTChCatType.BioImpedance;
                    ch.ch_type1 = 2;
                    ch.VStart = 0;
                    ch.VLabel = "ohm";
                    ch.view_type = 1;
                    ch.hwremote_level = 1;
                    DTQHWChannelTools.SetChBitResistance(ch);
                    ch.Min = -1E6;
                    ch.Max = 1E6;

                    ch = AddChannel(ch, "resistance_r", sig, ht_channels_info, group);

                    // ref_ch keeps the registered resistance channel as the template. ch is then
                    // reused for each following channel, so ref_ch, not ch, must be read for the
                    // shared settings.
                    var ref_ch = ch;
                    ch = new DTChannel()
                    {
                        frequency = ref_ch.frequency,
                        DataType = ref_ch.DataType,
                        group = ref_ch.group
                    };
                    SetupChannelData(ch, start_time, size_duration, 2147483647, 0, 0, 0, 1, 1);

                    ch.XStart = ref_ch.XStart;
                    ch.XStep = ref_ch.XStep;
                    ch.XLabel = ref_ch.XLabel;

                    ch.ch_cattype = DTChCatType.BioImpedance;
                    ch.ch_type1 = 3;
                    ch.VStart = 0;
                    ch.VLabel = "ohm";
                    ch.view_type = 1;
                    ch.hwremote_level = 1;
                    ch.VStep = ref_ch.VStep;
                    // The reactance channel starts its range at 0 but shares the resistance
                    // channel's upper bound and VStep.
                    ch.Min = 0;
                    ch.Max = ref_ch.Max;

                    ch = AddChannel(ch, "impedance_x", sig, ht_channels_info, group);

                    ch = new DTChannel()
                    {
                        frequency = ref_ch.frequency,
                        DataType = ref_ch.DataType,
                        group = ref_ch.group
                    };
                    SetupChannelData(ch, start_time, size_duration, 2147483647, 0, 0, 0, 1, 1);

                    ch.XStart = ref_ch.XStart;
                    ch.XStep = ref_ch.XStep;
                    ch.XLabel = ref_ch.XLabel;

                    ch.ch_cattype = DTChCatType.ElectricCurrent;
                    ch.ch_type1 = 1;
                    ch.VStart = 0;
                    ch.VLabel = "µA";
                    ch.view_type = 3;
                    ch.hwremote_level = 1;
                    // Current, voltage and frequency use one eighth of the resistance VStep with a
                    // floor of 1. For example, a VStep of 16 gives 2, and a VStep of 4 gives 1
                    // whether the division is integer or floating.
                    ch.VStep = ref_ch.VStep / 8;
                    if (ch.VStep < 1)
                    {
                        ch.VStep = 1;
                    }
                    ch.Min = -3000;
                    ch.Max = 3000;

                    ch = AddChannel(ch, "current", sig, ht_channels_info, group);


                    ch = new DTChannel()
                    {
                        frequency = ref_ch.frequency,
                        DataType = ref_ch.DataType,
                        group = ref_ch.group
                    };
                    SetupChannelData(ch, start_time, size_duration, 2147483647, 0, 0, 0, 1, 1);

                    ch.XStart = ref_ch.XStart;
                    ch.XStep = ref_ch.XStep;
                    ch.XLabel = ref_ch.XLabel;

                    ch.ch_cattype = DTChCatType.Voltage;
                    ch.ch_type1 = 1;
                    ch.VStart = 0;
                    ch.VLabel = "µV";
                    ch.view_type = 3;
                    ch.hwremote_level = 1;
                    ch.VStep = ref_ch.VStep / 8;
                    if (ch.VStep < 1)
                    {
                        ch.VStep = 1;
                    }
                    ch.Min = -5E6;
                    ch.Max = 5E6;

                    ch = AddChannel(ch, "voltage", sig, ht_channels_info, group);


                    ch = new DTChannel()
                    {
                        frequency = ref_ch.frequency,
                        DataType = ref_ch.DataType,
                        group = ref_ch.group
                    };
                    // The frequency channel uses the unsigned counterpart of the resistance data
                    // type. The conversion happens before SetupChannelData, so that call sees the
                    // unsigned type.
                    ch.DataType = DSConvert.GetDataTypeUnsigned(ch.DataType);
                    SetupChannelData(ch, start_time, size_duration, 2147483647, 0, 0, 0, 1, 1);

                    ch.XStart = ref_ch.XStart;
                    ch.XStep = ref_ch.XStep;
                    ch.XLabel = ref_ch.XLabel;

                    ch.ch_cattype = DTChCatType.Frequency;
                    ch.ch_type1 = 1;
                    ch.VStart = 0;
                    ch.VLabel = "Hz";
                    ch.view_type = 1;
                    ch.hwremote_level = 1;
                    ch.VStep = ref_ch.VStep / 8;
                    if (ch.VStep < 1)
                    {
                        ch.VStep = 1;
                    }
                    ch.Min = 0;
                    ch.Max = 100000;

                    ch = AddChannel(ch, "frequency", sig, ht_channels_info, group);


                    // Three bookkeeping channels follow with fixed small types and a range of 0 to
                    // 50: "segment" and "segment_mode" store bytes, and "test_type" stores UInt16.
                    // Only "segment" is shown (view 1).
                    ch = new DTChannel()
                    {
                        frequency = ref_ch.frequency,
                        DataType = DSDataType.Byte,
                        group = ref_ch.group
                    };
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    ch.XStart = ref_ch.XStart;
                    ch.XStep = ref_ch.XStep;
                    ch.XLabel = ref_ch.XLabel;

                    ch.ch_cattype = DTChCatType.Segment;
                    ch.ch_type1 = 1;
                    ch.VStart = 0;
                    ch.VLabel = "";
                    ch.view_type = 1;
                    ch.hwremote_level = 1;
                    ch.VStep = 1;
                    ch.Min = 0;
                    ch.Max = 50;

                    ch = AddChannel(ch, "segment", sig, ht_channels_info, group);


                    ch = new DTChannel()
                    {
                        frequency = ref_ch.frequency,
                        DataType = DSDataType.Byte,
                        group = ref_ch.group
                    };
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    ch.XStart = ref_ch.XStart;
                    ch.XStep = ref_ch.XStep;
                    ch.XLabel = ref_ch.XLabel;

                    ch.ch_cattype = DTChCatType.Segment;
                    ch.ch_type1 = 2;
                    ch.VStart = 0;
                    ch.VLabel = "";
                    ch.view_type = 3;
                    ch.hwremote_level = 1;
                    ch.VStep = 1;
                    ch.Min = 0;
                    ch.Max = 50;

                    ch = AddChannel(ch, "segment_mode", sig, ht_channels_info, group);

                    ch = new DTChannel()
                    {
                        frequency = ref_ch.frequency,
                        DataType = DSDataType.UInt16,
                        group = ref_ch.group
                    };
                    SetupChannelData(ch, start_time, size_duration, 0, 0, 0, 0, 1, 1);

                    ch.XStart = ref_ch.XStart;
                    ch.XStep = ref_ch.XStep;
                    ch.XLabel = ref_ch.XLabel;

                    ch.ch_cattype = DTChCatType.Segment;
                    ch.ch_type1 = 3;
                    ch.VStart = 0;
                    ch.VLabel = "";
                    ch.view_type = 3;
                    ch.hwremote_level = 1;
                    ch.VStep = 1;
                    ch.Min = 0;
                    ch.Max = 50;

                    ch = AddChannel(ch, "test_type", sig, ht_channels_info, group);
                }
            }
            // <<--



            // -->> Channels2
            var ch1 = sig.GetChannel(0);
            // ch1 is the first channel in sig and serves as the shared template for
            // SetChannels2..5. When sig is still empty, a blank channel with XLabel "s" and XStart
            // 0 stands in so those calls always receive one.
            if (ch1 == null)
            {
                ch1 = new DTChannel();
                ch1.XLabel = "s";
                ch1.XStart = 0;
            }
            // The four calls run in this order on the same sig, device table, group and template.
            // Channels they add therefore follow everything added above.
            SetChannels2(sig, device, collectOpt, ht_channels_info, cs, group, ch1, test, test1, param, patientinfo, measurementinfo, size_duration, start_time);
            // <<--

            // -->> Channels3
            SetChannels3(sig, device, collectOpt, ht_channels_info, cs, group, ch1, test, test1, param, patientinfo, measurementinfo, size_duration, start_time);
            // <<--

            // -->> Channels4
            SetChannels4(sig, device, collectOpt, ht_channels_info, cs, group, ch1, test, test1, param, patientinfo, measurementinfo, size_duration, start_time);
            // <<--

            // -->> Channels5
            SetChannels5(sig, device, collectOpt, ht_channels_info, cs, group, ch1, test, test1, param, patientinfo, measurementinfo, size_duration, start_time);
            // <<--



            if (device != null && device.channels_info.channel["primary"] == null && sig != null && sig.Size > 0)
            {

                // If no block set "primary", the first channel of sig fills the slot. The slot was
                // cleared at the start only for non-HW7T devices, so an HW7T device may keep an
                // earlier value here.
                device.channels_info.channel["primary"] = sig.GetChannel(0);
            }

            // The returned signal is the passed sig, or the one created at the start when none was
            // passed.
            return sig;
        }
    }
}
