/*
 * Lists patients and handles the choice of one. DTFrPatientList shows rows using a
 * DTFrPatientListItem cell template, and SetParams stores the organisation, keyword and date
 * filters. OnStart runs DoRefreshing on the first full start or when IgnoreIsLoadedOnStart is set.
 * In cloud mode, DoRefreshing fetches the patients from the online data access and turns each one
 * into a DTFrDOPatientListItem row holding display text, image, selection flag and the patient
 * object. OnItemTapped marks the tapped row, updates the shared patient context, and then either
 * closes the list or opens a measurement, alert or patient view, depending on OnItemSelectMode and
 * DetailViewType.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Data;
using GALRALIX.Lib.Data.DM;
using GALRALIX.Lib.Data.DO;
using GALRALIX.Lib.Data.UI;

using GALRALIX.DT.Lib1.DO.Alert;
using GALRALIX.DT.Lib1.DO.Measurement;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.UI.Alert;
using GALRALIX.DT.Lib2.UI.Open;

namespace GALRALIX.DT.Lib2.UI.Patient
{
    //==========
    // DTFrDOPatientPropertyItem
    //==========
    public class DTFrDOPatientPropertyItem
    {
        //---------
        public long ID { get; set; }
        public DSIconFA4Icon IconFA4 { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    //============
    // DTFrPatientList
    //============
    public class DTFrPatientList : DTFrListBase1
    {
        //----------
        public long OrganisationID { get; set; }
        public string SearchKeywords { get; set; }
        public DSDateTime DateFrom { get; set; }
        public DSDateTime DateTo { get; set; }
        

        /// <summary>
        /// Rebuilt on each cloud refresh and used as ItemsSource. OnItemTapped uses it to clear the
        /// other selections and to count rows for SelectIfSingleItem.
        /// </summary>
        public IList<DTFrDOPatientListItem> DataList { get; set; }

        //==========
        // DTFrPatientList
        //==========
        public DTFrPatientList(IDSContext context) : base(context)
        {
        }

        //==========
        // DTFrPatientList
        //==========
        public DTFrPatientList() : base()
        {
        }

        //==========
        // Dispose
        //==========
        protected override void Dispose(bool disposing)
        {
            DataList = null;

            base.Dispose(disposing);
        }

        //==========
        // InitializeComponent1
        //==========
        public override void InitializeComponent1()
        {
            base.InitializeComponent1();

            Title = GetText("Patients");

            // Each row is a ViewCell wrapping a new DTFrPatientListItem, shown at a fixed height
            // of 80.
            ItemTemplate = new DataTemplate(() =>
            {
                var frame = new DTFrPatientListItem();

                return new ViewCell { View = frame };
            });

            ListView.RowHeight = 80;
        }

        //==========
        // OnStart
        //==========
        public async override ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);

            // The list is loaded once; later starts reload only when IgnoreIsLoadedOnStart is set.
            if (IsViewLoaded < 2 || IgnoreIsLoadedOnStart)
            {
                await DoRefreshing();

                IsViewLoaded = 2;
            }
        }

        //==========
        // SetParams
        //==========
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);

            if (ht != null)
            {
                if (GetParam("OrganisationID") != null)
                {
                    // Each filter is changed only when its key is present, so missing keys keep
                    // the earlier values.
                    OrganisationID = GetParamInt64("OrganisationID", 0);
                }

                if (GetParam("SearchKeywords") != null)
                {
                    SearchKeywords = GetParamStr("SearchKeywords");
                }

                //----------
                if (GetParam("DateFrom") != null)
                {
                    DateFrom = GetParamDateTime("DateFrom");
                }

                if (GetParam("DateTo") != null)
                {
                    DateTo = GetParamDateTime("DateTo");
                }
            }
        }

        //==========
        // DoRefreshing
        //==========
        protected async override Task<int> DoRefreshing()
        {
            //----------
            if (GetAppSettingInt("Cloud") > 0)
            {
                //----------
                if (SelectedID <= 0)
                {
                    // When nothing is selected yet, the current patient in the context is
                    // preselected, so its row is highlighted after loading.
                    SelectedID = GetPatientContext().PatientID;
                }

                ListView.IsRefreshing = true;

                //----------
                await SetProgressBar1(true, true, true, -1, -1);

                var dataAccess = GetAppContext().GetOnlineDataAccess();

                var list =
                    await DSAsyncHelper.RunSyncNewThreadAsync<DSArrayList<DTDBPatient>>(async () =>
                {
                    DSArrayList<DTDBPatient> patients = null;
                    
                    // Both branches make the same request, so DateFrom does not change it. The
                    // request passes OrganisationID and SearchKeywords, a limit of 400 and the
                    // order "name".
                    if (DateFrom?.Year > 2000)
                    {
                        patients = await dataAccess.GetPatients(0, 1, 0, 1, 0, OrganisationID, 0, 0, 0, 0, SearchKeywords, 400, "name");
                    }
                    else
                    {
                        patients = await dataAccess.GetPatients(0, 1, 0, 1, 0, OrganisationID, 0, 0, 0, 0, SearchKeywords, 400, "name");
                    }

                    return patients;
                });

                await SetProgressBar1(true, false, true, -1, -1);

                // The view may have been closed while the request was running, so the method stops
                // here before it uses the list view.
                if (ListView == null || IsDestroyed)
                {
                    return -1;
                }

                ListView.IsRefreshing = false;

                //----------
                if (list == null || dataAccess.Error > 0)
                {
                    // A null list or a nonzero Error shows the message with its code and returns
                    // -1, leaving the previous rows in place.
                    string str = dataAccess.ErrorString + " (" + dataAccess.Error + ")";
                    string capt = GetText("Error");
                    await DSMessageBox.Show(this, str, capt, DSDialogBoxButtons.OK);

                    return -1;
                }

                //----------
                DataList = new List<DTFrDOPatientListItem>();

                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Null entries are skipped, so the row count can be less than the number
                        // of patients returned.
                        if (list[i] == null)
                        {
                            continue;
                        }

                        if (list[i] == null)
                        {
                            continue;
                        }

                        var item = (DTDBPatient)list[i];

                        DTFrDOPatientListItem dataItem = new DTFrDOPatientListItem();

                        dataItem.ID = item.ID;
                        dataItem.IconFA4 = DSIconFA4Icon.User;

                        // The name is built from the parts that are present, with the room in
                        // brackets. For example, first "A", no middle name, last "C" and room "12"
                        // gives "A C (12)".
                        dataItem.Name = item.FirstName;

                        if ((item.MiddleName ?? "") != "")
                        {
                            dataItem.Name += " " + item.MiddleName;
                        }

                        if ((item.LastName ?? "") != "")
                        {
                            dataItem.Name += " " + item.LastName;
                        }

                        if ((item.Room ?? "") != "")
                        {
                            dataItem.Name += " (" + item.Room + ")";
                        }

                        dataItem.Description = "";

                        // Sex 1 and 2 give Male and Female, and any other value adds nothing. Age
                        // is appended only when above zero. For example, a male aged 40 gives
                        // "Male, Age: 40".
                        if (item.Sex == 1)
                        {
                            dataItem.Description += GetText("Male");
                        }

                        if (item.Sex == 2)
                        {
                            dataItem.Description += GetText("Female");
                        }

                        if (item.Age > 0)
                        {
                            dataItem.Description += ", " + GetText("Age") + ": " + item.Age;
                        }

                        // Rows start with the embedded nophoto.png and switch to the patient's
                        // image when one is present.
                        dataItem.Image = DSEmbeddedResource.GetImagePath(1, "nophoto.png", null);

                        if ((item.Image ?? "") != "")
                        {
                            dataItem.Image = item.Image;
                        }

                        dataItem.Selected = false;

                        // Only the row whose ID matches SelectedID is marked as selected.
                        if (SelectedID == dataItem.ID)
                        {
                            dataItem.Selected = true;
                        }

                        dataItem.PatientObj = item;

                        DataList.Add(dataItem);
                    }

                    // The rows are shown only after the whole list has been built.
                    ItemsSource = DataList;
                }
            }
            else
            {
                // Without the cloud setting, loading is left to GetDTUtils().GetPatientList, and
                // DataList is not rebuilt here.
                await GetDTUtils().GetPatientList(null);
            }

            return 1;
        }

        //==========
        // OnItemTapped
        //==========
        protected async override Task OnItemTapped(object sender, EventArgs e)
        {
            //----------
            if (CheckLastTaped())
            {
                // Taps for which CheckLastTaped returns true are ignored.
                return;
            }

            //----------
            ListView list = sender as ListView;

            // The tapped item is read from the ListView that raised the event.
            SelectedItem = list.SelectedItem;

            if (SelectedItem != null)
            {
                if (SelectedItem is DTFrDOPatientListItem)
                {
                    DTFrDOPatientListItem item = (DTFrDOPatientListItem)SelectedItem;

                    // Listeners are notified with the ID and patient object before the selection
                    // and context are updated.
                    OnItemClicked(new DTItemClickedEventArgs(item.ID, item.PatientObj));

                    //----------
                    SelectedID = item.ID;

                    // All selection flags are cleared before the tapped row is set, so one row at
                    // most is marked as selected.
                    for (int i = 0; i < DataList.Count; i++)
                    {
                        if (DataList[i] != null)
                        {
                            DataList[i].Selected = false;
                        }
                    }

                    item.Selected = true;


                    // The context is reset only when a different patient is chosen, so tapping the
                    // current patient keeps its context.
                    if (GetPatientContext().PatientID != SelectedID)
                    {
                        GetPatientContext().Clear();
                        GetPatientContext().PatientID = SelectedID;
                    }

                    //----------
                    if (OnItemSelectMode == 2)
                    {
                        // Mode 2 acts as a picker: the list closes with OK, and the choice remains
                        // in SelectedID and the patient context.
                        DialogResult = DSDialogBoxResult.OK;

                        await Close();
                    }
                    else if (OnItemSelectMode == 3 || OnItemSelectMode == 4)
                    {
                        // The detail view receives the chosen PatientID and always runs in mode 3.
                        DSHashtable options = new DSHashtable();

                        options["PatientID"] = SelectedID;
                        options["OnItemSelectMode"] = 3;

                        DTViewBase frame;

                        // DetailViewType 2 opens measurements and 3 opens alerts. Any other value
                        // opens the patient view.
                        if (DetailViewType == 2)
                        {
                            frame = new DTFrMeasurementList();
                        }
                        else if (DetailViewType == 3)
                        {
                            frame = new DTFrAlertList();
                        }
                        else
                        {
                            frame = new DTFrPatient();
                        }

                        frame.SetParams(options);

                        if (OnItemSelectMode == 4)
                        {
                            // Mode 4 waits for the modal detail view to finish, then disposes it.
                            var res = await frame.ShowModalAsync(this, null, null, true, false, true);

                            if (frame != null)
                            {
                                frame.Dispose();
                            }

                            // If the list was opened to pass through a single patient, it closes
                            // with the detail view's result.
                            if (SelectIfSingleItem && DataList.Count == 1)
                            {
                                DialogResult = res;

                                await Close();
                            }
                        }
                        else
                        {
                            // Mode 3 opens the detail view without waiting and turns off the
                            // single-item shortcut for this list.
                            SelectIfSingleItem = false;

                            await frame.Show(this);
                        }
                    }
                }
            }
        }
    }

    //==========
    // DTFrDOPatientListItem
    //==========
    public class DTFrDOPatientListItem
    {
        //---------
        public long ID { get; set; }
        public DSIconFA4Icon IconFA4 { get; set; }
        /// <summary>
        /// Holds either the patient's image or the embedded fallback path set during refresh.
        /// </summary>
        public string Image { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        //---------
        public bool Selected { get; set; }

        //---------
        public DT.Lib1.DO.IDTPatient PatientObj { get; set; }
    }
}
