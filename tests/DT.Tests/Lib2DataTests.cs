/*
 * Exercises the data layer against in-process fakes and format round trips. Replies is a loopback
 * HTTP listener that stands in for the web server. DataAccessAt points the shared context's
 * DBWebServer preference at it before building a DTDBDataAccess, and LoginOf reverses the byte
 * shift on the login_code parameter so the fake can check credentials. The other tests write a
 * measurement, procedure, storage file or table in one format and read it back, comparing fields
 * and samples, for BMF, XML, EDF, WAV, NIfTI, WFDB format 212 and the QJson layout.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.Lib.Utils;
using Xunit;

namespace DT.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which matters here because the
    /// tests rewrite the same global DBWebServer preference.
    /// </summary>
    [Collection("server")]
    public class Lib2DataTests
    {
        // A listener on 127.0.0.1 that answers each request through the test's own function.
        sealed class Replies : IDisposable
        {
            /// <summary>
            /// Serves every path under Url; which body comes back is decided by the answer function
            /// alone.
            /// </summary>
            readonly HttpListener listener = new HttpListener();
            public readonly string Url;
            /// <summary>
            /// Number of x_user.xml requests served, incremented atomically by the serving loop.
            /// </summary>
            public int UserRequests;

            public Replies(Func<HttpListenerRequest, string> answer)
            {
                // Binding port 0 and releasing it asks the OS for a free loopback port, because an
                // HttpListener prefix needs an explicit port.
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                // HttpListener prefixes must end with '/'.
                Url = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // Requests are handled one at a time on a single background task, so a slow answer
                // also delays the next request.
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext c;
                        // GetContextAsync throws once Dispose stops the listener, and returning
                        // then ends the loop.
                        try { c = await listener.GetContextAsync(); } catch { return; }
                        if (c.Request.Url.AbsolutePath.EndsWith("x_user.xml")) Interlocked.Increment(ref UserRequests);
                        // A null answer becomes an empty body; every reply goes out as UTF-8 with
                        // a text/xml content type.
                        byte[] b = Encoding.UTF8.GetBytes(answer(c.Request) ?? "");
                        c.Response.ContentType = "text/xml";
                        c.Response.OutputStream.Write(b, 0, b.Length);
                        // Closing the response sends it and completes the client's request.
                        c.Response.Close();
                    }
                });
            }

            public void Dispose() { listener.Stop(); }
        }

        /// <summary>
        /// Undoes the login_code encoding: Base64-decode, subtract 4 from every byte with byte
        /// wrap-around (0x02 becomes 0xFE), then read as UTF-8. It returns null when the request
        /// has no login_code, as for one sent with a session instead.
        /// </summary>
        static string LoginOf(HttpListenerRequest r)
        {
            string code = r.QueryString["login_code"];
            if (code == null) return null;
            byte[] b = Convert.FromBase64String(code);
            for (int i = 0; i < b.Length; i++) b[i] = (byte)(b[i] - 4);
            return Encoding.UTF8.GetString(b);
        }

        /// <summary>
        /// Sets the global DBWebServer preference before constructing, so the new DTDBDataAccess
        /// talks to that URL.
        /// </summary>
        static DTDBDataAccess DataAccessAt(string url)
        {
            MivoNexContext.G().SetPropString("REGKEY", "", "DBWebServer", url);
            return new DTDBDataAccess(null);
        }

        [Fact]
        public async Task LoginKeepsTheSessionAndAWrongPasswordGetsTheServerError()
        {
            // Session id counter; each accepted login is answered with S1, S2 and so on, so the
            // test can tell which login a session string came from.
            int sid = 0;
            // When set, the fake sleeps 500 ms per user request, widening the window in which two
            // callers overlap.
            bool slow = false;
            using var server = new Replies(r =>
            {
                if (!r.Url.AbsolutePath.EndsWith("x_user.xml")) return "";
                if (slow) Thread.Sleep(500);
                string login = LoginOf(r);
                // Accepts only a decoded login string that starts with the expected username and
                // pass fields; anything else gets an ERROR element with ID 3.
                if (login == null || !login.StartsWith("username=anna&pass=pw&"))
                    return "<?xml version=\"1.0\"?><DANTEST><ERROR ID=\"3\">Wrong user name or password</ERROR></DANTEST>";
                return "<?xml version=\"1.0\"?><DANTEST><user name=\"anna\" id=\"7\" code=\"U7\"><sid>S" + Interlocked.Increment(ref sid)
                    + "</sid><firstname>Anna</firstname><usergroup id=\"2\">38=1&amp;39=0</usergroup></user></DANTEST>";
            });
            DTDBDataAccess da = DataAccessAt(server.Url);

            DTDBUser user = await da.GetUser("anna", "pw");
            Assert.NotNull(user);
            Assert.Equal(7, user.ID);
            Assert.Equal("Anna", user.firstname);

            // After a login, the string carries session_id, uid and sw_version instead of the
            // encoded credentials.
            string s = await da.GetLoginStrAsync();
            Assert.Matches("^&session_id=S[0-9]+&uid=7&sw_version=", s);

            // A session a second old is still used: two requests running side by side both go
            // with it, none with the credentials cleared by a re-login of the other.
            await Task.Delay(1000);
            slow = true;
            // Task.Run puts each call on the thread pool, so the two calls overlap rather than run
            // one after the other.
            Task<string> first = Task.Run(() => da.GetLoginStrAsync());
            await Task.Delay(150);
            Task<string> second = Task.Run(() => da.GetLoginStrAsync());
            // The prefix S1 shows that no second login happened, since a new login would have been
            // answered with S2.
            foreach (string x in await Task.WhenAll(first, second))
                Assert.StartsWith("&session_id=S1&uid=7", x);
            // Reset so the wrong-password login below is answered without delay.
            slow = false;

            // GetUser returns null, and the server's ERROR ID 3 shows up as Error 103 with the
            // element's text as ErrorString.
            Assert.Null(await da.GetUser("anna", "wrong"));
            Assert.Equal(103, da.Error);
            Assert.Equal("Wrong user name or password", da.ErrorString);
            // Without a session the login code goes with every request.
            Assert.StartsWith("&login_code=", await da.GetLoginStrAsync());
        }

        [Fact]
        public async Task PatientAndMeasurementListRepliesAreParsed()
        {
            // The fake answers only x_measurement_list.xml and gives the same two measurements
            // whatever the query holds.
            using var server = new Replies(r =>
            {
                if (r.Url.AbsolutePath.EndsWith("x_measurement_list.xml"))
                    return "<?xml version=\"1.0\"?><DANTEST>"
                        + "<measurement name=\"HRV\" id=\"31\" code=\"M31\"><test>1</test><duration>180</duration><patient id=\"5\" name=\"Berg Anna\"/></measurement>"
                        + "<measurement name=\"Workout\" id=\"32\" code=\"M32\"><test>2</test><patient id=\"5\" name=\"Berg Anna\"/></measurement>"
                        + "</DANTEST>";
                return "";
            });
            DTDBDataAccess da = DataAccessAt(server.Url);

            string x = "<patient name=\"Berg Anna\" id=\"5\" code=\"P5\"><firstname>Anna</firstname><lastname>Berg</lastname>"
                + "<sex>2</sex><organization id=\"9\" name=\"Clinic\" code=\"C9\"/><department id=\"0\"/></patient>";
            // Parses a single patient element directly, with no server call; department id 0 must
            // come back as no department object.
            DTDBPatient p = da.GetPatientByXML(null, ref x);
            Assert.Equal(5, p.ID);
            Assert.Equal("Anna", p.firstname);
            Assert.Equal("Berg", p.lastname);
            Assert.Equal(2, p.sex);
            Assert.Equal(9, p.organization_obj.ID);
            Assert.Equal("Clinic", p.organization_obj.name);
            Assert.Null(p.department_obj);

            // The fake ignores the query, so these arguments only shape the request; what is
            // checked is the parsing of the reply.
            var list = await da.GetMeasurements(0, 3, 0, 0, 0, 5, 0, 0, 0, 0, 0, "", null, null, 10);
            Assert.NotNull(list);
            Assert.Equal(new long[] { 31, 32 }, new[] { list[0].ID, list[1].ID });
            Assert.Equal(2, list.Count);
            Assert.Equal(180, list[0].duration);
            // The second measurement has no duration element and reads back as -1, not 0.
            Assert.Equal(-1, list[1].duration);
        }

        // A procedure as the app stores it with a measurement (GetXMLByTestProcedure, steps written for type1 3) reads
        // back with its steps, and a field the procedure leaves out is not taken from a step.
        [Fact]
        public void ProcedureWithStepsReadsBackWithItsSteps()
        {
            var p = new DTDBTestProcedure { id = 4, name = "Stress", type1 = 3, title = "Stress test" };
            p.steps_list = new DSArrayList<DTDBTestProcedure>
            {
                new DTDBTestProcedure { id = 41, name = "Rest", title = "Rest", description = "Sit still", duration = 60 },
                new DTDBTestProcedure { id = 42, name = "Stand", title = "Stand", duration = 120 },
            };
            // Writing uses an instance method and reading a static one; the text is handed to the
            // reader by ref.
            string x = new DTDBDataAccess(null).GetXMLByTestProcedure(p, 0, 3);

            DTDBTestProcedure r = DTDBDataAccess.GetTestProcedureByXML(null, ref x);
            Assert.Equal("Stress test", r.title);
            // The top level set no description or duration, so "" and 0 show the reader did not
            // take the first step's values.
            Assert.Equal("", r.description);
            Assert.Equal(0, r.duration);
            Assert.Equal(new long[] { 41, 42 }, new[] { r.steps_list[0].ID, r.steps_list[1].ID });
            Assert.Equal(2, r.steps_list.Count);
            Assert.Equal("Sit still", r.steps_list[0].description);
            Assert.Equal(120, r.steps_list[1].duration);
        }

        [Fact]
        public async Task DataStorageReadsBackWhatItSaved()
        {
            // A new file name per run keeps data saved by earlier runs out of the read.
            string file = "dt_test_" + Guid.NewGuid().ToString("N");
            var s = new DTDataStorage(null);
            s.fileName = file;
            // The value holds ~ and ^, which must come back unchanged after save and load.
            s.Set("OnlineData", "a", "", "x~y^z");
            s.Set("OnlineData", "b", "2", "plain");
            // Save reports success as 1.
            Assert.Equal(1, await s.Save());

            // Reads back through DTDataStorage.G rather than through the instance that wrote the
            // file.
            DTDataStorage r = DTDataStorage.G(null, file, true);
            Assert.Equal("x~y^z", r.Get("OnlineData", "a", ""));
            Assert.Equal("plain", r.Get("OnlineData", "b", "2"));
            // A key that was never set gives null.
            Assert.Null(r.Get("OnlineData", "c", ""));
        }

        [Fact]
        public async Task BmfKeepsTwoChannelsOfAMeasurement()
        {
            var m = new DTMeasurement();
            m.patientinfo = new DTPatientInfo { fname = "Anna", lname = "Berg" };
            m.measurementinfo = new DTMeasurementInfo { test = DTTestType.HRVStressTest };
            var sig = new DTSignal { patientinfo = m.patientinfo, measurementinfo = m.measurementinfo, signalinfo = new DTSignalInfo() };
            double[][] values = { new double[] { 800, 810, 790, 805 }, new double[] { 1.5, -2.25, 0, 3 } };
            for (int c = 0; c < 2; c++)
            {
                // Double64 channels let values such as -2.25 pass through BMF without rounding.
                var ch = new DTChannel { DataType = DSDataType.Double64 };
                ch.SetSize(values[c].Length);
                for (int i = 0; i < values[c].Length; i++) ch[i] = values[c][i];
                // The two channels have different rates (1 Hz and 250 Hz), so a reader that
                // applies one rate to both fails the check below.
                ch.frequency = c == 0 ? 1 : 250;
                ch.name = "ch" + c;
                sig.AddChannel(ch);
            }
            m.AddSignal(sig);

            // Written to an in-memory byte array and parsed back, each way with a new DTQFile.
            byte[] bmf = await new DTQFile().MeasurementToBMF(m);
            DTMeasurement r = await new DTQFile().MeasurementFromBMF(bmf);

            Assert.Equal("Anna", r.patientinfo.fname);
            Assert.Equal(DTTestType.HRVStressTest, r.measurementinfo.test);
            DTSignal rs = r.GetSignal(0);
            Assert.Equal(2, (int)rs.GetChannelCount());
            for (int c = 0; c < 2; c++)
            {
                DTChannel ch = rs.GetChannel(c);
                Assert.Equal(values[c].Length, (int)ch.GetSize());
                Assert.Equal(c == 0 ? 1 : 250, ch.frequency);
                for (int i = 0; i < values[c].Length; i++) Assert.Equal(values[c][i], ch[i], 6);
            }
        }

        [Fact]
        public void XmlExportKeepsCommentsWithLessThanAndAmpersand()
        {
            var m = new DTMeasurement();
            m.patientinfo = new DTPatientInfo { fname = "Anna", lname = "Berg" };
            // '<' and '&' in the comments and '&' in the options must be escaped in XML to
            // survive.
            m.measurementinfo = new DTMeasurementInfo { test = DTTestType.HRVStressTest, doctorcomments = "HR < 60 & BP stable", collectoptions = "mode=1&rate=250" };
            var sig = new DTSignal { patientinfo = m.patientinfo, measurementinfo = m.measurementinfo, signalinfo = new DTSignalInfo() };
            var ch = new DTChannel { DataType = DSDataType.Double64, name = "rr" };
            ch.SetSize(2);
            ch[0] = 800; ch[1] = 810;
            sig.AddChannel(ch);
            m.AddSignal(sig);

            string xml = DTFileWrite.MeasurementToXML(m);
            // A non-null node shows that the exported text parses as XML at all.
            Assert.NotNull(DSXML.GetXMLNode(xml));
            // SignalsFromXML takes the text by ref; the measurement info is read from the first
            // signal it returns.
            DTSignal[] r = new DTFileRead().SignalsFromXML(ref xml);

            Assert.Equal("HR < 60 & BP stable", r[0].measurementinfo.doctorcomments);
            Assert.Equal("mode=1&rate=250", r[0].measurementinfo.collectoptions);
        }

        // A deep-breathing and a Valsalva segment joined into one arterial-vascular signal.
        [Fact]
        public void CombinedArterialSignalJoinsTheSegmentsAndLeavesThemAsTheyWere()
        {
            var m = new DTMeasurement();
            m.patientinfo = new DTPatientInfo();
            // The measurement-level options differ from each segment's "mode=2", which lets the
            // last check catch a combiner that overwrote a segment's info.
            m.measurementinfo = new DTMeasurementInfo { collectoptions = "blood_pressure=1" };
            foreach (var (test, values) in new[] { (DTTestType.DeepBreathing, new double[] { 1, 2, 3, 4 }), (DTTestType.Valsalva, new double[] { 5, 6 }) })
            {
                var info = new DTMeasurementInfo { test = test, collectoptions = "mode=2" };
                var sig = new DTSignal { patientinfo = m.patientinfo, measurementinfo = info, signalinfo = new DTSignalInfo() };
                // The ECG category marks the channel to be joined; a rate of 2 and XStep 0.5 are
                // consistent with each other.
                var ch = new DTChannel { DataType = DSDataType.Double64, ch_cattype = DTChCatType.ECG, frequency = 2, XStep = 0.5 };
                ch.SetSize(values.Length);
                for (int i = 0; i < values.Length; i++) ch[i] = values[i];
                sig.AddChannel(ch);
                m.AddSignal(sig);
            }

            // Joins the ECG samples of both signals in signal order: 4 + 2 = 6 samples.
            DTSignal c = DTArterialVascularSignalContext.GetCombineSignal(m);

            DTChannel ecg = c.GetChannel(0);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6 }, Enumerable.Range(0, (int)ecg.GetSize()).Select(i => ecg[i]).ToArray());
            // The source signals stay as they were: the first still holds 4 samples and keeps
            // "mode=2".
            Assert.Equal(4, (int)m[0].GetChannel(0).GetSize());
            Assert.Equal("mode=2", m[0].measurementinfo.collectoptions);
        }

        // A bioimpedance recording of 200 s opened in the session: its HRV context takes the first 180 s of the ECG.
        [Fact]
        public void BioimpedanceSessionKeepsTheWholeECGOfItsRecording()
        {
            var m = new DTMeasurement();
            m.patientinfo = new DTPatientInfo();
            m.measurementinfo = new DTMeasurementInfo { test = DTTestType.BioImpedance, test1 = 14 };
            var sig = new DTSignal { patientinfo = m.patientinfo, measurementinfo = m.measurementinfo, signalinfo = new DTSignalInfo() };
            var ch = new DTChannel { DataType = DSDataType.Double64, ch_cattype = DTChCatType.ECG, frequency = 2 };
            ch.SetSize(400);
            // 400 samples at 2 Hz make 200 s; each sample holds its own index, so the last value
            // kept shows where the cut fell.
            for (int i = 0; i < 400; i++) ch[i] = i;
            sig.AddChannel(ch);
            m.AddSignal(sig);

            var session = new MivoNexSessionContext(null);
            // OpenMeasurement reports success as 1.
            Assert.Equal(1, session.OpenMeasurement(m));

            Assert.Equal(400, (int)m[0].GetChannel(0).GetSize());
            // Signal context 1 holds the HRV view: 180 s × 2 Hz = 360 samples, the last one being
            // sample 359 of the recording, so the cut keeps the start while m itself keeps all
            // 400.
            DTChannel hrv = session.GetSignalContext(1).Signal.GetChannel(0);
            Assert.Equal(360, (int)hrv.GetSize());
            Assert.Equal(359, hrv[359]);
        }

        [Fact]
        public void QJsonTableKeepsAnAccentedKeyAndAnItemWithAFileName()
        {
            var items = new DSArrayList<DSQJsonData>();
            // An accented key (non-ASCII in UTF-8), an item with a file name attached, and a
            // trailing item that shows the reader stays aligned after the file-name item.
            items.Add(DSQJson.CreateQJsonString("Größe", "180"));
            items.Add(DSQJson.CreateQJsonString("note", "ok", 0, "recording_2024_03_05.bmf"));
            items.Add(DSQJson.CreateQJsonString("last", "end"));

            byte[] data = DSQJson.CreateQJsonHashtable(items, "BMF01", true);
            // Reading starts one byte past the first '{' in the output, which skips whatever the
            // writer puts before the table body.
            DSHashtableWithMetadata r = DSQJson.GetQJsonHashtable(data, Array.IndexOf(data, (byte)'{') + 1);

            Assert.Equal("180", r["Größe"]);
            Assert.Equal("ok", r["note"]);
            Assert.Equal("end", r["last"]);
        }

        [Fact]
        public void TableFromAListOfHashtablesKeepsTheirValues()
        {
            var a = new DSHashtable(); a["name"] = "Anna"; a["pulse"] = 72;
            var b = new DSHashtable(); b["name"] = "Berg"; b["pulse"] = 64;

            // Rows follow the list order, and values keep their type, so the pulse comes back as
            // the integer 64.
            DSTable t = DSTable.GetDataTableFromArrayList(new DSArrayList<DSHashtable> { a, b });

            Assert.Equal(2, t.Count);
            Assert.Equal("Anna", t.GetRowHT(0)["name"]);
            Assert.Equal(64, t.GetRowHT(1)["pulse"]);
        }

        [Fact]
        public void EdfKeepsChannelsAndRateOfARecordOfTwoSeconds()
        {
            var m = new DTMeasurement();
            m.patientinfo = new DTPatientInfo { fname = "Anna", lname = "Berg" };
            m.measurementinfo = new DTMeasurementInfo { date = new DSDateTime(2024, 3, 5, 10, 20, 0, 0) };
            var sig = new DTSignal { patientinfo = m.patientinfo, measurementinfo = m.measurementinfo, signalinfo = new DTSignalInfo() };
            // Channel 1 gets no size and so no samples; the reader gives back two channels, with
            // ch2 at index 1.
            double[][] values = { new double[] { 1, 2, 3, 4, 5 }, null, new double[] { -7, 8, -9, 10, -11 } };
            for (int c = 0; c < 3; c++)
            {
                // EDF stores 16-bit integers within a per-channel physical range, here -100 to
                // 100, and the small whole-number samples must read back exactly.
                var ch = new DTChannel { DataType = DSDataType.Int16, name = "ch" + c, frequency = 2.5, XStep = 0.4, Min = -100, Max = 100 };
                if (values[c] != null)
                {
                    ch.SetSize(values[c].Length);
                    for (int i = 0; i < values[c].Length; i++) ch[i] = values[c][i];
                }
                sig.AddChannel(ch);
            }
            m.AddSignal(sig);

            // The round trip runs wholly in memory: the output of MeasurementToEDF goes straight
            // to MeasurementFromEDF.
            DTMeasurement r = DTFileRead.MeasurementFromEDF(DTFileWrite.MeasurementToEDF(m));

            DTSignal rs = r.GetSignal(0);
            Assert.Equal(2, (int)rs.GetChannelCount());
            DTChannel last = rs.GetChannel(1);
            Assert.Equal("ch2", last.name);
            // 5 samples at 2.5 Hz make the 2 s of signal; the rate and its 0.4 s step must both
            // come back.
            Assert.Equal(2.5, last.frequency);
            Assert.Equal(0.4, last.XStep, 9);
            for (int i = 0; i < 5; i++) Assert.Equal(values[2][i], last[i]);
        }

        [Fact]
        public void EdfKeepsTheValueStepOfAChannel()
        {
            var m = new DTMeasurement();
            // One second at 250 Hz, values in steps of 0.5 from 0 to 100.
            var ch = new DTChannel { DataType = DSDataType.Int16, name = "ecg", frequency = 250, XStep = 0.004, VStep = 0.5, Min = 0, Max = 100 };
            // No samples are written; only the channel's scaling is checked.
            ch.SetSize(250);
            var sig = new DTSignal { signalinfo = new DTSignalInfo() };
            sig.AddChannel(ch);
            m.AddSignal(sig);

            DTChannel r = DTFileRead.MeasurementFromEDF(DTFileWrite.MeasurementToEDF(m)).GetSignal(0).GetChannel(0);
            // The value step and a start of 0 must survive the conversion through EDF's integer
            // range.
            Assert.Equal(0.5, r.VStep, 9);
            Assert.Equal(0, r.VStart, 9);
        }

        [Fact]
        public void WavKeepsEachChannelOfInterleaved24BitSamples()
        {
            // The values include the 24-bit extremes -8388608 and 8388607, and numbers that need
            // all three bytes (300000, 70000).
            int[][] values = { new[] { 1, -2, 300000, -8388608 }, new[] { -5, 70000, 0, 8388607 } };
            var d = new System.IO.MemoryStream();
            var w = new System.IO.BinaryWriter(d);
            // RIFF size is 36 plus the data length of 24 bytes: 4 frames × 2 channels × 3 bytes.
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 24); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            // fmt chunk: 16-byte body, PCM format 1, 2 channels, 8000 Hz, byte rate 8000 × 6,
            // block align 6, 24 bits per sample.
            w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(8000); w.Write(8000 * 6); w.Write((short)6); w.Write((short)24);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(24);
            // Writes the low three bytes of each little-endian int, channel 0 then channel 1 for
            // every frame; -2 gives FE FF FF, which the reader must sign-extend back to -2.
            for (int i = 0; i < 4; i++)
                for (int c = 0; c < 2; c++)
                    w.Write(BitConverter.GetBytes(values[c][i]), 0, 3);

            // A positive return means the WAV was parsed.
            Assert.True(DTFileRead.MeasurementFromWAV(d.ToArray(), out DTMeasurement m) > 0);

            DTSignal s = m.GetSignal(0);
            Assert.Equal(2, (int)s.GetChannelCount());
            for (int c = 0; c < 2; c++)
                for (int i = 0; i < 4; i++) Assert.Equal(values[c][i], s.GetChannel(c)[i]);
        }

        [Fact]
        public async Task NiftiSigned8BitRawReadKeepsNegativeVoxels()
        {
            var vol = new GALRALIX.DT.Lib2.IO.MRI.NiftiVolume(3, 1, 1, 1);
            // 256 is the NIfTI datatype code for signed 8-bit integers; -128 is the lowest such
            // value, which an unsigned read would turn into 128.
            vol.header.datatype = 256;
            double[] values = { -5, 7, -128 };
            for (int i = 0; i < 3; i++) vol.data.SetDouble(values[i], i, 0, 0, 0);
            var file = new System.IO.MemoryStream();
            vol.Write(file, "a.nii");

            // Reads from a new stream over the written bytes under the same .nii name.
            var r = await GALRALIX.DT.Lib2.IO.MRI.NiftiVolume.Read(new System.IO.MemoryStream(file.ToArray()), "a.nii", true);

            for (int i = 0; i < 3; i++) Assert.Equal(values[i], r.data.GetDouble(i, 0, 0, 0));
        }

        [Fact]
        public void WfdbFormat212KeepsNegativeSamplesAndChannelKinds()
        {
            // Header: record rec with 3 signals at 250 Hz and 2 samples each; each signal line
            // gives file, format 212, gain 200, 12-bit ADC resolution, zero fields, then the
            // description I, SpO2 or Light.
            string hea = "rec 3 250 2\nrec.dat 212 200 12 0 0 0 0 I\nrec.dat 212 200 12 0 0 0 0 SpO2\nrec.dat 212 200 12 0 0 0 0 Light\n";
            int[][] values = { new[] { -5, 100 }, new[] { 7, -2048 }, new[] { -1, 2047 } };
            // Format 212 packs two 12-bit samples in three bytes, in frame order.
            var flat = new System.Collections.Generic.List<int>();
            // Each sample is cut to its low 12 bits in two's complement, in frame order (channels
            // 0, 1, 2 of frame 0, then frame 1), so -5 becomes 0xFFB.
            for (int i = 0; i < 2; i++) for (int c = 0; c < 3; c++) flat.Add(values[c][i] & 0xFFF);
            var data = new System.Collections.Generic.List<byte>();
            // Each pair fills three bytes: the first sample's low 8 bits, then both high nibbles
            // (first in the low half, second in the high half), then the second's low 8 bits;
            // 0xFFB and 0x007 give FB 0F 07.
            for (int k = 0; k < flat.Count; k += 2)
            {
                data.Add((byte)flat[k]);
                data.Add((byte)((flat[k] >> 8) | ((flat[k + 1] >> 8) << 4)));
                data.Add((byte)flat[k + 1]);
            }

            // The reader must sign-extend each 12-bit field, so 0xFFB comes back as -5 and 0x800
            // as -2048.
            Assert.True(DTFileRead.MeasurementFromWFDB(hea, data.ToArray(), out DTMeasurement m) > 0);

            DTSignal s = m.GetSignal(0);
            for (int c = 0; c < 3; c++)
                for (int i = 0; i < 2; i++) Assert.Equal(values[c][i], s.GetChannel(c)[i]);
            Assert.Equal(DTChCatType.ECG, s.GetChannel(0).ch_cattype);
            Assert.Equal(2, s.GetChannel(0).ch_type1);
            Assert.Equal(DTChCatType.SPO2, s.GetChannel(1).ch_cattype);
            Assert.Equal(DTChCatType.Light, s.GetChannel(2).ch_cattype);
        }
    }
}
