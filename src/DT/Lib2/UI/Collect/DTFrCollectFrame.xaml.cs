/*
 * Hosts a data collection session as a page: it builds a split view with one drawer, or two on
 * tablets, and one or two tab views. It fills the tabs according to the test type in the collect
 * options. The constructor builds the layout, and the first OnLoad runs Load and then SetupTabs.
 * SetupTabs clears the tab lists, adds tabs through AddTab and CreateTab, switches multi-device
 * mode (which rewires the navigation bar and sets NavBarMode), then refreshes the tab bars and
 * picks the active tab. The label setters only store strings, and UpdateLabels joins them into the
 * page Title according to NavBarMode.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Collect;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Info.Server;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.SR;
using GALRALIX.DT.Lib1.UI;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.Utils;
using GALRALIX.DT.Lib2.UI.Collect.Realtime;
using GALRALIX.DT.Lib2.Ctrl;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.DeviceInfo;



namespace GALRALIX.DT.Lib2.UI.Collect
{
	public partial class DTFrCollectFrame : DTFrCollectFrameBase
	{
		/// <summary>
		/// Patients panel created by SetupTabs in multi-device mode; it is registered as a tab and
		/// also set as the first drawer's content.
		/// </summary>
		DTFrCwMultiPatients frMultiPatients;
		/// <summary>
		/// DTSplitView2 (with a second drawer) on tablets and DTSplitView otherwise; it becomes the
		/// page Content, so implementations must be Views.
		/// </summary>
		IDTSplitView SplitView = null;
		/// <summary>
		/// Main tab view shown as the split view's main content; it holds group "1" tabs, and
		/// AddTab also places group "2" views here.
		/// </summary>
		DTTabView TabView = null;
		/// <summary>
		/// Created only on tablets and placed in the second drawer; it holds group "3" tabs.
		/// </summary>
		DTTabView TabView3 = null;

		/// <summary>
		/// Latest values passed to the SetLabel methods; UpdateLabels reads only lSignalStatus,
		/// lPulse, lTime and lPatient.
		/// </summary>
		protected string lNumberRR;
		protected string lSignalStatus;
		protected string lPulse;
		protected string lX;
		protected string lTime;
		protected string lMsg;
		protected string lMode;
		protected string lPatient;


		/// <summary>
		/// SetMultiDeviceMode sets this to 2 when enabled and back to 1 otherwise; the visibility
		/// methods and UpdateLabels branch on it.
		/// </summary>
		protected int NavBarMode = 1; // 1 - collect data in real time mode, 2 - view after data is collected

		public DTFrCollectFrame(IDSContext context) : base(context)
		{
			InitializeComponent();
			AfterInitializeComponent2();
		}

		public DTFrCollectFrame() : base()
		{
			InitializeComponent();
			AfterInitializeComponent2();
		}

		protected override void Dispose(bool disposing)
		{
			this.frMultiPatients = null;
			base.Dispose(disposing);
		}

		void AfterInitializeComponent2()
		{
			SetNavigationBarType(2, NavBarMode);


			// The null guards keep views that already exist, so only the first call creates them.
			if (SplitView == null)
			{
				if (DTUIHelper.IsTablet())
					SplitView = new DTSplitView2
					{
						IsOpen = false,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand, DrawerType=2, Drawer2Type=2,
					};
				else
						SplitView = new DTSplitView
					{
						IsOpen = false,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand
					};
			}

			Content = (View)SplitView;


			if (TabView == null)
			{
				TabView = new DTTabViewCtrl
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
				};
				SplitView.MainContent = TabView;
			}
            // The handler is attached on every call, whether or not the tab view was just created
            // here.
            TabView.SelectionChanged += OnTabItemTapped;

			// The cast to DTSplitView2 depends on the tablet branch above having created that
			// type.
			if (DTUIHelper.IsTablet())
            {
				if (TabView3 == null)
				{
					TabView3 = new DTTabViewCtrl
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
					};
					((DTSplitView2)SplitView).Drawer2Content = TabView3;
				}
				TabView3.SelectionChanged += OnTabItemTapped;
			}
		}

		async public override ValueTask OnLoad(EventArgs e)
		{
			await base.OnLoad(e);
			this.Title = "";
			this.BlockBackButton = 2;

			// IsViewLoaded makes Load and SetupTabs run only on the first OnLoad; later loads keep
			// the existing tabs.
			if (this.IsViewLoaded < 1)
			{
				await this.Load(1);

				await this.SetupTabs(1);

				this.IsViewLoaded = 1;
			}
		}
		
		async public override ValueTask OnStart(EventArgs e)
		{
			await base.OnStart(e);
		}


		async public override ValueTask OnResize(EventArgs e)
		{
			await base.OnResize(e);

			if (SplitView != null)
			{
				// Drawer width is 80% of the page, widened to full width below 300 and capped at
				// 500: width 400 gives 320, width 350 gives 280 and so full 350, width 1000 gives
				// 800 and so 500. Tablets always use 220, and both drawers get the same length.
				double w = this.Width*0.8;
				if (w < 300)
					w = this.Width;
				if (w > 500)
					w = 500;
				if (DTUIHelper.IsTablet()) w = 220;
				SplitView.DrawerLength = w;
				if (SplitView is DTSplitView2)
					((DTSplitView2)SplitView).Drawer2Length = w;
			}
		}

		// Event handlers
		protected virtual async void OnTabItemTapped(System.Object sender, System.EventArgs e)
		{
			var item = (sender as DTTabView).SelectedItem;
		}
		public override async Task SetupTabs(int mode)
		{
			// Without collect options, utilities or the main tab view, no tabs are built.
			if (collect == null || collect.CollectOptions == null || CUtils == null || TabView == null) return;

			bool isLocationEnabled = true;
			var permissionRequestResult = PermissionsImplementation.Current;
			// A missing permissions implementation, or any status other than Granted, counts as no
			// location access, which keeps Map tabs out.
			if ((permissionRequestResult == null) || (await permissionRequestResult.CheckPermissionStatusAsync(Permission.Location) != Plugin.Permissions.Abstractions.PermissionStatus.Granted))
				isLocationEnabled = false;

			
			
			
			// A new list and cleared UI items make a repeated call rebuild the tabs from scratch.
			this.TabList = new DTTabItemList();

			if (this.TabView.TabItems != null)
				this.TabView.TabItems.Clear();
			if (this.TabView.UIItems != null)
				this.TabView.UIItems.Clear();
			
			if (TabView3 != null)
            {
				if (TabView3.TabItems != null)
					TabView3.TabItems.Clear();
				if (TabView3.UIItems != null)
					TabView3.UIItems.Clear();
			}

			// Each test type gets its own tab set, and Channels is added in every branch. Tab
			// codes such as "Summary" are what SetActiveTab and IsTabExist look up later.
			DTTestType test = collect.CollectOptions.test;
			if (test == DTTestType.HRVBiofeedback)
			{
				AddTab(new DTFrCwHRVBiofeedback(), "Relax", GetText("Stress Reliever"), DSIconFA4Icon.Heartbeat, 1);
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.LineChart, 1);
				await this.SetActiveTab("Relax");
			}
			else if (test == DTTestType.ANS ||
			test == DTTestType.TrainingAssessment ||
			test == DTTestType.ExerciseReserve ||
			test == DTTestType.HRVCustomTest)
			{
				AddTab(new DTFrCwSummary(), "Summary", GetText("Summary"), DSIconFA4Icon.Heartbeat, 1);
				AddTab(new DTFrCwTacho(), "Tacho", GetText("HRV"), DSIconFA4Icon.BarChart, 1);
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.LineChart, 1);
			}
			else if (test == DTTestType.HRVStressTest ||
			test == DTTestType.VitalityTest ||
			test == DTTestType.HRVHealthRisk)
			{
				AddTab(new DTFrCwSummary(), "Summary", GetText("Summary"), DSIconFA4Icon.Heartbeat, 1);
				AddTab(new DTFrCwTacho(), "Tacho", GetText("HRV"), DSIconFA4Icon.BarChart, 1);
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.LineChart, 1);
			}
			else if (test == DTTestType.PWV || test == DTTestType.ArterialVascular)
			{
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.LineChart, 1);
			}
			else if (test == DTTestType.NeuroReaction)
			{
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.LineChart, 1);
			}
			else if (test == DTTestType.DopplerVascular)
			{
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.LineChart, 1);
				// SetActiveTab records the code in lastActiveTab before the lookup, so this code
				// is kept even if no tab matches and the call returns early.
				await this.SetActiveTab("Doppler");
			}
			else if (test == DTTestType.BioImpedance)
			{
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.LineChart, 1);
				await this.SetActiveTab("BioImpedance");
			}
			else if (test == DTTestType.NeuroFeedback || test== DTTestType.EEG)
			{
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.LineChart, 1);
			}
			else if (test == DTTestType.RemoteSessionTest)
			{
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.HeartO, 1);
			}
			else if (test == DTTestType.VitalSign || test == DTTestType.PhysicalActivity ||
				test == DTTestType.ECG || test == DTTestType.Sleep)
			{
				// In multi-device mode the HW9 summary view is registered under the same "Summary"
				// code.
				if (collect.CollectOptions.IsMultiDeviceMode == 1)
                {
					AddTab(new DTFrCwSummaryHW9(), "Summary", GetText("Summary"), DSIconFA4Icon.Heartbeat, 1);
				}
                else
                {
					AddTab(new DTFrCwSummary(), "Summary", GetText("Summary"), DSIconFA4Icon.Heartbeat, 1);
				}
				
				if (test == DTTestType.PhysicalActivity)
				{
					AddTab(new DTFrCwTraining(), "Training", GetText("Activity"), DSIconFA4Icon.Bicycle, 1);
					if (isLocationEnabled)
						AddTab(new DTFrCwMaps(), "Map", GetText("Map"), DSIconFA4Icon.MapMarker, 1);
				}
				else
				{
					AddTab(new DTFrCwTacho(), "Tacho", GetText("HRV"), DSIconFA4Icon.BarChart, 1);
				}
				if (test == DTTestType.VitalSign || test == DTTestType.PhysicalActivity ||
					test == DTTestType.ECG || test == DTTestType.RemoteSessionTest ||
					test == DTTestType.EEG || test==DTTestType.Sleep)
                {

					// Event buttons appear only for hardware clients, and the all-events button
					// appears only when multi-device mode is also on.
					if (collect.CollectOptions.IsHWClient)
					{
						bEventIsVisible(true);
						if (collect.CollectOptions.IsMultiDeviceMode == 1)
                        {
							bEventAllIsVisible(true);
						}
					}
				}
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.LineChart, 1);
				
			}
			else
			{
				AddTab(new DTFrCwChannels(), "Channels", GetText("Channels"), DSIconFA4Icon.LineChart, 1);
			}


			// Multi-device extras: the patients panel (group 2) in the drawer, plus Events and
			// Data tabs in group 3. On phones AddTab turns group 3 into group 1, so they join the
			// main tab view.
			if (collect.CollectOptions.IsMultiDeviceMode == 1)
			{
				// add multipatient tabs
				if (test == DTTestType.VitalSign || test == DTTestType.PhysicalActivity || test == DTTestType.ECG || test == DTTestType.RemoteSessionTest || test == DTTestType.EEG || test==DTTestType.Sleep)
				{
					await SetMultiDeviceMode(true);
					if (SplitView != null)
					{
						frMultiPatients = new DTFrCwMultiPatients();
						var item = AddTab(frMultiPatients, "MultiPatients", GetText("Patients"), DSIconFA4Icon.Users, 2);
						SplitView.DrawerContent = frMultiPatients;
						// The same view object is both a registered tab and the drawer content.
						item.IsContentLoaded = true;
					}
					AddTab(new DTFrCwEvents(), "Events", GetText("Events"), DSIconFA4Icon.BellO, 3);
					
					if (collect.CollectOptions.DeviceType == DTHWType.ServerQSocket || collect.CollectOptions.DeviceType == DTHWType.ServerDB)
					{
						// The non-short-circuit & evaluates both sides; the IsTabExist check
						// avoids a second Map tab when a Map tab was already added earlier in this
						// method.
						if (!this.IsTabExist("Map") & isLocationEnabled)
                        {
							AddTab(new DTFrCwMaps(), "Map", GetText("Map"), DSIconFA4Icon.MapMarker, 1);
						}
					}
					
					AddTab(new DTFrCwParameters() { ViewType = 1 }, "Summary2", GetText("Data"), DSIconFA4Icon.Heart, 3);
					
				}
				else
				{
					await SetMultiDeviceMode(false);
				}
			}
			else
			{
				await SetMultiDeviceMode(false);
			}

			// Order matters here: each SetActiveTab overwrites lastActiveTab, so a restored tab is
			// followed by Events in the tablet drawer and then Summary, which wins in the main
			// view whenever it exists.
			this.IsTabSetup = true;
			await RefreshTabs();

			if (lastActiveTab != null)
				await this.SetActiveTab(lastActiveTab);

			// on Tablet
			if (DTUIHelper.IsTablet() && TabView3!= null && IsTabExist("Events"))
				await this.SetActiveTab("Events");

			if (this.IsTabExist("Summary"))
				await this.SetActiveTab("Summary");
		}

		public virtual DTTabItem AddTab(DTFrCwBase tab_content_view, string tab_code, string title, DSIconFA4Icon icon, int mode)
		{
			// Phones have no group 3 view, so any mode except 2 becomes 1: mode 3 becomes 1, and
			// mode 2 stays 2.
			if (!DTUIHelper.IsTablet() && mode != 2)
            {
				mode = 1;
			}
			// A duplicate code returns the existing item, and the newly passed view is neither
			// added nor given the collect references.
			if (IsTabExist(tab_code))
				return this.GetTab(tab_code);
			DTTabItem item = CreateTab(tab_content_view, tab_code, title, icon, mode);

			// Group 3 goes to the drawer tab view when it exists; every other group, including the
			// group 2 panel, goes to the main tab view.
			if (mode == 3 && TabView3 != null)
            {
				TabView3.UIItems.Add(item.ContentView);
			}
			else
            {
				TabView.UIItems.Add(item.ContentView);
			}



			item.IsContentLoaded = true;

			if (this.TabList == null)
				this.TabList = new DTTabItemList();
			this.TabList.Add(item);

			// Wrapped tabs start enabled but hidden until their tab is selected; modes 2 and 4
			// keep their current visibility.
			if (mode != 4 && mode!=2)
			{
				tab_content_view.Enabled = true;
				tab_content_view.Visible = false;
			}
			// Only non-null collect references are copied, so a view keeps any value it already
			// had for the others.
			if (collect != null) tab_content_view.Collect = collect;
			if (collect1 != null) tab_content_view.Collect1 = collect1;
			if (collect2 != null) tab_content_view.Collect2 = collect2;
			if (collect3 != null) tab_content_view.Collect3 = collect3;
			return item;
		}

		public virtual DTTabItem CreateTab(DTFrCwBase tab_content_view, string tab_code, string title, DSIconFA4Icon icon, int mode)
		{

			var item = new DTTabItem();
			item.ViewType = 1;
			item.Code = tab_code;
			item.Title = title;
			item.IconFA4 = icon;
			// Group is the mode as a string ("1", "2", "3"); int.ToString never returns null, so
			// the ?? "" fallback does not apply.
			item.Group = mode.ToString() ?? "";
			item.ContentView = tab_content_view;
			item.ContentViewAutoDispose = true;

			// Except for modes 2 and 4, the content is wrapped in a DTTabItemControl whose
			// HeaderData points back to the item. ContentView then refers to the wrapper, not to
			// the passed view.
			if (mode != 4 && mode != 2)
			{
				DTTabItemControl view = new DTTabItemControl();
				view.VerticalOptions = LayoutOptions.FillAndExpand;
				view.HorizontalOptions = LayoutOptions.FillAndExpand;
				tab_content_view.VerticalOptions = LayoutOptions.FillAndExpand;
				tab_content_view.HorizontalOptions = LayoutOptions.FillAndExpand;
				view.Content = tab_content_view;
				view.HeaderData = item;
				item.ContentView = view;
			}

			return item;
		}
		public override async Task SetActiveTab(string tab_code)
		{
			lastActiveTab = tab_code;
			var tab_item = this.GetTab(tab_code);
			if (tab_item == null) return;
			// Group "1" items are selected in the main view and group "3" items in the drawer
			// view; group "2" items are never selected. Group 3 exists only on tablets, where
			// TabView3 is set.
			if (tab_item.Group == (1.ToString() ?? ""))
				await this.TabView.SetSelectedItem(tab_item);
			if (tab_item.Group == (3.ToString() ?? ""))
			await this.TabView3.SetSelectedItem(tab_item);

		}

		public override async Task RefreshTabs()
		{
			GALRALIX.DT.Lib2.Ctrl.DTTabItemList l1 = new GALRALIX.DT.Lib2.Ctrl.DTTabItemList();
			GALRALIX.DT.Lib2.Ctrl.DTTabItemList l2 = new GALRALIX.DT.Lib2.Ctrl.DTTabItemList();
			GALRALIX.DT.Lib2.Ctrl.DTTabItemList l3 = new GALRALIX.DT.Lib2.Ctrl.DTTabItemList();
			for (int i = 0; i < TabList?.Count; i++)
			{
				var item = TabList[i];
				
				if (item!=null)
                {
					if (item.Group == (1.ToString() ?? ""))
						l1.Add(item);
					if (item.Group == (2.ToString() ?? ""))
						l2.Add(item);
					if (item.Group == (3.ToString() ?? ""))
						l3.Add(item);
				}
			}

			// With two or fewer UI items the main bar switches to ViewMode 2. The group 2 patients
			// view counts toward this total because it sits in the main view's UIItems.
			if (TabView.UIItems.Count <= 2)
				((DTTabViewBar)TabView.TabBar).ViewMode = 2;
			((DTTabViewBar)TabView.TabBar).ViewMode2 = 2;
			await TabView.Refresh();

			if (TabView3 != null)
			{
				if (TabView3.UIItems.Count <= 2)
					((DTTabViewBar)TabView3.TabBar).ViewMode = 2;
				((DTTabViewBar)TabView3.TabBar).ViewMode2 = 1;

				await TabView3.Refresh();
			}
		}
		public override async Task SetMultiDeviceMode(bool enabled)
		{
			this.IsMultiDeviceMode = enabled;

			var nb = this.GetDTNavigationBar();
			if (nb != null)
			{
				// Every handler this method may attach is removed first, so repeated calls do not
				// stack subscriptions.
				nb.LeftNav1Tapped -= this.OnNavBarMasterDetailTapped;
				nb.LeftNav1Tapped -= this.OnNavBarBackTapped;
				nb.RightNav1Tapped -= this.bStart_Click;
				nb.RightNav1Tapped -= this.OnNavBarBackTapped;
				nb.RightNav2Tapped -= this.bEvent_Click1;

				nb.RightNav2Tapped -= this.OnNavBarMasterDetail2Tapped;

			}
			if (enabled)
			{
				// Multi-device layout: the left button toggles the patients drawer and the first
				// right button asks to quit. On tablets the second right button toggles the second
				// drawer; on phones it is blanked.
				this.NavBarMode = 2;
				if (nb != null)
				{
					nb.LeftNav1Tapped += this.OnNavBarMasterDetailTapped;
					nb.SetLeft1Icon(DSIconFA4Icon.Users);
					
					
					nb.RightNav1Tapped += this.OnNavBarBackTapped;
					nb.SetRight1Icon(DSIconFA4Icon.TimesCircle);
					if (DTUIHelper.IsTablet())
					{
						nb.RightNav2Tapped += this.OnNavBarMasterDetail2Tapped;
						nb.SetRight2Icon(DSIconFA4Icon.WindowRestore);
						
					}
					else
						nb.SetRight2Icon(DSIconFA4Icon.Empty);
					
					
				}
			}
			else
			{
				// Single-device layout clears the patient label; the left button asks to quit, the
				// first right button starts or stops, and the second right button raises an event.
				this.lPatient = null;
				this.NavBarMode = 1;
				if (nb != null)
				{

					nb.LeftNav1Tapped += this.OnNavBarBackTapped;
					nb.SetLeft1Icon(DSIconFA4Icon.ChevronLeft);
					nb.RightNav1Tapped += this.bStart_Click;
					
					nb.RightNav2Tapped += this.bEvent_Click1;
					
				}
			}
		}

		async void OnNavBarBackTapped(System.Object sender, System.EventArgs e)
		{
				// Goes through the confirmation dialog in bCancel_Click rather than closing
				// directly.
				await this.bCancel_Click(sender, e);
		}

		async void OnNavBarMasterDetailTapped(System.Object sender, System.EventArgs e)
		{
			if (SplitView != null)
				SplitView.IsOpen = !SplitView.IsOpen;
		}

		async void OnNavBarMasterDetail2Tapped(System.Object sender, System.EventArgs e)
		{
			if (SplitView != null && SplitView is DTSplitView2)
				((DTSplitView2)SplitView).IsOpen2 = !((DTSplitView2)SplitView).IsOpen2;
		}

		public virtual async void bStart_Click(System.Object sender, System.EventArgs e)
		{
			// Only single-device mode starts or stops here. A collect Status of 1 leads to
			// bOK_Click (stop and save); any other status starts a new collection.
			if (NavBarMode == 1) 
			{
				if (this.collect.Status == 1)
					await this.bOK_Click(sender, e);
				else
					await this.bCollect_Click(sender, e);
				// stop current collecting and save for processing
			}			
		}

		public override async Task bCancel_Click(System.Object sender, System.EventArgs e)
		{
			var result = await DSMessageBox.Show((IDSUIContext)this, GetText("Do you really want to Quit?"), GetText("Warning"), DSDialogBoxButtons.YesNo);
			// Only Yes or OK continues to the base cancel; any other answer leaves the page open.
			if (result == DSDialogBoxResult.OK || result == DSDialogBoxResult.Yes)
				await base.bCancel_Click(sender, e);
		}

		public override async Task<bool> OnClosing(EventArgs e)
		{
			return await base.OnClosing(e);
		}
#pragma warning disable 1998
		async Task DTFrCollectFrame_Closing(object sender, CancelEventArgs e)
		{
			// When no close is in progress (toCloseInProcess is neither 1 nor 2), the user is
			// asked and this close is cancelled. Otherwise the handler waits 1.5 seconds unless
			// toClose is 2.
			if (toCloseInProcess != 1 && toCloseInProcess != 2)
			{
				await bCancel_Click(sender, null);
				e.Cancel = true;
			}
			else
			{
				if (toClose != 2)
				{
					await DSAsyncHelper.SleepAsync(1500);
				}
			}
		}


		public override void bOKIsVisible(bool vs)
		{
			// Stop and Start share the first right button's text, so the latest call decides what
			// it shows; in multi-device mode that button keeps its icon.
			if (NavBarMode == 1)
            {
				if (vs)
				{
					GetDTNavigationBar()?.SetRight1Text(GetText("Stop"));
				}
				else
				{
					GetDTNavigationBar()?.SetRight1Text("");
				}
			}
		}
		public override void bCollectIsVisible(bool vs)
		{
			if (NavBarMode == 1)
            {
				if (vs)
				{
					GetDTNavigationBar()?.SetRight1Text(GetText("Start"));
				}
				else
				{
					GetDTNavigationBar()?.SetRight1Text("");
				}
			}
		}
		public override void bCancelIsVisible(bool vs)
		{
			if (NavBarMode == 1)
            {
				if (vs)
				{
					GetDTNavigationBar()?.SetLeft1Icon(DSIconFA4Icon.ChevronLeft);
				}
				else
				{
					GetDTNavigationBar()?.SetLeft1Icon(DSIconFA4Icon.Empty);
				}
			}
			else if (NavBarMode == 2)
            {
				if (vs)
				{
					GetDTNavigationBar()?.SetRight1Icon(DSIconFA4Icon.TimesCircle);
				}
				else
				{
					GetDTNavigationBar()?.SetRight1Icon(DSIconFA4Icon.Empty);
				}
			}
		}
		public override void bEventIsVisible(bool vs)
		{
			// In multi-device mode the second right button belongs to the drawer toggle, so it is
			// left unchanged.
			if (NavBarMode == 1)
			{
				if (vs)
				{
					GetDTNavigationBar()?.SetRight2Icon(DSIconFA4Icon.Bolt);
				}
				else
				{
					GetDTNavigationBar()?.SetRight2Icon(DSIconFA4Icon.Empty);
				}
			}
		}
		public override void bEventAllIsVisible(bool vs)
		{
		}


		public override void SetLabelNumberRR(int iValue, string sValue)
		{
			this.lNumberRR = sValue;
		}

		public override void SetLabelSignalStatus(int iValue, string sValue, DSColor c)
		{
			// Only iValue 2 yields the bad-signal text; any other value clears it, which lets the
			// pulse show again.
			if (iValue == 2)
				this.lSignalStatus = GetText("Signal is bad");
			else
				this.lSignalStatus = null;
		}

		public override void SetLabelPulse(int iValue, string sValue)
		{
			this.lPulse = sValue;
		}

		public override void SetLabelX(int iValue, string sValue)
		{
			this.lX = sValue;
		}

		public override void SetLabelTime(int iValue, string sValue, string label=null)
		{
			this.lTime = sValue;
		}

		public override void SetLabelMsg(string sValue, DSColor c)
		{
			this.lMsg = sValue;
		}

		public override void SetLabelMode(int iValue, string sValue)
		{
			this.lMode = sValue;
		}

		public override void SetLabelPatient(string sValue)
		{
			this.lPatient = sValue;
		}


		public override void UpdateLabels()
		{
			// In single-device mode a signal warning replaces the pulse, followed by the time:
			// pulse "72" and time "00:45" give "72: 00:45". In multi-device mode the patient comes
			// first, then the warning or the pulse, and no time. Empty values are skipped with no
			// separator, so with all values empty the Title becomes "".
			string t = "";
			if (NavBarMode == 1)
			{
				if (!DSConvert.IsEmpty(this.lSignalStatus))
				{
					if (!DSConvert.IsEmpty(t))
						t += ": ";
					t += lSignalStatus;
				}
				else if (!DSConvert.IsEmpty(this.lPulse))
				{
					if (!DSConvert.IsEmpty(t))
						t += ": ";
					t += lPulse;
				}
				if (!DSConvert.IsEmpty(this.lTime))
				{
					if (!DSConvert.IsEmpty(t))
						t += ": ";
					t += lTime;
				}
			}
			else if (NavBarMode == 2)
			{
				if (!DSConvert.IsEmpty(this.lPatient))
				{
					if (!DSConvert.IsEmpty(t))
						t += ": ";
					t += this.lPatient;
				}

				if (!DSConvert.IsEmpty(this.lSignalStatus))
				{
					if (!DSConvert.IsEmpty(t))
						t += ": ";
					t += lSignalStatus;
				}
				else if (!DSConvert.IsEmpty(this.lPulse))
				{
					if (!DSConvert.IsEmpty(t))
						t += ": ";
					t += lPulse;
				}
			}
			this.Title = t;
		}

		public override void SetPauseMode(bool enabled)
		{
			// Pausing turns off EnableDataChanged, and resuming turns it back on.
			EnableDataChanged = !enabled;

		}
	}
}
