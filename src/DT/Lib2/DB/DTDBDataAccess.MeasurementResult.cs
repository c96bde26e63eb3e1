/*
 * Saves a DTMeasurement into the database. It creates or reuses a measurement record, then adds
 * one signal record per signal and one channel record per saved channel. For most save types it
 * also cuts each channel's samples into chunks and sends them, either one call per chunk or as one
 * batch per signal. The DataSaveType string chooses the path, and it also decides whether a BMF
 * report file is written and uploaded, how a video channel is handled, which statuses are set and
 * whether the measurement is processed. Failure is reported through the shared error and
 * errorString fields, with one code range per stage, and a null return. On success the database
 * objects and their IDs are written back onto the measurement, its signals and its channels, so a
 * later call with the same result code can reuse them instead of adding new records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib1.DO.Signal;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.UI;
using GALRALIX.DT.Lib2.Common;
using System.Text;
using GALRALIX.DT.Lib2.Cloud;
using System.Security.Cryptography;

namespace GALRALIX.DT.Lib2.DB
{
    public partial class DTDBDataAccess : DTObjectBase
    {
        /// <summary>
        /// Returns the measurement record, or null with error and errorString set. Each stage adds
        /// its base code to any inner error: measurement 100, signal 200, channel 300, chunk data
        /// 400, report upload 500, report file 600 plus the write result or 614 and 615, and
        /// processing 700. For example, an inner AddSignal error of 5 on the first signal ends as
        /// error 205 with text "Add Signal[0]:" followed by the inner message. Any unnamed save
        /// type still adds the measurement, sets its status and processes it, but saves no signals.
        /// </summary>
        public async Task<DTDBMeasurement> AddMeasurementResult(DTMeasurement measurement1, string DataSaveType, string resultCode, string patientCode, string sessionCode, int compress, bool isUpload, string rcode, string ccode, string statdata)
        {
            // The level is read once from the property store, with default "4", and cached in the
            // field. A value that does not convert gives 0, so the read is repeated on the next
            // call. In "R" saves it filters out signals and channels whose own hwremote_level is
            // higher.
            if (this.hwremote_level == 0)
                this.hwremote_level = ToInt(GetPropString("REGKEY", "", "HW_HWREMOTE_REFRESHLEVEL", "4"), 0);

            // Clearing the shared error fields first matters because every later stage judges
            // success by checking this.error > 0 after its own call.
            this.errorString = "";
            this.error = 0;

            // Only the first signal must be non-null here; later null signals are skipped one by
            // one in the loops below.
            if (measurement1 == null || measurement1.signals == null || measurement1.signals.Count <= 0 || measurement1.signals[0] == null)
            {
                this.errorString = "Invalid Parameters";
                this.error = 2;

                return null;
            }

            // A null save type becomes empty, which matches none of the named types.
            if (DataSaveType == null)
                DataSaveType = "";

            DTMeasurement measurement2 = null;
            DTMeasurement measurement;
            // For "N" a new measurement is built from ccc.GetRR applied to each signal, and the
            // rest of the method saves that measurement rather than measurement1.
            if (DataSaveType == "N")
            {
                DTSignal[] signals = null;

                signals = new DTSignal[measurement1.signals.Count];
                DTSignalRRContext ccc = new DTSignalRRContext(this.UIC);

                // A null signal, or one with no channels, leaves a null slot at its index, so
                // indices stay aligned with measurement1 and the slot is skipped later.
                for (int ii = 0; ii < measurement1.signals.Count; ii++)
                {
                    if (measurement1.signals[ii] == null || measurement1.signals[ii].GetChannelCount() <= 0)
                        continue;

                    signals[ii] = ccc.GetRR(measurement1.signals[ii]);
                }

                measurement = new DTMeasurement(signals);
            }
            else
            {
                measurement = measurement1;
            }

            // STCurrent counts processed chunks across every channel of this call, with one
            // increment per pass of the chunk loop.
            this.STTotal = 0;
            this.STCurrent = 0;

            IList<DTSignal> signals1 = measurement.signals;
            // The numeric save type passed to AddMeasurement, AddSignal and AddChannel is 11 for
            // "R" and 10 for every other DataSaveType.
            int datasavetype = 10;

            if (DataSaveType == "R")
            {
                datasavetype = 11;
            }

            bool isRe = false;

            DTDBMeasurement measurementObj = null;

            // A positive result code means saving again into an existing measurement. Zero,
            // negative or non-numeric codes add a new one.
            if (ToInt64(resultCode, 0) > 0)
            {
                if (signals1.Count >= 1 && signals1[0] != null && measurement.measurementinfo != null && measurement.measurementinfo.measurement_obj != null && measurement.measurementinfo.measurement_obj is DTDBMeasurement)
                {
                    long id = ((DTDBMeasurement)measurement.measurementinfo.measurement_obj).ID;
                    // The object cached on the measurement info is reused only when its ID equals
                    // the code as text; code "42" matches ID 42. Otherwise the record is fetched
                    // with GetMeasurement.
                    if (id.ToString() == resultCode)
                    {
                        measurementObj = (DTDBMeasurement)measurement.measurementinfo.measurement_obj;
                    }

                }

                if (measurementObj == null)
                    measurementObj = await this.GetMeasurement(0, 2, ToInt64(resultCode, 0));

                // isRe tells the signal and channel steps to reuse the database objects that an
                // earlier save stored in online_obj, instead of adding new records.
                isRe = true;
            }

            // A new measurement record is added under the patient code, which becomes 0 when it is
            // not numeric. Its ID then becomes the result code.
            if (!isRe)
            {
                string report_content1 = "";

                // acc_Measurement
                measurementObj = await this.AddMeasurement(measurement.measurementinfo, ToInt64(patientCode, 0), datasavetype, report_content1, isUpload, rcode, ccode, statdata);

                if (measurementObj != null)
                    resultCode = "" + measurementObj.ID;
            }

            // A new record and a reused record must both have a positive ID here. A re-save whose
            // fetch returned nothing also ends here, with error 100.
            if (this.error > 0 || measurementObj == null || measurementObj.ID <= 0)
            {
                if (this.error > 0)
                {
                    this.errorString = "Add Measurement:" + this.errorString;
                    this.error = 100 + this.error;
                }
                else
                {
                    this.errorString = "Add Measurement Error";
                    this.error = 100;
                }

                return null;
            }

            // add_chunk_mode becomes 1 when any saved channel has one of the categories listed
            // below or more than 3600 samples. A value of 1 later stops the report and video files
            // from being uploaded.
            int add_chunk_mode = 0;
            // Only these save types create signal records. "D2" stops after the signal record, "D"
            // stops after the channel records, and the others also upload the sample chunks.
            if (DataSaveType == "Y" || DataSaveType == "N" || DataSaveType == "I" || DataSaveType == "D" || DataSaveType == "D2" || DataSaveType == "R")
            {
                for (int ii = 0; ii < measurement.signals.Count; ii++)
                {
                    if (signals1[ii] == null)
                        continue;

                    DTSignal signals2 = signals1[ii];

                    // In "R" saves, a signal whose level is above the cached hwremote_level is
                    // left out entirely, and no record is added for it.
                    if (DataSaveType == "R" && signals2.hwremote_level > this.hwremote_level)
                        continue;

                    DTTestType test_type = DTTestType.HRVStressTest;

                    int test1 = 1;
                    int test2 = 0;

                    int hw = (int)measurement.measurementinfo.hw;
                    int hw1 = measurement.measurementinfo.hw1;

                    if (signals2.measurementinfo != null)
                    {
                        hw = (int)measurement.measurementinfo.hw;
                        hw1 = measurement.measurementinfo.hw1;
                    }

                    // The test type and sub-test values come from the signal itself, while hw and
                    // hw1 come from the measurement's info.
                    test_type = DTUtilsStatic.GetDBTestType(signals2.test, signals2.test1);
                    test1 = signals2.test1;
                    test2 = signals2.test2;

                    // acc_Signal
                    DTDBSignal signal = null;
                    // A re-save reuses the signal object stored by an earlier call. Otherwise a
                    // new signal record is added under the measurement ID, and session and patient
                    // codes that are not numeric become 0.
                    if (isRe && signals2.online_obj != null && signals2.online_obj is DTDBSignal)
                    {
                        signal = (DTDBSignal)signals2.online_obj;
                    }
                    else
                    {
                        signal = await this.AddSignal(1, datasavetype, ToInt64(sessionCode, 0), ToInt64(patientCode, 0), measurementObj.ID, test_type, test1, test2, hw, hw1, (int)signals2.GetChannelCount(), signals2.name, signals2.signalinfo.date, signals2.signalinfo.datetime_mode, signals2.signalinfo.duration, signals2.signalinfo.data_mode1, signals2.signalinfo.data_chunk_duration);

                        // Storing the object and its ID text on the signal is what lets a later
                        // re-save with the same result code skip AddSignal.
                        if (this.error <= 0 && signal != null && signal.ID > 0)
                        {
                            signals2.online_obj = signal;
                            signals2.DBID = "" + signal.ID;
                        }
                    }

                    // A failed signal ends the whole call with a 200-range code and the signal
                    // index in the text.
                    if (this.error > 0 || signal == null || signal.ID <= 0)
                    {
                        if (this.error > 0)
                        {
                            this.errorString = "Add Signal[" + ii + "]:" + this.errorString;
                            this.error = 200 + this.error;
                        }
                        else
                        {
                            this.errorString = "Add Signal[" + ii + "] Error";
                            this.error = 200;
                        }

                        return null;
                    }

                    // "D2" saves only the measurement and signal records, then moves on to the
                    // next signal without channel records or sample data.
                    if (DataSaveType == "D2")
                        continue;

                    bool logAll = false;
                    DSHashtable h = new DSHashtable();
                    int hc = 0;
                    // In an "R" save with more than four channels, chunk uploads are gathered into
                    // table h under keys p0, p1 and so on. They are sent in one call after the
                    // signal's channels are done, instead of one call per chunk.
                    if (DataSaveType == "R" && signals2.GetChannelCount() > 4)
                        logAll = true;

                    // Pass 0 saves the signal's own channels. Pass 1 takes the matching signal
                    // from measurement2 and runs only when measurement2 holds a signal at this
                    // index; otherwise the loop stops after pass 0.
                    for (int ss = 0; ss < 2; ss++)
                    {
                        if (ss == 1 && (measurement2 == null || measurement2.signals == null || measurement2.signals.Count <= ii))
                            break;

                        DTSignal signalO = signals2;
                        if (ss == 1)
                        {
                            signalO = measurement2.signals[ii];
                        }

                        for (int jj = 0; jj < signalO.GetChannelCount(); jj++)
                        {
                            // Channels that are null, empty, or in a mode other than 1 or 4 are
                            // skipped, so no record is added for them.
                            if (signalO.GetChannel(jj) == null || signalO.GetChannel(jj).GetSize(0) <= 0 || (signalO.GetChannel(jj).mode != 1 && signalO.GetChannel(jj).mode != 4))
                                continue;

                            DTChannel channel = signalO.GetChannel(jj);

                            int dataType = 1;   //8u, export
                            int dataMode1 = 1;  //two levels

                            // dataMode1 is 1 by default, 2 in "R" saves, 3 when the channel's own
                            // data_mode1 is 3, and 4 when the signal info's data_mode1 is 4. The
                            // signal setting is applied last, so it wins over the other two.
                            if (DataSaveType == "R")
                                dataMode1 = 2;  //custom

                            if (channel.data_mode1 == 3)
                                dataMode1 = channel.data_mode1; //binary save

                            if (signalO.signalinfo != null && signalO.signalinfo.data_mode1 == 4)
                            {
                                dataMode1 = signalO.signalinfo.data_mode1;
                            }

                            // RR and RR1 channels, and channels with a frequency of 2 or less,
                            // stay as type 1. Channels holding DSData become type 4 whatever was
                            // chosen before.
                            if (channel.mode == 0 || channel.mode == 1 || channel.mode == 4)
                            {
                                if (channel.ch_cattype != DTChCatType.RR && channel.ch_cattype != DTChCatType.RR1 && channel.frequency > 2)
                                    dataType = 2; //32i, SignalView
                            }

                            if (channel.data_type == DSDataType.DSData)
                            {
                                dataType = 4;   //json
                            }

                            // In an "R" save, a channel above the cached level is skipped before
                            // any record is added for it.
                            if (DataSaveType == "R" && channel.hwremote_level > this.hwremote_level)
                                continue;

                            int chunk_size = 15000;

                            if (compress == 1 && DataSaveType != "R")
                                chunk_size = 30000;

                            // The chunk size in samples depends on dataMode1 and dataType: 1200
                            // for modes 2 or 3 with types 2 to 4, 9000 for types 2 to 4 otherwise,
                            // and 900 for the rest. For example, a type 2 channel in mode 1 gets
                            // 9000, so 30000 samples go out in 4 chunks.
                            if ((dataMode1 == 2 || dataMode1 == 3) && (dataType == 2 || dataType == 3 || dataType == 4))
                            {
                                chunk_size = 1200;
                            }
                            else if (dataType == 2 || dataType == 3 || dataType == 4)
                            {
                                chunk_size = 9000;
                            }
                            else
                            {
                                chunk_size = 900;
                            }

                            // Any channel of these categories, or with more than 3600 samples,
                            // sets add_chunk_mode for the whole call, and nothing in the method
                            // sets it back to 0.
                            if (channel.ch_cattype == DTChCatType.ECG || channel.ch_cattype == DTChCatType.PL || channel.ch_cattype == DTChCatType.EEG
                                || channel.ch_cattype == DTChCatType.EMG || channel.ch_cattype == DTChCatType.RespirationFlow
                                || channel.ch_cattype == DTChCatType.Effort || channel.ch_cattype == DTChCatType.DopplerWave || channel.ch_cattype == DTChCatType.EOG
                                || channel.Size > 3600)
                            {
                                add_chunk_mode = 1;
                            }

                            // In mode 2, RR and RR1 channels and channels with a frequency of 4 or
                            // below use 60-sample chunks, while faster channels are capped at 60
                            // times their frequency. A type 2 channel at frequency 10 starts at
                            // 1200 and drops to 600; at frequency 250 it stays at 1200, because
                            // 15000 is larger.
                            if (dataMode1 == 2)
                            {
                                if (channel.ch_cattype == DTChCatType.RR || channel.ch_cattype == DTChCatType.RR1 || channel.frequency <= 4)
                                {
                                    chunk_size = 60;
                                }
                            }

                            if (dataMode1 == 2 && channel.ch_cattype != DTChCatType.RR && channel.ch_cattype != DTChCatType.RR1 && channel.frequency > 4 && chunk_size > 60 * channel.frequency)
                            {
                                chunk_size = (int)(60 * channel.frequency); //min
                            }

                            // Modes 3 and 4 raise the size to at least 60 times the frequency, so
                            // a channel at frequency 250 gets 15000.
                            if (dataMode1 == 3 || dataMode1 == 4)
                            {
                                if (chunk_size < 60 * channel.frequency)
                                {
                                    chunk_size = (int)(60 * channel.frequency);
                                }
                            }

                            int chunk_size_tmp = 0;
                            // An explicit size on the channel (mode 3) or a chunk duration on the
                            // signal info (mode 4) replaces everything above; a duration of 30 at
                            // frequency 250 gives 7500 samples. The null-conditional check leaves
                            // the size unchanged when signalinfo is null.
                            if (channel.data_chunk_size > 0 && dataMode1 == 3)
                            {
                                chunk_size = channel.data_chunk_size;
                            }
                            if (signalO.signalinfo?.data_chunk_duration > 0 && dataMode1 == 4)
                            {
                                chunk_size = (int)(signalO.signalinfo.data_chunk_duration * channel.frequency);
                            }
                            // The chunk size is stored on the channel record only for modes 2 to
                            // 4; mode 1 passes 0.
                            if (dataMode1 == 2 || dataMode1 == 3 || dataMode1 == 4)
                            {
                                if (chunk_size_tmp <= 0)
                                    chunk_size_tmp = chunk_size;
                            }

                            int tableStop = 0;
                            // Of the two types, only "D" reaches this point, because "D2" stopped
                            // at the signal step. It passes tableStop 1 to AddChannel.
                            if (DataSaveType == "D" || DataSaveType == "D2")
                            {
                                tableStop = 1;
                            }

                            // acc_Channel
                            DTDBChannel channelObj = null;
                            // As with signals, a re-save reuses the channel object stored by an
                            // earlier call. Channel numbers given to AddChannel start at 1.
                            if (isRe && channel.online_obj != null && channel.online_obj is DTDBChannel)
                            {
                                channelObj = (DTDBChannel)channel.online_obj;
                            }
                            else
                            {
                                channelObj = await this.AddChannel(channel, datasavetype, ToInt64(sessionCode, 0), ToInt64(patientCode, 0), measurementObj.ID, signal.ID, jj + 1, null, null, null, dataType, dataMode1, chunk_size_tmp, tableStop, compress);

                                if (this.error <= 0 && channelObj != null && channelObj.ID > 0)
                                {
                                    channel.online_obj = channelObj;
                                    channel.DBID = "" + channelObj.ID;
                                }
                            }

                            // A failed channel ends the call with a 300-range code. The text names
                            // the signal and channel indices, for example "Add Channel[0:2]" for
                            // the third channel of the first signal.
                            if (this.error > 0 || channelObj == null || channelObj.ID <= 0)
                            {

                                if (this.error > 0)
                                {
                                    this.errorString = "Add Channel[" + ii + ":" + jj + "]:" + this.errorString;
                                    this.error = 300 + this.error;
                                }
                                else
                                {
                                    this.errorString = "Add Channel[" + ii + ":" + jj + "] Error";
                                    this.error = 300;
                                }

                                return null;
                            }

                            // "D" saves stop at the channel record, with no chunk upload and no
                            // channel status.
                            if (DataSaveType == "D" || DataSaveType == "D2")
                                continue;

                            string[] dataA = null;
                            string[] dataA_min = null;
                            string[] dataA_max = null;

                            IDSData[,,] dataD = null;
                            IDSData[,,] dataD_min = null;
                            IDSData[,,] dataD_max = null;

                            double[,,] dataF = null;
                            double[,,] dataF_min = null;
                            double[,,] dataF_max = null;

                            // The work buffers come from DSWeakCache under fixed keys and hold
                            // chunk_size entries, so the same arrays are refilled for every chunk
                            // of a channel. Min and max buffers are taken only for mode 4, whose
                            // samples carry a minimum and a maximum at second index 1 and 2.
                            if (dataType == 1 || dataType == 0)   //8U
                            {
                                dataA = (string[])DSWeakCache.G().GetStringArray("sA", false, chunk_size);
                                if (channel.mode == 4)
                                {
                                    dataA_min = (string[])DSWeakCache.G().GetStringArray("sA_min", false, chunk_size);
                                    dataA_max = (string[])DSWeakCache.G().GetStringArray("sA_max", false, chunk_size);
                                }
                            }
                            else if (dataType == 4 || channel.data_type == DSDataType.DSData)
                            {
                                dataD = (IDSData[,,])DSWeakCache.G().GetDSData3Array("oA", false, chunk_size, (int)channel.YSize, (int)channel.ZSize);

                                if (channel.mode == 4)
                                {
                                    dataD_min = (IDSData[,,])DSWeakCache.G().GetDSData3Array("oA_min", false, chunk_size, (int)channel.YSize, (int)channel.ZSize);
                                    dataD_max = (IDSData[,,])DSWeakCache.G().GetDSData3Array("oA_max", false, chunk_size, (int)channel.YSize, (int)channel.ZSize);
                                }
                            }
                            else if (dataType == 2 || dataType == 3)    //32i
                            {
                                dataF = (double[,,])DSWeakCache.G().GetDouble3Array("dA", false, chunk_size, (int)channel.YSize, (int)channel.ZSize);
                                if (channel.mode == 4)
                                {
                                    dataF_min = (double[,,])DSWeakCache.G().GetDouble3Array("dA_min", false, chunk_size, (int)channel.YSize, (int)channel.ZSize);
                                    dataF_max = (double[,,])DSWeakCache.G().GetDouble3Array("dA_max", false, chunk_size, (int)channel.YSize, (int)channel.ZSize);
                                }
                            }

                            // "R" saves send up to SizeC samples, capped at Size, while every
                            // other type sends all Size samples.
                            int chsize = (int)channel.Size;

                            if (DataSaveType == "R")
                                chsize = (int)channel.SizeC;

                            if (chsize > channel.Size)
                                chsize = (int)channel.Size;

                            // This is ceiling division. A chsize of 2500 with chunk_size 900 gives
                            // 2, and because 1800 is below 2500 it becomes 3, with the last chunk
                            // holding 700 samples. A chsize of 0 gives no chunks.
                            int chunkSize = (int)(chsize / chunk_size);
                            if (chunkSize * chunk_size < chsize)
                                chunkSize++;

                            // num counts the samples actually read for this chunk. It equals
                            // chunk_size except for a shorter last chunk, and stays 0 when the
                            // chunk is not read.
                            for (int kk = 0; kk < chunkSize; kk++)
                            {
                                int num = 0;

                                string dv = "";
                                string dv_min = "";
                                string dv_max = "";

                                char[] dvo = null;
                                char[] dvo_min = null;
                                char[] dvo_max = null;

                                bool isAllValid = true;

                                // Outside "R" every chunk is read; in "R" a chunk is read only if
                                // SizeU, the count already handled, is not past its end. With
                                // 1200-sample chunks and SizeU 2400, chunk 0 is skipped, chunk 1
                                // is read but not sent by the SizeU check below, and chunk 2 is
                                // read and sent.
                                if (DataSaveType != "R" || channel.SizeU <= kk * chunk_size + chunk_size)
                                {
                                    // Samples are read while holding the channel data's lock.
                                    // Encoding and the awaited database calls come after the lock
                                    // is released, since C# does not allow await inside a lock
                                    // block.
                                    lock (channel.data.thisLock)
                                    {
                                        for (int mm = kk * chunk_size; mm < (kk + 1) * chunk_size; mm++)
                                        {
                                            if (channel == null || mm >= chsize)
                                                break;

                                            // isAllValid stays true only if every value in the
                                            // chunk is 0 or counts as invalid for the channel. For
                                            // channel kinds flagged by IsChInvalid32768, the value
                                            // 32768 in the main series also counts as blank. In
                                            // modes 2 to 4 an all-blank chunk is not sent.
                                            if (dataType == 1 || dataType == 0)     //8U
                                            {
                                                if (channel.mode == 0 || channel.mode == 1 || channel.mode == 4)
                                                {
                                                    double dataK = channel[mm];
                                                    dataA[num] = this.GetString(dataK);
                                                    if (dataK != 0 && !channel.IsInvalidValue(dataK))
                                                    {
                                                        if (!DTChannelTools.IsChInvalid32768(channel.ch_cattype, channel.ch_type1) || dataK != 32768)
                                                            isAllValid = false;
                                                    }

                                                    if (channel.mode == 4)
                                                    {
                                                        dataK = channel[mm, 1, 0, 0];
                                                        dataA_min[num] = this.GetString(dataK);
                                                        if (dataK != 0 && !channel.IsInvalidValue(dataK))
                                                            isAllValid = false;
                                                        dataK = channel[mm, 2, 0, 0];
                                                        dataA_max[num] = this.GetString(dataK);
                                                        if (dataK != 0 && !channel.IsInvalidValue(dataK))
                                                            isAllValid = false;
                                                    }
                                                }
                                                else if (channel.mode == 2)
                                                {
                                                    // A mode 2 sample becomes one string holding its
                                                    // YSize values separated by "|".
                                                    dv = "";

                                                    for (int cc = 0; cc < channel.YSize; cc++)
                                                    {
                                                        double dataK = channel[mm, cc, 0, 0];
                                                        if (dataK != 0 && !channel.IsInvalidValue(dataK))
                                                            isAllValid = false;

                                                        if (cc > 0)
                                                            dv += "|";
                                                        dv += this.GetString(dataK);
                                                    }

                                                    dataA[num] = dv;
                                                }
                                                else if (channel.mode == 3)
                                                {
                                                    // A mode 3 sample joins each row's ZSize values with
                                                    // "&" and the rows with "|". If GetString gives 1,
                                                    // 2, 3 and 4 for a 2 by 2 sample, the entry is
                                                    // 1&2|3&4.
                                                    dv = "";

                                                    for (int bb = 0; bb < channel.YSize; bb++)
                                                    {
                                                        string dv1 = "";

                                                        for (int cc = 0; cc < channel.ZSize; cc++)
                                                        {
                                                            double dataK = channel[mm, bb, cc, 0];
                                                            if (dataK != 0 && !channel.IsInvalidValue(dataK))
                                                                isAllValid = false;

                                                            if (cc > 0)
                                                                dv1 += "&";
                                                            dv1 += this.GetString(dataK);
                                                        }

                                                        if (bb > 0)
                                                            dv += "|";
                                                        dv += dv1;
                                                    }

                                                    dataA[num] = dv;
                                                }
                                            }
                                            else if (dataType == 4 || channel.data_type == DSDataType.DSData)
                                            {
                                                // For DSData channels, a value counts as present
                                                // when its object is not null.
                                                if (channel.mode == 0 || channel.mode == 1 || channel.mode == 4)
                                                {
                                                    IDSData dataK = channel.GetObj(mm);
                                                    dataD[num, 0, 0] = dataK;
                                                    if (dataK != null)
                                                        isAllValid = false;

                                                    if (channel.mode == 4)
                                                    {
                                                        dataK = channel.GetObj(mm, 1, 0);
                                                        dataD_min[num, 0, 0] = dataK;
                                                        if (dataK != null)
                                                            isAllValid = false;
                                                        dataK = channel.GetObj(mm, 2, 0);
                                                        dataD_max[num, 0, 0] = dataK;
                                                        if (dataK != null)
                                                            isAllValid = false;
                                                    }
                                                }
                                                else if (channel.mode == 2)
                                                {
                                                    for (int cc = 0; cc < channel.YSize; cc++)
                                                    {
                                                        IDSData dataK = channel.GetObj(mm, cc, 0);
                                                        dataD[num, cc, 0] = dataK;
                                                        if (dataK != null)
                                                            isAllValid = false;
                                                    }
                                                }
                                                else if (channel.mode == 3)
                                                {
                                                    for (int bb = 0; bb < channel.YSize; bb++)
                                                    {
                                                        for (int cc = 0; cc < channel.ZSize; cc++)
                                                        {
                                                            IDSData dataK = channel.GetObj(mm, bb, cc);
                                                            dataD[num, bb, cc] = dataK;
                                                            if (dataK != null)
                                                                isAllValid = false;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (dataType == 2 || dataType == 3)    //32i
                                            {
                                                if (channel.mode == 0 || channel.mode == 1 || channel.mode == 4)
                                                {
                                                    double dataK = channel[mm];
                                                    dataF[num, 0, 0] = dataK;
                                                    if (dataK != 0 && !channel.IsInvalidValue(dataK))
                                                        if (!DTChannelTools.IsChInvalid32768(channel.ch_cattype, channel.ch_type1) || dataK != 32768)
                                                            isAllValid = false;

                                                    if (channel.mode == 4)
                                                    {
                                                        dataK = channel[mm, 1, 0, 0];
                                                        dataF_min[num, 0, 0] = dataK;
                                                        if (dataK != 0 && !channel.IsInvalidValue(dataK))
                                                            isAllValid = false;
                                                        dataK = channel[mm, 2, 0, 0];
                                                        dataF_max[num, 0, 0] = dataK;
                                                        if (dataK != 0 && !channel.IsInvalidValue(dataK))
                                                            isAllValid = false;
                                                    }
                                                }
                                                else if (channel.mode == 2)
                                                {
                                                    for (int cc = 0; cc < channel.YSize; cc++)
                                                    {
                                                        double dataK = channel[mm, cc, 0, 0];
                                                        dataF[num, cc, 0] = dataK;
                                                        if (dataK != 0 && !channel.IsInvalidValue(dataK))
                                                            isAllValid = false;
                                                    }
                                                }
                                                else if (channel.mode == 3)
                                                {
                                                    for (int bb = 0; bb < channel.YSize; bb++)
                                                    {
                                                        for (int cc = 0; cc < channel.ZSize; cc++)
                                                        {
                                                            double dataK = channel[mm, bb, cc, 0];
                                                            dataF[num, bb, cc] = dataK;
                                                            if (dataK != 0 && !channel.IsInvalidValue(dataK))
                                                                isAllValid = false;
                                                        }
                                                    }
                                                }
                                            }

                                            num++;
                                        }
                                    }

                                    // Only the first num entries are joined, so leftovers from a
                                    // longer earlier chunk in the reused buffer are not sent.
                                    // Values are separated by commas.
                                    if (dataType == 1 || dataType == 0)   //8U
                                    {
                                        dv = String.Join(",", dataA, 0, num);
                                        if (channel.mode == 4)
                                        {
                                            dv_min = String.Join(",", dataA_min, 0, num);
                                            dv_max = String.Join(",", dataA_max, 0, num);
                                        }
                                    }
                                    else if (dataType == 4 || channel.data_type == DSDataType.DSData)    //oj
                                    {
                                        // A full chunk is encoded with the name "data_array", or
                                        // the min and max names for mode 4, while a shorter chunk
                                        // gets an empty name. num is passed in both cases.
                                        if (num == chunk_size)
                                        {
                                            dvo = EncodeArray3DSDataToChars("data_array", dataD, channel.data_type,
                                                channel.data_type1, channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                            if (channel.mode == 4)
                                            {
                                                dvo_min = EncodeArray3DSDataToChars("data_array_min", dataD_min, channel.data_type,
                                                    channel.data_type1, channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                                dvo_max = EncodeArray3DSDataToChars("data_array_max", dataD_max, channel.data_type,
                                                    channel.data_type1, channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                            }
                                        }
                                        else
                                        {
                                            dvo = EncodeArray3DSDataToChars("", dataD, channel.data_type,
                                                channel.data_type1, channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                            if (channel.mode == 4)
                                            {
                                                dvo_min = EncodeArray3DSDataToChars("", dataD_min, channel.data_type,
                                                    channel.data_type1, channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                                dvo_max = EncodeArray3DSDataToChars("", dataD_max, channel.data_type,
                                                    channel.data_type1, channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                            }
                                        }
                                    }
                                    else if (dataType == 2 || dataType == 3)    //32i
                                    {
                                        if (num == chunk_size)
                                        {
                                            dvo = EncodeArray3DoubleToChars("data_array", dataF, channel.data_type,
                                                channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                            if (channel.mode == 4)
                                            {
                                                dvo_min = EncodeArray3DoubleToChars("data_array_min", dataF_min, channel.data_type,
                                                    channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                                dvo_max = EncodeArray3DoubleToChars("data_array_max", dataF_max, channel.data_type,
                                                    channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                            }
                                        }
                                        else
                                        {
                                            dvo = EncodeArray3DoubleToChars("", dataF, channel.data_type,
                                                channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                            if (channel.mode == 4)
                                            {
                                                dvo_min = EncodeArray3DoubleToChars("", dataF_min, channel.data_type,
                                                    channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                                dvo_max = EncodeArray3DoubleToChars("", dataF_max, channel.data_type,
                                                    channel.mode, num, (int)channel.YSize, (int)channel.ZSize);
                                            }
                                        }
                                    }
                                }

                                // Modes 2 to 4 go through the channel log. SizeU tracks how many
                                // samples have been handled, so later "R" saves resume from there.
                                if (dataMode1 == 2 || dataMode1 == 3 || dataMode1 == 4)
                                {
                                    // A chunk is handled only if it holds samples and reaches past
                                    // SizeU. An all-blank chunk is not sent, but SizeU still moves
                                    // to its end, so the chunk is not looked at again.
                                    if (channel.SizeU < kk * chunk_size + num && num > 0)
                                    {
                                        if (isAllValid)
                                        {
                                            channel.SizeU = kk * chunk_size + num;
                                        }
                                        else if (logAll)
                                        {
                                            // The character-array encoding is used when present,
                                            // otherwise the joined strings. A queued chunk moves
                                            // SizeU before the batch is actually sent after the
                                            // signal's channels.
                                            if (dvo != null)
                                            {
                                                h = this.AddChannelLogPostData(h, "p" + hc++, channelObj.ID, num, kk * chunk_size, kk, null, 1, dvo, dvo_min, dvo_max, dataType, dataMode1, compress);
                                            }
                                            else
                                            {
                                                h = this.AddChannelLogPostData(h, "p" + hc++, channelObj.ID, num, kk * chunk_size, kk, null, 1, dv, dv_min, dv_max, dataType, dataMode1, compress);
                                            }

                                            channel.SizeU = kk * chunk_size + num;
                                        }
                                        else
                                        {
                                            // Each chunk is sent and awaited in turn. Its start
                                            // offset is kk times chunk_size, for example 1200 for
                                            // chunk 1 of 1200-sample chunks.
                                            if (dvo != null)
                                            {
                                                await this.AddChannelLog(channelObj.ID, num, kk * chunk_size, kk, null, (byte)1, (object)dvo, (object)dvo_min, (object)dvo_max, dataType, dataMode1, compress);
                                            }
                                            else
                                            {
                                                await this.AddChannelLog(channelObj.ID, num, kk * chunk_size, kk, null, (byte)1, (object)dv, (object)dv_min, (object)dv_max, dataType, dataMode1, compress);
                                            }

                                            channel.SizeU = kk * chunk_size + num;
                                        }
                                    }
                                }
                                else
                                {
                                    // Mode 1 chunks are stored with AddChannel1, tried at most
                                    // twice; a result with a positive ID and no error stops the
                                    // retry.
                                    DTDBChannel channel2 = null;

                                    for (int tt = 0; tt < 2; tt++)
                                    {
                                        if (dvo != null)
                                            channel2 = await this.AddChannel1(channelObj.ID, num, kk * chunk_size, kk, dvo, dvo_min, dvo_max, dataType, dataMode1, compress);
                                        else
                                            channel2 = await this.AddChannel1(channelObj.ID, num, kk * chunk_size, kk, dv, dv_min, dv_max, dataType, dataMode1, compress);

                                        if (this.error <= 0 && channel2 != null && channel2.ID > 0)
                                            break;
                                    }

                                    // If both tries returned nothing and set no error, error 32 is
                                    // set, so the check below ends the call with 432.
                                    if (this.error <= 0)
                                    {
                                        if (channel2 == null || channel2.ID <= 0)
                                        {
                                            this.error = 32;
                                            this.errorString = "Error";
                                        }
                                    }
                                }

                                dv = "";
                                dv_min = "";
                                dv_max = "";

                                dvo = null;
                                dvo_min = null;
                                dvo_max = null;

                                this.STCurrent++;

                                // Any error left by this chunk ends the call with 400 plus the
                                // inner code, and the text names the signal, channel and chunk
                                // indices.
                                if (this.error > 0)
                                {
                                    this.errorString = "Add Channel Data[" + ii + ":" + jj + ":" + kk + "]:" + this.errorString;
                                    this.error = 400 + this.error;
                                    return null;
                                }

                                dv = null;
                                dv_min = null;
                                dv_max = null;

                                dvo = null;
                                dvo_min = null;
                                dvo_max = null;
                            }

                            //Upload Chunk done

                            dataA = null;
                            dataA_min = null;
                            dataA_max = null;

                            dataF = null;
                            dataF_min = null;
                            dataF_max = null;

                            // Outside "R", each channel whose chunks were all processed gets
                            // status 48 + 8 on its record.
                            if (DataSaveType != "R")
                            {
                                //acc_Channel
                                await this.SetStatus(channelObj.ID, (int)48 + 8, 1);
                            }

                            channel = null;

                            channelObj = null;

                            dataA = null;
                            dataA_min = null;
                            dataA_max = null;
                            dataD = null;
                            dataD_min = null;
                            dataD_max = null;
                            dataF = null;
                            dataF_min = null;
                            dataF_max = null;
                        } //for jj
                    }

                    // The batched chunks of this signal go out in one AddChannelLog call with the
                    // count and the table. A null result with no error set gives error 32, which
                    // stays set for the next error check. The table is then dropped and the key
                    // counter reset.
                    if (logAll && hc > 0)
                    {
                        var rr = await this.AddChannelLog(hc, h, false);
                        if (this.error <= 0)
                        {
                            if (rr == null)
                            {
                                this.error = 32;
                                this.errorString = "Error";
                            }
                        }

                        if (h != null)
                        {
                            h.Clear();
                            h = null;
                        }

                        hc = 0;
                    }

                    // Outside "R", each signal gets status 48 + 17 after its channels are done.
                    if (DataSaveType != "R")
                    {
                        //acc_Signal
                        await this.SetStatus(signal.ID, (int)48 + 17, 1);
                    }

                    signals2 = null;
                    signal = null;

                    if (logAll)
                        h = null;
                } //for ii

                // For "I" the measurement status is set here, after all signals; other non-"R"
                // types set it further down.
                if (DataSaveType == "I")
                {
                    await this.SetStatus(measurementObj.ID, (int)48 + 13, 1);
                }
            }

            // "D", "D2" and "I" also write the whole measurement to a temporary BMF report file
            // and upload it.
            if (DataSaveType == "D" || DataSaveType == "D2" || DataSaveType == "I")
            {
                //upload data to measurement
                DTChannel videoCh = null;

                // Only the first signal is searched for a video channel. VIDEO_SAVE_TYPE defaults
                // to "3", and with 2 or 3 the video channel is removed from that signal, so the
                // report file is written without it.
                if (measurement?.signals[0] != null)
                    videoCh = measurement.signals[0].GetChannelByType(DTChCatType.Video, 1);

                if (videoCh != null)
                {
                    int uploadAccVideoType = ToInt(GetPropString("REGKEY", "", "VIDEO_SAVE_TYPE", "3"), 0);

                    if (uploadAccVideoType == 2 || uploadAccVideoType == 3)
                    {
                        int index = measurement.signals[0].GetChannelIndexByType(DTChCatType.Video, 1);
                        measurement.signals[0].Channels.RemoveAt(index);
                    }
                }

                IDSStorageFile reportFile = null;
                int r = 0;
                try
                {
                    // Failing to get a temporary file ends the call with 614, and an exception
                    // while getting or writing the file ends it with 615.
                    reportFile = await DSStorageUtils.GetTemporaryFile("dt_report.bmf");
                    if (reportFile == null)
                    {
                        this.errorString = "Upload Result Error";
                        this.error = 614;
                        return null;
                    }
                    else
                        r = await new DTFileWrite(reportFile).WriteBMF(measurement);
                }
                catch
                {
                    this.errorString = "Upload Result Error";
                    this.error = 615;
                    return null;
                }

                // The report write must return a positive result; otherwise the call ends with 600
                // plus that result, for example 600 for a result of 0.
                if (measurementObj.ID > 0 && r > 0)
                {
                    //upload file
                    if (add_chunk_mode != 1)
                    {
                        // The report is uploaded as kind 2 only when add_chunk_mode is 0. "D2"
                        // never sets add_chunk_mode, so it uploads whenever the write succeeded.
                        var rr = await this.AddMeasurementUpload(measurementObj.ID, reportFile, 2);

                        // A failed upload ends the call with a 500-range code only for "D" and
                        // "D2"; "I" goes on.
                        if (((DataSaveType == "D" || DataSaveType == "D2") && (this.error > 0 || rr == null || rr.ID <= 0)))
                        {
                            if (this.error > 0)
                            {
                                this.errorString = "Upload Result:" + this.errorString;
                                this.error = 500 + this.error;
                            }
                            else
                            {
                                this.errorString = "Upload Result Error";
                                this.error = 500;
                            }

                            return null;
                        }
                    }
                }
                else
                {
                    this.errorString = "Upload Result Error";
                    this.error = 600 + r;

                    return null;
                }

                // With type 2 or 3, the video channel removed earlier is written to its own file.
                // It is then put back at the end of the channel list.
                if (videoCh != null)
                {
                    int uploadAccVideoType = ToInt(GetPropString("REGKEY", "", "VIDEO_SAVE_TYPE", "3"), 0);

                    if (uploadAccVideoType == 2 || uploadAccVideoType == 3)
                    {
                        // The channel list is swapped for one holding only the video channel while
                        // the video file is written. The original list is restored, with the video appended at the
                        // end, so the video channel's position may change.
                        var list = measurement.signals[0].Channels;

                        measurement.signals[0].Channels = new DTChannelList();
                        measurement.signals[0].Channels.Add(videoCh);

                        // Type 2 writes a temporary video BMF and uploads it as kind 5. A missing
                        // temporary file, an exception, or add_chunk_mode 1 switches to type 3.
                        if (uploadAccVideoType == 2)
                        {
                            IDSStorageFile videoFile = null;
                            r = 0;

                            try
                            {
                                videoFile = await DSStorageUtils.GetTemporaryFile("dt_report_video.bmf");
                                if (videoFile == null)
                                {
                                    uploadAccVideoType = 3;
                                }
                                else
                                    r = await new DTFileWrite(videoFile).WriteBMF(measurement);
                            }
                            catch
                            {
                                r = 0;
                                uploadAccVideoType = 3;
                            }

                            if (measurementObj.ID > 0 && r > 0)
                            {
                                //upload file
                                if (add_chunk_mode != 1)
                                {
                                    await this.AddMeasurementUpload(measurementObj.ID, videoFile, 5);
                                }
                                else
                                {
                                    uploadAccVideoType = 3;
                                }
                            }

                        }

                        // Type 3 writes the video as video_ followed by the measurement ID and
                        // .bmv in the measurements folder. Any exception here is swallowed and
                        // sets no error.
                        if (uploadAccVideoType == 3)
                        {
                            try
                            {
                                var folderO = await this.GetDTUtils().GetMeasurementsFolder(null);
                                if (folderO != null)
                                {
                                    var folder = folderO;
                                    var file1 = await folder.GetFile("video_" + measurementObj.ID + ".bmv");

                                    r = await new DTFileWrite(file1).WriteBMF(measurement);
                                }
                            }
                            catch
                            {
                            }
                        }

                        list.Add(videoCh);
                        measurement.signals[0].Channels = list;
                        videoCh = null;
                        list = null;
                    }

                    videoCh = null;
                    reportFile = null;
                }
            }

            // Non-"R" types other than "I" set measurement status 48 + 13 here, after any report
            // upload.
            if (DataSaveType != "R" && DataSaveType != "I")
            {
                await this.SetStatus(measurementObj.ID, (int)48 + 13, 1);
            }

            // Every non-"R" save then processes the measurement record; "R" saves skip both the
            // status and the processing.
            if (DataSaveType != "R")
            {
                //upload measurement
                await this.ProcessMeasurement(measurementObj.ID, 1);
            }

            // Errors left by the chunk batch or by processing end the call with a 700-range code.
            // Telemonitoring tests and the HRVCustomTest, NeuroReaction and NeuroFeedback test
            // types are the exception: their error is cleared and the save counts as done.
            if (this.error > 0 || measurementObj == null || measurementObj.ID <= 0)     //telemonitoring
            {
                if (measurementObj == null || (!DTQHWChannelTools.IsTelemonitoringTest(measurementObj.Test) && measurementObj.Test != DTTestType.HRVCustomTest && measurementObj.Test != DTTestType.NeuroReaction && measurementObj.Test != DTTestType.NeuroFeedback))
                {
                    if (this.error > 0)
                    {
                        this.errorString = "Process Result:" + this.errorString;
                        this.error = 700 + this.error;
                    }
                    else
                    {
                        this.errorString = "Process Result Error";
                        this.error = 700;
                    }

                    return null;
                }

                //streaming ignore
                this.errorString = "";
                this.error = 0;
            }

            // The record and its ID text are stored on each signal's measurement info and, when
            // the record has a patient, the patient ID on the patient info, so later saves can
            // find them.
            for (int ii = 0; ii < signals1.Count; ii++)
            {
                if (signals1[ii] != null && signals1[ii].measurementinfo != null && measurementObj != null)
                {
                    signals1[ii].measurementinfo.measurement_obj = measurementObj;
                    signals1[ii].measurementinfo.DBID = "" + measurementObj?.ID;

                    if (measurementObj?.patient_obj != null)
                        signals1[ii].patientinfo.DBID = "" + measurementObj?.patient_obj.ID;
                }
            }

            // The measurement itself receives the record and its ID text as online_obj and DBID.
            measurement.online_obj = measurementObj;
            measurement.DBID = "" + measurementObj?.ID;

            return measurementObj;
        }
    }
}
