/*
 * Base for dialog boxes that keeps a context and a control manager like DSComponent and reports
 * button presses through events. ButtonOKClick and ButtonCancelClick record a DialogResult and
 * then raise the matching OKClick or CancelClick event followed by ButtonClick. SetProgressBar
 * forwards to whichever DSPage or DSDialogPage is current, and the static ShowModalAsync shows an
 * action sheet on the current page and maps the chosen text back to an item index.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl
{
    public class DSDialogBox
    {
        private DSCtrlManager dsCtrlManager = null;

        private EventHandler onCtrlManager;

        private EventHandler onOK;

        private EventHandler onCancel;

        private EventHandler onButton;

        public DSDialogBoxButtons DialogBoxButtons;

        private String title;

        protected IDSContext ds_context = null;

        public DSDialogBox(IDSUIContext contx)
        {
            // GetDefaultCtrlManager runs before SetDSContext, so ds_context is still null when it
            // is called.
            dsCtrlManager = GetDefaultCtrlManager();

            SetDSContext(contx);

            InitComponent();

            InitComponentEnx();
        }

        public DSDialogBox()
        {
            dsCtrlManager = GetDefaultCtrlManager();

            InitComponent();

            InitComponentEnx();
        }

        public DSDialogBox(DSCtrlManager cm)
        {
            this.dsCtrlManager = cm;

            InitComponent();

            InitComponentEnx();
        }

        /// <summary>
        /// Drops the context, manager and button handlers so the dialog no longer holds references
        /// to them; the CtrlManagerChanged handlers are left in place.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ds_context = null;
            dsCtrlManager = null;

            onOK = null;
            onCancel = null;
            onButton = null;
        }

        public virtual void Dispose()
        {
            // There is no finalizer here, so Dispose(bool) runs only when Dispose() is called.
            Dispose(true);
        }

        public DSCtrlManager GetDefaultCtrlManager()
        {
            return DSCtrlManager.G(GetDSContext());
        }

        public virtual void InitComponent()
        {

        }

        public virtual void InitComponentEnx()
        {

        }

        public virtual void InitComponentEnx(DSPage dsC)
        {

        }

        public virtual IDSContext UIC
        {
            get
            {
                IDSContext contx = GetDSUIContext();

                // When no UI context derives from ds_context, the session context is used instead.
                if (contx == null) contx = GetDSSessionContext();

                return contx;
            }
        }

        public virtual IDSUIContext UICo
        {
            get
            {
                return GetDSUIContext();
            }
        }

        public virtual IDSSessionContext DSC
        {
            get
            {
                return GetDSSessionContext();
            }
        }

        public virtual void SetDSContext(IDSContext c)
        {
            ds_context = c;
        }

        public virtual IDSContext GetDSContext()
        {
            return ds_context;
        }

        public virtual IDSUIContext GetDSUIContext()
        {
            return DSUIContextHelper.GetDSUIContext(ds_context);
        }

        public virtual IDSSessionContext GetDSSessionContext()
        {
            return DSUIContextHelper.GetDSSessionContext(ds_context);
        }

        public virtual IDSAppContext GetDSAppContext()
        {
            return DSUIContextHelper.GetDSAppContext(ds_context);
        }

        public virtual async Task SetProgressBar1(bool global, bool enable, bool disable_ui = true, int i = -1, int total = -1)
        {
            // Runs SetProgressBar synchronously, so the returned task has completed by the time
            // the caller receives it.
            SetProgressBar(global, enable, disable_ui, i, total);
        }

        public virtual void SetProgressBar(bool global, bool enable, bool disable_ui = true, int i = -1, int total = -1)
        {
            // The global argument is overwritten, so the current page is always looked up whatever
            // the caller passed.
            global = true;

            if (global)
            {
                Page pg = DSUIHelper.GetCurrentPage(UICo);
                if (pg != null)
                {
                    // Only DSPage and DSDialogPage are handled; any other page type, or no current
                    // page, leaves the progress bar untouched.
                    if (pg is DSPage)
                        ((DSPage)pg).SetProgressBar(global, enable, disable_ui, i, total);
                    else if (pg is DSDialogPage)
                        ((DSDialogPage)pg).SetProgressBar(global, enable, disable_ui, i, total);

                    return;
                }
            }
        }

        public virtual async Task<DSDialogBoxResult> ShowModalAsync(IDSUIContext context)
        {
            // Returns whatever DialogResult currently holds: the value set by ButtonOKClick,
            // ButtonCancelClick or the setter, or the enum's default value.
            return dialogResult;
        }

        public static async Task<int> ShowModalAsync(IDSUIContext context, DSArrayListString items, String title1=null)
        {
            IDSUIContext contx = context;

            // A null or empty list returns -1 without showing anything, the same value as Cancel.
            if (items == null || items.Count <= 0)
                return -1;
            else
            {
                // The items are copied to an array because DisplayActionSheet takes its buttons as
                // a string array.
                String[] sa1 = new String[items.Count];
                for (int i = 0; i < items.Count; i++)
                    sa1[i] = items[i];

                // The localized Cancel text is the cancel button and no destructive button is
                // given; the items become the sheet's buttons in list order.
                String st = await DSUIHelper.GetCurrentPage(context).DisplayActionSheet(title1, 
                    DSUIHelper.GetI18nText(contx, "Cancel"), null, sa1);

                // Any result equal to the localized Cancel text maps to -1, including an item
                // whose text matches it.
                if (st == DSUIHelper.GetI18nText(contx, "Cancel"))
                    return -1;


                int l = -1;
                // The first equal string wins: for items A, B, B, choosing B returns 1; a result
                // matching no item leaves -1.
                for (int i = 0; i < sa1.Length; i++)
                {
                    if (st == sa1[i])
                    {
                        l = i;
                        break;
                    }

                }

                return l;
            }
        }

        private DSDialogBoxResult dialogResult;

        public DSDialogBoxResult DialogResult
        {
            get
            {
                return dialogResult;
            }
            set
            {
                dialogResult = value;
            }
        }


        public virtual bool DoValdate(DSDialogBoxResult buttonResult)
        {
            // Each case breaks out to the final return, so the base accepts every button result.
            switch (buttonResult)
            {
                case DSDialogBoxResult.OK:
                    break;
                case DSDialogBoxResult.Next:
                    break;
            }

            return true;
        }

        public virtual void ButtonOKClick(Object sender, EventArgs e)
        {
            // DialogResult is set before the events fire, so OKClick and ButtonClick handlers can
            // read it.
            DialogResult = DSDialogBoxResult.OK;

            OnOKClick(e);
        }

        public virtual void ButtonCancelClick(Object sender, EventArgs e)
        {
            DialogResult = DSDialogBoxResult.Cancel;

            OnCancelClick(e);
        }

        #region "Event"

        public event EventHandler OKClick
        {
            add { this.onOK += value; }
            remove { this.onOK -= value; }
        }
        protected virtual void OnOKClick(EventArgs e)
        {
            EventHandler handler = this.onOK;
            if (handler != null)
                handler(this, e);

            // ButtonClick fires after the OK handlers, so a shared handler runs after the
            // button-specific ones.
            OnButtonClick(e);
        }

        public event EventHandler CancelClick
        {
            add { this.onCancel += value; }
            remove { this.onCancel -= value; }
        }
        protected virtual void OnCancelClick(EventArgs e)
        {
            EventHandler handler = this.onCancel;
            if (handler != null)
                handler(this, e);

            OnButtonClick(e);
        }

        public event EventHandler ButtonClick
        {
            add { this.onButton += value; }
            remove { this.onButton -= value; }
        }
        protected virtual void OnButtonClick(EventArgs e)
        {
            EventHandler handler = this.onButton;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler CtrlManagerChanged
        {
            add { this.onCtrlManager += value; }
            remove { this.onCtrlManager -= value; }
        }
        protected virtual void OnCtrlManagerChanged(EventArgs e)
        {
            EventHandler handler = this.onCtrlManager;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region "Public"

        public DSCtrlManager CtrlManager
        {
            get
            {
                return dsCtrlManager;
            }
            set
            {
                dsCtrlManager = value;
                // Raised on every assignment, including a null or unchanged manager.
                OnCtrlManagerChanged(EventArgs.Empty);
            }
        }

        public virtual String Title
        {
            get
            {
                // A null title reads back as an empty string.
                if (title != null)
                    return title;
                else
                    return "";
            }
            set
            {
                title = value;
            }
        }

        #endregion




    }
} 
