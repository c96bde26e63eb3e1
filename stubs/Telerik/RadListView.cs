// Stand-in for Telerik UI for Xamarin (Telerik.XamarinForms.DataControls: RadListView), a commercial package that
// NuGet does not serve here. Only what DTFrList2Base, DTFrList2Base1(.xaml) and DTFrAlertList use: a list view over
// ItemsSource built on Xamarin.Forms.ListView (so rows are picked as in any ListView), with single, multiple or no
// selection, pull to refresh, the selected-item style and the item-swipe settings.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Telerik.XamarinForms.DataControls.ListView;
using SelectionMode = Telerik.XamarinForms.DataControls.ListView.SelectionMode;

namespace Telerik.XamarinForms.DataControls
{
    public class RadListView : Xamarin.Forms.ListView
    {
        SelectionMode selectionMode = SelectionMode.Single;

        public RadListView()
        {
            LayoutDefinition = new ListViewLinearLayout(this);
            ItemTapped += OnTapped;
            Refreshing += (sender, e) => RefreshRequested?.Invoke(this, new PullToRefreshRequestedEventArgs());
        }

        /// <summary>Single selects the tapped item; Multiple adds it to SelectedItems or takes it out; None selects nothing.</summary>
        public new SelectionMode SelectionMode
        {
            get { return selectionMode; }
            set
            {
                selectionMode = value;
                base.SelectionMode = value == SelectionMode.Single ? ListViewSelectionMode.Single : ListViewSelectionMode.None;
                if (value != SelectionMode.Multiple)
                    SelectedItems.Clear();
            }
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public ListViewItemStyle SelectedItemStyle { get; set; }

        public ListViewLinearLayout LayoutDefinition { get; private set; }

        public event EventHandler<PullToRefreshRequestedEventArgs> RefreshRequested;

        public void EndRefresh(bool animate)
        {
            EndRefresh();
        }

        public bool IsItemSwipeEnabled { get; set; }
        /// <summary>How far a swiped item opens (left, right).</summary>
        public Thickness SwipeOffset { get; set; }
        /// <summary>How far a finger moves before an item swipes.</summary>
        public double SwipeThreshold { get; set; }

        /// <summary>Closes an open item swipe. Rows here are picked, never swiped open, so there is none to close.</summary>
        public void EndItemSwipe(bool animate)
        {
        }

        void OnTapped(object sender, ItemTappedEventArgs e)
        {
            if (selectionMode != SelectionMode.Multiple || e.Item == null)
                return;
            if (!SelectedItems.Remove(e.Item))
                SelectedItems.Add(e.Item);
        }
    }

    public class PullToRefreshRequestedEventArgs : EventArgs
    {
    }
}

namespace Telerik.XamarinForms.DataControls.ListView
{
    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    /// <summary>The cell that an item template gives: it shows View.</summary>
    public class ListViewTemplateCell : ViewCell
    {
    }

    public class ListViewItemStyle
    {
        public Color BackgroundColor { get; set; }
        public Color BorderColor { get; set; }
        public Telerik.XamarinForms.Common.Location BorderLocation { get; set; }
        public double BorderWidth { get; set; }
    }

    /// <summary>Rows one under the other; ItemLength is the height of a row.</summary>
    public class ListViewLinearLayout
    {
        readonly Xamarin.Forms.ListView owner;

        internal ListViewLinearLayout(Xamarin.Forms.ListView owner)
        {
            this.owner = owner;
        }

        public double ItemLength
        {
            get { return owner.RowHeight; }
            set { owner.RowHeight = (int)value; }
        }
    }
}

namespace Telerik.XamarinForms.Common
{
    public enum Location
    {
        All
    }
}

// Named only in `using` directives of src/; a namespace needs a type to exist in metadata.
namespace Telerik.XamarinForms.ChartEngine.Shared { internal static class NamespaceHolder { } }
namespace Telerik.XamarinForms.Common.Model { internal static class NamespaceHolder { } }
namespace Telerik.XamarinForms.DataControls.ListView.Commands { internal static class NamespaceHolder { } }
namespace Telerik.XamarinForms.Input { internal static class NamespaceHolder { } }
namespace Telerik.XamarinForms.Input.Calendar { internal static class NamespaceHolder { } }
namespace Telerik.XamarinForms.Primitives { internal static class NamespaceHolder { } }
