/*
 * Builds the home screen's navigation list. On start it fetches nav items through
 * DTFrHome.GetNavList, wraps each non-null one in a DTFrDOHomeListItem row, and binds those rows
 * as the items source. Tapping a row raises the item-clicked event and marks only that row as
 * selected. Depending on OnItemSelectMode, the frame then closes with an OK result or opens the
 * tapped nav item. When the Cloud setting is on and no user sync is available, a refresh first
 * logs out and replaces the main page with a welcome page. DataList holds the rows between refresh
 * and tap handling and is dropped on dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Ctrl;

namespace GALRALIX.DT.Lib2.UI.Home
{
    public class DTFrHomeList : DTFrListBase1
    {
        #region Properties

        public Int64                                    OrganisationID { get; set; }
        public String                                   SearchKeywords { get; set; }
        public DSDateTime                               DateFrom { get; set; }
        public DSDateTime                               DateTo { get; set; }
        public IList<DTFrDOHomeListItem>                DataList { get; set; }
        #endregion

        #region Methods

        public DTFrHomeList(IDSContext context) : base(context)
        {            
        }
        public DTFrHomeList() : base()
        {
        }
        protected override void Dispose(bool disposing)
        {
            this.DataList = null;
            base.Dispose(disposing);
        }

        public override void InitializeComponent1()
        {
            base.InitializeComponent1();
            this.Title = this.GetPropString("TEXTKEY", "", "AppName", "EllaVik");
            // Each row is a ViewCell hosting a new DTFrHomeListItem view, and all rows share the
            // fixed 80 row height set below.
            this.ItemTemplate = new DataTemplate(() =>
            {
                DTFrHomeListItem item1 = new DTFrHomeListItem();
                var cell = new ViewCell { View = item1 };
                return cell;
            });
            this.ListView.RowHeight = 80;            
        }

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            // Refreshes on the first start, while IsViewLoaded is below 2, or on every start when
            // IgnoreIsLoadedOnStart is set; setting 2 afterwards makes later starts skip the
            // reload.
            if (this.IsViewLoaded < 2 || this.IgnoreIsLoadedOnStart)
            {
                await this.DoRefreshing();
                this.IsViewLoaded = 2;
            }
        }
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
        }

        protected override async Task<int> DoRefreshing()
        {
            // With the Cloud setting above zero and no user sync from the online data access, the
            // logout runs first; the refresh then carries on.
            if (this.GetAppSettingInt("Cloud") > 0)
            {
                if (this.GetAppContext().GetOnlineDataAccess()?.GetUserSync() == null)
                {
                    await this.bLogout_Click(this, EventArgs.Empty);
                }
            }
            this.ListView.IsRefreshing = true;
            await this.SetProgressBar1(true, true, true);
            var navList = await DTFrHome.GetNavList(this);
            await this.SetProgressBar1(true, false, true);
            // The page can be destroyed while GetNavList is awaited, so this returns -1 before the
            // ListView is touched again.
            if (this.ListView == null || this.IsDestroyed)
            {
                return -1;
            }            
            this.ListView.IsRefreshing = false;
            // A null or empty nav list returns -1 and leaves the previous DataList and ItemsSource
            // in place.
            if (navList == null || navList.Count <= 0)
            {
                String title = this.GetText("Error");
                return -1;
            }                
            // Rows are rebuilt from scratch on each refresh. Null entries are skipped, so three
            // nav items with one null yield two rows. Every row starts unselected with an empty
            // description.
            this.DataList = new List<DTFrDOHomeListItem>();
            if (navList != null)
            {
                for (int i = 0; i < navList.Count; i++)
                {
                    if (navList[i] != null)
                    {
                        var navItem = navList[i];
                        var p = new DTFrDOHomeListItem { Code = navItem.Code, IconFA4 = navItem.IconFA4, Color = navItem.BackgroundColor, Name = navItem.Name, Description = "", Selected = false, NavItem = navItem };
                        this.DataList.Add(p);
                    }
                }
                this.ItemsSource = this.DataList;
            }
            return 1;
        }
        protected override async Task OnItemTapped(object sender, EventArgs e)
        {
            // When CheckLastTaped reports true, the tap is ignored before any selection or event
            // happens.
            if (this.CheckLastTaped())
            {
                return;
            }
            var lv = sender as ListView;
            this.SelectedItem = lv.SelectedItem;
            if (this.SelectedItem != null && this.SelectedItem is DTFrDOHomeListItem)
            {
                var si = (DTFrDOHomeListItem)this.SelectedItem;
                this.OnItemClicked(new DTItemClickedEventArgs(si.Code, si.NavItem));
                this.SelectedCode = si.Code;
                // Clearing every row's flag before setting the tapped one keeps exactly one row
                // marked as selected.
                for (int i = 0; i < this.DataList.Count; i++)
                {
                    if (this.DataList[i] != null)
                    {
                        this.DataList[i].Selected = false;
                    }
                }
                si.Selected = true;
                
                // Mode 2 closes with OK so the caller can read SelectedItem and SelectedCode.
                // Modes 3 and 4 open the nav item. Any other mode stops after the event and the
                // selection.
                if (this.OnItemSelectMode == 2) // 2: return selected a dataitem;
                {
                    this.DialogResult = DSDialogBoxResult.OK;
                    await this.Close();
                }
                else if (this.OnItemSelectMode == 3 || this.OnItemSelectMode == 4)
                {
                    await DTUIHelper.OpenNavItem(this, si.NavItem);
                }
            }
        }
        /// <summary>
        /// Logs out, then replaces the application's main page with a NavigationPage rooted at a
        /// new welcome page, so the current navigation stack is dropped.
        /// </summary>
        private async Task bLogout_Click(object sender, EventArgs e)
        {
            await DTFrLogout.DoLogout(this);
            var welcomePage = new DTWelcomePage();
            Application.Current.MainPage = new NavigationPage(welcomePage);
        }
        #endregion
    }

    /// <summary>
    /// Row model for the home list; NavItem keeps the source item so a tap can pass it to the event
    /// and to DTUIHelper.OpenNavItem.
    /// </summary>
    public class DTFrDOHomeListItem
    {
        #region Properties

        public String                                   Code { get; set; }
        public DSIconFA4Icon                            IconFA4 { get; set; }
        public Color                                    Color { get; set; }
        public String                                   Name { get; set; }
        public String                                   Description { get; set; }
        public Boolean                                  Selected { get; set; }
        public DTDONavItem                              NavItem { get; set; }
        #endregion
    }
}
