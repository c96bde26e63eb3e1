/*
 * Runs the settings page and the menu's web pages against the shared MivoNexContext, with every
 * UI-touching body routed through OnMain. The tests rewrite global preferences in the "REGKEY"
 * section (HW_TYPE, DBWebServer), so each one reads the old value first and writes it back in a
 * finally block. Where HW_TYPE changed, it also reloads the settings, so the next tests in the
 * "phone" collection find the earlier device and server. One test starts a local server over a
 * temporary users file and signs in against it.
 */
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.UI;
using GALRALIX.DT.Lib2.UI.Settings;
using Xamarin.Forms;
using Xunit;

namespace DT.Tests
{
    /// <summary>
    /// The settings page and the web pages of the main menu, on the app's main Looper.
    /// </summary>
    [Collection("phone")]
    public class HomeTests
    {
        /// <summary>
        /// Pages and views are built inside MainThread.Run, and the Task it returns is what xUnit
        /// awaits for the test.
        /// </summary>
        static Task OnMain(Func<Task> f) => MainThread.Run(f);

        [Fact]
        public Task HardwareTypeChosenOnTheSettingsPageIsTheOneTheAppLoads() => OnMain(async () =>
        {
            var ctx = MivoNexContext.G();
            // "85" is only the fallback for a missing preference; whatever comes back is restored
            // in the finally block.
            string before = ctx.GetPropString("REGKEY", "", "HW_TYPE", "85");
            try
            {
                var page = new DTFrSettings();
                await page.SetOptions();
                var grid = page.FindByName<DTPropertyGrid>("pgProperties");
                // The lookup relies on the grid naming each value cell as its ClassId plus
                // "_HW_TYPE_Value"; the cast throws if this property is shown with another cell
                // type.
                var cell = (DTComboBoxCell)grid.FindName((TableView)grid.Content, grid.ClassId + "_HW_TYPE_Value");
                // The item is chosen by its display text, so the test does not depend on list
                // order; First throws if no item reads "HW6C".
                cell.SelectedIndex = cell.Items.IndexOf(cell.Items.Cast<DTListItem>().First(i => i.ToString() == "HW6C"));
                await page.SaveOptions();

                // the app's start reads the settings back from the preferences
                ctx.SetSessionAttribute("DTDOCollectOpt", null);
                // Clearing the cached DTDOCollectOpt first means the type check below can only
                // pass if Load rebuilt it from the saved preference.
                ctx.Settings.Load();
                // Checks both the raw string the page saved and the options class that Load
                // created from it.
                Assert.Equal("45", ctx.GetPropString("REGKEY", "", "HW_TYPE", ""));
                Assert.IsType<DTDOCollectOptHW6C>(ctx.GetSessionAttribute("DTDOCollectOpt"));
            }
            finally
            {
                // the other tests find the default device again
                ctx.SetPropString("REGKEY", "", "HW_TYPE", before);
                // Reloading after the restore brings the session's DTDOCollectOpt back in line
                // with the old HW_TYPE.
                ctx.Settings.Load();
            }
        });

        [Fact]
        public void HW8DataTransferTypeIsKeptAfterARestart()
        {
            var ctx = MivoNexContext.G();
            string before = ctx.GetPropString("REGKEY", "", "HW_TYPE", "85");
            try
            {
                // The option is saved through the settings API, not the page; the reload below
                // must bring back an HW8 object whose DataTransferType survived.
                ctx.Settings.SaveHardwareOptions(1, new DTDOCollectOptHW8 { DataTransferType = GALRALIX.DT.Lib2.UI.Collect.DTTypes.DATA_TRANSFER_AFTER_COLLECTION });
                ctx.SetSessionAttribute("DTDOCollectOpt", null);
                ctx.Settings.Load();
                var opt = Assert.IsType<DTDOCollectOptHW8>(ctx.GetSessionAttribute("DTDOCollectOpt"));
                Assert.Equal(GALRALIX.DT.Lib2.UI.Collect.DTTypes.DATA_TRANSFER_AFTER_COLLECTION, opt.DataTransferType);
            }
            finally
            {
                ctx.SetPropString("REGKEY", "", "HW_TYPE", before);
                ctx.Settings.Load();
            }
        }

        // A page of the menu signs in with the login's name and password, a password with '&' and '+' in it too.
        [Fact]
        public Task WebPageOfTheMenuSignsInWithThePasswordAsTyped() => OnMain(async () =>
        {
            var ctx = MivoNexContext.G();
            string dir = Directory.CreateTempSubdirectory("dt-home-server").FullName;
            // The password holds '&' and '+', which in a query string would split a parameter or
            // read as a space unless encoded.
            File.WriteAllText(Path.Combine(dir, "users.txt"), "cora rose&ivy+1 2 38=1\n");
            // Port 0 lets the server pick a free port; its Url then goes into DBWebServer, so both
            // the data access and the web view talk to it.
            using var server = Server.Program.Start(0, dir, Path.Combine(dir, "users.txt"));
            string before = ctx.GetPropString("REGKEY", "", "DBWebServer", "");
            ctx.SetPropString("REGKEY", "", "DBWebServer", server.Url);
            try
            {
                // Signing in first gives the context the login that the account page must show.
                Assert.NotNull(await ctx.GetOnlineDataAccess().GetUser("cora", "rose&ivy+1"));
                var view = new DTFrWebView { UrlPage = "u_account", UrlParams = "&" };
                await view.OnStart(EventArgs.Empty);
                // Fetches exactly the URL the view built, with its own HttpClient, so the page
                // text is what the server answers for that URL.
                string page = await new HttpClient().GetStringAsync(((UrlWebViewSource)view.WebView.Source).Url);
                Assert.Contains("Signed in as cora", page);
            }
            finally
            {
                // Logs out before the server preference is restored, so the login does not carry
                // into later tests.
                await ctx.GetOnlineDataAccess().LogOut();
                ctx.SetPropString("REGKEY", "", "DBWebServer", before);
            }
        });

        [Fact]
        public Task WebPageOfTheMenuIsOnTheServerOfThePreferences() => OnMain(async () =>
        {
            var ctx = MivoNexContext.G();
            string before = ctx.GetPropString("REGKEY", "", "DBWebServer", "");
            // Nothing is fetched from this loopback address; only the URL the view builds from it
            // is read.
            ctx.SetPropString("REGKEY", "", "DBWebServer", "http://127.0.0.1:9/");
            // as the menu item "My Account" opens it
            var view = new DTFrWebView { UrlPage = "u_account", UrlParams = "&" };
            await view.OnStart(EventArgs.Empty);
            // Restored before the assertion, so a failing check does not leave the preference
            // pointing at the dummy address.
            ctx.SetPropString("REGKEY", "", "DBWebServer", before);
            // Expected form: server base, page name, ".dhtml?", then UrlParams; StartsWith lets
            // the view append more after it.
            Assert.StartsWith("http://127.0.0.1:9/u_account.dhtml?&", ((UrlWebViewSource)view.WebView.Source).Url);
        });
    }
}
