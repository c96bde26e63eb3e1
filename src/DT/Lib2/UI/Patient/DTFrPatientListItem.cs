/*
 * Xamarin.Forms content view whose contents are set up by its constructor's InitializeComponent
 * call.
 */
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.UI.Patient
{
    public partial class DTFrPatientListItem : ContentView
    {
        public DTFrPatientListItem()
        {
            InitializeComponent();
        }
    }
}
