/*
 * Shows the organizations returned by the online data access when the "Cloud" app setting is
 * positive, reloading on every start like the measurement list. DoRefreshing builds one
 * DTFrDOOrganizationListItem per record into DataList and ItemsSource, keeping the SelectedID
 * highlight. A tap marks that row selected and either closes the page as a picker or opens a
 * follow-on list. The follow-on list is for measurements, alerts or patients, chosen by
 * DetailViewType and given the organization's ID as its filter.
 */
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.UI.Alert;
using GALRALIX.DT.Lib2.UI.Patient;

namespace GALRALIX.DT.Lib2.UI.Open
{

    public class DTFrOrganizationList : DTFrListBase1
    {

        public IList<DTFrDOOrganizationListItem> DataList { get; set; }

        #region Constructors and Destructors

        public DTFrOrganizationList(IDSContext context) : base(context)
        {
            // Forces a reload on every OnStart.
            IgnoreIsLoadedOnStart = true;
        }

        public DTFrOrganizationList() : base()
        {
            IgnoreIsLoadedOnStart = true;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            DataList = null;
            base.Dispose(disposing);
        }

        public override void InitializeComponent1()
        {
            base.InitializeComponent1();

            Title = GetText("Organizations");

            ItemTemplate = new DataTemplate(() => {
                var ic = new DTFrOrganizationListItem();

                var cell = new ViewCell
                {
                    View = ic,
                };

                return cell;
            });

            ListView.RowHeight = 50;
        }

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            if (IsViewLoaded < 2 || IgnoreIsLoadedOnStart)
            {
                await DoRefreshing();
                IsViewLoaded = 2;
            }
        }

        /// <summary>
        /// Reads no parameters of its own; everything goes to the base class.
        /// </summary>
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
        }

        protected override async Task<int> DoRefreshing()
        {
            // When the Cloud setting is not positive, nothing is loaded and 1 is returned.
            if (GetAppSettingInt("Cloud") > 0)
            {
                ListView.IsRefreshing = true;
                await SetProgressBar1(true, true, true);
                DTDBDataAccess DataAccess = GetAppContext().GetOnlineDataAccess();
                // The query uses only fixed arguments, so every refresh asks for the same list.
                DSArrayList<DTDBOrganization> MyList = await DSAsyncHelper.RunSyncNewThreadAsync(async () =>
                {
                    return await DataAccess.GetOrganizations(0, 1, 0, 1, 0, 0, 0);
                });
                await SetProgressBar1(true, false, true);

                // The page may have closed during the query, so it stops before touching the list.
                if (ListView == null || IsDestroyed) { return -1; }
                ListView.IsRefreshing = false;
                // On failure, -1 is returned and the previous rows stay bound.
                if (MyList == null || DataAccess.Error > 0)
                {
                    return -1;
                }

                DataList = new List<DTFrDOOrganizationListItem>();
                if (MyList != null)
                {
                    for (int i = 0; i < MyList.Count; i++)
                    {
                        if (MyList[i] != null && MyList[i] != null)
                        {
                            DTDBOrganization JsonArrayListItem = MyList[i];
                            var po = new DTFrDOOrganizationListItem();
                            po.ID = JsonArrayListItem.ID;

                            // Every row gets the same building icon and an empty description.
                            po.IconFA4 = DSIconFA4Icon.BuildingO; 
                            po.Name = JsonArrayListItem.Name;
                            po.Description = "";
                            
                            po.Selected = false;
                            // Restores the highlight of the last tapped organization after a
                            // reload.
                            if (SelectedID == po.ID)
                            {
                                po.Selected = true;
                            }
                            po.OrganizationObj = JsonArrayListItem;
                            DataList.Add(po);
                        }
                    }
                    // ItemsSource is set once the list is complete.
                    ItemsSource = DataList;
                }
            }
            return 1;
        }

        protected override async Task OnItemTapped(object sender, EventArgs e)
        {
            // A true result from CheckLastTaped drops the tap.
            if (CheckLastTaped()) { return; }
            ListView lv;
            lv = sender as ListView;
            SelectedItem = lv.SelectedItem;
            if (SelectedItem != null && SelectedItem is DTFrDOOrganizationListItem)
            {
                DTFrDOOrganizationListItem MySelectedItem = (DTFrDOOrganizationListItem)SelectedItem;
                // Listeners get the ID and the source organization before any navigation.
                OnItemClicked(new DTItemClickedEventArgs(MySelectedItem.ID, MySelectedItem.OrganizationObj));
                SelectedID = MySelectedItem.ID;
                for (int i = 0; i < DataList.Count; i++)
                {
                    if (DataList[i] != null)
                    {
                        DataList[i].Selected = false;
                    }
                }
                MySelectedItem.Selected = true;
                // Mode 2 closes the page with OK, leaving the selection for the caller.
                if (OnItemSelectMode == 2)
                {
                    DialogResult = DSDialogBoxResult.OK;
                    await Close();
                }
                else if (OnItemSelectMode == 3 || OnItemSelectMode == 4)
                {
                    var ht = new DSHashtable();
                    // The key is spelled "OrganisationID", which is the key
                    // DTFrMeasurementList.SetParams reads into its organisation filter.
                    ht["OrganisationID"] = SelectedID;
                    ht["OnItemSelectMode"] = 3;
                    DTViewBase MyFrame;
                    // DetailViewType 2 opens measurements and 3 opens alerts; any other value
                    // opens patients.
                    if(DetailViewType == 2)
                    {
                        MyFrame = new DTFrMeasurementList();
                    } else if (DetailViewType == 3)
                    {
                        MyFrame = new DTFrAlertList();
                    }
                    else
                    {
                        MyFrame = new DTFrPatientList();
                    }
                    MyFrame.SetParams(ht);
                    // Mode 4 shows the child list modally and disposes it afterwards. If
                    // SelectIfSingleItem is set and there is exactly one organization, this page
                    // then closes with the child's result. Mode 3 opens the child non-modally and
                    // turns SelectIfSingleItem off.
                    if (OnItemSelectMode == 4)
                    {
                        var dr = await MyFrame.ShowModalAsync(this);
                        MyFrame?.Dispose();
                        if (SelectIfSingleItem && DataList.Count == 1)
                        {
                            DialogResult = dr;
                            await Close();
                        }
                    }
                    else
                    {
                        SelectIfSingleItem = false;
                        await MyFrame.Show(this);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Row model for one organization: ID, icon, name, empty description, selection flag and the
    /// source record.
    /// </summary>
    public class DTFrDOOrganizationListItem
    {
        public long ID { get; set; }
        public DSIconFA4Icon IconFA4 { get; set; }
        public string Name { get; set; }

        public string Description { get; set; }
        public bool Selected { get; set; }
        
        public DTDBOrganization OrganizationObj { get; set; }
        public Color BackColor { get; set; }

    }
}
