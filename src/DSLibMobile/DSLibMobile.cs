/*
 * Builds a page holding one centered button that shows how many times it has been clicked.
 */
using Xamarin.Forms;

namespace DSLibMobile
{
    public class DSLibMobile : ContentPage
    {
        public DSLibMobile()
        {
            var button = new Button
            {
                Text = "Click Me!",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            int clicked = 0;
            // Post-increment shows the old count, so the first click shows "Clicked: 0".
            button.Clicked += (s, e) => { button.Text = "Clicked: " + (clicked++).ToString(); };
            Content = button;
        }
    }
}
