using System.Net;
using System.Text;
using System.Threading.Tasks;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;


namespace GALRALIX.DT.Lib2.DB
{
		public partial class DTDBDataAccess : DTObjectBase
		{
				/// <summary>
				/// Reset to 0 at the start of each request method and set to 1 when the server
				/// returns no data. Callers read it together with errorString after getting a null
				/// result.
				/// </summary>
				public int error=0;
				/// <summary>
				/// GetOrganizations reads this right after each GetNode call and uses it as the
				/// offset of the node just found, to work out where the next search starts.
				/// </summary>
				public int xmlnode_position;

				/// <summary>
				/// Progress counters for long jobs; stCurrent counts work done and stTotal the size
				/// of the whole job.
				/// </summary>
				protected int stCurrent=0; // Status Total Current job done
				protected int stTotal=0; // Status Total size of job
				private System.EventHandler onSTCurrent;
				private System.EventHandler onSTTotal;

				private int hwremote_level;

				public bool EnableCaching { get; set; }

				public string errorString = "";

				protected IWebProxy globalProxy = null;

				protected string username = "";
				protected string pass = "";
				/// <summary>
				/// An empty value means no session, and the login builders then send an encoded
				/// login_code instead of session_id.
				/// </summary>
				protected string sid = ""; // Session ID

				/// <summary>
				/// Together with an empty sid, MinValue marks "no session". The login builders
				/// compare the age of this timestamp against 12 minutes to decide whether to log in
				/// again.
				/// </summary>
				protected System.DateTime sid_last_date=System.DateTime.MinValue; // last time when the session ID was applied

				/// <summary>
				/// Holds the result of the last GetUser call, including null after a failed parse.
				/// GetUserSync and GetUserAsync return it without sending a request.
				/// </summary>
				protected DTDBUser dtUser=null;

				/// <summary>
				/// A null context reaches the base class as null; otherwise the session context
				/// derived from it is used.
				/// </summary>
				public DTDBDataAccess(GALRALIX.Lib.Ctrl.IDSContext c) : base(c!=null ? GALRALIX.Lib.Ctrl.DSUIContextHelper.GetDSSessionContext(c) : null)
				{
						globalProxy = GetAppContext().GlobalProxy;

						// The version date is computed and URL-encoded only while it is still
						// null, so later constructions reuse the encoded value.
						if( sw_version_date == null) sw_version_date = DSConvert.UrlEncode( DTUtilsStatic.GetSWVersionDate() );
				}

				public static DTDBDataAccess G(GALRALIX.Lib.Ctrl.IDSContext c)
				{
						// Each call builds a new instance, so credentials, session and cached user
						// are not shared between separate results of G.
						return new DTDBDataAccess(c);
				}

				public DTDBUser GetUserSync()
				{
						// Never contacts the server; before a successful GetUser this returns
						// null.
						if( dtUser != null) return dtUser;

						return null;
				}

				public async Task<DTDBUser> GetUserAsync(bool renew = false)
				{
						// Passing renew forces a fresh login even when a user is already cached.
						if( !renew && dtUser != null) return dtUser;

						if (username != null && username != "" && pass != null && pass != "")
						{
								// The credentials are copied first because GetUser blanks username
								// and pass on entry. It only stores them again when it reaches its
								// end, and it returns early on a connection failure or a server
								// error.
								string un = username;
								string pa = pass;

								dtUser = await GetUser(username, pass);

								username = un;
								pass = pa;
								return dtUser;
						}
						// Without stored credentials no request is made, null is returned, and
						// dtUser is left unchanged.
						return null;
				}


				public async Task<int> LogOut()
				{
						// Clears every credential and session field. Login strings built
						// afterwards encode empty credentials instead of reusing the old session.
						username = "";
						pass = "";
						sid = "";
						sid_last_date = System.DateTime.MinValue;
						dtUser = null;

						return 1;
				}

