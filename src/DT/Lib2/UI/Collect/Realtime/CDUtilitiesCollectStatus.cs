namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    /// <summary>
    /// A collector's Status before recording starts (the start delay); it is 1 while it records
    /// (DSCollectStatus.COLLECTING).
    /// </summary>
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
