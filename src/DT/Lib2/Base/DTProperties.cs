/*
 * Resolves configuration values, localized texts and sounds for a session context. It does this by
 * routing a key-type string ("TEXTKEY", "REGKEY", "DATAKEY", "VAL", "OPT", "CACHE", "App", "ATTR",
 * "Request") to the matching source. GetPropString and GetPropInt build a key from category and
 * name, then dispatch. SetPropString writes the value into property_cache before dispatching, so
 * "CACHE" reads, unknown key types and REGKEY fallbacks can see it. Client and product flags come
 * from GetAppSettingInt, which derives most of them from PRODUCT_CODE and PRODUCT_TYPE in
 * DTPropData; these flags steer text wording, units, the server address and the application name.
 * Text and sound tables load lazily on first use and stay on the instance.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.DT.Lib2.Utils.Registration;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.DO;

namespace GALRALIX.DT.Lib2.Base
{
	/// <summary>
	/// Property facade over the session context: most reads go to the settings store, property
	/// data, session attributes or the local caches below.
	/// </summary>
	public class DTProperties : DTBaseContext
	{
		/// <summary>
		/// Created and reloaded on the first GetTexts call, then reused for the lifetime of this
		/// instance.
		/// </summary>
		protected GALRALIX.DT.Lib2.Base.DTText dtText;

		/// <summary>
		/// Created on the first GetSounds call, then reused for the lifetime of this instance.
		/// </summary>
		protected GALRALIX.DT.Lib2.Base.DTSounds dtSounds;

		/// <summary>
		/// Keys are "&lt;key_type&gt;:&lt;name&gt;", where name is "&lt;cat&gt;_&lt;k&gt;", or just
		/// k when cat is empty. For example, SetPropString("CACHE", "UI", "W", "5") stores "5"
		/// under "CACHE:UI_W", and a null lookup is treated as absent.
		/// </summary>
		protected DSHashtable property_cache = new DSHashtable();

		/// <summary>
		/// Holds request values for this instance only; the "Request" key type and
		/// GetRequest/SetRequest read and write it.
		/// </summary>
		protected DSHashtable htRequest = new DSHashtable();

		private int registryErrorCount;

		/// <summary>
		/// The base class receives the session context derived from c, or null when c is null.
		/// </summary>
		public DTProperties(IDSContext c) : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null)
		{
		}

		/// <summary>
		/// Returns a fresh instance on each call, so caches and request values are not shared
		/// between results of G.
		/// </summary>
		public static DTProperties G(IDSContext c)
		{
			return new DTProperties(c);
		}

		/// <summary>
		/// The first call builds the text table for this context and reloads it; later calls return
		/// the same object.
		/// </summary>
		public virtual DTText GetTexts()
		{
			if (dtText == null)
			{
				dtText = DTText.G(DSC);
				dtText.ReLoad();
			}
			return dtText;
		}

		/// <summary>
		/// Works like GetTexts; on first use the sound data is loaded with argument 0.
		/// </summary>
		public virtual DTSounds GetSounds()
		{
			if (dtSounds == null)
			{
				dtSounds = DTSounds.G(DSC);
				dtSounds.data = dtSounds.Load(0);
			}
			return dtSounds;
		}

		/// <summary>
		/// Null input gives null and empty input gives "". Spaces become underscores for the
		/// text-property lookup. Only the key "AppName" yields a value there; every other key gets
		/// the default "" and falls through to the text table.
		/// </summary>
		public virtual string GetText(string s)
		{
			if (s == null)
			{
				return null;
			}
			if (s == "")
			{
				return "";
			}
			string text = GetTextPropString(s.Replace(" ", "_"), "");
			// Throughout this method, an empty result or one that is a lone CR or LF counts as
			// missing.
			if (text == null || text == "" || text == "\r" || text == "\n")
			{
				// Before the table lookup, the key itself is reworded by client type. Ambulance
				// users get Patient→Ambulance and Organization→Hospital; clients that are neither
				// telemonitoring nor medical get wellness or sport wording. The reworded key is
				// also what the later fallbacks use.
				if (GetAppSettingInt("AmbulanceClient") > 0 || GetDTPropDataInt("USER_TYPE_AMBULANCE") == 1)
				{
					s = s.Replace("Patient", "Ambulance");
					s = s.Replace("patient", "ambulance");
					s = s.Replace("Organization", "Hospital");
				}
				else if (GetAppSettingInt("TelemonitoringClient") <= 0 && GetAppSettingInt("MedicalClient") <= 0)
				{
					if (GetAppSettingInt("WellnesClient") > 0)
					{
						s = s.Replace("Patient", "Person");
						s = s.Replace("patient", "person");
					}
					else if (GetAppSettingInt("SportClient") > 0)
					{
						s = s.Replace("Patient", "Athlete");
						s = s.Replace("patient", "athlete");
						s = s.Replace("Organization", "Sport Club");
						s = s.Replace("Department", "Team");
					}
				}
				// Looks the possibly reworded key up in the current language from GetLanguage.
				text = GetTexts().GetText(s, GetLanguage());
			}
			// A key without "KEY_" falls back to itself, so a missing entry shows its own wording.
			// For example, "Patient list" in a sport-only client shows "Athlete list".
			if ((text == null || text == "" || text == "\r" || text == "\n") && s.IndexOf("KEY_") < 0)
			{
				text = s;
			}
			// A key containing "KEY_" instead retries the table in language 1.
			if ((text == null || text == "" || text == "\r" || text == "\n") && s.IndexOf("KEY_") >= 0)
			{
				text = GetTexts().GetText(s, 1);
			}
			// For the listed product codes, assessment product names in the final text are
			// replaced by one brand word. The two-word phrases are replaced before the bare prefix
			// so they collapse into a single word instead of leaving the trailing word behind.
			if (GetAppSettingInt("PRODUCT_CODE") == 12 || GetAppSettingInt("PRODUCT_CODE") == 17 || GetAppSettingInt("PRODUCT_CODE") == 7 || GetAppSettingInt("PRODUCT_CODE") == 5 || GetAppSettingInt("PRODUCT_CODE") == 1 || GetAppSettingInt("PRODUCT_CODE") == 6)
			{
				text = text.Replace("QHRV Assessment", "EllaVik");
				text = text.Replace("QHRV assessment", "EllaVik");
				text = text.Replace("QHRV", "EllaVik");
				text = text.Replace("QAthlete", "EllaVik");
			}
			return text;
		}

		/// <summary>
		/// Tries the current language, then language 1 when that gives nothing usable; the result
		/// can still be empty.
		/// </summary>
		public virtual string GetSound(string s)
		{
			string text = "";
			if (text == null || text == "" || text == "\r" || text == "\n")
			{
				text = GetSounds().GetSound(s, GetLanguage());
			}
			if (text == null || text == "" || text == "\r" || text == "\n")
			{
				text = GetSounds().GetSound(s, 1);
			}
			return text;
		}

		/// <summary>
		/// Resolution order is the session attribute LANGUAGE, then the stored REGKEY LANGUAGE with
		/// default "1". Non-numeric or non-positive values become 1, so "abc" and "0" both give 1.
		/// The result is written back to the attribute, so later calls in the same session skip the
		/// settings lookup.
		/// </summary>
		public virtual int GetLanguage()
		{
			string text = DSConvert.GetString(GetAttribute("LANGUAGE"));
			if (text == null || text == "")
			{
				text = GetPropString("REGKEY", "", "LANGUAGE", "1");
			}
			int language = 1;
			try
			{
				language = Convert.ToInt32(text);
			}
			catch
			{
			}
			if (language <= 0)
			{
				language = 1;
			}
			SetAttribute("LANGUAGE", string.Concat(language));
			return language;
		}

		/// <summary>
		/// Follows the same pattern as GetLanguage. The default is 1 where USAMedical is set
		/// (product codes 5, 9, 12, 22) and 0 otherwise. Negative values clamp to 0, so "-3" gives
		/// 0, and values above 1 pass through unchanged.
		/// </summary>
		public virtual int GetUnits()
		{
			string text = DSConvert.GetString(GetAttribute("UNITS"));
			if (text == null || text == "")
			{
				if (GetAppSettingInt("USAMedical") > 0)
				{
					text = GetPropString("REGKEY", "", "UNITS", "1");
				}
				else
				{
					text = GetPropString("REGKEY", "", "UNITS", "0");
				}
			}
			int units = 0;
			// The parse fallback follows the same USAMedical rule, so unparsable text gives 1
			// there and 0 elsewhere.
			if (GetAppSettingInt("USAMedical") > 0)
			{
				units = DSConvert.ToInt(text, 1);
			}
			else
			{
				units = DSConvert.ToInt(text, 0);
			}
			if (units < 0)
			{
				units = 0;
			}
			SetAttribute("UNITS", string.Concat(units));
			return units;
		}

		/// <summary>
		/// Dispatches on key_type with exact, case-sensitive matches; ("REGKEY", "PRINT", "MODE")
		/// reads settings key "PRINT_MODE". "DATAKEY" reads the same store as "REGKEY", and unknown
		/// key types behave like "CACHE".
		/// </summary>
		public virtual string GetPropString(string key_type, string cat, string k, string default_value = null)
		{
			string text = k;
			if (cat != null && cat != "")
			{
				text = cat + "_" + k;
			}
			if (key_type == "TEXTKEY")
			{
				return GetTextPropString(text, default_value);
			}
			if (key_type == "REGKEY")
			{
				return GetRegPropString(text, default_value);
			}
			if (key_type == "DATAKEY")
			{
				return GetRegPropString(text, default_value);
			}
			if (key_type == "VAL")
			{
				return GetValPropString(text, default_value);
			}
			// OPT ignores default_value and returns whatever the property data gives.
			if (key_type == "OPT")
			{
				return GetDTPropDataStr(text);
			}
			if (key_type == "CACHE")
			{
				if (property_cache[key_type + ":" + text] == null)
				{
					return default_value;
				}
				return DSConvert.GetString(property_cache[key_type + ":" + text]);
			}
			// App ignores default_value; a key GetAppSettingInt does not know gives "0".
			if (key_type == "App")
			{
				return GetAppSettingInt(text).ToString() ?? "";
			}
			if (key_type == "ATTR")
			{
				object attribute = GetAttribute(text);
				if (attribute == null)
				{
					return default_value;
				}
				return DSConvert.GetString(attribute);
			}
			if (key_type == "Request")
			{
				object request = GetRequest(text);
				if (request == null)
				{
					return default_value;
				}
				return DSConvert.GetString(request);
			}
			if (property_cache[key_type + ":" + text] == null)
			{
				return default_value;
			}
			return DSConvert.GetString(property_cache[key_type + ":" + text]);
		}

		/// <summary>
		/// The string result, including default_value when nothing is found, is converted to bool.
		/// </summary>
		public virtual bool GetPropBool(string key_type, string cat, string k, string default_value = null)
		{
			return DSConvert.ToBool(GetPropString(key_type, cat, k, default_value));
		}

		/// <summary>
		/// Runs synchronously and wraps the result in a completed task; nothing inside is awaited.
		/// </summary>
		public async Task<string> GetPropStringAsync(string key_type, string cat, string k, string default_value)
		{
			return GetPropString(key_type, cat, k, default_value);
		}

		/// <summary>
		/// Mirrors GetPropString but returns a long. The default is passed as text to the
		/// underlying read and also serves as the parse fallback, so missing and unparsable values
		/// both give default_value; a REGKEY holding "x" with default 7 returns 7.
		/// </summary>
		public virtual long GetPropInt(string key_type, string cat, string k, long default_value = 0L)
		{
			string text = k;
			if (cat != null && cat != "")
			{
				text = cat + "_" + k;
			}
			if (key_type == "TEXTKEY")
			{
				return DSConvert.ToInt64(GetTextPropString(text, default_value.ToString() ?? ""), default_value);
			}
			if (key_type == "REGKEY")
			{
				return DSConvert.ToInt64(GetRegPropString(text, default_value.ToString() ?? ""), default_value);
			}
			if (key_type == "DATAKEY")
			{
				return DSConvert.ToInt64(GetRegPropString(text, default_value.ToString() ?? ""), default_value);
			}
			if (key_type == "VAL")
			{
				return DSConvert.ToInt64(GetValPropString(text, default_value.ToString() ?? ""), default_value);
			}
			if (key_type == "OPT")
			{
				// OPT and App return the stored number directly, ignoring default_value.
				return GetDTPropDataInt(text);
			}
			if (key_type == "CACHE")
			{
				if (property_cache[key_type + ":" + text] == null)
				{
					return default_value;
				}
				return DSConvert.ToInt64(property_cache[key_type + ":" + text], default_value);
			}
			if (key_type == "App")
			{
				return GetAppSettingInt(text);
			}
			if (key_type == "ATTR")
			{
				// Unlike the string variant, a null attribute is not checked here; the converter
				// receives it together with the default.
				return DSConvert.ToInt64(GetAttribute(text), default_value);
			}
			if (key_type == "Request")
			{
				return DSConvert.ToInt64(GetRequest(text), default_value);
			}
			if (property_cache[key_type + ":" + text] == null)
			{
				return default_value;
			}
			return DSConvert.ToInt64(property_cache[key_type + ":" + text], default_value);
		}

		/// <summary>
		/// Each call first stores the value in property_cache, even for key types it cannot
		/// persist. REGKEY reads fall back to that copy when the settings store has nothing, and
		/// CACHE or unknown types read it directly. It returns 1 or the store's result, and -1 for
		/// TEXTKEY, OPT, App and unknown types, whose cached copy still remains.
		/// </summary>
		public int SetPropString(string key_type, string cat, string k, string s, int isLocalSettingsMode = -1)
		{
			string text = k;
			if (cat != null && cat != "")
			{
				text = cat + "_" + k;
			}
			property_cache[key_type + ":" + text] = s;
			if (key_type == "DATAKEY")
			{
				return SetDataPropString(text, s);
			}
			if (key_type == "REGKEY")
			{
				return SetRegPropString(text, s, isLocalSettingsMode);
			}
			if (key_type == "VAL")
			{
				return SetValPropString(text, s);
			}
			if (key_type == "CACHE")
			{
				return 1;
			}
			if (key_type == "ATTR")
			{
				SetAttribute(text, s);
				return 1;
			}
			if (key_type == "Request")
			{
				SetRequest(text, s);
				return 1;
			}
			return -1;
		}

		/// <summary>
		/// Synchronous wrapper like GetPropStringAsync; isLocalSettingsMode keeps its default of
		/// -1.
		/// </summary>
		public async Task<int> SetPropStringAsync(string key_type, string cat, string k, string s)
		{
			return SetPropString(key_type, cat, k, s);
		}

		/// <summary>
		/// Computes values by name. Any exception returns the value reached so far, which is
		/// default_value unless a branch already assigned it. Names not listed here also return
		/// default_value.
		/// </summary>
		public virtual string GetValPropString(string k, string default_value = null)
		{
			string text = default_value;
			try
			{
				if (k == "LICENSE_CODE1")
				{
					text = GetDTPropDataStr("LICENSE_CODE1");
					return text;
				}
				if (k == "LICENSE_CODE2")
				{
					text = GetDTPropDataStr("LICENSE_CODE2");
					return text;
				}
				// The customer code comes from DATAKEY, then REGKEY, then the registration
				// utility, trimmed of whitespace.
				if (k == "CUSTOMER_CODE")
				{
					text = GetPropString("DATAKEY", "", "CCODE");
					if (text == null || text == "")
					{
						text = GetPropString("REGKEY", "", "CCODE");
					}
					if (text == null || text == "")
					{
						text = (DTRegUtils.G(DSC).GetCustomerCode() ?? "").Trim();
					}
					return text;
				}
				if (k == "REGISTER_CODE")
				{
					text = GetPropString("DATAKEY", "", "RCODE");
					if (text == null || text == "")
					{
						text = GetPropString("REGKEY", "", "CCODE");
					}
					if (text == null || text == "")
					{
						text = (DTRegUtils.G(DSC).GetRegisterCode() ?? "").Trim();
					}
					return text;
				}
				if (k == "LOGIN_USERNAME")
				{
					text = GetPropString("REGKEY", "", "LOGIN_USERNAME");
					return text;
				}
				// Gives "Y" when the property data flag is nonzero; otherwise it returns the
				// session attribute as text, or "" when there is none.
				if (k == "CLOUD_ONLINE_MODE")
				{
					if (GetDTPropDataInt("CLOUD_ONLINE_MODE") != 0)
					{
						text = "Y";
					}
					else
					{
						text = GetAttribute("CLOUD_ONLINE_MODE")?.ToString() ?? "";
					}
					return text;
				}
				// The server address comes from stored settings first, then an alternative stored
				// key, and only then from a product-based choice. Product code 7 is checked before
				// any product type.
				if (k == "DBWebServer")
				{
					text = GetPropString("REGKEY", "", "DBWebServer", null);
					if (text == null || text == "")
					{
						text = GetPropString("REGKEY", "", "EVRALIO_ONLINE_SERVER", null);
					}
					if (text == null || text == "")
					{
						if (GetAppSettingInt("PRODUCT_CODE") == 7)
						{
							text = "https://partner.cloud-b.example/";
						}
						else if (GetAppSettingInt("PRODUCT_TYPE") == 3)
						{
							text = "https://my.cloud-c.example/";
						}
						else if (GetAppSettingInt("PRODUCT_TYPE") == 2)
						{
							text = "https://my.cloud-a.example/";
						}
						else if (GetAppSettingInt("PRODUCT_TYPE") == 21 || GetAppSettingInt("PRODUCT_CODE") == 21)
						{
							text = "https://my.cloud-b.example/";
						}
						else if (GetAppSettingInt("PRODUCT_TYPE") == 22 || GetAppSettingInt("PRODUCT_CODE") == 22)
						{
							text = "https://my.cloud-a.example/";
						}
						else if (GetAppSettingInt("PRODUCT_TYPE") == 24 || GetAppSettingInt("PRODUCT_CODE") == 24)
						{
							text = "https://my.cloud-d.example/";
						}
						else if (GetAppSettingInt("PRODUCT_TYPE") == 4 || GetAppSettingInt("PRODUCT_TYPE") == 20 || GetAppSettingInt("PRODUCT_CODE") == 20)
						{
							text = "https://my.cloud-b.example/";
						}
						else
						{
							text = ((GetAppSettingInt("PRODUCT_TYPE") != 1) ? "https://my.cloud-a.example/" : "https://my.cloud-a.example/");
						}
					}
					return text;
				}
				// Product values are the numeric app settings rendered as text, so an unset
				// product shows "0".
				if (k == "PRODUCT_CODE")
				{
					text = GetAppSettingInt("PRODUCT_CODE").ToString() ?? "";
					return text;
				}
				if (k == "PRODUCT_TYPE")
				{
					text = GetAppSettingInt("PRODUCT_TYPE").ToString() ?? "";
					return text;
				}
				if (k == "PRODUCT_CODE2")
				{
					text = GetAppSettingInt("PRODUCT_CODE2").ToString() ?? "";
					return text;
				}
				// Rendered as Y/N; this flag needs exactly 1, while USB_KEY_CHECK below accepts
				// any nonzero value.
				if (k == "ONLINEOFFLINE_ENABLED")
				{
					if (GetDTPropDataInt("ONLINEOFFLINE_ENABLED") == 1)
					{
						text = "Y";
					}
					else
					{
						text = "N";
					}
					return text;
				}
				if (k == "USB_KEY_CHECK")
				{
					if (GetDTPropDataInt("USB_KEY_CHECK") != 0)
					{
						text = "Y";
					}
					else
					{
						text = "N";
					}
					return text;
				}
				if (k == "WEB_ADDRESS_ACCESS")
				{
					text = "https://my.cloud-a.example/on_access.dhtml";
					return text;
				}
				if (k == "WEB_ADDRESS_UPDATE")
				{
					text = "https://my.cloud-a.example/on_update.dhtml";
					return text;
				}
				if (k == "WEB_ADDRESS_REGISTER")
				{
					text = "https://my.cloud-a.example/on_register.dhtml";
					return text;
				}
				// These are fixed version parts; DT_VER3 is taken from the software version
				// helper.
				if (k == "DT_VER")
				{
					text = "10";
					return text;
				}
				if (k == "DT_VER1")
				{
					text = "1";
					return text;
				}
				if (k == "DT_VER2")
				{
					text = "";
					return text;
				}
				if (k == "DT_VER3")
				{
					text = DTUtilsStatic.GetSWVersion() ?? "";
					return text;
				}
				// In cloud mode the name comes from the online user record, in this order: report
				// advisor, organisation, address company, then "first last" or last name alone.
				// Only when all of them are empty does it fall back to the stored setting. The
				// user is fetched synchronously on every call.
				if (k == "PRACTICENAME")
				{
					if (GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N") == "Y")
					{
						DTDBUser user = MivoNexContext.G(DSC).GetOnlineDataAccess().GetUserSync();
						if (user != null && user.report_advisor != null && user.report_advisor != "")
						{
							text = (user.report_advisor ?? "");
						}
						else if (user != null && user.organisation != null && user.organisation != "")
						{
							text = user.organisation;
						}
						else if (user != null && user.address_obj != null && user.address_obj.company != null && user.address_obj.company != "")
						{
							text = (user.address_obj.company ?? "");
						}
						else if (user != null && user.lastname != null && user.lastname != "")
						{
							text = user.lastname;
							if (user.firstname != null && user.firstname != "")
							{
								text = user.firstname + " " + text;
							}
						}
						else
						{
							text = GetPropString("REGKEY", "", "PRACTICENAME", "");
						}
					}
					else
					{
						text = GetPropString("REGKEY", "", "PRACTICENAME", "");
					}
					return text;
				}
				// Cloud mode prefers the user's logo and falls back to the stored setting.
				if (k == "PRACTICELOGO")
				{
					if (GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N") == "Y")
					{
						DTDBUser user2 = MivoNexContext.G(DSC).GetOnlineDataAccess().GetUserSync();
						if (user2 != null && user2.practice_logo != null && user2.practice_logo != "")
						{
							text = (user2.practice_logo ?? "");
						}
						else
						{
							text = GetPropString("REGKEY", "", "PRACTICELOGO", "");
						}
					}
					else
					{
						text = GetPropString("REGKEY", "", "PRACTICELOGO", "");
					}
					return text;
				}
				// The extra name lines are blank in cloud mode and come from stored settings
				// otherwise.
				if (k == "PRACTICENAME1")
				{
					if (GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N") == "Y")
					{
						text = "";
					}
					else
					{
						text = GetPropString("REGKEY", "", "PRACTICENAME1", "");
					}
					return text;
				}
				if (k == "PRACTICENAME2")
				{
					if (GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N") == "Y")
					{
						text = "";
					}
					else
					{
						text = GetPropString("REGKEY", "", "PRACTICENAME2", "");
					}
					return text;
				}
				// Follows the same cloud-first order: signature text, then signature name, then
				// the user's name, then the stored setting.
				if (k == "PRACTICESIGNATURE")
				{
					if (GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N") == "Y")
					{
						DTDBUser user3 = MivoNexContext.G(DSC).GetOnlineDataAccess().GetUserSync();
						if (user3 != null && user3.address_obj != null && user3.address_obj.signature != null && user3.address_obj.signature != "")
						{
							text = (user3.address_obj.signature ?? "");
						}
						else if (user3 != null && user3.address_obj != null && user3.address_obj.signature != null && user3.address_obj.signature_name != "")
						{
							text = (user3.address_obj.signature_name ?? "");
						}
						else if (user3 != null && user3.lastname != null && user3.lastname != "")
						{
							text = user3.lastname;
							if (user3.firstname != null && user3.firstname != "")
							{
								text = user3.firstname + " " + text;
							}
						}
						else
						{
							text = GetPropString("REGKEY", "", "PRACTICESIGNATURE", "");
						}
					}
					else
					{
						text = GetPropString("REGKEY", "", "PRACTICESIGNATURE", "");
					}
					return text;
				}
				if (k == "LOGIN_USERNAME")
				{
					text = GetPropString("REGKEY", "", "LOGIN_USERNAME", "");
					return text;
				}
				// The stored password is decrypted only when non-empty. SetValPropString encrypts
				// with the same key, so the two calls must change together.
				if (k == "LOGIN_PASSWORD")
				{
					text = GetPropString("REGKEY", "", "LOGIN_PASSWORD", "");
					if (text != null && text != "")
					{
						text = DSConvert.DecryptStringAES(text, "ENCRYPTION_KEY_PLACEHOLDER");
					}
					return text;
				}
				if (k == "LOGIN_ACCESSCODE")
				{
					text = GetPropString("REGKEY", "", "LOGIN_ACCESSCODE", "");
					return text;
				}
				if (k == "LOGIN_MUSER")
				{
					text = GetPropString("REGKEY", "", "LOGIN_MUSER", "");
					return text;
				}
				// The number of tests comes from the registration utility and is rendered as text.
				if (k == "NB_COLLECT_TEST")
				{
					text = DTRegUtils.G(DSC).GetNBC().NbOfTest.ToString() ?? "";
					return text;
				}
				if (k == "TARGETDIR")
				{
					string targetDir = GetPropString("REGKEY", "", "TARGETDIR");
					if (targetDir == null || targetDir == "")
					{
						// When no target directory is stored, it is derived from the assembly
						// location. The result always ends in a backslash unless it is empty or null.
						targetDir = System.IO.Path.GetDirectoryName(typeof(DTProperties).GetTypeInfo().Assembly.Location);
					}
					// For example, "C:\App" becomes "C:\App\", while a value already ending in a
					// backslash is left as it is.
					if (targetDir != null && targetDir.Length > 0 && targetDir[targetDir.Length - 1] != '\\')
					{
						targetDir += "\\";
					}
					text = targetDir;
					return text;
				}
				return text;
			}
			catch
			{
				// Exceptions from any branch, such as a failed online user fetch, end here.
				return text;
			}
		}

		/// <summary>
		/// Only the four login keys are writable. Each is stored as REGKEY, and the password is
		/// encrypted first unless it is empty. Any other key returns -1 and nothing further is
		/// stored.
		/// </summary>
		public virtual int SetValPropString(string k, string s)
		{
			if (k == "LOGIN_USERNAME")
			{
				return SetPropString("REGKEY", "", "LOGIN_USERNAME", s);
			}
			if (k == "LOGIN_PASSWORD")
			{
				if (s != null && s != "")
				{
					s = DSConvert.EncryptStringAES(s, "ENCRYPTION_KEY_PLACEHOLDER");
				}
				return SetPropString("REGKEY", "", "LOGIN_PASSWORD", s);
			}
			if (k == "LOGIN_ACCESSCODE")
			{
				return SetPropString("REGKEY", "", "LOGIN_ACCESSCODE", s);
			}
			if (k == "LOGIN_MUSER")
			{
				return SetPropString("REGKEY", "", "LOGIN_MUSER", s);
			}
			return -1;
		}

		/// <summary>
		/// Only "AppName" is computed; any other key returns s unchanged, which GetText relies on
		/// when it passes "" as the default. The name is chosen by product code first, then by
		/// product type, with a final default.
		/// </summary>
		public virtual string GetTextPropString(string k, string s)
		{
			string text = s;
			if (k == "AppName")
			{
				if (GetAppSettingInt("PRODUCT_CODE") == 4)
				{
					text = "Qhrv Assessment";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 5)
				{
					text = "EllaVik";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 7)
				{
					text = "Dyna-Vision";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 9)
				{
					text = "EllaVik";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 10)
				{
					text = "EllaVik";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 11)
				{
					text = ((GetAppSettingInt("PRODUCT_TYPE") != 3) ? "EllaVik" : "QAthlete");
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 12)
				{
					text = "EllaVik";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 14)
				{
					text = "EllaVik";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 15)
				{
					text = "EllaVik";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 16)
				{
					text = "EllaVik QHRV";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 17)
				{
					text = ((GetAppSettingInt("PRODUCT_TYPE") != 3) ? "EllaVik" : "QAthlete");
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 18)
				{
					text = "EllaVik";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 20)
				{
					text = "BioSigns";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 21)
				{
					text = "CardioView";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 22)
				{
					text = "BrainView";
				}
				else if (GetAppSettingInt("PRODUCT_CODE") == 24)
				{
					text = "SleepStudy";
				}
				else if (GetAppSettingInt("PRODUCT_TYPE") == 3)
				{
					text = "QAthlete";
				}
				else if (GetAppSettingInt("PRODUCT_TYPE") == 2)
				{
					text = "EllaVik";
				}
				else if (GetAppSettingInt("PRODUCT_TYPE") == 4 || GetAppSettingInt("PRODUCT_TYPE") == 20)
				{
					text = "BioSigns";
				}
				else if (GetAppSettingInt("PRODUCT_TYPE") == 21)
				{
					text = "CardioView";
				}
				else if (GetAppSettingInt("PRODUCT_TYPE") == 22)
				{
					text = "BrainView";
				}
				else if (GetAppSettingInt("PRODUCT_TYPE") == 24)
				{
					text = "SleepStudy";
				}
				else
				{
					text = "EllaVik";
				}
			}
			return text;
		}

		/// <summary>
		/// In this class, data-property reads give null and writes give -1, so DATAKEY writes
		/// report failure unless a subclass overrides them.
		/// </summary>
		public virtual string GetDataPropString(string k, string default_value = null)
		{
			return null;
		}

		public virtual int SetDataPropString(string k, string s)
		{
			return -1;
		}

		/// <summary>
		/// Reads from the cross-platform settings store. If the store is missing, returns null or
		/// throws, the cached REGKEY value is used, and a null or empty result finally becomes
		/// default_value. Because GetValueOrDefault already receives the default, the cache is
		/// consulted only when that default is null.
		/// </summary>
		public virtual string GetRegPropString(string k, string default_value = null)
		{
			string text = default_value;
			string key_type = "REGKEY";
			try
			{
				Plugin.Settings.Abstractions.ISettings settingsCurrent = Plugin.Settings.CrossSettings.Current;
				if (settingsCurrent != null)
				{
					text = settingsCurrent.GetValueOrDefault(k, default_value);
				}
				else
				{
					text = DSConvert.GetString(property_cache[key_type + ":" + k]);
				}
				if (text == null)
				{
					text = DSConvert.GetString(property_cache[key_type + ":" + k]);
				}
			}
			catch
			{
				text = DSConvert.GetString(property_cache[key_type + ":" + k]);
			}
			if (text == null || text == "")
			{
				text = default_value;
			}
			return text;
		}

		/// <summary>
		/// Writes to the settings store when it exists and returns 1, also when no store is
		/// available; it returns -1 only when the store throws.
		/// </summary>
		public virtual int SetRegPropString(string k, string s, int isLocalSettingsMode = -1)
		{
			try
			{
				Plugin.Settings.Abstractions.ISettings settings = Plugin.Settings.CrossSettings.Current;
				if ((object)settings != null)
				{
					settings.AddOrUpdateValue(k, s);
				}
			}
			catch
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Returns client flags as 1 or 0, derived from product code, product type and USER_TYPE_*
		/// property data. Raw PRODUCT_CODE, PRODUCT_TYPE and COUNTRY_REGION come straight from
		/// property data. Unknown keys return 0, which makes callers' "&gt;0" tests false. Several
		/// flags call back into this method; for example, SportClient needs PRODUCT_TYPE 3,
		/// USAMedical off and PRODUCT_CODE not 7, unless USER_TYPE_SPORT is 1.
		/// </summary>
		public long GetAppSettingInt(string key)
		{
			if (key == "TelemonitoringClient")
			{
				if (GetAppSettingInt("PRODUCT_TYPE") == 4 || GetAppSettingInt("PRODUCT_TYPE") == 20 || GetAppSettingInt("PRODUCT_TYPE") == 21 || GetDTPropDataInt("USER_TYPE_TELEMONITORING") == 1)
				{
					return 1L;
				}
				return 0L;
			}
			if (key == "SportClient")
			{
				if ((GetAppSettingInt("PRODUCT_TYPE") == 3 && GetAppSettingInt("USAMedical") <= 0 && GetAppSettingInt("PRODUCT_CODE") != 7) || GetDTPropDataInt("USER_TYPE_SPORT") == 1)
				{
					return 1L;
				}
				return 0L;
			}
			if (key == "SleepClient")
			{
				if (GetAppSettingInt("PRODUCT_TYPE") == 24 || GetDTPropDataInt("USER_TYPE_SLEEP") == 1)
				{
					return 1L;
				}
				return 0L;
			}
			if (key == "NeuroClient")
			{
				if (GetAppSettingInt("PRODUCT_TYPE") == 22 || GetDTPropDataInt("USER_TYPE_NEURO") == 1 || GetAppSettingInt("PRODUCT_CODE") == 22)
				{
					return 1L;
				}
				return 0L;
			}
			if (key == "MedicalClient")
			{
				if (GetAppSettingInt("PRODUCT_TYPE") == 1 || GetAppSettingInt("PRODUCT_TYPE") == 5 || GetAppSettingInt("PRODUCT_TYPE") == 22 || GetAppSettingInt("PRODUCT_TYPE") == 9 || GetAppSettingInt("PRODUCT_TYPE") == 12 || GetDTPropDataInt("USER_TYPE_MEDICAL") == 1)
				{
					return 1L;
				}
				return 0L;
			}
			if (key == "WellnesClient")
			{
				if (GetAppSettingInt("PRODUCT_TYPE") == 2 || GetDTPropDataInt("USER_TYPE_WELLNESS") == 1 || GetAppSettingInt("PRODUCT_CODE") == 4)
				{
					return 1L;
				}
				return 0L;
			}
			if (key == "VitalityClient")
			{
				if (GetAppSettingInt("PRODUCT_CODE") == 17 || GetAppSettingInt("PRODUCT_CODE") == 6 || GetAppSettingInt("PRODUCT_CODE") == 16 || GetAppSettingInt("PRODUCT_CODE") == 4 || GetDTPropDataInt("USER_TYPE_WELLNESS") == 1)
				{
					return 1L;
				}
				return 0L;
			}
			// Every product type except 2 counts as a pro client, including 0 when the type is
			// unset.
			if (key == "ProClient")
			{
				if (GetAppSettingInt("PRODUCT_TYPE") != 2)
				{
					return 1L;
				}
				return 0L;
			}
			// USAMedical, PrintLetterSize and PowerFilter60Hz test the same list of product codes.
			if (key == "USAMedical")
			{
				if (GetAppSettingInt("PRODUCT_CODE") == 5 || GetAppSettingInt("PRODUCT_CODE") == 9 || GetAppSettingInt("PRODUCT_CODE") == 12 || GetAppSettingInt("PRODUCT_CODE") == 22)
				{
					return 1L;
				}
				return 0L;
			}
			// This flag goes through the VAL path, which reads property data and session
			// attributes.
			if (key == "Cloud")
			{
				if (GetPropBool("VAL", "", "CLOUD_ONLINE_MODE", "N"))
				{
					return 1L;
				}
				return 0L;
			}
			if (key == "PrintLetterSize")
			{
				if (GetAppSettingInt("PRODUCT_CODE") == 5 || GetAppSettingInt("PRODUCT_CODE") == 9 || GetAppSettingInt("PRODUCT_CODE") == 12 || GetAppSettingInt("PRODUCT_CODE") == 22)
				{
					return 1L;
				}
				return 0L;
			}
			if (key == "PowerFilter60Hz")
			{
				if (GetAppSettingInt("PRODUCT_CODE") == 5 || GetAppSettingInt("PRODUCT_CODE") == 9 || GetAppSettingInt("PRODUCT_CODE") == 12 || GetAppSettingInt("PRODUCT_CODE") == 22)
				{
					return 1L;
				}
				return 0L;
			}
			if (key == "MobileApp")
			{
				return 1L;
			}
			if (key == "PRODUCT_CODE")
			{
				return GetDTPropDataInt("PRODUCT_CODE");
			}
			// Both key names give the same result, and PRODUCT_TYPE falls back to PRODUCT_CODE1
			// when it is 0.
			if (key == "PRODUCT_CODE1" || key == "PRODUCT_TYPE")
			{
				long dTPropDataInt = GetDTPropDataInt("PRODUCT_TYPE");
				if (dTPropDataInt == 0)
				{
					dTPropDataInt = GetDTPropDataInt("PRODUCT_CODE1");
				}
				return dTPropDataInt;
			}
			if (key == "COUNTRY_REGION")
			{
				return GetDTPropDataInt("OPT_COUNTRY_REGION");
			}
			return 0L;
		}

		/// <summary>
		/// Reads through DTPropData.G(DSC) on every call; this class keeps no copy of property
		/// data.
		/// </summary>
		public virtual long GetDTPropDataInt(string key)
		{
			return DTPropData.G(DSC).GetIntProperty(key);
		}

		public virtual string GetDTPropDataStr(string key)
		{
			return DTPropData.G(DSC).GetStringProperty(key);
		}

		/// <summary>
		/// Values live in htRequest, so they last only as long as this instance.
		/// </summary>
		public object GetRequest(string k)
		{
			return htRequest[k];
		}

		public void SetRequest(string k, object o)
		{
			htRequest[k] = o;
		}

		public string[] GetRequestArgs()
		{
			return null;
		}

		public int GetRequestCount()
		{
			return 0;
		}

		public override void InitContext()
		{
			_ = proccessStatus;
		}
	}
}
