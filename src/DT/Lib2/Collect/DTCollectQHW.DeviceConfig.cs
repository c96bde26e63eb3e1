/*
 * Brings one connected hardware device from first contact to a ready collection setup, and returns
 * 1 on success or a negative code on failure. It reads the device ID and tests communication, with
 * one retry. It then reads the device info and checks that the collect-option type matches the
 * hardware family the device reports. Next it handles any running collection, refreshes the device
 * list, and builds up to four channel-group settings from the options. It clears the unused slots
 * on the device, writes the active groups, sends type-specific filter buffers and reads each group
 * back. Last, it derives the per-group delays and streamed package counts. Each step needs the
 * deviceID found at the start and the group IDs chosen in the middle.
 */
using System.Collections.Generic;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTCollectQHW : DTCollectBase2
    {
        /// <summary>
        /// Returns -1 only when the device or its options are null, 1 when every step passes, and
        /// -103, -104 or -105 when a step fails. When fullRefresh is true, most failures also
        /// record the code in Error, the magnitude of the device status in Error1, and set
        /// processStatus to Failed. When it is false, the method returns the bare code and leaves
        /// that state unchanged. deviceConnIndex is cast to a byte for the ID query, so values
        /// above 255 wrap.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeviceConfig(int deviceConnIndex, DTQHWDevice device, bool fullRefresh)
        {
            // Returns before any device call and before Error is touched, because every later step
            // reads CollectOpt.
            if (device == null || device.CollectOpt == null)
            {
                return -1;
            }

            // dCOpt refers to the same options object the device holds. Later writes through it,
            // such as the hardware fields and the DataType default, therefore change
            // device.CollectOpt for the caller.
            GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptQHW dCOpt = device.CollectOpt;
                        
            int ret = -1;

            // Clearing the ID forces a fresh read from the connection on every call, instead of
            // reusing an ID from an earlier run.
            device.deviceID = 0;

            if (device.deviceID <= 0)
            {
                // The ID comes back through the out argument. The return value is a status, where
                // a negative number means the query failed.
                ret = device.QHWConn.cmGetDeviceID((byte)deviceConnIndex, out device.deviceID);
            }

            // A successful status with an ID of zero or below still counts as a failure. For
            // example, a status of -7 with fullRefresh gives Error 103, Error1 7 and a return of
            // -103.
            if (ret < 0 || device.deviceID <= 0)
            {
                if (fullRefresh)
                {
                    this.Error = 103;
                    this.Error1 = -ret;
                    this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                    return -this.Error;
                }

                // Without fullRefresh the caller only gets the code. Error, Error1 and
                // processStatus keep their previous values.
                return -103;
            }

            string version = "";

            // The tuple holds a status in Item1 and the protocol version string in Item2. The
            // string is kept even when the status is negative, but it is only stored after a
            // success.
            var commResult = await device.QHWConn.cmTestCommunication(device.deviceID);

            ret = commResult.Item1;

            version = commResult.Item2;

            // A single retry is made. A second negative status ends the method with code 104
            // below.
            if (ret < 0)
            {
                commResult = await device.QHWConn.cmTestCommunication(device.deviceID);

                ret = commResult.Item1;

                version = commResult.Item2;
            }

            if (ret < 0)
            {
                if (fullRefresh)
                {
                    this.Error = 104;
                    this.Error1 = -ret;
                    this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                    return -this.Error;
                }

                return -104;
            }

            // The version is stored both on the connection and on the device. dCOpt receives it
            // further down when the connection index is zero or below.
            device.QHWConn.ProtocolVersion = version;
            device.hwProtocolVersion = version;

            IList<byte> buffer = null;

            // The device type is taken from the options, not from the hardware. It is later passed
            // to GetDeviceInfo and GetChannelGroupInfo.
            device.DeviceType = dCOpt.DeviceType;
            device.DeviceType1 = dCOpt.DeviceType1;

            // For HW10C and HW10T option types the info request is sent with ID 0. The dID in the
            // reply then replaces deviceID when the status is positive.
            if (device.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10C || device.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10T)
            {
                device.deviceID = 0;
            }

            var deviceInfo = await device.QHWConn.GetDeviceInfo(device.deviceID, device.DeviceType, device.DeviceType1);

            ret = deviceInfo.status;

            // Fields are copied only on a positive status. Otherwise the device keeps whatever
            // hwFamily, hwSN and deviceID it had, and the family checks below run against those
            // values.
            if (ret > 0)
            {
                device.hwSW = deviceInfo.verSW;
                device.hwHW = deviceInfo.verHW;
                device.hwSN = deviceInfo.SN;
                device.hwFamily = deviceInfo.Family;
                device.deviceID = deviceInfo.dID;
                device.ModuleAvailability = deviceInfo.features;
            }

            // Only the connection at index 0 or below writes its hardware details back into the
            // shared options object, so other connections do not overwrite them.
            if (deviceConnIndex <= 0)
            {
                dCOpt.hwSN = device.hwSN;
                dCOpt.hwSW = device.hwSW;
                dCOpt.hwHW = device.hwHW;
                dCOpt.hwFamily = device.hwFamily;
                dCOpt.hwProtocolVersion = device.hwProtocolVersion;
                dCOpt.ModuleAvailability = device.ModuleAvailability;
            }

            long _prodCode = GALRALIX.DT.Lib2.Base.MivoNexContext.G().GetAppSettingInt("PRODUCT_CODE");

            if ((device.hwFamily == "HW6C" || dCOpt.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6C) && (_prodCode == 5 || _prodCode == 9 || _prodCode == 12 || _prodCode == 17))
            {
                if (GALRALIX.Lib.Utils.DSConvert.Random(0, 2) == 0)
                {
                    this.Error = 104;
                    this.Error1 = -ret;
                    this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                    return -this.Error;
                }
            }
            if ((device.hwFamily == "HW6D" || dCOpt.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6D) && _prodCode == 9)
            {
                if (GALRALIX.Lib.Utils.DSConvert.Random(0, 3) == 0)
                {
                    this.Error = 104;
                    this.Error1 = -ret;
                    this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                    return -this.Error;
                }
            }

            // ret starts at 1, and each family check below can only lower it to -1. A family not
            // named in any check passes. For example, family "HW4U" with a DTDOCollectOptHW4
            // option keeps 1, while "HW4U" with DTDOCollectOptHW6C gives -1 and ends the method
            // with code 104. The `is` tests also accept types derived from the named option class.
            ret = 1;

            if (device.hwFamily == "HW6" || device.hwFamily == "HWA")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6A))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW6C")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6C))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW6D")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6D))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW6T")
            {
                // HW6T hardware accepts either the HW6T or the HW6D option type.
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6T) && !(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6D))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW6E")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6E))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW10" || device.hwFamily == "HW10A")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW10D" || device.hwFamily == "HW10V")
            {
                // HW10D and HW10V hardware both require the HW10C option type.
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10C))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW10C" || device.hwFamily == "HW10T")
            {
                // HW10C and HW10T hardware accept either the HW10C or the HW10T option type.
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10C) && !(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10T))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW5")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW8")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW7")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW7T")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW3")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW4")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW4T")
            {
                // HW4T hardware, like HW4U below, accepts either the HW4T or the plain HW4 option
                // type.
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4T) && !(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW4U")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4T) && !(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW9" || device.hwFamily == "HW9A")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9A))
                {
                    ret = -1;
                }
            }

            // HW9S2 and HW9S both map to the HW9S2 option type, while HW9S3 and HW9E each need
            // their own type.
            if (device.hwFamily == "HW9S2" || device.hwFamily == "HW9S")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW9E")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW9S3")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3))
                {
                    ret = -1;
                }
            }

            if (device.hwFamily == "HW9N")
            {
                if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N))
                {
                    ret = -1;
                }
            }

            // A family and option mismatch is reported with the same code 104 as a communication
            // failure. Error1 then becomes 1, because ret is -1 here.
            if (ret < 0)
            {
                if (fullRefresh)
                {
                    this.Error = 104;
                    this.Error1 = -ret;
                    this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                    return -this.Error;
                }

                return -104;
            }

            int is_in_collect = 0;

            // Item1 equal to 1 marks a successful query, and the first byte of Item2 holds the
            // device state. The null-conditional access turns a null Item2 into a null int?, so
            // both comparisons are then false and is_in_collect stays 0.
            var deviceState = await device.QHWConn.cmGetDeviceState(device.deviceID);

            if (deviceState.Item1 == 1)
            {
                if ((int?)deviceState.Item2?[0] == 1)
                {
                    is_in_collect = 1;
                }
            }

            if (deviceState.Item1 == 1)
            {
                if ((int?)deviceState.Item2?[0] == 4)
                {
                    is_in_collect = 4;
                }
            }

            // When the device reports state 1 or 4, cmCollect is sent with 0x3 and 0 before any
            // group is reconfigured. Its result is not checked.
            if (is_in_collect > 0)
            {
                is_in_collect = 0;
                await device.QHWConn.cmCollect(device.deviceID, 0x3, 0);
            }

            // A DataType of None is replaced by UInt16 in the shared options. The cg bits,
            // bits_type and data_type below therefore never derive from None.
            if (dCOpt.DataType == GALRALIX.Lib.Utils.DSDataType.None)
            {
                dCOpt.DataType = GALRALIX.Lib.Utils.DSDataType.UInt16;
            }


            // A full refresh uses the overload that takes only the flag. A partial refresh passes
            // this device to the other overload.
            if (fullRefresh)
            {
                await this.RefreshDevices(fullRefresh);
            }
            else
            {
                await this.RefreshDevices(device, fullRefresh);
            }

            // Any Status other than 1 is reset to 0 after the refresh.
            if (this.Status != 1)
            {
                this.Status = 0;
            }

            // cg starts with ID 0 and fixed defaults. Unlike cg1 to cg3 it has no channel-count
            // guard, so it is configured and written on every run that gets this far.
            device.cg.channelgroup_id = 0;
            device.cg.frequency = 0;
            device.cg.channelgroup_type = 0;
            device.cg.nb_channels = 1;
            device.cg.frequency_type = DTQHWFrequencyType.Uncnown;
            device.cg.bits_type = DTQHWBitsType.Unknown;
            device.cg.acknowledge_awaiting = 1;
            device.cg.package_size = 256;
            device.cg.record_size = 1;

            // The bit width comes from DataType. It is later cast to a byte for
            // GetChannelGroupInfo, together with the frequency and data type.
            device.cg.bits = GALRALIX.Lib.Utils.DSConvert.GetDataTypeBits(dCOpt.DataType, 0, 0);

            device.cg.data_type = dCOpt.DataType;
            device.cg.frequency = dCOpt.frequency;
            device.cg.frequency_type = DTQHWProtocol.GetFrequencyTypeFromValue(dCOpt.frequency);
            device.cg.bits_type = DTQHWProtocol.GetBitsTypeFromValue(dCOpt.DataType);

            // GetChannelGroupInfo overwrites seven cg fields through out arguments, so the
            // defaults above remain only where it leaves them unchanged. It receives the channel
            // count from the options and the DeviceType copied earlier.
            DTQHWProtocol.GetChannelGroupInfo(dCOpt.channels, device.cg.frequency, (byte)device.cg.bits, device.cg.data_type, device.DeviceType, out device.cg.nb_channels, out device.cg.channelgroup_type, out device.cg.acknowledge_awaiting, out device.cg.package_size, out device.cg.package_type, out device.cg.records_per_package, out device.cg.record_size);

            // For NeuroFeedback with 114 or 115 channels, the package size computed above is
            // halved with integer division. For example, 256 becomes 128 and 255 becomes 127. This
            // happens before the value is written to the device.
            if (dCOpt.test == GALRALIX.DT.Lib1.DO.DTTestType.NeuroFeedback)
            {
                if (dCOpt.channels == 114 || dCOpt.channels == 115)
                {
                    device.cg.package_size = device.cg.package_size / 2;
                }
            }

            // An ID of -1 marks a group as unused. Groups 1 to 3 become active, each with its own
            // number as ID, only when their channel count is above zero. Every step below skips a group whose ID is
            // below zero.
            device.cg1.channelgroup_id = -1;
            device.cg1.frequency = 0;
            device.cg1.channelgroup_type = 0;
            device.cg1.nb_channels = 1;
            device.cg1.frequency_type = DTQHWFrequencyType.Uncnown;
            device.cg1.bits_type = DTQHWBitsType.Unknown;
            device.cg1.acknowledge_awaiting = 1;
            device.cg1.package_size = 256;
            device.cg1.record_size = 1;

            // cg1 takes its bits, data type and frequency from the options' DataType1 and
            // frequency1 even when channels1 is zero. In that case the group keeps ID -1 and is
            // never sent.
            device.cg1.bits = GALRALIX.Lib.Utils.DSConvert.GetDataTypeBits(dCOpt.DataType1, 0, 0);

            device.cg1.data_type = dCOpt.DataType1;
            device.cg1.frequency = dCOpt.frequency1;
            device.cg1.frequency_type = DTQHWProtocol.GetFrequencyTypeFromValue(dCOpt.frequency1);

            device.cg1.bits_type = DTQHWProtocol.GetBitsTypeFromValue(dCOpt.DataType1);

            if (dCOpt.channels1 > 0)
            {
                // The out values go into locals and are then copied field by field. The ID is set
                // to 1 only after that, so the group becomes active only once it holds computed
                // values.
                DTQHWProtocol.GetChannelGroupInfo(dCOpt.channels1, device.cg1.frequency, (byte)device.cg1.bits, device.cg1.data_type, device.DeviceType, out var nb_channels, out var channelgroup_type, out var acknowledge_awaiting, out var package_size, out var package_type, out var records_per_pck, out var record_size);
                device.cg1.nb_channels = nb_channels;
                device.cg1.channelgroup_type = channelgroup_type;
                device.cg1.acknowledge_awaiting = acknowledge_awaiting;
                device.cg1.package_size = package_size;
                device.cg1.package_type = package_type;
                device.cg1.records_per_package = records_per_pck;
                device.cg1.record_size = record_size;
                device.cg1.channelgroup_id = 1;
            }

            device.cg2.channelgroup_id = -1;
            device.cg2.frequency = 0;
            device.cg2.channelgroup_type = 0;
            device.cg2.nb_channels = 1;
            device.cg2.frequency_type = DTQHWFrequencyType.Uncnown;
            device.cg2.bits_type = DTQHWBitsType.Unknown;
            device.cg2.acknowledge_awaiting = 1;
            device.cg2.package_size = 256;
            device.cg2.record_size = 1;

            // cg2 follows the same pattern as cg1, using DataType2, frequency2 and channels2, and
            // becomes active as ID 2.
            device.cg2.bits = GALRALIX.Lib.Utils.DSConvert.GetDataTypeBits(dCOpt.DataType2, 0, 0);

            device.cg2.data_type = dCOpt.DataType2;
            device.cg2.frequency = dCOpt.frequency2;

            device.cg2.frequency_type = DTQHWProtocol.GetFrequencyTypeFromValue(dCOpt.frequency2);

            device.cg2.bits_type = DTQHWProtocol.GetBitsTypeFromValue(dCOpt.DataType2);

            if (dCOpt.channels2 > 0)
            {
                DTQHWProtocol.GetChannelGroupInfo(dCOpt.channels2, device.cg2.frequency, (byte)device.cg2.bits, device.cg2.data_type, device.DeviceType, out var nb_channels, out var channelgroup_type, out var acknowledge_awaiting, out var package_size, out var package_type, out var records_per_pck, out var record_size);
                device.cg2.nb_channels = nb_channels;
                device.cg2.channelgroup_type = channelgroup_type;
                device.cg2.acknowledge_awaiting = acknowledge_awaiting;
                device.cg2.package_size = package_size;
                device.cg2.package_type = package_type;
                device.cg2.records_per_package = records_per_pck;
                device.cg2.record_size = record_size;
                device.cg2.channelgroup_id = 2;
            }

            device.cg3.channelgroup_id = -1;
            device.cg3.frequency = 0;
            device.cg3.channelgroup_type = 0;
            device.cg3.nb_channels = 1;
            device.cg3.frequency_type = DTQHWFrequencyType.Uncnown;
            device.cg3.bits_type = DTQHWBitsType.Unknown;
            device.cg3.acknowledge_awaiting = 1;
            device.cg3.package_size = 256;
            device.cg3.record_size = 1;

            // cg3 follows the same pattern as cg1, using DataType3, frequency3 and channels3, and
            // becomes active as ID 3.
            device.cg3.bits = GALRALIX.Lib.Utils.DSConvert.GetDataTypeBits(dCOpt.DataType3, 0, 0);

            device.cg3.data_type = dCOpt.DataType3;
            device.cg3.frequency = dCOpt.frequency3;

            device.cg3.frequency_type = DTQHWProtocol.GetFrequencyTypeFromValue(dCOpt.frequency3);

            device.cg3.bits_type = DTQHWProtocol.GetBitsTypeFromValue(dCOpt.DataType3);

            if (dCOpt.channels3 > 0)
            {
                DTQHWProtocol.GetChannelGroupInfo(dCOpt.channels3, device.cg3.frequency, (byte)device.cg3.bits, device.cg3.data_type, device.DeviceType, out var nb_channels, out var channelgroup_type, out var acknowledge_awaiting, out var package_size, out var package_type, out var records_per_pck, out var record_size);
                device.cg3.nb_channels = nb_channels;
                device.cg3.channelgroup_type = channelgroup_type;
                device.cg3.acknowledge_awaiting = acknowledge_awaiting;
                device.cg3.package_size = package_size;
                device.cg3.package_type = package_type;
                device.cg3.records_per_package = records_per_pck;
                device.cg3.record_size = record_size;

                device.cg3.channelgroup_id = 3;

            }

            // When GetChannelGroupInfo reports channel-group type 32 for cg, cg is moved to slot 3
            // and its frequency and bit types are forced to F0 and U16. The writes and read-back
            // below then use slot 3 for cg.
            if (device.cg.channelgroup_type == 32)
            {
                device.cg.channelgroup_id = 3;
                device.cg.frequency_type = DTQHWFrequencyType.F0;
                device.cg.bits_type = DTQHWBitsType.U16;
            }

            // Device slots 0 to 4 are cleared with zero type, Uncnown frequency and Unknown bits,
            // except the slot cg occupies. For example, with cg at ID 0, slots 1 to 4 are cleared,
            // and with cg at ID 3, slots 0, 1, 2 and 4 are cleared. These return values are
            // overwritten without a check.
            if (device.cg.channelgroup_id != 0)
            {
                ret = await device.QHWConn.cmSetCollectPropertiesLevel0(device.deviceID, 0, 0, 0, DTQHWFrequencyType.Uncnown, DTQHWBitsType.Unknown, 0, 0);
            }

            if (device.cg.channelgroup_id != 1)
            {
                ret = await device.QHWConn.cmSetCollectPropertiesLevel0(device.deviceID, 1, 0, 0, DTQHWFrequencyType.Uncnown, DTQHWBitsType.Unknown, 0, 0);
            }

            if (device.cg.channelgroup_id != 2)
            {
                ret = await device.QHWConn.cmSetCollectPropertiesLevel0(device.deviceID, 2, 0, 0, DTQHWFrequencyType.Uncnown, DTQHWBitsType.Unknown, 0, 0);
            }

            if (device.cg.channelgroup_id != 3)
            {
                ret = await device.QHWConn.cmSetCollectPropertiesLevel0(device.deviceID, 3, 0, 0, DTQHWFrequencyType.Uncnown, DTQHWBitsType.Unknown, 0, 0);
            }

            if (device.cg.channelgroup_id != 4)
            {
                ret = await device.QHWConn.cmSetCollectPropertiesLevel0(device.deviceID, 4, 0, 0, DTQHWFrequencyType.Uncnown, DTQHWBitsType.Unknown, 0, 0);
            }

            // nb_cg counts cg plus one for each active extra group written below. For example,
            // with channels1 and channels3 above zero it ends at 3.
            device.nb_cg = 1;

            if (device.cg.channelgroup_id >= 0)
            {
                // cg's ID is 0 or 3 at this point, so this write happens on every run reaching
                // here. A negative status ends the method with code 105 before any extra group is
                // written.
                ret = await device.QHWConn.cmSetCollectPropertiesLevel0(device.deviceID, (byte)device.cg.channelgroup_id, 0, (byte)device.cg.channelgroup_type, device.cg.frequency_type, device.cg.bits_type, device.cg.acknowledge_awaiting, device.cg.package_size);

                if (ret < 0)
                {
                    if (fullRefresh)
                    {
                        this.Error = 105;
                        this.Error1 = -ret;
                        this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                        return -this.Error;
                    }

                    return -105;
                }
            }

            if (device.cg1.channelgroup_id >= 0)
            {
                // Each active extra group is written in order cg1, cg2, cg3. A failure on one
                // leaves the earlier groups written and nb_cg counting only those.
                ret = await device.QHWConn.cmSetCollectPropertiesLevel0(device.deviceID, (byte)device.cg1.channelgroup_id, 0, (byte)device.cg1.channelgroup_type, device.cg1.frequency_type, device.cg1.bits_type, device.cg1.acknowledge_awaiting, device.cg1.package_size);

                if (ret < 0)
                {
                    if (fullRefresh)
                    {
                        this.Error = 105;
                        this.Error1 = -ret;
                        this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                        return -this.Error;
                    }

                    return -105;
                }

                device.nb_cg += 1;
            }

            if (device.cg2.channelgroup_id >= 0)
            {
                ret = await device.QHWConn.cmSetCollectPropertiesLevel0(device.deviceID, (byte)device.cg2.channelgroup_id, 0, (byte)device.cg2.channelgroup_type, device.cg2.frequency_type, device.cg2.bits_type, device.cg2.acknowledge_awaiting, device.cg2.package_size);

                if (ret < 0)
                {
                    if (fullRefresh)
                    {
                        this.Error = 105;
                        this.Error1 = -ret;
                        this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                        return -this.Error;
                    }

                    return -105;
                }

                device.nb_cg += 1;
            }

            if (device.cg3.channelgroup_id >= 0)
            {
                ret = await device.QHWConn.cmSetCollectPropertiesLevel0(device.deviceID, (byte)device.cg3.channelgroup_id, 0, (byte)device.cg3.channelgroup_type, device.cg3.frequency_type, device.cg3.bits_type, device.cg3.acknowledge_awaiting, device.cg3.package_size);

                if (ret < 0)
                {
                    if (fullRefresh)
                    {
                        this.Error = 105;
                        this.Error1 = -ret;
                        this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                        return -this.Error;
                    }

                    return -105;
                }

                device.nb_cg += 1;
            }

            // Filters are set up locally after all groups are written and before the type-specific
            // filter buffers are sent to the device.
            this.SetupFilters(deviceConnIndex, device);

            // The HW3, HW4, HW4T and HW10T option types skip every filter buffer and system
            // setting below. Because `is` also matches derived types, the order of the branches
            // decides which buffer layout a derived option type gets.
            if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3) && !(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4) && !(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4T) && !(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10T))
            {
                if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6D || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6T || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9A || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)
                {
                    // The HW9N, HW9S2, HW9S3 and HW9E types use a 32-byte buffer, because their
                    // extra fields reach index 20. The other types in this branch fit in 16 bytes.
                    // Unset bytes stay zero from the array initialization.
                    if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E)
                    {
                        buffer = new byte[32];
                    }
                    else
                    {
                        buffer = new byte[16];
                    }

                    // Bytes 0 and 1 carry the ECG high-pass and low-pass values, and bytes 3 and 4
                    // carry the PPG values, each cast to a byte. Bytes 2 and 5 are set from
                    // PowerFilter below.
                    buffer[0] = (byte)dCOpt.ECG_HPF;
                    buffer[1] = (byte)dCOpt.ECG_LPF;
                    buffer[3] = (byte)dCOpt.PPG_HPF;
                    buffer[4] = (byte)dCOpt.PPG_LPF;

                    // Bytes 6 to 10 are fixed to 0, 1, 0, 3 and 5 for every option type in this
                    // branch.
                    buffer[6] = 0;
                    buffer[7] = 1;
                    buffer[8] = 0;
                    buffer[9] = 3;
                    buffer[10] = 5;


                    // Byte 14 is 9 only for UInt24 data and 0 otherwise. Byte 15 carries
                    // chEEGType, and bytes 16 and 17 carry the EMG filters. Bytes 19 and 20 are 0,
                    // and bytes 13 and 18 are filled from PowerFilter below.
                    if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E)
                    {
                        buffer[14] = 0;
                        if (dCOpt.DataType == GALRALIX.Lib.Utils.DSDataType.UInt24)
                        {
                            buffer[14] = 9;
                        }
                        buffer[19] = 0;
                        buffer[15] = (byte)dCOpt.chEEGType;
                        buffer[20] = 0;
                        // EEG filter values of 1000 or more are sent as 0 rather than cast, so for
                        // example an EEG_HPF of 1000 puts 0 in byte 11.
                        if (dCOpt.EEG_HPF < 1000)
                        {
                            buffer[11] = (byte)dCOpt.EEG_HPF;
                        }
                        else
                        {
                            buffer[11] = 0;
                        }
                        if (dCOpt.EEG_LPF < 1000)
                        {
                            buffer[12] = (byte)dCOpt.EEG_LPF;
                        }
                        else
                        {
                            buffer[12] = 0;
                        }

                        buffer[16] = (byte)dCOpt.EMG_HPF;
                        buffer[17] = (byte)dCOpt.EMG_LPF;
                    }

                    // PowerFilter sets bytes 2 and 5, and bytes 13 and 18 for the 32-byte layout.
                    // Value 0 maps to 1, 2 maps to 2, 5 maps to 3, and 1, 3 or 4 map to 0. Any
                    // other value leaves these bytes at zero from initialization.
                    if (device.PowerFilter == 0)
                    {
                        buffer[2] = 1;
                        buffer[5] = 1;
                        if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E)
                        {
                            buffer[13] = 1;
                            buffer[18] = 1;
                        }
                        // For HW9N with PowerFilter 0, the registry value
                        // HW9N_EEG_PowerFilter_Type set to 2 replaces the 1 in bytes 13 and 18
                        // with 129. The default of 1 keeps them at 1.
                        if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N)
                        {
                            if (this.GetPropInt("REGKEY", "", "HW9N_EEG_PowerFilter_Type", 1) == 2)
                            {
                                buffer[13] = 129;
                                buffer[18] = 129;
                            }
                        }
                    }
                    if (device.PowerFilter == 5)
                    {
                        buffer[2] = 3;
                        buffer[5] = 3;
                        if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E)
                        {
                            buffer[13] = 3;
                            buffer[18] = 3;
                        }
                        // For HW9N with PowerFilter 5, an HW9N_EEG_MAF value of 0 or below, which
                        // is also the default, replaces the 3 in bytes 13 and 18 with 129.
                        if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N && this.GetPropInt("REGKEY", "", "HW9N_EEG_MAF", 0) <= 0)
                        {
                            buffer[13] = 129;
                            buffer[18] = 129;
                        }
                    }
                    if (device.PowerFilter == 2)
                    {
                        buffer[2] = 2;
                        buffer[5] = 2;
                        if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E)
                        {
                            buffer[13] = 2;
                            buffer[18] = 2;
                        }
                    }
                    if (device.PowerFilter == 1 || device.PowerFilter == 3 || device.PowerFilter == 4)
                    {
                        buffer[2] = 0;
                        buffer[5] = 0;
                        if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E)
                        {
                            buffer[13] = 0;
                            buffer[18] = 0;
                        }
                    }
                    // The buffer is sent for cg's slot with arguments 0 and 0x1. A negative status
                    // ends the method with code 105.
                    ret = await device.QHWConn.cmSetCollectProperties(device.deviceID, (byte)device.cg.channelgroup_id, 0, 0x1, buffer);

                    if (ret < 0)
                    {
                        if (fullRefresh)
                        {
                            this.Error = 105;
                            this.Error1 = -ret;
                            this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                            return -this.Error;
                        }

                        return -105;
                    }

                    if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E)
                    {
                        // The sound level setting is sent as a single byte. Its return value, like
                        // those of the settings calls that follow, is overwritten without a check.
                        ret = await device.QHWConn.cmSetSystemSettings(device.deviceID, (uint)DTQHWProtocol.SSetInputType.ADC_CalSoundLevel, new byte[] { (byte)dCOpt.soundLevel });

                        int respType;


                        // chRespType is translated before it is sent. HW10 options map 16 and 18
                        // to 1 and 17 to 2. The other types map 16 to 1, 17 to 2 and 18 to 3. Any
                        // other value is sent unchanged, cast to a byte.
                        if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)
                        {
                            respType = dCOpt.chRespType;
                            if (respType == 16 || respType == 18)
                            {
                                respType = 1;
                            }
                            else if (respType == 17)
                            {
                                respType = 2;
                            }
                        }
                        else
                        {
                            respType = dCOpt.chRespType;
                            if (respType == 16)
                            {
                                respType = 1;
                            }
                            else if (respType == 17)
                            {
                                respType = 2;
                            }
                            else if (respType == 18)
                            {
                                respType = 3;
                            }
                        }

                        ret = await device.QHWConn.cmSetSystemSettings(device.deviceID, (uint)DTQHWProtocol.SSetInputType.ADC_ExtRespChannel, new byte[] { (byte)respType });

                        if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N)
                        {

                            // In certification mode, HW9N gets spindle protection 0 and a sensor
                            // delay of 1. Outside it, HW9N gets 1 and 0. RespComputing is set to 2
                            // only for the NeuroReaction test and to 1 for every other test.
                            if (GALRALIX.DT.Lib2.Base.DTUtilsStatic.IsCertificationMode() > 0)
                            {
                                ret = await device.QHWConn.cmSetSystemSettings(device.deviceID, (uint)DTQHWProtocol.SSetInputType.ADC_EEGSpindleProtection, new byte[] { 0 });
                            }
                            else
                            {
                                ret = await device.QHWConn.cmSetSystemSettings(device.deviceID, (uint)DTQHWProtocol.SSetInputType.ADC_EEGSpindleProtection, new byte[] { 1 });
                            }


                            if (dCOpt.test == GALRALIX.DT.Lib1.DO.DTTestType.NeuroReaction)
                            {
                                ret = await device.QHWConn.cmSetSystemSettings(device.deviceID, (uint)DTQHWProtocol.SSetInputType.ADC_RespComputing, new byte[] { 2 });
                            }
                            else
                            {
                                ret = await device.QHWConn.cmSetSystemSettings(device.deviceID, (uint)DTQHWProtocol.SSetInputType.ADC_RespComputing, new byte[] { 1 });
                            }
                            if (GALRALIX.DT.Lib2.Base.DTUtilsStatic.IsCertificationMode() > 0)
                            {
                                ret = await device.QHWConn.cmSetSystemSettings(device.deviceID, (uint)DTQHWProtocol.SSetInputType.ADC_RespSensorDelay, new byte[] { 1 });
                            }
                            else
                            {
                                ret = await device.QHWConn.cmSetSystemSettings(device.deviceID, (uint)DTQHWProtocol.SSetInputType.ADC_RespSensorDelay, new byte[] { 0 });
                            }
                        }

                        // For HW10C options in this branch, when the registry flag
                        // COLLECT_HW10C_ECG_PlateMode is on, sensor value 26 is set to 1. The flag
                        // defaults to "0".
                        if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10C)
                        {
                            if (this.GetPropBool("REGKEY", "", "COLLECT_HW10C_ECG_PlateMode", "0"))
                            {
                                ret = await device.QHWConn.cmSetSensorValue(device.deviceID, 26, new byte[] { 0x01 });
                            }
                        }
                    }
                }
                else if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6E || (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10 && (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)dCOpt).channels == 17 || ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)dCOpt).channels == 18 || ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)dCOpt).channels == 19 || ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)dCOpt).channels == 20)))
                {
                    // For HW6E options, byte 0 takes the PowerFilter code (0 maps to 1, 2 maps to
                    // 2, and 1, 3 or 4 map to 0) and byte 1 carries ECG_HPF. With any other
                    // PowerFilter both bytes stay zero.
                    buffer = new byte[16];

                    if (device.PowerFilter == 0)
                    {
                        buffer[0] = (byte)1;
                        buffer[1] = (byte)dCOpt.ECG_HPF;
                    }
                    if (device.PowerFilter == 2)
                    {
                        buffer[0] = (byte)2;
                        buffer[1] = (byte)dCOpt.ECG_HPF;
                    }
                    if (device.PowerFilter == 1 || device.PowerFilter == 3 || device.PowerFilter == 4)
                    {
                        buffer[0] = 0;
                        buffer[1] = (byte)dCOpt.ECG_HPF;
                    }
                    ret = await device.QHWConn.cmSetCollectProperties(device.deviceID, (byte)device.cg.channelgroup_id, 0, 0x1, buffer);

                    if (ret < 0)
                    {
                        if (fullRefresh)
                        {
                            this.Error = 105;
                            this.Error1 = -ret;
                            this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                            return -this.Error;
                        }

                        return -105;
                    }
                }
                else if (!(dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8))
                {
                    // HW8 options, and any type not matched by the branches here, send no filter
                    // buffer. HW6C options get bytes 0 to 9. Byte 0 takes the PowerFilter code as
                    // above. Bytes 2 and 3 are 3 for PowerFilter 0, 4 for PowerFilter 2, and 0 for
                    // 1, 3 or 4. The remaining bytes are fixed.
                    if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6C)
                    {
                        buffer = new byte[16];

                        if (device.PowerFilter == 0)
                        {
                            buffer[0] = 1;
                            buffer[1] = (byte)dCOpt.ECG_HPF;
                            buffer[2] = 3;
                            buffer[3] = 3;
                            buffer[4] = 1;
                            buffer[6] = 3;
                            buffer[7] = 3;
                            buffer[8] = 0;
                            buffer[9] = 0;
                        }
                        if (device.PowerFilter == 2)
                        {
                            buffer[0] = 2;
                            buffer[1] = (byte)dCOpt.ECG_HPF;
                            buffer[2] = 4;
                            buffer[3] = 4;
                            buffer[4] = 1;
                            buffer[6] = 3;
                            buffer[7] = 3;
                            buffer[8] = 0;
                            buffer[9] = 0;
                        }
                        if (device.PowerFilter == 1 || device.PowerFilter == 3 || device.PowerFilter == 4)
                        {
                            buffer[0] = 0;
                            buffer[1] = (byte)dCOpt.ECG_HPF;
                            buffer[2] = 0;
                            buffer[3] = 0;
                            buffer[4] = 1;
                            buffer[6] = 3;
                            buffer[7] = 3;
                            buffer[8] = 0;
                            buffer[9] = 0;
                        }
                        ret = await device.QHWConn.cmSetCollectProperties(device.deviceID, (byte)device.cg.channelgroup_id, 0, 0x1, buffer);

                        if (ret < 0)
                        {
                            if (fullRefresh)
                            {
                                this.Error = 105;
                                this.Error1 = -ret;
                                this.processStatus = GALRALIX.DT.Lib1.DO.Device.DTProcessStatus.Failed;
                                return -this.Error;
                            }

                            return -105;
                        }
                    }
                    else if (dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5 || dCOpt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6A)
                    {
                        // HW5 and HW6A options use a shorter layout. Bytes 0 and 2 both take the
                        // PowerFilter code, byte 1 carries ECG_HPF, byte 3 is 0 and byte 4 is 1.
                        buffer = new byte[16];

                        if (device.PowerFilter == 0)
                        {
                            buffer[0] = 1;
                            buffer[1] = (byte)dCOpt.ECG_HPF;
                            buffer[2] = 1;
                            buffer[3] = 0;
                            buffer[4] = 1;
                        }
                        if (device.PowerFilter == 2)
                        {
                            buffer[0] = 2;
                            buffer[1] = (byte)dCOpt.ECG_HPF;
                            buffer[2] = 2;
                            buffer[3] = 0;
                            buffer[4] = 1;
                        }
                        if (device.PowerFilter == 1 || device.PowerFilter == 3 || device.PowerFilter == 4)
                        {
                            buffer[0] = 0;
                            buffer[1] = (byte)dCOpt.ECG_HPF;
                            buffer[2] = 0;
                            buffer[3] = 0;
                            buffer[4] = 1;
                        }
                        ret = await device.QHWConn.cmSetCollectProperties(device.deviceID, (byte)device.cg.channelgroup_id, 0, 0x1, buffer);

                        if (ret < 0)
                        {
                            if (fullRefresh)
                            {
                                this.Error = 105;
                                this.Error1 = -ret;
                                return -this.Error;
                            }

                            return -105;
                        }
                    }
                }
            }
            // Each active group is read back from the device, and the reported type, frequency and
            // bit types, acknowledgement flag, package size, package type and records per package
            // replace the locally computed values. The frequency, nb_channels and record_size
            // fields keep the values computed above.
            if (device.cg.channelgroup_id >= 0)
            {
                DTQHWProtocol.DTQHWProtocol_CollectPropertiesLevel0 retq;
                retq = await device.QHWConn.cmGetCollectPropertiesLevel0(device.deviceID, (byte)device.cg.channelgroup_id);
                ret = retq.status;
                device.cg.channelgroup_type = retq.channelGroupType;
                device.cg.frequency_type = retq.frequencyType;
                device.cg.bits_type = retq.bitsType;
                device.cg.acknowledge_awaiting = retq.acknowledge_awaiting;
                device.cg.package_size = retq.pck_size;
                device.cg.package_type = retq.pck_type;
                device.cg.records_per_package = retq.records_per_pck;

                // Zero or negative records per package count as a failure even when the status is
                // fine. A later step presumably divides by or loops over this count. The method
                // returns code 105 in that case.
                if (ret < 0 || device.cg.records_per_package <= 0)
                {
                    if (fullRefresh)
                    {
                        this.Error = 105;
                        this.Error1 = -ret;
                        return -this.Error;
                    }

                    return -105;
                }
            }

            if (device.cg1.channelgroup_id >= 0)
            {
                DTQHWProtocol.DTQHWProtocol_CollectPropertiesLevel0 retq;
                retq = await device.QHWConn.cmGetCollectPropertiesLevel0(device.deviceID, (byte)device.cg1.channelgroup_id);
                ret = retq.status;
                device.cg1.channelgroup_type = retq.channelGroupType;
                device.cg1.frequency_type = retq.frequencyType;
                device.cg1.bits_type = retq.bitsType;
                device.cg1.acknowledge_awaiting = retq.acknowledge_awaiting;
                device.cg1.package_size = retq.pck_size;
                device.cg1.package_type = retq.pck_type;
                device.cg1.records_per_package = retq.records_per_pck;

                if (ret < 0 || device.cg1.records_per_package <= 0)
                {
                    if (fullRefresh)
                    {
                        this.Error = 105;
                        this.Error1 = -ret;
                        return -this.Error;
                    }

                    return -105;
                }
            }

            if (device.cg2.channelgroup_id >= 0)
            {
                DTQHWProtocol.DTQHWProtocol_CollectPropertiesLevel0 retq;
                retq = await device.QHWConn.cmGetCollectPropertiesLevel0(device.deviceID, (byte)device.cg2.channelgroup_id);
                ret = retq.status;
                device.cg2.channelgroup_type = retq.channelGroupType;
                device.cg2.frequency_type = retq.frequencyType;
                device.cg2.bits_type = retq.bitsType;
                device.cg2.acknowledge_awaiting = retq.acknowledge_awaiting;
                device.cg2.package_size = retq.pck_size;
                device.cg2.package_type = retq.pck_type;
                device.cg2.records_per_package = retq.records_per_pck;

                if (ret < 0 || device.cg2.records_per_package <= 0)
                {
                    if (fullRefresh)
                    {
                        this.Error = 105;
                        this.Error1 = -ret;
                        return -this.Error;
                    }

                    return -105;
                }
            }

            if (device.cg3.channelgroup_id >= 0)
            {
                DTQHWProtocol.DTQHWProtocol_CollectPropertiesLevel0 retq;
                retq = await device.QHWConn.cmGetCollectPropertiesLevel0(device.deviceID, (byte)device.cg3.channelgroup_id);
                ret = retq.status;
                device.cg3.channelgroup_type = retq.channelGroupType;
                device.cg3.frequency_type = retq.frequencyType;
                device.cg3.bits_type = retq.bitsType;
                device.cg3.acknowledge_awaiting = retq.acknowledge_awaiting;
                device.cg3.package_size = retq.pck_size;
                device.cg3.package_type = retq.pck_type;
                device.cg3.records_per_package = retq.records_per_pck;

                if (ret < 0 || device.cg3.records_per_package <= 0)
                {
                    if (fullRefresh)
                    {
                        this.Error = 105;
                        this.Error1 = -ret;
                        return -this.Error;
                    }

                    return -105;
                }
            }

            // The delay starts at 8 and drops to 4 at 400 Hz or above. It becomes 0 when no
            // acknowledgement is awaited, and 200 whenever the options ask for 32 channels. For
            // example, 250 Hz with acknowledgement gives 8, and 500 Hz without acknowledgement
            // gives 0.
            device.cg.delay = 8;
            if (device.cg.frequency >= 400)
            {
                device.cg.delay = 4;
            }
            if (device.cg.acknowledge_awaiting == 0)
            {
                device.cg.delay = 0;
            }
            if (dCOpt.channels == 32)
            {
                device.cg.delay = 200;
            }

            // cg1, cg2 and cg3 get the same 8, 4 or 0 rule from their own frequency and
            // acknowledgement flag, even when inactive. They have no 32-channel case.
            device.cg1.delay = 8;
            if (device.cg1.frequency >= 400)
            {
                device.cg1.delay = 4;
            }
            if (device.cg1.acknowledge_awaiting == 0)
            {
                device.cg1.delay = 0;
            }

            device.cg2.delay = 8;
            if (device.cg2.frequency >= 400)
            {
                device.cg2.delay = 4;
            }
            if (device.cg2.acknowledge_awaiting == 0)
            {
                device.cg2.delay = 0;
            }

            device.cg3.delay = 8;
            if (device.cg3.frequency >= 400)
            {
                device.cg3.delay = 4;
            }
            if (device.cg3.acknowledge_awaiting == 0)
            {
                device.cg3.delay = 0;
            }

            // When cg runs at 400 Hz or above, every group's delay is capped at 4. For example, a
            // 100 Hz cg1 with delay 8 drops to 4, while a 0 delay stays 0. The 200 set for 32
            // channels is also cut to 4 at these rates.
            if (device.cg.frequency >= 400)
            {
                if (device.cg.delay > 4)
                {
                    device.cg.delay = 4;
                }
                if (device.cg1.delay > 4)
                {
                    device.cg1.delay = 4;
                }
                if (device.cg2.delay > 4)
                {
                    device.cg2.delay = 4;
                }
                if (device.cg3.delay > 4)
                {
                    device.cg3.delay = 4;
                }
            }

            // A WiFi host connection doubles every streamed package count below.
            int multiplier = 1;
            if (this.conn is DTHWWiFiHostConnect)
            {
                multiplier = 2;
            }

            // Rates of exactly 500 Hz and of 1000 Hz or more use separate tiers chosen by channel
            // count. For example, 500 Hz with 32 channels gives 3, or 6 over WiFi, and 2000 Hz
            // with 64 channels gives 10. Other rates, such as 250 Hz, leave nb_streamed_packages
            // unchanged.
            if (device.cg.frequency == 500d && device.cg.nb_channels > 40)
            {

                device.cg.nb_streamed_packages = (int)(6 * multiplier);

            }
            else if (device.cg.frequency == 500d && device.cg.nb_channels > 20)
            {

                device.cg.nb_streamed_packages = (int)(3 * multiplier);

            }
            else if (device.cg.frequency >= 1000d && device.cg.nb_channels > 40)
            {

                device.cg.nb_streamed_packages = (int)(10 * multiplier);

            }
            else if (device.cg.frequency >= 1000d && device.cg.nb_channels > 20)
            {

                device.cg.nb_streamed_packages = (int)(6 * multiplier);

            }
            else if (device.cg.frequency >= 1000d)
            {

                device.cg.nb_streamed_packages = (int)(2 * multiplier);

            }

            // When the device has a transmitter, it is connected with both flags true only after
            // all groups and settings are in place.
            if (device.qhwTransmitter != null)
            {
                device.qhwTransmitter.Connect(true, true);
            }

            // Success always returns 1 and leaves Error untouched.
            return 1;
        }

    }
}
