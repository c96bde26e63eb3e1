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

        public virtual async Task OnTabItemLoaded(DTTabView tabView, object sender, EventArgs args)
        {
            IsContentLoaded = true;
        }

        public virtual async Task OnTabItemUnloading(DTTabView tabView, object sender, EventArgs args)
        {
        }

        public virtual async Task OnTabItemUnloaded(DTTabView tabView, object sender, EventArgs args)
        {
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
