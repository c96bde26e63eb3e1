/*
 * Shows a newest-first list of collected alerts and lets a tap make an alert's device the active
 * one. AddAlert builds a row with text, date and background colour and inserts it at the top of
 * DataList. RefreshAlertList trims that list and rebinds it. ItemsSource and ItemTemplate forward
 * to the ListView captured in InitializeComponent1, so that call must come before any binding.
 * AddAlert also needs DataList, which DoRefreshing creates on the first start. Taps pass a
 * two-second debounce, then either close the form with OK or switch the collector's active device,
 * depending on OnItemSelectMode.
 */
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.UI.CN7000;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{

    public partial class DTFrCwEvents : DTFrCwEventsBase
    {
        /// <summary>
        /// Makes OnRefreshing ignore a new refresh while an earlier one is still awaiting
        /// DoRefreshing.
        /// </summary>
        protected bool isRefreshingInProcess;
        /// <summary>
        /// Time of the previous tap as seen by CheckLastTaped; null until the first tap.
        /// </summary>
        protected DSDateTime lastTaped;

        /// <summary>
        /// Rows shown in the list, newest at index 0; the same instance is bound as ItemsSource.
        /// </summary>
        public IList<DTFrDOEventItems> DataList { get; set; }

        public DTFrCwEvents()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it reads the listView field that the XAML
            // load sets.
            InitializeComponent1();
        }
        public DTFrCwEvents(IDSContext context)
            : base(context)
        {
            InitializeComponent();
            InitializeComponent1();
        }

        protected override void Dispose(bool disposing)
        {
            DataList = null;
            SelectedItem = null;
            // Clearing ItemsSource and ListView touches the view, so it happens only on the UI
            // thread; elsewhere they are left as they are.
            if (DSAsyncHelper.IsUIThread(this))
                ItemsSource = null;
            if (DSAsyncHelper.IsUIThread(this))
                ListView = null;
            base.Dispose(disposing);
        }

        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
            if (ht != null)
            {
                // Each value is applied only when its key is present, so absent keys keep the
                // defaults from InitializeComponent1.
                if (GetParam("OnItemSelectMode") != null)
                    OnItemSelectMode = GetParamInt("OnItemSelectMode", 0);
                if (GetParam("SelectedID") != null)
                    SelectedID = GetParamInt64("SelectedID", 0);
                if (GetParam("SelectIfSingleItem") != null)
                    SelectIfSingleItem = DSConvert.ToBool(GetParamInt("SelectIfSingleItem", 0));
            }
        }

        public virtual void InitializeComponent1()
        {
            // Default mode 6 makes a tap switch the active device; SetParams may replace it, for
            // example with 2 for picker use.
            OnItemSelectMode = 6;
            ListView = listView;
            // Unsubscribing first leaves exactly one handler, even if this method runs again.
            ListView.ItemTapped -= OnItemTapped1;
            ListView.ItemTapped += OnItemTapped1;
            Title = GetText("Events");
            ItemTemplate = new DataTemplate(() =>
            {
                DTFrCwEventsItem a = new DTFrCwEventsItem();
                return new ViewCell { View = a };
            });
            ListView.RowHeight = 90;
        }

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            // IsViewLoaded below 2 means the list has not been bound yet; setting it to 2
            // afterwards stops later starts from rebinding.
            if (IsViewLoaded < 2)
            {
                await DoRefreshing();
                IsViewLoaded = 2;
            }
        }

        /// <summary>
        /// Creates DataList on first use and binds it without clearing it, so existing rows survive
        /// a refresh; always returns 1.
        /// </summary>
        protected virtual async Task<int> DoRefreshing()
        {
            ListView.IsRefreshing = true;
            if (DataList == null)
                DataList = new List<DTFrDOEventItems>();
            ItemsSource = DataList;
            ListView.IsRefreshing = false;
            return 1;
        }

        public override async Task collect_DevicesChanged(object sender, EventArgs e)
        {
            await base.collect_DevicesChanged(sender, e);
            // Nothing follows these checks, so the handler only defers to the base.
            if (ToCloseInProcess == 1)
                return;
        }

        public override async Task collect_StatusChanged(object sender, EventArgs e)
        {
            await base.collect_StatusChanged(sender, e);
            if (ToCloseInProcess == 1)
                return;
        }

        public override async Task collect_EventChanged(object sender, EventArgs e)
        {
            await base.collect_EventChanged(sender, e);
            if (ToCloseInProcess == 1)
                return;
        }

        public override async Task AddAlert(IDTEvent alert, string pName, DTHWCollectDevice device)
        {
            if (alert == null)
                return;
            string atx = alert.AlertText;

            // A DTDBAlert with a non-empty Name uses that Name as the row label instead of
            // AlertText.
            if (alert is DTDBAlert)
                if ((((DTDBAlert)alert).Name ?? "") != "")
                    atx = ((DTDBAlert)alert).Name;

            DSColor c = GetAlertColor(alert);
            DTFrDOEventItems item = new DTFrDOEventItems();
            item.Alert = alert;
            item.Device = device;
            item.ID = ToInt(item.Alert?.DBID, 0);
            // For these three channel types the row shows only the value; otherwise it shows
            // "label: value", for example "Door: open".
            if (alert.ChannelType == 1096 || alert.ChannelType == 1149 || alert.ChannelType == 1150)
                item.Text = GetAlertValue(alert);
            else
                item.Text = atx + ": " + GetAlertValue(alert);
            item.Text2 = pName;
            item.Text3 = (string)GetDTUtils().GetDate(alert.Date, alert.DateTimeMode);
            // A Type2 of 2 appends the localized "cleared" after the date; otherwise a non-empty
            // AlertText is appended.
            if (alert.Type2 == 2)
                item.Text3 += " - " + GetText("cleared");
            else if ((alert.AlertText ?? "") != "")
                item.Text3 += " - " + alert.AlertText;
            if (c == null)
                c = DSColor.White;
            item.BackColor = (Color)c;
            // Inserting at 0 keeps the newest first; the view is not rebound here,
            // RefreshAlertList does that.
            DataList.Insert(0, item);
        }

        /// <summary>
        /// Linear scan matching on DBID that returns at the first hit; rows without an alert are
        /// skipped.
        /// </summary>
        public override async Task<bool> IsAlertAlredyBeenAdded(IDTEvent alert)
        {
            for (int i = 0; i < DataList.Count; i++)
            {
                IDTEvent a = DataList[i]?.Alert;
                if (a != null)
                {
                    if (a.DBID == alert.DBID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override async Task RefreshAlertList()
        {
            if (DataList == null)
                return;
            // Trimming starts only above 100 rows and cuts the list back to 80. With 105 rows, i--
            // cancels i++, so index 80 is removed repeatedly until Count reaches 80.
            if (DataList?.Count > 100)
            {
                for (int i = 80; i < DataList.Count; i++)
                {
                    DataList.RemoveAt(i);
                    i--;
                }
            }
            // Going through the setter resets the ListView source, so the plain List's inserts and
            // removals become visible.
            ItemsSource = DataList;
        }

        /// <summary>
        /// async void adapter that lets the ItemTapped event await OnItemTapped.
        /// </summary>
        protected virtual async void OnItemTapped1(object sender, EventArgs e)
        {
            await OnItemTapped(sender, e);
        }
        protected virtual async Task OnItemTapped(object sender, EventArgs e)
        {
            // A tap within two seconds of the previous one is dropped.
            if (CheckLastTaped())
                return;
            ListView a = sender as ListView;
            SelectedItem = a.SelectedItem;
            if (SelectedItem != null)
                if (SelectedItem is DTFrDOEventItems)
                {
                    DTFrDOEventItems item = (DTFrDOEventItems)SelectedItem;
                    // Resetting the background to white marks the alert as seen.
                    item.BackColor = Color.White;
                    // Subscribers hear of the click before the mode-specific action runs.
                    OnItemClicked(new DTItemClickedEventArgs(item.ID, item));
                    SelectedID = item.ID;
                    if (OnItemSelectMode == 2)
                    {
                        // Mode 2 closes with OK, so the caller can read SelectedID and
                        // SelectedItem.
                        DialogResult = DSDialogBoxResult.OK;
                        await Close();
                    }
                    else if (OnItemSelectMode == 6)
                    {
                        IDTEvent alert = item.Alert;
                        DTHWCollectDevice device = item.Device;
                        // The device is switched only if a collector exists, the row has a device,
                        // that device is not already active, and its code is still in
                        // collect.Devices.
                        if (collect != null)
                            if (device != null)
                                if (!collect.IsActiveDevice(device))
                                    if (collect.Devices.GetIndex(device.Code) >= 0)
                                    {
                                        collect.SetActiveDevice(device.Code);
                                        // Passes the collector's current device, just made active,
                                        // to SetDevice.
                                        collect.SetDevice(collect.Device);
                                        await OpenCentralPanel();
                                    }
                    }
                }
        }
        /// <summary>
        /// Empty hook for subclasses, called after the active device has changed.
        /// </summary>
        protected virtual async Task OpenCentralPanel()
        {
        }

        public long SelectedID { get; set; }
        public int OnItemSelectMode { get; set; }
        public bool SelectIfSingleItem { get; set; }
        public object SelectedItem { get; set; }

        public event EventHandler<DTItemClickedEventArgs> ItemClicked;
        public void OnItemClicked(DTItemClickedEventArgs e)
        {
            if (ItemClicked != null)
                ItemClicked(this, e);
        }

        public ListView ListView { get; set; }
        public IEnumerable ItemsSource
        {
            get
            {
                return ListView?.ItemsSource;
            }
            set
            {
                if (ListView != null)
                {
                    // Setting null first forces a reload even when the same list instance is
                    // assigned again.
                    ListView.ItemsSource = null;
                    ListView.ItemsSource = value;
                    // With SelectIfSingleItem on, a list with exactly one entry sets the
                    // SelectedItem property only; the ListView's own selection is not changed.
                    if (SelectIfSingleItem)
                        if (value is IList)
                            if (((IList)value)?.Count == 1)
                                SelectedItem = ((IList)value)[0];
                }
            }
        }
        public DataTemplate ItemTemplate
        {
            get
            {
                return ListView?.ItemTemplate;
            }
            set
            {
                // Without a ListView the assignment is silently ignored.
                if (ListView != null)
                {
                    ListView.ItemTemplate = value;
                }
            }
        }

        /// <summary>
        /// async void adapter that lets a refreshing event await OnRefreshing.
        /// </summary>
        protected virtual async void OnRefreshing1(object sender, EventArgs e)
        {
            await OnRefreshing(sender, e);
        }
        protected virtual async Task OnRefreshing(object sender, EventArgs e)
        {
            if (isRefreshingInProcess)
                return;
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

        protected virtual bool CheckLastTaped()
        {
            if (lastTaped == null)
            {
                lastTaped = DSDateTime.Now;
                return false;
            }
            else
            {
                // lastTaped is updated on every call, so rapid tapping stays blocked. For taps at
                // 0, 1.5 and 3 seconds, the second and third are each within 2 seconds of the one
                // before and are dropped.
                if (DSDateTime.GetTimeSpanSeconds(DateTime.Now.Ticks - lastTaped.Ticks) <= 2)
                {
                    lastTaped = DSDateTime.Now;
                    return true;
                }
                else
                {
                    lastTaped = DSDateTime.Now;
                    return false;
                }
            }
        }
    }
}
