/*
 * Represents a user account record with profile fields, an address, a group-membership table and a
 * permissions object. CheckPermission first asks the permissions object. If that yields nothing, a
 * numeric key above 1 is read as a user-group number through IsContainUserGroup; otherwise the
 * default is returned.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.DB;
using System.Data.Common;



using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.GM;
using GALRALIX.DT.Lib1.DB.Base;

namespace GALRALIX.DT.Lib2.DB
{
    public class DTDBUser : DTDBObject, GALRALIX.DT.Lib1.DO.IDTUser
    {
        
        public string pass = "";
        public int status;
        public string code = "";
        public int type = 1;
        public string sid = "";
        public string firstname = "";
        public string lastname = "";
        public string middlename = "";
        public string organisation = "";
        public string report_advisor = "";
        public string practice_logo = "";
        public string username_dv = "";

        public int usergroup;
        public int usergroup1;
        public long muser;
        public long muser1;
        public long muser2;
        public long suser;
        public DSHashtable usergroups;

        public DTDBAddress address_obj = new DTDBAddress();
        public string webserver;
        public int language;
        public long info;
        public int currency;
        public int units;
        public int timeregion { get; set; }
        public int timeregion_server_offset;
        
        public double budget_balance;
        public int budget_currency;
        public DSDateTime cdate;
        public DSDateTime exdate;

        public int table;
        public long tid;
        public DTDBPermissions permissions_obj = new DTDBPermissions();

        public string secure_key;
        public string json_message;

        public int agreement;

        public DTDBUser()
        {
        }

        /// <summary>
        /// Gives, for example, "Ann Lee (alee)" from the first name, last name and login name.
        /// </summary>
        public override string ToString()
        {
            return firstname + " " + lastname + " (" + name + ")";
        }

        /// <summary>
        /// Casts the enum to its integer value and delegates to the int overload.
        /// </summary>
        public virtual int IsContainUserGroup(DTUG ug, int type = 0) { return IsContainUserGroup((int)ug, type); }
        /// <summary>
        /// The table is keyed by strings, so the group number is turned into text for the lookup.
        /// The stored value is converted to int with 0 as the fallback. A null table or a missing
        /// key also gives 0.
        /// </summary>
        public virtual int IsContainUserGroup(int ug, int type = 0)
        {
            if (usergroups != null)
                if (usergroups.ContainsKey(ug + ""))
                    return DSConvert.ToInt(usergroups[ug + ""], 0);
            return 0;
        }
        /// <summary>
        /// A permission value found is converted to a long. For k = "12" with no such permission,
        /// 12 &gt; 1, so the result is the membership value of group 12. For k = "abc", the
        /// conversion gives 0, so default_value is returned.
        /// </summary>
        public virtual long CheckPermission(string k, long default_value = 0)
        {
            string value = permissions_obj?.GetPermission(k);
            if (value != null) return DSConvert.ToInt64(value, default_value);
            if (DSConvert.ToInt(k, 0) > 1) return IsContainUserGroup(DSConvert.ToInt(k, 0));
            return default_value;
        }
        /// <summary>
        /// Returns the raw permission string, with no group fallback and no conversion.
        /// </summary>
        public virtual string GetProperty(string k, string default_value = null)
        {
            string value = permissions_obj?.GetPermission(k);
            if (value == null) value = default_value;
            return value;
        }
        /// <summary>
        /// Read-only alias for the record's name.
        /// </summary>
        public string Username
        {
            get { return name; }
        }
        public string Pass
        {
            get { return pass; }
            set { pass = value; }
        }

    }
}
