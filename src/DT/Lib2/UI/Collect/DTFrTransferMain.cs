/*
 * Drives a transfer object from a page and routes its events to overridable handlers. Assigning
 * Collect subscribes wrapper methods to the transfer's events. On first load, OnStart runs the
 * transfer's DoCollect on a new thread. Each wrapper passes its event to InvokeEventAdd, which
 * posts it to the UI thread, throttled or not by type, or dispatches it inline. InvokeEvent then
 * calls the handler that matches the event name. timerLoop_Elapsed drains queued events and
 * handles a pending close request. Closing uses toClose and toCloseInProcess: a cancel or a
 * finished transfer requests the close, and ToClose waits for the transfer to stop before it
 * closes the page.
 */
using System;
using System.Timers;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System.Threading.Tasks;
using GALRALIX.DT.Lib2.Ctrl;
using Xamarin.Forms;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.UI.Collect.Save;

namespace GALRALIX.DT.Lib2.UI.Collect
{
    public class DTFrTransferMain : DTViewBase
    {
        /// <summary>
        /// ToClose sets this to false, after which InvokeEventAdd returns -4 and no further
        /// transfer events reach the handlers.
        /// </summary>
        public bool EnableEvents = true;
        /// <summary>
        /// Both this flag and EnableDataChangedEvent must be true for DataChanged to be forwarded
        /// and handled.
        /// </summary>
        public bool EnableDataChanged = true;
        public bool EnableDataChangedEvent = true;

        public event EventHandler CollectChanged
        {
            add
            {
                onCollect += value;
            }
            remove
            {
                onCollect -= value;
            }
        }
        protected EventHandler onCollect;
        protected DTTransferBase collect;
        
        protected Task myThread=null;
        /// <summary>
        /// Holds 0 while open, 1 once a close is requested, and 2 just before the close in ToClose.
        /// </summary>
        protected int toClose = 0;
        /// <summary>
        /// Holds 1 while ToClose is waiting for the transfer, so that ToClose, ToClose1 and
        /// OnClosing do not start the close a second time.
        /// </summary>
        protected int toCloseInProcess = 0;
        /// <summary>
        /// Ticks of the last DataChanged dispatch. The value 0 means none yet, which turns off the
        /// 10-second catch-up refresh.
        /// </summary>
        protected long collect_DataChanged_Last = 0;
        /// <summary>
        /// Pending events as DSProcEventArgs, drained by name in timerLoop_Elapsed.
        /// </summary>
        protected DSArrayList invokeEvents;
        /// <summary>
        /// Per-event throttle data, keyed by eventCode + "_Status" (posts in flight) and eventCode
        /// + "_LastStart" (ticks of the last post).
        /// </summary>
        protected DSHashtableLong EventStatus;
        #region Constructors
        public DTFrTransferMain(IDSContext context) : base(context)
        {
            this.AfterInitializeComponent();
        }
        public DTFrTransferMain()
        {
            this.AfterInitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // onCollect is cleared first, so the Collect = null below notifies no CollectChanged
            // subscribers.
            onCollect = null;
            this.Collect = null;
            invokeEvents = null;
            myThread = null;
            base.Dispose(disposing);
        }


        private void AfterInitializeComponent()
        {
        }
        #endregion Constructors

        #region Methodes

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            if (IsViewLoaded < 2)
            {
                if (collect != null)
                {
                    // The transfer runs on its own culture-aware thread so the UI stays
                    // responsive. This starts only on first load and only when a transfer is set.
                    this.myThread = DSAsyncHelper.RunAsyncNewThreadCultureAware(async () => {await DoCollect();}, null);
                }
                IsViewLoaded = 2;
            }
           
        }


        public virtual async Task UpdateProcessBar()
        {
        }

        public virtual async Task ToClose(Object sender, EventArgs e)
        {
            // ToClose runs only when a close is requested and no close is already waiting. It
            // polls up to 30 times 300 ms (9 s) while processStatus is 1 or 2, waits another 800
            // ms, then sets toClose to 2 and closes.
            if (toClose == 1 && toCloseInProcess != 1)
            {
                EnableEvents = false;
                toCloseInProcess = 1;

                await this.SetProgressBar1(true, true, true, -1, -1);

                for (int i = 0; i < 30; i++)
                {
                    if (collect == null || (collect.processStatus != 1 && collect.processStatus !=2) )
                    {
                        break;
                    }
                    await DSAsyncHelper.SleepAsync(300);
                }


                await DSAsyncHelper.SleepAsync(800);

                await this.SetProgressBar1(true, false, true, -1, -1);

                toClose = 2;
                await this.Close();
            }
        }

