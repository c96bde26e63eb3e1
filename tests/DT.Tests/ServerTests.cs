using System.IO;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.UI;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.DT.Lib2.UI.Collect;
using GALRALIX.DT.Lib2.UI.Collect.Realtime;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using Xunit;

namespace DT.Tests
{
	// The app's server data access (DTDBDataAccess) against the cloud-service stand-in of stubs/Server,
	// reached through the DBWebServer preference.
	[Collection("server")]
	public class ServerTests
	{
		static Server.ServerHost Start(string dir)
		{
			File.WriteAllText(Path.Combine(dir, "users.txt"), "anna secret7 2 37=1&38=1&TEST_HRVStressTest=1&budget_balance=20\nbob pw9 2 38=1\ntele pw5 2 156=1\n");
			var host = Server.Program.Start(0, dir, Path.Combine(dir, "users.txt"));
			MivoNexContext.G().SetPropString("REGKEY", "", "DBWebServer", host.Url);
			return host;
		}

		// An HRV measurement of Eva Berg: one signal, one channel of three values.
		static DTMeasurement Measurement()
		{
			var m = new DTMeasurement();
			m.patientinfo = new DTPatientInfo { fname = "Eva", lname = "Berg" };
			m.measurementinfo = new DTMeasurementInfo { test = DTTestType.HRVStressTest, date = DSDateTime.Now };
			var sig = new DTSignal { patientinfo = m.patientinfo, measurementinfo = m.measurementinfo, signalinfo = new DTSignalInfo() };
			var ch = new DTChannel { DataType = DSDataType.UInt16 };
			ch.SetSize(3);
			for (int i = 0; i < 3; i++) ch[i] = 800 + i;
			ch.frequency = 1;
			sig.AddChannel(ch);
			m.AddSignal(sig);
			return m;
		}

		[Fact]
		public async Task LoginThenPatientRoundTrip()
		{
			string dir = Directory.CreateTempSubdirectory("dt-server").FullName;
			long id;
			using (Start(dir))
			{
				var da = DTDBDataAccess.G(null);
				DTDBUser user = await da.GetUser("anna", "secret7");
				Assert.Equal(0, da.Error);
				Assert.NotEqual("", user.sid);
				Assert.Equal(1L, user.CheckPermission("38"));
				Assert.Equal(1L, user.CheckPermission("TEST_HRVStressTest"));
				Assert.Equal(20.0, user.budget_balance);

				DTDBPatient saved = await da.AddPatient(new DTDBPatient { firstname = "Eva", lastname = "Berg", sex = 2 });
				Assert.True(saved.ID > 0);
				id = saved.ID;
				var list = await da.GetPatients(0, 1, 0, 1, 0, 0, 0, 0, 0, 0, "Berg", 400, "name");
				Assert.Contains(list, p => p.ID == id && p.firstname == "Eva");
			}
			// The records outlive the server: a new start on the same folder still holds the patient.
			using (Start(dir))
			{
				var da = DTDBDataAccess.G(null);
				await da.GetUser("anna", "secret7");
				Assert.Equal("Berg", (await da.GetPatient(1, 2, id)).lastname);
			}
		}

		[Fact]
		public async Task AnotherUsersPatientIsNotFound()
		{
			using (Start(Directory.CreateTempSubdirectory("dt-server").FullName))
			{
				var da = DTDBDataAccess.G(null);
				await da.GetUser("anna", "secret7");
				long id = (await da.AddPatient(new DTDBPatient { firstname = "Eva", lastname = "Berg" })).ID;
				await da.GetUser("bob", "pw9");
				Assert.Null(await da.GetPatient(1, 2, id));
				Assert.Equal(104, da.Error);
			}
		}

		// The online save (DTSaveOnline.DoSave) opens the report link of the measurement it uploads.
		[Fact]
		public async Task SavedMeasurementBringsItsReportLink()
		{
			using (Start(Directory.CreateTempSubdirectory("dt-server").FullName))
			{
				var da = DTDBDataAccess.G(null);
				await da.GetUser("anna", "secret7");
				long pid = (await da.AddPatient(new DTDBPatient { firstname = "Eva", lastname = "Berg" })).ID;
				DTMeasurement m = Measurement();
				m.GetSignal(0).GetChannel(0).sensor_type = 2;

				DTDBMeasurement saved = await da.AddMeasurement1(pid.ToString(), "", "", m, "D", false, "", "", "", 0);
				Assert.Equal(0, da.Error);
				Assert.EndsWith("u_result.dhtml?id=" + saved.ID, saved.report_obj.url);
				// the channel is stored with its own secondary sensor type, not the primary one
				var stored = (DTDBChannel)m.GetSignal(0).GetChannel(0).online_obj;
				Assert.Equal((2, 1), (stored.sensor_type, stored.sensor_type1));

				// A remote session's log upload (DTCollectBroker, "R") gets the new id back as the text of <result>.
				DTDBMeasurement log = await da.AddMeasurement1(pid.ToString(), "", "", m, null, "R", false, "", "", "", 0);
				Assert.True(log.ID > 0);
			}
		}

