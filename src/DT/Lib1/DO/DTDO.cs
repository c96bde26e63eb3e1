namespace GALRALIX.DT.Lib1.DO
{
    public static class DTDO
    {
        /// <summary>
        /// How a list renders its items, used as OnItemSelectMode and as the NavigationType of the
        /// item it opens: Service returns the picked item; Edit pushes the item's page, Insert shows
        /// it modally, Delete pushes it too.
        /// </summary>
        public static class DataRender
        {
            public const int Service = 2;
            public const int Edit = 3;
            public const int Insert = 4;
            public const int Delete = 6;
        }
    }
}
