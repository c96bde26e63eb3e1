/*
 * Defines more collection presets. The HW9 variants and the socket-server client build on
 * DTDOCollectOptHW9Base, which itself runs after DTDOCollectOptHW6Base and replaces most of its
 * values. The database-server, MegaECG, Zephyr and Bluetooth LE belt presets start from
 * DTDOCollectOptBase instead. As elsewhere, each constructor runs base-first and its assignments
 * win over the parent's. MegaECG and Zephyr declare their own port, baud-rate and Bluetooth-name
 * fields with initial values rather than sharing them through a base class.
 */
using System;
using GALRALIX.Lib.Utils;


namespace GALRALIX.DT.Lib1.DO.Collect
{
    /// <summary>
    /// Defines a wireless, real-time configuration with duration -1 and ECG, SpO2, PPG,
    /// respiration, temperature, GPS, battery and event channels. Subclasses that change only
    /// DeviceType, such as HW9A and HW9E, keep every one of these values.
    /// </summary>
    public class DTDOCollectOptHW9Base : DTDOCollectOptHW6Base
    {
        public DTDOCollectOptHW9Base()
        {
            DeviceType = DTHWType.HW9A;
            DataType = DSDataType.UInt16;
            ConnectionType = DTHWConnectionType.ComPort;
            DataTransferType = 0;
            duration = -1;
            channels = 4;
            IsMultiDeviceMode = 0;
            chECG = 2;
            chSPO2 = 1;
            chPPG = 1;
            chResp = 2;
            chRespType = 18;
            chTemperature = 1;
            chGPS = 1;
            chBattery = 1;
            chUserEvents = 1;

            IsWireless = 1;
            IsSDCard = 2; //1 - HW8, 2 - HW9, 0 - none (Default is HW9 for this class)
            IsRealTimeEnable = true;
        }
    }
    public class DTDOCollectOptHW9A : DTDOCollectOptHW9Base
    {
        public DTDOCollectOptHW9A()
        {
            // Repeats the base DeviceType, so this class differs from DTDOCollectOptHW9Base only
            // in its type.
            DeviceType = DTHWType.HW9A;
        }
    }

    public class DTDOCollectOptHW9S2 : DTDOCollectOptHW9Base {
        public DTDOCollectOptHW9S2() {
            DeviceType = DTHWType.HW9S2;

            // S2 and S3 assign identical values apart from DeviceType: 96 UInt16 channels, chECG
            // 1, chRespType 17 instead of 18, GPS off and chSleep 1.
            channels = 96;
            DataType = DSDataType.UInt16;
            chECG = 1;
            chSPO2 = 1;
            chPPG = 1;
            chResp = 2;
            chRespType = 17;
            chTemperature = 1;
            chGPS = 0;
            chBattery = 1;
            chUserEvents = 1;
            chSleep = 1;
        }
    }

    public class DTDOCollectOptHW9S3 : DTDOCollectOptHW9Base {
        public DTDOCollectOptHW9S3() {
            DeviceType = DTHWType.HW9S3;

            channels = 96;
            DataType = DSDataType.UInt16;
            chECG = 1;
            chSPO2 = 1;
            chPPG = 1;
            chResp = 2;
            chRespType = 17;
            chTemperature = 1;
            chGPS = 0;
            chBattery = 1;
            chUserEvents = 1;
            chSleep = 1;
        }
    }

    public class DTDOCollectOptHW9E : DTDOCollectOptHW9Base
    {
        public DTDOCollectOptHW9E()
        {
            DeviceType = DTHWType.HW9E;
        }
    }

    public class DTDOCollectOptHW9N : DTDOCollectOptHW9Base {
        public DTDOCollectOptHW9N() {
            DeviceType = DTHWType.HW9N;
            // Widens to 114 channels at frequency 500 to hold EEG (21 channels, type 2) and EMG
            // (2), and turns temperature and sleep off.
            channels = 114;
            DataType = DSDataType.UInt16;
            frequency = 500;
            chECG = 1;
            chSPO2 = 1;
            chPPG = 1;
            chResp = 1;
            chRespType = 16;
            chTemperature = 0;
            chGPS = 0;
            chBattery = 1;
            chUserEvents = 1;
            chSleep = 0;
            chEEG = 21;
            chEEGType = 2;
            chEMG = 2;

            // baudRate and usbBaudRate are inherited fields, and both are set to 921600 here.
            baudRate = 921600;
            usbBaudRate = 921600;
        }
    }

