/*
 * Builds the derived parameter channels that accompany a device's raw signal and registers each
 * one on the signal and in the shared channel table: events, sleep, early-warning score, impedance
 * cardiography, calculated blood pressure, respiration, heart rate variability and ECG interval
 * channels. SetChannels3 runs a fixed sequence of guarded blocks. Each block is gated by the
 * collect options, by a per-device setting read through IsDeviceSetting and GetDeviceSetting, and
 * by the test type, and most blocks also need a source channel such as "ecg" or "respiration"
 * already in the table. Every channel is prepared through SetupChannelData and registered through
 * AddChannel, and both delegate to DTQHWChannelTools. Block order matters because some steps store
 * aliases in the channel table that later checks look up.
 */
using System;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Http;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.IO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.DTHW;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal.Utils;
using GALRALIX.DT.Lib1.TD.Filter;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTHWMultiQSocketConnect : DTHWMultiConnectBase2
    {


        /// <summary>
        /// Returns the same sig it was given, with channels attached through AddChannel. A null
        /// collectOpt enables every option-gated block; otherwise a block needs its option above
        /// zero, except blood pressure, which needs chBP exactly 19. chPrimary supplies XStart and
        /// XLabel and must be non-null once any block runs. cs is read by the impedance and
        /// respiration blocks, and DSC only by SetFilters. XStep is always 1/frequency in
        /// chPrimary's X units: 0.1 Hz gives 10, 2 Hz gives 0.5.
        /// </summary>
        public static DTSignal SetChannels3(IDSContext DSC, DTSignal sig, DTHWMultiQSocketDevice device, DTDOCollectOptServerQSocket collectOpt, DSHashtableChannel channels, DTQHWChSettings cs, int replaceIfExist, DTChannel chPrimary, Lib1.DO.DTTestType test, int test1, DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, double buffer_size = 300, double data_chunk_size_sec = 0)
        {


            // With a null device no block runs and sig comes back unchanged.
            if (device != null)
            {

                // ECG event channel: needs the chECGEvents option, a device setting that is not
                // "-1", a telemonitoring test, and an "ecg" entry already in the channel table.
                if ((collectOpt == null || collectOpt.chECGEvents > 0) && IsDeviceSetting(device, "chECGEvents") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    if (channels?["ecg"] != null)
                    {
                        // One UInt16 event sample per X unit; frequency is set before
                        // SetupChannelData so that call sees it.
                        DTChannel chE1 = new DTChannel
                        {
                            frequency = 1,
                            group = (int)DTChGroup.TD,
                            DataType = DSDataType.UInt16,

                        };
                        // The trailing arguments give an invalid value of 0, an invalid range of 0
                        // to 0 and sizes x=0, y=1, z=1; most channels below reuse exactly this
                        // set.
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.Events;
                        chE1.ch_type1 = (int)DTChECGEventsType.Events;
                        // Events use the NoSettings_LastData_Diag receive level, unlike the EEG
                        // event channel below.
                        chE1.hwremote_level = (int)DTPropReceiveLevel.NoSettings_LastData_Diag;
                        chE1.XStart = chPrimary.XStart;
                        // frequency is 1, so XStep = 1/1 = 1, one event value per X unit on the
                        // primary channel's axis.
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 1;
                        chE1.VLabel = "";
                        chE1.Min = 0;
                        chE1.Max = 5000;
                        chE1.view_type = 3;
                        // Registered under "ecg_events"; replaceIfExist is passed through to
                        // DTQHWChannelTools.AddChannel, which decides what happens when that code
                        // is already registered.
                        chE1 = AddChannel(chE1, "ecg_events", sig, channels, replaceIfExist);
                    }
                }

                // EEG events mirror the ECG event block but are gated on chEEG and need an "eeg"
                // entry in the table.
                if ((collectOpt == null || collectOpt.chEEG > 0) && IsDeviceSetting(device, "chEEG") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    if (channels?["eeg"] != null)
                    {
                        DTChannel chE1 = new DTChannel
                        {
                            frequency = 1,
                            group = (int)DTChGroup.TD,
                            DataType = DSDataType.UInt16

                        };
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                              0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.Events;
                        chE1.ch_type1 = (int)DTChEEGEventsType.Events;
                        // The only difference from the ECG event channel apart from its type: the
                        // receive level is NoSettings_Iterator_Diag instead of LastData.
                        chE1.hwremote_level = (int)DTPropReceiveLevel.NoSettings_Iterator_Diag;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 1;
                        chE1.VLabel = "";
                        chE1.Min = 0;
                        chE1.Max = 5000;
                        chE1.view_type = 3;
                        // Registered under "eeg_events" with the same 0 to 5000 display range as
                        // the ECG events.
                        chE1 = AddChannel(chE1, "eeg_events", sig, channels, replaceIfExist);
                    }
                }

                // Sleep channels are gated on the test being Sleep rather than telemonitoring, and
                // need a "respiration" entry present before this call. The ECG-derived
                // "respiration" alias is added only by the respiration block further down, so it
                // cannot satisfy this check within the same call.
                if ((collectOpt == null || collectOpt.chSleep > 0) && IsDeviceSetting(device, "chSleep") && test == Lib1.DO.DTTestType.Sleep)
                {
                    if (channels?["respiration"] != null)
                    {
                        // First of three sleep channels: one UInt16 event sample per X unit, like
                        // the other event channels.
                        DTChannel chE1 = new DTChannel
                        {
                            frequency = 1,
                            group = (int)DTChGroup.TD,
                            DataType = DSDataType.UInt16

                        };
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                              0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.Events;
                        chE1.ch_type1 = (int)DTSleepEventsType.Events;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.NoSettings_LastData_Diag;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 1;
                        chE1.VLabel = "";
                        chE1.Min = 0;
                        chE1.Max = 5000;
                        chE1.view_type = 3;
                        // Registered as "sleep_events"; the two channels after it use a much
                        // slower rate.
                        chE1 = AddChannel(chE1, "sleep_events", sig, channels, replaceIfExist);

                        // Sleep quality: byte samples at 0.1 Hz, so XStep = 1/0.1 = 10 X units,
                        // scaled 0 to 100 and shown with view type 1.
                        chE1 = new DTChannel();
                        chE1.frequency = 1.0 / 10;
                        chE1.group = (int)DTChGroup.TD;
                        chE1.DataType = DSDataType.Byte;
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                            0, 0, 0, 0, 1, 1);
                        // Category Sleep with the Visible receive level, unlike the NoSettings
                        // event channels above.
                        chE1.ch_cattype = DTChCatType.Sleep;
                        chE1.ch_type1 = (int)DTSleepType.Quality;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                        chE1.view_type = 1;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 1;
                        chE1.VLabel = "";
                        chE1.Min = 0;
                        chE1.Max = 100;

                        chE1 = AddChannel(chE1, "sleep_quality", sig, channels, replaceIfExist);

                        // Sleep stage uses the same 10-unit step as quality but UInt16 samples and
                        // the Stage category.
                        chE1 = new DTChannel();
                        chE1.frequency = 1.0 / 10;
                        chE1.group = (int)DTChGroup.TD;
                        chE1.DataType = DSDataType.UInt16;
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                            0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.Stage;
                        chE1.ch_type1 = (int)DTSleepStageType.SleepTime_Stage;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                        chE1.view_type = 3;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        // VStart is -2000 while Min and Max stay 0 to 5000 with a step of 1.
                        chE1.VStart = -2000;
                        chE1.VStep = 1;
                        chE1.VLabel = "";
                        chE1.Min = 0;
                        chE1.Max = 5000;

                        // Registered as "sleep_stage", the last channel of the sleep block.
                        chE1 = AddChannel(chE1, "sleep_stage", sig, channels, replaceIfExist);
                    }
                }

                // The early-warning score has no source-channel prerequisite: the option, the
                // device setting and a telemonitoring test are enough.
                if ((collectOpt == null || collectOpt.chEWS > 0) && IsDeviceSetting(device, "chEWS") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    // Two byte samples per X unit, so XStep is 1/2 = 0.5.
                    DTChannel chE1 = new DTChannel
                    {
                        frequency = 2,
                        group = (int)DTChGroup.TD,
                        DataType = DSDataType.Byte

                    };
                    SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                           0, 0, 0, 0, 1, 1);
                    chE1.ch_cattype = DTChCatType.EWS;
                    chE1.ch_type1 = (int)DTEWSType.EWS;
                    chE1.hwremote_level = (int)DTPropReceiveLevel.NoSettings_LastData_Diag;
                    chE1.view_type = 1;
                    chE1.XStart = chPrimary.XStart;
                    chE1.XStep = 1 / chE1.frequency;
                    chE1.XLabel = chPrimary.XLabel;
                    chE1.VStart = 0;
                    // Values are displayed in 0.1 steps over a 0 to 6 range.
                    chE1.VStep = 0.1;
                    chE1.VLabel = "";
                    chE1.Min = 0;
                    chE1.Max = 6;
                    chE1 = AddChannel(chE1, "ews", sig, channels, replaceIfExist);
                }

                //ICG ch
                if ((collectOpt == null || collectOpt.chCoSv > 0) && IsDeviceSetting(device, "chCoSv") && cs.IsCh(25, 26, 27, 28, 29, 30, 96) && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    // Impedance cardiography: reached only with the chCoSv option and setting,
                    // cs.IsCh true for channel numbers 25 to 30 and 96, and a telemonitoring test.
                    // It also needs a "respiration_impedance" entry in the table.
                    if (channels?["respiration_impedance"] != null)
                    {
                        DTChannel chE1 = new DTChannel();
                        // frequency is not assigned anywhere in this block, so the XStep below
                        // depends on what cs.SetCh or the DTChannel defaults leave in it.
                        cs.SetCh(chE1, 25, 26, 27, 28, 29, 30, 96);
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        // The raw ICG channel uses the ICG category with type BRC and the Visible
                        // receive level.
                        chE1.ch_cattype = DTChCatType.ICG;
                        chE1.ch_type1 = (int)DTICGType.BRC;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                        chE1.view_type = 3;
                        // A positive device DebugMode switches the view type from 3 to 5.
                        if (device != null)
                        {
                            if (device.DebugMode > 0)
                            {
                                chE1.view_type = 5;
                            }
                        }
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        // Unlike the parameter channels that follow, this channel gets no VStart,
                        // VStep, Min or Max here; DTQHWChannelTools.SetChBitResp is its last setup
                        // step before registration.
                        DTQHWChannelTools.SetChBitResp(chE1);
                        // Registered as "icg"; the four channels after it are 2 Hz UInt16
                        // parameter channels (XStep 0.5) that share the primary X axis.
                        chE1 = AddChannel(chE1, "icg", sig, channels, replaceIfExist);

                        //heart rate
                        chE1 = new DTChannel
                        {
                            frequency = 2,
                            group = (int)DTChGroup.TD,
                            DataType = DSDataType.UInt16

                        };
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        // Each ICG parameter channel uses the NoSettings_LastData_Diag receive
                        // level and view type 1.
                        chE1.ch_cattype = DTChCatType.ICG;
                        chE1.ch_type1 = (int)DTICGType.HR;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.NoSettings_LastData_Diag;
                        chE1.view_type = 1;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 0.1;
                        chE1.VLabel = "l/min";
                        chE1.Min = 0;
                        chE1.Max = 20;
                        // Registered as "cardiac_output" with type DTICGType.HR, l/min units and a
                        // 0 to 20 range in 0.1 steps.
                        chE1 = AddChannel(chE1, "cardiac_output", sig, channels, replaceIfExist);

                        //stroke volume
                        chE1 = new DTChannel
                        {
                            frequency = 2,
                            group = (int)DTChGroup.TD,
                            DataType = DSDataType.UInt16

                        };
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.ICG;
                        chE1.ch_type1 = (int)DTICGType.SV;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.NoSettings_LastData_Diag;
                        chE1.view_type = 1;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 0.1;
                        chE1.VLabel = "ml";
                        chE1.Min = 0;
                        chE1.Max = 100;
                        // Stroke volume in ml, 0 to 100 in 0.1 steps.
                        chE1 = AddChannel(chE1, "stroke_volume", sig, channels, replaceIfExist);

                        //TFC: Thoracic Fluid Content
                        chE1 = new DTChannel
                        {
                            frequency = 2,
                            group = (int)DTChGroup.TD,
                            DataType = DSDataType.UInt16
                        };
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.ICG;
                        chE1.ch_type1 = (int)DTICGType.TFC;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.NoSettings_LastData_Diag;
                        chE1.view_type = 1;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 0.1;
                        chE1.VLabel = "1/KOhm";
                        chE1.Min = 0;
                        chE1.Max = 100;
                        // Thoracic fluid content in 1/KOhm, 0 to 100 in 0.1 steps.
                        chE1 = AddChannel(chE1, "TFC", sig, channels, replaceIfExist);

                        //SVRI: Systemic Vascular Resistance Index (SVRI)
                        chE1 = new DTChannel
                        {
                            frequency = 2,
                            group = (int)DTChGroup.TD,
                            DataType = DSDataType.UInt16
                        };
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.ICG;
                        chE1.ch_type1 = (int)DTICGType.SVRI;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.NoSettings_LastData_Diag;
                        chE1.view_type = 1;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 1;
                        chE1.VLabel = "dyn s m2/cm5";
                        chE1.Min = 0;
                        chE1.Max = 5000;
                        // SVRI uses whole-number steps up to 5000, the widest range of the ICG
                        // parameters.
                        chE1 = AddChannel(chE1, "SVRI", sig, channels, replaceIfExist);

                    }
                }

                // Calculated blood pressure: unless collectOpt is null, chBP must equal 19
                // exactly, so any other positive value skips this block. Both "pl" and "ecg" must
                // be in the table.
                if ((collectOpt == null || collectOpt.chBP == 19) && IsDeviceSetting(device, "chBP") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    if (channels?["pl"] != null)
                    {
                        if (channels?["ecg"] != null)
                        {
                            DTChannel chE1 = new DTChannel
                            {
                                frequency = 2,
                                group = (int)DTChGroup.TD,
                                DataType = DSDataType.Byte

                            };
                            // Here the arguments give invalid value 0 and an invalid range of 30
                            // to 250; the display Max below is also 250.
                            SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                                   0, 30, 250, 0, 1, 1);
                            chE1.ch_cattype = DTChCatType.BloodPressure;
                            // zoom_min 50 is set only on this channel in the method.
                            chE1.zoom_min = 50.0;
                            // If no bp_sys channel exists yet, or bp_sys is already the calculated
                            // systolic channel, the calculated channel acts as systolic. Otherwise
                            // it is typed as diastolic. This check must run before the
                            // registration below, which fills bp_sys.
                            if (channels?["bp_sys"] == null || (channels["bp_sys"] as DTChannel)?.ch_type1 == (int)DTQHWBPChTypes_2.BPSys_Calc)
                                chE1.ch_type1 = (int)DTQHWBPChTypes_2.BPSys_Calc;
                            else
                                chE1.ch_type1 = (int)DTQHWBPChTypes_2.BPDia_Calc;
                            // The systolic or diastolic type is fixed before registration, which
                            // is why the bp_sys check above must run first.
                            chE1.hwremote_level = (int)DTPropReceiveLevel.NoSettings_LastData_Diag;
                            chE1.view_type = 1;
                            chE1.XStart = chPrimary.XStart;
                            chE1.XStep = 1 / chE1.frequency;
                            chE1.XLabel = chPrimary.XLabel;
                            chE1.VStart = 0;
                            chE1.VStep = 1;
                            chE1.VLabel = "mmHg calc";
                            chE1.Min = 0;
                            chE1.Max = 250;
                            // SetFilters gets the "bp_sys" key, not the registration code
                            // "bp_sys_calc", and runs before AddChannel.
                            SetFilters(DSC, chE1, device, "bp_sys");
                            chE1 = AddChannel(chE1, "bp_sys_calc", sig, channels, replaceIfExist);
                            // When no systolic channel existed, the registered channel is also
                            // stored under "bp_sys". On a later call the type check above then
                            // finds it there; if it carries BPSys_Calc, the new calculated channel
                            // is typed systolic again rather than diastolic.
                            if (channels?["bp_sys"] == null)
                            {
                                if (channels != null)
                                    channels["bp_sys"] = chE1;
                            }
                        }
                    }
                }

                // Respiration block: it can first derive a respiration waveform from ECG, then
                // adds a respiration rate channel on top of whichever respiration source is
                // present.
                if ((collectOpt == null || collectOpt.chResp > 0) && IsDeviceSetting(device, "chResp") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    //add respiration_calcimp
                    if (!cs.IsCh(25, 26, 27, 28, 29, 30, 96, 114, 115, 116, 117))
                    {
                        // Reached only when cs.IsCh is false for 25 to 30, 96 and 114 to 117.
                        // Together with the checks here, the ECG-derived trace is built only with
                        // an "ecg" entry and no existing "respiration".
                        if (channels?["ecg"] != null)
                        {
                            if (channels?["respiration"] == null)
                            {
                                // Four UInt16 samples per X unit, so XStep is 0.25.
                                DTChannel chE1 = new DTChannel
                                {
                                    frequency = 4,
                                    group = (int)DTChGroup.TD,
                                    DataType = DSDataType.UInt16

                                };
                                SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                                       0, 0, 0, 0, 1, 1);
                                chE1.ch_cattype = DTChCatType.RespirationFlow;
                                // Type Calc_ECG in the RespirationFlow category with view type 5
                                // marks this as the waveform computed from ECG.
                                chE1.ch_type1 = (int)DTRespType.Calc_ECG;
                                chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                                chE1.view_type = 5;
                                chE1.XStart = chPrimary.XStart;
                                chE1.XStep = 1 / chE1.frequency;
                                chE1.XLabel = chPrimary.XLabel;
                                DTQHWChannelTools.SetChBitResp(chE1);
                                // SetChBitResp is applied before registration as
                                // "respiration_calcimp", as with the raw ICG channel.
                                chE1 = AddChannel(chE1, "respiration_calcimp", sig, channels, replaceIfExist);
                                // The alias under "respiration" is what lets the rate check below
                                // succeed for a device with ECG only; without it that device would
                                // get no respiration_rate.
                                if (channels != null)
                                    channels["respiration"] = chE1;
                            }
                        }
                    }

                    // The rate channel needs a respiration source, either one present on entry or
                    // the ECG-derived alias set just above.
                    if (channels?["respiration"] != null)
                    {
                        DTChannel chE1 = new DTChannel
                        {
                            frequency = 2,
                            group = (int)DTChGroup.TD,
                            DataType = DSDataType.Byte

                        };
                        // The arguments give invalid value 0 and an invalid range of 0 to 100,
                        // while the display range below is 0 to 60 r/min; samples are bytes at 2
                        // Hz (XStep 0.5).
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 100, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.Respiration;
                        chE1.ch_type1 = (int)DTRespType.Rate;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.NoSettings_LastData_Diag;
                        // View type 4 is used only by this channel in the method.
                        chE1.view_type = 4;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 1;
                        chE1.VLabel = "r/min";
                        chE1.Min = 0;
                        chE1.Max = 60;
                        // Filters are looked up with "respiration_rate" and applied before
                        // registration, as in the blood-pressure block.
                        SetFilters(DSC, chE1, device, "respiration_rate");
                        chE1 = AddChannel(chE1, "respiration_rate", sig, channels, replaceIfExist);
                    }
                }

                // Heart rate variability: no source-channel prerequisite. Seven UInt16 channels
                // follow, each at 0.1 Hz, so XStep = 1/0.1 = 10 X units.
                if ((collectOpt == null || collectOpt.chHRV > 0) && IsDeviceSetting(device, "chHRV") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    //hrv
                    DTChannel chE1 = new DTChannel();
                    // A value is produced every 10 X units; all seven HRV channels use the Visible
                    // receive level.
                    chE1.frequency = 0.1;
                    chE1.group = (int)DTChGroup.TD;
                    chE1.DataType = DSDataType.UInt16;
                    SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                           0, 0, 0, 0, 1, 1);
                    chE1.ch_cattype = DTChCatType.HRV;
                    chE1.ch_type1 = (int)DTHRVType.HRV_SDNN;
                    chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                    chE1.view_type = 3;
                    chE1.XStart = chPrimary.XStart;
                    chE1.XStep = 1 / chE1.frequency;
                    chE1.XLabel = chPrimary.XLabel;
                    chE1.VStart = 0;
                    chE1.VStep = 1;
                    chE1.VLabel = "ms";
                    chE1.Min = 0;
                    chE1.Max = 200;
                    // SDNN in ms over 0 to 200, view type 3.
                    chE1 = AddChannel(chE1, "hrv_sdnn", sig, channels, replaceIfExist);

                    //vlf
                    chE1 = new DTChannel();
                    chE1.frequency = 0.1;
                    chE1.group = (int)DTChGroup.TD;
                    chE1.DataType = DSDataType.UInt16;
                    SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                           0, 0, 0, 0, 1, 1);
                    chE1.ch_cattype = DTChCatType.HRV;
                    chE1.ch_type1 = (int)DTHRVType.HRV_VLF;
                    chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                    chE1.view_type = 3;
                    chE1.XStart = chPrimary.XStart;
                    chE1.XStep = 1 / chE1.frequency;
                    chE1.XLabel = chPrimary.XLabel;
                    chE1.VStart = 0;
                    chE1.VStep = 1;
                    chE1.VLabel = "ms²/Hz";
                    chE1.Min = 0;
                    chE1.Max = 500;
                    // VLF, LF and HF share ms²/Hz units and a 0 to 500 range; total power below
                    // goes to 1000.
                    chE1 = AddChannel(chE1, "hrv_vlf", sig, channels, replaceIfExist);

                    //lf
                    chE1 = new DTChannel();
                    chE1.frequency = 0.1;
                    chE1.group = (int)DTChGroup.TD;
                    chE1.DataType = DSDataType.UInt16;
                    SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                           0, 0, 0, 0, 1, 1);
                    chE1.ch_cattype = DTChCatType.HRV;
                    chE1.ch_type1 = (int)DTHRVType.HRV_LF;
                    chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                    chE1.view_type = 3;
                    chE1.XStart = chPrimary.XStart;
                    chE1.XStep = 1 / chE1.frequency;
                    chE1.XLabel = chPrimary.XLabel;
                    chE1.VStart = 0;
                    chE1.VStep = 1;
                    chE1.VLabel = "ms²/Hz";
                    chE1.Min = 0;
                    chE1.Max = 500;
                    chE1 = AddChannel(chE1, "hrv_lf", sig, channels, replaceIfExist);

                    //hf
                    chE1 = new DTChannel();
                    chE1.frequency = 0.1;
                    chE1.group = (int)DTChGroup.TD;
                    chE1.DataType = DSDataType.UInt16;
                    SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                           0, 0, 0, 0, 1, 1);
                    chE1.ch_cattype = DTChCatType.HRV;
                    chE1.ch_type1 = (int)DTHRVType.HRV_HF;
                    chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                    chE1.view_type = 3;
                    chE1.XStart = chPrimary.XStart;
                    chE1.XStep = 1 / chE1.frequency;
                    chE1.XLabel = chPrimary.XLabel;
                    chE1.VStart = 0;
                    chE1.VStep = 1;
                    chE1.VLabel = "ms²/Hz";
                    chE1.Min = 0;
                    chE1.Max = 500;
                    chE1 = AddChannel(chE1, "hrv_hf", sig, channels, replaceIfExist);

                    //tp
                    chE1 = new DTChannel();
                    chE1.frequency = 0.1;
                    chE1.group = (int)DTChGroup.TD;
                    chE1.DataType = DSDataType.UInt16;
                    SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                           0, 0, 0, 0, 1, 1);
                    chE1.ch_cattype = DTChCatType.HRV;
                    chE1.ch_type1 = (int)DTHRVType.HRV_TP;
                    chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                    chE1.view_type = 3;
                    chE1.XStart = chPrimary.XStart;
                    chE1.XStep = 1 / chE1.frequency;
                    chE1.XLabel = chPrimary.XLabel;
                    chE1.VStart = 0;
                    chE1.VStep = 1;
                    chE1.VLabel = "ms²/Hz";
                    chE1.Min = 0;
                    chE1.Max = 1000;
                    chE1 = AddChannel(chE1, "hrv_tp", sig, channels, replaceIfExist);

                    //squared lf/hf
                    chE1 = new DTChannel();
                    chE1.frequency = 0.1;
                    chE1.group = (int)DTChGroup.TD;
                    chE1.DataType = DSDataType.UInt16;
                    SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                           0, 0, 0, 0, 1, 1);
                    chE1.ch_cattype = DTChCatType.HRV;
                    chE1.ch_type1 = (int)DTHRVType.HRV_LFHF_SQRT;
                    chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                    chE1.view_type = 3;
                    chE1.XStart = chPrimary.XStart;
                    chE1.XStep = 1 / chE1.frequency;
                    chE1.XLabel = chPrimary.XLabel;
                    chE1.VStart = 0;
                    // The square-rooted LF/HF ratio uses 0.01 steps over 0 to 5.
                    chE1.VStep = 0.01;
                    chE1.VLabel = "";
                    chE1.Min = 0;
                    chE1.Max = 5;
                    chE1 = AddChannel(chE1, "hrv_lfhf", sig, channels, replaceIfExist);

                    //relax
                    chE1 = new DTChannel();
                    chE1.frequency = 0.1;
                    chE1.group = (int)DTChGroup.TD;
                    chE1.DataType = DSDataType.UInt16;
                    SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                           0, 0, 0, 0, 1, 1);
                    chE1.ch_cattype = DTChCatType.HRV;
                    chE1.ch_type1 = (int)DTHRVType.HRV_RELAX;
                    chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                    // hrv_relax sets no view_type, so it keeps whatever the DTChannel default is;
                    // the range is 0 to 100 in 0.01 steps.
                    chE1.XStart = chPrimary.XStart;
                    chE1.XStep = 1 / chE1.frequency;
                    chE1.XLabel = chPrimary.XLabel;
                    chE1.VStart = 0;
                    chE1.VStep = 0.01;
                    chE1.VLabel = "";
                    chE1.Min = 0;
                    chE1.Max = 100;
                    chE1 = AddChannel(chE1, "hrv_relax", sig, channels, replaceIfExist);
                }

                // ECG interval block: needs an "ecg" entry and adds six UInt16 channels at 0.5 Hz.
                if ((collectOpt == null || collectOpt.chQRS > 0) && IsDeviceSetting(device, "chQRS") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    if (channels?["ecg"] != null)
                    {
                        DTChannel chE1 = new DTChannel();
                        // frequency = 1/2.0 = 0.5, so XStep = 1/0.5 = 2 X units. The 2.0 literal
                        // keeps the division in floating point; 1/2 would be integer 0.
                        chE1.frequency = 1 / 2.0;
                        chE1.group = (int)DTChGroup.TD;
                        chE1.DataType = DSDataType.UInt16;
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.ECGParam;
                        chE1.ch_type1 = (int)DTECGParamType.BeatRythm_QRS;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 1;
                        chE1.VLabel = "ms";
                        chE1.Min = 0;
                        chE1.Max = 500;
                        // "qrs", "qrs_qt_interval" and "qrs_st_elevation" set no view_type, while
                        // the other three use 3.
                        chE1 = AddChannel(chE1, "qrs", sig, channels, replaceIfExist);

                        chE1 = new DTChannel();
                        chE1.frequency = 1 / 2.0;
                        chE1.group = (int)DTChGroup.TD;
                        chE1.DataType = DSDataType.UInt16;
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.ECGParam;
                        chE1.ch_type1 = (int)DTECGParamType.BeatRythm_ST;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                        chE1.view_type = 3;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 1;
                        chE1.VLabel = "ms";
                        chE1.Min = 0;
                        chE1.Max = 1000;
                        // ST interval in ms over 0 to 1000.
                        chE1 = AddChannel(chE1, "qrs_st_interval", sig, channels, replaceIfExist);

                        chE1 = new DTChannel();
                        chE1.frequency = 1 / 2.0;
                        chE1.group = (int)DTChGroup.TD;
                        chE1.DataType = DSDataType.UInt16;
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.ECGParam;
                        chE1.ch_type1 = (int)DTECGParamType.BeatRythm_QT;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 1;
                        chE1.VLabel = "ms";
                        chE1.Min = 0;
                        chE1.Max = 1000;
                        chE1 = AddChannel(chE1, "qrs_qt_interval", sig, channels, replaceIfExist);

                        chE1 = new DTChannel();
                        chE1.frequency = 1 / 2.0;
                        chE1.group = (int)DTChGroup.TD;
                        chE1.DataType = DSDataType.UInt16;
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                                             0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.ECGParam;
                        chE1.ch_type1 = (int)DTECGParamType.BeatRythm_STO;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        // ST elevation uses a signed millivolt scale: VStart and Min are both -5,
                        // the step is 0.001 and Max is 5, with UInt16 samples.
                        chE1.VStart = -5;
                        chE1.VStep = 0.001;
                        chE1.VLabel = "mv";
                        chE1.Min = -5;
                        chE1.Max = 5;
                        chE1 = AddChannel(chE1, "qrs_st_elevation", sig, channels, replaceIfExist);

                        chE1 = new DTChannel();
                        chE1.frequency = 1 / 2.0;
                        chE1.group = (int)DTChGroup.TD;
                        chE1.DataType = DSDataType.UInt16;
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.ECGParam;
                        chE1.ch_type1 = (int)DTECGParamType.BeatRythm_ST_delta;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                        chE1.view_type = 3;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = -5;
                        chE1.VStep = 0.001;
                        chE1.VLabel = "mv";
                        chE1.Min = -5;
                        chE1.Max = 5;
                        // ST delta uses the same millivolt scale as elevation but view type 3.
                        chE1 = AddChannel(chE1, "qrs_st_delta", sig, channels, replaceIfExist);

                        chE1 = new DTChannel();
                        chE1.frequency = 1 / 2.0;
                        chE1.group = (int)DTChGroup.TD;
                        chE1.DataType = DSDataType.UInt16;
                        SetupChannelData(chE1, data_chunk_size_sec, buffer_size,
                               0, 0, 0, 0, 1, 1);
                        chE1.ch_cattype = DTChCatType.ECGParam;
                        chE1.ch_type1 = (int)DTECGParamType.BeatRythm_PR;
                        chE1.hwremote_level = (int)DTPropReceiveLevel.Visible_LastData_Diag;
                        chE1.view_type = 3;
                        chE1.XStart = chPrimary.XStart;
                        chE1.XStep = 1 / chE1.frequency;
                        chE1.XLabel = chPrimary.XLabel;
                        chE1.VStart = 0;
                        chE1.VStep = 1;
                        chE1.VLabel = "ms";
                        chE1.Min = 0;
                        chE1.Max = 1000;
                        // PR interval in ms over 0 to 1000, the last channel added by the method.
                        chE1 = AddChannel(chE1, "qrs_pr_interval", sig, channels, replaceIfExist);
                    }
                }


            }

            // Returns the signal passed in, whether or not any channels were added.
            return sig;
        }

        /// <summary>
        /// Passes straight through to DTQHWChannelTools.AddChannel, which owns the replaceIfExist
        /// handling. SetChannels3 keeps the returned channel, and that returned value is what the
        /// bp_sys and respiration aliases store.
        /// </summary>
        public static DTChannel AddChannel(DTChannel chE, string ch_code, DTSignal signal, DSHashtableChannel channels, int replaceIfExist)
        {
            return DTQHWChannelTools.AddChannel(chE, ch_code, signal, channels, replaceIfExist);
        }



        /// <summary>
        /// Wrapper over DTQHWChannelTools.SetupChannelData. The default invalid value is
        /// -9.9999999E+7 with an empty invalid range, but every call in this file passes 0 as the
        /// invalid value.
        /// </summary>
        public static DTChannel SetupChannelData(DTChannel chE, double data_chunk_size_sec, double buffer_size, double invalid_value = -9.9999999E+7, double invalid_min = 0, double invalid_max = 0, long size_x = 0, long size_y = 1, long size_z = 1)
        {
            return DTQHWChannelTools.SetupChannelData(chE, data_chunk_size_sec, buffer_size,
                                                invalid_value, invalid_min, invalid_max, size_x, size_y, size_z);
        }




        /// <summary>
        /// Looks a key up in four places and stops at the first non-null value: device.Settings,
        /// then the HW channels_settings string, then the HW settings string, then the global data
        /// store entry for the device code. Returns null for a null device or when nothing matches.
        /// </summary>
        public static Object GetDeviceSetting(DTHWMultiQSocketDevice device, string key)
        {

            if (device == null)
            {
                return null;
            }

            // Entries in device.Settings take precedence over every HW string and the global
            // store.
            if (device.Settings != null)
            {
                if (device.Settings[key] != null)
                {
                    return device.Settings[key];
                }
            }

            if (device.HW?.channels_settings != null)
            {
                // The substring test only pre-filters the parse. A short key such as "EEG" also
                // matches inside "chEEG=", but the parsed table must still hold the exact key.
                // Example: "chEEG=-1&chSleep=1" with key "chEEG" yields "-1".
                if (device.HW?.channels_settings?.IndexOf(key + "=") >= 0)
                {
                    // The string is parsed again on every call and nothing is cached; pairs are
                    // split on "&" and key from value on "=".
                    DSHashtable ht = DSHashtable.FromString(device.HW?.channels_settings, "&", "=");
                    if (ht != null)
                    {
                        if (ht[key] != null)
                        {
                            return ht[key];
                        }
                    }
                }
            }

            // HW.settings is consulted only when channels_settings gave nothing, using the same
            // format and the same pre-filter.
            if (device.HW?.settings != null)
            {
                if (device.HW?.settings?.IndexOf(key + "=") >= 0)
                {
                    DSHashtable ht = DSHashtable.FromString(device.HW?.settings, "&", "=");
                    if (ht != null)
                    {
                        if (ht[key] != null)
                        {
                            return ht[key];
                        }
                    }
                }
            }

            string devCode = device.Code;
            // A null or empty device code ends the lookup with null, so the global store is never
            // queried without a code.
            if ((devCode ?? "") == "")
            {
                return null;
            }
            MivoNexContext dtC = MivoNexContext.Global;
            // The global lookup uses the entry "Device_" plus the code, e.g. code "A1" reads
            // "Device_A1" under "dt_data" and "CollectDevices".
            return dtC.GetData("dt_data","CollectDevices", "Device_" + devCode, key);
        }


        /// <summary>
        /// Settings are on by default: only a value whose text is "-1" disables. A missing, null,
        /// "0" or any other value returns true.
        /// </summary>
        public static bool IsDeviceSetting(DTHWMultiQSocketDevice device, string key)
        {
            Object val = GetDeviceSetting(device, key);
            // Comparing ToString output matches both the string "-1" and a boxed integer -1, and a
            // null value becomes "" and counts as enabled.
            if ((val?.ToString() ?? "") == "-1")
            {
                return false;
            }
            return true;
        }

    }
}
