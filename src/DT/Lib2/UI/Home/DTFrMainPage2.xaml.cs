/*
 * Builds a tabbed home page whose tabs come from a menu list that is loaded asynchronously. Both
 * constructors run the XAML setup and then InitializeComponent1, which hides the navigation bar,
 * sets the title and schedules DoRefreshing on the UI thread. DoRefreshing rebuilds every tab,
 * wrapping each menu item's page in a navigation page and, on phones, capping the item tabs before
 * adding an extra menu tab.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib2;
using GALRALIX.DT.Lib2.Ctrl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GALRALIX.DT.Lib2.UI.Home
{
    public partial class DTFrMainPage2 : DTTabbedPage
    {
        public IList<DTDONavItem> DataList { get; set; }


        public DTFrMainPage2(GALRALIX.Lib.Ctrl.IDSContext context) :base(context)
        {
            InitializeComponent();
            InitializeComponent1();
        }

        public DTFrMainPage2()
        {
            InitializeComponent();
            InitializeComponent1();
        }

        protected void InitializeComponent1()
        {
            ShowNavigationBar(false);
            Title = DTHelper.GetPropString(this, "TEXTKEY", "", "AppName", "EllaVik");

            // Refreshing is queued on the UI thread because it clears and adds Children.
            GALRALIX.Lib.Utils.DSAsyncHelper.RunOnUIThread(async () => await DoRefreshing());
        }

        protected virtual async System.Threading.Tasks.Task<int> DoRefreshing()
        {
            // Clearing first keeps a repeated refresh from duplicating tabs.
            Children.Clear();

            DataList = await DTFrMainMenu.GetMenuList(new DTView());
            if (DataList != null)
            {

                for (int i = 0; i < DataList.Count; i++)
                {
                    // With 7 items on a phone, indexes 0 to 3 become tabs and the extra menu tab
                    // makes five; with exactly 5 items, or on a tablet, every item gets a tab.
                    if (i >= 4 && DataList.Count > 5 && !DTUIHelper.IsTablet())
                    {
                        break;
                    };
                    DTDONavItem navItem = DataList[i];
                    Page Page = await DTUIHelper.GetNavItemPage(navItem, this);
                    // A skipped item still uses one of the four phone slots, so fewer tabs can
                    // appear.
                    if (Page == null)
                        continue;
                    if ((navItem.IconBitmap ?? "") != "")
                    {
                        Page.IconImageSource = navItem.IconBitmap;
                    };
                    Page.Title = navItem.Name;

                    if (Page != null)
                        Children.Add(new DTNavigationPage(Page));
                }

                if (DataList.Count > 5 && !DTUIHelper.IsTablet())
                {
                    DTPageBase tabPage = DTPageBase.Create(new DTFrMainMenu { OnItemSelectMode = 4 });

                    tabPage.IconImageSource = GALRALIX.Lib.Utils.DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_list_1.png");
                    tabPage.Title = "";

                    if (tabPage != null)
                        Children.Add(new DTNavigationPage(tabPage));
                }
            };
            // Returns 1 in every case; a null list leaves the page with no tabs.
            return 1;
        }

        public virtual void ShowNavigationBar(bool isVisible)
        {
            NavigationPage.SetHasNavigationBar(this, isVisible);
        }
    }

}