				public async Task<DTDBUser> GetUser(string un, string pa)
				{
						// Error state, stored credentials and session are all reset before the
						// request, so an early failure leaves the object logged out.
						errorString = "";
						error = 0;

						username = "";
						pass = "";

						sid = "";
						sid_last_date = System.DateTime.MinValue;

						// This request always sends login_code rather than session_id, because sid
						// was just cleared above.
						string url = ServerUrl + "x_user.xml?t1=2&login_code=" + ToLoginCode(un, pa) + "&sw_version="+sw_version + "&data_format="+data_format + "&sw_version_date=" + sw_version_date;
						string xdata = await ReadURL(url);

						// An empty or missing response is treated as a connection failure.
						if (xdata == null || xdata.Length <= 0)
						{
								errorString = "Internet Connection Error";
								error = 1;
								return null;
						}

						// Server-reported errors end here with null, and username and pass stay
						// blank.
						if (checkForErrorByXML(ref xdata) > 0) return null;

						// Narrows xdata to the user node before parsing; GetUserByXML returns null
						// if nothing is left.
						xdata = GetNode("user", ref xdata, 0);

						DTDBUser rc = this.GetUserByXML(null, ref xdata);

						// The password on the returned user is taken from the argument, not from
						// the reply.
						if (rc != null) rc.Pass = pa;


						// Credentials are stored even when parsing gave null. However, sid and its
						// timestamp are set only for a parsed user, so in that case the next login
						// string falls back to login_code.
						username = un;
						pass = pa;
						if( rc != null)
						{
								sid = rc.sid;
								sid_last_date = System.DateTime.Now;
						}
						
						// A null result replaces any previously cached user.
						dtUser = rc;
						return rc;
				}

				

				public string GetLoginStr1()
				{
						string xs = "";

						// A session older than 12 minutes (elapsed seconds divided by 60, compared
						// with 12) is dropped and a fresh login runs. For example, a sid set 10
						// minutes ago gives 10 and is reused, while one set 20 minutes ago gives
						// 20 and triggers GetUser.
						if( (sid ?? "") != "" && DSDateTime.GetTimeSpanSeconds( DSDateTime.NowTicks() - sid_last_date.Ticks) /60>12)
						{
								sid ="";
								sid_last_date = System.DateTime.MinValue;

								// Re-validate user
								string un = username;
								// The copies restore the credentials because GetUser blanks them
								// and may return early without storing them again.
								string pa = pass;
								// Blocks the calling thread until the asynchronous login finishes,
								// since this builder returns a plain string.
								DSAsyncHelper.RunSync<DTDBUser>(GetUser(username, pass));
								username = un;
								pass = pa;
						}

						// After a successful re-login, sid is set again and the session form is
						// used. If the re-login failed, sid stays empty and the code falls through
						// to login_code.
						if( (sid ?? "") != "")
						{
								xs = "&session_id=" + sid;
								// The uid parameter is appended only for a cached user with a
								// positive ID.
								if( dtUser != null && dtUser.ID > 0) xs+="&uid="+dtUser.ID.ToString();
								xs+="&sw_version="+sw_version + "&data_format="+data_format + "&sw_version_date=" + sw_version_date;
								return xs;
						}

						// The fallback login code embeds today's date via ToLoginCode, so its
						// value changes from one day to the next.
						xs = "&login_code=" + ToLoginCode(username, pass);
						xs+="&sw_version="+sw_version + "&data_format="+data_format + "&sw_version_date=" + sw_version_date;
						return xs;
				}

				/// <summary>
				/// Same rules as GetLoginStr1, but the expired-session re-login is awaited instead
				/// of run synchronously, which is why the request methods below use this version.
				/// </summary>
				public async Task<string> GetLoginStrAsync()
				{
						string xs = "";

						if( (sid ?? "") != "" && DSDateTime.GetTimeSpanSeconds( DSDateTime.NowTicks() - sid_last_date.Ticks) /60>12)
						{
								sid ="";
								sid_last_date = System.DateTime.MinValue;

								// Re-validate user
								string un = username;
								string pa = pass;
								await GetUser(username, pass);
								username = un;
								pass = pa;
						}

						if( (sid ?? "") != "")
						{
								xs = "&session_id=" + sid;
								if( dtUser != null && dtUser.ID > 0) xs+="&uid="+dtUser.ID.ToString();
								xs+="&sw_version="+sw_version + "&data_format="+data_format + "&sw_version_date=" + sw_version_date;
								return xs;
						}

						xs = "&login_code=" + ToLoginCode(username, pass);
						xs+="&sw_version="+sw_version + "&data_format="+data_format + "&sw_version_date=" + sw_version_date;
						return xs;
				}

