/*
 * Shows and saves one patient's profile in an editable property grid. SetParams reads PatientID
 * and ReadOnly. OnStart can load the patient from the online data access when the Cloud setting is
 * above zero, then calls SetOptions. SetOptions fills the shared properties dictionary from the
 * patient, converting to pounds, feet and inches when GetUnits() is 1, and builds the grid rows
 * bound to that dictionary. On Save, SaveOptions reads the dictionary back, converts the values to
 * kilograms and centimetres, uploads a DTDBPatient in cloud mode and closes the form with OK.
 */
using System;
using System.Text;
using System.Threading.Tasks;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Data;
using GALRALIX.Lib.Data.DM;
using GALRALIX.Lib.Data.DO;
using GALRALIX.Lib.Data.UI;

using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.DB;

namespace GALRALIX.DT.Lib2.UI.Patient
{
    //========
    // DTFrPatientEdit
    //========
    public partial class DTFrPatientEdit : DTViewBase
    {
        //==========
        public DT.Lib1.DO.IDTPatient PatientObj { get; set; }
        /// <summary>
        /// Used to fetch the patient in cloud mode when above zero. After a successful cloud save
        /// it is replaced with the ID the server returns.
        /// </summary>
        public long PatientID { get; set; }
        /// <summary>
        /// When true, the Save button is hidden, the grid is read-only and SaveOptions returns 1
        /// without changing or closing anything.
        /// </summary>
        public bool ReadOnly { get; set; }

        //----------
        protected DTPropertyGridData properties = new DTPropertyGridData();

        //==========
        // DTFrPatientEdit
        //==========
        public DTFrPatientEdit(IDSContext context) : base(context)
        {
            InitializeComponent();
        }

        //==========
        // DTFrPatientEdit
        //==========
        public DTFrPatientEdit()
        {
            this.InitializeComponent();
        }

        //==========
        // Dispose
        //==========
        protected override void Dispose(bool disposing)
        {
            // Drops the references to the patient and the grid data before the base class disposes
            // the view.
            PatientObj = null;

            properties = null;

            base.Dispose(disposing);
        }

        //==========
        // SetParams
        //==========
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);

