/*
 * Holds one organization record: type, status, user ids, codes, scope, size and profile fields, an
 * address, and lists of departments, positions, patients and sessions. Industry and sector links
 * are kept as DTDBObject references and exposed as numeric ids through the industry and sector
 * properties, which return 0 when nothing is attached. ToString returns the inherited Name.
 */
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.DB
{
    #region By User (Technician)
    #region Organization    
    public class DTDBOrganization : DTDBObject
    {
        #region Serialization
        public DTDBOrganization() { }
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
        public string scope; //DT_API
        public DTDBObject industry_obj = null;        
        public DTDBObject sector_obj = null;        
        public string description1 = ""; //DT_API

        public int nb_employees; //DT_API
        public int age; //DT_API
        public int nonprofit; //DT_API
        public string logo; //DT_API

        public DSArrayList<DTDBDepartment> department_list = null; //DT_API
        public DSArrayList<DTDBPosition> position_list = null; //DT_API
        public DSArrayList<DTDBPatient> patient_list = null; //DT_API
        public DSArrayList<DTDBSession> session_list = null; //DT_API

        public DTDBAddress address_obj = new DTDBAddress(); //DT_API
        #endregion Variables
        #region Constructors        
        /// <summary>
        /// Sets ID and name through the DTDBObject constructor.
        /// </summary>
        public DTDBOrganization(int i, string n) : base (i,n) { }
        #endregion Constructors
        #region Public Methods

        public override string ToString()
        {
            return Name;
        }



        #endregion Public Methods
        #region Public Properties		
        public long industry
        {
            set
            {
                // Assigning 0 with no industry attached is ignored. Any other value creates a new
                // DTDBSession instance in industry_obj to carry the id, and an existing object
                // just has its id replaced.
                if (this.industry_obj == null && value == 0) return;

                if (this.industry_obj == null) this.industry_obj = new DTDBSession();
                this.industry_obj.id = value;
            }
            get
            {
                if (industry_obj == null) return 0;
                return industry_obj.id;
            }
        }

        public long sector
        {
            set
            {
                // Follows the same rule as industry: 0 with nothing attached is a no-op, otherwise
                // sector_obj gets or keeps an object whose id is set.
                if (this.sector_obj == null && value == 0) return;

                if (this.sector_obj == null) this.sector_obj = new DTDBSession();
                this.sector_obj.id = value;
            }
            get
            {
                if (sector_obj == null) return 0;
                return sector_obj.id;
            }
        }

        #endregion Public Properties		
    }
    #endregion		
    #endregion By User (Technician)
}
