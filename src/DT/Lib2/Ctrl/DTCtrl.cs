/*
 * Provides base controls for screens that show a tab strip or a Xamarin.Forms ListView, along with
 * click event arguments, a logo view chosen by app settings, and two page types that expose
 * context lookups. The tab and list bases both read their options from a parameter hashtable in
 * SetParams. Both route refresh and tap events through async void wrappers into overridable Task
 * methods, and both raise ItemClicked for subscribers. The list base also keeps state between
 * calls: a flag that blocks overlapping refreshes, and the time of the last tap.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GALRALIX.DT.Lib2.Ctrl
{
	/// <summary>
	/// Works through a DTTabView that is assigned from outside; every member that touches it
	/// returns null or does nothing while TabView is null.
	/// </summary>
	public class DTFrTabBase : DTViewBase
	{
		/// <summary>
		/// Filled from the "SelectedID" parameter by SetParams; this class only stores it.
		/// </summary>
		public long SelectedID { get; set; } = 0;
		public int OnItemSelectMode { get; set; } = 0;
		public bool SelectIfSingleItem { get; set; } = false;

		public DTTabItem SelectedItem
		{
			get
			{
				// The cast throws if the tab view's selected item is not a DTTabItem.
				return (DTTabItem)TabView?.SelectedItem;
			}
		}

		public async Task SetSelectedItem(DTTabItem value)
		{
			if (TabView != null)
				await TabView.SetSelectedItem(value);
		}

		public DTTabView TabView { get; set; } = null;

		public System.Collections.IEnumerable ItemsSource 
		{ 
			get
			{
				return TabView?.UIItems;
			}
		}

		/// <summary>
		/// Only a DTTabItemList is applied; any other enumerable, including null, fails the type
		/// test and leaves the view unchanged. The steps run in order: the list is assigned, its
		/// first item (if any) is selected, and then Refresh redraws the view with that selection
		/// already set.
		/// </summary>
		public async Task SetItemsSource(System.Collections.IEnumerable value)
		{
			if (TabView != null)
				if (value is DTTabItemList)
				{
					DTTabItemList l = (DTTabItemList)value;
					TabView.NavItems = l;
					if (l != null)
						if (l.Count > 0)
							await SetSelectedItem(l[0]);
					await TabView.Refresh();
				}
		}

		public DTFrTabBase(IDSContext context) : base(context)
		{}

		public DTFrTabBase() : base()
		{ }

		/// <summary>
		/// Clears the tab view's item lists and drops the reference before the base class disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (TabView != null)
			{
				TabView.UIItems = null;
				TabView.NavItems = null;
				TabView = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Each option changes only when its key is present, so a missing key keeps the current
		/// value instead of resetting it to the default.
		/// </summary>
		public override void SetParams(DSHashtable ht)
		{
			base.SetParams(ht);
			if (ht != null)
			{
				if (GetParam("OnItemSelectMode") != null)
				{
					OnItemSelectMode = GetParamInt("OnItemSelectMode", 0);
				}
				if (GetParam("SelectedID") != null)
				{
					SelectedID = GetParamInt64("SelectedID", 0);
				}
				if (GetParam("SelectIfSingleItem") != null)
				{
					// The flag arrives as an integer and is converted with DSConvert.ToBool.
					SelectIfSingleItem = DSConvert.ToBool(GetParamInt("SelectIfSingleItem", 0));
				}
			}
		}

		/// <summary>
		/// Default refresh does nothing and returns 1; subclasses override it to load their data.
		/// </summary>
		protected virtual async Task<int> DoRefreshing()
		{
			return 1;
		}

		/// <summary>
		/// The async void signature lets this be attached directly as an event handler; the real
		/// work is in the awaitable OnRefreshing.
		/// </summary>
		protected virtual async void OnRefreshing1(object sender, EventArgs e)
		{
			await OnRefreshing(sender, e);
		}

		/// <summary>
		/// Forwards straight to DoRefreshing, without the in-progress flag that DTFrListBase
		/// checks.
		/// </summary>
		protected virtual async Task OnRefreshing(object sender, EventArgs e)
		{
			await DoRefreshing();
		}

		protected virtual async void OnItemTapped1(object sender, EventArgs e)
		{
			await OnItemTapped(sender, e);
		}

		protected virtual async Task OnItemTapped(object sender, EventArgs e)
		{
		}

		public event EventHandler<DTItemClickedEventArgs> ItemClicked;

		/// <summary>
		/// Raises ItemClicked with this control as the sender; with no subscribers nothing happens.
		/// </summary>
		public void OnItemClicked(DTItemClickedEventArgs e)
		{
			if (ItemClicked != null)
				ItemClicked(this, e);
		}
	}

	public class DTFrListBase : DTViewBase
	{
		/// <summary>
		/// Set only while OnRefreshing awaits DoRefreshing.
		/// </summary>
		protected bool isRefreshingInProcess = false;
		/// <summary>
		/// Time of the most recent tap, kept by CheckLastTaped; it stays null until the first tap.
		/// </summary>
		protected DSDateTime lastTaped = null;

		public long SelectedID { get; set; } = 0;
		public String SelectedCode { get; set; }
		public int OnItemSelectMode { get; set; } = 0;
		public int DetailViewType { get; set; } = 0;
		public bool SelectIfSingleItem { get; set; } = false;

		public Object SelectedItem { get; set; }

		public ListView ListView { get; set; } = null;

		public System.Collections.IEnumerable ItemsSource 
		{ 
			get
			{
				return ListView?.ItemsSource;
			}
			set
			{
				// Setting null first makes the ListView rebind even when the same collection
				// instance is assigned again.
				if (ListView != null)
				{
					ListView.ItemsSource = null;
					ListView.ItemsSource = value;
					// Auto select single item
					if (SelectIfSingleItem)
						if (value is System.Collections.IList)
						{
							// Auto-selection needs an IList with exactly one element. With one
							// record, SelectedItem and the ListView's selection are set, and
							// OnItemTapped is posted to the UI thread so it runs after this setter
							// returns. With zero or two records, nothing is selected.
							if (((System.Collections.IList)value)?.Count == 1)
							{
								SelectedItem = ((System.Collections.IList)value)[0];
								ListView.SelectedItem = SelectedItem;
								DSAsyncHelper.RunOnUIThread(async () =>
								{
									await OnItemTapped(ListView, EventArgs.Empty);
								});
							}
						}
				}
			}
		}

		public DataTemplate ItemTemplate
		{
			get
			{
				return ListView?.ItemTemplate;
			}
			set
			{
				if (ListView != null)
				{
					ListView.ItemTemplate = value;
				}
			}
		}

		public DTFrListBase(IDSContext context) : base(context)
		{ }

		public DTFrListBase() : base()
		{}

		/// <summary>
		/// SelectedItem is always cleared. The ListView's items and the reference to it are
		/// released only on the UI thread; on any other thread they are left as they are.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			SelectedItem = null;
			if (DSAsyncHelper.IsUIThread(this))
			{
				ItemsSource = null;
			}
			if (DSAsyncHelper.IsUIThread(this))
			{
				ListView = null;
			}
			base.Dispose(disposing);
		}

		public override void SetParams(DSHashtable ht)
		{
			base.SetParams(ht);
			if (ht != null)
			{
				if (GetParam("OnItemSelectMode") != null)
				{
					OnItemSelectMode = GetParamInt("OnItemSelectMode", 0);
				}
				if (GetParam("DetailViewType") != null)
				{
					DetailViewType = GetParamInt("DetailViewType", 0);
				}
				if (GetParam("IgnoreIsLoadedOnStart") != null)
				{
					// IgnoreIsLoadedOnStart comes from the base class; it is set here only when
					// its key is present.
					IgnoreIsLoadedOnStart = DSConvert.ToBool(GetParamInt("IgnoreIsLoadedOnStart", 0));
				}
				if (GetParam("SelectedID") != null)
				{
					SelectedID = GetParamInt64("SelectedID", 0);
				}
				if (GetParam("SelectIfSingleItem") != null)
				{
					SelectIfSingleItem= DSConvert.ToBool(GetParamInt("SelectIfSingleItem", 0));
				}
			}
		}

		protected virtual async Task<int> DoRefreshing()
		{
			return 1;
		}
		
		protected virtual async void OnRefreshing1(object sender, EventArgs e)
		{
			await OnRefreshing(sender, e);
		}

		protected virtual async Task OnRefreshing(object sender, EventArgs e)
		{
			// Guards against a second refresh starting while one is awaited; the flag is cleared
			// once DoRefreshing finishes, whether it returns or throws.
			if (isRefreshingInProcess)
				return;
			isRefreshingInProcess = true;
			try
			{
				await DoRefreshing();
			}
			finally
			{
				isRefreshingInProcess = false;
			}
		}

		protected virtual async void OnItemTapped1(object sender, EventArgs e)
		{
			await OnItemTapped(sender, e);
		}

		/// <summary>
		/// Records the tap time and ignores the result; overrides can call CheckLastTaped
		/// themselves to detect a repeated tap.
		/// </summary>
		protected virtual async Task OnItemTapped(object sender, EventArgs e)
		{
			CheckLastTaped();
		}

		/// <summary>
		/// Returns true when the previous tap was at most two seconds ago, and updates lastTaped to
		/// now on every call. For example: the first call returns false, a call 1.5 seconds later
		/// returns true, and a call 5 seconds after that returns false.
		/// </summary>
		protected virtual bool CheckLastTaped()
		{
			if (lastTaped == null)
			{
				lastTaped = DSDateTime.Now;
				return false;
			} else
			{
				if (DSDateTime.GetTimeSpanSeconds(DateTime.Now.Ticks - lastTaped.Ticks) <= 2)
				{
					lastTaped = DSDateTime.Now;
					return true;
				} else
				{
					lastTaped = DSDateTime.Now;
					return false;
				}
			}

		}

		public event EventHandler<DTItemClickedEventArgs> ItemClicked;

		public void OnItemClicked(DTItemClickedEventArgs e)
		{
			if (ItemClicked != null)
				ItemClicked(this, e);
		}
	}

	/// <summary>
	/// Which constructor is used decides whether ItemID or ItemCode is filled; the other keeps its
	/// default of 0 or null.
	/// </summary>
	public class DTItemClickedEventArgs : EventArgs
	{
		public long ItemID { get; set; }
		public string ItemCode { get; set; }
		public Object ItemObject { get; set; }

		public DTItemClickedEventArgs(long id, Object o)
		{
			ItemID = id;
			ItemObject = o;
		}

		public DTItemClickedEventArgs(string code, Object o)
		{
			ItemCode = code;
			ItemObject = o;
		}
	}

	/// <summary>
	/// Shows a single Image as its content. The branches are tested in order and the first match
	/// wins, so PRODUCT_CODE 7 takes priority even when PRODUCT_TYPE is 2. When nothing matches,
	/// the last branch's image is used. RightText and LogoText are loaded but not displayed by this
	/// class.
	/// </summary>
	public class DTLogoView : DTViewBase
	{
		private Xamarin.Forms.Image image;
		public string Logo1Image = null, LogoImage = null, LogoText, RightText;

		public DTLogoView()
		{
			image = new Image();
			Content = image;

			Logo1Image = null;
			RightText = GetPropString("VAL", "", "PRACTICENAME", "");
			LogoText = GetPropString("TEXTKEY", "", "AppName", "EllaVik");
			if (GetAppSettingInt("PRODUCT_CODE") == 7)
			{
				LogoImage = DSEmbeddedResource.GetImagePath(1, (@"Branding/DV/dv_logo_w.png"), null);
			}
			else if ((GetAppSettingInt("PRODUCT_TYPE") == 21) ||
					(GetAppSettingInt("PRODUCT_CODE") == 21))
			{
				LogoImage = DSEmbeddedResource.GetImagePath(1, (@"Branding/CardioView/cardioview_logo_w.png"), null);
			}
			else if ((GetAppSettingInt("PRODUCT_TYPE") == 22) ||
					(GetAppSettingInt("PRODUCT_CODE") == 22))
			{
				LogoImage = DSEmbeddedResource.GetImagePath(1, (@"Branding/BrainView/brainview_logo_w.png"), null);
			}
			else if ((GetAppSettingInt("PRODUCT_TYPE") == 24) ||
					(GetAppSettingInt("PRODUCT_CODE") == 24))
			{
				LogoImage = DSEmbeddedResource.GetImagePath(1, (@"Branding/SleepStudy/sleepstudy_logo_w.png"), null);
			}
			else if ((GetAppSettingInt("PRODUCT_TYPE") == 4) ||
					(GetAppSettingInt("PRODUCT_TYPE") == 20))
				{
					LogoImage = DSEmbeddedResource.GetImagePath(1, (@"Branding/BioSigns/biosigns_logo_w.png"), null);
				}
			else if (GetAppSettingInt("PRODUCT_TYPE") == 2)
				{
					LogoImage = DSEmbeddedResource.GetImagePath(1, (@"Branding/EllaVik/ellavik_logo_w.png"), null);
				}
			else
			{
				LogoImage = DSEmbeddedResource.GetImagePath(1, (@"Branding/QAthlete/qathlete_logo_w.png"), null);
			}
			// The image source is assigned only when the resolved path is non-empty.
			if ((LogoImage ?? "") != "")
			{
					image.Source = LogoImage;
			}
		}
	}

	/// <summary>
	/// The context argument of the second constructor is not used, so both constructors give the
	/// same page, with NavigationBarType 4.
	/// </summary>
	public class DTMasterDetailPage : FlyoutPage, IDSUIContext, IDTObject
	{
		public int NavigationBarType = 4;

		public DTMasterDetailPage() : base()
		{
		}

		public DTMasterDetailPage(IDSContext context) : base()
		{
		}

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

	public class DTTabbedPage : TabbedPage, IDSUIContext, IDTObject
	{
		public int NavigationBarType = 5;

		/// <summary>
		/// A non-tablet device in landscape gets NavigationBarType 0, and every other case keeps 5.
		/// The check runs once, at construction, so rotating the device later does not change the
		/// value.
		/// </summary>
		public DTTabbedPage() : base()
		{
			if (!DTUIHelper.IsTablet() && DTUIHelper.IsLandscape())
			{
				NavigationBarType = 0;
			}
		}

		public DTTabbedPage(IDSContext context) : base()
		{
			if (!DTUIHelper.IsTablet() && DTUIHelper.IsLandscape())
			{
				NavigationBarType = 0;
			}
		}

		/// <summary>
		/// All three context lookups go to DSUIContextHelper, passing this page.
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
