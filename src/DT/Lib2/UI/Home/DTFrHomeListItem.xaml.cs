/*
 * A Xamarin.Forms content view whose visual tree is declared entirely in its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Home
{
    public partial class DTFrHomeListItem : ContentView
    {
        public DTFrHomeListItem()
        {
            // Builds the XAML-declared children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
