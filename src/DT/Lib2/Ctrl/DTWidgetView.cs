/*
 * Shows a value tile. Properties set beforehand are read by BuildContent, which creates a value
 * label, a caption label and an optional icon, stacks them by ViewType and may wrap them in a
 * Frame. After that, the Text, SubText and ForeColor setters push changes straight into the built
 * labels, while the other properties take effect only on another BuildContent call. EnableClick
 * adds or removes a tap recognizer that forwards taps as Click.
 */
using System;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// A tile that shows a value (Text) with its caption (SubText) and an optional icon. ViewType
    /// places the icon: 1 left, 2 top, 3 right, 4 bottom. The properties are collected first and
    /// BuildContent lays the tile out; Text, SubText and the colours follow later changes.
    /// </summary>
    public class DTWidgetView : DSControl
    {
        public int ViewType { get; set; }

        public string SubText
        {
            get { return subText; }
            // Before BuildContent, lSubText is null, so the value is only stored and is picked up
            // when the label is built.
            set { subText = value; if (lSubText != null) lSubText.Text = value; }
        }
        private string subText;

        public string LabelShort { get; set; }
        public string Description { get; set; }

        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Color TextColor { get; set; } = Color.Default;

        public string SubFontFamily { get; set; }
        public double SubFontSize { get; set; }
        public DSColor SubTextColor { get; set; } = DSColor.Empty;

        public Color BorderColor { get; set; } = Color.Default;
        public int BorderRadius { get; set; }
        public double BorderWidth { get; set; }

        public ImageSource IconBitmap { get; set; }
        public string IconSymbol { get; set; }
        public Color IconColor { get; set; } = Color.Default;
        public double IconSize { get; set; }

        public double Spacing { get; set; } = 8;

        protected Label lText;
        protected Label lSubText;
        protected View vIcon;
        protected TapGestureRecognizer tapGesture;

        public DTWidgetView()
        {
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; if (lText != null) lText.Text = value; }
        }

        public override DSColor ForeColor
        {
            get { return base.ForeColor; }
            // An Empty colour leaves the built label's colour unchanged rather than resetting it.
            set { base.ForeColor = value; if (lText != null && value != DSColor.Empty) lText.TextColor = (Color)value; }
        }

        public event EventHandler Click;

        /// <summary>
        /// Raises Click when the tile is tapped.
        /// </summary>
        public void EnableClick(bool enable)
        {
            // The old recognizer is removed first, so repeated calls never stack handlers;
            // EnableClick(false) only removes it.
            if (tapGesture != null)
            {
                GestureRecognizers.Remove(tapGesture);
                tapGesture = null;
            }
            if (enable)
            {
                tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += (s, e) => Click?.Invoke(this, e);
                GestureRecognizers.Add(tapGesture);
            }
        }

        /// <summary>
        /// Each call creates new labels and a new icon and replaces Content, so it can be called
        /// again after layout properties change.
        /// </summary>
        public virtual void BuildContent()
        {
            lText = new Label { Text = Text, FontAttributes = FontAttributes, HorizontalTextAlignment = TextAlignment.Center };
            if (FontSize > 0) lText.FontSize = FontSize;
            if ((FontFamily ?? "") != "") lText.FontFamily = FontFamily;
            // ForeColor wins over TextColor. TextColor applies only when ForeColor is Empty, and
            // with both unset the label keeps its default colour.
            if (ForeColor != DSColor.Empty) lText.TextColor = (Color)ForeColor;
            else if (TextColor != Color.Default) lText.TextColor = TextColor;

            lSubText = new Label { Text = SubText, HorizontalTextAlignment = TextAlignment.Center };
            if (SubFontSize > 0) lSubText.FontSize = SubFontSize;
            if ((SubFontFamily ?? "") != "") lSubText.FontFamily = SubFontFamily;
            if (SubTextColor != DSColor.Empty) lSubText.TextColor = (Color)SubTextColor;

            vIcon = null;
            // A bitmap takes precedence over IconSymbol; with neither set, the tile has no icon.
            if (IconBitmap != null)
            {
                vIcon = new Image { Source = IconBitmap };
            }
            else if ((IconSymbol ?? "") != "")
            {
                vIcon = new Label { Text = IconSymbol, TextColor = IconColor, Style = (Style)DSUIHelper.GetResourcesStyle(this, "FontIcon") };
            }
            // An IconSize of 24 requests a 24 by 24 view and, for a symbol icon, also a font size
            // of 24.
            if (vIcon != null && IconSize > 0)
            {
                vIcon.WidthRequest = IconSize;
                vIcon.HeightRequest = IconSize;
                if (vIcon is Label) ((Label)vIcon).FontSize = IconSize;
            }

            var texts = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { lText, lSubText } };
            // ViewType 1 and 3 lay the icon and texts side by side; every other value stacks them
            // vertically.
            var stack = new StackLayout
            {
                Spacing = Spacing,
                Orientation = (ViewType == 1 || ViewType == 3) ? StackOrientation.Horizontal : StackOrientation.Vertical,
            };
            if (vIcon != null && (ViewType == 1 || ViewType == 2)) stack.Children.Add(vIcon);
            stack.Children.Add(texts);
            // The icon goes before the texts for 1 and 2 and after them for 3, 4 and the unset 0,
            // so ViewType 0 places it below like 4.
            if (vIcon != null && (ViewType == 3 || ViewType == 4 || ViewType == 0)) stack.Children.Add(vIcon);

            if (BorderWidth > 0 || BorderRadius > 0)
            {
                // Padding is BorderWidth plus 4 on each side, so a BorderWidth of 2 gives 6.
                Content = new Frame { Content = stack, BorderColor = BorderColor, CornerRadius = BorderRadius, HasShadow = false, Padding = new Thickness(BorderWidth + 4) };
            }
            else
            {
                Content = stack;
            }
        }
    }
}
