namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// Values of DTDONavItem.NavigationType, as DTUIHelper.OpenNavItem reads them: 4 shows the
    /// view modally, 5 replaces the Detail of the enclosing DTMasterDetailPage, anything else
    /// pushes it on the navigation stack.
    /// </summary>
    public static class DTNavigationType
    {
        public const int NewNavigationPage = 3;
        public const int PushModalPage = 4;
        public const int NewRootNavigationPage = 5;
    }

    /// <summary>
    /// OnItemSelectMode of the list views: 2 returns the tapped item, 3 and 4 open it.
    /// </summary>
    public static class DTOnItemSelectMode
    {
        public const int GoPage = 3;
    }

    /// <summary>
    /// OnItemSelectMode and NavigationType values used by the report tabs.
    /// </summary>
    public static class DTItemSelectMode
    {
        public const int None = 0;
        public const int DoSelect = 2;
        public const int OpenView = 3;
        public const int OpenModal = 4;
        public const int OpenModalAsync = 6;
    }

    /// <summary>
    /// OnItemSelectMode values of the device list.
    /// </summary>
    public static class DSViewOnItemSelectMode
    {
        public const int ReturnResult = 2;
        public const int OpenDetail = 3;
        public const int ReturnResultAndOpenDetail = 6;
    }

    /// <summary>
    /// Bar types of SetNavigationBarType: 1 is the platform NavigationPage bar, 2 to 5 the custom
    /// DTNavigationBar (3 with a back button, 4 with the menu toggle, 5 without items), any other
    /// value hides both.
    /// </summary>
    public static class DTNavigationBarType
    {
        public const int None = 0;
        public const int Show = 1;
    }

    public static class DT_NAVIGATIONBAR_TYPE
    {
        public const int NONE = 0;
        public const int CLOSE = 3;
    }

    public static class NavBarType
    {
        public const int Transparent = 2;
    }

    /// <summary>
    /// View types of DTNavigationBar.SetViewType; 4 draws the bar over the page without a title.
    /// </summary>
    public static class NavBarVisibilityMode
    {
        public const int HideTitle = 4;
    }

    /// <summary>
    /// Life-cycle stages of a view, as DSControl numbers them.
    /// </summary>
    public static class DTLifecycleStatus
    {
        public const int Load = 5;
        public const int Loaded = 6;
        public const int Start = 7;
        public const int Resume = 8;
        public const int Pause = 9;
        public const int Stop = 10;
    }

    /// <summary>
    /// NavigationType of an item opened from a list's history; pushed like NewNavigationPage.
    /// </summary>
    public enum NavigationType
    {
        NavFrontMenuFrameHistory = 3,
    }

    /// <summary>
    /// DetailViewType of a list: Default and NavItem open the item's own page.
    /// </summary>
    public static class DTSelectDODetailViewType
    {
        public const int Default = 0;
        public const int NavItem = 1;
    }

    /// <summary>
    /// IsViewLoaded stages; START marks a view whose data has been loaded once.
    /// </summary>
    public static class DTViewLoaded
    {
        public const int START = 2;
    }
}
