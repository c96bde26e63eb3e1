/*
 * Builds the derived output channels for the engine, one group at a time, with each group gated by
 * one or two of the Enable_ flags. Each channel starts as a new DTChannel and gets a sampling
 * frequency, a storage type, category and type codes, a display style, axis labels and a value
 * range. It is then handed to AddChannel together with the caller's signal, collection and replace
 * flag, and the returned channel replaces the local variable. The start date and date-time mode
 * are resolved once at the top and shared by every channel. Two results are also written straight
 * into the collection under the alias keys "bp_sys" and "respiration".
 */
using System;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Proc
{
    public partial class DTHRContinuesEngine : DTObjectBase
    {
        /// <summary>
        /// Adds the channels of every enabled group in a fixed order. signal and channels may be
        /// null, because the code here reaches them only through null-conditional access or an
        /// explicit null check. chPrimary is dereferenced without a check as soon as any group is
        /// enabled, so a null primary throws NullReferenceException at the first XStart copy.
        /// startDate, buffer_size, data_chunk_size_sec and replaceIfExist are passed unchanged to
        /// every channel. The return value is always 1; any failure surfaces only as an exception
        /// from a called method.
        /// </summary>
        public int CreateChannels(DTSignal? signal, DSHashtableChannel? channels, DTChannel chPrimary, int replaceIfExist, DSDateTime startDate =null,double buffer_size=300, double data_chunk_size_sec=0)
        {
            // The mode defaults to 1 and stays 1 when neither info block carries a ResDate.
            // Otherwise it comes from the first block with a ResDate, checking signalinfo before
            // measurementinfo. The mode is chosen this way even when the caller supplies
            // startDate, so an explicit date can still be paired with the signal's own mode.
            int datetime_mode = 1;
            if (signal?.signalinfo?.ResDate != null) datetime_mode = signal.signalinfo.datetime_mode;
            else if (signal?.measurementinfo?.ResDate != null) datetime_mode = signal.measurementinfo.datetime_mode;

            // Falls back in the same order as the mode above. Example: the argument is null,
            // signalinfo.ResDate is null and measurementinfo.ResDate is set. The date then comes
            // from measurementinfo, and the mode was also taken from measurementinfo, so the two
            // agree. If all three are null, every channel below gets a null StartDate.
            if (startDate == null) startDate = signal?.signalinfo?.ResDate;
            if (startDate == null) startDate = signal?.measurementinfo?.ResDate;

            // Creates two channels: "hr", a Byte chart with zoom, and "rr", a UInt16 series
            // measured in milliseconds.
            if (Enable_RR)
            {
                //RR -----------------------------------------------------------------------------------
                var chRR = new DTChannel();
                // A frequency of 1 gives an XStep of 1.0 / 1 = 1.0 a few steps later. Every
                // frequency in this method is a nonzero constant, so none of the reciprocals
                // divides by zero.
                chRR.frequency = 1;
                chRR.group = 10;
                chRR.DataType = DSDataType.Byte;
                // Passes three extra arguments (0, 30, 250) after the chunk and buffer sizes. Only
                // the "hr" and "bp_sys_calc" channels use this same set; most other channels pass
                // just the two sizes.
                SetupChannelData(chRR, data_chunk_size_sec, buffer_size, 0, 30, 250);
                chRR.ch_cattype = DTChCatType.HeartRate;
                chRR.ch_type1 = DTChType1.Heart.HeartRhythm;
                chRR.zoom_min = 20;
                chRR.hwremote_level = DTHwRmtID.LIFENT;
                chRR.view_type = DTChView.ChartZoom;

                // Copies the primary channel's start so every derived channel begins where the
                // primary one does. This is the first place chPrimary is read, and the same read
                // appears in every group.
                chRR.XStart = chPrimary.XStart;
                chRR.XStep = 1.0 / chRR.frequency;
                chRR.XLabel = chPrimary.XLabel;

                chRR.VStart = 0;
                chRR.VStep = 1;
                chRR.VLabel = "bpm";
                chRR.Min = (double)40;
                chRR.Max = (double)200;

                chRR.StartDate = startDate;
                chRR.datetime_mode = datetime_mode;

                // The returned channel takes the place of chRR. The signal, the collection and
                // replaceIfExist go through unchanged, with "hr" as the key.
                chRR = AddChannel(chRR, "hr", signal, channels, replaceIfExist);

                //RR -----------------------------------------------------------------------------------
                var chrr2 = new DTChannel();
                chrr2.frequency = 1;
                // Group 4 is used only here; every other channel built by this method uses group
                // 10.
                chrr2.group = 4;
                chrr2.DataType = DSDataType.UInt16;
                SetupChannelData(chrr2, data_chunk_size_sec, buffer_size);
                chrr2.ch_cattype = DTChCatType.RR;
                chrr2.ch_type1 = DTChType1.Heart.RR;
                chrr2.hwremote_level = DTHwRmtID.LIFENT;
                chrr2.view_type = DTChView.Normal;

                chrr2.XStart = chPrimary.XStart;
                chrr2.XStep = 1.0 / chrr2.frequency;
                // The X label is fixed to "br" instead of being copied from the primary channel.
                // This is the only channel in the method that does not take chPrimary.XLabel.
                chrr2.XLabel = "br";

                chrr2.VStart = 0;
                chrr2.VStep = 1;
                chrr2.VLabel = "ms";
                // Values are bounded to 300 to 2000, with "ms" as the unit label.
                chrr2.Min = (double)300;
                chrr2.Max = (double)2000;

                chrr2.StartDate = startDate;
                chrr2.datetime_mode = datetime_mode;

                chrr2 = AddChannel(chrr2, "rr", signal, channels, replaceIfExist);
            }

            // A single UInt16 event channel at 1 Hz, shown with the Events view and ranged 0 to
            // 5000.
            if (Enable_ECGEvents)
            {
                //ECGEvents -----------------------------------------------------------------------------------
                var ch = new DTChannel();
                ch.frequency = 1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.Events;
                ch.ch_type1 = DTChType1.EventData.EcgEvents;
                ch.hwremote_level = DTHwRmtID.LIBECG;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)5000;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch.view_type = DTChView.Events;

                ch = AddChannel(ch, "ecg_events", signal, channels, replaceIfExist);
            }

            // Mirrors the ECG event channel and differs only in its type code, its hwremote_level
            // and the key "eeg_events".
            if (Enable_EEGEvents)
            {
                //EegEvents -----------------------------------------------------------------------------------
                var ch = new DTChannel();
                ch.frequency = 1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.Events;
                ch.ch_type1 = DTChType1.EventData.EegEvents;
                ch.hwremote_level = DTHwRmtID.LIBEEG;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)5000;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch.view_type = DTChView.Events;

                ch = AddChannel(ch, "eeg_events", signal, channels, replaceIfExist);
            }

            // Either flag alone builds all six channels of this block: sleep events, sleep
            // quality, sleep stage and three respiration-belt measures. There is no path that
            // builds only part of the block.
            if (Enable_SleepEvents || Enable_SleepStages)
            {
                //SleepEvents -----------------------------------------------------------------------------------
                var ch = new DTChannel();
                ch.frequency = 1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.Events;
                ch.ch_type1 = DTChType1.EventData.SleepEvents;
                ch.hwremote_level = DTHwRmtID.OXY;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)5000;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch.view_type = DTChView.Events;

                ch = AddChannel(ch, "sleep_events", signal, channels, replaceIfExist);

                //SleepQuality -----------------------------------------------------------------------------------
                ch = new DTChannel();
                // At 0.1 Hz the XStep works out to 1.0 / 0.1 = 10, one sample every ten X units.
                ch.frequency = 0.1;
                ch.group = 10;
                ch.DataType = DSDataType.Byte;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.Sleep;
                ch.ch_type1 = DTChType1.Sleep.SleepQual;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.ChartAbs;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)100;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "sleep_quality", signal, channels, replaceIfExist);

                //Sleep Stage -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.Stage;
                ch.ch_type1 = DTChType1.Stage.SleepStage;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.Normal;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                // VStart is -2000 while Min is 0 and Max is 5000. This is the only channel here
                // whose VStart lies below its Min.
                ch.VStart = -2000;
                ch.VStep = 1;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)5000;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "sleep_stage", signal, channels, replaceIfExist);

                //Resp effort belt phase relative -----------------------------------------------------------------------------------
                ch = new DTChannel();
                // At 0.5 Hz the XStep is 2. This channel and the next two are the only ones built
                // with Double64 storage, and all three share the range 0 to 255.
                ch.frequency = 0.5;   
                ch.group = 10;
                ch.DataType = DSDataType.Double64;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.Respiration;
                ch.ch_type1 = DTChType1.Respir.RespEffortBelt;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.ChartAbs;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;   
                ch.VStep = 1;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)255;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "respiration_effort_belt_phase", signal, channels, replaceIfExist);

                //Resp Weight Res Sinus Arhythmia -----------------------------------------------------------------------------------
                ch = new DTChannel();
                // Same layout as the belt phase channel above; only the type code and the key
                // "respiratory_sinus_arrhythmia" differ.
                ch.frequency = 0.5;
                ch.group = 10;
                ch.DataType = DSDataType.Double64;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.Respiration;
                ch.ch_type1 = DTChType1.Respir.RespEffortBeltRsa;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.ChartAbs;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)255;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "respiratory_sinus_arrhythmia", signal, channels, replaceIfExist);


                //Resp Inhale Exhale Ratio -----------------------------------------------------------------------------------
                ch = new DTChannel();
                // Third of the Double64 respiration measures, stored under
                // "respiration_inhale_exhale".
                ch.frequency = 0.5;
                ch.group = 10;
                ch.DataType = DSDataType.Double64;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.Respiration;
                ch.ch_type1 = DTChType1.Respir.RespInhaleExhale;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.ChartAbs;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)255;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "respiration_inhale_exhale", signal, channels, replaceIfExist);
            }

            // A Byte channel at 2 Hz, so its XStep is 1.0 / 2 = 0.5. It has a value step of 0.1
            // over the range 0 to 6 and uses the discrete chart view.
            if (Enable_EWS)
            {
                //EWS -----------------------------------------------------------------------------------
                var ch = new DTChannel();
                ch.frequency = 2;
                ch.group = 10;
                ch.DataType = DSDataType.Byte;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.EWS;
                ch.ch_type1 = DTChType1.EWS.EWSTotalScore;
                ch.hwremote_level = DTHwRmtID.LIFENT;
                ch.view_type = DTChView.ChartDiscreet;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 0.1;
                ch.VLabel = "";
                ch.Min = 0;
                ch.Max = 6;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "ews", signal, channels, replaceIfExist);
            }

            // Creates four UInt16 channels at 2 Hz under the ICG category: cardiac_output,
            // stroke_volume, TFC and SVRI. Each gets an XStep of 0.5.
            if (Enable_CoSv)
            {
                //CO -----------------------------------------------------------------------------------
                var ch = new DTChannel();
                ch.frequency = 2;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.ICG;
                ch.ch_type1 = DTChType1.ICG.CardioOut;
                ch.hwremote_level = DTHwRmtID.LIFENT;
                ch.view_type = DTChView.ChartAbs;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                // A value step of 0.1 over 0 to 20 with the "l/min" label. Stroke volume and TFC
                // also use a step of 0.1, while SVRI uses a step of 1.0 over its wider 0 to 5000
                // range.
                ch.VStep = 0.1;
                ch.VLabel = "l/min";
                ch.Min = (double)0;
                ch.Max = (double)20;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "cardiac_output", signal, channels, replaceIfExist);

                //SV -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 2;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.ICG;
                ch.ch_type1 = DTChType1.ICG.StrokeVol;
                ch.hwremote_level = DTHwRmtID.LIFENT;
                ch.view_type = DTChView.ChartAbs;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 0.1;
                ch.VLabel = "ml";
                ch.Min = (double)0;
                ch.Max = (double)100;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "stroke_volume", signal, channels, replaceIfExist);


                //TFC -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 2;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.ICG;
                ch.ch_type1 = DTChType1.ICG.ThorFluidConduct;
                ch.hwremote_level = DTHwRmtID.LIFENT;
                ch.view_type = DTChView.ChartAbs;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 0.1;
                ch.VLabel = "1/KOhm";
                ch.Min = (double)0;
                ch.Max = (double)100;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                // The key is "TFC" in capitals, unlike the lower-case keys used elsewhere. Lookups
                // by this key have to match the same case unless the collection itself ignores
                // case.
                ch = AddChannel(ch, "TFC", signal, channels, replaceIfExist);

                //SVRI -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 2;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.ICG;
                ch.ch_type1 = DTChType1.ICG.SystemicVascResist;
                ch.hwremote_level = DTHwRmtID.LIFENT;
                ch.view_type = DTChView.ChartAbs;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1.0;
                ch.VLabel = "dyn s m2/cm5";
                ch.Min = (double)0;
                ch.Max = (double)5000;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "SVRI", signal, channels, replaceIfExist);

            }

            // Builds the calculated systolic channel and may also register it under "bp_sys" once
            // AddChannel returns.
            if (Enable_BloodPressure)
            {
                //BPCalc -----------------------------------------------------------------------------------
                var ch = new DTChannel();
                ch.frequency = 2;
                ch.group = 10;
                ch.DataType = DSDataType.Byte;
                // Uses the same extra arguments (0, 30, 250) as the "hr" channel, along with a
                // zoom_min of 50 for the zoom chart view.
                SetupChannelData(ch, data_chunk_size_sec, buffer_size, 0, 30, 250);
                ch.ch_cattype = DTChCatType.BloodPressure;
                ch.zoom_min = 50;
                ch.ch_type1 = DTChType1.BPress.BloodPressSys;

                // Looks up "bp_sys" before AddChannel runs. If an entry is already there, the
                // calculated channel is given the BloodPressSys2 type. When channels is null, the
                // null-conditional access yields null and the BloodPressSys type is kept.
                var ch_bpsys = (DTChannel?)channels?["bp_sys"];
                if (ch_bpsys != null) ch.ch_type1 = DTChType1.BPress.BloodPressSys2;

                ch.hwremote_level = DTHwRmtID.LIFENT;
                ch.view_type = DTChView.ChartZoom;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "mmHg calc";
                ch.Min = (double)0;
                ch.Max = (double)250;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                // The channel passed to AddChannel already carries whichever type code was chosen
                // above.
                ch = AddChannel(ch, "bp_sys_calc", signal, channels, replaceIfExist);
                // Stores the returned channel under "bp_sys" only when that key is empty, so an
                // existing entry is never overwritten. Taken together with the earlier lookup: if
                // "bp_sys" existed, the calculated channel is typed Sys2 and the key is left
                // alone. If "bp_sys" was absent, the channel is typed Sys and also fills that key.
                if (channels != null) if (channels["bp_sys"] == null) channels["bp_sys"] = ch;
            }

            // The respiration flow channel runs at 4 Hz, which gives an XStep of 1.0 / 4 = 0.25.
            if (Enable_Respiration)
            {
                //Respiration -----------------------------------------------------------------------------------
                var ch_resp = new DTChannel();
                ch_resp.frequency = 4;
                ch_resp.group = 10;
                ch_resp.DataType = DSDataType.UInt16;
                SetupChannelData(ch_resp, data_chunk_size_sec, buffer_size);
                ch_resp.ch_cattype = DTChCatType.RespirationFlow;
                ch_resp.ch_type1 = DTChType1.Respir.RespirationFlow;
                ch_resp.hwremote_level = DTHwRmtID.CALC;
                ch_resp.view_type = DTChView.ChartFlow;

                ch_resp.XStart = chPrimary.XStart;
                ch_resp.XStep = 1.0 / ch_resp.frequency;
                ch_resp.XLabel = chPrimary.XLabel;

                // Unlike the other channels, no V-axis values or range are assigned here; this
                // helper is called on the channel instead. It runs before AddChannel, so whatever
                // it sets is already on the channel when the channel is handed over.
                DTQHWChannelTools.SetChBitResp(ch_resp);

                ch_resp.StartDate = startDate;
                ch_resp.datetime_mode = datetime_mode;

                ch_resp = AddChannel(ch_resp, "respiration_calcimp", signal, channels, replaceIfExist);

                // Writes the returned channel under the "respiration" alias without checking for
                // an existing entry. Any earlier "respiration" value is replaced whatever
                // replaceIfExist says, unlike the guarded "bp_sys" write.
                if (channels != null) channels["respiration"] = ch_resp;
            }

            // Because this condition uses OR, exactly one rate channel is built when either flag
            // is set, including when both are set.
            if (Enable_Respiration || Enable_RespirationRate)
            {
                //RespFreq -----------------------------------------------------------------------------------
                var ch = new DTChannel();
                ch.frequency = 2;
                ch.group = 10;
                ch.DataType = DSDataType.Byte;
                // Passes the extra arguments (0, 0, 100), a set no other channel in this method
                // uses.
                SetupChannelData(ch, data_chunk_size_sec, buffer_size, 0, 0, 100);
                ch.ch_cattype = DTChCatType.Respiration;
                ch.ch_type1 = DTChType1.Respir.RespirationRate;
                ch.hwremote_level = DTHwRmtID.LIFENT;
                ch.view_type = DTChView.ChartResp;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "r/min";
                ch.Min = (double)0;
                ch.Max = (double)60;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "respiration_rate", signal, channels, replaceIfExist);
            }

            // A Byte channel at 2 Hz with the range 0 to 100 and no extra setup arguments, stored
            // under "respiration_tension".
            if (Enable_RespirationTension)
            {
                //RespFreq -----------------------------------------------------------------------------------
                var ch = new DTChannel();
                ch.frequency = 2;
                ch.group = 10;
                ch.DataType = DSDataType.Byte;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.Respiration;
                ch.ch_type1 = DTChType1.Respir.RespiratTension;
                ch.hwremote_level = DTHwRmtID.LIFENT;
                ch.view_type = DTChView.ChartResp;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)100;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "respiration_tension", signal, channels, replaceIfExist);
            }

            // Builds seven HRV channels at 0.1 Hz (XStep 10): SDNN, VLF, LF, HF, total power,
            // LF/HF and relax. A spectrogram is added only when its own flag is also set.
            if (Enable_HRV)
            {
                //HRV SDNN -----------------------------------------------------------------------------------
                var ch = new DTChannel();
                ch.frequency = 0.1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.HRV;
                ch.ch_type1 = DTChType1.HRV.StandDevNormalN1;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.Normal;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "ms";
                ch.Min = (double)0;
                ch.Max = (double)200;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "hrv_sdnn", signal, channels, replaceIfExist);

                //VLF -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.HRV;
                ch.ch_type1 = DTChType1.HRV.FFTVery_Low_Freq_Abs;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.Normal;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "ms²/Hz";
                ch.Min = (double)0;
                // VLF, LF and HF share the "ms²/Hz" label and the range 0 to 500. Total power
                // below doubles the Max to 1000.
                ch.Max = (double)500;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "hrv_vlf", signal, channels, replaceIfExist);

                //LF -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.HRV;
                ch.ch_type1 = DTChType1.HRV.FFTLow_Freq_Abs;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.Normal;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "ms²/Hz";
                ch.Min = (double)0;
                ch.Max = (double)500;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "hrv_lf", signal, channels, replaceIfExist);

                //HF -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.HRV;
                ch.ch_type1 = DTChType1.HRV.FFTHigh_Freq_Abs;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.Normal;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "ms²/Hz";
                ch.Min = (double)0;
                ch.Max = (double)500;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "hrv_hf", signal, channels, replaceIfExist);

                //Total Power -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.HRV;
                // This type code comes from the DTChType1.EegCh set, while the category stays HRV.
                // The relax channel below follows the same pattern.
                ch.ch_type1 = DTChType1.EegCh.Hemicraz_TP;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.Normal;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "ms²/Hz";
                ch.Min = (double)0;
                ch.Max = (double)1000;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "hrv_tp", signal, channels, replaceIfExist);

                //LFHF -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.HRV;
                ch.ch_type1 = DTChType1.HRV.FFTLowHigh_Freq_Relation;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.Normal;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                // A value step of 0.01 over 0 to 5, finer than the unit step of the other HRV
                // channels.
                ch.VStep = 0.01;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)5;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "hrv_lfhf", signal, channels, replaceIfExist);

                //Relax -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.1;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.HRV;
                ch.ch_type1 = DTChType1.EegCh.Hemicraz_relax;
                // view_type is not assigned, so this channel keeps whatever value the new
                // DTChannel starts with. The same holds for the "qrs", "qrs_qt_interval" and
                // "qrs_st_elevation" channels.
                ch.hwremote_level = DTHwRmtID.CALC;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 0.01;
                ch.VLabel = "";
                ch.Min = (double)0;
                ch.Max = (double)100;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "hrv_relax", signal, channels, replaceIfExist);


                //SPECTROGRAM -----------------------------------------------------------------------------------------
                if (Enable_HRV_Spectogram)
                {
                    // The spectrogram is nested inside the HRV block, so it is built only when
                    // both Enable_HRV and Enable_HRV_Spectogram are set.
                    ch = new DTChannel();
                    // This is the only channel in the method that sets mode.
                    ch.mode = 2;
                    ch.frequency = 0.1;
                    ch.group = 10;
                    ch.DataType = DSDataType.Byte;
                    // The last argument, 64, is the same number that divides the Y range below.
                    SetupChannelData(ch, data_chunk_size_sec, buffer_size, 0, 0, 0, 0, 64);
                    ch.ch_cattype = DTChCatType.HRV;
                    ch.ch_type1 = DTChType1.HRV.Spectogram;
                    ch.hwremote_level = 10;
                    ch.view_type = DTChView.ChartFlow;

                    ch.XStart = chPrimary.XStart;
                    ch.XStep = 1.0 / ch.frequency;
                    ch.XLabel = chPrimary.XLabel;

                    // This is the only channel here with a Y axis. YStep is 0.5 / 64 = 0.0078125
                    // Hz, so 64 steps from a YStart of 0 reach exactly 0.5 Hz.
                    ch.YStart = 0.0;
                    ch.YStep = 0.5/64;
                    ch.YLabel = "Hz";

                    ch.VStart = 0;
                    ch.VStep = 1;
                    ch.VLabel = "ms²/Hz";
                    ch.Min = (double)0;
                    ch.Max = (double)256;

                    ch.StartDate = startDate;
                    ch.datetime_mode = datetime_mode;

                    ch = AddChannel(ch, "hrv_spect", signal, channels, replaceIfExist);
                }
            }

            // Builds six ECG parameter channels, all UInt16 at 0.5 Hz with an XStep of 2: QRS
            // width, ST interval, QT interval, ST elevation, ST delta and PR interval.
            if (Enable_ECG_QRS)
            {
                //QRS Width -----------------------------------------------------------------------------------
                var ch = new DTChannel();
                ch.frequency = 0.5;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.ECGParam;
                ch.ch_type1 = DTChType1.ECGPar.QrsWidth;
                ch.hwremote_level = DTHwRmtID.CALC;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "ms";
                ch.Min = (double)0;
                ch.Max = (double)500;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                // Stored under the key "qrs". The other five channels of this group use keys that
                // begin with "qrs_".
                ch = AddChannel(ch, "qrs", signal, channels, replaceIfExist);

                //QRS / ST Interval -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.5;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.ECGParam;
                ch.ch_type1 = DTChType1.ECGPar.QrsStSegmentInterval;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.Normal;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "ms";
                ch.Min = (double)0;
                ch.Max = (double)1000;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "qrs_st_interval", signal, channels, replaceIfExist);


                //QRS / QT Interval -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.5;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.ECGParam;
                ch.ch_type1 = DTChType1.ECGPar.QTInterval;
                ch.hwremote_level = DTHwRmtID.CALC;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "ms";
                ch.Min = (double)0;
                ch.Max = (double)1000;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "qrs_qt_interval", signal, channels, replaceIfExist);

                //QRS / ST Elevation -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.5;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.ECGParam;
                // Stored as "qrs_st_elevation" with the QT_Index type code. It uses a millivolt
                // scale: VStart and Min are both -5, Max is 5 and VStep is 0.001.
                ch.ch_type1 = DTChType1.ECGPar.QT_Index;
                ch.hwremote_level = DTHwRmtID.CALC;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = -5;
                ch.VStep = 0.001;
                ch.VLabel = "mv";
                ch.Min = (double)-5;
                ch.Max = (double)5;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "qrs_st_elevation", signal, channels, replaceIfExist);

                //QRS / ST Delta ST Elevation to baseline -----------------------------------------------------------------------------------
                ch = new DTChannel();
                ch.frequency = 0.5;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.ECGParam;
                // Uses the same millivolt scale as the elevation channel above but carries the
                // QTc_Bazett type code. It is stored under "qrs_st_delta".
                ch.ch_type1 = DTChType1.ECGPar.QTc_Bazett;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.Normal;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = -5;
                ch.VStep = 0.001;
                ch.VLabel = "mv";
                ch.Min = (double)-5;
                ch.Max = (double)5;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "qrs_st_delta", signal, channels, replaceIfExist);


                //PR Interval -----------------------------------------------------------------------------------
                ch = new DTChannel();
                // Same layout as the QT interval channel, with the range 0 to 1000 ms; only the
                // type code and the key "qrs_pr_interval" differ.
                ch.frequency = 0.5;
                ch.group = 10;
                ch.DataType = DSDataType.UInt16;
                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.ECGParam;
                ch.ch_type1 = DTChType1.ECGPar.PrInterval;
                ch.hwremote_level = DTHwRmtID.CALC;
                ch.view_type = DTChView.Normal;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                ch.VStart = 0;
                ch.VStep = 1;
                ch.VLabel = "ms";
                ch.Min = (double)0;
                ch.Max = (double)1000;

                ch.StartDate = startDate;
                ch.datetime_mode = datetime_mode;

                ch = AddChannel(ch, "qrs_pr_interval", signal, channels, replaceIfExist);
            }
            // Returns 1 no matter which flags were set, including when none were and nothing was
            // added.
            return 1;
        }
    }
}
