/*
 * Reads one frame from a multi-channel acquisition device's socket connection and, when the frame
 * carries auto-collected data, spreads its samples over the channels of a signal. UpdateDevice
 * takes the device lock, pulls a frame, tracks stream errors, and hands auto-data frames to
 * DecodePackages. DecodePackages works out how many leading status bytes the package holds. It
 * writes per-channel status1 flags from them, records a latency reading, and then feeds each
 * fixed-size sample frame that follows to DecodePackage. Both methods return a status code:
 * negative or zero on failure, positive when the frame was handled.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.DA.Common.ProtocolWorker;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    // 新版提取 hwmulti connect 的数据个数 取数据 和解析的方法
    public partial class DTHWMultiQSocketConnect : DTHWMultiConnectBase2
    {
        /// <summary>
        /// Reports the package id through sequenceBr and the decoded size through dataSize; both
        /// stay -1 unless the auto-data path reaches that far. It returns -1 when no read is
        /// possible, and otherwise the socket or decode status, 20 for a command-10 frame, or 1.
        /// </summary>
        public int UpdateDevice(DTHWMultiQSocketDevice device, DTSignal sig, out long sequenceBr, out long dataSize)
        {
            dataSize = -1;
            sequenceBr = -1;
            // This first check runs without the lock, so a device already marked busy, or a zero
            // count on _locker, is skipped at once instead of waiting.
            if (device.qhwSocket == null || device.Conn == null || device.IsConnectionLocked > 0 ||_locker.CurrentCount == 0)
            {
                return -1;
            }

            byte channelGroupIndex = 0;
            int status;
            DTQHWDataFrame frame;
            lock (device)
            {
                // The counter marks the device as busy so that other callers taking the unlocked
                // check above back off while a frame is being read.
                device.IsConnectionLocked++;

                // The check is repeated under the lock because the socket or connection may have
                // changed. A read is only tried when more than 8 bytes are waiting, and the
                // counter must be lowered on this exit path as well.
                if (device.qhwSocket == null || device.Conn == null || !device.ConnDevice.IsConnected() || device.Conn.GetAvailableBytesToRead(device.ConnDevice) <= 8)
                {
                    device.IsConnectionLocked--;

                    return -1;
                }

                (status, frame) = device.qhwSocket.cmSendReceiveFrame(null, 0);

                device.IsConnectionLocked--;
            }


            // These two codes count as stream errors. After more than 200 in a row the input
            // buffer is cleared so reading can start again from fresh data, and the code itself is
            // returned.
            if ((status == -214) || (status == -6214))
            {
                device.stream_error++;
                if (device.stream_error > 200)
                {
                    device.qhwSocket.ClearInputBuffer();
                    device.stream_error = 0;
                }

                return status;
            }

            // Any positive status ends a run of stream errors.
            if (status > 0)
            {
                device.stream_error = 0;
            }

            // A positive status with no frame is passed back unchanged.
            if (status <= 0 || frame == null)
            {
                return status;
            }
            else
            {
                // Command 9 carries auto-collected data; command 10 is answered with 20 so the
                // caller can tell it apart from the plain success value 1.
                if (frame.cmd == 9)
                {
                    var data = device.qhwSocket.cmCollectAutoDataTake(frame);
                    if (data.status <= 0)
                    {
                        return data.status;
                    }

                    // The group index passed to the decoder is the same value as the group ID
                    // taken from the package.
                    channelGroupIndex = data.channelGroupID;
                    double frequency = DTQHWProtocol.GetFrequencyValueFromType(data.frequencyType);
                    var bits = ((byte)(DTQHWProtocol.GetBitsValueFromType(data.bitsType, out DSDataType data_type)));
                    sequenceBr = data.pck_id;

                    // DecodePackages returns only -1 or 1, so a failed decode comes back as -1.
                    var countUpdate = DecodePackages(device, sig, out dataSize, channelGroupIndex, data.channelGroupID, data.channelGroupType, data.pck_type, frequency, bits, data_type, data.pck_size, data.timestamp, data.pck_id, data.pck_data);
                    if (countUpdate <= 0)
                    {
                        return countUpdate;
                    }
                }
                else

                if (frame.cmd == 10)
                {
                    return 20;                    
                }
                else
                {
                    return 1;
                }
            }

            return 1;
        }

        /// <summary>
        /// Returns -1 for empty data or an unusable group layout, and otherwise returns 1,
        /// including for package types above 5, which decode nothing. dataSize is only set inside
        /// DecodePackage and so stays -1 when no sample frame is decoded.
        /// </summary>
        public int DecodePackages(DTHWMultiQSocketDevice device, DTSignal sig, out long dataSize, byte channelGroupIndex, byte channelGroupID, uint channelGroupType, int package_type, double frequency, byte bits, DSDataType data_type, int pck_size, long timestamp, long pck_id, IList<byte> data)
        {
            dataSize = -1;
            if (data == null || data.Count <= 0)
            {
                return -1;
            }

            // This call fills in the expected layout for the group: channel count, bits, package
            // size and type, sample count and the byte length of one sample frame. It also
            // overwrites channelGroupType with the resolved type.
            DTQHWProtocol.GetChannelGroupInfo((int)channelGroupType, frequency, bits, data_type, DTHWType.ServerQSocket, out byte channelsCount, out channelGroupType, out byte groupSingleBits, out int groupSinglePackageSize, out byte realPackageType, out int groupSingleDataCount, out int groupSingleFrameCheck);
            if (groupSingleFrameCheck <= 0)
            {
                return -1;
            }
            // When the received size or type differs from the expected layout, the sample count is
            // worked out again from the received size, less the status bytes that this package
            // type puts first.
            if ((groupSinglePackageSize != pck_size) || (realPackageType != package_type))
            {
                int groupSignalStatusSize = 0;
                // Type 1 uses one status byte per channel.
                if (package_type == 1)
                {
                    groupSignalStatusSize = channelsCount;
                }
                else
                if (package_type == 2)
                {
                    // Type 2 packs the first two channels into one byte and any others into a
                    // second byte.
                    if (channelsCount < 3)
                    {
                        groupSignalStatusSize = 1;
                    }
                    else
                    {
                        groupSignalStatusSize = 2;
                    }
                }
                else
                if (package_type == 3)
                {
                    // Type 3 uses one bit per channel. For 10 channels that is 10/8+1 = 2 bytes.
                    // For 16 channels it is 3, lowered to 2, but the decrement only happens for
                    // the listed counts up to 64.
                    groupSignalStatusSize = channelsCount / 8 + 1;
                    switch (channelsCount)
                    {
                        case 8:
                        case 16:
                        case 24:
                        case 32:
                        case 40:
                        case 48:
                        case 56:
                        case 64:
                            groupSignalStatusSize--;
                            break;

                        default: break;
                    }
                }
                else
                if ((package_type == 4) || (package_type == 5)) // 电压或电流
                {
                    // Types 4 and 5 use two bits per channel. For 6 channels that is 12/8+1 = 2
                    // bytes, and for 8 channels 16/8+1 = 3, lowered to 2 because 8 % 4 == 0.
                    groupSignalStatusSize = channelsCount * 2 / 8 + 1;
                    switch (channelsCount % 4)
                    {
                        case 0:
                            groupSignalStatusSize--;
                            break;

                        default: break;
                    }
                }

                // The header length found above only feeds this count; the decoding below works
                // its own status_count out again.
                groupSingleDataCount = (pck_size - groupSignalStatusSize) / groupSingleFrameCheck;
            }

            if (package_type == 0 ||
                package_type == 1 ||
                package_type == 2 ||
                package_type == 3 ||
                package_type == 4 ||
                package_type == 5)

            {
                // Type 0 has no status bytes, so sample frames start at offset 0.
                int status_count = 0; // 开关

                if (package_type == 1)
                {
                    status_count = channelsCount;

                    if (data.Count >= status_count)
                    {
                        // 设置通道检波
                        int ch = 0;
                        // Status bytes go, in signal order, to channels whose group matches this
                        // package's group. Each nonzero byte sets status1 to 1, and the loop stops
                        // once channelsCount channels have been filled.
                        for (int i = 0; i < sig.Size; i++)
                        {
                            DTChannel item = sig.GetChannel(i);
                            if (item != null && item.group == channelGroupID)
                            {
                                if (data[ch] > 0)
                                {
                                    item.status1 = 1;
                                }
                                else
                                {
                                    item.status1 = 0;
                                }

                                ch++;
                            }

                            if (ch >= channelsCount)
                            {
                                break;
                            }
                        }
                    }
                }

                // Type 2 writes status only when the group ID is 0, and it addresses channels by
                // position 0, 1, 2 rather than by group.
                if (package_type == 2)
                {
                    if (channelsCount >= 3)
                    {
                        status_count = 2;

                        if (channelGroupID == 0)
                        {
                            if (data.Count >= status_count)
                            {
                                if (sig.Size >= channelsCount)
                                {
                                    // Bits 0 and 1 of the first byte belong to channels 0 and 1.
                                    for (int i = 0; i < 2; ++i)
                                    {
                                        byte value = (byte)(0x01 & (data[0] >> i));
                                        int ch = i;
                                        if (ch < sig.Size)
                                        {
                                            if (value > 0) { sig.GetChannel(ch).status1 = 1; } else { sig.GetChannel(ch).status1 = 0; }
                                        }
                                    }

                                    // Bit i of the second byte belongs to channel i + 2.
                                    for (int i = 0; i < (channelsCount - 2); ++i)
                                    {
                                        byte value = (byte)(0x01 & (data[1] >> i));

                                        int ch = i + 2;
                                        if (ch < sig.Size)
                                        {
                                            if (value > 0) { sig.GetChannel(ch).status1 = 1; } else { sig.GetChannel(ch).status1 = 0; }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With fewer than three channels, all channel bits sit in the single first
                        // byte.
                        status_count = 1;

                        if (channelGroupID == 0)
                        {
                            if (data.Count >= status_count)
                            {
                                if (sig.Size >= channelsCount)
                                {
                                    for (int i = 0; i < channelsCount; ++i)
                                    {
                                        int ch = i;
                                        if (ch < sig.Size)
                                        {
                                            var value = 0x01 & (data[0] >> i);
                                            if (value > 0) { sig.GetChannel(ch).status1 = 1; } else { sig.GetChannel(ch).status1 = 0; }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if ((package_type == 3) ||
                    (package_type == 4) ||
                    (package_type == 5))
                {
                    int bitsSize = 1;
                    if (package_type == 4 ||
                        package_type == 5)
                    {
                        bitsSize = 2;
                    }

                    // This is the same header-length rule as above. For 10 channels of 2 bits each
                    // it gives 20/8+1 = 3 bytes.
                    status_count = channelsCount * bitsSize / 8 + 1;
                    // The decrement covers only the listed exact multiples of 8.
                    switch (channelsCount * bitsSize)
                    {
                        case 8:
                        case 16:
                        case 24:
                        case 32:
                        case 40:
                        case 48:
                        case 56:
                        case 64:
                            status_count--;
                            break;

                        default: break;
                    }

                    if (data.Count >= status_count)
                    {
                        // 设置通道检波
                        int ch = 0;
                        // Channel ch reads bit ch*bitsSize of the status bytes. With two bits per
                        // channel only the lower bit of each pair is tested; for example, ch 5
                        // reads bit 10, which is bit 2 of data[1].
                        for (int i = 0; i < sig.Size; i++)
                        {
                            DTChannel item = sig.GetChannel(i);
                            if (item != null && item.group == channelGroupID)
                            {
                                if ((0x01 & (data[(ch * bitsSize) / 8] >> (ch * bitsSize) % 8)) > 0)
                                {
                                    item.status1 = 1;
                                }
                                else
                                {
                                    item.status1 = 0;
                                }

                                ch++;
                            }

                            // A channel whose group2 matches also uses up a slot, so the next
                            // matching channel moves past it. If both group and group2 match, the
                            // channel takes two slots.
                            if (item != null && item.group2 == channelGroupID)
                            {
                                ch++;
                            }

                            if (ch >= channelsCount)
                            {
                                break;
                            }
                        }
                    }
                }

                // When the layout gives no bit width, the sample count comes from the real data
                // length instead of the package size.
                if (groupSingleBits == 0)
                {
                    pck_size = data.Count;
                    groupSingleDataCount = (pck_size - status_count) / groupSingleFrameCheck;
                }

                var datetime_now = DateTime.Now;
                // The timestamp is compared as seconds within the hour against the local clock.
                // For example, 12:05:30 gives 330; a timestamp with remainder 325 gives a latency
                // of 5.
                int latency = (int)((datetime_now.Minute * 60 + datetime_now.Second) - (timestamp % 3600));
                // Readings across an hour boundary come out negative, and those over a minute are
                // treated as unusable; both are set to 0 and not recorded.
                if (latency < 0 || latency > 60)
                {
                    latency = 0;
                }

                if (latency > 0)
                {
                    device.channels_info.last_value["latency"] = latency;
                    device.channels_info.last_realdata_time["latency"] = DSDateTime.NowTicks();
                }

                // The same array is refilled for each sample frame and then passed on.
                byte[] pck_data = new byte[groupSingleFrameCheck];

                for (int i = 0; i < groupSingleDataCount; ++i)
                {
                    // Decoding stops at the first sample frame that would run past the end of the
                    // received bytes.
                    if (data.Count < status_count + (i + 1) * groupSingleFrameCheck)
                    {
                        break;
                    }

                    for (int j = 0; j < groupSingleFrameCheck; ++j)
                    {
                        pck_data[j] = data[status_count + i * groupSingleFrameCheck + j];
                    }

                    // The sequence number of each sample frame is the package id times the samples
                    // per package plus its position. For example, package 3 with 10 samples per
                    // package gives 30 to 39.
                    this.DecodePackage(device, sig, out dataSize, channelGroupIndex, channelGroupID, channelGroupType, package_type, frequency, bits, groupSingleFrameCheck, groupSingleDataCount, timestamp, pck_id * groupSingleDataCount + i, i, pck_data);
                }

                // The device's last-data time is updated even when no sample frame was decoded.
                device.DataDeviceLast2 = DSDateTime.NowTicks();
            }

            return 1;
        }
    }
}