				/// <summary>
				/// Writes the same login fields into the given table instead of a query string and
				/// returns that same table. Unlike the string builders, it adds no uid entry.
				/// </summary>
				public async Task<DSHashtable> GetLoginStr(DSHashtable ht)
				{
						if( (sid ?? "") != "" && DSDateTime.GetTimeSpanSeconds( DSDateTime.NowTicks() - sid_last_date.Ticks) /60>12)
						{
								sid ="";
								sid_last_date = System.DateTime.MinValue;

								// Re-validate user
								string un = username;
								string pa = pass;
								await GetUser(username, pass);
								username = un;
								pass = pa;
						}

						// With a live session the table gets session_id; otherwise it gets
						// login_code. In both cases the three version fields are added.
						if( (sid ?? "") != "")
						{
								ht["session_id"] = sid;
								ht["sw_version"]   = sw_version;
								ht["sw_version_date"]   = sw_version_date;
								ht["data_format"]   = data_format;
								return ht;
						}

						ht["login_code"] = ToLoginCode(username, pass);
						ht["sw_version"] = sw_version;
						ht["sw_version_date"]   = sw_version_date;
						ht["data_format"]   = data_format;

						return ht;
				}

				

				public string GetWebLoginStr()
				{
						// Uses the parameter name logincode, not login_code as in the GetLoginStr
						// builders, and always encodes the credentials, never a session id.
						return ("&logincode=" + ToLoginCode(username, pass))+ GetWebExtraStr();
				}

				public string GetWebLoginStr1()
				{
						// Sends the stored username and pass URL-encoded as they are, followed by
						// the same version and device fields.
						return ("&username=" + DSConvert.UrlEncode(username) + "&pass=" + DSConvert.UrlEncode(pass)) + GetWebExtraStr();
				}

				public string GetWebExtraStr()
				{
						string xs = "";
						// Version fields are appended exactly as in the GetLoginStr builders; the
						// device fields below exist only in the web strings.
						xs += "&sw_version="+sw_version + "&data_format="+data_format + "&sw_version_date=" + sw_version_date;

						xs += "&device_type=" + Xamarin.Forms.Device.RuntimePlatform;
						xs += "&device_idiom="+Xamarin.Forms.Device.Idiom;
						// When Device.Info is null, the null-conditional reads produce null, which
						// concatenates as empty text and leaves "__". Otherwise, for example, 1080
						// by 1920 at scale 3 gives 1080_1920_3.
						xs += "&device_screensize="+Xamarin.Forms.Device.Info?.PixelScreenSize.Width+"_"+Xamarin.Forms.Device.Info?.PixelScreenSize.Height+"_"+Xamarin.Forms.Device.Info?.ScalingFactor;

						return xs;
				}

				public string ToLoginCode(string u, string p)
				{
						// The encoded text contains today's date, so the same credentials yield a
						// different code on each day.
						var b0 = DSConvert.StringToUTF8ByteArray("username=" + u + "&pass=" + p + "&today=" + DSDateTime.Now.DateOnly);

						// Each UTF-8 byte is raised by 4; for example 'u' (0x75) becomes 'y'
						// (0x79). In C#'s default unchecked context, bytes of 0xFC or above wrap
						// around, so 0xFE becomes 0x02.
						for (int i = 0; i < b0.Length; i++)
						{
								b0[i] = (byte) (b0[i] + 4);
						}

						// The shifted bytes are returned as standard Base64 text.
						return System.Convert.ToBase64String(b0);

				}

