/*
 * Shows a patient's history report in the inherited web view. Setting a positive patient ID points
 * the page name and query string at the report, and any other value clears both. SetParams can
 * supply the ID from the "PatientID" parameter.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.UI.Measurement;
using GALRALIX.DT.Lib1.Common;
using GALRALIX.DT.Lib2.UI.Measurement;

namespace GALRALIX.DT.Lib2.UI.HistoryReport
{
    public class DTFrHistoryReport : DTFrWebView
    {
        #region Fields

        private Int64                                   patientID;
        #endregion

        #region Properties

        public Int64 PatientID
        {
            get
            {
                return this.patientID;
            }
            set
            {
                this.patientID = value;
                // Only IDs above zero build a target; for example, 42 gives UrlParams
                // "type=2&pid=42". Zero or a negative value clears both so no report page is
                // targeted.
                if (this.patientID > 0)
                {
                    this.UrlPage = "f_report_history";
                    this.UrlParams = "type=2&pid=" + this.patientID;
                }
                else
                {
                    this.UrlPage = null;
                    this.UrlParams = null;
                }
            }
        }
        #endregion

        public DTFrHistoryReport(IDSContext context) : base(context)
        {
            this.InitializeComponent1();
        }
        public DTFrHistoryReport() : base()
        {
            this.InitializeComponent1();
        }

        protected void InitializeComponent1()
        {            
        }

        public async override ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
        }

        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
            if (ht != null)
            {
                // The ID only changes when the parameter is present, so a missing key keeps the
                // earlier ID and URL; 0 is the default passed in, which the setter treats as no
                // patient.
                if (this.GetParam("PatientID") != null)
                {
                    this.PatientID = this.GetParamInt64("PatientID", 0);
                }
            }
        }
    }
}