        public virtual async void bCancel_Click1(object sender, EventArgs e)
        {
            await this.bCancel_Click(sender, e);
        }

        public virtual async Task bCancel_Click(object sender, EventArgs e)
        {
            if (toClose > 0)
            {
                return;
            }
            // A missing or idle transfer (processStatus not 1 or 2) requests the close at once. A
            // running one is only told to cancel, and the page then closes when FinishChanged
            // leads to ToClose1.
            if(collect==null || (collect.processStatus != 1 && collect.processStatus != 2) )
            {
                if(toClose == 0)
                {
                    toClose = 1;
                }
            }
            if(collect != null)
            {
                collect.OnCancelChanged(EventArgs.Empty);
            }
           

            await this.SetProgressBar1(true, true, true, -1, -1);

            await DSAsyncHelper.SleepAsync(1000);

            await this.SetProgressBar1(true, false, true, -1, -1);

            if(toClose == 1)
            {
                await this.ToClose1(sender, EventArgs.Empty);
            }

        }

        /// <summary>
        /// A close not started by ToClose becomes a cancel. bCancel_Click runs, the close is vetoed
        /// through CancelEventArgs, and the method returns true.
        /// </summary>
        public override async Task<bool> OnClosing(EventArgs e)
        {
            if(toCloseInProcess != 1 && toCloseInProcess != 2)
            {
                await this.bCancel_Click(this, null);
                if(e!=null && e is System.ComponentModel.CancelEventArgs)
                {
                    ((System.ComponentModel.CancelEventArgs)e).Cancel = true;
                }
                return true;
            }
            // While ToClose is still waiting, the close is delayed 1.5 s; once toClose is 2, it
            // proceeds at once.
            if (toClose != 2)
            {
                await DSAsyncHelper.SleepAsync(1500);
            }
            return await base.OnClosing(e);
        }

        public virtual async Task ToClose1(Object sender, EventArgs e)
        {
            // Sets toClose to 1, so the timer loop would also call ToClose, and posts "ToClose" to
            // the UI thread through the event path.
            if (toCloseInProcess != 1 && toCloseInProcess != 2)
            {
                toClose = 1;
                await InvokeEventAdd("ToClose", sender, e, 1);
            }
        }

