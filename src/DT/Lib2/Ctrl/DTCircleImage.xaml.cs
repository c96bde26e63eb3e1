/*
 * Subclass of CircleImage whose parameterless constructor only calls the base one, adding no
 * behavior of its own.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using Telerik.XamarinForms.Input.Calendar;
using SelectionMode = Telerik.XamarinForms.DataControls.ListView.SelectionMode;
using UXDivers.Artina.Shared;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public partial class DTCircleImage : CircleImage {
        public DTCircleImage() :base()
        {

        }
    }
}
