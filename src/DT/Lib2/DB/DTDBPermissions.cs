/*
 * Wraps a DSHashtable set through SetData; GetPermission reads an entry by key as a string and
 * CheckPermission reads it as an int with 0 as fallback.
 */
namespace GALRALIX.DT.Lib2.DB
{
    using GALRALIX.Lib.Utils;

    public class DTDBPermissions : DTDBBaseObject
    {
        DSHashtable? Data;

        public string? GetPermission(string k)
        {
            return DSConvert.GetString(this.Data?[k]);
        }

        public void SetData(DSHashtable d)
        {
            this.Data = d;
        }

        public DSHashtable? GetData()
        {
            return this.Data;
        }

        public int CheckPermission(string k)
        {
            return DSConvert.ToInt(this.Data?[k], 0);
        }
    }
}
