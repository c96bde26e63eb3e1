/*
 * Login screen that takes an e-mail and password, saves them in the property store, and then
 * either connects to the online service or, when the Cloud setting is zero, checks local
 * registration. On success it replaces the application's main page with a new DTFrMainPage.
 * OnStart runs its setup once per view load: it resets the patient context, refills empty fields
 * from stored values and, when both are present, calls the login handler itself, so saved
 * credentials log in without manual entry. The login handler connects (retrying against the
 * default server when needed), connects again to sync user data and marks the patient context as
 * logged in.
 */
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.DO;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.Lib;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static GALRALIX.Lib.Ctrl.DSUIHelper;
using GALRALIX.DT.Lib2.UI.Home;
using GALRALIX.DT.Lib.DO;
using static GALRALIX.DT.Lib2.Ctrl.DTUIHelper;
using GALRALIX.DT.Lib2.Ctrl;

namespace GALRALIX.DT.Lib2.UI.Home
{
    public partial class DTFrLogin : DTViewBase
    {
        #region Construct
        public DTFrLogin(IDSContext context) : base(context)
        {
            this.InitializeComponent();

            this.InitializeComponent1();
        }

        public DTFrLogin()
        {
            this.InitializeComponent();

            this.InitializeComponent1();
        }

        protected void InitializeComponent1()
        {
            // With the navigation bar off and the close button hidden, the visible actions are
            // login, sign-up and forgot-password.
            this.SetNavigationBarType(DT_NAVIGATIONBAR_TYPE.NONE, 1);
            bClose.IsVisible = false;

            this.Title = this.GetPropString("TEXTKEY", "", "AppName", "EllaVik");
            bLogin.Text = this.GetText("Login");
            bLogin.Clicked += GALRALIX.Lib.Utils.DSAsyncHelper.CreateEventHandler(bLogin_Click);
            eUsername.Placeholder = this.GetText("E-mail");
            ePassword.Placeholder = this.GetText("Password");
            lRememberPassword.Text = this.GetText("Remember Password");
            // The default "Y" leaves the checkbox ticked when LOGIN_REMEMBER has never been
            // stored.
            cbRememberPassword.IsChecked = this.GetPropBool("REGKEY", "", "LOGIN_REMEMBER", "Y");

            bForgotPassword.Clicked += GALRALIX.Lib.Utils.DSAsyncHelper.CreateEventHandler(bForgotPassword_Click);
            bForgotPassword.Text = this.GetText("Forgot your password?");

            bSignUp.Clicked += GALRALIX.Lib.Utils.DSAsyncHelper.CreateEventHandler(bSignUp_Click);
            bSignUp.Text = this.GetText("Don't have an account?");

            var bgColor = (Color)DSUIHelper.GetResourcesStyle(this, "LoginBackgroundColor");
            this.Background = (DSColor)bgColor;
            // This is the initial error text; bLogin_Click clears and hides it at the start of
            // each attempt and writes the service error in its place on failure.
            lError.Text = " " + this.GetText("Please enter a valid e-mail") + " ";
        }

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            this.BlockBackButton = 1;
            // The patient context is cleared and marked logged out on every start, so coming back
            // to this view drops the previous session state.
            if (this.GetPatientContext() != null)
            {
                this.GetPatientContext().Clear();
                this.GetPatientContext().IsLogin = false;
            }

            // Values below 2 mean the one-time auto-fill and auto-login below has not run yet for
            // this view.
            if (this.IsViewLoaded < 2)
            {
                // Empty text or text equal to one of these label words counts as no entry, so a
                // stored username replaces it.
                if (this.eUsername.Text == null || this.eUsername.Text == "" || this.eUsername.Text == "User name" || this.eUsername.Text == "Username" || this.eUsername.Text == "E-mail" || this.eUsername.Text == "Email")
                {
                    this.eUsername.Text = this.GetPropString("VAL", "", "LOGIN_USERNAME", "") ?? "";
                }
                if (this.ePassword.Text == null || this.ePassword.Text == "" || this.ePassword.Text == "Password")
                {
                    this.ePassword.Text = this.GetPropString("VAL", "", "LOGIN_PASSWORD", "") ?? "";
                }
                // Both fields must be non-empty after auto-fill; otherwise the user has to press
                // Login.
                if ((this.eUsername.Text ?? "") != "" && (this.ePassword.Text ?? "") != "")
                {
                    await bLogin_Click(this, System.EventArgs.Empty);
                }
                // This is set even when the automatic login fails, so later starts don't repeat
                // the attempt.
                this.IsViewLoaded = 2;
            }
        }
        #endregion

        #region Controls
        public DTLabel CloseButton
        {
            get { return this.bClose; }
            set { this.bClose = value; }
        }

