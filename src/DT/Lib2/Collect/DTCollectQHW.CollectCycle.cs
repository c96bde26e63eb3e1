/*
 * Runs one polling pass over a device's slow auxiliary sensors, such as SpO2, temperature, body
 * position, event and up to four blood-pressure sets. It reads them through device.QHWConn and
 * writes each result into the last slot of its channel in device.channels_info. It also keeps a
 * last value, a last good-read time and a next-update index for each channel. The device type
 * picks one of several branches, and a branch polls only once a channel's last_update_index has
 * fallen below device.DataSize, then pushes that index ahead. Before polling, a pending one-shot
 * command held in the set_sensor_* fields is sent, and the blood-pressure branches may send a
 * measurement command built from bpDoMeasuerType and bpDoMeasuerCuffType, then reset both. When an
 * attached transmitter's cg1 is group 1 of type 35, 36 or 37, the SpO2 and temperature branches
 * also forward their readings as one packet.
 */
using System;
using System.Collections.Generic;

using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.IO;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.BO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Ecg;
using GALRALIX.DT.Lib1.DO.Records;
using GALRALIX.DT.Lib1.BO.Records;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.BO.SignalCollect;
using GALRALIX.DT.Lib1.BO.SignalLib;
using GALRALIX.DT.Lib1.BO.Features;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib1.DO.QHW;
using GALRALIX.Lib;
using GALRALIX.DT.Lib2;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib2.Storage;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTCollectQHW : DTCollectBase2
    {
        /// <summary>
        /// Called once per collection cycle for a single device; it returns -1 when the kksize
        /// guard stops it and 1 otherwise. Failed or short sensor replies never change the return
        /// value: they only set status1 = 1 on the affected channels and may zero their last
        /// values. All state that survives the call is kept on the device's channels_info, the
        /// transmitter's packet counter and this object's set_sensor_* and bpDoMeasuer* fields.
        /// </summary>
        public virtual async ValueTask<int> DoCollectCycle(DTQHWDevice device, int deviceConnIndex, DTSignal signal, double oldDataSize, double newDataSize)
        {
            // Returns before any device I/O when kksize is 1 or less, so a pending set_sensor_*
            // command or BP request stays queued for a later cycle. Past this guard kksize - 1 is
            // at least 1, so with positive frequencies every channel size computed below is at
            // least 1 and the write at SizeC - 1 lands on index 0 or higher.
            if (device.kksize <= 1)
                return -1;

            // Status of the most recent cmGetSensorValue call; every parse below treats res > 0 as
            // a usable reply. Each read overwrites it, and it is never the method's return value.
            int res = 0;

            // These values are only passed to the transmitter. eventt changes only in the second
            // device branch, when a nonzero event byte arrives, and accX, accY and accZ stay 0
            // throughout the method.
            int eventt = 0;
            int accX = 0;
            int accY = 0;
            int accZ = 0;
            // GPS fields stay 0.0 unless the transmitter check below fills them, so packets of any
            // other type carry zeros.
            double gpsLatt = 0.0;
            double gpsLong = 0.0;
            double elevation = 0.0;
            double speed = 0.0;

            
            // Taken once, so every staleness test in this cycle measures against the same instant,
            // even though the sensor reads in between are awaited. For example, if a channel's
            // last good read was at 100 s and current_sec is 112 s, the age used is 12 s for every
            // channel tested in this pass.
            double current_sec = DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks());

            // Same condition (group 1, type 36) that selects SendData24Sync below, so GPS data is
            // read exactly when a packet that carries it will be sent.
            if (device.qhwTransmitter != null && device.qhwTransmitter.cg1.channelgroup_id == 1 && device.qhwTransmitter.cg1.channelgroup_type == 36)
            {
                gpsLatt = DTHWGPSConnect.LastGlobalLatitude;
                gpsLong = DTHWGPSConnect.LastGlobalLongitude;
                elevation = DTHWGPSConnect.LastGlobalAltitude;
                speed = DTHWGPSConnect.LastGlobalSpeed;
            }

            // One-shot command left by other code: it is only sent when set_sensor_device is this
            // very device and both the command code and target id are positive. Any other device's
            // cycle leaves it pending.
            if (set_sensor_device != null && set_sensor_device == device && set_sensor_cmd > 0 && set_sensor_id > 0)
            {
                // Command code 37 is sent through cmSetSystemSettings and code 8 through
                // cmSetSensorValue; the awaited results are not checked. Any other positive code
                // sends nothing, but the request is still cleared below.
                if (set_sensor_cmd == 37)
                {
                    await device.QHWConn.cmSetSystemSettings(device.deviceID, set_sensor_id, set_sensor_data);
                }
                else if (set_sensor_cmd == 8)
                {
                    await device.QHWConn.cmSetSensorValue(device.deviceID, set_sensor_id, set_sensor_data);
                }

                // All four fields are reset after the attempt, whether it succeeded or not, so the
                // command is tried at most once and a new one must be queued to retry.
                set_sensor_device = null;
                set_sensor_cmd = 0;
                set_sensor_id = 0;
                set_sensor_data = null;
            }

#region "DTHWType.HW9A, HW9E, HW9S3, ServerQSocket"      spo2,temperature
            // First device branch: SpO2 and temperature are read with two separate requests, each
            // only when its channel exists.
            if (device.DeviceType == DTHWType.HW9A || device.DeviceType == DTHWType.HW9E || device.DeviceType == DTHWType.HW9S3 || device.DeviceType == DTHWType.ServerQSocket)
            {
                // The branch gate tests only the spo2 index, and only that index is advanced at
                // the end. Temperature is therefore polled on the spo2 schedule, even for a device
                // whose spo2 channel is null.
                if ((device.channels_info.channel["spo2"] != null || device.channels_info.channel["temperature"] != null) && device.channels_info.last_update_index["spo2"] < device.DataSize)
                {
                    int spo2 = 0;
                    double temperature = 0.0;

                    // Lead added to DataSize once the reads are done, which delays the next poll
                    // of this branch. For example, with device.cg.frequency at 250 the next poll
                    // waits until DataSize grows by 1000.
                    int sartIndex = (int)(device.cg.frequency * 4.0);

                    if (device.channels_info.channel["spo2"] != null)
                    {

                        // Sensor id 1 is requested; the reply is accepted only when it holds
                        // exactly one byte.
                        IList<byte> spo2Val = null;
                        (res, spo2Val, _, _, _) = await device.QHWConn.cmGetSensorValue(device.deviceID, 1, 0, 5);

                        // The channel length is device.kksize rescaled from the group frequency to
                        // this channel's frequency, plus one. For example, kksize 501 with channel
                        // frequency 1 and group frequency 250 gives (int)(500 × 1 / 250) + 1 = 3,
                        // so the new reading goes at index SizeC - 1.
                        device.channels_info.channel["spo2"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["spo2"].frequency / device.cg.frequency) + 1);

                        // A reading counts only when the call succeeded, exactly one byte came
                        // back and it lies in 1..100. A zero byte is treated as no reading, not as
                        // a measurement.
                        if (res > 0 && spo2Val != null && spo2Val.Count == 1 && spo2Val[0] > 0 && spo2Val[0] <= 100)
                        {
                            // SpO2Correct is applied before storing. The same corrected value goes
                            // to the channel sample, last_value and the local spo2 that the
                            // transmitter packet carries.
                            spo2 = SpO2Correct(spo2Val[0]);

                            device.channels_info.channel["spo2"][(int)device.channels_info.channel["spo2"].SizeC - 1] = spo2;
                            device.channels_info.channel["spo2"].status1 = 0;

                            device.channels_info.last_value["spo2"] = spo2;

                            // The time of this good read is the reference that the expiry test in
                            // the failure path compares against.
                            device.channels_info.last_realdata_time["spo2"] = DSDateTime.NowTicks();
                        }
                        else
                        {
                            // status1 = 1 marks the sample as invalid. The slot at SizeC - 1 is
                            // not written here, so it keeps whatever value it already held.
                            device.channels_info.channel["spo2"].status1 = 1;

                            // In certification mode a single failed read zeroes last_value at
                            // once. Otherwise the last good value is kept until it is older than
                            // expire_time_spo2. For example, with a limit of 10 s and a last good
                            // read 12 s ago, it is cleared.
                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["spo2"]) > expire_time_spo2)
                            {
                                device.channels_info.last_value["spo2"] = 0;
                            }
                        }
                    }

                    if (device.channels_info.channel["temperature"] != null)
                    {
                        // Sensor id 20 holds the temperature. At least two bytes are needed, and
                        // any extra bytes are ignored.
                        IList<byte> tempVal = null;                        
                        (res, tempVal, _, _, _) = await device.QHWConn.cmGetSensorValue(device.deviceID, 20, 0, 5);

                        device.channels_info.channel["temperature"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["temperature"].frequency / device.cg.frequency) + 1);

                        if (res > 0 && tempVal != null && tempVal.Count > 1)
                        {
                            // The first two bytes form a little-endian 16-bit count of tenths. For
                            // example, bytes [109, 1] give 109 + 256 = 365, which becomes 36.5.
                            temperature = (tempVal[0] + tempVal[1] * 256) / 10.0;

                            // The channel stores the reading times ten, so the sample in the
                            // example is 365, while last_value keeps 36.5.
                            device.channels_info.channel["temperature"][(int)device.channels_info.channel["temperature"].SizeC - 1] = temperature * 10;
                            device.channels_info.channel["temperature"].status1 = 0;

                            device.channels_info.last_value["temperature"] = temperature;

                            device.channels_info.last_realdata_time["temperature"] = DSDateTime.NowTicks();
                        }
                        else
                        {
                            device.channels_info.channel["temperature"].status1 = 1;

                            // Temperature expires on expire_time_params, not on the SpO2 limit.
                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["temperature"]) > expire_time_params)
                            {
                                device.channels_info.last_value["temperature"] = 0;
                            }
                        }
                    }

                    // Forwarding is only for transmitter group 1. spo2 and temperature are still 0
                    // here when their read failed or their channel is missing, so the packet then
                    // carries zeros for them.
                    if(device.qhwTransmitter != null && device.qhwTransmitter.cg1.channelgroup_id == 1)  
                    {
                        if(device.qhwTransmitter.cg1.channelgroup_type == 35)
                        {
                            // pk_number++ passes the current number and then advances the field,
                            // so each packet sent by any branch uses the next number in sequence.
                            device.qhwTransmitter.SendData23Sync(device.deviceID, 
                                device.qhwTransmitter.cg1.pk_number++, 
                                device.qhwTransmitter.cg1.channelgroup_id,           
                                0, 
                                spo2, 
                                temperature, 
                                0, 
                                eventt);
                        }

                        // Type 36 sends the longer packet, which adds the acceleration values (all
                        // 0) and the GPS fields read at the start of the method.
                        if (device.qhwTransmitter.cg1.channelgroup_type == 36)
                        {
                            device.qhwTransmitter.SendData24Sync(device.deviceID,
                                device.qhwTransmitter.cg1.pk_number++,
                                device.qhwTransmitter.cg1.channelgroup_id,
                                0,
                                spo2,
                                temperature,
                                0,
                                eventt,
                                accX,
                                accY,
                                accZ,
                                gpsLatt,
                                gpsLong,
                                elevation,   
                                speed);      
                        }

                        // Type 37 sends the same short packet as type 35. Since cg1 has one type,
                        // at most one of these three calls runs per cycle.
                        if (device.qhwTransmitter.cg1.channelgroup_type == 37)
                        {
                            device.qhwTransmitter.SendData23Sync(device.deviceID,
                                device.qhwTransmitter.cg1.pk_number++,
                                device.qhwTransmitter.cg1.channelgroup_id,
                                0,
                                spo2,
                                temperature,
                                0,
                                eventt);
                        }
                    }

                    // The index is cast to int after adding the lead to DataSize. Until DataSize
                    // passes it, the gate above stays false and no requests are made.
                    device.channels_info.last_update_index["spo2"] = (int)(device.DataSize + sartIndex);
                }
            }
