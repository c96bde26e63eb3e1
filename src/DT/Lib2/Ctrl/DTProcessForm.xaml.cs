/*
 * Progress form: setting STTotal, STText, AutoStop or DisableCancel rebuilds the status label from
 * the GetText("Progress") text plus the text and counts, and steps the progress bar by one
 * percent, wrapping to zero. The bar therefore shows activity, not the ratio of STCurrent to
 * STTotal. Stop, also used by the cancel button, sets an OK dialog result and closes the form,
 * moving the close to the UI thread when called from elsewhere. Back-button blocking is chosen
 * from disableCancel at construction and again on load.
 */
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public partial class DTProcessForm : DTViewBase
    {
        /// <summary>
        /// STCurrent's setter does not refresh the label, so set it before STTotal or STText for
        /// the new count to appear.
        /// </summary>
        protected int stCurrent;
        protected int stTotal;
        protected string stText = "";
        protected bool autoStop = true;
        protected bool disableCancel = true;

        public DTProcessForm()
        {
            InitializeComponent();
            InitializeComponent1();
        }

        public DTProcessForm(IDSContext context) : base(context)
        {
            InitializeComponent();
            InitializeComponent1();
        }


        /// <summary>
        /// Reads disableCancel at construction, so its initial value true gives BlockBackButton 0
        /// here; a later DisableCancel change reaches BlockBackButton only when OnLoad runs.
        /// </summary>
        private void InitializeComponent1()
        {

            Text = GetText("Process");

            bCancel.Text = GetText("Cancel");

            bCancel.Clicked += bCancel_Click1;
            if (disableCancel)
                BlockBackButton = 0;
            else
                BlockBackButton = 2;

        }

        public override async ValueTask OnLoad(System.EventArgs e)
        {
            await base.OnLoad(e);
            if (disableCancel)
                BlockBackButton = 0;
            else
                BlockBackButton = 2;
        }

        /// <summary>
        /// Sets DialogResult to OK before closing, also on the cancel path. Off the UI thread it
        /// queues Close and returns 0 without waiting for it; on the UI thread it awaits Close and
        /// returns 1. An exception from Close is caught, and the direct path still returns 1.
        /// </summary>
        public async Task<int> Stop()
        {
            DialogResult = DSDialogBoxResult.OK;
            try
            {
                if (!GALRALIX.Lib.Utils.DSAsyncHelper.IsUIThread(this))
                {
                    GALRALIX.Lib.Utils.DSAsyncHelper.RunOnUIThread( async () =>
                    {
                        try{  
                        await Close();   
                        }catch{}
                     
                    }, this);
                    return 0;
                }
                else
                    await Close();
            }
            catch
            {
            }

            return 1;
        }


        /// <summary>
        /// Advances by one percent per call and wraps: Progress 0.50 becomes (50 + 1) / 100 = 0.51,
        /// while at 0.999 the step gives 100.9, which is at least 100, so Progress resets to 0 and
        /// the bar never shows full. Does nothing when progressBar is null.
        /// </summary>
        public void UpdateProcessBar()
        {
            if (progressBar == null)
                return;
            if ((progressBar.Progress * 100 + 1) >= 100)
            {
                progressBar.Progress = 0;
                return;
            }
            progressBar.Progress = (progressBar.Progress * 100 + 1) / 100;
        }

        /// <summary>
        /// Example: STText "Copy", STCurrent 3, STTotal 10 gives the Progress text followed by " -
        /// Copy - 3 / 10". With STTotal 0 and STCurrent 5 only " - 5" follows; with both zero no
        /// counts are shown, and null or empty STText adds nothing.
        /// </summary>
        private void STChanged()
        {
            lStatus.Text = GetText("Progress");

            if (STText != null && STText != "")
                lStatus.Text += " - " +  STText;
            if ((STTotal > 0) || (STCurrent > 0))
            {
                lStatus.Text += " - " + STCurrent.ToString();
                if (STTotal > 0)
                    lStatus.Text += " / " + STTotal.ToString();
            }
            UpdateProcessBar();
        }

        

        public virtual async void bCancel_Click1(object sender, System.EventArgs e)
        {
            await bCancel_Click(sender, e);
        }

        /// <summary>
        /// Cancelling goes through Stop, so a cancelled form also ends with DialogResult OK.
        /// </summary>
        public virtual async Task bCancel_Click(object sender, System.EventArgs e)
        {
            await Stop();
        }




        public static async Task Show(IDSUIContext context)
        {
        }
        
        public int STCurrent
        {
            get
            {
                return stCurrent;
            }
            set
            {
                stCurrent = value;
            }
        }

        public int STTotal
        {
            get
            {
                return stTotal;
            }
            set
            {
                stTotal = value;
                STChanged();
            }
        }
        public string STText
        {
            get
            {
                return stText;
            }
            set
            {
                stText = value;
                STChanged();
            }
        }

        /// <summary>
        /// Only stored and redrawn here; nothing else in this class reads it.
        /// </summary>
        public bool AutoStop
        {
            get
            {
                return autoStop;
            }
            set
            {
                autoStop = value;
                STChanged();
            }
        }
        /// <summary>
        /// Shows or hides the cancel button at once, but BlockBackButton is recomputed only in
        /// OnLoad.
        /// </summary>
        public bool DisableCancel
        {
            get
            {
                return disableCancel;
            }
            set
            {
                disableCancel = value;
                bCancel.IsVisible = !value;
                STChanged();
            }
        }


    }
}
