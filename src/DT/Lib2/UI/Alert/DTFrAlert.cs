/*
 * Shows a single alert in a web view: setting AlertID to a positive value points the inherited
 * UrlPage at the alert view page with an id query, and any other value clears both. SetParams
 * takes the ID from the navigation parameters, so the parameters decide which alert page the view
 * loads.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.DO;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.ListEx;
using GALRALIX.Lib.Events;
using GALRALIX.Lib.UI;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;
using Xamarin.FormsPro.Gauge;

namespace GALRALIX.DT.Lib2.UI.Alert
{
    public class DTFrAlert : DTFrWebView
    {
        private long alertID = 0;
        public long AlertID
        {
            get { return alertID; }
            set 
            { 
                // Example: AlertID = 42 gives UrlPage "u_alert_view" and UrlParams "id=42", while
                // zero or a negative ID leaves no page to load.
                alertID = value;
                if (alertID > 0)
                {
                    this.UrlPage = "u_alert_view";
                    this.UrlParams = "id=" + alertID;
                }
                else
                {
                    this.UrlPage = null;
                    this.UrlParams = null;
                }
            }
        }


        public DTFrAlert(IDSContext context)
            : base(context)
        {
            InitializeComponent1();
        }

        public DTFrAlert()
        {
            InitializeComponent1();
        }

        protected void InitializeComponent1()
        {
        }

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
        }


        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);

            if (ht != null)
            {
                // AlertID changes only when the key is present, so a missing key keeps the current
                // alert and its URL.
                if (GetParam("AlertID") != null)
                {
                    this.AlertID = GetParamInt64("AlertID", 0);
                }
            }
        }


    }
}
