namespace GALRALIX.DT.Lib2.IO
{
    /// <summary>
    /// The mode argument of IDSStorageFile.OpenFile as the file readers and writers give it
    /// (3 keeps an existing file's contents; any other mode starts a new file empty).
    /// </summary>
    public static class DSFileShare
    {
        public const int Read = 1;
    }

    public static class DSFileMode
    {
        public const int Create = 2;
    }

    /// <summary>
    /// Clock of a measurement's date (datetime_mode): -1 local, 0 UTC, 1 NTP.
    /// </summary>
    public static class DSDateTimeMode
    {
        public const int Local = -1;
    }
}
