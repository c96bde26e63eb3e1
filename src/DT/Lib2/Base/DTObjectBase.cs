using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Base
{
	/// <summary>
	///     DTObjectBase
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DTObjectBase : IDisposable
	{
		/// <summary>
		///     GALRALIX Context
		/// </summary>
		protected IDSContext ds_context;

		/// <summary>
		///     DTObjectBase
		/// </summary>
		public DTObjectBase(IDSContext c)
		{
			SetDSContext(c);
		}

		/// <summary>
		///     UIC
		/// </summary>
		public virtual IDSContext UIC
		{
			get
			{
				// UIC prefers the UI context and falls back to the session context when there is
				// none.
				IDSContext c = GetDSUIContext();
				return c ?? GetDSSessionContext();
			}
		}

		/// <summary>
		///     UI Context
		/// </summary>
		public virtual IDSUIContext UICo => GetDSUIContext();

		/// <summary>
		///     DSCo
		/// </summary>
		public virtual IDSSessionContext DSC => GetDSSessionContext();

		/// <summary>
		///     SetDSContext
		/// </summary>
		public virtual void SetDSContext(IDSContext c)
		{
			ds_context = c;
		}

		/// <summary>
		///     GetDSContext
		/// </summary>
		public virtual IDSContext GetDSContext()
		{
			return ds_context;
		}

		/// <summary>
		///     GetAppCtx
		/// </summary>
		public virtual IDSUIContext GetDSUIContext()
		{
			return DSUIContextHelper.GetDSUIContext(ds_context);
		}

		/// <summary>
		///     GetAppCtx
		/// </summary>
		public virtual IDSSessionContext GetDSSessionContext()
		{
			return DSUIContextHelper.GetDSSessionContext(ds_context);
		}

		/// <summary>
		///     GetAppCtx
		/// </summary>
		public virtual IDSAppContext GetDSAppContext()
		{
			return DSUIContextHelper.GetDSAppContext(ds_context);
		}

		/// <summary>
		///     Dispose
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Disposing only drops the context reference; later calls that need the context go
			// through helpers with null.
			ds_context = null;
		}

		/// <summary>
		///     Dispose
		/// </summary>
		public virtual void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		///     GetAppContext
		/// </summary>
		public static MivoNexContext GetAppContextS()
		{
			// The static variant uses the context-free MivoNexContext.G(), unlike GetAppContext,
			// which passes the session context.
			return MivoNexContext.G();
		}

		/// <summary>
		///     Function - GetTextS
		/// </summary>
		public static string GetTextS(string s)
		{
			return GetAppContextS().GetText(s);
		}

		/// <summary>
		///     GetDTUtils
		/// </summary>
		public virtual DTUtils GetDTUtils()
		{
			return DTUtils.G(UIC);
		}

		/// <summary>
		///     Function - GetText
		/// </summary>
		public virtual string GetText(string s)
		{
			return GetAppContext().GetText(s);
		}

		/// <summary>
		///     GetAppContext
		/// </summary>
		public virtual MivoNexContext GetAppContext()
		{
			// Every property, permission and text helper below routes through this, so they follow
			// the session context held in ds_context.
			return MivoNexContext.G(DSC);
		}

		/// <summary>
		///     GetAppSessionContext
		/// </summary>
		public virtual MivoNexSessionContext GetAppSessionContext()
		{
			return GetAppContext()?.GetAppSessionContext();
		}

		/// <summary>
		///     GetPropString
		/// </summary>
		public virtual string GetPropString(string key_type, string cat, string k, string default_value = null)
		{
			return GetAppContext().GetPropString(key_type, cat, k, default_value);
		}

		/// <summary>
		///     GetPropInt
		/// </summary>
		public virtual long GetPropInt(string key_type, string cat, string k, long default_value = 0)
		{
			return GetAppContext().GetPropInt(key_type, cat, k, default_value);
		}

		/// <summary>
		///     CheckPermission
		/// </summary>
		public long CheckPermission(DTUG k, long default_value = 0)
		{
			// Permission results are numbers; callers treat values above 0 as granted.
			return GetAppContext().CheckPermission(k, default_value);
		}

		/// <summary>
		///     CheckPermission
		/// </summary>
		public virtual long CheckPermission(string k, long default_value = 0)
		{
			return GetAppContext().CheckPermission(k, default_value);
		}

		/// <summary>
		///     GetPropBool
		/// </summary>
		public virtual bool GetPropBool(string key_type, string cat, string k, string default_value = null)
		{
			return GetAppContext().GetPropBool(key_type, cat, k, default_value);
		}

		/// <summary>
		///     GetAppSettingInt
		/// </summary>
		public virtual long GetAppSettingInt(string key)
		{
			return GetAppContext().GetAppSettingInt(key);
		}

		/// <summary>
		///     GetDTPropDataInt
		/// </summary>
		public virtual long GetDTPropDataInt(string key)
		{
			return GetAppContext().GetDTPropDataInt(key);
		}

		/// <summary>
		///     GetDTPropDataStr
		/// </summary>
		public virtual string GetDTPropDataStr(string key)
		{
			return GetAppContext().GetDTPropDataStr(key);
		}

		/// <summary>
		///     GetMivoNexObject
		/// </summary>
		public virtual object GetMivoNexObject(string key)
		{
			return GetAppContext().GetMivoNexObject(key);
		}

		/// <summary>
		///     C
		/// </summary>
		public virtual DSDateTime GetDate(DSDateTime date, int datetime_mode = 1)
		{
			return GetAppContext().GetDate(date, datetime_mode);
		}

		/// <summary>
		///     C
		/// </summary>
		public int ToInt(object o, int default_value = 0)
		{
			return DSConvert.ToInt(o, default_value);
		}

		/// <summary>
		///     C
		/// </summary>
		public long ToInt64(object o, long default_value = 0)
		{
			return DSConvert.ToInt64(o, default_value);
		}

		/// <summary>
		///     C
		/// </summary>
		public double ToDouble(object o, double default_value = 0)
		{
			return DSConvert.ToDouble(o, default_value);
		}

		/// <summary>
		///     GetString
		/// </summary>
		public string GetString(double d)
		{
			return DSConvert.GetString(d);
		}

		/// <summary>
		///     ReadURL: a plain GET through the app's proxy
		/// </summary>
		public virtual Task<string> ReadURL(string sUrl)
		{
			return Task.FromResult(DSWeb.ReadURL(sUrl, GetAppContext().GlobalProxy, 0));
		}
	}

	/// <summary>
	///     DTObjectStaticBase
	/// </summary>
	public class DTObjectStaticBase
	{
		/// <summary>
		///     Function - GetText
		/// </summary>
		public static string GetText(string s)
		{
			return GetAppContext().GetText(s);
		}

		/// <summary>
		///     GetAppContext
		/// </summary>
		public static MivoNexContext GetAppContext()
		{
			// Static helpers have no instance context and always go through the context-free
			// MivoNexContext.G().
			return MivoNexContext.G();
		}

		/// <summary>
		///     GetAppSessionContext
		/// </summary>
		public static MivoNexSessionContext GetAppSessionContext()
		{
			// Null-conditional so a missing app context yields null instead of throwing.
			return GetAppContext()?.GetAppSessionContext();
		}

		/// <summary>
		///     GetPropString
		/// </summary>
		public static string GetPropString(string key_type, string cat, string k, string default_value)
		{
			return GetAppContext().GetPropString(key_type, cat, k, default_value);
		}

		/// <summary>
		///     GetPropInt
		/// </summary>
		public static long GetPropInt(string key_type, string cat, string k, long default_value = 0)
		{
			return GetAppContext().GetPropInt(key_type, cat, k, default_value);
		}

		/// <summary>
		///     CheckPermission
		/// </summary>
		public static long CheckPermission(string k, long default_value = 0)
		{
			return GetAppContext().CheckPermission(k, default_value);
		}

		/// <summary>
		///     GetPropBool
		/// </summary>
		public static bool GetPropBool(string key_type, string cat, string k, string default_value = null)
		{
			return GetAppContext().GetPropBool(key_type, cat, k, default_value);
		}

		/// <summary>
		///     GetAppSettingInt
		/// </summary>
		public static long GetAppSettingInt(string key)
		{
			return GetAppContext().GetAppSettingInt(key);
		}

		/// <summary>
		///     GetDTPropDataInt
		/// </summary>
		public static long GetDTPropDataInt(string key)
		{
			return GetAppContext().GetDTPropDataInt(key);
		}

		/// <summary>
		///     GetDTPropDataStr
		/// </summary>
		public static string GetDTPropDataStr(string key)
		{
			return GetAppContext().GetDTPropDataStr(key);
		}
	}
}
