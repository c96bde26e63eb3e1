/*
 * A NavigationPage that carries a context and forwards push and pop notifications to DSPage
 * instances it hosts. Context lookups prefer the session context stored through SetDSContext and
 * fall back to resolving one from the page itself. Both constructors run Init, which subscribes
 * the navigation handlers and sets the bar colors. The handlers unwrap one level of nested
 * NavigationPage to reach a DSPage.
 */
using System;
using Xamarin.Forms;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib2.Ctrl;
using Xamarin.CommunityToolkit.Behaviors.Internals;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.Animations;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;

namespace GALRALIX.Lib.Ctrl
{
    public class DSNavigationPage : NavigationPage, IDSUIContext 
    {
        /// <summary>
        /// Holds the session context resolved from whatever was passed to SetDSContext, not the
        /// passed object itself, and stays null until set.
        /// </summary>
        protected IDSContext ds_context = null;

        /// <summary>
        /// Prefers the UI context resolved from this page and falls back to the session context
        /// when none is found.
        /// </summary>
        public virtual IDSContext UIC => GetDSUIContext() ?? GetDSSessionContext() as IDSContext;

        public virtual IDSUIContext UICo => GetDSUIContext();

        public virtual IDSSessionContext DSC => GetDSSessionContext();

        public virtual void SetDSContext(IDSContext c)
        {
            // Only the session context derived from c is kept, so a passed UI context is reduced
            // to its session context; passing null clears it.
            ds_context = c != null ? DSUIContextHelper.GetDSSessionContext(c) : null;
        }

        public virtual IDSContext GetDSContext()
        {
            return ds_context;
        }

        public virtual IDSUIContext GetDSUIContext()
        {
            return DSUIContextHelper.GetDSUIContext(this);
        }

        public virtual IDSSessionContext GetDSSessionContext()
        {
            // A context set explicitly wins, and lookup from this page is the fallback.
            return DSUIContextHelper.GetDSSessionContext(ds_context) ?? DSUIContextHelper.GetDSSessionContext(this);
        }

        public virtual IDSAppContext GetDSAppContext()
        {
            return DSUIContextHelper.GetDSAppContext(ds_context) ?? DSUIContextHelper.GetDSAppContext(this);
        }

        public DSNavigationPage(Page root) : base(root)
        {
            Init();

            // Copies the root page's title and icon so whatever hosts this navigation page shows
            // the root's values.
            this.Title = root.Title;
            this.IconImageSource = root.IconImageSource;
        }

        public DSNavigationPage()
        {
            Init();
        }

        private void Init()
        {
            // Init runs once per constructor call, so each instance subscribes these handlers
            // once.
            Pushed += OnPushed;
            Popped += OnPopped;
            PoppedToRoot += OnPopping;
            CtrlStyles ctrlStyles = new CtrlStyles();

            // On iOS the bar text color is left unchanged; on other platforms both colors come
            // from named resources, and the casts require those lookups to return Color values.
            if (Device.RuntimePlatform == Device.iOS)
                this.BarBackgroundColor = Color.FromHex("FAFAFA");
            else
            {
                this.BarBackgroundColor = (Color) DSUIHelper.GetResourcesStyle(this, "NavigationColor");
                this.BarTextColor = (Color) DSUIHelper.GetResourcesStyle(this, "NavigationText");
            }
        }

        private async void OnPushing(object sender, NavigationEventArgs e)
        {
            if (e?.Page != null && e?.Page is DSPage)
                await ((DSPage) e.Page).OnNavigatingTo(e);
            else if(e?.Page != null && e?.Page  is NavigationPage && ((NavigationPage) e.Page).CurrentPage != null && ((NavigationPage) e.Page).CurrentPage is DSPage)
                await ((DSPage) ((NavigationPage)  e.Page).CurrentPage).OnNavigatingTo(e);
        }
        /// <summary>
        /// Awaits OnNavigatedTo on the pushed page, or on the current page of a pushed
        /// NavigationPage; any other page type is ignored.
        /// </summary>
        private async void OnPushed(object sender, NavigationEventArgs e)
        {
            if (e?.Page != null && e?.Page is DSPage)
                await ((DSPage) e.Page).OnNavigatedTo(e);
            else if (e?.Page != null && e?.Page is NavigationPage && ((NavigationPage) e.Page).CurrentPage != null && ((NavigationPage) e.Page).CurrentPage is DSPage)
                await ((DSPage) ((NavigationPage)  e.Page).CurrentPage).OnNavigatedTo(e);

        }
        private async void OnPopping(object sender, NavigationEventArgs e)
        {
        }
        /// <summary>
        /// Uses the same unwrapping for the popped page but calls OnNavigatedFrom.
        /// </summary>
        private async void OnPopped(object sender, NavigationEventArgs e)
        {
            if (e?.Page != null && e?.Page is DSPage)
              await  ((DSPage)e.Page).OnNavigatedFrom(e);
            else if (e?.Page != null && e?.Page is NavigationPage && ((NavigationPage)e.Page).CurrentPage != null && ((NavigationPage)e.Page).CurrentPage is DSPage)
                await ((DSPage)((NavigationPage)e.Page).CurrentPage).OnNavigatedFrom(e);
        }      
    }
}
