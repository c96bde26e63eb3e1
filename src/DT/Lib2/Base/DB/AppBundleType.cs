namespace GALRALIX.DT.Lib2.Base.DB
{
    /// <summary>
    /// Where a resource of the app is kept (the resourceType of DSEmbeddedResource): the app's
    /// own images and texts are embedded in its assembly.
    /// </summary>
    public static class AppBundleType
    {
        public const int APP_RESOURCE = 2;
    }
}
