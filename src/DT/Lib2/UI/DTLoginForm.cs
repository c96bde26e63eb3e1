/*
 * Login dialog whose result says how it was left. Both constructors make the close button visible.
 * The login button sets DialogResult to OK and the close button sets it to Cancel, and each then
 * closes the form.
 */
using GALRALIX.DT.Lib2.UI.Home;
using GALRALIX.Lib.Ctrl;
using System;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.UI
{
    public class DTLoginForm : DTFrLogin
    {
        public DTLoginForm(IDSContext context)
            : base(context)
        {
            this.InitializeComponent2();
        }

        public DTLoginForm()
            : base()
        {
            this.InitializeComponent2();
        }

        /// <summary>
        /// Called by both constructors, so the close button is shown whichever base constructor
        /// ran.
        /// </summary>
        protected void InitializeComponent2()
        {
            this.CloseButton.IsVisible = true;
        }

        protected override async Task bLogin_Click(Object sender, EventArgs e)
        {
            // The result is set before Close is awaited, so it is already in place once the form
            // has closed.
            this.DialogResult = DSDialogBoxResult.OK;

            await this.Close();
        }

        protected async override void OnCloseButtonClicked(Object sender, EventArgs args)
        {
            this.DialogResult = DSDialogBoxResult.Cancel;

            await this.Close();
        }
    }
}
