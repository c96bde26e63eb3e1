namespace GALRALIX.DT.Lib2.IO
{
    /// <summary>
    /// Log entry types of the file readers and writers (the type argument of DSLog.Log).
    /// </summary>
    public static class DSLogLevel
    {
        public const int Error = 1;
        public const int Information = 3;
    }
}
