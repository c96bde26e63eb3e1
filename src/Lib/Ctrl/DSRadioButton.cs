/*
 * Derives from DSCheckBox, so it is a switch exposed as IsChecked, and adds nothing.
 */
using Xamarin.Forms;
using SwitchX = Xamarin.Forms.Switch;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;


namespace GALRALIX.Lib.Ctrl
{
    public class DSRadioButton : DSCheckBox
    {
        public DSRadioButton()
        {
        }
    }
}
