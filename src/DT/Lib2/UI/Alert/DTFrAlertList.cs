/*
 * Shows a list of alerts fetched from the online data access, filtered by the values handed in
 * through SetParams. OnStart wires the navigation bar and calls DoRefreshing, which maps each
 * DTDBAlert into a DTFrDOAlertListItem and binds the result as ItemsSource. The edit button runs
 * bEdit_Click, which toggles the list between single-selection swipe mode and multi-selection mode
 * and swaps the right-hand nav buttons to match. Swipe actions, or the nav buttons in
 * multi-select, set type1 to 5 on the server or set status 2 and drop the row. Tapping a row
 * either closes this page with OK or opens DTFrAlert for that alert, depending on
 * OnItemSelectMode.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Common.Model;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.Common;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.UI;
using GALRALIX.DT.Lib2.UI.Collect.Realtime;
using SelectionMode = Telerik.XamarinForms.DataControls.ListView.SelectionMode;

namespace GALRALIX.DT.Lib2.UI.Alert
{
    /// <summary>
    /// Alert list page built on DTFrList2Base1; the filter properties below feed every server query
    /// made by DoRefreshing.
    /// </summary>
    public class DTFrAlertList : DTFrList2Base1
    {
        /// <summary>
        /// Filter values, all filled by SetParams; zero and null are the defaults that are passed
        /// on unchanged when a key was never supplied.
        /// </summary>
        public long PatientID { get; set; }
        public long MeasurementID { get; set; }
        public long AlertSettingID { get; set; }
        public int ChannelType { get; set; }
        public DTChCatType ChCatType { get; set; }
        public int ParameterID { get; set; }
        public int SeverityLevel { get; set; }
        public int AlertType { get; set; }
        public int AlertType1 { get; set; }
        public int AlertType2 { get; set; }
        public DSDateTime DateFrom { get; set; }
        public DSDateTime DateTo { get; set; }

        /// <summary>
        /// Row models currently bound to the list; DoRefreshing replaces it with a new list on
        /// every successful load, and the swipe handlers edit it in place.
        /// </summary>
        public IList<DTFrDOAlertListItem> DataList { get; set; }

        /// <summary>
        /// IgnoreIsLoadedOnStart set to true makes the guard in OnStart always pass, so each start
        /// rewires the nav bar and reloads the data.
        /// </summary>
        public DTFrAlertList(IDSContext context) : base(context)
        {
            this.IgnoreIsLoadedOnStart = true;
        }
        public DTFrAlertList() : base()
        {
            this.IgnoreIsLoadedOnStart = true;
        }

        /// <summary>
        /// Drops the row list before the base class disposes the page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.DataList = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the row template and sets up swipe, row height and pull-to-refresh on the
        /// underlying list view.
        /// </summary>
        public override void InitializeComponent1()
        {
            base.InitializeComponent1();

            this.Title = this.GetText("Alerts");

            // Each row is a new DTFrAlertListItem view wrapped in a ListViewTemplateCell, bound to
            // one DTFrDOAlertListItem.
            this.ItemTemplate = new DataTemplate(() =>
            {
                var nLayout = new DTFrAlertListItem();

                var nCell = new ListViewTemplateCell() { View = nLayout };

                return nCell;
            });

            if (this.ListView != null)
            {
                // Swiping reveals an 80-unit horizontal area for the row actions; swipe is on by
                // default because the list starts outside multi-select mode.
                this.ListView.SwipeOffset = new Thickness(80, 0);
                this.ListView.SwipeThreshold = 10;
                this.ListView.IsItemSwipeEnabled = true;

                this.ListView.LayoutDefinition.ItemLength = 90;

                this.ListView.IsPullToRefreshEnabled = true;

            }
        }

        /// <summary>
        /// Runs after the base start logic; with IgnoreIsLoadedOnStart true the body runs on every
        /// start, not just the first.
        /// </summary>
        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);

            if (this.IsViewLoaded < 2 || this.IgnoreIsLoadedOnStart == true)
            {
                var nNavBar = this.GetDTNavigationBar();
                if (nNavBar != null)
                {
                    // Removing the handler before adding it keeps the edit handler attached
                    // exactly once, however many times OnStart runs; removing one that is not
                    // attached does nothing.
                    nNavBar.RightNav1Tapped -= this.bEdit_Click1;
                    nNavBar.RightNav1Tapped += this.bEdit_Click1;
                    nNavBar.SetRight1Icon(DSIconFA4Icon.Edit);

                    // Slots 3 and 2 end up set to the Empty icon; bEdit_Click assigns Check and
                    // Trash to them only while multi-select is on.
                    nNavBar.SetRight3Icon(DSIconFA4Icon.Check);
                    nNavBar.SetRight3Icon(DSIconFA4Icon.Empty);
                    nNavBar.SetRight2Icon(DSIconFA4Icon.Trash);
                    nNavBar.SetRight2Icon(DSIconFA4Icon.Empty);
                }

                // The data load finishes before IsViewLoaded is marked 2.
                await this.DoRefreshing();

                this.IsViewLoaded = 2;
            }
        }

        /// <summary>
        /// async void adapter so the Task-returning bEdit_Click can be attached to the nav bar
        /// event.
        /// </summary>
        private async void bEdit_Click1(object sender, EventArgs e)
        {
            await this.bEdit_Click(sender, e);
        }

        /// <summary>
        /// Toggles edit mode: Multiple switches back to None with swipe enabled, any other mode
        /// switches to Multiple with swipe disabled; the list is then reloaded either way.
        /// </summary>
        private async Task bEdit_Click(object sender, EventArgs e)
        {
            if (this.ListView != null)
            {
                // Leaving multi-select: the Check and Trash buttons lose their handlers and icons,
                // and slot 1 goes back to the Edit icon.
                if (this.ListView.SelectionMode == SelectionMode.Multiple)
                {
                    this.ListView.SelectionMode = SelectionMode.None;
                    this.ListView.IsItemSwipeEnabled = true;
                    this.ListView.SelectedItemStyle = new ListViewItemStyle()
                    {
                        BackgroundColor = Color.FromHex("E4D8D4"),
                        BorderColor = Color.FromHex("D2C7C3"),
                        BorderLocation = Telerik.XamarinForms.Common.Location.All,
                        BorderWidth = 1,

                    };

                    var nNavBar = this.GetDTNavigationBar();
                    if (nNavBar != null)
                    {
                        nNavBar.SetRight1Icon(DSIconFA4Icon.Edit);

                        nNavBar.RightNav3Tapped -= this.SwipeLeftClicked1;
                        nNavBar.SetRight3Icon(DSIconFA4Icon.Empty);

                        nNavBar.RightNav2Tapped -= this.SwipeRightClicked1;
                        nNavBar.SetRight2Icon(DSIconFA4Icon.Empty);
                    }
                }
                else
                {
                    // Entering multi-select: swipe is turned off, so bulk actions go through nav
                    // buttons 3 and 2 instead of per-row swipes.
                    this.ListView.SelectionMode = SelectionMode.Multiple;
                    this.ListView.IsItemSwipeEnabled = false;
                    this.ListView.SelectedItemStyle = new ListViewItemStyle()
                    {
                        BackgroundColor = Color.FromHex("C2B0A9"),
                        BorderColor = Color.FromHex("D2C7C3"),
                        BorderLocation = Telerik.XamarinForms.Common.Location.All,
                        BorderWidth = 1,

                    };

                    var nNavBar = this.GetDTNavigationBar();
                    if (nNavBar != null)
                    {
                        // Same detach-then-attach pattern as in OnStart, so repeated toggles never
                        // stack handlers.
                        nNavBar.RightNav3Tapped -= this.SwipeLeftClicked1;
                        nNavBar.RightNav3Tapped += this.SwipeLeftClicked1;
                        nNavBar.SetRight3Icon(DSIconFA4Icon.Check);

                        nNavBar.RightNav2Tapped -= this.SwipeRightClicked1;
                        nNavBar.RightNav2Tapped += this.SwipeRightClicked1;
                        nNavBar.SetRight2Icon(DSIconFA4Icon.Trash);

                        // While editing, slot 1 shows the localized Done text in place of the Edit
                        // icon; tapping it calls bEdit_Click again and leaves edit mode.
                        nNavBar.SetRight1Text(this.GetText("Done"));
                    }

                }

                // Reload is needed because each row's BackColor is chosen from the SelectionMode
                // at mapping time, so rows must be rebuilt after the mode changes.
                await this.DoRefreshing();
            }
        }

        /// <summary>
        /// Copies filter values from the parameter table; a property is assigned only when its key
        /// is present, so absent keys keep their earlier values.
        /// </summary>
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);

            if (ht != null)
            {
                if (this.GetParam("PatientID") != null) { this.PatientID = this.GetParamInt64("PatientID", 0); }
                if (this.GetParam("MeasurementID") != null) { this.MeasurementID = this.GetParamInt64("MeasurementID", 0); }
                if (this.GetParam("AlertSettingID") != null) { this.AlertSettingID = this.GetParamInt64("AlertSettingID", 0); }
                if (this.GetParam("ChannelType") != null) { this.ChannelType = this.GetParamInt("ChannelType", 0); }
                // The integer parameter is cast straight to DTChCatType.
                if (this.GetParam("ChCatType") != null) { this.ChCatType = (DTChCatType)this.GetParamInt("ChCatType", 0); }
                if (this.GetParam("ParameterID") != null) { this.ParameterID = this.GetParamInt("ParameterID", 0); }
                if (this.GetParam("SeverityLevel") != null) { this.SeverityLevel = this.GetParamInt("SeverityLevel", 0); }
                if (this.GetParam("AlertType") != null) { this.AlertType = this.GetParamInt("AlertType", 0); }
                if (this.GetParam("AlertType1") != null) { this.AlertType1 = this.GetParamInt("AlertType1", 0); }
                if (this.GetParam("AlertType2") != null) { this.AlertType2 = this.GetParamInt("AlertType2", 0); }
                if (this.GetParam("DateFrom") != null) { this.DateFrom = this.GetParamDateTime("DateFrom"); } 
                if (this.GetParam("DateTo") != null) { this.DateTo = this.GetParamDateTime("DateTo"); }

            }
        }

        /// <summary>
        /// Loads alerts from the server and rebuilds DataList; returns 1 on success or when the
        /// Cloud setting is 0 or less (then nothing is loaded), and -1 when the page is gone or the
        /// load failed.
        /// </summary>
        protected override async Task<int> DoRefreshing()
        {
            if (this.GetAppSettingInt("Cloud") > 0)
            {
                this.IsRefreshing = true;

                // Shows the progress bar before the query; the matching call after the query hides
                // it.
                await this.SetProgressBar1(true, true, true, -1, -1);

                var nDataAccess = this.GetAppContext().GetOnlineDataAccess();

                int nModeType = 0;

                // The query runs through RunSyncNewThreadAsync, on a separate thread, and the page
                // resumes here with its result.
                var nList = await DSAsyncHelper.RunSyncNewThreadAsync<DSArrayList<DTDBAlert>>(async () =>
                {
                    DSArrayList<DTDBAlert> nList = null;
                    // Dates are sent only when DateFrom is set and its year is after 2000; a null
                    // DateFrom makes the comparison false, so both dates go as null. When DateFrom
                    // is used, each bound is formatted as text, for example "2024-03-05 14:07",
                    // and a null DateTo is still passed as null.
                    if (this.DateFrom?.Year > 2000)
                    {
                        nList = await nDataAccess.GetAlerts(0, 2, this.AlertType, 1, this.AlertSettingID, this.ChCatType, (int)this.ChannelType, this.ParameterID, this.PatientID, 0, this.MeasurementID,
                            0, 0, nModeType, this.AlertType1, this.AlertType2, this.SeverityLevel, 0, 0, 0, this.DateFrom?.ToString("yyyy-MM-dd HH:mm"), this.DateTo?.ToString("yyyy-MM-dd HH:mm"), 80, "iddesc");
                    }
                    else
                    {
                        nList = await nDataAccess.GetAlerts(0, 2, this.AlertType, 1, this.AlertSettingID, this.ChCatType, (int)this.ChannelType, this.ParameterID, this.PatientID, 0, this.MeasurementID,
                            0, 0, nModeType, this.AlertType1, this.AlertType2, this.SeverityLevel, 0, 0, 0, null, null, 80, "iddesc");
                    }
                    return nList;
                });

                await this.SetProgressBar1(true, false, true, -1, -1);

                // If the page was destroyed or lost its list view while the query ran, the results
                // are discarded.
                if (this.ListView == null || this.IsDestroyed) { return -1; }

                this.IsRefreshing = false;

                // A null result or a positive Error code shows a dialog with text such as "message
                // (5)" for ErrorString "message" and Error 5, and the existing rows stay as they
                // were.
                if (nList == null || nDataAccess.Error > 0)
                {
                    var nMessage = nDataAccess.ErrorString + " (" + nDataAccess.Error.ToString() + ")";
                    string nErrorTitle = this.GetText("Error");
                    await DSMessageBox.Show(this, nMessage, nErrorTitle, DSDialogBoxButtons.OK);

                    return -1;
                }

                this.DataList = new List<DTFrDOAlertListItem>();

                if (nList != null)
                {
                    for (int i = 0; i < nList.Count; i++)
                    {
                        if (nList[i] != null)
                        {
                            if (nList[i] != null)
                            {
                                var nAlert = nList[i];

                                DTFrDOAlertListItem nDO = new DTFrDOAlertListItem();

                                DTDBAlert nObj = nAlert;

                                var nDate = this.GetDTUtils().GetDate(nObj.Date, nObj.DateTimeMode);

                                DTChCatType nCatType = DTChCatType.Unknown;
                                int nParameterID = 0;

                                // Row label order: AlertText, replaced by Name when Name is
                                // non-empty, and when both are empty the name comes from
                                // GetChannelName1 for the channel type.
                                var nChannelName = nObj.AlertText;
                                if (DSConvertExtension.IsNotEmpty(nObj.Name)) { nChannelName = nObj.Name; }
                                if (DSConvertExtension.IsEmpty(nChannelName)) { nChannelName = this.GetDTUtils().GetChannelName1(nObj.ChannelType, out nCatType, out nParameterID, 1); }

                                // A value text is built only for channel types other than 1096,
                                // 1149 and 1150, and only outside 1001 to 1017. A non-zero
                                // AlertValue of 12.34567 with units "u" gives "12.346u".
                                string nChannelValue = "";
                                if (nObj.ChannelType == 1096)
                                {
                                    var nEventName = this.GetDTUtils().GetECGEventName(nObj.AnnotationType);
                                }
                                else if (nObj.ChannelType == 1149)
                                {
                                    var nEventName = this.GetDTUtils().GetSleepEventName(nObj.AnnotationType);
                                }
                                else if (nObj.ChannelType == 1150)
                                {
                                    var nEventName = this.GetDTUtils().GetEEGEventName(nObj.AnnotationType);
                                }
                                else if (nObj.ChannelType != 1096 && nObj.ChannelType != 1149 && nObj.ChannelType != 1150)
                                {
                                    if (nObj.ChannelType <= 1000 || nObj.ChannelType > 1017)
                                    {
                                        if (nObj.AlertValue != 0) { nChannelValue = Math.Round(nObj.AlertValue,3).ToString() + nObj.AlertUnits; }
                                    }
                                }


                                // Patient
                                string nPatientName = "";
                                // Patient text is built only when the linked patient has a
                                // positive ID. FirstName "First", LastName "Last" and Room "3"
                                // give "First Last (3)"; an empty first name leaves just the last
                                // name, and an empty room adds no brackets.
                                var nPatient = nObj.patient_obj;
                                if (nPatient?.ID > 0)
                                {
                                    string nPName = nPatient.LastName;
                                    if (nPatient.FirstName != null && nPatient.FirstName != "") { nPName = nPatient.FirstName + " " + nPName; }
                                    if ((nPatient.Room ?? "") != "") { nPName = nPName + " (" + nPatient.Room + ")"; }
                                    nPatientName = nPName;
                                }

                                nDO.ID = nObj.ID;
                                nDO.IconFA4 = DSIconFA4Icon.ExclamationTriangle;
                                // Rows for channel types 1096, 1149 and 1150 show only the text
                                // from GetAlertValue; other rows put the channel name and a colon
                                // in front of it.
                                if (nObj.ChannelType == 1096 || nObj.ChannelType == 1149 || nObj.ChannelType == 1150)
                                {
                                    nDO.Text = DTFrCwEventsBase.GetAlertValue(nObj, 1);
                                }
                                else
                                {
                                    nDO.Text = nChannelName + ": " + DTFrCwEventsBase.GetAlertValue(nObj, 1);
                                }
                                nDO.Text2 = nPatientName;
                                nDO.Text3 = nDate;
                                nDO.Selected = false;

                                nDO.SeverityLevel = nObj.SeverityLevel;
                                nDO.AlertType = nObj.Type;
                                nDO.AlertType1 = nObj.Type1;
                                nDO.AlertType2 = nObj.Type2;
                                nDO.AlertStatus = nObj.Status;

                                // Rows whose AlertType1 is already 5 start out Selected, the same
                                // state that SwipeLeftClicked writes.
                                if (nDO.AlertType1 == 5) { nDO.Selected = true; }

                                // In multi-select mode rows get a transparent background instead
                                // of the color from GetAlertColor.
                                if (this.ListView.SelectionMode == SelectionMode.Multiple)
                                {
                                    nDO.BackColor = (Color)DSColor.Transparent;
                                }
                                else
                                {
                                    nDO.BackColor = (Color)DTFrCwEventsBase.GetAlertColor(nObj, 1);
                                }
                                nDO.AlertObj = nObj;

                                this.DataList.Add(nDO);
                            }
                        }

                    }

                    // A new list object is bound on each load, so the view always shows the
                    // freshly built rows.
                    this.ItemsSource = this.DataList;

                }
            }

            return 1;
        }

        /// <summary>
        /// Handles a row tap: it raises OnItemClicked, records SelectedID, marks only the tapped
        /// row Selected, then acts according to OnItemSelectMode.
        /// </summary>
        protected async override Task OnItemTapped(object sender, EventArgs e)
        {
            // Returns early when CheckLastTaped reports true.
            if (this.CheckLastTaped()) { return; }

            // In multi-select mode taps are left to the list view's own selection, and this
            // handler does nothing.
            if (this.ListView.SelectionMode == SelectionMode.Multiple) { return; }

            // single
            var nList = (sender as RadListView);
            SelectedItem = nList.SelectedItem;
            if (this.SelectedItem != null && this.SelectedItem is DTFrDOAlertListItem)
            {
                DTFrDOAlertListItem nDO = (DTFrDOAlertListItem)this.SelectedItem;

                this.OnItemClicked(new DTItemClickedEventArgs(nDO.ID, nDO.AlertObj));

                this.SelectedID = nDO.ID;

                // Clears Selected on every row before marking the tapped one, so exactly one row
                // is flagged after a tap.
                for (int i = 0; i < this.DataList.Count; i++)
                {
                    if (this.DataList[i] != null) { this.DataList[i].Selected = false; }
                }

                nDO.Selected = true;

                // Mode 2 treats the tap as a pick: the page closes with OK.
                if (this.OnItemSelectMode == 2)
                {
                    this.DialogResult = DSDialogBoxResult.OK;

                    await this.Close();
                }
                else if (this.OnItemSelectMode == 3 || this.OnItemSelectMode == 4)
                {
                    // Modes 3 and 4 open DTFrAlert for the tapped alert ID, always passing
                    // OnItemSelectMode 3 to it.
                    var nHT = new DSHashtable();
                    nHT["AlertID"] = this.SelectedID;
                    nHT["OnItemSelectMode"] = 3;

                    var nFr = new DTFrAlert();
                    nFr.SetParams(nHT);

                    // Mode 4 waits for the detail page as a modal and disposes it afterwards. If
                    // SelectIfSingleItem is set and the list holds exactly one row, that page's
                    // result becomes this page's result and this page closes too.
                    if (this.OnItemSelectMode == 4)
                    {
                        var nResult = await nFr.ShowModalAsync(this, null, null, true, false);

                        if (nFr != null) { nFr.Dispose(); nFr = null; }

                        if (this.SelectIfSingleItem && this.DataList.Count == 1)
                        {
                            this.DialogResult = nResult;

                            await this.Close();
                        }
                    }
                    else
                    {
                        // Mode 3 opens the detail page without waiting and turns
                        // SelectIfSingleItem off first.
                        this.SelectIfSingleItem = false;

                        await nFr.Show(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Writes type1 = 5 on the server for the affected alerts and mirrors it locally as
        /// AlertType1 5 and Selected. In multi-select mode this applies to all selected rows;
        /// otherwise it applies to the row whose swipe button was pressed.
        /// </summary>
        protected override async Task SwipeLeftClicked(object sender, EventArgs e)
        {
            if (this.ListView.SelectionMode == SelectionMode.Multiple)
            {
                var nSelectedItems = this.ListView.SelectedItems;
                // The server calls are awaited one at a time, one per selected row; rows with ID 0
                // or less are skipped.
                foreach (var nSelectedItem in (ObservableCollection<object>)nSelectedItems)
                {
                    if (nSelectedItem != null && nSelectedItem is DTFrDOAlertListItem)
                    {
                        var nItem = nSelectedItem as DTFrDOAlertListItem;
                        if (nItem != null && nItem.ID > 0)
                        {
                            await this.GetAppContext().GetOnlineDataAccess().SetField(nItem.ID, 140, "type1", "5");
                            nItem.AlertType1 = 5;
                            nItem.Selected = true;
                        }
                    }
                }

                // Clearing the selection and then calling bEdit_Click leaves multi-select, because
                // the mode is still Multiple at that point; that call also reloads DataList from
                // the server.
                this.ListView?.SelectedItems?.Clear();
                await this.bEdit_Click(sender, e);

                // Setting ItemsSource to null before assigning it again forces a full rebind; the
                // row models raise no change notifications, so edited properties show only after
                // this.
                this.ItemsSource = null;
                this.ItemsSource = this.DataList;

            }
            else
            {
                // Outside multi-select the row comes from the BindingContext of the swipe button
                // that raised the event.
                var nSelectedItem = (sender as Button)?.BindingContext;
                if (nSelectedItem != null && nSelectedItem is DTFrDOAlertListItem)
                {
                    var nItem = nSelectedItem as DTFrDOAlertListItem;
                    if (nItem != null && nItem.ID > 0)
                    {
                        await this.GetAppContext().GetOnlineDataAccess().SetField(nItem.ID, 140, "type1", "5");
                        nItem.AlertType1 = 5;
                        nItem.Selected = true;
                        this.ItemsSource = null;
                        this.ItemsSource = this.DataList;
                    }
                }

                // Closes the open swipe panel whether or not a row was changed.
                this.ListView.EndItemSwipe(false);
            }
        }

        /// <summary>
        /// Sets status 2 on the server for the affected alerts and removes those rows from
        /// DataList. Unlike the left swipe, this path does not check ID.
        /// </summary>
        protected override async Task SwipeRightClicked(object sender, EventArgs e)
        {
            if (this.ListView.SelectionMode == SelectionMode.Multiple)
            {
                var nSelectedItems = this.ListView.SelectedItems;
                foreach (var nSelectedItem in (ObservableCollection<object>)nSelectedItems)
                {
                    if (nSelectedItem != null && nSelectedItem is DTFrDOAlertListItem)
                    {
                        var nItem = nSelectedItem as DTFrDOAlertListItem;
                        if (nItem != null)
                        {
                            await this.GetAppContext().GetOnlineDataAccess().SetStatus(nItem.ID, 140, 2);
                            nItem.AlertStatus = 2;

                            if (this.DataList != null && this.DataList.Count > 0)
                            {
                                // A row is removed only if DataList still holds that same object;
                                // a miss returns -1 and the list stays unchanged.
                                var nIndex = this.DataList.IndexOf(nItem);
                                if (nIndex >= 0) { this.DataList.RemoveAt(nIndex); }
                            }
                        }
                    }
                }

                this.ListView?.SelectedItems?.Clear();
                await this.bEdit_Click(sender, e);

                this.ItemsSource = null;
                this.ItemsSource = this.DataList;

            }
            else
            {
                // The single-row path takes its row from the swipe button's BindingContext, as in
                // SwipeLeftClicked.
                var nSelectedItem = (sender as Button)?.BindingContext;
                if (nSelectedItem != null && nSelectedItem is DTFrDOAlertListItem)
                {
                    var nItem = nSelectedItem as DTFrDOAlertListItem;
                    if (nItem != null)
                    {
                        await this.GetAppContext().GetOnlineDataAccess().SetStatus(nItem.ID, 140, 2);
                        nItem.AlertStatus = 2;

                        if (this.DataList != null && this.DataList.Count > 0)
                        {
                            var nIndex = this.DataList.IndexOf(nItem);
                            // Rebinding happens only when a row was actually removed.
                            if (nIndex >= 0)
                            {
                                this.DataList.RemoveAt(nIndex);

                                this.ItemsSource = null;
                                this.ItemsSource = this.DataList;
                            }
                        }
                    }
                }

                this.ListView.EndItemSwipe(false);
            }
        }
    }

    /// <summary>
    /// Plain row model bound by the row template, with auto-properties only and no change
    /// notification, so the page rebinds ItemsSource after editing these objects.
    /// </summary>
    public class DTFrDOAlertListItem
    {
        public long ID { get; set; }
        public DSIconFA4Icon IconFA4 { get; set; }
        public string Text { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public bool Selected { get; set; }

        public int AlertStatus { get; set; }
        public int SeverityLevel { get; set; }
        public int AlertType { get; set; }
        public int AlertType1 { get; set; }
        public int AlertType2 { get; set; }

        /// <summary>
        /// Row background chosen in DoRefreshing: transparent in multi-select mode, otherwise the
        /// color from GetAlertColor.
        /// </summary>
        public Color BackColor { get; set; }
        /// <summary>
        /// The source alert, passed on to OnItemClicked when the row is tapped.
        /// </summary>
        public IDTEvent AlertObj { get; set; }

    }
}
