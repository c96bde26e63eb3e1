/*
 * Hosts a single DTViewBase inside a dialog page, lays it out under an optional custom navigation
 * bar, and forwards the page's open, close and lifecycle events to that view. SetContentView is
 * the entry point. It detaches any previous view and applies the new view's navigation bar
 * settings. It then places the view through SetContentView1 into ViewContainer, which is
 * PageContent, and subscribes to the view's OK and Cancel events so they set DialogResult and
 * close the dialog. PageContent builds the Grid holding the bar and a content container only on
 * its first assignment, so the NavigationBarType and NavigationBarViewType in effect at that
 * moment fix the row layout. The lifecycle overrides reach the view only after SetContentView has
 * switched on its CustomLifecycleEvents, and they stamp LifecycleStatus from 5 up to 10 in load,
 * start, resume, pause and stop order.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

using Xamarin.Forms;

using GALRALIX.Lib;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;

using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTDialogPage : DSDialogPage
    {
        /// <summary>
        /// The hosted view. It stays null until SetContentView receives a non-null view, and every
        /// forwarding method below checks for null first.
        /// </summary>
        protected DTViewBase frContentView = null;

        protected bool resizable = false;
        protected bool showTopBar = true;
        protected bool showBottomBar = false;

        /// <summary>
        /// -1 means no bar type has been chosen, so OnLoad skips SetNavigationBarType. 1 shows the
        /// platform NavigationPage bar, and 2 to 5 show the custom DTNavigationBar.
        /// </summary>
        public int NavigationBarType = -1;
        /// <summary>
        /// The PageContent setter reads this when it first builds the layout. Values 3 and 4 lay
        /// the bar over the content instead of giving it its own row, unless NavigationBarType is
        /// 5.
        /// </summary>
        public int NavigationBarViewType = 1;

        /// <summary>
        /// Net effect of the constructor: Resizable ends true, so content is placed directly rather
        /// than wrapped in a ScrollView. The MinimizeBox and MaximizeBox assignments do nothing
        /// because those setters are empty.
        /// </summary>
        public DTDialogPage(IDSContext context) : base(context)
        {
            MaximizeBox = false;
            MinimizeBox = false;
            this.Resizable = false;

            Resizable = true;
            ShowBottomBar = false;
        }

        /// <summary>
        /// Applies the same settings as the context constructor.
        /// </summary>
        public DTDialogPage() : base()
        {
            MaximizeBox = false;
            MinimizeBox = false;
            this.Resizable = false;

            Resizable = true;
            ShowBottomBar = false;
        }

        /// <summary>
        /// Drops the reference to the hosted view before the base class disposes; the view itself
        /// is not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            frContentView = null;

            base.Dispose(disposing);
        }

        public override async System.Threading.Tasks.Task OnOpened(EventArgs e)
        {
            if (frContentView != null)
            {
                await frContentView.OnOpened(e);
            }

            await base.OnOpened(e);
        }

        /// <summary>
        /// Returns true to keep the dialog open. The hosted view can veto by returning true or by
        /// setting Cancel on a CancelEventArgs, and in either case the base check is skipped.
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> OnClosing(EventArgs e)
        {
            if (frContentView != null)
            {
                if (await frContentView.OnClosing(e) || (e is CancelEventArgs && ((CancelEventArgs)e).Cancel == true))
                {
                    return true;
                }
            }

            return await base.OnClosing(e);
        }

        public override async System.Threading.Tasks.Task OnClosed(EventArgs e)
        {
            if (frContentView != null)
            {
                await frContentView.OnClosed(e);
            }

            await base.OnClosed(e);
        }
        /// <summary>
        /// These async void bridges fit the EventHandler signature, so the view's OKClickChanged
        /// and CancelClickChanged events can reach the overridable Task-returning handlers.
        /// </summary>
        private async void OnCancelClick1(Object sender, EventArgs e)
        {
            await this.OnCancelClick(sender, e);
        }

        private async void OnOKClick1(Object sender, EventArgs e)
        {
            await OnOKClick(sender, e);
        }

        /// <summary>
        /// Override this to react before closing. The base version records the result before Close,
        /// so a caller reading DialogResult after the dialog closes sees Cancel or OK.
        /// </summary>
        public virtual async System.Threading.Tasks.Task OnCancelClick(Object sender, EventArgs e)
        {
            this.DialogResult = DSDialogBoxResult.Cancel;
            await this.Close();
        }

        public virtual async System.Threading.Tasks.Task OnOKClick(Object sender, EventArgs e)
        {
            this.DialogResult = DSDialogBoxResult.OK;
            await this.Close();
        }
        /// <summary>
        /// The bar type is applied before base.OnLoad. Before the view's OnLoad, any status below 5
        /// or at 9 and above becomes 5; after it, any status below 6 or at 9 and above becomes 6. A
        /// stopped view at 10 therefore goes to 5 and then 6, while a view already at 7 or 8 keeps
        /// its value.
        /// </summary>
        public override async System.Threading.Tasks.ValueTask OnLoad(EventArgs e)
        {
            if (NavigationBarType != -1)
            {
                SetNavigationBarType(NavigationBarType, NavigationBarViewType);
            }

            await base.OnLoad(e);

            if (frContentView != null && frContentView.CustomLifecycleEvents && DSControl.DisableLoadEvent == false)
            {
                if (frContentView.LifecycleStatus < 5 || frContentView.LifecycleStatus >= 9)
                {
                    frContentView.LifecycleStatus = 5;
                }

                await frContentView.OnLoad(e);

                if (frContentView.LifecycleStatus < 6 || frContentView.LifecycleStatus >= 9)
                {
                    frContentView.LifecycleStatus = 6;
                }
            }
        }

        /// <summary>
        /// Start and load are both skipped when DSControl.DisableLoadEvent is set; resume and pause
        /// are not gated by it.
        /// </summary>
        public override async System.Threading.Tasks.ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);

            if (frContentView != null && frContentView.CustomLifecycleEvents && DSControl.DisableLoadEvent == false)
            {
                frContentView.LifecycleStatus = 7;

                await frContentView.OnStart(e);
            }
        }

        /// <summary>
        /// Status 8 is written only after the view's OnResume completes, while pause writes 9
        /// before calling the view. The base page runs first on resume and last on pause.
        /// </summary>
        public override async System.Threading.Tasks.ValueTask OnResume(EventArgs e)
        {
            await base.OnResume(e);

            if (frContentView != null && frContentView.CustomLifecycleEvents)
            {
                await frContentView.OnResume(e);

                frContentView.LifecycleStatus = 8;
            }
        }

        public override async System.Threading.Tasks.ValueTask OnPause(EventArgs e)
        {
            if (frContentView != null && frContentView.CustomLifecycleEvents)
            {
                frContentView.LifecycleStatus = 9;

                await frContentView.OnPause(e);
            }

            await base.OnPause(e);
        }

        /// <summary>
        /// Stop is gated by DSControl.DisableUnLoadEvent and writes 10 after the view has stopped.
        /// OnDestroy forwards the call without touching the status.
        /// </summary>
        public override async System.Threading.Tasks.ValueTask OnStop(EventArgs e)
        {
            if (frContentView != null && frContentView.CustomLifecycleEvents && DSControl.DisableUnLoadEvent == false)
            {
                await frContentView.OnStop(e);

                frContentView.LifecycleStatus = 10;
            }

            await base.OnStop(e);
        }

        public override async System.Threading.Tasks.ValueTask OnDestroy(EventArgs e)
        {
            if (frContentView != null && frContentView.CustomLifecycleEvents)
            {
                await frContentView.OnDestroy(e);
            }

            await base.OnDestroy(e);
        }

        /// <summary>
        /// Assignment goes through SetContentView, so assigning the view already shown
        /// re-subscribes its handlers but does not place it again.
        /// </summary>
        public DTViewBase ContentView
        {
            get
            {
                return frContentView;
            }
            set
            {
                this.SetContentView(value);
            }
        }

        /// <summary>
        /// This can run before PageContent has been set; GetDTNavigationBar is then null, and only
        /// the stored fields and the platform bar flag change. Example: bar_type 3 hides the
        /// platform bar and shows the custom bar with a left chevron that runs OnNavBarBackTapped.
        /// bar_type 1 shows the platform bar and leaves the custom one hidden.
        /// </summary>
        public virtual void SetNavigationBarType(int bar_type, int bar_view_type)
        {
            this.NavigationBarType = bar_type;
            this.NavigationBarViewType = bar_view_type;

            NavigationPage.SetHasNavigationBar(this, bar_type == 1);

            DTNavigationBar dtNavigationBar = this.GetDTNavigationBar();

            if (dtNavigationBar != null)
            {
                dtNavigationBar.IsVisible = (bar_type == 2 || bar_type == 3 || bar_type == 4 || bar_type == 5);

                if (bar_type == 3)
                {
                    // Removing before adding keeps the handler attached once, however many times
                    // the type is applied. Delegate removal matches by target and method, so a new
                    // EventHandler instance still removes the earlier one.
                    dtNavigationBar.LeftNav1Tapped -= new EventHandler(this.OnNavBarBackTapped);
                    dtNavigationBar.LeftNav1Tapped += new EventHandler(this.OnNavBarBackTapped);

                    dtNavigationBar.SetLeft1Icon(DSIconFA4Icon.ChevronLeft);
                }
                else if (bar_type == 4)
                {
                    dtNavigationBar.LeftNav1Tapped -= new EventHandler(this.OnNavBarMasterDetailTapped);
                    dtNavigationBar.LeftNav1Tapped += new EventHandler(this.OnNavBarMasterDetailTapped);

                    dtNavigationBar.SetLeft1Icon(DSIconFA4Icon.Bars);
                }
                else
                {
                    // For types other than 3 and 4, the left button has neither handler attached.
                    dtNavigationBar.LeftNav1Tapped -= new EventHandler(this.OnNavBarMasterDetailTapped);
                    dtNavigationBar.LeftNav1Tapped -= new EventHandler(this.OnNavBarBackTapped);
                }

                dtNavigationBar.SetTitle(this.Title);
                dtNavigationBar.SetViewType(bar_type, bar_view_type);
            }
        }

        public void SetTitle(string s)
        {
            this.Title = s;

            // Only types 2, 3 and 4 push the title to the custom bar here; type 5 gets its title
            // only when SetNavigationBarType runs.
            if (this.NavigationBarType == 2 || this.NavigationBarType == 3 || this.NavigationBarType == 4)
            {
                this.GetDTNavigationBar()?.SetTitle(s);
            }
        }

        /// <summary>
        /// OnBackButtonPressed returning true means the press was handled, so the dialog stays
        /// open.
        /// </summary>
        private async void OnNavBarBackTapped(Object sender, EventArgs e)
        {
            if (this.OnBackButtonPressed())
            {
                return;
            }

            await this.Close();
        }

        /// <summary>
        /// Walks up the Parent chain from this page to the nearest DTMasterDetailPage and toggles
        /// its flyout. If no ancestor is one, the tap does nothing.
        /// </summary>
        private async void OnNavBarMasterDetailTapped(Object sender, EventArgs e)
        {
            Element element = this;

            while (element != null && (element is not DTMasterDetailPage))
            {
                element = element.Parent;
            }

            if (element != null && (element is DTMasterDetailPage))
            {
                DTMasterDetailPage masterDetailPage = (DTMasterDetailPage)element;

                masterDetailPage.IsPresented = !masterDetailPage.IsPresented;
            }
        }

        private DTNavigationBar dtNavigationBar = null;

        /// <summary>
        /// Returns null until the PageContent setter has built the layout for the first time.
        /// </summary>
        public virtual DTNavigationBar GetDTNavigationBar()
        {
            return dtNavigationBar;
        }

        private ContentView pageContentContainer = null;

        /// <summary>
        /// The first assignment, even of null, builds the Grid and DTNavigationBar and replaces the
        /// page's Content. Later assignments only swap the container's child, so changing bar types
        /// afterwards does not rebuild the rows. Example: type 2 with view type 1 gives an Auto row
        /// for the bar and a Star row for the content, while view type 3 gives one cell shared by
        /// both.
        /// </summary>
        public virtual View PageContent
        {
            get
            {
                // Returns null when the layout has not been built or the container holds no child.
                if (pageContentContainer?.Content == null || pageContentContainer.Content == null)
                {
                    return null;
                }

                return pageContentContainer.Content;
            }
            set
            {
                if (pageContentContainer == null)
                {
                    Grid content = new Grid
                    {
                        BackgroundColor = DSColor.Transparent,

                        Margin = new Thickness(0, 0, 0, 0),
                        Padding = new Thickness(0, 0, 0, 0),

                        RowSpacing = 0,
                    };

                    // The grid gets two rows only when the bar needs its own space. With view type
                    // 3 or 4, and a bar type other than 5, it has no row definitions, so the
                    // container and the bar share one cell.
                    if (this.NavigationBarType == 5 || (this.NavigationBarViewType != 3 && this.NavigationBarViewType != 4))
                    {
                        content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                    }

                    pageContentContainer = new ContentView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,

                        BackgroundColor = DSColor.Transparent,

                        Margin = new Thickness(0, 0, 0, 0),
                        Padding = new Thickness(0, 0, 0, 0),
                    };

                    if (this.NavigationBarType != 5)
                    {
                        if (this.NavigationBarViewType == 3 || this.NavigationBarViewType == 4)
                        {
                            Grid.SetRow(pageContentContainer, 0);
                        }
                        else
                        {
                            Grid.SetRow(pageContentContainer, 1);
                        }
                    }
                    else
                    {
                        Grid.SetRow(pageContentContainer, 1);
                    }

                    // The bar is added after the container, so when both share a cell it is drawn
                    // above the content.
                    content.Children.Add(pageContentContainer);

                    // The bar starts hidden; SetNavigationBarType decides its visibility from the
                    // bar type.
                    this.dtNavigationBar = new DTNavigationBar
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        IsVisible = false,

                        Margin = new Thickness(0, 0, 0, 0),
                        Padding = new Thickness(0, 0, 0, 0),

                        VerticalOptions = LayoutOptions.Start,
                    };

                    // View type 4 sizes the bar to its own width at the left instead of spanning
                    // the page.
                    if (this.NavigationBarType != 5 && this.NavigationBarViewType == 4)
                    {
                        dtNavigationBar.HorizontalOptions = LayoutOptions.Start;
                    }
                    else
                    {
                        dtNavigationBar.HorizontalOptions = LayoutOptions.FillAndExpand;
                    }

                    Grid.SetRow(dtNavigationBar, 0);

                    content.Children.Add(dtNavigationBar);

                    this.Content = content;
                }

                pageContentContainer.Content = value;
            }
        }
        /// <summary>
        /// Alias for PageContent. The rest of this class uses it as the slot where the hosted view,
        /// or its ScrollView wrapper, lives.
        /// </summary>
        public virtual View ViewContainer
        {
            get
            {
                if (PageContent == null || PageContent == null)
                {
                    return null;
                }

                return PageContent;
            }
            set
            {
                PageContent = value;
            }
        }

        /// <summary>
        /// True when value is what occupies ViewContainer, either directly or as the child of a
        /// ScrollView or Grid; both being null also counts as equal. The wrapper checks compare
        /// against frContentView rather than value, which are the same object when SetContentView
        /// calls this.
        /// </summary>
        public virtual bool IsContentViewEqual(DTViewBase value)
        {
            if (value == null && ViewContainer == null)
            {
                return true;
            }
            if (ViewContainer != null && value == null)
            {
                return false;
            }
            if (ViewContainer == null && value != null)            
            {
                return false;
            }

            if (value == ViewContainer)
            {
                return true;
            }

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

        /// <summary>
        /// The old view is detached only when it differs from value and is not already the
        /// container content. frContentView is then cleared, so a null value leaves the page with
        /// no hosted view. SetNavigationBarType runs twice: the first call stores the view's bar
        /// types before SetContentView1 may build the grid, which reads them, and the second
        /// configures the DTNavigationBar that now exists.
        /// </summary>
        public virtual void SetContentView(DTViewBase value)
        {
            if (frContentView != null && frContentView != value && ViewContainer != value)
            {
                frContentView.Visible = false;
                frContentView.Enabled = false;

                this.ViewContainer = null;

                frContentView.OKClickChanged -= new EventHandler(OnOKClick1);
                frContentView.CancelClickChanged -= new EventHandler(OnCancelClick1);
            }

            frContentView = null;

            if (value != null)
            {
                frContentView = value;
                frContentView.Margin = new Thickness(0, 0, 0, 0);

                // Turns on lifecycle forwarding from the overrides above to this view.
                frContentView.CustomLifecycleEvents = true;

                if (frContentView.NavigationBarType != -1)
                {
                    SetNavigationBarType(frContentView.NavigationBarType, frContentView.NavigationBarViewType);
                }

                frContentView.HorizontalOptions = LayoutOptions.Fill;
                frContentView.VerticalOptions = LayoutOptions.Fill;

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

                // Removing and then adding means repeated calls with the same view subscribe each
                // handler only once.
                frContentView.OKClickChanged -= new EventHandler(OnOKClick1);
                frContentView.CancelClickChanged -= new EventHandler(OnCancelClick1);

                frContentView.OKClickChanged += new EventHandler(OnOKClick1);
                frContentView.CancelClickChanged += new EventHandler(OnCancelClick1);
            }

            this.InvalidateLayout();
        }

        /// <summary>
        /// Title and background colour are copied from the view only when the page has none of its
        /// own. The object placed is frContentView, not value, so this expects SetContentView to
        /// have stored the view first.
        /// </summary>
        public virtual void SetContentView1(DTViewBase value)
        {
            if (value != null)
            {
                if ((value.Title ?? "") != "")
                {
                    if ((this.Title ?? "") == "")
                    {
                        this.Title = value.Title;
                    }
                }
            }
            
            if (value != null && this.BackgroundImageSource == null)
            {
                this.BackColor = value.BackColor;
            }

            // A non-resizable dialog scrolls its content inside a ScrollView. The constructors
            // leave Resizable true, so direct placement is the default.
            if (!Resizable)
            {
                ScrollView scrollView = new ScrollView();
                scrollView.HorizontalOptions = LayoutOptions.Fill;
                scrollView.VerticalOptions = LayoutOptions.Fill;

                this.ViewContainer = scrollView;
                scrollView.Content = frContentView;
            }
            else
            {
                this.ViewContainer = frContentView;
            }
        }

        public virtual bool Resizable
        {
            get { return resizable; }
            set { resizable = value; }
        }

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

        /// <summary>
        /// Always reports false and discards assignments, as does MaximizeBox.
        /// </summary>
        public bool MinimizeBox
        {
            get { return false; }
            set { }
        }
        public bool MaximizeBox
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Reads the container's current layout size, which in Xamarin.Forms is -1 by -1 until the
        /// first layout pass. It returns null when nothing is placed, and assignments are ignored.
        /// </summary>
        public DSSize ContentSize
        {
            get
            {
                if (ViewContainer == null)
                {
                    return null;
                }
                else
                {
                    return new DSSize(ViewContainer.Width, ViewContainer.Height);
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Looks up the context by this page's DSC. The helpers below resolve it again on every
        /// call rather than keeping it.
        /// </summary>
        public virtual MivoNexContext GetAppContext()
        {
            return MivoNexContext.G(this.DSC);
        }

        public virtual MivoNexSessionContext GetAppSessionContext()
        {
            return this.GetAppContext().GetAppSessionContext();
        }
        public string GetPropString(string key_type, string cat, string k, string default_value)
        {
            return this.GetAppContext().GetPropString(key_type, cat, k, default_value);
        }
        public Int64 GetPropInt(string key_type, string cat, string k, Int64 default_value=0)
        {
            return this.GetAppContext().GetPropInt(key_type, cat, k, default_value);
        }
        public Int64 CheckPermission(String k, Int64 default_value=0)
        {
            return this.GetAppContext().CheckPermission(k, default_value);
        }
        public string GetText(string s)
        {
            return this.GetAppContext().GetText(s);
        }
    }
}
