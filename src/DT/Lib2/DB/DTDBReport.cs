/*
 * Holds one report record with links to its department, measurement, organization, patient and
 * session, plus text, date and user fields. Each link is a nullable object, and the id properties
 * read it as 0 when unlinked and create the object on the first non-zero write. ToString labels
 * the report by its code.
 */
namespace GALRALIX.DT.Lib2.DB
{
    using GALRALIX.Lib.Utils;


    /// <summary> This class implements an interface to a database table used to store report
	/// parameters.</summary>
    public class DTDBReport : DTDBObject
    {
        /// <summary>
        /// Nullable links read and written through the id properties below; nothing in this class
        /// fills their names.
        /// </summary>
        public DTDBDepartment? department_obj;

        public DTDBMeasurement? measurement_obj;

        public DTDBOrganization? organization_obj;

        public DTDBPatient? patient_obj;

        public DTDBSession? session_obj;

        public string comment = "";

        public int language;

        public DSDateTime? cdate;

        public DSDateTime? edate;

        public DSDateTime? sdate;

        public string? code;

        /// <summary>
        /// data, note and url start as empty strings but are nullable, so assigned values may be
        /// null.
        /// </summary>
        public string? data = "";

        public string? note = "";

        public string params1 = "";

        public string? type_name;

        public string? url = "";

        public long cuser;

        public long duser;

        public long user;

        public int status;

        public int type;

        public DTDBReport()
        {
        }

        /// <summary>
        /// Shows the text returned by GetText for "Result" followed by the code in parentheses; a
        /// null code leaves empty parentheses.
        /// </summary>
        public override string ToString()
        {
            return this.GetText("Result") + " (" + this.code + ")";
        }

        /// <summary>
        /// Reads 0 with no organization; a 0 write is ignored until an organization exists, and a
        /// non-zero write creates one holding only the id.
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
        /// Session id, following the same rules; a new DTDBSession built here has no code, so its
        /// ToString shows an empty code.
        /// </summary>
        public long dt_session
        {
            get
            {
                if (this.session_obj == null)
                {
                    return 0L;
                }

                return this.session_obj.id;
            }
            set
            {
                if (this.session_obj == null && value == 0L)
                {
                    return;
                }

                if (this.session_obj == null)
                {
                    this.session_obj = new DTDBSession();
                }

                this.session_obj.id = value;
            }
        }

        /// <summary>
        /// A patient created here comes from the parameterless DTDBPatient constructor, so it
        /// starts with type 2 and only this id.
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

        /// <summary>
        /// Measurement id, following the same read-0 and create-on-non-zero-write rules as the
        /// other links.
        /// </summary>
        public long measurement
        {
            get
            {
                if (this.measurement_obj == null)
                {
                    return 0L;
                }

                return this.measurement_obj.id;
            }
            set
            {
                if (this.measurement_obj == null && value == 0L)
                {
                    return;
                }

                if (this.measurement_obj == null)
                {
                    this.measurement_obj = new DTDBMeasurement();
                }

                this.measurement_obj.id = value;
            }
        }
    }
}
