/*
 * Holds the application-wide context that every part of the program reaches through
 * MivoNexContext.G() or Global, on top of the context plumbing in DTBaseContext. Collaborators
 * such as properties, settings, patient and session contexts, data storages and online data access
 * are created on first use and cached in fields. All attribute getters and setters go to the same
 * Properties store. User and permission lookups prefer the online user when the "Cloud" app
 * setting is positive and fall back to an offline user. Registration checks combine a dongle
 * check, a license-code check and a static cached result in isRegisteredStatus.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.DO;
using GALRALIX.DT.Lib2.Utils.Registration;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Base
{
	public class MivoNexContext : DTBaseContext, IDSAppContext, IDSContext, IDSSessionContext
	{
		protected MivoNexSessionContext mivoNexSessionContext;

		protected DTProperties dtProperties;

		protected DTSettings dtSettings;

		protected DTDBDataAccess dtOnlineDataAccess;

		protected DSHashtable<DTDataStorage> dtData;

		protected DTPatientContext dtPatientContext;

		protected static MivoNexContext mivoNexContext;

		protected IDTUser dtUserOffline;

		protected IWebProxy globalProxy;

		public bool BackgroundTaskEnable;

		public bool BackgroundTaskStatus;

		protected static int isRegisteredStatus;

		/// <summary>
		/// The incoming context is reduced to its session context before the base constructor runs.
		/// Because SetDSContext is overridden to do nothing, that context is not stored, and DSC
		/// and GetDSAppContext resolve to this instance.
		/// </summary>
		public MivoNexContext(IDSContext c)
			: base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null)
		{
		}

		public MivoNexContext()
		{
		}

		/// <summary>
		/// Creates the shared instance on the first call only; later calls ignore the argument.
		/// While the instance is built and its proxy set, proccessStatus is held at 0, so code run
		/// during construction sees 0. The previous value is restored afterwards.
		/// </summary>
		public static MivoNexContext G(IDSContext contect)
		{
			if (mivoNexContext == null)
			{
				long num = DTBaseContext.proccessStatus;
				DTBaseContext.proccessStatus = 0L;
				mivoNexContext = new MivoNexContext(contect);
				mivoNexContext.SetProxy();
				DTBaseContext.proccessStatus = num;
			}
			return mivoNexContext;
		}

		public override void SetDSContext(IDSContext c)
		{
		}

		public static MivoNexContext G()
		{
			return G((IDSContext)null);
		}

		public static MivoNexContext Global
		{
			get
			{
				return G();
			}
		}

		public override IDSSessionContext GetDSSessionContext()
		{
			return this;
		}

		public override IDSAppContext GetDSAppContext()
		{
			return this;
		}

		public IWebProxy SetProxy()
		{
			IWebProxy proxy = DTUtilsStatic.GetProxy();
			globalProxy = proxy;
			return proxy;
		}

		/// <summary>
		/// This method and the other attribute pairs below all read and write the same Properties
		/// store, not the base class table. A value set with SetSessionAttribute can therefore be
		/// read back with GetAppAttribute or GetMivoNexObject.
		/// </summary>
		public override object GetAttribute(string k)
		{
			return Properties.GetAttribute(k);
		}

		public override void SetAttribute(string k, object o)
		{
			Properties.SetAttribute(k, o);
		}

		public virtual object GetMivoNexObject(string k)
		{
			return Properties.GetAttribute(k);
		}

		public virtual void SetMivoNexObject(string k, object o)
		{
			Properties.SetAttribute(k, o);
		}

		public virtual object GetAppAttribute(string k)
		{
			return Properties.GetAttribute(k);
		}

		public virtual void SetAppAttribute(string k, object o)
		{
			Properties.SetAttribute(k, o);
		}

		public virtual object GetSessionAttribute(string k)
		{
			return Properties.GetAttribute(k);
		}

		public virtual void SetSessionAttribute(string k, object o)
		{
			Properties.SetAttribute(k, o);
		}

		public string GetPropString(string key_type, string cat, string k, string default_value = null)
		{
			return Properties.GetPropString(key_type, cat, k, default_value);
		}

		public void SetPropString(string key_type, string cat, string k, string s, int isLocalSettingsMode = -1)
		{
			Properties.SetPropString(key_type, cat, k, s, isLocalSettingsMode);
		}

		public long GetPropInt(string key_type, string cat, string k, long default_value = 0L)
		{
			return Properties.GetPropInt(key_type, cat, k, default_value);
		}

		public virtual bool GetPropBool(string key_type, string cat, string k, string default_value = null)
		{
			return Properties.GetPropBool(key_type, cat, k, default_value);
		}

		public virtual long GetAppSettingInt(string key)
		{
			return Properties.GetAppSettingInt(key);
		}

		public virtual long GetDTPropDataInt(string key)
		{
			return DTPropData.G(base.DSC).GetIntProperty(key);
		}

		public virtual string GetDTPropDataStr(string key)
		{
			return DTPropData.G(base.DSC).GetStringProperty(key);
		}

		/// <summary>
		/// In cloud mode, a missing data access or online user makes the method return
		/// default_value. In offline mode, the offline user is created once and answered directly,
		/// so default_value is not used.
		/// </summary>
		public long CheckPermission(DTUG k, long default_value = 0L)
		{
			if (GetAppSettingInt("Cloud") > 0)
			{
				DTDBUser dTDBUser = GetOnlineDataAccess()?.GetUserSync();
				if (dTDBUser != null)
				{
					return dTDBUser.IsContainUserGroup(k, 0);
				}
			}
			else
			{
				if (dtUserOffline == null)
				{
					dtUserOffline = new DTUserOffline(DTPropData.G(base.DSC));
				}
				return dtUserOffline.IsContainUserGroup(k, 0);
			}
			return default_value;
		}

		/// <summary>
		/// Checks the online user's permission first and returns any nonzero result. If that result
		/// is 0 and k parses to an integer above 1, group membership decides. For example, "5"
		/// checks group 5 and returns its answer even if it is 0. A key such as "abc" parses to 0
		/// and falls through to the "OPT" property with default 0.
		/// </summary>
		public long CheckPermission(string k, long default_value = 0L)
		{
			if (GetAppSettingInt("Cloud") > 0 && GetOnlineDataAccess() != null)
			{
				DTDBUser dTDBUser = GetOnlineDataAccess().GetUserSync();
				if (dTDBUser != null)
				{
					long num = dTDBUser.CheckPermission(k, 0L);
					if (num != 0L)
					{
						return num;
					}
					if (DSConvert.ToInt(k, 0) > 1)
					{
						return dTDBUser.IsContainUserGroup(DSConvert.ToInt(k, 0), 0);
					}
				}
			}
			return GetPropInt("OPT", "", k);
		}

		public string GetText(string s)
		{
			return Properties.GetText(s);
		}

		public DSDateTime GetDate(DSDateTime date, int datetime_mode = 1)
		{
			// Mode 1 returns the date unchanged; every other mode is converted by DTUtils.
			if (datetime_mode == 1)
			{
				return date;
			}
			return DTUtils.G(this).GetDate(date, datetime_mode);
		}

		public string GetData(string file, string key, string key1, string key2)
		{
			return GetData(file).Get(key, key1, key2);
		}

		public int SetData(string file, string key, string key1, string key2, string s)
		{
			return GetData(file).Set(key, key1, key2, s);
		}

		/// <summary>
		/// Each file name gets one DTDataStorage, created on first request and reused afterwards.
		/// </summary>
		public virtual DTDataStorage GetData(string file)
		{
			if (dtData == null)
			{
				dtData = new DSHashtable<DTDataStorage>();
			}
			if (dtData[file] == null)
			{
				dtData[file] = DTDataStorage.G(base.DSC, file, true);
			}
			return dtData[file];
		}

		/// <summary>
		/// Saves only the "dt_data", "dt_online_cache" and "dt_nd" storages, one after another, and
		/// only those already loaded. Other cached storages are not saved here.
		/// </summary>
		public virtual async Task DataSave()
		{
			DTDataStorage dTDataStorage = dtData?["dt_data"];
			if (dTDataStorage != null)
			{
				await dTDataStorage.Save();
			}
			dTDataStorage = dtData?["dt_online_cache"];
			if (dTDataStorage != null)
			{
				await dTDataStorage.Save();
			}
			dTDataStorage = dtData?["dt_nd"];
			if (dTDataStorage != null)
			{
				await dTDataStorage.Save();
			}
		}

		/// <summary>
		/// Never returns null: if there is no cloud mode or no online user, the lazily created
		/// offline user is returned.
		/// </summary>
		public virtual IDTUser GetUserSync()
		{
			IDTUser iDTUser = null;
			if (GetAppSettingInt("Cloud") > 0 && GetOnlineDataAccess() != null)
			{
				iDTUser = GetOnlineDataAccess()?.GetUserSync();
			}
			if (iDTUser == null)
			{
				if (dtUserOffline == null)
				{
					dtUserOffline = new DTUserOffline(DTPropData.G(base.DSC));
				}
				iDTUser = dtUserOffline;
			}
			return iDTUser;
		}

		public virtual async Task<IDTUser> GetUserAsync()
		{
			IDTUser iDTUser = null;
			if (GetAppSettingInt("Cloud") > 0 && GetOnlineDataAccess() != null)
			{
				iDTUser = await GetOnlineDataAccess().GetUserAsync(false);
			}
			if (iDTUser == null)
			{
				if (dtUserOffline == null)
				{
					dtUserOffline = new DTUserOffline(DTPropData.G(base.DSC));
				}
				iDTUser = dtUserOffline;
			}
			return iDTUser;
		}

		/// <summary>
		/// Every call, not only the first, pushes the current GlobalProxy into the data access
		/// object and registers it again as the "DATAACCESS" attribute.
		/// </summary>
		public virtual DTDBDataAccess GetOnlineDataAccess()
		{
			if (dtOnlineDataAccess == null)
			{
				dtOnlineDataAccess = DTDBDataAccess.G(base.DSC);
			}
			dtOnlineDataAccess.GlobalProxy = GlobalProxy;
			SetSessionAttribute("DATAACCESS", dtOnlineDataAccess);
			return dtOnlineDataAccess;
		}

		/// <summary>
		/// Resets the cached result to 0, so the next IsRegistered or IsRegisteredSync call runs
		/// the full license check in IsRegistered1.
		/// </summary>
		public void RefreshRegisteredStatus()
		{
			isRegisteredStatus = 0;
		}

		/// <summary>
		/// The dongle step runs when USB_KEY_CHECK is "Y" (its default when unset) or USB_KEY_REG
		/// is 1. If the dongle is missing and the check is on, the result is -1. If the dongle is
		/// present and USB_KEY_REG is 1, the result is 1. Any other case falls through to the
		/// cached status.
		/// </summary>
		public int IsRegisteredSync()
		{
			if (GetPropString("VAL", "", "USB_KEY_CHECK", "Y") == "Y" || GetDTPropDataInt("USB_KEY_REG") == 1)
			{
				if (!DTRegUtils.G(base.DSC).Check_SecureDongle())
				{
					if (GetPropString("VAL", "", "USB_KEY_CHECK", "Y") == "Y")
					{
						isRegisteredStatus = -1;
						return -1;
					}
				}
				else if (GetDTPropDataInt("USB_KEY_REG") == 1)
				{
					isRegisteredStatus = 1;
					return 1;
				}
			}
			// Cached values 1, -1 and -2 are returned as they are. For 0, the asynchronous full
			// check runs on a new thread and the caller blocks until it finishes.
			switch (isRegisteredStatus)
			{
			case -2:
				return -2;
			case -1:
				return -1;
			case 1:
				return 1;
			default:
				return DSAsyncHelper.RunSyncNewThread(async () => await this.IsRegistered1());
			}
		}

		public async Task<int> IsRegistered()
		{
			if (GetPropString("VAL", "", "USB_KEY_CHECK", "Y") == "Y" || GetDTPropDataInt("USB_KEY_REG") == 1)
			{
				if (!DTRegUtils.G(base.DSC).Check_SecureDongle())
				{
					if (GetPropString("VAL", "", "USB_KEY_CHECK", "Y") == "Y")
					{
						isRegisteredStatus = -1;
						return -1;
					}
				}
				else if (GetDTPropDataInt("USB_KEY_REG") == 1)
				{
					isRegisteredStatus = 1;
					return 1;
				}
			}
			switch (isRegisteredStatus)
			{
			case -2:
				return -2;
			case -1:
				return -1;
			case 1:
				return 1;
			default:
				return await IsRegistered1();
			}
		}

		/// <summary>
		/// Repeats the dongle step, then validates LICENSE_CODE1 and LICENSE_CODE2. The result maps
		/// as positive to 1, -2 to -2 and anything else to -1, and is written to the cache. An
		/// exception returns -1 without changing the cached value.
		/// </summary>
		public async Task<int> IsRegistered1()
		{
			try
			{
				if (GetPropString("VAL", "", "USB_KEY_CHECK", "Y") == "Y" || GetDTPropDataInt("USB_KEY_REG") == 1)
				{
					if (!DTRegUtils.G(base.DSC).Check_SecureDongle())
					{
						if (GetPropString("VAL", "", "USB_KEY_CHECK", "Y") == "Y")
						{
							isRegisteredStatus = -1;
							return -1;
						}
					}
					else if (GetDTPropDataInt("USB_KEY_REG") == 1)
					{
						isRegisteredStatus = 1;
						return 1;
					}
				}
				DTRegNBTests nBC = DTRegUtils.G(base.DSC).GetNBC();
				int num = await DTRegSysUtils.IsRegistered(GetPropString("VAL", "", "LICENSE_CODE1"), GetPropString("VAL", "", "LICENSE_CODE2"), nBC, false);
				if (num > 0)
				{
					isRegisteredStatus = 1;
				}
				else if (num == -2)
				{
					isRegisteredStatus = -2;
				}
				else
				{
					isRegisteredStatus = -1;
				}
				if (isRegisteredStatus == 1)
				{
					return 1;
				}
				if (isRegisteredStatus == -2)
				{
					return -2;
				}
				return -1;
			}
			catch
			{
				return -1;
			}
		}

		/// <summary>
		/// Unregisters first, then pins the cache at -2 and returns whatever DTRegSysUtils.BlockApp
		/// reports.
		/// </summary>
		public async Task<int> BlockApp()
		{
			await UnRegistered();
			isRegisteredStatus = -2;
			return DTRegSysUtils.BlockApp();
		}

		public async Task<bool> UnRegistered()
		{
			// When the dongle holds the registration and clearing its data succeeds, the method
			// stops here, and the stored codes and login values are left as they are.
			if (GetDTPropDataInt("USB_KEY_REG") == 1 && DTRegUtils.G(base.DSC).Set_SecureDongle_RegData(default(DateTime), "", "", new DTRegNBTests(0)) > 0)
			{
				isRegisteredStatus = -2;
				return true;
			}
			DTRegNBTests nBC = new DTRegNBTests();
			// Otherwise the license is unregistered through the license-code path. The stored
			// CCODE and RCODE values are then cleared to null and the saved login name and
			// password set to empty. The method returns true on both paths.
			await DTRegSysUtils.IsRegistered(GetPropString("VAL", "", "LICENSE_CODE1"), GetPropString("VAL", "", "LICENSE_CODE2"), nBC, doUnRegist: true);
			isRegisteredStatus = -2;
			SetPropString("DATAKEY", "", "CCODE", null);
			SetPropString("DATAKEY", "", "RCODE", null);
			SetPropString("REGKEY", "", "CCODE", null);
			SetPropString("REGKEY", "", "RCODE", null);
			SetPropString("VAL", "", "LOGIN_USERNAME", "");
			SetPropString("VAL", "", "LOGIN_PASSWORD", "");
			return true;
		}

		public virtual MivoNexSessionContext GetAppSessionContext()
		{
			if (mivoNexSessionContext == null)
			{
				mivoNexSessionContext = MivoNexSessionContext.G(base.DSC);
			}
			return mivoNexSessionContext;
		}

		public void SetSessionContext(MivoNexSessionContext sc)
		{
			mivoNexSessionContext = sc;
		}

		/// <summary>
		/// Properties, Settings, GetPatientContext and GetAppSessionContext all create their object
		/// from DSC on first access. The matching Set methods replace the cached object, and a
		/// later get returns the replacement.
		/// </summary>
		public virtual DTProperties Properties
		{
			get
			{
				if (dtProperties == null)
				{
					dtProperties = DTProperties.G(base.DSC);
				}
				return dtProperties;
			}
		}

		public void SetProperties(DTProperties sc)
		{
			dtProperties = sc;
		}

		public virtual DTSettings Settings
		{
			get
			{
				if (dtSettings == null)
				{
					dtSettings = DTSettings.G(base.DSC);
				}
				return dtSettings;
			}
		}

		public void SetSettings(DTSettings sc)
		{
			dtSettings = sc;
		}

		public virtual DTPatientContext GetPatientContext()
		{
			if (dtPatientContext == null)
			{
				dtPatientContext = DTPatientContext.G(base.DSC);
			}
			return dtPatientContext;
		}

		public void SetPatientContext(DTPatientContext sc)
		{
			dtPatientContext = sc;
		}

		public override void InitContext()
		{
			_ = DTBaseContext.proccessStatus;
		}

		public IWebProxy GlobalProxy
		{
			get
			{
				return globalProxy;
			}
			set
			{
				globalProxy = value;
			}
		}
	}
	/// <summary>
	/// Base for context objects: it keeps the wrapped IDSContext, a local attribute table, and a
	/// Status value that raises StatusChanged.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DTBaseContext
	{
		public static long proccessStatus = 1L;

		// proccessStatus as it was before the last change; InitContext of the text tables compares the two.
		public static long backup_proccessStatus = 1L;

		protected IDSContext ds_context;

		protected long status;

		protected DSError error;

		protected DSHashtable ht = new DSHashtable();

		protected EventHandler onStatus;

		/// <summary>
		/// Prefers the UI context and falls back to the session context when there is none.
		/// </summary>
		public virtual IDSContext UIC
		{
			get
			{
				IDSContext iDSContext = GetDSUIContext();
				if (iDSContext == null)
				{
					iDSContext = GetDSSessionContext();
				}
				return iDSContext;
			}
		}

		public virtual IDSUIContext UICo => GetDSUIContext();

		public virtual IDSSessionContext DSC => GetDSSessionContext();

		/// <summary>
		/// Both constructors call the virtual InitContext (and SetDSContext) during base
		/// construction, so a derived override runs before the derived constructor body.
		/// </summary>
		public DTBaseContext()
		{
			InitContext();
		}

		public DTBaseContext(IDSContext c)
		{
			SetDSContext(c);
			InitContext();
		}

		public virtual void SetDSContext(IDSContext c)
		{
			ds_context = c;
		}

		public virtual IDSContext GetDSContext()
		{
			return ds_context;
		}

		public virtual IDSUIContext GetDSUIContext()
		{
			return DSUIContextHelper.GetDSUIContext(ds_context);
		}

		public virtual IDSSessionContext GetDSSessionContext()
		{
			return DSUIContextHelper.GetDSSessionContext(ds_context);
		}

		public virtual IDSAppContext GetDSAppContext()
		{
			return DSUIContextHelper.GetDSAppContext(ds_context);
		}

		/// <summary>
		/// Drops the reference to the wrapped context; nothing else is released.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			ds_context = null;
		}

		public virtual void Dispose()
		{
			Dispose(disposing: true);
		}

		public virtual void InitContext()
		{
		}

		/// <summary>
		/// Attributes live in ht unless a subclass overrides these methods, as MivoNexContext does.
		/// </summary>
		public virtual object GetAttribute(string k)
		{
			return ht[k];
		}

		public virtual void SetAttribute(string k, object o)
		{
			ht[k] = o;
		}

		public event EventHandler StatusChanged
		{
			add
			{
				onStatus += value;
			}
			remove
			{
				onStatus -= value;
			}
		}

		protected virtual void OnStatusChanged(EventArgs e)
		{
			if (onStatus != null)
			{
				onStatus(this, e);
			}
		}

		public long Status
		{
			get
			{
				return status;
			}
			// Every assignment raises StatusChanged, even when the new value equals the old one.
			set
			{
				status = value;
				OnStatusChanged(EventArgs.Empty);
			}
		}

		public DSError Error
		{
			get
			{
				return error;
			}
			set
			{
				error = value;
			}
		}
	}
}
