/*
 * Builds a tabbed report page for one measurement and fills its tabs according to the SubPage
 * parameter. The host passes MeasurementID, TestType, SubPage and Title through SetParams. The
 * first OnStart then calls DoRefreshing once. When the "Cloud" app setting is positive,
 * DoRefreshing loads the measurement object through the patient context. GetTestList then builds
 * the tab items, which are either fixed per SubPage or kept only when certain measurement
 * parameters exist. ConfigTabItems adjusts every item before the list goes to the tab control, and
 * OnItemTapped reacts to selection according to OnItemSelectMode.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Data;
using GALRALIX.Lib.DB;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.Core;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.EX;
using GALRALIX.DT.Lib2.UI.Measurement;
using GALRALIX.DT.Lib2.UI.Patient;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Measurement
{
    /// <summary>
    /// Tab page whose content is a single DTTabViewCtrl. Every tab it creates targets DTReportView
    /// with a different NavSubPage and the same query-style parameter string.
    /// </summary>
    public class DTReportTabView : GALRALIX.DT.Lib2.Ctrl.DTFrTabBase
    {
        /// <summary>
        /// Id of the measurement whose reports are shown. It must be positive for GetTestList to
        /// produce tabs, and DoRefreshing can fill it from MeasurementObj.DBID.
        /// </summary>
        public long MeasurementID { get; set; }
        /// <summary>
        /// Copied verbatim into each tab's ParamsString. It does not affect which tabs are built.
        /// </summary>
        public int TestType { get; set; }
        /// <summary>
        /// Chooses which block of GetTestList runs. It is compared with the DTResultConst page
        /// constants using string ==, so the match is exact and case-sensitive, and a null or
        /// unknown value yields no tabs.
        /// </summary>
        public string SubPage { get; set; }

        // Constructor.
        public DTReportTabView(IDSContext context) : base(context)
        {
            // Both constructors run the same setup. InitializeComponent1 is virtual and called
            // from here, so in C# an override in a derived class runs before that class's
            // constructor body.
            InitializeComponent1();
        }

        // Constructor.
        public DTReportTabView() 
        {
            InitializeComponent1();
        }

        // Variable.
        public IDTMeasurement MeasurementObj { get; set; }
        /// <summary>
        /// Keeps the list produced by GetTestList. ConfigTabItems then changes the same list object
        /// in place, so this reference also shows the reconfigured items.
        /// </summary>
        public DTTabItemList DataList { get; set; }

        /// <summary>
        /// Drops the references to the measurement object and the tab list so the page no longer
        /// holds them before the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            MeasurementObj = null;
            DataList = null;

            base.Dispose(disposing);
        }

        // Set params.
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
            // The base call runs even for a null table, and the early return keeps every property
            // below at its current value.
            if (ht == null) return;

            // Each key is applied only when present, so a missing key leaves the property
            // unchanged rather than resetting it.
            if (GetParam("IgnoreIsLoadedOnStart") != null) IgnoreIsLoadedOnStart = DSConvert.ToBool(GetParamStr("IgnoreIsLoadedOnStart"));

            // Reads the id as a 64-bit value with 0 as the fallback. A fallback of 0 later makes
            // GetTestList return null.
            if (GetParam("MeasurementID") != null) MeasurementID = GetParamInt64("MeasurementID", 0);

            if (GetParam("TestType") != null) TestType = GetParamInt("TestType", 0);

            if (GetParam("SubPage") != null) SubPage = GetParamStr("SubPage");

            // A Title given here is replaced in OnStart, which sets "Measurement" and then lets
            // GetTestList set a SubPage-specific title.
            if (GetParam("Title") != null) Title = GetParamStr("Title");
        }

        // Initialize Component.
        public virtual void InitializeComponent1()
        {
            // The control fills all available space in both directions, so the tab bar and its
            // pages take the whole view.
            DTTabViewCtrl tabView = new DTTabViewCtrl()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            tabView.TabBar.ViewMode2 = 2;

            // The same control is stored both as the visible content and in the inherited TabView
            // property, and the selection handler is attached through that property.
            Content = tabView;
            TabView = tabView;
            // The handler is attached once per construction. Attaching it again elsewhere would
            // make each selection fire it twice.
            TabView.SelectionChanged += OnItemTapped1;
        }

        // Start.   
        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            // Sets the generic title first. The DoRefreshing call below may replace it with the
            // title that matches SubPage.
            Title = GetText("Measurement");

            // First time Load Data.
            if (IsViewLoaded < 2)
            {
                // IsViewLoaded below 2 means the data has not been loaded yet, so later starts of
                // the same view skip the reload.
                await DoRefreshing();

                // The flag is set after DoRefreshing whatever it returned, including -1 after an
                // error dialog and Close, so OnStart does not retry.
                IsViewLoaded = 2;
            }

        }

        // Refreshing.
        protected override async Task<int> DoRefreshing()
        {
            // Returns 1 after filling the tabs, or -1 when loading failed or the view was
            // destroyed during the fetch.
            await base.DoRefreshing();

            // Load Objects.
            var cloud = GetAppSettingInt("Cloud");
            // The measurement object is only fetched or reconciled when the "Cloud" setting is
            // positive. Otherwise MeasurementObj and MeasurementID stay as SetParams or the caller
            // left them.
            if (cloud > 0)
            {
                // The fetch happens only when there is no object yet and a usable id exists. With
                // an id of 0 and no object, neither branch runs and GetTestList later returns
                // null.
                if (MeasurementObj == null && MeasurementID > 0)
                {
                    // The fetch is wrapped between two SetProgressBar1 calls that differ only in
                    // their second argument.
                    await SetProgressBar1(true, true, true);

                    MeasurementObj = await GetPatientContext().GetMeasurementObj(MeasurementID);

                    await SetProgressBar1(true, false, true);

                    // The fetch is awaited, so the view may be destroyed meanwhile. Returning here
                    // skips the error dialog and Close on a view that is already gone.
                    if (IsDestroyed) return -1;

                    // If MeasurementObj is null while the context reports no Error, the message
                    // falls back to a generic text.
                    if (MeasurementObj == null || GetPatientContext()?.Error != null)
                    {
                        // Any non-null Error on the patient context triggers the dialog and Close,
                        // even when the object itself was returned.
                        var error = GetPatientContext()?.Error;
                        // Example: ErrorString "Timeout" with Error 5 gives "Timeout (5)". If the
                        // object is null and no error is recorded, the localized "Error" text is
                        // used as the message.
                        string message = error != null ? error.ErrorString + " (" + error.Error.ToString() + ")" : GetText("Error");
                        string title = GetText("Error");
                        await DSMessageBox.Show(this, message, title, DSDialogBoxButtons.OK);
                        // The page closes after the user confirms, and -1 stops the tab list from
                        // being built for a missing measurement.
                        await Close();
                        return -1;
                    }
                }
                else if (MeasurementObj != null)
                {
                    // When the caller provided the object directly, its DBID becomes the id.
                    // Example: MeasurementID 0 with DBID 57 makes MeasurementID 57, so GetTestList
                    // passes its id check.
                    MeasurementID = ToInt64(MeasurementObj.DBID);
                }
            }

            // Tab Items for test.
            DTTabItemList itemList = await GetTestList();
            // GetTestList may return null when there is no id, no object or no matching SubPage.
            // In that case DataList becomes null too.
            DataList = itemList;

            // ConfigTabItems returns the same list after changing its items, or null when given
            // null. That value is what gets handed to the tab control.
            itemList = await ConfigTabItems(DataList);
            await SetItemsSource(itemList);

            return 1;
        }

        // Item Tapped.
        protected override async Task OnItemTapped(object sender, EventArgs e)
        {
            // The sender is cast with as, so the selected item is read from whatever DTTabView
            // raised the event.
            DTTabView tabView = sender as DTTabView;
            // The tapped item becomes the current selection before it is checked and acted upon.
            await SetSelectedItem((DTTabItem)tabView.SelectedItem);

            // Only a selection that is a DTDONavItem goes on to raise the click event and to
            // navigate. Any other selection is only stored.
            if (SelectedItem != null && SelectedItem is DTDONavItem item)
            {
                // The click notification fires before any close or navigation, and it carries the
                // item's ID and the item itself.
                OnItemClicked(new DTItemClickedEventArgs(item.ID, item));

                // The selected ID is recorded for every mode, so a caller reading SelectedID after
                // DoSelect closes the page sees the tapped item.
                SelectedID = item.ID;
                // DoSelect treats the tap as a choice: it sets an OK dialog result and closes this
                // page instead of opening the item.
                if (OnItemSelectMode == DTItemSelectMode.DoSelect)
                {
                    DialogResult = DSDialogBoxResult.OK;
                    await Close();
                }
                else if (OnItemSelectMode == DTItemSelectMode.OpenView ||
                    OnItemSelectMode == DTItemSelectMode.OpenModal ||
                    OnItemSelectMode == DTItemSelectMode.OpenModalAsync)
                {
                    // The page's select mode is written onto the item before opening it, so
                    // DTUIHelper opens it as a view, a modal or an async modal to match. Modes
                    // outside these three do nothing beyond the click event.
                    item.NavigationType = OnItemSelectMode;
                    await DTUIHelper.OpenNavItem(this, item);
                }
            }
        }

        /// <summary>
        /// Builds the tabs for the current SubPage. IDs count up from 0 in the order tabs are
        /// added, and every ParamsString looks like "TestType=3&amp;MeasurementID=57". The method
        /// returns null when nothing qualifies.
        /// </summary>
        protected async Task<DTTabItemList> GetTestList()
        {
            // Both a positive id and a loaded object are required. The parameter lookups below use
            // the id, and DoRefreshing is the step that fills or matches them.
            if (MeasurementID <= 0 || MeasurementObj == null) return null;

            DTTabItemList list = new DTTabItemList();
            var testType = DTUtilsStatic.GetDBTestType(MeasurementObj.TestType, MeasurementObj.Test1);
            var test1 = MeasurementObj.Test1;

            DTPatientContext patientContext = GetPatientContext();

            // This counter is shared by every block, so IDs stay consecutive even when conditional
            // tabs are skipped.
            int Id = 0;
            bool isValue;

            // ResANS.
            if (SubPage == DTResultConst.Page_ResANS)
            {
                Title = GetText("Autonomic Balance Analysis");

                // ANSAutonomicBalance.
                isValue = await GetMeasurementParameter(patientContext, MeasurementID, 10429) != null;
                // The Autonomic Balance tab needs parameter 10429 plus at least one of 411 or 421.
                // Example: 10429 present, 411 absent, 421 present means the tab is added.
                if (isValue)
                {
                    // Parameter 421 is queried only when 411 is missing, which saves one lookup
                    // when 411 exists.
                    bool isSubValue = await GetMeasurementParameter(patientContext, MeasurementID, 411) != null;
                    if (isSubValue == false)
                    {
                        isSubValue = await GetMeasurementParameter(patientContext, MeasurementID, 421) != null;
                    }
                    // The combined result replaces isValue, so the tab below depends on both
                    // checks.
                    isValue = isSubValue;
                }

                // A missing parameter here only omits this tab. The tabs that follow are still
                // checked on their own, and each lookup is awaited in turn.
                if (isValue)
                {
                    list.Add(new DTTabItem()
                    {
                        ID = Id++,
                        Name = GetText("Autonomic Balance"),
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = DTResultConst.Page_ResANSAutonomicBalance,
                        ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                    });
                }

                // ResANSRestingBaseline.
                if (await GetMeasurementParameter(patientContext, MeasurementID, 10429) != null)
                {
                    // This check repeats the 10429 lookup. Example: with 10429 and 10411 present
                    // but neither 411 nor 421, the page shows Resting with ID 0 and Deep Breathing
                    // with ID 1.
                    list.Add(new DTTabItem()
                    {
                        ID = Id++,
                        Name = GetText("Resting (Baseline)"),
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = DTResultConst.Page_ResANSRestingBaseline,
                        ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                    });
                }

                // ResANSDeepBreathing.
                if (await GetMeasurementParameter(patientContext, MeasurementID, 10411) != null)
                {
                    // Each ANS sub-tab appears only when its own parameter exists for this
                    // measurement. A measurement that lacks all of them gives an empty list, and
                    // the method returns null.
                    list.Add(new DTTabItem()
                    {
                        ID = Id++,
                        Name = GetText("Deep Breathing"),
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = DTResultConst.Page_ResANSDeepBreathing,
                        ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                    });
                }

                // ResANSValsalva.
                if (await GetMeasurementParameter(patientContext, MeasurementID, 10421) != null)
                {
                    list.Add(new DTTabItem()
                    {
                        ID = Id++,
                        Name = GetText("Valsalva"),
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = DTResultConst.Page_ResANSValsalva,
                        ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                    });
                }

                // ResANSStanding.
                if (await GetMeasurementParameter(patientContext, MeasurementID, 10510) != null)
                {
                    list.Add(new DTTabItem()
                    {
                        ID = Id++,
                        Name = GetText("Standing"),
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = DTResultConst.Page_ResANSStanding,
                        ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                    });
                }

            }

            // ResVitalityTest.
            if (SubPage == DTResultConst.Page_ResVitalityTest)
            {
                Title = GetText("Cardiovascular Vitality Test");
                // Blocks such as this one add their tabs without any parameter lookup, so they
                // appear whenever SubPage matches.
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Fitness Level"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResVitalityTestLevel,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                // ResVitalityTestDetails.
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Details"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResVitalityTestDetails,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResECGAnalysis.
            if (SubPage == DTResultConst.Page_ResECGAnalysis)
            {
                Title = GetText("ECG Analysis");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("ECG Analysis"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResECGAnalysisECGAnalysis,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                // ResECGAnalysisDetails.
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Details"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResECGAnalysisDetails,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResHRVHealthRisk.
            if (SubPage == DTResultConst.Page_ResHRVHealthRisk)
            {
                // Some blocks reuse the SubPage constant itself as the tab's NavSubPage, so the
                // single tab opens the same page key that selected this block.
                Title = GetText("Health Risk");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Health Risk"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResHRVHealthRisk,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResHRVAnalysis.
            if (SubPage == DTResultConst.Page_ResHRVAnalysis)
            {
                Title = GetText("HRV Analysis");
                // The HRV analysis block always adds four tabs, with IDs 0 to 3 in the order
                // shown.
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Frequency Domain"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResHRVAnalysisFrequencyDomain,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Time Domain"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResHRVAnalysisTimeDomain,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Trend"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResHRVAnalysisTrend,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Step Comparison"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResHRVAnalysisStepComparison,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResMetabolicReport
            if (SubPage == DTResultConst.Page_ResMetabolicReport)
            {
                Title = GetText("Metabolic Report");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Metabolic Report"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResMetabolicReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResPhysicalActivity.
            if (SubPage == DTResultConst.Page_ResPhysicalActivity)
            {
                Title = GetText("Physical Activity");
                // The first four Physical Activity tabs are always present. The map tab is added
                // only when parameter 11381 exists.
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Training Effect"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResPhysicalActivityTrainingEffect,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Physical Workload"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResPhysicalActivityPhysicalWorkload,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Mental Stress"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResPhysicalActivityStressReaction,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Energy Expenditure"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResPhysicalActivityEnergyExpenditure,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                // GPS.
                if (await GetMeasurementParameter(patientContext, MeasurementID, 11381) != null)
                {
                    // When present, the map tab always comes last, so its ID is 4.
                    list.Add(new DTTabItem()
                    {
                        ID = Id++,
                        Name = GetText("Map"),
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = DTResultConst.Page_ResPhysicalActivityGPS,
                        ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                    });
                }

            }

            // ResPWVAnalysis.
            if (SubPage == DTResultConst.Page_ResPWVAnalysis)
            {
                Title = GetText("PWV Analysis");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Pulse Wave Velocity"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResPWVAnalysisPulseWaveVelocity,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                // ResPWVAnalysisDetails.
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Details"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResPWVAnalysisDetails,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResHRVStressTest.
            if (SubPage == DTResultConst.Page_ResHRVStressTest)
            {
                Title = GetText("Stress Assessment");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Physical Stress"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResHRVStressTestPhysicalStress,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Mental Stress"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResHRVStressTestMentalStress,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Functional Age"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResHRVStressTestFunctionalAge,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Advance"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResHRVStressTestAdvance,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResHRVBiofeedback.
            if (SubPage == DTResultConst.Page_ResHRVBiofeedback)
            {
                Title = GetText("Stress Relieve");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Stress Relieve"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResHRVBiofeedback,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResTrainingAssessment.
            if (SubPage == DTResultConst.Page_ResTrainingAssessment)
            {
                Title = GetText("Training Assessment");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Training Assessment"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResTrainingAssessmentTrainingAssessment,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Over Training"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResTrainingAssessmentOverTraining,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Details"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResTrainingAssessmentDetails,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResExerciseReserveAssessment.
            if (SubPage == DTResultConst.Page_ResExerciseReserveAssessment)
            {
                Title = GetText("Exercise Reserve Assessment");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Exercise Reserve Assessment"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResExerciseReserve,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Details"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResExerciseReserveDetails,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResArterialVascularAssessment.
            if (SubPage == DTResultConst.Page_ResArterialVascularAssessment)
            {
                Title = GetText("Arterial Vascular Assessment");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Arterial Vascular Assessment"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResArterialVascular,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDopplerAssessment.
            if (SubPage == DTResultConst.Page_ResDopplerAssessment)
            {
                Title = GetText("Doppler Vascular Assessment");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Doppler Vascular Assessment"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDoppler,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResBioImpedanceAssessment.
            if (SubPage == DTResultConst.Page_ResBioImpedanceAssessment)
            {
                Title = GetText("Bioelectrical Impedance Analysis");
                // Each bioimpedance tab depends on its own parameter, and IDs are given only to
                // the tabs that pass. Example: only 11516 and 11497 present gives SSR as ID 0 and
                // BIA as ID 1.
                if (await GetMeasurementParameter(patientContext, MeasurementID, 11495) != null)
                {
                    list.Add(new DTTabItem()
                    {
                        ID = Id++,
                        Name = GetText("Sudomotor Analysis"),
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = DTResultConst.Page_ResBioImpedanceSudomotor,
                        ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                    });
                }

                if (await GetMeasurementParameter(patientContext, MeasurementID, 11516) != null)
                {
                    // The "(SSR)" suffix is added after localization, so it stays untranslated.
                    list.Add(new DTTabItem()
                    {
                        ID = Id++,
                        Name = GetText("Sympathetic Skin Response") + " (SSR)",
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = DTResultConst.Page_ResBioImpedanceSSR,
                        ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                    });
                }

                if (await GetMeasurementParameter(patientContext, MeasurementID, 11545) != null)
                {
                    list.Add(new DTTabItem()
                    {
                        ID = Id++,
                        Name = GetText("QSART"),
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = DTResultConst.Page_ResBioImpedanceQSART,
                        ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                    });
                }

                if (await GetMeasurementParameter(patientContext, MeasurementID, 11497) != null)
                {
                    list.Add(new DTTabItem()
                    {
                        ID = Id++,
                        Name = GetText("BioImpedance Analysis"),
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = DTResultConst.Page_ResBioImpedanceBIA,
                        ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                    });
                }
            }

            // ResRemoteSessionTest.
            if (SubPage == DTResultConst.Page_ResRemoteSessionTest)
            {
                Title = GetText("Remote Session");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Vital Signs"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResVitalSign,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResEEGTest.
            if (SubPage == DTResultConst.Page_ResEEGTest)
            {
                Title = GetText("EEG Assessment");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("EEG Assessment"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResEEG,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResSleepTest.
            if (SubPage == DTResultConst.Page_ResSleepTest)
            {
                Title = GetText("Sleep Assessment");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Sleep Study"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResSleepResults,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Details"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResSleepAdvance,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResNeuroReactionTest.
            if (SubPage == DTResultConst.Page_ResNeuroReactionTest)
            {
                Title = GetText("Neuro Functional Response Test");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Neuro Functional Evoked Response"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResNeuroReactionResults,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });

                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Details"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResNeuroReactionAdvance,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVEyeReport
            if (SubPage == DTResultConst.Page_ResDVEyeReport)
            {
                Title = GetText("Eye Test");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Eye Test"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVEyeReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVEarReport
            if (SubPage == DTResultConst.Page_ResDVEarReport)
            {
                Title = GetText("Ear Test");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Ear Test"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVEarReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVBPReport
            if (SubPage == DTResultConst.Page_ResDVBPReport)
            {
                Title = GetText("Blood Pressure Test");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Blood Pressure Test"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVBPReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVLungReport
            if (SubPage == DTResultConst.Page_ResDVLungReport)
            {
                Title = GetText("Lung Test");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Lung Test"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVLungReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVBodyCompositionReport
            if (SubPage == DTResultConst.Page_ResDVBodyCompositionReport)
            {
                Title = GetText("Body Composition Test");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Body Composition Test"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVBodyCompositionReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVBoneDensityReport
            if (SubPage == DTResultConst.Page_ResDVBoneDensityReport)
            {
                Title = GetText("Bone Density Test");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Bone Density Test"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVBoneDensityReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVUrineReport
            if (SubPage == DTResultConst.Page_ResDVUrineReport)
            {
                Title = GetText("Urine Test");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Urine Test"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVUrineReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVBloodReport
            if (SubPage == DTResultConst.Page_ResDVBloodReport)
            {
                Title = GetText("Blood Test");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Blood Test"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVBloodReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVECGReport
            if (SubPage == DTResultConst.Page_ResDVECGReport)
            {
                Title = GetText("ECG Questionnaire");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("ECG Questionnaire"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVECGReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVGeneralReport
            if (SubPage == DTResultConst.Page_ResDVGeneralReport)
            {
                Title = GetText("General Assessment");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("General Assessment"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVGeneralReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResDVLifestyleReport
            if (SubPage == DTResultConst.Page_ResDVLifestyleReport)
            {
                Title = GetText("Lifestyle Questionnaire");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Lifestyle Questionnaire"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResDVLifestyleReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // ResQuestionnaireReport
            if (SubPage == DTResultConst.Page_ResQuestionnaireReport)
            {
                Title = GetText("Questionnaire");
                list.Add(new DTTabItem()
                {
                    ID = Id++,
                    Name = GetText("Questionnaire"),
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = DTResultConst.Page_ResQuestionnaireReport,
                    ParamsString = "TestType=" + TestType + "&MeasurementID=" + MeasurementID
                });
            }

            // Create list.
            if (list == null || list.Count <= 0) return null;

            // An empty list is turned into null before this point, so callers only ever get a list
            // with at least one tab.
            for (int i = 0; i < list.Count; i++)
            {
                // Every tab is marked OpenView here. ConfigTabItems later replaces this with None
                // before the list reaches the tab control.
                list[i].NavigationType = DTItemSelectMode.OpenView;
            }
            return list;
        }

        /// <summary>
        /// Changes the items in place and returns the same list, so the caller's DataList also
        /// reflects the changes.
        /// </summary>
        protected async Task<DTTabItemList> ConfigTabItems(DTTabItemList navlist)
        {
            // A null list passes straight through, so DoRefreshing hands null to SetItemsSource
            // when no tabs were built.
            if (navlist == null) return null;

            for (int i = 0; i < navlist.Count; i++)
            {
                DTTabItem item = navlist[i];
                // Setting None replaces the OpenView mode from GetTestList.
                item.NavigationType = DTItemSelectMode.None;
                // Each tab is told to reload its content whenever it is selected again.
                item.DoReloadContentOnSelected = true;
            }
            return navlist;
        }

        /// <summary>
        /// Static helper that callers use as a presence test by comparing its result with null.
        /// </summary>
        public static async Task<DTDBResultValue> GetMeasurementParameter(DTPatientContext patientContext, long measurementID, int parameter)
        {
            // A null context or a parameter of zero or below gives null without a lookup, so such
            // callers treat the parameter as absent.
            if (patientContext == null || parameter <= 0) return null;

            // The measurement id is passed on without a check of its own. GetTestList checks it
            // before calling.
            DTDBResultValue value = await patientContext.GetMeasurementParameter(measurementID, parameter);
            return value;
        }
    }

}
