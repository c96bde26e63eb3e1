/*
 * Implements IDTUser with Username and DBID always empty, and takes its permissions from the
 * property data passed to the constructor. User-group values are parsed once from the
 * "OPT_UserGroups" string into a cached map, which is reused until Refresh clears it.
 * CheckPermission sends numeric keys above 1 to the group check and every other key to an integer
 * property lookup.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;

using GALRALIX.DT.Lib1.DO.Signal;


namespace GALRALIX.DT.Lib1.DO
{
    public class DTUserOffline : IDTUser
    {
        public GALRALIX.DT.Lib2.DB.DTDBUserOfflineProfile UserProfile = new GALRALIX.DT.Lib2.DB.DTDBUserOfflineProfile();

        protected GALRALIX.DT.Lib2.DO.DTPropData dtPropData = null;
        protected DSHashtable usergroups = null;

        public DTUserOffline(DT.Lib2.DO.DTPropData dtPropData)
        {
            this.dtPropData = dtPropData;
        }

        public string Username
        {
            get { return ""; }
        }

        public string DBID
        {
            get { return ""; }
        }

        public int timeregion { get; set; }

        public virtual int IsContainUserGroup(DTUG ug, int type = 0)
        {
            return IsContainUserGroup((int)ug, type);
        }

        public virtual int IsContainUserGroup(int ug, int type = 0)
        {
            // Group 359 bypasses the map. It returns -1 when the profile's account_type is exactly
            // "User" and 1 otherwise, including when the profile is null.
            if (ug == 359)
            {
                if (UserProfile?.account_type == "User")
                {
                    return -1;
                }
                return 1;
            }

            if (usergroups == null)
            {
                // Parsed only on the first call after construction or Refresh, using "&" and "="
                // as the separators, so later changes to the property are not seen until Refresh
                // runs.
                usergroups = DSHashtable.FromString(dtPropData?.GetStringProperty("OPT_UserGroups"), "&", "=");
            }

            if (usergroups != null)
            {
                if (usergroups.ContainsKey((ug.ToString() ?? "")))
                {
                    return DSConvert.ToInt(usergroups[(ug.ToString() ?? "")]);
                }
            }

            return 0;
        }

        public virtual void Refresh()
        {
            usergroups = null;
        }

        public virtual long CheckPermission(string k, long default_value = 0)
        {
            if (dtPropData == null)
            {
                return default_value;
            }
            // A key that converts to a number above 1, such as "359", is treated as a user-group
            // id. The result is then -1, 0 or the mapped group value instead of a property value.
            if (DSConvert.ToInt(k) > 1)
            {
                return IsContainUserGroup(DSConvert.ToInt(k));
            }

            return dtPropData.GetIntProperty(k);
        }

        public virtual string GetProperty(string k, string default_value = null)
        {
            string value = dtPropData?.GetStringProperty(k);
            if (value == null)
            {
                value = default_value;
            }
            return value;
        }
    }
}
