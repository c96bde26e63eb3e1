/*
 * Sets up the hardware-specific collection presets. Each class is a constructor that overwrites
 * fields it inherits. Because C# runs constructors from the base down, a preset's final values are
 * whatever the last constructor in its chain assigned. The HW6, HW7 and HW10 presets descend from
 * DTDOCollectOptHW6Base, the HW4 presets have their own line, and HW3 and HW8 set their values
 * directly. Only HW10 adds behaviour: UpdateDeviceTypeCh turns the DeviceType1 code into Doppler
 * and blood-pressure channel values.
 */
using System;
using GALRALIX.Lib.DO.Model;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Collect
{
    /// <summary>
    /// Root of the HW6, HW7 and HW10 presets. Every subclass body runs after this one and replaces
    /// any field it assigns, so on its own this class reports DeviceType HW6D with 4 channels.
    /// </summary>
    public class DTDOCollectOptHW6Base : DTDOCollectOptQHW
    {
        public DTDOCollectOptHW6Base()
        {
            DeviceType = DTHWType.HW6D;
            DataTransferType = 0;
            chPPG = 1;
            chECG = 1;
            channels = 4;
        }
    }
    public class DTDOCollectOptHW6A : DTDOCollectOptHW6Base
    {
        public DTDOCollectOptHW6A()
        {
            DeviceType = DTHWType.HW6A;
            DataTransferType = 0;
            chPPG = 1;
            chECG = 1;
            channels = 4;
        }
    }
    public class DTDOCollectOptHW6E : DTDOCollectOptHW6Base
    {
        public DTDOCollectOptHW6E()
        {
            DeviceType = DTHWType.HW6E;
            channels = 18;
            DataType = DSDataType.UInt16;
            chPPG = 0;
            chECG = 2;
        }
    }
    public class DTDOCollectOptHW6C : DTDOCollectOptHW6Base
    {
        public DTDOCollectOptHW6C()
        {
            DeviceType = DTHWType.HW6C;
            channels = 1;
            DataType = DSDataType.UInt16;
            chSPO2 = 2;
            chPPG = 2;
            chECG = 1;
            chResp = 0;
            chTemperature = 0;
        }
    }
    public class DTDOCollectOptHW6D : DTDOCollectOptHW6C
    {
        public DTDOCollectOptHW6D()
        {
            DeviceType = DTHWType.HW6D;
            channels = 1;
            DataType = DSDataType.UInt16;
            chSPO2 = 2;
            chPPG = 2;
            chECG = 1;
            // After HW6Base and HW6C run, this body leaves channels at 1, UInt16 data, chSPO2 2,
            // chPPG 2, chECG 1 and chTemperature 0. Compared with HW6C, only chResp 2 and
            // chRespType 18 are new.
            chResp = 2;
            chRespType = 18;
            chTemperature = 0;
        }
    }
    public class DTDOCollectOptHW6T : DTDOCollectOptHW6D
    {
        public DTDOCollectOptHW6T()
        {
            DeviceType = DTHWType.HW6T;
            ConnectionType2 = DTHWConnectionType.USB_FTDI;
            chBP = 1;
            chBPType = 1;
        }
    }
    /// <summary>
    /// Built on HW10 rather than on HW6T. It therefore keeps HW10's DeviceType1 3, chSPO2 2, chECG
    /// 2, chResp 2 and chTemperature 1, while this body raises channels to 58 and sets chBPType,
    /// chPPG and chPVR to 1.
    /// </summary>
    public class DTDOCollectOptHW7T : DTDOCollectOptHW10
    {
        public DTDOCollectOptHW7T()
        {
            DeviceType = DTHWType.HW7T;
            DataTransferType = 0;
            ConnectionType = DTHWConnectionType.USB_FTDI;
            channels = 58;
            // DeviceType1 stays 3 here, so a later call to UpdateDeviceTypeCh would move chBPType
            // from 1 to 3.
            chBP = 1;
            chBPType = 1;
            chPPG = 1;
            chPVR = 1;
        }
    }
    public class DTDOCollectOptHW7 : DTDOCollectOptHW6T
    {
        private DTDOCollectOptHW6T CollectOptHW6T;
        private DTDOCollectOptHW4T CollectOptHW4T;

        public DTDOCollectOptHW7()
        {
            DeviceType = DTHWType.HW7;
            ConnectionType = DTHWConnectionType.USB_FTDI;
            // CollectOptHW6T refers to this same object, so it reflects every later change made to
            // the preset.
            CollectOptHW6T = this;
            // A separate HW4T preset with its own defaults (33 Int32 channels at frequency 100.0,
            // chBioImpedance 2), independent of this object's fields.
            CollectOptHW4T = new DTDOCollectOptHW4T();
        }
    }
    public class DTDOCollectOptHW3 : DTDOCollectOptQHW
    {
        public DTDOCollectOptHW3()
        {
            DeviceType = DTHWType.HW3;
            ConnectionType = DTHWConnectionType.USB_FTDI;
            DataTransferType = 0;
            channels = 32;
            frequency = 1.0;
            DataType = DSDataType.UInt16;
            PowerFilter = 4;
            chRROnly = true;
            chRR = 1;
            chUserEvents = 1;
            DataRefreshLevel = 4;
            IsWireless = 2;
            IsSDCard = 1;
            IsRealTimeEnable = true;
        }
    }

    public class DTDOCollectOptHW8 : DTDOCollectOptQHW
    {
        public DTDOCollectOptHW8()
        {
            DeviceType = DTHWType.HW8;
            ConnectionType = DTHWConnectionType.ComPort;
            channels = 2;
            frequency = 250;
            PowerFilter = 0;
            chPPG = 1;
            chECG = 0;
            IsWireless = 2; //BT only
            IsSDCard = 1;
            IsRealTimeEnable = true;
        }
    }
    /// <summary>
    /// The defaults match what UpdateDeviceTypeCh yields for code 3: chDoppler 0, chBP 1, chBPType
    /// 3.
    /// </summary>
    public class DTDOCollectOptHW10 : DTDOCollectOptHW6Base
    {
        /// <summary>
        /// Blood-pressure sources that DTCollectManager accepts in chBPType. They are the four
        /// codes UpdateDeviceTypeCh sets: 1 finger cuff (the DeviceType1 2 case), 2 BpCuffHead,
        /// 3 BpCuffArmHead (the default), 4 BpCuffArm.
        /// </summary>
        public const int TEST_HW10_CHANNEL_BP_DARNITSA = 1;
        public const int TEST_HW10_CHANNEL_BP_COMPUTER = 2;
        public const int TEST_HW10_CHANNEL_BP_INTERNAL = 3;
        public const int TEST_HW10_CHANNEL_BP_ANDUA767BT = 4;

        public DTDOCollectOptHW10()
        {
            DeviceType = DTHWType.HW10A;
            DeviceType1 = 3;
            channels = 6;
            DataType = DSDataType.UInt16;

            chSPO2 = 2;
            chECG = 2;
            chDoppler = 0;
            chPPG = 2;
            chPVR = 2;
            chBP = 1;
            chBPType = 3;
            chResp = 2;
            chRespType = 18;
            chTemperature = 1;
            chUserEvents = 1;
        }
        /// <summary>
        /// 1 - BpCuffHead, 2 - finger, 3 - BpCuffArmHead, 4 - BpCuffArm, 5 - Doppler amp.
        /// </summary>
        public int UpdateDeviceTypeCh()
        {
            // Every branch assigns chDoppler, chBP and chBPType, so the result never depends on
            // earlier values, and chBP is 1 in all of them. For example, code 6 gives chDoppler 1
            // and returns 4, while codes 1, 5 and 7 all return 2 and differ only in chDoppler.
            if(DeviceType1 == 1)
            {
                chDoppler = 0;
                chBP = 1;
                chBPType = 2;//BpCuffHead
            } else if(DeviceType1 == 2)
            {
                chDoppler = 0;
                chBP = 1;
                chBPType = 1; //Finger Cuff
            } else if (DeviceType1 == 3)
            {
                chDoppler = 0;
                chBP = 1;
                chBPType = 3;//BpCuffArmHead
            } else if (DeviceType1 == 4)
            {
                chDoppler = 0;
                chBP = 1;
                chBPType = 4;//BpCuffArm
            }
            else if (DeviceType1 == 5)
            {
                chDoppler = 1;
                chBP = 1;
                chBPType = 2; //Doppler amp. with BpCuffHead
            }
            else if (DeviceType1 == 6)
            {
                chDoppler = 1;
                chBP = 1;
                chBPType = 4; //Doppler amp. with BpCuffArm
            }
            else if (DeviceType1 == 7)
            {
                chDoppler = 0;
                chBP = 1;
                chBPType = 2; //BpCuffHead2
            }
            else
            {
                // Any code outside 1 to 7, including 0 and negative values, is rewritten to 3, so
                // the stored code agrees with the returned chBPType 3.
                DeviceType1 = 3;
                chDoppler = 0;
                chBP = 1;
                chBPType = 3;//BpCuffArmHead
            }
            return chBPType;
        }
    }
    public class DTDOCollectOptHW10C : DTDOCollectOptHW10
    {
        public DTDOCollectOptHW10C()
        {
            // Keeps HW10's DeviceType1 and BP settings. UpdateDeviceTypeCh leaves the SpO2, ECG,
            // PPG and PVR values set here untouched.
            ConnectionType2 = DTHWConnectionType.ComPort;
            DeviceType = DTHWType.HW10C;
            chSPO2 = 3;
            chECG = 1;
            chPPG = 3;
            chPVR = 3;
        }
    }
    public class DTDOCollectOptHW4 : DTDOCollectOptQHW
    {
        public bool cbLowCurrent;
        public bool cbForehead;
        public bool cbBioimpedanceElectrodes;
        public DTDOCollectOptHW4()
        {
            DeviceType1 = 2;
            PowerFilter = 4;
            DeviceType = DTHWType.HW4;
            channels = 33;
            DataType = DSDataType.Int32;
            frequency = 100.0;
            DataTransferType = 0;
            chBioImpedance = 1;
            chRR = 0;
            chECG = 0;
            chPPG = 0;
        }
    }
    public class DTDOCollectOptHW4T : DTDOCollectOptHW4
    {
        public DTDOCollectOptHW4T()
        {
            DeviceType = DTHWType.HW4T;
            // HW4 defines no UpdateDeviceTypeCh, so this code is only stored.
            DeviceType1 = 3;
            ConnectionType2 = DTHWConnectionType.USB_FTDI;
            chBioImpedance = 2;
        }
    }
    /// <summary>
    /// Derives from HW4T, not HW10. It therefore carries HW4T's 33 Int32 channels and
    /// chBioImpedance 2, lacks UpdateDeviceTypeCh, and changes only DeviceType and ConnectionType2,
    /// which goes from USB_FTDI to NA.
    /// </summary>
    public class DTDOCollectOptHW10T : DTDOCollectOptHW4T
    {
        public DTDOCollectOptHW10T()
        {
            DeviceType = DTHWType.HW10T;
            ConnectionType2 = DTHWConnectionType.NA;
        }
    }

}
