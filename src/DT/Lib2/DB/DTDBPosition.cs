namespace GALRALIX.DT.Lib2.DB
{
    #region By User (Technician)
    #region Patient
    /// <summary>
    /// Job position of a patient, defined per organization (x_position).
    /// </summary>
    public class DTDBPosition : DTDBObject
    {
        public string code = "";
        public DTDBOrganization organization_obj = null;

        public DTDBPosition() { }
    }

    /// <summary>
    /// Adviser (doctor, coach) of a patient, defined per organization (x_adviser).
    /// </summary>
    public class DTDBAdviser : DTDBObject
    {
        public string code = "";
        public DTDBOrganization organization_obj = null;

        public DTDBAdviser() { }
    }

    /// <summary>
    /// Profession of a patient (x_profession).
    /// </summary>
    public class DTDBProfession : DTDBObject
    {
        public string code = "";

        public DTDBProfession() { }
    }

    /// <summary>
    /// Test of a session's test list.
    /// </summary>
    public class DTDBTest : DTDBObject
    {
        public string code = "";
        public int type;
        public int status;

        public DTDBTest() { }
    }
    #endregion Patient
    #endregion By User (Technician)
}
