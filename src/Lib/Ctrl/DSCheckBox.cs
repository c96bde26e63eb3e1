/*
 * Wraps the Xamarin.Forms switch so its toggled state can also be read and set as IsChecked, which
 * maps straight to IsToggled.
 */
using Xamarin.Forms;
using SwitchX = Xamarin.Forms.Switch;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;


namespace GALRALIX.Lib.Ctrl
{
    public class DSCheckBox : SwitchX
    {
        public DSCheckBox()
        {
        }

        public bool IsChecked
        {
            get
            {
                return IsToggled;
            }
            set
            {
                IsToggled = value;
            }
        }
    }
}
