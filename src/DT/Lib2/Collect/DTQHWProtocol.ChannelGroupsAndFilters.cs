/*
 * Works out the packet layout for a data-collection channel group, maps numeric filter-type codes
 * to cutoff values, and wraps or unwraps byte payloads in an ASCII text frame. GetChannelGroupInfo
 * takes a group selector, sample rate, bit width and device type and derives, in order, the packet
 * type, channel count and payload size, then the header bytes, the record size and how many
 * records fit in one packet. The filter lookups are table mappings that return 0 for unknown
 * codes. B64EncodePackage builds a frame of the form '[', four hex length digits, a type letter,
 * the payload, two hex checksum digits, ']' and a carriage return. B64DecodePackage checks and
 * strips that same layout.
 */
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTQHWProtocol
    {



        /// <summary>
        /// Every size output is in bytes and the method keeps no state. The packet type starts from
        /// the device type, and the chg branch may then override it. cg_pck_size is first set to
        /// the payload size for the branch and then grows by the header size. cg_records_per_pck is
        /// that payload divided by cg_record_size using integer division, so any leftover bytes are
        /// dropped. The return value is always 1. An unrecognised chg falls through to a
        /// single-channel default instead of failing.
        /// </summary>
        public static Int32 GetChannelGroupInfo(
            Int32 chg,
            Double frequency,
            Byte bits,

            DSDataType data_type,
            DTHWType deviceType,
            out Byte cg_nbChannels,
            out UInt32 cg_channelGroupType,
            out Byte cg_acknowledge_awaiting,
            out Int32 cg_pck_size,
            out Byte cg_pck_type,
            out Int32 cg_records_per_pck,
            out Int32 cg_record_size)
        {
          

            // Acknowledgement is on by default. Only the 32, 35, 36, 37, 96, 97 and 80 branches
            // clear it.
            cg_acknowledge_awaiting = 1;


            // This default payload size of 256 survives only when the chg branch does not set its
            // own size, which is the case for the final fallback branch.
            cg_pck_size = 256;
            cg_pck_type = 0;

            // The device checks below test disjoint sets, so at most one of them changes
            // cg_pck_type. Any device type not listed keeps type 0.
            if (deviceType == DTHWType.HW6C)
                cg_pck_type = 1;

            if (deviceType == DTHWType.HW4 ||
                deviceType == DTHWType.HW4T ||
                deviceType == DTHWType.HW10T)
                cg_pck_type = 0;
            if (deviceType == DTHWType.HW6E)
                cg_pck_type = 2;

            if (deviceType == DTHWType.HW6D ||
                deviceType == DTHWType.HW6T ||
                deviceType == DTHWType.HW7 ||
                deviceType == DTHWType.HW7T ||

                deviceType == DTHWType.HW10A ||
                deviceType == DTHWType.HW10C ||

                deviceType == DTHWType.HW9A ||
                deviceType == DTHWType.HW9S2 ||

                deviceType == DTHWType.HW9E ||
                deviceType == DTHWType.HW9S3 ||
                deviceType == DTHWType.HW9N ||

                deviceType == DTHWType.ServerQSocket
                )
                cg_pck_type = 3;

            // Each branch sets the group type and channel count and picks a payload size. Some
            // branches scale the size by the frequency or bit width, or force a packet type of
            // their own.
            if (chg == 1)
            {
                cg_channelGroupType = 1;
                cg_nbChannels = 1;

                if (deviceType == DTHWType.HW6E)
                    cg_channelGroupType = 16;

                cg_pck_size = 254;

            }
            else if (chg == 4)
            {
                cg_channelGroupType = 4;
                cg_nbChannels = 2;
                cg_pck_size = 252;
                // At 400 or more, three packets' worth of payload are sent together, so 252
                // becomes 756.
                if (frequency >= 400)
                    cg_pck_size *= 3;
            }
            else if (chg == 2)
            {
                cg_channelGroupType = 2;
                cg_nbChannels = 1;

                cg_pck_size = 254;
            }
            else if (chg == 32)
            {

                cg_channelGroupType = 32;
                cg_acknowledge_awaiting = 0;
                cg_pck_size = 32;
                cg_nbChannels = 1;
            }
            else if (chg == 6)
            {
                cg_channelGroupType = 6;
                cg_nbChannels = 3;
                cg_pck_size = 252;

                if (bits == 8)
                    cg_pck_size = 252;
                else if (bits == 10 || bits == 12 || bits == 16)
                    cg_pck_size = 252;

                if (frequency >= 400)
                    cg_pck_size *= 3;

            }
            else if (chg == 7)
            {
                cg_channelGroupType = 7;
                cg_nbChannels = 2;
                cg_pck_size = 252;

                if (frequency >= 400)
                    cg_pck_size *= 2;

            }
            else if (chg == 58)
            {
                cg_channelGroupType = 58;
                cg_nbChannels = 2;
                cg_pck_size = 252;

            }
            else if (chg == 8)
            {
                cg_channelGroupType = 8;
                cg_nbChannels = 4;
                cg_pck_size = 512;

                // For 10 to 16-bit samples at a frequency of 800 or more, the payload roughly
                // doubles to 1016 bytes. All other cases keep 512.
                if (bits == 8)
                    cg_pck_size = 512;
                else if (bits == 10 || bits == 12 || bits == 16)
                    if (frequency >= 800)
                        cg_pck_size = 1016;
                    else
                        cg_pck_size = 512;
            }
            else if (chg == 16)
            {
                // This branch forces packet type 2 whatever the device is, which gives a one-byte
                // header for its single channel.
                cg_pck_type = 2;
                cg_channelGroupType = 16;
                cg_nbChannels = 1;


                cg_pck_size = 256;

            }
            else if (chg == 17)
            {
                // Groups 17 to 20 use packet type 3, except on HW6E, which keeps its type-2 header
                // format.
                cg_pck_type = 3;
                if (deviceType == DTHWType.HW6E)
                    cg_pck_type = 2;

                cg_channelGroupType = 17;
                cg_nbChannels = 2;


                cg_pck_size = 256;
            }
            else if (chg == 18)
            {
                cg_pck_type = 3;
                if (deviceType == DTHWType.HW6E)
                    cg_pck_type = 2;

                cg_channelGroupType = 18;
                cg_nbChannels = 3;

                cg_pck_size = 256;

                // The payload is sized to a whole number of three-channel records: 255 is 85
                // records of 3 bytes, and 252 is 42 records of 6 bytes.
                if (bits == 8)
                    cg_pck_size = 255;
                else if (bits == 10 || bits == 12 || bits == 16)
                    cg_pck_size = 252;

                if (frequency >= 400)
                    cg_pck_size *= 2;
            }
            else if (chg == 19)
            {
                cg_pck_type = 3;
                if (deviceType == DTHWType.HW6E)
                    cg_pck_type = 2;

                cg_channelGroupType = 19;
                cg_nbChannels = 4;


                cg_pck_size = 512;
                if (frequency >= 800)
                    cg_pck_size = 1016;

            }
            else if (chg == 20)
            {
                cg_pck_type = 3;
                if (deviceType == DTHWType.HW6E)
                    cg_pck_type = 2;

                cg_channelGroupType = 20;
                cg_nbChannels = 8;

                cg_pck_size = 1008;
            }
            else if (chg == 21)
            {
                cg_pck_type = 3;

                cg_channelGroupType = 21;
                cg_nbChannels = 3;

                cg_pck_size = 256;
                if (bits == 8)
                    cg_pck_size = 255;
                else if (bits == 10 || bits == 12 || bits == 16)
                    cg_pck_size = 252;

                if (frequency >= 400)
                    cg_pck_size *= 2;
            }
            else if (chg == 22)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 19;
                cg_nbChannels = 4;


                cg_pck_size = 512;
                if (frequency >= 800)
                    cg_pck_size = 1016;

            }
            else if (chg == 23)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 23;
                cg_nbChannels = 5;

                cg_pck_size = 510;
                if (frequency >= 800)
                    cg_pck_size *= 2;
            }
            else if (chg == 24)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 24;
                cg_nbChannels = 9;

                cg_pck_size = 1008;
            }
            else if (chg == 25)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 25;
                cg_nbChannels = 4;


                cg_pck_size = 512;
                if (frequency >= 800)
                    cg_pck_size = 1016;
            }
            else if (chg == 26)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 26;
                cg_nbChannels = 5;


                cg_pck_size = 510;
                if (frequency >= 800)
                    cg_pck_size *= 2;

            }
            else if (chg == 27)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 27;
                cg_nbChannels = 11;

                cg_pck_size = 1012;
            }
            else if (chg == 28)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 28;
                cg_nbChannels = 5;

                cg_pck_size = 510;
                if (frequency >= 800)
                    cg_pck_size *= 2;
            }
            else if (chg == 29)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 29;
                cg_nbChannels = 8;

                cg_pck_size = 1008;
            }
            else if (chg == 30)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 30;
                cg_nbChannels = 9;
                cg_pck_size = 1008;
            }
            else if (chg == 112)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 112;
                cg_nbChannels = 6;
                cg_pck_size = 504;
            }
            else if (chg == 113)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 113;
                cg_nbChannels = 3;

                cg_pck_size = 256;
                if (bits == 8)
                    cg_pck_size = 255;
                else if (bits == 10 || bits == 12 || bits == 16)
                    cg_pck_size = 252;

                if (frequency >= 400)
                    cg_pck_size *= 2;
            }
            else if (chg == 114)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 114;
                cg_nbChannels = 29;

                // The size is built as channels times bytes per sample times a record count. A
                // 16-bit packet therefore holds exactly 32 records and a 20/24-bit packet exactly
                // 20. With 29 channels that is 1856 bytes, plus a 4-byte header, giving
                // (1860-4)/58 = 32 records.
                cg_pck_size = cg_nbChannels * 2 * 32;
                if (bits == 20 || bits == 24)
                    cg_pck_size = cg_nbChannels * 3 * 20;

            }
            else if (chg == 115)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 115;
                cg_nbChannels = 13;

                cg_pck_size = cg_nbChannels * 2 * 48;
                if (bits == 20 || bits == 24)
                    cg_pck_size = cg_nbChannels * 3 * 36;
            }
            else if (chg == 116)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 116;
                cg_nbChannels = 44;

                cg_pck_size = cg_nbChannels * 2 * 24;
                if (bits == 20 || bits == 24)
                    cg_pck_size = cg_nbChannels * 3 * 16;
            }
            else if (chg == 117)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 117;
                cg_nbChannels = 76;

                cg_pck_size = cg_nbChannels * 2 * 24;
                if (bits == 20 || bits == 24)
                    cg_pck_size = cg_nbChannels * 3 * 16;
            }
            else if (chg == 124)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 124;
                cg_nbChannels = 5;

                cg_pck_size = 510;
                if (frequency >= 800)
                    cg_pck_size *= 2;
            }

            else if (chg == 33)
            {
                cg_channelGroupType = 33;
                cg_nbChannels = 4;

                cg_pck_size = 252;
                if (bits == 8)
                    cg_pck_size = 252;
                else if (bits == 10 || bits == 12 || bits == 16)
                    cg_pck_size = 248;
                else if (bits == 20 || bits == 24)
                    cg_pck_size = 252;
                else if (bits == 32)
                    cg_pck_size = 240;

            }
            else if (chg == 34)
            {
                cg_channelGroupType = 34;
                cg_nbChannels = 7;
                cg_pck_size = 252;

                if (bits == 8)
                    cg_pck_size = 245;
                else if (bits == 10 || bits == 12 || bits == 16)
                    cg_pck_size = 238;
                else if (bits == 20 || bits == 24)
                    cg_pck_size = 231;
                else if (bits == 32)
                    cg_pck_size = 224;

            }
            else if (chg == 35)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 35;
                cg_nbChannels = 5;
                // The bytes per sample come from integer division of bits by 8, so 10 or 12 bits
                // count as 1 byte and 24 bits as 3. Five channels at 16 bits give 10 bytes, which
                // becomes 20 when the frequency is above 1.
                cg_pck_size = cg_nbChannels * (bits / 8);
                cg_acknowledge_awaiting = 0;

                if (cg_pck_type == 5) cg_pck_size *= 3;
                if (frequency > 1) cg_pck_size *= 2;
            }
            else if (chg == 36)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 36;
                cg_nbChannels = 14;
                cg_pck_size = cg_nbChannels * (bits / 8);
                cg_acknowledge_awaiting = 0;

                if (cg_pck_type == 5)
                    cg_pck_size *= 3;

                if (frequency > 1) cg_pck_size *= 2;
            }
            else if (chg == 37)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 37;
                cg_nbChannels = 7;
                cg_pck_size = cg_nbChannels * (bits / 8);
                if (cg_pck_type == 5) cg_pck_size *= 3;
                cg_acknowledge_awaiting = 0;

                if (frequency > 1) cg_pck_size *= 2;
            }
            else if (chg == 96)
            {
                cg_pck_type = 3;
                cg_channelGroupType = 96;
                cg_nbChannels = 5;
                cg_pck_size = cg_nbChannels * (bits / 8);
                if (cg_pck_type == 5) cg_pck_size *= 3;
                cg_acknowledge_awaiting = 0;

                // The payload is multiplied by the whole part of the frequency, so 10.7 multiplies
                // it by 10. Frequencies of 1 or below leave a single record.
                if (frequency > 1) cg_pck_size *= (int)frequency;
            }
            else if (chg == 97)
            {
                // A frequency of 0.5 or more switches this group to packet type 4. Below 0.5 it
                // keeps type 5, whose records are three times as large.
                cg_pck_type = 5;
                cg_channelGroupType = 97;
                cg_nbChannels = 7;
                if (frequency >= 0.5)
                    cg_pck_type = 4;


                // Example at 16 bits and frequency 2: type 4, 7*2 = 14, doubled to 28. The header
                // is 2 bytes, making 30, and the record is 14 bytes, giving 2 records. At
                // frequency 0.25 the type is 5, the payload is 42 and the record is 42, giving 1
                // record.
                cg_pck_size = cg_nbChannels * (bits / 8);
                if (cg_pck_type == 5) cg_pck_size *= 3;
                cg_acknowledge_awaiting = 0;

                if (frequency > 1) cg_pck_size *= (int)frequency;
            }
            else if (chg == 80)
            {

                cg_channelGroupType = 80;
                cg_acknowledge_awaiting = 0;
                cg_pck_size = 16;
                cg_nbChannels = 1;
            }
            else
            {
                // Unknown selectors are treated as one channel of type 1 and keep the 256-byte
                // default payload, not the 254 used by selector 1.
                cg_channelGroupType = 1;
                cg_nbChannels = 1;
            }

            // The header size depends only on the packet type and the channel count. Type 0, and
            // any type not handled below, has no header.
            Int32 header_size = 0;
            // Type 1 spends one header byte per channel.
            if (cg_pck_type == 1)
            {
                header_size = cg_nbChannels;
            }
            else if (cg_pck_type == 2)
            {
                // Type 2 uses a 2-byte header for three or more channels and a 1-byte header
                // otherwise.
                if (cg_nbChannels >= 3)
                    header_size = 2;
                else
                    header_size = 1;

            }
            else if (cg_pck_type == 3 || cg_pck_type == 4 || cg_pck_type == 5)
            {
                // Types 3, 4 and 5 pack a bit field of 1 bit per channel for type 3, or 2 bits per
                // channel for types 4 and 5, and round up to whole bytes. For example, 5 channels
                // of type 4 give 10 bits, which needs 2 bytes.
                int headerb = 1;
                if (cg_pck_type == 4 || cg_pck_type == 5) headerb = 2;
                header_size = (cg_nbChannels * headerb / 8) + 1;
                // When the bit count is an exact multiple of 8, the +1 above would
                // add a spare byte, so it is taken back. For example, 8 channels at 1 bit gives
                // 8/8+1-1 = 1 byte, and 16 bits gives 2 bytes.
                if ((cg_nbChannels * headerb) % 8 == 0) header_size--;
            }
            // From here on cg_pck_size includes the header, so the records calculation below
            // subtracts it again.
            cg_pck_size += header_size;
            // The bytes per channel follow the sample width: 64 gives 8, 32 gives 4, 20 or 24 give
            // 3, and 10, 12 or 16 give 2. Any other width, including odd values above 8, counts as
            // 1 byte.
            if (bits == 64)
                cg_record_size = 8 * cg_nbChannels;
            else if (bits == 32)
                cg_record_size = 4 * cg_nbChannels;
            else if (bits == 20 || bits == 24)
                cg_record_size = 3 * cg_nbChannels;
            else if (bits == 10 || bits == 12 || bits == 16)
                cg_record_size = 2 * cg_nbChannels;
            else if (bits <= 8)
                cg_record_size = 1 * cg_nbChannels;
            else
                cg_record_size = 1 * cg_nbChannels;

            // Type 5 records carry three samples per channel, so the record size triples. This
            // matches the tripled payload in the 97 branch.
            int multip = 1;
            if (cg_pck_type == 5) multip = 3;
            cg_record_size = cg_record_size * multip;


            if (cg_acknowledge_awaiting == 1)
            {
                if (bits == 10 || bits == 12 || bits == 16)
                    _ = (cg_pck_size - header_size) / cg_nbChannels / 2D;
                else if (bits > 32)
                    _ = (cg_pck_size - header_size) / cg_nbChannels / 8D;
                else if (bits > 24)
                    _ = (cg_pck_size - header_size) / cg_nbChannels / 4D;
                else if (bits > 16)
                    _ = (cg_pck_size - header_size) / cg_nbChannels / 3D;
                // Example: selector 8, 16 bits, frequency 1000, device HW7. The payload is 1016
                // plus a 1-byte header, which is 1017. The record is 8 bytes, so (1017-1)/8 gives
                // 127 records.
                cg_records_per_pck = (cg_pck_size - header_size) / cg_record_size;
            }
            else
            {
                cg_records_per_pck = 1;
                cg_records_per_pck = (cg_pck_size - header_size) / cg_record_size;
            }

            return 1;
        }

        /// <summary>
        /// Maps a filter type code to a value. Codes 1 and 2 give 60, codes 0, 3 and 5 give 50, and
        /// every other code gives 0.
        /// </summary>
        public static Double GetPowerFilter(int type)
        {
            Double result = 0;
            if (type == 1)
                result = 60;
            else if (type == 2)
                result = 60;
            else if (type == 3)
                result = 50;
            else if (type == 0)
                result = 50;
            else if (type == 5)
                result = 50;
            return result;
        }

        /// <summary>
        /// Maps codes 1 to 6 to a high-pass cutoff. Any other code, including codes above 1000,
        /// returns 0.
        /// </summary>
        public static Double GetECG_HPF(int type)
        {
            Double result = 0;
            if (type == 1)
                result = 0.05;
            else if (type == 2)
                result = 3.4;
            else if (type == 3)
                result = 0.1;
            else if (type == 4)
                result = 1;
            else if (type == 5)
                result = 0.5;
            else if (type == 6)
                result = 0.01;
            return result;
        }

        /// <summary>
        /// Codes 6 to 10 repeat the values of codes 1 to 5, so two codes map to each cutoff.
        /// Unlisted codes return 0.
        /// </summary>
        public static Double GetECG_LPF(int type)
        {
            Double result = 0;

            if (type == 1)
                result = 150;
            else if (type == 2)
                result = 50;
            else if (type == 3)
                result = 40;
            else if (type == 4)
                result = 100;
            else if (type == 5)
                result = 90;
            else if (type == 6)
                result = 150;
            else if (type == 7)
                result = 50;
            else if (type == 8)
                result = 40;
            else if (type == 9)
                result = 100;
            else if (type == 10)
                result = 90;

            return result;
        }

        public static Double GetEEG_HPF(int type)
        {
            Double result = 0;
            // Codes above 1000 are folded back by 1000, so 1006 is read as 6 and returns 3. The
            // code 1000 itself is not folded and returns 0.
            if (type > 1000) type -= 1000;
            if (type == 1)
                result = 0.05;
            else if (type == 2)
                result = 3.4;
            else if (type == 3)
                result = 0.1;
            else if (type == 4)
                result = 1;
            else if (type == 5)
                result = 0.5;
            else if (type == 6)
                result = 3;
            else if (type == 7)
                result = 7;
            else if (type == 8)
                result = 8;

            return result;
        }

        public static Double GetEEG_LPF(int type)
        {
            Double result = 0;

            if (type > 1000) type -= 1000;


            // Each cutoff is shared by two codes, the pairs being 1/6, 4/9, 5/10, 17/33, 2/7, 3/8,
            // 18/34, 19/35, 20/36 and 21/37. The same fold above 1000 applies, and unmatched codes
            // return 0.
            if (type == 1 || type == 6)
                result = 150;
            else if (type == 9 || type == 4)
                result = 100;
            else if (type == 10 || type == 5)
                result = 90;
            else if (type == 17 || type == 33)
                result = 70;
            else if (type == 7 || type == 2)
                result = 50;
            else if (type == 8 || type == 3)
                result = 40;
            else if (type == 18 || type == 34)
                result = 35;
            else if (type == 19 || type == 35)
                result = 30;
            else if (type == 20 || type == 36)
                result = 20;
            else if (type == 21 || type == 37)
                result = 12;

            return result;
        }

        public static Double GetEMG_HPF(int type)
        {
            // The EMG lookups reuse the EEG tables unchanged, including the fold of codes above
            // 1000.
            return GetEEG_HPF(type);
        }

        public static Double GetEMG_LPF(int type)
        {
            return GetEEG_LPF(type);
        }

        public static Double GetPPG_HPF(int type)
        {
            Double result = 0;
            if (type == 1)
                result = 0.1;
            else if (type == 2)
                result = 0.2;
            else if (type == 3)
                result = 0.3;
            else if (type == 4)
                result = 0.5;
            else if (type == 5)
                result = 1;
            return result;
        }

        public static Double GetPPG_LPF(int type)
        {
            Double result = 0;
            if (type == 1)
                result = 10;
            else if (type == 2)
                result = 20;
            else if (type == 3)
                result = 50;
            return result;
        }


        /// <summary>
        /// Builds the frame that B64DecodePackage parses. The checksum covers the length digits,
        /// the type letter and the payload. Example: the bytes 0,1,2 with type 1 give "AAEC", then
        /// length prefix "0004" and body "0004BAAEC". The character sum is 528, and 528 % 256 = 16,
        /// so the result is "[0004BAAEC10]\r".
        /// </summary>
        public static IList<byte> B64EncodePackage(IList<byte> buffer1, int packageType, int encoding_type = 2, string security_key = null)
        {
            byte[] buffer = GetByteArray(buffer1);

            // A null input is returned as null, and an empty array is returned as it is, without a
            // frame.
            if (buffer == null || buffer.Length == 0)
                return buffer;

            string result_prefix;
            var b64str = "";
            // Type 1 carries the bytes as Base64. Any other type passes them through as ASCII
            // text.
            if (packageType == 1)
            {
                b64str = Convert.ToBase64String(buffer, 0, buffer.Length);
            }
            else
            {
                b64str = DSConvert.GetASCIIString(buffer, 0, buffer.Length, true);
            }

            // The length counts characters of the encoded payload, not the original bytes. It is
            // written as uppercase hex and left-padded to four digits to match the fixed
            // 4-character field the decoder reads.
            result_prefix = b64str.Length.ToString("X");
            if (result_prefix.Length == 1)
                result_prefix = "000" + result_prefix;
            else if (result_prefix.Length == 2)
                result_prefix = "00" + result_prefix;
            else if (result_prefix.Length == 3)
                result_prefix = "0" + result_prefix;


            // The letter after the length tells the decoder how to read the payload: 'B' means
            // Base64 and 'T' means plain text.
            if (packageType == 1)
                b64str = result_prefix + "B" + b64str;
            else if (packageType == 2)
                b64str = result_prefix + "T" + b64str;

            // calculate check sum
            int check_sum = 0;
            // Each character is added as its low byte and the total is reduced modulo 256. The
            // result is written as two uppercase hex digits.
            for (int i = 0; i < b64str.Length; i++)
                check_sum += (Byte)(b64str[i]);
            check_sum = check_sum % 256;
            var check_sum_s = check_sum.ToString("X");
            if (check_sum_s.Length == 1)
                check_sum_s = "0" + check_sum_s;




            // The brackets and the trailing carriage return sit outside the checksummed span. The
            // decoder removes up to two trailing CR/LF bytes before checking the frame.
            var result_b64str = '[' + b64str + check_sum_s + ']' + "\r";


            // With encoding type 3, the whole bracketed frame, not just the payload, is passed
            // through DSConvert.EncryptStringAES with security_key.
            if (encoding_type == 3)
                result_b64str = DSConvert.EncryptStringAES(result_b64str, security_key);


            var result = Encoding.ASCII.GetBytes(result_b64str);
            return result;
        }
        /// <summary>
        /// Parses one frame from buffer[index..index+count). On success it returns the payload
        /// bytes and leaves error at -1. Error codes: 1 means too short or out of range, 2 means
        /// bracket mismatch, 3 means length mismatch, 4 means bad checksum or a parse exception,
        /// and 5 means an unknown type letter.
        /// </summary>
        public static IList<byte> B64DecodePackage(IList<byte> buffer1, int index, int count, out int error, int encoding_type = 2, string security_key = null)
        {
            byte[] buffer = GetByteArray(buffer1);

            error = -1;
            if (buffer == null || buffer.Length <= 9 || buffer.Length < index + count)
            {
                error = 1;
                return null;
            }
            var newCount = count;
            // Up to two trailing CR or LF bytes are trimmed, so frames ending in "\r", "\n" or
            // "\r\n" all reduce to end at ']'.
            if (buffer[index + newCount - 1] == 13 || buffer[index + newCount - 1] == 10)
                newCount -= 1;
            if (buffer[index + newCount - 1] == 13 || buffer[index + newCount - 1] == 10)
                newCount -= 1;

            // The smallest valid frame has 9 fixed characters: '[', 4 length digits, the type
            // letter, 2 checksum digits and ']'. A frame must therefore carry at least one payload
            // character to pass.
            var buflen = newCount;
            if (buffer == null || buflen <= 9)
            {
                error = 1;
                return null;
            }

            if (buffer[index] != '[' && buffer[index + buflen - 1] != ']')
            {
                error = 2;
                return null;
            }



            // The type letter sits just after the four length digits, at offset 5.
            var package_type = buffer[index + 5];

            try
            {
                // Both hex fields are parsed with Convert.ToInt16 in base 16. Non-hex characters
                // throw, and the catch below reports that as error 4.
                var lenb = Convert.ToInt16(DSConvert.GetASCIIString(buffer, index + 1, 4, true), 16);

                var checkb = Convert.ToInt16(DSConvert.GetASCIIString(buffer, index + buflen - 3, 2, true), 16);


                // After the 9 fixed characters are removed, what remains must equal the declared
                // length. For example, "[0004BAAEC10]" has 13 characters, and 13 - 9 = 4.
                if (buflen - 9 != lenb)
                {
                    error = 3;
                    return null;
                }

                // The sum runs from the first length digit up to the character before the
                // checksum. This is the same span the encoder summed.
                int check_sum = 0;
                for (int i = index + 1; i < index + buflen - 3; i++)
                    check_sum += buffer[i];
                if (check_sum % 256 != checkb)
                {
                    error = 4;
                    return null;
                }

                // The payload starts at offset 6. Type 'C' is decrypted with security_key and then
                // Base64-decoded. The encoder in this file writes only 'B' or 'T'.
                if (package_type == 'B')
                    return Convert.FromBase64String(DSConvert.GetASCIIString(buffer, index + 6, buflen - 9, true));
                else if (package_type == 'C')
                    return Convert.FromBase64String(DSConvert.DecryptStringAES(DSConvert.GetASCIIString(buffer, index + 6, buflen - 9, true), security_key));
                else if (package_type == 'T')
                    return Encoding.ASCII.GetBytes(DSConvert.GetASCIIString(buffer, index + 6, buflen - 9, true));

                // A frame that passes every check but has an unrecognised type letter ends here.
                error = 5;
                return null;

            }
            catch (Exception exception)
            {
                // Parse failures raised inside the try block share error code 4 with a checksum
                // mismatch.
                error = 4;
                return null;
            }
        }
    }


}
