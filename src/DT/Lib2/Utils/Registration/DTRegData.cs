/*
 * Gives typed, read-only access to registration details held in a hashtable, plus read and write
 * access to per-key test limits.
 */
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Utils.Registration
{
	/// <summary>
	/// Every property reads Data on each access, and SetData stores the table it is given rather
	/// than a copy, so later changes to that table show up at once. With no table, numbers come
	/// back as 0 and strings as whatever DSConvert.GetString gives for null.
	/// </summary>
	public class DTRegData
	{
		private IDSHashtable Data = null;

		public string FirstName { get => DSConvert.GetString(Data?["FirstName"]);}
		public string LastName { get => DSConvert.GetString(Data?["LastName"]); }
		public string Email { get => DSConvert.GetString(Data?["Email"]); }
		public string Phone { get => DSConvert.GetString(Data?["Phone"]); }
		public string Organization { get => DSConvert.GetString(Data?["Organization"]); }
		public string Address { get => DSConvert.GetString(Data?["Address"]); }
		public string Note { get => DSConvert.GetString(Data?["Note"]); }

		public string Username { get => DSConvert.GetString(Data?["Username"]); }
		public string Password { get => DSConvert.GetString(Data?["Password"]); }
		public string rcode { get => DSConvert.GetString(Data?["rcode"]); }
		public long me_license { get => DSConvert.ToInt64(Data?["me_license"], 0); }
		public long me_voucher { get => DSConvert.ToInt64(Data?["me_voucher"], 0); }
		/// <summary>
		/// Falls back to the sn1 key only when license_code1 is absent or null, so an empty
		/// license_code1 is still used. license_code2 falls back to sn2 the same way.
		/// </summary>
		public string license_code1 { get => DSConvert.GetString(Data?["license_code1"]==null?Data?["sn1"]: Data?["license_code1"]); }
		public string license_code2 { get => DSConvert.GetString(Data?["license_code2"] == null ? Data?["sn2"] : Data?["license_code2"]); }
		public string ccode { get => DSConvert.GetString(Data?["ccode"]); }
		public string dcode { get => DSConvert.GetString(Data?["dcode"]); }
		public string ucode { get => DSConvert.GetString(Data?["ucode"]); }
		public int pcode { get => DSConvert.ToInt(Data?["pcode"], 0); }
		/// <summary>
		/// Reads pcode1 when product_type is missing; for example, a table holding only pcode1 =
		/// "3" yields 3.
		/// </summary>
		public int product_type { get => DSConvert.ToInt(Data?["product_type"] == null ? Data?["pcode1"] : Data?["product_type"], 0); } 
		public int pcode2 { get => DSConvert.ToInt(Data?["pcode2"], 0); }
		public int ExpireDay { get => DSConvert.ToInt(Data?["ExpireDay"], 0); }
		public int ExpireMonth { get => DSConvert.ToInt(Data?["ExpireMonth"], 0); }
		public int ExpireYear { get => DSConvert.ToInt(Data?["ExpireYear"], 0); }
		public int RegistrationDay { get => DSConvert.ToInt(Data?["RegistrationDay"], 0); }
		public int RegistrationMonth { get => DSConvert.ToInt(Data?["RegistrationMonth"], 0); }
		public int RegistrationYear { get => DSConvert.ToInt(Data?["RegistrationYear"], 0); }
		public int RegistrationType { get => DSConvert.ToInt(Data?["RegistrationType"], 0); }
		public int RegistrationMode { get => DSConvert.ToInt(Data?["RegistrationMode"], 0); }
		public int voucher_type { get => DSConvert.ToInt(Data?["voucher_type"], 0); }
		public int enable_auto_reregister { get => DSConvert.ToInt(Data?["enable_auto_reregister"], 0); }
		public string hw_sn { get => DSConvert.GetString(Data?["hw_sn"]); }
		public string hw_sn2 { get => DSConvert.GetString(Data?["hw_sn2"]); }

		//Max nb of tests etc. 
		public int GetMaxNbOfTest(string k) { return DSConvert.ToInt(Data?["ex_" + k], 0); }
		/// <summary>
		/// Same as GetMaxNbOfTest("tests"), that is, the value under the key ex_tests, or 0 when it
		/// is absent.
		/// </summary>
		public int MaxNbOfTest { get => GetMaxNbOfTest("tests"); }

		/// <summary>
		/// Creates the table on first write, so a DTRegData without data can still hold limits. The
		/// value is stored as text: SetMaxNbOfTest("tests", 5) puts "5" under ex_tests.
		/// </summary>
		public void SetMaxNbOfTest(string k, int nb) { if (Data == null) Data = new DSHashtable(); ; Data["ex_" + k] = nb.ToString() ?? ""; }

		/// <summary>
		/// Reads the raw key with no prefix, unlike the ex_ limits.
		/// </summary>
		public string GetPermission(string k) { return DSConvert.GetString(Data?[k]); }

		/// <summary>
		/// Replaces the whole table; passing null makes every getter return its default.
		/// </summary>
		public void SetData(IDSHashtable d) { Data = d; }

		public IDSHashtable GetData() { return Data; }
	}
}
