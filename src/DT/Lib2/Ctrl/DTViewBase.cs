/*
 * View base that forwards its navigation-bar, back-button, background and title settings to the
 * master parent returned by GetDSMasterParent(false). It picks the call by the parent's type:
 * DTPageBase, DTDialogPage, DSPage or plain Page. The view can host itself in a new modal
 * DTDialogPage through ShowModalAsync or in a DTPageBase through Show, and IsDialogFormMode
 * records which one is active. OK and Cancel handlers are kept in fields that the OnOKClickChanged
 * and OnCancelClickChanged methods raise and that Dispose drops.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;

using GALRALIX.Lib.Base;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Graphic;
using GALRALIX.Lib.Graphic.Map;
using GALRALIX.Lib.Utils;

using GALRALIX.Lib.Common.App;
using GALRALIX.Lib.Common.App.DO;

namespace GALRALIX.DT.Lib2.Ctrl {
    public class DTViewBase : DTView {
        protected EventHandler onOKClick;
        protected EventHandler onCancelClick;

        /// <summary>
        /// Cached values set by SetNavigationBarType; they are stored even when no parent is found.
        /// </summary>
        public int NavigationBarType = 3;
        public int NavigationBarViewType = 1;

        /// <summary>
        /// True only while ShowModalAsync is awaiting its dialog; Show sets it to false.
        /// </summary>
        protected bool IsDialogFormMode = false;


        public DTViewBase() {

        }

        public DTViewBase(IDSContext context) : base(context) {

        }

        protected override void Dispose(bool disposing) {
            this.onOKClick = null;
            this.onCancelClick = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stores the types, then forwards them to a DTPageBase or DTDialogPage parent; any other
        /// parent only gets its navigation bar shown or hidden.
        /// </summary>
        public virtual void SetNavigationBarType(int bar_type, int bar_view_type)
        {
            this.NavigationBarType = bar_type;
            this.NavigationBarViewType = bar_view_type;
            VisualElement v = this.GetDSMasterParent(false);
            if (v != null && v is DTPageBase) {
                ((DTPageBase)v).SetNavigationBarType(bar_type, bar_view_type);
            }
            else if (v != null && v is DTDialogPage) {
                ((DTDialogPage)v).SetNavigationBarType(bar_type, bar_view_type);
            }
            else if(v != null) {
                // Only bar type 1 shows the bar here; the default of 3, for example, hides it.
                NavigationPage.SetHasNavigationBar(v, (bar_type == 1));
            }
        }



        /// <summary>
        /// Returns null when there is no parent or when the parent is neither a DTPageBase nor a
        /// DTDialogPage.
        /// </summary>
        public virtual DTNavigationBar GetDTNavigationBar()
        {
            VisualElement v = this.GetDSMasterParent(false);
            if (v != null && v is DTPageBase) {
                return ((DTPageBase)v).GetDTNavigationBar();
            }
            else if (v != null && v is DTDialogPage) {
                return ((DTDialogPage)v).GetDTNavigationBar();
            }
            return null;
        }


        /// <summary>
        /// The value lives on the parent DSPage: the getter returns 0 and the setter does nothing
        /// when there is no such parent.
        /// </summary>
        public virtual int BlockBackButton {
            get {
                VisualElement v = this.GetDSMasterParent(false);
                if (v != null && v is DSPage){
                    return ((DSPage)v).BlockBackButton;
                }
                return 0;
            }
            set{
                VisualElement v = this.GetDSMasterParent(false);
                if (v != null && v is DSPage) {
                     ((DSPage)v).BlockBackButton = value;
                }
            }
        }

        /// <summary>
        /// Keeps the value on this view and also copies it to a parent Page's
        /// BackgroundImageSource.
        /// </summary>
        public override string BackgroundImage {
            get {
                return base.BackgroundImage;
            }
            set{
                base.BackgroundImage = value;

                VisualElement v = this.GetDSMasterParent(false);
                if (v != null && v is Page) {
                    ((Page)v).BackgroundImageSource = value;
                }
            }
        }

        /// <summary>
        /// Stores the title, then pushes it to the parent through SetTitle for the two page types
        /// that have it, or to Page.Title for any other page.
        /// </summary>
        public override string Title
        {
            get
            {
                return base.Title;
            }

            set
            {
                base.Title = value;

                VisualElement v = this.GetDSMasterParent(false);
                if (v != null && v is DTPageBase) {
                    ((DTPageBase)v).SetTitle(value);
                }
                else if (v != null && v is DTDialogPage) {
                    ((DTDialogPage)v).SetTitle(value);
                }
                else if (v != null && v is Page) {
                    ((Page)v).Title = value;
                }
            }
        }

        /// <summary>
        /// Falls back to this view's UI context when none is given, and to this view's Title when
        /// title is null or empty. The form is always made resizable. After the dialog closes, the
        /// view is detached from the form, and the form is disposed after a 50 ms pause before the
        /// dialog result is returned.
        /// </summary>
        public virtual async Task<DSDialogBoxResult> ShowModalAsync(IDSUIContext context, String title = null, DSSize size = null, bool resizable = true, bool maximized = false, bool showtitle = true)
        {
            if (context == null) {
                context = this.GetDSUIContext();
            }
            IsDialogFormMode = true;

            DTDialogPage form = new DTDialogPage(context?.GetDSSessionContext());
            form.Resizable = true;
            if ((title ?? "") != "") {
                form.SetTitle(title);
            }
            else {
                form.SetTitle(Title);
            }
         
            form.ContentView = this;
            DSDialogBoxResult res = await form.ShowModalAsync(context);
            IsDialogFormMode = false;
            form.ContentView = null;

            
            await DSAsyncHelper.SleepAsync(50);
            form.Dispose();

            return (res);
        }

        /// <summary>
        /// Uses the same context and title fallbacks as ShowModalAsync, but the page comes from
        /// DTPageBase.Create, and the original title argument, possibly null, is passed on to
        /// page.Show.
        /// </summary>
        public virtual async Task Show(IDSUIContext context, String title = null)
        {
            if(context == null)
            {
                context = this.GetDSUIContext();
            }

            IsDialogFormMode = false;
            DTPageBase page = DTPageBase.Create(this);
            if((title ?? "") != "")
            {
                page.SetTitle(title);
            }
            else
            {
                page.SetTitle(Title);
            }
            await page.Show(context, title);
        }

        /// <summary>
        /// Raises the Cancel handlers synchronously with this view as sender, so the returned task
        /// has finished before the method returns.
        /// </summary>
        public virtual async Task OnCancelClickChanged(EventArgs e)
        {
            if (onCancelClick != null) {
                onCancelClick(this, e);
            }
        }

        public virtual async Task OnOKClickChanged(EventArgs e) {
            if (onOKClick != null) {
                onOKClick(this, e);
            }
        }

        /// <summary>
        /// OKClickChanged and CancelClickChanged add to and remove from the handler fields that the
        /// two raise methods above invoke.
        /// </summary>
        public event EventHandler OKClickChanged
        {
            add { onOKClick += value; }
            remove { onOKClick -= value; }
        }

        public event EventHandler CancelClickChanged
        {
            add { onCancelClick += value; }
            remove { onCancelClick -= value; }
        }

        protected int mode0 = 1; //Edit or new etc
        protected int mode1 = 1; //New from

        public virtual int Mode0 {
            get { return (mode0); }
            set { mode0 = value; }
        }

        public virtual int Mode1 {
            get { return (mode1); }
            set { mode1 = value; }
        }

    }
}
