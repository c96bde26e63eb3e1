using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.UI;
using GALRALIX.DT.Lib2.UI.Home;
using GALRALIX.DT.Lib2.UI.Open;
using GALRALIX.DT.Lib2.UI.Collect;
using GALRALIX.DT.Lib2.UI.Collect.Realtime;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Base;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;
using Xunit;

namespace DT.Tests
{
    /// <summary>
    /// Home tiles, main menu and the opening of navigation items, for users logged in through the
    /// app's own data access against a local reply of x_user.xml.
    /// </summary>
    // Application.Current and the main Looper are the process's own, shared with the phone tests: never at the same time
    [Collection("phone")]
    public class UITests : IDisposable
    {
        static Task OnMain(Func<Task> f) => MainThread.Run(f);

        readonly Server.ServerHost server;

        public UITests()
        {
            string dir = Directory.CreateTempSubdirectory("dt-ui-server").FullName;
            File.WriteAllText(Path.Combine(dir, "users.txt"), "ann pw 2 34=1&141=1&194=1\nbob pw 2 38=1\n");
            server = Server.Program.Start(0, dir, Path.Combine(dir, "users.txt"));
            MivoNexContext.G().SetPropString("REGKEY", "", "DBWebServer", server.Url);
            // every message box is answered with its cancel button
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName, (p, a) => a.SetResult(false));
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName);
            server.Dispose();
        }

        async Task<DTFrHomeList> LogIn(string user)
        {
            var ctx = MivoNexContext.G();
            await ctx.GetOnlineDataAccess().LogOut();
            Assert.NotNull(await ctx.GetOnlineDataAccess().GetUser(user, "pw"));
            ctx.GetPatientContext().PatientID = 5;
            return new DTFrHomeList();
        }

        [Fact]
        public Task HomeTilesFollowTheUserGroups() => OnMain(async () =>
        {
            var tiles = await DTFrHome.GetNavList(await LogIn("ann"));
            Assert.All(tiles, t => Assert.Equal(DTNavigationType.PushModalPage, t.NavigationType));
            var ann = tiles.Select(t => t.Code).ToList();
            Assert.Contains("u_measurement_new_dv", ann);
            Assert.Contains("MeasurementsAssessments", ann);

            var bob = (await DTFrHome.GetNavList(await LogIn("bob"))).Select(t => t.Code).ToList();
            Assert.DoesNotContain("u_measurement_new_dv", bob);
            Assert.DoesNotContain("MeasurementsAssessments", bob);
        });

        [Fact]
        public Task MainMenuFollowsTheUserGroups() => OnMain(async () =>
        {
            var ann = (await DTFrMainMenu.GetMenuList(await LogIn("ann"))).Select(t => t.Code).ToList();
            Assert.Equal("Name", ann.First());
            Assert.Contains("Patients", ann);
            Assert.Contains("Logout", ann);

            var bob = (await DTFrMainMenu.GetMenuList(await LogIn("bob"))).Select(t => t.Code).ToList();
            Assert.DoesNotContain("Patients", bob);
            Assert.Contains("Patient", bob);
            Assert.Contains("Settings", bob);
        });

        [Fact]
        public Task OpenNavItemOpensEachNavigationType() => OnMain(async () =>
        {
            await LogIn("ann");
            // the app's own resources (App.xaml) style the main page
            Application.Current = new GALRALIX.DT.DTMobileApp.App();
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
        });

        // a layout of the app's own markup (DTView.LoadXaml reads it through DSXamlReader)
        [Fact]
        public Task MarkupWithAStyledRootACommentAndAWrapPanelLoadsWhole() => OnMain(async () =>
        {
            Application.Current = new GALRALIX.DT.DTMobileApp.App();
            var root = (StackLayout)await DSXamlReader.Load(
                "<StackLayout Style='{StaticResource DTNavigationBarStyle}'>" +
                "<ContentView><!-- the title --><Label Text='Title'/></ContentView>" +
                "<DSWrapPanel><Label Text='A'/><Label Text='B'/></DSWrapPanel>" +
                "</StackLayout>");
            Assert.Equal(Color.FromHex("#2052A3"), root.BackgroundColor);
            Assert.Equal("Title", ((Label)((ContentView)root.Children[0]).Content).Text);
            Assert.Equal(new[] { "A", "B" }, ((Layout<View>)root.Children[1]).Children.Select(c => ((Label)c).Text));
        });

        // a radio button of the app's own markup is made and kept in its layout
        [Fact]
        public Task MarkupWithADTRadioButtonKeepsIt() => OnMain(async () =>
        {
            var root = (StackLayout)await DSXamlReader.Load("<StackLayout><DTRadioButton IsVisible='False'/></StackLayout>");
            Assert.False(Assert.IsType<DTRadioButton>(Assert.Single(root.Children)).IsVisible);
        });

        // A view kept on unload (as the live collect views keep themselves) inside a view that is disposed:
        // the kept view and what it holds stay alive.
        [Fact]
        public Task DisposingAViewLeavesAKeptViewWhole() => OnMain(() =>
        {
            var inner = new DSView();
            var kept = new DSView { IsDestroyOnUnload = 0, Content = new StackLayout { Children = { inner } } };
            var outer = new DSView { Content = new StackLayout { Children = { kept } } };

            outer.Dispose();

            Assert.False(kept.IsDestroyed);
            Assert.False(inner.IsDestroyed);
            return Task.CompletedTask;
        });

        [Fact]
        public Task TransferTileAsksTheCollectForATransferAfterCollection() => OnMain(async () =>
        {
            await LogIn("ann");
            var opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase { IsSDCard = 1, DataTransferType = 0 };
            MivoNexContext.G().SetSessionAttribute("DTDOCollectOpt", opt);
            var tile = (await DTFrHome.GetNavList(new DTFrHomeList())).Single(t => t.Code == "Transfer");
            // the page is on screen: the platform delivers the alerts raised on it (answered with cancel)
            var page = DTPageBase.Create(new DTFrHomeList());
            page.IsPlatformEnabled = true;
            await DTUIHelper.OpenNavItem(page, tile);
            Assert.Equal(GALRALIX.DT.Lib2.UI.Collect.DTTypes.DATA_TRANSFER_AFTER_COLLECTION, opt.DataTransferType);
        });

        // The live channels view of a device on the QHW collector; SetChannel fills a graph as SetChannels does.
        static DTFrCwChannelsBase LiveView(DTSignal sig)
        {
            var qhw = new GALRALIX.DT.Lib2.Collect.DTCollectQHW(null) { CollectOptions = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase() };
            var dev = new GALRALIX.DT.Lib2.Collect.DTHWCollectDevice { S = sig };
            return new DTFrCwChannelsBase { collect = qhw, activeCDevice = new DTCDevice { D = dev } };
        }

        static DTChannel Channel(DTChCatType type, double vstart, double vstep, double raw)
        {
            var ch = new DTChannel(100) { ch_cattype = type, VStart = vstart, VStep = vstep, Min = -1000, Max = 1000 };
            ch.SetSizeC(100);
            for (int i = 0; i < 100; i++) ch[i] = raw;
            return ch;
        }

        // Two columns of graphs where one slot holds no graph (its create hook gave none): the four channels are all shown.
        [Fact]
        public Task LiveChannelsGridPlacesEveryChannelPastAnEmptySlot() => OnMain(async () =>
        {
            var sig = new DTSignal { measurementinfo = new DTMeasurementInfo() };
            var view = LiveView(sig);
            var gv = new DSGVCtrl[] { new DSGVCtrl(), null, new DSGVCtrl(), new DSGVCtrl(), new DSGVCtrl() };
            foreach (var g in gv.Where(g => g != null))
                await view.SetChannel(g, Channel(DTChCatType.ECG, 0, 1, 100), sig, sig.measurementinfo, 1, 1);
            view.GV = gv;

            await view.OnResizeGraphics(gv, gv.Length, new DSRectangle(0, 0, 400, 400), null, true, true, DTChannelsArrangeMode.Columns2);

            Assert.All(gv.Where(g => g != null), g => Assert.True(g.Visible));
        });

        // Units set to imperial on the settings page: a temperature channel of 30 C + raw * 0.01 shows 36.5 C as 97.7 F,
        // on its scale and in its value.
        [Fact]
        public Task LiveTemperatureShowsInFahrenheit() => OnMain(async () =>
        {
            var ctx = MivoNexContext.G();
            ctx.SetPropString("REGKEY", "", "UNITS", "1");
            ctx.SetSessionAttribute("UNITS", "1");
            try
            {
                var sig = new DTSignal { measurementinfo = new DTMeasurementInfo() };
                var view = LiveView(sig);
                var g = new DSGVCtrl();
                view.GV = new[] { g };
                await view.SetChannel(g, Channel(DTChCatType.Temperature, 30, 0.01, 650), sig, sig.measurementinfo, 1, 1);
                view.collect_DataChanged_Channel(g, 0, 100, 1, false);

                var data = (DSGVModelData1D)((DSGVModel1D)g.GV.ModelList[0]).Data;
                Assert.Equal(97.7, 650 * data.RScale.VScale + data.RScale.V, 6);
                Assert.EndsWith(": 97.7F", g.Text);
            }
            finally
            {
                ctx.SetPropString("REGKEY", "", "UNITS", "0");
                ctx.SetSessionAttribute("UNITS", "0");
            }
        });

        // A property grid over one value; GetItems reads the shown cells back into the data, as a page's save does.
        static DTPropertyGridData GridData(string code, Type type, string category, string editor, object value, DSHashtable list = null)
        {
            var data = new DTPropertyGridData();
            data[code] = value;
            data.Properties.Add(new DTPropertyGridSpec(code, type, category, "", null, code, false, editor, null, list, null));
            return data;
        }

        // A read-only grid shows a list value by its label: reading it back keeps the key.
        [Fact]
        public Task ReadOnlyPropertyGridKeepsTheListKey() => OnMain(() =>
        {
            var list = new DSHashtable();
            list[1] = "Male";
            list[2] = "Female";
            var grid = new DTPropertyGrid { ReadOnly = true, Items = GridData("Sex", typeof(int), "", "ComboBox", 2, list) };
            Assert.Equal(2, ((DTPropertyGridData)grid.GetItems())["Sex"]);
            return Task.CompletedTask;
        });

        // A photo at a web address: reading the grid back keeps the whole address.
        [Fact]
        public Task PropertyGridKeepsAWebImageAddress() => OnMain(() =>
        {
            var grid = new DTPropertyGrid { Items = GridData("Image", typeof(string), "", "Image", "http://127.0.0.1:8080/photo.png") };
            Assert.Equal("http://127.0.0.1:8080/photo.png", ((DTPropertyGridData)grid.GetItems())["Image"]);
            return Task.CompletedTask;
        });

        // Grouped by category without sorting, with rows that have no category: they share one section.
        [Fact]
        public Task PropertyGridGroupsRowsWithoutACategory() => OnMain(() =>
        {
            var data = GridData("A", typeof(string), null, "EditBox", "a");
            data.Properties.Add(new DTPropertyGridSpec("B", typeof(string), "Profile", "", null, "B", false, "EditBox", null, null, null));
            data.Properties.Add(new DTPropertyGridSpec("C", typeof(string), null, "", null, "C", false, "EditBox", null, null, null));
            var grid = new DTPropertyGrid { Sorting = false, Items = data };
            Assert.Equal(new[] { 2, 1 }, ((TableView)grid.Content).Root.Select(s => s.Count));
            return Task.CompletedTask;
        });

        // The second drawer, pushing the main content aside, is as wide as its own default.
        [Fact]
        public Task SecondDrawerPushesTheMainContentByItsOwnWidth() => OnMain(async () =>
        {
            var split = new DTSplitView2 { Drawer2Type = 3, MainContent = new BoxView() };
            await split.OpenDrawer2(true);
            Assert.Equal(300, ((View)split.MainContent.Parent).Margin.Right);
        });

        // Event markers by category (mode 3) on a graph without a recording channel and on a second, sleep graph:
        // an ECG event is left off the sleep graph only.
        [Fact]
        public Task MarkerOfAnotherCategoryStaysOnTheMainGraph() => OnMain(async () =>
        {
            var gv = new DSGVCtrl();
            var gv1 = new DSGVCtrl();
            var events = new DSArrayListEvent();
            events.Add(new DTEvent { Time = 2, SeverityLevel = 1, Status = (int)DTEventStatus.New, ChCatType = DTChCatType.ECG, ChannelType = (int)DTChannelType.ECG_1 });

            await DTChannelTools.G(MivoNexContext.G()).SetGVMarkers(gv, gv1, new DTChannelMarkers(events, null), 3, 0, 1, 1, DTChCatType.Sleep);

            Assert.Single(gv.GV.ModelList.GetModelFigure().FigureList);
            Assert.Empty(gv1.GV.ModelList.GetModelFigure().FigureList);
        });

        // A graph of stored items (DSData cells) kept at half resolution along X: saved with its model,
        // read into a new model, and a cell then set to a number.
        [Fact]
        public void HalfScaleDSDataGraphSavesLoadsAndTakesANumber()
        {
            var model = new DSGVModel2D { Data = new DSGVModelData2D(DSDataType.DSData, DSDataType.Byte, DSDataType.Byte) { DataXScale = 0.5 } };
            var data = (DSGVModelData2D)model.Data;
            data.DataYSize = 2;
            data.DataXSize = 4;
            data.SetObjValue(new DSDataDouble { data = 7 }, 0, 1);

            var loaded = new DSGVModel2D();
            loaded.FromHashtable(model.ToHashtable());
            loaded.Data[0, 0] = 5;

            Assert.Equal(5, loaded.Data[0, 0]);
            Assert.Equal(7, loaded.Data[0, 1]);
        }
    }
}
