/*
 * Base view for a signal-collection screen that follows up to four collect objects: a primary and
 * three secondaries. It turns their events into UI updates and drives a test from start to close.
 * Raw collect events arrive through the handlers ending in 1 and pass through InvokeEventAdd. From
 * there they go either straight to the UI thread or into a queue that timerLoop_Elapsed merges,
 * and end in InvokeEvent, which calls the overridable handlers. The primary device's samples feed
 * beat detection and RR intervals in collect_DataChanged, whose last heart rate also paces the
 * beep timer. Closing runs through toClose: 1 when requested, 2 after ToClose has saved the
 * measurements.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.UI.Collect.Realtime;
using GALRALIX.DT.Proc;

namespace GALRALIX.DT.Lib2.UI.Collect
{

    /// <summary>
    /// Base Test form Class.
    /// </summary>
    public class DTFrCollectFrameBase : DTViewBase
    {
        /// <summary>
        /// Upper bound on the number of intervals collect_DataChanged appends to the device's RR
        /// channel. Once it is reached, new beats still move LastBit forward but add no values, so
        /// the channel stops growing at 100000 entries.
        /// </summary>
        protected static int maxRR = 100000;
        /// <summary>
        /// Master gate for InvokeEventAdd: while it is false every call returns -4 without
        /// dispatching. ToClose and Dispose clear it so that late collect events don't reach a view
        /// that is shutting down.
        /// </summary>
        public bool EnableEvents = true;
        /// <summary>
        /// EnableDataChanged is cleared by SetPauseMode. Together with the flags below it gates
        /// data events twice: when the handlers ending in 1 queue them, and again in InvokeEvent. A
        /// flag turned off after an event was queued therefore still suppresses the handler.
        /// </summary>
        public bool EnableDataChanged = true;
        public bool EnableDataChangedEvent = true;
        public bool EnableDevicesDataChangedEvent = true;

        /// <summary>
        /// Subscriber lists behind the CollectChanged to Collect3Changed events. Dispose nulls them
        /// before it sets the Collect properties to null, so teardown raises nothing to outside
        /// listeners.
        /// </summary>
        protected EventHandler onCollect = null;
        protected EventHandler onCollect1 = null;
        protected EventHandler onCollect2 = null;
        protected EventHandler onCollect3 = null;

        /// <summary>
        /// The four collect slots. collect is the primary, whose device drives labels, beat
        /// detection and timing; collect1 to collect3 are secondaries whose measurements are merged
        /// in ToClose and whose finish states are kept in step. Assign them through the Collect to
        /// Collect3 properties so that handlers are attached and the broker is updated.
        /// </summary>
        protected DTCollectBase2 collect = null;
        protected DTCollectBase2 collect1 = null;
        protected DTCollectBase2 collect2 = null;
        protected DTCollectBase2 collect3 = null;

        /// <summary>
        /// toClose is 0 while the test runs and becomes 1 once closing is requested by OK, Cancel,
        /// ToClose1 or a finish event. It becomes 2 after ToClose has saved and called DoClose.
        /// toCloseInProcess becomes 1 when ToClose starts, which keeps ToClose1 and OnClosing from
        /// starting the sequence again.
        /// </summary>
        protected int toClose = 0;
        protected int toCloseInProcess = 0;
        /// <summary>
        /// Primary device sample count at the end of the last collect_DataChanged pass. The next
        /// pass starts its RR scan slightly before this point, and collect_DeviceChanged resets it
        /// to 0.
        /// </summary>
        public double DataSize = 0;

        protected EventHandler onActiveCDevice = null;
        /// <summary>
        /// Device state for the primary signal: channels, detected beats, RR series and last heart
        /// rate. It is set through SetActiveCDevice and is mostly read through CDevice, which falls
        /// back to the broker's device when this is null.
        /// </summary>
        public DTCDevice activeCDevice = null;

        /// <summary>
        /// Broker created in AfterInitializeComponent with this view. It receives every collect and
        /// active device, and performs start, stop, cancel, saving, messages and test procedure
        /// steps.
        /// </summary>
        public DTCollectBroker CUtils = null;

        /// <summary>
        /// Ticks of the last primary DataChanged dispatched by InvokeEvent. When more than 10
        /// seconds pass without one, timerLoop_Elapsed re-runs collect_DataChanged and clears the
        /// heart rate, so labels and beeps don't keep showing stale values.
        /// </summary>
        protected long collect_DataChanged_Last = 0;
        protected bool playSoundCommands = false;
        protected DTTabItemList TabList = null;
        protected string lastActiveTab = null;
        /// <summary>
        /// Beep timer and its counters. timerHeartRateBeepCount grows by 108 per tick until it
        /// reaches the last heart rate minus 50, then resets. timerHeartRateBeepCount1 counts beats
        /// since the counters were last cleared.
        /// </summary>
        protected DSDispatcherTimer timerHeartRateBeep = null;
        protected int timerHeartRateBeepCount = 0;
        protected int timerHeartRateBeepCount1 = 0;
        /// <summary>
        /// Throttle stamp for collect_DataChanged: any pass less than 0.8 seconds after the
        /// previous one is skipped.
        /// </summary>
        protected long collect_DataChanged_Last2 = 0;
        /// <summary>
        /// Off by default, so short data events are not passed on unless a derived view turns them
        /// on.
        /// </summary>
        public bool EnableDataShortChangedEvent = false;
        /// <summary>
        /// Queue of DSProcEventArgs drained by timerLoop_Elapsed, which runs each queued event code
        /// once per drain however many times it was queued.
        /// </summary>
        protected DSArrayList invokeEvents = null;
        /// <summary>
        /// Per event code this holds two keys: '&lt;code&gt;_Status', the number of pending UI
        /// dispatches, and '&lt;code&gt;_LastStart', the ticks of the last dispatch. InvokeEventAdd
        /// uses them to drop repeats while a dispatch is pending.
        /// </summary>
        protected DSHashtableLong EventStatus = null;

        /// <summary>
        /// Set by SetupTabs once TabList has been created and RefreshTabs has run.
        /// </summary>
        public bool IsTabSetup;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public DTFrCollectFrameBase(IDSContext context) : base(context)
        {
            // Both constructors create the broker and start the beep timer, so a view is ready to
            // receive a collect right after construction.
            AfterInitializeComponent();
        }
        public DTFrCollectFrameBase()
        {
            AfterInitializeComponent();
        }
        /// <summary>
        /// Tears the view down in a fixed order. The beep timer is stopped and each tab's content
        /// is disposed or detached. The subscriber fields are cleared before the Collect properties
        /// are set to null, which clears the broker's references without raising CollectChanged
        /// outside. EnableEvents is turned off so any collect event still arriving returns early,
        /// and the broker is disposed last before the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (timerHeartRateBeep != null)
            {
                if (timerHeartRateBeep.IsEnabled)
                    timerHeartRateBeep.Stop();
                timerHeartRateBeep = null;
            }
            if (TabList != null)
            {
                for (int i = 0; i < TabList.Count; i++)
                {
                    // Tab content that is a DSControl is disposed here; other content is only
                    // detached from its tab before the tab itself is disposed.
                    if (TabList[i]?.ContentView != null)
                        if (TabList[i]?.ContentView is DSControl)
                            ((DSControl)TabList[i]?.ContentView).Dispose();
                    TabList[i].ContentView = null;
                    TabList[i].Dispose();
                }
                TabList.DisposeAndClear();
            }
            TabList = null;
            onCollect = null;
            onCollect1 = null;
            onCollect2 = null;
            onCollect3 = null;
            onActiveCDevice = null;
            // Going through the property setters instead of the fields also passes null to the
            // broker, which is still alive at this point.
            Collect = null;
            Collect1 = null;
            Collect2 = null;
            Collect3 = null;
            invokeEvents = null;
            if (activeCDevice != null)
                activeCDevice.Dispose();
            activeCDevice = null;
            EnableEvents = false;
            CUtils?.Dispose();
            CUtils = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the broker and a 100 ms dispatcher timer whose ticks run the heart-rate beep
        /// logic. The timer is created only once, but its interval is set again and it is restarted
        /// each time this runs.
        /// </summary>
        private void AfterInitializeComponent()
        {
            CUtils = new DTCollectBroker(this);
            if (timerHeartRateBeep == null)
            {
                timerHeartRateBeep = new DSDispatcherTimer();
                timerHeartRateBeep.Tick += timerHeartRateBeep_Elapsed1;
            }
            timerHeartRateBeep.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timerHeartRateBeep.Start();
        }

        /// <summary>
        /// Reads the settings for a test run and sets the starting button visibility; it does
        /// nothing until a primary collect with options and the broker exist. For a hardware
        /// client, a collect already recording (Status 1) shows OK and hides Collect; otherwise
        /// Collect is shown so the user can start. Other modes show neither button.
        /// </summary>
        public virtual async Task Load(int mode)
        {
            if (collect == null || collect.CollectOptions == null || CUtils == null)
                return;
            // The signal log refresh rate comes from a setting whose default is '10'. A
            // ServerQSocket device always uses 60 whatever the setting says.
            CUtils.SignalsDataLogSaveRefreshRate = ToInt(GetPropString("REGKEY", "", "HW_HWREMOTE_REFRESHRATE", "10"), 0);
            if (collect.CollectOptions.DeviceType == DTHWType.ServerQSocket)
                CUtils.SignalsDataLogSaveRefreshRate = 60;
            // Sound commands default to on through the 'Y' default and can be switched off by the
            // setting. The same flag gates the heart-rate beeps in the timer handler.
            playSoundCommands = false;
            if (GetPropBool("REGKEY", "", "SOUND_COMMANDS", "Y"))
                playSoundCommands = true;
            // Both event-marking buttons start hidden; derived views can show them later.
            bEventAllIsVisible(false);
            bEventIsVisible(false);
            if (collect?.CollectOptions?.IsHWClient == true)
            {
                if (collect.Status == 1)
                {
                    bCollectIsVisible(false);
                    bOKIsVisible(true);
                }
                else
                {
                    bOKIsVisible(false);
                    bCollectIsVisible(true);
                }
            }
            else
            {
                bOKIsVisible(false);
                bCollectIsVisible(false);
            }
        }

        /// <summary>
        /// Runs every time the view starts. The broker's collection start is issued only on the
        /// first start (IsViewLoaded below 2); IsViewLoaded is then set to 2 so that later starts
        /// skip it.
        /// </summary>
        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);

            if (IsViewLoaded < 2)
            {
                if (CUtils != null)
                    await CUtils.DoCollectStart();
                IsViewLoaded = 2;
            }

            // Optional command configured to run before the test; an empty or missing setting
            // skips it.
            if ((GetPropString("REGKEY", "", "Collect_Execute_Cmd_Before_Test", "") ?? "") != "")
            {
                GetDTUtils().ExecuteURICmd(GetPropString("REGKEY", "", "Collect_Execute_Cmd_Before_Test", ""));
            }

            // One-shot autostart. When the session attribute is '1', the view waits one second,
            // switches every present collect to Status 1 (recording), and clears the attribute so
            // that the next start doesn't record again.
            if ((GetAppContext().GetSessionAttribute("autostart")?.ToString() ?? "") == "1")
            {
                await DSAsyncHelper.SleepAsync(1000);
                if (collect != null)
                    collect.Status = 1;
                if (collect1 != null)
                    collect1.Status = 1;
                if (collect2 != null)
                    collect2.Status = 1;
                if (collect3 != null)
                    collect3.Status = 1;
                GetAppContext().SetSessionAttribute("autostart", "");
            }
        }

        /// <summary>
        /// Creates a fresh tab list, marks tabs as set up and lets RefreshTabs fill the list. It is
        /// skipped when the primary collect, its options or the broker is missing; TabList then
        /// stays null and tab lookups find nothing.
        /// </summary>
        public virtual async Task SetupTabs(int mode)
        {
            if (collect == null || collect.CollectOptions == null || CUtils == null)
                return;
            TabList = new DTTabItemList();

            IsTabSetup = true;
            await RefreshTabs();
        }
        /// <summary>
        /// Here the tab code is only remembered; switching the visible tab is left to overrides.
        /// collect_StatusChanged calls this only after IsTabExist has confirmed the tab.
        /// </summary>
        public virtual async Task SetActiveTab(string tab_code)
        {
            lastActiveTab = tab_code;
        }

        public virtual bool IsTabExist(string tab_code)
        {
            DTTabItem tabItem = GetTab(tab_code);
            if (tabItem != null)
                return true;
            return false;
        }

        /// <summary>
        /// Linear search by Code. It returns the first match, or null when the list is missing, is
        /// empty or has no tab with that code.
        /// </summary>
        public virtual DTTabItem GetTab(string tab_code)
        {
            if (TabList != null && TabList.Count > 0)
                for (int i = 0; i < TabList.Count; i++)
                {
                    if (TabList[i] != null && TabList[i] != null)
                    {
                        DTTabItem tabItem = TabList[i];
                        if (tabItem.Code == tab_code)
                            return tabItem;
                    }
                }
            return null;
        }

        /// <summary>
        /// Returns the tab's view when it is a DTFrCwBase, either directly or wrapped in a
        /// DTTabItemControl. Any other content, or a missing tab, gives null.
        /// </summary>
        public virtual DTFrCwBase GetTabView(string tab_code)
        {
            DTTabItem tabItem = GetTab(tab_code);
            if (tabItem?.ContentView == null)
                return null;
            if (tabItem?.ContentView is DTFrCwBase)
                return (DTFrCwBase)tabItem?.ContentView;
            if (tabItem?.ContentView is DTTabItemControl)
            {
                DTTabItemControl tabItemControl = (DTTabItemControl)tabItem?.ContentView;
                if (tabItemControl?.Content is DTFrCwBase)
                    return (DTFrCwBase)tabItemControl?.Content;
                return null;
            }
            return null;
        }

        /// <summary>
        /// Empty here. SetupTabs calls it right after creating TabList, so overrides add their tabs
        /// in this method.
        /// </summary>
        public virtual async Task RefreshTabs()
        {
        }

        /// <summary>
        /// async void wrapper for use as an event handler. The Task version does the work and can
        /// be awaited by other code, as collect_DataChanged does when the test procedure finishes.
        /// </summary>
        public virtual async void bOK_Click1(object sender, EventArgs e)
        {
            await bOK_Click(sender, e);
        }
        /// <summary>
        /// Finish test process.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="e">Event args</param>
        public virtual async Task bOK_Click(object sender, EventArgs e)
        {
            // Ignored once closing has started. toClose becomes 1 when any of the four slots is
            // empty or has a processStatus other than 1 or 2. Only when all four collects exist
            // and are processing is the close left to the finish handlers, which call ToClose1.
            // With only the primary set, collect1 is null, so toClose is 1 at once.
            if (toClose > 0)
                return;
            if (collect == null || (collect.processStatus != 1 && collect.processStatus != 2))
            {
                if (toClose == 0)
                    toClose = 1;
            }
            if (collect1 == null || (collect1.processStatus != 1 && collect1.processStatus != 2))
            {
                if (toClose == 0)
                    toClose = 1;
            }
            if (collect2 == null || (collect2.processStatus != 1 && collect2.processStatus != 2))
            {
                if (toClose == 0)
                    toClose = 1;
            }
            if (collect3 == null || (collect3.processStatus != 1 && collect3.processStatus != 2))
            {
                if (toClose == 0)
                    toClose = 1;
            }
            // Stops collection through the broker and runs the optional after-test command. It
            // then waits a second so the collects can report their new state before ToClose1
            // requests the close.
            if (CUtils != null)
                await CUtils.CollectStop();
            if ((GetPropString("REGKEY", "", "Collect_Execute_Cmd_After_Test", "") ?? "") != "")
            {
                GetDTUtils().ExecuteURICmd(GetPropString("REGKEY", "", "Collect_Execute_Cmd_After_Test", ""));
            }
            await DSAsyncHelper.SleepAsync(1000);
            if (toClose == 1)
                await ToClose1(sender, EventArgs.Empty);
        }

        public virtual async void bCancel_Click1(object sender, EventArgs e)
        {
            await bCancel_Click(sender, e);
        }

        /// <summary>
        /// Cancel from test form.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="e">Event args</param>
        public virtual async Task bCancel_Click(object sender, EventArgs e)
        {

            // Same decision as bOK_Click, except that the broker cancels instead of stopping and
            // no after-test command runs. The one-second wait before ToClose1 is the same.
            if (toClose > 0)
                return;
            if (collect == null || (collect.processStatus != 1 && collect.processStatus != 2))
            {
                if (toClose == 0)
                    toClose = 1;
            }
            if (collect1 == null || (collect1.processStatus != 1 && collect1.processStatus != 2))
            {
                if (toClose == 0)
                    toClose = 1;
            }
            if (collect2 == null || (collect2.processStatus != 1 && collect2.processStatus != 2))
            {
                if (toClose == 0)
                    toClose = 1;
            }
            if (collect3 == null || (collect3.processStatus != 1 && collect3.processStatus != 2))
            {
                if (toClose == 0)
                    toClose = 1;
            }
            if (CUtils != null)
                await CUtils.CollectCancel();

            await DSAsyncHelper.SleepAsync(1000);
            if (toClose == 1)
                await ToClose1(sender, EventArgs.Empty);
        }

        public virtual async void bCollect_Click1(object sender, EventArgs e)
        {
            await bCollect_Click(sender, e);
        }

        /// <summary>
        /// Collect from test form.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="e">Event args</param>
        public virtual async Task bCollect_Click(object sender, EventArgs e)
        {
            // Starts recording only when the primary collect already has data (DataSize above 0).
            // Every present collect is then set to Status 1 and the optional during-test command
            // runs. Pressing Collect before any samples have arrived does nothing.
            if (collect1 != null && collect.Status == 0 && collect.DataSize <= 0)
                return;
            if (collect == null || collect.DataSize <= 0)
                return;
            if (collect != null)
                collect.Status = 1;
            if (collect1 != null)
                collect1.Status = 1;
            if (collect2 != null)
                collect2.Status = 1;
            if (collect3 != null)
                collect3.Status = 1;
            if ((GetPropString("REGKEY", "", "Collect_Execute_Cmd_During_Test", "") ?? "") != "")
            {
                GetDTUtils().ExecuteURICmd(GetPropString("REGKEY", "", "Collect_Execute_Cmd_During_Test", ""));
            }
        }


        public virtual async void bEvent_Click1(object sender, EventArgs e)
        {
            await bEvent_Click(sender, e);
        }

        /// <summary>
        /// Realtime marking event from test form.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="e">Event args</param>
        public virtual async Task bEvent_Click(object sender, EventArgs e)
        {
            // Marks the current moment on the primary device by writing 201 into the last filled
            // sample of its first Events channel. The signal must have more than one channel, and
            // the event channel at least three samples. With SizeC 1500 the mark goes to index
            // 1499, provided the channel's size in dimension 0 is larger. Exceptions are swallowed
            // so that a failed mark never disturbs collection.
            try
            {
                if (Collect != null && CDevice != null && CDevice.S != null && CDevice.S.GetChannelCount() > 1)
                {
                    DTChannel ch = CDevice?.S?.GetChannelByType(DTChCatType.Events, 1);
                    if (ch != null && ch.SizeC > 2)
                    {
                        double position = ch.SizeC - 1;

                        int newEvent = 0;
                        newEvent = 0 + 1;

                        ch = CDevice?.S?.GetChannelByType(DTChCatType.Events, 1);
                        if (ch != null && ch.GetSize(0) > position)
                        {
                            ch[(int)position] = 200 + newEvent;
                        }
                    }
                }
            }
            catch { }
        }

        public virtual async void bEventAll_Click1(object sender, EventArgs e)
        {
            await bEventAll_Click(sender, e);
        }

        /// <summary>
        /// Realtime marking event in all devices from test form.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="e">Event args</param>
        public virtual async Task bEventAll_Click(object sender, EventArgs e)
        {

            // Writes the same mark, 201 at the last filled sample of the first Events channel,
            // into every device of the primary collect, so that each recording carries the event
            // at its own position. The guard checks only the collect's current device. Each device
            // in the list is then checked on its own and skipped when it has no signal, no
            // channels or an event channel shorter than three samples.
            try
            {
                if (Collect != null && (collect.Devices != null && collect.Device != null && collect.Device.S != null && collect.Device.S.GetChannelCount() > 1))
                {
                    int newEvent = 0;
                    newEvent = 0 + 1;

                    for (int i = 0; i < collect.Devices.Count; i++)
                    {
                        if (collect.Devices[i] != null)
                        {
                            DTSignal signal = collect.Devices[i].S;
                            if (signal != null && signal.GetChannelCount() > 0)
                            {

                                DTChannel ch = signal?.GetChannelByType(DTChCatType.Events, 1);
                                if (ch != null && ch.SizeC > 2)
                                {
                                    double position = ch.SizeC - 1;

                                    if (ch != null && ch.GetSize(0) > position)
                                    {
                                        ch[(int)position] = 200 + newEvent;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }



        /// <summary>
        /// Set from the collect options by collect_DevicesChanged through SetMultiDeviceMode, which
        /// derived views can override to adapt their layout.
        /// </summary>
        public  bool IsMultiDeviceMode { get; set; }

        public virtual async Task SetMultiDeviceMode(bool enabled)
        {
            IsMultiDeviceMode = enabled;
        }

        /// <summary>
        /// Visibility hooks for the form's buttons. They are empty here and implemented by derived
        /// views; Load and collect_StatusChanged call them as the collect status changes.
        /// </summary>
        public virtual void bOKIsVisible(bool vs) { }
        public virtual void bCollectIsVisible(bool vs) { }
        public virtual void bCancelIsVisible(bool vs) { }
        public virtual void bEventIsVisible(bool vs) { }
        public virtual void bEventAllIsVisible(bool vs) { }

        /// <summary>
        /// Label hooks that collect_DataChanged, collect_DeviceChanged and collect_StatusChanged
        /// call with a value and its display text. UpdateLabels runs at the end of every data pass.
        /// </summary>
        public virtual void SetLabelPatient(string sValue) { }
        public virtual void SetLabelNumberRR(int iValue, string sValue) { }
        public virtual void SetLabelSignalStatus(int iValue, string sValue, DSColor c) { }
        public virtual void SetLabelPulse(int iValue, string sValue) { }
        public virtual void SetLabelX(int iValue, string sValue) { }
        public virtual void SetLabelTime(int iValue, string sValue, string label = null) { }
        public virtual void SetLabelMsg(string sValue, DSColor c) { }
        public virtual void SetLabelMode(int iValue, string sValue) { }
        public virtual void UpdateLabels() { }


        /// <summary>
        /// Runs the close sequence once: only while toClose is 1 and no earlier call is in
        /// progress. Events, the broker's in-process flag and the beep timer are handled first, and
        /// a progress bar is shown. The view then waits for the collects to stop processing before
        /// it gathers and saves the results.
        /// </summary>
        public virtual async Task ToClose(object sender, EventArgs e)
        {
            if (toClose == 1 && toCloseInProcess != 1)
            {
                EnableEvents = false;
                toCloseInProcess = 1;
                if (CUtils != null)
                    CUtils.ToCloseInProcess =1;

                if (timerHeartRateBeep != null)
                {
                    timerHeartRateBeep.Stop();
                    timerHeartRateBeep = null;
                }
                await SetProgressBar1(true, true, true, -1, -1);

                // Each pass checks the slots in order and sleeps 300 ms on the first busy one
                // (processStatus 1 or 2). The loop breaks only after a pass finds all four idle or
                // absent. After 30 passes, about 9 seconds, closing goes on anyway.
                for (int i = 0; i < 30; i++)
                {
                    if (collect != null && (collect.processStatus == 1 || collect.processStatus == 2))
                    {
                        await DSAsyncHelper.SleepAsync(300);
                        continue;
                    }
                    if (collect1 != null && (collect1.processStatus == 1 || collect1.processStatus == 2))
                    {
                        await DSAsyncHelper.SleepAsync(300);
                        continue;
                    }
                    if (collect2 != null && (collect2.processStatus == 1 || collect2.processStatus == 2))
                    {
                        await DSAsyncHelper.SleepAsync(300);
                        continue;
                    }
                    if (collect3 != null && (collect3.processStatus == 1 || collect3.processStatus == 2))
                    {
                        await DSAsyncHelper.SleepAsync(300);
                        continue;
                    }

                    break;
                }

                // Settle time before the progress bar switches mode and the results are read.
                await DSAsyncHelper.SleepAsync(800);
                await SetProgressBar1(true, false, true, -1, -1);


                // Results are gathered only when the primary finished normally (processStatus 0).
                // If CheckSignalTestLenght reports that the recorded length is too short for the
                // test (0 or less), the collect's Error is set to 200.
                DSArrayListMeasurement measurements = null;
                if (this.collect != null && this.collect.processStatus == 0)
                {
                    measurements = DTCollectBroker.GetSignalsFromDevices(this.collect.Devices, 2, 0);
                    if (collect?.CollectOptions != null && DTCollectBroker.CheckSignalTestLenght(measurements, collect.CollectOptions.test, collect.CollectOptions.test1) <= 0)
                        this.collect.Error = 200;
                }
                if (this.collect != null && this.collect.processStatus == 0 && this.collect.CollectOptions != null && this.collect.Devices != null && measurements != null && measurements.Count > 0)
                {
                    // Secondaries are merged only outside multi-device mode, or when the primary
                    // has a single device. Each secondary still processing adds a one-second wait.
                    // Each finished secondary then contributes its measurements under its slot
                    // number (1, 2 or 3). A failure in one secondary is reported and does not stop
                    // the others.
                    if (this.collect.CollectOptions.IsMultiDeviceMode != 1 || this.collect.Devices.Count == 1)
                    {
                        if (this.collect1 != null && this.collect1.processStatus != 0)
                            await DSAsyncHelper.SleepAsync(1000);
                        if (this.collect2 != null && this.collect2.processStatus != 0)
                            await DSAsyncHelper.SleepAsync(1000);
                        if (this.collect3 != null && this.collect3.processStatus != 0)
                            await DSAsyncHelper.SleepAsync(1000);

                        if (this.collect1 != null)
                        {
                            try
                            {
                                if (this.collect1.processStatus == 0 && this.collect1.Devices != null)
                                {
                                    DSArrayListMeasurement m1 = DTCollectBroker.GetSignalsFromDevices(this.collect1.Devices, 2, 1);
                                    measurements = DTCollectBroker.MergeMeasurements(measurements, m1);
                                }
                            }
                            catch (Exception E)
                            {
                                DTUtilsStatic.SendExceptionError("DTFrCollectFrameBase.ToClose()", "", E, 1);
                            }
                        }
                        if (this.collect2 != null)
                        {
                            try
                            {
                                if (this.collect2.processStatus == 0 && this.collect2.Devices != null)
                                {
                                    DSArrayListMeasurement m1 = DTCollectBroker.GetSignalsFromDevices(this.collect2.Devices, 2, 2);
                                    measurements = DTCollectBroker.MergeMeasurements(measurements, m1);
                                }
                            }
                            catch (Exception E)
                            {
                                DTUtilsStatic.SendExceptionError("DTFrCollectFrameBase.ToClose()", "", E, 1);
                            }
                        }
                        if (this.collect3 != null)
                        {
                            try
                            {
                                if (this.collect3.processStatus == 0 && this.collect3.Devices != null)
                                {
                                    DSArrayListMeasurement m1 = DTCollectBroker.GetSignalsFromDevices(this.collect3.Devices, 2, 3);
                                    measurements = DTCollectBroker.MergeMeasurements(measurements, m1);
                                }
                            }
                            catch (Exception E)
                            {
                                DTUtilsStatic.SendExceptionError("DTFrCollectFrameBase.ToClose()", "", E, 1);
                            }
                        }
                    }
                    // The broker saves the temporary signal data, and the dialog result becomes
                    // OK, only when measurements were gathered. Otherwise the view closes with
                    // whatever DialogResult it already had.
                    if (CUtils != null)
                        await CUtils.SignalsDataTempSave(true);
                    DialogResult = DSDialogBoxResult.OK;
                }
                // Marks the sequence as done before closing, so that OnClosing skips its extra
                // wait.
                toClose = 2;
                
                await DoClose();
            }
        }

        /// <summary>
        /// A close not started by ToClose (toCloseInProcess neither 1 nor 2) is turned into a
        /// cancel. bCancel_Click runs, the close is cancelled when the args are CancelEventArgs,
        /// and true is returned, leaving ToClose to close the view later. During the sequence, if
        /// toClose has not yet reached 2, a 1.5-second wait gives ToClose time before the base
        /// class decides.
        /// </summary>
        public override async Task<bool> OnClosing(EventArgs e)
        {
            if (toCloseInProcess != 1 && toCloseInProcess != 2)
            {
                await bCancel_Click(this, null);
                if (e != null && e is System.ComponentModel.CancelEventArgs)
                    ((System.ComponentModel.CancelEventArgs)e).Cancel = true;
                return true;
            }
            if (toClose != 2)
                await DSAsyncHelper.SleepAsync(1500);
            return await base.OnClosing(e);
        }

        /// <summary>
        /// Requests closing by setting toClose to 1 and dispatching the ToClose event to the UI
        /// thread; it is ignored once ToClose has begun. timerLoop_Elapsed also calls ToClose when
        /// it sees toClose at 1.
        /// </summary>
        public virtual async Task ToClose1(object sender, EventArgs e)
        {
            if (toCloseInProcess != 1 && toCloseInProcess != 2)
            {
                toClose = 1;
                await InvokeEventAdd(DTFrCollectFrameEventCode.ToClose, sender, e, 1);
            }
        }

        public virtual async void timerHeartRateBeep_Elapsed1(object sender, object e)
        {
            await timerHeartRateBeep_Elapsed(sender, e);
        }

        /// <summary>
        /// Beeps in step with the last measured heart interval. It acts only when the broker has
        /// heart-rate sound on, the device has a heart rate and a time for it, and either the
        /// collect is recording or the test is one of the listed types. In every other case both
        /// counters are reset.
        /// </summary>
        public virtual async ValueTask timerHeartRateBeep_Elapsed(object sender, object e)
        {
            try
            {
                if (CUtils?.HeartRateSound == true && CDevice != null && CDevice.LastHeartRate > 0 && CDevice.LastHeartRateTime > 0 && collect != null && collect.CollectOptions != null)
                {
                    if (collect.Status == 1 ||
                            CDevice.Test == DTTestType.RemoteSessionTest || CDevice.Test == DTTestType.VitalSign ||
                            CDevice.Test == DTTestType.PhysicalActivity || CDevice.Test == DTTestType.ECG || CDevice.Test == DTTestType.Sleep)
                    {
                        // A heart rate older than 2.5 seconds counts as lost: the counters reset
                        // and no beep plays, so the sound stops soon after beats stop being
                        // accepted.
                        if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - CDevice.LastHeartRateTime) > 2.5)
                        {
                            timerHeartRateBeepCount = 0;
                            timerHeartRateBeepCount1 = 0;
                            return;
                        }

                        // Each tick adds 108 to the counter, which is compared with LastHeartRate,
                        // the last interval times 1000 as set in collect_DataChanged. For
                        // LastHeartRate 800 the threshold is 750, reached on the 7th tick (756),
                        // after which the counter returns to 0.
                        timerHeartRateBeepCount = timerHeartRateBeepCount + 108;

                        if (timerHeartRateBeepCount >= CDevice.LastHeartRate - 50)
                        {
                            // Sound is played only when sound commands are on and the app is not
                            // running in the background. The counters below are reset either way,
                            // so the beat timing keeps going while muted.
                            if (playSoundCommands && !GetAppContext().BackgroundTaskStatus)
                            {
                                double mad = 0;
                                double hrv = 0;

                                if (mad > 0)
                                {
                                    if ((mad >= 49 && mad < 90 && mad != 7) || (mad >= 149 && mad < 190 && mad != 107))
                                    {
                                        if (timerHeartRateBeepCount1 % 3 == 0)
                                            PlayWavResource("Beep2");
                                    }
                                }

                                if (hrv > 70 && hrv <= 92)
                                {
                                    if (timerHeartRateBeepCount1 % 3 == 0)
                                        PlayWavResource("Beep1");
                                }
                                else
                                    PlayWavResource("Beep");
                            }

                            // Resetting after each beat starts the next interval from zero.
                            // timerHeartRateBeepCount1 counts beats for the modulo-3 checks above.
                            timerHeartRateBeepCount = 0;
                            timerHeartRateBeepCount1 = timerHeartRateBeepCount1 + 1;
                        }
                        return;
                    }
                }
                timerHeartRateBeepCount = 0;
                timerHeartRateBeepCount1 = 0;
                return;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Pausing clears EnableDataChanged, which stops data events from being queued or handled.
        /// Status, finish and device events keep flowing.
        /// </summary>
        public virtual void SetPauseMode(bool enabled)
        {
            EnableDataChanged = !enabled;
        }

        /// <summary>
        /// Raw handlers attached to the primary collect in OnCollectChanged. Non-data events use
        /// type 1, which dispatches each one to the UI thread separately.
        /// </summary>
        public virtual async void collect_ErrorChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect_ErrorChanged, sender, e, 1);
        }
        public virtual async void collect_StopChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect_StopChanged, sender, e, 1);
        }
        public virtual async void collect_CancelChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect_CancelChanged, sender, e, 1);
        }
        public virtual async void collect_ProcessStatusChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect_ProcessStatusChanged, sender, e, 1);
        }
        /// <summary>
        /// Data events use type 3. InvokeEventAdd then lets only one UI dispatch per event code be
        /// pending and drops repeats for up to 10 seconds, so bursts of samples don't pile up work
        /// on the UI thread.
        /// </summary>
        public virtual async void collect_DataChanged1(object sender, EventArgs e)
        {
            if (EnableDataChanged && EnableDataChangedEvent)
                await InvokeEventAdd(DTFrCollectFrameEventCode.collect_DataChanged, sender, e, 3);
        }
        public virtual async void collect_DataShortChanged1(object sender, EventArgs e)
        {
            if (EnableDataChanged && EnableDataChangedEvent && EnableDataShortChangedEvent)
                await InvokeEventAdd(DTFrCollectFrameEventCode.collect_DataShortChanged, sender, e, 3);
        }
        public virtual async void collect_DevicesDataChanged1(object sender, EventArgs e)
        {
            if (EnableDataChanged && EnableDataChangedEvent && EnableDevicesDataChangedEvent)
                await InvokeEventAdd(DTFrCollectFrameEventCode.collect_DevicesDataChanged, sender, e, 3);
        }
        public virtual async void collect_EventChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect_EventChanged, sender, e, 1);
        }
        public virtual async void collect_DeviceChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect_DeviceChanged, sender, e, 1);
        }
        public virtual async void collect_StatusChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect_StatusChanged, sender, e, 1);
        }
        public virtual async void collect_FinishChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect_FinishChanged, sender, e, 1);
        }

        public virtual async void collect_DevicesChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect_DevicesChanged, sender, e, 1);
        }

        public virtual async void collect_ActiveDeviceChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect_ActiveDeviceChanged, sender, e, 1);
        }

        //***************************************************

        public virtual async void collect1_DataChanged1(object sender, EventArgs e)
        {
            // Handlers for collect1, attached in OnCollect1Changed. They follow the same gating
            // and event types as the primary's handlers but use collect1 event codes.
            if (EnableDataChanged && EnableDataChangedEvent)
                await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_DataChanged, sender, e, 3);

        }

        public virtual async void collect1_DataShortChanged1(object sender, EventArgs e)
        {

            if (EnableDataChanged && EnableDataChangedEvent && EnableDataShortChangedEvent)
                await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_DataShortChanged, sender, e, 3);
        }

        public virtual async void collect1_EventChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_EventChanged, sender, e, 1);
        }

        public virtual async void collect1_FinishChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_FinishChanged, sender, e, 1);
        }

        public virtual async void collect1_DeviceChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_DeviceChanged, sender, e, 1);
        }

        public virtual async void collect1_StatusChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_StatusChanged, sender, e, 1);
        }

        public virtual async void collect1_DevicesChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_DevicesChanged, sender, e, 1);
        }

        public virtual async void collect1_ActiveDeviceChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect1_ActiveDeviceChanged, sender, e, 1);
        }



        //***************************************************


        public virtual async void collect2_DataChanged1(object sender, EventArgs e)
        {
            // Handlers for collect2, attached in OnCollect2Changed, with the same gating as for
            // the primary and collect2 event codes.
            if (EnableDataChanged && EnableDataChangedEvent)
                await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_DataChanged, sender, e, 3);
        }

        public virtual async void collect2_DataShortChanged1(object sender, EventArgs e)
        {

            if (EnableDataChanged && EnableDataChangedEvent && EnableDataShortChangedEvent)
                await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_DataShortChanged, sender, e, 3);
        }

        public virtual async void collect2_EventChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_EventChanged, sender, e, 1);
        }

        public virtual async void collect2_FinishChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_FinishChanged, sender, e, 1);
        }

        public virtual async void collect2_DeviceChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_DeviceChanged, sender, e, 1);
        }

        public virtual async void collect2_StatusChanged1(object sender, EventArgs e)
        {

            await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_StatusChanged, sender, e, 1);
        }

        public virtual async void collect2_DevicesChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_DevicesChanged, sender, e, 1);
        }

        public virtual async void collect2_ActiveDeviceChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect2_ActiveDeviceChanged, sender, e, 1);
        }

        //***************************************************


        public virtual async void collect3_DataChanged1(object sender, EventArgs e)
        {
            // Handlers for collect3, attached in OnCollect3Changed, with the same gating as for
            // the primary and collect3 event codes.
            if (EnableDataChanged && EnableDataChangedEvent)
                await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_DataChanged, sender, e, 3);
        }

        public virtual async void collect3_DataShortChanged1(object sender, EventArgs e)
        {
            if (EnableDataChanged && EnableDataChangedEvent && EnableDataShortChangedEvent)
                await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_DataShortChanged, sender, e, 3);
        }

        public virtual async void collect3_EventChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_EventChanged, sender, e, 1);
        }

        public virtual async void collect3_FinishChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_FinishChanged, sender, e, 1);
        }

        public virtual async void collect3_DeviceChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_DeviceChanged, sender, e, 1);
        }

        public virtual async void collect3_StatusChanged1(object sender, EventArgs e)
        {

            await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_StatusChanged, sender, e, 1);
        }

        public virtual async void collect3_DevicesChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_DevicesChanged, sender, e, 1);
        }

        public virtual async void collect3_ActiveDeviceChanged1(object sender, EventArgs e)
        {
            await InvokeEventAdd(DTFrCollectFrameEventCode.collect3_ActiveDeviceChanged, sender, e, 1);
        }

        //***************************************************


        protected virtual async ValueTask collect_DataChanged(object sender, EventArgs e)
        {
            // Main data pass for the primary device. It detects new beats, appends RR intervals,
            // judges signal quality and updates the labels. It then advances the test clock and
            // lets the broker run the test procedure. Without a device, signal or options,
            // DataSize returns to 0.
            if (CDevice?.D == null || CDevice.S == null || collect == null || collect.CollectOptions == null)
            {
                DataSize = 0;
                return;
            }
            // A pass within 0.8 s of the previous one returns at once. A later event still covers
            // the skipped samples, because the scan restarts from DataSize.
            if (collect_DataChanged_Last2 > 0 && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last2) < 0.8)
                return;
            collect_DataChanged_Last2 = DSDateTime.NowTicks();

            // temp starts as the device's sample count. In the bit-scanning branch it is replaced
            // by the bit channel size, and either way it becomes the new DataSize.
            double temp = CDevice.D.DataSize;
            if (CDevice != null && CDevice.S != null && CDevice.ChPrimary != null)
            {
                // BioImpedance and remote session tests skip beat handling: they only copy the
                // collect's DataSize before the timing step below.
                if ((CDevice.Test != DTTestType.BioImpedance) && (CDevice.Test != DTTestType.RemoteSessionTest) && CDevice.ChPrimary != null)
                {
                    try
                    {
                        DTTestType Test = CDevice.Test;
                        // The old RR count is kept so that the RR label changes only when new
                        // intervals appear.
                        int DataSizeRROld = (int)CDevice.DataSizeRR;

                        double rr = 0;
                        // For RR-only data every sample already is an interval, so the RR count
                        // equals the sample count and rr is the last value divided by 1000. A last
                        // value of 800 gives rr 0.8. LastBit and LastBit1 hold the last and
                        // previous index.
                        if (CDevice.chRROnly || CDevice.ChPrimary.ch_cattype == DTChCatType.RR|| CDevice.ChPrimary.ch_cattype == DTChCatType.RR1)
                        {

                            CDevice.DataSizeRR = (int)temp;
                            if (CDevice.DataSizeRR > 0)
                                rr = (int)CDevice.ChPrimary[CDevice.DataSizeRR - 1] / 1000.0;
                            if (CDevice.LastBit1 != CDevice.DataSizeRR - 1)
                                CDevice.LastBit1 = CDevice.LastBit;
                            CDevice.LastBit = CDevice.DataSizeRR - 1;
                        }
                        else
                        {


                            if (CDevice.ChBits != null)
                            {
                                int DataSizeRR_current = CDevice.DataSizeRR;
                                double chSize = CDevice.ChPrimary.SizeC;
                                // The detection window starts slightly before the end of the bit
                                // channel: about 80 ms of samples plus 3, or 0.3 s plus 3 for a PL
                                // channel. Beats near the previous end are thus examined again
                                // with more context. At 500 Hz, 80 / (1000 / 500) = 40, so index3
                                // = SizeC - 43; for PL it is SizeC - 153.
                                int index3 = (int)(CDevice.ChBits.SizeC - 80 / (1000 / CDevice.ChPrimary.frequency) - 3);
                                if (CDevice.ChPrimary.ch_cattype == DTChCatType.PL) index3 = (int)(CDevice.ChBits.SizeC - 0.3 * CDevice.ChPrimary.frequency - 3);
                                // The window is capped at 600 seconds of samples and clamped at 0,
                                // so a long gap doesn't rescan the whole recording.
                                if (chSize - index3 > 600 * CDevice.ChBits.frequency) 
                                    index3 = (int)(chSize - 600 * CDevice.ChBits.frequency);
                                if (index3 < 0) index3 = 0;
                                // DetectBits hands the window to the detector, which fills ChBits.
                                // In PPG detection mode 4 the scan for marks starts another 0.3 s
                                // earlier, for example 150 samples at 500 Hz.
                                DetectBits(CDevice, index3, (int)chSize);
                                if (CDevice.ChPrimary.ch_cattype == DTChCatType.PL)
                                {
                                    if (CDevice.QRSSettings.rr_ppg_detection_mode == 4)
                                        index3 = index3 - (int)(0.3 * CDevice.ChPrimary.frequency);
                                    if (index3 < 0) index3 = 0;
                                }


                                // Marks of 11 count as beats, and so do marks of 21 when extended
                                // limits are on. Only marks past the last counted beat
                                // (CDevice.rr) are new, so rescanned samples are not counted
                                // twice. Each new beat shifts the history from rr to rr1 to rr2.
                                for (int index4 = index3; (double)index4 < chSize; ++index4)
                                {
                                    if (CDevice.ChBits[index4] == 11 || (CDevice.QRSSettings.rr_extended_limits > 0 && CDevice.ChBits[index4] == 21))
                                    {

                                        if (CDevice.rr < index4)
                                        {
                                            DataSizeRR_current = DataSizeRR_current + 1;
                                            CDevice.rr2 = CDevice.rr1;
                                            CDevice.rr1 = CDevice.rr;
                                            CDevice.rr = index4;
                                        }

                                    }
                                }



                                // The bit channel's filled size follows the primary, so the next
                                // window is measured from the current end.
                                CDevice.ChBits.SetSizeC(chSize);
                                CDevice.DataSizeRR = DataSizeRR_current;

                                // rr is the last beat-to-beat distance in samples. When (chSize
                                // minus the last beat) times XStep exceeds 3, rr becomes the
                                // distance from the last beat to the current sample count instead.
                                // That value exceeds the upper quality bound, so the signal shows
                                // as bad. Beats at 1000 and 1400 give rr 400; with XStep 0.002
                                // that is 0.8, a pulse of 75.
                                rr = CDevice.rr - CDevice.rr1;
                                if ((chSize-CDevice.rr)* CDevice.ChBits.XStep > 3)
                                    rr = temp - CDevice.rr; 
                            }
                            // ChRR is filled only when both a bit channel and an RR channel exist.
                            // DataSizeRRold3 is its current length and also its write position.
                            if (CDevice.ChRR != null && CDevice.ChBits != null)
                            {
                                int DataSizeRRold3 = (int)CDevice.ChRR.SizeC;
                                // When the bit channel itself holds RR values, the new samples
                                // from DataSize to temp are copied across one by one.
                                if (CDevice.ChBits.ch_cattype == DTChCatType.RR || CDevice.ChBits.ch_cattype == DTChCatType.RR1)
                                {
                                    for (int i1 = (int)DataSize; i1 < temp; i1++)
                                    {
                                        CDevice.ChRR[DataSizeRRold3++] = CDevice.ChBits[i1];
                                        if (CDevice.LastBit1 != DataSizeRRold3 - 1)
                                            CDevice.LastBit1 = CDevice.LastBit;
                                        CDevice.LastBit = DataSizeRRold3 - 1;
                                    }
                                }
                                else
                                {
                                    // Otherwise the scan covers the bit channel from slightly
                                    // before the previous DataSize: about 100 ms of samples plus
                                    // 3, and 0.3 s more in PPG mode 4. The start is capped at 600
                                    // s back and clamped at 0.
                                    temp = CDevice.ChBits.SizeC;
                                    int index4 = (int)(DataSize - 100 / (1000 / CDevice.ChBits.frequency) - 3);
                                    if (CDevice.ChPrimary.ch_cattype == DTChCatType.PL && CDevice.QRSSettings.rr_ppg_detection_mode == 4) 
                                        index4 = index4 - (int)(0.3 * CDevice.ChPrimary.frequency);
                                    if (temp - index4 > 600 * CDevice.ChBits.frequency) 
                                        index4 = (int)(temp - 600 * CDevice.ChBits.frequency);
                                    if (index4 < 0) index4 = 0;
                                    for (int index5 = index4; (double)index5 < (double)temp; ++index5)
                                    {
                                        if (CDevice.ChBits[index5] == 11 || (CDevice.QRSSettings.rr_extended_limits > 0 && CDevice.ChBits[index5] == 21))
                                        {
                                            // A beat is new when it lies past LastBit, and the
                                            // interval since LastBit is converted to ms. At 250
                                            // Hz, beats at 1000 and 1200 give 200 × 1000 / 250 =
                                            // 800 ms, or 60000 / 800 = 75 when ChRR holds heart
                                            // rate. A zero interval stays 0 and is not divided.
                                            if (CDevice.LastBit < index5)
                                            {
                                                // At maxRR values nothing more is appended, but
                                                // LastBit still moves, so later intervals are
                                                // measured from the newest beat.
                                                if (DataSizeRRold3 < DTFrCollectFrameBase.maxRR)
                                                {
                                                    CDevice.ChRR.SetSizeC(DataSizeRRold3 + 1);
                                                    double data = (index5 - CDevice.LastBit) * 1000 / CDevice.ChBits.frequency;
                                                    if (CDevice.ChRR.ch_cattype == DTChCatType.HeartRate)
                                                    {
                                                        if (data != 0)
                                                            data =  60000 / data;
                                                    }
                                                    CDevice.ChRR[DataSizeRRold3] = data;
                                                    DataSizeRRold3++;
                                                }
                                                if (CDevice.LastBit1 != index5)
                                                    CDevice.LastBit1 = CDevice.LastBit;
                                                CDevice.LastBit = index5;
                                            }
                                        }
                                    }
                                }
                                // The final length is written both to the channel and to
                                // DataSizeRR, which the RR label reads.
                                CDevice.ChRR.SetSizeC(DataSizeRRold3);
                                CDevice.DataSizeRR = DataSizeRRold3;
                            }

                        }
                        // Saved as the starting point for the next pass.
                        this.DataSize = temp;




                        if (CDevice.DataSizeRR > 0 && DataSizeRROld < CDevice.DataSizeRR)
                            SetLabelNumberRR((int)CDevice.DataSizeRR, ((int)CDevice.DataSizeRR).ToString() ?? "");

                        // Quality bounds apply to rr × XStep: the signal is good only strictly
                        // between 0.3 and 2, or between 0.27 and 2 for the listed tests and in
                        // certification mode. With XStep 1 on RR data, a value of 800 gives 0.8,
                        // which is inside; 2500 gives 2.5, which is outside.
                        double valMAD13Var3 = 0.3;
                        double valMAD13MaxState = 2;
                        if (Test == DTTestType.ExerciseReserve || Test == DTTestType.ECG || Test == DTTestType.TrainingAssessment || Test == DTTestType.PhysicalActivity || Test == DTTestType.VitalSign || Test == DTTestType.RemoteSessionTest || Test == DTTestType.Sleep || DTUtilsStatic.IsCertificationMode() > 0)
                        {
                            valMAD13Var3 = 0.27;
                            valMAD13MaxState = 2;
                        }
                        if (!(rr * CDevice.ChPrimary.XStep > valMAD13Var3) || !(rr * CDevice.ChPrimary.XStep < valMAD13MaxState))
                        {
                            // On a bad signal the pulse and interval labels are blanked. The
                            // artifact sound plays only above the upper bound, outside the neuro
                            // and EEG tests and multi-device mode, and when the broker's
                            // heart-rate sound is on.
                            this.SetLabelSignalStatus(2, GetText("Signal is bad"), DSColor.Red);
                            this.SetLabelPulse(0, "");
                            this.SetLabelX(0, "");
                            if (this.collect.CollectOptions.test != DTTestType.NeuroReaction && this.collect.CollectOptions.test != DTTestType.EEG && this.collect.CollectOptions.test != DTTestType.NeuroFeedback && rr * CDevice.ChPrimary.XStep > valMAD13MaxState && this.collect.CollectOptions.IsMultiDeviceMode != 1 && CUtils.HeartRateSound)
                                PlayWavResource("Artifact");
                        }
                        else
                        {
                            // A good interval refreshes LastHeartRate (interval × 1000, for
                            // example 800) and its time, which the beep timer relies on. The pulse
                            // is 60 divided by the interval, for example 60 / 0.8 = 75, shown as
                            // bpm, or as /min in certification mode.
                            CDevice.LastHeartRateTime = DSDateTime.NowTicks();
                            CDevice.LastHeartRate = (int)(rr * CDevice.ChPrimary.XStep * 1000);
                            string bpmLabel1 = "bpm";
                            if (DTUtilsStatic.IsCertificationMode() > 0) 
                                bpmLabel1 = "/min";

                            this.SetLabelSignalStatus(1, GetText("Signal is good"), DSColor.DarkGreen);
                            int hr = (int)(rr * CDevice.ChPrimary.XStep * 1000);
                            SetLabelX(hr, hr.ToString() + "ms");
                            if (rr != 0)
                            {
                                hr = (int)(60 / (rr * CDevice.ChPrimary.XStep));
                                SetLabelPulse(hr, hr.ToString() + bpmLabel1);
                            }
                        }


                    }
                    catch (Exception E)
                    {
                        DTUtilsStatic.SendExceptionError("DTFrCollectFrameBase.collect_DataChanged()", "", E, 1);
                    }
                }
                else
                    DataSize = collect.DataSize;
                try
                {
                    // While recording, the elapsed time from GetTime drives three things: the time
                    // label, the broker's guidance message (skipped once closing has begun) and
                    // the test procedure. A procedure result of 2 finishes the test like OK and 3
                    // cancels it; any other result continues. Before recording the label just
                    // reads Testing.
                    if (this.collect.Status == 1)
                    {
                        int iTimeNow = (int)GetTime(CDevice.startTime, CDevice, DataSize);
                        this.SetLabelTime(iTimeNow, DTCollectBroker.ToTimeFromSec(iTimeNow), GetText("Time"));

                        if (toClose != 1 && toCloseInProcess != 1)
                        {
                            DTCollectBroker.DTCollectBroker_GetMessage_Result p_GetMessage_Result = GetMessage1(1, 1, iTimeNow, CDevice, collect.CollectOptions, collect, collect.Status, true, playSoundCommands);
                            if (p_GetMessage_Result != null)
                                SetLabelMsg(p_GetMessage_Result.Message, p_GetMessage_Result.TextColor);
                        }
                        int motione = await CUtils.DoTestProcedure(CDevice, iTimeNow, this);
                        if (motione == 2)
                            await bOK_Click(this, null);
                        else if (motione == 3)
                            await bCancel_Click(this, null);
                    }
                    else
                        this.SetLabelTime(0, null, GetText("Testing"));
                }
                catch (Exception E)
                {
                    DTUtilsStatic.SendExceptionError("DTFrCollectFrameBase.collect_DataChanged()1", "", E, 1);
                }
            }
            else
            {
                // Without a primary channel only the sample count and the time label are updated.
                DataSize = temp;
                int iTimeNow = (int)GetTime(CDevice.startTime, CDevice, DataSize);
                if (this.collect.Status == 1)
                {
                    this.SetLabelTime(iTimeNow, DTCollectBroker.ToTimeFromSec(iTimeNow), GetText("Time"));
                }
                else
                    this.SetLabelTime(0, null, GetText("Testing"));
            }
            // Lets a derived view refresh all its labels once per pass.
            UpdateLabels();
        }

        /// <summary>
        /// Builds a fresh device state for the primary collect's current device and makes it
        /// active. Without a device, signal or options, the active device is cleared instead.
        /// </summary>
        protected virtual async Task collect_DeviceChanged(object sender, EventArgs e)
        {

            if (collect == null || collect.Device == null || collect.Device.S == null || collect.CollectOptions == null)
            {
                await SetActiveCDevice(null);
                return;
            }

            DTSignal signal1 = collect.Device.S;
            
            DTCDevice dsigCd = new DTCDevice();
            dsigCd.chRROnly = collect.CollectOptions.chRROnly;


            // The start time comes from the device when it has one, otherwise the current time.
            // GetTime measures elapsed time from it for RR-only data.
            if (collect.Device.StartTime > 0)
                dsigCd.startTime = new DSDateTime(collect.Device.StartTime);
            else
                dsigCd.startTime = (DSDateTime)DateTime.Now;

            dsigCd.D = collect.Device;
            // Channel 0 is the default primary. For DTCollectQHW and DTCollectMultiBase collects
            // the channel info can name another channel, taken in the order ecg, pl, rr, hr.
            dsigCd.ChPrimary = (DTChannel)dsigCd.S.GetChannel(0);

            DTHWDeviceChannelsInfo chInfo = null;
            if (collect is DTCollectQHW && ((DTCollectQHW)collect).Devices != null && ((DTCollectQHW)collect).Devices.Count > 0 && ((DTCollectQHW)collect).Device != null)
                chInfo = ((DTCollectQHW)collect).Device.channels_info;
            else if (collect is DTCollectMultiBase && ((DTCollectMultiBase)collect).Devices != null && ((DTCollectMultiBase)collect).Devices.Count > 0 && ((DTCollectMultiBase)collect).Device != null)
                chInfo = ((DTCollectMultiBase)collect).Device.channels_info;

            if (chInfo?.channel != null)
            {
                if (chInfo.channel["ecg"] != null)
                    dsigCd.ChPrimary = chInfo.channel["ecg"];
                else if (chInfo.channel["pl"] != null)
                    dsigCd.ChPrimary = chInfo.channel["pl"];
                else if (chInfo.channel["rr"] != null)
                    dsigCd.ChPrimary = chInfo.channel["rr"];
                else if (chInfo.channel["hr"] != null)
                    dsigCd.ChPrimary = chInfo.channel["hr"];
            }

            // The patient label is built as first, middle and last name, skipping empty parts.
            // First 'A' and last 'B' with no middle name give 'A B'.
            string lnameT = signal1.patientinfo?.lname;
            if (signal1.patientinfo?.mname != null && signal1.patientinfo.mname != "")
                lnameT = signal1.patientinfo.mname + " " + lnameT;
            if (signal1.patientinfo?.fname != null && signal1.patientinfo.fname != "")
                lnameT = signal1.patientinfo.fname + " " + lnameT;
            SetLabelPatient(lnameT);

            // Beat state is prepared except for remote session and bioimpedance tests. RR-only
            // data needs no bit channel. Otherwise ChBits is a byte channel that mirrors the
            // primary's geometry, offset and chunk settings and is sized like it; DetectBits later
            // fills it and the data pass scans it for marks.
            if (dsigCd != null && dsigCd.S != null && dsigCd.ChPrimary != null && dsigCd.Test != DTTestType.RemoteSessionTest && dsigCd.Test != DTTestType.BioImpedance)
            {
                if (dsigCd.chRROnly || dsigCd.S != null && dsigCd.ChPrimary != null && (dsigCd.ChPrimary.ch_cattype == DTChCatType.RR || dsigCd.ChPrimary.ch_cattype == DTChCatType.RR1))
                    dsigCd.ChBits = null;
                else
                {
                    dsigCd.ChBits = new DTChannel();
                    dsigCd.ChBits.DoCopy1((DTChannel)dsigCd.ChPrimary);
                    dsigCd.ChBits.data = new DTChannelData1DByte();
                    dsigCd.ChBits.DataType = DSDataType.Byte;
                    dsigCd.ChBits.data.SetOffset(dsigCd.ChPrimary.data.offset);
                    dsigCd.ChBits.data.offset_enable = dsigCd.ChPrimary.data.offset_enable;
                    if (dsigCd.ChPrimary?.data?.EnableEmptyChunks == true)
                    {
                        dsigCd.ChBits.data_chunk_size = dsigCd.ChPrimary.data_chunk_size;
                        dsigCd.ChBits.data.EnableEmptyChunks = true;
                        dsigCd.ChBits.data.DataChunkSize = dsigCd.ChBits.data_chunk_size;
                    }
                    dsigCd.ChBits.initDataWithBuffer(dsigCd.ChPrimary.GetBufferSize(), (int)dsigCd.ChPrimary.GetSize(0));
                    dsigCd.ChBits.ch_cattype = DTChCatType.Unknown;
                    dsigCd.ChBits.SetInvalidValue(0, 0, 0);
                    if (dsigCd.ChPrimary.ch_cattype == DTChCatType.RR || dsigCd.ChPrimary.ch_cattype == DTChCatType.RR1)
                    {
                        dsigCd.ChBits.ch_cattype = DTChCatType.RR;
                    }
                    else
                    {
                        dsigCd.ChBits.VLabel = "";
                        dsigCd.ChBits.VStart = 0;
                        dsigCd.ChBits.VStep = 1;
                    }
                    // QRS settings are built from the test and patient when the device has none.
                    // The detector's running fields are then zeroed so that detection starts fresh
                    // on this device.
                    if (dsigCd.QRSSettings == null)
                    {
                        dsigCd.QRSSettings = DTUtilsStatic.GetQRSSettings(dsigCd.Test, dsigCd?.S?.patientinfo, 2);
                        dsigCd.QRSSettings.InitChannel(dsigCd.ChPrimary);
                    }
                    dsigCd.QRSSettings.rrup = 0;
                    dsigCd.QRSSettings.rrdown = 0;
                    dsigCd.QRSSettings.k = 0;
                    dsigCd.QRSSettings.k1 = 0;
                }

                // ChRR receives the intervals. For RR-only data it is the primary channel itself;
                // otherwise it is a new UInt16 channel with room for 5000 values and a 0 to 5000
                // ms range.
                if (dsigCd.ChBits == null)
                {
                    dsigCd.ChRR = null;
                    if (collect != null && (dsigCd.chRROnly || (dsigCd.S != null && dsigCd.ChPrimary != null && (dsigCd.ChPrimary.ch_cattype == DTChCatType.RR || dsigCd.ChPrimary.ch_cattype == DTChCatType.RR1))))
                        dsigCd.ChRR = dsigCd.ChPrimary;
                }
                else
                {
                    dsigCd.ChRR = new DTChannel();
                    dsigCd.ChRR.initDataWithBuffer(5000, 0);
                    dsigCd.ChRR.ch_cattype = DTChCatType.RR;
                    dsigCd.ChRR.DataType = DSDataType.UInt16;
                    dsigCd.ChRR.frequency = 1;
                    dsigCd.ChRR.status = 0;
                    dsigCd.ChRR.XStart = 0;
                    dsigCd.ChRR.XStep = 1;
                    dsigCd.ChRR.VStart = 0;
                    dsigCd.ChRR.VStep = 1;
                    dsigCd.ChRR.XLabel = "nb";
                    dsigCd.ChRR.VLabel = "ms";
                    dsigCd.ChRR.Min = 0;
                    dsigCd.ChRR.Max = 5000;
                }

            }
            // The counters are reset so the next data pass starts from sample 0 on the new device,
            // and the broker's save markers are reset too. The previous device state is disposed
            // before the new one becomes active.
            this.DataSize = 0;
            if (CUtils != null)
            {
                CUtils.SignalsDataSaveLast = 0;
                CUtils.SignalsDataSaveLast1 = 0;
            }
            dsigCd.rr = 0;
            dsigCd.rr1 = 0;
            dsigCd.DataSizeRR = 0;
            dsigCd.LastBit = 0;
            if (CDevice != null && CDevice != dsigCd)
                CDevice.Dispose();


            await SetActiveCDevice(dsigCd);
        }


        /// <summary>
        /// Adjusts the mode label, the buttons and the active tab when the primary collect's status
        /// changes. A device state that no longer matches the collect's device is disposed and
        /// cleared. A matching one has its heart rate, quality and sound states reset and gets a
        /// new start time.
        /// </summary>
        protected virtual async Task collect_StatusChanged(object sender, EventArgs e)
        {
            if (collect == null || collect.CollectOptions == null)
            {
                await SetActiveCDevice(null);
                return;
            }
            if (CDevice != null && CDevice.D != collect.Device)
            {
                CDevice.Dispose();
                await SetActiveCDevice(null);
            }
            if (CDevice != null)
            {
                CDevice.LastHeartRateTime = 0;
                CDevice.LastHeartRate = 0;
                CDevice.signalQualityCheckStatus = 0;
                CDevice.bloodPreasureMeasuerStatus = 0;
                CDevice.playSoundStatus = "0";
                CDevice.playSoundStatus1 = "0";
                if (collect.Device.StartTime > 0)
                    CDevice.startTime = new DSDateTime(collect.Device.StartTime);
                else
                    CDevice.startTime = (DSDateTime)DateTime.Now;

            }

            // The test type comes from the options unless the device state carries a nonzero type
            // of its own.
            DTTestType Test = collect.CollectOptions.test;
            if (CDevice != null && CDevice.Test != 0)
                Test = CDevice.Test;
            bool chRROnly = false;

            if (CDevice != null)
                chRROnly = CDevice.chRROnly;

            // Status 0 is before recording: a hardware client shows Collect, and other modes show
            // neither button. For ANS, training, stress, vitality and health-risk tests, the Tacho
            // tab is chosen for RR-only data when it exists, otherwise Summary.
            if (collect.Status == 0)
            {

                SetLabelMode(0, GetText("Test"));
                if (collect.CollectOptions.IsHWClient == true)
                {
                    bOKIsVisible(false);
                    bCollectIsVisible(true);
                }
                else
                {
                    bCollectIsVisible(false);
                    bOKIsVisible(false);

                }
                if (Test == DTTestType.HRVBiofeedback || Test == DTTestType.NeuroFeedback || Test == DTTestType.EEG || Test == DTTestType.NeuroReaction)
                {
                }
                else if (Test == DTTestType.ANS)
                {
                    if (chRROnly && IsTabExist("Tacho"))
                        await SetActiveTab("Tacho");
                    else if (IsTabExist("Summary"))
                        await SetActiveTab("Summary");
                }
                else if (Test == DTTestType.TrainingAssessment)
                {
                    if (chRROnly && IsTabExist("Tacho"))
                        await SetActiveTab("Tacho");
                    else if (IsTabExist("Summary"))
                        await SetActiveTab("Summary");
                }
                else if (Test == DTTestType.PWV)
                {
                }
                else if (Test == DTTestType.HRVStressTest || Test == DTTestType.VitalityTest || Test == DTTestType.HRVHealthRisk)
                {
                    if (chRROnly && IsTabExist("Tacho"))
                    {
                        await SetActiveTab("Tacho");
                    }
                    else if (IsTabExist("Summary"))
                        await SetActiveTab("Summary");
                }

            }
            else if (collect.Status == 1)
            {
                // Status 1 is recording, so Collect is hidden. OK appears only for runs with a
                // duration of 0 or less whose test is outside the listed types. An ECG with
                // duration 0 shows OK; an ECG with duration 300 hides it.
                SetLabelMode(1, GetText("Record"));
                bCollectIsVisible(false);
                if (Test == DTTestType.VitalityTest || Test == DTTestType.HRVHealthRisk || Test == DTTestType.ANS || Test == DTTestType.TrainingAssessment || Test == DTTestType.ArterialVascular || Test == DTTestType.DopplerVascular || Test == DTTestType.ExerciseReserve || Test == DTTestType.BioImpedance || Test == DTTestType.NeuroReaction)
                {
                    bOKIsVisible(false);
                }
                else if (collect.CollectOptions.duration > 0 && Test == DTTestType.ECG)
                {
                    bOKIsVisible(false);
                }
                else if (collect.CollectOptions.duration <= 0)
                {
                     bOKIsVisible(true);
                }
                else
                {
                    bOKIsVisible(false);
                }
                if (Test == DTTestType.HRVBiofeedback || Test == DTTestType.EEG || Test == DTTestType.NeuroReaction)
                {
                }
                else if (Test == DTTestType.ANS)
                {
                    if (chRROnly && IsTabExist("Tacho"))
                        await SetActiveTab("Tacho");
                    else if (IsTabExist("Summary"))
                        await SetActiveTab("Summary");

                    // Automatic blood pressure measuring is switched off through the broker for
                    // these test types once recording starts.
                    if (CUtils != null) CUtils.BPSetAutoMeasure(false);
                }
                else if (Test == DTTestType.TrainingAssessment)
                {
                    if (chRROnly && IsTabExist("Tacho"))
                        await SetActiveTab("Tacho");
                    else if (IsTabExist("Summary"))
                        await SetActiveTab("Summary");
                }
                else if (Test == DTTestType.ExerciseReserve)
                {
                    if (chRROnly && IsTabExist("Tacho"))
                        await SetActiveTab("Tacho");
                    else if (IsTabExist("Summary"))
                        await SetActiveTab("Summary");
                    if (CUtils != null) CUtils.BPSetAutoMeasure(false);

                }
                else if (Test == DTTestType.ArterialVascular)
                {
                    if (IsTabExist("Summary"))
                        await SetActiveTab("Summary");
                    if (CUtils != null) CUtils.BPSetAutoMeasure(false);

                }
                else if (Test == DTTestType.DopplerVascular)
                {
                    if (CUtils != null) CUtils.BPSetAutoMeasure(false);

                }
                else if (Test == DTTestType.BioImpedance)
                {
                    if (CUtils != null) CUtils.BPSetAutoMeasure(false);

                }
                else if (Test == DTTestType.NeuroFeedback)
                {
                    if (IsTabExist("NeuroFeedbackMedia"))
                        await SetActiveTab("NeuroFeedbackMedia");
                    else if (IsTabExist("NeuroReaction"))
                        await SetActiveTab("NeuroReaction");
                }
                else if (Test == DTTestType.HRVStressTest || Test == DTTestType.VitalityTest || Test == DTTestType.HRVHealthRisk)
                {
                    if (chRROnly && IsTabExist("Tacho"))
                        await SetActiveTab("Tacho");
                    else if (IsTabExist("Summary"))
                        await SetActiveTab("Summary");
                }
            }
            else
            {
                // Any other status clears the mode label.
                SetLabelMode(-1, "");

            }
        }

        /// <summary>
        /// When the primary finishes, each secondary still processing (1 or 2) takes over its final
        /// state: 3 and 4 are copied, and anything else becomes 0. The close is then requested
        /// through ToClose1, and ToClose waits for all of them.
        /// </summary>
        protected virtual async Task collect_FinishChanged(object sender, EventArgs e)
        {
            if (collect1 != null && (collect1.processStatus == 1 || collect1.processStatus == 2))
            {
                if (collect != null && collect.processStatus == 3)
                    collect1.processStatus = 3;
                else if (collect != null && collect.processStatus == 4)
                    collect1.processStatus = 4;
                else
                    collect1.processStatus = 0;

            }
            if (collect2 != null && (collect2.processStatus == 1 || collect2.processStatus == 2))
            {
                if (collect != null && collect.processStatus == 3)
                    collect2.processStatus = 3;
                else if (collect != null && collect.processStatus == 4)
                    collect2.processStatus = 4;
                else
                    collect2.processStatus = 0;
            }
            if (collect3 != null && (collect3.processStatus == 1 || collect3.processStatus == 2))
            {
                if (collect != null && collect.processStatus == 3)
                    collect3.processStatus = 3;
                else if (collect != null && collect.processStatus == 4)
                    collect3.processStatus = 4;
                else
                    collect3.processStatus = 0;
            }
            await ToClose1(sender, e);
        }

        /// <summary>
        /// Empty hooks for derived views; InvokeEvent awaits them for the matching codes.
        /// </summary>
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


        protected virtual async ValueTask collect_DataShortChanged(object sender, EventArgs e)
        {
        }
        protected virtual async Task collect_DevicesDataChanged(object sender, EventArgs e)
        {
        }
        protected virtual async Task collect_EventChanged(object sender, EventArgs e)
        {
        }


        protected virtual async ValueTask collect1_DataChanged(object sender, EventArgs e)
        {
        }
        protected virtual async ValueTask collect2_DataChanged(object sender, EventArgs e)
        {
        }

        protected virtual async ValueTask collect3_DataChanged(object sender, EventArgs e)
        {
        }

        protected virtual async ValueTask collect1_DataShortChanged(object sender, EventArgs e)
        {
        }

        protected virtual async ValueTask collect2_DataShortChanged(object sender, EventArgs e)
        {
        }

        protected virtual async ValueTask collect3_DataShortChanged(object sender, EventArgs e)
        {
        }



        protected virtual async Task collect1_EventChanged(object sender, EventArgs e)
        {
        }
        protected virtual async Task collect2_EventChanged(object sender, EventArgs e)
        {
        }
        protected virtual async Task collect3_EventChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Mirror of collect_FinishChanged for collect1. The primary and the other secondaries
        /// still processing take collect1's state if it is 3 or 4, or 0 otherwise, and then a close
        /// is requested. collect2 and collect3 follow the same pattern below.
        /// </summary>
        protected virtual async Task collect1_FinishChanged(object sender, EventArgs e)
        {
            if (collect != null && (collect.processStatus == 1 || collect.processStatus == 2))
            {
                if (collect1 != null && collect1.processStatus == 3)
                    collect.processStatus = 3;
                else if (collect1 != null && collect1.processStatus == 4)
                    collect.processStatus = 4;
                else
                    collect.processStatus = 0;

            }
            if (collect2 != null && (collect2.processStatus == 1 || collect2.processStatus == 2))
            {
                if (collect1 != null && collect1.processStatus == 3)
                    collect2.processStatus = 3;
                else if (collect1 != null && collect1.processStatus == 4)
                    collect2.processStatus = 4;
                else
                    collect2.processStatus = 0;
            }
            if (collect3 != null && (collect3.processStatus == 1 || collect3.processStatus == 2))
            {
                if (collect1 != null && collect1.processStatus == 3)
                    collect3.processStatus = 3;
                else if (collect1 != null && collect1.processStatus == 4)
                    collect3.processStatus = 4;
                else
                    collect3.processStatus = 0;
            }
            await ToClose1(sender, e);
        }

        protected virtual async Task collect2_FinishChanged(object sender, EventArgs e)
        {

            if (collect != null && (collect.processStatus == 1 || collect.processStatus == 2))
            {
                if (collect2 != null && collect2.processStatus == 3)
                    collect.processStatus = 3;
                else if (collect2 != null && collect2.processStatus == 4)
                    collect.processStatus = 4;
                else
                    collect.processStatus = 0;

            }
            if (collect1 != null && (collect1.processStatus == 1 || collect1.processStatus == 2))
            {
                if (collect2 != null && collect2.processStatus == 3)
                    collect1.processStatus = 3;
                else if (collect2 != null && collect2.processStatus == 4)
                    collect1.processStatus = 4;
                else
                    collect1.processStatus = 0;
            }
            if (collect3 != null && (collect3.processStatus == 1 || collect3.processStatus == 2))
            {
                if (collect2 != null && collect2.processStatus == 3)
                    collect3.processStatus = 3;
                else if (collect2 != null && collect2.processStatus == 4)
                    collect3.processStatus = 4;
                else
                    collect3.processStatus = 0;
            }
            await ToClose1(sender, e);
        }

        protected virtual async Task collect3_FinishChanged(object sender, EventArgs e)
        {

            if (collect != null && (collect.processStatus == 1 || collect.processStatus == 2))
            {
                if (collect3 != null && collect3.processStatus == 3)
                    collect.processStatus = 3;
                else if (collect3 != null && collect3.processStatus == 4)
                    collect.processStatus = 4;
                else
                    collect.processStatus = 0;

            }
            if (collect1 != null && (collect1.processStatus == 1 || collect1.processStatus == 2))
            {
                if (collect3 != null && collect3.processStatus == 3)
                    collect1.processStatus = 3;
                else if (collect3 != null && collect3.processStatus == 4)
                    collect1.processStatus = 4;
                else
                    collect1.processStatus = 0;
            }
            if (collect2 != null && (collect2.processStatus == 1 || collect2.processStatus == 2))
            {
                if (collect3 != null && collect3.processStatus == 3)
                    collect2.processStatus = 3;
                else if (collect3 != null && collect3.processStatus == 4)
                    collect2.processStatus = 4;
                else
                    collect2.processStatus = 0;
            }
            await ToClose1(sender, e);
        }
        protected virtual async Task collect1_DeviceChanged(object sender, EventArgs e)
        {
        }

        protected virtual async Task collect1_StatusChanged(object sender, EventArgs e)
        {
        }

        protected virtual async Task collect2_DeviceChanged(object sender, EventArgs e)
        {
        }

        protected virtual async Task collect2_StatusChanged(object sender, EventArgs e)
        {
        }
        protected virtual async Task collect3_DeviceChanged(object sender, EventArgs e)
        {
        }

        protected virtual async Task collect3_StatusChanged(object sender, EventArgs e)
        {
        }

        protected virtual async Task collect_DevicesChanged(object sender, EventArgs e)
        {
            if (collect == null || collect.CollectOptions == null)
                return;
            int count = 0;
            if (collect.Devices != null && collect.Devices.Count > 1)
            {
                for (int index = 0; index < collect.Devices.Count; index++)
                {
                    if (collect.Devices[index] != null)
                    {
                        DTSignal signal1 = collect.Devices[index].S;
                        if (signal1 != null)
                        {
                            if (signal1.patientinfo != null && signal1.measurementinfo != null)
                                count++;
                        }
                    }
                }
            }

            // Multi-device mode follows the collect options, where only the value 1 turns it on.
            if (collect.CollectOptions.IsMultiDeviceMode == 1)
                await SetMultiDeviceMode(true);
            else
                await SetMultiDeviceMode(false);


        }

        protected virtual async Task collect_ActiveDeviceChanged(object sender, EventArgs e)
        {
        }


        protected virtual async Task collect1_DevicesChanged(object sender, EventArgs e)
        {
        }

        protected virtual async Task collect1_ActiveDeviceChanged(object sender, EventArgs e)
        {
        }

        protected virtual async Task collect2_DevicesChanged(object sender, EventArgs e)
        {
        }

        protected virtual async Task collect2_ActiveDeviceChanged(object sender, EventArgs e)
        {
        }

        protected virtual async Task collect3_DevicesChanged(object sender, EventArgs e)
        {
        }

        protected virtual async Task collect3_ActiveDeviceChanged(object sender, EventArgs e)
        {
        }




        /// <summary>
        /// Updating collection signal message.
        /// </summary>
        /// <param name="type">Type of Measurement proces.</param>
        /// <param name="type1">Type of Measurement message.</param>
        /// <param name="curentTime">Proces time in seconds.</param>
        /// <param name="CDevice">Objects with signal and current state data .</param>
        /// <param name="collectOptions">Measurement collect options.</param>
        /// <param name="collect">Measurement collect object.</param>
        /// <param name="collectStatus">Type of Measurement collect Status.</param>
        /// <param name="playSound">Play sound.</param>
        /// <param name="playSoundCommands">Play sound comands.</param>
        /// <returns>DTCollectBroker_GetMessage_Result object.</returns>
        public DTCollectBroker.DTCollectBroker_GetMessage_Result GetMessage1(int type, int type1, int curentTime, DTCDevice CDevice, DTDOCollectOptBase collectOptions, DTCollectBase2 collect, int collectStatus, bool playSound, bool playSoundCommands)
        {
            // Pass-through to the broker's message builder. It returns null when the broker is
            // gone, and the caller checks for that before setting the message label.
            if (CUtils == null)
                return null;
            return CUtils.GetMessage(type, type1, curentTime, CDevice, collectOptions, collect, collectStatus, playSound, playSoundCommands);
        }



        /// <summary>
        /// Looks the sound up through the app context's properties.
        /// </summary>
        public string GetSoundFile(string s)
        {
            return GetAppContext().Properties.GetSound(s);
        }




        /// <summary>
        /// Play sound file by raw resource name.
        /// </summary>
        /// <param name="s">Raw resource name.</param>
        /// <returns>1 when the sound was passed on for playing, -1 when the name is empty.</returns>
        public static int PlayWavResource(string s)
        {
            // Null, empty and a single space are rejected with -1. Any other name is handed to the
            // broker, and 1 is returned.
            if (s == null || s == "" || s == " ")
                return -1;
            DTCollectBroker.PlayWavResource(s);
            return 1;
        }

        /// <summary>
        /// Converts a hex color string to a color.
        /// </summary>
        /// <param name="hexColor">Hex color string.</param>
        /// <returns>DSColor object.</returns>
        public static DSColor HexStringToColor(string hexColor)
        {
            return DSColor.GetColorFromHexa(hexColor);
        }


        /// <summary>
        /// Fills beat marks in ChBits for samples from..to by calling the detector. The bit channel
        /// is first resized to the primary's size with the same offset so that indexes line up. If
        /// the primary is still shorter than to, nothing is detected and a later pass tries again.
        /// An empty or reversed range returns at once.
        /// </summary>
        public void DetectBits(DTCDevice cDevice, int from, int to)
        {
            if (from >= to || cDevice == null || cDevice.ChBits == null || cDevice.ChPrimary == null)
                return;
            if (cDevice.ChPrimary.GetSize(0) != cDevice.ChBits.GetSize(0))
            {
                cDevice.ChBits.data.SetOffset(cDevice.ChPrimary.data.offset);
                cDevice.ChBits.data.offset_enable = cDevice.ChPrimary.data.offset_enable;
                cDevice.ChBits.SetSize((int)cDevice.ChPrimary.GetSize(0));
            }
            if (cDevice.ChPrimary.GetSize(0) < to)
                return;

            DTMainMath.AutoDetectRRfromSignal1(cDevice.ChPrimary, cDevice.ChBits, cDevice.QRSSettings, from, to, 0);

        }


        /// <summary>
        /// Elapsed seconds of the test. For RR-only data, or without a signal or first channel, it
        /// is wall-clock time since startTime, or 0 without one. Otherwise it is the sample
        /// position converted by the first channel's axis and truncated: XStart 0, XStep 0.004 and
        /// 2500 samples give 10.
        /// </summary>
        public double GetTime(DSDateTime startTime, DTCDevice cDevice, double ds)
        {
            if (collect.CollectOptions == null || cDevice == null)
                return 0;
            DTSignal s = cDevice?.S;
            DTChannel ch = (DTChannel)s?.GetChannel(0);
            if (s == null || ch == null || cDevice.chRROnly || ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
            {
                if (startTime == null)
                    return 0;
                return DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - startTime.Ticks);
            }
            else
            {
                return (int)(ch.XStart + ds * ch.XStep);
            }
        }

        public DTCollectTools GetTools()
        {
            return DTCollectTools.G(this);
        }

        #region ActiveCDeviceChanged
        /// <summary>
        /// Event raised when the ActiveCDevice property value changes.
        /// </summary>
        public event EventHandler ActiveCDeviceChanged
        {
            add { onActiveCDevice += value; }
            remove { onActiveCDevice -= value; }
        }

        /// <summary>
        /// Method called when the ActiveCDevice property value is changed.
        /// Raises the ActiveCDeviceChanged event.
        /// </summary>
        /// <param name="e">Event args.</param>
        public virtual async Task OnActiveCDeviceChanged(EventArgs e)
        {
            // Every tab view that is a DTFrCwBase receives the new device before outside listeners
            // are told. A null device is not pushed to the tabs.
            if (ActiveCDevice != null && TabList != null)
                for (int i = 0; i < TabList.Count; i++)
                {
                    DTTabItem tab = TabList[i];
                    if (tab?.ContentView != null)
                    {

                        if (tab?.ContentView is DTFrCwBase)
                            await ((DTFrCwBase)tab.ContentView).SetActiveCDevice(ActiveCDevice);
                    }
                }
            if (onActiveCDevice != null)
                onActiveCDevice(this, e);
        }
        #endregion

        #region CollectChanged
        /// <summary>
        /// Event raised when the Collect property value changes.
        /// </summary>
        public event EventHandler CollectChanged
        {
            add { onCollect += value; }
            remove { onCollect -= value; }
        }

        /// <summary>
        /// Method called when the Collect property value is changed.
        /// Raises the CollectChanged event.
        /// </summary>
        /// <param name="e">Event args.</param>
        public virtual void OnCollectChanged(EventArgs e)
        {
            // Each handler is removed before it is added, so calling this again for the same
            // collect leaves one subscription per event rather than two. Tab views that are
            // DTFrCwBase receive the collect, and CollectChanged is raised even when collect is
            // null.
            if (collect != null)
            {
                collect.ErrorChanged -= new EventHandler(collect_ErrorChanged1);
                collect.StopChanged -= new EventHandler(collect_StopChanged1);
                collect.CancelChanged -= new EventHandler(collect_CancelChanged1);
                collect.ProcessStatusChanged -= new EventHandler(collect_ProcessStatusChanged1);

                collect.DataChanged -= new EventHandler(collect_DataChanged1);
                collect.DataShortChanged -= new EventHandler(collect_DataShortChanged1);

                collect.DevicesDataChanged -= new EventHandler(collect_DevicesDataChanged1);
                collect.EventChanged -= new EventHandler(collect_EventChanged1);

                collect.FinishChanged -= new EventHandler(collect_FinishChanged1);
                collect.DeviceChanged -= new EventHandler(collect_DeviceChanged1);
                collect.StatusChanged -= new EventHandler(collect_StatusChanged1);
                collect.DevicesChanged -= new EventHandler(collect_DevicesChanged1);
                collect.ActiveDeviceChanged -= new EventHandler(collect_ActiveDeviceChanged1);


                collect.ErrorChanged += new EventHandler(collect_ErrorChanged1);
                collect.StopChanged += new EventHandler(collect_StopChanged1);
                collect.CancelChanged += new EventHandler(collect_CancelChanged1);
                collect.ProcessStatusChanged += new EventHandler(collect_ProcessStatusChanged1);


                collect.DataChanged += new EventHandler(collect_DataChanged1);
                collect.EventChanged += new EventHandler(collect_EventChanged1);

                collect.FinishChanged += new EventHandler(collect_FinishChanged1);
                collect.DeviceChanged += new EventHandler(collect_DeviceChanged1);
                collect.StatusChanged += new EventHandler(collect_StatusChanged1);
                collect.DevicesChanged += new EventHandler(collect_DevicesChanged1);
                collect.ActiveDeviceChanged += new EventHandler(collect_ActiveDeviceChanged1);

                if (TabList != null)
                    for (int i = 0; i < TabList.Count; i++)
                    {
                        DTTabItem tab = TabList[i];
                        if (tab?.ContentView != null)
                        {
                            if (tab?.ContentView is DTFrCwBase)
                                ((DTFrCwBase)tab.ContentView).Collect = collect;
                        }
                    }




            }
            if (onCollect != null)
                onCollect(this, e);
        }
        #endregion

        #region Collect1Changed
        /// <summary>
        /// Event raised when the Collect1 property value changes.
        /// </summary>
        public event EventHandler Collect1Changed
        {
            add { onCollect1 += value; }
            remove { onCollect1 -= value; }
        }

        /// <summary>
        /// Method called when the Collect1 property value is changed.
        /// Raises the Collect1Changed event.
        /// </summary>
        /// <param name="e">Event args.</param>
        public virtual void OnCollect1Changed(EventArgs e)
        {
            // Same wiring as OnCollectChanged for the collect1 events handled here. Tab views
            // receive the collect as Collect1, and the same applies to Collect2 and Collect3
            // below.
            if (collect1 != null)
            {
                collect1.DataChanged -= new EventHandler(collect1_DataChanged1);
                collect1.FinishChanged -= new EventHandler(collect1_FinishChanged1);
                collect1.DeviceChanged -= new EventHandler(collect1_DeviceChanged1);
                collect1.StatusChanged -= new EventHandler(collect1_StatusChanged1);

                collect1.DevicesChanged -= new EventHandler(collect1_DevicesChanged1);
                collect1.ActiveDeviceChanged -= new EventHandler(collect1_ActiveDeviceChanged1);

                collect1.DataChanged += new EventHandler(collect1_DataChanged1);
                collect1.FinishChanged += new EventHandler(collect1_FinishChanged1);
                collect1.DeviceChanged += new EventHandler(collect1_DeviceChanged1);
                collect1.StatusChanged += new EventHandler(collect1_StatusChanged1);

                collect1.DevicesChanged += new EventHandler(collect1_DevicesChanged1);
                collect1.ActiveDeviceChanged += new EventHandler(collect1_ActiveDeviceChanged1);

                if (TabList != null)
                    for (int i = 0; i < TabList.Count; i++)
                    {
                        DTTabItem tab = TabList[i];
                        if (tab?.ContentView != null)

                            if (tab?.ContentView is DTFrCwBase)
                                ((DTFrCwBase)tab.ContentView).Collect1 = collect1;
                    }

            }
            if (onCollect1 != null)
                onCollect1(this, e);
        }
        #endregion

        #region Collect2Changed
        /// <summary>
        /// Event raised when the Collect2 property value changes.
        /// </summary>
        public event EventHandler Collect2Changed
        {
            add { onCollect2 += value; }
            remove { onCollect2 -= value; }
        }

        /// <summary>
        /// Method called when the Collect2 property value is changed.
        /// Raises the Collect2Changed event.
        /// </summary>
        /// <param name="e">Event args.</param>
        public virtual void OnCollect2Changed(EventArgs e)
        {
            if (collect2 != null)
            {
                collect2.DataChanged -= new EventHandler(collect2_DataChanged1);
                collect2.FinishChanged -= new EventHandler(collect2_FinishChanged1);
                collect2.DeviceChanged -= new EventHandler(collect2_DeviceChanged1);
                collect2.StatusChanged -= new EventHandler(collect2_StatusChanged1);

                collect2.DevicesChanged -= new EventHandler(collect2_DevicesChanged1);
                collect2.ActiveDeviceChanged -= new EventHandler(collect2_ActiveDeviceChanged1);

                collect2.DataChanged += new EventHandler(collect2_DataChanged1);
                collect2.FinishChanged += new EventHandler(collect2_FinishChanged1);
                collect2.DeviceChanged += new EventHandler(collect2_DeviceChanged1);
                collect2.StatusChanged += new EventHandler(collect2_StatusChanged1);

                collect2.DevicesChanged += new EventHandler(collect2_DevicesChanged1);
                collect2.ActiveDeviceChanged += new EventHandler(collect2_ActiveDeviceChanged1);

                if (TabList != null)
                    for (int i = 0; i < TabList.Count; i++)
                    {
                        DTTabItem tab = TabList[i];
                        if (tab?.ContentView != null)

                            if (tab?.ContentView is DTFrCwBase)
                                ((DTFrCwBase)tab.ContentView).Collect2 = collect2;
                    }

            }
            if (onCollect2 != null)
                onCollect2(this, e);
        }
        #endregion

        #region Collect3Changed
        /// <summary>
        /// Event raised when the Collect3 property value changes.
        /// </summary>
        public event EventHandler Collect3Changed
        {
            add { onCollect3 += value; }
            remove { onCollect3 -= value; }
        }

        /// <summary>
        /// Method called when the Collect3 property value is changed.
        /// Raises the Collect3Changed event.
        /// </summary>
        /// <param name="e">Event args.</param>
        public virtual void OnCollect3Changed(EventArgs e)
        {
            if (collect3 != null)
            {
                collect3.DataChanged -= new EventHandler(collect3_DataChanged1);
                collect3.FinishChanged -= new EventHandler(collect3_FinishChanged1);
                collect3.DeviceChanged -= new EventHandler(collect3_DeviceChanged1);
                collect3.StatusChanged -= new EventHandler(collect3_StatusChanged1);

                collect3.DevicesChanged -= new EventHandler(collect3_DevicesChanged1);
                collect3.ActiveDeviceChanged -= new EventHandler(collect3_ActiveDeviceChanged1);

                collect3.DataChanged += new EventHandler(collect3_DataChanged1);
                collect3.FinishChanged += new EventHandler(collect3_FinishChanged1);
                collect3.DeviceChanged += new EventHandler(collect3_DeviceChanged1);
                collect3.StatusChanged += new EventHandler(collect3_StatusChanged1);

                collect3.DevicesChanged += new EventHandler(collect3_DevicesChanged1);
                collect3.ActiveDeviceChanged += new EventHandler(collect3_ActiveDeviceChanged1);

                if (TabList != null)
                    for (int i = 0; i < TabList.Count; i++)
                    {
                        DTTabItem tab = TabList[i];
                        if (tab?.ContentView != null)

                            if (tab?.ContentView is DTFrCwBase)
                                ((DTFrCwBase)tab.ContentView).Collect3 = collect3;
                    }

            }
            if (onCollect3 != null)
                onCollect3(this, e);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Property of the Control object.
        /// </summary>
        public DTCDevice CDevice
        {
            // Prefers this view's own device state and falls back to the broker's active device
            // when none is set, so label and timer code still find a device.
            get { if (activeCDevice == null && CUtils != null) return CUtils.ActiveCDevice; else return ActiveCDevice; }
        }

        public DTCDevice ActiveCDevice
        {
            get { return activeCDevice; }
        }


        /// <summary>
        /// The broker always receives the value, even when it is unchanged. Tabs and listeners are
        /// notified only on a real change.
        /// </summary>
        public async Task SetActiveCDevice(DTCDevice value)
        {
            if (CUtils != null)
                CUtils.SetActiveCDevice(value);
            if (activeCDevice != value)
            {
                activeCDevice = value;
                await OnActiveCDeviceChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Property of the Control object.
        /// </summary>
        public DTCollectBase2 Collect
        {
            get { return collect; }
            set
            {
                // The broker is updated on every assignment. Handler wiring and CollectChanged
                // happen only when the reference changes, and Collect1 to Collect3 follow the same
                // rule.
                if (CUtils != null)
                    CUtils.Collect = value;
                if (collect != value)
                {
                    collect = value;
                    OnCollectChanged(EventArgs.Empty);
                }
            }
        }

        public DTCollectBase2 Collect1
        {
            get { return collect1; }
            set
            {
                if (CUtils != null)
                    CUtils.Collect1 = value;
                if (collect1 != value)
                {
                    collect1 = value;
                    OnCollect1Changed(EventArgs.Empty);
                }
            }
        }
        public DTCollectBase2 Collect2
        {
            get { return collect2; }
            set
            {
                if (CUtils != null)
                    CUtils.Collect2 = value;
                if (collect2 != value)
                {
                    collect2 = value;
                    OnCollect2Changed(EventArgs.Empty);
                }
            }
        }
        public DTCollectBase2 Collect3
        {
            get { return collect3; }
            set
            {
                if (CUtils != null)
                    CUtils.Collect3 = value;
                if (collect3 != value)
                {
                    collect3 = value;
                    OnCollect3Changed(EventArgs.Empty);
                }
            }
        }

        #endregion



        public virtual async void timerLoop_Elapsed1(object sender, object e)
        {
            await timerLoop_Elapsed(sender, e);
        }
        /// <summary>
        /// Drains the event queue on each tick. For the event at i, every queued entry with the
        /// same code, itself included, is removed and the handler runs once, so ten queued
        /// DataChanged events become one call. i steps back to fill the gap left by the removal.
        /// After 31 calls the drain stops until the next tick.
        /// </summary>
        public virtual async ValueTask timerLoop_Elapsed(object sender, object e)
        {
            try
            {
                if (invokeEvents != null && invokeEvents.Count > 0)
                {
                    DSProcEventArgs dT1 = null;
                    DSProcEventArgs dT2 = null;
                    int kk = 0;
                    for (int i = 0; i < invokeEvents?.Count; i++)
                    {
                        dT1 = (DSProcEventArgs)invokeEvents?[i];
                        if (dT1 != null)
                        {

                            int eventCode = dT1.EventCode;
                            if (eventCode > 0)
                            {
                                // The inner scan starts at 0 and steps back after each removal, so
                                // adjacent duplicates are not skipped.
                                for (int j = 0; j < invokeEvents?.Count; j++)
                                {
                                    dT2 = (DSProcEventArgs)invokeEvents?[j];
                                    if (dT2 != null)
                                    {
                                        if (dT2.EventCode == eventCode)
                                        {
                                            try
                                            {
                                                invokeEvents?.RemoveAt(j);
                                            }
                                            catch { }
                                            j--;
                                        }
                                    }
                                }
                                i--;
                                await InvokeEvent(this, (DTFrCollectFrameEventCode)dT1.EventCode, dT1.Sender, dT1.EventArgs);
                                kk++;
                                if (kk > 30)
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // With the queue empty, a primary that has sent no data for over 10 seconds
                    // still gets a refresh pass. The heart rate is cleared so that the beeps stop.
                    if (collect_DataChanged_Last > 0 && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last) > 10)
                    {
                        await collect_DataChanged(this, EventArgs.Empty);
                        collect_DataChanged_Last = DSDateTime.NowTicks();
                        if (CDevice != null)
                        {
                            CDevice.LastHeartRateTime = 0;
                            CDevice.LastHeartRate = 0;
                        }
                    }
                }
            }
            catch (Exception E)
            {
                DTUtilsStatic.SendExceptionError("DTFrCollectFrameBase.timerLoop_Elapsed()", "", E, 1);
            }
            // A close requested by toClose = 1 is also carried out here after the queue work, with
            // the beep timer stopped first.
            if (toClose == 1 && toCloseInProcess != 1)
            {
                if (timerHeartRateBeep != null)
                {
                    timerHeartRateBeep.Stop();
                    timerHeartRateBeep = null;
                }
                await ToClose(sender, EventArgs.Empty);
                return;
            }
        }



        #region SetInvokeEvents

        /// <summary>
        /// Routes an event by type. Type 0 calls InvokeEvent directly and returns its result. Type
        /// 1 schedules a type 0 call on the UI thread and returns 0. Types 2 and 3 do the same
        /// behind a pending guard. Returns -4 when events are disabled.
        /// </summary>
        public async ValueTask<int> InvokeEventAdd(DTFrCollectFrameEventCode eventCode, object sender, EventArgs e, int type)
        {
            if (!EnableEvents)
                return -4;
            bool repeat = false;
            if (type == 2 || (!repeat && type == 3))
            {
                // The guard is kept per event code. If a dispatch for this code is pending and
                // began less than 10 seconds ago, the call returns -3; an older pending count is
                // reset to 0 before counting again. A DataChanged at 0 s schedules a dispatch, a
                // second one at 0.5 s returns -3, and the count drops back once the first
                // finishes.
                string ev_key_Status = ((int)eventCode).ToString() + "_Status";
                string ev_key_LastStart = ((int)eventCode).ToString() + "_LastStart";
                if (EventStatus?[ev_key_Status] > 0)
                {
                    if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - EventStatus[ev_key_LastStart]) > 10)
                        EventStatus[ev_key_Status] = 0;
                    else
                        return -3;
                }
                if (EventStatus == null)
                    EventStatus = new DSHashtableLong();
                EventStatus[ev_key_Status] = EventStatus[ev_key_Status] + 1;
                EventStatus[ev_key_LastStart] = DSDateTime.NowTicks();
                // The pending count is lowered after the UI-thread call completes, which lets the
                // next event with this code through.
                DSAsyncHelper.RunOnUIThread(async () =>
                {
                    await InvokeEventAdd(eventCode, sender, e, 0);
                    if (EventStatus?[ev_key_Status] > 0)
                        EventStatus[ev_key_Status] = EventStatus[ev_key_Status] - 1;
                }, this);
                return 0;
            }
            else if (type == 1)
            {
                DSAsyncHelper.RunOnUIThread(async () =>
                {
                    await InvokeEventAdd(eventCode, sender, e, 0);
                }, this);
                return 0;
            }
            else if (type == 3)
            {
                if (invokeEvents == null)
                    invokeEvents = new DSArrayList();
                invokeEvents.Add(new DSProcEventArgs((int)eventCode, sender, e));
                return 0;
            }

            return await InvokeEvent(this, eventCode, sender, e);
        }

        /// <summary>
        /// Maps each event code to its handler on co and awaits it. It returns 1 when the event is
        /// handled and -2 when a handler throws, after reporting the error. An unlisted code
        /// returns -1 unless a stale-data refresh is due.
        /// </summary>
        protected virtual async ValueTask<int> InvokeEvent(DTFrCollectFrameBase co, DTFrCollectFrameEventCode eventCode, object sender, EventArgs e)
        {
            try
            {
                switch (eventCode)
                {
                    case DTFrCollectFrameEventCode.collect_ErrorChanged:
                        await co.collect_ErrorChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect_StopChanged:
                        await co.collect_StopChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect_CancelChanged:
                        await co.collect_CancelChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect_ProcessStatusChanged:
                        await co.collect_ProcessStatusChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect_FinishChanged:
                        await co.collect_FinishChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect_DeviceChanged:
                        await co.collect_DeviceChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect_StatusChanged:
                        await co.collect_StatusChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect_DevicesChanged:
                        await co.collect_DevicesChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect_ActiveDeviceChanged:
                        await co.collect_ActiveDeviceChanged(sender, e);
                        break;

                    case DTFrCollectFrameEventCode.collect1_FinishChanged:
                        await co.collect1_FinishChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect1_DeviceChanged:
                        await co.collect1_DeviceChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect1_StatusChanged:
                        await co.collect1_StatusChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect1_DevicesChanged:
                        await co.collect1_DevicesChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect1_ActiveDeviceChanged:
                        await co.collect1_ActiveDeviceChanged(sender, e);
                        break;

                    case DTFrCollectFrameEventCode.collect2_FinishChanged:
                        await co.collect2_FinishChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect2_DeviceChanged:
                        await co.collect2_DeviceChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect2_StatusChanged:
                        await co.collect2_StatusChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect2_DevicesChanged:
                        await co.collect2_DevicesChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect2_ActiveDeviceChanged:
                        await co.collect2_ActiveDeviceChanged(sender, e);
                        break;

                    case DTFrCollectFrameEventCode.collect3_FinishChanged:
                        await co.collect3_FinishChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect3_DeviceChanged:
                        await co.collect3_DeviceChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect3_StatusChanged:
                        await co.collect3_StatusChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect3_DevicesChanged:
                        await co.collect3_DevicesChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect3_ActiveDeviceChanged:
                        await co.collect3_ActiveDeviceChanged(sender, e);
                        break;



                    case DTFrCollectFrameEventCode.collect_DataChanged:
                        if (co.EnableDataChanged && co.EnableDataChangedEvent)
                            await co.collect_DataChanged(sender, e);
                        // The last-data stamp is updated even while data handling is paused. The
                        // 10-second refresh therefore counts from the last event received, not the
                        // last one processed.
                        co.collect_DataChanged_Last = DSDateTime.NowTicks();
                        break;

                    case DTFrCollectFrameEventCode.collect1_DataChanged:
                        if (co.EnableDataChanged && co.EnableDataChangedEvent)
                            await co.collect1_DataChanged(sender, e);
                        break;

                    case DTFrCollectFrameEventCode.collect2_DataChanged:
                        if (co.EnableDataChanged && co.EnableDataChangedEvent)
                            await co.collect2_DataChanged(sender, e);
                        break;

                    case DTFrCollectFrameEventCode.collect3_DataChanged:
                        if (co.EnableDataChanged && co.EnableDataChangedEvent)
                            await co.collect3_DataChanged(sender, e);
                        break;

                    case DTFrCollectFrameEventCode.collect_DataShortChanged:
                        if (co.EnableDataChanged && co.EnableDataChangedEvent && co.EnableDataShortChangedEvent)
                            await co.collect_DataShortChanged(sender, e);
                        break;

                    case DTFrCollectFrameEventCode.collect1_DataShortChanged:
                        if (co.EnableDataChanged && co.EnableDataChangedEvent && co.EnableDataShortChangedEvent)
                            await co.collect1_DataShortChanged(sender, e);
                        break;

                    case DTFrCollectFrameEventCode.collect2_DataShortChanged:
                        if (co.EnableDataChanged && co.EnableDataChangedEvent && co.EnableDataShortChangedEvent)
                            await co.collect2_DataShortChanged(sender, e);
                        break;

                    case DTFrCollectFrameEventCode.collect3_DataShortChanged:
                        if (co.EnableDataChanged && co.EnableDataChangedEvent && co.EnableDataShortChangedEvent)
                            await co.collect3_DataShortChanged(sender, e);
                        break;




                    case DTFrCollectFrameEventCode.collect_DevicesDataChanged:
                        if (co.EnableDataChanged && co.EnableDataChangedEvent && co.EnableDevicesDataChangedEvent)
                            await co.collect_DevicesDataChanged(sender, e);
                        break;
                    // The secondary DevicesDataChanged codes are accepted and return 1 without
                    // calling anything.
                    case DTFrCollectFrameEventCode.collect1_DevicesDataChanged:
                        break;
                    case DTFrCollectFrameEventCode.collect2_DevicesDataChanged:
                        break;
                    case DTFrCollectFrameEventCode.collect3_DevicesDataChanged:
                        break;
                    case DTFrCollectFrameEventCode.collect_EventChanged:
                        await co.collect_EventChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect1_EventChanged:
                        await co.collect1_EventChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect2_EventChanged:
                        await co.collect2_EventChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.collect3_EventChanged:
                        await co.collect3_EventChanged(sender, e);
                        break;
                    case DTFrCollectFrameEventCode.ToClose:
                        await co.ToClose(sender, e);
                        break;
                    default:
                        // Unlisted codes trigger the same stale-data refresh as timerLoop_Elapsed
                        // when more than 10 seconds have passed since the last primary data event.
                        if (co.collect_DataChanged_Last > 0 && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - co.collect_DataChanged_Last) > 10)
                        {
                            await co.collect_DataChanged(sender, e);
                            co.collect_DataChanged_Last = DSDateTime.NowTicks();
                            if (co.CDevice != null)
                            {
                                co.CDevice.LastHeartRateTime = 0;
                                co.CDevice.LastHeartRate = 0;
                            }
                        }
                        else
                        {
                            return -1;
                        }
                        break;
                }
                return 1;
            }
            catch (Exception E)
            {
                DTUtilsStatic.SendExceptionError("DTFrCollectFrameBase.InvokeEvent(" + eventCode.ToString() + ")", "", E, 1);
                return -2;
            }
        }
        #endregion
    }




}
