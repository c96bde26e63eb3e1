/*
 * Android web view renderer that installs its own page client, so a DTWebView with DynamicHeight
 * set is resized to the loaded page's content height.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTWebViewRenderer : WebViewRenderer
	{
		Android.Webkit.WebView _webView;

		public DTWebViewRenderer(Android.Content.Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);

			_webView = Control;

			// The client is installed only on first attachment, when there is no old element. If
			// the element is not a DTWebView, _xwebView is null and the client skips resizing.
			if (e.OldElement == null)
			{
				var webViewClient = new DTWebViewClient(this);
				webViewClient._xwebView = e.NewElement as DTWebView;
				_webView.SetWebViewClient(webViewClient);

			}
		}

		class DTWebViewClient : FormsWebViewClient
		{
			public DTWebViewClient(WebViewRenderer renderer) : base(renderer) { }

			public DTWebView _xwebView;
			public override async void OnPageFinished(Android.Webkit.WebView view, string url)
			{

				if (_xwebView != null && _xwebView.DynamicHeight)
				{
					// A non-positive height request is raised to 10 before waiting for the content
					// height.
					if (_xwebView.HeightRequest <= 0)
						_xwebView.HeightRequest = 10;

					// Polls while the content height is still 0, up to 10 times with a 100 ms
					// delay each, so at most about one second. If the page still reports 0, the
					// height request becomes 0.
					for (int i = 10; view.ContentHeight == 0 && i-- > 0; await global::System.Threading.Tasks.Task.Delay(100))
						;

					_xwebView.HeightRequest = (double)(view.ContentHeight);
				}

				base.OnPageFinished(view, url);
			}
		}

	}
}
