/*
 * Xamarin.Forms content view that only loads its layout, declared in the matching XAML, on
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Alert
{
    public partial class DTFrDeviceListItem : ContentView
    {
        public DTFrDeviceListItem()
        {
            InitializeComponent();
        }
    }
}
