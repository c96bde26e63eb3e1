using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// One tab of a DTTabView: its header data and the view it shows.
    /// </summary>
    public class DTTabItem : DTDONavItem
    {
        public string Title { get => Name; set => Name = value; }

        public View ContentView { get; set; }

        /// <summary>
        /// The content view is disposed with the item.
        /// </summary>
        public bool ContentViewAutoDispose { get; set; }

        public bool IsContentLoaded { get; set; }

        /// <summary>
        /// The content is loaded again each time the tab is selected.
        /// </summary>
        public bool DoReloadContentOnSelected { get; set; }

        public DTTabItem()
        {
        }

        public virtual async Task OnTabItemLoading(DTTabView tabView, object sender, EventArgs args)
        {
            if (DoReloadContentOnSelected) IsContentLoaded = false;
        }

        /// <summary>
        /// A tab without a view of its own shows the view its navigation data names (a report tab:
        /// NavPageClassType with NavSubPage and ParamsString), put into the tab view's container.
        /// </summary>
        public virtual async Task OnTabItemLoaded(DTTabView tabView, object sender, EventArgs args)
        {
            if (!IsContentLoaded && ContentView == null && NavPageClassType != null)
            {
                View view = Activator.CreateInstance(NavPageClassType) as View;
                if (view is DTView)
                {
                    string s = ParamsString;
                    if ((NavSubPage ?? "") != "") s = s + "&SubPage=" + NavSubPage;
                    ((DTView)view).ParamsString = s;
                }
                ContentView = view;
                ContentViewAutoDispose = true;
                await tabView.LoadContentView(this, ContentView, 1);
            }
            IsContentLoaded = true;
        }

        public virtual async Task OnTabItemUnloading(DTTabView tabView, object sender, EventArgs args)
        {
        }

        /// <summary>
        /// A view made from the navigation data is dropped when its tab is left, if the tab reloads
        /// its content on each selection.
        /// </summary>
        public virtual async Task OnTabItemUnloaded(DTTabView tabView, object sender, EventArgs args)
        {
            if (DoReloadContentOnSelected && ContentViewAutoDispose && NavPageClassType != null && ContentView != null)
            {
                View view = ContentView;
                ContentView = null;
                await tabView.LoadContentView(this, view, 2);
                (view as IDisposable)?.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (ContentViewAutoDispose && ContentView is IDisposable)
            {
                ((IDisposable)ContentView).Dispose();
            }
            ContentView = null;
            base.Dispose(disposing);
        }
    }

    public class DTTabItemList : DSArrayList<DTTabItem>
    {
        public DTTabItemList()
        {
        }

        public void DisposeAndClear()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i]?.Dispose();
            }
            Clear();
        }
    }

    /// <summary>
    /// Wraps a tab's content and carries its header, so that DTTabView can build its items from
    /// the views it holds.
    /// </summary>
    public class DTTabItemControl : ContentView
    {
        public DTTabItem HeaderData { get; set; }

        public DTTabItemControl()
        {
        }
    }
}
