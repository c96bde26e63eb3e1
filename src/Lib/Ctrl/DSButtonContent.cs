using System;
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
#if ANDROID
using Android.Animation;
using Android.Views;
using Android.Widget;
using Android.Content;
#endif


namespace GALRALIX.Lib.Ctrl
{
    public class DSButtonContent : DSControl
    {
        protected EventHandler onClick = null;
        protected Label lLabel = null;
        protected Label lSubLabel = null;

        public int ViewType { get; set; }
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                if (this.Text != value)
                {
                    base.Text = value;
                    UpdateContent();
                }
            }
        }

        public string Label
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }
        public string LabelShort { get; set; }
        public string SubLabel { get; set; }
        public string SubText
        {
            get
            {
                return SubLabel;
            }
            set
            {
                SubLabel = value;
            }
        }
        public string Description { get; set; }

        public string IconSymbol { get; set; }
        public string Icon
        {
            get
            {
                return IconSymbol;
            }
            set
            {
                IconSymbol = value;
            }
        }

        public string IconBitmap { get; set; }
        public string Image
        {
            get
            {
                return IconBitmap;
            }
            set
            {
                IconBitmap = value;
            }
        }

        public Style GridStyle { get; set; }
        public Style IconStyle { get; set; }
        public double IconSize { get; set; }
        public Style LabelStyle { get; set; }
        public Style SubLabelStyle { get; set; }
        public Xamarin.Forms.Color IconColor { get; set; }
        public Xamarin.Forms.Color BorderColor { get; set; }
        public int BorderRadius { get; set; }
        public double BorderWidth { get; set; }
        public double Spacing { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public FontAttributes FontStyle
        {
            get
            {
                return FontAttributes;
            }
            set
            {
                FontAttributes = value;
            }
        }
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public DSColor TextColor
        {
            get
            {
                return Foreground;
            }
            set
            {
                Foreground = value;
            }
        }
        public string SubFontFamily { get; set; }
        public double SubFontSize { get; set; }
        public DSColor SubTextColor { get; set; }

        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
        }

        public override async ValueTask OnContentBuild()
        {
        }

        public virtual View BuildContent()
        {

            if (Foreground == null)
            {
                Foreground = DSColor.Black;
            }
            var iconView = IconBuild();

            if (ViewType == 2)
            {
                StackLayout sl = new StackLayout();
                sl.HorizontalOptions = LayoutOptions.Center;

                sl.Orientation = StackOrientation.Vertical;
                sl.Spacing = 1;
                if (iconView != null)
                {
                    if (IconStyle != null)
                    {
                        iconView.Style = IconStyle;
                    }
                    if (this.IconSize > 0)
                    {
                        if (iconView is Label)
                        {
                            ((Label)iconView).FontSize = IconSize;
                        }
                        else
                        if (iconView is Image)
                        {
                            ((Image)iconView).WidthRequest = IconSize;
                            ((Image)iconView).HeightRequest = IconSize;
                        }
                    }
                    sl.Children.Add(iconView);
                }

                if (this.Label != null)
                {
                    var sB = LabelShort;
                    if ((sB ?? "") == "") { sB = Label; }
                    var label = new Label
                    {
                        Text = sB
                    };
                    if (LabelStyle != null)
                    {
                        label.Style = LabelStyle;
                    }
                    if ((FontFamily ?? "") != "") { label.FontFamily = FontFamily; }
                    if (FontAttributes != FontAttributes.None) { label.FontAttributes = FontAttributes; }
                    if (FontSize > 0) { label.FontSize = FontSize; }
                    if (TextColor != null) { label.TextColor = (Xamarin.Forms.Color)TextColor; }
                    sl.Children.Add(label);
                    lLabel = label;
                }

                if ((SubLabel ?? "") != "")
                {
                    var label = new Label
                    {
                        Text = SubLabel
                    };
                    if (SubLabelStyle != null)
                    {
                        label.Style = SubLabelStyle;
                    }
                    if ((SubFontFamily ?? "") != "") { label.FontFamily = SubFontFamily; }
                    if (SubFontSize > 0) { label.FontSize = SubFontSize; }
                    if (SubTextColor != null) { label.TextColor = (Xamarin.Forms.Color)SubTextColor; }
                    else
                    if (TextColor != null) { label.TextColor = (Xamarin.Forms.Color)TextColor; }
                    sl.Children.Add(label);
                    lSubLabel = label;
                }
                this.Content = sl;
            }
            else
            {
                Grid grid = new Grid();
                grid.RowSpacing = 1;
                grid.ColumnSpacing = 1;
                if (GridStyle != null)
                {
                    grid.Style = GridStyle;
                }

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                if ((this.SubLabel ?? "") != "")
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                }

                int i = 0;
                if (iconView != null)
                {
                    if (IconStyle != null)
                    {
                        iconView.Style = IconStyle;
                    }
                    if (this.IconSize > 0)
                    {
                        if (iconView is Label)
                        {
                            ((Label)iconView).FontSize = IconSize;
                        }
                        else
                        if (iconView is Image)
                        {
                            ((Image)iconView).WidthRequest = IconSize;
                            ((Image)iconView).HeightRequest = IconSize;
                        }
                    }
                    grid.Children.Add(iconView);
                    Grid.SetColumn(iconView, i);
                    if ((this.SubLabel ?? "") != "")
                    {
                        Grid.SetRowSpan(iconView, 2);
                    }
                }
                i++;

                if (this.Label != null)
                {
                    var label = new Label
                    {
                        Text = this.Label
                    };
                    if (LabelStyle != null)
                    {
                        label.Style = LabelStyle;
                    }
                    if ((FontFamily ?? "") != "") { label.FontFamily = FontFamily; }
                    if (FontAttributes != FontAttributes.None) { label.FontAttributes = FontAttributes; }
                    if (FontSize > 0) { label.FontSize = FontSize; }
                    if (TextColor != null) { label.TextColor = (Xamarin.Forms.Color)TextColor; }
                    Grid.SetColumn(label, i);
                    grid.Children.Add(label);
                    lLabel = label;
                }

                if ((SubLabel ?? "") != "")
                {
                    var label = new Label
                    {
                        Text = SubLabel
                    };
                    if (SubLabelStyle != null)
                    {
                        label.Style = SubLabelStyle;
                    }
                    if ((SubFontFamily ?? "") != "") { label.FontFamily = SubFontFamily; }
                    if (SubFontSize > 0) { label.FontSize = SubFontSize; }
                    if (SubTextColor != null) { label.TextColor = (Xamarin.Forms.Color)SubTextColor; }
                    else
                    if (TextColor != null) { label.TextColor = (Xamarin.Forms.Color)TextColor; }
                    Grid.SetColumn(label, i);
                    Grid.SetRow(label, 1);
                    grid.Children.Add(label);
                    lSubLabel = label;
                }
                this.Content = grid;
            }

            return Content;
        }


        public Xamarin.Forms.View IconBuild()
        {
            if ((IconSymbol ?? "") != "")
            {
                DSIconFA4 icon = new DSIconFA4();
                icon.Text = IconSymbol;
                icon.TextColor = IconColor;
                return icon;
            }
            else
            if (IconBitmap != null && IconBitmap.IndexOf(".svg") > 0)
            {
                string sImageName = IconBitmap;
                if (sImageName.IndexOf("@Images/") == 0)
                {
                    sImageName = DSEmbeddedResource.GetImagePath(DSEmbeddedResource.SRCaller.SVG, sImageName.Replace("@Images/", ""));
                }
                return null;
            }
            else
            if (IconBitmap != null)
            {
                string sImageName = IconBitmap;
                if (sImageName.IndexOf("@Images/") == 0)
                {
                    sImageName = DSEmbeddedResource.GetImagePath(DSEmbeddedResource.SRCaller.BMP, sImageName.Replace("@Images/", ""));
                }
                if (sImageName.IndexOf("http") == 0)
                {
                    return new Image { Source = new UriImageSource { Uri = new Uri(sImageName) } };
                }
                else
                {
                    return new Image { Source = sImageName };
                }
            }
            return null;
        }

        public void UpdateContent()
        {
            if (lLabel != null)
            {
                var sB = LabelShort;
                if ((sB ?? "") == "") { sB = Label; }
                sB = Label;
                lLabel.Text = sB;
            }
            if (lSubLabel != null)
            {
                lSubLabel.Text = SubLabel;
            }

        }
        public void EnableClick(bool b)
        {
            if (b)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += OnTapped;
                this.GestureRecognizers.Add(tap);
            }
            else
            {
                this.GestureRecognizers.Clear();
            }
        }

        void OnTapped(object sender, EventArgs e)
        {
            OnClickChanged(sender, e);
        }
        public void OnClickChanged(object sender, EventArgs e)
        {
            if (onClick != null)
            {
                onClick(this, e);
            }
        }
        public new event EventHandler Click
        {
            add
            {
                onClick += value;
            }
            remove
            {
                onClick -= value;
            }
        }
    }

}
