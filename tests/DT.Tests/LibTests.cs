using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.Lib.Utils;
using Xunit;

namespace DT.Tests
{
    public class LibTests
    {
        // A record, a list walked as the data access walks it (from position + length), and an
        // error reply, shaped as the server answers.
        [Fact]
        public void XmlReadsRecordListAndError()
        {
            string reply = "<?xml version=\"1.0\"?><xml><user sid=\"s9\" id=\"7\" name=\"Doe\">"
                + "<usergroup id=\"3\">TEST_HRV=1&amp;OPT_X</usergroup><organization id=\"2\" name=\"A &amp; B\"/>"
                + "<firstname>John</firstname></user></xml>";
            string user = DSXML.GetXMLNode("user", ref reply, 0, 0, out int pos);
            Assert.True(pos > 0);
            Assert.Equal("7", DSXML.GetXMLParam("id", ref user, 0));
            Assert.Equal("John", DSXML.GetXMLNodeContent("firstname", ref user, 0));
            Assert.Equal("TEST_HRV=1&OPT_X", DSXML.GetXMLNodeContent("usergroup", ref user, 0));
            Assert.Equal("A & B", DSXML.GetXMLNodeParam("organization", "name", ref user, 0));

            string list = "<xml><patient id=\"1\"><name>A</name><patient_link id=\"9\"/></patient>"
                + "<patient id=\"2\"><name>B</name></patient></xml>";
            var ids = new List<string>();
            string node = DSXML.GetXMLNode("patient", ref list, 0, 1, out pos);
            while (node != null && node.Length > 0)
            {
                ids.Add(DSXML.GetXMLParam("id", ref node, 0) + DSXML.GetXMLNodeContent("name", ref node, 0));
                node = DSXML.GetXMLNode("patient", ref list, pos + node.Length, 1, out pos);
            }
            Assert.Equal(new[] { "1A", "2B" }, ids);

            string error = "<?xml version=\"1.0\"?><xml><ERROR ID=\"5\">Wrong password</ERROR></xml>";
            Assert.Equal("", DSXML.GetXMLNode("user", ref error, 0, 0, out pos));
            Assert.Equal(-1, pos);
            Assert.Equal("5", DSXML.GetXMLNodeParam("ERROR", "ID", ref error, 0));
            Assert.Equal("Wrong password", DSXML.GetXMLNodeContent("ERROR", ref error, 0));
        }

        // A channel's 24-bit values, encoded and decoded as its hashtable carries them: three bytes each.
        [Fact]
        public void UInt24ValuesRoundTrip()
        {
            var values = DSArray<double>.CreateArray(3);
            values[0] = 1;
            values[1] = 0x123456;
            values[2] = 7;
            byte[] ba = DSConvert.EncodeArray<double>(values, 1, DSDataType.UInt24, 0, 1, 3);
            var back = DSConvert.DecodeArray<double>(ba, 1, DSDataType.UInt24, 0, 1, 3);
            Assert.Equal(new double[] { 1, 0x123456, 7 }, new[] { back[0], back[1], back[2] });
        }

        // A jagged two-index array that allocates chunks only on write: a row never written, in a
        // chunk that holds another row, reads as the invalid value.
        [Fact]
        public void JaggedEmptyChunkArrayReadsUnwrittenRowAsInvalid()
        {
            var values = new DSArray<double>(5, -1, 0, 2, true, 10, 3);
            values[0, 1] = 4;
            Assert.Equal(4, values[0, 1]);
            Assert.Equal(-1, values[1]);
            Assert.Equal(-1, values[1L]);
        }

        // A four-index array, held jagged, is cleared back to zero after a value was written.
        [Fact]
        public void JaggedArrayValueCanBeClearedToZero()
        {
            var values = new DSArray<double>(2, 2, 2, 2);
            values[1, 1, 1, 1] = 4;
            values[1, 1, 1, 1] = 0;
            Assert.Equal(0, values[1, 1, 1, 1]);
        }

        // An empty array that takes over existing values counts and searches them.
        [Fact]
        public void ArrayInitialisedFromValuesCountsAndFindsThem()
        {
            var values = new DSArray<double>();
            values.Init(new double[] { 2, 5, 7 });
            Assert.Equal(3, values.Count);
            Assert.Equal(1, values.IndexOf(5));
        }

        // A chunked array cut from three chunks to two keeps the values of the chunk that is now last.
        [Fact]
        public void ChunkedArrayShrunkByAChunkKeepsItsValues()
        {
            var values = new DSArray<double>(5, 0, 0, 1, false, 12);
            values[7] = 3;
            values.Resize(9);
            Assert.Equal(3, values[7]);
        }

        // A chunked array handed to a list copy gives its values, across chunks.
        [Fact]
        public void ChunkedArrayCopiesItsValuesToAList()
        {
            var values = new DSArray<double>(5, 0, 0, 1, false, 7);
            values[1] = 2;
            values[6] = 9;
            Assert.Equal(new double[] { 0, 2, 0, 0, 0, 0, 9 }, System.Linq.Enumerable.ToArray(values));
        }

