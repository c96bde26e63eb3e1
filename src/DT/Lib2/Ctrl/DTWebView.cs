/*
 * Web view whose content comes from a dynamic-value expression evaluated through DTUIHelper.
 * DynamicHeight is read by DTWebViewRenderer, which resizes the view to its page height when it is
 * set.
 */
using Android.Runtime;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Model;
using GALRALIX.Lib.Reporting;
using GALRALIX.Lib.Script;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.Excel;
using GALRALIX.Lib2.Ctrl.Excel;
using GALRALIX.Lib2.Ctrl.Printing;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTWebView : WebView
	{
		public string DynamicValue { get; set; }
		public bool DynamicHeight { get; set; }

		public virtual async Task SetDynamicValue()
		{
			await SetDynamicValue(DynamicValue);
		}

		public virtual async Task SetDynamicValue(string dv)
		{
			object o = await BuildDynamicValue(dv);
			// Only a non-empty string result changes the content. Anything else leaves the current
			// page.
			if (o != null && o is String && ((string)o) != "")
			{
				String s = DSConvert.GetString(o);
				DSAsyncHelper.RunOnUIThread(
				async ()=>
				{
					// Waits 200 ms on the UI thread before setting Source.
					await DSAsyncHelper.SleepAsync(200);
					// Text starting with "http" (which also covers "https"), "/" or "\" is loaded
					// as an address. Anything else is shown as HTML markup. Example: "<b>Hi</b>"
					// becomes an HtmlWebViewSource.
					if (s.IndexOf("http")==0 || s.IndexOf("/")==0 || s.IndexOf("\\")==0)
						Source = s;
					else
						Source = new HtmlWebViewSource() {Html = s };
				},
					(VisualElement)null
				);
			}
		}
		public virtual async Task<object> BuildDynamicValue(string s)
		{
			return await DTUIHelper.BuildDynamicValue(s, this);
		}
	}
}
