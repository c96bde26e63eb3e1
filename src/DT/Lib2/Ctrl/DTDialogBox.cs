/*
 * Dialog box that starts with no buttons and uses the application context found from its DSC
 * value. It passes property lookups, permission checks and text lookups straight to that context.
 * GetText falls back to the global context when none is found for this dialog.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.BO;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTDialogBox : DSDialogBox
	{
		public DTDialogBox(IDSUIContext contx) : base(contx)
		{
			// Both constructors set DialogBoxButtons to None after the base constructor runs.
			DialogBoxButtons = DSDialogBoxButtons.None;
		}

		public DTDialogBox() : base()
		{
			DialogBoxButtons = DSDialogBoxButtons.None;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public virtual MivoNexContext GetAppContext()
		{
			var cc = MivoNexContext.G(DSC);
			return cc;
		}

		/// <summary>
		/// Returns the context's session context, or null when it has none.
		/// </summary>
		public virtual MivoNexSessionContext GetAppSessionContext()
		{
			var cc = GetAppContext();
			var asc = cc.GetAppSessionContext();
			if (asc != null) return asc;
			return null;
		}

		public string GetPropString(string key_type, string cat, string k, string default_value)
		{
			var ac = GetAppContext();
			return ac.GetPropString(key_type, cat, k, default_value);
		}

		public long GetPropInt(string key_type, string cat, string k, long default_value = 0)
		{
			var ac = GetAppContext();
			return ac.GetPropInt(key_type, cat, k, default_value);
		}

		public long CheckPermission(DTUG k, long default_value = 0)
		{
			var ac = GetAppContext();
			return ac.CheckPermission(k, default_value);
		}

		public long CheckPermission(string k, long default_value = 0)
		{
			var ac = GetAppContext();
			return ac.CheckPermission(k, default_value);
		}

		/// <summary>
		/// Uses MivoNexContext.Global when no context is found for DSC, so text lookups still
		/// resolve outside an app context.
		/// </summary>
		public string GetText(string s)
		{
			var ac = GetAppContext();
			if (ac == null) return MivoNexContext.Global.GetText(s);
			if (ac != null) return ac.GetText(s);
			return null;
		}
	}
}
