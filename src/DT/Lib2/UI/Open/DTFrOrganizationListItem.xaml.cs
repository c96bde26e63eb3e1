/*
 * Code-behind for a view defined in XAML, with markup parsed at runtime instead of precompiled.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Open
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class DTFrOrganizationListItem : ContentView
    {
        public DTFrOrganizationListItem()
        {
            // Creates the XAML-declared elements here, before any bindings or other code can reach
            // them.
            InitializeComponent();
        }
    }
}
