/*
 * Contract for a split view: a main Xamarin.Forms view, a drawer view, the drawer's length, and
 * whether the drawer is open, each readable and settable.
 */
using GALRALIX.DT.Lib2.SP;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public interface IDTSplitView
    {
        View MainContent
        {
            set;
            get;
        }

        View DrawerContent
        {
            set;
            get;
        }

        double DrawerLength
        {
            set;
            get;
        }

        bool IsOpen
        {
            set;
            get;
        }
    }
}
