/*
 * A Xamarin.Forms content page that runs a numbered lifecycle. Construction builds content and
 * fires the creating and created hooks. Each Appearing starts and resumes the page, and
 * DSApplication's modal events open it, close it and may destroy it. Virtual hooks such as
 * OnCreating, OnLoad, OnStart, OnClosing and OnDestroy are the extension points, and the matching
 * public events are raised after some of them. Context is resolved first from a stored session
 * context and then from the page itself. The page also keeps a nesting counter for a busy
 * indicator and maps desktop-style properties such as Size, BackColor, Text and Enabled onto the
 * Xamarin properties.
 */
using System;
using System.ComponentModel;
using GALRALIX.Lib.IO;
using GALRALIX.Lib.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace GALRALIX.Lib.Ctrl
{
    public class DSPage: ContentPage, IDSUIContext, IDSContext
    {
        #region ---------------------- Attributes

        /// <summary>
        /// Backing field of DialogResult. It is public, so callers may also write it directly.
        /// </summary>
        public DSDialogBoxResult dialogResult;

        /// <summary>
        /// Holds the session context derived from the value passed to SetDSContext, not that value
        /// itself.
        /// </summary>
        protected IDSContext ds_context;

        public bool IsDestroyed;
        /// <summary>
        /// Values set in this class: 1 while InitComponent runs, then 2 after it; 3 and 4 around
        /// OnCreated; 5 and 6 around the first OnLoad; 7 and 8 around OnStart/OnResume; 11 and 12
        /// around OnDestroy.
        /// </summary>
        public int LifecycleStatus;

        public bool EnableSystemDraw = true;

        /// <summary>
        /// Compared with 0 in OnNavigatedFrom. Any other value, null included (a lifted comparison
        /// with null is not equal), makes the page destroy itself after it closes.
        /// </summary>
        public int? IsDestroyOnUnload = DSControl.IsDestroyOnUnloadDefault;

        private DSCtrlManager dsCtrlManager;

        private EventHandler onCtrlManager;

        private EventHandler onCreated;
        private EventHandler onCreating;
        private EventHandler onLoad;
        private EventHandler onUnLoad;
        private EventHandler onOpened;
        private EventHandler onClosed;
        private EventHandler onPaint;
        private EventHandler onResize;
        private EventHandler onContentBuild;

        public bool CustomLifecycleEvents;

        public static bool DisableLoadEvent = false;

        /// <summary>
        /// Checked against DSBlockingBack in OnBackButtonPressed. Any value greater than
        /// DSBlockingBack.No makes the page consume the back press.
        /// </summary>
        public int BlockBackButton; // 0= Not Block, 1= Block with no event, 2= Block with confirmation, 3= Block with event
        
        #endregion
        
        #region ---------------------- Constructor

        /// <summary>
        /// InitComponent runs inside the base-class constructor path, so an override of OnCreating
        /// or OnContentBuild in a subclass runs before that subclass's own constructor body and
        /// field setup.
        /// </summary>
        public DSPage(IDSContext contx):base()
        {
            this.dsCtrlManager = GetDefaultCtrlManager();
            SetDSContext(contx);

            InitComponent();
            InitComponentEnx();
        }

        public DSPage(): base()
        {
            this.dsCtrlManager = GetDefaultCtrlManager();

            InitComponent();
            InitComponentEnx();
        }

        /// <summary>
        /// This overload sets no context, so GetDSContext returns null until SetDSContext is
        /// called.
        /// </summary>
        public DSPage(DSCtrlManager cm): base()
        {
            this.dsCtrlManager = cm;

            InitComponent();
            InitComponentEnx();
        }

        /// <summary>
        /// The finalizer reaches Dispose(true), which only disposes child views when
        /// DSAsyncHelper.IsUIThread reports the UI thread.
        /// </summary>
        ~DSPage()
        {
            this.Dispose();
        }

        #endregion 

        #region ---------------------- Variables Set/Unset/Get
        
        public DSCtrlManager GetDefaultCtrlManager()
        {
            return DSCtrlManager.G(GetDSContext());
        }
        
        /// <summary>
        /// Falls back to the session context when no UI context can be resolved for the page.
        /// </summary>
        public virtual IDSContext UIC
        {
            get
            {
                IDSContext ctx = GetDSUIContext();
                if (ctx == null)
                {
                    ctx = GetDSSessionContext();
                }
                return ctx;
            }
        }
        
        public virtual IDSUIContext UICo
        {
            get
            {
                return GetDSUIContext();
            }
        }
        
        public virtual IDSSessionContext DSC
        {
            get
            {
                return GetDSSessionContext();
            }
        }

        /// <summary>
        /// Passing null clears the stored context, and later lookups then resolve from the page
        /// itself.
        /// </summary>
        public virtual void SetDSContext(IDSContext c)
        {
            this.ds_context = c == null ? null : ((DSUIContextHelper.GetDSSessionContext(c)));
        }
        
        public virtual IDSContext GetDSContext()
        {
            return this.ds_context;
        }
        
        public virtual IDSUIContext GetDSUIContext()
        {
            return DSUIContextHelper.GetDSUIContext(this);
        }

        /// <summary>
        /// Prefers the context reachable from the stored ds_context and falls back to resolving
        /// from this page. GetDSAppContext below follows the same order.
        /// </summary>
        public virtual IDSSessionContext GetDSSessionContext()
        {
            IDSSessionContext ct = DSUIContextHelper.GetDSSessionContext(this.ds_context);
            if (ct != null)
            {
                return ct;
            }
            else
            {
                return DSUIContextHelper.GetDSSessionContext(this);
            }
         }

        public virtual IDSAppContext GetDSAppContext()
        {
            IDSAppContext ct = DSUIContextHelper.GetDSAppContext(this.ds_context);
            if (ct != null)
            {
                return ct;
            }
            else
            {
                return DSUIContextHelper.GetDSAppContext(this);
            }
        }

        #endregion

        #region ---------------------- Dispose Management

        protected virtual void Dispose(bool disposing)
        {
            // Child disposal touches views, so it is only attempted on the UI thread. The field
            // clearing below runs on any thread.
            if (DSAsyncHelper.IsUIThread(this))
            {
                DSUIHelper.DisposeChildrens(this, disposing);
            }
            
            // Once this runs, CtrlManager is null, so GetControlTemplate returns null afterwards.
            this.ds_context = null;
            this.dsCtrlManager = null;

            // Nulling these backing delegates drops every subscriber added through the public
            // events, and the lifecycle's own OnCreating/OnCreated wiring is dropped as well.
            this.onPaint = null;
            this.onResize = null;

            this.onCreated = null;
            this.onCreating = null;
            this.onOpened = null;
            this.onClosed = null;

            this.onLoad = null;
            this.onUnLoad = null;

            this.onContentBuild = null;
        }

        public virtual void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region ---------------------- Event/Scope Management

        /// <summary>
        /// Returns the page's Content view, or null when no content has been set yet.
        /// </summary>
        protected virtual View GetDrawingUIElement()
        {
            if (base.Content != null && base.Content != null)
            {
                return base.Content;
            }
            return null;
        }

        async void OnLayoutUpdated(object sender, EventArgs e)
        {
        }

        public virtual async ValueTask OnPaintBackground(DSPaintEventArgs e)
        {
            
        }

        /// <summary>
        /// The base implementation only paints the background. Overrides that call base keep that
        /// step.
        /// </summary>
        public virtual async ValueTask OnPaint(DSPaintEventArgs e)
        {
            await OnPaintBackground(e);
        }

        /// <summary>
        /// The clip rectangle is ignored here. This base version always re-lays-out all children.
        /// </summary>
        public virtual void Invalidate(DSRectangle clipRectangle)
        {
            base.UpdateChildrenLayout();
        }

        public virtual void Invalidate()
        {
            this.Invalidate(DSRectangle.Empty);
        }

        /// <summary>
        /// The bool argument has no effect and behaves like the parameterless overload.
        /// </summary>
        public virtual void Invalidate(bool bbb)
        {
            this.Invalidate(DSRectangle.Empty);
        }

        async void OnSizeChanged(object sender, EventArgs e)
        {
            await OnResize(EventArgs.Empty);
        }
        
        /// <summary>
        /// Each size allocation raises ResizeEvent but does not call the OnResize hook.
        /// InvalidateSize calls both.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            OnResizeEvent(EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing while the page is hidden. Otherwise it runs the OnResize hook first and
        /// then raises ResizeEvent.
        /// </summary>
        public virtual async ValueTask InvalidateSize()
        {
            if (this.IsVisible)
            {
                await OnResize(EventArgs.Empty);
                OnResizeEvent(EventArgs.Empty);
            }
        }

        public virtual void InvalidateLayout()
        {
            if (base.IsVisible)
            {
                base.InvalidateMeasure();
            }
        }

        public virtual async ValueTask OnResize(EventArgs e)
        {

        }
        
        /// <summary>
        /// Runs from every constructor. It sets status 1, fires creating at once, queues created on
        /// the UI thread, sets status 2 and hooks Appearing for the later load stages.
        /// </summary>
        public virtual void InitComponent()
        {
            this.IsDestroyed = false;
            this.LifecycleStatus = 1;
            
            // These add the private (object, EventArgs) handlers, which forward to the virtual
            // ValueTask overloads of the same name.
            this.onCreating += this.OnCreating;
            this.onCreated += this.OnCreated;

            // Creating runs synchronously inside the constructor. Its handler is async void, so
            // only the part before its first incomplete await finishes before construction
            // continues.
            if ( this.onCreating != null)
            {
                this.onCreating(this, EventArgs.Empty);
            }

            if ( this.onCreated != null)
            {
                // Created is deferred through DSAsyncHelper.RunOnUIThread. The delegate is checked
                // again inside because Dispose may have nulled it by the time the callback runs.
                DSAsyncHelper.RunOnUIThread(() =>
                {
                    if (this.onCreated != null)
                    {
                        this.onCreated(this, EventArgs.Empty);
                    }
                }, this);
            }

            // Set straight away, so status can read 2 before the queued created handler moves it
            // to 3 and 4.
            this.LifecycleStatus = 2;

            // Every Appearing goes through OnLoading, which handles both the first load and later
            // re-appearances.
            base.Appearing += this.OnLoading;
        }

        public virtual void InitComponentEnx()
        {
            // The template is cast with a direct cast, so a template that is not a DSPage throws
            // InvalidCastException, while null is passed through.
            InitComponentEnx((DSPage) this.GetControlTemplate());
        }

        public virtual void InitComponentEnx(DSPage dsC)
        {
            
        }

        /// <summary>
        /// Returns null when no control manager is set. Otherwise it asks the manager for the
        /// "DSPage" template.
        /// </summary>
        public virtual object GetControlTemplate()
        {
            if (this.CtrlManager == null)
            {
                return null;
            }
            return this.CtrlManager.GetControlTemplate("DSPage");
        }

        public virtual async ValueTask OnCreating(EventArgs e)
        {

        }

        public virtual async ValueTask OnCreated(EventArgs e)
        {

        }

        public virtual async ValueTask OnLoad(EventArgs e)
        {

        }

        public virtual async ValueTask OnStart(EventArgs e)
        {

        }

        public virtual async ValueTask OnResume(EventArgs e)
        {

        }

        public virtual async Task OnOpened(EventArgs e)
        {

        }

        /// <summary>
        /// Consulted by OnNavigatingFrom for modal pops and by back-button mode Yes3.
        /// </summary>
        public virtual async Task<bool> OnClosing(EventArgs e)
        {
            return false; // Returning 'true' will block closing
        }

        public virtual async Task OnClosed(EventArgs e)
        {

        }

        public virtual async ValueTask OnPause(EventArgs e)
        {

        }

        public virtual async ValueTask OnStop(EventArgs e)
        {
            
        }

        /// <summary>
        /// Marks the page destroyed and disposes it. Status 11 is set before disposal and 12 after,
        /// so 11 means disposal is in progress.
        /// </summary>
        public virtual async ValueTask OnDestroy(EventArgs e)
        {
            this.LifecycleStatus = 11;

            this.IsDestroyed = true;
            this.Dispose();

            this.LifecycleStatus = 12;
        }
        
        /// <summary>
        /// The subclass content hook finishes before ContentBuildEvent is raised, so handlers see
        /// the built content.
        /// </summary>
        public virtual async ValueTask OnContentBuildBase()
        {
            await OnContentBuild();

            // Call the preparing event
            this.OnContentBuildEvent(EventArgs.Empty);
        }

        public virtual async ValueTask OnContentBuild()
        {

        }

        #endregion

        #region ------------------------ Events OnLoaded/OnPainting etc.. 

        /// <summary>
        /// Clears IsDestroyed before the hooks, so a page rebuilt after destruction is treated as
        /// live again.
        /// </summary>
        private async void OnCreating(object sender, EventArgs e)
        {
            this.IsDestroyed = false;

            await OnCreating(e);

            // ---------------- Build the control content
            await OnContentBuildBase();
        }

        private async void OnCreated(object sender, EventArgs e)
        {
            // Moves status to 3 only if it is below 3 or at 9 and above. Status 2 becomes 3,
            // status 11 (after a destroy) resets to 3, and status 5 from an earlier load stays 5.
            if (this.LifecycleStatus < 3 || this.LifecycleStatus >= 9)
            {
                this.LifecycleStatus = 3;
            }

            await OnCreated(e);

            if (this.LifecycleStatus < 4 || this.LifecycleStatus >= 9)
            {
                this.LifecycleStatus = 4;
            }
        }

        /// <summary>
        /// Only the first appearance runs OnLoad. Later appearances skip straight to OnLoaded,
        /// which runs start, resume and open again.
        /// </summary>
        private async void OnLoading(object sender, EventArgs e)
        {
            #region ----- First Load Event Manager

            this.IsDestroyed = false;

            // The first appearance loads the page (status 5, then 6) before it starts.
            if (this.LifecycleStatus < 5)
            {
                this.LifecycleStatus = 5;
                await OnLoad(EventArgs.Empty);
                this.LifecycleStatus = 6;
            }

            await OnLoaded(sender, e);

            #endregion
        }

        /// <summary>
        /// Order per appearance: status 7, OnStart, LoadEvent, OnResume, status 8, OnOpened.
        /// LoadEvent therefore fires on every appearance, not only the first.
        /// </summary>
        private async ValueTask OnLoaded(object sender, EventArgs e)
        {
            this.IsDestroyed = false;
            this.LifecycleStatus = 7;

            await OnStart(EventArgs.Empty);
            this.OnLoadEvent(EventArgs.Empty);

            await OnResume(EventArgs.Empty);
            this.LifecycleStatus = 8;

            // Call the opened event
            await OnOpened(EventArgs.Empty);
        }

        public virtual async Task OnNavigatingTo(EventArgs e)
        {
            
        }

        /// <summary>
        /// Raises OpenedEvent. The OnOpened hook run from OnLoaded does not raise it.
        /// </summary>
        public virtual async Task OnNavigatedTo(EventArgs e)
        {
            this.OnOpenedEvent(EventArgs.Empty);
        }
        
        /// <summary>
        /// A true result from OnClosing sets Cancel on the popping args so that the modal pop is
        /// abandoned.
        /// </summary>
        public virtual async Task OnNavigatingFrom(ModalPoppingEventArgs e)
        {
            // --- only for modal
            if(await OnClosing(new CancelEventArgs()))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs OnClosed, raises ClosedEvent and then destroys the page unless IsDestroyOnUnload is
        /// 0. The IsDestroyed check keeps OnDestroy from running twice.
        /// </summary>
        public virtual async Task OnNavigatedFrom(EventArgs e)
        {
            await OnClosed(EventArgs.Empty);
            this.OnClosedEvent(EventArgs.Empty);

            if (IsDestroyOnUnload != 0)  // Not (IsDestroyOnUnload == 0)
            {
                if (this.IsDestroyed == false)
                {
                    await this.OnDestroy(EventArgs.Empty);
                }
            }
        }

        #region ------------------------ Back button management

        /// <summary>
        /// Returning true tells Xamarin the press was handled, so the platform does not navigate
        /// back. Yes1 just swallows the press. Yes2 asks for confirmation and Yes3 asks OnClosing.
        /// Both of these run later on the UI thread after true has already been returned. Any other
        /// value above No also returns true, without any action.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BlockBackButton > (int)DSBlockingBack.No)
            {
                if (BlockBackButton == (int)DSBlockingBack.Yes1)
                {
                    return true;
                }
                else if (BlockBackButton == (int)DSBlockingBack.Yes2)
                {
                    DSAsyncHelper.RunOnUIThread(async () =>
                    {
                        // The prompt and caption are passed through DSUIHelper.GetI18nText with
                        // the session context, and either OK or Yes counts as consent.
                        DSDialogBoxResult res = await DSMessageBox.Show(this, DSUIHelper.GetI18nText(DSC, "Do you really want to Quit?"), DSUIHelper.GetI18nText(DSC, "Warning"), DSDialogBoxButtons.YesNo);
                        if (res == DSDialogBoxResult.OK ||
                            res == DSDialogBoxResult.Yes)
                        {
                            await Close();
                        }
                    }, this);
                }
                else if (BlockBackButton == (int)DSBlockingBack.Yes3)
                {
                    DSAsyncHelper.RunOnUIThread(async () =>
                    {
                        if (await OnClosing(new CancelEventArgs()))
                        {
                            return;
                        }
                        else
                        {
                            await Close();
                        }
                    }, this);
                }                
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #endregion

        #region ---------------------- Control Management

        /// <summary>
        /// Pops the navigation stack that DSUIHelper.GetNavigation returns for this page, using a
        /// non-modal PopAsync.
        /// </summary>
        public virtual async Task Close()
        {
            await DSUIHelper.GetNavigation((IDSUIContext)this).PopAsync();
        }

        /// <summary>
        /// With no context given, the page pushes itself onto the navigation stack of its own UI
        /// context.
        /// </summary>
        public virtual async Task Show(IDSUIContext context, string title = null)
        {
            if (context == null)
            {
                context = GetDSUIContext();
            }
            await DSUIHelper.GetNavigation(context).PushAsync(this);
        }

        /// <summary>
        /// Nesting counters for the busy indicator. Each enable adds one, each disable subtracts
        /// one, and they never drop below zero.
        /// </summary>
        int progressBarGlobalVisibleCount = 0;
        int progressBarLocalVisibleCount = 0;
        bool progressBarDisableUI = false;


        /// <summary>
        /// The global argument is overwritten with true, so every call adjusts the global counter.
        /// Example: enable, enable gives counts 1 and 2, and only the first shows the indicator.
        /// Disable, disable gives 1 then 0, and only the last hides it. A further disable stays at
        /// 0 and changes nothing.
        /// </summary>
        public virtual void SetProgressBar(bool global, bool enable, bool disable_ui = true, int i = -1, int total = -1)
        {
            global = true;

            bool wasEnabled = this.IsProgressBarEnabled(global);

            if (enable)
            {
                // The UI-disable choice is taken only from enabling calls and is kept for the
                // matching disables.
                progressBarDisableUI = disable_ui;
            }

            if (global == true)
            {
                if (enable == true)
                {
                    progressBarGlobalVisibleCount++;
                }
                else
                {
                    progressBarGlobalVisibleCount--;
                }
                if (progressBarGlobalVisibleCount < 0)
                {
                    progressBarGlobalVisibleCount = 0;
                }
            }
            else
            {
                if (enable == true)
                {
                    progressBarLocalVisibleCount++;
                }
                else
                {
                    progressBarLocalVisibleCount--;
                }
                if (progressBarLocalVisibleCount < 0)
                {
                    progressBarLocalVisibleCount = 0;
                }
            }

            if (global == true )
            {
                if (enable == true && wasEnabled == false && progressBarGlobalVisibleCount > 0)
                {
                    this.ShowProgressBar(true);
                }
                else if (enable == false && wasEnabled == true && progressBarGlobalVisibleCount <= 0)
                {
                    this.ShowProgressBar(false);
                }
            }
            else
            {
                if (enable == true && wasEnabled == false && progressBarLocalVisibleCount > 0)
                {
                    this.ShowProgressBar(true);
                }
                else if (enable == false && wasEnabled == true && progressBarLocalVisibleCount <= 0)
                {
                    this.ShowProgressBar(false);
                }
            }

            // When UI disabling was requested, IsEnabled follows the same show/hide transitions as
            // the indicator. ShowProgressBar also sets IsEnabled itself.
            if (this.progressBarDisableUI)
            {
                if (enable == true && wasEnabled == false && progressBarGlobalVisibleCount > 0)
                {
                    this.IsEnabled = false;
                }
                else if (enable == false && wasEnabled == true && progressBarGlobalVisibleCount <= 0)
                {
                    this.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Drops the chosen counter to zero regardless of nesting depth. The indicator is hidden if
        /// it was showing and the local counter is zero.
        /// </summary>
        public virtual void ProgressBarDisable(bool global)
        {
            bool wasEnabled = this.IsProgressBarEnabled(global);

            if (global)
            {
                progressBarGlobalVisibleCount = 0;
            }
            else
            {
                progressBarLocalVisibleCount = 0;
            }

            if (wasEnabled == true && progressBarLocalVisibleCount <= 0)
            {
                this.ShowProgressBar(false);
            }

            if (this.progressBarDisableUI)
            {
                this.IsEnabled = true;
            }
        }

        public virtual bool IsProgressBarEnabled(bool global)
        {
            if (global)
            {
                if (progressBarGlobalVisibleCount > 0)
                {
                    return true;
                }
            }
            else if (progressBarLocalVisibleCount > 0)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Busy and enabled are kept opposite: showing sets IsBusy true and IsEnabled false.
        /// </summary>
        protected virtual void ShowProgressBar(bool enable)
        {
            this.IsBusy = enable;
            this.IsEnabled = enable == false ? true : false;
        }
        #endregion

        #region ---------------------- Events

        /// <summary>
        /// Occurs when the control manager is replaced.
        /// </summary>
        public event EventHandler CtrlManagerChanged
        {
            add
            {
                this.onCtrlManager += value;
            }

            remove
            {
                this.onCtrlManager -= value;
            }
        }
        /// <summary>
        /// Raised by the CtrlManager setter on every assignment.
        /// </summary>
        protected virtual void OnCtrlManagerChanged(EventArgs e)
        {
            if (this.onCtrlManager != null)
            {
                this.onCtrlManager(this, e);
            }
        }

        /// <summary>
        /// Occurs when the page has been navigated to.
        /// </summary>
        public event EventHandler OpenedEvent
        {
            add
            {
                this.onOpened += value;
            }

            remove
            {
                this.onOpened -= value;
            }
        }
        protected virtual void OnOpenedEvent(EventArgs e)
        {
            if (this.onOpened != null)
            {
                this.onOpened(this, e);
            }
        }

        /// <summary>
        /// Occurs when the page has been closed.
        /// </summary>
        public event EventHandler ClosedEvent
        {
            add
            {
                this.onClosed += value;
            }

            remove
            {
                this.onClosed -= value;
            }
        }
        protected virtual void OnClosedEvent(EventArgs e)
        {
            if (this.onClosed != null)
            {
                this.onClosed(this, e);
            }
        }

        /// <summary>
        /// Occurs when the page starts loading.
        /// </summary>
        public event EventHandler LoadEvent
        {
            add
            {
                this.onLoad += value;
            }

            remove
            {
                this.onLoad -= value;
            }
        }
        protected virtual void OnLoadEvent(EventArgs e)
        {
            if (this.onLoad != null)
            {
                this.onLoad(this, e);
            }
        }

        public event EventHandler UnLoadEvent
        {
            add
            {
                this.onUnLoad += value;
            }

            remove
            {
                this.onUnLoad -= value;
            }
        }
        protected virtual void OnUnLoadEvent(EventArgs e)
        {
            if (this.onUnLoad != null)
            {
                this.onUnLoad(this, e);
            }
        }

        /// <summary>
        /// Occurs after the page content has been built.
        /// </summary>
        public event EventHandler ContentBuildEvent
        {
            add
            {
                this.onContentBuild += value;
            }

            remove
            {
                this.onContentBuild -= value;
            }
        }
        protected virtual void OnContentBuildEvent(EventArgs e)
        {
            if (this.onContentBuild != null)
            {
                this.onContentBuild(this, e);
            }
        }
        
        /// <summary>
        /// Occurs when the page size is allocated.
        /// </summary>
        public event EventHandler ResizeEvent
        {
            add
            {
                this.onResize += value;
            }

            remove
            {
                this.onResize -= value;
            }
        }
        protected virtual void OnResizeEvent(EventArgs e)
        {
            if (this.onResize != null)
            {
                this.onResize(this, e);
            }
        }

        public event EventHandler PaintEvent
        {
            add
            {
                this.onPaint += value;
            }

            remove
            {
                this.onPaint -= value;
            }
        }
        protected virtual void OnPaintEvent(EventArgs e)
        {
            if (this.onPaint != null)
            {
                this.onPaint(this, e);
            }
        }

        #endregion

        #region ---------------------- Variables Set/Get

        /// <summary>
        /// The setter raises CtrlManagerChanged even when the same manager is assigned again.
        /// </summary>
        [Bindable(false)]
        public DSCtrlManager CtrlManager
        {
            set
            {
                this.dsCtrlManager = value;
                OnCtrlManagerChanged(EventArgs.Empty);
            }
            get
            {
                return this.dsCtrlManager;
            }
        }
        
        public DSDialogBoxResult DialogResult
        {
            set
            {
                this.dialogResult = value;
            }
            get
            {
                return this.dialogResult;
            }
        }


        /// <summary>
        /// Null clears BackColor. Otherwise the brush is reduced to a single color, so the getter
        /// returns a brush rebuilt from that color through DSBrush.GatBrush.
        /// </summary>
        public DSBrush BackgroundBrush
        {
            set
            {
                if (value == null)
                {
                    this.BackColor = null;
                    return;
                }

                this.BackColor = value.GetColor();
            }
            get
            {
                return DSBrush.GatBrush(this.BackColor);
            }
        }

        /// <summary>
        /// Stored in the page's BackgroundColor through explicit conversions between DSColor and
        /// Xamarin's Color.
        /// </summary>
        [Xamarin.Forms.TypeConverter(typeof(DSColorConverter))]
        public DSColor BackColor
        {
            set
            {
                base.BackgroundColor = (Color) value;
            }
            get
            {
                return (DSColor) base.BackgroundColor;
            }
        }

        /// <summary>
        /// The base page ignores assignments and returns null. Subclasses may override it.
        /// </summary>
        [Xamarin.Forms.TypeConverter(typeof(DSColorConverter))]
        public virtual DSColor ForeColor
        {
            set
            {
            }
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Return the size that actually is ocupated by the control. Not the size requested by size/width inside the our control.
        /// </summary>
        public DSRectangle ClientRectangle
        {
            set
            {
                this.Size = (value == null ? null : value.Size);
            }
            // Origin is always 0,0, and the size is the laid-out Width and Height rather than the
            // requested size.
            get
            {
                return new DSRectangle(0d, 0d, base.Width, base.Height);
            }
        }


        public DSSize Size
        {
            // Values are compared after truncating to int, so 120.2 and 120.9 count as the same
            // size. A width or height of zero or less, or NaN, is stored as a request of 0.
            // Example: a request of -1 set to 120.7 becomes 120, and Invalidate then re-lays-out
            // the children.
            set
            {
                if ((int)base.WidthRequest != (int)value.Width || (int)base.HeightRequest != (int)value.Height)
                {
                    if ((int)base.WidthRequest != (int)value.Width)
                    {
                        if (value.Width <= 0 || double.IsNaN(value.Width))
                        {
                            base.WidthRequest = 0;
                        }
                        else
                        {
                            base.WidthRequest = (int)value.Width;
                        }
                    }

                    if ((int)base.HeightRequest != (int)value.Height)
                    {
                        if (value.Height <= 0 || double.IsNaN(value.Height))
                        {
                            base.HeightRequest = 0;
                        }
                        else
                        {
                            base.HeightRequest = (int)value.Height;
                        }
                    }

                    this.Invalidate();
                }
            }
            get
            {
                // Falls back to the requested size while either laid-out dimension is zero or NaN.
                if (base.Width == 0 || base.Height == 0 || double.IsNaN(base.Height) || double.IsNaN(base.Width))
                {
                    return new DSSize(base.WidthRequest, base.HeightRequest);
                }

                return new DSSize(base.Width, base.Height);
            }
        }

        public DSPoint Location
        {
            // Assignments are ignored. The getter reports X and Y as laid out by the parent.
            set
            {
            }
            get 
            { 
                double lfX = base.X;
                double lfY = base.Y;
                return new DSPoint(lfX, lfY); 
            }
        }

        /// <summary>
        /// Maps to the page Title shown by the navigation bar.
        /// </summary>
        public string Text
        {
            set
            {
                base.Title = value;
            }
            get
            {
                return base.Title;
            }
        }
        public DSFont Font
        {
            set
            {

            }
            get
            {
                return null;
            }
        }
        public bool Enabled
        {
            set
            {
                base.IsEnabled = value;
            }
            get
            {
                return base.IsEnabled;
            }
        }
        /// <summary>
        /// Assignments are ignored. Focus can only be read.
        /// </summary>
        public bool Focused
        {
            set
            {

            }
            get
            {
                return base.IsFocused;
            }
        }
        public bool Capture
        {
            set
            {

            }
            get
            {
                return false;
            }
        }
        public bool Visible
        {
            set
            {
                base.IsVisible = value;
            }
            get
            {
                return base.IsVisible;
            }
        }

        #endregion
    }
}
