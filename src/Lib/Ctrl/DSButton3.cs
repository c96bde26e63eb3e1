using Xamarin.Forms;

using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
#if ANDROID
using Android.Animation;
#endif


namespace GALRALIX.Lib.Ctrl
{
    public class DSButton3 : DSButton
    {
        public DSButton3()
        {
        }
    }
}
