/*
 * Shows a list of measurements loaded from the online data access when the "Cloud" app setting is
 * positive, filtered by patient, organisation, test type, status and dates. SetParams fills the
 * filter properties, and it has to run before OnStart, which calls DoRefreshing. DoRefreshing runs
 * the query off the UI thread and maps each record to a DTFrDOMeasurementListItem row. The rows go
 * into DataList and ItemsSource, drawn by DTFrMeasurementListItem cells. OnItemTapped then uses
 * the same DataList to move the selection flag. Depending on OnItemSelectMode, it then closes the
 * page or opens a web or native detail view.
 */
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.UI.Measurement;

namespace GALRALIX.DT.Lib2.UI.Open
{
    public class DTFrMeasurementList : DTFrListBase1
    {
        #region Params

        public long PatientID { get; set; }
        public long OrganisationID { get; set; }
        /// <summary>
        /// DoRefreshing rewrites a value of 0 to 1 before querying, so the query never receives 0.
        /// </summary>
        public int TestType { get; set; } = 0;
        public int TestStatus { get; set; } = 1;
        /// <summary>
        /// Both dates start null. A DateFrom that is null or whose year is not above 2000 turns off
        /// both date filters.
        /// </summary>
        public DSDateTime DateFrom { get; set; } = null;
        public DSDateTime DateTo { get; set; } = null;

        # endregion

        /// <summary>
        /// Built anew by each successful DoRefreshing and read by OnItemTapped to clear selection
        /// flags. It is null before the first load and after Dispose.
        /// </summary>
        public IList<DTFrDOMeasurementListItem> DataList { get; set; }
       
        public DTFrMeasurementList(IDSContext context) : base(context)
        {
            // Makes OnStart reload on every start instead of only the first, so returning to the
            // page refreshes the list.
            IgnoreIsLoadedOnStart = true;
        }

        public DTFrMeasurementList() : base()
        {
            IgnoreIsLoadedOnStart = true;
        }
        
        protected override void Dispose(bool disposing)
        {
            // Drops the rows, and with them the measurement objects they hold, before the base
            // class disposes the page.
            DataList = null;
            base.Dispose(disposing);
        }

