/*
 * Base class for components bound to a context object and a control manager: each constructor
 * picks a manager (the shared one from DSCtrlManager.G unless one is passed in), then runs
 * InitComponent and InitComponentEnx, the hooks subclasses override. Context lookups go through
 * DSUIContextHelper on the stored ds_context, and UIC prefers the UI context over the session one.
 * Replacing CtrlManager raises CtrlManagerChanged.
 */
using System;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Ctrl
{
    public class DSComponent: IDisposable
    {
        protected IDSContext ds_context = null;

        protected DSCtrlManager dsCtrlManager = null;

        protected EventHandler onCtrlManager;

        public DSComponent(IDSContext contx) : base()
        {
            // The context is stored first so that GetDSContext, reached through
            // GetDefaultCtrlManager, already returns it.
            SetDSContext(contx);

            this.dsCtrlManager = GetDefaultCtrlManager();

            // These virtual hooks run from the base constructor, so a subclass override executes
            // before that subclass's own constructor body has set its fields.
            InitComponent();

            InitComponentEnx();
        }

        public DSComponent() : base()
        {
            this.dsCtrlManager = GetDefaultCtrlManager();

            InitComponent();

            InitComponentEnx();
        }

        public DSComponent(DSCtrlManager cm) : base()
        {
            this.dsCtrlManager = cm;

            InitComponent();

            InitComponentEnx();
        }

        /// <summary>
        /// The finalizer calls Dispose(false); an explicit Dispose suppresses finalization, so an
        /// override of Dispose(bool) runs once.
        /// </summary>
        ~DSComponent()
        {
            Dispose(false);
        }

        /// <summary>
        /// Empty here; subclasses release resources in an override. Dispose() passes true and the
        /// finalizer passes false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public DSCtrlManager GetDefaultCtrlManager()
        {
            return DSCtrlManager.G(GetDSContext());
        }

        public virtual IDSContext UIC
        {
            get
            {
                IDSContext contx = GetDSUIContext();

                // Falls back to the session context when no UI context can be derived from
                // ds_context.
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



        public virtual void InitComponent()
        {
        }

        public virtual void InitComponentEnx()
        {
            // The template is cast to DSComponent: the base GetControlTemplate returns null, which
            // casts without error, but an override returning any other type throws
            // InvalidCastException here.
            InitComponentEnx((DSComponent)GetControlTemplate());
        }

        public virtual void InitComponentEnx(DSComponent dsC)
        {

        }

        public virtual System.Object GetControlTemplate()
        {
            return null;
        }

        #region Event

        public event EventHandler CtrlManagerChanged
        {
            add { this.onCtrlManager += value; }
            remove { this.onCtrlManager -= value; }
        }
        protected virtual void OnCtrlManagerChanged(EventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // invocation list even if a handler unsubscribes in between.
            EventHandler handler = this.onCtrlManager;
            if (handler != null)
                handler(this, e);
        }


        #endregion


        #region "Public"

        [System.ComponentModel.Bindable(false)]
        public DSCtrlManager CtrlManager
        {
            get
            {
                return dsCtrlManager;
            }
            set
            {
                // The event fires on every assignment, even when the same manager is set again.
                dsCtrlManager = value;
                OnCtrlManagerChanged(EventArgs.Empty);
            }
        }
        #endregion





    }
}
