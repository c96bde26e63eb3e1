/*
 * Shows a web page in a Xamarin.Forms WebView whose address comes from view parameters. SetParams
 * copies Title, IgnoreIsLoadedOnStart, Url, UrlPage and UrlParams from the parameter table.
 * OnStart then calls DoRefreshing, which either loads Url as given or builds an address from a
 * server base, UrlPage and UrlParams. When UrlParams holds no login field, device and login query
 * fields are appended. Both constructors set IgnoreIsLoadedOnStart to true, so the page reloads on
 * every start unless a parameter turns this off.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib2;
using GALRALIX.DT.Lib2.Ctrl;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DTFrWebView : DTViewBase
    {

        /// <summary>
        /// Getters read these bindable values, so the private fields below are written only through
        /// the property setters.
        /// </summary>
        public static BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(DTFrWebView), "", Xamarin.Forms.BindingMode.OneWay);
        public static BindableProperty UrlPageProperty = BindableProperty.Create(nameof(UrlPage), typeof(string), typeof(DTFrWebView), "", Xamarin.Forms.BindingMode.OneWay);
        public static BindableProperty UrlParamsProperty = BindableProperty.Create(nameof(UrlParams), typeof(string), typeof(DTFrWebView), "", Xamarin.Forms.BindingMode.OneWay);
        public WebView WebView { get; set; }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set
            {
                SetValue(UrlProperty, value);
                url = value;
            }
        }
        private string url;

        public string UrlPage
        {
            get { return (string)GetValue(UrlPageProperty); }
            set
            {
                SetValue(UrlPageProperty, value);
                urlPage = value;
            }
        }
        private string urlPage;

        public string UrlParams
        {
            get { return (string)GetValue(UrlParamsProperty); }
            set
            {
                SetValue(UrlParamsProperty, value);
                urlParams = value;
            }
        }
        private string urlParams;

        public DTFrWebView(IDSContext context) : base(context)
        {
            InitializeComponent();
            WebView = webView;

            IgnoreIsLoadedOnStart = true;
            if (!DTUIHelper.IsTablet()) NavigationBarViewType = 4;
        }
        public DTFrWebView() : base()
        {
            InitializeComponent();
            WebView = webView;

            IgnoreIsLoadedOnStart = true;
            if (!DTUIHelper.IsTablet()) NavigationBarViewType = 4;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the public reference is cleared; the XAML webView field is left as is.
            WebView = null;
            base.Dispose(disposing);
        }

        public override void SetParams(DSHashtable ht)
        {
            base.SetParams(ht);
            if (ht != null)
            {
                // Title is applied only when non-empty. The URL keys are applied whenever present,
                // so an empty "Url" value clears an earlier one.
                if ((GetParamStr("Title") ?? "") != "") this.Title = GetParamStr("Title");
                if (GetParam("IgnoreIsLoadedOnStart") != null) IgnoreIsLoadedOnStart = DSConvert.ToBool(GetParamStr("IgnoreIsLoadedOnStart"));
                if (GetParam("Url") != null) this.Url = GetParamStr("Url");
                if (GetParam("UrlPage") != null) this.UrlPage = GetParamStr("UrlPage");
                if (GetParam("UrlParams") != null) this.UrlParams = GetParamStr("UrlParams");
            }
        }

        public async override ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            // A value of 2 marks the view as loaded; the flag forces a reload even then.
            if (IsViewLoaded < 2 || IgnoreIsLoadedOnStart)
            {
                await DoRefreshing();
                IsViewLoaded = 2;
            }
        }

        protected virtual async Task<int> DoRefreshing()
        {

            // A full Url takes priority and skips all parameter building.
            if ((Url ?? "") != "")
            {
                webView.Source = Url;
            }
            else if ((UrlPage ?? "") != "")
            {
                // A bare name such as "help" becomes "help.dhtml", while "a.html" or "x/y" stay
                // unchanged. The result is written back to UrlPage, so later refreshes do not
                // append the suffix again.
                if (UrlPage.IndexOf(".") < 0 && UrlPage.IndexOf("/") < 0) UrlPage = UrlPage + ".dhtml";
                // The "?" is always added, so empty or null UrlParams leave the address ending in
                // "?".
                var url = GetPropString("VAL", "", "DBWebServer", "https://my.portal.example/") + UrlPage + "?" + UrlParams;
                // Existing username, logincode or session_id parameters mean the caller supplies
                // its own login, so no extras are added.
                if (UrlParams is null || (UrlParams.IndexOf("username=") < 0 && UrlParams.IndexOf("logincode=") < 0 && UrlParams.IndexOf("session_id=") < 0))
                {
                    url = GetExtraUrlParams(url);
                }
                webView.Source = url;
            }
            return 1;
        }

        public string GetExtraUrlParams(string url)
        {
            var view_mode = GetDTUtils().GetWebViewMode();
            var res = "";
            // Each field starts with "&" and is added only if its name is absent from url, so
            // "base/help.dhtml?" becomes "base/help.dhtml?&view_mode=...".
            if (url is null || url.IndexOf("view_mode=") < 0) res += "&view_mode=" + view_mode;
            if (url is null || url.IndexOf("device_type=") < 0) res += "&device_type=" + Device.RuntimePlatform;
            if (url is null || url.IndexOf("device_idiom=") < 0) res += "&device_idiom=" + Device.Idiom.ToString();
            // If Device.Info is null, the three parts are empty and the value is "__".
            if (url is null || url.IndexOf("device_screensize=") < 0) res += "&device_screensize=" + Device.Info?.PixelScreenSize.Width + "_" + Device.Info?.PixelScreenSize.Height + "_" + Device.Info?.ScalingFactor;
            // The login string is appended whatever url already holds.
            res += GetAppContext().GetOnlineDataAccess().GetWebLoginStr1();
            return url + res;
        }



    }

}
