/*
 * Derives from DSComboBox and adds no members or behaviour.
 */
using Xamarin.Forms;
using GALRALIX.Lib.Drawing;


namespace GALRALIX.Lib.Ctrl
{
    public class DSComboBox2 : DSComboBox
    {
        public DSComboBox2()
        {
        }

    }
}
