/*
 * Split view that lays a main area and two drawers into one grid. The grid is built once on
 * construction and its columns are rebuilt whenever a drawer type changes. With type 2 a drawer
 * gets its own auto-width column; otherwise it shares the main column and sits start-aligned over
 * it. OpenDrawer and OpenDrawer2 await the content's ShowView or HideView, toggle visibility and,
 * for type 3, push the main area aside with a margin. IsOpen and IsOpen2 hand those calls to the
 * UI thread.
 */
#pragma warning disable 108
#pragma warning disable 114
using System;

using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.BO;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTSplitView2 : DSContentView, IDTSplitView
    {
		protected Grid grid;
		protected DSContentView MainContainer;
		protected DSContentView DrawerContainer;
		protected DSContentView Drawer2Container;

		/// <summary>
		/// Hides the base MainContent so content goes into the inner container. The value is
		/// dropped if that container does not exist, but layout is still refreshed.
		/// </summary>
		public new View MainContent
		{
			get 
			{ 
				return MainContainer != null ? MainContainer.Content : null;
			}
			set
			{
				if (MainContainer != null)
				{
					MainContainer.Content = value;
				}
				UpdateLayout();
			}
		}

		public View DrawerContent
        {
			get
            {
				return DrawerContainer != null ? DrawerContainer.Content : null;
			}
			set
            {
				if (DrawerContainer != null)
				{
					DrawerContainer.Content = value;
				}
				UpdateLayout();
			}
		}

		public View Drawer2Content
		{
			get
			{
				return Drawer2Container != null ? Drawer2Container.Content : null;
			}
			set
			{
				if (Drawer2Container != null)
				{
					Drawer2Container.Content = value;
				}
				UpdateLayout();
			}
		}

		public double DrawerLength
        {
			get
            {
				if (DrawerContainer != null) return DrawerContainer.WidthRequest;
				// Default width used before the container exists; the constructor reads it to size
				// the drawer.
				return 350;
            }
			set
			{
				if (DrawerContainer != null) DrawerContainer.WidthRequest = value;
			}
		}

		/// <summary>
		/// The default of 300 applies only before the container exists, when the constructor reads
		/// it; the setter is ignored until then.
		/// </summary>
		public double Drawer2Length
		{
			get
			{
				if (Drawer2Container != null) return Drawer2Container.WidthRequest;
				return 300;
			}
			set
			{
				if (Drawer2Container != null) Drawer2Container.WidthRequest = value;
			}
		}

		protected int drawerType = 1; // in-out
		/// <summary>
		/// Changing the type reruns the column setup; setting the same value does nothing.
		/// </summary>
		public int DrawerType
		{
			get { return drawerType; }
			set
			{
				if (drawerType != value)
				{
					drawerType = value;
					AfterInitializeComponent();
				}
			}
		}

		protected int drawer2Type = 1; // 1-1 - same in-out,  2-2 in-out2, 3-3 compact-margin
		public int Drawer2Type
		{
			get { return drawer2Type; }
			set
			{
				if (drawer2Type != value)
				{
					drawer2Type = value;
					AfterInitializeComponent();
				}
			}
		}

		public DTSplitView2()
		{
			AfterInitializeComponent();
		}

		/// <summary>
		/// Creates the grid and containers only on the first call, then rebuilds the columns on
		/// every call. Drawer type 2 with drawer-2 type 2 gives Auto|Star|Auto, with drawer, main
		/// and drawer 2 in columns 0, 1 and 2. Drawer type 1 with drawer-2 type 1 adds no columns,
		/// so all three sit in the single implicit column and the start-aligned drawers overlay the
		/// main area.
		/// </summary>
		private void AfterInitializeComponent()
        {
            if (grid == null)
            {
                grid = new Grid();
                grid.RowSpacing = 0;
                grid.ColumnSpacing = 0;
                grid.HorizontalOptions = LayoutOptions.FillAndExpand;
                grid.VerticalOptions = LayoutOptions.FillAndExpand;

                MainContainer = new DSContentView();
                MainContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
                MainContainer.VerticalOptions = LayoutOptions.FillAndExpand;
                grid.Children.Add(MainContainer);

                double drawerLength = DrawerLength;
                DrawerContainer = new DSContentView();
                DrawerContainer.WidthRequest = drawerLength;
                DrawerContainer.HorizontalOptions = LayoutOptions.Start;
                DrawerContainer.VerticalOptions = LayoutOptions.FillAndExpand;
                DrawerContainer.IsVisible = false;
                grid.Children.Add(DrawerContainer);

                double drawer2Length = Drawer2Length;
                Drawer2Container = new DSContentView();
                Drawer2Container.WidthRequest = drawer2Length;
                Drawer2Container.HorizontalOptions = LayoutOptions.Start;
                Drawer2Container.VerticalOptions = LayoutOptions.FillAndExpand;
                Drawer2Container.IsVisible = false;
                grid.Children.Add(Drawer2Container);

                Content = grid;
            }

            grid.ColumnDefinitions.Clear();

            if (DrawerType == 2)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                Grid.SetColumn(DrawerContainer, 0);
                Grid.SetColumn(MainContainer, 1);

                if (Drawer2Type == 2)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    if (Drawer2Container != null) Grid.SetColumn(Drawer2Container, 2);
                }
                else
                {
                    if (Drawer2Container != null) Grid.SetColumn(Drawer2Container, 1);
                }
            }
            else
            {
                Grid.SetColumn(MainContainer, 0);
                Grid.SetColumn(DrawerContainer, 0);

                if (Drawer2Type == 2)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    if (Drawer2Container != null) Grid.SetColumn(Drawer2Container, 1);
                }
                else
                {
                    if (Drawer2Container != null) Grid.SetColumn(Drawer2Container, 0);
                }
            }
        }

        /// <summary>
        /// Nonzero while a show or hide is awaiting; further calls return at once instead of
        /// queueing.
        /// </summary>
        protected int openDrawerInProcess = 0;
		public async Task OpenDrawer(bool isOpen)
        {
			if (openDrawerInProcess != 0) return;
			if (DrawerContainer == null) return;

			openDrawerInProcess = 1;
			if (isOpen)
			{
				if (DrawerContainer.Content != null && DrawerContainer.Content is DTView)
				{
					// ShowView is awaited before the drawer becomes visible, and on close HideView
					// is awaited before the drawer is hidden.
					await (DrawerContainer.Content as DTView).ShowView();
				}
				DrawerContainer.IsVisible = true;
				if (DrawerType == 3)
				{
					// Type 3 shifts the main area right by the drawer width, so the drawer sits
					// beside it rather than over it; for example, a width of 350 gives a left
					// margin of 350.
					MainContainer.Margin = new Thickness(DrawerContainer.WidthRequest, 0, 0, 0);
				}
			}
			else
			{
				if (DrawerContainer.Content != null && DrawerContainer.Content is DTView)
				{
					await (DrawerContainer.Content as DTView).HideView();
				}
				if (DrawerType == 3)
				{
					MainContainer.Margin = new Thickness(0, 0, 0, 0);
				}
				DrawerContainer.IsVisible = false;
			}
			openDrawerInProcess = 0;
		}

		protected int openDrawer2InProcess = 0;
		public async Task OpenDrawer2(bool isOpen)
		{
			if (openDrawer2InProcess != 0) return;
			if (Drawer2Container == null) return;

			openDrawer2InProcess = 1;
			if (isOpen)
			{
				if (Drawer2Container.Content != null && Drawer2Container.Content is DTView)
				{
					await (Drawer2Container.Content as DTView).ShowView();
				}
				Drawer2Container.IsVisible = true;
				if (Drawer2Type == 3)
				{
					// Type 3 pushes the main area in from the right by drawer 2's width; this
					// replaces the whole margin.
					MainContainer.Margin = new Thickness(0, 0, Drawer2Container.WidthRequest, 0);
				}
			}
			else
			{
				if (Drawer2Container.Content != null && Drawer2Container.Content is DTView)
				{
					await (Drawer2Container.Content as DTView).HideView();
				}
				if (Drawer2Type == 3)
				{
					MainContainer.Margin = new Thickness(0, 0, 0, 0);
				}
				Drawer2Container.IsVisible = false;
			}
			openDrawer2InProcess = 0;
		}

		/// <summary>
		/// After each size allocation, invalidates this view's measure and lays out its children
		/// again.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			this.InvalidateMeasure();
			UpdateChildrenLayout();
		}

		/// <summary>
		/// Forces layout on each container that exists before the base update; the content setters
		/// call this.
		/// </summary>
		public override void UpdateLayout()
		{
			if (MainContainer != null) MainContainer.ForceLayout();
			if (DrawerContainer != null) DrawerContainer.ForceLayout();
			if (Drawer2Container != null) Drawer2Container.ForceLayout();
			base.UpdateLayout();
		}

		/// <summary>
		/// Reads drawer visibility. The setter ignores unchanged values and calls made during a
		/// transition, and it posts OpenDrawer to the UI thread without waiting. Reading IsOpen
		/// right after setting it can therefore still give the old state.
		/// </summary>
		public bool IsOpen
		{
			get => DrawerContainer?.IsVisible == true;
			set
			{
				if (DrawerContainer != null)
				{
					if (value == IsOpen) return;
					if (openDrawerInProcess != 0) return;

					DSAsyncHelper.RunOnUIThread(async () => await OpenDrawer(value));
				}
			}
		}

		/// <summary>
		/// Behaves like IsOpen, but drives drawer 2 through OpenDrawer2.
		/// </summary>
		public bool IsOpen2
		{
			get => Drawer2Container?.IsVisible == true;
			set
			{
				if (Drawer2Container != null)
				{
					if (value == IsOpen2) return;
					if (openDrawer2InProcess != 0) return;

					DSAsyncHelper.RunOnUIThread(async () => await OpenDrawer2(value));
				}
			}
		}

	}
}
