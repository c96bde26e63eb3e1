namespace GALRALIX.DT.Lib1.DO
{
    // Constant holders that the Lib2 pages and collectors name in GALRALIX.DT.Lib1.DO. Numbers come
    // from the code that reads them, as noted at each one; where none does, members are numbered
    // in order and must be stored by name.

    /// <summary>
    /// Collector state (DTCollectBase.processStatus: 0 stop, 1 initialisation, 2 processing,
    /// 3 cancel, 4 error).
    /// </summary>
    public static class DataCollectStatus
    {
        public const int OK = 0;
        public const int INIT = 1;
        public const int COLLECT = 2;
        public const int ERROR = 4;
    }

    /// <summary>
    /// Event and alert state (DTDBAlert/DTEvent Status); 0 or below is not a live event. A new
    /// event gets 1 (DTUtils), the alert list closes an alert with 2, and the monitor keeps
    /// alerts of status 5 and 6 on show; the other members take numbers apart from those.
    /// </summary>
    public enum DTEventStatus
    {
        New = 1,
        Closed = 2,
        Silent = 3,
        Cancelled = 4,
        // The states an alert is done with (DTFrCwEventsBase); no file gives their numbers, so they
        // take the free ones after Cancelled.
        Acknowledge = 5,
        Finalize = 6,
        Rejected = 7,
        Comfirm = 8,
    }

    /// <summary>
    /// Alert severity, level 1 to 4.
    /// </summary>
    public enum DTEventAlertSeverenessLevel
    {
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
    }

    /// <summary>
    /// Result of a signal context's check of a measurement.
    /// </summary>
    public enum DTContextError
    {
        OK = 0,
        NotAppropriateMeasurement = 1,
    }
}

namespace GALRALIX.DT.Lib1.DO.Device
{
    /// <summary>
    /// Collector state as DTCollectBase.processStatus holds it (4 is error).
    /// </summary>
    public static class DTProcessStatus
    {
        public const int Failed = 4;
    }
}

namespace GALRALIX.DT.Lib1.DO.Collect
{
    /// <summary>
    /// Refresh level of a device channel (DTChannel.hwremote_level, 1 main to 4 detail).
    /// </summary>
    public enum DTHWRemoteLevelType
    {
        Level1_Main = 1,
        Level3_Extended = 3,
        Level4_Detail = 4,
    }
}

namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// How a collector gets its data (DTCollectBase.DataTransferType; -1 unset, 0 as set by
    /// DTCollectBase2). Nothing reads the value back; numbered on from there.
    /// </summary>
    public static class DTCollectDataTransferType
    {
        public const int HWBluetooth = 1;
        public const int Continuous = 2;
    }
}
