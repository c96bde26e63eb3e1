/*
 * Shows a measurement report whose layout comes from a XAML file named by SubPage. Parameters set
 * the measurement ID, test type, sub-page and title. On the first start, or on every start when
 * IgnoreIsLoadedOnStart is set, DoRefreshing loads the measurement object if the Cloud setting is
 * on. Only if that step succeeds does LoadUI load the layout into the view. Both steps are
 * virtual, so subclasses can change them while OnStart keeps their order.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.Common;

namespace GALRALIX.DT.Lib2.UI.Measurement
{
    public class DTReportView : DTViewBase
    {
        public long                 MeasurementID { get; set; }
        public int                  TestType { get; set; }
        // SubPage - gets added to "Layout/%SubPage%.xaml" to get XAML page
        public string               SubPage { get; set; }
        /// <summary>
        /// Loaded by DoRefreshing when null; when set beforehand, MeasurementID is taken from its
        /// DBID instead. It is cleared on dispose.
        /// </summary>
        public IDTMeasurement       MeasurementObj { get; set; }

        public DTReportView(IDSContext context) : base(context)
        {
            this.InitializeComponent1();
        }
        public DTReportView(): base()
        {
            this.InitializeComponent1();
        }
        protected override void Dispose(bool disposing)
        {
            this.MeasurementObj = null;
            base.Dispose(disposing);
        }
        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
            if (ht != null)
            {
                // Each value is overwritten only when its parameter is present, so repeated calls
                // keep earlier values for missing keys.
                if (this.GetParam("IgnoreIsLoadedOnStart") != null)
                {
                    this.IgnoreIsLoadedOnStart = DSConvert.ToBool(this.GetParam("IgnoreIsLoadedOnStart"));
                }
                if (this.GetParam("MeasurementID") != null)
                {
                    this.MeasurementID = this.GetParamInt64("MeasurementID", 0);
                }
                if (this.GetParam("TestType") != null)
                {
                    this.TestType = this.GetParamInt("TestType", 0);
                }
                if (this.GetParam("SubPage") != null)
                {
                    this.SubPage = this.GetParamStr("SubPage");
                }
                if (this.GetParam("Title") != null)
                {
                    this.Title = this.GetParamStr("Title");
                }
            }
        }
        
        public void InitializeComponent1()
        {
        }

        public override async ValueTask OnStart(EventArgs e)
        {            
            await base.OnStart(e);
            if (this.IsViewLoaded < 2 || this.IgnoreIsLoadedOnStart)
            {
                // A negative result skips LoadUI and leaves IsViewLoaded unchanged, so a later
                // start tries again.
                if (await this.DoRefreshing() < 0)
                {
                    return;
                }
                await this.LoadUI();
                this.IsViewLoaded = 2;
            }
        }

        protected virtual async Task<int> DoRefreshing()
        {
            // Without the Cloud setting, or with no object and an ID of 0 or less, nothing is
            // fetched and 1 is returned, so the layout still loads.
            if (this.GetAppSettingInt("Cloud") > 0)
            {
                if (this.MeasurementObj == null)
                {
                    if (this.MeasurementID > 0)
                    {
                        await this.SetProgressBar1(true, true, true);
                        this.MeasurementObj = await this.GetPatientContext().GetMeasurementObj(this.MeasurementID);
                        await this.SetProgressBar1(true, false, true);
                        // A view destroyed during the fetch returns -1 without showing any
                        // message.
                        if (this.IsDestroyed)
                        {
                            return -1;
                        }
                        // A null object or any error on the patient context counts as failure. An
                        // error with string E and code 5 shows "E (5)"; with no error object, the
                        // localized "Error" text is shown. The view then closes and returns -1.
                        if (this.MeasurementObj == null || this.GetPatientContext()?.Error != null)
                        {
                            var err = this.GetPatientContext()?.Error;
                            String title = this.GetText("Error");
                            String s = err != null ? err.ErrorString + " (" + err.Error.ToString() + ")" : title;
                            await DSMessageBox.Show(this, s, title, DSDialogBoxButtons.OK);
                            await this.Close();
                            return -1;
                        }                        
                    }
                }
                else
                {
                    // The ID is synced from the supplied object's DBID, with 0 as the fallback
                    // passed to ToInt64.
                    this.MeasurementID = ToInt64(this.MeasurementObj.DBID, 0);
                }
            }
            return 1;
        }
        protected virtual async Task<int> LoadUI()
        {
            // A null or empty SubPage returns -1 with nothing loaded; OnStart ignores this result,
            // so IsViewLoaded still becomes 2. SubPage "ReportA" loads "Layout/ReportA.xaml".
            if ((this.SubPage ?? "") == "")
            {
                return -1;
            }
            await DTView.LoadXamlUIFromFile(this, "", "Layout/"+this.SubPage+".xaml", null);
            return 1;
        }
    }
}
