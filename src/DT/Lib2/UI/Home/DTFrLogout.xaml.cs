/*
 * Logout screen that shows whether the patient context is logged in. On request it clears the
 * stored credentials, ends the online session through DoLogout, and replaces the main page with a
 * new welcome page wrapped in a NavigationPage. DoLogout is static, so any DTView can run the same
 * teardown.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.DO;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.UI.Home
{
	public partial class DTFrLogout : DTViewBase
	{
		#region Construct
		public DTFrLogout(IDSContext context) : base(context)
		{
			this.InitializeComponent();

			this.InitializeComponent1();
		}

		public DTFrLogout()
		{
			this.InitializeComponent();

			this.InitializeComponent1();
		}

		protected void InitializeComponent1()
		{
			bClose.IsVisible = false;

			this.Title = this.GetText("Logout");
			bLogout.Text = this.GetText("Logout");
			bLogout.Clicked += GALRALIX.Lib.Utils.DSAsyncHelper.CreateEventHandler(bLogout_Click);
		}

		public override async ValueTask OnStart(System.EventArgs e)
		{
			await base.OnStart(e);

			var bgColor = (Color)DSUIHelper.GetResourcesStyle(this, "LoginBackgroundColor");
			this.Background = (DSColor)bgColor;

			if (this.IsLoggedIn())
			{
				lMsg.Text = this.GetText("You are logged in.");
			}
			else
			{
				lMsg.Text = this.GetText("You are logged out.");
			}

		}
		#endregion

		#region Event Handlers
		async Task bLogout_Click(object sender, System.EventArgs e)
		{
			// When already logged out, the button does nothing.
			if (this.IsLoggedIn())
			{
				this.GetAppContext().SetPropString("VAL", "", "LOGIN_USERNAME", "");
				this.GetAppContext().SetPropString("VAL", "", "LOGIN_PASSWORD", "");

				await DoLogout(this);
				lMsg.Text = this.GetText("You are logged out.");
				bLogout.Enabled = false;

				var uic = new DTWelcomePage();

				var newPage = new NavigationPage(uic);

				Application.Current.MainPage = newPage;
			}
		}

		/// <summary>
		/// The patient context is reset first. With online data access, the user is then fetched,
		/// the device is unlinked, and LogOut comes last.
		/// </summary>
		public static async Task DoLogout(DTView uic)
		{
			if (uic.GetPatientContext() != null)
			{
				uic.GetPatientContext().PatientID = 0;
				uic.GetPatientContext().IsLogin = false;
				uic.GetPatientContext().Clear();
			}

			var dataAccess = uic.GetAppContext().GetOnlineDataAccess();
			if (dataAccess != null)
			{
				DTDBUser dbUser = await uic.GetAppContext().GetOnlineDataAccess().GetUserAsync();
				if(dbUser != null)
				{
					// A user with a non-empty web server had set the override at login, so it is
					// cleared here.
					if ((dbUser.webserver ?? "") != "")
					{
						uic.GetAppContext().SetPropString("REGKEY", "", "DBWebServer", "");
					}
				}
				string deviceToken = uic.GetAppContext().GetPropString("REGKEY", "", "DEVICE_TOKEN", "");
				// The unlink call is made only when a device token was stored.
				if (deviceToken != "")
				{
					await dataAccess.EditUserClientDevice(0, 2, 2, deviceToken, "ellavik");
				}
				await dataAccess.LogOut();
			}
		}

		private bool IsLoggedIn()
		{
			// A missing patient context counts as logged out.
			return this.GetPatientContext()?.IsLogin ?? false;
		}

		protected async void OnCloseButtonClicked(object sender, System.EventArgs args)
		{
			await this.Close();
		}
		#endregion
	}
}
