/*
 * Delegate for property grid events that carry a DTPropertyGridSpecEventArgs.
 */
using GALRALIX.DT.Lib2.UI;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Drawing;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public delegate void DTPropertyGridEventHandler(object sender, DTPropertyGridSpecEventArgs e);
}
