/*
 * A navigation page type that passes an optional root page to DSNavigationPage and is marked as
 * IDTObject.
 */
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTNavigationPage : DSNavigationPage, IDTObject
    {
        public DTNavigationPage(Xamarin.Forms.Page root) : base(root)
        {

        }

        public DTNavigationPage() : base()
        {
        }
    }
}
