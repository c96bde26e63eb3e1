/*
 * Starts the app on Android as the launcher activity that hosts the Xamarin.Forms UI. It registers
 * itself as the current activity, applies its theme and toolbar and tab layouts, initializes Forms
 * and Maps, locks phones to portrait, then loads the shared App.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Plugin.CurrentActivity;
using GALRALIX.DT.DTMobileApp.Droid;
using GALRALIX.Lib.Ctrl;
using Xamarin.Forms;
using GALRALIX.Lib.Model.WS;
using Xamarin.CommunityToolkit;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib.Utils;
using GALRALIX.DT.Lib2.Model.WS;
using GALRALIX.Lib.Model.WS.UserLogin;
using GALRALIX.DT.Lib.Base;
using Xamarin.Essentials;
using GALRALIX.Lib.AndroidLib.Ctrl;
using GALRALIX.DT.Lib2.Ctrl;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Maps.Android;

namespace GALRALIX.DT.DTMobileApp.Droid
{
	/// <summary>
	/// Listing ScreenSize and Orientation means rotating the device does not recreate the activity,
	/// so OnCreate does not run again.
	/// </summary>
	[Activity(Label = "EllaVik",
			  Icon = "@drawable/EllaVikIcon_48",
			  Theme = "@style/AppTheme",
			MainLauncher = true,
			  ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class DTMainActivity : FormsAppCompatActivity
	{

		#region Overrides

		protected override void OnCreate(Bundle bundle)
		{
			DSUIContextWrapper.CurrentActivity = this;
			DSLog.Log(DSLog.LOG_LEVEL.LOG_DEBUG, this.GetType().Name, "OnCreate()", "1");

			// Window features must be requested before the content view exists, so this precedes
			// base.OnCreate.
			Window.RequestFeature(WindowFeatures.ActionBar);
			SetTheme(Resource.Style.MainTheme);
			// These static layout resources are read during base.OnCreate, so they are set just
			// before it.
			FormsAppCompatActivity.ToolbarResource = Resource.Layout.toolbar;
			FormsAppCompatActivity.TabLayoutResource = Resource.Layout.tabs;
			base.OnCreate(bundle);

			// Forms and Maps must be initialized before LoadApplication constructs App and its
			// pages.
			Forms.Init(this, bundle);
			Xamarin.FormsMaps.Init(this, bundle);

            // Only phones are forced to portrait; tablets keep their default orientation handling.
            if (!DTUIHelper.IsTablet())
			{
				RequestedOrientation = ScreenOrientation.Portrait;
			}

			LoadApplication(new App());
		}

		#endregion
	}
}

namespace GALRALIX.DT.Lib2.Model.WS
{
}
