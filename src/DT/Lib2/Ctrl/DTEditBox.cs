/*
 * Subclass of the Forms Entry with only an empty constructor, so it behaves like a plain Entry.
 */
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Views;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Model;
using GALRALIX.Lib.Print;
using GALRALIX.Lib.Printing;
using GALRALIX.Lib.Reporting;
using GALRALIX.Lib.Script;
using GALRALIX.Lib.Utils;
using Java.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTEditBox : Entry
	{
		public DTEditBox()
		{
		}
	}
}
