/*
 * Lists devices fetched from the online data access and reacts to a tap on a row. SetParams sets
 * the patient and device filters, and OnStart runs DoRefreshing on every start because the
 * constructors set IgnoreIsLoadedOnStart. DoRefreshing runs the query through
 * RunSyncNewThreadAsync, turns each device record into a DTFrDODeviceListItem and binds the list.
 * OnItemTapped marks the tapped row as selected and raises the item-clicked event. Depending on
 * OnItemSelectMode, it then closes with an OK result or opens the vital-sign collection page for
 * the device. SelectedID links the two: a rebuilt list highlights the row that matches it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.DO;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.UI.Alert
{
    public class DTFrDeviceList : DTFrListBase1
    {

        public long PatientID { get; set; }

        public int DeviceModel { get; set; }

        public int DeviceType { get; set; }

        public int DeviceStatus { get; set; }

        public IList<DTFrDODeviceListItem> DataList { get; set; }

        public DTFrDeviceList(IDSContext context)
            : base(context)
        {
            // Makes OnStart reload the list every time the view starts, not only on the first
            // load.
            this.IgnoreIsLoadedOnStart = true;
        }

        public DTFrDeviceList()
        {
            this.IgnoreIsLoadedOnStart = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Drops the row list before the base class disposes the view.
            DataList = null;
            base.Dispose(disposing);
        }


        public override void InitializeComponent1()
        {
            base.InitializeComponent1();

            this.Title = GetText("Devices");

            // Each row is a ViewCell that wraps a new DTFrDeviceListItem, and the fixed row height
            // of 90 below sizes these cells.
            ItemTemplate = new DataTemplate(() =>
                {
                    var l = new DTFrDeviceListItem();
                    return new ViewCell
                    {
                        View = l,
                    };

                });

            ListView.RowHeight = 90;
        }

        public override async ValueTask OnStart(EventArgs e)
        {
           
            await base.OnStart(e);

            // Because IgnoreIsLoadedOnStart is set, this is true on every start, and IsViewLoaded
            // = 2 records that a load has happened.
            if (IsViewLoaded < 2 || IgnoreIsLoadedOnStart)
            {
                await DoRefreshing();

                IsViewLoaded = 2;
            }


        }


        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);


            if (ht != null)
            {
                // An absent key leaves the previous filter value. DeviceModel is the exception: it
                // falls back to -9 whenever a table without that key is given.
                if (GetParam("PatientID") != null)
                {
                    this.PatientID = GetParamInt64("PatientID", 0);
                }
                if (GetParam("DeviceModel") != null)
                {
                    this.DeviceModel = GetParamInt("DeviceModel", 0);
                }
                else
                {
                    this.DeviceModel = -9;
                }
                if (GetParam("DeviceType") != null)
                {
                    this.DeviceType = GetParamInt("DeviceType", 0);
                }
                if (GetParam("DeviceStatus") != null)
                {
                    this.DeviceStatus = GetParamInt("DeviceStatus", 0);
                }
            }

        }
        

        protected override async Task<int> DoRefreshing()
        {
            // Nothing is loaded unless the Cloud app setting is above zero. In that case the
            // method returns 1 and the current rows stay as they are.
            if (GetAppSettingInt("Cloud") > 0)
            {
                ListView.IsRefreshing = true;

                await SetProgressBar1(true, true, true, -1, -1);

                DTDBDataAccess dataAccess = GetAppContext().GetOnlineDataAccess();

                // The delegate reads the filter properties when it runs, so it uses the values set
                // by SetParams before the refresh.
                DSArrayList<DTDBDevice> list = await DSAsyncHelper.RunSyncNewThreadAsync(async delegate
                    {
                        DSArrayList<DTDBDevice> devices = null;

                        // A status filter of 1 is sent as -1, and the property keeps -1
                        // afterwards, so later refreshes also send -1.
                        if (this.DeviceStatus == 1)
                            this.DeviceStatus = -1;

                        // With a patient set, only one device is fetched for that patient and
                        // model and wrapped in a one-item list. If none is found the list stays
                        // null, and the error check below ends the refresh.
                        if (PatientID > 0)
                        {
                            DTDBDevice obj = await dataAccess.GetDevice(0, 1, null, DeviceModel, PatientID);
                            if (obj != null)
                            {
                                devices = new DSArrayList<DTDBDevice>();
                                devices.Add(obj);
                            }
                        }
                        else
                        {
                            // Without a patient, the model, type and status filters select the
                            // devices.
                            devices = await
                                dataAccess.GetDevices(0, 2, 0, 1, DeviceModel, this.DeviceType, 0, DeviceStatus, 0);
                        }

                        return devices;
                    }
                    );

                await SetProgressBar1(true, false, true, -1, -1);

                // The view may have been destroyed while the query ran, and returning -1 then
                // avoids touching its controls.
                if (ListView == null || this.IsDestroyed)
                    return -1;

                ListView.IsRefreshing = false;

                // A null list or an error code above zero ends the refresh with -1 and keeps the
                // previous rows bound.
                if (list == null || dataAccess.Error > 0)
                {
                    string s = dataAccess.ErrorString + " (" + dataAccess.Error + ")";
                    GetText("Error");

                    return -1;
                }

                DataList = new List<DTFrDODeviceListItem>();
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] == null)
                            continue;

                        if (list[i] == null)
                            continue;


                        DTDBDevice obj = list[i];


                        var item = new DTFrDODeviceListItem();

                        string name = obj.hw_sn;
                        string description = "";
                        // Patient text is built only for a linked patient with a positive ID.
                        // Example: FirstName "A", LastName "B" and Room "3" give "A B (3)". An
                        // empty first name gives "B (3)", and an empty room drops the bracket.
                        if (obj.patient_obj?.ID > 0)
                        {
                            string pname = obj.patient_obj.LastName;
                            if (obj.patient_obj.FirstName != null && obj.patient_obj.FirstName != "")
                                pname = obj.patient_obj.FirstName + " " + pname;
                            if ((obj.patient_obj.Room ?? "") != "")
                                pname = pname + " (" + obj.patient_obj.Room + ")";

                            description = pname;
                        }

                        item.ID = obj.ID;

                        item.IconFA4 = DSIconFA4Icon.Podcast;
                        item.Name = name;
                        item.HW_SN = obj.hw_sn;
                        item.Description = description;
                        item.Description2 = "";

                        // The second line is the parameters summary followed by the localized
                        // "Date" label and the formatted last_parameters_date. It stays empty when
                        // there is no summary.
                        string ls = obj.GetLastParametersSummary(1);
                        if (ls != null && ls.IsNotEmpty())
                            item.Description2 = ls + GetText("Date") + ": " + GetDTUtils().GetDate(obj.last_parameters_date, 2);

                        // On phones the line is cut to 90 characters plus "...", so a
                        // 120-character text shows as 93 characters.
                        if (!DTUIHelper.IsTablet())
                        {
                            if (item.Description2?.Length > 90)
                                item.Description2 = item.Description2.Substring(0, 90) + "...";
                        }

                        // When the list is rebuilt, the highlight stays on the row whose ID
                        // matches SelectedID.
                        item.Selected = false;
                        if (this.SelectedID == item.ID)
                            item.Selected = true;


                        item.DeviceModel = obj.hardware;
                        item.DeviceType1 = obj.device_type1;
                        item.DeviceType2 = obj.device_type2;
                        item.DeviceStatus = obj.active_mode;


                        item.Color = DSColor.White;

                        item.DeviceObj = obj;

                        DataList.Add(item);
                    }
                    // Binding the new list replaces whatever rows were shown before.
                    ItemsSource = DataList;
                }
            }

            return 1;
        }



        protected override async Task OnItemTapped(object sender, EventArgs e)
        {
            // Returns without acting when CheckLastTaped reports true.
            if (CheckLastTaped())
                return;

            ListView lv = sender as ListView;
            this.SelectedItem = lv.SelectedItem;

            if (this.SelectedItem == null || !(this.SelectedItem is DTFrDODeviceListItem))
                return;

            DTFrDODeviceListItem item = (DTFrDODeviceListItem)this.SelectedItem;

            // The event passes the row's ID and the DTDBDevice record taken from it.
            OnItemClicked(new DTItemClickedEventArgs(item.ID, item.DeviceObj));


            this.SelectedID = item.ID;

            // Only one row stays marked: every flag is cleared before the tapped row is set.
            for (int i = 0; i < this.DataList.Count; i++)
            {
                if (this.DataList[i] != null)
                    this.DataList[i].Selected = false;
            }



            item.Selected = true;

            // ReturnResult closes the view with an OK dialog result after SelectedItem and
            // SelectedID have been set.
            if (OnItemSelectMode == DSViewOnItemSelectMode.ReturnResult)
            {
                this.DialogResult = DSDialogBoxResult.OK;

                await Close();
            }
            else if (OnItemSelectMode == DSViewOnItemSelectMode.OpenDetail ||
                   OnItemSelectMode == DSViewOnItemSelectMode.ReturnResultAndOpenDetail)
            {

                // The NavItem and Default detail types open the collection manager for this
                // device.
                if (this.DetailViewType == DTSelectDODetailViewType.NavItem || this.DetailViewType == DTSelectDODetailViewType.Default)
                {
                    int TestType = (int)DTTestType.VitalSign;

                    // ParamsString passes the list's PatientID, the row's serial and the
                    // vital-sign test type. Example: "PatientID=5&HW_SN=X1&TestType=" followed by
                    // the integer value of DTTestType.VitalSign. With no patient filter, PatientID
                    // is 0.
                    DTDONavItem navitem = new DTDONavItem()
                    {
                        NavPageClassType = typeof(Collect.DTCollectManager),
                        NavSubPage = "",
                        ParamsString = "PatientID=" + PatientID + "&HW_SN=" + item.HW_SN + "&TestType=" + TestType,
                        Name = GetText("Vital Signs"),
                        Code = "Collect",
                        IconFA4 = DSIconFA4Icon.Podcast,

                    };

                    // The navigation type is stored as an int on the nav item before
                    // DTUIHelper.OpenNavItem opens it.
                    navitem.NavigationType = (int)NavigationType.NavFrontMenuFrameHistory;

                    await DTUIHelper.OpenNavItem(this, navitem);
                }
                else
                {
                    DTViewBase frame;
                    DSHashtable ht = new DSHashtable();
                    ht["DeviceID"] = this.SelectedID;
                    ht["OnItemSelectMode"] = DSViewOnItemSelectMode.OpenDetail;

                    frame = null;
                    if (frame == null)
                        return;

                    frame.SetParams(ht);

                    if (this.OnItemSelectMode == DSViewOnItemSelectMode.ReturnResultAndOpenDetail)
                    {
                        var res = await frame.ShowModalAsync(this);

                        if (frame != null)
                            frame.Dispose();

                        if (this.SelectIfSingleItem && this.DataList.Count == 1)
                        {
                            this.DialogResult = res;
                            await Close();
                        }
                    }
                    else
                    {
                        this.SelectIfSingleItem = false;
                        await frame.Show(this);
                    }
                }
            }
        }



    }
}
