/*
 * Represents a stored measurement: its patient, session, department, organization and report
 * links, test type, hardware ids, clinical text fields, signature data and result comments. DoCopy
 * fills the record from a DTMeasurementInfo and DoCopyTo writes it back out, so the two methods
 * form a round trip between the stored record and the info object. Dates pass through DTUtils
 * GetDate with the record's DateTimeMode, and DoCopyTo hands out an already converted date marked
 * with mode 1. Session and patient links are also exposed as plain ids that lazily create stub
 * objects.
 */
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Tools;
using GALRALIX.Lib.Media;
using GALRALIX.Lib.Utils;
using System;
using System.Linq;

namespace GALRALIX.DT.Lib2.DB
{
    #region By User (Technician)
    #region Organization
    #region Session
    public class DTDBMeasurement : DTDBObject, IDTMeasurement
    {
        #region Serialization
        public DTDBMeasurement() { }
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

        // Convert to string sent via WCF
        public string ucode = ""; //DT_API
        public string rcode = ""; //DT_API
        public string ccode = ""; //DT_API         

        public DSDateTime resdate;
        public DSDateTime date;
        public DSDateTime date_client;
        public string data;
        public DTTestType test;
        public int test1;
        public int test2;
        public int hw;
        public int hw1;
        public long cat;
        public DSDateTime reviewed_date;
        public DSDateTime send_date;

        public string whenisdone; //DT_API
        public string patientcondition; //DT_API
        public string patientcondition1; //DT_API
        public string doctorcomments; //DT_API
        
        public int reporting_type = 1; // (CDouble.REPORTING_ALL), 0-free, 1- all, 2-only download time

        public string options; //DT_API
        public string testprocedure; //DT_API
        public string systeminfo; //DT_API
        public string medicaments; //DT_API
        public string symptoms; //DT_API

        public string collectoptions;
        public string hwoptions;
        public string collectdata;

        public string summary; //DT_API

        public string comment1 = ""; //DT_API
        public string comment2 = ""; //DT_API
        public string comment3 = ""; //DT_API
        public string comment4 = ""; //DT_API
        public string comment5 = ""; //DT_API

        /// <summary>
        /// Starts at 1, the same value DoCopyTo stamps on its output after converting the date.
        /// DateTimeMode reads and writes this field.
        /// </summary>
        public int datetime_mode = 1; //DT_API

        /// <summary>
        /// Starts at -1 and is replaced only by DoCopy, so DoCopyTo passes -1 on for a record that
        /// was never filled.
        /// </summary>
        public double duration = -1;
        public string hw_name;
        public string hw_sn;
        public string sw_sn;

        public string report_file_bmf; // PDF Report file can include multiple pages and be in temp directory on the graph server. If it is completed, then it could be copied to this field. Repeated request for report would download the file from this field.
        public string report_file_video;

        public DSDateTime signature_date;
        public long signature_user;
        public string signature;
        public string signature_name;
        public string outputSystemInfo, outputDoctorComment, outputMedicaments, outputSymptoms, outputCollectedData, outputSummary, outputOptions, outputCollectOptions, outputHwOptions;

        public DTDBPatient patient_obj = null;        
        public DTDBSession session_obj = null;
        public DTDBDepartment department_obj = null;
        public DTDBOrganization organization_obj = null;

        public DTDBReport report_obj = null;
        #endregion Variables				

        /// <summary>
        /// Copies the incoming info onto this record, and a null argument leaves the record
        /// untouched. Most fields are taken as they are, including nulls, so missing values in the
        /// source overwrite existing ones.
        /// </summary>
        public void DoCopy(DTMeasurementInfo infoFrom)
        {
            if (infoFrom == null) return;

            // Only a non-empty measurement_code replaces ID; a null or empty code keeps the
            // current ID.
            if (infoFrom.measurement_code != null && infoFrom.measurement_code.CompareTo("") != 0)
                ID = DSConvert.ToInt(infoFrom.measurement_code, 0);
            hw = (int)infoFrom.hw;
            hw1 = infoFrom.hw1;

            whenisdone = infoFrom.whenisdone;
            patientcondition = infoFrom.patientcondition;
            patientcondition1 = infoFrom.patientcondition1;
            summary = infoFrom.summary;
            doctorcomments = infoFrom.doctorcomments;
            testprocedure = infoFrom.testprocedure;
            options = infoFrom.options;
            systeminfo = infoFrom.systeminfo;
            medicaments = infoFrom.medicaments;
            symptoms = infoFrom.symptoms;
            collectoptions = infoFrom.collectoptions;
            hwoptions = infoFrom.hwoptions;
            collectdata = infoFrom.collectdata;
            hw_name = infoFrom.hw_name;
            hw_sn = infoFrom.hw_sn;
            sw_sn = infoFrom.sw_sn;

            signature = infoFrom.signature;
            signature_date = infoFrom.signature_date;
            reviewed_date = infoFrom.reviewed_date;
            send_date = infoFrom.send_date;
            //Recording date is always in server timezone
            date_client = DTUtils.G(MivoNexContext.G()).GetDate(date, DateTimeMode);

            // date_client is computed just above from this record's own date field with the
            // DateTimeMode held before the copy, since the incoming mode is assigned only on the
            // next line. The incoming date goes to ResDate instead.
            ResDate = infoFrom.date;
            DateTimeMode = infoFrom.DateTimeMode;
            duration = infoFrom.duration;
            // Test, Test1 and Test2 are properties over test, test1 and test2, so these
            // assignments set the same fields that DoCopyTo later reads.
            Test = infoFrom.test;
            Test1 = infoFrom.test1;
            Test2 = infoFrom.test2;
            comment1 = infoFrom.resultcomment1;
            comment2 = infoFrom.resultcomment2;
            comment3 = infoFrom.resultcomment3;
            comment4 = infoFrom.resultcomment4;
            comment5 = infoFrom.resultcomment5;
            reporting_type = infoFrom.reporting_type;
        }

