/*
 * Row view for the patient list above: a ContentView whose layout is defined by its XAML. The
 * list's item template creates one for each row and wraps it in a ViewCell.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Common;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.UI.Control;
using GALRALIX.DT.Lib2.UI.Common;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public partial class DTFrCwMultiPatientsItem : ContentView
    {
        public DTFrCwMultiPatientsItem()
        {
            InitializeComponent();
        }
    }
}
