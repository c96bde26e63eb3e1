using System.Net;
using System.Text;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.UI;
using GALRALIX.DT.Lib2.UI.Home;
using GALRALIX.DT.Lib2.UI.Open;
using GALRALIX.Lib.Ctrl;
using Xamarin.Forms;
using Xunit;

namespace DT.Tests
{
    /// <summary>
    /// Home tiles, main menu and the opening of navigation items, for users logged in through the
    /// app's own data access against a local reply of x_user.xml.
    /// </summary>
    [Collection("UI")]
    public class UITests : IDisposable
    {
        readonly HttpListener server = new HttpListener();
        readonly Dictionary<string, string> groups = new Dictionary<string, string> { ["ann"] = "34&141&194", ["bob"] = "" };

        public UITests()
        {
            Device.PlatformServices ??= new TestPlatform();
            int port = 20000 + Environment.ProcessId % 20000;
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            _ = Task.Run(Serve);
            MivoNexContext.G().SetPropString("REGKEY", "", "DBWebServer", "http://127.0.0.1:" + port + "/");
            Application.Current = new Application();
            // every message box is answered with its cancel button
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName, (p, a) => a.SetResult(false));
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName);
            server.Close();
        }

        // x_user.xml: the user named by the login code, with the groups given above.
        async Task Serve()
        {
            while (server.IsListening)
            {
                var c = await server.GetContextAsync();
                // login_code: Base64 of "username=..&pass=..&today=.." with every byte raised by 4
                byte[] lc = Convert.FromBase64String((c.Request.QueryString["login_code"] ?? "").Replace(' ', '+'));
                string login = Encoding.UTF8.GetString(lc.Select(x => (byte)(x - 4)).ToArray());
                string name = groups.Keys.FirstOrDefault(n => login.StartsWith("username=" + n + "&"));
                string xml = name == null ? "<xml><ERROR ID=\"1\">Login failed</ERROR></xml>"
                    : "<xml><user name=\"" + name + "\" id=\"7\" code=\"\"><sid>S" + name + "</sid><usergroup id=\"1\">" + groups[name] + "</usergroup></user></xml>";
                byte[] b = Encoding.UTF8.GetBytes(xml);
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }
        }

        async Task<DTFrHomeList> LogIn(string user)
        {
            var ctx = MivoNexContext.G();
            ctx.GetOnlineDataAccess().LogOut();
            Assert.NotNull(await ctx.GetOnlineDataAccess().GetUser(user, "pw"));
            ctx.GetPatientContext().PatientID = 5;
            return new DTFrHomeList();
        }

        [Fact]
        public async Task HomeTilesFollowTheUserGroups()
        {
            var tiles = await DTFrHome.GetNavList(await LogIn("ann"));
            Assert.All(tiles, t => Assert.Equal(DTNavigationType.PushModalPage, t.NavigationType));
            var ann = tiles.Select(t => t.Code).ToList();
            Assert.Contains("u_measurement_new_dv", ann);
            Assert.Contains("MeasurementsAssessments", ann);

            var bob = (await DTFrHome.GetNavList(await LogIn("bob"))).Select(t => t.Code).ToList();
            Assert.DoesNotContain("u_measurement_new_dv", bob);
            Assert.DoesNotContain("MeasurementsAssessments", bob);
        }

        [Fact]
        public async Task MainMenuFollowsTheUserGroups()
        {
            var ann = (await DTFrMainMenu.GetMenuList(await LogIn("ann"))).Select(t => t.Code).ToList();
            Assert.Equal("Name", ann.First());
            Assert.Contains("Patients", ann);
            Assert.Contains("Logout", ann);

            var bob = (await DTFrMainMenu.GetMenuList(await LogIn("bob"))).Select(t => t.Code).ToList();
            Assert.DoesNotContain("Patients", bob);
            Assert.Contains("Patient", bob);
            Assert.Contains("Settings", bob);
        }

        [Fact]
        public async Task OpenNavItemOpensEachNavigationType()
        {
            await LogIn("ann");
            var home = DTPageBase.Create(new DTFrHomeList());
            var main = new DTFrMainPage();
            Application.Current.MainPage = main;
            var detail = (DTNavigationPage)main.Detail;
            var root = (DTPageBase)detail.CurrentPage;

            // a page is pushed
            Assert.Equal(1, await DTUIHelper.OpenNavItem(root, new DTDONavItem { NavPageClassType = typeof(ContentPage) }));
            Assert.IsType<ContentPage>(detail.CurrentPage);
            await detail.PopAsync();

            // a view is pushed in a page of its own
            Assert.Equal(1, await DTUIHelper.OpenNavItem(root, new DTDONavItem { NavPageClassType = typeof(DTFrMeasurementList), NavigationType = DTNavigationType.NewNavigationPage }));
            Assert.IsType<DTFrMeasurementList>(((DTPageBase)detail.CurrentPage).ContentView);
            await detail.PopAsync();

            // modal: shown in a dialog until it is closed
            var modal = DTUIHelper.OpenNavItem(root, new DTDONavItem { NavPageClassType = typeof(DTFrMeasurementList), NavigationType = DTNavigationType.PushModalPage });
            while (root.Navigation.ModalStack.Count == 0) await Task.Delay(10);
            var dialog = (DTDialogPage)((NavigationPage)root.Navigation.ModalStack[0]).CurrentPage;
            Assert.IsType<DTFrMeasurementList>(dialog.ContentView);
            dialog.DialogResult = DSDialogBoxResult.OK;
            await dialog.Close();
            Assert.Equal(1, await modal);

            // the detail of the main page is replaced
            Assert.Equal(1, await DTUIHelper.OpenNavItem(root, new DTDONavItem { NavPageClassType = typeof(DTFrMeasurementList), NavigationType = DTNavigationType.NewRootNavigationPage }));
            Assert.IsType<DTFrMeasurementList>(((DTPageBase)((NavigationPage)main.Detail).CurrentPage).ContentView);
        }

        [Fact]
        public async Task TransferTileAsksTheCollectForATransferAfterCollection()
        {
            await LogIn("ann");
            var opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase { IsSDCard = 1, DataTransferType = 0 };
            MivoNexContext.G().SetSessionAttribute("DTDOCollectOpt", opt);
            var tile = (await DTFrHome.GetNavList(new DTFrHomeList())).Single(t => t.Code == "Transfer");
            await DTUIHelper.OpenNavItem(DTPageBase.Create(new DTFrHomeList()), tile);
            Assert.Equal(GALRALIX.DT.Lib2.UI.Collect.DTTypes.DATA_TRANSFER_AFTER_COLLECTION, opt.DataTransferType);
        }

        /// <summary>
        /// What a platform gives Xamarin.Forms, no more: main-thread work run at once, timers, sizes.
        /// </summary>
        class TestPlatform : Xamarin.Forms.Internals.IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => "Test";
            public void BeginInvokeOnMainThread(Action action) => action();
            public Xamarin.Forms.Internals.Ticker CreateTicker() => null;
            public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => input;
            public string GetMD5Hash(string input) => input;
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
            public Xamarin.Forms.Internals.IIsolatedStorageFile GetUserStoreForApplication() => null;
            public void OpenUriAction(Uri uri) { }
            public void QuitApplication() { }
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                _ = Task.Run(async () => { while (callback()) await Task.Delay(interval); });
            }
        }
    }
}
