/*
 * Reusable view whose layout lives entirely in XAML; construction only loads that markup.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Open
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class DTFrMeasurementListItem : ContentView
    {
        public DTFrMeasurementListItem()
        {
            // Without this call the view stays empty, because its elements exist only in the XAML.
            InitializeComponent();
        }
    }
}