        /// <summary>
        /// Fills the given info object from this record and returns it, or returns null when none
        /// is given. It stores a back reference to this record in measurement_obj, turns ID into
        /// the DBID string, and copies code into fileName, with a null code becoming an empty
        /// string.
        /// </summary>
        public DTMeasurementInfo DoCopyTo(DTMeasurementInfo infoTo)
        {            
            if (infoTo == null) return null;
            infoTo.measurement_obj = this;
            infoTo.DBID = this.ID.ToString() ?? "";
            infoTo.fileName = this.code ?? "";
            // The stored integer is cast back to DTHWType, the reverse of the int cast in DoCopy.
            infoTo.hw = (DTHWType)hw;
            infoTo.hw1 = hw1;

            infoTo.whenisdone = whenisdone;
            infoTo.patientcondition = patientcondition;
            infoTo.patientcondition1 = patientcondition1;
            infoTo.summary = summary;
            infoTo.doctorcomments = doctorcomments;
            infoTo.testprocedure = testprocedure;
            infoTo.options = options;
            infoTo.systeminfo = systeminfo;
            infoTo.medicaments = medicaments;
            infoTo.symptoms = symptoms;
            infoTo.collectoptions = collectoptions;
            infoTo.hwoptions = hwoptions;
            infoTo.collectdata = collectdata;
            infoTo.hw_name = hw_name;
            infoTo.hw_sn = hw_sn;
            infoTo.sw_sn = sw_sn;

            infoTo.signature = signature;
            infoTo.signature_date = signature_date;
            infoTo.reviewed_date = reviewed_date;
            infoTo.send_date = send_date;

            infoTo.resultcomment1 = comment1;
            infoTo.resultcomment2 = comment2;
            infoTo.resultcomment3 = comment3;
            infoTo.resultcomment4 = comment4;
            infoTo.resultcomment5 = comment5;
            infoTo.reporting_type = reporting_type;

            // This date is always in the server time zone. All mehtods producing or updating this can take a datetime_mode type
            // Here timestamp is returned in this mode for result object.
            infoTo.date = DTUtils.G(MivoNexContext.G()).GetDate(ResDate, DateTimeMode);
            // Now this timestamp is instantiated
            infoTo.DateTimeMode = 1;

            infoTo.duration = duration;
            infoTo.test = Test;
            infoTo.test1 = Test1;
            infoTo.test2 = Test2;

            return infoTo;
        }

        #region Public Methods		
        /// <summary>
        /// TestType, Test and the test field all read and write the same value, so any of them can
        /// be used.
        /// </summary>
        public DTTestType TestType { get => this.Test; set => this.Test = value; } //DT_API

        public int DateTimeMode { get => this.datetime_mode; set => this.datetime_mode = value; }
        /// <summary>
        /// ResDate is the accessor that DoCopy and DoCopyTo use for resdate.
        /// </summary>
        public DSDateTime ResDate
        {
            get
            {
                return this.resdate;
            }
            set
            {
                this.resdate = value;
            }
        }

        public DTTestType Test
        {
            get => this.test;
            set => this.test = value;
        }

        public int Test1
        {
            get => this.test1;
            set => this.test1 = value;
        }

        public int Test2
        {
            get => this.test2;
            set => this.test2 = value;
        }

        /// <summary>
        /// Builds text of the form GetText label followed by the code in parentheses. A null code
        /// gives empty parentheses, because string concatenation treats null as "".
        /// </summary>
        public override string ToString()
        {
            return this.GetText("Measurement") + " (" + this.code + ")";
        }

        #endregion Public Methods		

        #region Public Properties		
        /// <summary>
        /// Exposes the session link as an id. The getter returns 0 when no session is attached.
        /// </summary>
        public long dt_session
        {
            get
            {
                if (this.session_obj != null)
                {
                    return this.session_obj.id;
                }
                else return 0;
            }
            set
            {
                // Setting 0 without an attached session is ignored, so no empty stub is created. A
                // nonzero value creates a DTDBSession holding only the id, and an existing session
                // just gets its id overwritten, even with 0.
                if (this.session_obj == null && value == 0) return;

                if (this.session_obj == null) this.session_obj = new DTDBSession();
                this.session_obj.id = value;
            }
        }

        /// <summary>
        /// Uses the same id pattern as dt_session, applied to patient_obj with DTDBPatient stubs.
        /// </summary>
        public long patient
        {
            get
            {
                if (this.patient_obj != null)
                {
                    return this.patient_obj.id;
                }
                else return 0;
            }
            set
            {
                if (this.patient_obj == null && value == 0) return;

                if (this.patient_obj == null) this.patient_obj = new DTDBPatient();
                this.patient_obj.id = value;
            }
        }

        #endregion Public Properties		
    }
    #endregion Measurement
    #endregion organization
    #endregion By User (Technician)
}