		// The offline save's upload of the beat intervals (DTSaveOffline, DTOnline.SendSignalsRR) files them under the
		// measurement's patient.
		[Fact]
		public async Task RRUploadIsFiledUnderThePatientOfTheMeasurement()
		{
			using (Start(Directory.CreateTempSubdirectory("dt-server").FullName))
			{
				// offline: nobody is logged in, the upload goes under the account of the preferences
				var ctx = MivoNexContext.G();
				await ctx.GetOnlineDataAccess().LogOut();
				ctx.SetPropString("REGKEY", "", "ONLINE_LOGIN_USERNAME", "anna");
				ctx.SetPropString("REGKEY", "", "ONLINE_LOGIN_PASSWORT", "secret7");
				string url = await DTOnline.G(null).SendSignalsRR("", "", Measurement(), null);
				Assert.Contains("u_result.dhtml?id=", url);
				var da = DTDBDataAccess.G(null);
				await da.GetUser("anna", "secret7");
				var patients = await da.GetPatients(0, 1, 0, 1, 0, 0, 0, 0, 0, 0, "", 10, "name");
				Assert.Equal("Berg", Assert.Single(patients).lastname);
			}
		}

		// A measurement uploaded as the online save uploads it opens again from the cloud (DTMainFrameUtils.DoOpen).
		[Fact]
		public async Task UploadedMeasurementOpensWithItsValues()
		{
			using (Start(Directory.CreateTempSubdirectory("dt-server").FullName))
			{
				var da = MivoNexContext.G().GetOnlineDataAccess();
				await da.GetUser("anna", "secret7");
				long pid = (await da.AddPatient(new DTDBPatient { firstname = "Eva", lastname = "Berg" })).ID;
				long id = (await da.AddMeasurement1(pid.ToString(), "", "", Measurement(), "D", false, "", "", "", 0)).ID;

				Assert.Equal(1, await new DTMainFrameUtils(null).DoOpen(id));
				var signal = ((DTSignalContext)MivoNexContext.G().GetAppSessionContext().GetSignalContext(0)).Signal;
				DTChannel ch = signal.GetChannel(0);
				Assert.Equal(new double[] { 800, 801, 802 }, new[] { ch[0], ch[1], ch[2] });
				Assert.Equal(3, (int)ch.GetSize());
			}
		}

		// Multi-patient monitoring (HW_TYPE ServerDB) set up as the collect manager does it: options, connection, collector.
		static async Task<DTCollectMultiDB> MultiPatientCollector(DSControl ui)
		{
			var cm = new DTCollectManager(ui) { test = DTTestType.RemoteSessionTest, param = new DSHashtable() };
			cm.collectOpt = cm.collectOptHW1 = new DTDOCollectOptServerDB { ConnectionType = DTHWConnectionType.DBServer };
			Assert.Equal(1, await cm.SetCollectOptions());
			Assert.Equal(1, await cm.SetCollectOptions1());
			Assert.Equal(1, await cm.CreateConnections());
			Assert.Equal(1, await cm.DoCollectRealTimeInit());
			return (DTCollectMultiDB)cm.collect;
		}

		// A remote session of a patient with no name takes the details stored on the phone for its device (CollectDevices),
		// also when they hold a last name but no birth date.
		[Fact]
		public async Task UnnamedRemoteSessionTakesTheStoredDeviceDetails()
		{
			using (Start(Directory.CreateTempSubdirectory("dt-server").FullName))
			{
				var da = MivoNexContext.G().GetOnlineDataAccess();
				await da.GetUser("tele", "pw5");
				var patient = await da.AddPatient(new DTDBPatient { firstname = "Ida" });
				patient.firstname = "";
				await da.AddPatient(patient); // the name is taken off again
				var m = new DTMeasurement();
				m.patientinfo = new DTPatientInfo();
				m.measurementinfo = new DTMeasurementInfo { test = DTTestType.RemoteSessionTest, date = DSDateTime.Now };
				var sig = new DTSignal { patientinfo = m.patientinfo, measurementinfo = m.measurementinfo, signalinfo = new DTSignalInfo() };
				var ch = new DTChannel { frequency = 1, ch_cattype = DTChCatType.SPO2 };
				ch.SetSize(3);
				ch.SetSizeC(3);
				sig.AddChannel(ch);
				m.AddSignal(sig);
				await da.AddMeasurement1(patient.ID.ToString(), "", "", m, "R", false, "", "", "", 0);
				MivoNexContext.G().SetData("dt_data", "CollectDevices", "Device_0", "LastName", "Novak");
				try
				{
					await MainThread.Started;
					var ui = new DSControl();
					var collect = await MultiPatientCollector(ui);
					var broker = new DTCollectBroker(ui) { Collect = collect };
					await broker.DoCollectStart();
					for (int t = 0; t < 150 && collect.Device == null; t++) await Task.Delay(100);

					Assert.Equal("Novak", Assert.IsType<DTHWMultiDBDevice>(collect.Device).S.patientinfo.lname);
					await broker.CollectStop();
				}
				finally { MivoNexContext.G().SetData("dt_data", "CollectDevices", "Device_0", "LastName", ""); }
			}
		}

