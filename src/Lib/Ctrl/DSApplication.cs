/*
 * Forwards the application's modal navigation events to the affected DSPage, so a page shown
 * modally gets the same navigating and navigated callbacks whether it is pushed directly or
 * wrapped in a NavigationPage. The four events arrive in the order pushing, pushed, popping,
 * popped, and each maps to the matching OnNavigating/OnNavigated method. When the page is a
 * NavigationPage, only its CurrentPage is notified. Context lookups pass the application itself to
 * DSUIContextHelper.
 */
using System;
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl
{
    public class DSApplication : Application, IDSUIContext, IDSContext
    {
        public DSApplication()
        {
            // Subscribing in the constructor means every instance forwards modal events without
            // any setup by subclasses.
            ModalPushing += OnModalPushing;
            ModalPushed += OnModalPushed;
            ModalPopping += OnModalPopping;
            ModalPopped += OnModalPopped;
        }

        /// <summary>
        /// As an async void handler, it returns to the event raiser at the first await that does
        /// not finish at once, so the page callback may complete after the push has moved on.
        /// </summary>
        public async void OnModalPushing(object sender, ModalPushingEventArgs e)
        {
            // The modal itself is checked first, so a DSPage that is also wrapped is never reached
            // through the NavigationPage branch.
            if (e?.Modal != null && e?.Modal is DSPage)
            {
                await ((DSPage)e.Modal).OnNavigatingTo(e);
            }
            else if (e?.Modal != null && e?.Modal is NavigationPage &&
                     ((NavigationPage) e.Modal).CurrentPage != null &&
                     ((NavigationPage) e.Modal).CurrentPage is DSPage)
            {
                await ((DSPage)((NavigationPage)e.Modal).CurrentPage).OnNavigatingTo(e);
            }
        }

        public async void OnModalPushed(object sender, ModalPushedEventArgs e)
        {
            if (e?.Modal != null && e?.Modal is DSPage)
            {
                await ((DSPage)e.Modal).OnNavigatedTo(e);
            }
            else if (e?.Modal != null && e?.Modal is NavigationPage &&
                     ((NavigationPage)e.Modal).CurrentPage != null &&
                     ((NavigationPage)e.Modal).CurrentPage is DSPage)
            {
                await ((DSPage)((NavigationPage)e.Modal).CurrentPage).OnNavigatedTo(e);
            }
        }

        /// <summary>
        /// Forwarded to OnNavigatingFrom, which may set Cancel on these same event args when the
        /// page's OnClosing returns true.
        /// </summary>
        public async void OnModalPopping(object sender, ModalPoppingEventArgs e)
        {
            if (e?.Modal != null && e?.Modal is DSPage)
            {
                await ((DSPage)e.Modal).OnNavigatingFrom(e);
            }
            else if (e?.Modal != null && e?.Modal is NavigationPage &&
                     ((NavigationPage)e.Modal).CurrentPage != null &&
                     ((NavigationPage)e.Modal).CurrentPage is DSPage)
            {
                await ((DSPage)((NavigationPage)e.Modal).CurrentPage).OnNavigatingFrom(e);
            }
        }

        /// <summary>
        /// Reaching OnNavigatedFrom can destroy and dispose the page, depending on its
        /// IsDestroyOnUnload setting.
        /// </summary>
        public async void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (e?.Modal != null && e?.Modal is DSPage)
            {
                await ((DSPage)e.Modal).OnNavigatedFrom(e);
            }
            else if (e?.Modal != null && e?.Modal is NavigationPage &&
                     ((NavigationPage)e.Modal).CurrentPage != null &&
                     ((NavigationPage)e.Modal).CurrentPage is DSPage)
            {
                await ((DSPage)((NavigationPage)e.Modal).CurrentPage).OnNavigatedFrom(e);
            }
        }

        /// <summary>
        /// Each of these three lookups hands the application to DSUIContextHelper, which resolves
        /// the context from it.
        /// </summary>
        public IDSUIContext GetDSUIContext()
        {
            return DSUIContextHelper.GetDSUIContext(this);
        }

        public IDSSessionContext GetDSSessionContext()
        {
            return DSUIContextHelper.GetDSSessionContext(this);
        }

        public IDSAppContext GetDSAppContext()
        {
            return DSUIContextHelper.GetDSAppContext(this);
        }
    }
}
