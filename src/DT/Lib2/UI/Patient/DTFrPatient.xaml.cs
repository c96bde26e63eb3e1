/*
 * Shows a patient profile page with a header (name, a gender/age/room caption and a photo), a list
 * of labelled profile properties and a grid of navigation tiles. The caller passes PatientID,
 * ReadOnly and IgnoreIsLoadedOnStart through SetParams, or may set PatientObj directly, before
 * OnStart runs. OnStart attaches the tile tap handler and calls DoRefreshing. In cloud mode,
 * DoRefreshing fetches the patient on another thread when PatientObj is not set, updates the
 * shared patient context, and then calls SetOptions to fill every control. SetOptions asks
 * GetNavList for tiles, which depend on app settings and permissions. On OK, the edit button's
 * modal dialog clears PatientObj in cloud mode, so the next refresh fetches the patient again.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.Lib.Drawing;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using GALRALIX.DT.Lib2;
using System.Threading.Tasks;
using GALRALIX.DT.Lib2.DB.Model;
using Telerik.XamarinForms.Primitives;
using GALRALIX.DT.Lib2.UI.Open;
using GALRALIX.DT.Lib2.UI.Alert;
using GALRALIX.DT.Lib2.UI.HistoryReport;
namespace GALRALIX.DT.Lib2.UI.Patient
{
	public partial class DTFrPatient : DTViewBase
    {
        public DTFrPatient() : base()
        {
            InitializeComponent();
        }
        public DTFrPatient(IDSContext context) : base(context)
        {
            InitializeComponent();
        }
        /// <summary>
        /// Drops the patient reference and unbinds the dashboard tiles before the base class
        /// disposes the view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            PatientObj = null;

            pDashboard.ItemsSource = null;

            base.Dispose(disposing);
        }
        /// <summary>
        /// When this is already set, DoRefreshing skips the online fetch even in cloud mode and
        /// SetOptions renders this object as it is.
        /// </summary>
        public IDTPatient PatientObj { get; set; }
        /// <summary>
        /// Used for the cloud fetch, for the edit dialog's parameters (editing runs only when this
        /// is positive) and in every navigation tile's query string.
        /// </summary>
        public long PatientID { get; set; }
        /// <summary>
        /// Only hides the edit controls in SetOptions; the click handlers stay attached.
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Each key is applied only when it is present in the parameters, so a missing key keeps
        /// the property's current value; the flags are read as integers with a default of 0 and
        /// then converted to bool.
        /// </summary>
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);

            if (ht != null)
            {
                if (GetParam("IgnoreIsLoadedOnStart") != null)
                    IgnoreIsLoadedOnStart = DSConvert.ToBool(GetParamInt("IgnoreIsLoadedOnStart", 0));
                if (GetParam("PatientID") != null)
                    PatientID = GetParamInt64("PatientID", 0);
                if (GetParam("ReadOnly") != null)
                    ReadOnly = DSConvert.ToBool(GetParamInt("ReadOnly", 0));
            }


        }
        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            Title = GetText("Profile");

            this.pHeaderLabel.Text = GetText("Profile").ToUpper();
            this.pHeaderLabel.IconFA4 = DSIconFA4Icon.User;

            // Reloads on the first start (IsViewLoaded below 2), when no patient is loaded yet, or
            // when the caller asked to ignore the loaded state; otherwise the page keeps what it
            // already shows.
            if (IsViewLoaded < 2 || PatientObj == null || IgnoreIsLoadedOnStart == true)
            {  
                // Unsubscribing before subscribing keeps a single handler across repeated starts,
                // so one tap does not open the target page twice.
                pDashboard.ItemTapped -= Dashboard_ItemTapped;
                pDashboard.ItemTapped += Dashboard_ItemTapped;
                await DoRefreshing();

                IsViewLoaded = 2;
            }
            return;
        }
        protected virtual async Task<int> DoRefreshing()
        {
            // Fetches only in cloud mode, only when no patient object is loaded, and only for a
            // positive ID; in every other case it goes straight to SetOptions, which returns -1 if
            // PatientObj is still null.
            if (GetAppSettingInt("Cloud") > 0 && PatientObj == null && PatientID > 0)
            {
                await SetProgressBar1(true, true, true, -1, -1);

                var dataAccess = GetAppContext().GetOnlineDataAccess();
                // The data access call runs on a separate thread through the helper, and its
                // result is awaited before the progress bar is updated again.
                PatientObj = await DSAsyncHelper.RunSyncNewThreadAsync<DTDBPatient>(async () =>
                {
                    return await dataAccess.GetPatient(1, 2, (int)PatientID);
                });

                await SetProgressBar1(true, false, true, -1, -1);

                // The page can be destroyed while the fetch is awaited; in that case it returns
                // without touching any control.
                if (IsDestroyed == true)
                    return -1;

                // A null result or a positive error code shows the error text followed by the
                // code, for example "text (5)", then closes the page and returns -1.
                if (PatientObj == null || dataAccess.Error > 0)
                {
                    string message = dataAccess.ErrorString + " (" + dataAccess.Error + ")";

                    string caption = GetText("Error");
                    await DSMessageBox.Show(this, message, caption, DSDialogBoxButtons.OK);

                    await Close();
                    return -1;
                }
                // The shared context is cleared only when it refers to a different patient, so
                // reopening the same patient keeps the context's current state.
                if (GetPatientContext().PatientID != DSConvert.ToInt64(PatientObj.DBID))
                {
                    GetPatientContext().Clear();
                    GetPatientContext().PatientID = DSConvert.ToInt64(PatientObj.DBID);
                }

            }


            // The result is SetOptions' own: 1 when a patient was rendered, -1 when none is
            // loaded.
            return await SetOptions();

        }

        /// <summary>
        /// Hides the round edit button first, so with no patient it stays hidden and the method
        /// returns -1 without touching any other control.
        /// </summary>
        public virtual async Task<int> SetOptions()
        {
            this.bEdit.IsVisible = false;

            if (PatientObj != null)
            {
                lEdit.Text = GetText("Edit");
                // SetOptions runs on every refresh, so each click handler is detached before it is
                // attached again to avoid duplicates.
                lEdit.Click -= bEdit_Clicked;
                lEdit.Click += bEdit_Clicked;
                lEdit.EnableClick(true);
                this.lEdit.IsVisible = this.ReadOnly == false;

                bEdit.Click -= bEdit_Clicked;
                bEdit.Click += bEdit_Clicked;
                bEdit.EnableClick(true);
                this.bEdit.IsVisible = this.ReadOnly == false;


                pBadge.BadgeText = "0";

                // Joins the non-empty name parts, with a space before the middle and last names;
                // "Ann", "" and "Lee" give "Ann Lee".
                string name = "";
                if ((PatientObj.FirstName ?? "") != "")
                    name += PatientObj.FirstName;
                if ((PatientObj.MiddleName ?? "") != "")
                    name += " " + PatientObj.MiddleName;
                if ((PatientObj.LastName ?? "") != "")
                    name += " " + PatientObj.LastName;

                this.pTitle.Text = name;
                this.Title = name;



                // Sex 1 gives Male and Sex 2 gives Female; any other value leaves the caption
                // empty. For example, Sex 2, Age 34 and Room "12B" give "Female - 34 years (12B)".
                var caption = "";
                if (PatientObj.Sex == 1)
                    caption = GetText("Male");
                if (PatientObj.Sex == 2)
                    caption = GetText("Female");
                if (PatientObj.Age > 0)
                    caption += " - " + PatientObj.Age + " " + GetText("years");
                if (PatientObj is DTDBPatient)
                {
                    if ((((DTDBPatient)PatientObj).Room ?? "") != "")
                        caption += " (" + ((DTDBPatient)PatientObj).Room + ")";
                }

                this.pSubTitle.Text = caption;

                // The photo comes from the DB patient's image path; an empty or missing path falls
                // back to the embedded nophoto.png.
                string NotesFile = "";
                if (PatientObj is DTDBPatient)
                    NotesFile = ((DTDBPatient)PatientObj).Image;

                if ((NotesFile ?? "") == "")
                    NotesFile = DSEmbeddedResource.GetImagePath(1, "nophoto.png", null);

                pImage.Source = NotesFile;

                // Rows are added in a fixed order, and each row appears only when its value is
                // non-empty or positive.
                var profileList = new List<DTFrDOPatientPropertyItem>();

                if ((PatientObj.FirstName ?? "") != "")
                    profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("First Name"), Description = PatientObj.FirstName });
                if ((PatientObj.MiddleName ?? "") != "")
                    profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Middle Name"), Description = PatientObj.MiddleName });
                if ((PatientObj.LastName ?? "") != "")
                    profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Last Name"), Description = PatientObj.LastName });

                // Shows the birth date only when its year is after 1910; otherwise it falls back
                // to a positive age, so at most one of the two rows appears.
                if (PatientObj.BirthDay != null && PatientObj.BirthDay.Year > 1910)
                    profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Birth Date"), Description = (string)PatientObj.BirthDay });
                else if (PatientObj.Age > 0)
                    profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Age"), Description = PatientObj.Age + "" });

                // Only Sex values 1 and 2 have labels; any other positive value adds a Gender row
                // with an empty description.
                if (PatientObj.Sex > 0)
                {
                    caption = "";
                    if (PatientObj.Sex == 1)
                        caption = GetText("Male");
                    if (PatientObj.Sex == 2)
                        caption = GetText("Female");

                    profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Gender"), Description = caption });
                }

                // Unit setting 1 shows imperial values converted from kilograms and centimetres:
                // 70 kg becomes 154.32, rounded to "154Lbs"; 180 cm gives 180/30.48 = 5 whole
                // feet, and the remaining 27.6 cm / 2.54 = 10.87 rounds to 11, giving "5ft 11in".
                if (GetUnits() == 1)
                {
                    if (PatientObj.Weight > 0)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Weight"), Description = ((int)Math.Round(PatientObj.Weight * 2.20462262)) + "Lbs" });
                    if (PatientObj.Height > 0)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Height"), Description = ((int)(PatientObj.Height / 30.48)) + "ft " + (int)Math.Round((PatientObj.Height - (int)(PatientObj.Height / 30.48) * 30.48) / 2.54) + "in" });
                }
                else
                {
                    // Math.Round uses round-half-to-even here, so 70.5 shows as "70kg" and 71.5 as
                    // "72kg".
                    if (PatientObj.Weight > 0)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Weight"), Description = Math.Round(PatientObj.Weight) + "kg" });
                    if (PatientObj.Height > 0)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Height"), Description = Math.Round(PatientObj.Height) + "cm" });
                }


                // The training level is read from whichever patient type is loaded; other types
                // leave it at 0, so no row is added.
                int trainingLevel = 0;
                if (PatientObj is DTDBPatient)
                    trainingLevel = ((DTDBPatient)PatientObj).TrainingLevel;
                else if (PatientObj is DTPatientInfo)
                    trainingLevel = ((DTPatientInfo)PatientObj).traininglevel;

                // Levels 2 to 7 map to a label and a description; a level above 7 leaves r empty,
                // so no row is added.
                if (trainingLevel > 1)
                {
                    string r = "";
                    if (trainingLevel == 2)
                        r = GetText("Sedentary") + " - " + GetText("Little or no exercise and desk job");
                    if (trainingLevel == 3)
                        r = GetText("Lightly Active") + " - " + GetText("Light exercise or sports 1-2 days a week");
                    if (trainingLevel == 4)
                        r = GetText("Intermediate") + " - " + GetText("Moderate exercise or sports 2-3 days a week");
                    if (trainingLevel == 5)
                        r = GetText("Advanced") + " - " + GetText("Hard exercise or sports 3-4 days a week");
                    if (trainingLevel == 6)
                        r = GetText("Superior") + " - " + GetText("Hard daily exercise or sports and physical job");
                    if (trainingLevel == 7)
                        r = GetText("Advanced Superior") + " - " + GetText("Very hard daily exercise or sports and physical job");

                    if ((r ?? "") != "")
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Training Level"), Description = r });
                }

                // The contact and care fields exist only on the DB patient. Each null-conditional
                // chain compared with "== true" treats a missing nested object the same as an
                // empty value and skips the row.
                if (PatientObj is DTDBPatient)
                {
                    DTDBPatient pat = (DTDBPatient)PatientObj;

                    if (pat.address_obj?.email.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Email"), Description = pat.address_obj?.email ?? "" });
                    if (pat.Skype.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Skype"), Description = pat.Skype ?? "" });
                    if (pat.address_obj?.phone.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Phone"), Description = pat.address_obj?.phone ?? "" });
                    if (pat.profession_obj?.Name.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Profession"), Description = pat.profession_obj?.Name ?? "" });
                    if (pat.OrganizationName.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Organization"), Description = pat.OrganizationName ?? "" });
                    if (pat.department_obj?.Name.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Department"), Description = pat.department_obj?.Name ?? "" });
                    if (pat.adviser_obj?.Name.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Reporting Center"), Description = pat.adviser_obj?.Name ?? "" });
                    if (pat.MRN.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("MRN"), Description = pat.MRN ?? "" });
                    if (pat.MRN1.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("MRN") + " 1:", Description = pat.MRN1 ?? "" });
                    if (pat.IDN.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("IDN"), Description = pat.IDN ?? "" });
                    if (pat.Technician.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Technician"), Description = pat.Technician ?? "" });
                    if (pat.Physician.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Physician"), Description = pat.Physician ?? "" });
                    if (pat.Physician1.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Referral") + " " + GetText("Physician"), Description = pat.Physician1 ?? "" });
                    if (pat.Nurse.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Nurse"), Description = pat.Nurse ?? "" });
                    if (pat.Room.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Room") + "/" + GetText("Bed"), Description = pat.Room ?? "" });   
                    if(pat.device_obj?.hw_sn.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Hardware Device"), Description = pat.device_obj?.hw_sn ?? "" });    
                    if (pat.Medicaments.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Current Medications"), Description = pat.Medicaments ?? "" });
                    if (pat.Symptoms.IsNotEmpty() == true)
                        profileList.Add(new DTFrDOPatientPropertyItem() { Name = GetText("Symptoms"), Description = pat.Symptoms ?? "" });

                }


                pProfileList.ItemsSource = profileList;
                 
                // Tile layout depends on the count: up to 3 tiles use one column; 4 to 6 use two
                // columns with rows rounded up, so 5 tiles give 5/2 = 2, and because 2 differs
                // from 2.5 the result is 3 rows; more than 6 use three columns the same way, so 7
                // tiles give 3 rows.
                var navList = await GetNavList();
                if (navList != null && navList.Count > 0)
                {
                    if (navList.Count <= 3)
                    {
                        pDashboard.ColumnCount = 1;
                        pDashboard.RowCount = navList.Count;
                    }
                    else if (navList.Count <= 6)
                    {
                        pDashboard.ColumnCount = 2;
                        pDashboard.RowCount = navList.Count / 2;
                        if (navList.Count / 2 != navList.Count / 2.0)
                            pDashboard.RowCount += 1;
                    }
                    else
                    {
                        pDashboard.ColumnCount = 3;
                        pDashboard.RowCount = navList.Count / 3;
                        if (navList.Count / 3 != navList.Count / 3.0)
                            pDashboard.RowCount += 1;
                    }

                    // Each tile row gets 100 units of height, so 3 rows request 300.
                    pDashboard.HeightRequest = pDashboard.RowCount * 100;
                    pDashboard.ItemsSource = navList;

                }
                else
                {
                    // With no tiles the dashboard is hidden; this method never makes it visible
                    // again.
                    pDashboard.IsVisible = false;
                }

                return 1;
            }

            return -1;
        }
        /// <summary>
        /// Returns null when there is no patient, when cloud mode is off, or when no tile passes
        /// its checks; otherwise it returns the tiles in the order they were added.
        /// </summary>
        private async Task<List<DTDONavItem>> GetNavList()
        {
            if (PatientObj == null)
                return null;

            List<DTDONavItem> navList = new List<DTDONavItem>();

            if (GetAppSettingInt("Cloud") > 0)
            {
                var dataAccess = GetAppContext().GetOnlineDataAccess();

                // Stays empty, so every web tile's query string ends in a bare "&", for example
                // "pid=42&".
                string redirectParams = "";

                // All measurement-list tiles open the same page with OnItemSelectMode=3 and the
                // patient ID; they differ only in the TestType or TestStatus filter.
                if (CheckPermission(DTUG.VT_194_Measurement, 0) > 0)
                    navList.Add(new DTDONavItem() { NavPageClassType = typeof(DTFrMeasurementList), NavSubPage = "", ParamsString = "OnItemSelectMode=3&PatientID=" + PatientID + "&TestType=-1", Name = GetText("Measurements"), Code = "MeasurementsAssessments", IconFA4 = DSIconFA4Icon.Heartbeat });

                if (CheckPermission(DTUG.NM_Sport_56_PhysicalActivity, 0) > 0)
                    navList.Add(new DTDONavItem() { NavPageClassType = typeof(DTFrMeasurementList), NavSubPage = "", ParamsString = "OnItemSelectMode=3&PatientID=" + PatientID + "&TestType=24", Name = GetText("Trainings"), Code = "MeasurementsTrainings", IconFA4 = DSIconFA4Icon.Bicycle });

                // The sleep tile needs both the sleep permission and the SleepClient setting.
                if (CheckPermission(DTUG.VT_T_237_Sleep, 0) > 0 && GetAppSettingInt("SleepClient") > 0)
                    navList.Add(new DTDONavItem() { NavPageClassType = typeof(DTFrMeasurementList), NavSubPage = "", ParamsString = "OnItemSelectMode=3&PatientID=" + PatientID + "&TestType=66", Name = GetText("Sleep Study"), Code = "MeasurementsSleep", IconFA4 = DSIconFA4Icon.Bed });

                // Remote sessions and alerts need the telemonitoring or sleep client setting, and
                // then at least one of two permissions each.
                if (GetAppSettingInt("TelemonitoringClient") > 0 || GetAppSettingInt("SleepClient") > 0)
                {
                    if (CheckPermission(DTUG.NM_T_156_VitalSignRemote_Basic, 0) > 0 || CheckPermission(DTUG.NM_T_235_Sleep, 0) > 0)
                        navList.Add(new DTDONavItem() { NavPageClassType = typeof(DTFrMeasurementList), NavSubPage = "", ParamsString = "OnItemSelectMode=3&PatientID=" + PatientID + "&TestStatus=11", Name = GetText("Remote Sessions"), Code = "RemoteSessionTest", IconFA4 = DSIconFA4Icon.Eye });

                    if (CheckPermission(DTUG.NM_T_165_VitalSignRemote_Advanced, 0) > 0 || CheckPermission(DTUG.NM_T_235_Sleep, 0) > 0)
                        navList.Add(new DTDONavItem() { NavPageClassType = typeof(DTFrAlertList), NavSubPage = "", ParamsString = "OnItemSelectMode=3&PatientID=" + PatientID, Name = GetText("Alerts"), Code = "Alerts", IconFA4 = DSIconFA4Icon.ExclamationTriangle });
                }

                if (GetAppSettingInt("SportClient") > 0 || GetAppSettingInt("SleepClient") > 0 || GetAppSettingInt("VitalityClient") > 0)
                {
                    // The History permission gates the Reports tile and the four web-view tiles
                    // nested under it; those four also need the fitness or the nutrition tools
                    // permission, and they are added together or not at all.
                    if (CheckPermission(DTUG.VT_47_History, 0) > 0)
                    {
                        navList.Add(new DTDONavItem() { NavPageClassType = typeof(DTFrHistoryReport), NavSubPage = "", ParamsString = "PatientID=" + PatientID, Name = GetText("Reports"), Code = "f_report_history", IconFA4 = DSIconFA4Icon.LineChart });

                        if (CheckPermission(DTUG.F_71_FitnessTools, 0) > 0 || CheckPermission(DTUG.F_72_NutritionTools, 0) > 0)
                        {
                            navList.Add(new DTDONavItem() { NavPageClassType = typeof(DTFrWebView), NavSubPage = "f_fit_workout_log", ParamsString = "pid=" + PatientID + "&" + redirectParams, Name = GetText("Workout Log"), Code = "f_fit_workout_log", IconFA4 = DSIconFA4Icon.FutbolO });

                            navList.Add(new DTDONavItem() { NavPageClassType = typeof(DTFrWebView), NavSubPage = "f_fit_food_log", ParamsString = "pid=" + PatientID + "&" + redirectParams, Name = GetText("Nutrition Log"), Code = "f_fit_food_log", IconFA4 = DSIconFA4Icon.Cutlery });

                            navList.Add(new DTDONavItem() { NavPageClassType = typeof(DTFrWebView), NavSubPage = "f_fit_measure_log", ParamsString = "pid=" + PatientID + "&" + redirectParams, Name = GetText("Body Tracker"), Code = "f_fit_measure_log", IconFA4 = DSIconFA4Icon.CalendarPlusO });

                            navList.Add(new DTDONavItem() { NavPageClassType = typeof(DTFrWebView), NavSubPage = "f_fit_goal", ParamsString = "pid=" + PatientID + "&" + redirectParams, Name = GetText("Goals"), Code = "f_fit_goal", IconFA4 = DSIconFA4Icon.Crosshairs });
                        }
                    }
                }
            }

            if (navList == null || navList.Count <= 0)
                return null;

            // Each tile gets a stock colour by its position, so the same permission set always
            // produces the same colour order; every tile uses navigation type 3.
            int colorIndex = 0;
            for(int i=0; i < navList.Count; i++)
            {
                DTDONavItem doNav = navList[i];

                doNav.BackgroundColor = DTUIHelper.GetStockColor(colorIndex++, 2);

                doNav.NavigationType = 3;
            }

            return navList;
        }

        /// <summary>
        /// Runs only for a positive PatientID and opens the edit dialog modally in editable mode,
        /// whatever this page's ReadOnly value is.
        /// </summary>
        private async void bEdit_Clicked(object sender, EventArgs e)
        {
            if (PatientID > 0)
            {
                DSHashtable ht = new DSHashtable();
                ht["PatientID"] = PatientID;
                ht["ReadOnly"] = 0;

                DTFrPatientEdit frame = new DTFrPatientEdit();
                frame.SetParams(ht);

                DSDialogBoxResult result = await frame.ShowModalAsync(this, null, null, true, false, true);
                // On OK in cloud mode, PatientObj is cleared so DoRefreshing fetches the saved
                // patient again; outside cloud mode the refresh re-renders the object already in
                // memory.
                if (result == DSDialogBoxResult.OK)
                {
                    if (PatientID > 0 && GetAppSettingInt("Cloud") > 0)
                        PatientObj = null;

                    await DoRefreshing();
                }

                // The dialog frame is disposed after it closes, whatever result it returned.
                if (frame != null)
                   frame.Dispose();
            }
        }

        private async void Dashboard_ItemTapped(object sender, EventArgs e)
        {
            // Ignores taps that leave no selection or select something other than a navigation
            // item; DTUIHelper opens the selected tile's target page.
            if (pDashboard.SelectedItem == null)
                return;
            if (!(pDashboard.SelectedItem is DTDONavItem))
                return;

            DTDONavItem doNav = (DTDONavItem)pDashboard.SelectedItem; 
            await DTUIHelper.OpenNavItem(this, doNav);

        }
    }
}
