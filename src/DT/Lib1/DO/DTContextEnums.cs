namespace GALRALIX.DT.Lib1.DO.Results
{
    // Codes that the signal contexts (Lib2/Base) and the collect pages name in GALRALIX.DT.Lib1.DO.
    // Numbers come from the code that reads them, as noted at each; where none does, members are
    // numbered in order and must be stored by name.

    /// <summary>
    /// Step state of a context's result (Results.status); NONE is the state before any step.
    /// </summary>
    public enum DTStepStatus
    {
        NONE = 0,
    }

    public enum DTContextStatus
    {
        NONE = 0,
    }

    /// <summary>
    /// A context's open result: DTSignalContext.OpenMeasurement returns 1 when it has opened the
    /// measurement.
    /// </summary>
    public enum DTResultStatus
    {
        OK = 1,
    }

    /// <summary>
    /// Errors a context returns negated. DTSignalContext.OpenMeasurement uses -1 to -4 itself;
    /// numbered on from there.
    /// </summary>
    public enum DTState
    {
        DT_CHECK_SENSORS_ERROR = 5,
    }

    /// <summary>
    /// Test variants of the RR cleaning (DTSignalRRContext.GetCleanRR). No file gives the number.
    /// </summary>
    public enum DTTest
    {
        HRV3 = 1,
    }

    /// <summary>
    /// Marks of the beat channel: the QRS detector marks a normal beat with 11 (BitChecks.BeatMax).
    /// </summary>
    public enum DTAllEventsECG
    {
        CHQRSecg = (int)GALRALIX.DT.Lib1.DO.Signal.BitChecks.BeatMax,
    }
}

namespace GALRALIX.DT.Lib1.DO.Collect
{
    /// <summary>
    /// DataTransferType. For the collect options DTCollectManager knows 0 (real time, which a
    /// collection of a set duration is) and 1 (from the device's storage afterwards), so Timeout is
    /// 0. For a collector, 1 is one reading the device's serial stream (DTHWDataType.COM).
    /// </summary>
    public static class DTDataTransferType
    {
        public const int Timeout = 0;
        public const int DataDevice = 1;
    }

    /// <summary>
    /// DTChannel.mode: 1 is 1D, 2 is 2D, 3 is 3D (4 is a trend). The spectrogram (read as 1D) and
    /// the video (read as 2D) have no number in any file and are numbered on.
    /// </summary>
    public enum DTChannelModes
    {
        Standard = 1,
        Matrix = 2,
        Field = 3,
        Spectogram = 5,
        Video = 6,
    }

    /// <summary>
    /// The t and t1 of the server's device and patient requests (x_device.xml, x_patient.xml)
    /// when a measurement's device is looked up. No file gives the numbers.
    /// </summary>
    public enum DTHWLockType
    {
        Device = 1,
    }

    public enum DTLockStatus
    {
        Locked = 1,
    }
}

namespace GALRALIX.DT.Lib1.DO.Base
{
    /// <summary>
    /// Channel types an alert is shown for, in the pairs DTFrCwEventsBase tests them with the
    /// categories: ECG, sleep and EEG, as DTChannelType numbers them.
    /// </summary>
    public enum DTAvailableChannelType
    {
        Ch_ECG = (int)DTChannelType.ECG,
        ECG_StSg = (int)DTChannelType.Sleep,
        ECG_StEq = (int)DTChannelType.EEG,
    }

    /// <summary>
    /// Event Type2. The events made from a channel's values take 1 (DTUtils); a note is not one of
    /// them; numbered on.
    /// </summary>
    public enum DTEventType2
    {
        Note = 2,
    }
}