        // A table read by position, then changed through Remove, Add and Clear, is read by the
        // keys it holds now.
        [Fact]
        public void HashtableReadByIndexFollowsRemoveAddAndClear()
        {
            var ht = new DSHashtable();
            ht["pulse"] = 72;
            Assert.Equal(72, ht.GetByIndex(0));
            ht.Remove("pulse");
            ht.Add("spo2", 98);
            Assert.Equal(98, ht.GetByIndex(0));
            ht.Clear();
            Assert.Null(ht.GetKey(0));
        }

        // A float read as a number under a culture with a decimal comma.
        [Fact]
        public void FloatToNumberUnderCommaCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
            DSAsyncHelper.SetCurrentCulture("fi-FI");
            try
            {
                Assert.Equal(1.5, DSConvert.ToDouble(1.5f));
                Assert.Equal(2, DSConvert.ToInt(2.5f));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
                System.Globalization.CultureInfo.CurrentUICulture = uiCulture;
            }
        }

        // GET as text, POST of a table as a form, and a failed request giving null.
        [Fact]
        public async System.Threading.Tasks.Task WebGetsAndPostsToALocalServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var served = System.Threading.Tasks.Task.Run(async () =>
            {
                for (int i = 0; i < 3; i++)
                {
                    var ctx = await listener.GetContextAsync();
                    string body = new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd();
                    if (ctx.Request.Url.AbsolutePath == "/missing") ctx.Response.StatusCode = 404;
                    byte[] b = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + body);
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
            });

            Assert.Equal("GET /x_user.xml?t1=2 ", DSWeb.ReadURL(url + "x_user.xml?t1=2", null, 5000));
            var form = new DSHashtable();
            form.Set("name", "A B");
            Assert.Equal("POST /x_patient_edit.xml name=A+B", await DSWeb.ReadURLAsync(url + "x_patient_edit.xml", form, null, 5000));
            Assert.Null(await DSWeb.ReadURLDataAsync(url + "missing", null, null, 5000));
            await served;
        }

        // A figure filled with a plain colour is saved with that colour and read back.
        [Fact]
        public void VisualColourFillRoundTrips()
        {
            var saved = new DSVisualRectangle() { Brush = DSColor.Red };
            var figure = new DSVisualRectangle();
            figure.FromHashtable(saved.ToHashtable());
            Assert.Equal(DSColor.Red, figure.Brush.GetColor());
        }

        // An image figure loaded from a web address is saved with its address and read back.
        [Fact]
        public async System.Threading.Tasks.Task ImageVisualFromUrlRoundTrips()
        {
            await MainThread.Started;
            var saved = new DSVisualImage(DSImage.FromObject("http://127.0.0.1/logo.png"), new DSRectangle(0, 0, 4, 3));
            var figure = new DSVisualImage();
            figure.FromHashtable(saved.ToHashtable());
            Assert.Equal("http://127.0.0.1/logo.png", figure.Image.SourceUrl);
            Assert.NotNull(figure.Image.o1);
        }

        // Figures saved on a phone whose culture writes a decimal comma read back in place.
        [Fact]
        public void VisualsRoundTripUnderDecimalComma()
        {
            var culture = CultureInfo.CurrentCulture;
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try
            {
                var box = new DSVisualRectangle();
                box.FromHashtable(new DSVisualRectangle() { Rect = new DSRectangle(1.5, 2, 30.25, 40) }.ToHashtable());
                Assert.Equal(new[] { 1.5, 2, 30.25, 40 }, new[] { box.Rect.X, box.Rect.Y, box.Rect.Width, box.Rect.Height });
                var line = new DSVisualLine();
                line.FromHashtable(new DSVisualLine(null, 1.5, 2, 10.25, 4).ToHashtable());
                Assert.Equal(new[] { 1.5, 2, 10.25, 4 }, new[] { line.PT1.X, line.PT1.Y, line.PT2.X, line.PT2.Y });
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        // Under a scaled-size transform a recorded Bezier is scaled like the other figures.
        [Fact]
        public void ScaledDrawingScalesBezierPoints()
        {
            var g = new DSGraphicsVisual(null, new DSRectangle(0, 0, 100, 100));
            g.Transform = new DSVisualTransform() { SizeType = DSSizeType.SCALED_SIZE_IMAGE, Scale = new DSSize(2, 0.5) };
            g.DrawBezier(null, null, new DSPoint(0, 0), new DSPoint(1, 2), new DSPoint(3, 4), new DSPoint(10, 20));
            var bezier = (DSVisualBezier)g.GetVisualList()[0];
            Assert.Equal(new[] { 20.0, 10.0 }, new[] { bezier.PT4.X, bezier.PT4.Y });
        }

        // A copied image figure keeps its picture after the original figure is disposed.
        [Fact]
        public void CopiedImageVisualOutlivesTheOriginal()
        {
            var image = new DSImage(4, 3);
            image.o1 = Xamarin.Forms.ImageSource.FromFile("logo.png");
            var figure = new DSVisualImage(image, new DSRectangle(0, 0, 4, 3));
            var copy = (DSVisualImage)figure.Copy();
            figure.Dispose();
            Assert.NotNull(copy.Image.o1);
            Assert.Equal(4, copy.Image.Width);
            Assert.False(copy.Image.o.IsRecycled);
        }
    }
}
