/*
 * Holds one department record: type, status, user ids, creation date and codes, plus linked
 * patient and session lists, an address and the owning organization. The organization link is
 * exposed as a numeric id through dt_organization, which creates a stub organization only when a
 * nonzero id is assigned. ToString returns the inherited Name.
 */
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.DB
{
    #region By User (Technician)
    #region Organization    
    public class DTDBDepartment : DTDBObject
    {
        #region Serialization
        public DTDBDepartment() { }
        #endregion Serialization
        #region Variables
        public int type;
        public int status;
        public long cuser;
        public long duser;
        public long user;
        public DSDateTime cdate;
        public string code;
        public string code1;
        
        public string description1 = ""; //DT_API

        public int nb_employees; //DT_API

        public DSArrayList<DTDBPatient> patient_list = null; //DT_API
        public DSArrayList<DTDBSession> session_list = null; //DT_API

        public DTDBAddress address_obj = new DTDBAddress(); //DT_API
        public DTDBOrganization organization_obj = null; //DT_API
        #endregion Variables
        #region Constructors        
        /// <summary>
        /// Passes the id and name to the DTDBObject constructor, which sets ID and name.
        /// </summary>
        public DTDBDepartment(int i, string n) : base(i, n) { }
        #endregion Constructors
        #region Public Methods
      
        public override string ToString()
        {
            return Name;
        }
        #endregion Public Methods
        #region Public Properties		
      
        public long dt_organization
        {
            set
            {
                // Assigning 0 with no organization attached is ignored, so a zero id never creates
                // an empty stub. Once an organization exists, 0 is written into its id instead.
                if (organization_obj == null && value == 0) return;

                if (organization_obj == null) organization_obj = new DTDBOrganization();
                organization_obj.id = value;
            }
            get
            {
                if (organization_obj == null) return 0;
                return organization_obj.id;
            }
        }
        #endregion Public Properties		
    }

    #endregion organization		
    #endregion By User (Technician)
}
