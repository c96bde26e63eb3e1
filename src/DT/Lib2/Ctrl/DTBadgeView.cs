/*
 * Draws a counter as a padded, rounded, shadowless frame in a fixed colour holding one centred
 * white label; BadgeText reads and writes that label's text directly.
 */
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// A small round counter shown beside a title.
    /// </summary>
    public class DTBadgeView : Frame
    {
        protected Label label = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White };

        public DTBadgeView()
        {
            // Padding is 6 left and right and 2 top and bottom.
            Padding = new Thickness(6, 2);
            CornerRadius = 10;
            HasShadow = false;
            BackgroundColor = Color.FromRgb(232, 99, 46);
            Content = label;
        }

        public string BadgeText
        {
            get { return label.Text; }
            set { label.Text = value; }
        }
    }
}
