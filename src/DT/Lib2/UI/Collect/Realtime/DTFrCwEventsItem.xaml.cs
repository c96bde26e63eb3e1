/*
 * Code-behind for one event row view; it only loads its XAML layout.
 */
using GALRALIX.Lib.Ctrl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public partial class DTFrCwEventsItem : ContentView
    {
        public DTFrCwEventsItem()
        {
            InitializeComponent();
        }
    }
}
