/*
 * Builds the channel descriptors for a multi-channel socket device's secondary signals and
 * registers them on the signal. It covers respiration, heart rate, SpO2, skin temperature,
 * battery, events, body position, accelerometer, GPS and effort belts. Each block runs only when
 * its collect option, device setting, test type and the code lists checked against cs allow it. A
 * block creates a DTChannel and fills it through cs.SetCh and SetupChannelData. It then sets
 * category, type, view and axis fields, takes XStart and XLabel from chPrimary, and passes the
 * channel to AddChannel with sig, channels and replaceIfExist. When device is null nothing is
 * added and sig is returned unchanged.
 */
using System;
using System.IO.Ports;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.FileFromBase64;
using GALRALIX.Lib.Global.DO;
using GALRALIX.Lib.Global.Const;
using GALRALIX.Lib.Utils;
using System.Net.Sockets;
using GALRALIX.DT.Lib1.Const;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Info;
using GALRALIX.DT.Lib1.Const.Collect;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO.Collect.DTClassHolter;
using GALRALIX.Lib.Utils.Collect;
using GALRALIX.DT.Lib1.Msg;
using GALRALIX.DT.Lib1.DO;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTHWMultiQSocketConnect : DTHWMultiConnectBase2
    {
        /// <summary>
        /// Returns the same sig it receives, with channels registered on it through AddChannel.
        /// buffer_size and data_chunk_size_sec are only forwarded to SetupChannelData. chPrimary is
        /// dereferenced inside every block that builds a channel, so it must not be null whenever
        /// any block runs.
        /// </summary>
        public static DTSignal SetChannels2(IDSContext DSC, DTSignal sig, DTHWMultiQSocketDevice device, DTDOCollectOptServerQSocket collectOpt, DSHashtableChannel channels,
                                        DTQHWChSettings cs, int replaceIfExist, DTChannel chPrimary, DTTestType test, int test1, DSHashtable param,
                                        DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, double buffer_size = 300, double data_chunk_size_sec = 0)
        {
            // Every block is inside this check, so a null device skips all channel creation. Later
            // "device != null" tests are repeats of this condition.
            if (device != null)
            {
                // hwType starts as Unknown and is read only by the body position block to pick its
                // view type.
                DTHWType hwType = DTHWType.Unknown;
                if (device?.HW != null)
                    hwType = (DTHWType)device.HW.hardware;
                // A non-null collectOpt overrides the hardware value read from device.HW. When
                // both are present, collectOpt.DeviceType wins.
                if (collectOpt != null)
                    hwType = collectOpt.DeviceType;

                // The same gate shape repeats below: a null collectOpt does not restrict the
                // block, otherwise the named option must be above zero. IsDeviceSetting must also
                // accept the matching setting name.
                if ((collectOpt == null || collectOpt.chResp > 0) && IsDeviceSetting(device, "chResp"))
                {
                    // channel_respContainer is channel_frontRespContainer plus 96.
                    // channel_frontRespContainerClassic holds only 96, and
                    // channel_respContainerClassic is the first five codes of the front list.
                    int[] channel_respContainer = { 25, 26, 27, 28, 29, 30, 114, 115, 116, 117, 96 };
                    int[] channel_frontRespContainer = { 25, 26, 27, 28, 29, 30, 114, 115, 116, 117 };
                    int[] channel_respContainerClassic = { 25, 26, 27, 28, 29 };
                    int[] channel_frontRespContainerClassic = { 96 };

                    // Only when cs matches the widest list are any of the three respiration
                    // sub-blocks considered. Each sub-block is entered either by its own
                    // respiration_primary_type value or by a match on the narrower lists. A match
                    // on 96 therefore creates all three respiration channels.
                    if (cs.IsCh(channel_respContainer))
                    {
                        //Respiration Nasal Pressure  GROUP==0
                        if ((device != null && device.respiration_primary_type == 16) || cs.IsCh(channel_frontRespContainerClassic))
                        {
                            var channel_respiration = new DTChannel();
                            // The full front list is given to SetCh only when cs matches it and
                            // primary type 16 selects this channel. Otherwise the channel is set
                            // from the list holding only 96.
                            if (cs.IsCh(channel_frontRespContainer) && device != null && device.respiration_primary_type == 16)
                                cs.SetCh(channel_respiration, channel_frontRespContainer);
                            else
                                cs.SetCh(channel_respiration, channel_frontRespContainerClassic);

                            SetupChannelData(channel_respiration, data_chunk_size_sec, buffer_size, 0, 0, 0);

                            // group2 follows whichever of c1, c2, c3 equals 96, checked in that
                            // order, so the last match wins. For example, c1 = 96 and c3 = 96 give
                            // group2 = 3. A match on c2 alone gives 2.
                            if (cs.IsCh(channel_frontRespContainerClassic) && channel_respiration.group == 0)
                            {
                                if (cs.c1 == 96) channel_respiration.group2 = 1;
                                if (cs.c2 == 96) channel_respiration.group2 = 2;
                                if (cs.c3 == 96) channel_respiration.group2 = 3;
                            }

                            channel_respiration.ch_cattype = DTChCatType.RespirationFlow;
                            channel_respiration.ch_type1 = (int)DTRespirationChType.NasalPressure;
                            channel_respiration.hwremote_level = (int)DTHWRemoteLevelType.Level4_Detail;
                            channel_respiration.view_type = (int)DTHWViewType.Wave;

                            // The channel is hidden unless 16 is the primary type or the test is
                            // Sleep. For example, primary type 18 in a VitalSign test hides this
                            // nasal pressure wave.
                            if ((device != null ? !(device.respiration_primary_type == 16) : true) && (test != DTTestType.Sleep))
                                channel_respiration.view_type = (int)DTHWViewType.WaveHidden;

                            // This runs after the hide rule, so a DebugMode above zero always
                            // shows the wave, whatever the primary type or test.
                            if (device != null && device.DebugMode > 0)
                                channel_respiration.view_type = (int)DTHWViewType.Wave;

                            channel_respiration.XStart = chPrimary.XStart;
                            // XStep reads the frequency left on the channel by SetCh and
                            // SetupChannelData, so it must stay after those calls.
                            channel_respiration.XStep = 1 / channel_respiration.frequency;
                            channel_respiration.XLabel = chPrimary.XLabel;

                            DTQHWChannelTools.SetChBitResp(channel_respiration);

                            // The channel returned by AddChannel replaces the local one, and later
                            // lines work on that returned object.
                            channel_respiration = AddChannel(channel_respiration, "respiration_temp", sig, channels, replaceIfExist);
                            // Besides its own key, the channel of the primary respiration type is
                            // also stored under "respiration". The three sub-blocks test different
                            // values (16, 18, 17), so at most one of them writes this key per
                            // call.
                            if (channels != null && device != null && device.respiration_primary_type == 16)
                                channels["respiration"] = channel_respiration;
                        }

                        //Respiration impedance GROUP==0
                        if ((device != null && device.respiration_primary_type == 18) || cs.IsCh(channel_respContainerClassic) || cs.IsCh(channel_frontRespContainerClassic))
                        {
                            var channel_respiration = new DTChannel();
                            // The impedance channel takes the full front list when cs matches the
                            // five-code list, or when it matches the front list and 18 is the
                            // primary type. Otherwise it falls back to the list holding only 96.
                            if (cs.IsCh(channel_respContainerClassic) || (cs.IsCh(channel_frontRespContainer) && device != null && device.respiration_primary_type == 18))
                                cs.SetCh(channel_respiration, channel_frontRespContainer);
                            else
                                cs.SetCh(channel_respiration, channel_frontRespContainerClassic);

                            SetupChannelData(channel_respiration, data_chunk_size_sec, buffer_size, 0, 0, 0);

                            if (cs.IsCh(channel_frontRespContainerClassic) && channel_respiration.group == 0)
                            {
                                if (cs.c1 == 96) channel_respiration.group2 = 1;
                                if (cs.c2 == 96) channel_respiration.group2 = 2;
                                if (cs.c3 == 96) channel_respiration.group2 = 3;
                            }

                            channel_respiration.ch_cattype = DTChCatType.RespirationFlow;
                            channel_respiration.ch_type1 = (int)DTRespirationChType.TransThor;
                            channel_respiration.hwremote_level = (int)DTHWRemoteLevelType.Level4_Detail;
                            channel_respiration.view_type = (int)DTHWViewType.Wave;

                            // The same hide rule as the nasal channel, keyed to primary type 18.
                            if ((device != null ? !(device.respiration_primary_type == 18) : true) && (test != DTTestType.Sleep))
                                channel_respiration.view_type = (int)DTHWViewType.WaveHidden;

                            if (device != null && device.DebugMode > 0)
                                channel_respiration.view_type = (int)DTHWViewType.Wave;

                            channel_respiration.XStart = chPrimary.XStart;
                            channel_respiration.XStep = 1 / channel_respiration.frequency;
                            channel_respiration.XLabel = chPrimary.XLabel;

                            DTQHWChannelTools.SetChBitResp(channel_respiration);

                            channel_respiration = AddChannel(channel_respiration, "respiration_impedance", sig, channels, replaceIfExist);
                            if (channels != null && device != null && device.respiration_primary_type == 18)
                                channels["respiration"] = channel_respiration;

                            // This filter setup runs on the channel returned by AddChannel, after
                            // it has been registered. It needs a non-empty
                            // device.HW.configuration.
                            if (device != null)
                                if (device.HW != null)
                                    //Low and High filters for Impedance Signal 
                                    if ((device.HW.configuration ?? "") != "")
                                    {
                                        // The configuration is an "&"-separated list of
                                        // "key=value" pairs. The two impedance filter keys are
                                        // read from it.
                                        var config = DSHashtable.FromString(device.HW.configuration, "&", "=");
                                        // An "&" is added only when param already holds text, so a
                                        // fresh param does not start with a separator.
                                        if ((channel_respiration.param ?? "") != "")
                                            channel_respiration.param += "&";
                                        // param gets the raw configuration values, not the mapped
                                        // frequencies below. A missing key adds an empty value,
                                        // because the null-conditional ToString yields null and
                                        // concatenation treats it as empty. For example,
                                        // "cg0_RespImp_LPF=2&cg0_RespImp_HPF=0" appends
                                        // "LPFilter=2&HPFilter=0".
                                        channel_respiration.param += "LPFilter=" + config["cg0_RespImp_LPF"]?.ToString() + "&HPFilter=" + config["cg0_RespImp_HPF"]?.ToString();

                                        // Both values are converted with 0 as the fallback
                                        // argument and are then treated as codes by the mapping
                                        // below.
                                        channel_respiration.filters_high_pass = DSConvert.ToDouble(config["cg0_RespImp_HPF"], 0);
                                        channel_respiration.filters_low_pass = DSConvert.ToDouble(config["cg0_RespImp_LPF"], 0);

                                        // High-pass codes map as 0 to 0.05, 1 to 0.01 and 2 to
                                        // 0.1, and any other number is kept as parsed. Because a
                                        // missing key converts to the fallback 0, it ends up as
                                        // 0.05.
                                        if (channel_respiration.filters_high_pass == 0) channel_respiration.filters_high_pass = 0.05;
                                        else if (channel_respiration.filters_high_pass == 1) channel_respiration.filters_high_pass = 0.01;
                                        else if (channel_respiration.filters_high_pass == 2) channel_respiration.filters_high_pass = 0.1;

                                        // Low-pass codes map as 0 to 1, 1 to 2, 2 to 10, 3 to 0
                                        // and 4 to 20. The else-if chain matters: with separate
                                        // ifs, code 0 would become 1, then 2, then 10. For
                                        // example, code 2 gives filters_low_pass 10.
                                        if (channel_respiration.filters_low_pass == 0) channel_respiration.filters_low_pass = 1;
                                        else if (channel_respiration.filters_low_pass == 1) channel_respiration.filters_low_pass = 2;
                                        else if (channel_respiration.filters_low_pass == 2) channel_respiration.filters_low_pass = 10;
                                        else if (channel_respiration.filters_low_pass == 3) channel_respiration.filters_low_pass = 0;
                                        else if (channel_respiration.filters_low_pass == 4) channel_respiration.filters_low_pass = 20;
                                    }
                        }


                        //Respiration Thorax Pressure  GROUP==0
                        if ((device != null && device.respiration_primary_type == 17) || cs.IsCh(channel_frontRespContainerClassic))
                        {
                            // The thorax channel uses the same list selection as the nasal one,
                            // keyed to primary type 17, and it is typed Therm.
                            var channel_respiration = new DTChannel();
                            if (cs.IsCh(channel_frontRespContainer) && device != null && device.respiration_primary_type == 17)
                                cs.SetCh(channel_respiration, channel_frontRespContainer);
                            else
                                cs.SetCh(channel_respiration, channel_frontRespContainerClassic);

                            SetupChannelData(channel_respiration, data_chunk_size_sec, buffer_size, 0, 0, 0);

                            if (cs.IsCh(channel_frontRespContainerClassic) && channel_respiration.group == 0)
                            {
                                if (cs.c1 == 96) channel_respiration.group2 = 1;
                                if (cs.c2 == 96) channel_respiration.group2 = 2;
                                if (cs.c3 == 96) channel_respiration.group2 = 3;
                            }

                            channel_respiration.ch_cattype = DTChCatType.RespirationFlow;
                            channel_respiration.ch_type1 = (int)DTRespirationChType.Therm;
                            channel_respiration.hwremote_level = (int)DTHWRemoteLevelType.Level4_Detail;
                            channel_respiration.view_type = (int)DTHWViewType.Wave;

                            // The same hide rule, keyed to primary type 17. A DebugMode above zero
                            // again overrides it just after.
                            if ((device != null ? !(device.respiration_primary_type == 17) : true) && (test != DTTestType.Sleep))
                                channel_respiration.view_type = (int)DTHWViewType.WaveHidden;

                            if (device != null && device.DebugMode > 0)
                                channel_respiration.view_type = (int)DTHWViewType.Wave;

                            channel_respiration.XStart = chPrimary.XStart;
                            channel_respiration.XStep = 1 / channel_respiration.frequency;
                            channel_respiration.XLabel = chPrimary.XLabel;

                            DTQHWChannelTools.SetChBitResp(channel_respiration);

                            channel_respiration = AddChannel(channel_respiration, "respiration_pressure", sig, channels, replaceIfExist);
                            // Stores the alias "respiration" only when 17 is the primary type. See
                            // the note on the nasal block.
                            if (channels != null && device != null && device.respiration_primary_type == 17)
                                channels["respiration"] = channel_respiration;
                        }
                    }
                }

                //Heart Rate
                if ((collectOpt == null || collectOpt.chHRCalc > 0) && IsDeviceSetting(device, "chHRCalc") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {

                    // The heart-rate block also needs a telemonitoring test, unlike the SpO2 block
                    // below.
                    int[] channel_HR = { 35, 36, 37 };
                    if (cs.IsCh(channel_HR))
                    {
                        var channel_HRate = new DTChannel();
                        // This repeats the check just made, so only the SetCh branch runs here.
                        if (cs.IsCh(channel_HR))
                        {
                            cs.SetCh(channel_HRate, channel_HR);
                            channel_HRate.DataType = DSDataType.Byte;
                        }
                        else
                        {
                            channel_HRate.frequency = 1;
                            channel_HRate.group = 4;
                            channel_HRate.DataType = DSDataType.Byte;
                        }
                        // Unlike the respiration channels, this call passes 30 and 250 as its last
                        // two arguments.
                        SetupChannelData(channel_HRate, data_chunk_size_sec, buffer_size, 0, 30, 250);

                        channel_HRate.ch_cattype = DTChCatType.HeartRate;
                        channel_HRate.ch_type1 = (int)DTHeartRateChType.Normal;
                        channel_HRate.hwremote_level = (int)DTHWRemoteLevelType.Level1_Main;
                        channel_HRate.view_type = (int)DTHWViewType.Number;

                        // The display range is 40 to 200 bpm, with zoom_min 20.
                        channel_HRate.zoom_min = 20;

                        channel_HRate.XStart = chPrimary.XStart;
                        channel_HRate.XStep = 1 / channel_HRate.frequency;
                        channel_HRate.XLabel = chPrimary.XLabel;

                        channel_HRate.VStart = 0;
                        channel_HRate.VStep = 1;
                        channel_HRate.VLabel = "bpm";

                        channel_HRate.Min = 40;
                        channel_HRate.Max = 200;

                        // Applies the filter settings stored for the "hr" key, after the axis and
                        // range fields have been set.
                        SetFilters(DSC, channel_HRate, device, "hr");

                        channel_HRate = AddChannel(channel_HRate, "hr", sig, channels, replaceIfExist);
                    }
                }

                //SPO2
                if ((collectOpt == null || collectOpt.chSPO2 > 0) && IsDeviceSetting(device, "chSPO2"))
                {
                    // Entry needs a match on this five-code list, but SetCh below is given only
                    // 35, 36 and 37. SpO2 is not limited to telemonitoring tests.
                    int[] channel_SPO2 = { 35, 36, 37, 48, 50 };
                    if (cs.IsCh(channel_SPO2))
                    {
                        var channelResp = new DTChannel();
                        cs.SetCh(channelResp, new int[] { 35, 36, 37 });
                        channelResp.DataType = DSDataType.Byte;
                        // The last two arguments are 70 and 100, while the display range set below
                        // is 80 to 100 percent. No view_type is set in this block.
                        SetupChannelData(channelResp, data_chunk_size_sec, buffer_size, 0, 70, 100);

                        channelResp.ch_cattype = DTChCatType.SPO2;
                        channelResp.ch_type1 = (int)DTSpO2ChType.Normal;
                        channelResp.hwremote_level = (int)DTHWRemoteLevelType.Level1_Main;
                        channelResp.zoom_min = 10;

                        channelResp.XStart = chPrimary.XStart;
                        channelResp.XStep = 1 / channelResp.frequency;
                        channelResp.XLabel = chPrimary.XLabel;

                        channelResp.VStart = 0;
                        channelResp.VStep = 1;
                        channelResp.VLabel = "%";

                        channelResp.Min = 80;
                        channelResp.Max = 100;

                        //Sensor Type Added for SPO2 Fetal
                        if (device != null)
                            if (device.HW != null)
                                if ((device.HW.configuration ?? "") != "")
                                {
                                    // The PPG sensor type from the device configuration is
                                    // appended to param, using the same separator rule as the
                                    // impedance filters.
                                    var config = DSHashtable.FromString(device.HW.configuration, "&", "=");
                                    if ((channelResp.param ?? "") != "")
                                        channelResp.param += "&";
                                    channelResp.param += "SensorType=" + config["cg0_PPG_SensorType"]?.ToString();
                                }

                        // Filters for the "spo2" key are applied after param has been extended, so
                        // both are on the channel passed to AddChannel.
                        SetFilters(DSC, channelResp, device, "spo2");

                        channelResp = AddChannel(channelResp, "spo2", sig, channels, replaceIfExist);
                    }
                }

                //Skin Temperature
                if ((collectOpt == null || collectOpt.chTemperature > 0) && IsDeviceSetting(device, "chTemperature") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    int[] channel_Temperature = { 35, 36, 37 };
                    if (cs.IsCh(channel_Temperature))
                    {
                        var channelResp = new DTChannel();
                        cs.SetCh(channelResp, channel_Temperature);
                        // The temperature channel keeps the data type chosen by SetCh, converted
                        // to its signed form, before SetupChannelData runs.
                        channelResp.DataType = DSConvert.GetDataTypeSigned(channelResp.DataType);
                        SetupChannelData(channelResp, data_chunk_size_sec, buffer_size, 0, 0, 0);

                        channelResp.ch_cattype = DTChCatType.Temperature;
                        channelResp.ch_type1 = (int)DTTempChType.Skin;
                        channelResp.hwremote_level = (int)DTHWRemoteLevelType.Level1_Main;
                        channelResp.view_type = (int)DTHWViewType.Number;

                        channelResp.zoom_min = 10;

                        channelResp.XStart = chPrimary.XStart;
                        channelResp.XStep = 1 / channelResp.frequency;
                        channelResp.XLabel = chPrimary.XLabel;

                        // The branch reads data_type, not the DataType set above. A Byte channel
                        // gets VStep 0.25 and any other type gets 0.1, and both use the range 0 to
                        // 50 C.
                        if (channelResp.data_type == DSDataType.Byte)
                        {
                            channelResp.VStart = 0;
                            channelResp.VStep = 0.25;
                            channelResp.VLabel = "C";
                            channelResp.Min = 00;
                            channelResp.Max = 50;
                        }
                        else
                        {
                            channelResp.VStart = 0;
                            channelResp.VStep = 0.1;
                            channelResp.VLabel = "C";
                            channelResp.Min = 00;
                            channelResp.Max = 50;
                        }

                        channelResp = AddChannel(channelResp, "temperature", sig, channels, replaceIfExist);
                    }
                }

                //Battery
                if ((collectOpt == null || collectOpt.chBattery > 0) && IsDeviceSetting(device, "chBattery") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    int[] channel_Battery = { 35, 36, 37 };
                    if (cs.IsCh(channel_Battery))
                    {
                        var channelResp = new DTChannel();
                        cs.SetCh(channelResp, channel_Battery);
                        channelResp.DataType = DSDataType.Byte;
                        // Battery is byte data shown as a gauge over 0 to 100 percent, with
                        // zoom_min 50.
                        SetupChannelData(channelResp, data_chunk_size_sec, buffer_size, 0, 0, 100);

                        channelResp.ch_cattype = DTChCatType.Battery;
                        channelResp.ch_type1 = (int)DTBatteryChType.Normal;
                        channelResp.hwremote_level = (int)DTHWRemoteLevelType.Level1_Main;
                        channelResp.view_type = (int)DTHWViewType.Gauge;

                        channelResp.zoom_min = 50;

                        channelResp.XStart = chPrimary.XStart;
                        channelResp.XStep = 1 / channelResp.frequency;
                        channelResp.XLabel = chPrimary.XLabel;

                        channelResp.VStart = 0;
                        channelResp.VStep = 1;
                        channelResp.VLabel = "%";

                        channelResp.Min = 0;
                        channelResp.Max = 100;

                        channelResp = AddChannel(channelResp, "battery", sig, channels, replaceIfExist);
                    }
                }

                //Event
                if (DTQHWChannelTools.IsTelemonitoringTest(test) || test == DTTestType.NeuroReaction)
                {
                    // channel_Event is wider than the three codes tested below. When those match,
                    // SetCh also receives 114 to 117.
                    int[] channel_Event = { 35, 36, 37, 114, 115, 116, 117 };
                    var channelResp = new DTChannel();
                    // When 35, 36 and 37 do not match, the channel is still created with frequency
                    // 1 and group 4. With frequency 1, XStep below works out to 1.
                    if (cs.IsCh(new int[] { 35, 36, 37 }))
                    {
                        cs.SetCh(channelResp, channel_Event);
                        channelResp.DataType = DSDataType.Byte;
                    }
                    else
                    {
                        channelResp.frequency = 1;
                        channelResp.group = 4;
                        channelResp.DataType = DSDataType.Byte;
                    }
                    SetupChannelData(channelResp, data_chunk_size_sec, buffer_size, 0, 0, 0);

                    channelResp.ch_cattype = DTChCatType.Events;
                    channelResp.ch_type1 = (int)DTEventChType.Normal;
                    channelResp.hwremote_level = (int)DTHWRemoteLevelType.Level3_Extended;

                    channelResp.XStart = chPrimary.XStart;
                    channelResp.XStep = 1 / channelResp.frequency;
                    channelResp.XLabel = chPrimary.XLabel;

                    channelResp.VStart = 0;
                    channelResp.VStep = 1;
                    channelResp.VLabel = "";

                    channelResp.Min = 0;
                    channelResp.Max = 255;

                    // Events are always hidden. There is no DebugMode override here, unlike the
                    // other hidden channels.
                    channelResp.view_type = (int)DTHWViewType.WaveHidden;

                    channelResp = AddChannel(channelResp, "event", sig, channels, replaceIfExist);
                }

                //Body_position
                if ((collectOpt == null || collectOpt.chSleep > 0) && IsDeviceSetting(device, "chSleep") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    // Body position needs code 37 and uses the chSleep option and setting, not a
                    // dedicated one.
                    int[] channel_Sleep = { 37 };

                    if (cs.IsCh(channel_Sleep))
                    {
                        var channelResp = new DTChannel();
                        cs.SetCh(channelResp, channel_Sleep);
                        channelResp.DataType = DSDataType.Byte;
                        SetupChannelData(channelResp, data_chunk_size_sec, buffer_size, 0, 0, 100);

                        channelResp.ch_cattype = DTChCatType.BodyPosition;
                        channelResp.ch_type1 = (int)DTBodyPositionType.Body;
                        channelResp.hwremote_level = (int)DTHWRemoteLevelType.Level1_Main;
                        channelResp.view_type = (int)DTHWViewType.Number;

                        // The position is shown as a number only on HW9S2 hardware, taken from
                        // hwType, which collectOpt can override. Elsewhere it is hidden unless
                        // DebugMode is above zero, and that check runs next.
                        if (hwType != DTHWType.HW9S2)
                            channelResp.view_type = (int)DTHWViewType.WaveHidden;

                        if (device != null && device.DebugMode > 0)
                            channelResp.view_type = (int)DTHWViewType.Number;

                        channelResp.XStart = chPrimary.XStart;
                        channelResp.XStep = 1 / channelResp.frequency;
                        channelResp.XLabel = chPrimary.XLabel;

                        channelResp.VStart = 0;
                        channelResp.VStep = 1;
                        channelResp.VLabel = "";

                        channelResp.Min = 0;
                        channelResp.Max = 10;

                        channelResp = AddChannel(channelResp, "body_position", sig, channels, replaceIfExist);
                    }
                }

                //Accelerometer
                if ((collectOpt == null || collectOpt.chAccelerometer > 0) && IsDeviceSetting(device, "chAccelerometer") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    int[] channel_Accelerometer = { 36 };

                    if (cs.IsCh(channel_Accelerometer))
                    {
                        var channelResp = new DTChannel();
                        cs.SetCh(channelResp, channel_Accelerometer);
                        // Like temperature, the accelerometer takes the signed form of the type
                        // SetCh chose.
                        channelResp.DataType = DSConvert.GetDataTypeSigned(channelResp.DataType);
                        SetupChannelData(channelResp, data_chunk_size_sec, buffer_size, 0, 0, 0);

                        channelResp.ch_cattype = DTChCatType.Direction;
                        channelResp.ch_type1 = (int)DTDirectionType.Normal;
                        channelResp.hwremote_level = (int)DTHWRemoteLevelType.Level1_Main;
                        // The accelerometer is hidden by default and is shown as a wave only when
                        // DebugMode is above zero.
                        channelResp.view_type = (int)DTHWViewType.WaveHidden;

                        if (device != null && device.DebugMode > 0)
                            channelResp.view_type = (int)DTHWViewType.Wave;

                        channelResp.XStart = chPrimary.XStart;
                        channelResp.XStep = 1 / channelResp.frequency;
                        channelResp.XLabel = chPrimary.XLabel;

                        channelResp.VStart = 0;
                        channelResp.VStep = 1;
                        channelResp.VLabel = "";

                        channelResp.Min = 0;
                        channelResp.Max = 256;

                        channelResp = AddChannel(channelResp, "accelerometer", sig, channels, replaceIfExist);
                    }
                }

                //GPS Longitude
                if ((collectOpt == null || collectOpt.chGPS > 0) && IsDeviceSetting(device, "chGPS") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    int[] channel_GPS = { 36 };

                    // A non-zero default_longitude on the device creates the channel even when 36
                    // does not match. SetCh is still called with 36 in that case.
                    if (cs.IsCh(channel_GPS) || device.default_longitude != 0)
                    {
                        var channelResp = new DTChannel();
                        cs.SetCh(channelResp, channel_GPS);
                        // The coordinate is carried as Int32 with VStep 0.0000001.
                        channelResp.DataType = DSDataType.Int32;
                        SetupChannelData(channelResp, data_chunk_size_sec, buffer_size, 0, 0, 0);

                        channelResp.ch_cattype = DTChCatType.GPSLocation;
                        channelResp.ch_type1 = (int)DTGPSType.Longitude;
                        channelResp.hwremote_level = (int)DTHWRemoteLevelType.Level1_Main;
                        channelResp.view_type = (int)DTHWViewType.WaveHidden;

                        channelResp.XStart = chPrimary.XStart;
                        channelResp.XStep = 1 / channelResp.frequency;
                        channelResp.XLabel = chPrimary.XLabel;

                        channelResp.VStart = 0;
                        channelResp.VStep = 0.0000001;
                        channelResp.VLabel = "Lon";

                        channelResp.Min = -180;
                        channelResp.Max = 180;

                        channelResp = AddChannel(channelResp, "gps_longitude", sig, channels, replaceIfExist);
                    }
                }

                //GPS Latitude
                if ((collectOpt == null || collectOpt.chGPS > 0) && IsDeviceSetting(device, "chGPS") && DTQHWChannelTools.IsTelemonitoringTest(test))
                {
                    int[] channel_GPS = { 36 };

                    // Latitude is a separate channel built like longitude, using default_latitude
                    // for its fallback entry.
                    if (cs.IsCh(channel_GPS) || device.default_latitude != 0)
                    {
                        var channelResp = new DTChannel();
                        cs.SetCh(channelResp, channel_GPS);
                        channelResp.DataType = DSDataType.Int32;
                        SetupChannelData(channelResp, data_chunk_size_sec, buffer_size, 0, 0, 0);

                        channelResp.ch_cattype = DTChCatType.GPSLocation;
                        channelResp.ch_type1 = (int)DTGPSType.Latitude;
                        channelResp.hwremote_level = (int)DTHWRemoteLevelType.Level1_Main;
                        channelResp.view_type = (int)DTHWViewType.WaveHidden;

                        channelResp.XStart = chPrimary.XStart;
                        channelResp.XStep = 1 / channelResp.frequency;
                        channelResp.XLabel = chPrimary.XLabel;

                        channelResp.VStart = 0;
                        channelResp.VStep = 0.0000001;
                        channelResp.VLabel = "Lat";

                        channelResp.Min = -180;
                        channelResp.Max = 180;

                        channelResp = AddChannel(channelResp, "gps_latitude", sig, channels, replaceIfExist);
                    }
                }

                // Effort belts are gated by chSleep but not by a telemonitoring test. They need a
                // VitalSign or Sleep test and a match on 96.
                if ((collectOpt == null || collectOpt.chSleep > 0) && IsDeviceSetting(device, "chSleep"))
                {
                    if (test == DTTestType.VitalSign || test == DTTestType.Sleep)
                    {
                        int[] channel_frontRespContainerEffortBelt = { 96 };
                        if (cs.IsCh(channel_frontRespContainerEffortBelt))
                        {
                            var channel_respEffortBelt = new DTChannel();
                            cs.SetCh(channel_respEffortBelt, channel_frontRespContainerEffortBelt);

                            SetupChannelData(channel_respEffortBelt, data_chunk_size_sec, buffer_size, 0, 0, 0);

                            channel_respEffortBelt.ch_cattype = DTChCatType.Effort;
                            // The first belt is typed FreeRun. The next block builds a second
                            // channel from the same 96 code under the same conditions.
                            channel_respEffortBelt.ch_type1 = (int)DTEffortBeltType.FreeRun;
                            channel_respEffortBelt.hwremote_level = (int)DTHWRemoteLevelType.Level1_Main;
                            channel_respEffortBelt.view_type = (int)DTHWViewType.Wave;
                            channel_respEffortBelt.XStart = chPrimary.XStart;
                            channel_respEffortBelt.XStep = 1 / channel_respEffortBelt.frequency;
                            channel_respEffortBelt.XLabel = chPrimary.XLabel;

                            DTQHWChannelTools.SetChBitResp(channel_respEffortBelt);

                            channel_respEffortBelt = AddChannel(channel_respEffortBelt, "respiration_effort_belt", sig, channels, replaceIfExist);
                        }
                    }
                }

                // This repeats the gate of the previous block, so both belt channels are created
                // together or not at all.
                if ((collectOpt == null || collectOpt.chSleep > 0) && IsDeviceSetting(device, "chSleep"))
                {
                    if (test == DTTestType.VitalSign || test == DTTestType.Sleep)
                    {
                        int[] channel_frontRespContainerEffortBelt2 = { 96 };
                        if (cs.IsCh(channel_frontRespContainerEffortBelt2))
                        {
                            var channel_respEffortBelt2 = new DTChannel();
                            cs.SetCh(channel_respEffortBelt2, channel_frontRespContainerEffortBelt2);

                            SetupChannelData(channel_respEffortBelt2, data_chunk_size_sec, buffer_size, 0, 0, 0);

                            channel_respEffortBelt2.ch_cattype = DTChCatType.Effort;
                            // The second belt differs from the first only in its Triggerable type
                            // and the key "respiration_effort_belt2".
                            channel_respEffortBelt2.ch_type1 = (int)DTEffortBeltType.Triggerable;
                            channel_respEffortBelt2.hwremote_level = (int)DTHWRemoteLevelType.Level1_Main;
                            channel_respEffortBelt2.view_type = (int)DTHWViewType.Wave;
                            channel_respEffortBelt2.XStart = chPrimary.XStart;
                            channel_respEffortBelt2.XStep = 1 / channel_respEffortBelt2.frequency;
                            channel_respEffortBelt2.XLabel = chPrimary.XLabel;

                            DTQHWChannelTools.SetChBitResp(channel_respEffortBelt2);

                            channel_respEffortBelt2 = AddChannel(channel_respEffortBelt2, "respiration_effort_belt2", sig, channels, replaceIfExist);
                        }
                    }
                }
            }

            // Returns the caller's sig. Channels were added to it and to channels through
            // AddChannel and were never replaced here.
            return sig;

        }
    }
}
