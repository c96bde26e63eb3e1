using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Utils.Registration;

namespace GALRALIX.DT.Lib2.DO
{
	/// <summary>
	/// The product data (feature, device and test switches) of the app: the built-in values of
	/// DTPropDataBase, updated by a registration (product codes of the licence) and, while
	/// PROPDATA_USER_ENABLED is set, by the TEST_/OPT_/Device_ permissions of the logged-in user.
	/// Licence and key settings always keep their built-in values.
	/// </summary>
	public class DTPropData : DTObjectBase
	{
		private static DTRegData regData = null;
		private static DTDBUser propUser = null;

		public static DTPropData G(IDSContext c) { return new DTPropData(c); }

		public DTPropData(IDSContext c) : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null) { }

		public long GetIntProperty(string key)
		{
			string v = GetUpdatedValue(key);
			if (v != null) return DSConvert.ToInt64(v, 0);
			return DTPropDataBase.GetIntProperty(key);
		}

		public string GetStringProperty(string key)
		{
			string v = GetUpdatedValue(key);
			if (v != null) return v;
			// Switches are numbers: their text is the number (OPT keys are read as text by
			// GetPropString("OPT", ...)), so "PRODUCT_CODE" reads "10".
			string s = DTPropDataBase.GetStringProperty(key);
			if (s == "" && DTPropDataBase.GetIntProperty(key) != 0) s = DTPropDataBase.GetIntProperty(key).ToString();
			return s;
		}

		/// <summary>
		/// After a registration: the product codes of the licence replace the built-in ones.
		/// </summary>
		public async Task<int> UpdatePropData(DTRegData rd)
		{
			if (rd == null) return -1;
			regData = rd;
			return 1;
		}

		/// <summary>
		/// After a login: the logged-in user's permissions update the switches of the same name.
		/// Returns -1 when user updates are off or the user is not the one logged in.
		/// </summary>
		public async Task<int> UpdatePropData(string username, string password)
		{
			if (DTPropDataBase.GetIntProperty("PROPDATA_USER_ENABLED") <= 0) return -1;
			DTDBUser user = GetAppContext().GetOnlineDataAccess()?.GetUserSync();
			if (user == null || !string.Equals(user.Username ?? "", username ?? "", System.StringComparison.OrdinalIgnoreCase)) return -1;
			propUser = user;
			return 1;
		}

		private static string GetUpdatedValue(string key)
		{
			if (key == null) return null;
			if (regData != null)
			{
				if (key == "PRODUCT_CODE" && regData.pcode > 0) return regData.pcode.ToString();
				if (key == "PRODUCT_TYPE" && regData.product_type > 0) return regData.product_type.ToString();
				if (key == "PRODUCT_CODE2" && regData.pcode2 > 0) return regData.pcode2.ToString();
			}
			if (propUser != null && (key.StartsWith("TEST_") || key.StartsWith("OPT_") || key.StartsWith("Device_")))
			{
				return propUser.GetProperty(key);
			}
			return null;
		}
	}
}
