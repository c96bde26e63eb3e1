using Xamarin.Forms;
using SwitchX = Xamarin.Forms.Switch;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
#if WPF
using System.Windows.Controls;
#endif


namespace GALRALIX.Lib.Ctrl
{
    public class DSButtonToggle : SwitchX, IDSUIContext
    {
        protected IDSContext ds_context = null;


        public DSButtonToggle()
        {
        }

        public virtual void Dispose()
        {
        }

        #region IDSUIContext

        public virtual IDSContext UIC
        {
            get
            {
                IDSContext context = GetDSUIContext();
                if (context == null) { context = GetDSSessionContext(); }
                return context;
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
            if (c != null)
            {
                ds_context = DSUIContextHelper.GetDSSessionContext(c);
            }
            else
            {
                ds_context = null;
            }
        }

        public virtual IDSContext GetDSContext()
        {
            return ds_context;
        }

        public virtual IDSUIContext GetDSUIContext()
        {
            return DSUIContextHelper.GetDSUIContext(this);
        }

        public virtual IDSSessionContext GetDSSessionContext()
        {
            var context = DSUIContextHelper.GetDSSessionContext(ds_context);
            if (context != null) { return context; }
            return DSUIContextHelper.GetDSSessionContext(this);
        }

        public virtual IDSAppContext GetDSAppContext()
        {
            var context = DSUIContextHelper.GetDSAppContext(ds_context);
            if (context != null) { return context; }
            return DSUIContextHelper.GetDSAppContext(this);
        }
        #endregion

        #region "Properties"
        public new DSColor BackColor
        {
            get
            {
                return (DSColor)this.BackgroundColor;
            }
            set
            {
                this.BackgroundColor = (Xamarin.Forms.Color)value;
            }
        }

        public virtual DSColor Foreground
        {
            get
            {
                return this.ForeColor;
            }
            set
            {
                this.ForeColor = (DSColor)value;
            }
        }
        public virtual DSColor ForeColor
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public new DSPoint Location
        {
            get
            {
                double x = this.X;
                double y = this.Y;
                return new DSPoint(x, y);
            }
            set
            {
            }
        }

        public new bool Enabled
        {
            get
            {
                return this.IsEnabled;
            }
            set
            {
                this.IsEnabled = value;
            }
        }
        public bool Capture
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        public bool Visible
        {
            get
            {
                return this.IsVisible;
            }
            set
            {
                this.IsVisible = value;
            }
        }

        #endregion
    }
}
