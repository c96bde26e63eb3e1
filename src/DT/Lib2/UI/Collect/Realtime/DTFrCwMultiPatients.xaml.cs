/*
 * Shows one list row per monitored device that has patient and measurement info, built from the
 * devices of the collect object. Each row shows a name with an optional room, a device label, a
 * heart-rate summary whose extra fields depend on the test type, and a status colour derived from
 * the alert level. Rows are rebuilt when the view is shown and on device-change events, and
 * device-data events rebuild at most once every 12 seconds, timed by lastDevicesUpdate. In
 * multi-device mode, tapping a row makes its device active, rebuilds the rows and, on phones,
 * closes the surrounding split views. Taps closer than 2 seconds apart are ignored, timed by
 * lastTaped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Common;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.UI.Control;
using GALRALIX.DT.Lib2.UI.Common;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public partial class DTFrCwMultiPatients : DTFrCwMultiPatientsBase
    {
        /// <summary>
        /// Row objects bound to the list view; created lazily by DoRefreshing or
        /// collect_DevicesChanged and disposed in Dispose.
        /// </summary>
        public IList<DTFrDODeviceValues> DataList { get; set; }

        /// <summary>
        /// Set at the start of every collect_DevicesChanged call, even one that returns early, and
        /// read by collect_DevicesDataChanged to throttle rebuilds.
        /// </summary>
        protected DSDateTime lastDevicesUpdate;
        /// <summary>
        /// Guards OnRefreshing against running again while a refresh is still pending.
        /// </summary>
        protected bool isRefreshingInProcess;
        /// <summary>
        /// Time of the last tap, compared and updated by CheckLastTaped.
        /// </summary>
        protected DSDateTime lastTaped;

        public DTFrCwMultiPatients()
        {
            // InitializeComponent must run first because InitializeComponent1 reads the listView
            // field that the XAML creates.
            InitializeComponent();
            InitializeComponent1();
        }

        public DTFrCwMultiPatients(IDSContext context) : base(context)
        {
            InitializeComponent();
            InitializeComponent1();
        }

        protected override void Dispose(bool disposing)
        {
            // The row objects are disposed before the list reference is dropped.
            if (DataList != null) DataList.DisposeAndClearT();
            DataList = null;
            SelectedItem = null; //not dispose on binding de items
            // The ItemsSource setter touches the list view, so it and the ListView reference are
            // cleared only on the UI thread.
            if (DSAsyncHelper.IsUIThread(this)) ItemsSource = null; //not dispose on binding de items
            if (DSAsyncHelper.IsUIThread(this)) ListView = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// OnItemSelectMode
        /// 2: close control and returns selectec item id as result and sets DialogResult in OK
        /// </summary>
        public string SelectedID { get; set; }
        /// <summary>
        /// Read by OnItemTapped: 2 closes the control with DialogResult OK, and 6 activates the
        /// tapped device; InitializeComponent1 sets it to 6 by default.
        /// </summary>
        public int OnItemSelectMode { get; set; }
        /// <summary>
        /// When true, the ItemsSource setter selects the only element of a one-element list.
        /// </summary>
        public bool SelectIfSingleItem { get; set; }


        /// <summary>
        /// Each property is overwritten only when its key is present, so missing keys keep the
        /// defaults; SelectIfSingleItem arrives as an integer and is converted to a bool.
        /// </summary>
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
            if (ht != null)
            {
                if (GetParam("OnItemSelectMode") != null) OnItemSelectMode = GetParamInt("OnItemSelectMode", 0);
                if (GetParam("SelectedID") != null) SelectedID = GetParamStr("SelectedID");
                if (GetParam("SelectIfSingleItem") != null) SelectIfSingleItem = DSConvert.ToBool(GetParamInt("SelectIfSingleItem", 0));
            }
        }

        #region UI
        public virtual void InitializeComponent1()
        {
            // Default mode, in which a tap switches the active device; SetParams may override it
            // later.
            OnItemSelectMode = 6;

            this.ListView = this.listView;

            // Removing the handler before adding it keeps it attached once if this method runs
            // again.
            this.ListView.ItemTapped -= OnItemTapped1;
            this.ListView.ItemTapped += OnItemTapped1;

            Title = GetText("Patients");

            // Every row gets its own DTFrCwMultiPatientsItem view inside a ViewCell.
            ItemTemplate = new DataTemplate(() =>
            {
                var itemView = new DTFrCwMultiPatientsItem();
                return new ViewCell { View = itemView };
            });

            ListView.RowHeight = 90;

            EnableDevicesDataChangedEvent = true;
        }

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);

            // The first start binds the list once and then sets IsViewLoaded to 2, so later starts
            // skip this.
            if (IsViewLoaded < 2)
            {
                await DoRefreshing();
                IsViewLoaded = 2;
            }
        }

        /// <summary>
        /// Only binds the existing list, or a new empty one, to the view without reading devices;
        /// the rows themselves come from collect_DevicesChanged. Always returns 1.
        /// </summary>
        protected virtual async Task<int> DoRefreshing()
        {
            ListView.IsRefreshing = true;
            if (DataList == null) DataList = new DSArrayList<DTFrDODeviceValues>();

            ItemsSource = DataList;

            ListView.IsRefreshing = false;
            return 1;
        }

        public override async Task<int> ShowView()
        {
            int res = await base.ShowView();
            // Rebuilds the rows from the current devices each time the view is shown.
            await collect_DevicesChanged(this, EventArgs.Empty);

            return res;
        }

        public override async ValueTask collect_DataChanged(object sender, EventArgs e)
        {
            if (Visible && Enabled && GetAppContext().BackgroundTaskStatus)
            {
            }
            else
            {
            }
        }

        public async override Task collect_DevicesDataChanged(object sender, EventArgs e)
        {
            // Nothing happens while the view is hidden or disabled, or while BackgroundTaskStatus
            // is true.
            if (!Visible || !Enabled || GetAppContext().BackgroundTaskStatus) return;

            // Throttle: if the last rebuild was 10 seconds ago this call does nothing, and at 13
            // seconds it rebuilds.
            if (DSDateTime.GetTimeSpanSeconds(DateTime.Now.Ticks - lastDevicesUpdate.Ticks) > 12.0d)
            {
                await collect_DevicesChanged(sender, e);
            }
        }

        public async override Task collect_DevicesChanged(object sender, EventArgs e)
        {
            this.lastDevicesUpdate = DSDateTime.Now;

            if (collect == null || collect.CollectOptions == null) return;
            if (DataList == null) DataList = new DSArrayList<DTFrDODeviceValues>();
            // Existing rows are disposed and cleared before the rebuild.
            DataList.DisposeAndClearT();

            // The active code is read once here and used by the selection pass after the loop.
            string activeDCode = collect.GetActiveDeviceCode();

            if (collect != null && collect.Devices != null && collect.Devices.Count > 0)
            {
                for (int i = 0; i < collect.Devices.Count; i++)
                {
                    var d = collect.Devices[i];
                    if (d != null)
                    {
                        var sig = d.S;
                        // Devices without a signal object, patient info or measurement info get no
                        // row.
                        if (sig != null && sig.patientinfo != null && sig.measurementinfo != null)
                        {
                            // The name is built as "first last (room)", for example fname "F",
                            // lname "L" and room "3" give "F L (3)". If it ends up empty, the
                            // localized "Patient" text plus the device index is used, so index 2
                            // gives that text followed by "2".
                            string p_name = sig.patientinfo.lname;
                            if (sig.patientinfo.fname != null && sig.patientinfo.fname != "")
                            {
                                p_name = sig.patientinfo.fname + " " + p_name;
                            }
                            if ((sig.patientinfo.room ?? "") != "") p_name += " (" + sig.patientinfo.room + ")";
                            if ((p_name == null) || p_name == "") p_name = GetText("Patient") + i.ToString();

                            DTFrDODeviceValues item = null;
                            bool item_isnew = false;
                            // Looks for a row already bound to this same device object.
                            for (int k = 0; k < DataList.Count; k++)
                            {
                                if (DataList[k] != null)
                                {
                                    if (DataList[k]?.Device == d)
                                    {
                                        item = DataList[k];
                                        break;
                                    }
                                }
                            }
                            if (item == null)
                            {
                                item = new DTFrDODeviceValues();
                                item_isnew = true;
                            }

                            item.Text = p_name;
                            // Device label: an hw_sn longer than 8 characters is used as is, a
                            // shorter non-empty one becomes "Device_" plus the serial (for example
                            // "AB12" gives "Device_AB12"), and an empty one falls back to
                            // "Device_" plus devicecode.
                            item.Text2 = "Device_" + sig.measurementinfo.devicecode.ToString();
                            if ((sig.measurementinfo.hw_sn ?? "").Length > 8)
                            {
                                item.Text2 = sig.measurementinfo.hw_sn;
                            }
                            else if ((sig.measurementinfo.hw_sn ?? "") != "")
                            {
                                item.Text2 = "Device_" + sig.measurementinfo.hw_sn;
                            }

                            item.Device = d;

                            // The vHR, AlertLevel, LostSignal and s* values read below are read
                            // after UpdateDeviceWidget has run on the item.
                            await UpdateDeviceWidget(item, d, collect);
                            
                            double hr = item.vHR;
                            // A summary is built only for heart rates strictly between 40 and 200;
                            // any other value leaves Text3 empty.
                            if (hr > 40 && hr < 200)
                            {
                                double hr_rest = sig.patientinfo.hr_rest;

                                int p_activityLevel = sig.patientinfo.traininglevel;
                                // Missing or implausible patient data is replaced by defaults:
                                // weight under 20 becomes 60, height under 100 becomes 165, and
                                // sex 0 or less becomes 1. Age comes from the birth year when that
                                // year is after 1920, otherwise 35.
                                int p_weight = (int)sig.patientinfo.weight; if (p_weight < 20) p_weight = 60;
                                int p_height = (int)sig.patientinfo.height; if (p_height < 100) p_height = 165;
                                int p_sex = sig.patientinfo.sex; if (p_sex <= 0) p_sex = 1;
                                int p_age = sig.patientinfo.age;
                                if (p_age <= 0 && sig.patientinfo.birhtDate != null && sig.patientinfo.birhtDate.Year > 1920)
                                {
                                    p_age = DateTime.Now.Year - sig.patientinfo.birhtDate.Year;
                                }
                                if (p_age <= 0) p_age = 35;

                                // The patient's own maximum is used when it is at least 120;
                                // otherwise GetHRmax computes one, and a result still under 120
                                // becomes 180.
                                int HRmax = sig.patientinfo.hr_max;
                                if (HRmax < 120)
                                {
                                    HRmax = DTCollectBroker.GetHRmax(p_age, p_sex, p_activityLevel, (int)p_weight, (int)p_height);
                                }
                                if (HRmax < 120) HRmax = 180;

                                item.Text3 = "HR: " + Math.Round(hr);

                                // Only when the level is still 0 is it derived from the heart
                                // rate. The checks run in ascending order, so the last one that
                                // passes wins: for example 145 passes the 100 and 130 checks and
                                // gives level 5.
                                if (item.AlertLevel == 0)
                                {
                                    item.AlertLevel = 0;
                                    if (hr > 100) item.AlertLevel = 1;
                                    if (hr > 130) item.AlertLevel = 5;
                                    if (hr > 160) item.AlertLevel = 4;
                                }

                                if (sig.measurementinfo.test == DTTestType.PhysicalActivity || sig.measurementinfo.test == DTTestType.TrainingAssessment || sig.measurementinfo.test == DTTestType.ExerciseReserve)
                                {
                                    // Appends the percentage of the maximum, for example hr 90
                                    // with HRmax 180 gives "HR: 90 / 50%".
                                    item.Text3 += " / " + (Math.Round((hr / HRmax) * 100.0)) + "%";
                                }
                                else
                                if (sig.measurementinfo.test == DTTestType.Sleep)
                                {
                                    // For sleep tests each non-empty value is appended as a
                                    // localized label and value, in the order written.
                                    if ((item.sSleepQuality ?? "") != "") item.Text3 += "  " + GetText("Quality") + ": " + item.sSleepQuality;
                                    if ((item.sSleepStage ?? "") != "") item.Text3 += "  " + GetText("Stage") + ": " + item.sSleepStage;
                                    if ((item.sRespirationRate ?? "") != "") item.Text3 += "  " + GetText("Resp") + ": " + item.sRespirationRate;
                                    if ((item.sSpO2 ?? "") != "") item.Text3 += "  " + GetText("SpO2") + ": " + item.sSpO2;
                                    if ((item.sBattery ?? "") != "") item.Text3 += "  " + GetText("B") + ": " + item.sBattery;
                                }
                                else
                                if (sig.measurementinfo.test == DTTestType.VitalSign)
                                {
                                    // For vital-sign tests the non-empty values are appended in
                                    // the same way.
                                    if ((item.sEWS ?? "") != "") item.Text3 += "  " + GetText("EWS") + ": " + item.sEWS;
                                    if ((item.sTemperature ?? "") != "") item.Text3 += "  " + GetText("Temp") + ": " + item.sTemperature;
                                    if ((item.sSpO2 ?? "") != "") item.Text3 += "  " + GetText("SpO2") + ": " + item.sSpO2;
                                    if ((item.sBP ?? "") != "") item.Text3 += "  " + GetText("BP") + ": " + item.sBP;
                                    if ((item.sRespirationRate ?? "") != "") item.Text3 += "  " + GetText("Resp") + ": " + item.sRespirationRate;
                                    if ((item.sBattery ?? "") != "") item.Text3 += "  " + GetText("B") + ": " + item.sBattery;
                                }
                            }
                            else 
                            {
                                item.Text3 = "";
                            }

                            // A row with lost signal has its status and Text3 cleared and its
                            // BackColor left unchanged. Other rows get their colour and status
                            // text from the alert level.
                            item.Status = "";
                            if (item.LostSignal) 
                            {
                                item.Status = GetText("");
                                item.Text3 = "";
                            }
                            else
                            if (item.LostSignal)
                            {
                                item.BackColor = DSColor.FromArgb(161, 134, 190).ToXFColor();
                                item.Status = GetText("Disconnected");
                            }
                            else
                            if (item.AlertLevel == 0)
                            {
                                // At level 0 a non-empty hex color_tag on the patient sets the
                                // background; otherwise the background is light gray.
                                if ((sig.patientinfo.color_tag ?? "") != "")
                                {
                                    item.BackColor = DSColor.GetColorFromHexa(sig.patientinfo.color_tag).ToXFColor();
                                }
                                else
                                {
                                    item.BackColor = DSColor.LightGray.ToXFColor();
                                }
                                item.Status = GetText("");
                            }
                            else if (item.AlertLevel == 1) { item.BackColor = DSColor.LightSkyBlue.ToXFColor(); item.Status = GetText("Blue"); }
                            else if (item.AlertLevel == 2) { item.BackColor = DSColor.FromArgb(255, 245, 104).ToXFColor(); item.Status = GetText("Yellow"); }
                            else if (item.AlertLevel == 3) { item.BackColor = DSColor.Orange.ToXFColor(); item.Status = GetText("Orange"); }
                            else if (item.AlertLevel == 4) { item.BackColor = DSColor.Red.ToXFColor(); item.Status = GetText("Red"); }
                            else if (item.AlertLevel == 5) { item.BackColor = DSColor.LightGreen.ToXFColor(); item.Status = GetText("Green"); }
                            // Every row shows the user icon.
                            item.IconFA4 = DSIconFA4Icon.User;

                            // Only new rows are appended; a reused row is already in the list and
                            // was updated in place.
                            if (item_isnew) DataList.Add(item);
                            item = null;
                        }
                    }
                }

                //select the active device
                for (int k = 0; k < DataList?.Count; k++)
                {
                    // Selection pass: the row whose device code equals the active code is selected
                    // and its code is stored in SelectedID, and every other row is deselected.
                    if (DataList[k] != null)
                    {
                        if (DataList[k]?.Device != null && DataList[k].Device.Code == activeDCode)
                        {
                            DataList[k].IsSelected = true;
                            this.SelectedID = DataList[k].Device.Code;
                            continue;
                        }
                    }
                    if (DataList[k] != null) DataList[k].IsSelected = false;
                }

                // Rebinding through the setter makes the list view show the updated rows.
                ItemsSource = DataList;
            }
        }

        /// <summary>
        /// Only in multi-device mode: the selection is moved to the active device without
        /// rebuilding the rows.
        /// </summary>
        public async override Task collect_ActiveDeviceChanged(object sender, EventArgs e)
        {
            if (collect != null && collect.CollectOptions.IsMultiDeviceMode == 1)
            {
                string activeDCode = collect.GetActiveDeviceCode();
                if (DataList != null)
                {
                    //select the active device
                    for (int k = 0; k < DataList?.Count; k++)
                    {
                        if (DataList[k] != null)
                        {
                            if (DataList[k]?.Device != null && DataList[k].Device.Code == activeDCode)
                            {
                                DataList[k].IsSelected = true;
                                this.SelectedID = DataList[k].Device.Code;
                                continue;
                            }
                        }
                        if (DataList[k] != null) DataList[k].IsSelected = false;
                    }
                    ItemsSource = DataList;
                }
            }
        }

        /// <summary>
        /// The event needs a void handler, so this forwards to the awaitable OnItemTapped.
        /// </summary>
        protected virtual async void OnItemTapped1(object sender, EventArgs e)
        {
            await OnItemTapped(sender, e);
        }

        protected virtual async Task OnItemTapped(object sender, EventArgs e)
        {
            // A tap within 2 seconds of the previous one is ignored.
            if (CheckLastTaped()) return;

            if (this.collect.CollectOptions.IsMultiDeviceMode != 1) return;

            //deselect
            for (int k = 0; k < DataList?.Count; k++)
            {
                if (DataList[k] != null) DataList[k].IsSelected = false;
            }

            ListView view = sender as ListView;
            // The tapped row is taken from the list view's current selection rather than from the
            // event arguments.
            SelectedItem = view.SelectedItem;
            if (SelectedItem != null && SelectedItem is DTFrDODeviceValues)
            {
                DTFrDODeviceValues o = (DTFrDODeviceValues)SelectedItem;

                // ItemClicked is raised and SelectedID is set before the mode is handled, so a
                // caller of mode 2 can read SelectedID after Close.
                OnItemClicked(new DTItemClickedEventArgs(o.Code, o));
                SelectedID = o.Code;

                if (this.OnItemSelectMode == 2)
                {
                    this.DialogResult = DSDialogBoxResult.OK;
                    await this.Close();
                }
                else
                if (this.OnItemSelectMode == 3)
                {
                }
                else
                if (this.OnItemSelectMode == 4)
                {
                }
                else
                if (this.OnItemSelectMode == 5)
                {
                }
                else
                if (OnItemSelectMode == 6)
                {
                    // Mode 6: if the tapped device is not active and Devices knows its code, it
                    // becomes the active device. The rows are then rebuilt so the highlight
                    // follows, and the side panes are closed.
                    var dev = o.Device;
                    if (dev != null && dev.S != null)
                    {
                        var patinfo = dev.S;
                        if (patinfo != null && patinfo.measurementinfo != null && patinfo.patientinfo != null)
                        {
                            var dCode = dev.Code ?? "";
                            var activeDevCode = collect.GetActiveDeviceCode();
                            if (!collect.IsActiveDevice(dev))
                            {
                                if (collect.Devices.GetIndex(dCode) >= 0)
                                {
                                    collect.SetActiveDevice(dCode);
                                    collect.SetDevice(collect.Device);
                                }
                            }

                            await collect_DevicesChanged(this, EventArgs.Empty);
                            await OpenCentralPanel();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On phone-sized screens this closes the parent, grandparent and great-grandparent if they
        /// are split views, so the measurement panel becomes visible; on tablets the panes stay
        /// open.
        /// </summary>
        protected virtual async Task OpenCentralPanel()
        {
            // on click return to measur panel
            if (!DTUIHelper.IsTablet())
            {
                if (Parent != null && Parent is IDTSplitView)
                {
                    ((IDTSplitView)(Parent)).IsOpen = false;
                }

                if (Parent?.Parent != null && Parent.Parent is IDTSplitView)
                {
                    ((IDTSplitView)(Parent.Parent)).IsOpen = false;
                }

                if (Parent?.Parent?.Parent != null && Parent.Parent.Parent is IDTSplitView)
                {
                    ((IDTSplitView)(Parent.Parent.Parent)).IsOpen = false;
                }
            }
        }

        public object SelectedItem { get; set; }
        public ListView ListView { get; set; }

        /// <summary>
        /// Proxies the list view's ItemsSource and does nothing when ListView is null.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.ListView?.ItemsSource; }
            set
            {
                if (this.ListView != null)
                {
                    // Setting null first makes the view reload even when the same list instance is
                    // assigned again.
                    this.ListView.ItemsSource = null;
                    this.ListView.ItemsSource = value;
                    // For example, a list holding exactly one row with SelectIfSingleItem on
                    // selects that row.
                    if (SelectIfSingleItem && value is IList)
                    {
                        if (((IList)value)?.Count == 1)
                        {
                            SelectedItem = ((IList)value)[0];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Proxies the list view's template; a set is ignored while ListView is null.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return this.ListView?.ItemTemplate; }
            set
            {
                if (this.ListView != null)
                    this.ListView.ItemTemplate = value;
            }
        }

        /// <summary>
        /// Void wrapper so the awaitable OnRefreshing can serve as an event handler.
        /// </summary>
        protected async virtual void OnRefreshing1(object sender, EventArgs e)
        {
            await OnRefreshing(sender, e);
        }

        protected async virtual Task OnRefreshing(object sender, EventArgs e)
        {
            // A refresh requested while one is pending is dropped; the finally block clears the
            // flag even if DoRefreshing throws.
            if (isRefreshingInProcess) return;
            isRefreshingInProcess = true;
            try
            {
                await DoRefreshing();
            }
            finally
            {
                isRefreshingInProcess = false;
            }
        }

        /// <summary>
        /// Returns true when this tap comes within 2 seconds of the previous one; the first call
        /// only records the time. Every call updates the time, so taps at 0, 1.5 and 3 seconds skip
        /// both later taps, because each gap is 1.5 seconds.
        /// </summary>
        protected virtual bool CheckLastTaped()
        {
            bool skip = false;

            if (this.lastTaped == null)
            {
                this.lastTaped = DSDateTime.Now;
            }
            else
            {
                if (DSDateTime.GetTimeSpanSeconds(DateTime.Now.Ticks - this.lastTaped.Ticks) <= 2.0d)
                {
                    skip = true;
                }

                this.lastTaped = DSDateTime.Now;
            }

            return skip;
        }
        #endregion

        /// <summary>
        /// Raised by OnItemTapped with the tapped row's code and the row itself.
        /// </summary>
        public event EventHandler<DTItemClickedEventArgs> ItemClicked;
        public void OnItemClicked(DTItemClickedEventArgs e)
        {
            if (ItemClicked != null) ItemClicked(this, e);
        }
    }
}
