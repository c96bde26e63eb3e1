using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Devices;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.DT.Lib2.UI.Collect;
using GALRALIX.DT.Lib2.UI.Collect.Save;
using GALRALIX.DT.Proc;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using Xunit;

namespace DT.Tests
{
	// Measurements from the device stand-ins (stubs/Devices) through the collectors of src/DT/Lib2/Collect.
	// DTCollectManager.DoCollectInit begins with the DTProc access-code gate, which stays in force, so each
	// test begins behind it: it sets the options and connects as DoCollect does after the gate
	// (SetCollectOptions, SetCollectOptions1, CreateConnections, DoCollectRealTimeInit), runs the collectors
	// through DTCollectBroker as the collect frame does (start, record, stop, merge), then DoCollectRealTimeFinish,
	// DTSaveOffline (BMF) and DTFileRead.
	[Collection("devices")]
	public class DeviceTests
	{
		static readonly object once = new object();
		static IDSUIContext ui;

		// The phone: a main looper, Forms.Init with an activity, uploads of the offline save pointed at the
		// server stand-in on this machine.
		static IDSUIContext Phone()
		{
			lock (once)
			{
				if (ui != null) return ui;
				string dir = Directory.CreateTempSubdirectory("dt-devices").FullName;
				MainThread.Started.Wait();
				Android.Content.Context.HostDataFolder = dir;
				var activity = new Android.App.Activity();
				Xamarin.Forms.Forms.Init(activity, null);
				DSUIContextWrapper.aContextDefault = activity;
				File.WriteAllText(Path.Combine(dir, "users.txt"), "");
				var server = Server.Program.Start(0, dir, Path.Combine(dir, "users.txt"));
				MivoNexContext.G().SetPropString("REGKEY", "", "DBWebServer", server.Url);
				MivoNexContext.G().SetPropString("REGKEY", "", "MYDATADIR", Path.Combine(dir, "Measurements"));
				ui = new DSControl();
				return ui;
			}
		}

