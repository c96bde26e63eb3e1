using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Beat;
using GALRALIX.DT.Lib2.HW;
using GALRALIX.DT.Lib2.Util;
using GALRALIX.Lib.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTCollectQHW : DTCollectBase2
    {

        /// <summary>
        /// Advances the device's beat-to-beat engine by one cycle, passing it the old and new data
        /// sizes before asking it to calculate. Does nothing when no engine is attached, and always
        /// returns 1.
        /// </summary>
        public virtual int DoCollectCycle1(DTQHWDevice device, DTSignal signal, double oldDataSize, double newDataSize)
        {
            if (device.BeatToBeatEngine != null)
            {
                // Exceptions from the engine are swallowed so that a failed beat calculation
                // cannot stop the collect cycle.
                try
                {
                    device.BeatToBeatEngine.UpdateParameters(oldDataSize, newDataSize);
                    device.BeatToBeatEngine.Calculate();

                }
                catch{ }
            }

            return 1;
        }
        public virtual int DoCollectCyclePerIndex(DTQHWDevice device, DTSignal signal, long kkSize, long kkIndex)
        {
            // Both source leads must be present; otherwise no derived lead is touched.
            if (device.channels_info.channel["ecg_I"] != null && device.channels_info.channel["ecg_II"] != null)
            {
                if (device.channels_info.channel["ecg_III"] != null)
                {
                    // pow is the full scale of the target channel's sample type. A data type
                    // outside this list leaves pow at 0, so no offset is added.
                    int pow = 0;
                    if (device.channels_info.channel["ecg_III"].data_type == DSDataType.Byte)
                        pow = 256;
                    if (device.channels_info.channel["ecg_III"].data_type == DSDataType.UInt10)
                        pow = 1024;
                    if (device.channels_info.channel["ecg_III"].data_type == DSDataType.UInt12)
                        pow = 4096;
                    if (device.channels_info.channel["ecg_III"].data_type == DSDataType.UInt16)
                        pow = 65536;
                    if (device.channels_info.channel["ecg_III"].data_type == DSDataType.UInt24 || device.channels_info.channel["ecg_III"].data_type == DSDataType.Int32)
                        pow = 16777216;
                    // Each derived lead is first sized to lead I's size so the indexed write below
                    // lands inside its storage.
                    device.channels_info.channel["ecg_III"].SetSizeC(device.channels_info.channel["ecg_I"].SizeC);
                    // Lead III is II minus I, shifted up by half the scale.
                    device.channels_info.channel["ecg_III"][kkIndex, 0, 0, 0] = (pow / 2) + device.channels_info.channel["ecg_II"][kkIndex, 0, 0, 0] - device.channels_info.channel["ecg_I"][kkIndex, 0, 0, 0];
                }
                if (device.channels_info.channel["ecg_aVR"] != null)
                {
                    device.channels_info.channel["ecg_aVR"].SetSizeC(device.channels_info.channel["ecg_I"].SizeC);
                    int pow = 0;
                    if (device.channels_info.channel["ecg_aVR"].data_type == DSDataType.Byte)
                        pow = 256;
                    if (device.channels_info.channel["ecg_aVR"].data_type == DSDataType.UInt10)
                        pow = 1024;
                    if (device.channels_info.channel["ecg_aVR"].data_type == DSDataType.UInt12)
                        pow = 4096;
                    if (device.channels_info.channel["ecg_aVR"].data_type == DSDataType.UInt16)
                        pow = 65536;
                    if (device.channels_info.channel["ecg_aVR"].data_type == DSDataType.UInt24 || device.channels_info.channel["ecg_aVR"].data_type == DSDataType.Int32)
                        pow = 16777216;
                    // aVR is the negated mean of I and II; adding the full scale re-centres it at mid-range.
                    device.channels_info.channel["ecg_aVR"][kkIndex, 0, 0, 0] = pow - (device.channels_info.channel["ecg_I"][kkIndex, 0, 0, 0] + device.channels_info.channel["ecg_II"][kkIndex, 0, 0, 0]) / 2;
                }
                if (device.channels_info.channel["ecg_aVL"] != null)
                {
                    int pow = 0;
                    if (device.channels_info.channel["ecg_aVL"].data_type == DSDataType.Byte)
                        pow = 256;
                    if (device.channels_info.channel["ecg_aVL"].data_type == DSDataType.UInt10)
                        pow = 1024;
                    if (device.channels_info.channel["ecg_aVL"].data_type == DSDataType.UInt12)
                        pow = 4096;
                    if (device.channels_info.channel["ecg_aVL"].data_type == DSDataType.UInt16)
                        pow = 65536;
                    if (device.channels_info.channel["ecg_aVL"].data_type == DSDataType.UInt24 || device.channels_info.channel["ecg_aVL"].data_type == DSDataType.Int32)
                        pow = 16777216;
                    device.channels_info.channel["ecg_aVL"].SetSizeC(device.channels_info.channel["ecg_I"].SizeC);
                    device.channels_info.channel["ecg_aVL"][kkIndex, 0, 0, 0] = (pow / 4) + device.channels_info.channel["ecg_I"][kkIndex, 0, 0, 0] - device.channels_info.channel["ecg_II"][kkIndex, 0, 0, 0] / 2;
                }
                if (device.channels_info.channel["ecg_aVF"] != null)
                {
                    int pow = 0;
                    if (device.channels_info.channel["ecg_aVF"].data_type == DSDataType.Byte)
                        pow = 256;
                    if (device.channels_info.channel["ecg_aVF"].data_type == DSDataType.UInt10)
                        pow = 1024;
                    if (device.channels_info.channel["ecg_aVF"].data_type == DSDataType.UInt12)
                        pow = 4096;
                    if (device.channels_info.channel["ecg_aVF"].data_type == DSDataType.UInt16)
                        pow = 65536;
                    if (device.channels_info.channel["ecg_aVF"].data_type == DSDataType.UInt24 || device.channels_info.channel["ecg_aVF"].data_type == DSDataType.Int32)
                        pow = 16777216;
                    device.channels_info.channel["ecg_aVF"].SetSizeC(device.channels_info.channel["ecg_I"].SizeC);
                    // aVF is II minus half of I, shifted up by a quarter of the scale.
                    device.channels_info.channel["ecg_aVF"][kkIndex, 0, 0, 0] = (pow / 4) + device.channels_info.channel["ecg_II"][kkIndex, 0, 0, 0] - (device.channels_info.channel["ecg_I"][kkIndex, 0, 0, 0] / 2);
                }
            }
            return 1;
        }

        /// <summary>
        /// Decodes one data package of channel group cg into the signal's channels. It first reads
        /// a header of res bytes holding per-channel status flags, whose layout depends on the
        /// package type. It then reads sample frames, one value per group channel per frame, until
        /// max_size. kksize is the sample position for the next frame and is advanced once per
        /// frame that stored a value. Returns -1 for null or empty data and 1 otherwise, including
        /// for package types it does not decode.
        /// </summary>
        public static int DecodePackade(IList<byte> data, DTQHWDevice device, DTSignal signal, ref long kksize, byte channelGroupIndex, DTQHWChannelGroup cg, long pk_number, int acknowledge_awaiting)
        {
            double value = 0;
            if (data == null || data.Count <= 0)
                return -1;
            int res = 0;
            // Only these package types are decoded; any other type returns 1 with nothing written.
            // ECG8 has no status header, so res stays 0.
            if (cg.package_type == DTQHWChannelGroup.PackageType.ECG8
                || cg.package_type == DTQHWChannelGroup.PackageType.ECG10
                || cg.package_type == DTQHWChannelGroup.PackageType.ECG16
                || cg.package_type == DTQHWChannelGroup.PackageType.ECG24
                || cg.package_type == DTQHWChannelGroup.PackageType.ECG32BIT
                || cg.package_type == DTQHWChannelGroup.PackageType.RAW20
                )
            {
                // ECG10 has one status byte per group channel; any non-zero byte marks that
                // channel's status1 as 1.
                if (cg.package_type == DTQHWChannelGroup.PackageType.ECG10)
                {
                    res = cg.nb_channels;
                    // The status flags are read only when the data holds the whole header and the
                    // signal has at least nb_channels channels, but res keeps the header size
                    // either way, so samples are still read after it.
                    if (data.Count >= res && (signal.Size >= cg.nb_channels))
                    {
                        int index = 0;
                        for (int j = 0; j < signal.Size; j++)
                        {
                            DTChannel ch = signal.GetChannel(j);
                            if (ch?.group == cg.channelgroup_id)
                            {
                                // index counts only channels whose group is this group, so the
                                // n-th group channel takes the n-th status byte however the signal
                                // orders its channels.
                                if (data[index] > 0)
                                    ch.status1 = 1;
                                else
                                    ch.status1 = 0;
                                index++;
                            }
                            if (index >= cg.nb_channels)
                                break;
                        }
                    }
                }
                // ECG16 packs one status bit per channel and addresses signal channels by
                // position, not by group.
                if (cg.package_type == DTQHWChannelGroup.PackageType.ECG16)
                {
                    // With three or more channels the header is two bytes: bits 0 and 1 of the
                    // first byte belong to channels 0 and 1, and the second byte's bits, starting
                    // at bit 0, belong to channels 2 and up. Five channels use bits 0 to 2 of the
                    // second byte.
                    if (cg.nb_channels >= 3)
                    {
                        res = 2;
                        if (data.Count >= res && (signal.Size >= cg.nb_channels))
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                int index = j;
                                if (index < signal.Size)
                                {
                                    if (((byte)(data[0] >> j) & 1) > 0)
                                        signal.GetChannel(index).status1 = 1;
                                    else
                                        signal.GetChannel(index).status1 = 0;
                                }
                            }
                            for (int j = 0; j < cg.nb_channels - 2; j++)
                            {
                                int index = j + 2;
                                if (index < signal.Size)
                                {
                                    if (((byte)(data[1] >> j) & 1) > 0)
                                        signal.GetChannel(index).status1 = 1;
                                    else
                                        signal.GetChannel(index).status1 = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With fewer than three channels a single byte holds a bit for each
                        // channel.
                        res = 1;
                        if (data.Count >= res && (signal.Size >= cg.nb_channels))
                        {
                            for (int j = 0; j < cg.nb_channels; j++)
                            {
                                int index = j;
                                if (index < signal.Size)
                                {
                                    if (((byte)(data[0] >> j) & 1) > 0)
                                        signal.GetChannel(index).status1 = 1;
                                    else
                                        signal.GetChannel(index).status1 = 0;
                                }
                            }
                        }
                    }
                }
                // These types pack csize status bits per group channel, and only the lowest bit of
                // each field is tested.
                if (cg.package_type == DTQHWChannelGroup.PackageType.ECG24
                    || cg.package_type == DTQHWChannelGroup.PackageType.ECG32BIT
                    || cg.package_type == DTQHWChannelGroup.PackageType.RAW20
                    )
                {
                    // Two bits per channel for ECG32BIT and RAW20, one for ECG24.
                    int csize = 1;
                    if (cg.package_type == DTQHWChannelGroup.PackageType.ECG32BIT
                        || cg.package_type == DTQHWChannelGroup.PackageType.RAW20
                        )
                        csize = 2;
                    // res is the number of bytes the packed bits need, rounded up. 10 channels at
                    // 1 bit: 10/8 + 1 = 2 bytes. 8 channels at 2 bits: 16/8 + 1 = 3, then dropped
                    // to 2 because 16 bits fill whole bytes exactly.
                    res = ((cg.nb_channels * csize) / 8) + 1;
                    // Any exact multiple of 8 bits drops the extra byte.
                    if ((cg.nb_channels * csize) % 8 == 0)
                        res--;
                    if (data.Count >= res && (signal.Size >= cg.nb_channels))
                    {
                        int index = 0;
                        for (int j = 0; j < signal.Size; j++)
                        {
                            DTChannel ch = signal.GetChannel(j);
                            if (ch?.group == cg.channelgroup_id)
                            {
                                // The bit for the n-th group channel sits at bit offset n*csize:
                                // byte (n*csize)/8, bit (n*csize)%8. With csize 2 the fourth group
                                // channel (n = 3) reads bit 6 of byte 0.
                                if (((byte)(data[(index * csize) / 8] >> ((index * csize) % 8)) & 1) > 0)
                                    ch.status1 = 1;
                                else
                                    ch.status1 = 0;
                                index++;
                            }
                            if (index >= cg.nb_channels)
                                break;
                        }
                    }
                }




                // The sample area normally ends at the group's declared package size. When
                // acknowledge_awaiting is 0 the whole received buffer is used instead.
                int i = cg.package_size;
                if (acknowledge_awaiting == 0)
                    i = data.Count;

                // RAW20 stores three values per channel in each frame (the main sample and two
                // more), so its frame is three times longer.
                int data_type_size = 1;
                if (cg.package_type == DTQHWChannelGroup.PackageType.RAW20)
                    data_type_size = 3;

                // max_size trims the payload after the header to a whole number of frames so a
                // partial frame at the end is never read. bits selects the bytes per value. For
                // 16-bit samples, 4 channels, res 2 and i 37: (35 / 4 / 2) = 4.375 truncates to 4
                // frames, 4 * 2 * 1 * 4 = 32 bytes, so max_size is 34.
                int max_size = i;
                if (cg.bits == 10 || cg.bits == 12 || cg.bits == 16)
                    max_size = res + (int)((i - res) / (double)cg.nb_channels / 2) * 2 * data_type_size * cg.nb_channels;
                else if (cg.bits > 32)
                    max_size = res + (int)((i - res) / (double)cg.nb_channels / 8) * 8 * data_type_size * cg.nb_channels;
                else if (cg.bits > 24)
                    max_size = res + (int)((i - res) / (double)cg.nb_channels / 4) * 4 * data_type_size * cg.nb_channels;
                else if (cg.bits > 16)
                    max_size = res + (int)((i - res) / (double)cg.nb_channels / 3) * 3 * data_type_size * cg.nb_channels;
                else if (cg.bits > 8)
                    max_size = res + (int)((i - res) / (double)cg.nb_channels / 2) * 2 * data_type_size * cg.nb_channels;
                else
                    max_size = res + (int)((i - res) / (double)cg.nb_channels / 1) * data_type_size * cg.nb_channels;


                if (cg.package_type == DTQHWChannelGroup.PackageType.ECG8
                    || cg.package_type == DTQHWChannelGroup.PackageType.ECG10
                    || cg.package_type == DTQHWChannelGroup.PackageType.ECG16
                    || cg.package_type == DTQHWChannelGroup.PackageType.ECG24
                    || cg.package_type == DTQHWChannelGroup.PackageType.ECG32BIT
                    || cg.package_type == DTQHWChannelGroup.PackageType.RAW20
                    )
                {
                    // Each pass of the while loop reads one frame, visiting every signal channel
                    // once. index is the byte offset into data and only moves forward.
                    int index = res;
                    while (index < max_size)
                    {
                        // counter counts the values stored in this frame. A frame that matched no
                        // group channel does not advance kksize.
                        int counter = 0;
                        for (int j = 0; j < signal.Size; j++)
                        {
                            // aa scales the shared sample position to a channel sampled at a
                            // different rate than channel 0. With channel 0 at 500 Hz, a 250 Hz
                            // channel gets aa = 0.5, so kksize 100 maps to sample 50.
                            double aa = 1;
                            DTChannel ch = signal.GetChannel(j);
                            if (ch.frequency != signal.GetChannel(0).frequency)
                                aa = (ch.frequency / signal.GetChannel(0).frequency);
                            double n_kksize = kksize * aa;
                            // When a channel's data more than 60000 samples past its offset, the
                            // offset is moved to 2000 samples before the current position, and
                            // offset handling is switched off if that leaves it at zero or below.
                            // For example n_kksize 70000 with offset 5000 gives a gap of 65000 and
                            // a new offset of 68000.
                            if (ch.data.offset_enable > 0)
                            {
                                if (n_kksize - ch.data.offset > 60000)
                                {
                                    ch.data.SetOffset((int)(n_kksize - 2000));
                                    if (ch.data.offset <= 0)
                                    {
                                        ch.data.offset_enable = 0;
                                    }
                                }
                            }

                            // Channels of other groups are not read from this package, but two
                            // things still happen for them in every frame.
                            if (ch.group != cg.channelgroup_id)
                            {
                                // A channel whose secondary group is this group still has a value
                                // slot in the frame, so its bytes are skipped (2, 4, 3 or 1 by
                                // bits) to keep index aligned with the channels after it.
                                if (ch.group2 == cg.channelgroup_id)
                                {
                                    if (cg.bits == 10 || cg.bits == 12 || cg.bits == 16)
                                        index += 2;
                                    else
                                    if (cg.bits == 32 || cg.bits > 24)
                                        index += 4;
                                    else
                                    if (cg.bits == 24 || cg.bits > 16)
                                        index += 3;
                                    else
                                        index++;
                                }
                                // Slow or event channels are extended to the current position and
                                // hold their latest known value, so they stay as long as the fast
                                // channels. Event channels are only resized.
                                if (ch.ch_cattype == DTChCatType.Events)
                                {
                                    ch.SetSizeC(n_kksize + 1);
                                }
                                else if (ch.ch_cattype == DTChCatType.SPO2 && ch.ch_type1==2)
                                {
                                    // ch_type1 2 and 3 select the second and third SpO2 readings,
                                    // and any other SpO2 channel takes "spo2". Nothing is written
                                    // at position 0.
                                    ch.SetSizeC(n_kksize + 1);
                                    if (n_kksize > 0)
                                    {
                                        ch[(int)n_kksize] = device.channels_info.last_value["spo2_2"];
                                    }
                                }
                                else if (ch.ch_cattype == DTChCatType.SPO2 && ch.ch_type1 == 3)
                                {
                                    ch.SetSizeC(n_kksize + 1);
                                    if (n_kksize > 0)
                                    {
                                        ch[(int)n_kksize] = device.channels_info.last_value["spo2_3"];
                                    }
                                }
                                else if (ch.ch_cattype == DTChCatType.SPO2)
                                {
                                    ch.SetSizeC(n_kksize + 1);
                                    if (n_kksize > 0)
                                    {
                                        ch[(int)n_kksize] = device.channels_info.last_value["spo2"];
                                    }
                                }
                                else if (ch.ch_cattype == DTChCatType.BloodPressure)
                                {
                                    ch.SetSizeC(n_kksize + 1);
                                    if (n_kksize > 0)
                                    {
                                        // ch_type1 picks the blood-pressure value (sys, dia, cuff
                                        // for sets one to four, as the keys show). Any other code
                                        // repeats the channel's earlier sample at (n_kksize - 1) *
                                        // aa.
                                        if (ch.ch_type1 == 2)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp_sys"];
                                        else if (ch.ch_type1 == 3)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp_dia"];
                                        else if (ch.ch_type1 == 6)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp_cuff"];

                                        else if (ch.ch_type1 == 4)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp2_sys"];
                                        else if (ch.ch_type1 == 5)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp2_dia"];
                                        else if (ch.ch_type1 == 7)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp2_cuff"];

                                        else if (ch.ch_type1 == 10)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp3_sys"];
                                        else if (ch.ch_type1 == 11)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp3_dia"];
                                        else if (ch.ch_type1 == 12)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp3_cuff"];

                                        else if (ch.ch_type1 == 14)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp4_sys"];
                                        else if (ch.ch_type1 == 15)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp4_dia"];
                                        else if (ch.ch_type1 == 16)
                                            ch[(int)n_kksize] = device.channels_info.last_value["bp4_cuff"];

                                        else
                                            ch[(int)n_kksize] = ch[(int)((n_kksize - 1) * aa)];
                                    }
                                }
                                else if (ch.ch_cattype == DTChCatType.Temperature)
                                {
                                    // Temperature holds the last "temperature" value in the same
                                    // way.
                                    ch.SetSizeC(n_kksize + 1);
                                    if (n_kksize > 0)
                                    {
                                        ch[(int)n_kksize] = device.channels_info.last_value["temperature"];
                                    }
                                }
                            }
                            // A value is read only for group channels whose position in the signal
                            // is below nb_channels. Values are taken from data in signal channel
                            // order, so that order must match the device's frame layout.
                            if (j < (cg.nb_channels) && ch.group == cg.channelgroup_id)
                            {
                                counter++;
                                // The byte width follows cg.bits: 10, 12 and 16 read two bytes,
                                // above 24 bits four, 17 to 24 three, and anything else one byte.
                                // DTQHWProtocol does the byte-order conversion.
                                if (cg.bits == 10 || cg.bits == 12 || cg.bits == 16)
                                {
                                    value = (DTQHWProtocol.ToUInt16(data, index));
                                    index += 2;
                                }
                                else
                                if (cg.bits == 32 || cg.bits > 24)
                                {
                                    value = (DTQHWProtocol.ToInt32(data, index));
                                    index += 4;
                                }
                                else
                                if (cg.bits == 24 || cg.bits > 16)
                                {
                                    value = (DTQHWProtocol.ToUInt24(data, index));
                                    index += 3;
                                }
                                else
                                {
                                    value = ((byte)data[index]);
                                    index++;
                                }

                                // Non-zero PL samples are mirrored against the full scale of their
                                // type, or of cg.bits if the type does not match. A 12-bit raw
                                // 1000 becomes 4096 - 1000 = 3096. Zero stays zero.
                                if (ch.ch_cattype == DTChCatType.PL && value != 0)
                                {
                                    if (ch.data_type == DSDataType.UInt12 || cg.bits == 12)
                                        value = 0x1000 - value;
                                    else if (ch.data_type == DSDataType.UInt10 || cg.bits == 10)
                                        value = 0x400 - value;
                                    else if (ch.data_type == DSDataType.UInt16 || cg.bits == 16)
                                        value = 0x10000 - value;
                                    else if (ch.data_type == DSDataType.UInt24 || cg.bits == 24)
                                        value = 0x1000000 - value;
                                    else
                                        value = 0x100 - value;
                                }

                                // PL channels with ch_type1 4 to 7 are tied to the state of
                                // blood-pressure sets one to four. In an ANS test an ArterialPulse
                                // state counts as ANS. Outside debug mode, any state other than
                                // ANS replaces the sample with the channel's invalid_value.
                                if (ch.ch_cattype == DTChCatType.PL && ch.ch_type1 == 4)
                                {
                                    double bp = device.channels_info.last_value["bp_state"];
                                    if (device != null && device.CollectOpt?.test == GALRALIX.DT.Lib1.DO.DTTestType.ANS && bp == (int)DTBeatState.ArterialPulse)
                                        bp = (int)DTBeatState.ANS;
                                    if (device != null && device.DebugMode == 0 && bp != (int)DTBeatState.ANS)
                                        value = ch.invalid_value;
                                }

                                if (ch.ch_cattype == DTChCatType.PL && ch.ch_type1 == 5)
                                {
                                    double bp = device.channels_info.last_value["bp2_state"];
                                    if (device != null && device.CollectOpt?.test == GALRALIX.DT.Lib1.DO.DTTestType.ANS && bp == (int)DTBeatState.ArterialPulse)
                                        bp = (int)DTBeatState.ANS;
                                    if (device != null && device.DebugMode == 0 && bp != (int)DTBeatState.ANS)
                                        value = ch.invalid_value;
                                }

                                if (ch.ch_cattype == DTChCatType.PL && ch.ch_type1 == 6)
                                {
                                    double bp = device.channels_info.last_value["bp3_state"];
                                    if (device != null && device.CollectOpt?.test == GALRALIX.DT.Lib1.DO.DTTestType.ANS && bp == (int)DTBeatState.ArterialPulse)
                                        bp = (int)DTBeatState.ANS;
                                    if (device != null && device.DebugMode == 0 && bp != (int)DTBeatState.ANS)
                                        value = ch.invalid_value;
                                }

                                if (ch.ch_cattype == DTChCatType.PL && ch.ch_type1 == 7)
                                {
                                    double bp = device.channels_info.last_value["bp4_state"];
                                    if (device != null && device.CollectOpt?.test == GALRALIX.DT.Lib1.DO.DTTestType.ANS && bp == (int)DTBeatState.ArterialPulse)
                                        bp = (int)DTBeatState.ANS;
                                    if (device != null && device.DebugMode == 0 && bp != (int)DTBeatState.ANS)
                                        value = ch.invalid_value;
                                }

                                // The main value is stored at the channel's own scaled position
                                // after growing the channel to fit it.
                                ch.SetSizeC(n_kksize + 1);
                                ch[(int)n_kksize] = value;

                                // RAW20 frames carry two further values per channel. They are
                                // always consumed to keep index aligned, but stored in slots 1 and
                                // 2 only when the channel data is a DTChannelData1DTrend.
                                if (cg.package_type == DTQHWChannelGroup.PackageType.RAW20)
                                {
                                    if (cg.bits == 10 || cg.bits == 12 || cg.bits == 16)
                                    {
                                        value = (DTQHWProtocol.ToUInt16(data, index));
                                        index += 2;
                                    }
                                    else
                                    if (cg.bits == 32 || cg.bits > 24)
                                    {
                                        value = (DTQHWProtocol.ToInt32(data, index));
                                        index += 4;
                                    }
                                    else
                                    if (cg.bits == 24 || cg.bits > 16)
                                    {
                                        value = (DTQHWProtocol.ToUInt24(data, index));
                                        index += 3;
                                    }
                                    else
                                    {
                                        value = ((byte)data[index]);
                                        index++;
                                    }
                                    if (ch.data is DTChannelData1DTrend)
                                        ch[(int)n_kksize, 1, 0, 0] = value;

                                    if (cg.bits == 10 || cg.bits == 12 || cg.bits == 16)
                                    {
                                        value = (DTQHWProtocol.ToUInt16(data, index));
                                        index += 2;
                                    }
                                    else
                                    if (cg.bits == 32 || cg.bits > 24)
                                    {
                                        value = (DTQHWProtocol.ToInt32(data, index));
                                        index += 4;
                                    }
                                    else
                                    if (cg.bits == 24 || cg.bits > 16)
                                    {
                                        value = (DTQHWProtocol.ToUInt24(data, index));
                                        index += 3;
                                    }
                                    else
                                    {
                                        value = ((byte)data[index]);
                                        index++;
                                    }
                                    if (ch.data is DTChannelData1DTrend)
                                        ch[(int)n_kksize, 2, 0, 0] = value;
                                }

                                // An RR sample also updates the device-wide heart rate as 60000 /
                                // value, with the time of the update; a value of 800 gives 75.
                                // Zero or negative values are skipped, so the division is never by
                                // zero.
                                if (ch.ch_cattype == DTChCatType.RR && value > 0 && device != null)
                                {
                                    device.channels_info.last_value["hr"] = 60000 / value;
                                    device.channels_info.last_realdata_time["hr"] = DSDateTime.NowTicks();
                                    device.channels_info.last_value["rr"] = value;
                                    device.channels_info.last_realdata_time["rr"] = DSDateTime.NowTicks();
                                }



                            }

                        }
                        // The shared position moves on only when this frame stored at least one
                        // value. The caller sees the new kksize through the ref parameter.
                        if (counter > 0)
                            kksize++;
                    }
                }
            }

            // Returns 1 once a non-empty package is processed, whatever was decoded.
            return 1;
        }

        /// <summary>
        /// Sends the patient profile of the measurement to the device over a protocol object made
        /// just for this call on the main connection. Returns -1 without a patient, the device's
        /// negative status when the command fails, and 1 otherwise.
        /// </summary>
        public override async Task<int> SetRecordDataInfo(DTMeasurement measurement)
        {
            if (measurement == null || measurement.patientinfo == null)
                return -1;
            // The protocol version comes from the QHW collect options when collectOpt is of that
            // type.
            DTQHWProtocol qhwConn = new DTQHWProtocol(conn, ((DTDOCollectOptQHW)collectOpt)?.hwProtocolVersion);
            byte ResetSingalsCounter = (byte)1;
            // Patient fields are cast to byte, so values above 255 keep only their low 8 bits. The
            // first argument requests a reset of the signal counters.
            int resStatus = await qhwConn.cmSetProfileLevel0(ResetSingalsCounter, 0xF2, (byte)measurement.patientinfo.traininglevel, (byte)measurement.patientinfo.hr_rest, (byte)measurement.patientinfo.hr_max, measurement.patientinfo.sex, measurement.patientinfo.age, (byte)measurement.patientinfo.weight, (byte)measurement.patientinfo.height, measurement.patientinfo.birhtDate.Year, measurement.patientinfo.birhtDate.Month, measurement.patientinfo.birhtDate.Day, DSConvert.ToInt64(measurement.patientinfo.DBID), measurement.patientinfo.fname, measurement.patientinfo.lname);
            // The temporary protocol object is closed before the status is checked, so it is
            // released on both the success and the failure path.
            qhwConn.Close();
            if (resStatus < 0)
            {
                return resStatus;
            }

            return 1;
        }

        /////////////////////////////////////////

        public async Task<int> OpenConnections(bool fullRefresh)
        {
            // Builds the Devices list: the first entry always uses conn with the shared qhwConn.
            // The others get their own DTQHWProtocol on their link. Devices is replaced only after
            // every entry has been built.
            qhrvCollectOpt = (DTDOCollectOptQHW)collectOpt;
            DTHWConnect conn3 = null;
            DTHWConnect conn4 = null;
            DTHWConnect conn5 = null;
            DTHWConnect conn6 = null;
            // qhwConn is kept in the field so CloseConnections can close it and later calls can
            // reuse it.
            qhwConn = new DTQHWProtocol(conn, qhrvCollectOpt.hwProtocolVersion);

            DTHWCollectDeviceArrayList dvList = new DTHWCollectDeviceArrayList();

            //Add QHR connection (first connection is mandatory)
            DTQHWDevice dv;
            // Each device starts with the class's collect options object, which is shared between
            // devices unless replaced below.
            dv = new DTQHWDevice();
            dv.Conn = conn;
            dv.ConnDevice = conn.GetDefaultDevice();
            dv.QHWConn = qhwConn;
            dv.CollectOpt = qhrvCollectOpt;
            dvList.Add(dv);

            //Add QHR BLE connection (second connection is optional)
            if (conn2 != null)
            {
                // The second device wraps conn2 with its own protocol instance, so the two links
                // do not share protocol state.
                dv = new DTQHWDevice();
                dv.Conn = conn2;
                dv.ConnDevice = conn2?.GetDefaultDevice();
                dv.QHWConn = new DTQHWProtocol(conn2, qhrvCollectOpt.hwProtocolVersion);
                dv.CollectOpt = qhrvCollectOpt;
                dvList.Add(dv);

                //If HW6T then clear all (caused by others collections) and load 7T
                if (qhrvCollectOpt.DeviceType==DTHWType.HW6T)
                {
                    // For HW6T the second device gets new HW7T options with 58 channels, copying
                    // rate, data type, filter, test settings and protocol version from the main
                    // options.
                    dv.CollectOpt = new DTDOCollectOptHW7T();
                    dv.CollectOpt.channels = 58;
                    dv.CollectOpt.frequency = qhrvCollectOpt.frequency;
                    dv.CollectOpt.DataType = qhrvCollectOpt.DataType;
                    dv.CollectOpt.PowerFilter = qhrvCollectOpt.PowerFilter;
                    dv.CollectOpt.test = qhrvCollectOpt.test;
                    dv.CollectOpt.test1 = qhrvCollectOpt.test1;
                    dv.CollectOpt.test2 = qhrvCollectOpt.test2;
                    dv.CollectOpt.hwProtocolVersion = qhrvCollectOpt.hwProtocolVersion;
                    dv.chBeatToBeatEngine = 0;// - for 6t - all data come from 7t device!
                    // Sharing the first device's channels_info makes values decoded from this
                    // device land in the same channel tables. It is null if the first entry is
                    // null.
                    dv.channels_info = dvList[0]?.channels_info;
                }
                else if (qhrvCollectOpt.DeviceType == DTHWType.HW4T || qhrvCollectOpt.DeviceType == DTHWType.HW10T)
                {
                    // HW4T and HW10T second devices get options of their own type, marked
                    // DeviceType1 4, with the main channel count and settings copied across.
                    if (qhrvCollectOpt.DeviceType == DTHWType.HW10T)
                        dv.CollectOpt = new DTDOCollectOptHW10T();
                    else
                        dv.CollectOpt = new DTDOCollectOptHW4T();
                    dv.CollectOpt.DeviceType1 = 4;
                    dv.CollectOpt.channels = qhrvCollectOpt.channels;
                    dv.CollectOpt.frequency = qhrvCollectOpt.frequency;
                    dv.CollectOpt.DataType = qhrvCollectOpt.DataType;
                    dv.CollectOpt.PowerFilter = qhrvCollectOpt.PowerFilter;
                    dv.CollectOpt.test = qhrvCollectOpt.test;
                    dv.CollectOpt.test1 = qhrvCollectOpt.test1;
                    dv.CollectOpt.test2 = qhrvCollectOpt.test2;
                    dv.CollectOpt.hwProtocolVersion = qhrvCollectOpt.hwProtocolVersion;
                }
            }

            // Further devices are added only for links that are set. Each gets its own protocol
            // and the main options.
            if (conn3 != null)
            {
                dv = new DTQHWDevice();
                dv.Conn = conn3;
                dv.ConnDevice = conn3?.GetDefaultDevice();
                dv.QHWConn = new DTQHWProtocol(conn3, qhrvCollectOpt.hwProtocolVersion);
                dv.CollectOpt = qhrvCollectOpt;
                dvList.Add(dv);
            }

            if (conn4 != null)
            {
                dv = new DTQHWDevice();
                dv.Conn = conn4;
                dv.ConnDevice = conn4?.GetDefaultDevice();
                dv.QHWConn = new DTQHWProtocol(conn4, qhrvCollectOpt.hwProtocolVersion);
                dv.CollectOpt = qhrvCollectOpt;
                dvList.Add(dv);
            }

            if (conn5 != null)
            {
                dv = new DTQHWDevice();
                dv.Conn = conn5;
                dv.ConnDevice = conn5?.GetDefaultDevice();
                dv.QHWConn = new DTQHWProtocol(conn5, qhrvCollectOpt.hwProtocolVersion);
                dv.CollectOpt = qhrvCollectOpt;
                dvList.Add(dv);
            }

            if (conn6 != null)
            {
                dv = new DTQHWDevice();
                dv.Conn = conn6;
                dv.ConnDevice = conn6?.GetDefaultDevice();
                dv.QHWConn = new DTQHWProtocol(conn6, qhrvCollectOpt.hwProtocolVersion);
                dv.CollectOpt = qhrvCollectOpt;
                dvList.Add(dv);
            }

            // Devices must be assigned before the loop below, because GetDevice reads from it.
            Devices = dvList;

            for (int i = 0; i < Devices.Count; i++)
            {
                dv = GetDevice(i);
                // In service mode every device is put into debug mode, which among other things
                // keeps PL samples that DecodePackade would otherwise mark invalid.
                if (DTUtilsStatic.IsServiceMode() > 0)
                    dv.DebugMode = 1;

                if (qhrvCollectOpt.param != null)
                {
                    // A missing parameter becomes an empty string, so only an exact "1" creates
                    // and initializes a socket transmitter for the device.
                    string HWRemoteAutoSendSocketServer = (qhrvCollectOpt.param["HWRemoteAutoSendSocketServer"]?.ToString() ?? "");
                    if (HWRemoteAutoSendSocketServer == "1")
                    {
                        dv.qhwTransmitter = new DTQHWTransmitter(DSC);
                        await dv.qhwTransmitter.Initialize(dv, true, true);
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Releases what OpenConnections set up in two passes and then closes the shared protocol
        /// object. Always returns 1.
        /// </summary>
        public async Task<int> CloseConnections()
        {
            if (Devices != null)
            {
                // This pass starts at index 2, so it disconnects and uninitializes only the links
                // of the third device onward. The links of the first two entries are left as they
                // are.
                for (int i = 2; i < Devices.Count; i++)
                {
                    DTQHWDevice dv = GetDevice(i);
                    if (dv != null)
                    {
                        if (dv.Conn != null)
                        {
                            try
                            {
                                await dv?.Conn?.Disconnect();
                                await dv?.Conn?.UnInitialize();

                            }
                            catch{ }
                            // The device's link references are cleared even when disconnecting
                            // threw, so the device no longer points at the link.
                            dv.Conn = null;
                            dv.ConnDevice = null;
                        }
                    }
                }
                // The second pass covers every device: each beat engine is disposed and each
                // transmitter disconnected and uninitialized, and the references are set to null
                // so a repeated close does nothing more.
                for (int i = 0; i < Devices.Count; i++)
                {
                    DTQHWDevice dv = GetDevice(i);
                    if (dv != null)
                    {
                        if (dv.BeatToBeatEngine != null)
                        {
                            dv.BeatToBeatEngine.Dispose();
                            dv.BeatToBeatEngine = null;
                        }
                        if (dv.qhwTransmitter != null)
                        {
                            await dv.qhwTransmitter.Disconnect(true);
                            await dv.qhwTransmitter.UnInitialize();
                            dv.qhwTransmitter = null;
                        }
                    }
                }
            }
            // The shared qhwConn wrapping the main connection is closed last, after every device
            // has been handled.
            if (qhwConn != null)
                qhwConn.Close();
            return 1;
        }
        /// <summary>
        /// Opens a serial link on commPort with the port settings from the QHW collect options.
        /// Returns the connected link, or null when the port number is zero or negative, or when
        /// initialization or connection fails.
        /// </summary>
        public async Task<DTHWConnect> OpenConnection(int commPort)
        {
            DTHWConnect conn = null;

            if (commPort<=0)
                return null;

            int res = 0;
            // An exception at any step, including casting collectOpt to the QHW options, is
            // treated as failure.
            try
            {
                conn = new DTHWCOMConnect();
                try
                {
                    res = await ((DTHWCOMConnect)conn).Initialize();
                }
                catch
                {
                    res = -1;
                }
                // Parity 0, 8 data bits and 1 stop bit are fixed. The 9600 default baud rate is
                // always replaced by the configured rate.
                int baudRate = 9600;
                int parity = 0;
                int dataBits = 8;
                int stopBits = 1;

                baudRate = ((DTDOCollectOptQHW)collectOpt).baudRate;
                int commPortDtrRts = ((DTDOCollectOptQHW)collectOpt).commPortDtrRts;
                int commPortHandshake = ((DTDOCollectOptQHW)collectOpt).commPortHandshake;
                if (res > 0)
                {
                    // Connect is attempted only after a successful initialization, and a null
                    // result from Connect counts as failure.
                    if (await ((DTHWCOMConnect)conn).Connect(commPort, baudRate, parity, dataBits, stopBits, commPortDtrRts, commPortHandshake) == null)
                        res = -1;
                }
            }
            catch
            {
                res = -1;
            }
            // On failure a partly opened link is disconnected and uninitialized, with errors
            // ignored, so it is not left open.
            if (res <= 0 && conn != null)
            {
                try
                {
                    await conn.Disconnect();
                    await conn.UnInitialize();
                }
                catch{ }
                conn = null;
            }
            // res must be positive for the link to be returned.
            if (res <= 0)
                return null;
            return conn;
        }

    }
}
