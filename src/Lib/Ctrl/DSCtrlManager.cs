/*
 * Holds one lazily created, process-wide manager that components obtain through G, plus a
 * per-instance status value whose every change raises StatusChanged. The static instance is shared
 * by all instances: the instance CtrlManager property reads and writes the same static field that
 * G fills.
 */
using System;

namespace GALRALIX.Lib.Ctrl
{
    public class DSCtrlManager
    {
        private long status = 0;

        private EventHandler onStatus;

        private static DSCtrlManager dsCtrlManager = null;

        private static long proccessStatus = 1;

        protected IDSContext ds_context = null;

        public DSCtrlManager()
        {
            InitManager();
        }

        public static DSCtrlManager G(IDSContext c = null)
        {
            // Only the first call constructs; later calls return the stored instance whatever
            // context they pass.
            if (dsCtrlManager == null)
            {
                // proccessStatus is held at 0 only while the constructor, and any InitManager
                // override, runs, then restored to its previous value.
                long ps = DSCtrlManager.proccessStatus;
                DSCtrlManager.proccessStatus = 0;
                dsCtrlManager = new DSCtrlManager();

                DSCtrlManager.proccessStatus = ps;
            }
            return dsCtrlManager;
        }

        public virtual void SetDSContext(IDSContext c)
        {
            ds_context = c;
        }

        public virtual IDSContext GetDSContext()
        {
            return ds_context;
        }


        public void SetControlTemplate(string name, System.Object o)
        {

        }

        public System.Object GetControlTemplate(string name)
        {
            return null;
        }

        public virtual void InitManager()
        {
        }

        #region "Event and Property"

        public event EventHandler StatusChanged
        {
            add { this.onStatus += value; }
            remove { this.onStatus -= value; }
        }
        protected virtual void OnStatusChanged(EventArgs e)
        {
            EventHandler handler = this.onStatus;
            if (handler != null)
                handler(this, e);
        }

        public long Status
        {
            get
            {
                return status;
            }
            set
            {
                // StatusChanged is raised after the new value is stored, so handlers reading
                // Status see it.
                status = value;

                OnStatusChanged(EventArgs.Empty);
            }
        }

        public DSCtrlManager CtrlManager
        {
            get
            {
                return dsCtrlManager;
            }
            set
            {
                // Setting this replaces the instance that G returns to every later caller.
                dsCtrlManager = value;
            }
        }

        #endregion
    }
}
