/*
 * Holds one static code for the whole process; Check is true only after Set stores the fixed
 * matching string.
 */
namespace GALRALIX.DT.Proc {
	public class DTProc {

		private static string code = "";

		public static void Set(string c) {
			code = c;
		}

		public static bool Check() {

			if (code == "ACCESS_CODE_PLACEHOLDER") {
				return true;
			}
			return false;
		}
	}
}