		static async Task Until(Func<bool> ok, double seconds)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!ok())
			{
				Assert.True(DateTime.UtcNow < end, "timed out");
				await Task.Delay(50);
			}
		}

		// DoCollect after DoCollectInit: options, connections, the patient and collectors, then the broker started as
		// DTFrCollectFrameBase.OnStart does, waiting until every collector runs.
		static async Task<(DTCollectManager cm, DTCollectBroker broker)> Start(DTDOCollectOptBase opt, DTTestType test, DTPatientInfo patient = null)
		{
			var cm = new DTCollectManager(Phone());
			cm.patientinfo = patient;
			cm.test = test;
			cm.test1 = 1;
			cm.param = new DSHashtable();
			cm.collectOpt = opt;
			cm.collectOptHW1 = opt;
			Assert.Equal(1, await cm.SetCollectOptions());
			Assert.Equal(1, await cm.SetCollectOptions1());
			Assert.Equal(1, await cm.CreateConnections());
			Assert.Equal(1, await cm.SetUpPatientProfile());
			Assert.Equal(1, await cm.DoCollectRealTimeInit());
			var broker = new DTCollectBroker(Phone());
			broker.Collect = (DTCollectBase2)cm.collect;
			broker.Collect1 = (DTCollectBase2)cm.collect1;
			await broker.DoCollectStart();
			await Until(() => cm.collect.ProcessStatus == 2 && (cm.collect1 == null || cm.collect1.ProcessStatus == 2), 20);
			return (cm, broker);
		}

		// bCollect: as the frame's Start, Status 1 is set only once the collector's loop runs, which takes the status it
		// then holds as the one to change from. The frame waits for DataSize > 0, which only the loop sets; before any
		// data, the belt's loop stamps each device (DataDeviceLast) and the Zephyr's counts its empty reads (m).
		// Recording starts when each collector has rebuilt its signals for it.
		static async Task Record(params DTCollectBase[] collects)
		{
			foreach (DTCollectBase2 c in collects.Where(c => c != null))
			{
				await Until(() => c.DataSize > 0 || c.Devices?.Cast<DTHWCollectDevice>().Any(d => d.DataDeviceLast > 0 || d is DTCollectHWZephyrDevice { m: > 0 }) == true, 20);
				var before = c.Device?.S;
				c.Status = 1;
				await Until(() => c.Device?.S != null && c.Device.S != before, 10);
			}
		}

		// bOK: the broker stops the collectors; the frame merges the measurements of collect1 into those of
		// collect (DTFrCollectFrameBase.ToClose); the manager takes them, saves them offline, and the file is read back.
		static async Task<(DTMeasurement taken, DTMeasurement read)> Finish(DTCollectManager cm, DTCollectBroker broker)
		{
			await broker.CollectStop();
			await Until(() => !broker.IsCollectRuning(), 20);
			if (cm.collect1 != null)
				DTCollectBroker.MergeMeasurements(DTCollectBroker.GetSignalsFromDevices(cm.collect.Devices, 2, 0), DTCollectBroker.GetSignalsFromDevices(cm.collect1.Devices, 2, 1));
			Assert.Equal(1, await cm.DoCollectRealTimeFinish());
			DTMeasurement m = cm.measurements[0];
			Assert.Equal(1, await new DTSaveOffline(Phone()).Save(m, cm.collect, true));
			Assert.True(File.Exists(m.measurementinfo.fileName));
			return (m, await new DTFileRead(m.measurementinfo.fileName).ReadBMF());
		}

		static double[] Values(DTChannel ch)
		{
			return Enumerable.Range(0, (int)ch.GetSize(0)).Select(i => ch[i]).ToArray();
		}

		static DTChannel Channel(DTMeasurement m, DTChCatType type, int nth = 0)
		{
			return m[0].Channels.Where(c => c.ch_cattype == type).ElementAt(nth);
		}

		[Fact]
		public async Task MeasurementEndsAtTheAccessCodeGate()
		{
			DTProc.Set("PROC_KEY_PLACEHOLDER");
			Assert.Equal(-1, await new DTCollectManager(Phone()).DoCollectInit());
		}

		[Fact]
		public async Task HeartRateBeltRRIntervals()
		{
			var belt = new HeartRateBelt("C0:11:22:33:44:01", "HRM Belt 1");
			belt.Enter();
			try
			{
				var (cm, broker) = await Start(new DTDOCollectOptHWBluetoothLEBelt(), DTTestType.HRVStressTest);
				await Record(cm.collect);
				double[] rr = { 812, 790, 1004, 955, 870, 640, 733 };
				await belt.Play(rr);
				await Task.Delay(700);
				var (m, read) = await Finish(cm, broker);

				// The RR field of 0x2A37 comes in 1/1024 s; the collector keeps it in ms.
				Assert.Equal(rr, Values(Channel(m, DTChCatType.RR)));
				Assert.Equal(rr, Values(Channel(read, DTChCatType.RR)));
			}
			finally { belt.Leave(); }
		}

		// With Bluetooth off the request asks the user to turn it on (the stand-in's answer turns it on), also when no
		// screen is given; an exception on the main thread is caught here to fail the test rather than the run.
		[Fact]
		public async Task BluetoothOffIsRequestedOnWithoutAScreen()
		{
			Phone();
			Exception thrown = null;
			EventHandler<Android.Runtime.RaiseThrowableEventArgs> caught = (s, e) => { thrown = e.Exception; e.Handled = true; };
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += caught;
			Android.Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled = false;
			try
			{
				Assert.Equal(1, await DTHWBluetoothLEConnect.EnableBluetoothRequest(null));
				await Until(() => Android.Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled || thrown != null, 10);
				Assert.Null(thrown);
			}
			finally
			{
				Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= caught;
				Android.Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled = true;
			}
		}

		[Fact]
		public async Task QhwHw6EcgSamples()
		{
			var hw6 = new QhwHw6("00:80:25:00:00:06", "DANTEST 06") { Family = "HW6C", SerialNumber = "06C0001" };
			// Channel group type 1: one ECG channel of 16-bit values after one status byte a package.
			hw6.Layouts[1] = new QhwGroupLayout { Channels = 1, PackageType = 1, StatusBytes = 1, ValueBytes = 2 };
			var samples = Enumerable.Range(0, 200 * 12).Select(i => new[] { 30000 + (i * 7919) % 4000 }).ToList();
			hw6.Play(1, samples);
			hw6.Enter();
			try
			{
				var (cm, broker) = await Start(new DTDOCollectOptHW6C(), DTTestType.HRVStressTest);
				// The unit's data reaches the collector before recording; the frame's Start (bCollect) does
				// nothing until it has, then the collector rebuilds its signals for the recording.
				var c = (DTCollectBase2)cm.collect;
				await Until(() => c.DataSize > 0, 10);
				var before = c.Device.S;
				await MainThread.Run(async () =>
				{
					// the app's own resources (App.xaml) style the frame
					Xamarin.Forms.Application.Current = new GALRALIX.DT.DTMobileApp.App();
					using var frame = new DTFrCollectFrame { Collect = c };
					await frame.bCollect_Click(frame, EventArgs.Empty);
				});
				await Until(() => c.Device.S != before, 10);
				await Task.Delay(5000);
				hw6.Stop();
				var (m, read) = await Finish(cm, broker);

				// Recording began in the middle of the stream: the channel holds a run of the samples given, in order.
				double[] got = Values(Channel(m, DTChCatType.ECG));
				Assert.True(got.Length >= 200 * 3);
				var given = samples.Select(s => (double)s[0]).ToList();
				Assert.Contains(Enumerable.Range(0, given.Count - got.Length + 1), i => given.Skip(i).Take(got.Length).SequenceEqual(got));
				Assert.Equal(got, Values(Channel(read, DTChCatType.ECG)));
				Assert.Equal("06C0001", ((DTDOCollectOptQHW)cm.collectOpt).hwSN);
			}
			finally { hw6.Leave(); }
		}

		// A vital-sign recording of a HW6 runs in the background service (DTCollectBroker.DoCollectStart); the manager's
		// StopIfAny, as when the collection closes, stops the service and with it the recording.
		[Fact]
		public async Task BackgroundRecordingEndsWhenTheServiceIsStopped()
		{
			var hw6 = new QhwHw6("00:80:25:00:00:16", "DANTEST 16") { Family = "HW6C", SerialNumber = "06C0002" };
			hw6.Layouts[1] = new QhwGroupLayout { Channels = 1, PackageType = 1, StatusBytes = 1, ValueBytes = 2 };
			hw6.Play(1, Enumerable.Range(0, 200 * 60).Select(i => new[] { 30000 + i % 4000 }).ToList());
			hw6.Enter();
			try
			{
				var (_, broker) = await Start(new DTDOCollectOptHW6C(), DTTestType.VitalSign);
				Assert.True(DTCollectBackgroundTask.IsActive);
				await DTCollectBackgroundTask.StopIfAny(Phone());
				await Until(() => !broker.IsCollectRuning(), 20);
			}
			finally { hw6.Leave(); }
		}

		[Fact]
		public async Task MegaEcgSamples()
		{
			var ecg = new MegaEcg("00:19:5D:00:00:07", "WBA_ECG 07");
			ecg.Enter();
			try
			{
				// Chosen on the settings page as a Bluetooth device.
				var (cm, broker) = await Start(new DTDOCollectOptHWMegaECG { ConnectionType = DTHWConnectionType.BluetoothRF }, DTTestType.HRVStressTest);
				var samples = Enumerable.Range(0, 1000 * 10).Select(i => i % 4096).ToList();
				var playing = ecg.Play(samples);
				await Task.Delay(1000);
				await Record(cm.collect);
				await Task.Delay(4000);
				var (m, read) = await Finish(cm, broker);
				await playing;

				// Over Bluetooth the collector keeps one frame in five (200 Hz): a run of every fifth sample given.
				var ch = Channel(m, DTChCatType.ECG);
				Assert.Equal(200, ch.frequency);
				double[] got = Values(ch);
				Assert.True(got.Length >= 200 * 3);
				for (int j = 1; j < got.Length - 1; j++) Assert.Equal((got[0] + 5 * j) % 4096, got[j]);
				Assert.Equal(got, Values(Channel(read, DTChCatType.ECG)));
			}
			finally { ecg.Leave(); }
		}

		[Fact]
		public async Task ZephyrHxMRRIntervals()
		{
			var hxm = new ZephyrHxM("00:07:80:00:00:08", "HXM012345") { Gsr = 21, Temperature = 33, Activity = 7 };
			hxm.Enter();
			try
			{
				var (cm, broker) = await Start(new DTDOCollectOptHWZephyr(), DTTestType.HRVStressTest);
				await Record(cm.collect);
				int[] rr = { 760, 810, 905, 1000, 880, 795 };
				await hxm.Play(rr);
				await Task.Delay(700);
				var (m, read) = await Finish(cm, broker);

				double[] expected = rr.Select(v => (double)v).ToArray();
				Assert.Equal(expected, Values(Channel(m, DTChCatType.RR)));
				Assert.Equal(expected, Values(Channel(read, DTChCatType.RR)));
				Assert.All(Values(m[0].GetChannel(2)), v => Assert.Equal(33, v));
			}
			finally { hxm.Leave(); }
		}

		// Silent while recording: after 20 empty reads in a row the strap's data is lost, and the collector ends with
		// error 107, which the manager reports as a data input error.
		[Fact]
		public async Task ZephyrHxMFallsSilentError107()
		{
			var hxm = new ZephyrHxM("00:07:80:00:00:09", "HXM012346");
			hxm.Enter();
			try
			{
				var (cm, broker) = await Start(new DTDOCollectOptHWZephyr(), DTTestType.HRVStressTest);
				await Record(cm.collect);
				await hxm.Play(new[] { 800, 820, 790 });
				await Until(() => !broker.IsCollectRuning(), 30);
				Assert.Equal(107, cm.collect.Error);
				Assert.Equal(-107, await cm.DoCollectRealTimeFinish());
			}
			finally { hxm.Leave(); }
		}

		// A link closed by CloseConnection keeps the device's address; reconnecting opens that device again, not
		// another paired one.
		[Fact]
		public async Task BluetoothReconnectOpensTheSameDevice()
		{
			var first = new ZephyrHxM("00:07:80:00:00:0A", "HXM000010");
			var second = new ZephyrHxM("00:07:80:00:00:0B", "HXM000011");
			first.Enter();
			second.Enter();
			try
			{
				var conn = new DTHWBluetoothRFConnect();
				var d = (DTHWBTDevice)await conn.Connect("HXM000010");
				d.CloseConnection();
				Assert.Equal(1, await conn.ReconnectDevice(d));
				Assert.Equal(first.Device.Address, d.Code);
				Assert.True(first.IsLinked);
				Assert.False(second.IsLinked);
			}
			finally
			{
				first.Leave();
				second.Leave();
			}
		}

		// An LE scan started again by Connect after a Disconnect runs its own 30 s: the first scan's stop, due 5 s
		// earlier, does not end it.
		[Fact]
		public async Task LeScanStartedAgainRunsItsWholePeriod()
		{
			var belt = new HeartRateBelt("C0:11:22:33:44:0C", "HRM Belt 12");
			var conn = new DTHWBluetoothLEConnect();
			bool found = false;
			conn.onDeviceFoundChange += (d, e) => found = true;
			Assert.Equal(1, await conn.Connect(Phone(), null, null));
			await Task.Delay(5000);
			await conn.Disconnect();
			Assert.Equal(1, await conn.Connect(Phone(), null, null));
			await Task.Delay(26500); // the first scan's 30 s are over, the second scan has 3.5 s left
			belt.Enter();
			try
			{
				await Until(() => found, 3);
			}
			finally
			{
				belt.Leave();
				await conn.Disconnect();
			}
		}

		[Fact]
		public async Task GpsPositionsOfAWorkout()
		{
			var belt = new HeartRateBelt("C0:11:22:33:44:02", "HRM Belt 2");
			belt.Enter();
			var gps = new GpsReceiver { IntervalMs = 2500 };
			try
			{
				// Start Workout: the belt, and GPS attached by CreateConnections as collect1.
				MivoNexContext.G().SetSessionAttribute("DTDOGPSCollectOpt", new DTDOGPSCollectOpt());
				var (cm, broker) = await Start(new DTDOCollectOptHWBluetoothLEBelt(), DTTestType.PhysicalActivity);
				Assert.NotNull(cm.collect1);
				await Record(cm.collect, cm.collect1);
				var beats = belt.Play(Enumerable.Repeat(800.0, 12));
				var fixes = new[] { (46.0569, 14.5058, 295.0, 2.5f), (46.0571, 14.5062, 296.0, 2.7f), (46.0574, 14.5067, 298.0, 3.1f) };
				await gps.Play(fixes);
				await Task.Delay(1500);
				var (m, read) = await Finish(cm, broker);
				await beats;

				// One sample a second of the last fix: each position given, in order.
				double[] Positions(DTMeasurement x) => Values(Channel(x, DTChCatType.GPSLocation, 0)).Where(v => v != 0).Aggregate(new List<double>(), (l, v) => { if (l.Count == 0 || l[^1] != v) l.Add(v); return l; }).ToArray();
				Assert.Equal(fixes.Select(f => f.Item1).ToArray(), Positions(m));
				Assert.Equal(Positions(m), Positions(read));
				Assert.Equal(Values(Channel(m, DTChCatType.GPSLocation, 1)), Values(Channel(read, DTChCatType.GPSLocation, 1)));
			}
			finally
			{
				gps.Stop();
				belt.Leave();
				MivoNexContext.G().SetSessionAttribute("DTDOGPSCollectOpt", null);
			}
		}

		// A workout whose save failed at Stop (server away) stays in the broker's temp file; at the next start the
		// restore question, answered Yes, saves it to the server and deletes the file.
		[Fact]
		public async Task UnsavedRecordingIsRestoredToTheServer()
		{
			var belt = new HeartRateBelt("C0:11:22:33:44:06", "HRM Belt 6");
			belt.Enter();
			using var cloud = new Cloud();
			try
			{
				// Dana, the patient of the home page, is the workout's patient.
				var (cm, broker) = await Start(new DTDOCollectOptHWBluetoothLEBelt { saveType = 3 }, DTTestType.PhysicalActivity, await cloud.Patient());
				await Record(cm.collect);
				await belt.Play(new[] { 800.0, 820, 790 });
				await Task.Delay(700);
				int port = new Uri(cloud.server.Url).Port;
				cloud.server.Dispose();
				var saving = cloud.Save(cm, broker);
				await cloud.Shows("Internet Connection Error");
				cloud.app.Do("answer OK");
				await cloud.Shows("Retry?");
				cloud.app.Do("answer No");
				Assert.Equal(-2, await saving);

				cloud.server = Server.Program.Start(port, cloud.dir, Cloud.users);
				int restored = 0;
				var restoring = MainThread.Run(async () => restored = await new DTCollectManager((IDSUIContext)Xamarin.Forms.Application.Current).DoCollectSetUp());
				await cloud.Shows("restore");
				cloud.app.Do("answer Yes");
				await restoring.WaitAsync(TimeSpan.FromMinutes(1));
				Assert.Equal(-100, restored);
				Assert.Null(await DTCollectBroker.SignalsDataTempGetList());
				string list = cloud.Get("x_measurement.xml?");
				string id = System.Text.RegularExpressions.Regex.Match(list, "<measurement id=\"(\\d+)\"").Groups[1].Value;
				cloud.NamesDana(list);
				var read = await new DTFileRead(Path.Combine(cloud.dir, "files", "m" + id + "_report_file_bmf.bmf")).ReadBMF();
				Assert.Equal(new[] { 800.0, 820, 790 }, Values(Channel(read, DTChCatType.RR)));
			}
			finally { belt.Leave(); }
		}

		[Fact]
		public async Task BeltFallsSilentDataLostThenError107()
		{
			var belt = new HeartRateBelt("C0:11:22:33:44:03", "HRM Belt 3");
			belt.Enter();
			try
			{
				var (cm, broker) = await Start(new DTDOCollectOptHWBluetoothLEBelt(), DTTestType.HRVStressTest);
				await Record(cm.collect);
				await belt.Play(new[] { 800.0, 820, 790 });

				// Silent for more than 5 s: the device's data is marked lost, the collection goes on.
				await Task.Delay(7000);
				Assert.True(cm.collect.Devices[0].DataLost);
				Assert.Equal(2, cm.collect.ProcessStatus);

				// Silent for more than 15 s while recording: the collector ends with error 107, which the manager
				// reports as a data input error.
				await Until(() => !broker.IsCollectRuning(), 15);
				Assert.Equal(107, cm.collect.Error);
				Assert.Equal(-107, await cm.DoCollectRealTimeFinish());
				Assert.Equal(107, cm.error);
				Assert.Null(cm.measurements);
			}
			finally { belt.Leave(); }
		}

		// The app on the host phone (stubs/Host), logged in as demo, with a cloud-service stand-in of its own that holds
		// the patient Dana Demo; the phone's data folder stands in for that of Phone() until Dispose.
		sealed class Cloud : IDisposable
		{
			public Server.ServerHost server;
			public readonly Host.Phone app;
			public readonly string dir = Directory.CreateTempSubdirectory("dt-cloud").FullName, patient;
			readonly string before = Android.Content.Context.HostDataFolder;
			public static readonly string users = Path.Combine(AppContext.BaseDirectory, "users.txt");

			public Cloud()
			{
				Phone();
				server = Server.Program.Start(0, dir, users);
				patient = System.Text.RegularExpressions.Regex.Match(Get("x_patient_edit.xml?d_fname=Dana&d_lname=Demo&d_sex=2&d_birthday=1980-05-01"), " id=\"(\\d+)\"").Groups[1].Value;
				app = new Host.Phone(Path.Combine(dir, "phone"), new Dictionary<string, string> { ["DBWebServer"] = server.Url });
				app.Start();
				app.LogIn("demo", "demo1234");
			}

			public string Get(string query) => new System.Net.Http.HttpClient().GetStringAsync(server.Url + query + "&username=demo&pass=demo1234").Result;

			public Task Shows(string text) => Task.Run(() => app.Shows(text));

			// Dana as DTUIHelper.OpenNavItem hands the patient of the home page to the manager.
			public async Task<DTPatientInfo> Patient() => (await MivoNexContext.G().GetOnlineDataAccess().GetPatient(0, 2, long.Parse(patient))).DoCopyTo(new DTPatientInfo());

			// The measurement names Dana, and her record on the server keeps her name and birth date.
			public void NamesDana(string measurement)
			{
				Assert.Contains("<patient id=\"" + patient + "\" name=\"Dana Demo\"", measurement);
				Assert.Contains("<firstname>Dana</firstname><lastname>Demo</lastname><sex>2</sex><birthday>1980-05-01</birthday>", Get("x_patient.xml?id=" + patient));
			}

			// bOK (the frame keeps the recording in its temp file), then DoCollectSave on the main thread with the app as the manager's screen.
			public async Task<int> Save(DTCollectManager cm, DTCollectBroker broker)
			{
				await broker.CollectStop();
				await Until(() => !broker.IsCollectRuning(), 20);
				Assert.Equal(1, await broker.SignalsDataTempSave(false));
				Assert.Equal(1, await cm.DoCollectRealTimeFinish());
				cm.SetDSContext((IDSUIContext)Xamarin.Forms.Application.Current);
				int res = 0;
				await MainThread.Run(async () => res = await cm.DoCollectSave()).WaitAsync(TimeSpan.FromMinutes(1));
				return res;
			}

			public void Dispose()
			{
				server.Dispose();
				Android.Content.Context.HostDataFolder = before;
			}
		}

		// With the cloud setting DoCollectSave saves through DTSaveOnline: the measurement goes to the server for the patient of
		// the home page, with its signal (in the BMF it uploads), and shows in the app's measurement list.
		[Fact]
		public async Task BeltRecordingSavedOnline()
		{
			var belt = new HeartRateBelt("C0:11:22:33:44:04", "HRM Belt 4");
			belt.Enter();
			using var cloud = new Cloud();
			try
			{
				// saveType 3, as DoCollectInit leaves it past the gate.
				var (cm, broker) = await Start(new DTDOCollectOptHWBluetoothLEBelt { saveType = 3 }, DTTestType.HRVStressTest, await cloud.Patient());
				await Record(cm.collect);
				double[] rr = { 812, 790, 1004, 955 };
				await belt.Play(rr);
				await Task.Delay(700);
				Assert.Equal(1, await cloud.Save(cm, broker));

				string id = cm.measurements[0].measurementinfo.DBID;
				cloud.NamesDana(cloud.Get("x_measurement.xml?id=" + id));
				var bmf = await new DTFileRead(Path.Combine(cloud.dir, "files", "m" + id + "_report_file_bmf.bmf")).ReadBMF();
				Assert.Equal(rr, Values(Channel(bmf, DTChCatType.RR)));
				cloud.app.Do("tap Measurements");
				await cloud.Shows("- HRV Health Assessment |");
			}
			finally { belt.Leave(); }
		}

		// A measurement DTSaveOnline can't upload is kept as <lname><fname>_Y_M_D_H_M_<test>_onl.bmf; once the server is back,
		// DTMainFrameUtils.ProcessOnlineOfflinePendingFiles uploads it and drops the _onl mark.
		[Fact]
		public async Task OnlineSaveLeftPendingIsUploadedLater()
		{
			var belt = new HeartRateBelt("C0:11:22:33:44:05", "HRM Belt 5");
			belt.Enter();
			using var cloud = new Cloud();
			try
			{
				// Dana is the patient of the recording, as the options frame hands her on; saveType 2 saves online.
				var (cm, broker) = await Start(new DTDOCollectOptHWBluetoothLEBelt { saveType = 2 }, DTTestType.HRVStressTest, new DTPatientInfo { fname = "Dana", lname = "Demo", patient_code = cloud.patient });
				await Record(cm.collect);
				await belt.Play(new[] { 812.0, 790, 1004 });
				await Task.Delay(700);
				int port = new Uri(cloud.server.Url).Port;
				cloud.server.Dispose();
				var saving = cloud.Save(cm, broker);
				await cloud.Shows("Retry?");
				cloud.app.Do("answer No");
				Assert.Equal(-2, await saving);
				string file = Directory.GetFiles(cloud.dir, "DemoDana_*_onl.bmf", SearchOption.AllDirectories).Single();

				cloud.server = Server.Program.Start(port, cloud.dir, Cloud.users);
				var uploading = MainThread.Run(() => new GALRALIX.DT.Lib2.UI.DTMainFrameUtils((IDSUIContext)Xamarin.Forms.Application.Current).ProcessOnlineOfflinePendingFiles());
				await cloud.Shows("File Info");
				cloud.app.Do("answer OK");
				await uploading.WaitAsync(TimeSpan.FromMinutes(1));
				Assert.True(File.Exists(file.Replace("_onl.bmf", ".bmf")));
				Assert.Contains("<patient id=\"" + cloud.patient + "\"", cloud.Get("x_measurement.xml?"));
			}
			finally { belt.Leave(); }
		}
	}
}