				/// <summary>
				/// Get a DTDBUser from its XML data stream
				/// </summary>
				/// <param name="item">null</param>
				/// <param name="xdata">xdata to be read</param>
				/// <returns>An DTDBUser object with 'item' as null</returns>
				public DTDBUser GetUserByXML(DTDBUser item, ref string xdata)
				{
						// Null or empty input returns null and leaves server_version untouched. A
						// passed item is filled in place; otherwise a new one is created.
						if (xdata == null || xdata.Length <= 0) return null;
						if (item == null) item = new DTDBUser();
						// Every lookup passes 0 as its start position, so each field is searched
						// from the beginning of xdata. Numeric conversions get 0 as their fallback
						// argument.
						item.name = GetParam("name", ref xdata, 0);
						item.id = this.ToInt64(GetParam("id", ref xdata, 0), 0);
						item.code = GetParam("code", ref xdata, 0);

						// Side effect: each parsed user reply overwrites server_version on this
						// instance, not on the user object.
						server_version = GetNodeContent("server_version", ref xdata, 0);
						item.sid = GetNodeContent("sid", ref xdata, 0);

						item.type = this.ToInt(GetNodeParam("type", "id", ref xdata, 0), 0);
						item.status = this.ToInt(GetNodeParam("status", "id", ref xdata, 0), 0);
						item.firstname = GetNodeContent("firstname", ref xdata, 0);
						item.middlename = GetNodeContent("middlename", ref xdata, 0);
						item.lastname = GetNodeContent("lastname", ref xdata, 0);
						item.organisation = GetNodeContent("organisation", ref xdata, 0);
						item.muser = this.ToInt64(GetNodeParam("muser", "id", ref xdata, 0), 0);
						item.muser1 = this.ToInt64(GetNodeParam("muser1", "id", ref xdata, 0), 0);
						item.muser2 = this.ToInt64(GetNodeParam("muser2", "id", ref xdata, 0), 0);
						item.suser = this.ToInt64(GetNodeParam("suser", "id", ref xdata, 0), 0);
						item.webserver = GetNodeContent("webserver", ref xdata, 0);
						item.language = this.ToInt(GetNodeParam("language", "id", ref xdata, 0), 0);
						item.agreement = this.ToInt(GetNodeParam("agreement", "id", ref xdata, 0), 0);
						item.info = this.ToInt64(GetNodeParam("info", "id", ref xdata, 0), 0);
						item.currency = this.ToInt(GetNodeParam("currency", "id", ref xdata, 0), 0);
						item.units = this.ToInt(GetNodeParam("units", "id", ref xdata, 0), 0);
						item.timeregion = this.ToInt(GetNodeParam("timeregion", "id", ref xdata, 0), 0);
						// Reads the same timeregion node as the line above, but takes its
						// offset_from_server attribute instead of id.
						item.timeregion_server_offset = this.ToInt(GetNodeParam("timeregion", "offset_from_server", ref xdata, 0), 0);
						item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata, 0));
						item.description = GetNodeContent("note", ref xdata, 0);

						item.usergroup = this.ToInt(GetNodeParam("usergroup", "id", ref xdata, 0), 0);
						item.usergroup1 = this.ToInt(GetNodeParam("usergroup1", "id", ref xdata, 0), 0);
						// The usergroup node is read twice: its id attribute fills usergroup
						// above, and its content fills the usergroups table here.
						string ss = GetNodeContent("usergroup", ref xdata, 0);
						item.usergroups = DSHashtable.FromString(ss, "&", "=");

						// Content without any '=' is treated as a bare '&' list, and each entry is
						// mapped to 1. For example, "3&7" becomes {3:1, 7:1], while "3=2&7=1"
						// keeps the pairs parsed by FromString. A null ss skips this branch.
						if (ss != null && ss?.IndexOf("=") < 0)
						{
								item.usergroups = new DSHashtable();
								string[] arr1 = ss?.Split('&');

								for (int i1 = 0; i1 < arr1?.Length; i1++)
								{
										item.usergroups[arr1[i1]] = 1;
								}
						}