        public override void InitializeComponent1()
        {
            base.InitializeComponent1();
            Title = GetText("Measurements");
            // Each row is a ViewCell wrapping a new DTFrMeasurementListItem view.
            ItemTemplate = new DataTemplate(() => {
                var ic = new DTFrMeasurementListItem();
                var cell = new ViewCell
                {
                    View = ic,
                };
                return cell;
            });
            ListView.RowHeight = 90;
        }

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            // Both constructors set IgnoreIsLoadedOnStart, so this condition holds on every start.
            if (IsViewLoaded < 2 || IgnoreIsLoadedOnStart)
            {
                await DoRefreshing();
                IsViewLoaded = 2;
            }
        }

        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
            // A property is overwritten only when its key is present, so missing keys keep the
            // defaults or earlier values.
            if (ht != null)
            {
                if (GetParam("PatientID") != null) { PatientID = GetParamInt64("PatientID", 0); }
                if (GetParam("OrganisationID") != null) { OrganisationID = GetParamInt64("OrganisationID", 0); }
                if (GetParam("TestType") != null) { TestType = GetParamInt("TestType", 0); }
                // A TestStatus of 0 is accepted here, but DoRefreshing turns it into 1.
                if (GetParam("TestStatus") != null) { TestStatus = GetParamInt("TestStatus", 0); }
                if (GetParam("DateFrom") != null) { DateFrom = GetParamDateTime("DateFrom"); }
                if (GetParam("DateTo") != null) { DateTo = GetParamDateTime("DateTo"); }
            }
        }

        protected override async Task<int> DoRefreshing()
        {
            // With the Cloud setting not positive, nothing is fetched and 1 is still returned,
            // leaving any earlier rows on screen.
            if (GetAppSettingInt("Cloud") > 0)
            {
                ListView.IsRefreshing = true;
                await SetProgressBar1(true, true, true);
                DTDBDataAccess DataAccess = GetAppContext().GetOnlineDataAccess();
                // This changes the property itself, so later refreshes also use 1.
                if (TestStatus == 0)
                {
                    TestStatus = 1;
                }
                // The query runs inside DSAsyncHelper.RunSyncNewThreadAsync, and the lambda reads
                // the filter properties as they are when it runs.
                DSArrayList<DTDBMeasurement> MyList = await DSAsyncHelper.RunSyncNewThreadAsync(async () =>
                {
                    DSArrayList<DTDBMeasurement> MyList2 = null;
                    // A null DateFrom makes the lifted comparison false. A year of 1999 takes the
                    // unfiltered branch, while 2001 sends both dates as "yyyy-MM-dd HH:mm"
                    // strings. DateTo may still be null and is then sent as null.
                    if ( DateFrom?.Year > 2000)
                    {
                        MyList2 = await DataAccess.GetMeasurements(0, 1, 0, TestStatus, 0, PatientID, 0, TestType, 0, OrganisationID, 0,
                                null, DateFrom?.ToString("yyyy-MM-dd HH:mm"), DateTo?.ToString("yyyy-MM-dd HH:mm"), 200, "iddesc");
                    } else
                    {
                        MyList2 = await DataAccess.GetMeasurements(0, 1, 0, TestStatus, 0, PatientID, 0, TestType, 0, OrganisationID, 0,
                                    null, null, null, 200, "iddesc");
                    }
                    return MyList2;
                });
                await SetProgressBar1(true, false, true);
                // The page may have been closed while the query ran, so it stops before touching
                // the list.
                if (ListView == null || IsDestroyed) { return -1; }
                ListView.IsRefreshing = false;
                // On failure it returns -1 without replacing ItemsSource, so the previous rows
                // stay visible.
                if (MyList == null || DataAccess.Error > 0)
                {
                    return -1;
                }

                DataList = new List<DTFrDOMeasurementListItem>();
                if (MyList != null)
                {
                    for (int i = 0; i < MyList.Count; i++)
                    {
                        if (MyList[i] != null && MyList[i] != null)
                        {
                            DTDBMeasurement JsonArrayListItem = MyList[i];
                            var po = new DTFrDOMeasurementListItem();
                            po.ID = JsonArrayListItem.ID;
                            po.IconFA4 = Ctrl.DTUIHelper.GetIconFromTestType(JsonArrayListItem.Test, JsonArrayListItem.Test1);
                            po.Name = GetDTUtils().GetTestName(JsonArrayListItem.Test, JsonArrayListItem.Test1);
                            po.Description = (string)GetDTUtils().GetDate(JsonArrayListItem.ResDate, JsonArrayListItem.DateTimeMode);
                            po.Description2 = JsonArrayListItem.summary;
                            // On phones the summary is cut to 90 characters plus "...", so a
                            // 120-character summary becomes 93 characters. Tablets show it whole.
                            if (!Ctrl.DTUIHelper.IsTablet())
                            {
                                if ((po.Description2?.Length) > 90)
                                {
                                    po.Description2 = po.Description2.Substring(0, 90) + "...";
                                }
                            }
                            // The patient name is added only when the list is not limited to one
                            // patient. If first or last name is non-empty, the result is "date -
                            // First Last"; otherwise the single Name field is used.
                            if (JsonArrayListItem.patient_obj != null && PatientID <= 0)
                            {
                                if ((((JsonArrayListItem.patient_obj.FirstName ?? "") +
                                   (JsonArrayListItem.patient_obj.LastName ?? ""))?.Length) > 0)
                                {
                                    po.Description = po.Description + " - " + JsonArrayListItem.patient_obj.FirstName + " " + JsonArrayListItem.patient_obj.LastName;
                                }
                                else
                                if ((JsonArrayListItem.patient_obj.Name?.Length) > 0)
                                {
                                    po.Description = po.Description + " - " + JsonArrayListItem.patient_obj.Name;
                                }
                            }
                            po.Selected = false;
                            // SelectedID survives the rebuild, so a previously tapped measurement
                            // stays highlighted after a refresh.
                            if (SelectedID == po.ID)
                            {
                                po.Selected = true;
                            }
                            po.TestType = (int)JsonArrayListItem.Test;
                            po.TestStatus = JsonArrayListItem.status;

                            // The source record is kept so taps can pass it to OnItemClicked
                            // listeners.
                            po.MeasurementObj = JsonArrayListItem;
                            DataList.Add(po);
                        }
                    }
                    // ItemsSource is set only after the whole list is built, so the view gets the
                    // complete set at once.
                    ItemsSource = DataList;
                }
            }
            return 1;
        }

        protected override async Task OnItemTapped(object sender, EventArgs e)
        {
            // When CheckLastTaped returns true, the tap is ignored with no change to the
            // selection.
            if (CheckLastTaped()) { return; }
            ListView lv;
            lv = sender as ListView;
            // The sender must be the ListView; the tapped row is read from its SelectedItem.
            SelectedItem = lv.SelectedItem;
            if (SelectedItem != null && SelectedItem is DTFrDOMeasurementListItem)
            {
                DTFrDOMeasurementListItem MySelectedItem = (DTFrDOMeasurementListItem)SelectedItem;
                // Listeners are notified before any navigation, whatever OnItemSelectMode is.
                OnItemClicked(new DTItemClickedEventArgs(MySelectedItem.ID, MySelectedItem.MeasurementObj));
                SelectedID = MySelectedItem.ID;
                for (int i = 0; i < DataList.Count; i++)
                {
                    if (DataList[i] != null)
                    {
                        DataList[i].Selected = false;
                    }
                }
                MySelectedItem.Selected = true;
                // In mode 2 the page acts as a picker: a tap closes it with OK, leaving
                // SelectedItem and SelectedID for the caller.
                if (OnItemSelectMode == 2)
                {
                    DialogResult = DSDialogBoxResult.OK;
                    await Close();
                }
                else if (OnItemSelectMode == 3 || OnItemSelectMode == 4)
                {
                    var ht = new DSHashtable();
                    DTViewBase MyFrame;
                    // Test types 25 and 62, and status 11, always open the web report page, even
                    // when DetailViewType would pick the native DTFrMeasurement view.
                    bool isReport = MySelectedItem.TestType == 25 || MySelectedItem.TestType == 62 || MySelectedItem.TestStatus == 11;
                    if (DetailViewType == 2 || isReport)
                    {
                        MyFrame = new DTFrWebView();
                        ht["Title"] = MySelectedItem.Name;
                        if (isReport)
                        {
                            ht["UrlPage"] = "u_vitalsign_report";
                        }
                        else
                        {
                            ht["UrlPage"] = "f_measurement_view";
                        }
                        ht["UrlParams"] = "measurement=" + SelectedID.ToString();
                    }
                    else
                    {
                        // The native detail view gets the measurement ID and OnItemSelectMode 3
                        // through its own SetParams.
                        ht["MeasurementID"] = SelectedID;
                        ht["OnItemSelectMode"] = 3;
                        MyFrame = new DTFrMeasurement();
                    }                       
                    MyFrame.SetParams(ht);
                    // Mode 4 shows the detail modally and disposes it afterwards. If
                    // SelectIfSingleItem is set and the list has exactly one row, this page also
                    // closes with the detail's result. Mode 3 opens it non-modally and turns
                    // SelectIfSingleItem off.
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
    /// Row model for one measurement. It holds display text and the selection flag, plus TestType
    /// and TestStatus, which OnItemTapped uses to choose the detail view.
    /// </summary>
    public class DTFrDOMeasurementListItem
    {
        public long ID { get; set; }
        public DSIconFA4Icon IconFA4 { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public bool Selected { get; set; }

        public int TestType { get; set; }
        public int TestStatus { get; set; }
        public Lib1.DO.IDTMeasurement MeasurementObj { get; set; }

        public Color BackColor { get; set; }

    }
}
