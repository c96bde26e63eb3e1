/*
 * Derives from the Xamarin.Forms Entry text field and adds no members or behaviour.
 */
using System.Net.Http.Headers;
using Xamarin.Forms;

using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;


namespace GALRALIX.Lib.Ctrl
{
    public class DSTextEditBox : Xamarin.Forms.Entry
    {
        public DSTextEditBox()
        {
        }
    }
}