        /// <summary>
        /// The setters map null to "", which matches the null-safe trimming in bLogin_Click.
        /// </summary>
        public string LoginUsername
        {
            get
            {
                return this.eUsername.Text;
            }
            set
            {
                this.eUsername.Text = value ?? "";
            }
        }

        public string LoginPassword
        {
            get
            {
                return this.ePassword.Text;
            }
            set
            {
                this.ePassword.Text = value ?? "";
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// This flow stops early only on a failed online connect or an unregistered offline
        /// install. Every other path, including online offline-mode, ends by replacing the main
        /// page.
        /// </summary>
        protected virtual async Task bLogin_Click(object sender, EventArgs e)
        {
            this.lError.Text = "";
            this.lError.IsVisible = false;
            // Null text becomes "", so the values compared and stored below are never null.
            string loginUsername = (this.eUsername.Text ?? "").Trim();
            string loginPassword = (this.ePassword.Text ?? "").Trim();

            // Credentials are stored before connecting so that OnStart can refill them and log in
            // automatically next time; a failed attempt clears the password again unless Remember
            // is ticked.
            this.SetPropString("VAL", "", "LOGIN_USERNAME", loginUsername);
            this.SetPropString("VAL", "", "LOGIN_PASSWORD", loginPassword);
            // Online
            if (this.GetAppSettingInt("Cloud") > 0)
            {
                var dataAccess = this.GetAppContext().GetOnlineDataAccess();
                await SetProgressBar1(true,true,true);
                // The connect runs through RunSyncNewThreadAsync, and SetProgressBar1 is called
                // before and after it.
                int res = await DSAsyncHelper.RunSyncNewThreadAsync<int>(async () => {
                    int result = await DTOnline.G(DSC).OnlineConnect();
                    // A result of -1 is the only case that triggers the retry below.
                    if (result == -1)
                    {
                        // Retry with the default web server
                        if ((this.GetPropString("REGKEY", "", "DBWebServer", "") ?? "") != "")
                        {
                            // The stored server override is cleared so that the next OnlineConnect
                            // uses the default server. If that retry also returns 0 or less, the
                            // override is put back.
                            string webServer = this.GetPropString("REGKEY", "", "DBWebServer", "");
                            this.SetPropString("REGKEY", "", "DBWebServer", "");
                            result = await DTOnline.G(DSC).OnlineConnect();
                            if (result <= 0)
                            {
                                this.SetPropString("REGKEY", "", "DBWebServer", webServer);
                            }
                        }
                    }
                    return result;
                });
                await SetProgressBar1(true,false,true);
                // This decides failure. For example, res 0 fails, and res 1 passes. Res -1 passes
                // only when the app is registered and ONLINEOFFLINE_ENABLED is "Y", and it then
                // continues in offline mode.
                if (res <= 0 && (res != -1 || await this.GetAppContext().IsRegistered() <= 0 || !this.GetPropBool("VAL", "", "ONLINEOFFLINE_ENABLED", "N")))
                {
                    // The error is shown only when both fields were filled, so an empty attempt
                    // returns without a message.
                    if (loginUsername != null && loginUsername.CompareTo("") != 0 && loginPassword != null && loginPassword.CompareTo("") != 0)
                    {
                        this.lError.Text = dataAccess.Error.ToString() + ": " + dataAccess.ErrorString;
                        this.lError.IsVisible = true;
                    }
                    if (this.cbRememberPassword.IsChecked != true)
                        this.SetPropString("VAL", "", "LOGIN_PASSWORD", "");
                    return;
                }
                // Reaching here with -1 means offline mode was allowed above; the user is told
                // before continuing.
                if (res == -1)
                {
                    string title = this.GetText("Message");
                    string msg = this.GetText("Please check your internet connection.") + " " + this.GetText("The application is switched to offline mode.");
                    await DSMessageBox.Show(this, msg, title);
                }

                // The Remember choice is saved only after the connect check has passed.
                if (this.cbRememberPassword.IsChecked == true)
                {
                    this.SetPropString("REGKEY", "", "LOGIN_REMEMBER", "Y");
                }
                else
                {
                    this.SetPropString("REGKEY", "", "LOGIN_REMEMBER", "N");
                }

                await SetProgressBar1(true,true,true);
                // A second connect is made; its result alone decides whether user data is synced.
                res = await DSAsyncHelper.RunSyncNewThreadAsync<int>(async () => {
                    return await DTOnline.G(DSC).OnlineConnect();
                });
                await SetProgressBar1(true,false,true);
                // When res is not positive (for example -1 in offline mode), the sync and IsLogin
                // are skipped, but the main page is still shown below.
                if (res > 0)
                {
                    // User sync runs only when the PROPDATA_USER_ENABLED property is above zero.
                    if (DTPropDataBase.GetIntProperty("PROPDATA_USER_ENABLED") > 0)
                    {
                        DTDBUser dbUser = await dataAccess.GetUserAsync();
                        // Sync is skipped when no user came back, when its ID is not positive, or
                        // when the password equals this literal.
                        if (dbUser != null && dbUser.ID > 0 && loginPassword != "<MASTER_PASSWORD>")
                        {
                            this.SetPropString("VAL", "", "LOGIN_MUSER", dbUser.muser.ToString() ?? "");
                            // A server value of "Default" clears the override, any other non-empty
                            // value replaces it, and an empty value keeps the current setting.
                            if ((dbUser.webserver ?? "") == "Default")
                            {
                                this.SetPropString("REGKEY", "", "DBWebServer", "");
                            }
                            else if ((dbUser.webserver ?? "") != "")
                            {
                                this.SetPropString("REGKEY", "", "DBWebServer", dbUser.webserver ?? "");
                            }
                            // Update propdata
                            await DTPropData.G(DSC).UpdatePropData(loginUsername, loginPassword);
                            // Update local user channel setting data
                            await DTDefinitions.G(DSC).UpdateUserChannelSettings();
                            // Registe device
                            string deviceToken = this.GetPropString("REGKEY", "", "DEVICE_TOKEN", "");
                            await DTMobileTools.G(DSC).RegisterClientDevice(deviceToken, 2, 1);
                            DTMainFrameUtils mainFrameUtils = new DTMainFrameUtils(this);
                            await mainFrameUtils.ShowUserMessage(dbUser);
                        }
                    }
                    await SetProgressBar1(true,true,true);
                    // IsLogin is set and the default patient ID loaded only on the
                    // positive-connect path.
                    if (this.GetPatientContext() != null)
                    {
                        this.GetPatientContext().IsLogin = true;
                        this.GetPatientContext().PatientID = await this.GetPatientContext().GetPatientIDDefault();
                    }
                    await SetProgressBar1(true,false,true);
                }
            }
            else // Offline
            {
                // This offline branch clears the stored password unless Remember is ticked,
                // whether or not the registration check passes.
                if (this.cbRememberPassword.IsChecked != true)
                    this.SetPropString("VAL", "", "LOGIN_PASSWORD", "");
                // Without registration the offline login can't continue: the view closes and the
                // main page is not replaced.
                if (await this.GetAppContext().IsRegistered() <= 0)
                {
                    await DSMessageBox.Show(this, this.GetText("Software has not been registered."));
                    await this.Close();
                    return;
                }
            }
            // Assigning MainPage replaces the whole page stack rather than pushing onto it.
            var uic = new DTFrMainPage();
            Application.Current.MainPage = uic;
        }

        /// <summary>
        /// The URL starts with DBWebServer read from the VAL group of the application context, then
        /// the sign-up path and view_mode=4.
        /// </summary>
        protected virtual async Task bSignUp_Click(object sender, EventArgs e)
        {
            string url = "";
            url = this.GetAppContext().GetPropString("VAL", "", "DBWebServer", "https://portal.example/") + "signup.dhtml?view_mode=4";

            // When there is no online data access, ?. yields null and the concatenation adds
            // nothing.
            url += this.GetAppContext().GetOnlineDataAccess()?.GetWebExtraStr();

            var uic = new DTFrWebView();

            uic.SetNavigationBarType(DT_NAVIGATIONBAR_TYPE.CLOSE, 1);
            uic.Url = url;

            await uic.Show(this, this.GetPropString("TEXTKEY", "", "AppName", "EllaVik"));
        }

        /// <summary>
        /// This builds the URL the same way as sign-up, only with the forgot-password path.
        /// </summary>
        protected virtual async Task bForgotPassword_Click(object sender, EventArgs e)
        {
            string url = "";
            url = this.GetAppContext().GetPropString("VAL", "", "DBWebServer", "https://portal.example/") + "forgotpassword.dhtml?view_mode=4";

            url += this.GetAppContext().GetOnlineDataAccess()?.GetWebExtraStr();

            var uic = new DTFrWebView();

            uic.SetNavigationBarType(DT_NAVIGATIONBAR_TYPE.CLOSE, 1);
            uic.Url = url;

            await uic.Show(this, this.GetPropString("TEXTKEY", "", "AppName", "EllaVik"));
        }

        /// <summary>
        /// The handler closes this view; it is async void, so callers can't await it.
        /// </summary>
        protected virtual async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            await this.Close();
        }
        #endregion

        #region Tools
        private static bool IsNetworkAvailable()
        {
            return true;
        }
        #endregion
    }
}
