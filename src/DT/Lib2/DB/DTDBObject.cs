/*
 * Base record type for the DB layer. It adds a name and a description to DTDBBaseObject, both
 * defaulting to empty strings. Name wraps the name field, and DBID exposes the numeric ID as a
 * string. DTDBIndustry and DTDBSector reuse it without adding members.
 */
using System.Data.SqlTypes;

using System.Net.Sockets;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.DB
{
    #region By System Administrator
    #region Base
    public class DTDBObject : DTDBBaseObject
    {
        public string Name { get => name; set => name = value; } //DT_API
        #region Serialization
        public string name = "";
        public string description = "";
        #endregion Serialization
        #region Constructors
        public DTDBObject() { }            
        public DTDBObject(int i, string n)
        {
            ID = i; name = n;
        }
        #endregion Constructors
        #region Public Methods
        public override string ToString()
        {
            return name;
        }
        #endregion Public Methods
        #region Public Properties
        public string DBID
        {
            set
            {
                // The string is converted with DSConvert.ToInt64(value, 0). The getter formats ID
                // as decimal text, so an ID of 42 reads back as "42".
                ID = DSConvert.ToInt64(value, 0);
            }
            get
            {
                return this.ID.ToString() ?? "";
            }
        }
        #endregion		
    }
    #endregion Base    

    #region Industry
    public class DTDBIndustry : DTDBObject
    {

    }
    #endregion Unit type        

    #region Sector
    public class DTDBSector : DTDBObject
    {

    }
    #endregion Unit subtype
    #endregion system
}
