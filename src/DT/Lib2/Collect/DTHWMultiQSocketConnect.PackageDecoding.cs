/*
 * Decodes one record of a multi-channel device packet into sample and parameter values and appends
 * them to the signal's channels. The byte layout is chosen by channelGroupType and the sample
 * width by bits, and GetRequiredPackageLength is checked first so that the fixed offsets stay
 * inside the array. After decoding, the method works out how many samples the record covers from
 * the packet id gap or from the wall clock. It then runs the configured filters and the
 * beat-to-beat engine, writes every affected channel, stores last values and raises throttled
 * alerts. Several device fields carry state from one call to the next: the sequenceBrLast
 * counters, DataDeviceLast2, the default coordinates, the EventsRefreshLast timers and
 * channels_info.last_value, so records of one device are expected to arrive in order.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Measurement;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.DO;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTHWMultiQSocketConnect : DTHWMultiConnectBase2
    {
        /// <summary>
        /// Returns 0 without touching the signal when the byte array is shorter than the layout
        /// needs, and 1 otherwise. dataSize receives the primary-rate length that channel 0 should
        /// reach once this record is in: the current length plus the number of samples the record
        /// spans. Values decoded as zero mean "absent" throughout, so a channel whose reading is
        /// zero is filled from the device's last stored value or is left alone.
        /// </summary>
        public int DecodePackage(DTHWMultiQSocketDevice device, DTSignal sig, out long dataSize, byte channelGroupIndex, byte channelGroupID, uint channelGroupType, int package_type, double frequency, byte bits, int record_size, int records_per_pck, long timestamp, long pck_id, int record_index, byte[] data)
        {
            // The out parameter is assigned before the length check so that the early return still
            // hands the caller a defined size of zero.
            dataSize = 0;
            // A null array counts as length 0. GetRequiredPackageLength returns 0 for types it
            // does not list and for widths above 24 bits, so those records pass this check
            // unconditionally. Example: type 20 at 16 bits needs 8 × 2 = 16 bytes, so a 15-byte
            // array returns 0 here.
            if ((data?.Length ?? 0) < GetRequiredPackageLength(channelGroupType, bits))
                return 0;
            // Per-record readings start at zero, and later code treats zero as "not present in
            // this record". Only the beat-to-beat engine block sets hr (apart from the parameter
            // block), RespirationRate, bpSys and bpDia, so in the early part of the method these
            // stay at zero unless a parameter record supplied them.
            ushort Event = 0;
            double hr = 0;
            ushort bpSys = 0;
            ushort bpDia = 0;
            double RespirationRate = 0;
            // Pp, Flow, Icg, Ps, Effort1, Effort2, Res1 and Res2 are the waveform samples for this
            // record. Each later block may only fill the ones its layout carries, and the channel
            // loop maps each of them to one channel type.
            int Pp = 0;
            int Flow = 0;
            int Icg = 0;
            int Ps = 0;
            int Effort1 = 0;
            int Effort2 = 0;
            int Res1 = 0;
            int Res2 = 0;

            // These holders are created lazily by the branch that matches the record type.
            // cparam_data2 is only created in the beat-to-beat block further down.
            // cparam_data_read records that a parameter record (types 35 to 37) was decoded, and
            // it gates the parameter filters and the parameter channel writes later on.
            DTHWQSocketVParam cparam_data = null;
            DTHWQSocketCParam cparam_data2 = null;
            DTHWQSocketECG ecg_data = null;
            DTHWQSocketEEG eeg_data = null;
            DTHWQSocketEMG emg_data = null;
            bool cparam_data_read = false;

            if (channelGroupType == 1 || channelGroupType == 16)
            {
                // ecg_data is still null when this branch runs because it was just declared, so
                // the holder is always created here.
                if (ecg_data == null)  
                    ecg_data = new DTHWQSocketECG();
                if (bits <= 8) ecg_data.I = (ushort)data[0];
                else if (bits <= 16) ecg_data.I = (BitConverter.ToUInt16(data, 0));
                else if (bits <= 24) ecg_data.I = (DSConvert.ToUInt24(data, 0));
            }

            // Types 2, 3 and 7 carry one pulse sample. The 10-bit and 12-bit branches do the same
            // two-byte read as the general up-to-16-bit branch, so all widths from 9 to 16 bits
            // produce the same value.
            if (channelGroupType == 2 || channelGroupType == 3 || channelGroupType == 7)
            {
                if (bits <= 8) Pp = (data[0]);
                else if (bits == 12) Pp = (BitConverter.ToUInt16(data, 0));
                else if (bits == 10) Pp = (BitConverter.ToUInt16(data, 0));
                else if (bits <= 16) Pp = (BitConverter.ToUInt16(data, 0));
                else if (bits <= 24) Pp = (DSConvert.ToUInt24(data, 0));
            }

            if (channelGroupType == 4 || channelGroupType == 5 || channelGroupType == 6 || channelGroupType == 8 || channelGroupType == 25 || channelGroupType == 28 || channelGroupType == 29 || channelGroupType == 30 || channelGroupType == 124 || channelGroupType == 114 || channelGroupType == 115 || channelGroupType == 116 || channelGroupType == 117)
            {
                if (ecg_data == null)  
                    ecg_data = new DTHWQSocketECG();
                // Offset cursor for this layout. It starts at 0 and ends past the last field read,
                // so the order of the following blocks must match the byte order of the record.
                int i = 0;
                if (bits <= 8) { ecg_data.I = (ushort)data[i]; i++; }
                else if (bits <= 16) { ecg_data.I = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                else if (bits <= 24) { ecg_data.I = (DSConvert.ToUInt24(data, i)); i = i + 3; }

                if (bits <= 8) {  Pp = (data[i]); i++; }
                else if (bits == 12) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                else if (bits == 10) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                else if (bits <= 16) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                else if (bits <= 24) { Pp = (DSConvert.ToUInt24(data, i)); i = i + 3; }

                if (channelGroupType == 6 || channelGroupType == 8 || channelGroupType == 28 || channelGroupType == 29 || channelGroupType == 30)
                {
                    if (bits <= 8) { Flow = (data[i]); i++; }
                    else if (bits == 12) { Flow = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits == 10) { Flow = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 16) { Flow = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 24) { Flow = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                }

                // Type 30 holds one more sample after Flow. It is read into a discarded local only
                // to move i past it, so that the respiration sample below is taken from the
                // correct offset.
                if (channelGroupType == 30)
                {
                    if (bits <= 8) { int t = (data[i]); i++; }
                    else if (bits == 12) { var t = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits == 10) { var t = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 16) { var t = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 24) { var t = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                }

                // One respiration sample for types 25 and 28 to 30. Where it goes depends on
                // device.respiration_primary_type: temperature sends it to Effort1; type 30 with
                // impedance sends it to Effort2; anything else sends it to Ps. Widths of 9 to 16
                // bits all use the two-byte read.
                if (channelGroupType == 25 || channelGroupType == 28 || channelGroupType == 29 || channelGroupType == 30)
                {
                    int RR1 = 0;
                    if (bits <= 8) { RR1 = (data[i]); i++; }
                    else if (bits <= 16) { RR1 = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 24) { RR1 = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                    if (device.respiration_primary_type == CHANNEL_TYPE.RESPIRATION_TEMPERATURE)
                        Effort1 = RR1;
                    else if (channelGroupType == 30 && device.respiration_primary_type == CHANNEL_TYPE.RESPIRATION_IMPEDANCE)
                        Effort2 = RR1;
                    else
                        Ps = RR1;
                }

                if (channelGroupType == 25 || channelGroupType == 28 || channelGroupType == 29)
                {
                    if (bits <= 8) { Effort2 = (data[i]); i++; }
                    else if (bits <= 16) { Effort2 = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 24) { Effort2 = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                    if (ecg_data.I == 0 || ecg_data.I == 128)
                        Effort2 = ecg_data.I;
                }
            }

            if (channelGroupType == 17 || channelGroupType == 21 || channelGroupType == 26)
            {
                if (ecg_data == null)  
                    ecg_data = new DTHWQSocketECG();
                int i = 0;
                if (bits <= 8) { ecg_data.I = (ushort)data[i]; i++; ecg_data.II = (ushort)data[i]; i++; }
                else if (bits <= 16) { ecg_data.I = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.II = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                else if (bits <= 24) { ecg_data.I = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.II = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                // Both leads holding 32768 are reset to zero together. A single lead at 32768 is
                // kept, because the test needs both.
                if (ecg_data.I == 32768 && ecg_data.II == 32768)
                {
                    ecg_data.I = 0;
                    ecg_data.II = 0;
                }

                // The pulse sample follows the two leads, for example at bytes 4–5 for 16-bit type
                // 21.
                if (channelGroupType == 21 || channelGroupType == 26)
                {
                    if (bits <= 8) { Pp = (data[i]); i++; }
                    else if (bits == 12) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits == 10) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 16) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 24) { Pp = (DSConvert.ToUInt24(data, i)); i = i + 3; }

                    // For type 26 the respiration sample goes to Effort1 when the primary
                    // respiration type is temperature and to Ps otherwise. Unlike types 28 to 30,
                    // there is no impedance route here.
                    if (channelGroupType == 26)
                    {
                        int RR1 = 0;
                        if (bits <= 8) { RR1 = (data[i]); i++; }
                        else if (bits <= 16) { RR1 = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                        else if (bits <= 24) { RR1 = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                        if (device.respiration_primary_type == CHANNEL_TYPE.RESPIRATION_TEMPERATURE)
                            Effort1 = RR1;
                        else
                            Ps = RR1;
                    }

                    // Type 26 ends with an effort sample after the respiration sample, giving 5
                    // samples in total.
                    if (channelGroupType == 26)
                    {
                        if (bits <= 8) { Effort2 = (data[i]); i++; }
                        else if (bits <= 16) { Effort2 = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                        else if (bits <= 24) { Effort2 = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                        if (ecg_data.I == 32768 && ecg_data.II == 32768 || ecg_data.I == 0 || ecg_data.I == 128 && ecg_data.II == 128)
                            Effort2 = ecg_data.I;
                    }
                }
            }

            // Types 18 and 22 carry three ECG values: I, II and V1. Type 22 adds a pulse sample
            // after them.
            if (channelGroupType == 18 || channelGroupType == 22)
            {
                if (ecg_data == null)  
                    ecg_data = new DTHWQSocketECG();
                int i = 0;
                if (bits <= 8) { ecg_data.I = (ushort)data[i]; i++; ecg_data.II = (ushort)data[i]; i++; ecg_data.V1 = (ushort)data[i]; i++; }
                else if (bits <= 16) { ecg_data.I = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.II = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.V1 = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                else if (bits <= 24) { ecg_data.I = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.II = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.V1 = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                if (ecg_data.I == 32768 && ecg_data.II == 32768 && ecg_data.V1 == 32768)
                {
                    ecg_data.I = 0;
                    ecg_data.II = 0;
                    if (ecg_data.V1 == 32768) ecg_data.V1 = 0;
                }

                // For 22 the pulse sample starts at offset 3 × width, for example byte 6 at 16
                // bits.
                if (channelGroupType == 22)
                {
                    if (bits <= 8) { Pp = (data[i]); i++; }
                    else if (bits == 12) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits == 10) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 16) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 24) { Pp = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                }
            }

            // Types 19 and 23 carry four ECG values: I, II, V1 and V2. Type 23 adds a pulse sample
            // after them.
            if (channelGroupType == 19 || channelGroupType == 23)
            {
                if (ecg_data == null)  
                    ecg_data = new DTHWQSocketECG();
                int i = 0;
                if (bits <= 8) { ecg_data.I = (ushort)data[i]; i++; ecg_data.II = (ushort)data[i]; i++; ecg_data.V1 = (ushort)data[i]; i++; ecg_data.V2 = (ushort)data[i]; i++; }
                else if (bits <= 16) { ecg_data.I = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.II = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.V1 = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.V2 = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                else if (bits <= 24) { ecg_data.I = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.II = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.V1 = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.V2 = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                // The reset is triggered by I, II and V1 all being 32768. V2 is cleared only if it
                // also reads 32768.
                if (ecg_data.I == 32768 && ecg_data.II == 32768 && ecg_data.V1 == 32768)
                {
                    ecg_data.I = 0;
                    ecg_data.II = 0;
                    if (ecg_data.V1 == 32768) ecg_data.V1 = 0;
                    if (ecg_data.V2 == 32768) ecg_data.V2 = 0;
                }

                // For 23 the pulse sample follows the four leads, at byte 8 for 16-bit samples.
                if (channelGroupType == 23)
                {
                    if (bits <= 8) { Pp = (data[i]); i++; }
                    else if (bits == 12) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits == 10) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 16) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 24) { Pp = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                }
            }

            // Types 20, 24 and 27 carry eight ECG values in the order I, II, V1 to V6. Type 24
            // adds a pulse sample, and 27 adds a pulse, a respiration and an effort sample, which
            // is 11 samples in total.
            if (channelGroupType == 20 || channelGroupType == 24 || channelGroupType == 27)
            {
                if (ecg_data == null)  
                    ecg_data = new DTHWQSocketECG();
                int i = 0;
                if (bits <= 8) { ecg_data.I = (ushort)data[i]; i++; ecg_data.II = (ushort)data[i]; i++;ecg_data.V1 = (ushort)data[i]; i++; ecg_data.V2 = (ushort)data[i]; i++; ecg_data.V3 = (ushort)data[i]; i++; ecg_data.V4 = (ushort)data[i]; i++; ecg_data.V5 = (ushort)data[i]; i++; ecg_data.V6 = (ushort)data[i]; i++; }
                else if (bits <= 16) { ecg_data.I = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.II = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.V1 = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.V2 = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.V3 = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.V4 = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.V5 = (BitConverter.ToUInt16(data, i)); i = i + 2; ecg_data.V6 = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                else if (bits <= 24) { ecg_data.I = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.II = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.V1 = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.V2 = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.V3 = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.V4 = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.V5 = (DSConvert.ToUInt24(data, i)); i = i + 3; ecg_data.V6 = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                // Triggered by I, II and V1 at 32768. Each of V1 to V6 is then zeroed individually
                // if it also holds 32768.
                if (ecg_data.I == 32768 && ecg_data.II == 32768 && ecg_data.V1 == 32768)
                {
                    ecg_data.I = 0;
                    ecg_data.II = 0;
                    if (ecg_data.V1 == 32768) ecg_data.V1 = 0;
                    if (ecg_data.V2 == 32768) ecg_data.V2 = 0;
                    if (ecg_data.V3 == 32768) ecg_data.V3 = 0;
                    if (ecg_data.V4 == 32768) ecg_data.V4 = 0;
                    if (ecg_data.V5 == 32768) ecg_data.V5 = 0;
                    if (ecg_data.V6 == 32768) ecg_data.V6 = 0;
                }

                // The pulse sample starts at offset 8 × width for 24 and 27.
                if (channelGroupType == 24 || channelGroupType == 27)
                {
                    if (bits <= 8) { Pp = (data[i]); i++; }
                    else if (bits == 12) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits == 10) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 16) { Pp = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 24) { Pp = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                }

                // Type 27 respiration routing matches type 26: temperature goes to Effort1 and
                // every other setting goes to Ps.
                if (channelGroupType == 27)
                {
                    int RR1 = 0;
                    if (bits <= 8) { RR1 = (data[i]); i++; }
                    else if (bits <= 16) { RR1 = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 24) { RR1 = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                    if (device.respiration_primary_type == CHANNEL_TYPE.RESPIRATION_TEMPERATURE)
                        Effort1 = RR1;
                    else
                        Ps = RR1;
                }

                // The effort sample of type 27 is the eleventh value. The lead test below follows
                // the same precedence as for type 26.
                if (channelGroupType == 27)
                {
                    if (bits <= 8) { Effort2 = (data[i]); i++; }
                    else if (bits <= 16) { Effort2 = (BitConverter.ToUInt16(data, i)); i = i + 2; }
                    else if (bits <= 24) { Effort2 = (DSConvert.ToUInt24(data, i)); i = i + 3; }
                    if (ecg_data.I == 32768 && ecg_data.II == 32768 || ecg_data.I == 0 || ecg_data.I == 128 && ecg_data.II == 128)
                        Effort2 = ecg_data.I;
                }
            }

            // Derived leads from lead I and lead II
            if (ecg_data != null && (channelGroupType == 17 || channelGroupType == 18 || channelGroupType == 19 || channelGroupType == 20 || channelGroupType == 21 || channelGroupType == 22 || channelGroupType == 23 || channelGroupType == 24 || channelGroupType == 26 || channelGroupType == 27))
            {
                if (ecg_data.II > 0 && ecg_data.I > 0)
                {
                    int range = 0;
                    if (bits == 8) range = 256;
                    if (bits == 10) range = 1024;
                    if (bits == 12) range = 4096;
                    if (bits == 16) range = 65536;
                    if (bits == 24) range = 16777216;
                    ecg_data.III = (ushort)(range / 2 + ecg_data.II - ecg_data.I);
                    ecg_data.aVR = (ushort)(-(ecg_data.II + ecg_data.I) / 2);
                    if (ecg_data.aVR < 0)
                        ecg_data.aVR = (ushort)(range + ecg_data.aVR);
                    ecg_data.aVL = (ushort)(range / 4 + ecg_data.I - ecg_data.II / 2);
                    ecg_data.aVF = (ushort)(range / 4 + ecg_data.II - ecg_data.I / 2);
                }
            }

            if (channelGroupType == 124 || channelGroupType == 112 || channelGroupType == 113)
            {
                if (eeg_data == null)
                    eeg_data = new DTHWQSocketEEG();
                int i = 0;
                int bytes = bits / 8;
                if (channelGroupType == 124)
                    i = 2 * bytes;

                // Type 112 holds four generic EEG channels Ch1 to Ch4 from offset 0. Types 124 and
                // 113 hold Fp1, T3 and T4 instead.
                if (channelGroupType == 112)
                {
                    if (bits <= 8) { eeg_data.Ch1 = data[i]; i++; eeg_data.Ch2 = data[i]; i++; eeg_data.Ch3 = data[i]; i++; eeg_data.Ch4 = data[i]; i++; }
                    else if (bits <= 16) { eeg_data.Ch1 = BitConverter.ToUInt16(data, i); i = i + 2; eeg_data.Ch2 = BitConverter.ToUInt16(data, i); i = i + 2; eeg_data.Ch3 = BitConverter.ToUInt16(data, i); i = i + 2; eeg_data.Ch4 = BitConverter.ToUInt16(data, i); i = i + 2; }
                    else if (bits <= 24) { eeg_data.Ch1 = DSConvert.ToUInt24(data, i); i = i + 3; eeg_data.Ch2 = DSConvert.ToUInt24(data, i); i = i + 3; eeg_data.Ch3 = DSConvert.ToUInt24(data, i); i = i + 3; eeg_data.Ch4 = DSConvert.ToUInt24(data, i); i = i + 3; }
                    // When Ch1 and Ch2 both read 32768 they are zeroed, and Ch3 and Ch4 are zeroed
                    // too if they match the same value.
                    if (eeg_data.Ch1 == 32768 && eeg_data.Ch2 == 32768)
                    {
                        eeg_data.Ch1 = 0;
                        eeg_data.Ch2 = 0;
                        if (eeg_data.Ch3 == 32768) eeg_data.Ch3 = 0;
                        if (eeg_data.Ch4 == 32768) eeg_data.Ch4 = 0;
                    }
                }
                else
                {
                    if (bits <= 8) { eeg_data.Fp1 = data[i]; i++; eeg_data.T3 = data[i]; i++; eeg_data.T4 = data[i]; i++; }
                    else if (bits <= 16) { eeg_data.Fp1 = BitConverter.ToUInt16(data, i); i = i + 2; eeg_data.T3 = BitConverter.ToUInt16(data, i); i = i + 2; eeg_data.T4 = BitConverter.ToUInt16(data, i); i = i + 2; }
                    else if (bits <= 24) { eeg_data.Fp1 = DSConvert.ToUInt24(data, i); i = i + 3; eeg_data.T3 = DSConvert.ToUInt24(data, i); i = i + 3; eeg_data.T4 = DSConvert.ToUInt24(data, i); i = i + 3; }
                    // When Fp1 and T3 both read 32768, Fp1 and Ch2 are set to zero, and T3 and T4
                    // are zeroed if they hold 32768.
                    if (eeg_data.Fp1 == 32768 && eeg_data.T3 == 32768)
                    {
                        eeg_data.Fp1 = 0;
                        eeg_data.Ch2 = 0;
                        if (eeg_data.T3 == 32768) eeg_data.T3 = 0;
                        if (eeg_data.T4 == 32768) eeg_data.T4 = 0;
                    }
                }
            }

            // Types 114, 116 and 117 carry 23 EEG values starting after the two leading samples.
            // Example at 16 bits: offset 4, then Fp1 at 4–5 up to the last value at 48–49, leaving
            // i at 50.
            if (channelGroupType == 114 || channelGroupType == 116 || channelGroupType == 117)
            {
                if (eeg_data == null)
                    eeg_data = new DTHWQSocketEEG();
                int i = 2 * (bits / 8);

                // The read order fixes which field each sample lands in. In this 8-bit branch and
                // in the 16-bit branch, PzRaw is read before FzRaw.
                if (bits <= 8)
                {
                    eeg_data.Fp1 = data[i]; i++;
                    eeg_data.F3 = data[i]; i++;
                    eeg_data.C3 = data[i]; i++;
                    eeg_data.P3 = data[i]; i++;
                    eeg_data.O1 = data[i]; i++;
                    eeg_data.F7 = data[i]; i++;
                    eeg_data.T3 = data[i]; i++;
                    eeg_data.T5 = data[i]; i++;
                    eeg_data.M1 = data[i]; i++;
                    eeg_data.Fz = data[i]; i++;
                    eeg_data.Cz = data[i]; i++;
                    eeg_data.Pz = data[i]; i++;
                    eeg_data.Fp2 = data[i]; i++;
                    eeg_data.F4 = data[i]; i++;
                    eeg_data.C4 = data[i]; i++;
                    eeg_data.P4 = data[i]; i++;
                    eeg_data.O2 = data[i]; i++;
                    eeg_data.F8 = data[i]; i++;
                    eeg_data.T4 = data[i]; i++;
                    eeg_data.T6 = data[i]; i++;
                    eeg_data.M2 = data[i]; i++;
                    eeg_data.PzRaw = data[i]; i++;
                    eeg_data.FzRaw = data[i]; i++;
                }
                else if (bits <= 16)
                {
                    eeg_data.Fp1 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.F3 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.C3 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.P3 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.O1 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.F7 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.T3 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.T5 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.M1 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.Fz = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.Cz = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.Pz = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.Fp2 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.F4 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.C4 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.P4 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.O2 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.F8 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.T4 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.T6 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.M2 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.PzRaw = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.FzRaw = BitConverter.ToUInt16(data, i); i = i + 2;
                }
                else if (bits <= 24)
                {
                    eeg_data.Fp1 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.F3 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.C3 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.P3 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.O1 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.F7 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.T3 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.T5 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.M1 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.Fz = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.Cz = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.Pz = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.Fp2 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.F4 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.C4 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.P4 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.O2 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.F8 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.T4 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.T6 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.M2 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.FzRaw = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.PzRaw = DSConvert.ToUInt24(data, i); i = i + 3;
                }

                // Types 116 and 117 skip a fixed number of bytes after the 23 EEG values: 33 and
                // 129 bytes. This is a byte count, not a count of samples, so it does not scale
                // with the width.
                if (channelGroupType == 116 && bits <= 24)
                    i = i + 33;
                if (channelGroupType == 117 && bits <= 24)
                    i = i + 129;

                // The reset is triggered by Fz, Cz and Pz all being 32768. Those three are zeroed,
                // and every other EEG field is zeroed only if it holds 32768.
                if (eeg_data.Fz == 32768 && eeg_data.Cz == 32768 && eeg_data.Pz == 32768)
                {
                    eeg_data.Fz = 0;
                    eeg_data.Cz = 0;
                    eeg_data.Pz = 0;
                    if (eeg_data.Fp1 == 32768) eeg_data.Fp1 = 0;
                    if (eeg_data.F3 == 32768) eeg_data.F3 = 0;
                    if (eeg_data.C3 == 32768) eeg_data.C3 = 0;
                    if (eeg_data.P3 == 32768) eeg_data.P3 = 0;
                    if (eeg_data.O1 == 32768) eeg_data.O1 = 0;
                    if (eeg_data.F7 == 32768) eeg_data.F7 = 0;
                    if (eeg_data.T3 == 32768) eeg_data.T3 = 0;
                    if (eeg_data.T5 == 32768) eeg_data.T5 = 0;
                    if (eeg_data.M1 == 32768) eeg_data.M1 = 0;
                    if (eeg_data.Fp2 == 32768) eeg_data.Fp2 = 0;
                    if (eeg_data.F4 == 32768) eeg_data.F4 = 0;
                    if (eeg_data.C4 == 32768) eeg_data.C4 = 0;
                    if (eeg_data.P4 == 32768) eeg_data.P4 = 0;
                    if (eeg_data.O2 == 32768) eeg_data.O2 = 0;
                    if (eeg_data.F8 == 32768) eeg_data.F8 = 0;
                    if (eeg_data.T4 == 32768) eeg_data.T4 = 0;
                    if (eeg_data.T6 == 32768) eeg_data.T6 = 0;
                    if (eeg_data.M2 == 32768) eeg_data.M2 = 0;
                    if (eeg_data.FzRaw == 32768) eeg_data.FzRaw = 0;
                    if (eeg_data.PzRaw == 32768) eeg_data.PzRaw = 0;
                }

                // More samples are skipped before the respiration value: two for 114 and four for
                // 116 and 117. Example at 16 bits for 114: i goes from 50 to 54.
                if (channelGroupType == 114)
                {
                    if (bits <= 8) i = i + 2;
                    else if (bits <= 16) i = i + 4;
                    else if (bits <= 24) i = i + 6;
                }
                else if (channelGroupType == 116 || channelGroupType == 117)
                {
                    if (bits <= 8) i = i + 4;
                    else if (bits <= 16) i = i + 8;
                    else if (bits <= 24) i = i + 12;
                }

                // Unlike the ECG layouts, the default route here is Effort2. Temperature sends the
                // sample to Effort1, an external source sends it to Ps, and every other setting
                // (impedance included) sends it to Effort2.
                int RR1 = 0;
                if (bits <= 8) { RR1 = data[i]; i++; }
                else if (bits <= 16) { RR1 = BitConverter.ToUInt16(data, i); i = i + 2; }
                else if (bits <= 24) { RR1 = DSConvert.ToUInt24(data, i); i = i + 3; }
                if (device.respiration_primary_type == CHANNEL_TYPE.RESPIRATION_TEMPERATURE)
                    Effort1 = RR1;
                else if (device.respiration_primary_type == CHANNEL_TYPE.RESPIRATION_EXTERNAL)
                    Ps = RR1;
                else
                    Effort2 = RR1;

                // The record ends with an event value. Event is a ushort, so a 24-bit read keeps
                // only its low 16 bits.
                if (bits <= 8) { Event = data[i]; i++; }
                else if (bits <= 16) { Event = BitConverter.ToUInt16(data, i); i = i + 2; }
                else if (bits <= 24) { Event = (ushort)DSConvert.ToUInt24(data, i); i = i + 3; }
            }

            // Type 115 carries nine EEG values after the two leading samples: Fp1, C3, O1, T3, Cz,
            // Fp2, C4, O2, T4. A respiration value and an event value follow, which matches the 2q
            // + 11b minimum.
            if (channelGroupType == 115)
            {
                if (eeg_data == null)
                    eeg_data = new DTHWQSocketEEG();
                int i = 2 * (bits / 8);

                if (bits <= 8)
                {
                    eeg_data.Fp1 = data[i]; i++;
                    eeg_data.C3 = data[i]; i++;
                    eeg_data.O1 = data[i]; i++;
                    eeg_data.T3 = data[i]; i++;
                    eeg_data.Cz = data[i]; i++;
                    eeg_data.Fp2 = data[i]; i++;
                    eeg_data.C4 = data[i]; i++;
                    eeg_data.O2 = data[i]; i++;
                    eeg_data.T4 = data[i]; i++;
                }
                else if (bits <= 16)
                {
                    eeg_data.Fp1 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.C3 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.O1 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.T3 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.Cz = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.Fp2 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.C4 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.O2 = BitConverter.ToUInt16(data, i); i = i + 2;
                    eeg_data.T4 = BitConverter.ToUInt16(data, i); i = i + 2;
                }
                else if (bits <= 24)
                {
                    eeg_data.Fp1 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.C3 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.O1 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.T3 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.Cz = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.Fp2 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.C4 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.O2 = DSConvert.ToUInt24(data, i); i = i + 3;
                    eeg_data.T4 = DSConvert.ToUInt24(data, i); i = i + 3;
                }

                // Triggered by Fp1 and Cz both at 32768. Fz and Pz are not decoded for this type
                // and are set to zero as well; the other fields are cleared only if they hold
                // 32768.
                if (eeg_data.Fp1 == 32768 && eeg_data.Cz == 32768)
                {
                    eeg_data.Fz = 0;
                    eeg_data.Cz = 0;
                    eeg_data.Pz = 0;
                    if (eeg_data.Fp1 == 32768) eeg_data.Fp1 = 0;
                    if (eeg_data.C3 == 32768) eeg_data.C3 = 0;
                    if (eeg_data.O1 == 32768) eeg_data.O1 = 0;
                    if (eeg_data.T3 == 32768) eeg_data.T3 = 0;
                    if (eeg_data.Fp2 == 32768) eeg_data.Fp2 = 0;
                    if (eeg_data.C4 == 32768) eeg_data.C4 = 0;
                    if (eeg_data.O2 == 32768) eeg_data.O2 = 0;
                    if (eeg_data.T4 == 32768) eeg_data.T4 = 0;
                }

                // Same routing as for types 114 to 117: temperature goes to Effort1, external goes
                // to Ps, and everything else goes to Effort2.
                int RR1 = 0;
                if (bits <= 8) { RR1 = data[i]; i++; }
                else if (bits <= 16) { RR1 = BitConverter.ToUInt16(data, i); i = i + 2; }
                else if (bits <= 24) { RR1 = DSConvert.ToUInt24(data, i); i = i + 3; }
                if (device.respiration_primary_type == CHANNEL_TYPE.RESPIRATION_TEMPERATURE)
                    Effort1 = RR1;
                else if (device.respiration_primary_type == CHANNEL_TYPE.RESPIRATION_EXTERNAL)
                    Ps = RR1;
                else
                    Effort2 = RR1;

                // The event value is read last. At 24 bits it is truncated to 16 bits like the
                // other event reads.
                if (bits <= 8) { Event = data[i]; i++; }
                else if (bits <= 16) { Event = BitConverter.ToUInt16(data, i); i = i + 2; }
                else if (bits <= 24) { Event = (ushort)DSConvert.ToUInt24(data, i); i = i + 3; }
            }

            // EMG samples sit after the EEG part, at an offset computed from the start of the
            // record. Example at 16 bits: type 112 starts at 8, type 114 at 4 + 46 = 50, type 116
            // at 4 + 72 = 76 and type 117 at 4 + 136 = 140. These offsets do not add the 33- and
            // 129-byte skips used by the EEG reader.
            if (channelGroupType == 112 || channelGroupType == 114 || channelGroupType == 116 || channelGroupType == 117)
            {
                if (emg_data == null)
                    emg_data = new DTHWQSocketEMG();
                int i = 0;
                int bytes = bits / 8;
                if (channelGroupType == 112) i = 4 * bytes;
                if (channelGroupType == 114) i = 2 * bytes + 23 * bytes;
                if (channelGroupType == 116) i = 2 * bytes + 36 * bytes;
                if (channelGroupType == 117) i = 2 * bytes + 68 * bytes;

                // Ch1 is read for all four types. Ch2 follows only for 112 and 114, and Ch3 with
                // Ch4 follow only for 116 and 117.
                if (bits <= 8) { emg_data.Ch1 = data[i]; i++; }
                else if (bits <= 16) { emg_data.Ch1 = BitConverter.ToUInt16(data, i); i = i + 2; }
                else if (bits <= 24) { emg_data.Ch1 = DSConvert.ToUInt24(data, i); i = i + 3; }

                if (channelGroupType == 112 || channelGroupType == 114)
                {
                    if (bits <= 8) { emg_data.Ch2 = data[i]; i++; }
                    else if (bits <= 16) { emg_data.Ch2 = BitConverter.ToUInt16(data, i); i = i + 2; }
                    else if (bits <= 24) { emg_data.Ch2 = DSConvert.ToUInt24(data, i); i = i + 3; }
                }

                if (channelGroupType == 116 || channelGroupType == 117)
                {
                    if (bits <= 8) { emg_data.Ch3 = data[i]; i++; }
                    else if (bits <= 16) { emg_data.Ch3 = BitConverter.ToUInt16(data, i); i = i + 2; }
                    else if (bits <= 24) { emg_data.Ch3 = DSConvert.ToUInt24(data, i); i = i + 3; }
                    if (bits <= 8) { emg_data.Ch4 = data[i]; i++; }
                    else if (bits <= 16) { emg_data.Ch4 = BitConverter.ToUInt16(data, i); i = i + 2; }
                    else if (bits <= 24) { emg_data.Ch4 = DSConvert.ToUInt24(data, i); i = i + 3; }
                }

                // Each pair is zeroed only when both of its values read 32768. For 116 and 117,
                // Ch2 is not decoded.
                if (emg_data.Ch1 == 32768 && emg_data.Ch2 == 32768)
                {
                    emg_data.Ch1 = 0;
                    emg_data.Ch2 = 0;
                }
                if (emg_data.Ch3 == 32768 && emg_data.Ch4 == 32768)
                {
                    emg_data.Ch3 = 0;
                    emg_data.Ch4 = 0;
                }
            }

            // Parameter records use a fixed layout that ignores bits: hr u16 at 0, SpO2 u16 at 2,
            // temperature i16 at 4, battery u16 at 6 and event u16 at 8. Type 36 extends this with
            // motion and GPS fields, and type 37 with body position. The if on the next line
            // controls only the allocation; the offset declaration after it always runs.
            if (channelGroupType == 35 || channelGroupType == 36 || channelGroupType == 37)
            {
                if (cparam_data == null && cparam_data_read == false) 
                    cparam_data = new DTHWQSocketVParam(); int i = 0;
                // The shared fields are parsed only when at least 10 bytes are present.
                // GetRequiredPackageLength returns 0 for type 35, so a shorter type-35 array skips
                // this block, but it is still marked as read below, with zeroed values.
                if (data.Length >= 10)
                {
                    hr = BitConverter.ToUInt16(data, i); i = i + 2;
                    // The value 255 is treated as no heart rate. When the beat-to-beat engine
                    // computes RR, the packet's heart rate is dropped so that the engine's value
                    // is the one used further on.
                    if (hr == 255) hr = 0;
                    if (device != null && device.BeatToBeatEngine?.Enable_RR == true)
                        hr = 0;
                    cparam_data.SPO2 = BitConverter.ToUInt16(data, i); i = i + 2;
                    // SpO2 values of 255 or above 100 are treated as absent.
                    if (cparam_data.SPO2 == 255 || cparam_data.SPO2 > 100) cparam_data.SPO2 = 0;
                    cparam_data.Temperature = BitConverter.ToInt16(data, i); i = i + 2;
                    // Raw temperature is in tenths. For example, 368 becomes 36.8. Raw values
                    // below 150 and the listed marker values become 0, meaning absent.
                    if (cparam_data.Temperature == 0 || cparam_data.Temperature == 255 || cparam_data.Temperature == 65535 || cparam_data.Temperature == 32767 || cparam_data.Temperature < 150)
                        cparam_data.Temperature = 0;
                    else
                        cparam_data.Temperature = (double)cparam_data.Temperature / 10;
                    cparam_data.Battery = BitConverter.ToUInt16(data, i); i = i + 2;
                    if (cparam_data.Battery == 255 || cparam_data.Battery > 100) cparam_data.Battery = 0;
                    // The if controls only the assignment; the offset advance after it runs
                    // regardless. Event is still zero at this point for parameter types, because
                    // only the EEG layouts set it, so the packet value is taken. 255 is then
                    // cleared.
                    if (Event <= 0) Event = BitConverter.ToUInt16(data, i); i = i + 2;
                    if (Event == 255)
                        Event = 0;
                }
                // Device temperature calibration runs only on a present reading, multiplication
                // first and then addition. A factor of zero means not configured. Example: 36.0 ×
                // 1.02 = 36.72, then + 0.3 = 37.02.
                if (cparam_data.Temperature != 0)
                {
                    if (device.temperature_correction_multiplicative != 0)
                        cparam_data.Temperature = cparam_data.Temperature * device.temperature_correction_multiplicative;
                    if (device.temperature_correction_additive != 0)
                        cparam_data.Temperature = cparam_data.Temperature + device.temperature_correction_additive;
                }

                // Set after parsing, whether or not the 10-byte block was present. The parameter
                // filters and the channel writers below depend on it.
                cparam_data_read = true;
                if (channelGroupType == 36)
                {
                    // The motion value is the integer mean of the absolute values of three int16
                    // axes at bytes 10, 12 and 14. Example: −100, 200 and −300 give 600 / 3 = 200.
                    // The 28-byte minimum for type 36 covers every offset read in this block.
                    cparam_data.Accelerometer = ((Math.Abs(BitConverter.ToInt16(data, 10)) + Math.Abs(BitConverter.ToInt16(data, 12)) + Math.Abs(BitConverter.ToInt16(data, 14))) / 3);
                    if (cparam_data.Accelerometer == 255 || cparam_data.Accelerometer == 65535 || cparam_data.Accelerometer == 32767)
                        cparam_data.Accelerometer = 0;
                    // Coordinates are int32 values in units of 1e-7 degrees. For example,
                    // 525000000 becomes 52.5. Zero and the listed marker values mean no fix.
                    cparam_data.GPS_Latitude = BitConverter.ToInt32(data, 16);
                    if (cparam_data.GPS_Latitude == 0 || cparam_data.GPS_Latitude == 255 || cparam_data.GPS_Latitude == 65535 || cparam_data.GPS_Latitude == 2147483647)
                        cparam_data.GPS_Latitude = 0;
                    else
                        cparam_data.GPS_Latitude = (double)cparam_data.GPS_Latitude / 10000000;
                    cparam_data.GPS_Longitude = BitConverter.ToInt32(data, 20);
                    if (cparam_data.GPS_Longitude == 0 || cparam_data.GPS_Longitude == 255 || cparam_data.GPS_Longitude == 65535 || cparam_data.GPS_Longitude == 2147483647)
                        cparam_data.GPS_Longitude = 0;
                    else
                        cparam_data.GPS_Longitude = (double)cparam_data.GPS_Longitude / 10000000;
                    // Elevation is an int16 at byte 24 and speed a u16 at byte 26. Marker values
                    // are zeroed.
                    cparam_data.Elevation = BitConverter.ToInt16(data, 24);
                    if (cparam_data.Elevation == 255 || cparam_data.Elevation == 65535 || cparam_data.Elevation == 32767)
                        cparam_data.Elevation = 0;
                    cparam_data.Speed = BitConverter.ToUInt16(data, 26);
                    if (cparam_data.Speed == 255 || cparam_data.Speed == 65535)
                        cparam_data.Speed = 0;
                }

                // A missing coordinate is replaced by the device's last known one, and a present
                // coordinate becomes the new default. The last fix therefore carries into later
                // records, including types 35 and 37, which hold no GPS fields.
                if (cparam_data.GPS_Longitude == 0)
                    cparam_data.GPS_Longitude = device.default_longitude;
                else device.default_longitude = cparam_data.GPS_Longitude;
                if (cparam_data.GPS_Latitude == 0)
                    cparam_data.GPS_Latitude = device.default_latitude;
                else device.default_latitude = cparam_data.GPS_Latitude;
                // Type 37 puts a u16 body position at byte 10, overlapping the place where type 36
                // starts its motion data. The 12-byte minimum covers it.
                if (channelGroupType == 37)
                {
                    cparam_data.BodyPosition = BitConverter.ToUInt16(data, 10);
                    if (cparam_data.BodyPosition == 255) cparam_data.BodyPosition = 0;
                }
            }

            // Type 96 carries five respiration values. The first three are taken only if not
            // already set, and in this method they are still zero because type 96 matches no other
            // block. Widths above 8 bits always use two bytes here, even for 24-bit records, which
            // is why the minimum length is 10.
            if (channelGroupType == 96)
            {
                int i = 0;
                if (bits <= 8)
                {
                    if (Effort1 == 0) Effort1 = data[i]; i++;
                    if (Effort2 == 0) Effort2 = data[i]; i++;
                    if (Ps == 0) Ps = data[i]; i++;
                    Res1 = data[i]; i++;
                    Res2 = data[i]; i++;
                }
                else
                {
                    if (Effort1 == 0) Effort1 = BitConverter.ToUInt16(data, i); i = i + 2;
                    if (Effort2 == 0) Effort2 = BitConverter.ToUInt16(data, i); i = i + 2;
                    if (Ps == 0) Ps = BitConverter.ToUInt16(data, i); i = i + 2;
                    Res1 = BitConverter.ToUInt16(data, i); i = i + 2;
                    Res2 = BitConverter.ToUInt16(data, i); i = i + 2;
                }
            }

            // The pulse sample is mirrored against the full scale of its width. Examples: at 12
            // bits 1000 becomes 4096 − 1000 = 3096, and at 8 bits 200 becomes 56. Zero is kept as
            // zero, so it still reads as absent.
            if (Pp != 0)
            {
                if (bits <= 8)
                    Pp = 256 - Pp;
                else if (bits == 12)
                    Pp = 4096 - Pp;
                else if (bits == 10)
                    Pp = 1024 - Pp;
                else if (bits <= 16)
                    Pp = 65536 - Pp;
                else if (bits <= 24)
                    Pp = 16777216 - Pp;
            }

            // The flow sample is mirrored in the same way. Example at 16 bits: 40000 becomes
            // 25536.
            if (Flow != 0)
            {
                if (bits <= 8)
                    Flow = 256 - Flow;
                else if (bits == 12)
                    Flow = 4096 - Flow;
                else if (bits == 10)
                    Flow = 1024 - Flow;
                else if (bits <= 16)
                    Flow = 65536 - Flow;
                else if (bits <= 24)
                    Flow = 16777216 - Flow;
            }

            // w is the time stamp for this record. It is stored with every last value, drives the
            // wall-clock gap fallback and feeds the alert throttles. lenSig starts as the length
            // of channel 0.
            long w = DSDateTime.NowTicks();
            long arrDataSize = 1; double lenSig = (int)sig.GetChannel(0).SizeC;
            // The first record of a recording (channel 0 empty or no date yet) stamps the
            // measurement and signal dates with the local time. It also clears DataDeviceLast2 and
            // sequenceBrLast, so the gap of the first record falls back to one sample. The
            // per-group counters sequenceBrLast1 to sequenceBrLast3 are not reset here.
            if (lenSig == 0 || sig.measurementinfo.date == null)
            {
                sig.measurementinfo.date = DateTime.Now;
                sig.signalinfo.date = sig.measurementinfo.date;
                device.DataDeviceLast2 = 0;
                device.sequenceBrLast = 0;
            }

            // For group 1 the number of new samples is the packet id distance from the previous
            // group-1 packet. A smaller id is treated as a counter wrap. Example: last id 65530,
            // new id 4 and records_per_pck 1 give 65536 + 4 − 65530 = 10.
            if (channelGroupID == 1)
            {
                if (pck_id - device.sequenceBrLast1 < 0)
                    arrDataSize = 65536 * records_per_pck + pck_id - device.sequenceBrLast1;
                else
                    arrDataSize = pck_id - device.sequenceBrLast1;
                // While DataDeviceLast2 is set, an implausible distance (negative, no previous id,
                // id 0, or more than 600 seconds at this frequency) is replaced by whole elapsed
                // seconds times frequency. Example: 3 s at 250 Hz gives 750. Without
                // DataDeviceLast2, an implausible distance becomes 1. This method only ever resets
                // DataDeviceLast2 to 0.
                if (device.DataDeviceLast2 > 0)
                {
                    if (arrDataSize < 0 || device.sequenceBrLast1 == 0 || pck_id == 0 || (arrDataSize > (600 * frequency)))
                        arrDataSize = (int)(((long)DSDateTime.GetTimeSpanSeconds(w) - (long)DSDateTime.GetTimeSpanSeconds(device.DataDeviceLast2)) * frequency);
                }
                else if (arrDataSize < 1 || device.sequenceBrLast1 == 0 || pck_id == 0)
                    arrDataSize = 1;
                // A repeated packet id gives a distance of 0. It is raised to 1 so that the record
                // still writes one sample.
                if (arrDataSize == 0)
                    arrDataSize = 1;
                // Stored after the gap is computed, so the next group-1 record measures its
                // distance from this one.
                device.sequenceBrLast1 = pck_id;

                // Picks the first group-1 channel that is not a heart-rate channel to set the
                // group's pace. Channel 0 is the fallback if none qualifies.
                var channel_hr = sig.GetChannel(0);
                for (int i = 0; i < sig.Size; i++)
                {
                    if (sig[i]?.group != 1) continue;
                    if (sig[i]?.ch_cattype != DTChCatType.HeartRate) { channel_hr = sig[i]; break; }
                }

                // The gap is converted from group samples to primary-rate samples. Example:
                // primary 500 Hz, channel at 250 Hz and a distance of 10 give kIndex 2 and a gap
                // of 20. Truncation to zero is raised back to 1.
                double kIndex = device.PrimaryFrequency / channel_hr.frequency;
                arrDataSize = (int)(arrDataSize * kIndex);
                if (arrDataSize == 0)
                    arrDataSize = 1;

                // lenSig is the group channel's length expressed at the primary rate. If it
                // differs from channel 0 by more than 10 seconds' worth, channel 0's length is
                // used instead. Example at 500 Hz: 48000 × 2 = 96000 against 100000 is 8 s apart,
                // so 96000 is kept.
                lenSig = (int)(channel_hr.SizeC * kIndex);
                if (Math.Abs(lenSig - sig.GetChannel(0).SizeC) / device.PrimaryFrequency > 10)
                {
                    lenSig = sig.GetChannel(0).SizeC;
                }

                // dataSize is the target primary-rate length that the beat-to-beat engine and the
                // impedance filter receive.
                dataSize = (int)(lenSig + arrDataSize);
            }
            else if (channelGroupID == 2)
            {
                // Group 2 repeats the group-1 steps with its own counter, sequenceBrLast2, so that
                // interleaved groups do not disturb each other's id distance.
                if (pck_id - device.sequenceBrLast2 < 0)
                    arrDataSize = 65536 * records_per_pck + pck_id - device.sequenceBrLast2;
                else
                    arrDataSize = pck_id - device.sequenceBrLast2;
                if (device.DataDeviceLast2 > 0)
                {
                    if (arrDataSize < 0 || device.sequenceBrLast2 == 0 || pck_id == 0 || (arrDataSize > (600 * frequency)))
                        arrDataSize = (int)(((long)DSDateTime.GetTimeSpanSeconds(w) - (long)DSDateTime.GetTimeSpanSeconds(device.DataDeviceLast2)) * frequency);
                }
                else if (arrDataSize < 1 || device.sequenceBrLast2 == 0 || pck_id == 0)
                    arrDataSize = 1;

                if (arrDataSize == 0)
                    arrDataSize = 1;
                device.sequenceBrLast2 = pck_id;

                // For group 2 the first group-2 channel sets the pace, with no category filter.
                // Channel 0 is the fallback.
                DTChannel channel_signal_channel = sig.GetChannel(0);
                for (int i = 0; i < sig.Size; i++)
                {
                    if (sig[i]?.group != 2) continue;
                    channel_signal_channel = sig[i]; break;
                }

                double kIndex2 = device.PrimaryFrequency / channel_signal_channel.frequency;
                arrDataSize = (int)(arrDataSize * kIndex2);
                if (arrDataSize == 0)
                    arrDataSize = 1;

                lenSig = (int)(channel_signal_channel.SizeC * kIndex2);
                if (Math.Abs(lenSig - sig.GetChannel(0).SizeC) / device.PrimaryFrequency > 10)
                {
                    lenSig = sig.GetChannel(0).SizeC;
                }

                dataSize = (int)(lenSig + arrDataSize);
            }
            else if (channelGroupID == 3)
            {
                // Group 3 uses the same steps again with sequenceBrLast3 and the first group-3
                // channel.
                if (pck_id - device.sequenceBrLast3 < 0)
                    arrDataSize = 65536 * records_per_pck + pck_id - device.sequenceBrLast3;
                else
                    arrDataSize = pck_id - device.sequenceBrLast3;
                if (device.DataDeviceLast2 > 0)
                {
                    if (arrDataSize < 0 || device.sequenceBrLast3 == 0 || pck_id == 0 || (arrDataSize > (600 * frequency)))
                        arrDataSize = (int)(((long)DSDateTime.GetTimeSpanSeconds(w) - (long)DSDateTime.GetTimeSpanSeconds(device.DataDeviceLast2)) * frequency);
                }
                else if (arrDataSize < 1 || device.sequenceBrLast3 == 0 || pck_id == 0)
                    arrDataSize = 1;

                if (arrDataSize == 0)
                    arrDataSize = 1;
                device.sequenceBrLast3 = pck_id;

                DTChannel channel_signal_channel = sig.GetChannel(0);
                for (int i = 0; i < sig.Size; i++)
                {
                    if (sig[i]?.group != 3) continue;
                    channel_signal_channel = sig[i]; break;
                }

                double kIndex2 = device.PrimaryFrequency / channel_signal_channel.frequency;
                arrDataSize = (int)(arrDataSize * kIndex2);
                if (arrDataSize == 0)
                    arrDataSize = 1;

                lenSig = (int)(channel_signal_channel.SizeC * kIndex2);
                if (Math.Abs(lenSig - sig.GetChannel(0).SizeC) / device.PrimaryFrequency > 10)
                {
                    lenSig = sig.GetChannel(0).SizeC;
                }

                dataSize = (int)(lenSig + arrDataSize);
            }
            else
            {
                // Any other group ID uses the shared counter sequenceBrLast, and it uses the
                // primary frequency both for the 600-second limit and for the wall-clock fallback.
                if (pck_id - device.sequenceBrLast < 0)
                    arrDataSize = 65536 * records_per_pck + pck_id - device.sequenceBrLast;
                else
                    arrDataSize = pck_id - device.sequenceBrLast;
                if (device.DataDeviceLast2 > 0)
                {
                    if (arrDataSize < 0 || device.sequenceBrLast == 0 || pck_id == 0 || (arrDataSize > (600 * device.PrimaryFrequency)))
                        arrDataSize = (int)(((long)DSDateTime.GetTimeSpanSeconds(w) - (long)DSDateTime.GetTimeSpanSeconds(device.DataDeviceLast2)) * device.PrimaryFrequency);
                }
                else if (arrDataSize < 1 || device.sequenceBrLast == 0 || pck_id == 0)
                    arrDataSize = 1;

                if (arrDataSize == 0)
                    arrDataSize = 1;
                device.sequenceBrLast = pck_id;

                lenSig = (int)(sig.GetChannel(0).SizeC);
                // A gap longer than 120 seconds at the primary rate is not filled sample by
                // sample. Every channel is resized at once to its scaled new length, and the loop
                // below then writes a single step. Example at 500 Hz with lenSig 10000 and a gap
                // of 70000: a 250 Hz channel becomes (10000 + 69999) × 0.5 + 1 = 40000.5, and a
                // 500 Hz channel becomes 80000.
                if (arrDataSize > (device.PrimaryFrequency * 120))
                {
                    for (int i = 0; i < sig.Size; i++)
                    {
                        double chNewDataSize = (1);
                        if (sig.GetChannel(i).frequency != device.PrimaryFrequency)
                            chNewDataSize = sig.GetChannel(i).frequency / device.PrimaryFrequency;
                        double jj = (lenSig + (arrDataSize - 1)) * chNewDataSize + 1;
                        sig.GetChannel(i).SetSizeC(jj);
                    }

                    arrDataSize = 1;
                }

                // Re-read after any bulk resize, so dataSize and the per-sample positions build on
                // the new length.
                lenSig = (int)(sig.GetChannel(0).SizeC);
                dataSize = (int)lenSig + arrDataSize;
            }

            // When a respiration-impedance low-pass filter is configured, the raw impedance value
            // is kept as the ICG sample and Effort2 is replaced by the filtered value. Type 96 is
            // excluded because its Effort2 comes from a separate belt layout.
            if (Effort2 > 0)
            {
                if (device.filters?["respiration_impedance:lpf"] != null && channelGroupType != 96)
                {
                    Icg = Effort2;
                    Effort2 = (ushort)device.filters["respiration_impedance:lpf"].Calculate1((Effort2), dataSize);
                }
            }

            // The parameter smoothing filters run only after a parameter record. They are looked
            // up by fixed key, and each receives the value and the current length. RespirationRate
            // and bpSys are still zero here, so their filters take effect only in the beat-to-beat
            // block below. For systolic pressure the first key listed wins when both are
            // configured.
            if (cparam_data_read)
            {
                if (hr > 0)
                {
                    if (device.filters?["ch:9,2:filter1"] != null)
                        hr = device.filters["ch:9,2:filter1"].Calculate1((hr), (long)lenSig);
                }
                if (cparam_data.SPO2 > 0)
                {
                    if (device.filters?["ch:8,1:filter1"] != null)
                        cparam_data.SPO2 = (ushort)device.filters["ch:8,1:filter1"].Calculate1((cparam_data.SPO2), (long)lenSig);
                }
                if (RespirationRate > 0)
                {
                    if (device.filters?["ch:60,7:filter1"] != null)
                        RespirationRate = device.filters["ch:60,7:filter1"].Calculate1((RespirationRate), (long)lenSig);
                }
                if (bpSys > 0)
                {
                    if (device.filters?["ch:18,2:filter1"] != null)
                        bpSys = (ushort)device.filters["ch:18,2:filter1"].Calculate1((bpSys), (long)lenSig);
                    else if (device.filters?["ch:18,8:filter1"] != null)
                        bpSys = (ushort)device.filters["ch:18,8:filter1"].Calculate1((bpSys), (long)lenSig);
                }
            }

            // Last values are stored only inside plausibility windows. Heart rate, for example,
            // must lie between 30 and 220 inclusive. The channel writers use these stored values
            // to fill new slots when a later record lacks the reading.
            if ((hr >= 30) && (hr <= 220))
            {
                device.channels_info.last_value["hr"] = hr;
                device.channels_info.last_realdata_time["hr"] = w;
            }

            // Any positive event value is stored with its time stamp.
            if (Event > 0)
            {
                device.channels_info.last_value["event"] = Event;
                device.channels_info.last_realdata_time["event"] = w;
            }

            // cparam_data2 is only created inside the beat-to-beat block further down, so at this
            // point in the method it is still null.
            if (cparam_data2 != null)
            {
                if (cparam_data2.ECGEvents > 0)
                {
                    device.channels_info.last_value["ecg_events"] = cparam_data2.ECGEvents;
                    device.channels_info.last_realdata_time["ecg_events"] = w;
                }
                if (cparam_data2.ECGEvents2 > 0)
                {
                    device.channels_info.last_value["ecg_events2"] = cparam_data2.ECGEvents2;
                    device.channels_info.last_realdata_time["ecg_events2"] = w;
                }
                if (cparam_data2.EEGEvents > 0)
                {
                    device.channels_info.last_value["eeg_events"] = cparam_data2.EEGEvents;
                    device.channels_info.last_realdata_time["eeg_events"] = w;
                }
                if (cparam_data2.EEGEvents2 > 0)
                {
                    device.channels_info.last_value["eeg_events2"] = cparam_data2.EEGEvents2;
                    device.channels_info.last_realdata_time["eeg_events2"] = w;
                }
                if (cparam_data2.SleepEvents > 0)
                {
                    device.channels_info.last_value["sleep_events"] = cparam_data2.SleepEvents;
                    device.channels_info.last_realdata_time["sleep_events"] = w;
                }
                if (cparam_data2.SleepEvents2 > 0)
                {
                    device.channels_info.last_value["sleep_events2"] = cparam_data2.SleepEvents2;
                    device.channels_info.last_realdata_time["sleep_events2"] = w;
                }
            }

            // The respiration rate is stored when it lies between 4 and 40, and systolic pressure
            // when it lies strictly between 20 and 260.
            if (RespirationRate >= 4 && RespirationRate <= 40)
            {
                device.channels_info.last_value["respiration_rate"] = RespirationRate;
                device.channels_info.last_realdata_time["respiration_rate"] = w;
            }

            if (bpSys > 20 && bpSys < 260)
            {
                device.channels_info.last_value["bp_sys"] = bpSys;
                device.channels_info.last_realdata_time["bp_sys"] = w;
            }

            // Parameter windows: SpO2 above 40 and up to 100, temperature strictly between 20 and
            // 60, motion 1 to 255, elevation 1 to 2999, speed 1 to 999 and battery 1 to 100.
            // Coordinates are tested after the default substitution above, so a carried-over fix
            // is stored again with the new time.
            if (cparam_data != null)
            {
                if (cparam_data.SPO2 > 40 && cparam_data.SPO2 <= 100)
                {
                    device.channels_info.last_value["spo2"] = cparam_data.SPO2;
                    device.channels_info.last_realdata_time["spo2"] = w;
                }
                if (cparam_data.SPO2_2 > 40 && cparam_data.SPO2_2 <= 100)
                {
                    device.channels_info.last_value["spo2_2"] = cparam_data.SPO2_2;
                    device.channels_info.last_realdata_time["spo2_2"] = w;
                }
                if (cparam_data.Temperature > 20 && cparam_data.Temperature < 60)
                {
                    device.channels_info.last_value["temperature"] = cparam_data.Temperature;
                    device.channels_info.last_realdata_time["temperature"] = w;
                }
                if (cparam_data.Accelerometer > 0 && cparam_data.Accelerometer < 256)
                {
                    device.channels_info.last_value["accelerometer"] = cparam_data.Accelerometer;
                    device.channels_info.last_realdata_time["accelerometer"] = w;
                }
                if (cparam_data.Elevation > 0 && cparam_data.Elevation < 3000)
                {
                    device.channels_info.last_value["elevation"] = cparam_data.Elevation;
                    device.channels_info.last_realdata_time["elevation"] = w;
                }
                if (cparam_data.Speed > 0 && cparam_data.Speed < 1000)
                {
                    device.channels_info.last_value["speed"] = cparam_data.Speed;
                    device.channels_info.last_realdata_time["speed"] = w;
                }
                if (cparam_data.Battery > 0 && cparam_data.Battery <= 100)
                {
                    device.channels_info.last_value["battery"] = cparam_data.Battery;
                    device.channels_info.last_realdata_time["battery"] = w;
                }
                if (cparam_data.GPS_Longitude != 0)
                {
                    device.channels_info.last_value["gps_longitude"] = cparam_data.GPS_Longitude;
                    device.channels_info.last_realdata_time["gps_longitude"] = w;
                }
                if (cparam_data.GPS_Latitude != 0)
                {
                    device.channels_info.last_value["gps_latitude"] = cparam_data.GPS_Latitude;
                    device.channels_info.last_realdata_time["gps_latitude"] = w;
                }
                if (cparam_data.BodyPosition != 0)
                {
                    device.channels_info.last_value["body_position"] = cparam_data.BodyPosition;
                    device.channels_info.last_realdata_time["body_position"] = w;
                }
            }

            // Icg is nonzero only when the impedance filter ran above, so this stores the
            // unfiltered impedance value.
            if (Icg != 0)
            {
                device.channels_info.last_value["icg"] = Icg;
                device.channels_info.last_realdata_time["icg"] = w;
            }

            // The waveform last values below are the fill values that the channel loop uses for
            // new slots of temperature, impedance, pressure and belt channels.
            if (Effort1 != 0)
            {
                device.channels_info.last_value["respiration_temp"] = Effort1;
                device.channels_info.last_realdata_time["respiration_temp"] = w;
            }

            if (Effort2 != 0)
            {
                device.channels_info.last_value["respiration_impedance"] = Effort2;
                device.channels_info.last_realdata_time["respiration_impedance"] = w;
            }

            if (Ps != 0)
            {
                device.channels_info.last_value["respiration_pressure"] = Ps;
                device.channels_info.last_realdata_time["respiration_pressure"] = w;
            }

            if (Res1 != 0)
            {
                device.channels_info.last_value["respiration_effort_belt"] = Res1;
                device.channels_info.last_realdata_time["respiration_effort_belt"] = w;
            }

            if (Res2 != 0)
            {
                device.channels_info.last_value["respiration_effort_belt2"] = Res2;
                device.channels_info.last_realdata_time["respiration_effort_belt2"] = w;
            }

            // The engine is told the current and target lengths before it calculates. A return of
            // 1 means fresh results, which are copied only into readings this record did not
            // supply. Any exception from the engine is swallowed, so a failing engine never stops
            // the sample writing that follows.
            if (device.BeatToBeatEngine != null)
            {
                try
                {
                    device.BeatToBeatEngine.UpdateParameters(sig.GetChannel(0).SizeC, dataSize);
                    if (device.BeatToBeatEngine.Calculate() == 1)
                    {
                        if (device.BeatToBeatEngine.Enable_BloodPressure)
                        {
                            // Engine systolic pressure is used only when the record had none, and
                            // it is smoothed with the same filter keys as above when a parameter
                            // record was read.
                            if (bpSys <= 0 && device.BeatToBeatEngine.channels_info.last_value["bp_sys_calc"] > 0.0)
                            {
                                bpSys = (ushort)device.BeatToBeatEngine.channels_info.last_value["bp_sys_calc"];
                                if (cparam_data_read && bpSys > 0)
                                {
                                    if (device.filters?["ch:18,2:filter1"] != null)
                                        bpSys = (ushort)device.filters["ch:18,2:filter1"].Calculate1((bpSys), (long)lenSig);
                                    else if (device.filters?["ch:18,8:filter1"] != null)
                                        bpSys = (ushort)device.filters["ch:18,8:filter1"].Calculate1((bpSys), (long)lenSig);
                                }
                            }
                            // Diastolic pressure is taken from the engine without filtering. It is
                            // used only for the alert checks below.
                            if (bpDia <= 0 && device.BeatToBeatEngine.channels_info.last_value["bp_dia_calc"] > 0.0)
                                bpDia = (ushort)device.BeatToBeatEngine.channels_info.last_value["bp_dia_calc"];
                        }
                        // Either respiration flag lets the engine supply the rate, and it is
                        // filtered only after a parameter record.
                        if (device.BeatToBeatEngine.Enable_Respiration || device.BeatToBeatEngine.Enable_RespirationRate)
                        {
                            if (RespirationRate <= 0 && device.BeatToBeatEngine.channels_info.last_value["respiration_rate"] > 0.0)
                            {
                                RespirationRate = device.BeatToBeatEngine.channels_info.last_value["respiration_rate"];
                                if (cparam_data_read && RespirationRate > 0)
                                {
                                    if (device.filters?["ch:60,7:filter1"] != null)
                                        RespirationRate = device.filters["ch:60,7:filter1"].Calculate1((RespirationRate), (long)lenSig);
                                }
                            }
                        }
                        // With RR enabled, the packet heart rate was already zeroed during
                        // parameter decoding, so the engine value always takes its place whenever
                        // the engine reports one.
                        if (device.BeatToBeatEngine.Enable_RR)
                        {
                            if (hr <= 0 && device.BeatToBeatEngine.channels_info.last_value["hr"] > 0.0)
                            {
                                hr = device.BeatToBeatEngine.channels_info.last_value["hr"];
                                if (cparam_data_read && hr > 0)
                                {
                                    if (device.filters?["ch:9,2:filter1"] != null)
                                        hr = device.filters["ch:9,2:filter1"].Calculate1((hr), (long)lenSig);
                                }
                            }
                        }
                        // The engine event is used only when the record carried no event.
                        if (device.BeatToBeatEngine.Enable_Event)
                        {
                            if (Event <= 0 && device.BeatToBeatEngine.channels_info.last_value["event"] > 0.0)
                                Event = (ushort)device.BeatToBeatEngine.channels_info.last_value["event"];
                        }
                        // The holder for derived metrics is created when any of these features is
                        // enabled. Each metric is then copied only if the holder does not already
                        // have a positive value.
                        if (device.BeatToBeatEngine.Enable_EWS || device.BeatToBeatEngine.Enable_CoSv || device.BeatToBeatEngine.Enable_ECG_QRS || device.BeatToBeatEngine.Enable_ECGEvents || device.BeatToBeatEngine.Enable_EEGEvents || device.BeatToBeatEngine.Enable_SleepEvents || device.BeatToBeatEngine.Enable_HRV)
                        {
                            if (cparam_data2 == null)
                                cparam_data2 = new DTHWQSocketCParam();
                            if (device.BeatToBeatEngine.Enable_EWS)
                            {
                                if (cparam_data2.EWS <= 0 && device.BeatToBeatEngine.channels_info.last_value["ews"] > 0.0)
                                    cparam_data2.EWS = device.BeatToBeatEngine.channels_info.last_value["ews"];
                            }
                            if (device.BeatToBeatEngine.Enable_CoSv)
                            {
                                if (cparam_data2.CardiacOutput <= 0 && device.BeatToBeatEngine.channels_info.last_value["cardiac_output"] > 0.0)
                                    cparam_data2.CardiacOutput = device.BeatToBeatEngine.channels_info.last_value["cardiac_output"];
                                if (cparam_data2.StrokeVolume <= 0 && device.BeatToBeatEngine.channels_info.last_value["stroke_volume"] > 0.0)
                                    cparam_data2.StrokeVolume = device.BeatToBeatEngine.channels_info.last_value["stroke_volume"];
                                if (cparam_data2.TFC <= 0 && device.BeatToBeatEngine.channels_info.last_value["TFC"] > 0.0)
                                    cparam_data2.TFC = device.BeatToBeatEngine.channels_info.last_value["TFC"];
                                if (cparam_data2.SVRI <= 0 && device.BeatToBeatEngine.channels_info.last_value["SVRI"] > 0.0)
                                    cparam_data2.SVRI = device.BeatToBeatEngine.channels_info.last_value["SVRI"];
                            }

                            if (device.BeatToBeatEngine.Enable_ECGEvents)
                            {
                                if (cparam_data2.ECGEvents <= 0 && device.BeatToBeatEngine.channels_info.last_value["ecg_events"] > 0.0)
                                    cparam_data2.ECGEvents = (ushort)device.BeatToBeatEngine.channels_info.last_value["ecg_events"];
                                // ECGEvents2 is copied only while ECGEvents is still zero or
                                // below. The EEG and sleep pairs below follow the same rule.
                                if (cparam_data2.ECGEvents <= 0 && device.BeatToBeatEngine.channels_info.last_value["ecg_events2"] > 0.0)
                                    cparam_data2.ECGEvents2 = (ushort)device.BeatToBeatEngine.channels_info.last_value["ecg_events2"];
                            }

                            if (device.BeatToBeatEngine.Enable_EEGEvents)
                            {
                                if (cparam_data2.EEGEvents <= 0 && device.BeatToBeatEngine.channels_info.last_value["eeg_events"] > 0.0)
                                    cparam_data2.EEGEvents = (ushort)device.BeatToBeatEngine.channels_info.last_value["eeg_events"];
                                if (cparam_data2.EEGEvents <= 0 && device.BeatToBeatEngine.channels_info.last_value["eeg_events2"] > 0.0)
                                    cparam_data2.EEGEvents2 = (ushort)device.BeatToBeatEngine.channels_info.last_value["eeg_events2"];
                            }
                            if (device.BeatToBeatEngine.Enable_SleepEvents)
                            {
                                if (cparam_data2.SleepEvents <= 0 && device.BeatToBeatEngine.channels_info.last_value["sleep_events"] > 0.0)
                                    cparam_data2.SleepEvents = (ushort)device.BeatToBeatEngine.channels_info.last_value["sleep_events"];
                                if (cparam_data2.SleepEvents <= 0 && device.BeatToBeatEngine.channels_info.last_value["sleep_events2"] > 0.0)
                                    cparam_data2.SleepEvents2 = (ushort)device.BeatToBeatEngine.channels_info.last_value["sleep_events2"];
                            }
                            if (device.BeatToBeatEngine.Enable_HRV)
                            {
                                if (cparam_data2.HRV_Relax <= 0 && device.BeatToBeatEngine.channels_info.last_value["hrv_relax"] > 0.0)
                                    cparam_data2.HRV_Relax = device.BeatToBeatEngine.channels_info.last_value["hrv_relax"];
                            }

                            if (device.BeatToBeatEngine.Enable_ECG_QRS)
                            {
                                if (cparam_data2.ECG_QTc <= 0 && device.BeatToBeatEngine.channels_info.last_value["qrs_qt_interval"] > 0.0)
                                    cparam_data2.ECG_QTc = device.BeatToBeatEngine.channels_info.last_value["qrs_qt_interval"];
                                // ST values may be negative, so these two are taken whenever the
                                // engine value is nonzero rather than only when it is positive.
                                if (cparam_data2.ECG_STelevation == 0 && device.BeatToBeatEngine.channels_info.last_value["qrs_st_elevation"] != 0.0)
                                    cparam_data2.ECG_STelevation = device.BeatToBeatEngine.channels_info.last_value["qrs_st_elevation"];
                                if (cparam_data2.ECG_STdelta == 0 && device.BeatToBeatEngine.channels_info.last_value["qrs_st_delta"] != 0.0)
                                    cparam_data2.ECG_STdelta = device.BeatToBeatEngine.channels_info.last_value["qrs_st_delta"];
                            }
                        }
                    }
                }
                catch
                {

                }
            }

            // kFreq is the record's frequency relative to the primary rate. Example: 250 Hz
            // against 500 Hz gives 0.5.
            double kFreq = 1;
            if (frequency != device.PrimaryFrequency)
                kFreq = frequency / device.PrimaryFrequency;

            // For slower records the loop visits only every stepDecode-th primary step. Examples:
            // 500 / (2 × 125) = 2; 500 / (2 × 250) = 1; and 500 / (2 × 500) = 0, which becomes 1.
            int stepDecode = 1;
            if (frequency != device.PrimaryFrequency)
            {
                stepDecode = (int)(device.PrimaryFrequency / (frequency * 2));
                if (stepDecode <= 0)
                    stepDecode = 1;
            }

            // The start index makes the last visited step exactly arrDataSize − 1. Examples: a gap
            // of 7 with step 2 visits 0, 2, 4, 6, and a gap of 6 visits 1, 3, 5. That final step
            // is the only one that receives the real sample for waveform channels.
            for (int i = (int)((arrDataSize - 1) % stepDecode); i < arrDataSize; i = i + stepDecode)
            {
                for (int ch_i = 0; ch_i < sig.Size; ch_i++)
                {
                    var ch = sig.GetChannel(ch_i); if (ch == null) continue;
                    // Only channels in groups below 10 and in groups 20 and 21 are written by this
                    // decoder.
                    if (!(ch.group < 10 || ch.group == 20 || ch.group == 21)) continue;

                    // The channel's scale against the primary rate determines where step i lands.
                    // Example: lenSig 1000, i 3 and scale 0.5 give (int)(1003 × 0.5 + 1) = 502.
                    double kIndex2 = 1;
                    if (ch.frequency == frequency)
                        kIndex2 = kFreq;
                    else if (ch.frequency != device.PrimaryFrequency)
                        kIndex2 = ch.frequency / device.PrimaryFrequency;
                    double chSize = (int)(((lenSig) + i) * kIndex2 + 1);

                    bool is_new_size = false;
                    // For channels with a data offset, the offset is moved to 2000 samples before
                    // the end once more than 60000 samples lie past it. Example: length 70000 and
                    // offset 5000 move the offset to 68000. A result of zero or below turns the
                    // offset off.
                    if (ch.data.offset_enable > 0 && ch.SizeC - ch.data.offset > 60000)
                    {
                        ch.data.SetOffset((int)(ch.SizeC - 2000));
                        if (ch.data.offset <= 0)
                            ch.data.offset_enable = 0;
                    }

                    // After a parameter record, the event channel is grown to the target length
                    // and the event value goes into its last slot. A zero event leaves the slot as
                    // it is.
                    if (cparam_data_read && ch.ch_cattype == DTChCatType.Events && ch.ch_type1 == CHANNEL_TYPE.EVENTS)
                    {
                        if (ch.SizeC < chSize)
                            ch.SetSizeC(chSize);
                        if (Event > 0)
                            ch[(int)ch.SizeC - 1] = Event;
                    }
                    else
                    {
                        // The remaining parameter writers share one pattern. Grow the channel to
                        // the target; write the value if present; otherwise copy the device's last
                        // value into the slot only when the slot was just created, and leave the
                        // channel alone if it was not. The continue ends work on that channel for
                        // this step. This writer applies only when the engine does not own
                        // respiration.
                        if (cparam_data_read && ch.ch_cattype == DTChCatType.Respiration && ch.ch_type1 == CHANNEL_TYPE.RESPIRATION_RATE)
                        {
                            if (device.BeatToBeatEngine == null || (!device.BeatToBeatEngine.Enable_Respiration && !device.BeatToBeatEngine.Enable_RespirationRate))
                            {
                                if (ch.SizeC < chSize)
                                {
                                    ch.SetSizeC(chSize); is_new_size = true;
                                }
                                if (RespirationRate <= 0 && ch.SizeC > 1)
                                {
                                    if (is_new_size)
                                        ch[(int)ch.SizeC - 1] = device.channels_info.last_value["respiration_rate"];
                                    else
                                        continue;
                                }
                                else
                                    ch[(int)ch.SizeC - 1] = RespirationRate;
                                continue;
                            }
                        }

                        // Systolic pressure is written here only when the engine does not handle
                        // blood pressure.
                        if (cparam_data_read && ch.ch_cattype == DTChCatType.BloodPressure && ch.ch_type1 == CHANNEL_TYPE.BP_SYS)
                        {
                            if (device.BeatToBeatEngine == null || !device.BeatToBeatEngine.Enable_BloodPressure)
                            {
                                if (ch.SizeC < chSize)
                                {
                                    ch.SetSizeC(chSize); is_new_size = true;
                                }
                                if (bpSys <= 0 && ch.SizeC > 1)
                                {
                                    if (is_new_size)
                                        ch[(int)ch.SizeC - 1] = device.channels_info.last_value["bp_sys"];
                                    else
                                        continue;
                                }
                                else
                                    ch[(int)ch.SizeC - 1] = bpSys;
                                continue;
                            }
                        }

                        // EWS is stored at ten times its value. When the value is absent and the
                        // channel has at most one slot, the absent value itself is written.
                        if (cparam_data2 != null && ch.ch_cattype == DTChCatType.EWS)
                        {
                            if (device.BeatToBeatEngine == null || !device.BeatToBeatEngine.Enable_EWS)
                            {
                                if (ch.SizeC < chSize)
                                {
                                    ch.SetSizeC(chSize); is_new_size = true;
                                }
                                if (cparam_data2 == null || cparam_data2.EWS <= 0)
                                {
                                    if (ch.SizeC > 1)
                                    {
                                        if (is_new_size)
                                            ch[(int)ch.SizeC - 1] = device.channels_info.last_value["ews"] * 10;
                                        else
                                            continue;
                                    }
                                    else
                                        ch[(int)ch.SizeC - 1] = cparam_data2.EWS * 10;
                                }
                                else
                                    ch[(int)ch.SizeC - 1] = cparam_data2.EWS * 10;
                                continue;
                            }
                        }

                        // Derived hemodynamic channels are matched by type: CO_SV takes cardiac
                        // output × 10, SI stroke volume × 10, TFC takes TFC × 10, and ECG_Z2 takes
                        // SVRI unscaled. They are written only when the engine's CoSv flag is off.
                        if (cparam_data2 != null && ch.ch_cattype == DTChCatType.ICG)
                        {
                            if (device.BeatToBeatEngine == null || !device.BeatToBeatEngine.Enable_CoSv)
                            {
                                if (ch.ch_type1 == CHANNEL_TYPE.CO_SV)
                                {
                                    if (ch.SizeC < chSize)
                                    {
                                        ch.SetSizeC(chSize); is_new_size = true;
                                    }
                                    if (cparam_data2 == null || cparam_data2.CardiacOutput <= 0)
                                    {
                                        if (ch.SizeC > 1)
                                        {
                                            if (is_new_size)
                                                ch[(int)ch.SizeC - 1] = device.channels_info.last_value["cardiac_output"] * 10;
                                            else
                                                continue;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data2.CardiacOutput * 10;
                                    }
                                    else
                                        ch[(int)ch.SizeC - 1] = cparam_data2.CardiacOutput * 10;
                                    continue;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.SI)
                                {
                                    if (ch.SizeC < chSize)
                                    {
                                        ch.SetSizeC(chSize); is_new_size = true;
                                    }
                                    if (cparam_data2 == null || cparam_data2.StrokeVolume <= 0)
                                    {
                                        if (ch.SizeC > 1)
                                        {
                                            if (is_new_size)
                                                ch[(int)ch.SizeC - 1] = device.channels_info.last_value["stroke_volume"] * 10;
                                            else
                                                continue;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data2.StrokeVolume * 10;
                                    }
                                    else
                                        ch[(int)ch.SizeC - 1] = cparam_data2.StrokeVolume * 10;
                                    continue;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.TFC)
                                {
                                    if (ch.SizeC < chSize)
                                    {
                                        ch.SetSizeC(chSize); is_new_size = true;
                                    }
                                    if (cparam_data2 == null || cparam_data2.TFC <= 0)
                                    {
                                        if (ch.SizeC > 1)
                                        {
                                            if (is_new_size)
                                                ch[(int)ch.SizeC - 1] = device.channels_info.last_value["TFC"] * 10;
                                            else
                                                continue;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data2.TFC * 10;
                                    }
                                    else
                                        ch[(int)ch.SizeC - 1] = cparam_data2.TFC * 10;
                                    continue;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_Z2)
                                {
                                    if (ch.SizeC < chSize)
                                    {
                                        ch.SetSizeC(chSize); is_new_size = true;
                                    }
                                    if (cparam_data2 == null || cparam_data2.SVRI <= 0)
                                    {
                                        if (ch.SizeC > 1)
                                        {
                                            if (is_new_size)
                                                ch[(int)ch.SizeC - 1] = device.channels_info.last_value["SVRI"];
                                            else
                                                continue;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data2.SVRI;
                                    }
                                    else
                                        ch[(int)ch.SizeC - 1] = cparam_data2.SVRI;
                                    continue;
                                }
                            }
                        }

                        // Parameter channels are written when they belong to this record's group,
                        // or when they run below 10 Hz, which lets slow parameter channels in
                        // other groups receive parameter data.
                        if (cparam_data_read)
                        {
                            if (channelGroupID == ch.group || ch.frequency < 10)
                            {
                                if (ch.ch_cattype == DTChCatType.HeartRate)
                                {
                                    // When the engine handles RR this branch writes nothing, and
                                    // the channel goes on to the waveform matching below without a
                                    // match.
                                    if (device.BeatToBeatEngine == null || !device.BeatToBeatEngine.Enable_RR)
                                    {
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize); is_new_size = true;
                                        }
                                        if (hr <= 0 && ch.SizeC > 1)
                                        {
                                            if (is_new_size)
                                                ch[(int)ch.SizeC - 1] = device.channels_info.last_value["hr"];
                                            else
                                                continue;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = hr;
                                        continue;
                                    }
                                }
                                else if (cparam_data != null)
                                {
                                    // The second SpO2 channel has to be tested before the general
                                    // SpO2 category, since it belongs to that category too and
                                    // would otherwise take the first sensor's value.
                                    if (ch.ch_cattype == DTChCatType.SPO2 && ch.ch_type1 == CHANNEL_TYPE.SPO2_2)
                                    {
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize);
                                            is_new_size = true;
                                        }
                                        if (cparam_data == null || cparam_data.SPO2_2 <= 0 || cparam_data.SPO2_2 > 100)
                                        {
                                            if (ch.SizeC > 1)
                                            {
                                                if (is_new_size)
                                                    ch[(int)ch.SizeC - 1] = device.channels_info.last_value["spo2_2"];
                                                else
                                                    continue;
                                            }
                                            else
                                                ch[(int)ch.SizeC - 1] = cparam_data.SPO2_2;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data.SPO2_2;
                                        continue;
                                    }
                                    else if (ch.ch_cattype == DTChCatType.SPO2)
                                    {
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize);
                                            is_new_size = true;
                                        }
                                        if (cparam_data == null || cparam_data.SPO2 <= 0 || cparam_data.SPO2 > 100)
                                        {
                                            if (ch.SizeC > 1)
                                            {
                                                if (is_new_size)
                                                    ch[(int)ch.SizeC - 1] = device.channels_info.last_value["spo2"];
                                                else
                                                    continue;
                                            }
                                            else
                                                ch[(int)ch.SizeC - 1] = cparam_data.SPO2;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data.SPO2;
                                        continue;
                                    }
                                    else if (ch.ch_cattype == DTChCatType.Temperature)
                                    {
                                        // Temperature is stored in tenths. For example, 36.8 is
                                        // written as 368, and the filled value from the last value
                                        // is scaled the same way.
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize);
                                            is_new_size = true;
                                        }
                                        if (cparam_data == null || cparam_data.Temperature <= 0)
                                        {
                                            if (ch.SizeC > 1)
                                            {
                                                if (is_new_size)
                                                    ch[(int)ch.SizeC - 1] = device.channels_info.last_value["temperature"] * 10;
                                                else
                                                    continue;
                                            }
                                            else
                                                ch[(int)ch.SizeC - 1] = cparam_data.Temperature * 10;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data.Temperature * 10;
                                        continue;
                                    }
                                    else if (ch.ch_cattype == DTChCatType.Direction && ch.ch_type1 == CHANNEL_TYPE.DIRECTION)
                                    {
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize);
                                            is_new_size = true;
                                        }
                                        if (cparam_data == null || cparam_data.Accelerometer <= 0)
                                        {
                                            if (ch.SizeC > 1)
                                            {
                                                if (is_new_size)
                                                    ch[(int)ch.SizeC - 1] = device.channels_info.last_value["accelerometer"];
                                                else
                                                    continue;
                                            }
                                            else
                                                ch[(int)ch.SizeC - 1] = cparam_data.Accelerometer;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data.Accelerometer;
                                        continue;
                                    }
                                    else if (ch.ch_cattype == DTChCatType.Altitude)
                                    {
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize);
                                            is_new_size = true;
                                        }
                                        if (cparam_data == null || cparam_data.Elevation <= 0)
                                        {
                                            if (ch.SizeC > 1)
                                            {
                                                if (is_new_size)
                                                    ch[(int)ch.SizeC - 1] = device.channels_info.last_value["elevation"];
                                                else
                                                    continue;
                                            }
                                            else
                                                ch[(int)ch.SizeC - 1] = cparam_data.Elevation;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data.Elevation;
                                        continue;
                                    }
                                    else if (ch.ch_cattype == DTChCatType.Speed)
                                    {
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize);
                                            is_new_size = true;
                                        }
                                        if (cparam_data == null || cparam_data.Speed <= 0)
                                        {
                                            if (ch.SizeC > 1)
                                            {
                                                if (is_new_size)
                                                    ch[(int)ch.SizeC - 1] = device.channels_info.last_value["speed"];
                                                else
                                                    continue;
                                            }
                                            else
                                                ch[(int)ch.SizeC - 1] = cparam_data.Speed;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data.Speed;
                                        continue;
                                    }
                                    else if (ch.ch_cattype == DTChCatType.Battery)
                                    {
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize);
                                            is_new_size = true;
                                        }
                                        if (cparam_data == null || cparam_data.Battery <= 0)
                                        {
                                            if (ch.SizeC > 1)
                                            {
                                                if (is_new_size)
                                                    ch[(int)ch.SizeC - 1] = device.channels_info.last_value["battery"];
                                                else
                                                    continue;
                                            }
                                            else
                                                ch[(int)ch.SizeC - 1] = cparam_data.Battery;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data.Battery;
                                        continue;
                                    }
                                    else if (ch.ch_cattype == DTChCatType.GPSLocation && ch.ch_type1 == CHANNEL_TYPE.GPS_LONGITUDE)
                                    {
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize);
                                            is_new_size = true;
                                        }
                                        if (cparam_data == null || cparam_data.GPS_Longitude == 0)
                                        {
                                            if (ch.SizeC > 1)
                                            {
                                                if (is_new_size)
                                                    ch[(int)ch.SizeC - 1] = device.channels_info.last_value["gps_longitude"] * 10000000;
                                                else
                                                    continue;
                                            }
                                            else
                                                ch[(int)ch.SizeC - 1] = cparam_data.GPS_Longitude * 10000000;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data.GPS_Longitude * 10000000;
                                        continue;
                                    }
                                    else if (ch.ch_cattype == DTChCatType.GPSLocation && ch.ch_type1 == CHANNEL_TYPE.GPS_LATITUDE)
                                    {
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize);
                                            is_new_size = true;
                                        }
                                        if (cparam_data == null || cparam_data.GPS_Latitude == 0)
                                        {
                                            if (ch.SizeC > 1)
                                            {
                                                if (is_new_size)
                                                    ch[(int)ch.SizeC - 1] = device.channels_info.last_value["gps_latitude"] * 10000000;
                                                else
                                                    continue;
                                            }
                                            else
                                                ch[(int)ch.SizeC - 1] = cparam_data.GPS_Latitude * 10000000;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data.GPS_Latitude * 10000000;
                                        continue;
                                    }
                                    else if (ch.ch_cattype == DTChCatType.BodyPosition && ch.ch_type1 == CHANNEL_TYPE.BODY_POSITION)
                                    {
                                        if (ch.SizeC < chSize)
                                        {
                                            ch.SetSizeC(chSize);
                                            is_new_size = true;
                                        }
                                        if (cparam_data == null || cparam_data.BodyPosition == 0)
                                        {
                                            if (ch.SizeC > 1)
                                            {
                                                if (is_new_size)
                                                    ch[(int)ch.SizeC - 1] = device.channels_info.last_value["body_position"];
                                                else
                                                    continue;
                                            }
                                            else
                                                ch[(int)ch.SizeC - 1] = cparam_data.BodyPosition;
                                        }
                                        else
                                            ch[(int)ch.SizeC - 1] = cparam_data.BodyPosition;
                                        continue;
                                    }
                                }
                            }
                        }

                        // Waveform channels belong either to the record's group or to that group
                        // plus 20. Group 1 records, for example, feed groups 1 and 21.
                        if (channelGroupID == ch.group || channelGroupID + 20 == ch.group)
                        {
                            // The raw impedance value feeds the ICG channel. 32768 becomes the
                            // channel's invalid marker when status1 is 1. The sample is written at
                            // chSize − 1, which is an earlier slot than the last one if the
                            // channel was already longer than the target.
                            if (ch.ch_cattype == DTChCatType.ICG && ch.ch_type1 == CHANNEL_TYPE.ICG)
                            {
                                if (ch.SizeC < chSize)
                                {
                                    ch.SetSizeC(chSize); is_new_size = true;
                                }
                                double temp_value = Icg;
                                if (temp_value == 32768 && ch.status1 == 1)
                                    temp_value = ch.invalid_value;
                                if (temp_value == 0 && ch.SizeC > 1)
                                {
                                    if (is_new_size)
                                        ch[(int)ch.SizeC - 1] = device.channels_info.last_value["icg"];
                                }
                                else
                                {
                                    ch[(int)chSize - 1] = temp_value;
                                }
                            }
                            else if (ch.ch_cattype == DTChCatType.RespirationFlow)
                            {
                                // Respiration flow channels are chosen by type. Temperature takes
                                // Effort1, impedance takes the possibly filtered Effort2, and
                                // external takes Ps.
                                if (ch.ch_type1 == CHANNEL_TYPE.RESPIRATION_TEMPERATURE)
                                {
                                    if (ch.SizeC < chSize)
                                    {
                                        ch.SetSizeC(chSize); is_new_size = true;
                                    }
                                    double temp_value = Effort1;
                                    if (temp_value == 32768 && ch.status1 == 1)
                                        temp_value = ch.invalid_value;
                                    if (temp_value == 0 && ch.SizeC > 1)
                                    {
                                        if (is_new_size)
                                            ch[(int)ch.SizeC - 1] = device.channels_info.last_value["respiration_temp"];
                                        else
                                            continue;
                                    }
                                    else
                                    {
                                        ch[(int)chSize - 1] = temp_value;
                                    }
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.RESPIRATION_IMPEDANCE)
                                {
                                    if (ch.SizeC < chSize)
                                    {
                                        ch.SetSizeC(chSize); is_new_size = true;
                                    }
                                    double temp_value = Effort2;
                                    if (temp_value == 32768 && ch.status1 == 1)
                                        temp_value = ch.invalid_value;
                                    if (temp_value == 0 && ch.SizeC > 1)
                                    {
                                        if (is_new_size)
                                            ch[(int)ch.SizeC - 1] = device.channels_info.last_value["respiration_impedance"];
                                        else
                                            continue;
                                    }
                                    else
                                    {
                                        ch[(int)chSize - 1] = temp_value;
                                    }
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.RESPIRATION_EXTERNAL)
                                {
                                    if (ch.SizeC < chSize)
                                    {
                                        ch.SetSizeC(chSize); is_new_size = true;
                                    }
                                    double temp_value = Ps;
                                    if (temp_value == 32768 && ch.status1 == 1)
                                        temp_value = ch.invalid_value;
                                    if (temp_value == 0 && ch.SizeC > 1)
                                    {
                                        if (is_new_size)
                                            ch[(int)ch.SizeC - 1] = device.channels_info.last_value["respiration_pressure"];
                                        else
                                            continue;
                                    }
                                    else
                                    {
                                        ch[(int)chSize - 1] = temp_value;
                                    }
                                }
                            }
                            else if (ch.ch_cattype == DTChCatType.Effort)
                            {
                                // Effort belt channels take the two extra type-96 values, Res1 and
                                // Res2.
                                if (ch.ch_type1 == CHANNEL_TYPE.RESPIRATION_EFFORT_1)
                                {
                                    if (ch.SizeC < chSize)
                                    {
                                        ch.SetSizeC(chSize); is_new_size = true;
                                    }
                                    double temp_value = Res1;
                                    if (temp_value == 32768 && ch.status1 == 1)
                                        temp_value = ch.invalid_value;
                                    if (temp_value == 0 && ch.SizeC > 1)
                                    {
                                        if (is_new_size)
                                            ch[(int)ch.SizeC - 1] = device.channels_info.last_value["respiration_effort_belt"];
                                        else
                                            continue;
                                    }
                                    else
                                    {
                                        ch[(int)chSize - 1] = temp_value;
                                    }
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.RESPIRATION_EFFORT_2)
                                {
                                    if (ch.SizeC < chSize)
                                    {
                                        ch.SetSizeC(chSize); is_new_size = true;
                                    }
                                    double temp_value = Res2;
                                    if (temp_value == 32768 && ch.status1 == 1)
                                        temp_value = ch.invalid_value;
                                    if (temp_value == 0 && ch.SizeC > 1)
                                    {
                                        if (is_new_size)
                                            ch[(int)ch.SizeC - 1] = device.channels_info.last_value["respiration_effort_belt2"];
                                        else
                                            continue;
                                    }
                                    else
                                    {
                                        ch[(int)chSize - 1] = temp_value;
                                    }
                                }
                            }
                            else if (ch.ch_cattype == DTChCatType.PL)
                            {
                                // The pulse and local period channels take the mirrored Pp and
                                // Flow values. Earlier steps of a multi-sample gap are written as
                                // the channel's invalid marker, so only the final step carries the
                                // real sample.
                                if (ch.ch_type1 == CHANNEL_TYPE.PULSE)
                                {
                                    double temp_value = Pp;

                                    if (i < (arrDataSize - 1))
                                        temp_value = ch.invalid_value;

                                    if (temp_value == 32768 && ch.status1 == 1)
                                        temp_value = ch.invalid_value;
                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = temp_value;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.LOCAL_PERIOD)
                                {
                                    double temp_value = Flow;

                                    if (i < (arrDataSize - 1))
                                        temp_value = ch.invalid_value;

                                    if (temp_value == 32768 && ch.status1 == 1)
                                        temp_value = ch.invalid_value;
                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = temp_value;
                                }
                            }
                            else if (eeg_data != null && ch.ch_cattype == DTChCatType.EEG)
                            {
                                // These six EEG channel types read the generic fields Ch1 to Ch6,
                                // in the order Fp1, F3, C3, P3, O1 and F7. The ANC channel types
                                // below read the named fields instead. Each test is a separate if,
                                // but a channel has a single type, so at most one matches.
                                if (ch.ch_type1 == CHANNEL_TYPE.EEG_Fp1)
                                {
                                    double t = eeg_data.Ch1;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.EEG_F3)
                                {
                                    double t = eeg_data.Ch2;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.EEG_C3)
                                {
                                    double t = eeg_data.Ch3;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.EEG_P3)
                                {
                                    double t = eeg_data.Ch4;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.EEG_O1)
                                {
                                    double t = eeg_data.Ch5;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.EEG_F7)
                                {
                                    double t = eeg_data.Ch6;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }

                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_Fp1)
                                {
                                    double t = eeg_data.Fp1;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_F3)
                                {
                                    double t = eeg_data.F3;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_C3)
                                {
                                    double t = eeg_data.C3;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_P3)
                                {
                                    double t = eeg_data.P3;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_O1)
                                {
                                    double t = eeg_data.O1;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_F7)
                                {
                                    double t = eeg_data.F7;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_T3)
                                {
                                    double t = eeg_data.T3;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_T5)
                                {
                                    double t = eeg_data.T5;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_M1)
                                {
                                    double t = eeg_data.M1;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_Fz)
                                {
                                    double t = eeg_data.Fz;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_Cz)
                                {
                                    double t = eeg_data.Cz;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_Pz)
                                {
                                    double t = eeg_data.Pz;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_Fp2)
                                {
                                    double t = eeg_data.Fp2;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_F4)
                                {
                                    double t = eeg_data.F4;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_C4)
                                {
                                    double t = eeg_data.C4;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_P4)
                                {
                                    double t = eeg_data.P4;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_O2)
                                {
                                    double t = eeg_data.O2;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_F8)
                                {
                                    double t = eeg_data.F8;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_T4)
                                {
                                    double t = eeg_data.T4;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_T6)
                                {
                                    double t = eeg_data.T6;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.ANC_M2)
                                {
                                    double t = eeg_data.M2;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                            }
                            else if (emg_data != null && ch.ch_cattype == DTChCatType.EMG)
                            {
                                // Only the first two EMG channel types are fed here. Ch3 and Ch4
                                // are decoded but have no writer in this loop.
                                if (ch.ch_type1 == CHANNEL_TYPE.EMG_Ch1)
                                {
                                    double t = emg_data.Ch1;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                if (ch.ch_type1 == CHANNEL_TYPE.EMG_Ch2)
                                {
                                    double t = emg_data.Ch2;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                            }
                            else if (ecg_data != null && ch.ch_cattype == DTChCatType.ECG)
                            {
                                if (ch.ch_type1 == CHANNEL_TYPE.ECG_Lead_I || ch.ch_type1 == CHANNEL_TYPE.ECG_Leg_L)
                                {
                                    ch.SetSizeC(chSize);
                                    double t = ch.invalid_value;
                                    if (ecg_data.I != 0)
                                        t = ecg_data.I;
                                    else if (ecg_data.II != 0)
                                        t = ecg_data.II;
                                    else if (ecg_data.III != 0)
                                        t = ecg_data.III;

                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    if (t != ch.invalid_value)
                                        ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_Lead_II)
                                {
                                    // From lead II onward, each channel type takes the decoded
                                    // field one place earlier in this order: lead II gets I, lead
                                    // III gets II, aVF gets III, aVL gets aVF, aVR gets aVL, V1
                                    // gets aVR, V2 to V6 get V1 to V5, and the right leg gets V6.
                                    // Changing one mapping changes which channel a field lands in.
                                    double t = ecg_data.I;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_Lead_III)
                                {
                                    double t = ecg_data.II;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_aVF)
                                {
                                    double t = ecg_data.III;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_aVL)
                                {
                                    double t = ecg_data.aVF;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_aVR)
                                {
                                    double t = ecg_data.aVL;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_V1)
                                {
                                    double t = ecg_data.aVR;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_V2)
                                {
                                    double t = ecg_data.V1;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_V3)
                                {
                                    double t = ecg_data.V2;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_V4)
                                {
                                    double t = ecg_data.V3;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_V5)
                                {
                                    double t = ecg_data.V4;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_V6)
                                {
                                    double t = ecg_data.V5;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_Leg_R)
                                {
                                    double t = ecg_data.V6;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_Arm_R)
                                {
                                    // The arm and leg electrode types read RA, LA and LL, which
                                    // this method does not fill.
                                    double t = ecg_data.RA;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_Arm_L)
                                {
                                    double t = ecg_data.LA;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                                else if (ch.ch_type1 == CHANNEL_TYPE.ECG_Leg_F)
                                {
                                    double t = ecg_data.LL;
                                    if (i < (arrDataSize - 1))
                                        t = ch.invalid_value;

                                    if (t == 32768 && ch.status1 == 1)
                                        t = ch.invalid_value;

                                    ch.SetSizeC(chSize);
                                    ch[(int)ch.SizeC - 1] = t;
                                }
                            }
                        }
                    }
                }
            }


            // Alerts are checked only when the device has event settings. Each group has its own
            // timer, and the whole elapsed seconds must exceed 1, so 1.9 s truncates to 1 and does
            // not qualify; checks therefore run at least two seconds apart.
            if(device.EventSettings != null)
            {
                if (Event > 0 || hr > 30 || RespirationRate >= 4 || bpSys > 30)
                {
                    if ((long)DSDateTime.GetTimeSpanSeconds(w - device.EventsRefreshLast) > 1)
                    {
                        device.EventsRefreshLast = w;
                        if (RespirationRate >= 4 && RespirationRate <= 40)
                        {
                            // Each CheckAlert call passes an alert code, the signal, the matching
                            // channel entry and its key, and the same value three times. The
                            // windows here are narrower than the storing ones: systolic 41 to 219
                            // and diastolic 31 to 219.
                            CheckAlert(device, 1260, sig, device.channels_info.channel["respiration_rate"], "respiration_rate", RespirationRate, RespirationRate, RespirationRate);
                        }
                        if (bpSys > 40 && bpSys < 220)
                            CheckAlert(device, 1039, sig, device.channels_info.channel["bp_sys"], "bp_sys", bpSys, bpSys, bpSys);
                        if (bpDia > 30 && bpDia < 220)
                            CheckAlert(device, 1040, sig, device.channels_info.channel["bp_dia"], "bp_dia", bpDia, bpDia, bpDia);

                        if (hr >= 30 && hr <= 220)
                        {
                            // Heart rate is checked against two alert codes with the same value.
                            CheckAlert(device, 1028, sig, device.channels_info.channel["hr"], "hr", hr, hr, hr);
                            CheckAlert(device, 1087, sig, device.channels_info.channel["hr"], "hr", hr, hr, hr);
                        }
                        if (Event > 0)
                        {
                            CheckAlert(device, 1030, sig, device.channels_info.channel["event"], "event", Event, Event, Event);
                        }
                    }
                }
                // Parameter alerts use their own refresh time, so they are not held back by the
                // vital-sign timer above.
                if (cparam_data != null)
                {
                    if ((long)DSDateTime.GetTimeSpanSeconds(w - device.EventsRefreshLastVParam) > 1)
                    {
                        device.EventsRefreshLastVParam = w;
                        if (cparam_data.Battery > 0 && cparam_data.Battery <= 100)
                            CheckAlert(device, 1071, sig, device.channels_info.channel["battery"], "battery", cparam_data.Battery, cparam_data.Battery, cparam_data.Battery);
                        if (cparam_data.Accelerometer > 0 && cparam_data.Accelerometer < 256)
                            CheckAlert(device, 1093, sig, device.channels_info.channel["accelerometer"], "accelerometer", cparam_data.Accelerometer, cparam_data.Accelerometer, cparam_data.Accelerometer);
                        if (cparam_data.SPO2 > 40 && cparam_data.SPO2 <= 100)
                            CheckAlert(device, 1025, sig, device.channels_info.channel["spo2"], "spo2", cparam_data.SPO2, cparam_data.SPO2, cparam_data.SPO2);
                        if (cparam_data.Temperature > 20 && cparam_data.Temperature < 60)
                            CheckAlert(device, 1112, sig, device.channels_info.channel["temperature"], "temperature", cparam_data.Temperature, cparam_data.Temperature, cparam_data.Temperature);
                    }
                }

                // Derived-metric alerts have a third timer. The second event series reuses the
                // channel entry of the first series and passes its own key.
                if (cparam_data2 != null)
                {
                    if ((long)DSDateTime.GetTimeSpanSeconds(w - device.EventsRefreshLastCParam) > 1)
                    {
                        device.EventsRefreshLastCParam = w;
                        if (cparam_data2.ECGEvents > 0)
                            CheckAlert(device, 1096, sig, device.channels_info.channel["ecg_events"], "ecg_events", cparam_data2.ECGEvents, cparam_data2.ECGEvents, cparam_data2.ECGEvents);
                        if (cparam_data2.ECGEvents2 > 0)
                            CheckAlert(device, 1096, sig, device.channels_info.channel["ecg_events"], "ecg_events2", cparam_data2.ECGEvents2, cparam_data2.ECGEvents2, cparam_data2.ECGEvents2);
                        if (cparam_data2.EEGEvents > 0)
                            CheckAlert(device, 1150, sig, device.channels_info.channel["eeg_events"], "eeg_events", cparam_data2.EEGEvents, cparam_data2.EEGEvents, cparam_data2.EEGEvents);
                        if (cparam_data2.EEGEvents2 > 0)
                            CheckAlert(device, 1150, sig, device.channels_info.channel["eeg_events"], "eeg_events2", cparam_data2.EEGEvents2, cparam_data2.EEGEvents2, cparam_data2.EEGEvents2);
                        if (cparam_data2.SleepEvents > 0)
                            CheckAlert(device, 1149, sig, device.channels_info.channel["sleep_events"], "sleep_events", cparam_data2.SleepEvents, cparam_data2.SleepEvents, cparam_data2.SleepEvents);
                        if (cparam_data2.SleepEvents2 > 0)
                            CheckAlert(device, 1149, sig, device.channels_info.channel["sleep_events"], "sleep_events2", cparam_data2.SleepEvents2, cparam_data2.SleepEvents2, cparam_data2.SleepEvents2);
                        if (cparam_data2.EWS > 0)
                            CheckAlert(device, 1092, sig, device.channels_info.channel["ews"], "ews", cparam_data2.EWS, cparam_data2.EWS, cparam_data2.EWS);
                        if (cparam_data2.HRV_Relax > 0)
                            CheckAlert(device, 1100, sig, device.channels_info.channel["hrv_relax"], "hrv_relax", cparam_data2.HRV_Relax, cparam_data2.HRV_Relax, cparam_data2.HRV_Relax);
                        if (cparam_data2.ECG_QTc > 40 && cparam_data2.ECG_QTc < 800)
                            CheckAlert(device, 1107, sig, device.channels_info.channel["qrs_qt_interval"], "qrs_qt_interval", cparam_data2.ECG_QTc, cparam_data2.ECG_QTc, cparam_data2.ECG_QTc);
                        if (cparam_data2.ECG_STelevation != 0)
                            CheckAlert(device, 1105, sig, device.channels_info.channel["qrs_st_elevation"], "qrs_st_elevation", cparam_data2.ECG_STelevation, cparam_data2.ECG_STelevation, cparam_data2.ECG_STelevation);
                        if (cparam_data2.ECG_STdelta != 0)
                            CheckAlert(device, 1114, sig, device.channels_info.channel["qrs_st_delta"], "qrs_st_delta", cparam_data2.ECG_STdelta, cparam_data2.ECG_STdelta, cparam_data2.ECG_STdelta);
                    }
                }
            }
            else if (Event == 200 || Event == 1)
            {
                // Without event settings, an event value of 200 or 1 creates an event directly
                // instead of going through the alert check.
                CreateEvent(device, 1030, sig, device.channels_info.channel["event"], "event", Event, Event, Event, null, 1);
            }

            // Success is reported even when no channel matched, since the record was long enough
            // to decode.
            return 1;
        }

        /// <summary>
        /// Returns the number of bytes that DecodePackage reads for a type and width, so that the
        /// entry check can reject short arrays before any fixed-offset read. b is the bytes per
        /// sample; q is bits / 8, matching the offsets the EEG and EMG readers compute. Widths
        /// above 24 bits and types not listed return 0, which disables the check.
        /// </summary>
        private static int GetRequiredPackageLength(uint channelGroupType, byte bits)
        {
            // The parameter layouts ignore bits. Type 36 needs 28 bytes to reach the speed field
            // at 26–27, type 37 needs 12 for body position at 10–11, and type 96 needs five one-
            // or two-byte values.
            if (channelGroupType == 36) return 28;
            if (channelGroupType == 37) return 12;
            if (channelGroupType == 96) return bits <= 8 ? 5 : 10;
            int b = bits <= 8 ? 1 : bits <= 16 ? 2 : bits <= 24 ? 3 : 0;
            if (b == 0) return 0;
            int q = bits / 8;
            switch (channelGroupType)
            {
                // Single-sample layouts. Example: type 7 at 12 bits needs 2 bytes.
                case 1: case 2: case 3: case 7: case 16: return b;
                case 4: case 5: case 17: return 2 * b;
                // Three samples: I, pulse and flow for 6 and 8; three leads for 18; two leads with
                // pulse for 21; and the three EEG values read from offset 0 for 113.
                case 6: case 8: case 18: case 21: case 113: return 3 * b;
                // Four samples: four leads for 19, three leads with pulse for 22, and lead I,
                // pulse, respiration and effort for 25.
                case 19: case 22: case 25: return 4 * b;
                // Five samples: two leads, pulse, respiration and effort for 26; I, pulse, flow,
                // respiration and effort for 28 and 29; and I, pulse, flow, the skipped value and
                // respiration for 30.
                case 23: case 26: case 28: case 29: case 30: return 5 * b;
                // Eight leads for 20; the same plus pulse for 24; and those nine plus respiration
                // and effort for 27.
                case 20: return 8 * b;
                case 24: return 9 * b;
                case 27: return 11 * b;
                // Type 112 reads four EEG values from 0 and two EMG values from 4q. Example at 16
                // bits: max(8, 8 + 4) = 12.
                case 112: return Math.Max(4 * b, 4 * q + 2 * b);
                case 124: return 2 * q + 3 * b;
                // Type 115 reads two leading samples, nine EEG values, respiration and event: 11
                // samples after the 2q offset.
                case 115: return 2 * q + 11 * b;
                // Type 114 needs whichever end is further: 23 EEG values, 2 skipped, respiration
                // and event after 2q; or two EMG values at 25q. Example at 16 bits: max(4 + 54, 50
                // + 4) = 58.
                case 114: return Math.Max(2 * q + 27 * b, 25 * q + 2 * b);
                // Type 116 adds the 33 skipped bytes and four skipped samples on the EEG side, and
                // reads three EMG values at 38q. Example at 24 bits: max(6 + 87 + 33, 114 + 9) =
                // 126.
                case 116: return Math.Max(2 * q + 29 * b + 33, 38 * q + 3 * b);
                // Type 117 adds 129 skipped bytes and reads its EMG values at 70q. Example at 16
                // bits: max(4 + 58 + 129, 140 + 6) = 191.
                case 117: return Math.Max(2 * q + 29 * b + 129, 70 * q + 3 * b);
                default: return 0;
            }
        }
    }


}
