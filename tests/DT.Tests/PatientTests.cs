/*
 * Drives the app end to end for two server users, an organisation user and a distributor, who
 * share the password pw. The constructor starts a fresh server in a temporary folder and seeds one
 * patient and one alert for that patient over plain HTTP. It then starts a phone whose settings
 * point at that server and carry the device token tok1. Each test logs in through the screen, acts
 * with Do, waits with Shows, and then checks the server's records through Get, so the server sees
 * both the phone's requests and the test's own.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Firebase.Messaging;
using GALRALIX.DT;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.UI.Alert;
using Host;
using Xamarin.Forms;
using Xunit;

namespace DT.Tests
{
    /// <summary>
    /// An organisation user's patients and alerts, a distributor's organisations, the log-out and the push registration,
    /// from the start of the app (the host) against the cloud-service stand-in.
    /// </summary>
    [Collection("phone")]
    public class PatientTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own server and phone; Dispose
        /// stops the server.
        /// </summary>
        readonly Server.ServerHost server;
        readonly HttpClient web = new HttpClient();
        readonly Phone phone;
        /// <summary>
        /// Ids of the seeded patient and alert, read by Id from the edit replies.
        /// </summary>
        readonly string patient, alert;

        public PatientTests()
        {
            string dir = Directory.CreateTempSubdirectory("dt-patient-server").FullName;
            // One user per line; both lines carry the password pw that Get and the logins use.
            File.WriteAllText(Path.Combine(dir, "users.txt"), "org pw 2 34=1&35=1&37=1&38=1&194=1\ndist pw 2 5=1&34=1&35=1&194=1\n");
            server = Server.Program.Start(0, dir, Path.Combine(dir, "users.txt"));
            // the web portal puts a patient and an alert in
            patient = Id(Get("x_patient_edit.xml?d_fname=Anna&d_lname=Alpha&d_sex=2&d_weight=61"));
            // The alert names the patient just made, so it must be created after the patient.
            alert = Id(Get("x_alert_edit.xml?d_dt_patient=" + patient + "&d_type1=1&d_channel_type=1002&d_alert_value=128&d_alert_units=bpm&d_alert_text=High%20heart%20rate"));
            phone = new Phone(Directory.CreateTempSubdirectory("dt-patient-phone").FullName, new Dictionary<string, string> { ["DBWebServer"] = server.Url, ["DEVICE_TOKEN"] = "tok1" });
            phone.Start();
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// The query must already hold its '?' part, because the credentials are appended with
        /// '&amp;'; the call blocks until the reply arrives.
        /// </summary>
        string Get(string query, string user = "org")
        {
            return web.GetStringAsync(server.Url + query + "&username=" + user + "&pass=pw").Result;
        }

        static string Id(string reply)
        {
            // Takes the first id attribute in the reply, so <patient id="12"> gives 12; with no
            // match the group's value is empty.
            return System.Text.RegularExpressions.Regex.Match(reply, " id=\"(\\d+)\"").Groups[1].Value;
        }

        [Fact]
        public void ProfileEditSavesTheWeightAndBirthDateAndTheDashboardOpensTheMeasurements()
        {
            phone.LogIn("org", "pw");
            phone.Do("tap menu");
            phone.Do("tap Persons");
            phone.Shows("- Anna Alpha");
            phone.Do("tap Anna");
            phone.Shows("Weight — 61kg");
            phone.Do("tap Edit");
            phone.Shows("Weight (kg): [61]");
            phone.Do("type \"Weight (kg)\" 64");
            // The date is picked month first: 06/05/1990 is stored as 1990-06-05, as the checks
            // below show.
            phone.Do("pick \"Birth Date\" 06/05/1990");
            phone.Do("tap Save");
            phone.Shows("Weight — 64kg");
            string saved = Get("x_patient.xml?id=" + patient);
            Assert.Contains("<weight>64</weight>", saved);
            Assert.Contains("<birthday>1990-06-05</birthday>", saved);
            phone.Do("tap Measurements");
            phone.Shows("=== Measurements");
        }

        [Fact]
        public void AlertListShowsTheAlertsAndOpensOne()
        {
            phone.LogIn("org", "pw");
            // no menu item or tile leads here in this product (it needs a telemonitoring or sleep client): the list is opened as its tile would
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(async () =>
            {
                // Assumes the main page is a flyout whose detail is a navigation page; this runs
                // on the main looper because Forms pages are touched there.
                var root = (DTPageBase)((NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail).CurrentPage;
                await DTUIHelper.OpenNavItem(root, new DTDONavItem { NavPageClassType = typeof(DTFrAlertList), ParamsString = "OnItemSelectMode=3&PatientID=" + patient });
            });
            phone.Shows("- High heart rate: 128 bpm | Anna Alpha");
            phone.Do("tap High heart rate");
            // The opened alert shows an address that carries the seeded alert's id.
            phone.Shows("u_alert_view.dhtml?id=" + alert + "&");
        }

        [Fact]
        public void DistributorReportsShowTheMeasurementsOfTheTappedOrganisationsPatients()
        {
            foreach (string org in new[] { "North", "South" })
            {
                // Each organisation gets one patient and one measurement, all made as the
                // distributor.
                string o = Id(Get("x_organization_edit.xml?d_name=" + org, "dist"));
                string p = Id(Get("x_patient_edit.xml?d_fname=" + org + "&d_lname=Pat&d_dt_organization=" + o, "dist"));
                Get("x_measurement_add.xml?test=3&dt_patient=" + p + "&dt_organization=" + o, "dist");
            }
            phone.LogIn("dist", "pw");
            phone.Do("tap menu");
            phone.Do("tap Reports");
            phone.Shows("North");
            phone.Do("tap North");
            // Shows returns the whole screen text, so the checks below look at the same screen
            // that held North Pat.
            string screen = phone.Shows("North Pat");
            Assert.Contains("=== Measurements", screen);
            Assert.Contains("North Pat", screen);
            Assert.DoesNotContain("South Pat", screen);
        }

        [Fact]
        public void LogoutDeregistersThePhoneAndForgetsTheLogin()
        {
            phone.LogIn("org", "pw");
            phone.Do("tap menu");
            phone.Do("tap Logout");
            // Logout is tapped once in the menu and once more on what that tap opens.
            phone.Do("tap Logout");
            // the welcome page shows the login page after a moment; that logs in by itself when both fields are stored
            string screen = phone.Shows("E-mail: []");
            Assert.Contains("Password: []", screen);
            // tok1 is the token the constructor gave the phone; after the logout it reads status
            // 2, while the push test expects 1 for a fresh registration.
            Assert.Contains(" status=\"2\"", Get("x_user_clientdevice.xml?device_token=tok1"));
        }

        [Fact]
        public void NewPushTokenIsRegisteredAndAMessageIsNotified()
        {
            phone.LogIn("org", "pw");
            var push = new DTFirebaseMessagingService();
            push.OnNewToken("tok2");
            Assert.Equal("tok2", MivoNexContext.G().GetPropString("REGKEY", "", "DEVICE_TOKEN", ""));
            // the registration runs on a thread of its own
            Assert.True(SpinWait.SpinUntil(() => Get("x_user_clientdevice.xml?device_token=tok2").Contains(" status=\"1\""), 5000));

            push.OnMessageReceived(new RemoteMessage("cloud", new Dictionary<string, string> { ["pid"] = "7" }, new RemoteMessage.Notification("New report")));
            // the stand-in's manager keeps the notification it was given under its id
            var posted = (Dictionary<int, Android.App.Notification>)typeof(Android.App.NotificationManager)
                .GetField("Posted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(push.GetSystemService(Android.Content.Context.NotificationService));
            // Looked up by the service's NOTIFICATION_ID; the pid from the message data must reach
            // the extras of the tap intent.
            var n = posted[DTFirebaseMessagingService.NOTIFICATION_ID];
            Assert.Equal("New report", n.Text);
            Assert.Equal("7", n.ContentIntent.Intent.Extras["pid"]);
        }
    }
}
