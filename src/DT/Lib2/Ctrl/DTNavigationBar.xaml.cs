/*
 * Implements a navigation bar with a centre title slot (text or image), two left slots and three
 * right slots, each of which can show text or an icon glyph. The public handlers that take
 * (object, EventArgs) forward each tap to a virtual raise method. That method invokes a private
 * delegate field, which is exposed through a custom event whose accessors write to the same field.
 * Dispose empties every one of those fields. SetViewType switches which slot groups are visible
 * and which style the container uses, based on the new bar and view types and on the previous bar
 * type, which it stores.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using System;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public partial class DTNavigationBar : DSContentView
    {
        /// <summary>
        /// Last bar type passed to SetViewType, starting at 1. SetViewType reads it before
        /// overwriting it, to detect a move away from bar type 5.
        /// </summary>
        protected int bar_type = 1;
        protected int view_type = 1;

        /// <summary>
        /// InitializeComponent creates the named child views (leftNav1, centerNav2, rightNav3 and
        /// so on) that every setter below writes to, so it must run before any of them.
        /// </summary>
        public DTNavigationBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears all six delegate fields whatever the value of disposing. Subscribers are then no
        /// longer referenced by the bar, and later taps raise nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            onTitleTapped = null;
            onLeftNav1Tapped = null;
            onLeftNav2Tapped = null;
            onRightNav1Tapped = null;
            onRightNav2Tapped = null;

            onRightNav3Tapped = null;
        }

        public virtual void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Both centre slots, the text title and the title image, raise the same TitleTapped event,
        /// so a subscriber cannot tell which one was tapped.
        /// </summary>
        public void OnCenterNav1Tapped(object sender, EventArgs e)
        {
            OnTitleTapped(e);
        }

        public void OnCenterNav2Tapped(object sender, EventArgs e)
        {
            OnTitleTapped(e);
        }

        /// <summary>
        /// The original sender is discarded here; the raise method passes the bar itself as sender.
        /// </summary>
        public void OnLeftNav1Tapped(object sender, EventArgs e)
        {
            OnLeftNav1Tapped(e);
        }

        public void OnLeftNav2Tapped(object sender, EventArgs e)
        {
            OnLeftNav2Tapped(e);
        }

        public void OnRightNav1Tapped(object sender, EventArgs e)
        {
            OnRightNav1Tapped(e);
        }

        public void OnRightNav2Tapped(object sender, EventArgs e)
        {
            OnRightNav2Tapped(e);
        }
        public void OnRightNav3Tapped(object sender, EventArgs e)
        {
            OnRightNav3Tapped(e);
        }


        /// <summary>
        /// Handlers are stored in this private field, not in a field-like event, so that Dispose
        /// can null it and OnTitleTapped can invoke it directly.
        /// </summary>
        private EventHandler onTitleTapped;
        public event EventHandler TitleTapped
        {
            add
            {
                onTitleTapped += value;
            }
            remove
            {
                onTitleTapped -= value;
            }
        }
        /// <summary>
        /// Virtual, so a subclass can intercept the tap. With no subscribers the field is null and
        /// the call does nothing.
        /// </summary>
        public virtual void OnTitleTapped(EventArgs e)
        {
            if (onTitleTapped != null)
            {
                onTitleTapped(this, e);
            }
        }

        private EventHandler onLeftNav1Tapped;
        public event EventHandler LeftNav1Tapped
        {
            add
            {
                onLeftNav1Tapped += value;
            }
            remove
            {
                onLeftNav1Tapped -= value;
            }
        }
        /// <summary>
        /// Same pattern as OnTitleTapped: a null check, then invoke with the bar as sender.
        /// </summary>
        public virtual void OnLeftNav1Tapped(EventArgs e)
        {
            if (onLeftNav1Tapped != null)
            {
                onLeftNav1Tapped(this, e);
            }
        }

        private EventHandler onLeftNav2Tapped;
        public event EventHandler LeftNav2Tapped
        {
            add
            {
                onLeftNav2Tapped += value;
            }
            remove
            {
                onLeftNav2Tapped -= value;
            }
        }
        public virtual void OnLeftNav2Tapped(EventArgs e)
        {
            if (onLeftNav2Tapped != null)
            {
                onLeftNav2Tapped(this, e);
            }
        }

        private EventHandler onRightNav1Tapped;
        public event EventHandler RightNav1Tapped
        {
            add
            {
                onRightNav1Tapped += value;
            }
            remove
            {
                onRightNav1Tapped -= value;
            }
        }
        public virtual void OnRightNav1Tapped(EventArgs e)
        {
            if (onRightNav1Tapped != null)
            {
                onRightNav1Tapped(this, e);
            }
        }

        private EventHandler onRightNav2Tapped;
        public event EventHandler RightNav2Tapped
        {
            add
            {
                onRightNav2Tapped += value;
            }
            remove
            {
                onRightNav2Tapped -= value;
            }
        }
        public virtual void OnRightNav2Tapped(EventArgs e)
        {
            if (onRightNav2Tapped != null)
            {
                onRightNav2Tapped(this, e);
            }
        }

        /// <summary>
        /// The third right slot follows the same add, remove and raise pattern as the other five
        /// slots.
        /// </summary>
        private EventHandler onRightNav3Tapped;
        public event EventHandler RightNav3Tapped
        {
            add
            {
                onRightNav3Tapped += value;
            }
            remove
            {
                onRightNav3Tapped -= value;
            }
        }
        public virtual void OnRightNav3Tapped(EventArgs e)
        {
            if (onRightNav3Tapped != null)
            {
                onRightNav3Tapped(this, e);
            }
        }


        /// <summary>
        /// Read-only; the only place that changes bar_type is SetViewType.
        /// </summary>
        public int BarType
        {
            get {
                return (bar_type);
            }
        }

        /// <summary>
        /// Only two cases change visuals: bt == 5, or leaving type 5 or asking for vt == 4. Any
        /// other call just records the values. For example, going from bar type 5 to (1, 1) makes
        /// all three groups visible with DTNavigationBarStyle. A second (1, 1) call changes nothing
        /// on screen.
        /// </summary>
        public void SetViewType(int bt, int vt)
        {
            if (bt == 5) //missing bar
            {
                leftNav.IsVisible = false;
                centerNav.IsVisible = false;
                rightNav.IsVisible = false;

                // Hiding the three groups alone is not enough; the container also gets a separate
                // style for the bar-less layout.
                navContent.Style = (Style)DSUIHelper.GetResourcesStyle(this, "DTNavigationBar2Style");
            }
            else if ((bar_type == 5 && bt != 5) || vt == 4)
            {
                leftNav.IsVisible = true;
                // With view type 4 the left and right groups come back but the centre group stays
                // hidden.
                if (vt == 4)
                {
                    centerNav.IsVisible = false;
                }
                else
                {
                    centerNav.IsVisible = true;
                }
                rightNav.IsVisible = true;

                // The container style depends only on vt: view type 4 gets the transparent style,
                // and everything else gets the standard one.
                if (vt == 4)
                {
                    navContent.Style = (Style)DSUIHelper.GetResourcesStyle(this, "DTNavigationBarTransparentStyle");
                }
                else
                {
                    navContent.Style = (Style)DSUIHelper.GetResourcesStyle(this, "DTNavigationBarStyle");
                }

                if (vt == 4)   //Behind Image
                {
                    // These background and padding values are set only in the view type 4 case; no
                    // branch here assigns leftNav's background or padding otherwise.
                    leftNav.BackgroundColor = DSColor.FromArgb(0, 0, 0);
                    leftNav.Padding = new DSThickness(6, 6, 4, 6);
                }
            }

            // Stored only after the checks above, so the bar_type == 5 test compares against the
            // previous call's value.
            bar_type = bt;
            view_type = vt;
        }

        public string Title
        {
            get
            {
                // Returns the text slot even after SetTitleImage, so it then reports the last text
                // set, not the image.
                return (centerNav1.Text);
            }
        }

        /// <summary>
        /// Text and image titles are mutually exclusive: each setter shows its own view and hides
        /// the other.
        /// </summary>
        public void SetTitle(string s)
        {
            centerNav1.IsVisible = true;
            centerNav2.IsVisible = false;

            centerNav1.Text = s;
        }

        public void SetTitleImage(string s)
        {
            centerNav1.IsVisible = false;
            centerNav2.IsVisible = true;

            centerNav2.Source = s;
        }

        public string LeftNav1Content
        {
            get
            {
                return (leftNav1.Text);
            }
        }

        public void SetLeft1Icon(DSIconFA4Icon icon)
        {
            // Converts the enum value to its glyph string. An empty result hides the slot and
            // returns early, leaving the slot's earlier text, size and font untouched.
            string s = DSIconFA4.GetIconStr(icon);

            if (DSConvert.IsEmpty(s))
            {
                leftNav1.IsVisible = false;
                return;
            }

            leftNav1.IsVisible = true;

            leftNav1.Text = s;
            leftNav1.FontSize = 21;
            // FontFamily is assigned after Style, so the locally set icon font wins over anything
            // the FontIcon style sets.
            leftNav1.Style = (Style)DSUIHelper.GetResourcesStyle(this, "FontIcon");
            leftNav1.FontFamily = DSIconFA4.FontFA4Name;
        }

        public void SetLeft1Text(string s)
        {
            // An empty string hides the slot instead of showing a blank button. This is the way to
            // clear a slot.
            if (DSConvert.IsEmpty(s))
            {
                leftNav1.IsVisible = false;
                return;
            }

            leftNav1.IsVisible = true;

            leftNav1.Text = s;
            // Size 16 and the default font family undo the size 21 and icon font left by an
            // earlier icon setter on the same slot.
            leftNav1.FontSize = 16;

            leftNav1.Style = (Style)DSUIHelper.GetResourcesStyle(this, "DefaultFontText");
            leftNav1.FontFamily = Xamarin.Forms.Font.Default.FontFamily;
        }

        public string LeftNav2Content
        {
            get
            {
                return (leftNav2.Text);
            }
        }

        public void SetLeft2Icon(DSIconFA4Icon icon)
        {
            string s = DSIconFA4.GetIconStr(icon);

            if (DSConvert.IsEmpty(s))
            {
                leftNav2.IsVisible = false;
                return;
            }

            leftNav2.IsVisible = true;

            leftNav2.Text = s;
            leftNav2.FontSize = 21;
            leftNav2.Style = (Style)DSUIHelper.GetResourcesStyle(this, "FontIcon");
            leftNav2.FontFamily = DSIconFA4.FontFA4Name;
        }

        public void SetLeft2Text(string s)
        {
            if (DSConvert.IsEmpty(s))
            {
                leftNav2.IsVisible = false;
                return;
            }

            leftNav2.IsVisible = true;

            leftNav2.Text = s;
            leftNav2.FontSize = 16;

            leftNav2.Style = (Style)DSUIHelper.GetResourcesStyle(this, "DefaultFontText");
            leftNav2.FontFamily = Xamarin.Forms.Font.Default.FontFamily;

            // The tablet left margin is applied only here, for the second left slot as text. Its
            // icon setter adds no margin, and no branch resets it.
            if (DTUIHelper.IsTablet())
            {
                leftNav2.Margin = new Thickness(20, 0, 0, 0);
            }
        }

        public string RightNav1Content
        {
            get
            {
                return (rightNav1.Text);
            }
        }

        /// <summary>
        /// Same steps as SetLeft1Icon, applied to the first right slot.
        /// </summary>
        public void SetRight1Icon(DSIconFA4Icon icon)
        {
            string s = DSIconFA4.GetIconStr(icon);

            if (DSConvert.IsEmpty(s))
            {
                rightNav1.IsVisible = false;
                return;
            }

            rightNav1.IsVisible = true;

            rightNav1.Text = s;
            rightNav1.FontSize = 21;
            rightNav1.Style = (Style)DSUIHelper.GetResourcesStyle(this, "FontIcon");
            rightNav1.FontFamily = DSIconFA4.FontFA4Name;
        }

        public void SetRight1Text(string s)
        {
            if (DSConvert.IsEmpty(s))
            {
                rightNav1.IsVisible = false;
                return;
            }

            rightNav1.IsVisible = true;

            rightNav1.Text = s;
            rightNav1.FontSize = 16;
            rightNav1.Style = (Style)DSUIHelper.GetResourcesStyle(this, "DefaultFontText");
            rightNav1.FontFamily = Xamarin.Forms.Font.Default.FontFamily;
        }

        public string RightNav2Content
        {
            get
            {
                return (rightNav2.Text);
            }
        }

        public void SetRight2Icon(DSIconFA4Icon icon)
        {
            string s = DSIconFA4.GetIconStr(icon);

            if (DSConvert.IsEmpty(s))
            {
                rightNav2.IsVisible = false;
                return;
            }

            rightNav2.IsVisible = true;

            rightNav2.Text = s;
            rightNav2.FontSize = 21;
            rightNav2.Style = (Style)DSUIHelper.GetResourcesStyle(this, "FontIcon");
            rightNav2.FontFamily = DSIconFA4.FontFA4Name;

            // On tablets the second right icon gets a right margin; SetRight2Text does not set
            // one.
            if (DTUIHelper.IsTablet())
            {
                rightNav2.Margin = new Thickness(0, 0, 20, 0);
            }
        }

        public void SetRight2Text(string s)
        {
            if (DSConvert.IsEmpty(s))
            {
                rightNav2.IsVisible = false;
                return;
            }

            rightNav2.IsVisible = true;

            rightNav2.Text = s;
            rightNav2.FontSize = 16;

            rightNav2.Style = (Style)DSUIHelper.GetResourcesStyle(this, "DefaultFontText");
            rightNav2.FontFamily = Xamarin.Forms.Font.Default.FontFamily;

        }

        public string RightNav3Content
        {
            get
            {
                return (rightNav3.Text);
            }
        }

        /// <summary>
        /// Third right slot: hidden on an empty glyph, otherwise shown with the icon font, size 21
        /// and a tablet right margin.
        /// </summary>
        public void SetRight3Icon(DSIconFA4Icon icon)
        {
            string s = DSIconFA4.GetIconStr(icon);

            if (DSConvert.IsEmpty(s))
            {
                rightNav3.IsVisible = false;
                return;
            }

            rightNav3.IsVisible = true;

            rightNav3.Text = s;
            rightNav3.FontSize = 21;
            rightNav3.Style = (Style)DSUIHelper.GetResourcesStyle(this, "FontIcon");
            rightNav3.FontFamily = DSIconFA4.FontFA4Name;

            if (DTUIHelper.IsTablet())
            {
                rightNav3.Margin = new Thickness(0, 0, 20, 0);
            }
        }

        /// <summary>
        /// The text variant for the third right slot adds no tablet margin, unlike SetRight3Icon.
        /// </summary>
        public void SetRight3Text(string s)
        {
            if (DSConvert.IsEmpty(s))
            {
                rightNav3.IsVisible = false;
                return;
            }

            rightNav3.IsVisible = true;

            rightNav3.Text = s;
            rightNav3.FontSize = 16;
            rightNav3.Style = (Style)DSUIHelper.GetResourcesStyle(this, "DefaultFontText");
            rightNav3.FontFamily = Xamarin.Forms.Font.Default.FontFamily;
        }

    }


}
