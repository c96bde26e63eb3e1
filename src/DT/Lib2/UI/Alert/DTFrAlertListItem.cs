/*
 * Xamarin.Forms content view whose constructor builds its child elements from the paired XAML
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Alert
{
    public partial class DTFrAlertListItem : ContentView
    {
        public DTFrAlertListItem()
        {
            InitializeComponent();
        }
    }
}
