/*
 * Derives from DSRadioButton and adds no members or behaviour of its own.
 */
using Xamarin.Forms;
using SwitchX = Xamarin.Forms.Switch;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;


namespace GALRALIX.Lib.Ctrl
{
    public class DSRadioButton2 : DSRadioButton
    {
        public DSRadioButton2()
        {
        }

    }
}
