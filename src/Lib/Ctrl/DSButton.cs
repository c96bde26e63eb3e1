using System;
using Xamarin.Forms;

using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
#if WPF
using System.Windows.Controls;
#elif ANDROID
using Android.Animation;
#endif


namespace GALRALIX.Lib.Ctrl
{
    public class DSButton : Button, IDSUIContext
    {
        protected IDSContext ds_context = null;

        public DSButton()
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
        public virtual DSColor Background
        {
            get
            {
                return (DSColor)this.BackColor;
            }
            set
            {
                this.BackColor = (DSColor)value;
            }
        }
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
                return (DSColor)this.TextColor;
            }
            set
            {
                this.TextColor = (Xamarin.Forms.Color)value;
            }
        }
        public new DSSize Size
        {
            get
            {
                if (this.Width == 0 || this.Height == 0 || Double.IsNaN(this.Height) || Double.IsNaN(this.Width))
                {
                    return new DSSize(this.WidthRequest, this.HeightRequest);
                }
                return new DSSize(this.Width, this.Height);
            }
            set
            {
                if ((int)this.WidthRequest != (int)value.Width || (int)this.HeightRequest != (int)value.Height)
                {
                    if ((int)this.WidthRequest != (int)value.Width)
                    {
                        if (value.Width <= 0 || Double.IsNaN(value.Width))
                        {
                            this.WidthRequest = 0;
                        }
                        else
                        {
                            this.WidthRequest = (int)value.Width;
                            this.HorizontalOptions = LayoutOptions.Start;
                        }
                    }
                    if ((int)this.HeightRequest != (int)value.Height)
                    {
                        if (value.Height <= 0 || Double.IsNaN(value.Height))
                        {
                            this.HeightRequest = 0;
                        }
                        else
                        {
                            this.HeightRequest = (int)value.Height;
                            this.VerticalOptions = LayoutOptions.Start;
                        }
                    }
                }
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
