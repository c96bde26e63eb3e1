using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.UI.Measurement;
using Xamarin.Forms;
using Xunit;

namespace DT.Tests
{
    /// <summary>
    /// A measurement's results, from its list of report sections to a section's page, for a user logged in
    /// against the server stand-in, which holds the measurement and its result parameters.
    /// </summary>
    [Collection("phone")]
    public class ReportTests : IDisposable
    {
        static Task OnMain(Func<Task> f) => MainThread.Run(f);

        readonly Server.ServerHost server;
        readonly HttpClient http = new HttpClient();

        public ReportTests()
        {
            string dir = Directory.CreateTempSubdirectory("dt-report-server").FullName;
            File.WriteAllText(Path.Combine(dir, "users.txt"), "ann pw 2 35=1&194=1\n");
            server = Server.Program.Start(0, dir, Path.Combine(dir, "users.txt"));
            MivoNexContext.G().SetPropString("REGKEY", "", "DBWebServer", server.Url);
        }

        public void Dispose()
        {
            http.Dispose();
            server.Dispose();
        }

        // A record made as the web portal makes it; returns its id.
        async Task<string> Add(string endpoint, string query)
        {
            string xml = await http.GetStringAsync(server.Url + endpoint + "?username=ann&pass=pw&" + query);
            int i = xml.IndexOf(" id=\"") + 5;
            return xml.Substring(i, xml.IndexOf('"', i) - i);
        }

        static IEnumerable<string> Texts(Element e)
        {
            if (e is Label l && !string.IsNullOrEmpty(l.Text)) yield return l.Text;
            foreach (Element c in ((IElementController)e).LogicalChildren)
                foreach (string t in Texts(c)) yield return t;
        }

        [Fact]
        public Task StressTestResultShowsInTheFirstTabOfItsSection() => OnMain(async () =>
        {
            string pid = await Add("x_patient_edit.xml", "d_fname=Pat&d_lname=Demo");
            string mid = await Add("x_measurement_add.xml", "type=1&status=1&test=3&dt_patient=" + pid + "&statdata=10002=Moderate%20stress");
            // the app's own resources (App.xaml) style the tab bar
            Application.Current = new GALRALIX.DT.DTMobileApp.App();
            var ctx = MivoNexContext.G();
            await ctx.GetOnlineDataAccess().LogOut();
            Assert.NotNull(await ctx.GetOnlineDataAccess().GetUser("ann", "pw"));

            // the measurement lists the stress section, because it holds the stress result
            var measurement = new DTFrMeasurement { MeasurementID = long.Parse(mid) };
            await measurement.OnStart(EventArgs.Empty);
            var section = Assert.Single(measurement.DataList, x => x.NavSubPage == DTResultConst.Page_ResHRVStressTest);

            // the section opens on its first tab, whose page shows the result
            var page = (DTPageBase)await DTUIHelper.GetNavItemPage(section, measurement);
            var tabs = (DTReportTabView)page.ContentView;
            await tabs.OnStart(EventArgs.Empty);
            var first = tabs.DataList[0];
            for (int i = 0; i < 250 && (first.ContentView == null || !Texts(first.ContentView).Contains("Moderate stress")); i++) await Task.Delay(20);
            Assert.NotNull(first.ContentView);
            Assert.Contains("Moderate stress", Texts(first.ContentView));
            // Disposed here, while the app's resources style its tab bar: left to its finalizer it would rebuild the bar
            // on the GC thread, perhaps while a later test builds a new App whose resources are still empty.
            tabs.Dispose();
        });
    }
}
