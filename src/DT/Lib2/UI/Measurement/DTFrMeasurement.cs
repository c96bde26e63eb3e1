/*
 * A list page that shows which reports exist for one measurement and opens the one the user taps.
 * MeasurementID arrives through SetParams, and OnStart runs DoRefreshing on the first load. In
 * cloud mode DoRefreshing first loads MeasurementObj through the patient context; on failure it
 * shows the error and closes the page. It then has GetTestList build the report entries and binds
 * them to the list. GetTestList needs both MeasurementID and MeasurementObj set: the measurement's
 * test type picks candidate reports, and permissions plus stored result parameters filter them. A
 * tap either closes the page with OK or opens the report in the current select mode.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.UI.Report;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace GALRALIX.DT.Lib2.UI.Measurement
{
    public partial class DTFrMeasurement : DTFrListBase
    {
        /// <summary>
        /// Identifier of the measurement whose reports are listed. It is filled from parameters, or
        /// from MeasurementObj.DBID in cloud mode, and it is embedded in every report's
        /// ParamsString.
        /// </summary>
        public long MeasurementID { get; set; }
        /// <summary>
        /// Loaded measurement, or one assigned by the caller. DoRefreshing only fetches it when it
        /// is null, so an object set beforehand is reused and the fetch is skipped.
        /// </summary>
        public IDTMeasurement MeasurementObj { get; set; }
        /// <summary>
        /// The list last built by GetTestList and bound as ItemsSource. It is null when no report
        /// applies.
        /// </summary>
        public IList<DTDONavItem> DataList { get; set; }

        /// <summary>
        /// Both constructors wire the XAML controls first and then apply the page setup in
        /// InitializeComponent1, because that setup needs listView to exist.
        /// </summary>
        public DTFrMeasurement(IDSContext context) : base(context)
        {
            InitializeComponent();
            InitializeComponent1();
        }

        public DTFrMeasurement()
        {
            InitializeComponent();
            InitializeComponent1();
        }

        /// <summary>
        /// The page's references to the measurement and the bound list are dropped before base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            MeasurementObj = null;
            DataList = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// The base class stores the parameters first, because GetParam and GetParamInt64 read what
        /// base.SetParams kept.
        /// </summary>
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
            // MeasurementID changes only when the key is present, so a value set earlier survives
            // a parameter set without it.
            if (ht != null && GetParam("MeasurementID") != null)
            {
                MeasurementID = GetParamInt64("MeasurementID");
            }
        }

        /// <summary>
        /// Virtual page setup, called by both constructors after InitializeComponent.
        /// </summary>
        virtual public void InitializeComponent1()
        {
            // When the list holds exactly one entry, the base class is asked to select it.
            SelectIfSingleItem = true;
            // The XAML listView becomes the base class's ListView, so every later ListView access
            // in this page uses that control.
            ListView = listView;
            // The handler is removed before it is added, so calling this method again does not
            // attach OnItemTapped1 twice.
            ListView.ItemTapped -= OnItemTapped1;
            ListView.ItemTapped += OnItemTapped1;
            Title = GetText("Measurement");
            // Each row is a DTFrReportListItem wrapped in a ViewCell. The fixed RowHeight below
            // gives every row the same height.
            ItemTemplate = new DataTemplate(() =>
            {
                var cell = new DTFrReportListItem();
                return new ViewCell
                {
                    View = cell
                };
            });
            ListView.RowHeight = 65;
        }

        /// <summary>
        /// The base start logic runs before the data is loaded.
        /// </summary>
        override public async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            // A refresh happens only until IsViewLoaded reaches 2, which this method sets right
            // after the refresh. Later starts skip the reload unless IgnoreIsLoadedOnStart forces
            // one every time.
            if (IsViewLoaded < 2 || IgnoreIsLoadedOnStart)
            {
                await DoRefreshing();
                IsViewLoaded = 2;
            }
        }

        /// <summary>
        /// Returns 1 when the list was rebuilt and -1 when the page was destroyed or closed because
        /// of a load error. The base refresh runs first.
        /// </summary>
        override protected async Task<int> DoRefreshing()
        {
            await base.DoRefreshing();
            // Only the cloud setting triggers loading or syncing the measurement. Without it,
            // MeasurementObj must already be set by the caller, or GetTestList returns null.
            if (GetAppSettingInt("Cloud") > 0)
            {
                // The fetch needs a positive MeasurementID and runs only when no object is held
                // yet, so a repeated refresh reuses the loaded object.
                if (MeasurementObj == null && MeasurementID > 0)
                {
                    ListView.IsRefreshing = true;
                    // The progress indicator is switched on before the load and off after it. Only
                    // the second argument differs between the two calls.
                    await SetProgressBar1(true, true, true, -1, -1);
                    // The patient context both returns the measurement and records any error in
                    // its Error property, which is checked below.
                    MeasurementObj = await GetPatientContext().SetMeasurementObj(MeasurementID);
                    await SetProgressBar1(true, false, true, -1, -1);
                    // After the await the page may already be gone, so the method stops before
                    // touching ListView.
                    if (ListView == null || IsDestroyed)
                        return -1;
                    ListView.IsRefreshing = false;
                    // A null result and an error recorded on the context both count as failure.
                    // Either one ends the page.
                    if (MeasurementObj == null || GetPatientContext()?.Error != null)
                    {
                        var error = GetPatientContext()?.Error;
                        string caption = GetText("Error");
                        // When the context holds an error, the message is its ErrorString followed
                        // by its Error value in parentheses. Otherwise the localized "Error"
                        // caption itself is the message.
                        string msg = error != null ? error.ErrorString + " (" + error.Error.ToString() + ")" : caption;
                        await DSMessageBox.Show(this, msg, caption, DSDialogBoxButtons.OK);
                        // The page closes after the user confirms the message, and -1 tells
                        // callers that no list was built.
                        await Close();
                        return -1;
                    }
                }
                else if (MeasurementObj != null)
                {
                    // When the measurement object was supplied directly, the ID is taken from its
                    // DBID. This keeps GetTestList's MeasurementID > 0 check and the ParamsString
                    // values consistent with the object.
                    MeasurementID = ToInt64(MeasurementObj.DBID);
                }
            }
            // GetTestList may return null. ItemsSource is then set to null and the list shows
            // nothing.
            DataList = await GetTestList();
            ItemsSource = DataList;
            return 1;
        }

        /// <summary>
        /// Tap handling: it records the selection, raises the click event, and then acts according
        /// to OnItemSelectMode.
        /// </summary>
        protected override async Task OnItemTapped(object sender, EventArgs e)
        {
            // The tap is ignored when CheckLastTaped returns true.
            if (CheckLastTaped()) return;
            var lv = sender as ListView;
            // The list's selected item becomes the page's SelectedItem. Only DTDONavItem entries
            // are acted on.
            SelectedItem = lv.SelectedItem;
            if (SelectedItem != null && SelectedItem is DTDONavItem)
            {
                var item = (DTDONavItem)SelectedItem;
                // The click event is raised before SelectedID is updated.
                OnItemClicked(new DTItemClickedEventArgs(item.ID, item));
                SelectedID = item.ID;
                // In Service mode the page acts as a picker. It closes with OK, so the caller can
                // read SelectedID and SelectedItem. Any mode other than those named here does
                // nothing further after the click event.
                if (OnItemSelectMode == DT.Lib1.DO.DTDO.DataRender.Service)
                {
                    DialogResult = DSDialogBoxResult.OK;
                    await Close();
                }
                else if (OnItemSelectMode == DT.Lib1.DO.DTDO.DataRender.Edit || OnItemSelectMode == DT.Lib1.DO.DTDO.DataRender.Insert || OnItemSelectMode == DT.Lib1.DO.DTDO.DataRender.Delete)
                {
                    // The item's navigation mode is set from the current select mode just before
                    // opening, even though GetTestList already set it. The opened page therefore
                    // follows the mode in effect at tap time.
                    item.NavigationType = OnItemSelectMode;
                    await DTUIHelper.OpenNavItem(this, item);
                }
            }
        }

        /// <summary>
        /// Builds one DTDONavItem per report that applies to the measurement's test type. Entries
        /// appear in the order of the blocks below. Example: for a Multi measurement with all
        /// permissions, stored parameters and patient data, the result is ANS, Stress Assessment,
        /// Vitality, Health Risk, PWV, ECG, Correlation and Metabolic, eight entries.
        /// </summary>
        protected async Task<List<DTDONavItem>> GetTestList()
        {
            // Without both an ID and a loaded object nothing can be looked up, so null is returned
            // rather than an empty list.
            if (MeasurementID <= 0 || MeasurementObj == null) return null;

            var list = new List<DTDONavItem>();
            // One combined test type, taken from the measurement's TestType and Test1. Every block
            // below compares against this single value.
            DTTestType db_test = DTUtilsStatic.GetDBTestType(MeasurementObj.TestType, MeasurementObj.Test1);
            var patientContext=GetPatientContext();
            // Autonomic balance report for ANS, Multi, stress test and health risk measurements.
            // The permission is checked inside the block, which has the same effect as checking it
            // in the condition.
            if ((db_test == DTTestType.ANS || db_test == DTTestType.Multi || db_test == DTTestType.HRVStressTest || db_test == DTTestType.HRVHealthRisk))
            {
                if (CheckPermission(DTUG.VT_HRV_127_ANS) > 0)
                {
                    // Like most blocks, the entry is added only when the patient context returns a
                    // stored result for this parameter number.
                    var dbParam = await GetMeasurementParameter(patientContext, MeasurementID, 10430);
                    if (dbParam != null)
                        list.Add(new DTDONavItem
                        {
                            NavPageClassType = typeof(DTReportTabView),
                            NavSubPage = "ResANS",
                            ParamsString = "TestType=" + ((int)DTTestType.ANS).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                            Name = GetText("Autonomic Balance Test"),
                            ID = (int)DTTestType.ANS,
                            IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.ANS),
                        });
                }
            }
            // Stress Assessment also applies to training and exercise reserve measurements. Unlike
            // most blocks, it has no permission gate, so only the parameter lookup decides.
            if ((db_test == DTTestType.HRVStressTest || db_test == DTTestType.HRVHealthRisk || db_test == DTTestType.Multi || db_test == DTTestType.ANS || (db_test == DTTestType.TrainingAssessment || db_test == DTTestType.ExerciseReserve)))
            {
                    var dbParam = await GetMeasurementParameter(patientContext, MeasurementID, 10002);
                    if(dbParam != null)
                    list.Add(new DTDONavItem
                    {
                        NavPageClassType = typeof(DTReportTabView),
                        NavSubPage = "ResHRVStressTest",
                        ParamsString = "TestType=" + ((int)DTTestType.HRVStressTest).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                        Name = GetText("Stress Assessment"),
                        ID = (int)DTTestType.HRVStressTest,
                        IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.HRVStressTest),
                    });
            }
            // Vitality report, offered for vitality, health risk, Multi and ANS measurements when
            // the user holds the vitality permission.
            if ((db_test == DTTestType.VitalityTest || db_test == DTTestType.HRVHealthRisk || db_test == DTTestType.Multi || db_test == DTTestType.ANS) && CheckPermission(DTUG.VT_HRV_133_VitalityTest) > 0)
            {
                var dbParam = await GetMeasurementParameter(patientContext, MeasurementID, 10066);
                if (dbParam != null)
                    list.Add(new DTDONavItem
                    {
                        NavPageClassType = typeof(DTReportTabView),
                        NavSubPage = "ResVitalityTest",
                        ParamsString = "TestType=" + ((int)DTTestType.VitalityTest).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                        Name = GetText("Cardiovascular Vitality Test"),
                        ID = (int)DTTestType.VitalityTest,
                        IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.VitalityTest),
                    });
            }
            // Training Assessment covers the training assessment measurement and the three
            // anaerobic and aerobic types.
            if ((db_test == DTTestType.TrainingAssessment || db_test == DTTestType.AnaerobicAlactic || db_test == DTTestType.AnaerobicLactic || db_test == DTTestType.Aerobic) && CheckPermission(DTUG.VT_HRV_132_TrainingAssessment) > 0)
            {
                var dbParam = await GetMeasurementParameter(patientContext, MeasurementID, 10837);
                if (dbParam != null)
                    list.Add(new DTDONavItem
                    {
                        NavPageClassType = typeof(DTReportTabView),
                        NavSubPage = "ResTrainingAssessment",
                        ParamsString = "TestType=" + ((int)DTTestType.TrainingAssessment).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                        Name = GetText("Training Assessment"),
                        ID = (int)DTTestType.TrainingAssessment,
                        IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.TrainingAssessment),
                    });
            }
            // Exercise reserve and the vascular, Doppler, remote session and EEG blocks below each
            // match a single test type. Their entries open in DTReportView instead of the tab
            // view.
            if (db_test == DTTestType.ExerciseReserve && CheckPermission(DTUG.VT_HRV_134_ExerciseReserve) > 0)
            {
                if(await GetMeasurementParameter(patientContext, MeasurementID, 10850) != null)
                    list.Add(new DTDONavItem
                    {
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = "ResExerciseReserveAssessment",
                        ParamsString = "TestType=" + ((int)DTTestType.ExerciseReserve).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                        Name = GetText("Exercise Assessment"),
                        ID = (int)DTTestType.ExerciseReserve,
                        IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.ExerciseReserve),
                    });
            }
            // Arterial vascular report. Its own test type must match and the arterial vascular
            // permission is required.
            if (db_test == DTTestType.ArterialVascular  && CheckPermission(DTUG.VT_V_140_ArterialVascular) > 0)
            {
                if(await GetMeasurementParameter(patientContext, MeasurementID, 10925) != null)
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResArterialVascularAssessment",
                    ParamsString = "TestType=" + ((int)DTTestType.ArterialVascular).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Arterial Vascular Assessment"),
                    ID = (int)DTTestType.ArterialVascular,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.ArterialVascular),
                });
            }
            // Doppler report, offered only for Doppler measurements with the Doppler permission.
            if (db_test == DTTestType.DopplerVascular && CheckPermission(DTUG.VT_V_160_Doppler) > 0)
            {
                if(await GetMeasurementParameter(patientContext, MeasurementID, 11058) != null)
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDopplerAssessment",
                    ParamsString = "TestType=" + ((int)DTTestType.DopplerVascular).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Doppler Vascular Assessment"),
                    ID = (int)DTTestType.DopplerVascular,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.DopplerVascular),
                });
            }
            // Bio-impedance entry. Any one of three permissions is enough: the bio-impedance
            // permission, the sudomotor permission or the QSART permission.
            if (db_test == DTTestType.BioImpedance && (CheckPermission(DTUG.VT_B_162_BioImpedance) > 0 || CheckPermission(DTUG.VT_B_229_Sudomotor) > 0 || CheckPermission(DTUG.VT_B_230_QSART) > 0))
            {
                if(await GetMeasurementParameter(patientContext, MeasurementID, 11061) != null)
                    list.Add(new DTDONavItem
                    {
                        NavPageClassType = typeof(DTReportTabView),
                        NavSubPage = "ResBioImpedanceAssessment",
                        ParamsString = "TestType=" + ((int)DTTestType.BioImpedance).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                        Name = GetText("Bioelectrical Impedance Analysis"),
                        ID = (int)DTTestType.BioImpedance,
                        IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.BioImpedance),
                    });
            }
            // Remote session report, which needs the remote vital sign permission.
            if (db_test == DTTestType.RemoteSessionTest && CheckPermission(DTUG.VT_T_167_VitalSignRemote) > 0)
            {
                if(await GetMeasurementParameter(patientContext, MeasurementID, 11330) != null)
                    list.Add(new DTDONavItem
                    {
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = "ResRemoteSessionTest",
                        ParamsString = "TestType=" + ((int)DTTestType.RemoteSessionTest).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                        Name = GetText("Remote Session"),
                        ID = (int)DTTestType.RemoteSessionTest,
                        IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.RemoteSessionTest),
                    });
            }
            // EEG report for EEG measurements, behind the EEG permission.
            if (db_test == DTTestType.EEG && CheckPermission(DTUG.VT_Neuro_236_EEG) > 0)
            {
                if(await GetMeasurementParameter(patientContext, MeasurementID, 11396) != null)
                    list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResEEGTest",
                    ParamsString = "TestType=" + ((int)DTTestType.EEG).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("EEG Assessment"),
                    ID = (int)DTTestType.EEG,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.EEG),
                });
            }
            // Sleep and NeuroReaction form an if / else-if pair. Because db_test holds a single
            // value, at most one of them can match in any case.
            if (db_test == DTTestType.Sleep && CheckPermission(DTUG.VT_T_237_Sleep) > 0)
            {
                if (await GetMeasurementParameter(patientContext, MeasurementID, 11398) != null)
                    list.Add(new DTDONavItem
                    {
                        NavPageClassType = typeof(DTReportTabView),
                        NavSubPage = "ResSleepTest",
                        ParamsString = "TestType=" + ((int)DTTestType.Sleep).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                        Name = GetText("Sleep Assessment"),
                        ID = (int)DTTestType.Sleep,
                        IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.Sleep),
                    });
            }
            else if (db_test == DTTestType.NeuroReaction && CheckPermission(DTUG.VT_Neuro_330_NeuroReaction) > 0)
            {
                // The neuro reaction entry is checked only when the Sleep condition failed, which
                // includes a Sleep measurement without the sleep permission.
                if (await GetMeasurementParameter(patientContext, MeasurementID, 12031) != null)
                    list.Add(new DTDONavItem
                    {
                        NavPageClassType = typeof(DTReportTabView),
                        NavSubPage = "ResNeuroReactionTest",
                        ParamsString = "TestType=" + ((int)DTTestType.NeuroReaction).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                        Name = GetText("Neuro Functional Response Test"),
                        ID = (int)DTTestType.NeuroReaction,
                        IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.NeuroReaction),
                    });
            }
            // Health risk report, shared by ANS, health risk and Multi measurements.
            if ((db_test == DTTestType.ANS || db_test == DTTestType.HRVHealthRisk || db_test == DTTestType.Multi) && CheckPermission(DTUG.VT_HRV_136_HRVHealthRisk) > 0)
            {
                if (await GetMeasurementParameter(patientContext, MeasurementID, 10093) != null)
                    list.Add(new DTDONavItem
                    {
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = "ResHRVHealthRisk",
                        ParamsString = "TestType=" + ((int)DTTestType.HRVHealthRisk).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                        Name = GetText("Health Risk"),
                        ID = (int)DTTestType.HRVHealthRisk,
                        IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.HRVHealthRisk),
                    });
            }
            // Biofeedback and neurofeedback sessions get an entry with no permission check and no
            // parameter lookup. The test type alone decides.
            if (db_test == DTTestType.HRVBiofeedback)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResHRVBiofeedback",
                    ParamsString = "TestType=" + ((int)DTTestType.HRVBiofeedback).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Stress Relieve"),
                    ID = (int)DTTestType.HRVBiofeedback,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.HRVBiofeedback),
                });
            }
            // Like the block above, the neurofeedback entry is added unconditionally for its test
            // type.
            if (db_test == DTTestType.NeuroFeedback)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResNeuroFeedbackTest",
                    ParamsString = "TestType=" + ((int)DTTestType.NeuroFeedback).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("NeuroFeedback"),
                    ID = (int)DTTestType.NeuroFeedback,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.NeuroFeedback),
                });
            }
            // PWV analysis, offered for the HRV family, PWV itself, and training, exercise,
            // arterial and Doppler measurements, all behind the PWV permission.
            if ((db_test == DTTestType.HRVStressTest ||
                db_test == DTTestType.HRVHealthRisk ||
                db_test == DTTestType.ANS ||
                db_test == DTTestType.PWV ||
                db_test == DTTestType.Multi || (db_test== DTTestType.TrainingAssessment|| db_test== DTTestType.ExerciseReserve||db_test==DTTestType.ArterialVascular|| db_test==DTTestType.DopplerVascular ))
                && CheckPermission(DTUG.VT_V_131_PWV) > 0)
            {
                if(await GetMeasurementParameter(patientContext, MeasurementID, 10486) != null)
                    list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportTabView),
                    NavSubPage = "ResPWVAnalysis",
                    ParamsString = "TestType=" + ((int)DTTestType.PWV).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("PWV Analysis"),
                    ID = (int)DTTestType.PWV,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.PWV),
                });
            }
            // Physical activity report, with no permission gate. It needs only a stored result.
            if (db_test == DTTestType.PhysicalActivity)
            {
                if(await GetMeasurementParameter(patientContext, MeasurementID, 10601) != null)
                    list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportTabView),
                    NavSubPage = "ResPhysicalActivity",
                    ParamsString = "TestType=" + ((int)DTTestType.PhysicalActivity).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Physical Activity"),
                    ID = (int)DTTestType.PhysicalActivity,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.PhysicalActivity),
                });
            }
            // Vital sign and custom HRV measurements both produce the HRV analysis entry, with
            // TestType and ID set to VitalSign in either case.
            if (db_test == DTTestType.VitalSign || db_test == DTTestType.HRVCustomTest)
            {
                if(await GetMeasurementParameter(patientContext, MeasurementID, 10637) != null)
                    list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportTabView),
                    NavSubPage = "ResHRVAnalysis",
                    ParamsString = "TestType=" + ((int)DTTestType.VitalSign).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("HRV"),
                    ID = (int)DTTestType.VitalSign,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.VitalSign),
                });
            }
            // ECG analysis for the HRV family, training, exercise, arterial, ECG and Doppler
            // measurements. The entry's icon is requested for ECG1, while its ID and TestType use
            // ECG.
            if ((db_test == DTTestType.HRVStressTest ||
                db_test == DTTestType.HRVHealthRisk ||
                db_test == DTTestType.Multi ||
                db_test == DTTestType.ANS || db_test==DTTestType.TrainingAssessment|| db_test==DTTestType.ExerciseReserve|| db_test== DTTestType.ArterialVascular|| db_test== DTTestType.ECG|| db_test== DTTestType.DopplerVascular)
                && CheckPermission(DTUG.VT_130_ECG) > 0)
            {
                // The ECG entry is added only when this stored result exists.
                if(await GetMeasurementParameter(patientContext, MeasurementID, 10033) != null)
                        list.Add(new DTDONavItem
                       {
                           NavPageClassType = typeof(DTReportTabView),
                           NavSubPage = "ResECGAnalysis",
                           ParamsString = "TestType=" + ((int)DTTestType.ECG).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                           Name = GetText("ECG Analysis"),
                           ID = (int)DTTestType.ECG,
                           IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.ECG1),
                       });
            }
            // Correlation analysis, limited to the four HRV-family types and behind the
            // correlation permission. Its ID and TestType are ECG_PPG_Correlation.
            if ((db_test == DTTestType.HRVStressTest ||
                db_test == DTTestType.HRVHealthRisk ||
                db_test == DTTestType.Multi ||
                db_test == DTTestType.ANS)
                && CheckPermission(DTUG.VT_135_Correlation) > 0)
            {
                if(await GetMeasurementParameter(patientContext, MeasurementID, 10050) != null)
                        list.Add(new DTDONavItem
                   {
                       NavPageClassType = typeof(DTReportView),
                       NavSubPage = "ResCorrelationTest",
                       ParamsString = "TestType=" + ((int)DTTestType.ECG_PPG_Correlation).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                       Name = GetText("Correlation Analysis"),
                       ID = (int)DTTestType.ECG_PPG_Correlation,
                       IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.ECG_PPG_Correlation),
                   });
            }
            // The Metabolic report depends on the patient record rather than on a stored
            // measurement parameter, and it is not gated by a permission.
            if (db_test == DTTestType.HRVStressTest ||
                db_test == DTTestType.HRVHealthRisk ||
                db_test == DTTestType.Multi ||
                db_test == DTTestType.ANS || db_test== DTTestType.TrainingAssessment|| db_test== DTTestType.ExerciseReserve|| db_test== DTTestType.ArterialVascular
                || db_test == DTTestType.ECG || db_test== DTTestType.DopplerVascular||
                db_test== DTTestType.BioImpedance || db_test== DTTestType.NeuroReaction)
            {
                // The patient fetch is wrapped in the same progress on/off pair that DoRefreshing
                // uses.
                await SetProgressBar1(true, true, true, -1, -1);
                var patient_obj = await patientContext.GetPatientObj();
                await SetProgressBar1(true, false, true, -1, -1);
                // Sex, weight and height must all be positive. Example: a patient with weight 70
                // and height 0 gets no Metabolic entry. Only this entry's ParamsString also
                // carries PatientID.
                if (patient_obj != null && patient_obj.Sex > 0 && patient_obj.Weight > 0 && patient_obj.Height > 0)
                    list.Add(new DTDONavItem
                    {
                        NavPageClassType = typeof(DTReportView),
                        NavSubPage = "ResMetabolicReport",
                        ParamsString = "TestType=" + ((int)DTTestType.Metabolic).ToString() + "&MeasurementID=" + MeasurementID.ToString() + "&PatientID=" + patientContext.PatientID.ToString(),
                        Name = GetText("Metabolic Report"),
                        ID = (int)DTTestType.Metabolic,
                        IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.Metabolic),
                    });
            }
            // The questionnaire-style tests from here to the end each map one-to-one to a report.
            // They are added with no permission check and no parameter lookup.
            if (db_test == DTTestType.QEyeTest)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVEyeReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QEyeTest).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Eye Test"),
                    ID = (int)DTTestType.QEyeTest,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QEyeTest),
                });
            }
            // Ear test entry, added for its own test type only.
            if (db_test == DTTestType.QEarTest)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVEarReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QEarTest).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Ear Test"),
                    ID = (int)DTTestType.QEarTest,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QEarTest),
                });
            }
            // Blood pressure entry, added for its own test type only.
            if (db_test == DTTestType.QBloodPressure)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVBPReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QBloodPressure).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Blood Pressure Test"),
                    ID = (int)DTTestType.QBloodPressure,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QBloodPressure),
                });
            }
            // Lung test entry, added for its own test type only.
            if (db_test == DTTestType.QLungTest)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVLungReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QLungTest).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Lung Test"),
                    ID = (int)DTTestType.QLungTest,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QLungTest),
                });
            }
            // Body composition entry, added for its own test type only.
            if (db_test == DTTestType.QBodyComposition)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVBodyCompositionReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QBodyComposition).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Body Composition Test"),
                    ID = (int)DTTestType.QBodyComposition,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QBodyComposition),
                });
            }
            // Bone density entry, added for its own test type only.
            if (db_test == DTTestType.QBoneDensityTest)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVBoneDensityReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QBoneDensityTest).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Bone Density Test"),
                    ID = (int)DTTestType.QBoneDensityTest,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QBoneDensityTest),
                });
            }
            // Urine test entry, added for its own test type only.
            if (db_test == DTTestType.QUrineTest)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVUrineReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QUrineTest).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Urine Test"),
                    ID = (int)DTTestType.QUrineTest,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QUrineTest),
                });
            }
            // Blood test entry, added for its own test type only.
            if (db_test == DTTestType.QBloodTest)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVBloodReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QBloodTest).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Blood Test"),
                    ID = (int)DTTestType.QBloodTest,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QBloodTest),
                });
            }
            // ECG questionnaire entry, added for its own test type only.
            if (db_test == DTTestType.QECGQuestionnaire)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVECGReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QECGQuestionnaire).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("ECG Questionnaire"),
                    ID = (int)DTTestType.QECGQuestionnaire,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QECGQuestionnaire),
                });
            }
            // General questionnaire entry, added for its own test type only.
            if (db_test == DTTestType.QGeneralQuestionnaire)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVGeneralReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QGeneralQuestionnaire).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("General Assessment"),
                    ID = (int)DTTestType.QGeneralQuestionnaire,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QGeneralQuestionnaire),
                });
            }
            // Lifestyle questionnaire entry, added for its own test type only.
            if (db_test == DTTestType.QLifestyleQuestionnaire)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResDVLifestyleReport",
                    ParamsString = "TestType=" + ((int)DTTestType.QLifestyleQuestionnaire).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Lifestyle Questionnaire"),
                    ID = (int)DTTestType.QLifestyleQuestionnaire,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.QLifestyleQuestionnaire),
                });
            }
            // Generic questionnaire report, for the plain Questionnaire type.
            if (db_test == DTTestType.Questionnaire)
            {
                list.Add(new DTDONavItem
                {
                    NavPageClassType = typeof(DTReportView),
                    NavSubPage = "ResQuestionnaireReport",
                    ParamsString = "TestType=" + ((int)DTTestType.Questionnaire).ToString() + "&MeasurementID=" + MeasurementID.ToString(),
                    Name = GetText("Questionnaire"),
                    ID = (int)DTTestType.Questionnaire,
                    IconFA4 = DTUIHelper.GetIconFromTestType(DTTestType.Questionnaire),
                });
            }
            // An empty result becomes null, so callers bind null instead of an empty list.
            if (list == null || list.Count <= 0) return null;
            // Every entry gets a navigation mode that OnItemTapped later copies again before
            // opening.
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                // Edit is the default. Only Insert and Delete replace it, so Service or any other
                // select mode leaves the entries in Edit.
                item.NavigationType = DT.Lib1.DO.DTDO.DataRender.Edit;
                if (OnItemSelectMode == DT.Lib1.DO.DTDO.DataRender.Edit)
                    item.NavigationType = DT.Lib1.DO.DTDO.DataRender.Edit;
                if (OnItemSelectMode == DT.Lib1.DO.DTDO.DataRender.Insert)
                    item.NavigationType = DT.Lib1.DO.DTDO.DataRender.Insert;
                if (OnItemSelectMode == DT.Lib1.DO.DTDO.DataRender.Delete)
                    item.NavigationType = DT.Lib1.DO.DTDO.DataRender.Delete;

            }
            // The entries keep the order of the blocks above, which is the order the rows appear
            // in.
            return list;
        }

        /// <summary>
        /// Static helper that fetches one stored result value of a measurement by parameter number.
        /// Null means the value is unavailable or the input was rejected.
        /// </summary>
        static public async Task<DTDBResultValue> GetMeasurementParameter(DTPatientContext patientContext,long measurementID, int parameter)
        {
            // A missing context or a non-positive parameter number yields null without a lookup.
            // measurementID itself is passed through unchecked.
            if (patientContext == null || parameter <= 0) return null;
            return await patientContext.GetMeasurementParameter(measurementID, parameter);
        }
    }
}
