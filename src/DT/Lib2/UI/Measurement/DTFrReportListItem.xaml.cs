/*
 * Code-behind for a XAML-defined content view that adds no logic beyond loading its own markup.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GALRALIX.DT.Lib2.UI.Measurement
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class DTFrReportListItem : ContentView
    {
        public DTFrReportListItem()
        {
            // Builds the child elements from the XAML, which is parsed at runtime since
            // compilation is skipped.
            InitializeComponent();
        }
    }
}