#endregion
#region "DTHWType.HW9S2, HW9S3, HW9E, HW9N"                      spo2,  temperature,  event,  body_position,  spo2_2  
            else if (device.DeviceType == DTHWType.HW9S2 || device.DeviceType == DTHWType.HW9S3 || device.DeviceType == DTHWType.HW9E || device.DeviceType == DTHWType.HW9N)
            {
                // Second branch: a single combined read serves three channels, and the read
                // happens if any one of them is due. The event channel is not part of this gate,
                // so it is only refreshed in cycles where one of the others is due.
                if ((device.channels_info.channel["spo2"] != null && device.channels_info.last_update_index["spo2"] < device.DataSize) ||
                    (device.channels_info.channel["temperature"] != null && device.channels_info.last_update_index["temperature"] < device.DataSize) ||
                    (device.channels_info.channel["body_position"] != null && device.channels_info.last_update_index["body_position"] < device.DataSize))
                {
                    // Sensor id 48 returns one frame whose bytes are taken by position: 1 is SpO2,
                    // 2 is temperature, 4 is body position and 5 is event.
                    IList<byte> data = null;
                    (res, data, _, _, _) = await device.QHWConn.cmGetSensorValue(device.deviceID, 48, 0, 5);

                    int spo2 = 0;
                    double temperature = 0.0;
                    int body_position = 0;

                    // A one-period lead (frequency × 1). Unlike the first branch, each channel
                    // here keeps and advances its own index, and only when that channel was due.
                    int sartIndex = (int)(device.cg.frequency * 1.0);

                    if (device.channels_info.channel["spo2"] != null && device.channels_info.last_update_index["spo2"] < device.DataSize)
                    {
                        device.channels_info.channel["spo2"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["spo2"].frequency / device.cg.frequency) + 1);

                        // Count > 1 makes sure index 1 exists. A frame of one byte, or a failed
                        // call, takes the failure path.
                        if (res > 0 && data != null && data.Count > 1 && data[1] > 0 && data[1] <= 100)
                        {
                            spo2 = SpO2Correct(data[1]);

                            device.channels_info.channel["spo2"][(int)device.channels_info.channel["spo2"].SizeC - 1] = spo2;
                            device.channels_info.channel["spo2"].status1 = 0;

                            device.channels_info.last_value["spo2"] = spo2;

                            device.channels_info.last_realdata_time["spo2"] = DSDateTime.NowTicks();
                        }
                        else
                        {
                            device.channels_info.channel["spo2"].status1 = 1;

                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["spo2"]) > expire_time_spo2)
                            {
                                device.channels_info.last_value["spo2"] = 0;
                            }
                        }

                        device.channels_info.last_update_index["spo2"] = (int)(device.DataSize + sartIndex);
                    }

                    if (device.channels_info.channel["temperature"] != null && device.channels_info.last_update_index["temperature"] < device.DataSize)
                    {
                        device.channels_info.channel["temperature"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["temperature"].frequency / device.cg.frequency) + 1);

                        // Here temperature is a whole-number byte in 1..100, not the tenths pair
                        // used in the first branch.
                        if (res > 0 && data != null && data.Count > 2 && data[2] > 0 && data[2] <= 100)
                        {
                            // For example, byte 37 becomes a temperature of 37.0, a channel sample
                            // of 370, and 37 for the transmitter.
                            temperature = data[2];

                            device.channels_info.channel["temperature"][(int)device.channels_info.channel["temperature"].SizeC - 1] = temperature * 10;
                            device.channels_info.channel["temperature"].status1 = 0;

                            device.channels_info.last_value["temperature"] = temperature;

                            device.channels_info.last_realdata_time["temperature"] = DSDateTime.NowTicks();
                        }
                        else
                        {
                            device.channels_info.channel["temperature"].status1 = 1;

                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["temperature"]) > expire_time_params)
                            {
                                device.channels_info.last_value["temperature"] = 0;
                            }
                        }

                        device.channels_info.last_update_index["temperature"] = (int)(device.DataSize + sartIndex);
                    }

                    if (device.channels_info.channel["body_position"] != null && device.channels_info.last_update_index["body_position"] < device.DataSize)
                    {
                        device.channels_info.channel["body_position"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["body_position"].frequency / device.cg.frequency) + 1);

                        // Body position comes from byte 4 and needs a frame of at least five
                        // bytes. Values outside 1..100 count as no reading.
                        if (res > 0 && data != null && data.Count > 4 && data[4] > 0 && data[4] <= 100)
                        {
                            body_position = data[4];

                            device.channels_info.channel["body_position"][(int)device.channels_info.channel["body_position"].SizeC - 1] = body_position;
                            device.channels_info.channel["body_position"].status1 = 0;

                            device.channels_info.last_value["body_position"] = body_position;

                            device.channels_info.last_realdata_time["body_position"] = DSDateTime.NowTicks();
                        }
                        else
                        {
                            device.channels_info.channel["body_position"].status1 = 1;

                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["body_position"]) > expire_time_params)
                            {
                                device.channels_info.last_value["body_position"] = 0;
                            }
                        }

                        device.channels_info.last_update_index["body_position"] = (int)(device.DataSize + sartIndex);
                    }

                    // Channel group types 114 to 117 skip event handling entirely. For them the
                    // event channel is not resized, written or advanced, and eventt stays 0 in the
                    // packets below.
                    if(device.cg.channelgroup_type != 114 && device.cg.channelgroup_type != 115 && device.cg.channelgroup_type != 116 &&
                       device.cg.channelgroup_type != 117)
                    {   
                        if (device.channels_info.channel["event"] != null && device.channels_info.last_update_index["event"] < device.DataSize)
                        {
                            device.channels_info.channel["event"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["event"].frequency / device.cg.frequency) + 1);

                            // Any nonzero byte at position 5 counts as an event. It is also kept
                            // in eventt so that the transmitter packet carries it.
                            if (res > 0 && data != null && data.Count > 5 && data[5] > 0 && data[5] <= 255)
                            {
                                eventt = data[5];
                                // A valid event is written to both of the last two slots, while
                                // the failure path clears only the last one.
                                device.channels_info.channel["event"][(int)device.channels_info.channel["event"].SizeC - 2] = eventt;
                                device.channels_info.channel["event"][(int)device.channels_info.channel["event"].SizeC - 1] = eventt;
                                device.channels_info.channel["event"].status1 = 0;
                            }
                            else
                            {
                                // An event has no last_value or expiry handling. A missing reading
                                // simply becomes sample 0 with status1 = 1.
                                device.channels_info.channel["event"].status1 = 1;
                                device.channels_info.channel["event"][(int)device.channels_info.channel["event"].SizeC - 1] = 0;
                            }

                            device.channels_info.last_update_index["event"] = (int)(device.DataSize + sartIndex);
                        }
                    }

                    // Same transmitter forwarding as in the first branch. Here eventt may be
                    // nonzero and temperature is the whole-number byte.
                    if (device.qhwTransmitter != null && device.qhwTransmitter.cg1.channelgroup_id == 1)
                    {
                        if (device.qhwTransmitter.cg1.channelgroup_type == 35)
                        {
                            device.qhwTransmitter.SendData23Sync(device.deviceID,
                                device.qhwTransmitter.cg1.pk_number++,
                                device.qhwTransmitter.cg1.channelgroup_id,
                                0,
                                spo2,
                                temperature,
                                0,
                                eventt);
                        }

                        if (device.qhwTransmitter.cg1.channelgroup_type == 36)
                        {
                            device.qhwTransmitter.SendData24Sync(device.deviceID,
                                device.qhwTransmitter.cg1.pk_number++,
                                device.qhwTransmitter.cg1.channelgroup_id,
                                0,
                                spo2,
                                temperature,
                                0,
                                eventt,
                                accX,
                                accY,
                                accZ,
                                gpsLatt,
                                gpsLong,
                                elevation,
                                speed);
                        }

                        if (device.qhwTransmitter.cg1.channelgroup_type == 37)
                        {
                            device.qhwTransmitter.SendData23Sync(device.deviceID,
                                device.qhwTransmitter.cg1.pk_number++,
                                device.qhwTransmitter.cg1.channelgroup_id,
                                0,
                                spo2,
                                temperature,
                                0,
                                eventt);
                        }
                    }
                }
            }
