/*
 * Holds one session record with links to a department, organization and patient, optional lists of
 * patients and tests, and code, user and status fields. The id properties expose each link as a
 * long, reading 0 when nothing is linked and creating the linked object on the first non-zero
 * write. ToString prefers the name and falls back to a code label.
 */
namespace GALRALIX.DT.Lib2.DB
{
    using GALRALIX.Lib.Utils;

	/// <summary> This class implements an interface to a database table used to store session
	/// information. Session is connected with patient.</summary>
    public class DTDBSession : DTDBObject
    {
        public DTDBDepartment? department_obj;

        public DTDBOrganization? organization_obj;

        public DTDBPatient? patient_obj;

        /// <summary>
        /// Separate from patient_obj; the patient id property reads and writes only patient_obj,
        /// never this list.
        /// </summary>
        public DSArrayList<DTDBPatient>? patient_list;

        public string? code;

        public string? code1;

        /// <summary>
        /// Plain code strings kept next to the link objects; nothing in this class keeps them in
        /// step with patient_obj or user.
        /// </summary>
        public string patientCode = "";

        public string userCode = "";

        public DSDateTime? cdate;

        public DSArrayList<DTDBTest>? test_list;

        public long cuser;

        public long duser;

        public long user;

        public int status;

        public int type;

        public DTDBSession()
        {
        }

        /// <summary>
        /// An empty name gives the text returned by GetText for "Existing Session" with the code in
        /// parentheses; a null name is not equal to "" and is returned as null.
        /// </summary>
        public override string ToString()
        {
            if (this.name == "")
            {
                return this.GetText("Existing Session") + " (" + this.code + ")";
            }

            return this.name;
        }

        /// <summary>
        /// Reads 0 with no organization; writing 0 with none linked is ignored, and a non-zero
        /// write creates a DTDBOrganization holding just the id.
        /// </summary>
        public long dt_organization
        {
            get
            {
                if (this.organization_obj == null)
                {
                    return 0L;
                }

                return this.organization_obj.id;
            }
            set
            {
                if (this.organization_obj == null && value == 0L)
                {
                    return;
                }

                if (this.organization_obj == null)
                {
                    this.organization_obj = new DTDBOrganization();
                }

                this.organization_obj.id = value;
            }
        }

        /// <summary>
        /// Department id, following the same rules as dt_organization.
        /// </summary>
        public long dt_department
        {
            get
            {
                if (this.department_obj == null)
                {
                    return 0L;
                }

                return this.department_obj.id;
            }
            set
            {
                if (this.department_obj == null && value == 0L)
                {
                    return;
                }

                if (this.department_obj == null)
                {
                    this.department_obj = new DTDBDepartment();
                }

                this.department_obj.id = value;
            }
        }

        /// <summary>
        /// A patient created here comes from the parameterless DTDBPatient constructor, so it has
        /// type 2 and only this id.
        /// </summary>
        public long patient
        {
            get
            {
                if (this.patient_obj == null)
                {
                    return 0L;
                }

                return this.patient_obj.id;
            }
            set
            {
                if (this.patient_obj == null && value == 0L)
                {
                    return;
                }

                if (this.patient_obj == null)
                {
                    this.patient_obj = new DTDBPatient();
                }

                this.patient_obj.id = value;
            }
        }
    }
}
