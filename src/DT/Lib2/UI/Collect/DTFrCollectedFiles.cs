/*
 * Shows a list of measurements and saves the one the user taps. The caller should set the
 * measurements and the collection object through SetMeasurements and SetCollect before the page
 * starts, because OnStart builds DataList from them only on first load. OnItemTapped gets a save
 * object from DTCollectManager and saves the tapped measurement. When the save succeeds and the
 * list holds at most one entry, the page closes with OK.
 */
using System.Collections;
using System.Threading.Tasks;
using System;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.IO;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.UI;
using GALRALIX.DT.Lib2.UI.Open;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.UI.Collect.Save;

namespace GALRALIX.DT.Lib2.UI.Collect
{

    public class DTFrCollectedFiles: DTFrListBase1
    {
        public IList<DTFrDOMeasurementListItem> DataList { get; set; }

        private DSArrayListMeasurement measurements = null;
        private DTCollectBase collect;

        #region Constructors
        public DTFrCollectedFiles(IDSContext context) : base(context)
        {
        }
        public DTFrCollectedFiles() { }

        protected override void Dispose(bool disposing)
        {
            DataList = null;
            measurements = null;
            collect = null;
            base.Dispose(disposing);
        }
        public override void InitializeComponent1()
        {
            base.InitializeComponent1();
            // Mode 4 takes the save-on-tap branch of OnItemTapped (modes 3 and 4 act the same
            // there). Mode 2 only closes the page with OK.
            OnItemSelectMode = 4;
            // With this flag false, the list is built only while IsViewLoaded is below 2. A later
            // OnStart therefore does not re-read the measurements.
            IgnoreIsLoadedOnStart = false;
            Title = GetText("Measurements");
            ItemTemplate = new Xamarin.Forms.DataTemplate(() => {
                DTFrMeasurementListItem gridItem = new DTFrMeasurementListItem();
                return new Xamarin.Forms.ViewCell { View = gridItem };
            });
            ListView.RowHeight = 70;
        }
        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            // Example: on first start IsViewLoaded is below 2, so the list is built and
            // IsViewLoaded becomes 2; later starts skip the rebuild.
            if (IsViewLoaded < 2 || IgnoreIsLoadedOnStart)
            {
                await DoRefreshing();
                IsViewLoaded = 2;
            }
        }
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
        }
        protected override async Task<int> DoRefreshing()
        {
            // Each refresh builds a fresh list. With null measurements the list stays empty and
            // ItemsSource is not replaced, so the previous rows remain shown.
            DataList = new List<DTFrDOMeasurementListItem>();
            if (measurements != null)
            {
                for (int i = 0; i < measurements.Count; i++)
                {
                    if (measurements[i] != null)
                    {
                        DTMeasurement item = measurements[i];
                        DTFrDOMeasurementListItem userListItem = new DTFrDOMeasurementListItem();
                        // ID is the index in measurements, so null entries leave gaps. For
                        // example, [m0, null, m2] yields rows with IDs 0 and 2, and taps refer
                        // back through that index.
                        userListItem.ID = i;
                        userListItem.Name = DT.Lib2.Base.DTDefinitions.G(this.DSC).GetTestName1(item.TestType, item.Test1, 1);
                        userListItem.IconFA4 = GALRALIX.DT.Lib2.Ctrl.DTUIHelper.GetIconFromTestType(item.TestType, item.Test1);
                        userListItem.Description = (string)GetDTUtils().GetDate(item.ResDate, item.DateTimeMode);
                        if(item.patientinfo != null)
                        {
                            // The name is appended when either part is non-empty. With only a
                            // first name, the result is "<date> - <first> " with a trailing space.
                            if((item.patientinfo.FirstName ?? "") != "" || (item.patientinfo.LastName ?? "") != "")
                            {
                                userListItem.Description += " - " + item.patientinfo.FirstName + " " + item.patientinfo.LastName;

                            }
                        }
                        userListItem.Selected = false;
                        // SelectedID keeps the selection mark on the same row after a rebuild.
                        if (this.SelectedID == userListItem.ID)
                        {
                            userListItem.Selected = true;
                        }
                        userListItem.TestType = (int)item.TestType;
                        userListItem.MeasurementObj =item;

                        DataList.Add(userListItem);
                    }
                }
                ItemsSource = DataList;
            }
            return 1;
        }

        protected override async Task OnItemTapped(object sender, EventArgs e)
        {
            // When CheckLastTaped returns true, the tap is dropped before the selection changes.
            if (CheckLastTaped())
            {
                return;
            }
            var myList = sender as Xamarin.Forms.ListView;
            this.SelectedItem = myList.SelectedItem;
            if (this.SelectedItem != null && this.SelectedItem is DTFrDOMeasurementListItem)
            {
                DTFrDOMeasurementListItem item = (DTFrDOMeasurementListItem)this.SelectedItem;
                // ItemClicked is raised before the mode check, so listeners get it in every mode.
                OnItemClicked(new DTItemClickedEventArgs(item.ID, item.MeasurementObj));
                this.SelectedID = item.ID;
                item.Selected = true;

                DTMeasurement measurement = (DTMeasurement)item.MeasurementObj;
                if(this.OnItemSelectMode == 2)
                {
                    this.DialogResult = DSDialogBoxResult.OK;
                    await this.Close();
                }
                else if(this.OnItemSelectMode == 3 || this.OnItemSelectMode == 4)
                {
                    DTSave save = await DTCollectManager.GetDTSave(this, collect, 0, 2);
                    bool savePatientInfo = true;
                    // Patient data is saved unless the measurement already has both lname and
                    // fname filled. These are the lname and fname fields, not the FirstName and
                    // LastName used for the row text.
                    if (measurement != null && measurement.patientinfo != null)
                    {
                        if ((measurement.patientinfo.lname ?? "") != "" && (measurement.patientinfo.fname ?? "") != "")
                        {
                            savePatientInfo = false;
                        }
                    }
                    int res = await save.Save(measurement, collect, savePatientInfo);
                    // A result of 0 or less clears the row's selection mark and keeps the page
                    // open. On success, the page closes only when one entry or none is listed;
                    // otherwise it stays open so the other measurements can be saved.
                    if (res <= 0)
                    {
                        item.Selected = false;
                    }
                    else
                    {
                        if (DataList.Count <= 1)
                        {
                            this.DialogResult = DSDialogBoxResult.OK;
                            await this.Close();
                        }
                    }
                }
            }
        }

        public DTCollectBase Collect => collect;

         /// <summary>
         /// Both setters only store the value and do not refresh the list, so they must run before
         /// the first OnStart.
         /// </summary>
         public async Task SetCollect(DTCollectBase value)
        {
            collect = value;
        }

        public DSArrayListMeasurement Measurements => measurements;

        public async Task SetMeasurements(DSArrayListMeasurement value)
        {
            measurements = value;
        }

        #endregion Constructors

        public IDTMeasurement CurrentMeasurement
        {
            get
            {
                // Returns the measurement of the selected list item; the setter stores the
                // measurement itself, so a value set there is returned as it is.
                if (this.SelectedItem is DTFrDOMeasurementListItem listItem)
                {
                    return listItem.MeasurementObj;
                }
                return this.SelectedItem as IDTMeasurement;
            }
            set
            {
                this.SelectedItem = value;
            }
        }
    }

}