    /// <summary>
    /// Because it derives from HW9Base, it keeps that class's channel flags, IsWireless 1 and
    /// IsRealTimeEnable true. Its new values are the QSocketServer connection, IsMultiDeviceMode 1
    /// and IsSDCard 0.
    /// </summary>
    public class DTDOCollectOptServerQSocket : DTDOCollectOptHW9Base
    {
        public string DeviceSN = "";
        /// <summary>
        /// Event, HR and ECG-event calculation start at 1, while chEWS, chHRV and chQRS default to
        /// 0.
        /// </summary>
        public int chEventsCalc = 1;
        public int chHRCalc = 1;
        public int chEWS;
        public int chHRV;
        public int chQRS;
        public int chECGEvents = 1;
        public DTDOCollectOptServerQSocket()
        {
            DeviceType = DTHWType.ServerQSocket;
            DataType = DSDataType.UInt16;
            ConnectionType = DTHWConnectionType.QSocketServer;
            DataTransferType = 0;
            duration = -1;
            channels = 4;
            IsMultiDeviceMode = 1;
            DeviceSN = "";
            IsSDCard = 0;
        }
    }

    public class DTDOCollectOptServerDB : DTDOCollectOptBase
    {
        public DTDOCollectOptServerDB()
        {
            ConnectionType = DTHWConnectionType.DBServer;
            DataTransferType = 0;
            DeviceType = DTHWType.ServerDB;
            duration = -1;
            IsMultiDeviceMode = 1;
            // Sets no channel fields, only a database-server connection with multi-device mode on.
            IsHWClient = false;
       }
    }

    public class DTDOCollectOptHWMegaECG : DTDOCollectOptBase
    {
        /// <summary>
        /// commPort1 to commPort5 start at 0, while commPort defaults to 4 and baudRate to 115200.
        /// </summary>
        public int commPort1;
        public int commPort2;
        public int commPort3;
        public int commPort4;
        public int commPort5;
        public int SubDeviceType = 1;
        public int commPort = 4;
        public int baudRate = 115200;
        public string bluetoothDevName = "WBA_ECG";
        public DTDOCollectOptHWMegaECG()
        {
            ConnectionType = DTHWConnectionType.ComPort;
            DataTransferType = 0;
            DeviceType = DTHWType.MegaECG;
            duration = -1;
            SubDeviceType = 1;
            IsWireless = 2; //BT only
            chECG = 1;
        }
    }
    public class DTDOCollectOptHWZephyr : DTDOCollectOptBase
    {
        public int commPort1;
        public int commPort2;
        public int commPort3;
        public int commPort4;
        public int commPort5;
        public int SubDeviceType = 1;
        public int commPort = 4;
        public int baudRate = 115200;
        public string bluetoothDevName = "HXM";
        public DTDOCollectOptHWZephyr()
        {
            // Shares the RR-only settings (chRROnly, chRR 1) and DataRefreshLevel 4 with HW3 and
            // the Bluetooth LE belt.
            ConnectionType = DTHWConnectionType.BluetoothRF;
            DataTransferType = 0;
            DeviceType = DTHWType.Zephyr;
            duration = -1;
            IsWireless = 2; //BT only
            DataRefreshLevel = 4;
            chRROnly = true;
            chRR = 1;
        }
    }
    public class DTDOCollectOptHWBluetoothLEBelt : DTDOCollectOptBase
    {
        public int SubDeviceType = 1;
        public string sServiceUUID = "180D"; //Heart Rate Service UUID
        public string sDeviceName = "";


        public DTDOCollectOptHWBluetoothLEBelt()
        {
            // Unlike the MegaECG and Zephyr presets, this class has no port or baud fields and
            // identifies the device by service UUID and name.
            ConnectionType = DTHWConnectionType.BluetoothLE;
            DataTransferType = 0;
            DeviceType = DTHWType.BluetoothLEBelt;
            duration = -1;
            IsWireless = 2; //BT only
            DataRefreshLevel = 4;
            chRROnly = true;
            chRR = 1;
        }
    }
}