#endregion
#region "DTHWType.HW10A, HW10C"      bp_sys,bp_dia,bp_cuff,bp2_sys,bp2_dia,bp2_cuff,spo2_2,event ...
            else
            {
                
                // HW10A and HW10C share a single sensor-48 frame that carries SpO2 (up to three),
                // up to four blood-pressure sets and an event byte.
                if (device.DeviceType == DTHWType.HW10A || device.DeviceType == DTHWType.HW10C)
                {
                    // Three independent gates: the spo2 index (covering spo2, spo2_2 and spo2_3),
                    // the shared bp index for all four pressure sets, and the event index. Any one
                    // of them being due triggers the read.
                    if (
                        ((device.channels_info.channel["spo2"] != null || device.channels_info.channel["spo2_2"] != null) && device.channels_info.last_update_index["spo2"] < device.DataSize) ||
                        ((device.channels_info.channel["bp_sys"] != null || device.channels_info.channel["bp_dia"] != null) && device.channels_info.last_update_index["bp"] < device.DataSize) ||
                        (device.channels_info.channel["event"] != null && device.channels_info.last_update_index["event"] < device.DataSize))
                    {
                        // Frame layout used below: 0 event; 1, 2 and 23 SpO2; 3–5, 6–8, 13–15 and
                        // 18–20 are the sys/dia/cuff values of sets 1–4. The state/error pairs are
                        // 9–10, 11–12, 16–17 and 21–22. Every access checks Count first, so a
                        // short frame only affects the channels whose bytes are missing.
                        IList<byte> bdata;
                        int sartIndex = (int)(device.cg.frequency * 1.0);

                        (res, bdata, _, _, _) = await device.QHWConn.cmGetSensorValue(device.deviceID, 48, 0, 5);

                        if (device.channels_info.channel["spo2"] != null || device.channels_info.channel["spo2_2"] != null)
                        {
                            // Checked again inside because the outer gate can be true only because
                            // of the bp or event index.
                            if (device.channels_info.last_update_index["spo2"] < device.DataSize)
                            {
                                if (device.channels_info.channel["spo2"] != null)
                                {
                                    device.channels_info.channel["spo2"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["spo2"].frequency / device.cg.frequency) + 1);

                                    // Same 1..100 rule as the other SpO2 reads. The sample is
                                    // corrected through SpO2Correct and stamped with the current
                                    // time.
                                    if (res > 0 && bdata != null && bdata.Count > 1 && bdata[1] > 0 && bdata[1] <= 100)
                                    {
                                        device.channels_info.channel["spo2"][(int)device.channels_info.channel["spo2"].SizeC - 1] = SpO2Correct(bdata[1]);
                                        device.channels_info.channel["spo2"].status1 = 0;

                                        device.channels_info.last_value["spo2"] = bdata[1];

                                        device.channels_info.last_realdata_time["spo2"] = DSDateTime.NowTicks();
                                    }
                                    else
                                    {
                                        device.channels_info.channel["spo2"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["spo2"]) > expire_time_spo2)
                                        {
                                            device.channels_info.last_value["spo2"] = 0;
                                        }
                                    }
                                }

                                if (device.channels_info.channel["spo2_2"] != null)
                                {
                                    device.channels_info.channel["spo2_2"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["spo2_2"].frequency / device.cg.frequency) + 1);

                                    // The second SpO2 value is taken from byte 2 of the same
                                    // frame. It has its own last_value and its own last good time,
                                    // but shares the spo2 index.
                                    if (res > 0 && bdata != null && bdata.Count > 2 && bdata[2] > 0 && bdata[2] <= 100)
                                    {
                                        device.channels_info.channel["spo2_2"][(int)device.channels_info.channel["spo2_2"].SizeC - 1] = SpO2Correct(bdata[2]);
                                        device.channels_info.channel["spo2_2"].status1 = 0;

                                        device.channels_info.last_value["spo2_2"] = bdata[2];

                                        device.channels_info.last_realdata_time["spo2_2"] = DSDateTime.NowTicks();
                                    }
                                    else
                                    {
                                        device.channels_info.channel["spo2_2"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["spo2_2"]) > expire_time_spo2)
                                        {
                                            device.channels_info.last_value["spo2_2"] = 0;
                                        }
                                    }
                                }

                                if (device.channels_info.channel["spo2_3"] != null)
                                {
                                    device.channels_info.channel["spo2_3"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["spo2_3"].frequency / device.cg.frequency) + 1);

                
                                    // The third SpO2 value sits at byte 23, so the frame needs at
                                    // least 24 bytes. Shorter frames mark spo2_3 invalid, and its
                                    // last_value then expires like the others.
                                    if (res > 0 && bdata != null && bdata.Count > 23 && bdata[23] > 0 && bdata[23] <= 100)
                                    {
                                        device.channels_info.channel["spo2_3"][(int)device.channels_info.channel["spo2_3"].SizeC - 1] = SpO2Correct(bdata[23]);
                                        device.channels_info.channel["spo2_3"].status1 = 0;

                                        device.channels_info.last_value["spo2_3"] = bdata[23];

                                        device.channels_info.last_realdata_time["spo2_3"] = DSDateTime.NowTicks();
                                    }
                                    else
                                    {
                                        device.channels_info.channel["spo2_3"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["spo2_3"]) > expire_time_spo2)
                                        {
                                            device.channels_info.last_value["spo2_3"] = 0;
                                        }
                                    }
                                }

                                // One index advance covers all three SpO2 channels, so they are
                                // always polled together.
                                device.channels_info.last_update_index["spo2"] = (int)(device.DataSize + sartIndex);
                            }
                        }

                        // The blood-pressure section runs when bp_sys or bp_dia exists and the
                        // shared bp index is due. The other pressure sets and cuff channels are
                        // refreshed only inside it.
                        if (device.channels_info.channel["bp_sys"] != null || device.channels_info.channel["bp_dia"] != null)
                        {
                            if (device.channels_info.last_update_index["bp"] < device.DataSize)
                            {
                                // A command is sent whenever BPAutoMeasure is set, which happens
                                // in each cycle where bp is due, or once after other code sets
                                // bpDoMeasuerType to a positive value.
                                if (BPAutoMeasure || bpDoMeasuerType > 0)
                                {
                                    // Default one-byte payload, replaced by a three-byte one for
                                    // types 4 and 3.
                                    byte[] sbuf = new byte[1];

                                    // Type 4 needs the pvr channel. Without it the request drops
                                    // to type 1 and follows the default path below.
                                    if (bpDoMeasuerType == 4 && device.channels_info.channel["pvr"] == null)
                                    {
                                        bpDoMeasuerType = 1;
                                    }

                                    // Type 4 payload: three bytes starting with 3, whose first
                                    // byte may get the high bit added below.
                                    if (bpDoMeasuerType == 4)
                                    {
                                        sbuf = new byte[3];

                                        sbuf[0] = 3;
                                        sbuf[0] = 3;
                                        sbuf[1] = 15;
                                        sbuf[2] = 117;

                                        // In certification mode, or when BP_InflationMode is
                                        // false, byte 0 becomes 131, which is 128 + 3: the same
                                        // value with the high bit set. The default path applies
                                        // the same rule, with 129 = 128 + 1.
                                        if (DTUtilsStatic.IsCertificationMode() > 0 || !GetPropBool("REGKEY", "", "BP_InflationMode", null))
                                        {
                                            sbuf[0] = 131;
                                        }
                                    }
                                    else if (bpDoMeasuerType == 3)
                                    {
                                        // Type 3 uses a fixed three-byte payload and never gets
                                        // the high-bit rule.
                                        sbuf = new byte[3];
                                        sbuf[0] = 3;
                                        sbuf[1] = 180;
                                        sbuf[2] = 167;
                                    }
                                    else if (bpDoMeasuerType == 2)
                                    {
                                        // Type 2 sends a single zero byte.
                                        sbuf[0] = 0;
                                    }
                                    else
                                    {
                                        // This path covers types 1 and 5, any other positive
                                        // value, and type 0 when only BPAutoMeasure triggered the
                                        // command. Type 5 always sends a plain 1, while the rest
                                        // may send 129.
                                        sbuf[0] = 1;
                                        if (bpDoMeasuerType != 5)
                                        {
                                            if (DTUtilsStatic.IsCertificationMode() > 0 || !GetPropBool("REGKEY", "", "BP_InflationMode", null))
                                            {
                                                sbuf[0] = (byte)(128 * 1 + 1);
                                            }
                                        }
                                    }

                                    byte class_id = 0;
                                    // A negative cuff type asks for the target class to be chosen
                                    // from the collection options. A zero or positive value
                                    // addresses class 0x40 + cuff type directly.
                                    if (bpDoMeasuerCuffType < 0)
                                    {
                                        if (device.CollectOpt.chBP > 0)
                                        {
                                            // A clinic BP type always uses the BPMeasure class,
                                            // whatever test is running.
                                            if (device.CollectOpt.chBPType == (int)BpType1.Clinic)
                                            {
                                                class_id = (int)CalibrateParams.ClassId.BPMeasure;
                                            }
                                            else
                                            {
                                                // For arterial or Doppler tests with DSST or HSST
                                                // the Temp class is used. Otherwise CIP uses Light,
                                                // DSST uses DSST, HSST uses Temp, and anything else
                                                // uses BPMeasure.
                                                if ((device.CollectOpt.test == DTTestType.ArterialVascular || device.CollectOpt.test == DTTestType.DopplerVascular) && (device.CollectOpt.chBPType == (int)BpType1.DSST || device.CollectOpt.chBPType == (int)BpType1.HSST))
                                                {
                                                    class_id = (int)CalibrateParams.ClassId.Temp;
                                                }
                                                else if(device.CollectOpt.chBP > 0 && device.CollectOpt.chBPType == (int)BpType1.CIP)
                                                {
                                                    class_id = (int)CalibrateParams.ClassId.Light;
                                                }
                                                else if (device.CollectOpt.chBPType == (int)BpType1.DSST)
                                                {
                                                    class_id = (int)CalibrateParams.ClassId.DSST;
                                                }
                                                else if (device.CollectOpt.chBPType == (int)BpType1.HSST)
                                                {
                                                    class_id = (int)CalibrateParams.ClassId.Temp;
                                                }
                                                else
                                                {
                                                    class_id = (int)CalibrateParams.ClassId.BPMeasure;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When no BP channel is set in the collection options,
                                            // the BPMeasure class is the fallback.
                                            class_id = (int)CalibrateParams.ClassId.BPMeasure;
                                        }
                                    }
                                    else
                                    {
                                        // For example, cuff type 2 gives class 0x42 (66). Since
                                        // this path only runs for values of 0 or more, the byte
                                        // cast sees no negative number.
                                        class_id = (byte)(0x40 + bpDoMeasuerCuffType);
                                    }

                                    // In certification mode with BP_MANOMETERMODE set, byte 0 is
                                    // overwritten with 2 and the command goes to the Temp class,
                                    // whatever class_id was chosen. Any second and third bytes
                                    // stay as built, so a type-3 payload is sent as {2, 180, 167}.
                                    if (DTUtilsStatic.IsCertificationMode() > 0)
                                    {
                                        if(GetPropBool("REGKEY", "", "BP_MANOMETERMODE", null))
                                        {
                                            sbuf[0] = 2;
                                            await device.QHWConn.cmSetSensorValue(device.deviceID, (int)CalibrateParams.ClassId.Temp, sbuf);
                                        }
                                    else
                                    {
                                            await device.QHWConn.cmSetSensorValue(device.deviceID, class_id, sbuf);
                                    }

                                }
                                    else
                                    {
                                        await device.QHWConn.cmSetSensorValue(device.deviceID, class_id, sbuf);
                                    }

                                    // Both request fields are cleared after one send. Because 0 is
                                    // not negative, a later auto-measure command uses class 0x40
                                    // unless other code sets a negative cuff type again.
                                    bpDoMeasuerType = 0;
                                    bpDoMeasuerCuffType = 0;

                                    // A deadline 60 periods ahead (frequency × 60) is stored under
                                    // bp_measure. The event handling below uses it to decide
                                    // whether an event byte of 1 should send a reset.
                                    int indexBP = (int)(device.cg.frequency * 60.0);
                                    device.channels_info.last_update_index["bp_measure"] = (int)(device.DataSize + indexBP);
                                }

                                if (device.channels_info.channel["bp_sys"] != null)
                                {
                                    device.channels_info.channel["bp_sys"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp_sys"].frequency / device.cg.frequency) + 1);

                                    // The state and error bytes default to -1 when the frame is
                                    // missing or too short. They are stored every time this block
                                    // runs, even when the pressure values themselves are invalid.
                                    int state = -1;
                                    if (res > 0 && bdata != null && bdata.Count > 9)
                                    {
                                        state = bdata[9];
                                    }

                                    int bp_error = -1;
                                    if (res > 0 && bdata != null && bdata.Count > 10)
                                    {
                                        bp_error = bdata[10];
                                    }

                                    device.channels_info.last_value["bp_state"] = state;
                                    device.channels_info.last_value["bp_error"] = bp_error;

                                    // This outer check separates a failed or short reply (the else
                                    // path) from a received byte that is out of range. Both end up
                                    // marking the sample invalid and applying the same expiry
                                    // rule.
                                    if (res > 0 && bdata != null && bdata.Count > 3)
                                    {
                                        // Systolic and diastolic values must be above 30. A byte
                                        // can never exceed 255, so any value from 31 up is
                                        // accepted as a reading.
                                        if (bdata[3] > 30 && bdata[3] <= 255)
                                        {
                                            device.channels_info.channel["bp_sys"][(int)device.channels_info.channel["bp_sys"].SizeC - 1] = bdata[3];
                                            device.channels_info.channel["bp_sys"].status1 = 0;

                                            device.channels_info.last_value["bp_sys"] = bdata[3];

                                            device.channels_info.last_realdata_time["bp_sys"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.channel["bp_sys"].status1 = 1;

                                            // Pressure values expire on expire_time_bp, which is
                                            // separate from the SpO2 and general parameter limits.
                                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp_sys"]) > expire_time_bp)
                                            {
                                                device.channels_info.last_value["bp_sys"] = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp_sys"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp_sys"]) > expire_time_bp)
                                        {
                                            device.channels_info.last_value["bp_sys"] = 0;
                                        }
                                    }
                                }

                                if (device.channels_info.channel["bp_dia"] != null)
                                {
                                    device.channels_info.channel["bp_dia"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp_dia"].frequency / device.cg.frequency) + 1);

                                    if (res > 0 && bdata != null && bdata.Count > 4)
                                    {
                                        if (bdata[4] > 30 && bdata[4] <= 255)
                                        {
                                            device.channels_info.channel["bp_dia"][(int)device.channels_info.channel["bp_dia"].SizeC - 1] = bdata[4];
                                            device.channels_info.channel["bp_dia"].status1 = 0;

                                            device.channels_info.last_value["bp_dia"] = bdata[4];

                                            device.channels_info.last_realdata_time["bp_dia"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.channel["bp_dia"].status1 = 1;

                                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp_dia"]) > expire_time_bp)
                                            {
                                                device.channels_info.last_value["bp_dia"] = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp_dia"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp_dia"]) > expire_time_bp)
                                        {
                                            device.channels_info.last_value["bp_dia"] = 0;
                                        }
                                    }
                                }

                                // Cuff values only need to be nonzero, unlike the above-30 rule
                                // for sys and dia.
                                if (device.channels_info.channel["bp_cuff"] != null)
                                {
                                    device.channels_info.channel["bp_cuff"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp_cuff"].frequency / device.cg.frequency) + 1);

                                    if (res > 0 && bdata != null && bdata.Count > 5)
                                    {
                                        if (bdata[5] > 0 && bdata[5] <= 255)
                                        {
                                            device.channels_info.channel["bp_cuff"][(int)device.channels_info.channel["bp_cuff"].SizeC - 1] = bdata[5];
                                            device.channels_info.channel["bp_cuff"].status1 = 0;

                                            device.channels_info.last_value["bp_cuff"] = bdata[5];

                                            device.channels_info.last_realdata_time["bp_cuff"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            // An invalid cuff byte clears last_value at once and
                                            // writes a 0 sample, with no expiry grace period as
                                            // used for the pressures.
                                            device.channels_info.last_value["bp_cuff"] = 0;
                                            device.channels_info.channel["bp_cuff"][(int)device.channels_info.channel["bp_cuff"].SizeC - 1] = 0;
                                            device.channels_info.channel["bp_cuff"].status1 = 1;
                                        }
                                    }
                                    else
                                    {
                                        // When the reply is missing or short, the cuff sample is
                                        // zeroed and marked invalid, but last_value keeps its
                                        // previous value.
                                        device.channels_info.channel["bp_cuff"][(int)device.channels_info.channel["bp_cuff"].SizeC - 1] = 0;
                                        device.channels_info.channel["bp_cuff"].status1 = 1;
                                    }
                                }

                                // Second pressure set: sys, dia and cuff come from bytes 6, 7 and
                                // 8, and its state and error from bytes 11 and 12. The validity
                                // rules are the same as for set one.
                                if (device.channels_info.channel["bp2_sys"] != null)
                                {
                                    device.channels_info.channel["bp2_sys"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp2_sys"].frequency / device.cg.frequency) + 1);

                                    // Stored under bp2_state and bp2_error, with -1 when the frame
                                    // has no byte at 11 or 12.
                                    int state2 = -1;
                                    if (res > 0 && bdata != null && bdata.Count > 11)
                                    {
                                        state2 = bdata[11];
                                    }

                                    int bp_error2 = -1;
                                    if (res > 0 && bdata != null && bdata.Count > 12)
                                    {
                                        bp_error2 = bdata[12];
                                    }

                                    device.channels_info.last_value["bp2_state"] = state2;
                                    device.channels_info.last_value["bp2_error"] = bp_error2;

                                    if (res > 0 && bdata != null && bdata.Count > 6)
                                    {
                                        if (bdata[6] > 30 && bdata[6] <= 255)
                                        {
                                            device.channels_info.channel["bp2_sys"][(int)device.channels_info.channel["bp2_sys"].SizeC - 1] = bdata[6];
                                            device.channels_info.channel["bp2_sys"].status1 = 0;

                                            device.channels_info.last_value["bp2_sys"] = bdata[6];

                                            device.channels_info.last_realdata_time["bp2_sys"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.channel["bp2_sys"].status1 = 1;

                                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp2_sys"]) > expire_time_bp)
                                            {
                                                device.channels_info.last_value["bp2_sys"] = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp2_sys"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp2_sys"]) > expire_time_bp)
                                        {
                                            device.channels_info.last_value["bp2_sys"] = 0;
                                        }
                                    }
                                }

                                if (device.channels_info.channel["bp2_dia"] != null)
                                {
                                    device.channels_info.channel["bp2_dia"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp2_dia"].frequency / device.cg.frequency) + 1);

                                    if (res > 0 && bdata != null && bdata.Count > 7)
                                    {
                                        if (bdata[7] > 30 && bdata[7] <= 255)
                                        {
                                            device.channels_info.channel["bp2_dia"][(int)device.channels_info.channel["bp2_dia"].SizeC - 1] = bdata[7];
                                            device.channels_info.channel["bp2_dia"].status1 = 0;

                                            device.channels_info.last_value["bp2_dia"] = bdata[7];

                                            device.channels_info.last_realdata_time["bp2_dia"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.channel["bp2_dia"].status1 = 1;

                                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp2_dia"]) > expire_time_bp)
                                            {
                                                device.channels_info.last_value["bp2_dia"] = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp2_dia"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp2_dia"]) > expire_time_bp)
                                        {
                                            device.channels_info.last_value["bp2_dia"] = 0;
                                        }
                                    }
                                }

                                if (device.channels_info.channel["bp2_cuff"] != null)
                                {
                                    device.channels_info.channel["bp2_cuff"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp2_cuff"].frequency / device.cg.frequency) + 1);

                                    if (res > 0 && bdata != null && bdata.Count > 8)
                                    {
                                        if (bdata[8] > 0 && bdata[8] <= 255)
                                        {
                                            device.channels_info.channel["bp2_cuff"][(int)device.channels_info.channel["bp2_cuff"].SizeC - 1] = bdata[8];
                                            device.channels_info.channel["bp2_cuff"].status1 = 0;

                                            device.channels_info.last_value["bp2_cuff"] = bdata[8];

                                            device.channels_info.last_realdata_time["bp2_cuff"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.last_value["bp2_cuff"] = 0;
                                            device.channels_info.channel["bp2_cuff"][(int)device.channels_info.channel["bp2_cuff"].SizeC - 1] = 0;
                                            device.channels_info.channel["bp2_cuff"].status1 = 1;
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp2_cuff"][(int)device.channels_info.channel["bp2_cuff"].SizeC - 1] = 0;
                                        device.channels_info.channel["bp2_cuff"].status1 = 1;
                                    }
                                }

                                // Third pressure set: values come from bytes 13, 14 and 15, and
                                // its state and error from bytes 16 and 17.
                                if (device.channels_info.channel["bp3_sys"] != null)
                                {
                                    device.channels_info.channel["bp3_sys"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp3_sys"].frequency / device.cg.frequency) + 1);

                                    int state3 = -1;
                                    if (res > 0 && bdata != null && bdata.Count > 16)
                                    {
                                        state3 = bdata[16];
                                    }

                                    int bp_error3 = -1;
                                    if (res > 0 && bdata != null && bdata.Count > 17)
                                    {
                                        bp_error3 = bdata[17];
                                    }

                                    device.channels_info.last_value["bp3_state"] = state3;
                                    device.channels_info.last_value["bp3_error"] = bp_error3;

                                    if (res > 0 && bdata != null && bdata.Count > 13)
                                    {
                                        if (bdata[13] > 30 && bdata[13] <= 255)
                                        {
                                            device.channels_info.channel["bp3_sys"][(int)device.channels_info.channel["bp3_sys"].SizeC - 1] = bdata[13];
                                            device.channels_info.channel["bp3_sys"].status1 = 0;

                                            device.channels_info.last_value["bp3_sys"] = bdata[13];

                                            device.channels_info.last_realdata_time["bp3_sys"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.channel["bp3_sys"].status1 = 1;

                                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp3_sys"]) > expire_time_bp)
                                            {
                                                device.channels_info.last_value["bp3_sys"] = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp3_sys"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp3_sys"]) > expire_time_bp)
                                        {
                                            device.channels_info.last_value["bp3_sys"] = 0;
                                        }
                                    }
                                }

                                if (device.channels_info.channel["bp3_dia"] != null)
                                {
                                    device.channels_info.channel["bp3_dia"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp3_dia"].frequency / device.cg.frequency) + 1);

                                    if (res > 0 && bdata != null && bdata.Count > 14)
                                    {
                                        if (bdata[14] > 30 && bdata[14] <= 255)
                                        {
                                            device.channels_info.channel["bp3_dia"][(int)device.channels_info.channel["bp3_dia"].SizeC - 1] = bdata[14];
                                            device.channels_info.channel["bp3_dia"].status1 = 0;

                                            device.channels_info.last_value["bp3_dia"] = bdata[14];

                                            device.channels_info.last_realdata_time["bp3_dia"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.channel["bp3_dia"].status1 = 1;

                                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp3_dia"]) > expire_time_bp)
                                            {
                                                device.channels_info.last_value["bp3_dia"] = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp3_dia"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp3_dia"]) > expire_time_bp)
                                        {
                                            device.channels_info.last_value["bp3_dia"] = 0;
                                        }
                                    }
                                }

                                if (device.channels_info.channel["bp3_cuff"] != null)
                                {
                                    device.channels_info.channel["bp3_cuff"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp3_cuff"].frequency / device.cg.frequency) + 1);

                                    if (res > 0 && bdata != null && bdata.Count > 15)
                                    {
                                        if (bdata[15] > 0 && bdata[15] <= 255)
                                        {
                                            device.channels_info.channel["bp3_cuff"][(int)device.channels_info.channel["bp3_cuff"].SizeC - 1] = bdata[15];
                                            device.channels_info.channel["bp3_cuff"].status1 = 0;

                                            device.channels_info.last_value["bp3_cuff"] = bdata[15];

                                            device.channels_info.last_realdata_time["bp3_cuff"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.last_value["bp3_cuff"] = 0;
                                            device.channels_info.channel["bp3_cuff"][(int)device.channels_info.channel["bp3_cuff"].SizeC - 1] = 0;
                                            device.channels_info.channel["bp3_cuff"].status1 = 1;
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp3_cuff"][(int)device.channels_info.channel["bp3_cuff"].SizeC - 1] = 0;
                                        device.channels_info.channel["bp3_cuff"].status1 = 1;
                                    }
                                }

                                // Fourth pressure set: values come from bytes 18, 19 and 20, and
                                // its state and error from bytes 21 and 22. The state/error pair
                                // of set four extends the frame to 23 bytes.
                                if (device.channels_info.channel["bp4_sys"] != null)
                                {
                                    device.channels_info.channel["bp4_sys"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp4_sys"].frequency / device.cg.frequency) + 1);

                                    int state4 = -1;
                                    if (res > 0 && bdata != null && bdata.Count > 21)
                                    {
                                        state4 = bdata[21];
                                    }

                                    int bp_error4 = -1;
                                    if (res > 0 && bdata != null && bdata.Count > 22)
                                    {
                                        bp_error4 = bdata[22];
                                    }

                                    device.channels_info.last_value["bp4_state"] = state4;
                                    device.channels_info.last_value["bp4_error"] = bp_error4;

                                    if (res > 0 && bdata != null && bdata.Count > 18)
                                    {
                                        if (bdata[18] > 30 && bdata[18] <= 255)
                                        {
                                            device.channels_info.channel["bp4_sys"][(int)device.channels_info.channel["bp4_sys"].SizeC - 1] = bdata[18];
                                            device.channels_info.channel["bp4_sys"].status1 = 0;

                                            device.channels_info.last_value["bp4_sys"] = bdata[18];

                                            device.channels_info.last_realdata_time["bp4_sys"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.channel["bp4_sys"].status1 = 1;

                                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp4_sys"]) > expire_time_bp)
                                            {
                                                device.channels_info.last_value["bp4_sys"] = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp4_sys"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp4_sys"]) > expire_time_bp)
                                        {
                                            device.channels_info.last_value["bp4_sys"] = 0;
                                        }
                                    }
                                }

                                if (device.channels_info.channel["bp4_dia"] != null)
                                {
                                    device.channels_info.channel["bp4_dia"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp4_dia"].frequency / device.cg.frequency) + 1);

                                    if (res > 0 && bdata != null && bdata.Count > 19)
                                    {
                                        if (bdata[19] > 30 && bdata[19] <= 255)
                                        {
                                            device.channels_info.channel["bp4_dia"][(int)device.channels_info.channel["bp4_dia"].SizeC - 1] = bdata[19];
                                            device.channels_info.channel["bp4_dia"].status1 = 0;

                                            device.channels_info.last_value["bp4_dia"] = bdata[19];

                                            device.channels_info.last_realdata_time["bp4_dia"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.channel["bp4_dia"].status1 = 1;

                                            if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp4_dia"]) > expire_time_bp)
                                            {
                                                device.channels_info.last_value["bp4_dia"] = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp4_dia"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp4_dia"]) > expire_time_bp)
                                        {
                                            device.channels_info.last_value["bp4_dia"] = 0;
                                        }
                                    }
                                }

                                if (device.channels_info.channel["bp4_cuff"] != null)
                                {
                                    device.channels_info.channel["bp4_cuff"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp4_cuff"].frequency / device.cg.frequency) + 1);

                                    if (res > 0 && bdata != null && bdata.Count > 20)
                                    {
                                        if (bdata[20] > 0 && bdata[20] <= 255)
                                        {
                                            device.channels_info.channel["bp4_cuff"][(int)device.channels_info.channel["bp4_cuff"].SizeC - 1] = bdata[20];
                                            device.channels_info.channel["bp4_cuff"].status1 = 0;

                                            device.channels_info.last_value["bp4_cuff"] = bdata[20];

                                            device.channels_info.last_realdata_time["bp4_cuff"] = DSDateTime.NowTicks();
                                        }
                                        else
                                        {
                                            device.channels_info.last_value["bp4_cuff"] = 0;
                                            device.channels_info.channel["bp4_cuff"][(int)device.channels_info.channel["bp4_cuff"].SizeC - 1] = 0;
                                            device.channels_info.channel["bp4_cuff"].status1 = 1;
                                        }
                                    }
                                    else
                                    {
                                        device.channels_info.channel["bp4_cuff"][(int)device.channels_info.channel["bp4_cuff"].SizeC - 1] = 0;
                                        device.channels_info.channel["bp4_cuff"].status1 = 1;
                                    }
                                }

                                // A single advance of the shared bp index covers the measurement
                                // trigger and all four pressure sets. The next BP command or parse
                                // waits until DataSize passes this point.
                                device.channels_info.last_update_index["bp"] = (int)(device.DataSize + sartIndex);
                            }
                        }

                        // The event channel has its own gate and index in this branch. It reads
                        // byte 0 of the same frame.
                        if (device.channels_info.channel["event"] != null && device.channels_info.last_update_index["event"] < device.DataSize)
                        {
                            if (device.channels_info.channel["event"] != null)
                            {
                                device.channels_info.channel["event"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["event"].frequency / device.cg.frequency) + 1);

                                // Any nonzero byte 0 counts as an event. A zero byte, or a failed
                                // or empty reply, stores sample 0 with status1 = 1.
                                if (res > 0 && bdata != null && bdata.Count > 0 && bdata[0] > 0 && bdata[0] <= 255)
                                {
                                    // An event value of 1 that arrives while the bp_measure
                                    // deadline is still ahead of DataSize sends a Reset command
                                    // with the payload {0}. In other words, within 60 periods of a
                                    // measurement trigger an event of 1 resets the device.
                                    if (bdata[0] == 1 && device.channels_info.last_update_index["bp_measure"] > 0 && device.channels_info.last_update_index["bp_measure"] > device.DataSize)
                                    {
                                        byte[] arr = new byte[] { 0 };
                                        await device.QHWConn.cmSetSensorValue(device.deviceID, (int)CalibrateParams.ClassId.Reset, arr);

                                        // Setting -1 disarms the reset, so later event bytes of 1
                                        // send nothing until another measurement trigger sets a
                                        // new deadline.
                                        device.channels_info.last_update_index["bp_measure"] = -1;
                                    }

                                    // The raw event byte is stored as the sample, including a 1
                                    // that just caused a reset.
                                    device.channels_info.channel["event"][(int)device.channels_info.channel["event"].SizeC - 1] = bdata[0];
                                    device.channels_info.channel["event"].status1 = 0;
                                }
                                else
                                {
                                    device.channels_info.channel["event"][(int)device.channels_info.channel["event"].SizeC - 1] = 0;
                                    device.channels_info.channel["event"].status1 = 1;
                                }
                            }

                            device.channels_info.last_update_index["event"] = (int)(device.DataSize + sartIndex);
                        }
                    }
                }
#endregion
#region "DTHWType.HW7T"      bp_sys,bp_dia,bp_cuff ...
                else if (device.DeviceType == DTHWType.HW7T)
                {
                    // The HW7T branch handles only the first pressure set (sys, dia and cuff),
                    // gated by the shared bp index.
                    if ((device.channels_info.channel["bp_sys"] != null || device.channels_info.channel["bp_dia"] != null) && device.channels_info.last_update_index["bp"] < device.DataSize)
                    {
                        // The frame is read before any measurement command is sent, so this
                        // cycle's values describe the state from before the trigger.
                        IList<byte> bdata;
                        (res, bdata, _, _, _) = await device.QHWConn.cmGetSensorValue(device.deviceID, 48, 0, 5);

                        // A two-period lead (frequency × 2), longer than the one-period lead used
                        // by HW10A and HW10C.
                        int sartIndex = (int)(device.cg.frequency * 2.0);

                        // The payload is built exactly as in the HW10 branch: type 4 falls back
                        // without pvr, and the high bit is added under certification mode or when
                        // BP_InflationMode is false.
                        if (BPAutoMeasure || bpDoMeasuerType > 0)
                        {
                            byte[] tbuf = new byte[1];

                            if (bpDoMeasuerType == 4 && device.channels_info.channel["pvr"] == null)
                            {
                                bpDoMeasuerType = 1;
                            }

                            if (bpDoMeasuerType == 4)
                            {
                                tbuf = new byte[3];
                                tbuf[0] = 3;
                                tbuf[1] = 15;
                                tbuf[2] = 117;

                                if (DTUtilsStatic.IsCertificationMode() > 0 || !GetPropBool("REGKEY", "", "BP_InflationMode", null))
                                {
                                    tbuf[0] = 131;
                                }
                            }
                            else if (bpDoMeasuerType == 3)
                            {
                                tbuf = new byte[3];
                                tbuf[0] = 3;
                                tbuf[1] = 180;
                                tbuf[2] = 167;
                            }
                            else if (bpDoMeasuerType == 2)
                            {
                                tbuf[0] = 0;
                            }
                            else
                            {
                                tbuf[0] = 1;
                                if (bpDoMeasuerType != 5)
                                {
                                    if (DTUtilsStatic.IsCertificationMode() > 0 || !GetPropBool("REGKEY", "", "BP_InflationMode", null))
                                    {
                                        tbuf[0] = (byte)(128 * 1 + 1);
                                    }
                                }
                            }

                            byte class_id = 0;
                            // Class selection differs from the HW10 branch. Arterial or Doppler
                            // tests pick Temp whatever the BP type, DSST, HSST and CIP also pick
                            // Temp, and everything else picks BPMeasure.
                            if (bpDoMeasuerCuffType < 0)
                            {
                                if (device.CollectOpt.test == DTTestType.ArterialVascular || device.CollectOpt.test == DTTestType.DopplerVascular ||
                                    (device.CollectOpt.chBP > 0 && (device.CollectOpt.chBPType == (int)BpType1.DSST || device.CollectOpt.chBPType == (int)BpType1.HSST)))
                                {
                                    class_id = (int)CalibrateParams.ClassId.Temp;
                                }
                                else if (device.CollectOpt.chBP > 0 && device.CollectOpt.chBPType == (int)BpType1.CIP)
                                {
                                    class_id = (int)CalibrateParams.ClassId.Temp;
                                }
                                else
                                {
                                    class_id = (int)CalibrateParams.ClassId.BPMeasure;
                                }
                            }
                            else
                            {
                                // A zero or positive cuff type addresses 0x40 + cuff type, as in
                                // the HW10 branch. For example, 1 gives 0x41.
                                class_id = (byte)(0x40 + bpDoMeasuerCuffType);
                            }

                            // The manometer override works as before: byte 0 becomes 2 and the
                            // command goes to Temp whatever class_id was chosen.
                            if (DTUtilsStatic.IsCertificationMode() > 0)
                            {
                                if (GetPropBool("REGKEY", "", "BP_MANOMETERMODE", null))
                                {
                                    tbuf[0] = 2;
                                    await device.QHWConn.cmSetSensorValue(device.deviceID, (int)CalibrateParams.ClassId.Temp, tbuf);
                                }
                                else
                                {
                                    await device.QHWConn.cmSetSensorValue(device.deviceID, class_id, tbuf);
                                }

                            }
                            else
                            {
                                await device.QHWConn.cmSetSensorValue(device.deviceID, class_id, tbuf);
                            }

                            // Resetting the request fields here has the same effect as in the HW10
                            // branch: later auto-measure commands use class 0x40.
                            bpDoMeasuerType = 0;
                            bpDoMeasuerCuffType = 0;

                            // Sets the 60-period bp_measure deadline. No event handling in this
                            // branch reads it.
                            int indexBP = (int)(device.cg.frequency * 60.0);
                            device.channels_info.last_update_index["bp_measure"] = (int)(device.DataSize + indexBP);
                        }

                        if (device.channels_info.channel["bp_sys"] != null)
                        {
                            device.channels_info.channel["bp_sys"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp_sys"].frequency / device.cg.frequency) + 1);

                            // State and error are taken from bytes 9 and 10 of the frame, with -1
                            // when they are missing.
                            int state = -1;
                            if (res > 0 && bdata != null && bdata.Count > 9)
                            {
                                state = bdata[9];
                            }

                            int bp_error = -1;
                            if (res > 0 && bdata != null && bdata.Count > 10)
                            {
                                bp_error = bdata[10];
                            }

                            device.channels_info.last_value["bp_state"] = state;
                            device.channels_info.last_value["bp_error"] = bp_error;

                            // Same above-30 rule and expire_time_bp expiry for systolic as in the
                            // HW10 branch.
                            if (res > 0 && bdata != null && bdata.Count > 3)
                            {
                                if (bdata[3] > 30 && bdata[3] <= 255)
                                {
                                    device.channels_info.channel["bp_sys"][(int)device.channels_info.channel["bp_sys"].SizeC - 1] = bdata[3];
                                    device.channels_info.channel["bp_sys"].status1 = 0;

                                    device.channels_info.last_value["bp_sys"] = bdata[3];

                                    device.channels_info.last_realdata_time["bp_sys"] = DSDateTime.NowTicks();
                                }
                                else
                                {
                                    device.channels_info.channel["bp_sys"].status1 = 1;

                                    if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp_sys"]) > expire_time_bp)
                                    {
                                        device.channels_info.last_value["bp_sys"] = 0;
                                    }
                                }
                            }
                            else
                            {
                                device.channels_info.channel["bp_sys"].status1 = 1;

                                if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp_sys"]) > expire_time_bp)
                                {
                                    device.channels_info.last_value["bp_sys"] = 0;
                                }
                            }
                        }

                        // Diastolic comes from byte 4, with the same rules as systolic.
                        if (device.channels_info.channel["bp_dia"] != null)
                        {
                            device.channels_info.channel["bp_dia"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp_dia"].frequency / device.cg.frequency) + 1);

                            if (res > 0 && bdata != null && bdata.Count > 4)
                            {
                                if (bdata[4] > 30 && bdata[4] <= 255)
                                {
                                    device.channels_info.channel["bp_dia"][(int)device.channels_info.channel["bp_dia"].SizeC - 1] = bdata[4];
                                    device.channels_info.channel["bp_dia"].status1 = 0;

                                    device.channels_info.last_value["bp_dia"] = bdata[4];

                                    device.channels_info.last_realdata_time["bp_dia"] = DSDateTime.NowTicks();
                                }
                                else
                                {
                                    device.channels_info.channel["bp_dia"].status1 = 1;

                                    if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp_dia"]) > expire_time_bp)
                                    {
                                        device.channels_info.last_value["bp_dia"] = 0;
                                    }
                                }
                            }
                            else
                            {
                                device.channels_info.channel["bp_dia"].status1 = 1;

                                if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["bp_dia"]) > expire_time_bp)
                                {
                                    device.channels_info.last_value["bp_dia"] = 0;
                                }
                            }
                        }

                        // Cuff comes from byte 5. An invalid byte zeroes last_value at once, while
                        // a failed read leaves last_value unchanged.
                        if (device.channels_info.channel["bp_cuff"] != null)
                        {
                            device.channels_info.channel["bp_cuff"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["bp_cuff"].frequency / device.cg.frequency) + 1);

                            if (res > 0 && bdata != null && bdata.Count > 5)
                            {
                                if (bdata[5] > 0 && bdata[5] <= 255)
                                {
                                    device.channels_info.channel["bp_cuff"][(int)device.channels_info.channel["bp_cuff"].SizeC - 1] = bdata[5];
                                    device.channels_info.channel["bp_cuff"].status1 = 0;

                                    device.channels_info.last_value["bp_cuff"] = bdata[5];

                                    device.channels_info.last_realdata_time["bp_cuff"] = DSDateTime.NowTicks();
                                }
                                else
                                {
                                    device.channels_info.last_value["bp_cuff"] = 0;
                                    device.channels_info.channel["bp_cuff"][(int)device.channels_info.channel["bp_cuff"].SizeC - 1] = 0;
                                    device.channels_info.channel["bp_cuff"].status1 = 1;
                                }
                            }
                            else
                            {
                                device.channels_info.channel["bp_cuff"][(int)device.channels_info.channel["bp_cuff"].SizeC - 1] = 0;
                                device.channels_info.channel["bp_cuff"].status1 = 1;
                            }
                        }

                        // The index is advanced once, after the optional command and all three
                        // channels, so the next BP cycle starts two periods past the current
                        // DataSize.
                        device.channels_info.last_update_index["bp"] = (int)(device.DataSize + sartIndex);
                    }
                }
#endregion
#region "HW9E(DTCollectOptions.chSPO2==2 or DTCollectOptions.chSPO2==3)"        spo2, spo2_2
                else if (device.CollectOpt.chSPO2 == (int)SPO2Type.DreamInsight || device.CollectOpt.chSPO2 == (int)SPO2Type.ISANS)
                {
                    // This last branch is reached when none of the device-type branches matched
                    // and chSPO2 is DreamInsight or ISANS. It reads spo2 and spo2_2 with separate
                    // requests on a shared spo2 index.
                    if (device.DeviceType != DTHWType.HW7T && device.DeviceType != DTHWType.HW10A && device.DeviceType != DTHWType.HW10C)
                    {
                        if (device.channels_info.channel["spo2"] != null || device.channels_info.channel["spo2_2"] != null)
                        {
                            if (device.channels_info.last_update_index["spo2"] < device.DataSize)
                            {

                                // This value is only a placeholder; the real four-period lead is
                                // set after the reads and the transmit.
                                int sartIndex = 0;

                                int spo2 = 0;
                                int spo2_2 = 0;

                                if (device.channels_info.channel["spo2"] != null)
                                {

                                    // Sensor id 1 feeds spo2. As in the first branch, the reply
                                    // must be exactly one byte in 1..100.
                                    IList<byte> spo2Val = null;
                                    (res, spo2Val, _, _, _) = await device.QHWConn.cmGetSensorValue(device.deviceID, 1, 0, 5);

                                    device.channels_info.channel["spo2"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["spo2"].frequency / device.cg.frequency) + 1);

                                    if (res > 0 && spo2Val != null && spo2Val.Count == 1 && spo2Val[0] > 0 && spo2Val[0] <= 100)
                                    {
                                        spo2 = SpO2Correct(spo2Val[0]);

                                        device.channels_info.channel["spo2"][(int)device.channels_info.channel["spo2"].SizeC - 1] = spo2;
                                        device.channels_info.channel["spo2"].status1 = 0;

                                        device.channels_info.last_value["spo2"] = spo2;

                                        device.channels_info.last_realdata_time["spo2"] = DSDateTime.NowTicks();
                                    }
                                    else
                                    {
                                        device.channels_info.channel["spo2"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["spo2"]) > expire_time_spo2)
                                        {
                                            device.channels_info.last_value["spo2"] = 0;
                                        }
                                    }
                                }

                                if (device.channels_info.channel["spo2_2"] != null)
                                {

                                    // Sensor id 2 feeds spo2_2 with the same rules. Its result is
                                    // stored but not forwarded to the transmitter.
                                    IList<byte> spo2ValII = null;
                                    (res, spo2ValII, _, _, _) = await device.QHWConn.cmGetSensorValue(device.deviceID, 2, 0, 5);

                                    device.channels_info.channel["spo2_2"].SetSizeC((int)((device.kksize - 1) * device.channels_info.channel["spo2_2"].frequency / device.cg.frequency) + 1);

                                    if (res > 0 && spo2ValII != null && spo2ValII.Count == 1 && spo2ValII[0] > 0 && spo2ValII[0] <= 100)
                                    {
                                        spo2_2 = SpO2Correct(spo2ValII[0]);

                                        device.channels_info.channel["spo2_2"][(int)device.channels_info.channel["spo2_2"].SizeC - 1] = spo2_2;
                                        device.channels_info.channel["spo2_2"].status1 = 0;

                                        device.channels_info.last_value["spo2_2"] = spo2_2;

                                        device.channels_info.last_realdata_time["spo2_2"] = DSDateTime.NowTicks();
                                    }
                                    else
                                    {
                                        device.channels_info.channel["spo2_2"].status1 = 1;

                                        if (DTUtilsStatic.IsCertificationMode() > 0 || current_sec - DSDateTime.GetTimeSpanSeconds(device.channels_info.last_realdata_time["spo2_2"]) > expire_time_spo2)
                                        {
                                            device.channels_info.last_value["spo2_2"] = 0;
                                        }
                                    }
                                }

                                // The packets from this branch carry only spo2, with temperature
                                // fixed at 0. spo2 is 0 when its read failed or its channel is
                                // missing.
                                if (device.qhwTransmitter != null && device.qhwTransmitter.cg1.channelgroup_id == 1)
                                {
                                    if (device.qhwTransmitter.cg1.channelgroup_type == 35)
                                    {
                                        device.qhwTransmitter.SendData23Sync(device.deviceID,
                                            device.qhwTransmitter.cg1.pk_number++,
                                            device.qhwTransmitter.cg1.channelgroup_id,
                                            0,
                                            spo2,
                                            0,
                                            0,
                                            eventt);
                                    }

                                    if (device.qhwTransmitter.cg1.channelgroup_type == 36)
                                    {
                                        device.qhwTransmitter.SendData24Sync(device.deviceID,
                                            device.qhwTransmitter.cg1.pk_number++,
                                            device.qhwTransmitter.cg1.channelgroup_id,
                                            0,
                                            spo2,
                                            0,
                                            0,
                                            eventt,
                                            accX,
                                            accY,
                                            accZ,
                                            gpsLatt,
                                            gpsLong,
                                            elevation,
                                            speed);
                                    }

                                    if (device.qhwTransmitter.cg1.channelgroup_type == 37)
                                    {
                                        device.qhwTransmitter.SendData23Sync(device.deviceID,
                                            device.qhwTransmitter.cg1.pk_number++,
                                            device.qhwTransmitter.cg1.channelgroup_id,
                                            0,
                                            spo2,
                                            0,
                                            0,
                                            eventt);

                                    }
                                }

                                // A four-period lead. For example, frequency 250 delays the next
                                // poll until DataSize has grown by 1000.
                                sartIndex = (int)(device.cg.frequency * 4.0);
                                device.channels_info.last_update_index["spo2"] = (int)(device.DataSize + sartIndex);
                            }
                        }
                    }
                }
#endregion
            }

            // Reached after any branch, or when no branch matched, so 1 only means the kksize
            // guard passed; it does not mean that any read succeeded.
            return 1;
        }



    }
}
