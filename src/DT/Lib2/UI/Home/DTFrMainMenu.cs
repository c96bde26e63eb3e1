/*
 * Builds and shows the app's main navigation menu as a list page. When the page starts,
 * DoRefreshing gets entries from the static GetMenuList, which picks them from the "Cloud" app
 * setting, the signed-in user, the current patient and permission checks. DoRefreshing then sets
 * each entry's navigation type from OnItemSelectMode and binds the list. Tapping an entry raises
 * OnItemClicked and then, depending on the mode, either closes the page with an OK result or opens
 * the entry through DTUIHelper.OpenNavItem. OnItemSelectMode is shared state: it is set to 5
 * during setup and read both when the list is built and when a tap is handled.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib0.Base;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.IO;
using GALRALIX.DT.Lib2.UI.Settings;
using GALRALIX.DT.Lib2.UI.Open;
using GALRALIX.DT.Lib2.UI.Patient;
using GALRALIX.DT.Lib2.Ctrl;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.UI.Home
{
    public partial class DTFrMainMenu : DTFrListBase
    {
        /// <summary>
        /// Menu entries currently bound to the list; replaced on every refresh and set to null on
        /// dispose.
        /// </summary>
        public IList<DTDONavItem> DataList { get; set; }

        /// <summary>
        /// Both constructors run the XAML setup first and InitializeComponent1 second, because
        /// InitializeComponent1 reads the listView field that the XAML setup creates.
        /// </summary>
        public DTFrMainMenu(IDSContext context) : base(context)
        {
            InitializeComponent();
            InitializeComponent1();
        }

        public DTFrMainMenu()
        {
            InitializeComponent();
            InitializeComponent1();
        }

        /// <summary>
        /// Drops the reference to the menu entries before the base class disposes the page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            DataList = null;
            base.Dispose(disposing);
        }

        protected void InitializeComponent1()
        {
            NavigationBarType = DTNavigationBarType.None;
            // Mode 5 makes DoRefreshing give each entry a new root navigation page, and makes a
            // tap open the entry through OpenNavItem.
            OnItemSelectMode = 5;

            // The background colour is read from the page's resource style and cast through Color
            // to DSColor.
            Background = (DSColor)(Color)DSUIHelper.GetResourcesStyle(this, "MainMenuBackgroundColor");
            ListView = this.listView;
            // Removing the handler before adding it keeps exactly one subscription if this method
            // runs again on the same list.
            this.ListView.ItemTapped -= OnItemTapped1;
            this.ListView.ItemTapped += OnItemTapped1;
            Title = GetPropString("TEXTKEY", "", "AppName", "EllaVik");
        }

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            // A value below 2 means the menu has not been loaded yet; setting it to 2 after the
            // refresh stops later starts from rebuilding the list.
            if (IsViewLoaded < 2)
            {
                await DoRefreshing();
                IsViewLoaded = 2;
            }
        }

        protected override async Task<int> DoRefreshing()
        {
            // GetMenuList marks every entry NewNavigationPage; the loop below replaces that with a
            // type chosen from OnItemSelectMode.
            DataList = await GetMenuList(this);
            if (DataList != null)
            {
                for (int i = 0; i < DataList.Count; i++)
                {
                    DTDONavItem nav_item = DataList[i];
                    // This is the type for any mode other than 3, 4 and 5. For example, mode 3
                    // ends as NewNavigationPage and mode 4 as PushModalPage, while mode 5 sets the
                    // same value as this default.
                    nav_item.NavigationType = DTNavigationType.NewRootNavigationPage;
                    if (OnItemSelectMode == 3)
                    {
                        nav_item.NavigationType = DTNavigationType.NewNavigationPage;
                    }
                    if (OnItemSelectMode == 4)
                    {
                        nav_item.NavigationType = DTNavigationType.PushModalPage;
                    }
                    if (OnItemSelectMode == 5)
                    {
                        nav_item.NavigationType = DTNavigationType.NewRootNavigationPage;
                    }
                }
            }
            // The list is bound only after every entry has its navigation type.
            ItemsSource = DataList;
            // The result is 1 whatever the list holds.
            return 1;
        }

        /// <summary>
        /// Takes any DTView for text lookup, app and patient context and permission checks, so it
        /// can build the menu outside this page as well.
        /// </summary>
        public static async Task<IList<DTDONavItem>> GetMenuList(DTView ctx)
        {
            List<DTDONavItem> nav_list = new List<DTDONavItem>();

            // The Home and Settings entries are built once and reused by each branch below.
            DTDONavItem homeNav = new DTDONavItem()
            {
                NavPageClassType = typeof(DTFrHomeList),
                NavSubPage = null,
                ParamsString = "OnItemSelectMode=3",
                Name = ctx.GetText("Home"),
                Code = "Name",
                IconFA4 = DSIconFA4Icon.Home,
                IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_dog_house.png"),
            };

            DTDONavItem settingsNav = new DTDONavItem()
            {
                NavPageClassType = typeof(DTFrSettings),
                NavSubPage = null,
                ParamsString = null,
                Name = ctx.GetText("Settings"),
                Code = "Settings",
                IconFA4 = DSIconFA4Icon.Cog,
                IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_gears.png"),
            };

            // With the "Cloud" setting at 0 or below, or with no signed-in user, the menu holds
            // only Home and Settings.
            if (ctx.GetAppContext().GetAppSettingInt("Cloud") > 0)
            {
                var dobasew = ctx.GetAppContext().GetOnlineDataAccess();
                IDTUser user = await ctx.GetAppContext().GetUserAsync();
                // A user counts as signed in only when a user object exists and its DBID converts
                // to a positive number.
                if (user != null && user.DBID.ToInt64() > 0)
                {
                    nav_list.Add(homeNav);
                    // Falls back to 0 when there is no patient context; later checks treat 0 or
                    // below as "no patient".
                    long id_patient = ctx.GetPatientContext()?.PatientID ?? 0;
                    DTUtils.G(MivoNexContext.G()).GetWebViewMode();
                    // url_login stays empty in this method, so the strings built from it add only
                    // their own text. For example, patient 42 gives "pid=42&" for the Data entry
                    // and "&" for the plain account entry.
                    string url_login = "";
                    // The Reports target is chosen in order: a web view on tablets, then an
                    // organisation list for distributors, then a measurement list opened in mode
                    // 4.
                    if (DTUIHelper.IsTablet())
                    {
                        nav_list.Add(new DTDONavItem()
                        {
                            NavPageClassType = typeof(DTFrWebView),
                            NavSubPage = "u_result",
                            ParamsString = (url_login + ""),
                            Name = ctx.GetText("Reports"),
                            Code = "AllMeasurements",
                            IconFA4 = DSIconFA4Icon.FilesO,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_documents.png"),
                        });
                    }
                    else if (ctx.CheckPermission(DTUG.UA_Admin_5_Distributor) > 0)
                    {
                        nav_list.Add(new DTDONavItem()
                        {
                            NavPageClassType = typeof(DTFrOrganizationList),
                            NavSubPage = null,
                            ParamsString = "OnItemSelectMode=3&DetailViewType=2",
                            Name = ctx.GetText("Reports"),
                            Code = "AllMeasurements",
                            IconFA4 = DSIconFA4Icon.FilesO,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_building.png"),
                        });
                    }
                    else
                    {
                        nav_list.Add(new DTDONavItem()
                        {
                            NavPageClassType = typeof(DTFrMeasurementList),
                            NavSubPage = null,
                            ParamsString = "OnItemSelectMode=4",
                            Name = ctx.GetText("Reports"),
                            Code = "AllMeasurements",
                            IconFA4 = DSIconFA4Icon.FilesO,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_documents.png"),
                        });
                    }
                    // Organisation users, and users with no patient, get the generic "login" web
                    // view; everyone else gets the patient's "f_home" view with the patient id.
                    if (ctx.CheckPermission(DTUG.UA_34_Organisation) > 0 || id_patient <= 0)
                    {
                        nav_list.Add(new DTDONavItem()
                        {
                            NavPageClassType = typeof(DTFrWebView),
                            NavSubPage = "login",
                            ParamsString = (url_login + ""),
                            Name = ctx.GetText("Data"),
                            Code = "Data",
                            IconFA4 = DSIconFA4Icon.Tachometer,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_presentation.png"),
                        });
                    }
                    else
                    {
                        nav_list.Add(new DTDONavItem()
                        {
                            NavPageClassType = typeof(DTFrWebView),
                            NavSubPage = "f_home",
                            ParamsString = ("pid=" + id_patient + "&" + (url_login + "")),
                            Name = ctx.GetText("Data"),
                            Code = "Data",
                            IconFA4 = DSIconFA4Icon.Tachometer,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_chart.png"),
                        });
                    }
                    // Organisation users get the patient list; otherwise a patient id gives a
                    // Profile entry; with neither, no entry is added here.
                    if (ctx.CheckPermission(DTUG.UA_34_Organisation) > 0)
                    {
                        nav_list.Add(new DTDONavItem()
                        {
                            NavPageClassType = typeof(DTFrPatientList),
                            NavSubPage = null,
                            ParamsString = "OnItemSelectMode=3",
                            Name = ctx.GetText("Patients"),
                            Code = "Patients",
                            IconFA4 = DSIconFA4Icon.Users,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_users.png"),
                        });
                    }
                    else if (id_patient > 0)
                    {
                        nav_list.Add(new DTDONavItem()
                        {
                            NavPageClassType = typeof(DTFrPatient),
                            NavSubPage = null,
                            ParamsString = "PatientID=" + id_patient,
                            Name = ctx.GetText("Profile"),
                            Code = "Patient",
                            IconFA4 = DSIconFA4Icon.User,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_user.png"),
                        });
                    }
                    // The fitness entries appear only for non-organisation users with a patient,
                    // and each one also needs its own permission.
                    if (ctx.CheckPermission(DTUG.UA_34_Organisation) <= 0 && id_patient > 0)
                    {
                        if (ctx.CheckPermission(DTUG.F_71_FitnessTools) > 0)
                        {
                            nav_list.Add(new DTDONavItem()
                            {
                                NavPageClassType = typeof(DTFrWebView),
                                NavSubPage = "f_fit_workout_log",
                                ParamsString = ("pid=" + id_patient),
                                Name = ctx.GetText("Workout Log"),
                                Code = "f_fit_workout_log",
                                IconFA4 = DSIconFA4Icon.FutbolO,
                                IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_weights.png"),

                            });
                        }
                        if (ctx.CheckPermission(DTUG.F_72_NutritionTools) > 0)
                        {
                            nav_list.Add(new DTDONavItem()
                            {
                                NavPageClassType = typeof(DTFrWebView),
                                NavSubPage = "f_fit_food_log",
                                ParamsString = ("pid=" + id_patient),
                                Name = ctx.GetText("Nutrition Log"),
                                Code = "f_fit_food_log",
                                IconFA4 = DSIconFA4Icon.Cutlery,
                                IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_utensils.png"),

                            });
                        }
                        // Body Tracker needs F_74 together with at least one of F_71 or F_72. For
                        // example, F_74 alone adds nothing.
                        if (ctx.CheckPermission(DTUG.F_71_FitnessTools) > 0 || ctx.CheckPermission(DTUG.F_72_NutritionTools) > 0)
                        {
                            if (ctx.CheckPermission(DTUG.F_74_Body_Measurement) > 0)
                            {
                                nav_list.Add(new DTDONavItem()
                                {
                                    NavPageClassType = typeof(DTFrWebView),
                                    NavSubPage = "f_fit_measure_log",
                                    ParamsString = ("pid=" + id_patient),
                                    Name = ctx.GetText("Body Tracker"),
                                    Code = "f_fit_measure_log",
                                    IconFA4 = DSIconFA4Icon.CalendarPlusO,
                                    IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_hiking.png"),

                                });
                            }
                        }
                    }
                    // The billing page appears only when the account is upgradeable, is a
                    // subscription account, and the user is not a distributor; all other users get
                    // the plain account page.
                    if (ctx.CheckPermission(DTUG.G_240_Account_Upgradeable) > 0 && ctx.CheckPermission(DTUG.G_80_SubscriptionAccount) > 0 && ctx.CheckPermission(DTUG.UA_Admin_5_Distributor) <= 0)
                    {
                        nav_list.Add(new DTDONavItem()
                        {
                            NavPageClassType = typeof(DTFrWebView),
                            NavSubPage = "u_billing_payment",
                            ParamsString = "form_type=1&" + url_login,
                            Name = ctx.GetText("My Account"),
                            Code = "Account",
                            IconFA4 = DSIconFA4Icon.UserSecret,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_contact_card.png"),
                        });
                    }
                    else
                    {
                        nav_list.Add(new DTDONavItem()
                        {
                            NavPageClassType = typeof(DTFrWebView),
                            NavSubPage = "u_account",
                            ParamsString = ("&" + url_login),
                            Name = ctx.GetText("My Account"),
                            Code = "Account",
                            IconFA4 = DSIconFA4Icon.UserSecret,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_contact_card.png"),
                        });
                    }
                    // Settings and Logout always end the signed-in menu. For example, a phone user
                    // with patient 42 and no organisation, distributor or fitness permissions gets
                    // seven entries: Home, Reports, Data, Profile, My Account, Settings, Logout.
                    nav_list.Add(settingsNav);
                    nav_list.Add(new DTDONavItem()
                    {
                        NavPageClassType = typeof(DTFrLogout),
                        NavSubPage = null,
                        ParamsString = null,
                        Name = ctx.GetText("Logout"),
                        Code = "Logout",
                        IconFA4 = DSIconFA4Icon.PowerOff,
                        IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_unlocked.png"),
                    });
                }
                else
                {
                    nav_list.Add(homeNav);
                    nav_list.Add(settingsNav);
                }
            }
            else
            {
                nav_list.Add(homeNav);
                nav_list.Add(settingsNav);
            }

            // An empty list is returned as null rather than as an empty collection.
            if (nav_list == null || nav_list.Count <= 0)
            {
                return null;
            }
            // Each entry gets NewNavigationPage here; callers such as DoRefreshing may replace it
            // afterwards.
            for (int i = 0; i < nav_list.Count; i++)
            {
                nav_list[i].NavigationType = DTNavigationType.NewNavigationPage;
            }
            return nav_list;
        }
        protected override async Task OnItemTapped(object sender, EventArgs e)
        {
            // The tap is ignored when CheckLastTaped returns true.
            if (CheckLastTaped())
            {
                return;
            }
            ListView listView = sender as ListView;
            // The selection is read from the tapped ListView; a selection that is not a
            // DTDONavItem does nothing.
            SelectedItem = listView.SelectedItem;
            if (SelectedItem != null && SelectedItem is DTDONavItem)
            {
                DTDONavItem menu_item = (DTDONavItem)SelectedItem;
                // The click event is raised before any closing or navigation, and it is raised in
                // every mode.
                OnItemClicked(new DTItemClickedEventArgs(menu_item.ID, menu_item));
                if (OnItemSelectMode == 2)
                {
                    // In mode 2 the page acts as a picker: it sets an OK result and closes itself.
                    DialogResult = DSDialogBoxResult.OK;
                    await Close();
                }
                else if (OnItemSelectMode == 3 || OnItemSelectMode == 4 || OnItemSelectMode == 5)
                {
                    // The mode number is written into NavigationType, replacing the value
                    // DoRefreshing set, before the entry is opened. Modes other than 2 to 5 only
                    // raise the click event.
                    menu_item.NavigationType = OnItemSelectMode;
                    await DTUIHelper.OpenNavItem(this, menu_item);
                }
                return;
            }
        }

        private async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            // Pops the current page off the navigation stack.
            await Navigation.PopAsync();
        }

    }
}
