namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    /// <summary>
    /// Values of a collector's Status: 0 until recording starts (the start delay), 1 while it
    /// records (set by the collectors once data flows, and by the frame's autostart).
    /// </summary>
    public static class DSCollectStatus
    {
        public const int COLLECTING = 1;
    }

    public static class CDUtilitiesCollectStatus
    {
        public const int StartDelay = 0;
    }

    public enum TCollectState
    {
        Run = 1,
    }

    /// <summary>
    /// LifecycleStatus of a view while it is starting (7) and once it is shown (8), as DSControl
    /// numbers the stages.
    /// </summary>
    public static class DSLifecycleStatus
    {
        public const int Appearing = 7;
        public const int Appeared = 8;
    }
}
