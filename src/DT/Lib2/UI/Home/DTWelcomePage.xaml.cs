/*
 * Sets up the welcome page by loading its XAML layout, then asks for a transparent navigation bar
 * with the title hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GALRALIX.DT.Lib2.Model;
using GALRALIX.DT.Lib2.Ctrl;

namespace GALRALIX.DT.Lib2.UI.Home
{
    public partial class DTWelcomePage : DTPageBase
    {
        public DTWelcomePage()
        {
            InitializeComponent();

            SetNavigationBarType(NavBarType.Transparent, NavBarVisibilityMode.HideTitle);
        }
    }
}
