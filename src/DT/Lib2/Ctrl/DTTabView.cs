/*
 * Implements a tab control that holds an ordered list of tab items and keeps two views in step
 * with it. The first is a content container, which may be a Layout, a DTCarouselView or a
 * ListView. The second is an optional bar, which may be a DTTabViewBar or a ListView. Taps in
 * either view are mapped back to a tab index, and SetSelectedIndex does the work: it deselects and
 * unloads the other items in the new item's group, loads and flags the new item, moves both views
 * to it and raises SelectionChanged. The field lastSelectedIndex holds the current position and is
 * reset to -1 when list changes make positions unreliable. The field navItemsUpdateStatus records
 * how stale the views are: most writes only raise it, Refresh and RefreshItems set it back to 0,
 * and at 4 or above DoItemSelected skips its load and unload work. The constructor calls OnBuild
 * first, so a Grid container exists before items are added.
 */
using System.Collections.Generic;

using GALRALIX.Lib.Ctrl;

using GALRALIX.Lib.Utils;

using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// Derives from DSControl and overrides its OnLoad, OnContentBuild and Dispose steps; the item
    /// list lives in the private navItems field and is reached through the NavItems property.
    /// </summary>
    public class DTTabView : DSControl
    {
        #region 外部使用的属性

        /// <summary>
        /// The runtime type of this view (Layout&lt;View&gt;, DTCarouselView or ListView) chooses
        /// the branch taken in UIItems, Refresh, LoadContentView, DoItemSelected and
        /// SetSelectedIndex. Assigning it directly skips the event wiring that SetTabContainer
        /// adds.
        /// </summary>
        public virtual View TabContainer { get; set; }
        /// <summary>
        /// Only a DTTabViewBar or a ListView is ever rebound or moved by the code here; a bar of
        /// any other type is ignored. Assign it through SetTabBar so that its tap or selection
        /// event reaches TabBar_ItemSelected.
        /// </summary>
        public virtual View TabBar { get; set; }
        /// <summary>
        /// When false, LoadContentView returns without adding or removing anything, whatever mode
        /// it is given.
        /// </summary>
        public bool AutoLoadContent { get; set; } = true;

        /// <summary>
        /// Applies only when the container is a plain layout: selection then toggles each item's
        /// ContentView.IsVisible. For carousel and ListView containers it is forced to false
        /// locally in DoItemSelected and SetSelectedIndex.
        /// </summary>
        public bool AutoVisibilityContent { get; set; } = true;

        /// <summary>
        /// When true, assigning UIItems or calling Refresh rebuilds NavItems from the container's
        /// children, but only when the first child is a DTTabItemControl.
        /// </summary>
        public bool AutoGetTabItemsFromUI { get; set; } = true;
        /// <summary>
        /// When true, OnLoad walks every tab once through DoPreloadContent before choosing a
        /// default selection. The constructor sets it to false after OnBuild.
        /// </summary>
        public bool PreloadContent { get; set; }

        /// <summary>
        /// Lets SetSelectedIndex run again for the index that is already selected, so a repeated
        /// tap fires the loading, loaded and SelectionChanged events a second time.
        /// </summary>
        public bool EnableSecondClick { get; set; }


        // NavItems发生过变化
        // TabContainer 发生变化 4   TabBar发生变化 2 
        // TabViewer_NavItems发生变化 1
        protected int navItemsUpdateStatus = 5;

        /// <summary>
        /// The setter compares the new list with the old one and, where positions may have shifted,
        /// clears the selection and raises the status to 4. Example: old [A,B] and new [A,C] of
        /// equal count mismatch by reference at index 1, so lastSelectedIndex becomes -1. Passing
        /// the same instance, or a new list holding the same objects in the same order, keeps both
        /// the selection and the status.
        /// </summary>
        public virtual DTTabItemList NavItems
        {
            get
            {
                return navItems;
            }
            set
            {
                // 当NavItems_NavItems为空
                DTTabItemList new_items = value;
                DTTabItemList old_items = navItems;
                // Assigning null or an empty list always clears the selection; the status is
                // raised only when the old list had entries.
                if (new_items == null || new_items.Count == 0)
                {
                    lastSelectedIndex = -1;
                    if (old_items != null && old_items.Count > 0)
                    {
                        // 状态4  NavItems 清空   只影响Container
                        if (navItemsUpdateStatus < 4)
                        {
                            navItemsUpdateStatus = 4;
                        }
                    }
                }
                else
                {
                    // Filling a list that was null or empty is treated as a full change, the same
                    // as a change in count.
                    if (old_items == null || old_items.Count == 0)
                    {
                        lastSelectedIndex = -1;
                        // 状态4  NavItems 清空   只影响Container
                        if (navItemsUpdateStatus < 4)
                        {
                            navItemsUpdateStatus = 4;
                        }
                    }
                    else
                    {


                        // 简单比较两个列表
                        if (old_items.Count != new_items.Count)
                        {
                            lastSelectedIndex = -1;
                            // 状态4  NavItems 清空   只影响Container
                            if (navItemsUpdateStatus < 4)
                            {
                                navItemsUpdateStatus = 4;
                            }
                        }
                        else
                        {
                            // 比较是否刷新.
                            if (!object.ReferenceEquals(old_items, new_items))
                            {
                                // 遍历每一个该项目.
                                for (int i = 0; i < old_items.Count; i++)
                                {
                                    // Items are compared by reference one position at a time; the
                                    // first mismatch decides the outcome, hence the break.
                                    if (!object.ReferenceEquals(old_items[i], new_items[i]))
                                    {
                                        lastSelectedIndex = -1;
                                        // 状态4  NavItems 清空   只影响Container
                                        if (navItemsUpdateStatus < 4)
                                        {
                                            navItemsUpdateStatus = 4;
                                        }
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }

                // The field is replaced in every case, null included. No view is touched here; the
                // bar only picks up the new list through RefreshItems, Refresh or the UIItems
                // setter.
                navItems = value;
            }
        }


        /// <summary>
        /// An alias that goes through the NavItems property, so the change check and selection
        /// reset above still run.
        /// </summary>
        public DTTabItemList TabItems
        {
            get
            {
                return NavItems;
            }
            set
            {
                NavItems = value;
            }
        }
        /// <summary>
        /// For a Layout, returns its live Children collection. For a carousel or ListView whose
        /// ItemsSource is null or not an IList&lt;View&gt;, a new empty List&lt;View&gt; is created
        /// and installed as the ItemsSource. That means even a read replaces a source of another
        /// type. Any other container type gives null.
        /// </summary>
        public virtual IList<View> UIItems
        {
            get
            {
                // 是Layout 
                if (TabContainer is Layout<View>)
                {
                    return ((Layout<View>)TabContainer).Children;
                }
                else if (TabContainer is DTCarouselView)
                {
                    var t_a = (DTCarouselView)TabContainer;

                    // A source holding other objects, such as a list of DTTabItem, fails the
                    // IList<View> test and is discarded in favour of the new empty list.
                    if (t_a.ItemsSource == null || !(t_a.ItemsSource is IList<View>))
                    {
                        // 显示创建
                        List<View> t_acc = new List<View>();
                        t_a.ItemsSource = t_acc;
                        return t_acc;
                    }
                    return (IList<View>)t_a.ItemsSource;
                }
                else if (TabContainer is Xamarin.Forms.ListView)
                {
                    var t_a = (Xamarin.Forms.ListView)TabContainer;
                    if (t_a.ItemsSource == null || !(t_a.ItemsSource is IList<View>))
                    {
                        // 显示创建
                        List<View> t_acc = new List<View>();
                        t_a.ItemsSource = t_acc;
                        return t_acc;
                    }
                    return (IList<View>)t_a.ItemsSource;
                }
                return null;
            }
            set
            {
                // For a Layout, the children are replaced by copying. The copy is skipped when the
                // value is the Children collection itself, because clearing first would also empty
                // the source.
                if (TabContainer is Layout<View>)
                {
                    var t_children = ((Layout<View>)TabContainer).Children;
                    IList<View> t_item = value;
                    if (!object.ReferenceEquals(t_item, t_children))
                    {
                        // The layout is cleared before the null check, so assigning null leaves it
                        // with no children.
                        t_children.Clear();
                        if (t_item != null)
                        {
                            for (int i = 0; i < t_item.Count; i++)
                            {
                                t_children.Add(t_item[i]);
                            }
                        }
                    }
                }
                else if (TabContainer is DTCarouselView)
                {
                    ((DTCarouselView)TabContainer).ItemsSource = value;
                }
                else if (TabContainer is Xamarin.Forms.ListView)
                {
                    ((Xamarin.Forms.ListView)TabContainer).ItemsSource = value;
                }

                // Tab data is re-derived from the new children through the NavItems property. If
                // the derived items differ by reference from the old ones, the selection resets.
                if (AutoGetTabItemsFromUI)
                {
                    if (UIItems != null && UIItems.Count > 0)
                    {
                        if (UIItems[0] is DTTabItemControl)
                        {
                            NavItems = this.GetTabItemsFromUI();
                        }
                    }
                }

                // The bar is rebound to whatever NavItems now holds, even when the list was not
                // re-derived above.
                if (TabBar is DTTabViewBar)
                {
                    ((DTTabViewBar)TabBar).ItemsSource = NavItems;
                }
                else if (TabBar is Xamarin.Forms.ListView)
                {
                    ((Xamarin.Forms.ListView)TabBar).ItemsSource = NavItems;
                }
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// OnBuild runs first, so the control already has its Grid content and container when the
        /// flags below and any later AddItem calls run.
        /// </summary>
        public DTTabView()
        {
            this.OnBuild();
            this.PreloadContent = false;

            var t_val = this.NavItems;
        }
        #endregion

        #region 加载与释放 
        /// <summary>
        /// The order is: base load, status raised to at least 4, optional preload, then selection
        /// of the first tab when nothing is selected.
        /// </summary>
        public override async System.Threading.Tasks.ValueTask OnLoad(System.EventArgs e)
        {
            await base.OnLoad(e);

            // At status 4 or more, DoItemSelected returns early. SetSelectedIndex has no such
            // check, so the preload and default selection below still fire their load events.
            if (navItemsUpdateStatus < 4)
            {
                navItemsUpdateStatus = 4;
            }

            // 加载预设内容
            if (PreloadContent)
            {
                await this.DoPreloadContent();
            }

            // Reading SelectedIndex also resets a stale out-of-range index to -1, so such an index
            // counts as no selection here.
            if (this.SelectedIndex < 0)
            {
                if (this.NavItems?.Count > 0)
                {
                    await this.SetSelectedIndex(0);
                }
            }
        }
        /// <summary>
        /// Order matters: both views are released, every item is disposed, the list is emptied and
        /// dropped, and all subscribers are detached before the base disposal runs. Afterwards
        /// NavItems is null, so the null-guarded methods become no-ops.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.TabContainer = null;
            this.TabBar = null;

            if (navItems != null)
            {
                for (int i = 0; i < navItems.Count; i++)
                {
                    if (navItems[i] != null)
                    {
                        navItems[i].Dispose();
                    }
                    navItems[i] = null;
                }
                navItems.DisposeAndClear();
            }
            navItems = null;

            // Assigning null to an event removes every handler at once; this is only allowed
            // inside the declaring class.
            this.SelectionChanged = null;
            this.TabItemLoaded = null;
            this.TabItemLoading = null;
            this.TabItemUnloaded = null;
            this.TabItemUnloading = null;
             
            base.Dispose(disposing);
        }

        /// <summary>
        /// 预加载
        /// </summary>
        public virtual async System.Threading.Tasks.Task DoPreloadContent()
        {
            // Selects each tab in turn with a SleepAsync(20) pause between them, so every tab goes
            // through loading and loaded, then returns to the index held before. Example: three
            // tabs with index 1 selected gives selections 0, 1, 2, then 1 again. If nothing was
            // selected, it ends with SetSelectedIndex(-1), which deselects and unloads the
            // selected items in the default group, or all items when that group is null.
            if (this.NavItems?.Count > 0)
            {
                int t_b = this.SelectedIndex;
                // 逐个加载
                for (int i = 0; i < this.NavItems?.Count; i++)
                {
                    await this.SetSelectedIndex(i);
                    await GALRALIX.Lib.Utils.DSAsyncHelper.SleepAsync(20);
                }
                await this.SetSelectedIndex(t_b); 
            }
        }
        #endregion

        #region 内容制作
        /// <summary>
        /// Each cell is a ViewCell wrapping a DSContentView whose Content is bound to the path
        /// View. The binding is resolved against each item of the carousel or list source, so an
        /// item lacking that property shows an empty cell.
        /// </summary>
        public virtual DataTemplate OnBuildDataTemplate()
        {
            return new DataTemplate(() =>
            {
                DSContentView cell = new DSContentView();
                cell.SetBinding(ContentView.ContentProperty, "View");

                ViewCell viewCell = new ViewCell()
                {
                    View = cell,

                };

                return viewCell;
            });
        }
        /// <summary>
        /// Stores the container and, for a carousel or ListView, installs the cell template and
        /// wires the selection event. Removing the handler before adding it keeps repeated calls
        /// from subscribing twice. A Layout gets no event, because selection there only comes from
        /// code or the bar.
        /// </summary>
        protected virtual void SetTabContainer(View ui)
        {
            TabContainer = ui;

            if (ui != null && ui is DTCarouselView)
            {
                //ui 是DTCarouselView 
                var dc = (DTCarouselView)ui;

                dc.ItemTemplate = this.OnBuildDataTemplate();
                dc.PositionChanged -= this.TabContainer_ItemSelected;
                dc.PositionChanged += this.TabContainer_ItemSelected;
            }
            else if (ui != null && ui is Xamarin.Forms.ListView)
            {
                var dc = (Xamarin.Forms.ListView)ui;
                dc.ItemTemplate = this.OnBuildDataTemplate();
                dc.ItemSelected -= this.TabContainer_ItemSelected;
                dc.ItemSelected += this.TabContainer_ItemSelected;
            }
        }
        /// <summary>
        /// Stores the bar and wires its selection event. A DTTabViewBar reports through ItemTapped
        /// instead of ItemSelected, but both events end in TabBar_ItemSelected. Passing null only
        /// clears the field.
        /// </summary>
        protected virtual void SetTabBar(View ui)
        {
            TabBar = ui;

            if (ui != null && ui is Xamarin.Forms.ListView)
            {
                var dc = (Xamarin.Forms.ListView)ui;
                dc.ItemTemplate = this.OnBuildDataTemplate();
                dc.ItemSelected -= this.TabBar_ItemSelected;
                dc.ItemSelected += this.TabBar_ItemSelected;
            }
            else if (ui != null && ui is DTTabViewBar)
            {
                var tt = (DTTabViewBar)ui;
                tt.ItemTapped -= this.TabBar_ItemSelected;
                tt.ItemTapped += this.TabBar_ItemSelected;
            }
        }
        /// <summary>
        /// async void, since it is an event handler: nothing awaits it, so any exception from
        /// SetSelectedItem never reaches the code that raised the event.
        /// </summary>
        async void TabContainer_ItemSelected(object sender, System.EventArgs e)
        {
            // TabContainer 是DTCarouselView,
            if (TabContainer is DTCarouselView)
            {
                var t_Container = (DTCarouselView)TabContainer;
                // 需要排除选中项目在ItemsSource当中
                if (t_Container.Position >= 0 && t_Container.ItemsSource is System.Collections.IList)
                {
                    await this.SetSelectedItem(((System.Collections.IList)t_Container.ItemsSource)[t_Container.Position]);
                }
            }
            else if (TabContainer is Xamarin.Forms.ListView)
            {
                var t_Container = (Xamarin.Forms.ListView)TabContainer;
                await this.SetSelectedItem(t_Container.SelectedItem);
            }
        } 
        /// <summary>
        /// Both bar kinds report through SelectedItem. A null SelectedItem, as after a ListView is
        /// deselected, becomes SetSelectedIndex(-1), which deselects the group.
        /// </summary>
        async void TabBar_ItemSelected(object sender, System.EventArgs e)
        {
            if (TabBar is Xamarin.Forms.ListView)
            {
                var t_Bar = (Xamarin.Forms.ListView)TabBar;
                await this.SetSelectedItem(t_Bar.SelectedItem);
            }
            else if (TabBar is DTTabViewBar)
            {
                var t_Bar = (DTTabViewBar)TabBar;
                await this.SetSelectedItem(t_Bar.SelectedItem);
            }
        } 

        /// <summary>
        /// 显示构建.创建容器和Bar,添加事件.
        /// </summary> 
        public override async System.Threading.Tasks.ValueTask OnContentBuild()
        {
            // Builds only when there is no content yet. Then, if a Background is set, it copies
            // the control's BackgroundColor onto the container.
            OnBuild(false);

            if (this.Background != null)
            {
                if (this.TabContainer != null && this.TabContainer is VisualElement)
                {
                    ((VisualElement)TabContainer).BackgroundColor = this.BackgroundColor;
                }
            }
        }
         
        /// <summary>
        /// 显示构建
        /// </summary>
        public virtual void OnBuild(bool rebuild = false)
        {
            // Without rebuild, existing content is kept and nothing else changes. With rebuild, or
            // with no content, a new empty Grid becomes both the Content and the container, the
            // bar is cleared, and the status is set to 4.
            if (this.Content != null && rebuild == false)
            {
                return;
            }
            Grid gd = new Grid()
            {
            };

            this.Content = gd;
             
            {
                // A Grid is a Layout<View>, so SetTabContainer wires no events, and content views
                // are later added and removed through LoadContentView.
                this.SetTabContainer(this.Content);
                this.SetTabBar(null);
            }

            // Assigned directly rather than raised, so this also lowers the initial value of 5 to
            // 4. DoItemSelected stays inactive until a refresh resets the status.
            this.navItemsUpdateStatus = 4;

        } 
        #endregion

        #region 数据刷新

        /// <summary>
        /// Re-entry guard for RefreshItems, set and cleared inside that method.
        /// </summary>
        protected bool IsRefresing;
 
        /// <summary>
        /// 刷新,将用到的值刷入总数据表
        /// </summary>
        public virtual async System.Threading.Tasks.Task Refresh()
        {
            // Points the carousel or list source at UIItems, which may create an empty list, and
            // re-derives NavItems from UI children when enabled. It then selects the first tab if
            // none is selected, rebinds the bar through RefreshItems and clears the status, which
            // turns DoItemSelected back on.
            if (TabContainer is DTCarouselView)
            {
                ((DTCarouselView)TabContainer).ItemsSource = UIItems;
            }
            else if (TabContainer is Xamarin.Forms.ListView)
            {
                ((Xamarin.Forms.ListView)TabContainer).ItemsSource = UIItems;
            }

            if (AutoGetTabItemsFromUI)
            {
                if (UIItems != null && UIItems.Count > 0)
                {
                    if (UIItems[0] is DTTabItemControl)
                    {
                        NavItems = this.GetTabItemsFromUI();
                    }
                }
            }

            if (this.SelectedIndex < 0)
            {
                if (this.NavItems?.Count > 0)
                {
                    await this.SetSelectedIndex(0);
                }
            }

            // keepSelection is true, so the default selection made just above survives the
            // refresh.
            await this.RefreshItems(true, false, true);
            this.navItemsUpdateStatus = 0;
        }

        /// <summary>
        /// 各个Item刷新
        /// </summary> 
        /// <returns></returns>
        public virtual void RefreshItemsSync(bool keepSelection = true, bool rebuild = false)
        {
            // Blocks with Wait. RefreshItems contains no await, so its task has already finished
            // when it returns and the wait does not block further.
            this.RefreshItems(keepSelection, rebuild, false).Wait();
        }

        /// <summary>
        /// 各个Item刷新
        /// </summary> 
        /// <returns></returns>
        public virtual async System.Threading.Tasks.Task RefreshItems(bool keepSelection = true, bool rebuild = false, bool enable_async = true)
        {
            // 加载时,阻止
            if (IsRefresing)
            {
                // Returns at once while a refresh is running. Because the flag is set and cleared
                // within one synchronous pass, this only stops calls made from handlers raised
                // while the bar's source is being reassigned.
                return;
            }
            IsRefresing = true;

            // A false keepSelection clears only the index; the IsSelected flags on the items stay
            // as they are.
            if (!keepSelection)
            {
                lastSelectedIndex = -1;
            }

            // The bar's source is reassigned to NavItems; the container is not touched here.
            if (TabBar is Xamarin.Forms.ListView)
            {
                ((Xamarin.Forms.ListView)TabBar).ItemsSource = NavItems;
            }
            else if (TabBar is DTTabViewBar)
            {
                ((DTTabViewBar)TabBar).ItemsSource = NavItems;
            }

            // Status 0 marks the views as current and lets DoItemSelected run its load and unload
            // work again.
            navItemsUpdateStatus = 0;
            IsRefresing = false;
        }

        /// <summary>
        /// Only a DTTabViewBar receives the skin index; with any other bar, or none, nothing
        /// happens.
        /// </summary>
        public virtual async System.Threading.Tasks.Task SetSkin(int skinIndex)
        {
            if (this.TabBar != null)
            {
                if (this.TabBar is DTTabViewBar)
                {
                    await ((DTTabViewBar)this.TabBar).SetSkin(skinIndex);
                }
            }
        }
        #endregion

        #region 内容获取

        /// <summary>
        /// Returns NavItems itself when every entry is visible and renew is false; otherwise it
        /// returns a new list of the visible non-null items. Example: three visible items give back
        /// the live list, so edits to the result change NavItems; with one hidden, a new two-item
        /// list is returned. An empty list also comes back as NavItems itself.
        /// </summary>
        public DTTabItemList GetVisibleTabItems(bool renew = false)
        {
            if (NavItems == null)
            {
                return null;
            }
            DTTabItemList ret = new DTTabItemList();

            int count = 0;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i] != null && NavItems[i].Visible)
                {
                    ret.Add(NavItems[i]);
                    count++;
                }
            }

            if (count == this.NavItems.Count && renew == false)
            {
                return NavItems;
            }

            return ret;
        }

        /// <summary>
        /// 从界面获取对应的数据
        /// </summary>
        /// <returns></returns>
        public virtual DTTabItemList GetTabItemsFromUI()
        {
            // Builds a fresh list from the HeaderData of each DTTabItemControl child, in child
            // order, skipping other children. A null HeaderData is still added as a null entry. A
            // header without a Code receives a random number from DSConvert.Random(9999, 9999999)
            // as its code, which GetItem, RemoveItem and the Set/Is methods then match against.
            DTTabItemList ret = new DTTabItemList();

            if (UIItems == null || UIItems.Count <= 0)
            {
                return ret;
            }

            for (int i = 0; i < UIItems.Count; i++)
            {
                if (UIItems[i] != null && UIItems[i] is DTTabItemControl)
                {
                    var tt = (DTTabItemControl)UIItems[i];

                    if (tt.HeaderData != null)
                    {
                        if (tt.HeaderData.Code == null)
                        {
                            tt.HeaderData.Code = GALRALIX.Lib.Utils.DSConvert.Random(9999, 9999999).ToString();
                        }
                    }

                    ret.Add(tt.HeaderData);
                }
            }

            return ret;
        }

        /// <summary>
        /// Group used when the target item has none. Returning null makes SetSelectedIndex and
        /// SetOneItemSelected act on every item regardless of Group; an override can narrow that.
        /// </summary>
        public virtual string GetDefautGroup()
        {
            return null;
        }
        #endregion

        #region TabItems内容处理
        /// <summary>
        /// Only raises the status, never lowers it. Example: at 2, passing 1 keeps 2 and passing 4
        /// sets 4. Values in use are 1 for item flags, 2 for visibility and 4 for list or container
        /// changes.
        /// </summary>
        public void SetNavItemsUpdateStatus(int us)
        {
            if (navItemsUpdateStatus < us)
            {
                navItemsUpdateStatus = us;
            }
        }

        /// <summary>
        /// Registered under the name NavItems, but the NavItems property reads and writes the
        /// private field below, not this property.
        /// </summary>
        public static readonly DependencyProperty NavItemsProperty = DependencyProperty.Register("NavItems", typeof(DTTabItemList), typeof(DTTabView), null);

 
        /// <summary>
        /// 底栏数据源
        /// </summary>
        DTTabItemList navItems = new DTTabItemList();
  
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="item"></param>
        public virtual DTTabItem AddItem(DTTabItem item)
        {
            // Inserts before the first item whose Priority is lower, so the list runs from high to
            // low priority and equal priorities keep their insertion order. Example: priorities
            // [5,3,1] with a new 3 inserts at index 2, ahead of the 1; a new 9 goes to index 0.
            // Null entries are passed over. Returns the item, or null for a null argument.
            if (item == null)
            {
                return null;
            }

            if (NavItems == null)
            {
                // Created through the property, so an empty list replaces a null one without any
                // status change.
                NavItems = new DTTabItemList();
            }

            // 默认按优先级添加.
            int pos = -1;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i] != null)
                {
                    if (NavItems[i].Priority < item.Priority)
                    {
                        pos = i;
                        break;
                    }
                }
            }
            if (pos == -1)
            {
                NavItems.Add(item);
            }
            else
            {
                NavItems.Insert(pos, item);
            }


            // 状态4  NavItems 清空   只影响Container
            if (navItemsUpdateStatus < 4)
            {
                navItemsUpdateStatus = 4;
            }
            // The views are not updated; the new tab appears only after RefreshItems or Refresh
            // rebinds the bar.
            return item;
        }

        /// <summary>
        /// 获取项目根据code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public DTTabItem GetItem(string code)
        {
            // Linear search by Code using string equality, where the first match wins. A null code
            // finds an item whose Code is null.
            if (NavItems != null && NavItems.Count > 0)
            {
                for (int i = 0; i < NavItems.Count; i++)
                {
                    if (NavItems[i] != null && NavItems[i] != null)
                    {
                        DTTabItem t_i = NavItems[i];
                        if (t_i.Code == code)
                        {
                            return t_i;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 删除项目根据code
        /// </summary>
        /// <param name="code"></param>
        public void RemoveItem(string code)
        {
            // Removes entries whose Code equals the argument and raises the status to 4. The
            // selection index is left as it is, and the bar is not rebound.
            if (NavItems != null && NavItems.Count > 0)
            {
                for (int i = 0; i < NavItems.Count; i++)
                {
                    if (NavItems[i] != null)
                    {
                        if (NavItems[i].Code == code)
                        {
                            NavItems.RemoveAt(i);

                            // 状态4  NavItems 清空   只影响Container
                            if (navItemsUpdateStatus < 4)
                            {
                                navItemsUpdateStatus = 4;
                            }
                        }
                    }
                }
            }
        }

        public void ClearAllItems()
        {
            // Clears the selection, then either empties the existing list through DisposeAndClear
            // or creates an empty list when none exists.
            lastSelectedIndex = -1;

            int status = 0;
            if (NavItems != null && NavItems.Count > 0)
            {
                //状态1 只影响项目bar
                status = 1;
            }


            if (NavItems == null)
            {
                NavItems = new DTTabItemList();
            }
            else
            {
                // 清空
                NavItems.DisposeAndClear();
            }

            if (status > 1)
            {
                // 状态4  NavItems 清空   只影响Container
                if (navItemsUpdateStatus < 4)
                {
                    navItemsUpdateStatus = 4;
                }
                this.RefreshItemsSync(false, false);
            }
        }

        /// <summary>
        /// Zero when the list is null.
        /// </summary>
        public int Count()
        {
            if (NavItems == null)
            {
                return 0;
            }
            return NavItems.Count;
        }

        /// <summary>
        /// 设置可见
        /// </summary>
        /// <param name="idd"></param>
        /// <param name="status"></param>
        public virtual void SetItemVisible(string idd, bool status)
        {
            // Sets Visible on every item with this code whose value differs, notifies it and
            // raises the status to 2. If anything changed, it then rebinds the bar synchronously
            // with the selection kept. A call that changes nothing skips the refresh.
            if (NavItems == null)
            {
                return;
            }
            int co = 0;

            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i] != null)
                {
                    if (NavItems[i].Code == idd && NavItems[i].Visible != status)
                    {
                        NavItems[i].Visible = status;
                        co++;
                        NavItems[i].NotifyPropertyChanged();
                        if (navItemsUpdateStatus < 2)
                        {
                            navItemsUpdateStatus = 2;
                        }
                    }
                }
            }

            // 这里数据单独设置所以直接刷
            if (co > 0)
            {
                this.RefreshItemsSync(true, false);
            }
        }

        /// <summary>
        /// 设置标志可用
        /// </summary>
        /// <param name="idd"></param>
        /// <param name="status"></param>
        public virtual void SetItemEnabled(string idd, bool status)
        {
            // Same pattern as SetItemVisible, applied to Enabled, raising the status to 1.
            if (NavItems == null)
            {
                return;
            }
            int co = 0;

            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i] != null)
                {
                    if (NavItems[i].Code == idd && NavItems[i].Enabled != status)
                    {
                        NavItems[i].Enabled = status;
                        co++;
                        NavItems[i].NotifyPropertyChanged();

                        if (navItemsUpdateStatus < 1)
                        {
                            navItemsUpdateStatus = 1;
                        }
                    }
                }
            }

            // 这里数据单独设置所以直接刷
            if (co > 0)
            {
                this.RefreshItemsSync(true, false);
            }
        }

        /// <summary>
        /// 设置标志选中
        /// </summary> 
        public virtual async System.Threading.Tasks.Task SetItemSelected(string idd, bool status)
        {
            // Changes IsSelected only on items with this code and leaves others in the same group
            // alone, so several items can end up selected. When the flag actually changes,
            // DoItemSelected fires the load or unload events, unless the status is 4 or more.
            if (NavItems == null)
            {
                return;
            }
            int co = 0;
            for (int i = 0; i < NavItems.Count; i++)
            {
                var _NavItem = NavItems[i];
                if (_NavItem != null)
                {
                    if (_NavItem.Code == idd)
                    {
                        if (_NavItem.IsSelected != status)
                        {
                            _NavItem.IsSelected = status;
                            co++;
                            _NavItem.NotifyPropertyChanged();
                            if (navItemsUpdateStatus < 1)
                            {
                                navItemsUpdateStatus = 1;
                            }

                            // 更新内部内容
                            await this.DoItemSelected(_NavItem, _NavItem.IsSelected);
                        }
                        // Runs even when the flag was already at the requested value, so passing
                        // true for an already selected item still moves the index to it. Passing
                        // false clears the index only if it pointed at this item.
                        if (status)
                        {
                            lastSelectedIndex = i;
                        }
                        else if (lastSelectedIndex == i)
                        {
                            lastSelectedIndex = -1;
                        }
                    }
                }
            }

            // 这里数据单独设置所以直接刷
            if (co > 0)
            {
                this.RefreshItemsSync(true, false);
            }
        }


        /// <summary>
        /// 设置标志选中
        /// </summary>
        /// <param name="idd"></param>
        /// <param name="status"></param>
        public virtual async System.Threading.Tasks.Task SetOneItemSelected(string idd, bool status = true)
        {
            // Radio-style selection: the item with the code gets status, and every other item in
            // the same group gets the opposite value. Example: A, B and C in one group with B
            // selected; SetOneItemSelected(A) selects A, deselects B with its unload events and
            // leaves C alone. With status false, the other items are switched to selected.
            if (NavItems == null)
            {
                return;
            }
            int co = 0;
            var t_Csr = this.GetItem(idd);
            string groten = t_Csr?.Group;
            // An unknown code finds no item and falls back to the default group. With the base
            // null default, every item is then set to the opposite of status.
            if (groten == null)
            {
                groten = this.GetDefautGroup();
            }
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i] != null)
                {
                    if (NavItems[i].Code == idd)
                    {
                        if (NavItems[i].IsSelected != status)
                        {
                            NavItems[i].IsSelected = status;
                            co++;
                            NavItems[i].NotifyPropertyChanged();

                            if (navItemsUpdateStatus < 1)
                            {
                                navItemsUpdateStatus = 1;
                            }
                            await this.DoItemSelected(NavItems[i], NavItems[i].IsSelected);
                        }
                        if (status)
                        {
                            lastSelectedIndex = i;
                        }
                        else if (lastSelectedIndex == i)
                        {
                            lastSelectedIndex = -1;
                        }
                    }
                    else
                    {
                        // group相同,选中取反 

                        if (groten == null || groten == NavItems[i].Group)
                        {
                            if (NavItems[i].IsSelected == status)
                            {
                                NavItems[i].IsSelected = !status;
                                co++;
                                NavItems[i].NotifyPropertyChanged();

                                if (navItemsUpdateStatus < 1)
                                {
                                    navItemsUpdateStatus = 1;
                                }

                                await this.DoItemSelected(NavItems[i], NavItems[i].IsSelected);
                            }
                        }
                    }
                }
            }

            // 这里数据单独设置所以直接刷
            if (co > 0)
            {
                this.RefreshItemsSync(true, false);
            }
        }

        /// <summary>
        /// 可见性
        /// </summary>
        /// <param name="idd"></param>
        public bool IsItemVisible(string idd)
        {
            // The last item with a matching code decides the result; no match, or a null list,
            // gives false.
            if (NavItems == null)
            {
                return false;
            }
            bool ret = false;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i] != null)
                {
                    if (NavItems[i].Code == idd)
                    {
                        ret = NavItems[i].Visible;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 标志状态
        /// </summary>
        /// <param name="idd"></param>
        public bool IsItemEnabled(string idd)
        {
            // Same rule as IsItemVisible, applied to Enabled.
            if (NavItems == null)
            {
                return false;
            }
            bool ret = false;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i] != null)
                {
                    if (NavItems[i].Code == idd)
                    {
                        ret = NavItems[i].Enabled;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 选中状态
        /// </summary>
        /// <param name="idd"></param>
        public virtual bool IsItemSelected(string idd)
        {
            // Same rule as IsItemVisible, applied to IsSelected; this reads the flag, not
            // SelectedIndex.
            if (NavItems == null)
            {
                return false;
            }
            bool ret = false;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i] != null)
                {
                    if (NavItems[i].Code == idd)
                    {
                        ret = NavItems[i].IsSelected;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Hides every visible non-null item and returns how many changed. The refresh passes
        /// keepSelection false, so the index is cleared, while VisibleAll keeps it.
        /// </summary>
        public virtual int UnVisibleAll()
        {
            if (NavItems == null)
            {
                return 0;
            }
            int ret = 0;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i] != null && NavItems[i].Visible)
                {
                    NavItems[i].Visible = false;
                    NavItems[i].NotifyPropertyChanged();

                    // 状态2  NavItems_NavItems可见性 只影响Container
                    if (navItemsUpdateStatus < 2)
                    {
                        navItemsUpdateStatus = 2;
                    }
                    ret++;
                }
            }

            // 这里数据单独设置所以直接刷
            if (ret > 0)
            {
                this.RefreshItemsSync(false, false);
            }
            return ret;
        }

        /// <summary>
        /// Counterpart of UnVisibleAll: returns how many items were made visible, and refreshes
        /// with the selection kept.
        /// </summary>
        public virtual int VisibleAll()
        {
            if (NavItems == null)
            {
                return 0;
            }
            int ret = 0;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i] != null && NavItems[i].Visible == false)
                {
                    NavItems[i].Visible = true;
                    NavItems[i].NotifyPropertyChanged();
                    // 状态2  NavItems_NavItems可见性 只影响Container
                    if (navItemsUpdateStatus < 2)
                    {
                        navItemsUpdateStatus = 2;
                    }
                    ret++;
                }
            }
            // 这里数据单独设置所以直接刷
            if (ret > 0)
            {
                this.RefreshItemsSync(true, false);
            }
            return ret;
        }


        /// <summary>
        /// Disables every enabled item, raises the status to 1, refreshes with the selection kept,
        /// and returns the number changed.
        /// </summary>
        public virtual int UnEnableAll()
        {
            if (NavItems == null)
            {
                return 0;
            }
            int ret = 0;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i].Enabled == true)
                {
                    NavItems[i].Enabled = false;
                    NavItems[i].NotifyPropertyChanged();
                    if (navItemsUpdateStatus < 1)
                    {
                        navItemsUpdateStatus = 1;
                    }
                    ret++;
                }
            }

            // 这里数据单独设置所以直接刷
            if (ret > 0)
            {
                this.RefreshItemsSync(true, false);
            }
            return ret;
        }

        /// <summary>
        /// Enables every disabled item and returns the count; the item events are not fired for
        /// enablement changes.
        /// </summary>
        public virtual int EnableAll()
        {
            if (NavItems == null)
            {
                return 0;
            }
            int ret = 0;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i].Enabled == false)
                {
                    NavItems[i].Enabled = true;
                    NavItems[i].NotifyPropertyChanged();

                    if (navItemsUpdateStatus < 1)
                    {
                        navItemsUpdateStatus = 1;
                    }
                    ret++;
                }
            }
            // 这里数据单独设置所以直接刷
            if (ret > 0)
            {
                this.RefreshItemsSync(true, false);
            }
            return ret;
        }

        /// <summary>
        /// The index is cleared first, even for a null list. Each selected item is deselected
        /// through DoItemSelected, so its unloading and unloaded events fire unless the status is 4
        /// or more.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<int> UnSelectAll()
        {
            lastSelectedIndex = -1;

            if (NavItems == null)
            {
                return 0;
            }
            int ret = 0;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i].IsSelected == true)
                {
                    NavItems[i].IsSelected = false;
                    NavItems[i].NotifyPropertyChanged();

                    if (navItemsUpdateStatus < 1)
                    {
                        navItemsUpdateStatus = 1;
                    }

                    // 更新内部内容
                    await this.DoItemSelected(NavItems[i], NavItems[i].IsSelected);

                    ret++;
                }
            }
            // 这里数据单独设置所以直接刷
            if (ret > 0)
            {
                this.RefreshItemsSync();
            }
            return ret;
        }

        /// <summary>
        /// Flags every item selected and fires loaded for each through DoItemSelected, but
        /// lastSelectedIndex is left unchanged, so SelectedIndex does not follow.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<int> SelectAll()
        {
            if (NavItems == null)
            {
                return 0;
            }
            int ret = 0;
            for (int i = 0; i < NavItems.Count; i++)
            {
                if (NavItems[i].IsSelected == false)
                {
                    NavItems[i].IsSelected = true;
                    NavItems[i].NotifyPropertyChanged();

                    if (navItemsUpdateStatus < 1)
                    {
                        navItemsUpdateStatus = 1;
                    }

                    // 更新内部内容
                    await this.DoItemSelected(NavItems[i], NavItems[i].IsSelected);

                    ret++;
                }
            }
            // 这里数据单独设置所以直接刷
            if (ret > 0)
            {
                this.RefreshItemsSync(); 
            }
            return ret;
        }
        #endregion

        #region 事件
        /// <summary>
        /// SelectionChanged passes the control as sender; the four item events pass the resolved
        /// DTTabItem, which can be null.
        /// </summary>
        public event System.EventHandler SelectionChanged;
        public event System.EventHandler TabItemLoaded;
        public event System.EventHandler TabItemLoading;
        public event System.EventHandler TabItemUnloaded;
        public event System.EventHandler TabItemUnloading;

        /// <summary>
        /// Raised at the end of every SetSelectedIndex call that passes its change check while a
        /// list exists.
        /// </summary>
        protected void OnSelectionChanged(object sender, System.EventArgs e)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Accepts a DTTabItem or a DTTabItemControl as sender and resolves it to the item. For the
        /// two "-ing" stages, the control event fires before the item's own hook; the "-ed" stages
        /// reverse that order.
        /// </summary>
        protected async System.Threading.Tasks.Task OnTabItemLoading(object sender, System.EventArgs args)
        {
            DTTabItem t_Header = null;
            if (t_Header == null && sender != null)
            {
                if (sender is DTTabItem)
                {
                    t_Header = (DTTabItem)sender;
                }
            }
            if (t_Header == null && sender != null)
            {
                if (sender is DTTabItemControl)
                {
                    t_Header = ((DTTabItemControl)sender).HeaderData;
                }
            }

            if (this.TabItemLoading != null)
            {
                this.TabItemLoading(t_Header, args);
            }

            if (t_Header != null)
            {
                await t_Header.OnTabItemLoading(this, sender, args);
            }
        }

        /// <summary>
        /// The item's own OnTabItemLoaded runs before the TabItemLoaded event, so subscribers see
        /// the item after its own load handling.
        /// </summary>
        protected async System.Threading.Tasks.Task OnTabItemLoaded(object sender, System.EventArgs args)
        {
            DTTabItem tabItem = null;
            if (tabItem == null && sender != null)
            {
                if (sender is DTTabItem)
                {
                    tabItem = (DTTabItem)sender;
                }
            }
            if (tabItem == null && sender != null)
            {
                if (sender is DTTabItemControl)
                {
                    tabItem = ((DTTabItemControl)sender).HeaderData;
                }
            }

            if (tabItem != null)
            {
                await tabItem.OnTabItemLoaded(this, sender, args);
            }

            if (this.TabItemLoaded != null)
            {
                this.TabItemLoaded(tabItem, args);
            }
        }

        /// <summary>
        /// Same resolution and order as OnTabItemLoading: the event first, then the item's
        /// OnTabItemUnloading hook.
        /// </summary>
        protected async System.Threading.Tasks.Task OnTabItemUnloading(object sender, System.EventArgs args)
        {
            DTTabItem t_Header = null;
            if (t_Header == null && sender != null)
            {
                if (sender is DTTabItem)
                {
                    t_Header = (DTTabItem)sender;
                }
            }
            if (t_Header == null && sender != null)
            {
                if (sender is DTTabItemControl)
                {
                    t_Header = ((DTTabItemControl)sender).HeaderData;
                }
            }

            if (this.TabItemUnloading != null)
            {
                this.TabItemUnloading(t_Header, args);
            }

            if (t_Header != null)
            {
                await t_Header.OnTabItemUnloading(this, sender, args);
            }
        }

        /// <summary>
        /// Same order as OnTabItemLoaded: the item hook first, then the TabItemUnloaded event.
        /// </summary>
        protected async System.Threading.Tasks.Task OnTabItemUnloaded(object sender, System.EventArgs args)
        {
            DTTabItem tabItem = null;
            if (tabItem == null && sender != null)
            {
                if (sender is DTTabItem)
                {
                    tabItem = (DTTabItem)sender;
                }
            }
            if (tabItem == null && sender != null)
            {
                if (sender is DTTabItemControl)
                {
                    tabItem = ((DTTabItemControl)sender).HeaderData;
                }
            }

            if (tabItem != null)
            {
                await tabItem.OnTabItemUnloaded(this, sender, args);
            }

            if (this.TabItemUnloaded != null)
            {
                this.TabItemUnloaded(tabItem, args);
            }
        }
        /// <summary>
        /// Acts only with AutoLoadContent on, a Layout container and a non-null view. Mode 1 adds
        /// the view if it is not yet a child and, in a Grid, sets it to fill horizontally. Mode 2
        /// removes it if present. Any other mode does nothing.
        /// </summary>
        public virtual async System.Threading.Tasks.Task LoadContentView(DTTabItem tab_item, View content_view, int mode)
        {
            if (this.AutoLoadContent)
            {
                if (this.TabContainer != null)
                {
                    if (this.TabContainer is Layout<View>)
                    {
                        if (content_view != null)
                        {
                            if (mode == 2)
                            {
                                if (((Layout<View>)TabContainer).Children.IndexOf(content_view) >= 0)
                                {
                                    // 内容Load需要先卸于载 

                                    int? unload_mode = 1;
                                    // For a DSControl, IsDestroyOnUnload is saved and then set to
                                    // 0 before removal; other views count as 1.
                                    if (content_view is DSControl)
                                    {
                                        var t_dsc = (DSControl)content_view;
                                        unload_mode = t_dsc.IsDestroyOnUnload;
                                        t_dsc.IsDestroyOnUnload = 0;
                                    }
                                    ((Layout<View>)TabContainer).Children.Remove(content_view);
                                    // A SleepAsync(20) pause follows the removal unless the saved
                                    // IsDestroyOnUnload value was 0.
                                    if (unload_mode != 0)
                                    {
                                        await GALRALIX.Lib.Utils.DSAsyncHelper.SleepAsync(20);
                                    }
                                }
                            }
                            else if (mode == 1)
                            {
                                if (((Layout<View>)TabContainer).Children.IndexOf(content_view) < 0)
                                {
                                    ((Layout<View>)TabContainer).Children.Add(content_view);
                                }


                                if (TabContainer is Grid)
                                {
                                    if (content_view != null)
                                    {
                                        content_view.HorizontalOptions = LayoutOptions.Fill;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// -1 means no selection. It is written by the selection methods, reset by list changes,
        /// and read through SelectedIndex.
        /// </summary>
        protected int lastSelectedIndex = -1;
        /// <summary>
        /// Read-only; change it through SetSelectedIndex. A null list, or an index outside
        /// 0..Count-1, resets the field itself to -1 during the read. Example: index 3 after the
        /// list shrinks to two items reads as -1 and stays -1.
        /// </summary>
        public virtual int SelectedIndex
        {
            get
            {
                if (NavItems == null || lastSelectedIndex < 0 || lastSelectedIndex >= NavItems.Count)
                {
                    lastSelectedIndex = -1;
                }
                return lastSelectedIndex;
            }
        }
        /// <summary>
        /// The item at SelectedIndex, or null when there is no valid index.
        /// </summary>
        public virtual object SelectedItem
        {
            get
            {
                var t_idx = this.SelectedIndex;
                if (t_idx < 0 || NavItems == null || NavItems.Count <= t_idx)
                {
                    return null;
                }
                else
                {
                    return NavItems[t_idx];
                }
            }
        }
        /// <summary>
        /// Maps the value to a position with IndexOf and calls SetSelectedIndex; a DTTabItemControl
        /// maps through its HeaderData. An item not in the list gives -1, which deselects the
        /// group. A value of any other type does nothing.
        /// </summary>
        public virtual async System.Threading.Tasks.Task SetSelectedItem(object value)
        {
            if (value == null || NavItems == null || NavItems.Count <= 0)
            {
                await this.SetSelectedIndex(-1);
            }
            else if (value is DTTabItem)
            {
                var t_Item = (DTTabItem)value;
                await this.SetSelectedIndex(NavItems.IndexOf(t_Item));
            }
            else if (value is DTTabItemControl)
            {
                var t_Itemx = (DTTabItemControl)value;
                await this.SetSelectedIndex(NavItems.IndexOf(t_Itemx.HeaderData));
            }
        }
        /// <summary>
        /// The flag is written first, even when the rest is skipped at status 4 or more. Otherwise,
        /// selecting shows the content view (layout containers with AutoVisibilityContent only) and
        /// fires loaded. Deselecting hides the view and fires unloading, then unloaded. Loading is
        /// never fired from here.
        /// </summary>
        public virtual async System.Threading.Tasks.Task DoItemSelected(DTTabItem item, bool isSelected)
        {
            item.IsSelected = isSelected;

            if (navItemsUpdateStatus >= 4)
            {
                return;
            }

            bool t_autorVis = AutoVisibilityContent;
            if (TabContainer is DTCarouselView || TabContainer is Xamarin.Forms.ListView)
            {
                t_autorVis = false;
            }
            // 全部重置可见
            if (isSelected)
            {
                if (t_autorVis)
                {
                    if (item != null && item.ContentView != null)
                    {
                        item.ContentView.IsVisible = true;
                    }
                }
                await this.OnTabItemLoaded(item, new System.EventArgs());
            }
            else
            {
                if (t_autorVis)
                {
                    if (item != null && item.ContentView != null)
                    {
                        item.ContentView.IsVisible = false;
                    }
                }
                // tab卸载的同时回收资源
                await this.OnTabItemUnloading(item, new System.EventArgs());
                await this.OnTabItemUnloaded(item, new System.EventArgs());
            }
        }

        /// <summary>
        /// Runs only when the index changes or EnableSecondClick is set. Every selected item in the
        /// new item's group, other than the new item, is deselected and gets unloading and
        /// unloaded. The group covers all items when both the item's Group and the default are
        /// null. Then the index is stored, the new item is loaded, flagged and shown, the container
        /// and bar move to it, and SelectionChanged fires last.
        /// </summary>
        public virtual async System.Threading.Tasks.Task SetSelectedIndex(int newSelectedIndex)
        {
            if (lastSelectedIndex != newSelectedIndex || this.EnableSecondClick)
            {
                if (navItemsUpdateStatus < 1)
                {
                    navItemsUpdateStatus = 1;
                }

                bool t_autorVis = AutoVisibilityContent;
                if (TabContainer is DTCarouselView || TabContainer is Xamarin.Forms.ListView)
                {
                    t_autorVis = false;
                }

                if (NavItems != null)
                {
                    DTTabItem newTabItem = null;


                    // An out-of-range index yields no new item. The loop then only deselects, and
                    // the index is stored as given; SelectedIndex reads it back as -1.
                    if (newSelectedIndex >= 0 && newSelectedIndex < NavItems.Count)
                    {
                        newTabItem = NavItems[newSelectedIndex];
                    }
                    // 确定range
                    string riten = newTabItem?.Group;
                    if (riten == null)
                    {
                        riten = this.GetDefautGroup();
                    }
                    // 遍历逐个处理
                    for (int i = 0; i < NavItems.Count; i++)
                    {
                        if (NavItems[i] != null)
                        {
                            var tabItem = NavItems[i];
                            // group相同,选中取反 
                            if (riten == null || riten == tabItem.Group)
                            {
                                // Items outside the group keep their selection, so each group can
                                // hold its own selected tab.
                                if (!object.ReferenceEquals(tabItem, newTabItem))
                                {
                                    // 全部重置不可见
                                    if (t_autorVis)
                                    {
                                        if (tabItem != null && tabItem.ContentView != null)
                                        {
                                            tabItem.ContentView.IsVisible = false;
                                        }
                                    }
                                    if (tabItem.IsSelected)
                                    {
                                        if (navItemsUpdateStatus < 1)
                                        {
                                            navItemsUpdateStatus = 1;
                                        }
                                        tabItem.IsSelected = false;
                                        // tab卸载的同时回收资源
                                        await this.OnTabItemUnloading(tabItem, new System.EventArgs());
                                        await this.OnTabItemUnloaded(tabItem, new System.EventArgs());
                                    }
                                }
                            }
                        }
                    }

                    // Stored before the load events fire, so loading and loaded handlers already
                    // see the new SelectedIndex.
                    lastSelectedIndex = newSelectedIndex;

                    if (newTabItem != null)
                    {
                        await this.OnTabItemLoading(newTabItem, new System.EventArgs());

                        // 如果尚未选择，设置标记，提升性能
                        {
                            // An item that is already flagged is still loaded again; only the flag
                            // write is skipped.
                            if (!newTabItem.IsSelected)
                            {
                                if (navItemsUpdateStatus < 1)
                                {
                                    navItemsUpdateStatus = 1;
                                }
                                newTabItem.IsSelected = true;
                            }
                        }

                        if (t_autorVis)
                        {
                            if (newTabItem != null && newTabItem.ContentView != null)
                            {
                                newTabItem.ContentView.IsVisible = true;
                            }
                        }

                        await this.OnTabItemLoaded(newTabItem, new System.EventArgs());

                        // The views are moved only when they are not already on the item, which
                        // avoids needless change events.
                        if (TabContainer is DTCarouselView)
                        {
                            DTCarouselView t_DTCarouselView = (DTCarouselView)TabContainer;
                            if (newSelectedIndex != t_DTCarouselView.Position)
                            {
                                t_DTCarouselView.Position = newSelectedIndex;
                            }
                        }
                        else if (TabContainer is Xamarin.Forms.ListView)
                        {
                            // Assigning a ListView's SelectedItem raises ItemSelected, which comes
                            // back through TabContainer_ItemSelected into this method with the
                            // same index. Because lastSelectedIndex was stored above, that call
                            // stops at the first check unless EnableSecondClick is set.
                            Xamarin.Forms.ListView t_DTCarouselView = (Xamarin.Forms.ListView)TabContainer;
                            if (!object.ReferenceEquals(newTabItem, t_DTCarouselView.SelectedItem))
                            {
                                t_DTCarouselView.SelectedItem = newTabItem;
                            }
                        }

                        if (TabBar is DTTabViewBar)
                        {
                            DTTabViewBar t_DTTabView = (DTTabViewBar)TabBar;
                            if (!object.ReferenceEquals(newTabItem, t_DTTabView.SelectedItem))
                            {
                                t_DTTabView.SelectedItem = newTabItem;
                            }
                            // The DTTabViewBar is refreshed after every selection, even when its
                            // SelectedItem was already this item.
                            t_DTTabView.Refresh();
                        }
                        else if (TabBar is Xamarin.Forms.ListView)
                        {
                            Xamarin.Forms.ListView t_DTCarouselView = (Xamarin.Forms.ListView)TabBar;
                            if (!object.ReferenceEquals(newTabItem, t_DTCarouselView.SelectedItem))
                            {
                                t_DTCarouselView.SelectedItem = newTabItem;
                            }
                        }
                    }
                    // Fires even when the index matched no item, for example after
                    // SetSelectedIndex(-1).
                    this.OnSelectionChanged(this, new System.EventArgs());
                }
            }
        }

        #endregion
    }
}
