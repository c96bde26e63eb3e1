/*
 * Builds the derived channels of a QHW signal: "ews", the CoSv group, calculated respiration,
 * respiration rate and tension, HRV, QRS intervals, calculated blood pressure, ECG and EEG events,
 * and neurofeedback. Each is set up on a new DTChannel and registered through
 * DTQHWChannelTools.AddChannel into sig and the channels table. Nested gates decide what gets
 * built: a non-null device and channels, a positive chBeatToBeatEngine, the test type, a device
 * flag per family and, for most families, a source channel found by key in channels. channels is
 * read as well as written, so block order matters. The entry stored under "respiration" satisfies
 * the later respiration-rate check, and the NeuroFeedback pair sits outside the beat-to-beat gate.
 */
using System;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTCollectQHW : DTCollectBase2
    {
        /// <summary>
        /// Returns the same sig instance it receives, after adding whichever channels the gates
        /// allow; with a null device or null channels nothing is built and sig comes back as
        /// passed. chPrimary must be non-null whenever any channel is built, because each channel
        /// copies its XStart and XLabel, so all derived channels share the primary channel's X
        /// origin and label. buffer_size (default 300) and data_chunk_size_sec (default 0) are only
        /// forwarded to SetupChannelData. replaceIfExist is only forwarded to AddChannel.
        /// </summary>
        public static GALRALIX.DT.Lib1.DO.Signal.DTSignal SetChannels5(GALRALIX.DT.Lib1.DO.Signal.DTSignal sig, DTQHWDevice device, DTDOCollectOptQHW collectOpt, DSHashtableChannel channels, DTQHWChSettings cs, int replaceIfExist, DTChannel chPrimary, GALRALIX.DT.Lib1.DO.DTTestType test, int test1, DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, double buffer_size = 300, double data_chunk_size_sec = 0)
        {
            // A null device skips every block down to the event channels; the NeuroFeedback block
            // further down repeats its own device and channels check.
            if (device != null)
            {
                // channels serves as the lookup for source channels and as the target of
                // AddChannel and direct assignments, so every block inside this nest needs it
                // non-null.
                if (channels != null)
                {
                    // Every beat-to-beat derived channel depends on chBeatToBeatEngine being
                    // positive; a device reporting zero or less gets none of them, and only the
                    // NeuroFeedback block can still add channels.
                    if (device != null && device.chBeatToBeatEngine > 0)
                    {
                        // Telemonitoring tests, ANS and HRVCustomTest pass this gate, but the ews,
                        // CoSv, ECG-event and EEG-event blocks check IsTelemonitoringTest again,
                        // so ANS and HRVCustomTest can only reach the respiration, HRV, QRS and
                        // blood-pressure blocks. From here on cs must be non-null: the CoSv
                        // condition calls cs.IsCh only after its device checks pass, but the
                        // respiration-calc condition calls cs.IsCh first, with no guard.
                        if (DTQHWChannelTools.IsTelemonitoringTest(test) || test == GALRALIX.DT.Lib1.DO.DTTestType.ANS || test == GALRALIX.DT.Lib1.DO.DTTestType.HRVCustomTest)
                        {
        ////EWS

                            if (device != null && device.chEWS > 0 && DTQHWChannelTools.IsTelemonitoringTest(test))
                            {
                                // ews is built for telemonitoring tests whenever chEWS is
                                // positive, with no source-channel lookup, unlike most families
                                // below.
                                var ch = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                // The 2 Hz rate feeds the XStep below; the same 1 / frequency rule
                                // in every block gives 0.5 here, 0.25 at 4 Hz, 1 at 1 Hz, 2 at 0.5
                                // Hz and 10 at 0.1 Hz.
                                ch.frequency = (double)2;
                                // Every channel this method builds uses group 10, including the
                                // neurofeedback pair.
                                ch.group = 10;
                                ch.DataType = DSDataType.Byte;
                                // Each block assigns frequency and DataType, or calls cs.SetCh,
                                // before SetupChannelData, and sets the axis and range fields
                                // after it; new blocks follow the same order.
                                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                                ch.ch_cattype = DTChCatType.EWS;
                                ch.ch_type1 = 1;
                                // hwremote_level is 1 for ews, the CoSv value channels,
                                // respiration rate and tension, bp_sys_calc and neurofeedback; 4
                                // for icg, respiration_calcimp, HRV and QRS; and 3 for the two
                                // event channels.
                                ch.hwremote_level = 1;
                                ch.XStart = chPrimary.XStart;
                                ch.XStep = (double)1 / ch.frequency;
                                ch.XLabel = chPrimary.XLabel;
                                ch.VStart = (double)0;
                                // With VStep 0.1 the 0..6 Min/Max range is 60 steps, well inside
                                // the 0..255 range of the Byte data type chosen above.
                                ch.VStep = 0.1;
                                ch.VLabel = "";
                                ch.Min = (double)0;
                                ch.Max = (double)6;
                                // The local takes AddChannel's return value. Nothing later in this
                                // block reads it, but in the respiration-calc and blood-pressure
                                // blocks the returned instance is the one written back into
                                // channels.
                                ch = DTQHWChannelTools.AddChannel(ch, "ews", sig, channels, replaceIfExist);
                            }

        ////CoSv Cardiac output, Stroke Volume

                            if (device != null && device.chCoSv > 0 && cs.IsCh(25, 26, 27, 28, 29, 30, 96) && DTQHWChannelTools.IsTelemonitoringTest(test))
                            {
                                // The CoSv family also needs a "respiration_impedance" entry; a
                                // null lookup counts as absent and skips all five channels (icg,
                                // cardiac_output, stroke_volume, TFC, SVRI). The cs.IsCh list in
                                // the condition above (25..30 and 96) is also part of the list the
                                // respiration-calc block excludes, so when cs matches it,
                                // respiration_calcimp is not built.
                                if (channels["respiration_impedance"] != null)
                                {
                                    if (device != null && device.chCoSv > 0)
                                    {
                                        var ch_icg = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        // Here cs.SetCh configures the channel from cs with the
                                        // same ID list, in place of the fixed frequency, group and
                                        // DataType lines used by the other blocks. frequency is
                                        // never assigned in this block, so the XStep below depends
                                        // on what SetCh and SetupChannelData leave. If it were
                                        // zero, the double division would give infinity rather
                                        // than throw.
                                        cs.SetCh(ch_icg, 25, 26, 27, 28, 29, 30, 96);
                                        SetupChannelData(ch_icg, data_chunk_size_sec, buffer_size);
                                        ch_icg.ch_cattype = DTChCatType.ICG;
                                        ch_icg.ch_type1 = 1;
                                        // icg is the only CoSv channel at hwremote_level 4 and the
                                        // only one with a view_type; the four value channels stay
                                        // at level 1 and leave view_type untouched.
                                        ch_icg.hwremote_level = 4;
                                        ch_icg.view_type = 3;
                                        // DebugMode above zero changes only the view_type, from 3
                                        // to 5; every other icg setting is the same in both modes.
                                        if (device != null && device.DebugMode > 0)
                                        {
                                            ch_icg.view_type = 5;
                                        }
                                        ch_icg.XStart = chPrimary.XStart;
                                        ch_icg.XStep = (double)1 / ch_icg.frequency;
                                        ch_icg.XLabel = chPrimary.XLabel;

                                        // The branch reads data_type after SetCh and
                                        // SetupChannelData have run and picks a VStep that spans
                                        // the same 0..1000 range. Byte samples use 4, so 250
                                        // counts reach 1000. Any other type uses 0.0152587890625,
                                        // which is exactly 1000 / 65536, so the full 16-bit count
                                        // span covers 1000.
                                        if (ch_icg.data_type == DSDataType.Byte)
                                        {
                                            ch_icg.VStart = 0;
                                            ch_icg.VStep = 4;
                                            ch_icg.VLabel = "";
                                            ch_icg.Min = 0;
                                            ch_icg.Max = 1000;
                                        }
                                        else
                                        {
                                            ch_icg.VStart = 0;
                                            ch_icg.VStep = 0.0152587890625;
                                            ch_icg.VLabel = "";
                                            ch_icg.Min = 0;
                                            ch_icg.Max = 1000;
                                        }

                                        // Registered under the key "icg"; with replaceIfExist
                                        // passed through, AddChannel decides what happens when
                                        // that key is already present.
                                        ch_icg = DTQHWChannelTools.AddChannel(ch_icg, "icg", sig, channels, replaceIfExist);
                                    }

                                    if (device != null && device.chCoSv > 0)
                                    {
                                        // cardiac_output, stroke_volume and TFC share one layout
                                        // (UInt16 at 2 Hz, hwremote_level 1, VStep 0.1, range
                                        // 0..100) and differ only in ch_type1, VLabel and key.
                                        // SVRI below uses VStep 1 and a 0..5000 range.
                                        var ch_cardiac_output = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_cardiac_output.frequency = (double)2;
                                        ch_cardiac_output.group = 10;
                                        ch_cardiac_output.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_cardiac_output, data_chunk_size_sec, buffer_size);
                                        ch_cardiac_output.ch_cattype = DTChCatType.ICG;
                                        // ch_type1 is 2 here, 4 for stroke_volume, 5 for TFC and
                                        // 10 for SVRI, all under the ICG category; keep these
                                        // values distinct when adding to the family.
                                        ch_cardiac_output.ch_type1 = 2;
                                        ch_cardiac_output.hwremote_level = 1;
                                        ch_cardiac_output.XStart = chPrimary.XStart;
                                        ch_cardiac_output.XStep = (double)1 / ch_cardiac_output.frequency;
                                        ch_cardiac_output.XLabel = chPrimary.XLabel;
                                        ch_cardiac_output.VStart = (double)0;
                                        ch_cardiac_output.VStep = 0.1;
                                        ch_cardiac_output.VLabel = "l/min";
                                        ch_cardiac_output.Min = (double)0;
                                        ch_cardiac_output.Max = (double)100;
                                        // Each CoSv value channel repeats the chCoSv check on its
                                        // own, so any one of them can be removed without affecting
                                        // the others.
                                        ch_cardiac_output = DTQHWChannelTools.AddChannel(ch_cardiac_output, "cardiac_output", sig, channels, replaceIfExist);
                                    }

                                    if (device != null && device.chCoSv > 0)
                                    {
                                        var ch_stroke_volume = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_stroke_volume.frequency = (double)2;
                                        ch_stroke_volume.group = 10;
                                        ch_stroke_volume.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_stroke_volume, data_chunk_size_sec, buffer_size);
                                        ch_stroke_volume.ch_cattype = DTChCatType.ICG;
                                        ch_stroke_volume.ch_type1 = 4;
                                        ch_stroke_volume.hwremote_level = 1;
                                        ch_stroke_volume.XStart = chPrimary.XStart;
                                        ch_stroke_volume.XStep = (double)1 / ch_stroke_volume.frequency;
                                        ch_stroke_volume.XLabel = chPrimary.XLabel;
                                        ch_stroke_volume.VStart = (double)0;
                                        ch_stroke_volume.VStep = 0.1;
                                        ch_stroke_volume.VLabel = "ml";
                                        ch_stroke_volume.Min = (double)0;
                                        ch_stroke_volume.Max = (double)100;
                                        ch_stroke_volume = DTQHWChannelTools.AddChannel(ch_stroke_volume, "stroke_volume", sig, channels, replaceIfExist);
                                    }

                                    if (device != null && device.chCoSv > 0)
                                    {
                                        var ch_tfc = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_tfc.frequency = (double)2;
                                        ch_tfc.group = 10;
                                        ch_tfc.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_tfc, data_chunk_size_sec, buffer_size);
                                        ch_tfc.ch_cattype = DTChCatType.ICG;
                                        ch_tfc.ch_type1 = 5;
                                        ch_tfc.hwremote_level = 1;
                                        ch_tfc.XStart = chPrimary.XStart;
                                        ch_tfc.XStep = (double)1 / ch_tfc.frequency;
                                        ch_tfc.XLabel = chPrimary.XLabel;
                                        ch_tfc.VStart = (double)0;
                                        ch_tfc.VStep = 0.1;
                                        ch_tfc.VLabel = "1/KOhm";
                                        ch_tfc.Min = (double)0;
                                        ch_tfc.Max = (double)100;
                                        ch_tfc = DTQHWChannelTools.AddChannel(ch_tfc, "TFC", sig, channels, replaceIfExist);
                                    }

                                    if (device != null && device.chCoSv > 0)
                                    {
                                        // VStep 1 up to Max 5000 is 5000 counts, comfortably
                                        // inside UInt16's 65535.
                                        var ch_svri = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_svri.frequency = (double)2;
                                        ch_svri.group = 10;
                                        ch_svri.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_svri, data_chunk_size_sec, buffer_size);
                                        ch_svri.ch_cattype = DTChCatType.ICG;
                                        ch_svri.ch_type1 = 10;
                                        ch_svri.hwremote_level = 1;
                                        ch_svri.XStart = chPrimary.XStart;
                                        ch_svri.XStep = (double)1 / ch_svri.frequency;
                                        ch_svri.XLabel = chPrimary.XLabel;
                                        ch_svri.VStart = (double)0;
                                        ch_svri.VStep = (double)1;
                                        ch_svri.VLabel = "dyn s m2/cm5";
                                        ch_svri.Min = (double)0;
                                        ch_svri.Max = (double)5000;
                                        // SVRI is the last CoSv channel; after it control falls
                                        // through to the respiration-calc check, which does not
                                        // look at anything this group added.
                                        ch_svri = DTQHWChannelTools.AddChannel(ch_svri, "SVRI", sig, channels, replaceIfExist);
                                    }
                                }
                            }

        ////chBitCalc Respiration

                            if (!cs.IsCh(25, 26, 27, 28, 29, 30, 96, 114, 115, 116, 117) && device != null && device.chRespCalc == 19)
                            {
                                // The calculated respiration channel is built only when no
                                // "respiration" entry exists, so this block never replaces one
                                // already there. The condition above also requires chRespCalc to
                                // equal exactly 19 (other positive values build nothing here) and
                                // cs to be outside 25..30, 96 and 114..117.
                                if (channels["respiration"] == null)
                                {
                                    // The calculated channel also needs an "ecg" source; without
                                    // one, "respiration" stays empty and the respiration-rate
                                    // block below is skipped as well.
                                    if (channels["ecg"] != null)
                                    {
                                        var ch_ri = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        // respiration_calcimp is the only 4 Hz channel in this
                                        // method, giving an XStep of 0.25; it is UInt16,
                                        // hwremote_level 4 and view_type 5.
                                        ch_ri.frequency = (double)4;
                                        ch_ri.group = 10;
                                        ch_ri.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_ri, data_chunk_size_sec, buffer_size);
                                        ch_ri.ch_cattype = DTChCatType.RespirationFlow;
                                        ch_ri.ch_type1 = 19;
                                        ch_ri.hwremote_level = 4;
                                        ch_ri.view_type = 5;
                                        ch_ri.XStart = chPrimary.XStart;
                                        ch_ri.XStep = (double)1 / ch_ri.frequency;
                                        ch_ri.XLabel = chPrimary.XLabel;
                                        // The V-axis fields (VStart, VStep, VLabel, Min, Max) are
                                        // not set in this block; SetChBitResp is called where the
                                        // other blocks set them.
                                        DTQHWChannelTools.SetChBitResp(ch_ri);
                                        // The channel is registered under "respiration_calcimp",
                                        // and the line below also stores it under "respiration".
                                        ch_ri = DTQHWChannelTools.AddChannel(ch_ri, "respiration_calcimp", sig, channels, replaceIfExist);

                                        if (channels != null)
                                        {
                                            // Storing the channel under "respiration" as well
                                            // makes it a source for the respiration-rate block
                                            // below. Example: a device with chRespRate above zero,
                                            // chRespCalc 19 and an ECG but no "respiration" entry
                                            // still gets respiration_rate and respiration_tension.
                                            // The stored object is the instance AddChannel
                                            // returned.
                                            channels["respiration"] = ch_ri; //UPDATE the channelSources array bit calc
                                        }
                                    }
                                }
                            }

        ////chRespRate Respiration Rate

                            if (device != null && device.chRespRate > 0)
                            {
                                // respiration_rate and respiration_tension both need a
                                // "respiration" entry, which may be one that was already there or
                                // the calculated one stored just above.
                                if (channels["respiration"] != null)
                                {
                                    if (device != null && device.chRespRate > 0)
                                    {
                                        var ch_r1 = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_r1.frequency = (double)2;
                                        ch_r1.group = 10;
                                        ch_r1.DataType = DSDataType.Byte;
                                        // respiration_rate is one of only two channels whose
                                        // SetupChannelData call passes three extra arguments (0,
                                        // 0, 100 here); the other is bp_sys_calc.
                                        SetupChannelData(ch_r1, data_chunk_size_sec, buffer_size, 0, 0, 100);
                                        ch_r1.ch_cattype = DTChCatType.Respiration;
                                        ch_r1.ch_type1 = 7;
                                        ch_r1.hwremote_level = 1;
                                        // Both respiration channels use view_type 4, which no
                                        // other channel in this method uses.
                                        ch_r1.view_type = 4;
                                        ch_r1.XStart = chPrimary.XStart;
                                        ch_r1.XStep = (double)1 / ch_r1.frequency;
                                        ch_r1.XLabel = chPrimary.XLabel;
                                        ch_r1.VStart = (double)0;
                                        ch_r1.VStep = (double)1;
                                        ch_r1.VLabel = "r/min";
                                        ch_r1.Min = (double)0;
                                        // Byte samples with VStep 1 over 0..60 r/min need 60
                                        // counts, within a byte.
                                        ch_r1.Max = (double)60;
                                        ch_r1 = DTQHWChannelTools.AddChannel(ch_r1, "respiration_rate", sig, channels, replaceIfExist);
                                    }

                                    // respiration_tension matches respiration_rate except for
                                    // ch_type1 8, an empty VLabel, a 0..100 range and the default
                                    // SetupChannelData call.
                                    if (device != null && device.chRespRate > 0)
                                    {
                                        var ch_r2 = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_r2.frequency = (double)2;
                                        ch_r2.group = 10;
                                        ch_r2.DataType = DSDataType.Byte;
                                        SetupChannelData(ch_r2, data_chunk_size_sec, buffer_size);
                                        ch_r2.ch_cattype = DTChCatType.Respiration;
                                        ch_r2.ch_type1 = 8;
                                        ch_r2.hwremote_level = 1;
                                        ch_r2.view_type = 4;
                                        ch_r2.XStart = chPrimary.XStart;
                                        ch_r2.XStep = (double)1 / ch_r2.frequency;
                                        ch_r2.XLabel = chPrimary.XLabel;
                                        ch_r2.VStart = (double)0;
                                        ch_r2.VStep = (double)1;
                                        ch_r2.VLabel = "";
                                        ch_r2.Min = (double)0;
                                        ch_r2.Max = (double)100;
                                        ch_r2 = DTQHWChannelTools.AddChannel(ch_r2, "respiration_tension", sig, channels, replaceIfExist);
                                    }
                                }
                            }

        ////chHRV HRV

                            if (device != null && device.chHRV > 0)
                            {
        //chHRVsdnn

                                if (device != null && device.chHRV > 0)
                                {
                                    // The seven HRV channels (sdnn, vlf, lf, hf, tp, lfhf, relax)
                                    // need only chHRV above zero and no source channel. All are
                                    // UInt16 at 0.1 Hz, so XStep is 10 and there is one sample
                                    // every 10 X units.
                                    var ch_HRVsdnn = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                    ch_HRVsdnn.frequency = 0.1;
                                    ch_HRVsdnn.group = 10;
                                    ch_HRVsdnn.DataType = DSDataType.UInt16;
                                    SetupChannelData(ch_HRVsdnn, data_chunk_size_sec, buffer_size);
                                    ch_HRVsdnn.ch_cattype = DTChCatType.HRV;
                                    ch_HRVsdnn.ch_type1 = 10017;
                                    ch_HRVsdnn.hwremote_level = 4;
                                    ch_HRVsdnn.view_type = 3;
                                    ch_HRVsdnn.XStart = chPrimary.XStart;
                                    ch_HRVsdnn.XStep = (double)1 / ch_HRVsdnn.frequency;
                                    ch_HRVsdnn.XLabel = chPrimary.XLabel;
                                    ch_HRVsdnn.VStart = (double)0;
                                    ch_HRVsdnn.VStep = (double)1;
                                    ch_HRVsdnn.VLabel = "ms";
                                    ch_HRVsdnn.Min = (double)0;
                                    ch_HRVsdnn.Max = (double)200;
                                    // Each HRV channel is registered under its own "hrv_" key;
                                    // ch_type1 is the other field that tells them apart.
                                    ch_HRVsdnn = DTQHWChannelTools.AddChannel(ch_HRVsdnn, "hrv_sdnn", sig, channels, replaceIfExist);
                                }

        //chHRVvlf

                                if (device != null && device.chHRV > 0)
                                {
                                    // vlf, lf and hf share the ms²/Hz label and the 0..500 range
                                    // and differ only in ch_type1 and key; tp below keeps the
                                    // label and doubles Max to 1000.
                                    var ch_HRVvlf = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                    ch_HRVvlf.frequency = 0.1;
                                    ch_HRVvlf.group = 10;
                                    ch_HRVvlf.DataType = DSDataType.UInt16;
                                    SetupChannelData(ch_HRVvlf, data_chunk_size_sec, buffer_size);
                                    ch_HRVvlf.ch_cattype = DTChCatType.HRV;
                                    ch_HRVvlf.ch_type1 = 10020;
                                    ch_HRVvlf.hwremote_level = 4;
                                    ch_HRVvlf.view_type = 3;
                                    ch_HRVvlf.XStart = chPrimary.XStart;
                                    ch_HRVvlf.XStep = (double)1 / ch_HRVvlf.frequency;
                                    ch_HRVvlf.XLabel = chPrimary.XLabel;
                                    ch_HRVvlf.VStart = (double)0;
                                    ch_HRVvlf.VStep = (double)1;
                                    ch_HRVvlf.VLabel = "ms²/Hz";
                                    ch_HRVvlf.Min = (double)0;
                                    ch_HRVvlf.Max = (double)500;
                                    ch_HRVvlf = DTQHWChannelTools.AddChannel(ch_HRVvlf, "hrv_vlf", sig, channels, replaceIfExist);
                                }

        //chHRVlf

                                if (device != null && device.chHRV > 0)
                                {
                                    var ch_HRVlf = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                    ch_HRVlf.frequency = 0.1;
                                    ch_HRVlf.group = 10;
                                    ch_HRVlf.DataType = DSDataType.UInt16;
                                    SetupChannelData(ch_HRVlf, data_chunk_size_sec, buffer_size);
                                    ch_HRVlf.ch_cattype = DTChCatType.HRV;
                                    ch_HRVlf.ch_type1 = 10021;
                                    ch_HRVlf.hwremote_level = 4;
                                    ch_HRVlf.view_type = 3;
                                    ch_HRVlf.XStart = chPrimary.XStart;
                                    ch_HRVlf.XStep = (double)1 / ch_HRVlf.frequency;
                                    ch_HRVlf.XLabel = chPrimary.XLabel;
                                    ch_HRVlf.VStart = (double)0;
                                    ch_HRVlf.VStep = (double)1;
                                    ch_HRVlf.VLabel = "ms²/Hz";
                                    ch_HRVlf.Min = (double)0;
                                    ch_HRVlf.Max = (double)500;
                                    ch_HRVlf = DTQHWChannelTools.AddChannel(ch_HRVlf, "hrv_lf", sig, channels, replaceIfExist);
                                }

        //chHRVhf

                                if (device != null && device.chHRV > 0)
                                {
                                    var ch_HRVhf = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                    ch_HRVhf.frequency = 0.1;
                                    ch_HRVhf.group = 10;
                                    ch_HRVhf.DataType = DSDataType.UInt16;
                                    SetupChannelData(ch_HRVhf, data_chunk_size_sec, buffer_size);
                                    ch_HRVhf.ch_cattype = DTChCatType.HRV;
                                    ch_HRVhf.ch_type1 = 10022;
                                    ch_HRVhf.hwremote_level = 4;
                                    ch_HRVhf.view_type = 3;
                                    ch_HRVhf.XStart = chPrimary.XStart;
                                    ch_HRVhf.XStep = (double)1 / ch_HRVhf.frequency;
                                    ch_HRVhf.XLabel = chPrimary.XLabel;
                                    ch_HRVhf.VStart = (double)0;
                                    ch_HRVhf.VStep = (double)1;
                                    ch_HRVhf.VLabel = "ms²/Hz";
                                    ch_HRVhf.Min = (double)0;
                                    ch_HRVhf.Max = (double)500;
                                    ch_HRVhf = DTQHWChannelTools.AddChannel(ch_HRVhf, "hrv_hf", sig, channels, replaceIfExist);
                                }

        //chHRVtp

                                if (device != null && device.chHRV > 0)
                                {
                                    var ch_HRVtp = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                    ch_HRVtp.frequency = 0.1;
                                    ch_HRVtp.group = 10;
                                    ch_HRVtp.DataType = DSDataType.UInt16;
                                    SetupChannelData(ch_HRVtp, data_chunk_size_sec, buffer_size);
                                    ch_HRVtp.ch_cattype = DTChCatType.HRV;
                                    ch_HRVtp.ch_type1 = 10031;
                                    ch_HRVtp.hwremote_level = 4;
                                    ch_HRVtp.view_type = 3;
                                    ch_HRVtp.XStart = chPrimary.XStart;
                                    ch_HRVtp.XStep = (double)1 / ch_HRVtp.frequency;
                                    ch_HRVtp.XLabel = chPrimary.XLabel;
                                    ch_HRVtp.VStart = (double)0;
                                    ch_HRVtp.VStep = (double)1;
                                    ch_HRVtp.VLabel = "ms²/Hz";
                                    ch_HRVtp.Min = (double)0;
                                    ch_HRVtp.Max = (double)1000;
                                    ch_HRVtp = DTQHWChannelTools.AddChannel(ch_HRVtp, "hrv_tp", sig, channels, replaceIfExist);
                                }

        //chHRVlfhf

                                if (device != null && device.chHRV > 0)
                                {
                                    var ch_HRVvlfhf = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                    ch_HRVvlfhf.frequency = 0.1;
                                    ch_HRVvlfhf.group = 10;
                                    ch_HRVvlfhf.DataType = DSDataType.UInt16;
                                    SetupChannelData(ch_HRVvlfhf, data_chunk_size_sec, buffer_size);
                                    ch_HRVvlfhf.ch_cattype = DTChCatType.HRV;
                                    ch_HRVvlfhf.ch_type1 = 10426;
                                    ch_HRVvlfhf.hwremote_level = 4;
                                    ch_HRVvlfhf.view_type = 3;
                                    ch_HRVvlfhf.XStart = chPrimary.XStart;
                                    ch_HRVvlfhf.XStep = (double)1 / ch_HRVvlfhf.frequency;
                                    ch_HRVvlfhf.XLabel = chPrimary.XLabel;
                                    ch_HRVvlfhf.VStart = (double)0;
                                    // lfhf has no unit label and a finer VStep of 0.01, so its
                                    // 0..5 range takes 500 steps.
                                    ch_HRVvlfhf.VStep = 0.01;
                                    ch_HRVvlfhf.VLabel = "";
                                    ch_HRVvlfhf.Min = (double)0;
                                    ch_HRVvlfhf.Max = (double)5;
                                    ch_HRVvlfhf = DTQHWChannelTools.AddChannel(ch_HRVvlfhf, "hrv_lfhf", sig, channels, replaceIfExist);
                                }

        //chHRVrelax

                                if (device != null && device.chHRV > 0)
                                {
                                    // relax is the only HRV channel that does not assign
                                    // view_type. With VStep 0.01 its 0..100 range takes 10000
                                    // steps, within UInt16.
                                    var ch_HRVrelax = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                    ch_HRVrelax.frequency = 0.1;
                                    ch_HRVrelax.group = 10;
                                    ch_HRVrelax.DataType = DSDataType.UInt16;
                                    SetupChannelData(ch_HRVrelax, data_chunk_size_sec, buffer_size);
                                    ch_HRVrelax.ch_cattype = DTChCatType.HRV;
                                    ch_HRVrelax.ch_type1 = 10345;
                                    ch_HRVrelax.hwremote_level = 4;
                                    ch_HRVrelax.XStart = chPrimary.XStart;
                                    ch_HRVrelax.XStep = (double)1 / ch_HRVrelax.frequency;
                                    ch_HRVrelax.XLabel = chPrimary.XLabel;
                                    ch_HRVrelax.VStart = (double)0;
                                    ch_HRVrelax.VStep = 0.01;
                                    ch_HRVrelax.VLabel = "";
                                    ch_HRVrelax.Min = (double)0;
                                    ch_HRVrelax.Max = (double)100;
                                    ch_HRVrelax = DTQHWChannelTools.AddChannel(ch_HRVrelax, "hrv_relax", sig, channels, replaceIfExist);
                                }
                            }

            ////chECGHisto qrs

                            if (device != null && device.chQRS > 0)
                            {
                                // The six QRS channels need chQRS above zero and an "ecg" entry.
                                // All are UInt16 at 0.5 Hz (XStep 2) with category EEGParam and
                                // hwremote_level 4. Each sits in its own block, which is why the
                                // name ch_qrs can be declared again in each.
                                if (channels["ecg"] != null)
                                {
                                    if (device != null && device.chQRS > 0)
                                    {
                                        var ch_qrs = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_qrs.frequency = 0.5;
                                        ch_qrs.group = 10;
                                        ch_qrs.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_qrs, data_chunk_size_sec, buffer_size);
                                        ch_qrs.ch_cattype = DTChCatType.EEGParam;
                                        ch_qrs.ch_type1 = 10049;
                                        ch_qrs.hwremote_level = 4;
                                        ch_qrs.XStart = chPrimary.XStart;
                                        ch_qrs.XStep = (double)1 / ch_qrs.frequency;
                                        ch_qrs.XLabel = chPrimary.XLabel;
                                        ch_qrs.VStart = (double)0;
                                        ch_qrs.VStep = (double)1;
                                        ch_qrs.VLabel = "ms";
                                        ch_qrs.Min = (double)0;
                                        // "qrs" tops out at 500 ms, while the interval channels
                                        // that follow use 1000 ms; it and qrs_qt_interval leave
                                        // view_type unset, and the other four set it to 3.
                                        ch_qrs.Max = (double)500;
                                        ch_qrs = DTQHWChannelTools.AddChannel(ch_qrs, "qrs", sig, channels, replaceIfExist);
                                    }

            //chQRSStInter ecgqrsstinterval

                                    if (device != null && device.chQRS > 0)
                                    {
                                        var ch_qrs = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_qrs.frequency = 0.5;
                                        ch_qrs.group = 10;
                                        ch_qrs.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_qrs, data_chunk_size_sec, buffer_size);
                                        ch_qrs.ch_cattype = DTChCatType.EEGParam;
                                        // ch_type1 separates these ms-valued channels: 10049 for
                                        // qrs, 10047 for st interval, 11390 for qt, 10045 for pr.
                                        ch_qrs.ch_type1 = 10047;
                                        ch_qrs.hwremote_level = 4;
                                        ch_qrs.view_type = 3;
                                        ch_qrs.XStart = chPrimary.XStart;
                                        ch_qrs.XStep = (double)1 / ch_qrs.frequency;
                                        ch_qrs.XLabel = chPrimary.XLabel;
                                        ch_qrs.VStart = (double)0;
                                        ch_qrs.VStep = (double)1;
                                        ch_qrs.VLabel = "ms";
                                        ch_qrs.Min = (double)0;
                                        ch_qrs.Max = (double)1000;
                                        ch_qrs = DTQHWChannelTools.AddChannel(ch_qrs, "qrs_st_interval", sig, channels, replaceIfExist);
                                    }

            //chQRSQTinter ecgqrsqt

                                    if (device != null && device.chQRS > 0)
                                    {
                                        var ch_qrs = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_qrs.frequency = 0.5;
                                        ch_qrs.group = 10;
                                        ch_qrs.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_qrs, data_chunk_size_sec, buffer_size);
                                        ch_qrs.ch_cattype = DTChCatType.EEGParam;
                                        ch_qrs.ch_type1 = 11390;
                                        ch_qrs.hwremote_level = 4;
                                        ch_qrs.XStart = chPrimary.XStart;
                                        ch_qrs.XStep = (double)1 / ch_qrs.frequency;
                                        ch_qrs.XLabel = chPrimary.XLabel;
                                        ch_qrs.VStart = (double)0;
                                        ch_qrs.VStep = (double)1;
                                        ch_qrs.VLabel = "ms";
                                        ch_qrs.Min = (double)0;
                                        ch_qrs.Max = (double)1000;
                                        ch_qrs = DTQHWChannelTools.AddChannel(ch_qrs, "qrs_qt_interval", sig, channels, replaceIfExist);
                                    }

            //chQRSSTEle ecgqrsstelevmv

                                    if (device != null && device.chQRS > 0)
                                    {
                                        var ch_qrs = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_qrs.frequency = 0.5;
                                        ch_qrs.group = 10;
                                        ch_qrs.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_qrs, data_chunk_size_sec, buffer_size);
                                        ch_qrs.ch_cattype = DTChCatType.EEGParam;
                                        ch_qrs.ch_type1 = 11391;
                                        ch_qrs.hwremote_level = 4;
                                        ch_qrs.view_type = 3;
                                        ch_qrs.XStart = chPrimary.XStart;
                                        ch_qrs.XStep = (double)1 / ch_qrs.frequency;
                                        ch_qrs.XLabel = chPrimary.XLabel;
                                        // ST elevation and ST delta are the signed pair: VStart
                                        // and Min are -5, Max is 5, labelled mv. At VStep 0.001
                                        // the 10-unit span holds 10000 steps, within UInt16's
                                        // 65535.
                                        ch_qrs.VStart = -(double)5;
                                        // 1.0 / 1000 is floating-point division and gives 0.001;
                                        // written as 1 / 1000 it would be integer division and
                                        // give 0.
                                        ch_qrs.VStep = 1.0 / 1000;
                                        ch_qrs.VLabel = "mv";
                                        ch_qrs.Min = -(double)5;
                                        ch_qrs.Max = (double)5;
                                        ch_qrs = DTQHWChannelTools.AddChannel(ch_qrs, "qrs_st_elevation", sig, channels, replaceIfExist);
                                    }

            //chQRSSTdelt ecgqrsstdeltamv

                                    if (device != null && device.chQRS > 0)
                                    {
                                        var ch_qrs = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_qrs.frequency = 0.5;
                                        ch_qrs.group = 10;
                                        ch_qrs.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_qrs, data_chunk_size_sec, buffer_size);
                                        ch_qrs.ch_cattype = DTChCatType.EEGParam;
                                        ch_qrs.ch_type1 = 11392;
                                        ch_qrs.hwremote_level = 4;
                                        ch_qrs.view_type = 3;
                                        ch_qrs.XStart = chPrimary.XStart;
                                        ch_qrs.XStep = (double)1 / ch_qrs.frequency;
                                        ch_qrs.XLabel = chPrimary.XLabel;
                                        ch_qrs.VStart = -(double)5;
                                        ch_qrs.VStep = 1.0 / 1000;
                                        ch_qrs.VLabel = "mv";
                                        ch_qrs.Min = -(double)5;
                                        ch_qrs.Max = (double)5;
                                        // qrs_st_delta copies qrs_st_elevation except for ch_type1
                                        // 11392 and its key.
                                        ch_qrs = DTQHWChannelTools.AddChannel(ch_qrs, "qrs_st_delta", sig, channels, replaceIfExist);
                                    }

            //chQRSpr ecgqrsprinterval

                                    if (device != null && device.chQRS > 0)
                                    {
                                        var ch_qrs = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                        ch_qrs.frequency = 0.5;
                                        ch_qrs.group = 10;
                                        ch_qrs.DataType = DSDataType.UInt16;
                                        SetupChannelData(ch_qrs, data_chunk_size_sec, buffer_size);
                                        ch_qrs.ch_cattype = DTChCatType.EEGParam;
                                        ch_qrs.ch_type1 = 10045;
                                        ch_qrs.hwremote_level = 4;
                                        ch_qrs.view_type = 3;
                                        ch_qrs.XStart = chPrimary.XStart;
                                        ch_qrs.XStep = (double)1 / ch_qrs.frequency;
                                        ch_qrs.XLabel = chPrimary.XLabel;
                                        ch_qrs.VStart = (double)0;
                                        ch_qrs.VStep = (double)1;
                                        ch_qrs.VLabel = "ms";
                                        ch_qrs.Min = (double)0;
                                        ch_qrs.Max = (double)1000;
                                        // qrs_pr_interval closes the QRS group; it has the same
                                        // layout as qrs_st_interval apart from ch_type1 and key.
                                        ch_qrs = DTQHWChannelTools.AddChannel(ch_qrs, "qrs_pr_interval", sig, channels, replaceIfExist);
                                    }
                                }
                            }

        ////chBPCalc Blood Pressure

                            if (device != null && device.chBPCalc == 19)
                            {
                                // Calculated blood pressure needs chBPCalc to equal exactly 19,
                                // plus both a "pl" and an "ecg" entry; missing either skips the
                                // block.
                                if (channels["pl"] != null)
                                {
                                    if (channels["ecg"] != null)
                                    {
                                        // The channel is built when no "bp_sys" entry exists, or
                                        // when BeatToBeatEngine has Enable_BloodPressure set.
                                        // Through the null-conditional, a null BeatToBeatEngine
                                        // compares as not true, so an existing bp_sys and a null
                                        // engine object build nothing.
                                        if (channels["bp_sys"] == null || (device != null && device.BeatToBeatEngine?.Enable_BloodPressure == true))
                                        {
                                            var ch_bp = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                            ch_bp.frequency = (double)2;
                                            ch_bp.group = 10;
                                            ch_bp.DataType = DSDataType.Byte;
                                            // The last extra argument, 255, equals this channel's
                                            // Max and the largest Byte value; with VStep 1 the
                                            // 0..255 mmHg range uses the whole byte.
                                            SetupChannelData(ch_bp, data_chunk_size_sec, buffer_size, 0, 30, 255);
                                            ch_bp.ch_cattype = DTChCatType.BloodPressure;
                                            // zoom_min is set on no other channel in this method.
                                            ch_bp.zoom_min = 50;
                                            ch_bp.ch_type1 = 8;
                                            if (channels["bp_sys"] != null)
                                            {
                                                ch_bp.ch_type1 = 8;
                                            }
                                            ch_bp.hwremote_level = 1;
                                            // view_type is assigned only in debug mode (to 1);
                                            // otherwise this block leaves it as it was after
                                            // SetupChannelData.
                                            if (device != null && device.DebugMode > 0)
                                            {
                                                ch_bp.view_type = 1;
                                            }
                                            ch_bp.XStart = chPrimary.XStart;
                                            ch_bp.XStep = (double)1 / ch_bp.frequency;
                                            ch_bp.XLabel = chPrimary.XLabel;
                                            ch_bp.VStart = (double)0;
                                            ch_bp.VStep = (double)1;
                                            ch_bp.VLabel = "mmHg";
                                            ch_bp.Min = (double)0;
                                            ch_bp.Max = (double)255;
                                            // The calculated channel always goes under its own key
                                            // "bp_sys_calc", whether or not a "bp_sys" entry
                                            // exists.
                                            ch_bp = DTQHWChannelTools.AddChannel(ch_bp, "bp_sys_calc", sig, channels, replaceIfExist);

                                            // Only an empty "bp_sys" slot is filled, so an
                                            // existing bp_sys is never overwritten. Example:
                                            // bp_sys present and Enable_BloodPressure true adds
                                            // bp_sys_calc and leaves bp_sys alone; bp_sys absent
                                            // adds bp_sys_calc and also stores it as bp_sys.
                                            if (channels != null && channels["bp_sys"] == null)
                                            {
                                                channels["bp_sys"] = ch_bp; //UPDATE the channel SOURCES array - bit calc
                                            }
                                        }
                                    }
                                }
                            }


        ////chECGEvents

                            if (device != null && device.chECGEvents > 0 && DTQHWChannelTools.IsTelemonitoringTest(test))
                            {
                                // ECG events are built only for telemonitoring tests, with
                                // chECGEvents above zero and an "ecg" entry. They are UInt16 at 1
                                // Hz, so XStep is 1.
                                if (channels["ecg"] != null)
                                {
                                    var ch_ecg_events = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                    ch_ecg_events.frequency = (double)1;
                                    ch_ecg_events.group = 10;
                                    ch_ecg_events.DataType = DSDataType.UInt16;
                                    SetupChannelData(ch_ecg_events, data_chunk_size_sec, buffer_size);
                                    ch_ecg_events.ch_cattype = DTChCatType.Events;
                                    ch_ecg_events.ch_type1 = 2;
                                    ch_ecg_events.hwremote_level = 3;
                                    ch_ecg_events.XStart = chPrimary.XStart;
                                    ch_ecg_events.XStep = (double)1 / ch_ecg_events.frequency;
                                    ch_ecg_events.XLabel = chPrimary.XLabel;
                                    ch_ecg_events.VStart = (double)0;
                                    ch_ecg_events.VStep = (double)1;
                                    ch_ecg_events.VLabel = "";
                                    ch_ecg_events.Min = (double)0;
                                    ch_ecg_events.Max = (double)5000;
                                    // view_type is set last here, after the range fields; its
                                    // position does not matter, since nothing reads it before
                                    // AddChannel.
                                    ch_ecg_events.view_type = 3;
                                    ch_ecg_events = DTQHWChannelTools.AddChannel(ch_ecg_events, "ecg_events", sig, channels, replaceIfExist);
                                }
                            }

        ////chEEGEvents

                            if (device != null && device.chEEG > 0 && DTQHWChannelTools.IsTelemonitoringTest(test))
                            {
                                // EEG events use the device's chEEG flag rather than an
                                // events-specific one, and need an "eeg" entry. Otherwise they
                                // match ecg_events apart from ch_type1 4 and the key.
                                if (channels["eeg"] != null)
                                {
                                    var ch_eeg_events = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                                    ch_eeg_events.frequency = (double)1;
                                    ch_eeg_events.group = 10;
                                    ch_eeg_events.DataType = DSDataType.UInt16;
                                    SetupChannelData(ch_eeg_events, data_chunk_size_sec, buffer_size);
                                    ch_eeg_events.ch_cattype = DTChCatType.Events;
                                    ch_eeg_events.ch_type1 = 4;
                                    ch_eeg_events.hwremote_level = 3;
                                    ch_eeg_events.XStart = chPrimary.XStart;
                                    ch_eeg_events.XStep = (double)1 / ch_eeg_events.frequency;
                                    ch_eeg_events.XLabel = chPrimary.XLabel;
                                    ch_eeg_events.VStart = (double)0;
                                    ch_eeg_events.VStep = (double)1;
                                    ch_eeg_events.VLabel = "";
                                    ch_eeg_events.Min = (double)0;
                                    ch_eeg_events.Max = (double)5000;
                                    ch_eeg_events.view_type = 3;
                                    ch_eeg_events = DTQHWChannelTools.AddChannel(ch_eeg_events, "eeg_events", sig, channels, replaceIfExist);
                                }
                            }
                        }
                    }
                }
            }

            // This block lies outside the beat-to-beat and test gates above, so it depends only on
            // non-null device and channels and a NeuroFeedback test, whatever chBeatToBeatEngine
            // reports.
            if (device != null && channels != null)
            {
                if (test == GALRALIX.DT.Lib1.DO.DTTestType.NeuroFeedback)
                {
        //NeuroFeedback

                    var ch_neurofeedback = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                    // The score channel is Byte at 1 Hz, range 0..100 with VStep 1, and the only
                    // channel here that also sets view_type_collect (4) alongside view_type 1.
                    ch_neurofeedback.frequency = (double)1;
                    ch_neurofeedback.group = 10;
                    ch_neurofeedback.DataType = DSDataType.Byte;
                    SetupChannelData(ch_neurofeedback, data_chunk_size_sec, buffer_size);
                    ch_neurofeedback.ch_cattype = DTChCatType.NeuroFeedback;
                    ch_neurofeedback.ch_type1 = 1;
                    ch_neurofeedback.hwremote_level = 1;
                    ch_neurofeedback.XStart = chPrimary.XStart;
                    ch_neurofeedback.XStep = (double)1 / ch_neurofeedback.frequency;
                    ch_neurofeedback.XLabel = chPrimary.XLabel;
                    ch_neurofeedback.VStart = (double)0;
                    ch_neurofeedback.VStep = (double)1;
                    ch_neurofeedback.VLabel = "";
                    ch_neurofeedback.Min = (double)0;
                    ch_neurofeedback.Max = (double)100;
                    ch_neurofeedback.view_type = 1;
                    ch_neurofeedback.view_type_collect = 4;
                    // Registered as "neurofeedback_score" before the local is reused for the
                    // threshold channel.
                    ch_neurofeedback = DTQHWChannelTools.AddChannel(ch_neurofeedback, "neurofeedback_score", sig, channels, replaceIfExist);

                    // The local is reassigned to a new channel, so the score instance AddChannel
                    // returned is no longer held in this method.
                    ch_neurofeedback = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                    ch_neurofeedback.frequency = (double)1;
                    ch_neurofeedback.group = 10;
                    // Double64 appears only on this channel; it is also the only neurofeedback
                    // channel with a range reaching below zero, -1000 to 1000.
                    ch_neurofeedback.DataType = DSDataType.Double64;
                    SetupChannelData(ch_neurofeedback, data_chunk_size_sec, buffer_size);
                    ch_neurofeedback.ch_cattype = DTChCatType.NeuroFeedback;
                    ch_neurofeedback.ch_type1 = 3;
                    ch_neurofeedback.hwremote_level = 1;
                    ch_neurofeedback.XStart = chPrimary.XStart;
                    ch_neurofeedback.XStep = (double)1 / ch_neurofeedback.frequency;
                    ch_neurofeedback.XLabel = chPrimary.XLabel;
                    ch_neurofeedback.VStart = (double)0;
                    ch_neurofeedback.VStep = (double)1;
                    ch_neurofeedback.VLabel = "";
                    ch_neurofeedback.Min = (double)(-1000);
                    ch_neurofeedback.Max = (double)1000;
                    ch_neurofeedback.view_type = 3;
                    // Registered as "neurofeedback_threshold" with view_type 3, unlike the score's
                    // 1.
                    ch_neurofeedback = DTQHWChannelTools.AddChannel(ch_neurofeedback, "neurofeedback_threshold", sig, channels, replaceIfExist);
                }
            }

            // The same sig comes back whether or not any block ran; the added channels are the
            // ones AddChannel registered along the way.
            return sig;
        }

        /// <summary>
        /// Passes its five arguments unchanged to DTQHWChannelTools.AddChannel and returns that
        /// call's result; SetChannels5 calls the helper directly rather than through this method.
        /// </summary>
        public static GALRALIX.DT.Lib1.DO.Signal.DTChannel AddChannel(GALRALIX.DT.Lib1.DO.Signal.DTChannel chE, string ch_code, DTSignal signal, DSHashtableChannel channels, int replaceIfExist)
        {
            return DTQHWChannelTools.AddChannel(chE, ch_code, signal, channels, replaceIfExist);
        }
    }
}
