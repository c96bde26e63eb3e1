/*
 * Builds the home screen's dashboard of navigation tiles and opens the page behind a tapped tile.
 * OnStart sets the title, wires the tap handler and calls DoRefreshing, which gets the tile list
 * from the static GetNavList, sizes the dashboard grid from the item count and binds the list as
 * ItemsSource. GetNavList picks the tiles from app settings (cloud mode or not), user permissions,
 * registration test quotas, the collection options stored in the app session, and the current
 * patient, then colours each tile. In cloud mode DoRefreshing logs out and shows the welcome page
 * when there is no synchronized online user. Tapping a tile passes the selected item to
 * DTUIHelper.OpenNavItem.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;

// generic
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;

using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.Utils.Registration;

using GALRALIX.DT.Lib2.UI.Alert;
using GALRALIX.DT.Lib2.UI.Collect;
using GALRALIX.DT.Lib2.UI.Open;
using GALRALIX.DT.Lib2.UI.Patient;
using GALRALIX.DT.Lib2.UI.HistoryReport;

// client code
namespace GALRALIX.DT.Lib2.UI.Home
{
    // partial class to split the code in 2 files which will be merged during compilation
    public partial class DTFrHome : DTViewBase
    {
        // constructor
        public DTFrHome(IDSContext context)
            : base(context)
        {
            // Creates the XAML-declared controls, including pDashboard, so it must run before
            // anything touches the dashboard.
            InitializeComponent();

            // With this flag true, every OnStart rebuilds the dashboard, not just the first one;
            // SetParams can turn it off through the "IgnoreIsLoadedOnStart" parameter.
            IgnoreIsLoadedOnStart = true; // because of GoBackTo which can occur on OnStart for the moment
        }

        // constructor
        public DTFrHome()
        {
            // Same setup as the context constructor, for the parameterless creation path.
            InitializeComponent();

            // Same default as the other constructor, so both creation paths refresh on every
            // OnStart unless told otherwise.
            IgnoreIsLoadedOnStart = true; // because of GoBackTo which can occur on OnStart for the moment
        }

        protected override void Dispose(bool disposing)
        {
            // Unbinds the nav item list from the dashboard before the base class disposes the
            // view, so the control no longer holds the items built by GetNavList.
            pDashboard.ItemsSource = null;

            base.Dispose(disposing);
        }

        // called when the view is created with parameters
        public override void SetParams(DSHashtable ht)
        {
            // The base call stores the hashtable first, which is what lets GetParam below read
            // from it.
            base.SetParams(ht);

            // A null hashtable leaves IgnoreIsLoadedOnStart at the true value set by the
            // constructors.
            if (ht != null)
            {
                // The parameter is only applied when present; its value goes through ToString and
                // DSConvert.ToBool, so any stored type is accepted as long as its text converts.
                if (GetParam("IgnoreIsLoadedOnStart") != null) IgnoreIsLoadedOnStart = DSConvert.ToBool(GetParam("IgnoreIsLoadedOnStart").ToString());
            }
        }

        // called when the page becomes visible for the first time
        //  inherited classes need to override this function
        public override async ValueTask OnStart(System.EventArgs e)
        {
            // must always be called first to select the cache folder of the app
            await base.OnStart(e);

            // The page title comes from the text settings through GetPropString with the "AppName"
            // key, and is set on every OnStart, not only on the first load.
            Title = GetPropString("TEXTKEY", "", "AppName", "EllaVik");

            // IsViewLoaded below 2 means the dashboard has not been built yet;
            // IgnoreIsLoadedOnStart forces a rebuild even after it has.
            if (IsViewLoaded < 2 || IgnoreIsLoadedOnStart) // run first time or requested
            {
                // Removing the handler before adding it keeps exactly one subscription when this
                // block runs again on a later OnStart; otherwise each refresh would add one more
                // handler and a tap would open the page several times.
                pDashboard.ItemTapped -= Dashboard_ItemTapped; // because it's inside the refreshable part
                pDashboard.ItemTapped += Dashboard_ItemTapped;

                // Awaited so the dashboard is filled before IsViewLoaded is marked.
                await DoRefreshing();

                // Setting 2 only after the refresh means a refresh that throws leaves the view
                // unmarked, so the next OnStart tries again.
                IsViewLoaded = 2; // always stay in case OnActive is called 
            }
        }

        // fill the dashboard with the navigation items
        protected virtual async Task<int> DoRefreshing()
        {
            // during refresh of welcome
            if (GetAppSettingInt("Cloud") > 0)
            {
                // In cloud mode the view needs an online data access object with a synchronized
                // user; the null-conditional makes a missing data access count the same as a
                // missing user.
                if (GetAppContext().GetOnlineDataAccess()?.GetUserSync() == null)
                {
                    // Logs out and replaces the main page with the welcome page; the rest of this
                    // method still runs afterwards and fills the dashboard.
                    await bLogout_Click(this, System.EventArgs.Empty);
                }
            }

            // Goes through the static builder with this view as context, so the same tile rules
            // serve any DTView; a null result means no tiles.
            IList<DTDONavItem> mCmdList = await DTFrHome.GetNavList(this);

            if (mCmdList != null && mCmdList.Count > 0)
            {
                // Up to 3 tiles are stacked in a single column, one row per tile; for example 3
                // tiles give 1 column, 3 rows and a height of 300.
                if (mCmdList.Count <= 3)
                {
                    pDashboard.ColumnCount = 1;
                    pDashboard.RowCount = mCmdList.Count;
                }
                else if (mCmdList.Count <= 6)
                {
                    // For 4 to 6 tiles the grid uses 2 columns; integer division gives the full
                    // rows.
                    pDashboard.ColumnCount = 2;
                    pDashboard.RowCount = mCmdList.Count / 2;
                    // Compares the integer quotient with the exact quotient to detect a leftover
                    // tile; for 5 tiles, 5 / 2 is 2 but 5 / 2.0 is 2.5, so a third row is added.
                    if ((mCmdList.Count / 2) != ((double)mCmdList.Count / 2))
                    {
                        pDashboard.RowCount = pDashboard.RowCount + 1;
                    }
                }
                else {
                    // 7 tiles or more use 3 columns, with the row count rounded up the same way;
                    // for 7 tiles, 7 / 3 is 2 against 2.33, giving 3 rows.
                    pDashboard.ColumnCount = 3;
                    pDashboard.RowCount = mCmdList.Count / 3;
                    if ((mCmdList.Count / 3) != ((double)mCmdList.Count / 3))
                    {
                        pDashboard.RowCount = pDashboard.RowCount + 1;
                    }
                }

                // Each row gets a fixed 100 units of height, so the dashboard grows with the row
                // count instead of scrolling inside a smaller box.
                pDashboard.HeightRequest = pDashboard.RowCount * 100;
                // The tiles are laid out in list order, so the order in which GetNavList adds
                // items is the order on screen.
                pDashboard.ItemsSource = mCmdList;
            }
            else {
                // An empty or null list hides the dashboard instead of binding an empty source.
                pDashboard.IsVisible = false;
            }

            // The result is always 1, so callers learn nothing about whether tiles were shown or a
            // logout happened.
            return 1;
        }

        // get the list of navigation items for the calling form
        public async static Task<IList<DTDONavItem>> GetNavList(DTView uic)
        {
            // The flags below start false and are switched on by permissions or quotas, then
            // narrowed by the session's collection options, and finally turned into tiles.
            IList<DTDONavItem> rList = new List<DTDONavItem>();

            bool isCollectAllowed = false;
            bool isCollectMode = false;

            bool isRealTimeEnable = false;
            bool isRTVitals = false;
            bool isRemoteSession = false;
            bool isSleep = false;
            bool isExtraQ = false;

            // consume max number of test 
            if (uic.GetAppSettingInt("Cloud") > 0)
            {
                // by org
                if (uic.CheckPermission("OPT_COLLECT") > 0)
                {
                    // In cloud mode the organisation-level OPT_COLLECT permission alone enables
                    // collection; every other test check here requires it too.
                    isCollectAllowed = true;
                    isCollectMode = true;
                }

                if (isCollectAllowed && uic.CheckPermission("TEST_HRVStressTest") > 0)
                {
                }

                if (isCollectAllowed && uic.CheckPermission("TEST_PhysicalActivity") > 0)
                {
                    isRTVitals = true;
                }

                if (isCollectAllowed && uic.CheckPermission("TEST_VitalSign") > 0)
                {
                }

                if (isCollectAllowed && uic.CheckPermission("TEST_RemoteSessionTest") > 0)
                {
                    isRemoteSession = true;
                }

                if (isCollectAllowed && uic.CheckPermission("TEST_SLEEP") > 0)
                {
                    isSleep = true;
                }
            }
            else {
                // by registration data
                DTRegData pRegDataObj = DTRegUtils.G(uic.DSC).GetRegData();
                // Outside cloud mode, rights come from the local registration data and the counts
                // of tests already done, read through DTRegUtils for this view's context.
                DTRegNBTests pRegNBTestsObj = DTRegUtils.G(uic.DSC).GetNBC();

                // If either object is missing, no collection flag is set in this branch.
                if (pRegDataObj != null && pRegNBTestsObj != null)
                {
                    // Collect
                    if (pRegDataObj.MaxNbOfTest > 0 && pRegDataObj.MaxNbOfTest > pRegNBTestsObj.NbOfTest &&
                        uic.CheckPermission("TEST_HRVStressTest") == 1)
                    {
                        // A test type is allowed only while its quota is positive and larger than
                        // the count used; for example a maximum of 10 with 9 used allows it, while
                        // 10 used does not. Unlike the cloud branch, the permission must equal 1,
                        // not merely be positive.
                        isCollectAllowed = true;
                        isCollectMode = true;
                    }

                    // HRV Stress Test
                    if (pRegDataObj.GetMaxNbOfTest("hrv_stresstest") > 0 && pRegDataObj.GetMaxNbOfTest("hrv_stresstest") > pRegNBTestsObj.Nb("hrv_stresstest") &&
                        uic.CheckPermission("TEST_HRVStressTest") == 1)
                    {
                        isCollectAllowed = true;
                        isCollectMode = true;
                    }

                    // HRV Stress Test only
                    if (pRegDataObj.GetMaxNbOfTest("hrv_stresstest") > 0 && pRegDataObj.GetMaxNbOfTest("hrv_stresstest") > pRegNBTestsObj.Nb("hrv_stresstest") &&
                        uic.CheckPermission("TEST_HRVStressTest") == 1)
                    {
                        isCollectAllowed = true;
                    }

                    // physical activity
                    if (pRegDataObj.GetMaxNbOfTest("physical_activity") > 0 && pRegDataObj.GetMaxNbOfTest("physical_activity") > pRegNBTestsObj.Nb("physical_activity") &&
                        uic.CheckPermission("TEST_PhysicalActivity") == 1)
                    {
                        // A physical activity quota also enables the workout tile through
                        // isRTVitals.
                        isCollectAllowed = true;
                        isRTVitals = true;
                        isCollectMode = true;
                    }

                    // Vital sign
                    if (pRegDataObj.GetMaxNbOfTest("vitalsign") > 0 && pRegDataObj.GetMaxNbOfTest("vitalsign") > pRegNBTestsObj.Nb("vitalsign") &&
                        uic.CheckPermission("TEST_VitalSign") == 1)
                    {
                        isCollectAllowed = true;
                        isCollectMode = true;
                    }

                    // remote session
                    if (pRegDataObj.GetMaxNbOfTest("vitalsign") > 0 && pRegDataObj.GetMaxNbOfTest("vitalsign") > pRegNBTestsObj.Nb("vitalsign") &&
                        uic.CheckPermission("TEST_RemoteSessionTest") == 1)
                    {
                        isCollectAllowed = true;
                        isRemoteSession = true;
                        isCollectMode = true;
                    }

                    // sleep
                    if (pRegDataObj.GetMaxNbOfTest("vitalsign") > 0 && pRegDataObj.GetMaxNbOfTest("vitalsign") > pRegNBTestsObj.Nb("vitalsign") &&
                        uic.CheckPermission("TEST_SLEEP") == 1)
                    {
                        isCollectAllowed = true;
                        isSleep = true;
                        isCollectMode = true;
                    }
                }
            }

            // The collection options are read from the app session; the explicit cast means the
            // attribute must be a DTDOCollectOptBase or absent, as any other type would throw
            // InvalidCastException.
            DTDOCollectOptBase pDTDOCollectOpt = (DTDOCollectOptBase)uic.GetAppContext().GetSessionAttribute("DTDOCollectOpt");
            if (pDTDOCollectOpt != null)
            {
                // Having collection options on the session is enough to enable collection mode,
                // even when no permission or quota above enabled it.
                isCollectMode = true; // allow export manager

                // synthesis of options
                if (!pDTDOCollectOpt.IsRealTimeEnable) // no wearable
                {
                    // Without real-time capability every flag that starts a new recording is
                    // cleared, whatever permissions and quotas allowed.
                    isCollectAllowed = false; // no new test

                    isRTVitals = false;

                    isRemoteSession = false;
                    isSleep = false;
                }

                // Remote sessions are kept only for the ServerDB device type.
                if (pDTDOCollectOpt.DeviceType != DTHWType.ServerDB) // no wearable server
                {
                    isRemoteSession = false;
                }

                // Sleep is kept only for these four device types; any other type clears it.
                if (pDTDOCollectOpt.DeviceType != DTHWType.ServerDB &&
                    pDTDOCollectOpt.DeviceType != DTHWType.ServerQSocket &&
                    pDTDOCollectOpt.DeviceType != DTHWType.HW9S2 &&
                    pDTDOCollectOpt.DeviceType != DTHWType.HW9S3
                    ) // no wearable server
                {
                    isSleep = false;
                }

                if (pDTDOCollectOpt.IsSDCard <= 0) // not from sd card
                {
                    // Without an SD card source, collection mode is cleared, which removes the
                    // Transfer Data tile below.
                    isCollectMode = false; // avoid export of data
                }
            }
            else
            {
                // With no collection options on the session, all collection tiles are suppressed
                // regardless of permissions or quotas.
                isCollectAllowed = false;
                isCollectMode = false;
                isRemoteSession = false;
                isRTVitals = false;
                isSleep = false;
            }

            // if can export extra
            if (uic.CheckPermission(DTUG.NQ_141_DV_Extras) > 0)
            {
                // This permission adds the new-questionnaire web tile in the cloud section below,
                // and only when a patient is selected.
                isExtraQ = true;
            }

            // fix redmine: 5736
            // remote sessions and sleep study tests and running modal invite 
            // are not allowed to run when switching between apps
            isRemoteSession = false;
            // These two assignments override everything decided above, so both flags are always
            // false from here on.
            isSleep = false;

            // construct the list
            rList = new List<DTDONavItem>();

            // redmine #8731
            var pPatient = uic.GetPatientContext();
            // With no patient context the ID is 0; the patient-specific cloud tiles below require
            // an ID above 0, while the collection tiles still embed the 0 in their parameters.
            long PatientID = pPatient?.PatientID ?? 0;

            if (isRealTimeEnable)
            {
                rList.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTCollectManager),
                    NavSubPage = "",
                    ParamsString = "PatientID=" + PatientID + "&TestType=25",
                    Name = uic.GetText("Start") + " " + uic.GetText("VitalSigns"),
                    Code = "CollectVitalSign",
                    IconFA4 = DSIconFA4Icon.Heartbeat,
                });
            }

            if (isRemoteSession)
            {
                rList.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTCollectManager),
                    NavSubPage = "",
                    ParamsString = "PatientID=" + PatientID + "&TestType=62",
                    Name = uic.GetText("Start") + " " + uic.GetText("Remote Session"),
                    Code = "CollectRemoteSession",
                    IconFA4 = DSIconFA4Icon.Podcast,
                });
            }

            if (isSleep)
            {
                rList.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTCollectManager),
                    NavSubPage = "",
                    ParamsString = "PatientID=" + PatientID + "&TestType=66",
                    Name = uic.GetText("Start") + " " + uic.GetText("Sleep Study"),
                    Code = "CollectSleep",
                    IconFA4 = DSIconFA4Icon.Bed,
                });
            }

            // The workout tile opens the collection manager with test type 24, the same type the
            // Trainings list filters on below.
            if (isRTVitals)
            {
                DTDONavItem rParent = new DTDONavItem
                {
                    NavPageClassType = typeof(DTCollectManager),
                    NavSubPage = "",
                    ParamsString = "PatientID=" + PatientID + "&TestType=24",
                    Name = uic.GetText("Start Workout"),
                    Code = "CollectPhysicalActivity",
                    IconFA4 = DSIconFA4Icon.Bicycle,
                };

                rList.Add(rParent);
            }

            // The general assessment tile starts a collection with test type 0.
            if (isCollectAllowed)
            {
                rList.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTCollectManager),
                    NavSubPage = "",
                    ParamsString = "PatientID=" + PatientID + "&TestType=0",
                    Name = uic.GetText("New Assessment"),
                    Code = "Collect",
                    IconFA4 = DSIconFA4Icon.HeartO
                });
            }

            // fix redmine #8562
            if (isCollectMode)
            {
                // Same collection manager and test type as New Assessment, but DataTransferType=1
                // asks it for data transfer instead of a new test.
                rList.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTCollectManager),
                    NavSubPage = "",
                    ParamsString = "PatientID=" + PatientID + "&TestType=0&DataTransferType=1",
                    Name = uic.GetText("Transfer Data"),
                    Code = "Transfer",
                    IconFA4 = DSIconFA4Icon.Download,
                });
            }

            // Marks where the collection tiles end and the cloud tiles begin, so the colouring
            // loops can give the two groups different palettes.
            int iCounts = rList.Count;

            if (uic.GetAppSettingInt("Cloud") > 0)
            {
                // Used only for the login string appended to the questionnaire tile's parameters.
                DTDBDataAccess pAdapter = uic.GetAppContext().GetOnlineDataAccess();

                // integrate all the webpage
                int webview_mode = uic.GetDTUtils().GetWebViewMode();
                // Appended as-is to the parameters of several web view tiles built below.
                string webquery = "";

                // Every tile inside this block belongs to the selected patient, so none of them
                // appear without one.
                if (PatientID > 0)
                {
                    if (isExtraQ)
                    {
                        // The questionnaire page opens in a web view, with the patient ID, a view
                        // mode of 10 and the adapter's web login string appended to its query.
                        rList.Add(new DTDONavItem
                        {
                            NavPageClassType = typeof(DTFrWebView),
                            NavSubPage = "u_measurement_new_dv",
                            ParamsString = "pid=" + PatientID + "&view_mode=10" + pAdapter.GetWebLoginStr(),
                            Name = uic.GetText("New") + " " + uic.GetText("Questionnaire"),
                            Code = "u_measurement_new_dv",
                            IconFA4 = DSIconFA4Icon.FileText
                        });
                    }

                    // dv: draft visits
                    if (uic.CheckPermission(DTUG.VT_194_Measurement) > 0)
                    {
                        // Measurement list of all test types (TestType=-1) for the patient, shown
                        // when the measurement permission is granted.
                        rList.Add(new DTDONavItem
                        {
                            NavPageClassType = typeof(DTFrMeasurementList),
                            NavSubPage = "",
                            ParamsString = "OnItemSelectMode=3&PatientID=" + PatientID + "&TestType=-1",
                            Name = uic.GetText("Measurements"),
                            Code = "MeasurementsAssessments",
                            IconFA4 = DSIconFA4Icon.Heartbeat
                        });
                    }
                    // dt: all training session available for the patient
                    if (uic.CheckPermission(DTUG.NM_Sport_56_PhysicalActivity) > 0)
                    {
                        // Same list view, filtered to test type 24, the workout type used by the
                        // Start Workout tile.
                        rList.Add(new DTDONavItem
                        {
                            NavPageClassType = typeof(DTFrMeasurementList),
                            NavSubPage = "",
                            ParamsString = "OnItemSelectMode=3&PatientID=" + PatientID + "&TestType=" + 24,
                            Name = uic.GetText("Trainings"),
                            Code = "MeasurementsTrainings",
                            IconFA4 = DSIconFA4Icon.Bicycle
                        });
                    }

                    // rs: remote session
                    if (uic.GetAppSettingInt("TelemonitoringClient") > 0 || uic.GetAppSettingInt("SleepClient") > 0)
                    {
                        // Requires the telemonitoring or sleep client setting, and then either the
                        // basic remote vital sign permission or the sleep permission; the list is
                        // filtered by test status 11.
                        if (uic.CheckPermission(DTUG.NM_T_156_VitalSignRemote_Basic) > 0 || uic.CheckPermission(DTUG.NM_T_235_Sleep) > 0)
                        {
                            rList.Add(new DTDONavItem
                            {
                                NavPageClassType = typeof(DTFrMeasurementList),
                                NavSubPage = "",
                                ParamsString = "OnItemSelectMode=3&PatientID=" + PatientID + "&TestStatus=11",
                                Name = uic.GetText("Remote Sessions"),
                                Code = "RemoteSessionTest",
                                IconFA4 = DSIconFA4Icon.Eye
                            });
                        }

                        // ss: sleep study
                        if (uic.CheckPermission(DTUG.VT_T_237_Sleep) > 0 && uic.GetAppSettingInt("SleepClient") > 0)
                        {
                            // Needs both the sleep view permission and the sleep client setting;
                            // the list is filtered by test status 66.
                            rList.Add(new DTDONavItem
                            {
                                NavPageClassType = typeof(DTFrMeasurementList),
                                NavSubPage = "",
                                ParamsString = "OnItemSelectMode=3&PatientID=" + PatientID + "&TestStatus=" + 66,
                                Name = uic.GetText("Sleep Study"),
                                Code = "MeasurementsSleep",
                                IconFA4 = DSIconFA4Icon.Bed
                            });
                        }
                        // for remote sessions and sleep studies
                        if (uic.CheckPermission(DTUG.NM_T_165_VitalSignRemote_Advanced) > 0 || uic.CheckPermission(DTUG.NM_T_235_Sleep) > 0)
                        {
                            // Alerts appear for the advanced remote vital sign permission or the
                            // sleep permission, still inside the telemonitoring or sleep client
                            // check above.
                            rList.Add(new DTDONavItem
                            {
                                NavPageClassType = typeof(DTFrAlertList),
                                NavSubPage = "",
                                ParamsString = "OnItemSelectMode=3&PatientID=" + PatientID,
                                Name = uic.GetText("Alerts"),
                                Code = "Alerts",
                                IconFA4 = DSIconFA4Icon.ExclamationTriangle
                            });
                        }
                    }

                    // m,f: my management features
                    if (uic.CheckPermission(DTUG.UA_34_Organisation) <= 0)
                    {
                        // Personal management tiles are shown only to users without the
                        // organisation permission, and only in the sport, sleep or vitality client
                        // configurations.
                        if (uic.GetAppSettingInt("SportClient") > 0 || uic.GetAppSettingInt("SleepClient") > 0 || uic.GetAppSettingInt("VitalityClient") > 0)
                        {
                            if (uic.CheckPermission(DTUG.VT_47_History) > 0) // reporting
                            {
                                // The history report tile is the gate for the fitness, nutrition
                                // and body tiles that follow; without the history permission none
                                // of them appear.
                                rList.Add(new DTDONavItem
                                {
                                    NavPageClassType = typeof(DTFrHistoryReport),
                                    NavSubPage = "",
                                    ParamsString = "PatientID=" + PatientID,
                                    Name = uic.GetText("Reports"),
                                    Code = "f_report_history",
                                    IconFA4 = DSIconFA4Icon.LineChart,
                                });

                                if (uic.CheckPermission(DTUG.F_71_FitnessTools) > 0) // fitness
                                {
                                    // Fitness workout log opens as a web view page with the
                                    // patient ID.
                                    rList.Add(new DTDONavItem
                                    {
                                        NavPageClassType = typeof(DTFrWebView),
                                        NavSubPage = "f_fit_workout_log",
                                        ParamsString = "pid=" + PatientID + "&" + webquery,
                                        Name = uic.GetText("Workout Log"),
                                        Code = "f_fit_workout_log",
                                        IconFA4 = DSIconFA4Icon.FutbolO,
                                    });
                                }
                                if (uic.CheckPermission(DTUG.F_72_NutritionTools) > 0) // nutritional
                                {
                                    // Nutrition log opens as a web view page with the patient ID.
                                    rList.Add(new DTDONavItem
                                    {
                                        NavPageClassType = typeof(DTFrWebView),
                                        NavSubPage = "f_fit_food_log",
                                        ParamsString = "pid=" + PatientID + "&" + webquery,
                                        Name = uic.GetText("Nutrition Log"),
                                        Code = "f_fit_food_log",
                                        IconFA4 = DSIconFA4Icon.Cutlery,
                                    });
                                }
                                // The body tracker requires the body measurement permission and at
                                // least one of the fitness or nutrition permissions.
                                if (uic.CheckPermission(DTUG.F_71_FitnessTools) > 0 || uic.CheckPermission(DTUG.F_72_NutritionTools) > 0) // fitness and nutritional
                                {
                                    if (uic.CheckPermission(DTUG.F_74_Body_Measurement) > 0) // weight
                                    {
                                        rList.Add(new DTDONavItem
                                        {
                                            NavPageClassType = typeof(DTFrWebView),
                                            NavSubPage = "f_fit_measure_log",
                                            ParamsString = "pid=" + PatientID + "&" + webquery,
                                            Name = uic.GetText("Body Tracker"),
                                            Code = "f_fit_measure_log",
                                            IconFA4 = DSIconFA4Icon.CalendarPlusO,
                                        });
                                    }
                                }
                            }
                        }
                    }
                }

                // rr: all report for the admin
                if (uic.CheckPermission(DTUG.UA_34_Organisation) > 0)
                {
                    // Organisation users get a different set of tiles, chosen by device and
                    // rights: tablets get a single web reports page; otherwise distributors get
                    // organisation lists and the rest get patient and measurement lists. These
                    // tiles do not depend on a selected patient.
                    if (DTUIHelper.IsTablet())
                    {
                        rList.Add(new DTDONavItem
                        {
                            NavPageClassType = typeof(DTFrWebView),
                            NavSubPage = "u_result",
                            ParamsString = webquery,
                            Name = uic.GetText("All") + " " + uic.GetText("Reports"),
                            Code = "AllMeasurements",
                            IconFA4 = DSIconFA4Icon.FilesO,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_documents.png", null),
                        });
                    }
                    else if (uic.CheckPermission(DTUG.UA_Admin_5_Distributor) > 0)
                    {
                        // The distributor tiles use the same organisation list page, told apart
                        // only by DetailViewType 1 for patients and 2 for reports.
                        rList.Add(new DTDONavItem
                        {
                            NavPageClassType = typeof(DTFrOrganizationList),
                            NavSubPage = null,
                            ParamsString = "OnItemSelectMode=3&DetailViewType=1",
                            Name = uic.GetText("Patients"),
                            Code = "Patients",
                            IconFA4 = DSIconFA4Icon.Users,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_users.png", null),
                        });
                        rList.Add(new DTDONavItem
                        {
                            NavPageClassType = typeof(DTFrOrganizationList),
                            NavSubPage = null,
                            ParamsString = "OnItemSelectMode=3&DetailViewType=2",
                            Name = uic.GetText("All") + " " + uic.GetText("Reports"),
                            Code = "AllMeasurements",
                            IconFA4 = DSIconFA4Icon.FilesO,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_building.png", null),
                        });

                    }
                    else
                    {
                        // Without distributor rights, the patient list and the full measurement
                        // list are opened directly.
                        rList.Add(new DTDONavItem
                        {
                            NavPageClassType = typeof(DTFrPatientList),
                            NavSubPage = null,
                            ParamsString = "OnItemSelectMode=3",
                            Name = uic.GetText("Patients"),
                            Code = "Patients",
                            IconFA4 = DSIconFA4Icon.Users,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_users.png", null),
                        });
                        rList.Add(new DTDONavItem
                        {
                            NavPageClassType = typeof(DTFrMeasurementList),
                            NavSubPage = null,
                            ParamsString = "OnItemSelectMode=4",
                            Name = uic.GetText("All") + " " + uic.GetText("Reports"),
                            Code = "AllMeasurements",
                            IconFA4 = DSIconFA4Icon.FilesO,
                            IconBitmap = DSEmbeddedResource.GetImagePath(1, "Icons3/icon3_documents.png", null),
                        });
                    }
                }
            }

            // The list is never null here, so this only catches the empty case; callers treat null
            // as "no tiles".
            if (rList == null || rList.Count <= 0)
            {
                return null;
            }

            // assign colors to the commands
            int n = 0;
            // Collection tiles, the first iCounts items, take colours from palette 2 indexed from
            // 0 in list order.
            for (int i = 0; i < iCounts; i++)
            {
                DTDONavItem pItem = rList[i];
                pItem.BackgroundColor = DTUIHelper.GetStockColor(n++, 2); // this is refer to the new look of buttons
                // Every tile gets navigation type 4, which DTUIHelper.OpenNavItem reads when the
                // tile is tapped.
                pItem.NavigationType = 4;
            }

            // The index restarts at 0 so the cloud tiles take palette 1 from its first colour,
            // independent of how many collection tiles came before.
            n = 0;
            for (int i = iCounts; i < rList.Count; i++)
            {
                DTDONavItem pItem = rList[i];
                pItem.BackgroundColor = DTUIHelper.GetStockColor(n++, 1);
                pItem.NavigationType = 4;
            }

            return rList;
        }

        async Task bLogout_Click(object sender, System.EventArgs e)
        {
            // Awaits the shared logout routine with this view as context before the page is
            // swapped.
            await DTFrLogout.DoLogout(this);

            DTWelcomePage pMain = new DTWelcomePage();           
            // Replacing Application.Current.MainPage discards the whole current navigation stack,
            // this page included, and starts a new one rooted at the welcome page.
            Application.Current.MainPage = new NavigationPage(pMain);
        }


        /// <summary>
        /// Being async void, this handler returns control to the dashboard at the first await.
        /// </summary>
        private async void Dashboard_ItemTapped(object sender, System.EventArgs e)
        {
            // A tap can arrive with no selected item, and nothing is opened then.
            if (pDashboard.SelectedItem == null)
            {
                return;
            }

            // Only DTDONavItem entries carry the page type and parameters needed to navigate, so
            // any other selected object is ignored.
            if (!(pDashboard.SelectedItem is DTDONavItem))
            {
                return;
            }

            DTDONavItem pSelected = (DTDONavItem)pDashboard.SelectedItem;

            // Opening the page is delegated to DTUIHelper, which receives this view and the tapped
            // item's page type, sub page and parameter string.
            await DTUIHelper.OpenNavItem(this, pSelected);
        }

    }
}
