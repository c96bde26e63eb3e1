/*
 * Scroll container that fills its parent in both directions and scrolls vertically only.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Pdf;
using Android.Runtime;
using Android.Util;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Graphics;
using GALRALIX.Lib.Model;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Print;
using GALRALIX.Lib.Reporting;
using GALRALIX.Lib.Script;
using Java.IO;
using Java.Lang;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GALRALIX.Lib.Utils;
using static GALRALIX.Lib2.Ctrl.Printing.DSPageReflowNO;
using System.Net.Http;
using GALRALIX.Drawing;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTReportScrollView : ScrollView
	{
		public DTReportScrollView() 
		{
			InitializeComponent1();
		}

		/// <summary>
		/// Called from the constructor, so every instance starts with Fill layout options on both
		/// axes and vertical scrolling.
		/// </summary>
		public void InitializeComponent1()
		{
			HorizontalOptions = LayoutOptions.Fill;
			VerticalOptions = LayoutOptions.Fill;
			Orientation = ScrollOrientation.Vertical;
		}
	}
}
