/*
 * Derives from DSCheckBox and adds no members or behaviour.
 */
using Xamarin.Forms;
using SwitchX = Xamarin.Forms.Switch;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;


namespace GALRALIX.Lib.Ctrl
{
    public class DSCheckBox2 : DSCheckBox
    {
        public DSCheckBox2()
        {
        }

    }
}
