/*
 * Represents a user's client device as a record; ToString falls back to "ClientDevice:" plus the
 * id when the name is empty.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.DB;


namespace GALRALIX.DT.Lib2.DB
{
	public class DTDBUserClientDevice : DTDBObject
	{
		public int type;
		public int status;
		public long user;
		public string app_code;
		public string device_token;
		public DSDateTime cdate;
        public DSDateTime udate;
        public DSDateTime edate;

		public DTDBUserClientDevice()
		{
		}
		public override string ToString()
		{
			string s="";
			if (name=="") s="ClientDevice:"+id;
			else s=name;
			return s;
		}
	}
}
