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

    // Holders named by `using static` in DTCollectQHW.11.cs and DTQHWDevice.cs; nothing is read from them.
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

// Holders named only by qualified `using static` directives of this folder (DTQHWDevice.cs,
// DTCollectQHW.11.cs, DTCollectQHW.4.cs, DTQHWProtocol.4.cs); nothing is read from them.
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
