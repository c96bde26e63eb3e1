/*
 * Represents a user's offline profile as a record holding identity, branding, data folder and
 * account fields. The second constructor sets only id and name, and ToString returns the name.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.DB;


namespace GALRALIX.DT.Lib2.DB
{
    public class DTDBUserOfflineProfile : DTDBObject
    {
        public int type;
        public int status;
        public long cuser;
        public long duser;
        public long user;
        public DSDateTime cdate;
        public string title;
        public string code;
        public string params0;
        public string params1;
        public bool read_only;
        public string logo;
        public string signature;
        public string organisation_name;
        public string name1;
        public string name2;
        public string data_folder;
        public string password;
        public string account_type;

        public DTDBUserOfflineProfile()
        {
        }
        public DTDBUserOfflineProfile(int i, string n)
        {
            id = i;
            name = n;
        }
        public override string ToString()
        {
            return name;
        }
        /// <summary>
        /// A parent record with no id wrapper, so callers assign the object itself.
        /// </summary>
        public DTDBUserOfflineProfile cat_obj;
    }
}
