/*
 * Hosts one DTViewBase content view inside a page and drives it. The first assignment of
 * PageContent builds a grid holding a DTNavigationBar and a content container. The page forwards
 * its lifecycle events to the hosted view and records that view's LifecycleStatus. It also turns
 * the view's OK and Cancel events into a DialogResult followed by Close. SetContentView swaps
 * views: it unhooks and hides the old view, then hooks the new one. It applies the new view's
 * navigation bar type both before and after placing it, so the bar can be configured once the grid
 * exists.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTPageBase : DTPage
    {
        public DTPageBase(IDSContext contx) : base(contx)
        {

        }

        public DTPageBase() : base()
        {

        }

        /// <summary>
        /// A null view gives a null session context to the constructor and leaves ContentView null,
        /// which SetContentView treats as clearing the content.
        /// </summary>
        public static DTPageBase Create(DTViewBase view)
        {
            return new DTPageBase(view?.GetDSSessionContext()) { ContentView = view };
        }

        public override async ValueTask OnCreated(EventArgs e)
        {
            await base.OnCreated(e);
            // Layout is invalidated only after the base creation logic has run, so any content set
            // earlier is measured again.
            InvalidateLayout();

        }

        protected override void Dispose(bool disposing)
        {
            // Only the reference is dropped here; the hosted view is not disposed by this method.
            frContentView = null;
            base.Dispose(disposing);
        }

        public override async ValueTask OnResize(EventArgs e)
        {
            await base.OnResize(e);
            await DoResize();
        }

        /// <summary>
        /// Empty hook that OnResize awaits after the base resize; subclasses override it to lay out
        /// their own parts.
        /// </summary>
        public virtual async System.Threading.Tasks.ValueTask DoResize()
        {
        }

        public override async Task OnOpened(EventArgs e)
        {
            // The hosted view sees the open event before the page's own handler runs.
            if (frContentView != null)
            {
                await frContentView.OnOpened(e);
            }

            await base.OnOpened(e);

        }

        public override async Task<bool> OnClosing(EventArgs e)
        {
            if (frContentView != null)
            {
                // If the view reports true, or leaves a CancelEventArgs with Cancel set, this
                // returns true at once and the base closing logic is skipped.
                if (await frContentView.OnClosing(e) || (e != null && (e is System.ComponentModel.CancelEventArgs) && ((System.ComponentModel.CancelEventArgs)e).Cancel))
                    return true;
            }


            return await base.OnClosing(e);
        }

        public override async Task OnClosed(EventArgs e)
        {
            if (frContentView != null)
            {
                await frContentView.OnClosed(e);
            }


            await base.OnClosed(e);
        }

        public override async Task OnNavigatedTo(EventArgs e)
        {
            await base.OnNavigatedTo(e);
        }

        public override async Task OnNavigatedFrom(EventArgs e)
        {
            await base.OnNavigatedFrom(e);
        }

        public override async ValueTask OnLoad(EventArgs e)
        {
            // A NavigationBarType of -1 means no bar type has been chosen, so the bar is
            // configured only when a type was set before load.
            if (NavigationBarType != -1)
            {
                SetNavigationBarType(NavigationBarType, NavigationBarViewType);
            }

            await base.OnLoad(e);

            if (frContentView != null)
            {
                // The view gets load events only when it is driven by this page
                // (CustomLifecycleEvents) and load events are not globally switched off.
                if (frContentView.CustomLifecycleEvents && !DSControl.DisableLoadEvent)
                {

                    // A status below Load, or at or past Pause, is reset to Load; a status already
                    // between Load and Pause is kept. A view loaded again after pausing therefore
                    // restarts its sequence instead of keeping a stale status.
                    if (frContentView.LifecycleStatus < DTLifecycleStatus.Load || frContentView.LifecycleStatus >= DTLifecycleStatus.Pause)
                        frContentView.LifecycleStatus = DTLifecycleStatus.Load;
                    await frContentView.OnLoad(e);
                    // The same range test as above, moving the view to Loaded after its handler
                    // unless it already sits between Loaded and Pause.
                    if (frContentView.LifecycleStatus < DTLifecycleStatus.Loaded || frContentView.LifecycleStatus >= DTLifecycleStatus.Pause)
                        frContentView.LifecycleStatus = DTLifecycleStatus.Loaded;
                }
            }
        }

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);

            if (frContentView != null)
            {
                if (frContentView.CustomLifecycleEvents && !DSControl.DisableLoadEvent)
                {
                    // Start is recorded before the view's handler runs, so code inside OnStart
                    // already sees the new status.
                    frContentView.LifecycleStatus = DTLifecycleStatus.Start;
                    await frContentView.OnStart(e);
                }
            }

        }

        public override async ValueTask OnResume(EventArgs e)
        {
            await base.OnResume(e);

            if (frContentView != null)
            {
                // Unlike load and start, resume is not gated by DisableLoadEvent. The status
                // becomes Resume only after the view's handler finishes.
                if (frContentView.CustomLifecycleEvents)
                {
                    await frContentView.OnResume(e);
                    frContentView.LifecycleStatus = DTLifecycleStatus.Resume;
                }

            }



        }

        public override async ValueTask OnPause(EventArgs e)
        {
            // Pause runs in the reverse order of resume: the view is marked and notified first,
            // then the page's base logic runs.
            if (frContentView != null)
            {
                if (frContentView.CustomLifecycleEvents)
                {
                    frContentView.LifecycleStatus = DTLifecycleStatus.Pause;
                    await frContentView.OnPause(e);
                }
            }
            await base.OnPause(e);
        }

        public override async ValueTask OnStop(EventArgs e)
        {
            if (frContentView != null)
            {
                // Stop is gated by DisableUnLoadEvent, and the Stop status is set only after the
                // view's handler completes.
                if (frContentView.CustomLifecycleEvents && !DSControl.DisableUnLoadEvent)
                {
                    await frContentView.OnStop(e);
                    frContentView.LifecycleStatus = DTLifecycleStatus.Stop;
                }
            }
            await base.OnStop(e);
        }

        public override async ValueTask OnDestroy(EventArgs e)
        {
            if (frContentView != null)
            {
                // Destroy is forwarded without changing the view's LifecycleStatus.
                if (frContentView.CustomLifecycleEvents)
                {
                    await frContentView.OnDestroy(e);
                }
            }

            await base.OnDestroy(e);
        }


        /// <summary>
        /// async void adapters that let the Task-returning virtual handlers be attached to the
        /// view's OKClickChanged and CancelClickChanged events.
        /// </summary>
        private async void OnCancelClick1(object sender, EventArgs e)
        {
            await OnCancelClick(sender, e);
        }

        private async void OnOKClick1(object sender, EventArgs e)
        {
            await OnOKClick(sender, e);
        }

        /// <summary>
        /// Overridable; the default records Cancel as the dialog result before closing, so callers
        /// reading DialogResult after close see it.
        /// </summary>
        public virtual async Task OnCancelClick(object sender, EventArgs e)
        {
            DialogResult = DSDialogBoxResult.Cancel;
            await this.Close();
        }

        public virtual async Task OnOKClick(object sender, EventArgs e)
        {
            DialogResult = DSDialogBoxResult.OK;
            await this.Close();
        }

        /// <summary>
        /// The hosted view; pageContentContainer and dtNavigationBar stay null until PageContent is
        /// first assigned.
        /// </summary>
        protected DTViewBase frContentView;
        private ContentView pageContentContainer;
        private DTNavigationBar dtNavigationBar;

        /// <summary>
        /// -1 means unset. Other values are stored here by SetNavigationBarType and read when the
        /// content grid is built.
        /// </summary>
        public int NavigationBarType = -1;
        public int NavigationBarViewType = 1;

        public DTViewBase ContentView
        {
            get { return frContentView; }
            set
            {
                SetContentView(value);
            }
        }

        /// <summary>
        /// Stores the types, then configures the platform bar and, if it exists yet, the custom
        /// DTNavigationBar. Calling it before PageContent is set only records the types and the
        /// platform flag.
        /// </summary>
        public virtual void SetNavigationBarType(int bar_type, int bar_view_type)
        {
            NavigationBarType = bar_type;
            NavigationBarViewType = bar_view_type;

            // The platform navigation bar is shown only for type 1; types 2 to 5 use the custom
            // bar instead.
            NavigationPage.SetHasNavigationBar(this, bar_type == 1);

            DTNavigationBar bar = GetDTNavigationBar();

            // The custom bar exists only after PageContent has been assigned once; before that,
            // only the stored values and the platform flag change.
            if (bar != null)
            {

                bar.IsVisible = bar_type == 2 || bar_type == 3 || bar_type == 4 || bar_type == 5;


                if (bar_type == 3)
                {
                    if (Navigation != null && Navigation.NavigationStack.Count() >= 0)
                    {

                        // Removing before adding keeps repeated calls from subscribing the same
                        // handler twice.
                        bar.LeftNav1Tapped -= OnNavBarBackTapped;
                        bar.LeftNav1Tapped += OnNavBarBackTapped;

                        bar.SetLeft1Icon(DSIconFA4Icon.ChevronLeft);
                    }
                }
                else if (bar_type == 4)
                {
                    bar.LeftNav1Tapped -= OnNavBarMasterDetailTapped;
                    bar.LeftNav1Tapped += OnNavBarMasterDetailTapped;

                    bar.SetLeft1Icon(DSIconFA4Icon.Bars);

                }
                else
                {
                    // Any other type detaches both left-button handlers, so the left button no
                    // longer closes the page or toggles a menu.
                    bar.LeftNav1Tapped -= OnNavBarMasterDetailTapped;
                    bar.LeftNav1Tapped -= OnNavBarBackTapped;
                }

                bar.SetTitle(Title);
                // The title is pushed before the view type, so the bar receives both for the
                // current type.
                bar.SetViewType(bar_type, bar_view_type);

            }
        }

        public void SetTitle(string s)
        {
            Title = s;

            // The custom bar title is updated only for types 2, 3 and 4. For other types only the
            // page Title changes until SetNavigationBarType runs again.
            if (NavigationBarType == 2 || NavigationBarType == 3 || NavigationBarType == 4)
            {

                DTNavigationBar bar = GetDTNavigationBar();
                if (bar != null)
                {
                    bar.SetTitle(s);
                }

            }
        }

        private async void OnNavBarBackTapped(object sender, EventArgs e)
        {
            // OnBackButtonPressed returning true means the page handled the back action itself, so
            // the page is not closed.
            if (OnBackButtonPressed())
                return;
            await Close();
        }

        private async void OnNavBarMasterDetailTapped(object sender, EventArgs e)
        {
            // Walks up the Parent chain to the nearest DTMasterDetailPage and toggles its menu. If
            // there is no such ancestor, the tap does nothing.
            Element pr = this;
            while (pr != null && !(pr is DTMasterDetailPage))
            {
                pr = pr.Parent;
            }
            if (pr != null && pr is DTMasterDetailPage)
            {
                DTMasterDetailPage m = (DTMasterDetailPage)pr;
                m.IsPresented = !m.IsPresented;
            }

        }

        public virtual DTNavigationBar GetDTNavigationBar()
        {
            return dtNavigationBar;
        }

        public virtual View PageContent
        {
            get
            {
                // Returns null until the container grid has been built.
                if (pageContentContainer == null || pageContentContainer.Content == null || pageContentContainer.Content == null)
                    return null;
                else
                    return pageContentContainer.Content;
            }
            set
            {
                // The grid is built only once, using the bar types set at that moment; later type
                // changes do not rebuild the layout. For example, NavigationBarType 5 gives an
                // Auto row for the bar and a Star row for the content. A view type of 3 or 4 with
                // bar type other than 5 gives no row definitions, so the bar is laid over the
                // content in row 0.
                if (pageContentContainer == null)
                {
                    Grid grid = new Grid
                    {
                        BackgroundColor = DSColor.Transparent,
                        Margin = new Thickness(),
                        Padding = new Thickness(),
                        RowSpacing = 0
                    };

                    if (NavigationBarType == 5 || (NavigationBarViewType != 3 && NavigationBarViewType != 4))
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                    }

                    pageContentContainer = new ContentView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = DSColor.Transparent,
                        Margin = new Thickness(0),
                        Padding = new Thickness(0)
                    };

                    if (NavigationBarType == 5)
                        Grid.SetRow(pageContentContainer, 1);
                    else
                    {
                        if (NavigationBarViewType == 3 || NavigationBarViewType == 4)
                            Grid.SetRow(pageContentContainer, 0);
                        else
                            Grid.SetRow(pageContentContainer, 1);
                    }

                    grid.Children.Add(pageContentContainer);

                    dtNavigationBar = new DTNavigationBar
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        IsVisible = false,
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        VerticalOptions = LayoutOptions.Start
                    };

                    // View type 4 with bar type other than 5 keeps the bar at its natural width,
                    // aligned to the start, instead of stretching it across the page.
                    if (NavigationBarType != 5 && NavigationBarViewType == 4)
                    {
                        dtNavigationBar.HorizontalOptions = Xamarin.Forms.LayoutOptions.Start;
                    }
                    else
                    {
                        dtNavigationBar.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                    }

                    Grid.SetRow(dtNavigationBar, 0);
                    grid.Children.Add(dtNavigationBar);

                    // Replaces the page's whole Content with the grid, so anything assigned to
                    // Content before is discarded.
                    Content = grid;
                }
                // Later assignments only swap the container's child and leave the bar and grid in
                // place.
                pageContentContainer.Content = value;
            }
        }

        /// <summary>
        /// The propertyChanging callback is empty, so setting the property has no side effect
        /// beyond storing the value.
        /// </summary>
        public static BindableProperty ContentViewClassTypeProperty = BindableProperty.Create(

            propertyName: "ContentViewClassType",
            returnType: typeof(Type),

            declaringType: typeof(DTPageBase),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: (d, oldValue, newValue) =>
            {
            },
            coerceValue: null,
            defaultValueCreator: null);


        /// <summary>
        /// Reentrancy guard, so that property changes raised during SetContentView cannot start a
        /// nested swap.
        /// </summary>
        protected bool setContentViewInProgress;

        public System.Type ContentViewClassType
        {
            get { return (Type)GetValue(ContentViewClassTypeProperty); }
            set
            {
                SetValue(ContentViewClassTypeProperty, value);
            }
        }

        /// <summary>
        /// Alias for PageContent that subclasses can override to wrap the view, for example in a
        /// ScrollView or Grid, which IsContentViewEqual recognises.
        /// </summary>
        public virtual View ViewContainer
        {
            get
            {
                if (PageContent == null || PageContent == null)
                    return null;
                else
                    return PageContent;
            }
            set
            {
                PageContent = value;
            }
        }

        /// <summary>
        /// Reports whether the view is already shown, either directly or as a wrapper's content.
        /// The wrapper checks compare against frContentView; SetContentView calls this after
        /// storing value there, so both refer to the same view.
        /// </summary>
        public virtual bool IsContentViewEqual(DTViewBase value)
        {
            if (value == null && ViewContainer == null)
                return true;

            if (ViewContainer != null && value == null)
                return false;
            if (ViewContainer == null && value != null)
                return false;

            if (value == (object)ViewContainer)
                return true;
            if (ViewContainer != null && ViewContainer is ScrollView && ((ScrollView)ViewContainer).Content == frContentView)
            {
                return true;
            }

            if (ViewContainer != null && ViewContainer is Grid && ((Grid)ViewContainer).Children.Contains(frContentView))
            {
                return true;
            }
            return false;
        }

        public virtual void SetContentView(DTViewBase value)
        {
            if (setContentViewInProgress)
                return;

            setContentViewInProgress = true;

            // The old view is retired only if it is not the one being set again: hidden, disabled,
            // removed from the container and unhooked from the OK and Cancel events.
            if (frContentView != null && frContentView != value && ViewContainer != value)
            {
                frContentView.Visible = false;
                frContentView.Enabled = false;
                ViewContainer = null;
                frContentView.OKClickChanged -= OnOKClick1;
                frContentView.CancelClickChanged -= OnCancelClick1;
            }

            frContentView = null;
            if (value != null)
            {
                frContentView = value;

                ContentViewClassType = frContentView.GetType();

                frContentView.Margin = new Thickness(0, 0, 0, 0);

                // Marks the view as driven by this page, which the lifecycle forwarders above
                // require before passing any event on.
                frContentView.CustomLifecycleEvents = true;

                // The first call sets the types so that building the grid in SetContentView1 picks
                // the right layout. The second call below configures the bar, which only exists
                // once the grid has been built.
                if (frContentView.NavigationBarType != -1)
                {
                    SetNavigationBarType(frContentView.NavigationBarType, frContentView.NavigationBarViewType);
                }

                frContentView.HorizontalOptions = LayoutOptions.Fill;
                frContentView.VerticalOptions = LayoutOptions.Fill;

                // Skips reassigning the container when the view is already displayed, avoiding a
                // needless remove and add.
                if (!IsContentViewEqual(frContentView))
                {
                    SetContentView1(frContentView);
                }
                if (frContentView.NavigationBarType != -1)
                {
                    SetNavigationBarType(frContentView.NavigationBarType, frContentView.NavigationBarViewType);
                }

                frContentView.Visible = true;
                frContentView.Enabled = true;

                // Unsubscribing first keeps the handlers attached exactly once, even when the same
                // view is set again.
                frContentView.OKClickChanged -= OnOKClick1;
                frContentView.CancelClickChanged -= OnCancelClick1;
                
                frContentView.OKClickChanged += OnOKClick1;
                frContentView.CancelClickChanged += OnCancelClick1;
            }
            else
            {
                ContentViewClassType = null;
            }

            setContentViewInProgress = false;
            // Layout is invalidated after the guard is cleared, both when a view was placed and
            // when the content was cleared.
            InvalidateLayout();
        }

        public virtual void SetContentView1(DTViewBase value)
        {
            if (value != null)
            {
                // The view's title is copied only when it is non-empty and the page has no title
                // of its own.
                if ((value.Title ?? "") != "")
                {
                    if ((Title ?? "") == "")
                        Title = value.Title;
                }
            }

            // The page takes the view's BackColor unless the page has a background image, which
            // would otherwise be covered.
            if (value != null && BackgroundImageSource == null)
            {
                BackColor = value.BackColor;
            }

            ViewContainer = value;
        }

        protected bool resizable = true;

        /// <summary>
        /// The ShowTopBar and ShowBottomBar flags are only stored here; nothing in this class reads
        /// them.
        /// </summary>
        protected bool showBottomBar = true;
        protected bool showTopBar = true;

        public virtual bool ShowTopBar
        {
            get { return showTopBar; }
            set { showTopBar = value; }
        }

        public virtual bool ShowBottomBar
        {
            get { return showBottomBar; }
            set { showBottomBar = value; }
        }
    }
}
