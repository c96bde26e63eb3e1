/*
 * Shows a transfer screen: it sets the localized title and Cancel caption, wires the Cancel button
 * and sets BlockBackButton to 2 at construction and again after loading. Callers step the progress
 * bar one percent at a time, and it wraps back to empty; they also set a status line from an
 * optional label and value.
 */
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.DB.Collect;
using GALRALIX.DT.Lib2.UI.Collect.Main;
using GALRALIX.DT.Lib2.UI.Main;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Collect
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DTFrTransfer : DTFrTransferMain
    {
        #region Constructor..
        /// <summary>
        /// Constructor
        /// </summary>
        public DTFrTransfer():base()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because bCancel only exists once the XAML has
            // loaded.
            InitializeComponent1();
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        private void InitializeComponent1()
        {
            this.Text = GetText("Transfer Process");
            this.bCancel.Text = GetText("Cancel");
            bCancel.Clicked += bCancel_Click1;
            BlockBackButton = 2;
        }
        #endregion

        #region handles..
        //---------------------------------------------------------------------
        public override async ValueTask OnLoad(EventArgs e)
        {
            await base.OnLoad(e);
            // Set again after base.OnLoad, so the value holds once the base load has finished.
            BlockBackButton = 2;
        }
        public override async Task UpdateProcessBar()
        {
            // Wraps instead of filling: at 0.99, 0.99*100+1 = 100, so the bar resets to 0.
            if (progressBar.Progress * 100 + 1 >= 100)
            {
                progressBar.Progress = 0;
                return;
            }

            // Adds one percent, e.g. 0.42 becomes 0.43.
            progressBar.Progress = (progressBar.Progress * 100 + 1) / 100;
        }
        public override void SetLabelStatus(long iValue,string sValue, string label=null)
        {
            // iValue is not used. Label "Sent" with value "3 of 10" gives "Sent: 3 of 10"; both
            // null gives an empty label.
            String sLabel = "";
            if (label != null)
            {
                sLabel = sLabel + label + ": ";
            }
            if (sValue != null)
            {
                sLabel = sLabel + sValue;
            }
            lStatus.Text = sLabel;
        }
        #endregion
    }
}
