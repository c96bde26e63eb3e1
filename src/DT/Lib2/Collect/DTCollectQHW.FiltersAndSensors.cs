/*
 * Prepares per-device signal filtering and records pending device commands for the Quhwa collect
 * module. SetupFilters reads the device's collect options, normalizes the power filter setting for
 * some option types, and builds a per-channel list of IIR filters in device.qfilters. BPDoMeasure
 * and SetSensorValue only store their arguments in instance fields, so acting on them is left to
 * code that reads those fields later. SpO2Correct returns its input unchanged.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect.Communication;
using GALRALIX.DT.Proc;
using GALRALIX.Lib.DSTime;
using GALRALIX.Lib.Storage.Base;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.DM;
using System.Collections.Generic;

namespace GALRALIX.DT.Lib2.Collect
{
	/// <summary>
	/// DTCollectQHW: base Quhwa data collect module
    /// - launch data collect server, support one or more client device connect
    /// - decode received data to get one or more samples
    /// - write samples to the signal file and save to device local database or result server
	/// </summary>
	public partial class DTCollectQHW : DTCollectBase2
	{
        /// <summary>
        /// Rebuilds device.qfilters from device.CollectOpt and the channels in device.S, and always
        /// returns 1. Filters are added to each channel's list in a fixed order: power-line first,
        /// then EEG low-pass, then EEG high-pass.
        /// </summary>
        public int SetupFilters(int deviceConnIndex, DTQHWDevice device)
		{
            // For HW9N options whose data type is not UInt24, setting 3 becomes 0 and setting 1
            // becomes 2. Neither of the two values that trigger a power-line filter below survives
            // this step. The change is written back into CollectOpt itself, not only into the
            // device.
            if (device.CollectOpt is DTDOCollectOptHW9N && (device.CollectOpt.DataType != GALRALIX.Lib.Utils.DSDataType.UInt24))
            {
                if (device.CollectOpt.PowerFilter == 3)
                {
                    device.CollectOpt.PowerFilter = 0;
                }

                if (device.CollectOpt.PowerFilter == 1)
                {
                    device.CollectOpt.PowerFilter = 2;
                }
            }
            device.PowerFilter = device.CollectOpt.PowerFilter;

            // Cleared first so filters from an earlier setup never carry over. It stays null when
            // none of the filter conditions hold.
            device.qfilters = null;
            if (device.PowerFilter == 1 || device.PowerFilter == 3 ||
                device.CollectOpt.EEG_HPF > 1000 || device.CollectOpt.EEG_LPF > 1000)
            {
                // Holds one slot per channel index of device.S. A slot's list is created only when
                // a filter is first added to it, so channels that get no filter keep a null entry.
                device.qfilters = new IList<IDTQFilter>[device.S.Size];
                if (device.PowerFilter == 1 || device.PowerFilter == 3)
                {
                    for (int i=0; i<device.S.Size; i++)
                    {
                        DTChannel channel = device.S[i];
                        if (channel != null)
                        {
                            // Only ECG, EEG and EMG channels get a power-line filter; other
                            // channel types and null channel slots are skipped.
                            if (channel.ch_cattype == DTChCatType.ECG || channel.ch_cattype == DTChCatType.EEG || channel.ch_cattype == DTChCatType.EMG)
                            {
                                // Setting 1 yields 60 and setting 3 yields 50; no other setting
                                // reaches this point.
                                double powerFreq = 50f;
                                if (device.PowerFilter == 1)
                                {
                                    powerFreq = 60f;
                                }
                                else if (device.PowerFilter == 3)
                                {
                                    powerFreq = 50;
                                }

                                // EEG channels get 4 poles, while ECG and EMG channels get 2.
                                int poleCount = 2;
                                if (channel.ch_cattype == DTChCatType.EEG)
                                {
                                    poleCount = 4;
                                }

                                IDTQFilter q_filter = DTQFilterCreator.GetFilterIIR(3, channel, powerFreq, 0, poleCount);
                                if (device.qfilters[i] == null)
                                {
                                    device.qfilters[i] = new DSArrayList<IDTQFilter>();
                                }
                                device.qfilters[i].Add(q_filter);
                            }
                        }
                    }
                }

                if (device.CollectOpt.EEG_LPF > 1000)
                {
                    // An EEG_LPF above 1000 is converted by DTQHWProtocol.GetEEG_LPF into the
                    // cutoff passed to the filter. Only EEG channels receive this filter, with 4
                    // poles.
                    double eeg_lpf = DTQHWProtocol.GetEEG_LPF(device.CollectOpt.EEG_LPF);
                    for (int i = 0; i < device.S.Size; i++)
                    {
                        DTChannel channel = device.S[i];
                        if (channel != null)
                        {
                            if (channel.ch_cattype == DTChCatType.EEG)
                            {
                                int poleCount = 4;

                                IDTQFilter q_filter = DTQFilterCreator.GetFilterIIR(2, channel, eeg_lpf, 0, poleCount);
                                if (device.qfilters[i] == null)
                                {
                                    device.qfilters[i] = new DSArrayList<IDTQFilter>();
                                }
                                device.qfilters[i].Add(q_filter);
                            }
                        }
                    }
                }
                if (device.CollectOpt.EEG_HPF > 1000)
                {
                    // Same pattern as the low-pass block, here using GetEEG_HPF for the cutoff and
                    // giving EEG channels a 2-pole filter.
                    double eeg_hpf = DTQHWProtocol.GetEEG_HPF(device.CollectOpt.EEG_HPF);
                    for (int i = 0; i < device.S.Size; i++)
                    {
                        DTChannel channel = device.S[i];
                        if (channel != null)
                        {
                            if (channel.ch_cattype == DTChCatType.EEG)
                            {
                                int poleCount = 2;

                                IDTQFilter q_filter = DTQFilterCreator.GetFilterIIR(1, channel, eeg_hpf, 0, poleCount);
                                if (device.qfilters[i] == null)
                                {
                                    device.qfilters[i] = new DSArrayList<IDTQFilter>();
                                }
                                device.qfilters[i].Add(q_filter);
                            }
                        }
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Only records the requested measurement type and cuff type (default -1) in fields; no
        /// command is sent from this method.
        /// </summary>
        public virtual void BPDoMeasure(int measurement_type, int cuff_type = -1)
        {
            bpDoMeasuerCuffType = cuff_type;
            bpDoMeasuerType = measurement_type;
        }

        /// <summary>
        /// Stores the request in fields for later use. sensor_data is kept by reference, so any
        /// later change the caller makes to that list is visible through set_sensor_data.
        /// </summary>
        public virtual void SetSensorValue(DTQHWDevice device, uint cmd, uint sensor_id, IList<byte> sensor_data)
        {
            set_sensor_device = device;
            set_sensor_cmd = cmd;
            set_sensor_id = sensor_id;
            set_sensor_data = sensor_data;
        }

        /// <summary>
        /// The value returned by IsCertificationMode does not affect the result, so spo2 comes back
        /// exactly as given; for example, 97 returns 97.
        /// </summary>
        public int SpO2Correct(int spo2)
        {
            DTUtilsStatic.IsCertificationMode();
            return spo2;
        }
    }
}