		// Multi-patient monitoring (HW_TYPE ServerDB) of a remote session the app uploaded ("R"), behind the access-code
		// gate: the manager builds the connection and the collector, the broker runs it; its device holds the patient
		// and the session's values (what the patients page shows), and the events tab's alert row names the patient.
		[Fact]
		public async Task RemoteSessionReachesTheMultiPatientCollector()
		{
			using (var host = Start(Directory.CreateTempSubdirectory("dt-server").FullName))
			{
				var da = MivoNexContext.G().GetOnlineDataAccess();
				await da.GetUser("tele", "pw5");
				long pid = (await da.AddPatient(new DTDBPatient { firstname = "Rita", lastname = "Remote" })).ID;
				var m = new DTMeasurement();
				m.patientinfo = new DTPatientInfo();
				m.measurementinfo = new DTMeasurementInfo { test = DTTestType.RemoteSessionTest, date = DSDateTime.Now };
				var sig = new DTSignal { patientinfo = m.patientinfo, measurementinfo = m.measurementinfo, signalinfo = new DTSignalInfo() };
				var ch = new DTChannel { frequency = 1, ch_cattype = DTChCatType.SPO2 };
				ch.SetSize(5);
				for (int i = 0; i < 5; i++) ch[i] = 95 + i;
				ch.SetSizeC(5); // a remote session sends what its collector holds
				sig.AddChannel(ch);
				// and its position: latitude is GPS sub-type 1, longitude 2
				foreach (var (type1, deg) in new[] { (1, 48.2), (2, 16.4) })
				{
					var gps = new DTChannel { frequency = 1, ch_cattype = DTChCatType.GPSLocation, ch_type1 = type1 };
					gps.SetSize(1);
					gps[0] = deg;
					gps.SetSizeC(1);
					sig.AddChannel(gps);
				}
				m.AddSignal(sig);
				long mid = (await da.AddMeasurement1(pid.ToString(), "", "", m, "R", false, "", "", "", 0)).ID;
				// the portal raises an alert on the session's channel
				await new System.Net.Http.HttpClient().GetStringAsync(host.Url + "x_alert_edit.xml?username=tele&pass=pw5&d_dt_measurement=" + mid + "&d_channel=" + ch.DBID + "&d_type2=1&d_alert_text=Low%20SpO2");

				await MainThread.Started;
				var ui = new DSControl();
				var collect = await MultiPatientCollector(ui);
				DTCollectEventArgs alert = null;
				collect.EventChanged += (s, e) => alert ??= e as DTCollectEventArgs;
				var broker = new DTCollectBroker(ui) { Collect = collect };
				await broker.DoCollectStart();
				for (int t = 0; t < 300 && alert == null; t++) await Task.Delay(100);

				var device = (DTHWMultiDBDevice)collect.Device;
				Assert.Equal(mid, device.resultID);
				Assert.Equal("Rita Remote", device.S.patientinfo.fname + " " + device.S.patientinfo.lname);
				Assert.Equal(97, device.channels_info.channel["spo2"][2]);
				Assert.Equal(48.2, device.channels_info.last_value["gps_latitude"], 6);
				Assert.Equal(16.4, device.channels_info.last_value["gps_longitude"], 6);
				await MainThread.Run(async () =>
				{
					// the patient's tile and the alert row
					Assert.Equal("99%", (await DTFrCwMultiPatientsBase.UpdateDeviceWidget(new DTFrDODeviceValues(), device, collect)).sSpO2);
					var events = new DTFrCwEvents { DataList = new System.Collections.Generic.List<DTFrDOEventItems>() };
					await events.collect_EventChanged(collect, alert);
					Assert.Equal("Rita Remote", events.DataList[0].Text2);
				});
				await broker.CollectStop();
			}
		}
	}
}
