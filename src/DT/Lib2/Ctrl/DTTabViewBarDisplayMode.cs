/*
 * Placements of a tab view's bar. Hidden is 1 and the rest count up to CenterRotated at 9, so 0
 * has no name.
 */
using GALRALIX.DT.Lib2.UI;
using GALRALIX.Lib.Ctrl;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public enum DTTabViewBarDisplayMode
    {
        Hidden = 1,
        Top,
        Bottom,
        Left,
        Right,
        Center,
        LeftRotated,
        RightRotated,
        CenterRotated,
    }
}
