/*
 * Subclass of the Forms ListView whose only member is an empty constructor.
 */
using Android.Graphics.Pdf;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Model;
using GALRALIX.Lib.Printing;
using GALRALIX.Lib.Reporting;
using GALRALIX.Lib.Script;
using GALRALIX.Lib.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTListView : ListView
    {
		public DTListView()
        {
		}
    }
}
