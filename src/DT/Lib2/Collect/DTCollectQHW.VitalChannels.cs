/*
 * Adds the secondary channels of a collection run: an event track, up to three SpO2 tracks, up to
 * four blood-pressure sensors of three tracks each, and four more ECG lead tracks. Both static
 * methods do nothing unless a device is given. Each track is a fresh DTChannel that gets its
 * frequency, group and DataType first, then goes through SetupChannelData, gets its axis and
 * display fields, and is registered under a fixed key through AddChannel together with sig,
 * channels and replaceIfExist. SetChannels2 takes its time axis from chPrimary, while SetChannels3
 * copies nearly every field from an ECG channel already present in sig or channels, so it adds
 * nothing until that channel exists. Which tracks appear depends on collectOpt flags, the test
 * type, and what cs reports through IsCh and c_bp.
 */
using System;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.History;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Tools;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.Interfaces;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTCollectQHW : DTCollectBase2
    {
        //---------------------------------------------------------------------
        #region SetupChannel
        public static DTSignal SetChannels2(DTSignal sig, DTQHWDevice device, DTDOCollectOptQHW collectOpt, DSHashtableChannel channels, DTQHWChSettings cs, int replaceIfExist,
        DTChannel chPrimary, DTTestType test, int test1, DSHashtable param,
        DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, double buffer_size = 300, double data_chunk_size_sec = 0.0)
        {
            // chInfo is shared by the event and SpO2 blocks, but each block assigns a new
            // DTChannel before configuring it, so no setting carries over from one track to the
            // next.
            DTChannel chInfo;
            // Without a device, or without collect options, sig comes back untouched; past both
            // checks the body reads cs and chPrimary with no further test, so callers are expected
            // to supply them.
            if (device != null)
            {
                if (collectOpt != null)
                {
                    //add events channel
                    if (cs.IsCh(35, 36, 37, 114, 115, 116, 117) || DTQHWChannelTools.IsTelemonitoringTest(test, 0) ||
                        test == DTTestType.DopplerVascular || test == DTTestType.NeuroReaction)
                    {
                        // The event track is created when cs matches one of the listed settings,
                        // or, whatever cs says, for tests that
                        // DTQHWChannelTools.IsTelemonitoringTest accepts with argument 0 and for
                        // DopplerVascular and NeuroReaction tests.
                        chInfo = new DTChannel();
                        if (cs.IsCh(35, 36, 37, 114, 115, 116, 117))
                        {
                            // On a cs match, SetCh receives the same code list and fills the
                            // channel's settings; DataType is assigned after it, so the track is
                            // Byte whatever SetCh chose.
                            cs.SetCh(chInfo, 35, 36, 37, 114, 115, 116, 117);

                            chInfo.DataType = DSDataType.Byte;
                        }
                        else
                        {
                            // With no cs match the track falls back to frequency 1 in group 4, the
                            // same fallback the SpO2 tracks and the first BP sensor use.
                            chInfo.frequency = 1;
                            chInfo.group = 4;
                            chInfo.DataType = DSDataType.Byte;
                        }
                        chInfo.ch_cattype = DTChCatType.Events;
                        chInfo.ch_type1 = 1;
                        // SetupChannelData runs once frequency, group and DataType are settled and
                        // before the axis fields are set; no invalid range is passed here, unlike
                        // the SpO2 and BP tracks.
                        SetupChannelData(chInfo, data_chunk_size_sec, buffer_size);
                        chInfo.hwremote_level = 3;
                        chInfo.XStart = chPrimary.XStart;
                        // XStep is 1 divided by whatever frequency SetCh or the fallback left, so
                        // frequency must be set before this line: frequency 1 gives a step of 1.0,
                        // frequency 4 would give 0.25. XStart and XLabel come from chPrimary so
                        // the track lines up with the primary axis.
                        chInfo.XStep = 1.0 / chInfo.frequency;
                        chInfo.XLabel = chPrimary.XLabel;
                        chInfo.VStart = 0;
                        chInfo.VStep = 1;
                        chInfo.VLabel = "";
                        // Min 0 and Max 255 cover the whole Byte range, so every value this track
                        // can hold falls inside its display scale.
                        chInfo.Min = 0;
                        chInfo.Max = 255;
                        chInfo.view_type = 3;
                        // The returned channel replaces the local object in chInfo, so anything
                        // read from chInfo afterwards is what AddChannel handed back under the key
                        // "event".
                        chInfo = AddChannel(chInfo, "event", sig, channels, replaceIfExist);
                    }
                    //add spo2
                    if (collectOpt.chSPO2 > 0)
                    {
                        // SpO2 needs chSPO2 above zero and one of the listed cs settings; a
                        // setting outside this list gives no SpO2 track even when the option is
                        // on. Only the smaller set tested next lets SetCh configure the track; the
                        // other listed settings use the frequency 1 fallback.
                        if (cs.IsCh(4, 2, 6, 7, 8, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 48, 49, 50, 35, 36, 37, 114, 115, 116, 117, 124))
                        {
                            chInfo = new DTChannel();
                            if (cs.IsCh(48, 49, 50, 35, 36, 37))
                            {
                                cs.SetCh(chInfo, 48, 49, 50, 35, 36, 37);

                                chInfo.DataType = DSDataType.Byte;
                            }
                            else
                            {
                                chInfo.frequency = 1;
                                chInfo.group = 4;
                                chInfo.DataType = DSDataType.Byte;
                            }
                            // All SpO2 tracks share DTChCatType.SPO2 and are told apart by
                            // ch_type1, which is 1 here, 2 for spo2_2 and 3 for spo2_3.
                            chInfo.ch_cattype = DTChCatType.SPO2;
                            chInfo.ch_type1 = 1;
                            // The invalid bounds passed here, 70 to 100, are wider than the
                            // display range of 80 to 100 set below; the two are set separately, so
                            // changing one does not move the other.
                            SetupChannelData(chInfo, data_chunk_size_sec, buffer_size, invalid_min: 70, invalid_max: 100);
                            chInfo.hwremote_level = 3;
                            chInfo.XStart = chPrimary.XStart;
                            chInfo.XStep = 1.0 / chInfo.frequency;
                            chInfo.XLabel = chPrimary.XLabel;
                            chInfo.VStart = 0;
                            chInfo.VStep = 1;
                            chInfo.VLabel = "%";
                            chInfo.Min = 80;
                            chInfo.Max = 100;
                            // view_type 4 marks the first SpO2 track; the extra tracks below get 3
                            // unless the device is in debug mode.
                            chInfo.view_type = 4;
                            chInfo = AddChannel(chInfo, "spo2", sig, channels, replaceIfExist);
                            // The second SpO2 track needs chSPO2 of at least 2 plus one of its own
                            // listed settings; only setting 50 lets SetCh configure it, and the
                            // rest fall back to frequency 1 in group 4.
                            if (collectOpt.chSPO2 > 1 && cs.IsCh(6, 7, 8, 28, 29, 30, 50))
                            {
                                chInfo = new DTChannel();
                                if (cs.IsCh(50))
                                {
                                    cs.SetCh(chInfo, 50);

                                    chInfo.DataType = DSDataType.Byte;
                                }
                                else
                                {
                                    chInfo.frequency = 1;
                                    chInfo.group = 4;
                                    chInfo.DataType = DSDataType.Byte;
                                }
                                chInfo.ch_cattype = DTChCatType.SPO2;
                                chInfo.ch_type1 = 2;
                                SetupChannelData(chInfo, data_chunk_size_sec, buffer_size, invalid_min: 70, invalid_max: 100);
                                chInfo.hwremote_level = 3;
                                chInfo.XStart = chPrimary.XStart;
                                chInfo.XStep = 1.0 / chInfo.frequency;
                                chInfo.XLabel = chPrimary.XLabel;
                                chInfo.VStart = 0;
                                chInfo.VStep = 1;
                                chInfo.VLabel = "%";
                                chInfo.Min = 80;
                                chInfo.Max = 100;
                                chInfo.view_type = 3;
                                // With DebugMode above zero the extra track is shown with the same
                                // view_type 4 as the first track; otherwise it stays at 3.
                                if (device != null && device.DebugMode > 0)
                                    chInfo.view_type = 4;
                                chInfo = AddChannel(chInfo, "spo2_2", sig, channels, replaceIfExist);
                            }
                            // The third SpO2 track is gated on setting 30 alone, a code that also
                            // appears in the spo2_2 condition, and still needs chSPO2 of at least
                            // 2.
                            if (collectOpt.chSPO2 > 1 && cs.IsCh(30))
                            {
                                chInfo = new DTChannel();
                                // Its setup mirrors spo2_2 line for line, including the test on
                                // 50; only ch_type1 and the key "spo2_3" differ.
                                if (cs.IsCh(50))
                                {
                                    cs.SetCh(chInfo, 50);

                                    chInfo.DataType = DSDataType.Byte;
                                }
                                else
                                {
                                    chInfo.frequency = 1;
                                    chInfo.group = 4;
                                    chInfo.DataType = DSDataType.Byte;
                                }
                                chInfo.ch_cattype = DTChCatType.SPO2;
                                chInfo.ch_type1 = 3;
                                SetupChannelData(chInfo, data_chunk_size_sec, buffer_size, invalid_min: 70, invalid_max: 100);
                                chInfo.hwremote_level = 3;
                                chInfo.XStart = chPrimary.XStart;
                                chInfo.XStep = 1.0 / chInfo.frequency;
                                chInfo.XLabel = chPrimary.XLabel;
                                chInfo.VStart = 0;
                                chInfo.VStep = 1;
                                chInfo.VLabel = "%";
                                chInfo.Min = 80;
                                chInfo.Max = 100;
                                chInfo.view_type = 3;
                                if (device != null && device.DebugMode > 0)
                                    chInfo.view_type = 4;
                                chInfo = AddChannel(chInfo, "spo2_3", sig, channels, replaceIfExist);
                            }
                        }
                    }
                    //add BP
                    if (collectOpt.chBP > 0 && collectOpt.chBPType > 0 && collectOpt.DeviceType != DTHWType.HW6T)
                    {
                        // c_bp outside 1 to 4, including 0, adds no BP track. With chBPType and
                        // c_bp both in 1 to 4 the sensor count is the smaller of the two: chBPType
                        // 3 with c_bp 2 adds sensors 1 and 2, six tracks; both at 4 add all four
                        // sensors, twelve tracks. chBPType above 4 yields only sensor 1.
                        if (cs.c_bp == 1 || cs.c_bp == 2 || cs.c_bp == 3 || cs.c_bp == 4)
                        {
                            // The first sensor's systolic track is configured by hand, at
                            // frequency 1, group 4, Byte data and 0 to 0xFF mmHg, since BP has no
                            // SetCh path; every later BP track copies these fields.
                            var ch_cuff = new DTChannel();
                            ch_cuff.frequency = 1;
                            ch_cuff.group = 4;
                            ch_cuff.DataType = DSDataType.Byte;
                            // Every BP track passes invalid_min 30 and invalid_max 255 to its own
                            // SetupChannelData call; that step is repeated for each copy rather
                            // than taken from the template.
                            SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                            ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                            ch_cuff.ch_type1 = 2;
                            ch_cuff.hwremote_level = 3;
                            ch_cuff.XStart = chPrimary.XStart;
                            ch_cuff.XStep = 1.0 / ch_cuff.frequency;
                            ch_cuff.XLabel = chPrimary.XLabel;
                            ch_cuff.VStart = 0;
                            ch_cuff.VStep = 1;
                            ch_cuff.VLabel = "mmHg";
                            ch_cuff.Min = 0;
                            ch_cuff.Max = 0XFF;
                            ch_cuff.view_type = 4;
                            // ch_type1 per sensor for the systolic, diastolic and cuff tracks: 2,
                            // 3 and 6 for sensor 1; 4, 5 and 7 for sensor 2; 10, 11 and 12 for
                            // sensor 3; 14, 15 and 16 for sensor 4.
                            ch_cuff = AddChannel(ch_cuff, "bp_sys", sig, channels, replaceIfExist);
                            // ch_cuff2 keeps the systolic track as AddChannel returned it and is
                            // the template for all later BP tracks, so the fields set above carry
                            // over to every sensor; only ch_type1, view_type and the key differ
                            // per track.
                            var ch_cuff2 = ch_cuff;
                            // Each track starts from a new DTChannel and copies fields one by one,
                            // so every key gets its own object with its own ch_type1 and
                            // view_type.
                            ch_cuff = new DTChannel();
                            ch_cuff.frequency = ch_cuff2.frequency;
                            ch_cuff.DataType = ch_cuff2.DataType;
                            ch_cuff.group = ch_cuff2.group;
                            SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                            ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                            ch_cuff.ch_type1 = 3;
                            ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                            ch_cuff.XStart = ch_cuff2.XStart;
                            ch_cuff.XStep = ch_cuff2.XStep;
                            ch_cuff.XLabel = ch_cuff2.XLabel;
                            ch_cuff.VStart = ch_cuff2.VStart;
                            ch_cuff.VStep = ch_cuff2.VStep;
                            ch_cuff.VLabel = ch_cuff2.VLabel;
                            ch_cuff.Min = ch_cuff2.Min;
                            ch_cuff.Max = ch_cuff2.Max;
                            // Systolic and diastolic tracks use view_type 4, and each sensor's
                            // cuff track uses 3.
                            ch_cuff.view_type = 4;
                            ch_cuff = AddChannel(ch_cuff, "bp_dia", sig, channels, replaceIfExist);
                            //add map
                            ch_cuff = new DTChannel();
                            ch_cuff.frequency = ch_cuff2.frequency;
                            ch_cuff.DataType = ch_cuff2.DataType;
                            ch_cuff.group = ch_cuff2.group;
                            SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                            ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                            ch_cuff.ch_type1 = 6;
                            ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                            ch_cuff.XStart = ch_cuff2.XStart;
                            ch_cuff.XStep = ch_cuff2.XStep;
                            ch_cuff.XLabel = ch_cuff2.XLabel;
                            ch_cuff.VStart = ch_cuff2.VStart;
                            ch_cuff.VStep = ch_cuff2.VStep;
                            ch_cuff.VLabel = ch_cuff2.VLabel;
                            ch_cuff.Min = ch_cuff2.Min;
                            ch_cuff.Max = ch_cuff2.Max;
                            ch_cuff.view_type = 3;
                            ch_cuff = AddChannel(ch_cuff, "bp_cuff", sig, channels, replaceIfExist);
                            //segundo sensor
                            if (collectOpt.chBPType == 2 || collectOpt.chBPType == 3 || collectOpt.chBPType == 4)
                            {
                                if (cs.c_bp == 2 || cs.c_bp == 3 || cs.c_bp == 4)
                                {
                                    ch_cuff = new DTChannel();
                                    ch_cuff.frequency = ch_cuff2.frequency;
                                    ch_cuff.DataType = ch_cuff2.DataType;
                                    ch_cuff.group = ch_cuff2.group;
                                    SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                                    ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                                    ch_cuff.ch_type1 = 4;
                                    ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                                    ch_cuff.XStart = ch_cuff2.XStart;
                                    ch_cuff.XStep = ch_cuff2.XStep;
                                    ch_cuff.XLabel = ch_cuff2.XLabel;
                                    ch_cuff.VStart = ch_cuff2.VStart;
                                    ch_cuff.VStep = ch_cuff2.VStep;
                                    ch_cuff.VLabel = ch_cuff2.VLabel;
                                    ch_cuff.Min = ch_cuff2.Min;
                                    ch_cuff.Max = ch_cuff2.Max;
                                    ch_cuff.view_type = 4;
                                    ch_cuff = AddChannel(ch_cuff, "bp2_sys", sig, channels, replaceIfExist);
                                    ch_cuff = new DTChannel();
                                    ch_cuff.frequency = ch_cuff2.frequency;
                                    ch_cuff.DataType = ch_cuff2.DataType;
                                    ch_cuff.group = ch_cuff2.group;
                                    SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                                    ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                                    ch_cuff.ch_type1 = 5;
                                    ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                                    ch_cuff.XStart = ch_cuff2.XStart;
                                    ch_cuff.XStep = ch_cuff2.XStep;
                                    ch_cuff.XLabel = ch_cuff2.XLabel;
                                    ch_cuff.VStart = ch_cuff2.VStart;
                                    ch_cuff.VStep = ch_cuff2.VStep;
                                    ch_cuff.VLabel = ch_cuff2.VLabel;
                                    ch_cuff.Min = ch_cuff2.Min;
                                    ch_cuff.Max = ch_cuff2.Max;
                                    ch_cuff.view_type = 4;
                                    ch_cuff = AddChannel(ch_cuff, "bp2_dia", sig, channels, replaceIfExist);
                                    ch_cuff = new DTChannel();
                                    ch_cuff.frequency = ch_cuff2.frequency;
                                    ch_cuff.DataType = ch_cuff2.DataType;
                                    ch_cuff.group = ch_cuff2.group;
                                    SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                                    ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                                    ch_cuff.ch_type1 = 7;
                                    ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                                    ch_cuff.XStart = ch_cuff2.XStart;
                                    ch_cuff.XStep = ch_cuff2.XStep;
                                    ch_cuff.XLabel = ch_cuff2.XLabel;
                                    ch_cuff.VStart = ch_cuff2.VStart;
                                    ch_cuff.VStep = ch_cuff2.VStep;
                                    ch_cuff.VLabel = ch_cuff2.VLabel;
                                    ch_cuff.Min = ch_cuff2.Min;
                                    ch_cuff.Max = ch_cuff2.Max;
                                    ch_cuff.view_type = 3;
                                    ch_cuff = AddChannel(ch_cuff, "bp2_cuff", sig, channels, replaceIfExist);
                                }
                            }
                            //terceiro sensor
                            if (collectOpt.chBPType == 3 || collectOpt.chBPType == 4)
                            {
                                if (cs.c_bp == 3 || cs.c_bp == 4)
                                {
                                    ch_cuff = new DTChannel();
                                    ch_cuff.frequency = ch_cuff2.frequency;
                                    ch_cuff.DataType = ch_cuff2.DataType;
                                    ch_cuff.group = ch_cuff2.group;
                                    SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                                    ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                                    ch_cuff.ch_type1 = 10;
                                    ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                                    ch_cuff.XStart = ch_cuff2.XStart;
                                    ch_cuff.XStep = ch_cuff2.XStep;
                                    ch_cuff.XLabel = ch_cuff2.XLabel;
                                    ch_cuff.VStart = ch_cuff2.VStart;
                                    ch_cuff.VStep = ch_cuff2.VStep;
                                    ch_cuff.VLabel = ch_cuff2.VLabel;
                                    ch_cuff.Min = ch_cuff2.Min;
                                    ch_cuff.Max = ch_cuff2.Max;
                                    ch_cuff.view_type = 4;
                                    ch_cuff = AddChannel(ch_cuff, "bp3_sys", sig, channels, replaceIfExist);
                                    ch_cuff = new DTChannel();
                                    ch_cuff.frequency = ch_cuff2.frequency;
                                    ch_cuff.DataType = ch_cuff2.DataType;
                                    ch_cuff.group = ch_cuff2.group;
                                    SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                                    ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                                    ch_cuff.ch_type1 = 11;
                                    ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                                    ch_cuff.XStart = ch_cuff2.XStart;
                                    ch_cuff.XStep = ch_cuff2.XStep;
                                    ch_cuff.XLabel = ch_cuff2.XLabel;
                                    ch_cuff.VStart = ch_cuff2.VStart;
                                    ch_cuff.VStep = ch_cuff2.VStep;
                                    ch_cuff.VLabel = ch_cuff2.VLabel;
                                    ch_cuff.Min = ch_cuff2.Min;
                                    ch_cuff.Max = ch_cuff2.Max;
                                    ch_cuff.view_type = 4;
                                    ch_cuff = AddChannel(ch_cuff, "bp3_dia", sig, channels, replaceIfExist);
                                    ch_cuff = new DTChannel();
                                    ch_cuff.frequency = ch_cuff2.frequency;
                                    ch_cuff.DataType = ch_cuff2.DataType;
                                    ch_cuff.group = ch_cuff2.group;
                                    SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                                    ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                                    ch_cuff.ch_type1 = 12;
                                    ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                                    ch_cuff.XStart = ch_cuff2.XStart;
                                    ch_cuff.XStep = ch_cuff2.XStep;
                                    ch_cuff.XLabel = ch_cuff2.XLabel;
                                    ch_cuff.VStart = ch_cuff2.VStart;
                                    ch_cuff.VStep = ch_cuff2.VStep;
                                    ch_cuff.VLabel = ch_cuff2.VLabel;
                                    ch_cuff.Min = ch_cuff2.Min;
                                    ch_cuff.Max = ch_cuff2.Max;
                                    ch_cuff.view_type = 3;
                                    ch_cuff = AddChannel(ch_cuff, "bp3_cuff", sig, channels, replaceIfExist);
                                }
                            }
                            //quarto sensor
                            if (collectOpt.chBPType == 4 && cs.c_bp == 4)
                            {
                                ch_cuff = new DTChannel();
                                ch_cuff.frequency = ch_cuff2.frequency;
                                ch_cuff.DataType = ch_cuff2.DataType;
                                ch_cuff.group = ch_cuff2.group;
                                SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                                ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                                ch_cuff.ch_type1 = 14;
                                ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                                ch_cuff.XStart = ch_cuff2.XStart;
                                ch_cuff.XStep = ch_cuff2.XStep;
                                ch_cuff.XLabel = ch_cuff2.XLabel;
                                ch_cuff.VStart = ch_cuff2.VStart;
                                ch_cuff.VStep = ch_cuff2.VStep;
                                ch_cuff.VLabel = ch_cuff2.VLabel;
                                ch_cuff.Min = ch_cuff2.Min;
                                ch_cuff.Max = ch_cuff2.Max;
                                ch_cuff.view_type = 4;
                                ch_cuff = AddChannel(ch_cuff, "bp4_sys", sig, channels, replaceIfExist);
                                ch_cuff = new DTChannel();
                                ch_cuff.frequency = ch_cuff2.frequency;
                                ch_cuff.DataType = ch_cuff2.DataType;
                                ch_cuff.group = ch_cuff2.group;
                                SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                                ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                                ch_cuff.ch_type1 = 15;
                                ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                                ch_cuff.XStart = ch_cuff2.XStart;
                                ch_cuff.XStep = ch_cuff2.XStep;
                                ch_cuff.XLabel = ch_cuff2.XLabel;
                                ch_cuff.VStart = ch_cuff2.VStart;
                                ch_cuff.VStep = ch_cuff2.VStep;
                                ch_cuff.VLabel = ch_cuff2.VLabel;
                                ch_cuff.Min = ch_cuff2.Min;
                                ch_cuff.Max = ch_cuff2.Max;
                                ch_cuff.view_type = 4;
                                ch_cuff = AddChannel(ch_cuff, "bp4_dia", sig, channels, replaceIfExist);
                                ch_cuff = new DTChannel();
                                ch_cuff.frequency = ch_cuff2.frequency;
                                ch_cuff.DataType = ch_cuff2.DataType;
                                ch_cuff.group = ch_cuff2.group;
                                SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, invalid_min: 30, invalid_max: 255);
                                ch_cuff.ch_cattype = DTChCatType.BloodPressure;
                                ch_cuff.ch_type1 = 16;
                                ch_cuff.hwremote_level = ch_cuff2.hwremote_level;
                                ch_cuff.XStart = ch_cuff2.XStart;
                                ch_cuff.XStep = ch_cuff2.XStep;
                                ch_cuff.XLabel = ch_cuff2.XLabel;
                                ch_cuff.VStart = ch_cuff2.VStart;
                                ch_cuff.VStep = ch_cuff2.VStep;
                                ch_cuff.VLabel = ch_cuff2.VLabel;
                                ch_cuff.Min = ch_cuff2.Min;
                                ch_cuff.Max = ch_cuff2.Max;
                                ch_cuff.view_type = 3;
                                ch_cuff = AddChannel(ch_cuff, "bp4_cuff", sig, channels, replaceIfExist);
                            }
                        }
                    }
                }
            }
            // sig is never reassigned, so the caller gets back the same reference it passed in.
            return sig;
        }
        /// <summary>
        /// Adds four ECG lead tracks that copy the timing, scaling, display and invalid settings of
        /// an existing ECG channel. It reads no collect option, so whether the leads appear depends
        /// only on device, test type and cs.
        /// </summary>
        public static DTSignal SetChannels3(DTSignal sig, DTQHWDevice device, DTDOCollectOptQHW collectOpt, DSHashtableChannel channels, DTQHWChSettings cs, int replaceIfExist,
        DTChannel chPrimary, DTTestType test, int test1, DSHashtable param,
        DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, double buffer_size = 300, double data_chunk_size_sec = 0.0)
        {
            if (device != null)
            {
                if (test == DTTestType.ECG || test == DTTestType.VitalSign)
                {
                    //add derived ecg leads
                    if (cs.IsCh(20, 19, 18, 17, 21, 22, 23, 24, 26, 27))
                    {
                        // The source is looked up first in sig by category ECG with type 0; the
                        // null-conditional lets a null sig fall through to the channels entry
                        // keyed "ecg".
                        var chECG = sig?.GetChannelByType(DTChCatType.ECG, 0);
                        if (chECG == null)
                        {
                            chECG = channels["ecg"];
                        }
                        // If neither lookup yields a channel the method adds nothing, so the main
                        // ECG track must be registered before this call.
                        if (chECG != null)
                        {
                            //III
                            var ch_cuff = new DTChannel();
                            // Frequency, DataType, XStart and XStep are copied from chECG so each
                            // lead shares the source's time axis sample for sample.
                            ch_cuff.frequency = chECG.frequency;
                            ch_cuff.DataType = chECG.DataType;
                            // The group is the source group plus 20, so a source in group 1 puts
                            // all four leads in group 21, apart from the source but shared among
                            // the leads.
                            ch_cuff.group = chECG.group + 20;
                            // invalid_value, invalid_min and invalid_max are forwarded from chECG,
                            // so each lead gets the same invalid settings as the source.
                            SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, chECG.invalid_value, chECG.invalid_min, chECG.invalid_max);
                            ch_cuff.ch_cattype = chECG.ch_cattype;
                            // ch_type1 per lead: III is 4, aVR is 7, aVL is 6 and aVF is 5; the
                            // category is copied from chECG, so the leads share it with the
                            // source.
                            ch_cuff.ch_type1 = 4;
                            // hwremote_level is fixed at 2 rather than copied from chECG, while
                            // the SetChannels2 tracks use 3.
                            ch_cuff.hwremote_level = 2;
                            ch_cuff.XStart = chECG.XStart;
                            ch_cuff.XStep = chECG.XStep;
                            ch_cuff.XLabel = chECG.XLabel;
                            ch_cuff.Min = chECG.Min;
                            ch_cuff.Max = chECG.Max;
                            ch_cuff.VStart = chECG.VStart;
                            ch_cuff.VStep = chECG.VStep;
                            ch_cuff.VLabel = chECG.VLabel;
                            ch_cuff.view_type = chECG.view_type;
                            // zoom_min is copied only for these leads; SetChannels2 never sets it.
                            ch_cuff.zoom_min = chECG.zoom_min;
                            // Unlike SetChannels2, the result of AddChannel is not kept, since
                            // ch_cuff is rebuilt for the next lead right after.
                            AddChannel(ch_cuff, "ecg_III", sig, channels, replaceIfExist);
                            //aVR
                            ch_cuff = new DTChannel();
                            ch_cuff.frequency = chECG.frequency;
                            ch_cuff.DataType = chECG.DataType;
                            ch_cuff.group = chECG.group + 20;
                            SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, chECG.invalid_value, chECG.invalid_min, chECG.invalid_max);
                            ch_cuff.ch_cattype = chECG.ch_cattype;
                            ch_cuff.ch_type1 = 7;
                            ch_cuff.hwremote_level = 2;
                            ch_cuff.XStart = chECG.XStart;
                            ch_cuff.XStep = chECG.XStep;
                            ch_cuff.XLabel = chECG.XLabel;
                            ch_cuff.Min = chECG.Min;
                            ch_cuff.Max = chECG.Max;
                            ch_cuff.VStart = chECG.VStart;
                            ch_cuff.VStep = chECG.VStep;
                            ch_cuff.VLabel = chECG.VLabel;
                            ch_cuff.view_type = chECG.view_type;
                            ch_cuff.zoom_min = chECG.zoom_min;
                            AddChannel(ch_cuff, "ecg_aVR", sig, channels, replaceIfExist);
                            //aVL
                            ch_cuff = new DTChannel();
                            ch_cuff.frequency = chECG.frequency;
                            ch_cuff.DataType = chECG.DataType;
                            ch_cuff.group = chECG.group + 20;
                            SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, chECG.invalid_value, chECG.invalid_min, chECG.invalid_max);
                            ch_cuff.ch_cattype = chECG.ch_cattype;
                            ch_cuff.ch_type1 = 6;
                            ch_cuff.hwremote_level = 2;
                            ch_cuff.XStart = chECG.XStart;
                            ch_cuff.XStep = chECG.XStep;
                            ch_cuff.XLabel = chECG.XLabel;
                            ch_cuff.Min = chECG.Min;
                            ch_cuff.Max = chECG.Max;
                            ch_cuff.VStart = chECG.VStart;
                            ch_cuff.VStep = chECG.VStep;
                            ch_cuff.VLabel = chECG.VLabel;
                            ch_cuff.view_type = chECG.view_type;
                            ch_cuff.zoom_min = chECG.zoom_min;
                            AddChannel(ch_cuff, "ecg_aVL", sig, channels, replaceIfExist);
                            //aVF
                            ch_cuff = new DTChannel();
                            ch_cuff.frequency = chECG.frequency;
                            ch_cuff.DataType = chECG.DataType;
                            ch_cuff.group = chECG.group + 20;
                            SetupChannelData(ch_cuff, data_chunk_size_sec, buffer_size, chECG.invalid_value, chECG.invalid_min, chECG.invalid_max);
                            ch_cuff.ch_cattype = chECG.ch_cattype;
                            ch_cuff.ch_type1 = 5;
                            ch_cuff.hwremote_level = 2;
                            ch_cuff.XStart = chECG.XStart;
                            ch_cuff.XStep = chECG.XStep;
                            ch_cuff.XLabel = chECG.XLabel;
                            ch_cuff.Min = chECG.Min;
                            ch_cuff.Max = chECG.Max;
                            ch_cuff.VStart = chECG.VStart;
                            ch_cuff.VStep = chECG.VStep;
                            ch_cuff.VLabel = chECG.VLabel;
                            ch_cuff.view_type = chECG.view_type;
                            ch_cuff.zoom_min = chECG.zoom_min;
                            AddChannel(ch_cuff, "ecg_aVF", sig, channels, replaceIfExist);
                        }
                    }
                }
            }
            // As in SetChannels2, sig is returned as the same reference the caller passed in, with
            // or without added leads.
            return sig;
        }
        #endregion
    }
}
