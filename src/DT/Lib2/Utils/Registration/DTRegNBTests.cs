/*
 * Holds test counts in a hashtable under nb_ keys, each one falling back to a shared default when
 * it is unset.
 */
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Utils.Registration
{
	public class DTRegNBTests
	{
		private IDSHashtable Data = null;

		public int Nb(string k) { return GetNbOfTest(k); }

		/// <summary>
		/// A missing or empty nb_k entry yields GetNbDefault(); for example, with no table at all,
		/// GetNbOfTest("tests") returns 30000.
		/// </summary>
		public int GetNbOfTest(string k) { if (Data?["nb_" + k] == null || DSConvert.GetString(Data?["nb_" + k]) == "") return GetNbDefault(); else return DSConvert.ToInt(Data?["nb_" + k], 0); }

		public void SetNbOfTest(string k, int nb) { if (Data == null) Data = new DSHashtable(); ; Data["nb_" + k] = nb.ToString() ?? ""; }

		public int GetNbDefault()
		{
			// 30000 is used while nb_default is missing or empty.
			if (Data?["nb_default"] == null || DSConvert.GetString(Data?["nb_default"]) == "")
				return 30000;
			else
				return DSConvert.ToInt(Data?["nb_default"], 0);
		}

		public void SetNbDefault(int nb)
		{
			if (Data == null)
				Data = new DSHashtable();
			Data["nb_default"] = nb.ToString() ?? "";
		}

		public int NbOfTest { get => GetNbOfTest("tests"); }
		public void SetData(IDSHashtable d) { Data = d; }

		public IDSHashtable GetData() { return Data; }
		public DTRegNBTests() { }
		/// <summary>
		/// Stores d as nb_default, creating the table first.
		/// </summary>
		public DTRegNBTests(int d)
		{
			SetNbDefault(d);
		}
	}
}
