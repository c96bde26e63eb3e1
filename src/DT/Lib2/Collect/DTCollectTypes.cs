namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// A block of bytes handed to a connection to send or to fill. DTHWData is the one
    /// implementation; the connections cast to it (DTHWStreamHelper.GetHWData).
    /// </summary>
    public interface IDTHWData
    {
    }

    /// <summary>
    /// Error codes of the multi-device collectors, the same numbers DTCollectMultiQSocket sets
    /// as literals.
    /// </summary>
    public enum DTECollectError
    {
        InitError = 101,
        DeviceCodeNotValid = 104,
        DevicesNotFound = 105,
        SignalLoosedError = 107,
        HWError = 111
    }

    /// <summary>
    /// DTCollectBase.processStatus: 0-stop, 1-initalization, 2-processing, 3-cancel, 4-error.
    /// </summary>
    public enum DTEAppProcessStatus
    {
        Stopped = 0,
        Initialized = 1,
        Started = 2,
        Cancelled = 3,
        Error = 4
    }

    /// <summary>
    /// DTCollectBase.status of a multi-device collector: 0 until recording starts, then 1.
    /// </summary>
    public enum DTEAppStatus
    {
        Initialized = 0,
        Started = 1
    }

    /// <summary>
    /// DTHWMultiConnectBase2.AutoPlay: in mode 2 only the active device streams.
    /// </summary>
    public enum DTEHWMultiAutoPlay
    {
        AutoPlay = 2
    }

    // Channel type codes (DTChannel.ch_type1) of the channels that DTHWMultiQSocketConnect builds:
    // the numbers DTQHWChannelTools.GetChannel matches for the same channel codes.
    public enum DTHRVType { HRV_RELAX = 345, HRV_LFHF_SQRT = 426, HRV_SDNN = 10017, HRV_VLF = 10020, HRV_LF = 10021, HRV_HF = 10022, HRV_TP = 10031 }
    public enum DTECGParamType { BeatRythm_PR = 10045, BeatRythm_ST = 10047, BeatRythm_QRS = 10049, BeatRythm_QT = 11390, BeatRythm_STO = 11391, BeatRythm_ST_delta = 11392 }
    public enum DTICGType { BRC = 1, HR = 2, SV = 4, TFC = 5, SVRI = 10 }
    public enum DTRespType { Rate = 7, Calc_ECG = 19 }
    public enum DTRespirationChType { NasalPressure = 16, Therm = 17, TransThor = 18 }
    public enum DTQHWBPChTypes_2 { BPSys_Calc = 8, BPDia_Calc = 9 }
    public enum DTSleepType { Quality = 11475 }
    public enum DTSleepStageType { SleepTime_Stage = 4 }
    public enum DTSleepEventsType { Events = 3 }
    public enum DTChECGEventsType { Events = 2 }
    public enum DTChEEGEventsType { Events = 4 }
    public enum DTEventChType { Normal = 1 }
    public enum DTEWSType { EWS = 1 }
    public enum DTEffortBeltType { FreeRun = 2, Triggerable = 3 }
    public enum DTGPSType { Latitude = 1, Longitude = 2 }
    public enum DTTempChType { Skin = 2 }
    public enum DTSpO2ChType { Normal = 1 }
    public enum DTHeartRateChType { Normal = 2 }
    public enum DTDirectionType { Normal = 0 }
    public enum DTBodyPositionType { Body = 2 }
    public enum DTBatteryChType { Normal = 1 }

    /// <summary>
    /// DTSignalViewType.VT_5_Data_AVPU is view type 5 of a channel.
    /// </summary>
    public static class DTSignalViewType
    {
        public const int VT_5_Data_AVPU = 5;
    }

    /// <summary>
    /// View type of a channel shown as a value (DTChannel.view_type 1).
    /// </summary>
    public static class DTDSChannelViewType
    {
        public const int Value = 1;
    }

    /// <summary>
    /// DTCollectBase.status: 1 once recording has started.
    /// </summary>
    public static class DTStatus
    {
        public const int Started = 1;
    }

    /// <summary>
    /// DTCollectBase.processStatus values: 0-stop, 1-initalization, 2-processing, 4-error.
    /// </summary>
    public static class CollectStatus
    {
        public const int None = 0;
        public const int Collect = 1;
        public const int Collect2 = 2;
        public const int Error = 4;
    }

    /// <summary>
    /// DTCollectBase.status of DTCollectHW5: 0 until recording starts, then 1.
    /// </summary>
    public enum DTHWCollectDeviceStatus { NONE = 0, COLLECT = 1 }

    /// <summary>
    /// Error codes of the serial collectors, as DTCollectManager reads them: 101 no response from
    /// the hardware, 107 data input error; 111 as DTCollectMultiQSocket sets on a full stop.
    /// </summary>
    public enum DTCollectError { ConnectError = 101, LostConnection = 107, Aborted = 111 }

    /// <summary>
    /// StopIfSignalIsNotGood: 0 never stops, 1 and above stop when the signal is lost.
    /// </summary>
    public enum DTDSChannelHwRemoteReceiveOption { Never = 0, Now = 1 }

    /// <summary>
    /// DTCollectBase.DataTransferType of a collector reading a serial (COM or Bluetooth serial) stream.
    /// </summary>
    public static class DTHWDataType
    {
        public const int COM = 1;
    }

    /// <summary>
    /// chBPType of the collect options: 1 clinic cuff, 2 CIP, and the two cuffs of the vascular
    /// tests, 3 DSST and 4 HSST (DTCollectBrokerTestSetting treats 3 and 4 alike).
    /// </summary>
    public enum BpType1 { Clinic = 1, CIP = 2, DSST = 3, HSST = 4 }

    /// <summary>
    /// chSPO2 of the collect options: 2 and 3, as the region "HW9E (chSPO2==2 or chSPO2==3)" of
    /// DTCollectQHW.DoCollectCycle names them.
    /// </summary>
    public enum SPO2Type { DreamInsight = 2, ISANS = 3 }

    /// <summary>
    /// Data mode of a channel log read from the server (DTHWMultiDBConnect).
    /// </summary>
    public enum DTDB_ChLMode { Data = 0, DataArray = 1, DataArray2 = 2, DataArray2DoubleArray = 3, DataArray4 = 4 }

    // Fields of the alerts DTHWMultiQSocketConnect raises (DTDBAlert Type, Type1, Type2, Mode,
    // DateTimeMode) and of the alert setting's notification_type (0 sounds, 1 is silent).
    public enum DTEventType { Alarm = 1 }
    public enum DTEventLogType { Real = 1, Device = 2, Patient = 3 }
    public enum DTEventMode { Real = 1 }
    public enum DTEventDateTimeMode { Data = 1 }
    public enum DTEventNotification { Silent = 1 }

    // Holders named by `using static` in DTCollectQHW.DataPreparation.cs and DTQHWDevice.cs; nothing is read from them.
    public static class Chm { }
    public static class CT { }
    public static class DTNChannel { }
    public static class DTColor { }
    public static class DTStrings { }
    public static class DTimeM { }
    public static class DTString { }
    public static class DTUIMessages { }
    public static class DTDOCollect { }
    public static class DTDOData { }
}

// Holders named only by `using static` directives of this folder (DTQHWDevice.cs,
// DTCollectQHW.DataPreparation.cs); nothing is read from them.
namespace GALRALIX.DT.Tools
{
    public static class DTErr { }
    public static class DTDateTimeTools { }
}

namespace GALRALIX.DT.Lib1.DO.Data
{
    public static class DTDOData { }
}

namespace GALRALIX.DT.Lib1.WiFi
{
    public static class DTWifiSettings { }
}

namespace GALRALIX.DT.Lib1.DO.Holter
{
    public static class DOHolter { }
}

namespace GALRALIX.UI.Lib1
{
    public static class DSUI { }
}
