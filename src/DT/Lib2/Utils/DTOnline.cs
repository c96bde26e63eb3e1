/*
 * Handles the application's online traffic: uploading measurements, reporting usage statistics,
 * building help links as URL query strings, sending email, and logging the user in and out of the
 * online service. Most methods reach the online data access object through GetAppContext(), and
 * the login state lives in session attributes that OnlineConnect writes and OnlineDisconnect
 * clears. SendSignalsRR converts samples and hands off to SendSignals, while SendAppStat and
 * SendAppStatSync both build their payload with BuildAppStatUrl. Status codes are plain integers,
 * with 1 for success and negative values for the failure kinds described at each method.
 */
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Stat;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Utils.Registration;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils.Font;
using GALRALIX.Lib.Utils.Multimedia;
using GALRALIX.Lib.Utils;

using System;
using System.Net;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Utils
{
	public class DTOnline : DTObjectBase
	{
		/// <summary>
		/// Factory shorthand; c may be omitted, in which case the base is built with a null
		/// context.
		/// </summary>
		public static DTOnline G(IDSContext c = null) { return new DTOnline(c); }

		/// <summary>
		/// Report types of SendAppStat that have a name.
		/// </summary>
		public static class STATUS_REQUST_TYPE
		{
			public const int COMPLETE_APP_RUN = 1;
			public const int OPEN_OFFLINE_FILE = 2;
		}

		public DTOnline(IDSContext c) : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null) { }

		/// <summary>
		/// Builds a new measurement of the same size whose samples are the RR values computed from
		/// each input sample, keeps the patient and measurement info of the input, and uploads it
		/// uncompressed through SendSignals. Returns null for a null measurement, otherwise
		/// whatever SendSignals returns.
		/// </summary>
		public async Task<string> SendSignalsRR(string rcode, string ccode, DTMeasurement measurement, IWebProxy globalProxy)
		{
			if (measurement == null)
				return null;
			DTMeasurement rr = new DTMeasurement((int)measurement.GetSize());
			rr.patientinfo = measurement.patientinfo;
			rr.measurementinfo = measurement.measurementinfo;
			DTSignalRRContext cr = new DTSignalRRContext(UIC, measurement, 0);
			for (int i = 0; i < measurement.GetSize(); i++)
				rr[i] = cr.GetRR(measurement[i]);

			DTDBDataAccess dbDataAccess = GetAppContext().GetOnlineDataAccess();
			return await SendSignals(rcode, ccode, rr, globalProxy, 0);
		}
		/// <summary>
		/// Uploads a patient and its measurement to the online service and returns the report URL.
		/// Returns null when there is nothing to send (a null measurement, no samples, or a null
		/// first sample) and an empty string when adding the patient or the measurement fails or no
		/// report object comes back.
		/// </summary>
		public async Task<string> SendSignals(string rcode, string ccode, DTMeasurement measurement, IWebProxy globalProxy, int compress)
		{
			if (measurement == null || measurement.GetSize() <= 0 || measurement[0] == null)
				return null;

			DTDBDataAccess dbDataAccess = GetAppContext().GetOnlineDataAccess();

			// The current login of the data access object is saved so it can be put back after the
			// upload, which runs under the credentials stored in the REGKEY properties.
			string Username1 = dbDataAccess.Username;
			string Password1 = dbDataAccess.Password;

			dbDataAccess.Username = GetPropString("REGKEY", "", "ONLINE_LOGIN_USERNAME", "<online-username>");
			dbDataAccess.Password = GetPropString("REGKEY", "", "ONLINE_LOGIN_PASSWORT", "<online-password>");

			DTDBPatient patient = new DTDBPatient(measurement.patientinfo);

			patient = await dbDataAccess.AddPatient(patient);
			if (patient == null || dbDataAccess.Error > 0)
			{
				// The saved login is restored on this early exit too, or later users of the data
				// access object would keep the upload credentials.
				dbDataAccess.Username = Username1;
				dbDataAccess.Password = Password1;
				return "";
			}

			// The patient ID returned by AddPatient links the measurement to the stored patient; a
			// null other1 is sent as an empty string.
			DTDBMeasurement dbMeasurement = await dbDataAccess.AddMeasurement1(
				patient.ID.ToString(),
				measurement.measurementinfo.sessioncode,
				"",
				measurement,
				"D2",
				false,
				rcode,
				ccode,
				measurement.measurementinfo.other1 ?? "",
				compress);

			// The login is restored before the result is checked, so both success and failure
			// leave the original login in place.
			dbDataAccess.Username = Username1;
			dbDataAccess.Password = Password1;

			if (dbMeasurement == null || dbDataAccess.Error > 0 || dbMeasurement.report_obj == null)
				return "";
			return dbMeasurement.report_obj.url;
		}

		/// <summary>
		/// Appends product, version, licence, machine and user details as URL-encoded
		/// &amp;name=value pairs to sUrl and returns the longer string, so sUrl must already hold a
		/// leading part such as "type=1". isRegData chooses where the customer and register codes
		/// come from, and the nbc values are added only when both flags are true.
		/// </summary>
		public string BuildAppStatUrl(
			string sUrl,
			bool isRegData,
			bool isNbTestData = true)
		{
			sUrl += "&mode=" + DSConvert.UrlEncode(GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N"));

			sUrl += "&pcode=" + DSConvert.UrlEncode(GetAppSettingInt("PRODUCT_CODE").ToString());
			sUrl += "&product_type=" + DSConvert.UrlEncode(GetAppSettingInt("PRODUCT_TYPE").ToString());
			sUrl += "&pcode2=" + DSConvert.UrlEncode(GetAppSettingInt("PRODUCT_CODE2").ToString());

			sUrl += "&ver=" + DSConvert.UrlEncode(GetPropString("VAL", "", "DT_VER", ""));
			sUrl += "&ver1=" + DSConvert.UrlEncode(GetPropString("VAL", "", "DT_VER1", ""));
			sUrl += "&ver2=" + DSConvert.UrlEncode(GetPropString("VAL", "", "DT_VER2", ""));
			sUrl += "&ver3=" + DSConvert.UrlEncode(GetPropString("VAL", "", "DT_VER3", ""));

			sUrl += "&license_code1=" + DSConvert.UrlEncode(GetPropString("VAL", "", "LICENSE_CODE1", ""));
			sUrl += "&license_code2=" + DSConvert.UrlEncode(GetPropString("VAL", "", "LICENSE_CODE2", ""));

			// The local time is written in the sortable "u" pattern; the pattern itself does not
			// convert the time to UTC.
			sUrl += "&date=" + DSConvert.UrlEncode(DateTime.Now.ToString("u"));

			sUrl += "&ws_data=" + DSConvert.UrlEncode(DTRegSysUtils.GetWSData());
			sUrl += "&ws_data1=" + DSConvert.UrlEncode(DTRegSysUtils.GetWSData1());

			sUrl += "&user=" + DSConvert.UrlEncode(GetPropString("VAL", "", "LOGIN_USERNAME", ""));

			sUrl += "&hw_sn=" + DSConvert.UrlEncode(GetPropString("REGKEY", "", "HW_SN", ""));
			sUrl += "&hw_sn2=" + DSConvert.UrlEncode(GetPropString("REGKEY", "", "HW_SN2", ""));

			if (isRegData == true)
			{
				// ccode, rcode and dcode from the registration data are added only when the app
				// reports it is registered and the data can be read; otherwise only the ccode1 and
				// rcode1 variants below are sent.
				if (GetAppContext().IsRegisteredSync() > 0)
				{
					DTRegData regData = DTRegUtils.G(DSC).GetRegData();
					if (regData != null)
					{
						sUrl += "&ccode=" + DSConvert.UrlEncode(regData.ccode?.Trim());
						sUrl += "&rcode=" + DSConvert.UrlEncode(regData.rcode?.Trim());
						sUrl += "&dcode=" + DSConvert.UrlEncode(regData.dcode?.Trim());
					}
				}
				// The DATAKEY and REGKEY copies of the codes are both sent under distinct names,
				// whatever the registration state.
				sUrl += "&ccode1=" + DSConvert.UrlEncode(GetPropString("DATAKEY", "", "CCODE", ""));
				sUrl += "&rcode1=" + DSConvert.UrlEncode(GetPropString("DATAKEY", "", "RCODE", ""));

				sUrl += "&ccode1a=" + DSConvert.UrlEncode(GetPropString("REGKEY", "", "CCODE", ""));
				sUrl += "&rcode1a=" + DSConvert.UrlEncode(GetPropString("REGKEY", "", "RCODE", ""));
			}
			else
			{
				// Without registration data, the codes come from the VAL customer and register
				// settings instead.
				sUrl += "&ccode=" + DSConvert.UrlEncode(GetPropString("VAL", "", "CUSTOMER_CODE", ""));
				sUrl += "&rcode=" + DSConvert.UrlEncode(GetPropString("VAL", "", "REGISTER_CODE", ""));
			}

			if (isRegData == true && isNbTestData == true)
			{
				sUrl += "&nbc=" + DSConvert.UrlEncode(DTRegUtils.G(DSC).GetNBCString());
				sUrl += "&nbc1=" + DSConvert.UrlEncode(DTRegUtils.G(DSC).GetNBCString1());
			}

			return sUrl;
		}
		/// <summary>
		/// Sends a usage report of the given type, such as a STATUS_REQUST_TYPE value, to the
		/// WEB_ADDRESS_ACCESS address and returns the response text. param is appended to the
		/// payload unchanged, so it must already be in &amp;name=value form with encoded values.
		/// </summary>
		public async Task<string> SendAppStat(int type, string param = "")
		{
			string sUrl = GetPropString("VAL", "", "WEB_ADDRESS_ACCESS", "https://portal.example/on_access.dhtml") + "?";
			string sData;

			// Example: type 1 gives "type=1&mode=N&pcode=...", which is then encrypted and sent as
			// the single data parameter, so none of these fields appear in the URL in readable
			// form.
			sData = "type=" + type.ToString();
			sData = BuildAppStatUrl(sData, true);
			sData += param;

			sUrl += "data=" + DSConvert.UrlEncode(DSConvert.EncryptStringAES(sData, null));

			// Any exception from the request is caught and turned into null, so callers get null
			// on any failure.
			string s;
            IWebProxy globalProxy = GetAppContext().GlobalProxy;
			try
			{
                s = DSWeb.ReadURL(sUrl, globalProxy, 3000);
            }
			catch(Exception)
			{
				s = null;
			}

			return s;
		}

		/// <summary>
		/// Builds the same payload and makes the same request as SendAppStat, but returns the
		/// string directly and logs any exception before returning null.
		/// </summary>
		public string SendAppStatSync(int type, string param)
		{
			string sUrl = GetPropString("VAL", "", "WEB_ADDRESS_ACCESS", "https://portal.example/on_access.dhtml") + "?";
			string sData;

			sData = "type=" + type.ToString();
			sData = BuildAppStatUrl(sData, true);
			sData += param;

			sUrl += "data=" + DSConvert.UrlEncode(DSConvert.EncryptStringAES(sData, null));

			string s;
			IWebProxy globalProxy = GetAppContext().GlobalProxy;
			try
			{
				s = DSWeb.ReadURL(sUrl, globalProxy, 3000);
			}
			catch (Exception ex)
			{
				DSLog.ErrorLog("DTOnline.SendAppStatSync", "", ex);
				s = null;
			}

			return s;
		}

		/// <summary>
		/// Builds the help page URL for page and page1 on the DBWebServer address; it is virtual,
		/// so derived classes may build a different link. The query starts with "?&amp;mode="
		/// because every field, the first one included, is appended with a leading ampersand.
		/// </summary>
		public virtual string GetHelpUrl(string page, string page1)
		{
			string sUrl = GetPropString("VAL", "", "DBWebServer", "https://portal.example/") + "help.html?";
			sUrl += "&mode=" + DSConvert.UrlEncode(GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N"));

			sUrl += "&pcode=" + DSConvert.UrlEncode(GetAppSettingInt("PRODUCT_CODE").ToString());
			sUrl += "&product_type=" + DSConvert.UrlEncode(GetAppSettingInt("PRODUCT_TYPE").ToString());
			sUrl += "&pcode2=" + DSConvert.UrlEncode(GetAppSettingInt("PRODUCT_CODE2").ToString());

			sUrl += "&ver=" + DSConvert.UrlEncode(GetPropString("VAL", "", "DT_VER", ""));
			sUrl += "&ver1=" + DSConvert.UrlEncode(GetPropString("VAL", "", "DT_VER1", ""));
			sUrl += "&ver2=" + DSConvert.UrlEncode(GetPropString("VAL", "", "DT_VER2", ""));
			sUrl += "&ver3=" + DSConvert.UrlEncode(GetPropString("VAL", "", "DT_VER3", ""));

			sUrl += "&license_code1=" + DSConvert.UrlEncode(GetPropString("VAL", "", "LICENSE_CODE1", ""));
			sUrl += "&license_code2=" + DSConvert.UrlEncode(GetPropString("VAL", "", "LICENSE_CODE2", ""));

			sUrl += "&date=" + DSConvert.UrlEncode(DateTime.Now.ToString("u"));

			sUrl += "&ws_data=" + DSConvert.UrlEncode(DTRegSysUtils.GetWSData());
			sUrl += "&ws_data1=" + DSConvert.UrlEncode(DTRegSysUtils.GetWSData1());

			// Registration codes are added only when the app is registered and the data can be
			// read, as in BuildAppStatUrl, but here there is no fallback to stored codes.
			if (GetAppContext().IsRegisteredSync() > 0)
			{
				DTRegData regData = DTRegUtils.G(DSC).GetRegData();
				if (regData != null)
				{
					sUrl += "&ccode=" + DSConvert.UrlEncode(regData.ccode?.Trim());
					sUrl += "&rcode=" + DSConvert.UrlEncode(regData.rcode?.Trim());
					sUrl += "&dcode=" + DSConvert.UrlEncode(regData.dcode?.Trim());
				}
			}

			// In cloud mode the login part comes from the data access object's web login string;
			// otherwise the local username is sent, followed by its extra string. Either string
			// adds nothing when the data access object is null.
			if (GetPropBool("VAL", "", "CLOUD_ONLINE_MODE", "N") == true)
			{
				sUrl += GetAppContext().GetOnlineDataAccess()?.GetWebLoginStr();
			}
			else
			{
				sUrl += "&user=" + DSConvert.UrlEncode(GetPropString("VAL", "", "LOGIN_USERNAME", ""));
				sUrl += GetAppContext().GetOnlineDataAccess()?.GetWebExtraStr();
			}

			sUrl += "&hw_sn=" + DSConvert.UrlEncode(GetPropString("REGKEY", "", "HW_SN", ""));
			sUrl += "&hw_sn2=" + DSConvert.UrlEncode(GetPropString("REGKEY", "", "HW_SN2", ""));
			// Device types are read from the collect options stored in the session; if an option
			// is absent, the nullable int prints as an empty string, giving "&hw_type=".
			sUrl += "&hw_type=" + ((int?)((DTDOCollectOptBase)GetAppContext().GetSessionAttribute("DTDOCollectOpt"))?.DeviceType).ToString();
			sUrl += "&hw_type2=" + ((int?)((DTDOCollectOptBase)GetAppContext().GetSessionAttribute("DTDOCollectOptSecondary"))?.DeviceType).ToString();

			sUrl += "&language=" + DSConvert.UrlEncode(GetAppContext().Properties.GetLanguage().ToString() ?? "");

			sUrl += "&page=" + DSConvert.UrlEncode(page);
			sUrl += "&page1=" + DSConvert.UrlEncode(page1);

			return sUrl;
		}

		/// <summary>
		/// Sends mail through DSWeb.EmailSendOut and maps its outcome: a result of zero or less is
		/// returned as is, a positive result with a non-empty message becomes -1, and only a
		/// positive result with no message is returned unchanged.
		/// </summary>
		public async Task<int> EmailSendOutAsync(string from, string to, string bcc, string subject, string body, IDSStorageFile attachmentFile, string additional_headers, bool isHtml)
		{ 
			string message;

			int ret = DSWeb.EmailSendOut(from, to, bcc, subject, body, attachmentFile, additional_headers, isHtml, out message);

			if(ret <= 0)
				return ret;

			if((message??"") != "")
				return -1;
			return ret;
		}

		/// <summary>
		/// Connects with the stored login and can report the outcome in a message box. Returns 1 on
		/// success, -1 when the connection fails but offline mode may continue, and -2 for every
		/// other failure.
		/// </summary>
		public async Task<int> OnlineConnect1(bool showErrorMsg, IDSUIContext ui_context = null)
		{ 
			int res = await OnlineConnect();

			// A -1 result is kept only when the app is registered and ONLINEOFFLINE_ENABLED is
			// set; for example, -3 (rejected login) and -1 with offline mode disabled both end
			// here and return -2.
			if(res <= 0 && (res != -1 || (await GetAppContext().IsRegistered() <= 0) || (!GetAppContext().GetPropBool("VAL", "", "ONLINEOFFLINE_ENABLED", "N"))))
			{
				DTDBDataAccess dbDataAccess = GetAppContext().GetOnlineDataAccess();

				if(showErrorMsg)
				{
					if(ui_context == null)
						ui_context = UICo;
					String caption = GetText("Error Message");

					// Shows the data access object's error code and text, for example "1: Please
					// enter your Username and Password" after an attempt with missing credentials
					// and offline mode disabled.
					await DSMessageBox.Show(ui_context, "" + dbDataAccess.Error + ": " + dbDataAccess.ErrorString, caption);
				}
				return -2;
			}

			// Reached only for -1 with registration and offline mode enabled, so the user is told
			// that the app continues offline.
			if (res == -1)
			{
				if(showErrorMsg)
				{
					if(ui_context == null)
						ui_context = UICo;
					String caption = GetText("Message");
					String message = GetText("Please check your internet connection.")+" "+ GetText("The application is switched to offline mode.");

					await DSMessageBox.Show(ui_context, message, caption);
				}

				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Reads the stored username and password; a non-empty LOGIN_ACCESSCODE replaces both with
		/// "accesscode_" plus the code and a fixed password, so code 1234 logs in as
		/// accesscode_1234.
		/// </summary>
		public async Task<int> OnlineConnect()
		{
			string loginUsername = GetPropString("VAL", "", "LOGIN_USERNAME", "") ?? "";
			string loginPassword = GetPropString("VAL", "", "LOGIN_PASSWORD", "") ?? "";

			var am2 = GetPropString("VAL", "", "LOGIN_ACCESSCODE", "") ?? "";
			if (am2 != null && am2.Length > 0)
			{
				loginUsername = "accesscode_" + am2;
				loginPassword = "<accesscode-password>";
			}

			return await OnlineConnect(loginUsername, loginPassword);
		}

		/// <summary>
		/// Logs out, then logs in with the given credentials and records the user in session
		/// attributes. Returns 1 on success, -1 when the data access object reports error 1, -3 for
		/// any other error or a user without a code, and -4 when either credential is missing.
		/// </summary>
		public async Task<int> OnlineConnect(string loginUsername, string loginPassword)
		{
			// Disconnecting first clears any previous login, so a failed attempt leaves the
			// session logged out rather than still holding the old user.
			await OnlineDisconnect();

			DTDBDataAccess dbDataAccess = GetAppContext().GetOnlineDataAccess();

			DTDBUser dbUser = null;

			if (loginUsername == null || loginUsername == "" || loginPassword == null || loginPassword == "")
			{
				// With ONLINEOFFLINE_ENABLED, GetUser is called with fixed strings, and -1 is
				// returned if Error equals 1 afterwards; in every other case the missing
				// credentials give -4.
				dbDataAccess.Error = 1;
				dbDataAccess.ErrorString = "Please enter your Username and Password";
				if (GetAppContext().GetPropBool("VAL", "", "ONLINEOFFLINE_ENABLED", "N"))
				{
					dbUser = await dbDataAccess.GetUser("wtwertyy", "rtujtrutr");
					if (dbDataAccess.Error == 1)
						return -1;
				}

				return -4;
			}

			dbUser = await dbDataAccess.GetUser(loginUsername, loginPassword);
			// Error 1 is kept apart from other errors because OnlineConnect1 maps -1 to offline
			// mode.
			if (dbDataAccess.Error == 1)
				return -1;

			if (dbDataAccess.Error > 0 || dbUser == null || dbUser.code == null || dbUser.code.Length <= 0)
				return -3;

			// These session keys make up the login state; OnlineDisconnect resets the same six
			// keys.
			GetAppContext().SetSessionAttribute("LOGIN_CONNECTIONCODE", dbUser.code);
			GetAppContext().SetSessionAttribute("LOGIN_USERNAME", loginUsername);
			GetAppContext().SetSessionAttribute("LOGIN_PASSWORD", loginPassword);
			GetAppContext().SetSessionAttribute("LOGIN_USER", dbUser);

			// Table and tid are stored as strings here, while OnlineDisconnect stores 0, so
			// readers of these two keys may see either type.
			GetAppContext().SetSessionAttribute("LOGIN_TABLE", dbUser.table.ToString() ?? "");
			GetAppContext().SetSessionAttribute("LOGIN_TID", dbUser.tid.ToString() ?? "");

			return 1;
		}

		/// <summary>
		/// Logs out through the data access object and blanks the six login session attributes; it
		/// always returns true.
		/// </summary>
		public async Task<bool> OnlineDisconnect()
		{
			await GetAppContext().GetOnlineDataAccess().LogOut();

			GetAppContext().SetSessionAttribute("LOGIN_CONNECTIONCODE", "");
			GetAppContext().SetSessionAttribute("LOGIN_USERNAME", "");
			GetAppContext().SetSessionAttribute("LOGIN_PASSWORD", "");
			GetAppContext().SetSessionAttribute("LOGIN_USER", null);
			GetAppContext().SetSessionAttribute("LOGIN_TABLE", 0);
			GetAppContext().SetSessionAttribute("LOGIN_TID", 0);

			return true;
		}
	}
}