						item.secure_key = GetNodeContent("secure_key", ref xdata, 0);
						item.json_message = GetNodeContent("json_message", ref xdata, 0);
						item.table = this.ToInt(GetNodeContent("table", ref xdata, 0), 0);
						item.tid = this.ToInt64(GetNodeContent("tid", ref xdata, 0), 0);

						item.practice_logo = GetNodeContent("practice_logo", ref xdata, 0);
						item.report_advisor = GetNodeContent("report_advisor", ref xdata, 0);

						// The addressbook and PERMITIONS sub-nodes are cut out and handed to their
						// own parsers; the permissions node is looked up under the tag PERMITIONS
						// exactly as written.
						string nc = this.GetNode("addressbook", ref xdata, 0);
						item.address_obj = this.GetAddressByXML(null, ref nc);

						nc = this.GetNode("PERMITIONS", ref xdata, 0);
						// GetPermissionsByXML returns null for null or empty input, so
						// permissions_obj can end up null.
						item.permissions_obj = this.GetPermissionsByXML(null, ref nc);

						item.budget_balance = this.ToDouble(GetNodeContent("budget_balance", ref xdata, 0), 0);
						item.budget_currency = this.ToInt(GetNodeContent("budget_currency", ref xdata, 0), 0);

						item.exdate = GetDateTime(GetNodeContent("exdate", ref xdata, 0));
						return item;
				}

				/// <summary>
				/// Convert XML string to permission object
				/// </summary>
				/// <param name="permissions">null</param>
				/// <param name="xdata">Source data stream</param>
				/// <returns></returns>
				public DTDBPermissions GetPermissionsByXML(DTDBPermissions permissions, ref string xdata)
				{
						// Null or empty input returns null, even when a permissions object was
						// passed in.
						if (xdata == null || xdata.Length <= 0) return null;

						// A passed object keeps its existing data. Each tag below overwrites its
						// key only when it is present with non-empty content, so absent tags leave
						// earlier values in place.
						if( permissions == null) permissions = new DTDBPermissions();

						DSHashtable permission_data = permissions.GetData();
						// Starts a new table when the object holds no data yet.
						if( permission_data == null) permission_data = new DSHashtable();

						string q = "";

						// Each TEST_ and OPT_ flag is converted to an int and stored under its own
						// tag name.
						q = GetNodeContent("TEST_HRVStressTest", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_HRVStressTest"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_VitalityTest", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_VitalityTest"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_HRVHealthRisk", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_HRVHealthRisk"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_ANS", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_ANS"] = DSConvert.ToInt(q);
						q = GetNodeContent("TEST_ANS_SHORT", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_ANS_SHORT"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_PWV", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_PWV"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_ArterialVascular", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_ArterialVascular"] = DSConvert.ToInt(q);
						q = GetNodeContent("TEST_ArterialVascular_Advance", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_ArterialVascular_Advance"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_CoronaryRespiratoryResponse", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_CoronaryRespiratoryResponse"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_DETAIL", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_DETAIL"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_VitalSign", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_VitalSign"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_TREND", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_TREND"] = DSConvert.ToInt(q);

						// Biofeedback
						q = GetNodeContent("TEST_HRVCustomTest", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_HRVCustomTest"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_HRVCustomTest_Edit", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_HRVCustomTest_Edit"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_HRVBiofeedback", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_HRVBiofeedback"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_TrainingAssessment", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_TrainingAssessment"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_PhysicalActivity", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_PhysicalActivity"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_ExerciseReserve", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_ExerciseReserve"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_METABOLIC", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_METABOLIC"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_NeuroMuscular", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_NeuroMuscular"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_NeuroFeedbacks", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_NeuroFeedbacks"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_Spirometer", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_Spirometer"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_BodyReaction", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_BodyReaction"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_VO2MAX", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_VO2MAX"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_BodyComposition", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_BodyComposition"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_NeuroReaction", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_NeuroReaction"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_ECG", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_ECG"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_BLOOD_PRESSURE", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_BLOOD_PRESSURE"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_DOPPLER", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_DOPPLER"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_BioImpedance", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_BioImpedance"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_Sudomotor", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_Sudomotor"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_QSART", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_QSART"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_RemoteSessionTest", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_RemoteSessionTest"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_EEG", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_EEG"] = DSConvert.ToInt(q);

						q = GetNodeContent("TEST_SLEEP", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_SLEEP"] = DSConvert.ToInt(q);

            q = GetNodeContent("TEST_QUESTIONNAIRE", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_QUESTIONNAIRE"] = DSConvert.ToInt(q);

            q = GetNodeContent("TEST_OTHER", ref xdata, 0);
						if( q != null && q!="") permission_data["TEST_OTHER"] = DSConvert.ToInt(q);

						// The OPT_ entries follow the same rule as the TEST_ entries: integer
						// values keyed by tag name.
						q = GetNodeContent("OPT_APP_ACCESS", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_APP_ACCESS"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_LOCAL_USER_SETTINGS", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_LOCAL_USER_SETTINGS"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_PATIENT_DATA_SEND", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_PATIENT_DATA_SEND"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_PATIENT_DATA_SEND_FULL", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_PATIENT_DATA_SEND_FULL"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_OFFLINE_STATISTICS", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_OFFLINE_STATISTICS"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_DEMO_ONLY", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_DEMO_ONLY"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_PRINT_REPORT_TYPE", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_PRINT_REPORT_TYPE"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_DOCTOR_COMMENTS", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_DOCTOR_COMMENTS"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_CHECK_IF_CLIENTCODE_ACTIVE", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_CHECK_IF_CLIENTCODE_ACTIVE"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_EXPORT_DATA", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_EXPORT_DATA"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_IMPORT_DATA", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_IMPORT_DATA"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_LOG", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_LOG"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_EWS", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_EWS"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_ResultsReview", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_ResultsReview"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_COLLECT", ref xdata, 0);
						if( q != null && q!="") permission_data["OPT_COLLECT"] = DSConvert.ToInt(q);

						q = GetNodeContent("OPT_UserGroups", ref xdata, 0);
						// OPT_UserGroups is the only entry kept as a string rather than an int.
						if( q != null && q!="") permission_data["OPT_UserGroups"] = DSConvert.GetString(q);

						q = GetNodeContent("budget_balance", ref xdata, 0);
						// budget_balance is stored as a double under the different key
						// BUDGETBALANCE.
						if( q != null && q!="") permission_data["BUDGETBALANCE"] = DSConvert.ToDouble(q);

						// The table is written back with SetData, so a table newly created above
						// takes effect on the object.
						permissions.SetData(permission_data);
						return permissions;
				}

        /// <summary>
        /// Fetches one organization by id. The values t and t1 are passed through unchanged as
        /// query parameters.
        /// </summary>
        public async Task<DTDBOrganization> GetOrganization(int t, int t1, long id)
				{
						errorString = "";
						error = 0;

						// GetLoginStrAsync may itself perform a re-login before this request is
						// sent.
						string url = ServerUrl + "x_organization.xml?"+ await GetLoginStrAsync() + "&t="+t + "&t1=" + t1+"&id="+id;
						string xdata = await ReadURL(url);

						// An empty reply or a server-reported error both return null; only the
						// empty reply sets error to 1 here.
						if (xdata == null || xdata.Length <= 0)
						{
								errorString = "Internet Connection Error";
								error = 1;
								return null;
						}

						if (checkForErrorByXML(ref xdata) > 0) return null;

						// Only the first organization node is parsed; GetOrganizationByXML returns
						// null if none is found.
						xdata = GetNode("organization", ref xdata, 0);
						return this.GetOrganizationByXML(null, ref xdata);
				}

				/// <summary>
				/// Fetches a filtered list using the same request and error rules as
				/// GetOrganization, passing every filter through as a query parameter.
				/// </summary>
				public async Task<DSArrayList<DTDBOrganization>> GetOrganizations(int t, int t1, int type, int status, long cat, int industry, int sector)
				{
						errorString = "";
						error = 0;

						string url = ServerUrl + "x_organization.xml?"+ await GetLoginStrAsync() + "&t="+t + "&t1=" + t1 + "&type=" + type + "&status=" + status + "&cat=" + cat + "&industry=" + industry+ "&sector=" + sector;
						string xdata = await ReadURL(url);

						if (xdata == null || xdata.Length <= 0)
						{
								errorString = "Internet Connection Error";
								error = 1;
								return null;
						}

						if (checkForErrorByXML(ref xdata) > 0) return null;

						// A successful reply with no organization nodes gives an empty list, which
						// is distinct from the null returned on failure.
						DSArrayList<DTDBOrganization> al = new DSArrayList<DTDBOrganization>();

						int i = 0;
						string ss = null;
						ss = GetNode("organization", ref xdata, i);
						// Stores the position of the node just found, so the next search can start
						// after it.
						int pos = xmlnode_position;

						while (ss != null && ss.Length > 0)
						{
								DTDBOrganization rec = this.GetOrganizationByXML(null, ref ss);
								// Entries that fail to parse or have an ID of zero or below are
								// dropped.
								if( rec!=null && rec.ID>0) al.Add(rec);

								// The next search starts right after the current node. For
								// example, a node found at offset 100 with length 50 makes the
								// next GetNode start at 150.
								i = pos + ss.Length;
								ss = GetNode("organization", ref xdata, i);
								pos = xmlnode_position;
						}

						return al;
				}

        public DTDBOrganization GetOrganizationByXML(DTDBOrganization item, ref string xdata)
				{
						// Null or empty input returns null; a passed item is filled in place,
						// otherwise a new one is created.
						if (xdata == null || xdata.Length <= 0) return null;
						if (item == null) item = new DTDBOrganization();
						item.name = GetParam("name", ref xdata, 0);
						item.id = this.ToInt64(GetParam("id", ref xdata, 0), 0);
						item.code = GetParam("code", ref xdata, 0);
						item.type = this.ToInt(GetNodeParam("type", "id", ref xdata, 0), 0);
						item.status = this.ToInt(GetNodeParam("status", "id", ref xdata, 0), 0);
						item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata, 0));
						item.user = this.ToInt64(GetNodeParam("user", "id", ref xdata, 0), 0);
						item.cuser = this.ToInt64(GetNodeParam("cuser", "id", ref xdata, 0), 0);
						item.duser = this.ToInt64(GetNodeParam("duser", "id", ref xdata, 0), 0);
						item.description = GetNodeContent("description", ref xdata, 0);
						item.description1 = GetNodeContent("description1", ref xdata, 0);
						item.code1 = GetNodeContent("code1", ref xdata, 0);

						// The industry and sector objects are created unconditionally. After a
						// parse they are therefore never null, and missing tags only leave their
						// fields at their defaults.
						DTDBObject bo = new DTDBObject();
						bo.id = this.ToInt64(GetNodeParam("industry", "id", ref xdata, 0), 0);
						bo.name = GetNodeParam("industry", "name", ref xdata, 0);
						item.industry_obj = bo;


						bo = new DTDBObject();
						bo.id = this.ToInt64(GetNodeParam("sector", "id", ref xdata, 0), 0);
						bo.name = GetNodeParam("sector", "name", ref xdata, 0);
						item.sector_obj = bo;
						
						item.scope = GetNodeContent("scope", ref xdata, 0);
						item.nb_employees = this.ToInt(GetNodeContent("nb_employees", ref xdata, 0), 0);
						item.age = this.ToInt(GetNodeContent("age", ref xdata, 0), 0);
						item.nonprofit = this.ToInt(GetNodeContent("nonprofit", ref xdata, 0), 0);

						item.logo = GetNodeContent("logo", ref xdata, 0);

						// The addressbook sub-node is cut out and parsed into address_obj, as in
						// GetUserByXML.
						string s = this.GetNode("addressbook", ref xdata, 0);
						item.address_obj = this.GetAddressByXML(null, ref s);

						return item;
				}

		}
}
