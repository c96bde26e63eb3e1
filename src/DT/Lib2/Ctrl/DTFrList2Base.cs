/*
 * Base list control that keeps selection, refresh and tap state around a RadListView held in
 * ListView. ItemsSource and ItemTemplate pass through to ListView and do nothing while it is null,
 * so ListView must be set before either is used. SetParams reads list options from a parameter
 * table; with SelectIfSingleItem, assigning a one-element list selects that element and runs
 * OnItemTapped on the UI thread. Refresh and tap events arrive through async void adapters that
 * await overridable Task methods, with a flag keeping refreshes from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALRALIX.DT;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTFrList2Base : DTViewBase
    {

        public long SelectedID { get; set; } = 0;
        public string SelectedCode { get; set; } = null;

        /// <summary>
        /// Neither value is read in this class; SetParams fills both for other code.
        /// </summary>
        public int OnItemSelectMode { get; set; } = 0;
        public int DetailViewType { get; set; } = 0;

        public bool SelectIfSingleItem { get; set; }
        public DTFrList2Base(IDSContext context) : base(context)
        {
        }

        public DTFrList2Base()
        {
        }

        public object SelectedItem { get; set; } = null;

        /// <summary>
        /// SelectedItem is cleared on any thread, but ItemsSource and ListView only when called on
        /// the UI thread, so a dispose from another thread leaves the list bound. ItemsSource is
        /// cleared before ListView because its setter works through ListView and would do nothing
        /// afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            SelectedItem = null;
            if (DSAsyncHelper.IsUIThread(this))
                ItemsSource = null;
            if (DSAsyncHelper.IsUIThread(this))
                ListView = null;
            base.Dispose(disposing);
        }

        public RadListView ListView { get; set; }
        
        bool isRefreshing = false;
        protected bool isRefreshingInProcess = false;

        /// <summary>
        /// Setting false also ends the list's refresh indicator through EndRefresh; setting true
        /// only records the value.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }

            set
            {
                isRefreshing = value;
                if ((ListView != null) && (!value))
                    ListView.EndRefresh(false);
            }
        }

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
                    // Clearing first makes the list rebind even when the same collection instance
                    // is assigned again.
                    ListView.ItemsSource = null;
                    ListView.ItemsSource = value;
                    // Auto-selection needs an IList with exactly one element: a one-item list sets
                    // SelectedItem to that item and queues OnItemTapped on the UI thread with
                    // ListView as sender, while an empty list, two items or a non-IList enumerable
                    // leave SelectedItem unchanged. Because the tap path runs CheckLastTaped, this
                    // counts as a tap for the repeat check.
                    if ((SelectIfSingleItem) && (value is IList))
                        if (((IList)value)?.Count == 1)
                        {
                            SelectedItem = ((IList)value)[0];
                            DSAsyncHelper.RunOnUIThread(async () =>
                            {
                                await OnItemTapped(ListView, EventArgs.Empty);
                            });
                        }
                }
            }
        }
        
        public DataTemplate ItemTemplate { get
            {
                return ListView?.ItemTemplate;
            }
            set {
                if (ListView != null)
                    ListView.ItemTemplate = value;
            }
        }
        public event EventHandler<DTItemClickedEventArgs> ItemClicked;
        
        public void OnItemClicked(DTItemClickedEventArgs e)
        {
            ItemClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Each key is applied only when GetParam returns a value, so missing keys keep their
        /// current values. SelectIfSingleItem is read as an integer and then converted to bool.
        /// </summary>
        public override void SetParams(DSHashtable ht) {
            base.SetParams(ht);
            if (ht != null)
            {
                if (GetParam("OnItemSelectMode") != null)
                    OnItemSelectMode = GetParamInt("OnItemSelectMode");
                if (GetParam("DetailViewType") != null)
                    DetailViewType = GetParamInt("DetailViewType");
                if (GetParam("IgnoreIsLoadedOnStart") != null)
                    IgnoreIsLoadedOnStart = DSConvert.ToBool(GetParam("IgnoreIsLoadedOnStart"));
                if (GetParam("SelectedID") != null)
                    SelectedID = GetParamInt64("SelectedID");
                if (GetParam("SelectIfSingleItem") != null)
                    SelectIfSingleItem = DSConvert.ToBool(GetParamInt("SelectIfSingleItem"));
            }
        }

        /// <summary>
        /// Default refresh does no work and returns 1; OnRefreshing ignores the result.
        /// </summary>
        protected virtual async Task<int> DoRefreshing()
        {
            return 1;
        }

        /// <summary>
        /// async void adapter so the Task-returning handler can be attached to an event.
        /// </summary>
        protected virtual async void OnRefreshing1(object sender, EventArgs e)
        {
            await OnRefreshing(sender, e);
        }
        
        protected virtual async Task OnRefreshing(object sender, EventArgs e)
    {
        // Re-entry guard: a refresh request arriving while DoRefreshing is still awaited returns
        // at once instead of starting a second one, and finally clears the flag even if
        // DoRefreshing throws.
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

        protected virtual async void OnItemTapped1(object sender, EventArgs e)
        {
            await OnItemTapped(sender, e);
        }
        
        /// <summary>
        /// Time of the last tap seen by CheckLastTaped; null until the first one.
        /// </summary>
        protected DSDateTime lastTaped = null;

        /// <summary>
        /// Base tap handling only records the tap time; the repeat-tap result is discarded here.
        /// </summary>
        protected virtual async Task OnItemTapped(object sender, EventArgs e)
        {
            CheckLastTaped();
        }

        /// <summary>
        /// Returns true when this call follows the previous one by 2 or less as GetTimeSpanSeconds
        /// converts the tick gap, and records the current time on every path. Example: the first
        /// call returns false; a next call whose gap converts to 1.5 returns true; a call after
        /// that with a gap of 3 returns false.
        /// </summary>
        protected virtual bool CheckLastTaped()
        {
            if (lastTaped == null)
            {
                lastTaped = DSDateTime.Now;
                return false;
            }
            if (DSDateTime.GetTimeSpanSeconds(DateTime.Now.Ticks - lastTaped.Ticks) <= 2)
            {
                lastTaped = DSDateTime.Now;
                return true;
            }
            lastTaped = DSDateTime.Now;
            return false;
        }

        }
}
