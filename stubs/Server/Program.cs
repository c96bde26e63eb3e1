// Stand-in for the app's cloud service, which can't be had here: the x_*.xml data replies that DTDBDataAccess parses,
// the on_access.dhtml statistics ping (answers "OK"), the web pages the app opens in its web view (plain pages that show
// what they were asked for), the files it uploads, and the licence server on_register.dhtml, which always refuses.
// It listens on 127.0.0.1, keeps its records in memory, saves them to the folder it is given (data.json, files/), and
// lets in only the accounts of the users file (see users.txt). Replies follow the app's parsers: a record is
// <node id=".." name=".." code=".."> with one element per field, a linked record is <x id=".." name=".." code="..">,
// a list repeats the node, and an error is <ERROR ID="n">text</ERROR> after the XML header (never at index 0).
// Start: dotnet run --project stubs/Server -- --port 8080 --data /tmp/dt-server --users stubs/Server/users.txt
// and point the app's DBWebServer preference at http://127.0.0.1:8080/ ; tests call Server.Program.Start(port, dir, users).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Row = System.Collections.Generic.OrderedDictionary<string, string>;

namespace Server
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 8080;
			string data = "server-data", users = Path.Combine(AppContext.BaseDirectory, "users.txt");
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port") port = int.Parse(args[++i]);
				else if (args[i] == "--data") data = args[++i];
				else if (args[i] == "--users") users = args[++i];
			}
			using (var host = Start(port, data, users))
			{
				Console.WriteLine("Cloud service stand-in on " + host.Url + ", data in " + Path.GetFullPath(data));
				var stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				stop.WaitOne();
			}
			return 0;
		}

		/// <summary>Starts the service on 127.0.0.1 (port 0 picks a free one); Dispose stops it.</summary>
		public static ServerHost Start(int port, string dataDir, string usersFile)
		{
			return new ServerHost(port, dataDir, usersFile);
		}
	}

	public class ServerData
	{
		public Dictionary<string, List<Row>> Tables { get; set; } = new Dictionary<string, List<Row>>();
		public long NextId { get; set; } = 1;
	}

	public sealed class ServerHost : IDisposable
	{
		class User { public long Id; public string Name, Pass, Group; public Row Fields = new Row(), Perms = new Row(); public List<string> Rights = new List<string>(); }

		const string Header = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
		// How request parameters name the fields of a record: "@x" is an attribute of the node, "x@id" a linked record
		// <x id="..">, "a/b" an element b inside <a>, null a parameter that is no field; anything else is an element.
		static readonly Dictionary<string, string> Common = new Dictionary<string, string> {
			["name"] = "@name", ["code"] = "@code", ["type"] = "type@id", ["status"] = "status@id", ["user"] = "user@id", ["cuser"] = "cuser@id",
			["patient"] = "patient@id", ["dt_patient"] = "patient@id", ["dt_session"] = "dt_session@id", ["measurement"] = "measurement@id",
			["dt_measurement"] = "measurement@id", ["signal"] = "signal@id", ["channel"] = "channel@id", ["dt_organization"] = "organization@id",
			["dt_department"] = "department@id", ["data"] = "cd", ["data_min"] = "cd_min", ["data_max"] = "cd_max", ["compress"] = "compressed" };
		static readonly HashSet<string> Skip = new HashSet<string> { "erttt", "login_code", "logincode", "session_id", "uid", "sw_version", "sw_version_date",
			"data_format", "t", "t1", "id", "max_items", "order", "search", "sdate", "edate", "client_timeregion", "view_mode", "device_type", "device_idiom",
			"device_screensize", "username", "pass", "create_user", "bd", "bm", "by", "pd", "pm", "py", "edit_type", "count", "upload", "file_type",
			"start_nb_mode", "sstart_nb", "estart_nb", "spackage_nb", "epackage_nb", "comp", "process_type" };
		static readonly Dictionary<string, Dictionary<string, string>> Specs = new Dictionary<string, Dictionary<string, string>> {
			["patient"] = new Dictionary<string, string> { ["fname"] = "firstname", ["lname"] = "lastname", ["mname"] = "middlename", ["descr"] = "description",
				["dt_education"] = "education@id", ["education_name"] = "education@name", ["dt_profession"] = "profession@id", ["profession_name"] = "profession@name",
				["dt_position"] = "position@id", ["position_name"] = "position@name", ["dt_adviser"] = "dt_adviser@id", ["adviser_name"] = "dt_adviser@name",
				["organization_name"] = "organization@name", ["department_name"] = "department@name", ["userprofile"] = "userprofile@id", ["param"] = null,
				["country"] = "addressbook/country", ["state"] = "addressbook/state", ["city"] = "addressbook/city", ["zipcode"] = "addressbook/zipcode",
				["address"] = "addressbook/address", ["address1"] = "addressbook/address1", ["age"] = null },
			["measurement"] = new Dictionary<string, string> { ["data"] = "measurement_data" },
			// The metadata upload (AddMeasurement1): code is the id of the record it updates, data_format "D" or "R".
			["measurement1"] = new Dictionary<string, string> { ["code"] = null, ["session"] = "dt_session@id", ["start_date_ch1"] = "date",
				["end_date_ch1"] = "end_date", ["measurement_secs"] = "duration", ["device_sn"] = "hw_sn" },
			["measurement_parameter"] = new Dictionary<string, string> { ["dt_measurement"] = "@measurement", ["parameter"] = "@parameter", ["step"] = "@step",
				["test"] = "@parameter_test", ["group"] = "@parameter_group" },
			["alert"] = new Dictionary<string, string> { ["alert_setting"] = "alert_setting@id", ["channel_type"] = "channel_type@id", ["dt_parameter"] = "dt_parameter@id",
				["severity_level"] = "severity_level@id", ["annotation_type"] = "annotation_type@id", ["view_type"] = "view_type@id", ["type1"] = "type1@id",
				["type2"] = "type2@id", ["cat"] = "cat@id", ["channel_log"] = "channel_log@id", ["comments"] = "commentS" },
			["alert_setting"] = new Dictionary<string, string> { ["view_type"] = "view_type@id", ["type1"] = "type1@id", ["channel_type"] = "channel_type@id",
				["dt_parameter"] = "dt_parameter@id", ["template"] = "template@id" },
			["channel"] = new Dictionary<string, string> { ["ch_cattype"] = "ch_cattype@id" },
			["channel_log"] = new Dictionary<string, string> { ["ch_cattype"] = "ch_cattype@id" },
			["device"] = new Dictionary<string, string> { ["type"] = "@type", ["type1"] = "@type1", ["status"] = "@status", ["measurement"] = "measurement" },
			["user_clientdevice"] = new Dictionary<string, string> { ["type"] = "@type", ["status"] = "@status" },
			["user_channel_type"] = new Dictionary<string, string> { ["status"] = "@status", ["name_short"] = "@name_short", ["ch_cattype"] = "@ch_cattype", ["ch_type1"] = "@ch_type1" },
			["test_procedure"] = new Dictionary<string, string> { ["type1"] = "type1@id", ["cat"] = "cat@id", ["cat1"] = "cat1@id", ["action"] = "action@id" },
			["organization"] = new Dictionary<string, string> { ["industry"] = "industry@id", ["sector"] = "sector@id" },
		};
		static readonly HashSet<string> Searched = new HashSet<string> { "@name", "@code", "firstname", "middlename", "lastname", "email", "mrn", "idn", "description", "alert_text", "hw_sn" };
		// Table numbers of x_field_update / x_status_update, as the app's callers use them.
		static readonly Dictionary<string, string> TableNumbers = new Dictionary<string, string> { ["56"] = "channel", ["61"] = "measurement", ["65"] = "signal", ["140"] = "alert", ["145"] = "texttemplate" };
		static readonly Dictionary<string, string> ReportPages = new Dictionary<string, string> { ["u_result"] = "measurement", ["f_measurement_view"] = "measurement",
			["u_vitalsign_report"] = "measurement", ["u_alert_view"] = "alert", ["u_patient_edit"] = "patient" };

		readonly HttpListener listener = new HttpListener();
		readonly object gate = new object();
		readonly string dataDir;
		readonly List<User> users = new List<User>();
		readonly OrderedDictionary<string, User> sessions = new OrderedDictionary<string, User>();
		readonly ServerData data = new ServerData();

		public int Port { get; }
		public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

		public ServerHost(int port, string dataDir, string usersFile)
		{
			if (port <= 0)
			{
				var l = new TcpListener(IPAddress.Loopback, 0);
				l.Start();
				port = ((IPEndPoint)l.LocalEndpoint).Port;
				l.Stop();
			}
			Port = port;
			this.dataDir = dataDir;
			Directory.CreateDirectory(Path.Combine(dataDir, "files"));
			LoadUsers(usersFile);
			string f = Path.Combine(dataDir, "data.json");
			if (File.Exists(f)) data = JsonSerializer.Deserialize<ServerData>(File.ReadAllText(f)) ?? new ServerData();
			foreach (var u in users)
			{
				string org = u.Fields.GetValueOrDefault("organisation") ?? "";
				if (org != "" && !T("organization").Any(r => r["@name"] == org))
				{
					var r = NewRow("organization", null);
					r["@name"] = org;
					T("organization").Add(r);
				}
			}
			listener.Prefixes.Add(Url);
			listener.Start();
			Task.Run(Loop);
		}

		public void Dispose()
		{
			lock (gate) Save();
			try { listener.Close(); } catch { }
		}

		void LoadUsers(string file)
		{
			foreach (string line0 in File.ReadAllLines(file))
			{
				string line = line0.Trim();
				if (line == "" || line.StartsWith("#")) continue;
				string[] a = line.Split((char[])null, 4, StringSplitOptions.RemoveEmptyEntries);
				if (a.Length < 3) continue;
				var u = new User { Id = users.Count + 1, Name = a[0], Pass = a[1], Group = a[2] };
				foreach (string kv in (a.Length > 3 ? a[3].Trim() : "").Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					int i = kv.IndexOf('=');
					string k = i < 0 ? kv : kv.Substring(0, i), v = i < 0 ? "1" : kv.Substring(i + 1);
					if (long.TryParse(k, out _)) u.Rights.Add(k + "=" + v);
					else if (k.StartsWith("TEST_") || k.StartsWith("OPT_")) u.Perms[k] = v;
					else u.Fields[k] = v;
				}
				users.Add(u);
			}
		}

		async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); } catch { return; }
				_ = Task.Run(() => Handle(ctx));
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			var res = ctx.Response;
			try
			{
				var req = ctx.Request;
				string raw = req.RawUrl ?? "/";
				int q = raw.IndexOf('?');
				string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)).TrimStart('/');
				var p = new Row();
				if (q >= 0) ParseQuery(raw.Substring(q + 1), p);
				byte[] file = null;
				if (req.HasEntityBody)
				{
					var ms = new MemoryStream();
					req.InputStream.CopyTo(ms);
					string ct = req.ContentType ?? "";
					if (ct.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)) file = ParseMultipart(ms.ToArray(), ct, p);
					else ParseQuery(Encoding.UTF8.GetString(ms.ToArray()), p);
				}
				string type = "text/xml; charset=utf-8";
				byte[] body;
				if (path.StartsWith("files/") && File.Exists(Path.Combine(dataDir, "files", Path.GetFileName(path))))
				{
					body = File.ReadAllBytes(Path.Combine(dataDir, "files", Path.GetFileName(path)));
					type = "application/octet-stream";
				}
				else
				{
					string text;
					lock (gate) text = Answer(path, p, file, "http://" + req.Url.Authority + "/", ref type);
					if (text == null) { res.StatusCode = 404; text = "Not found: " + path; type = "text/plain"; }
					body = Encoding.UTF8.GetBytes(text);
				}
				res.ContentType = type;
				res.ContentLength64 = body.Length;
				res.OutputStream.Write(body, 0, body.Length);
			}
			catch (Exception e)
			{
				try { res.StatusCode = 500; var b = Encoding.UTF8.GetBytes(e.Message); res.OutputStream.Write(b, 0, b.Length); } catch { }
			}
			finally { try { res.Close(); } catch { } }
		}

		// Base64 values (login code, channel data) travel unencoded, so their '+' stays a '+'.
		static void ParseQuery(string q, Row p)
		{
			foreach (string part in q.Split('&'))
			{
				if (part == "") continue;
				int i = part.IndexOf('=');
				string k = WebUtility.UrlDecode(i < 0 ? part : part.Substring(0, i)), v = i < 0 ? "" : part.Substring(i + 1);
				bool b64 = k == "login_code" || k == "logincode" || (k.EndsWith("data") && k != "statdata") || k.EndsWith("data_min") || k.EndsWith("data_max");
				p[k] = b64 ? Uri.UnescapeDataString(v) : WebUtility.UrlDecode(v);
			}
		}

		static byte[] ParseMultipart(byte[] body, string contentType, Row p)
		{
			byte[] file = null;
			string b = "--" + contentType.Substring(contentType.IndexOf("boundary=", StringComparison.Ordinal) + 9).Split(';')[0].Trim('"', ' ');
			string s = Encoding.Latin1.GetString(body);
			int pos = s.IndexOf(b, StringComparison.Ordinal);
			while (pos >= 0 && pos + b.Length + 2 <= s.Length && s.Substring(pos + b.Length, 2) != "--")
			{
				int h = s.IndexOf("\r\n\r\n", pos, StringComparison.Ordinal), next = h < 0 ? -1 : s.IndexOf("\r\n" + b, h + 4, StringComparison.Ordinal);
				if (next < 0) break;
				string headers = s.Substring(pos, h - pos);
				string name = System.Text.RegularExpressions.Regex.Match(headers, "[;\\s]name=\"?([^\";\r\n]*)").Groups[1].Value;
				byte[] part = body[(h + 4)..next];
				if (headers.Contains("filename=")) file = part;
				else p[name] = Encoding.UTF8.GetString(part);
				pos = next + 2;
			}
			return file;
		}

		static string X(string s, bool attr = false)
		{
			s = (s ?? "").Replace("<", "&lt;").Replace(">", "&gt;");
			return attr ? s.Replace("\"", "&quot;") : s;
		}

		static string H(string s) { return WebUtility.HtmlEncode(s ?? ""); }
		static string Reply(string content) { return Header + "<response>" + content + "</response>"; }
		static string Error(int id, string text) { return Header + "<response><ERROR ID=\"" + id + "\">" + X(text) + "</ERROR></response>"; }
		static string Now() { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
		static long L(string s) { return long.TryParse(s, out long v) ? v : 0; }

		List<Row> T(string table)
		{
			if (!data.Tables.TryGetValue(table, out var t)) data.Tables[table] = t = new List<Row>();
			return t;
		}

		static string Key(string table, string param)
		{
			string k = param.StartsWith("d_") ? param.Substring(2) : param;
			if (Skip.Contains(k)) return null;
			if (Specs.TryGetValue(table, out var spec) && spec.TryGetValue(k, out string m)) return m;
			return Common.TryGetValue(k, out m) ? m : k;
		}

		static void Apply(string table, Row r, Row p)
		{
			foreach (var kv in p)
			{
				string k = Key(table, kv.Key);
				if (k != null) r[k] = kv.Value;
			}
		}

		Row NewRow(string table, User u)
		{
			var r = new Row { ["@id"] = (data.NextId++).ToString(), ["@name"] = "", ["@code"] = "" };
			r["@code"] = table.Substring(0, 1).ToUpperInvariant() + r["@id"];
			r[Key(table, "status")] = "1";
			if (u != null) { r["user@id"] = u.Id.ToString(); r["cuser@id"] = u.Id.ToString(); r["~user"] = u.Id.ToString(); }
			r["cdate"] = Now();
			return r;
		}

		// Records belong to the user who made them; rows without an owner (organisations, shared lists) are seen by all.
		static bool Own(Row r, User u) { return !r.TryGetValue("~user", out string o) || o == u.Id.ToString(); }

		Row Find(string table, string id, User u)
		{
			return T(table).FirstOrDefault(r => r["@id"] == id && L(id) > 0 && Own(r, u));
		}

		IEnumerable<Row> List(string table, User u, Row p)
		{
			IEnumerable<Row> rows = T(table).Where(r => Own(r, u));
			foreach (var kv in p)
			{
				string k = Key(table, kv.Key), v = kv.Value;
				// A read's compress asks for the form of the data, it picks no records.
				if (k == null || v == "" || v == "0" || v == "-1" || k == "@name" || k == "@code" || kv.Key == "compress") continue;
				rows = rows.Where(r => r.TryGetValue(k, out string rv) && rv == v);
			}
			string search = p.GetValueOrDefault("search") ?? "";
			if (search != "") rows = rows.Where(r => r.Any(x => Searched.Contains(x.Key) && x.Value.Contains(search, StringComparison.OrdinalIgnoreCase)));
			string dateKey = table == "patient" || table == "organization" ? "cdate" : "date";
			if (DateTime.TryParse(p.GetValueOrDefault("sdate"), out var sd)) rows = rows.Where(r => DateTime.TryParse(r.GetValueOrDefault(dateKey) ?? r["cdate"], out var d) && d >= sd);
			// An end date without a time takes in the whole day.
			if (DateTime.TryParse(p.GetValueOrDefault("edate"), out var ed) && ed.TimeOfDay == TimeSpan.Zero) ed = ed.AddDays(1).AddTicks(-1);
			if (ed != default) rows = rows.Where(r => DateTime.TryParse(r.GetValueOrDefault(dateKey) ?? r["cdate"], out var d) && d <= ed);
			foreach (string f in new[] { "start_nb", "package_nb" })
			{
				if (p.TryGetValue("s" + f, out string a) && L(a) > 0) rows = rows.Where(r => L(r.GetValueOrDefault(f)) >= L(a));
				if (p.TryGetValue("e" + f, out string e) && L(e) > 0) rows = rows.Where(r => L(r.GetValueOrDefault(f)) <= L(e));
			}
			string order = p.GetValueOrDefault("order") ?? "";
			rows = order.StartsWith("name") ? rows.OrderBy(r => r["@name"], StringComparer.OrdinalIgnoreCase) : rows.OrderBy(r => L(r["@id"]));
			if (order.Contains("desc")) rows = rows.Reverse();
			long max = L(p.GetValueOrDefault("max_items"));
			return max > 0 ? rows.Take((int)max) : rows;
		}

		// Writes a record. An element named like the start of another one comes first, so that a parser looking for
		// "<test" meets <test> before <test1>.
		string Render(string node, Row r)
		{
			var sb = new StringBuilder("<" + node);
			foreach (var kv in r) if (kv.Key.StartsWith("@")) sb.Append(' ').Append(kv.Key.Substring(1)).Append("=\"").Append(X(kv.Value, true)).Append('"');
			sb.Append('>');
			var elems = r.Keys.Where(k => !k.StartsWith("@") && !k.StartsWith("~") && !k.Contains('/')).Select(k => k.Split('@')[0]).Distinct().ToList();
			var done = new HashSet<string>();
			foreach (string e in elems) Element(sb, r, e, elems, done);
			foreach (var g in r.Keys.Where(k => k.Contains('/')).GroupBy(k => k.Split('/')[0]))
			{
				sb.Append('<').Append(g.Key).Append('>');
				foreach (string k in g) { string e = k.Split('/')[1]; sb.Append('<').Append(e).Append('>').Append(X(r[k])).Append("</").Append(e).Append('>'); }
				sb.Append("</").Append(g.Key).Append('>');
			}
			return sb.Append("</").Append(node).Append('>').ToString();
		}

		void Element(StringBuilder sb, Row r, string e, List<string> elems, HashSet<string> done)
		{
			if (done.Contains(e)) return;
			done.Add(e);
			foreach (string o in elems) if (o.Length < e.Length && e.StartsWith(o)) Element(sb, r, o, elems, done);
			var attrs = new Row();
			foreach (var kv in r) if (kv.Key.StartsWith(e + "@")) attrs[kv.Key.Substring(e.Length + 1)] = kv.Value;
			// A linked record brings its name and code (and for a patient the names the alert list shows).
			string linked = e == "dt_patient" ? "patient" : e == "device1" ? "device" : e;
			if (attrs.TryGetValue("id", out string id) && L(id) > 0)
			{
				if (e == "user" || e == "cuser") { var u = users.FirstOrDefault(x => x.Id.ToString() == id); if (u != null) attrs.TryAdd("name", u.Name); }
				else if (data.Tables.TryGetValue(linked, out var t) && t.FirstOrDefault(x => x["@id"] == id) is Row lr)
				{
					attrs.TryAdd("name", lr["@name"]);
					attrs.TryAdd("code", lr["@code"]);
					foreach (string f in new[] { "firstname", "middlename", "lastname", "room", "hw_sn", "url" }) if (lr.TryGetValue(f, out string fv)) attrs.TryAdd(f, fv);
				}
			}
			sb.Append('<').Append(e);
			foreach (var kv in attrs) sb.Append(' ').Append(kv.Key).Append("=\"").Append(X(kv.Value, true)).Append('"');
			sb.Append('>').Append(X(r.GetValueOrDefault(e))).Append("</").Append(e).Append('>');
		}

		void Save()
		{
			string f = Path.Combine(dataDir, "data.json");
			File.WriteAllText(f + ".tmp", JsonSerializer.Serialize(data));
			File.Move(f + ".tmp", f, true);
		}

		User Auth(Row p, out string err)
		{
			err = null;
			string sid = p.GetValueOrDefault("session_id") ?? "";
			if (sid != "")
			{
				if (sessions.TryGetValue(sid, out User su) && ((p.GetValueOrDefault("uid") ?? "") == "" || p["uid"] == su.Id.ToString())) return su;
				err = Error(2, "Your session has expired. Please log in again.");
				return null;
			}
			string code = p.GetValueOrDefault("login_code") ?? p.GetValueOrDefault("logincode");
			if (code != null)
			{
				// ToLoginCode: Base64 of UTF-8 "username=<u>&pass=<p>&today=<yyyy-MM-dd>" with every byte +4.
				byte[] b;
				try { b = Convert.FromBase64String(code.Replace(' ', '+')); } catch { b = new byte[0]; }
				for (int i = 0; i < b.Length; i++) b[i] = (byte)(b[i] - 4);
				string s = Encoding.UTF8.GetString(b);
				int ip = s.IndexOf("&pass="), it = s.LastIndexOf("&today=");
				if (!s.StartsWith("username=") || ip < 0 || it < ip) { err = Error(1, "Wrong username or password."); return null; }
				User u = users.FirstOrDefault(x => x.Name == s.Substring(9, ip - 9) && x.Pass == s.Substring(ip + 6, it - ip - 6));
				if (u == null) { err = Error(1, "Wrong username or password."); return null; }
				if (!DateTime.TryParse(s.Substring(it + 7), CultureInfo.InvariantCulture, DateTimeStyles.None, out var day) || Math.Abs((day.Date - DateTime.Now.Date).TotalDays) > 1)
				{
					err = Error(6, "The date of this device is wrong. Please correct it and log in again.");
					return null;
				}
				return u;
			}
			if (p.ContainsKey("username"))
			{
				User u = users.FirstOrDefault(x => x.Name == p["username"] && x.Pass == p.GetValueOrDefault("pass"));
				if (u != null) return u;
				err = Error(1, "Wrong username or password.");
				return null;
			}
			err = Error(3, "Please log in.");
			return null;
		}

		string UserXml(User u, string sid)
		{
			var r = new Row { ["@id"] = u.Id.ToString(), ["@name"] = u.Name, ["@code"] = "U" + u.Id, ["server_version"] = "1.0", ["sid"] = sid,
				["type@id"] = "1", ["status@id"] = "1", ["firstname"] = "", ["lastname"] = "", ["organisation"] = "", ["language@id"] = "0", ["units@id"] = "0",
				["timeregion@id"] = "0", ["timeregion@offset_from_server"] = "0", ["cdate"] = "", ["usergroup@id"] = u.Group, ["usergroup"] = string.Join("&", u.Rights),
				["usergroup1@id"] = "0", ["table"] = "0", ["tid"] = u.Id.ToString(), ["budget_balance"] = "0", ["budget_currency"] = "0", ["exdate"] = "" };
			foreach (var kv in u.Fields) r[kv.Key == "language" || kv.Key == "units" ? kv.Key + "@id" : kv.Key] = kv.Value;
			foreach (var kv in u.Perms) r["PERMITIONS/" + kv.Key] = kv.Value;
			return Render("user", r);
		}

		string Answer(string path, Row p, byte[] file, string baseUrl, ref string type)
		{
			if (path == "on_access.dhtml") { type = "text/plain"; return "OK"; }
			// The licence server never grants a licence.
			if (path == "on_register.dhtml") { type = "text/plain"; return "NO: this server issues no licences."; }
			if (path.EndsWith(".dhtml") || path.EndsWith(".html")) { type = "text/html; charset=utf-8"; return Page(path.Substring(0, path.LastIndexOf('.')), p); }
			if (!path.StartsWith("x_") || !path.EndsWith(".xml")) return null;
			string ep = path.Substring(2, path.Length - 6);
			User u = Auth(p, out string err);
			if (u == null) return err;
			string id = p.GetValueOrDefault("id") ?? "";
			Row r;
			switch (ep)
			{
				case "user":
					string sid = p.GetValueOrDefault("session_id") ?? "";
					if (sid == "")
					{
						sid = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
						sessions[sid] = u;
						// The app logs in again before nearly every call: a user keeps his 20 latest sessions.
						foreach (string old in sessions.Where(x => x.Value == u).Select(x => x.Key).SkipLast(20).ToList()) sessions.Remove(old);
					}
					return Reply(UserXml(u, sid));
				case "patient_edit":
					if (L(id) > 0) { if ((r = Find("patient", id, u)) == null) return Error(4, "Patient not found."); }
					else if (((p.GetValueOrDefault("d_fname") ?? "") + (p.GetValueOrDefault("d_lname") ?? "")).Trim() == "") return Error(5, "Please enter the patient's name.");
					else T("patient").Add(r = NewRow("patient", u));
					if (p.GetValueOrDefault("edit_type") == "10")
					{
						foreach (string n in new[] { "", "2", "3", "4" })
							if (p.TryGetValue("param" + n + "_name", out string f)) r[r.ContainsKey(f + "@id") ? f + "@id" : f] = p.GetValueOrDefault("param" + n + "_value") ?? "";
					}
					else Apply("patient", r, p);
					r["@name"] = ((r.GetValueOrDefault("firstname") ?? "") + " " + (r.GetValueOrDefault("lastname") ?? "")).Trim();
					if (DateTime.TryParse(r.GetValueOrDefault("birthday"), out var bd)) r["age"] = (DateTime.Now.Year - bd.Year - (DateTime.Now.DayOfYear < bd.DayOfYear ? 1 : 0)).ToString();
					else if (p.ContainsKey("d_age")) r["age"] = p["d_age"];
					Save();
					return Reply(Render("patient", r));
				case "measurement_add":
					bool full = p.ContainsKey("dt_patient");
					string spec = full ? "measurement" : "measurement1", pid = p.GetValueOrDefault(full ? "dt_patient" : "patient") ?? "";
					if (L(pid) > 0 && Find("patient", pid, u) == null) return Error(4, "Patient not found.");
					string code = full ? "" : p.GetValueOrDefault("code") ?? "";
					if (L(code) > 0) { if ((r = Find("measurement", code, u)) == null) return Error(4, "Measurement not found."); }
					else T("measurement").Add(r = NewRow("measurement", u));
					Apply(spec, r, p);
					// A metadata upload says by its data format whether it is a finished measurement ("D") or a remote-session log ("R").
					if (!full) r["status@id"] = p.GetValueOrDefault("data_format") == "R" ? "11" : "10";
					if ((r.GetValueOrDefault("date") ?? "") == "") r["date"] = r.GetValueOrDefault("resdate") is string rd && rd != "" ? rd : Now();
					r["date_client"] = Now();
					r["@name"] = r["date"];
					r["report@id"] = r["@id"];
					r["report@url"] = baseUrl + "u_result.dhtml?id=" + r["@id"];
					Parameters(r, u);
					Save();
					return Reply(full ? Render("measurement", r) : "<result>" + r["@id"] + "</result>");
				case "measurement_process":
				case "measurement_edit":
					if ((r = Find("measurement", id, u)) == null) return Error(4, "Measurement not found.");
					if (ep == "measurement_edit") Apply("measurement", r, p);
					else { r["resdate"] = Now(); r["process_type"] = p.GetValueOrDefault("process_type") ?? "1"; }
					Parameters(r, u);
					Save();
					return Reply(Render("measurement", r));
				case "measurement_upload":
					if ((r = Find("measurement", id, u)) == null) return Error(4, "Measurement not found.");
					if (file == null) return Error(5, "No file was sent.");
					string ft = p.GetValueOrDefault("file_type") ?? "";
					string field = ft == "1" || ft == "4" ? "report_file_pdf" : ft == "3" ? "report_file_xml" : ft == "5" ? "report_file_video" : "report_file_bmf";
					string name = "m" + r["@id"] + "_" + field + (ft == "1" || ft == "4" ? ".pdf" : ft == "3" ? ".xml" : ".bmf");
					File.WriteAllBytes(Path.Combine(dataDir, "files", name), file);
					r[field] = baseUrl + "files/" + name;
					Save();
					return Reply(Render("measurement", r));
				case "measurement_parameter":
				case "measurement_parameter1":
					return Reply(string.Concat((L(id) > 0 ? T("measurement_parameter").Where(x => x["@id"] == id && Own(x, u)) : List("measurement_parameter", u, p)).Select(x => Render(ep, x))));
				case "channel_log_add":
					long count = L(p.GetValueOrDefault("count"));
					Row last = null;
					for (long i = count > 0 ? 1 : 0; i <= count; i++)
					{
						string pre = i > 0 ? "p" + i : "";
						var part = new Row();
						foreach (var kv in p) if (pre == "" || (kv.Key.StartsWith(pre) && kv.Key.Length > pre.Length && !char.IsDigit(kv.Key[pre.Length]))) part[kv.Key.Substring(pre.Length)] = kv.Value;
						if (pre != "") foreach (var kv in p) if (!kv.Key.StartsWith("p")) part.TryAdd(kv.Key, kv.Value);
						Row ch = Find("channel", part.GetValueOrDefault("channel") ?? "", u);
						if (ch == null) return Error(4, "Channel not found.");
						T("channel_log").Add(last = NewRow("channel_log", u));
						Apply("channel_log", last, part);
						foreach (string k in new[] { "measurement@id", "signal@id", "patient@id", "ch_cattype@id", "mode" }) if (ch.TryGetValue(k, out string v)) last.TryAdd(k, v);
						// A log is sent without a status or mode (how its samples are laid out): it has its channel's.
						last["status@id"] = ch["status@id"];
						last.TryAdd("date", Now());
					}
					Save();
					return Reply(Render("channel_log", last));
				case "channel_log_resultactive":
					// Remote sessions: measurements whose uploads are still coming in as logs ("R").
					if ((p.GetValueOrDefault("status") ?? "0") == "0") p["status"] = "11";
					return Reply(string.Concat(List("measurement", u, p).Select(x => Render("measurement", x))));
				case "field_update":
				case "status_update":
					if (!TableNumbers.TryGetValue(p.GetValueOrDefault("table") ?? "", out string table)) return Error(5, "Unknown table.");
					if ((r = Find(table, id, u)) == null) return Error(4, "Record not found.");
					string fld = ep == "status_update" ? "status" : p.GetValueOrDefault("field") ?? "";
					if (fld == "") return Error(5, "No field given.");
					r[r.ContainsKey(fld + "@id") ? fld + "@id" : r.ContainsKey("@" + fld) ? "@" + fld : fld] = p.GetValueOrDefault(ep == "status_update" ? "status" : "value") ?? "";
					Save();
					return Reply("<result>1</result>");
			}
			// The other x_<table>.xml read a record by id or a filtered list; x_<table>_edit/_add create or change one.
			bool edit = ep.EndsWith("_edit") || ep.EndsWith("_add") || ep.EndsWith("_add1");
			string tbl = edit ? ep.Substring(0, ep.LastIndexOf('_')) : ep;
			if (tbl == "session") tbl = "dt_session";
			if (tbl.EndsWith("_list")) tbl = tbl.Substring(0, tbl.Length - 5);
			if (!edit)
			{
				if (L(id) > 0) return (r = Find(tbl, id, u)) == null ? Error(4, char.ToUpperInvariant(tbl[0]) + tbl.Substring(1).Replace('_', ' ') + " not found.") : Reply(Render(tbl, r));
				return Reply(string.Concat(List(tbl, u, p).Select(x => Render(tbl, x))));
			}
			if (ep == "channel_add1") { p["d_id"] = p.GetValueOrDefault("channel") ?? ""; p.Remove("channel"); }
			string eid = L(id) > 0 ? id : p.GetValueOrDefault("d_id") ?? "";
			r = L(eid) > 0 ? Find(tbl, eid, u) : null;
			if (L(eid) > 0 && r == null) return Error(4, "Record not found.");
			// A phone registers its push token once: the same token and app code change the record it has.
			if (r == null && tbl == "user_clientdevice") r = T(tbl).FirstOrDefault(x => Own(x, u) && x.GetValueOrDefault("device_token") == p.GetValueOrDefault("device_token") && x.GetValueOrDefault("app_code") == p.GetValueOrDefault("app_code"));
			if (r == null && tbl == "device" && (p.GetValueOrDefault("hw_sn") ?? "") != "") r = T(tbl).FirstOrDefault(x => Own(x, u) && x.GetValueOrDefault("hw_sn") == p["hw_sn"]);
			if (r == null) T(tbl).Add(r = NewRow(tbl, u));
			p.Remove("d_id");
			Apply(tbl, r, p);
			if (tbl == "alert") { r["name"] = r.GetValueOrDefault("alert_text") ?? ""; r.TryAdd("date", Now()); r["date_client"] = Now(); }
			if (tbl == "alert_setting") r["name"] = r["@name"];
			if (tbl == "user_clientdevice") r["udate"] = Now();
			Save();
			return Reply(Render(tbl, r));
		}

		// The result parameters of a measurement come from the statistics it was sent with ("k=v&k=v"): a numeric key
		// is the parameter number; the value is the text (vt) that the report shows, and a numeric one is vd too.
		void Parameters(Row m, User u)
		{
			T("measurement_parameter").RemoveAll(x => x["@measurement"] == m["@id"]);
			string stat = m.GetValueOrDefault("statdata") ?? "";
			int n = 0;
			foreach (string kv in stat.Split('&', ';'))
			{
				int i = kv.IndexOf('=');
				if (i <= 0) continue;
				string k = kv.Substring(0, i).Trim(), v = kv.Substring(i + 1).Trim();
				bool num = double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
				var r = new Row { ["@id"] = (data.NextId++).ToString(), ["@measurement"] = m["@id"], ["@parameter"] = long.TryParse(k, out _) ? k : (++n).ToString(),
					["@size"] = "1", ["@step"] = "0", ["@parameter_code"] = k, ["@parameter_type"] = num ? "1" : "2", ["@parameter_test"] = m.GetValueOrDefault("test") ?? "0",
					["@parameter_group"] = "0", ["vd"] = num ? v : "0", ["vt"] = v, ["~user"] = u.Id.ToString() };
				T("measurement_parameter").Add(r);
			}
		}

		// A web page of the portal: it names the page, who is signed in, what it was asked, and the record it was asked for.
		string Page(string page, Row p)
		{
			string err;
			User u = p.ContainsKey("session_id") || p.ContainsKey("logincode") || p.ContainsKey("username") ? Auth(p, out err) : null;
			var sb = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + H(page) + "</title></head><body>\n<h1>" + H(page) + "</h1>\n");
			sb.Append(u != null ? "<p>Signed in as " + H(u.Name) + "</p>\n" : "<p>Not signed in.</p>\n");
			sb.Append("<table>\n");
			foreach (var kv in p)
				if (kv.Key != "pass" && kv.Key != "logincode" && kv.Key != "login_code" && kv.Key != "session_id")
					sb.Append("<tr><th>" + H(kv.Key) + "</th><td>" + H(kv.Value) + "</td></tr>\n");
			sb.Append("</table>\n");
			string table = ReportPages.GetValueOrDefault(page) ?? (p.ContainsKey("pid") ? "patient" : null);
			Row r = u != null && table != null ? Find(table, p.GetValueOrDefault(p.ContainsKey("id") ? "id" : "pid") ?? "", u) : null;
			if (r != null)
			{
				sb.Append("<h2>" + H(table) + " " + H(r["@id"]) + "</h2>\n<table>\n");
				foreach (var kv in r) if (!kv.Key.StartsWith("~") && kv.Value.Length < 300) sb.Append("<tr><th>" + H(kv.Key) + "</th><td>" + H(kv.Value) + "</td></tr>\n");
				if (table == "measurement")
					foreach (var v in T("measurement_parameter").Where(x => x["@measurement"] == r["@id"]))
						sb.Append("<tr><th>" + H(v["@parameter_code"]) + "</th><td>" + H(v["vt"] != "" ? v["vt"] : v["vd"]) + "</td></tr>\n");
				sb.Append("</table>\n");
			}
			return sb.Append("</body></html>\n").ToString();
		}
	}
}
