/*
 * Builds tab headers. DTTabViewBarItem stacks an icon label over a text label and refreshes both
 * from its DTDONavItem binding context whenever that context or IsSelected changes. DTTabViewCtrl
 * lays a DTTabViewBar above a content grid and hands both to the base DTTabView.
 */
using GALRALIX.Lib.Ctrl;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// One header of a DTTabViewBar: the icon and label of the DTDONavItem it is bound to.
    /// </summary>
    public class DTTabViewBarItem : ContentView
    {
        public int ViewMode { get; set; }
        public int ViewMode2 { get; set; }

        /// <summary>
        /// The change callback runs UpdateMeasures, so toggling selection re-bolds the label
        /// without a rebind.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(DTTabViewBarItem), false,
            propertyChanged: (b, o, n) => ((DTTabViewBarItem)b).UpdateMeasures());

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        protected Label icon;
        protected Label label;

        public DTTabViewBarItem()
        {
            icon = new Label { HorizontalTextAlignment = TextAlignment.Center };
            label = new Label { HorizontalTextAlignment = TextAlignment.Center };
            Content = new StackLayout { Spacing = 2, Padding = new Thickness(8, 4), Children = { icon, label } };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateMeasures();
        }

        /// <summary>
        /// Shows the bound item's label (the short one in the narrow view mode 2) and icon, and
        /// marks the selected header.
        /// </summary>
        public void UpdateMeasures()
        {
            var item = BindingContext as DTDONavItem;
            // Until a DTDONavItem is bound, nothing is shown or changed.
            if (item == null) return;
            // View mode 2 uses LabelShort1; any other mode uses the full Label.
            label.Text = ViewMode == 2 ? item.LabelShort1 : item.Label;
            icon.Text = DSIconFA4.GetIconStr(item.IconSymbol);
            // An IconSymbol of 0 hides the icon label, so only the text shows.
            icon.IsVisible = item.IconSymbol != 0;
            label.FontAttributes = IsSelected ? FontAttributes.Bold : FontAttributes.None;
        }
    }

    /// <summary>
    /// A DTTabView with its bar above the tab content.
    /// </summary>
    public class DTTabViewCtrl : DTTabView
    {
        public new DTTabViewBar TabBar
        {
            // Returns null when the base bar is not a DTTabViewBar.
            get { return base.TabBar as DTTabViewBar; }
            set { base.TabBar = value; }
        }

        public DTTabViewCtrl()
        {
        }

        public override void OnBuild(bool rebuild = false)
        {
            // Building is skipped once content exists, unless rebuild is set; a rebuild replaces
            // the whole grid and bar.
            if (this.Content != null && rebuild == false)
            {
                return;
            }
            var bar = new DTTabViewBar();
            var container = new Grid();
            var gd = new Grid { RowSpacing = 0 };
            // Row 0 sizes to the bar, and row 1 takes the rest for the tab content.
            gd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gd.Children.Add(bar, 0, 0);
            gd.Children.Add(container, 0, 1);
            this.Content = gd;

            this.SetTabContainer(container);
            this.SetTabBar(bar);
            this.navItemsUpdateStatus = 4;
        }
    }
}