            if (ht != null)
            {
                // Each value is overwritten only when its key is present, so a missing key keeps
                // the current value.
                if (GetParam("PatientID") != null)
                {
                    PatientID = GetParamInt64("PatientID", 0);
                }

                if (GetParam("ReadOnly") != null)
                {
                    // The flag arrives as an integer, defaulting to 0, and is converted with
                    // DSConvert.ToBool.
                    ReadOnly = DSConvert.ToBool(GetParamInt("ReadOnly", 0));
                }
            }
        }

        //==========
        // OnStart
        //==========
        public async override ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);

            Title = GetText("Profile");


            // The form is built on the first full start, or again whenever no patient object is
            // set. After it is built, IsViewLoaded is set to 2 so later starts skip this block.
            if (IsViewLoaded < 2 || PatientObj == null)
            {
                //----------
                if (GetAppSettingInt("Cloud") > 0 && PatientObj == null && PatientID > 0)
                {
                    //----------
                    await SetProgressBar1(true, true, true, -1, -1);

                    // The request runs on a separate thread through RunSyncNewThreadAsync.
                    // PatientID is cast to int for GetPatient, and the arguments 1 and 2 are
                    // passed unchanged.
                    var dataAccess = GetAppContext().GetOnlineDataAccess();

                    PatientObj =
                        await DSAsyncHelper.RunSyncNewThreadAsync<DTDBPatient>(async () =>
                    {
                        return await dataAccess.GetPatient(1, 2, (int)PatientID);
                    });

                    await SetProgressBar1(true, false, true, -1, -1);

                    // The view may have been destroyed while the request was running, so the
                    // method stops here before it touches any controls.
                    if (IsDestroyed)
                    {
                        return;
                    }

                    // A null result or a nonzero Error shows the error text with its code in
                    // brackets, then closes the form, because there is no patient to edit.
                    if (PatientObj == null || dataAccess.Error > 0)
                    {
                        string str = dataAccess.ErrorString + " (" + dataAccess.Error + ")";
                        string capt = GetText("Error");
                        await DSMessageBox.Show(this, str, capt, DSDialogBoxButtons.OK);

                        await Close();

                        return;
                    }
                }

                //----------
                bOK.Text = GetText("Save");
                // The handler is detached first, so a rebuild on a later start does not attach it
                // twice.
                bOK.Clicked -= bOK_Clicked;
                bOK.Clicked += bOK_Clicked;

                // In read-only mode there is no way to save, because this button is the only place
                // SaveOptions is called from.
                bOK.Visible = !ReadOnly;

                // Rebuilds the grid rows and the properties dictionary from the current
                // PatientObj.
                await SetOptions();

                IsViewLoaded = 2;
            }
        }

        //==========
        // bOK_Clicked
        //==========
        private async void bOK_Clicked(object sender, EventArgs e)
        {
            // The handler is async void, so the result of SaveOptions (1 or -1) is discarded. A
            // failure only shows its message box and leaves the form open.
            await SaveOptions();
        }

        //==========
        // SetOptions
        //==========
        public virtual async Task<int> SetOptions()
        {
            //----------
            properties = new DTPropertyGridData();

            //----------
            if (PatientObj != null)
            {
                //----------
                properties["FirstName"] = PatientObj.FirstName;
                // Names, birth day and sex are copied as they are. Weight and height are
                // normalised below.
                properties["MiddleName"] = PatientObj.MiddleName;
                properties["LastName"] = PatientObj.LastName;
                properties["BirthDay"] = PatientObj.BirthDay;
                properties["Sex"] = PatientObj.Sex;

                // A value of zero or less is stored as 0, so the grid never shows a negative. A
                // positive value is rounded with Math.Round, which rounds halves to even: 72.5
                // becomes 72.
                if (PatientObj.Weight > 0)
                {
                    properties["Weight"] = Math.Round(PatientObj.Weight);
                }
                else
                {
                    properties["Weight"] = 0;
                }

                if (PatientObj.Height > 0)
                {
                    properties["Height"] = Math.Round(PatientObj.Height);
                }
                else
                {
                    properties["Height"] = 0;
                }

                // In imperial units the metric values set above are replaced with strings. For
                // example, 70 kg times 2.20462262 is 154.32, shown as "154".
                if (GetUnits() == 1)
                {
                    if (PatientObj.Weight > 0)
                    {
                        properties["Weight"] = ((int)Math.Round(PatientObj.Weight * 2.20462262)).ToString();
                    }

                    if (PatientObj.Height > 0)
                    {
                        // Feet are the truncated whole number of 30.48 cm steps. The leftover
                        // centimetres are divided by 2.54 and rounded to give inches. For example,
                        // 180 cm gives 180 / 30.48 = 5.9, so 5 ft. The remainder is 180 - 152.4 =
                        // 27.6 cm, and 27.6 / 2.54 = 10.87, so 11 in.
                        properties["Height"] = ((int)(PatientObj.Height / 30.48)).ToString();
                        properties["Height1"] = ((int)Math.Round((PatientObj.Height - (int)(PatientObj.Height / 30.48) * 30.48) / 2.54)).ToString();
                    }
                }

                //----------
                if (PatientObj is DTDBPatient)
                {
                    // Only a DTDBPatient supplies an image. TrainingLevel comes from whichever of
                    // the two known types the patient is.
                    properties["Image"] = ((DTDBPatient)PatientObj).Image;
                    properties["TrainingLevel"] = ((DTDBPatient)PatientObj).TrainingLevel;
                }
                else if (PatientObj is DT.Lib1.DO.Signal.DTPatientInfo)
                {
                    properties["TrainingLevel"] = ((DT.Lib1.DO.Signal.DTPatientInfo)PatientObj).traininglevel;
                }

                //----------
                if ((properties["Image"]?.ToString() ?? "") == "")
                {
                    // A missing or empty image falls back to the embedded nophoto.png, so the
                    // header row always has a picture.
                    properties["Image"] = DSEmbeddedResource.GetImagePath(1, "nophoto.png", null);
                }
            }
            else
            {
                //----------
                properties["FirstName"] = "";
                // A new patient starts with blank fields. Height1 exists only in imperial mode,
                // matching the extra inches row added below.
                properties["MiddleName"] = null;
                properties["LastName"] = "";
                properties["BirthDay"] = null;
                properties["Sex"] = 0;
                properties["Weight"] = 0;
                properties["Height"] = 0;

                if (GetUnits() == 1)
                {
                    properties["Height1"] = 0;
                }

                properties["TrainingLevel"] = 0;
            }

            //----------
            if (PatientObj != null)
            {
                // The header row with the picture and full name is added only for an existing
                // patient.
                properties.Properties.Add(new DTPropertyGridSpec(PatientObj.FirstName + " " + PatientObj.LastName, typeof(string), GetText("Profile"), GetText(""), "", "Image", true, "Image", null, null, null));
            }

            properties.Properties.Add(new DTPropertyGridSpec(GetText("First Name"), typeof(string), GetText("Profile"), GetText(""), "", "FirstName", false, "EditBox", null, null, null));
            properties.Properties.Add(new DTPropertyGridSpec(GetText("Last Name"), typeof(string), GetText("Profile"), GetText(""), "", "LastName", false, "EditBox", null, null, null));
            properties.Properties.Add(new DTPropertyGridSpec(GetText("Birth Date"), typeof(DSDateTime), GetText("Profile"), GetText(""), null, "BirthDay", false, "DatePicker", null, null, null));

            DSHashtable attrs = new DSHashtable();

            // The keys 1 and 2 are the stored Sex values. The patient list uses the same codes to
            // print Male or Female.
            attrs[1] = GetText("Male");
            attrs[2] = GetText("Female");

            properties.Properties.Add(new DTPropertyGridSpec(GetText("Gender"), typeof(int), GetText("Profile"), GetText(""), 1, "Sex", false, "ComboBox", null, attrs, null));

            // Imperial mode splits height into separate feet and inches rows, both bound to string
            // values. Metric mode uses one row each for kg and cm.
            if (GetUnits() == 1)
            {
                properties.Properties.Add(new DTPropertyGridSpec(GetText("Weight") + " (Lbs)", typeof(string), GetText("Profile"), GetText(""), "", "Weight", false, "EditBox", null, null, null));
                properties.Properties.Add(new DTPropertyGridSpec(GetText("Height") + " (ft)", typeof(string), GetText("Profile"), GetText(""), "", "Height", false, "EditBox", null, null, null));
                properties.Properties.Add(new DTPropertyGridSpec(GetText("Height") + " (in)", typeof(string), GetText("Profile"), GetText(""), "", "Height1", false, "EditBox", null, null, null));
            }
            else
            {
                properties.Properties.Add(new DTPropertyGridSpec(GetText("Weight") + " (kg)", typeof(string), GetText("Profile"), GetText(""), "", "Weight", false, "EditBox", null, null, null));
                properties.Properties.Add(new DTPropertyGridSpec(GetText("Height") + " (cm)", typeof(string), GetText("Profile"), GetText(""), "", "Height", false, "EditBox", null, null, null));
            }

            //----------
            attrs = new DSHashtable();
            // The training level keys run from 2 to 7. The combo box maps each key to its label
            // and description.
            attrs[2] = GetText("Sedentary") + " - " + GetText("Little or no exercise and desk job");
            attrs[3] = GetText("Lightly Active") + " - " + GetText("Light exercise or sports 1-2 days a week");
            attrs[4] = GetText("Intermediate") + " - " + GetText("Moderate exercise or sports 2-3 days a week");
            attrs[5] = GetText("Advanced") + " - " + GetText("Hard exercise or sports 3-4 days a week");
            attrs[6] = GetText("Superior") + " - " + GetText("Hard daily exercise or sports and physical job");
            attrs[7] = GetText("Advanced Superior") + " - " + GetText("Very hard daily exercise or sports and physical job");

            properties.Properties.Add(new DTPropertyGridSpec(GetText("Training Level"), typeof(int), GetText("Profile"), GetText(""), 1, "TrainingLevel", false, "ComboBox", null, attrs, null));

            //----------
            pgProperties.ShowCategory = false;
            // The rows stay in the order they were added, and no category headers are shown.
            pgProperties.Sorting = false;

            pgProperties.ReadOnly = ReadOnly;
            // Binding the dictionary here is what SaveOptions later reads back, so this must run
            // before any save.
            pgProperties.Items = properties;

            //----------
            return 1;
        }

        //==========
        // SaveOptions
        //==========
        public virtual async Task<int> SaveOptions()
        {
            //----------
            if (ReadOnly)
            {
                // Read-only mode returns success without touching the patient or closing the form.
                return 1;
            }

            //----------
            if (PatientObj == null)
            {
                //----------
                if (GetAppSettingInt("Cloud") > 0)
                {
                    // The type of a new patient depends on the Cloud setting. Only a DTDBPatient
                    // is uploaded further down.
                    PatientObj = new DTDBPatient();
                }
                else
                {
                    PatientObj = new DT.Lib1.DO.Signal.DTPatientInfo();
                }
            }

            //----------
            pgProperties.GetItems();

            // The values are read from properties after pgProperties.GetItems() is called. Each
            // field is assigned only when its entry is non-null, so a null entry keeps the
            // patient's existing value.
            if (properties["FirstName"] != null)
            {
                PatientObj.FirstName = DSConvert.GetString(properties["FirstName"]);
            }

            if (properties["MiddleName"] != null)
            {
                PatientObj.MiddleName = DSConvert.GetString(properties["MiddleName"]);
            }

            if (properties["LastName"] != null)
            {
                PatientObj.LastName = DSConvert.GetString(properties["LastName"]);
            }

            if (properties["BirthDay"] != null)
            {
                PatientObj.BirthDay = DSDateTime.FromObject(properties["BirthDay"]);
            }

            if (properties["Sex"] != null)
            {
                PatientObj.Sex = DSConvert.ToInt(properties["Sex"], 0);
            }

            if (properties["Weight"] != null)
            {
                // In imperial mode the entered pounds are parsed with ToInt (default 0) and
                // divided by the same factor used for display. For example, "154" becomes 154 /
                // 2.20462262 = 69.85 kg.
                if (GetAppContext().Properties.GetUnits() == 1)
                {
                    PatientObj.Weight = ToInt(DSConvert.GetString(properties["Weight"])?.Trim(), 0) / 2.20462262;
                }
                else
                {
                    PatientObj.Weight = ToInt(DSConvert.GetString(properties["Weight"])?.Trim(), 0);
                }
            }

            if (properties["Height"] != null)
            {
                if (GetAppContext().Properties.GetUnits() == 1)
                {
                    // Height is rebuilt from zero by adding feet times 30.48 and inches times
                    // 2.54. Blank fields add nothing. For example, 5 ft 11 in gives 152.4 + 27.94
                    // = 180.34 cm.
                    PatientObj.Height = 0;

                    if ((DSConvert.GetString(properties["Height"]) ?? "").Trim() != "")
                    {
                        PatientObj.Height += ToInt(DSConvert.GetString(properties["Height"])?.Trim(), 0) * 30.48;
                    }

                    if ((DSConvert.GetString(properties["Height1"]) ?? "").Trim() != "")
                    {
                        PatientObj.Height += ToInt(DSConvert.GetString(properties["Height1"])?.Trim(), 0) * 2.54;
                    }
                }
                else
                {
                    // In metric mode the centimetres are parsed with ToInt and stored directly.
                    PatientObj.Height = ToInt(DSConvert.GetString(properties["Height"])?.Trim(), 0);
                }
            }

            if (properties["TrainingLevel"] != null)
            {
                // The training level is written to the field of whichever patient type is present.
                if (PatientObj is DTDBPatient)
                {
                    ((DTDBPatient)PatientObj).TrainingLevel = DSConvert.ToInt(properties["TrainingLevel"], 0);
                }
                else if (PatientObj is DT.Lib1.DO.Signal.DTPatientInfo)
                {
                    ((DT.Lib1.DO.Signal.DTPatientInfo)PatientObj).traininglevel = DSConvert.ToInt(properties["TrainingLevel"], 0);
                }
            }

            //----------
            if (GetAppSettingInt("Cloud") > 0)
            {
                // In cloud mode only a DTDBPatient is sent to the server. A DTPatientInfo skips
                // the upload and goes straight to closing.
                if (PatientObj is DTDBPatient)
                {
                    //----------
                    await SetProgressBar1(true, true, true, -1, -1);

                    var dataAccess = GetAppContext().GetOnlineDataAccess();

                    var resFlag =
                        await DSAsyncHelper.RunSyncNewThreadAsync<DTDBPatient>(async () =>
                    {
                        // AddPatient is called for both new and loaded patients, and the returned
                        // patient supplies the ID.
                        return await dataAccess.AddPatient((DTDBPatient)PatientObj);
                    });

                    await SetProgressBar1(true, false, true, -1, -1);

                    //----------
                    if (resFlag == null || dataAccess.Error > 0)
                    {
                        // On failure the error is shown and -1 is returned. The form stays open,
                        // so the user can retry.
                        string str = dataAccess.ErrorString + " (" + dataAccess.Error + ")";
                        string capt = GetText("Error");
                        await DSMessageBox.Show(this, str, capt, DSDialogBoxButtons.OK);

                        return -1;
                    }

                    // The patient context is cleared and pointed at the saved ID, so other views
                    // that read the context see this patient.
                    PatientID = resFlag.ID;

                    GetPatientContext().Clear();
                    GetPatientContext().PatientID = PatientID;
                }
            }

            //----------
            DialogResult = DSDialogBoxResult.OK;
            // Every non-error path ends here with OK. Without the cloud upload, the patient object
            // is only updated in memory for whoever opened the form.
            await Close();

            //----------
            return 1;
        }
    }
}
