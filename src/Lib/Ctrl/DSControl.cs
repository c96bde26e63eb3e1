/*
 * Serves as the base content view for library controls. It holds a context and a control manager,
 * and drives a lifecycle. Construction runs the creating step synchronously (OnCreating, then
 * OnContentBuild, then ContentBuildEvent) and hands the created step to
 * DSAsyncHelper.RunOnUIThread. Setting or clearing Parent queues load handling (OnLoad, OnStart,
 * LoadEvent, OnResume) or unload handling (OnPause, UnLoadEvent, OnStop, then possibly OnDestroy,
 * which calls Dispose). LifecycleStatus records the progress as numbers from 1 to 12. Color, size,
 * visibility and enabled properties are mapped onto the Xamarin.Forms view properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Xamarin.Forms;
using System.Threading.Tasks;
using GALRALIX.Lib;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl
{
    public class DSControl : DSContentView, IDSUIContext, IDSContext, IDisposable
    {
        /// <summary>
        /// Holds the session context that SetDSContext resolves. GetDSSessionContext and
        /// GetDSAppContext consult it before looking at the control itself, and Dispose clears it.
        /// </summary>
        protected IDSContext ds_context = null;

        private DSCtrlManager dsCtrlManager = null;

        private EventHandler onCtrlManager;

        /// <summary>
        /// Set by Dispose and by OnDestroy. OnCreating and OnLoaded reset it, and OnUnloaded skips
        /// the pause, unload and stop steps while it is true.
        /// </summary>
        public bool IsDestroyed = false;

        /// <summary>
        /// The lifecycle steps set these values: 1 and 2 in InitComponent, 3 and 4 around
        /// OnCreated, 5 and 6 in OnLoading, 7 and 8 in OnLoaded, 9 and 10 in OnUnloaded, and 11 and
        /// 12 in OnDestroy.
        /// </summary>
        public int LifecycleStatus = 0;

        private string backgroundImage = null;

        /// <summary>
        /// These event delegates are private fields, so Dispose can drop every subscriber at once
        /// by setting them to null.
        /// </summary>
        private EventHandler onPaint = null;

        private EventHandler onResize = null;

        private EventHandler onCreated = null;

        private EventHandler onCreating = null;

        private EventHandler onLoad = null;

        private EventHandler onUnLoad = null;

        private EventHandler onContentBuild = null;

        public int EnableOnPaintEvent = 0;

        /// <summary>
        /// When true, OnParentSet1 queues no load or unload handling, and the OnLoad, OnStart,
        /// OnResume, OnPause, OnStop and OnDestroy overrides are not called from the lifecycle.
        /// </summary>
        public bool CustomLifecycleEvents = false;

        private String text = "";

        private bool capture = false;

        private DSFont font = null;

        protected bool isPointerOver = false;

        /// <summary>
        /// Counts pointers currently pressed. OnPointerPressed increments it and OnPointerReleased
        /// decrements it, never below zero.
        /// </summary>
        public int PointerNumberOfTouches = 0;

        /// <summary>
        /// The context must be set first, because GetDefaultCtrlManager looks up the manager from
        /// GetDSContext.
        /// </summary>
        public DSControl(IDSContext contx) : base()
        {
            SetDSContext(contx);

            this.dsCtrlManager = GetDefaultCtrlManager();

            InitComponent();

            InitComponentEnx();
        }
        /// <summary>
        /// This constructor does not set a context, so ds_context stays null unless SetDSContext is
        /// called later.
        /// </summary>
        public DSControl(DSCtrlManager cm) : base()
        {
            this.dsCtrlManager = cm;

            InitComponent();

            InitComponentEnx();
        }

        /// <summary>
        /// ds_context is still null here, so DSCtrlManager.G receives a null context.
        /// </summary>
        public DSControl() : base()
        {
            this.dsCtrlManager = GetDefaultCtrlManager();


            InitComponent();

            InitComponentEnx();
        }

        /// <summary>
        /// The finalizer runs Dispose(true). That only clears fields and flags.
        /// </summary>
        ~DSControl()
        {
            Dispose();
        }

        public DSCtrlManager GetDefaultCtrlManager()
        {
            return DSCtrlManager.G(GetDSContext());
        }

        /// <summary>
        /// Ignores disposing. Afterwards CtrlManager returns null and the paint, resize, create,
        /// load, unload and content-build events have no subscribers. The control-manager change
        /// event keeps its subscribers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ds_context = null;
            dsCtrlManager = null;

            this.IsDestroyed = true;

            this.onPaint = null;
            this.onResize = null;
            this.onCreated = null;
            this.onCreating = null;
            this.onLoad = null;
            this.onUnLoad = null;
            this.onContentBuild = null;
        }

        public virtual void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Static flag that affects every control. When set, OnLoading stops after status 5 and
        /// OnLoaded returns at once.
        /// </summary>
        public static bool DisableLoadEvent = false;

        public static bool DisableUnLoadEvent = false;

        /// <summary>
        /// Each instance copies this value once, when its field is initialized. Changing it later
        /// affects only controls created afterwards.
        /// </summary>
        public static int? IsDestroyOnUnloadDefault = 1;

        public int? isDestroyOnUnload = IsDestroyOnUnloadDefault;

        /// <summary>
        /// A null local value is inherited by walking up the parent chain. The first DSControl or
        /// DSPage ancestor met supplies its own IsDestroyOnUnload, which may itself be inherited.
        /// </summary>
        public int? IsDestroyOnUnload
        {
            get
            {
                if (isDestroyOnUnload == null)
                {
                    VisualElement vue = this;

                    do
                    {
                        if(vue == null)
                            break;

                        // The walk stops when there is no parent or the parent is not a
                        // VisualElement. The loop condition also ends it when the element just
                        // reached sits directly under a Page.
                        if (vue.Parent == null || (!(vue.Parent is VisualElement)))
                            break;

                        vue = (VisualElement)vue.Parent;

                        if (vue is DSControl)
                            return ((DSControl)vue).IsDestroyOnUnload;
                        else if (vue is DSPage)
                            return ((DSPage)vue).IsDestroyOnUnload;

                    } while (!(vue.Parent is Page));

                    // No ancestor decided, so null is returned. OnUnloaded compares with != 0, and
                    // null != 0 is true, so a null result still leads to OnDestroy.
                    return null;
                } 
                else
                    return isDestroyOnUnload;
            }
            set
            {
                isDestroyOnUnload = value;
            }
        }

        public virtual void Dispose1(bool disposing)
        {
            Dispose(disposing);
        }

        /// <summary>
        /// Prefers the UI context. It falls back to the session context only when DSUIContextHelper
        /// finds no UI context for this control.
        /// </summary>
        public virtual IDSContext UIC
        {
            get
            {
                IDSContext contx = GetDSUIContext();

                if (contx == null) contx = GetDSSessionContext();

                return contx;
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
        /// Stores the session context that DSUIContextHelper resolves from c, not c itself.
        /// </summary>
        public virtual void SetDSContext(IDSContext c)
        {
            ds_context = (c == null ? null : DSUIContextHelper.GetDSSessionContext(c));
        }

        public virtual IDSContext GetDSContext()
        {
            return ds_context;
        }

        public virtual IDSUIContext GetDSUIContext()
        {
            return DSUIContextHelper.GetDSUIContext(this);
        }

        /// <summary>
        /// The context stored by SetDSContext wins. Only when it yields nothing is the session
        /// context resolved from the control itself.
        /// </summary>
        public virtual IDSSessionContext GetDSSessionContext()
        {
            IDSSessionContext contx = DSUIContextHelper.GetDSSessionContext(ds_context);

            if (contx != null) return contx;

            return DSUIContextHelper.GetDSSessionContext(this);
        }

        public virtual IDSAppContext GetDSAppContext()
        {
            IDSAppContext contx = DSUIContextHelper.GetDSAppContext(ds_context);

            if (contx != null) return contx;

            return DSUIContextHelper.GetDSAppContext(this);
        }

        /// <summary>
        /// Returns the hosted Content, or null when none is set. DrawingRectangle uses this to
        /// decide which size to report.
        /// </summary>
        protected virtual View GetDrawingUIElement()
        {
            if(Content != null && Content != null)
                return Content;

            return null;
        }

        private async void OnLayoutUpdated(Object sender, EventArgs e) {

        }

        public virtual async ValueTask OnPaintBackground(DSPaintEventArgs e)
        {
  
        }

        /// <summary>
        /// Overrides that do not call the base skip OnPaintBackground.
        /// </summary>
        public virtual async ValueTask OnPaint(DSPaintEventArgs e)
        {
  
            await OnPaintBackground(e);
        }

        /// <summary>
        /// The rectangle is not used. Every overload calls base InvalidateLayout directly, without
        /// the visibility check in InvalidateLayout().
        /// </summary>
        public virtual void Invalidate(GALRALIX.Lib.Drawing.DSRectangle clipRectangle) {
            base.InvalidateLayout();
        }
        public virtual void Invalidate()
        {
            Invalidate(DSRectangle.Empty);
        }
        public virtual void Invalidate(bool bbb)
        {
            Invalidate(DSRectangle.Empty);
        }

        private async void OnSizeChanged(Object sender, EventArgs e)
        {
            await OnResize(EventArgs.Empty);
        }

        /// <summary>
        /// Raises ResizeEvent on every size allocation. The virtual OnResize arrives separately,
        /// through the SizeChanged subscription made in OnParentSet.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            OnResizeEvent(EventArgs.Empty);
        }

        /// <summary>
        /// Only a visible control runs both the virtual OnResize and the ResizeEvent handlers, in
        /// that order.
        /// </summary>
        public virtual async ValueTask InvalidateSize()
        {
            if(IsVisible)
            {
                await OnResize(EventArgs.Empty);
                
                OnResizeEvent(EventArgs.Empty);
            }
        }

        public virtual void InvalidateLayout()
        {
            if(base.IsVisible)
                base.InvalidateLayout();
        }

        public virtual async ValueTask OnResize(EventArgs e)
        {

        }

        /// <summary>
        /// Runs from every constructor, before InitComponentEnx.
        /// </summary>
        public virtual void InitComponent()
        {
            IsDestroyed = false;
            LifecycleStatus = 1;

            // These bind to the private (object, EventArgs) overloads, not to the virtual
            // ValueTask methods with the same names.
            this.onCreating += OnCreating;

            this.onCreated += OnCreated;

            // Raised synchronously during the DSControl constructor. Derived constructor bodies
            // have not run yet when OnCreating and OnContentBuild start, while derived field
            // initializers have.
            if (this.onCreating != null)
                this.onCreating(this, EventArgs.Empty);

            // The created notification is handed to DSAsyncHelper.RunOnUIThread. The inner check
            // is needed because Dispose may have nulled onCreated before the handed-off call runs.
            if (this.onCreated != null)
                DSAsyncHelper.RunOnUIThread(()=> {
                    if (this.onCreated != null)
                        this.onCreated(this, EventArgs.Empty);
                }, this);

            // Set without waiting for the handed-off created step, so status is 2 when the
            // constructor returns.
            LifecycleStatus = 2;
        }

        public virtual void InitComponentEnx(DSControl dsC)
        {

        }

        /// <summary>
        /// The template must be a DSControl or null for this cast. Any other object makes it throw.
        /// </summary>
        public virtual void InitComponentEnx()
        {
            InitComponentEnx((DSControl)GetControlTemplate());
        }

        /// <summary>
        /// Every DSControl asks the manager for the template named "DSPieChart" unless this method
        /// is overridden. It returns null when there is no manager.
        /// </summary>
        public virtual System.Object GetControlTemplate()
        {
            if (CtrlManager == null)
                return null;

            return CtrlManager.GetControlTemplate("DSPieChart");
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
        public virtual async ValueTask OnPause(EventArgs e)
        {

        }
        public virtual async ValueTask OnStop(EventArgs e)
        {

        }
        /// <summary>
        /// Marks the control destroyed and disposes it. A later re-attach runs OnLoaded again, but
        /// subscribers and the control manager cleared by Dispose are not restored.
        /// </summary>
        public virtual async ValueTask OnDestroy(EventArgs e)
        {
            this.LifecycleStatus = 11;

            IsDestroyed = true;

            Dispose();

            this.LifecycleStatus = 12;
        }

        /// <summary>
        /// ContentBuildEvent is raised only after the OnContentBuild override has completed.
        /// </summary>
        public virtual async ValueTask OnContentBuildBase()
        {
            await OnContentBuild();

            OnContentBuildEvent(EventArgs.Empty);
        }

        public virtual async ValueTask OnContentBuild()
        {

        }

        /// <summary>
        /// An async void handler. The constructor continues as soon as this handler reaches its
        /// first await that has not already completed.
        /// </summary>
        private async void OnCreating(Object sender, EventArgs e)
        {
            IsDestroyed = false;

            await OnCreating(e);

            await OnContentBuildBase();
        }

        private async void OnCreated(Object sender, EventArgs e)
        {
            // The guard moves status forward only from earlier values, or resets it from unload
            // values. For example, a created step that runs after load has reached 8 leaves 8
            // alone, but after an unload at 10 it sets 3.
            if(LifecycleStatus < 3 || LifecycleStatus >= 9)
                LifecycleStatus = 3;

            await OnCreated(e);

            if (LifecycleStatus < 4 || LifecycleStatus >= 9)
                LifecycleStatus = 4;
        }

        /// <summary>
        /// Subscribes to SizeChanged on attach and unsubscribes on detach, then queues the
        /// lifecycle step.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent != null)
                this.SizeChanged += OnSizeChanged;
            else
                this.SizeChanged -= OnSizeChanged;

            OnParentSet1();
        }

        /// <summary>
        /// A non-null Parent queues load handling and a null Parent queues unload handling, both
        /// through DSAsyncHelper.RunOnUIThread.
        /// </summary>
        protected virtual void OnParentSet1()
        {
            if (!CustomLifecycleEvents)
            {
                if (Parent != null)
                    DSAsyncHelper.RunOnUIThread(async () => await OnLoading(this, EventArgs.Empty), this);
                else
                    DSAsyncHelper.RunOnUIThread(async () => await OnUnloaded(this, EventArgs.Empty), this);
            }
        }

        /// <summary>
        /// Status goes 5, then 6 after OnLoad, then OnLoaded takes it to 7 and 8.
        /// </summary>
        private async ValueTask OnLoading(Object sender, EventArgs e)
        {
            if (LifecycleStatus < 5 || LifecycleStatus >= 9)
                LifecycleStatus = 5;

            // Returning here leaves status at 5 and skips OnLoad, OnLoaded and LoadEvent.
            if (DisableLoadEvent)
                return;

            if (!CustomLifecycleEvents)
                await OnLoad(EventArgs.Empty);

            if (LifecycleStatus < 6 || LifecycleStatus >= 9)
                LifecycleStatus = 6;

            await OnLoaded(sender, e);
        }

        /// <summary>
        /// The order is OnStart, then LoadEvent handlers, then OnResume.
        /// </summary>
        private async ValueTask OnLoaded(Object sender, EventArgs e)
        {
            if (DisableLoadEvent)
                return;

            LifecycleStatus = 7;

            // Cleared here so a control re-attached after OnDestroy goes through pause, unload and
            // stop again on its next detach.
            IsDestroyed = false;

            if (!CustomLifecycleEvents)
                await OnStart(EventArgs.Empty);

            OnLoadEvent(EventArgs.Empty);

            if (!CustomLifecycleEvents)
                await OnResume(EventArgs.Empty);

            LifecycleStatus = 8;
        }

        /// <summary>
        /// Status 9 is set even when DisableUnLoadEvent makes the method return at once.
        /// </summary>
        private async ValueTask OnUnloaded(Object sender, EventArgs e)
        {
            LifecycleStatus = 9;

            if (DisableUnLoadEvent)
                return;

            // Once destroyed, OnPause, UnLoadEvent and OnStop are all skipped. Only the status
            // moves to 10.
            if (!CustomLifecycleEvents && !IsDestroyed)
                await OnPause(EventArgs.Empty);

            if (!IsDestroyed)
                OnUnLoadEvent(EventArgs.Empty);

            if (!CustomLifecycleEvents && !IsDestroyed)
                await OnStop(EventArgs.Empty);

            LifecycleStatus = 10;

            // Destroys on unload unless IsDestroyOnUnload is exactly 0. Both 1 and null lead to
            // OnDestroy.
            if (!CustomLifecycleEvents && (IsDestroyOnUnload != 0) && !IsDestroyed)
                await OnDestroy(EventArgs.Empty);
        }

        public virtual void OnFocusGet(EventArgs e)
        {

        }

        public virtual void OnFocusLost(EventArgs e)
        {

        }

        public virtual void OnKeyDown(DSResponderEventArgs e)
        {

        }

        public virtual void OnPointerHolding(DSResponderEventArgs e)
        {

        }

        public virtual void OnPointerTappedRight(DSResponderEventArgs e)
        {

        }

        public virtual void OnPointerTappedDouble(DSResponderEventArgs e)
        {

        }
        public virtual void OnPointerTapped(DSResponderEventArgs e)
        {

        }

        /// <summary>
        /// Clamped at zero, so an extra release cannot drive the count negative.
        /// </summary>
        public virtual void OnPointerReleased(DSResponderEventArgs e)
        {
            PointerNumberOfTouches--;
            if (PointerNumberOfTouches <= 0)
                PointerNumberOfTouches = 0;
        }

        public virtual void OnPointerPressed(DSResponderEventArgs e)
        {
            PointerNumberOfTouches++;
        }

        /// <summary>
        /// Pointer entry and exit are reported as focus gain and focus loss.
        /// </summary>
        public virtual void OnPointerEntered(DSResponderEventArgs e)
        {
            OnFocusGet(e);
        }

        public virtual void OnPointerExited(DSResponderEventArgs e)
        {
            OnFocusLost(e);
        }

        public virtual void OnPointerMoved(DSResponderEventArgs e)
        {

        }

        public virtual void OnPointerWheel(DSResponderEventArgs e)
        {

        }

        #region Event

        public event EventHandler CtrlManagerChanged
        {
            add { this.onCtrlManager += value; }
            remove { this.onCtrlManager -= value; }
        }
        /// <summary>
        /// Copying the delegate to a local keeps the null check and the call on the same handler
        /// list.
        /// </summary>
        protected virtual void OnCtrlManagerChanged(EventArgs e)
        {
            EventHandler handler = this.onCtrlManager;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler LoadEvent
        {
            add { this.onLoad += value; }
            remove { this.onLoad -= value; }
        }
        protected virtual void OnLoadEvent(EventArgs e)
        {
            EventHandler handler = this.onLoad;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler UnLoadEvent
        {
            add { this.onUnLoad += value; }
            remove { this.onUnLoad -= value; }
        }
        protected virtual void OnUnLoadEvent(EventArgs e)
        {
            EventHandler handler = this.onUnLoad;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler ContentBuildEvent
        {
            add { this.onContentBuild += value; }
            remove { this.onContentBuild -= value; }
        }
        protected virtual void OnContentBuildEvent(EventArgs e)
        {
            EventHandler handler = this.onContentBuild;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler ResizeEvent
        {
            add { this.onResize += value; }
            remove { this.onResize -= value; }
        }
        protected virtual void OnResizeEvent(EventArgs e)
        {
            EventHandler handler = this.onResize;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler PaintEvent
        {
            add { this.onPaint += value; }
            remove { this.onPaint -= value; }
        }

        public virtual void OnPaintEvent(EventArgs e)
        {
            EventHandler handler = this.onPaint;
            if (handler != null)
                handler(this, e);
        }


        #endregion


        #region "Public"

        /// <summary>
        /// Assigning raises CtrlManagerChanged every time, even when the same manager is set again.
        /// </summary>
        public DSCtrlManager CtrlManager
        {
            get
            {
                return dsCtrlManager;
            }
            set
            {
                dsCtrlManager = value;
                OnCtrlManagerChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads the brush from DSBrush.GatBrush of BackColor. Setting null clears BackColor, and
        /// any other brush applies its GetColor() result.
        /// </summary>
        public DSBrush BackgroundBrush
        {
            get
            {
                return DSBrush.GatBrush(this.BackColor);
            }
            set
            {
                if (value == null)
                    BackColor = null;
                else
                {
                    BackColor = value.GetColor();
                }
            }
        }

        public virtual DSColor Background
        {
            get
            {
                return BackColor;
            }
            set
            {
                BackColor = value;
            }
        }

        /// <summary>
        /// Backed by the Xamarin.Forms BackgroundColor through DSColor conversions, so Background
        /// and BackColor always read the same value.
        /// </summary>
        [Xamarin.Forms.TypeConverter(typeof(DSColorConverter))]
        public DSColor BackColor
        {
            get
            {
                return (DSColor)base.BackgroundColor;
            }
            set
            {
                base.BackgroundColor = value;
            }
        }

        public virtual DSColor Foreground
        {
            get
            {
                return ForeColor;
            }
            set
            {
                ForeColor = value;
            }
        }

        public virtual string BackgroundImage
        {
            get
            {
                return backgroundImage;
            }
            set
            {
                backgroundImage = value;
            }
        }

        /// <summary>
        /// Kept only in the foreColor field, which starts as DSColor.Empty. This class applies it
        /// to no view property.
        /// </summary>
        [Xamarin.Forms.TypeConverter(typeof(DSColorConverter))]
        public virtual DSColor ForeColor
        {
            get
            {
                return foreColor;
            }
            set
            {
                foreColor = value;
            }
        }

        private DSColor foreColor = DSColor.Empty;

        /// <summary>
        /// Uses the hosted Content's laid-out size when there is content, and ClientRectangle
        /// otherwise. The origin is always 0,0.
        /// </summary>
        public virtual DSRectangle DrawingRectangle
        {
            get
            {
                View we = GetDrawingUIElement();
                if (we != null)
                    return new DSRectangle(0, 0, we.Width, we.Height);
                else
                    return ClientRectangle;
            }
        }

        /// <summary>
        /// Assigning applies only the rectangle's size. Location ignores writes, so the position is
        /// not used.
        /// </summary>
        public virtual DSRectangle ClientRectangle
        {
            get
            {
                return new DSRectangle(0, 0, Width, Height);
            }
            set
            {
                Size = value?.Size;
            }
        }

        /// <summary>
        /// Falls back to the requested size when the laid-out width or height is 0 or NaN. For
        /// example, with Width 0, WidthRequest 120 and HeightRequest 40, it returns 120 by 40.
        /// </summary>
        public DSSize Size
        {
            get
            {
                if (this.Width == 0 || this.Height == 0 || Double.IsNaN(this.Height) || Double.IsNaN(this.Width))
                    return new DSSize(this.WidthRequest, this.HeightRequest);
                else
                    return new DSSize(this.Width, this.Height);
            }
            // Compares truncated integers and sets only the axis that changed. For example,
            // setting 100.7 by 50 when the requests are 100 and 50 changes nothing. A positive
            // value is truncated into the request and the alignment becomes Start, so Fill does
            // not stretch the view. A value that is not positive, or NaN, sets the request to 0
            // and leaves the alignment as it is.
            set
            {
                if ((int)this.WidthRequest != (int)value.Width
                    || (int)this.HeightRequest != (int)value.Height)
                {
                    if ((int)this.WidthRequest != (int)value.Width)
                    {
                        if (value.Width <= 0 || Double.IsNaN(value.Width))
                            this.WidthRequest = 0;
                        else
                        {
                            this.WidthRequest = (int)value.Width;
                            this.HorizontalOptions = Xamarin.Forms.LayoutOptions.Start;
                        }
                    }
                    if ((int)this.HeightRequest != (int)value.Height)
                    {
                        if (value.Height <= 0 || Double.IsNaN(value.Height))
                            this.HeightRequest = 0;
                        else
                        {
                            this.HeightRequest = (int)value.Height;
                            this.VerticalOptions = Xamarin.Forms.LayoutOptions.Start;
                        }
                    }
                    // Layout is invalidated only when at least one truncated dimension differed.
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Read from the layout X and Y. Writes are ignored.
        /// </summary>
        public DSPoint Location
        {
            get
            {
                Double x = X;
                Double y = Y;
                return new DSPoint(x, y);
            }
            set
            {

            }
        }

        public virtual string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        public virtual DSFont Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return IsEnabled;
            }
            set
            {
                IsEnabled = value;
            }
        }

        /// <summary>
        /// Mirrors IsFocused. Writes are ignored.
        /// </summary>
        public bool Focused
        {
            get
            {
                return IsFocused;
            }
            set
            {

            }
        }

        /// <summary>
        /// Always false.
        /// </summary>
        public bool Capture
        {
            get
            {
                return false;
            }
        }

        public void SetCapture(bool capture, object p)
        {

        }

        public bool Visible
        {
            get
            {
                return IsVisible;
            }
            set
            {
                IsVisible = value;
            }
        }


        #endregion
    }
}