        public virtual void SetLabelStatus(long iValue, string sValue, string label = null)
        {
        }
        public async Task DoCollect()
        {
            // The worker thread gets the en-US culture. An exception is reported and turned into
            // Error 400 with processStatus 4, and FinishChanged is raised so the page still
            // reaches collect_FinishChanged and closes.
            DSAsyncHelper.SetCurrentCulture("en-US");
            try
            {
                if (collect != null)
                {
                    await collect.DoCollect();
                }
            }
            catch (Exception ex)
            {
                DTUtilsStatic.SendExceptionError2("DTFrTransferMain.DoCollect()","",ex,1);
                if(collect != null)
                {
                    collect.Error = 400;
                    collect.SError = GetText("Internal Application Error");
                    collect.processStatus = 4;
                    collect.OnFinishChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// These async void wrappers fit the EventHandler signature. Type 1 posts each event to the
        /// UI thread, so the transfer thread does not wait for UI work.
        /// </summary>
        public virtual async void collect_ErrorChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd("collect_ErrorChanged",sender, e, 1);
        }
        public virtual async void collect_StopChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd("collect_StopChanged",sender, e, 1);
        }
        public virtual async void collect_CancelChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd("collect_CancelChanged", sender, e, 1);
        }
        public virtual async void collect_ProcessStatusChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd("collect_ProcessStatusChanged", sender, e, 1);
        }
        public virtual async void collect_DataChanged1(object sender, EventArgs e)
        {
            if (EnableDataChanged && EnableDataChangedEvent)
            {
                // Type 3 is throttled per event name in InvokeEventAdd, so a burst of DataChanged
                // events leaves at most one UI call pending.
                await InvokeEventAdd("collect_DataChanged",sender, e,3);
            }
        }
        public virtual async void collect_StatusChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd("collect_StatusChanged", sender, e, 1);
        }
        public virtual async void collect_FinishChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd("collect_FinishChanged",sender, e, 1);
        }

        protected virtual async ValueTask collect_DataChanged(object sender, EventArgs e)
        {
            if (collect == null)
            {
                return;
            }

            // Above 5,000,000 bytes the count is shown in kb with integer division, so 6,123,456
            // shows "6123 kb" and 4,999,999 shows "4999999 b".
            if (collect.dataSize > 5000000)
            {
                SetLabelStatus(collect.dataSize, (collect.dataSize / 1000).ToString() + " kb", GetText("Received"));
            }
            else
            {
                SetLabelStatus(collect.dataSize, collect.dataSize.ToString() + " b", GetText("Received"));
            }
        }
        protected virtual async Task collect_StatusChanged(object sender, EventArgs e)
        {
        }
        protected virtual async Task collect_FinishChanged(object sender, EventArgs e)
        {
            await ToClose1(sender, e);
        }
        protected virtual async Task collect_ErrorChanged(object sender, EventArgs e)
        {
        }
        protected virtual async Task collect_StopChanged(object sender, EventArgs e)
        {
        }
        protected virtual async Task collect_CancelChanged(object sender, EventArgs e)
        {
        }
        protected virtual async Task collect_ProcessStatusChanged(object sender, EventArgs e)
        {
        }
        #endregion Methodes

        #region Events and Props

        public virtual void OnCollectChanged(EventArgs e)
        {
            // Each handler is removed before it is added, so calling this again for the same
            // transfer does not subscribe twice.
            if (collect != null)
            {
                collect.ErrorChanged -= new EventHandler(collect_ErrorChanged1);
                collect.StopChanged -= new EventHandler(collect_StopChanged1);
                collect.CancelChanged -= new EventHandler(collect_CancelChanged1);
                collect.ProcessStatusChanged -= new EventHandler(collect_ProcessStatusChanged1);
                collect.DataChanged -= new EventHandler(collect_DataChanged1);
                collect.FinishChanged -= new EventHandler(collect_FinishChanged1);
                collect.StatusChanged -= new EventHandler(collect_StatusChanged1);

                collect.ErrorChanged += new EventHandler(collect_ErrorChanged1);
                collect.StopChanged += new EventHandler(collect_StopChanged1);
                collect.CancelChanged += new EventHandler(collect_CancelChanged1);
                collect.ProcessStatusChanged += new EventHandler(collect_ProcessStatusChanged1);
                collect.DataChanged += new EventHandler(collect_DataChanged1);
                collect.FinishChanged += new EventHandler(collect_FinishChanged1);
                collect.StatusChanged += new EventHandler(collect_StatusChanged1);
            }

            if (onCollect != null)
            {
                onCollect(this, e);
            }

        }

        public DTTransferBase Collect
        {
            get
            {
                return collect;
            }
            set
            {
                // OnCollectChanged runs only when the reference changes.
                if (collect != value)
                {
                    collect = value;
                    OnCollectChanged(EventArgs.Empty);
                }
            }
        }
        #endregion Events and Props


        public virtual async void timerLoop_Elapsed1(Object sender, object e)
        {
            await this.timerLoop_Elapsed(sender, e);
        }

        public virtual async ValueTask timerLoop_Elapsed(Object sender, object e)
        {
            // The progress bar is updated on every call, before the event queue is read.
            await this.UpdateProcessBar();
            try
            {
                if(invokeEvents  != null && invokeEvents.Count > 0)
                {
                    DSProcEventArgs ea = null;
                    DSProcEventArgs ea1 = null;
                    int l = 0;
                    for (int i = 0; i < invokeEvents?.Count; i++)
                    {
                        ea = ((DSProcEventArgs)invokeEvents?[i]);
                        if (ea != null)
                        {
                            string eventCode = ea.EventName;
                            if(eventCode != null && eventCode != "")
                            {
                                // The first queued entry for a name is kept, and every entry with
                                // that name, including index i, is removed; i-- then rereads the
                                // slot that moved up. Example: [Data(a), Status, Data(b)]
                                // dispatches Data(a) once, then Status.
                                for (int j = 0; j < invokeEvents?.Count; j++)
                                {
                                    ea1 = ((DSProcEventArgs)invokeEvents?[j]);
                                    if (ea1 != null && ea1.EventName == eventCode)
                                    {
                                        try
                                        {
                                            invokeEvents?.RemoveAt(j);
                                        }
                                        catch
                                        {

                                        }
                                        j--;
                                    }
                                }
                                i--;
                                await this.InvokeEvent(this, ea.EventName, ea.Sender, ea.EventArgs);
                                l++;
                                // The check comes after the increment, so at most 31 event names
                                // are dispatched per call and the rest wait for the next call.
                                if (l > 30)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With an empty queue, the received-size label is refreshed directly once the
                    // last DataChanged dispatch is older than 10 seconds.
                    if(collect_DataChanged_Last > 0)
                    {
                        if(DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last) > 10)
                        {
                            await collect_DataChanged(this, EventArgs.Empty);
                            collect_DataChanged_Last = DSDateTime.NowTicks();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                DTUtilsStatic.SendExceptionError("DTFrTransferMain.timerLoop_Elapsed()","",ex,1);
            }
            // A pending close request is handled at the end of each call.
            if (toClose == 1 && toCloseInProcess != 1)
            {
                await this.ToClose(sender, EventArgs.Empty);
            }
        }
        public async Task<int> InvokeEventAdd(string eventCode, Object sender, EventArgs e, int type)
        {
            if (!this.EnableEvents)
            {
                return -4;
            }
            bool prc = false;
            // prc is always false, so both type 2 and type 3 take this throttled branch.
            if (type == 2 || (!prc && type == 3))
            {
                // If a post for this name is still pending and started within 10 s, it returns -3
                // and the event is dropped. After 10 s the counter is reset and a new post goes
                // through. Example: DataChanged at 0 s is posted, and a second one at 2 s is
                // dropped if the first has not yet run.
                if(EventStatus?[eventCode + "_Status"] > 0)
                {
                    if(DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - EventStatus[eventCode + "_LastStart"]) > 10)
                    {
                        EventStatus[eventCode + "_Status"] = 0;
                    }
                    else
                    {
                        return -3;
                    }
                }
                if (EventStatus == null)
                {
                    EventStatus = new DSHashtableLong();
                }
                    EventStatus[eventCode + "_Status"] = EventStatus[eventCode + "_Status"]+1;
                EventStatus[eventCode + "_LastStart"] = DSDateTime.NowTicks();

                DSAsyncHelper.RunOnUIThread(async () =>
                {
                    // The posted call uses type 0, which dispatches inline through InvokeEvent,
                    // and the in-flight counter is lowered after the handler completes.
                    await this.InvokeEventAdd(eventCode,sender,e,0);
                    if (EventStatus?[eventCode + "_Status"] > 0)
                    {
                        EventStatus[eventCode + "_Status"] = EventStatus[eventCode + "_Status"] - 1;
                    }
                }, this);
                return 0;
            }
            else if (type == 1)
            {
                // Type 1 posts without throttling and returns 0 before the handler has run.
                DSAsyncHelper.RunOnUIThread(async () =>
                {
                    await this.InvokeEventAdd(eventCode, sender, e, 0);
                }, this);
                return 0;
            }
            else if (type == 3)
            {
                if (invokeEvents == null)
                {
                    invokeEvents = new DSArrayList();
                }
                invokeEvents.Add(new DSProcEventArgs(eventCode, sender, e));
                return 0;
            }
            // Type 0 and any other unmatched type dispatch directly and return InvokeEvent's
            // result.
            return await this.InvokeEvent(this, eventCode, sender, e);
        }
        /// <summary>
        /// Maps an event name to the matching overridable handler on co. It returns 1 when handled,
        /// -1 for an unknown name, and -2 when a handler throws (the exception is reported).
        /// </summary>
        protected virtual async Task<int> InvokeEvent(DTFrTransferMain co, string eventCode, Object sender, EventArgs e)
        {
            try
            {
                switch (eventCode)
                {
                    case "collect_ErrorChanged":
                        await co.collect_ErrorChanged(sender, e);
                        break;

                    case "collect_StopChanged":
                        await co.collect_StopChanged(sender, e);
                        break;

                    case "collect_CancelChanged":
                        await co.collect_CancelChanged(sender, e);
                        break;

                    case "collect_ProcessStatusChanged":
                        await co.collect_ProcessStatusChanged(sender, e);
                        break;
                    case "collect_FinishChanged":
                        await co.collect_FinishChanged(sender, e);
                        break;
                    case "collect_StatusChanged":
                        await co.collect_StatusChanged(sender, e);
                        break;
                    case "collect_DataChanged":
                        if(co.EnableDataChanged && co.EnableDataChangedEvent)
                        {
                            await co.collect_DataChanged(sender, e);
                        }
                        // The timestamp is updated even when the flags skip the handler, which
                        // postpones the 10-second catch-up refresh.
                        co.collect_DataChanged_Last = DSDateTime.NowTicks();
                        break;
                    case "ToClose":
                        await co.ToClose(sender, e);
                        break;
                    default:
                        // For an unknown name, a stale data display (more than 10 s old) is
                        // refreshed and 1 is returned; otherwise the result is -1.
                        if (co.collect_DataChanged_Last > 0)
                        {
                            if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - co.collect_DataChanged_Last) > 10)
                            {
                                await co.collect_DataChanged(sender, e);
                                co.collect_DataChanged_Last = DSDateTime.NowTicks();
                                return 1;
                            }
                        }
                        return -1;
                }
                return 1;

            }
            catch (Exception ex)
            {
                DTUtilsStatic.SendExceptionError("DTFrTransferMain.InvokeEvent(" + eventCode+ ")","",ex,1);
                return -2;
            }
        }

        }
}
