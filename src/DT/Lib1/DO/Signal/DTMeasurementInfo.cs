/*
 * Holds the descriptive record of one measurement as public fields: test identifiers, device data,
 * clinical texts and timestamps. DoCopy moves values field by field from another instance. The
 * identity and timing fields are copied only when asked for and when the source has a date. ToXML
 * turns the record into a <measurement_info> fragment that always carries the test and timing
 * values and adds the other values only when they are set. AsMeasurementInfo turns an
 * IDTMeasurement of either known concrete type into this class.
 */
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.Lib.BTService;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.XDataModel;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// Implements IDTMeasurement, and the fields are public so callers read and write them
    /// directly. Some fields are used by DoCopy only, or by ToXML only, so check both methods
    /// before you add a field.
    /// </summary>
    public class DTMeasurementInfo : IDTMeasurement
    {
        #region "Vars"

        /// <summary>
        /// DoCopy copies this only in its copy_date branch, and ToXML does not write it.
        /// </summary>
        public string fileName = "";

        /// <summary>
        /// ToXML writes this as its integer value.
        /// </summary>
        public DTTestType test;
        public int test1;
        public int test2;
        public int type;
        /// <summary>
        /// Neither DoCopy nor ToXML reads status.
        /// </summary>
        public int status;

        public string sessioncode = "";
        /// <summary>
        /// Backing store of DBID. ToXML writes it under the tag &lt;measurementcode&gt;.
        /// </summary>
        public string measurement_code = "";
        public string systeminfo = "";
        public DTHWType hw;
        public int hw1;
        /// <summary>
        /// DoCopy copies this only in its copy_date branch, as a reference.
        /// </summary>
        public object measurement_obj;
        public long devicecode;
        public bool IsNew;
        /// <summary>
        /// DoCopy copies r, o and o1, but not k or k1. ToXML writes none of these five.
        /// </summary>
        public int r;
        public object o;
        public object o1;
        public object k;
        public object k1;
        public string collectoptions = "";
        public string hwoptions = "";
        public string collectdata = "";
        public string testprocedure = "";
        public string options = "";
        public string hw_sn = "";
        public string sw_sn = "";
        public string hw_name = "";
        /// <summary>
        /// Starts as a new DSDateTime, so a fresh instance passes the date != null test in DoCopy
        /// and writes a value in ToXML.
        /// </summary>
        public DSDateTime date = new DSDateTime();
        public int datetime_mode = 1;// -1(Local), 0(UTC), 1(NTP)
        /// <summary>
        /// -1 is the unset value. ToXML always writes duration, so an unset record shows
        /// &lt;duration&gt;-1&lt;/duration&gt;.
        /// </summary>
        public double duration = -1;
        public string whenisdone = "";
        public string patientcondition = "";
        public string patientcondition1 = "";        
        /// <summary>
        /// This field, send_date, signature and signature_date are copied by DoCopy but are not
        /// written by ToXML.
        /// </summary>
        public DSDateTime reviewed_date;
        public DSDateTime send_date;
        public string signature;
        public DSDateTime signature_date;
        /// <summary>
        /// DoCopy copies summary and testprocedure, but ToXML writes neither.
        /// </summary>
        public string summary = "";
        public string doctorcomments = "";
        public string symptoms = "";
        public string medicaments = "";
        public string resultcomment1 = "";
        public string resultcomment2 = "";
        public string resultcomment3 = "";
        public string resultcomment4 = "";
        public string resultcomment5 = "";
        /// <summary>
        /// ToXML writes this only when it is above zero, so 0 or a negative value leaves the
        /// element out.
        /// </summary>
        public int reporting_type = 1;
        public string other1 = "";
        public string other2 = "";
        public string other3 = "";
        public string other4 = "";
        public string param = "";
        public string param1 = "";
        /// <summary>
        /// Server record id and the server's processed copies of the texts, as DTDBDataAccess.AddMeasurement writes them back.
        /// </summary>
        public long id;
        /// <summary>
        /// Neither DoCopy nor ToXML touches these fields.
        /// </summary>
        public string outputSystemInfo, outputDoctorComment, outputMedicaments, outputSymptoms, outputCollectedData, outputSummary, outputOptions, outputCollectOptions, outputHwOptions;

        #endregion

        #region "Props"

        /// <summary>
        /// Alias of measurement_code: setting either one changes what the other returns.
        /// </summary>
        public string DBID
        {
            get
            {
                return measurement_code;
            }
            set
            {
                measurement_code = value;
            }
        }

        public int DateTimeMode
        {
            get
            {
                return datetime_mode;
            }
            set
            {
                datetime_mode = value;
            }
        }


        #endregion

        #region "New IF"

        /// <summary>
        /// Maps the interface names onto the public fields, so writes through these properties and
        /// through the fields are the same.
        /// </summary>
        public GALRALIX.Lib.Utils.DSDateTime ResDate { get => date;  set => date = value; }
        public DTTestType TestType { get => test;  set => test = value; }
        public int Test1 { get => test1;  set => test1 = value; }
        public int Test2 { get => test2;  set => test2 = value; }

        #endregion

        #region "Methods"

        /// <summary>
        /// Shallow copy: reference-type values such as o, measurement_obj and date end up shared
        /// with infoFrom. It returns at once when infoFrom is this instance or null.
        /// </summary>
        public void DoCopy(DTMeasurementInfo infoFrom, bool copy_date)
        {
            if (infoFrom == this)
                return;
            if (infoFrom == null)
                return;

            this.resultcomment1 = infoFrom.resultcomment1;
            this.resultcomment2 = infoFrom.resultcomment2;
            this.resultcomment3 = infoFrom.resultcomment3;
            this.resultcomment4 = infoFrom.resultcomment4;
            this.resultcomment5 = infoFrom.resultcomment5;
            this.reporting_type = infoFrom.reporting_type;
            this.o = infoFrom.o;
            this.o1 = infoFrom.o1;
            this.other1 = infoFrom.other1;
            this.other2 = infoFrom.other2;
            this.other3 = infoFrom.other3;
            this.other4 = infoFrom.other4;
            this.r = infoFrom.r;
            this.devicecode = infoFrom.devicecode;
            this.test = infoFrom.test;
            this.test1 = infoFrom.test1;
            this.test2 = infoFrom.test2;
            this.type = infoFrom.type;
            this.hw = infoFrom.hw;
            this.hw1 = infoFrom.hw1;

            this.whenisdone = infoFrom.whenisdone;
            this.patientcondition = infoFrom.patientcondition;
            this.patientcondition1 = infoFrom.patientcondition1;
            this.collectoptions = infoFrom.collectoptions;
            this.hwoptions = infoFrom.hwoptions;
            this.collectdata = infoFrom.collectdata;
            this.param = infoFrom.param;
            this.param1 = infoFrom.param1;

            this.hw_sn = infoFrom.hw_sn;
            this.sw_sn = infoFrom.sw_sn;
            this.hw_name = infoFrom.hw_name;

            this.sessioncode = infoFrom.sessioncode;
            this.symptoms = infoFrom.symptoms;
            this.medicaments = infoFrom.medicaments;
            this.summary = infoFrom.summary;
            this.doctorcomments = infoFrom.doctorcomments;
            this.testprocedure = infoFrom.testprocedure;
            this.options = infoFrom.options;
            this.systeminfo = infoFrom.systeminfo;

            this.reviewed_date = infoFrom.reviewed_date;
            this.send_date = infoFrom.send_date;
            this.signature = infoFrom.signature;
            this.signature_date = infoFrom.signature_date;

            // Both operands are evaluated because this is a non-short-circuit &, but neither has
            // side effects. With copy_date false, or a null source date, this instance keeps its
            // own DBID, measurement_obj, fileName, date, datetime_mode and duration. Example:
            // copying a record whose code is "A" into one whose code is "B" with copy_date false
            // leaves the code "B".
            if (infoFrom.date != null & copy_date)
            {
                this.DBID = infoFrom.DBID;
                this.measurement_obj = infoFrom.measurement_obj;
                this.fileName = infoFrom.fileName;
                this.date = infoFrom.date;
                this.datetime_mode = infoFrom.datetime_mode;
                this.duration = infoFrom.duration;
            }
        }



        /// <summary>
        /// Builds one &lt;measurement_info&gt; element that ends with a newline. Text values are
        /// XML-escaped, so text containing &lt; or &amp; keeps the fragment well formed.
        /// </summary>
        public string ToXML()
        {
            // Tags are written in a fixed order, so readers that depend on the position of an
            // element will see the same sequence each time.
            DSStringBuilder sbuilder = "";
            var infoFrom = this;

            sbuilder += "<measurement_info>";
            // The test, test1, test2 and type elements are always present, and test is cast to
            // int.
            sbuilder += "<test>" + ((int)infoFrom.test) + "</test>" + "<test1>" + infoFrom.test1 + "</test1>" + "<test2>" + infoFrom.test2 + "</test2>" + "<type>" + infoFrom.type + "</type>";
            // Date, datetime_mode and duration are always written and are not passed through
            // XmlText.
            sbuilder += "<date>" + infoFrom.date + "</date>" + "<datetime_mode>" + infoFrom.datetime_mode + "</datetime_mode>" + "<duration>" + infoFrom.duration + "</duration>";

            // The ?. followed by == true counts a null value the same as an empty one, so the
            // element is skipped.
            if (infoFrom.DBID?.IsNotEmpty() == true)
                sbuilder += "<measurementcode>" + DTPatientInfo.XmlText(infoFrom.DBID) + "</measurementcode>";

            if (infoFrom.param?.IsNotEmpty() == true)
                sbuilder += "<param>" + DTPatientInfo.XmlText(infoFrom.param) + "</param>";
            if (infoFrom.hw_sn?.IsNotEmpty() == true)
                sbuilder += "<hw_sn>" + DTPatientInfo.XmlText(infoFrom.hw_sn) + "</hw_sn>";
            if (infoFrom.sw_sn?.IsNotEmpty() == true)
                sbuilder += "<sw_sn>" + DTPatientInfo.XmlText(infoFrom.sw_sn) + "</sw_sn>";
            // Only an hw value above zero is written. The same rule applies to hw1 below.
            if (infoFrom.hw > 0)
                sbuilder += "<hw>" + ((int)infoFrom.hw) + "</hw>";
            if (infoFrom.hw1 > 0)
                sbuilder += "<hw1>" + infoFrom.hw1 + "</hw1>";
            if (infoFrom.hw_name?.IsNotEmpty() == true)
                sbuilder += "<hw_name>" + DTPatientInfo.XmlText(infoFrom.hw_name) + "</hw_name>"; 

            if (infoFrom.reporting_type > 0)
                sbuilder += "<reporting_type>" + infoFrom.reporting_type + "</reporting_type>";
            if (infoFrom.resultcomment1?.IsNotEmpty() == true)
                sbuilder += "<resultcomment1>" + DTPatientInfo.XmlText(infoFrom.resultcomment1) + "</resultcomment1>";
            if (infoFrom.resultcomment2?.IsNotEmpty() == true)
                sbuilder += "<resultcomment2>" + DTPatientInfo.XmlText(infoFrom.resultcomment2) + "</resultcomment2>";
            if (infoFrom.resultcomment3?.IsNotEmpty() == true)
                sbuilder += "<resultcomment3>" + DTPatientInfo.XmlText(infoFrom.resultcomment3) + "</resultcomment3>";
            if (infoFrom.resultcomment4?.IsNotEmpty() == true)
                sbuilder += "<resultcomment4>" + DTPatientInfo.XmlText(infoFrom.resultcomment4) + "</resultcomment4>";
            if (infoFrom.resultcomment5?.IsNotEmpty() == true)
                sbuilder += "<resultcomment5>" + DTPatientInfo.XmlText(infoFrom.resultcomment5) + "</resultcomment5>";

            if (infoFrom.whenisdone?.IsNotEmpty() == true)
                sbuilder += "<whenisdone>" + DTPatientInfo.XmlText(infoFrom.whenisdone) + "</whenisdone>";
            if (infoFrom.patientcondition?.IsNotEmpty() == true)
                sbuilder += "<patientcondition>" + DTPatientInfo.XmlText(infoFrom.patientcondition) + "</patientcondition>";
            if (infoFrom.patientcondition1?.IsNotEmpty() == true)
                sbuilder += "<patientcondition1>" + DTPatientInfo.XmlText(infoFrom.patientcondition1) + "</patientcondition1>";

            if (infoFrom.sessioncode?.IsNotEmpty() == true)
                sbuilder += "<sessioncode>" + DTPatientInfo.XmlText(infoFrom.sessioncode) + "</sessioncode>";
            if (infoFrom.param1?.IsNotEmpty() == true)
                sbuilder += "<param1>" + DTPatientInfo.XmlText(infoFrom.param1) + "</param1>";

            if (infoFrom.doctorcomments?.IsNotEmpty() == true)
                sbuilder += "<doctorcomments>" + DTPatientInfo.XmlText(infoFrom.doctorcomments) + "</doctorcomments>";

            if (infoFrom.collectoptions?.IsNotEmpty() == true)
                sbuilder += "<collectoptions>" + DTPatientInfo.XmlText(infoFrom.collectoptions) + "</collectoptions>";
            if (infoFrom.hwoptions?.IsNotEmpty() == true)
                sbuilder += "<hwoptions>" + DTPatientInfo.XmlText(infoFrom.hwoptions) + "</hwoptions>";

            if (infoFrom.options?.IsNotEmpty() == true)
                sbuilder += "<options>" + DTPatientInfo.XmlText(infoFrom.options) + "</options>";

            if (infoFrom.systeminfo?.IsNotEmpty() == true)
                sbuilder += "<systeminfo>" + DTPatientInfo.XmlText(infoFrom.systeminfo) + "</systeminfo>";
            if (infoFrom.collectdata?.IsNotEmpty() == true)
                sbuilder += "<collectdata>" + DTPatientInfo.XmlText(infoFrom.collectdata) + "</collectdata>";

            if (infoFrom.symptoms?.IsNotEmpty() == true)
                sbuilder += "<symptoms>" + DTPatientInfo.XmlText(infoFrom.symptoms) + "</symptoms>";
            if (infoFrom.medicaments?.IsNotEmpty() == true)
                sbuilder += "<medicaments>" + DTPatientInfo.XmlText(infoFrom.medicaments) + "</medicaments>";

            //other1 not used
            if (infoFrom.other2?.IsNotEmpty() == true)
                sbuilder += "<other2>" + DTPatientInfo.XmlText(infoFrom.other2) + "</other2>";
            if (infoFrom.other3?.IsNotEmpty() == true)
                sbuilder += "<other3>" + DTPatientInfo.XmlText(infoFrom.other3) + "</other3>";
            if (infoFrom.other4?.IsNotEmpty() == true)
                sbuilder += "<other4>" + DTPatientInfo.XmlText(infoFrom.other4) + "</other4>";

            // The trailing newline puts each fragment on its own line when several are joined.
            sbuilder += "</measurement_info>" + '\n';

            return sbuilder.ToString();
        }

        /// <summary>
        /// A DTMeasurementInfo is returned as the same object, not a copy, so changes made to the
        /// result reach the caller's object. A DTDBMeasurement is copied into a new instance
        /// through its DoCopyTo. Any other type, or null, gives null, because the is test fails on
        /// null.
        /// </summary>
        public static DTMeasurementInfo AsMeasurementInfo(IDTMeasurement measurement_obj)
        {
            if (measurement_obj is DTMeasurementInfo)
            {
                return (DTMeasurementInfo)measurement_obj;
            }
            else if (measurement_obj is GALRALIX.DT.Lib2.DB.DTDBMeasurement)
            {
                var obj = (GALRALIX.DT.Lib2.DB.DTDBMeasurement)measurement_obj;
                var measurement = obj.DoCopyTo(new DTMeasurementInfo());
                return measurement;
            }


            return null;
        }

        #endregion

    }
}
