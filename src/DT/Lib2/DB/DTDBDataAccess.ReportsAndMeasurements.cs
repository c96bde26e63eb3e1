/*
 * Fetches reports, report values and measurements from the server and maps the XML replies onto
 * DTDB objects, adds and processes measurements, and builds a complete DTMeasurement for viewing.
 * Each server call resets the shared errorString and error fields, then builds a query URL from
 * ServerUrl, a page name, the login string and its arguments. An empty reply sets error to 1;
 * otherwise checkForErrorByXML screens the reply before any parsing. List calls walk the reply
 * node by node using the xmlnode_position field. OpenMeasurement calls GetMeasurement, GetPatient
 * and GetSignals in that order, then builds the result from a stored signal file or from
 * per-signal channel lists.
 */
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;

namespace GALRALIX.DT.Lib2.DB
{
	public partial class DTDBDataAccess : DTObjectBase
	{
        #region DTDBDataAccess - Methods - Report

        /// <summary>
        /// Fetches one report by id, passing t and t1 through unchanged, and parses the first
        /// "report" element of the reply. Returns null with error set to 1 when the reply is empty,
        /// and returns null when checkForErrorByXML reports a problem.
        /// </summary>
        public async Task<DTDBReport> GetReport
			(
			int t,
			int t1,
			long id
			)
		{
			// Clearing both fields first means a caller that checks error after the await sees
			// only this call's outcome, not one left by an earlier call.
			errorString = "";
			error = 0;

			// Each argument is appended as its default string form. A null string adds nothing
			// after its "=", so the key is still sent with an empty value.
			string s = ServerUrl;
			s += "x_report.xml?";
			s += await GetLoginStrAsync();
			s += "&t=" + t;
			s += "&t1=" + t1;
			s += "&id=" + id;
			var r = await ReadURL(s);
			// A null or zero-length reply counts as a connection failure. It is not told apart
			// from a server that answered with an empty body.
			if (r == null || r.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			if (checkForErrorByXML(ref r) > 0)
				return null;

			// GetReportByXML returns null for an empty string, so a reply with no "report" element
			// yields null without any error being set.
			r = GetNode("report", ref r);
			return GetReportByXML(null, ref r);
		}


		/// <summary>
		/// Fetches a filtered list of reports. Every filter is always sent, so a zero id or a null
		/// order still appears in the URL, for example "&amp;order=" when order is left at its
		/// default.
		/// </summary>
		public async Task<DSArrayList<DTDBReport>> GetReports
			(
			int t,
			int t1,
			int type,
			int status,
			long dt_patient,
			long dt_session,
			long dt_measurement,

			long dt_organization,
			long dt_department,

			DSDateTime sdate,
			DSDateTime edate,

			int max_items,
			string order = null
			)
		{
			errorString = "";
			error = 0;

			string s = ServerUrl;
			s += "x_report_list.xml?";
			s += await GetLoginStrAsync();
			s += "&t=" + t;
			s += "&t1=" + t1;
			s += "&type=" + type;
			s += "&status=" + status;
			// The dates are written in whatever form DSDateTime's string conversion produces.
			s += "&sdate=" + sdate;
			s += "&edate=" + edate;
			s += "&dt_patient=" + dt_patient;
			s += "&dt_session=" + dt_session;
			s += "&dt_measurement=" + dt_measurement;

			s += "&dt_organization=" + dt_organization;
			s += "&dt_department=" + dt_department;

			s += "&max_items=" + max_items;
			s += "&order=" + order;

			var r = await ReadURL(s);
			if (r == null || r.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			if (checkForErrorByXML(ref r) > 0)
				return null;

            var list = new DSArrayList<DTDBReport>();
			string n;
			int i = 0;
			// GetNode returns "" once no node follows offset i. The empty node feeds
			// GetReportByXML, which returns null and adds nothing, and then the loop ends. An
			// empty response therefore gives an empty list, not null.
			do
			{
				n = GetNode("report", ref r, i);
				// The next search starts just past the node that was read, with xmlnode_position
				// taken as that node's start. For example, a node found at offset 120 with length
				// 80 moves the next search to offset 200. The ?? guard keeps a null node from
				// throwing here.
				i = xmlnode_position + (n ?? "").Length;
				var m = GetReportByXML(null, ref n);
				if (m != null)
					list.Add(m);
			} while (n != null && n.Length > 0);

			return list;
		}


		/// <summary>
		/// Fills item, or a new DTDBReport when item is null, from one report's XML. Empty or null
		/// input returns null even when an item was passed in. Numeric fields that are missing or
		/// unparsable fall back to 0 through the second argument of ToInt and ToInt64.
		/// </summary>
		public DTDBReport GetReportByXML
			(
			DTDBReport item,
			ref string xdata
			)
			{
			if (xdata == null || xdata.Length <= 0)
				return null;

			if (item == null)
				item = new DTDBReport();

			item.name = GetParam("name", ref xdata);
			item.id = ToInt64(GetParam("id", ref xdata), 0);
			item.code = GetParam("code", ref xdata);
			// The "type" element is read twice: its id attribute becomes the numeric type here,
			// and its text becomes type_name further down.
			item.type = ToInt(GetNodeParam("type", "id", ref xdata), 0);
			item.status = ToInt(GetNodeParam("status", "id", ref xdata), 0);

			item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata));
			item.user = ToInt64(GetNodeParam("user", "id", ref xdata), 0);
			item.cuser = ToInt64(GetNodeParam("cuser", "id", ref xdata), 0);

			item.type_name = GetNodeContent("type", ref xdata);
			item.sdate = GetDateTime(GetNodeContent("sdate", ref xdata));
			item.edate = GetDateTime(GetNodeContent("edate", ref xdata));
			item.language = ToInt(GetNodeParam("language", "id", ref xdata), 0);
			item.description = GetNodeContent("description", ref xdata);
			item.comment = GetNodeContent("comment", ref xdata);
			item.note = GetNodeContent("note", ref xdata);

			item.data = GetNodeContent("report_data", ref xdata);

			// Each linked object is a new stub that carries only id, name and code from the
			// matching element's attributes. It replaces whatever object the passed-in item held
			// before and is not merged with it.
			DTDBPatient patient = new DTDBPatient();
			patient.id = ToInt64(GetNodeParam("patient", "id", ref xdata), 0);
			patient.name = GetNodeParam("patient", "name", ref xdata);
			patient.code = GetNodeParam("patient", "code", ref xdata);
			item.patient_obj = patient;

			DTDBSession ss = new DTDBSession();
			ss.id = ToInt64(GetNodeParam("dt_session", "id", ref xdata), 0);
			ss.name = GetNodeParam("dt_session", "name", ref xdata);
			ss.code = GetNodeParam("dt_session", "code", ref xdata);
			item.session_obj = ss;

			DTDBOrganization dbo = new DTDBOrganization();
			dbo.id = ToInt64(GetNodeParam("organization", "id", ref xdata), 0);
			dbo.name = GetNodeParam("organization", "name", ref xdata);
			dbo.code = GetNodeParam("organization", "code", ref xdata);
			item.organization_obj = dbo;

			DTDBDepartment dd = new DTDBDepartment();
			dd.id = ToInt64(GetNodeParam("department", "id", ref xdata), 0);
			dd.name = GetNodeParam("department", "name", ref xdata);
			dd.code = GetNodeParam("department", "code", ref xdata);
			item.department_obj = dd;

			DTDBMeasurement dm = new DTDBMeasurement();
			dm.id = ToInt64(GetNodeParam("measurement", "id", ref xdata), 0);
			dm.name = GetNodeParam("measurement", "name", ref xdata);
			dm.code = GetNodeParam("measurement", "code", ref xdata);
			item.measurement_obj = dm;

			return item;
		}

		#endregion
		#region DTDBDataAccess - Methods - ReportValue

		/// <summary>
		/// Fetches the values of one report, such as table or axis cells selected by page, table,
		/// axis and val arguments. The reply is walked over "value" elements in the same way as
		/// GetReports.
		/// </summary>
		public async Task<DSArrayList<DTDBReportValue>> GetReportValues
			(
			int t,
			int t1,
			long dt_patient,
			long dt_organization,
			long dt_department,
			int groupby,
			DSDateTime sdate,
			DSDateTime edate,
			long dt_report,
			int type,
			int page,
			int table,
			int axis,
			int axis1,
			string val,
			string val1,
			string ritem,
			int test,
			string param
			)
		{
			errorString = "";
			error = 0;

			string s = ServerUrl;
			s += "x_report_value_list.xml?";
			s += await GetLoginStrAsync();
			s += "&t=" + t;
			s += "&t1=" + t1;
			s += "&sdate=" + sdate;
			s += "&edate=" + edate;
			s += "&dt_patient=" + dt_patient;
			s += "&dt_organization=" + dt_organization;
			s += "&dt_department=" + dt_department;
			s += "&dt_report=" + dt_report;
			s += "&type=" + type;
			s += "&page=" + page;
			s += "&table=" + table;
			s += "&groupby=" + groupby;
			s += "&axis=" + axis;
			s += "&axis1=" + axis1;
			// The string arguments go into the URL as they are; null sends an empty value.
			s += "&val=" + val;
			s += "&val1=" + val1;
			s += "&ritem=" + ritem;
			s += "&test=" + test;
			s += "&param=" + param;

			var r = await ReadURL(s);
			if (r == null || r.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			if (checkForErrorByXML(ref r) > 0)
				return null;

			var list = new DSArrayList<DTDBReportValue>();
			string n;
			int i = 0;
			do
			{
				// Reads values one at a time, moving past each node just read; an empty node ends
				// the loop and adds nothing.
				n = GetNode("value", ref r, i);
				i = xmlnode_position + (n ?? "").Length;
				var m = GetReportValueByXML(null, ref n);
				if (m != null)
					list.Add(m);
			} while (n != null && n.Length > 0);

			return list;
		}


		/// <summary>
		/// Maps one value element. The scalar fields come from GetParam, while vd, vt, vd1 and vt1
		/// come from child element text. The two doubles default to 0 when absent. name is always
		/// reset to an empty string.
		/// </summary>
		public DTDBReportValue GetReportValueByXML
			(
			DTDBReportValue item,
			ref string xdata
			)
		{
			if (xdata == null || xdata.Length <= 0)
				return null;

			if (item == null)
				item = new DTDBReportValue();

			item.name = "";
			item.id = ToInt64(GetParam("id", ref xdata), 0);
			item.val = GetParam("value", ref xdata);
			item.val1 = GetParam("value1", ref xdata);
			item.item = GetParam("item", ref xdata);
			item.axis = ToInt(GetParam("axis", ref xdata), 0);
			item.axis1 = ToInt(GetParam("axis1", ref xdata), 0);
			item.size = ToInt(GetParam("size", ref xdata), 0);
			item.size1 = ToInt(GetParam("size1", ref xdata), 0);
			item.size2 = ToInt(GetParam("size2", ref xdata), 0);
			item.type = ToInt(GetParam("type", ref xdata), 0);
			item.page = ToInt(GetParam("page", ref xdata), 0);
			item.table = ToInt(GetParam("table", ref xdata), 0);
			item.test = ToInt(GetParam("test", ref xdata), 0);

			item.vd = ToDouble(GetNodeContent("vd", ref xdata), 0);
			item.vt = GetNodeContent("vt", ref xdata);
			item.vd1 = ToDouble(GetNodeContent("vd1", ref xdata), 0);
			item.vt1 = GetNodeContent("vt1", ref xdata);

			return item;
		}

		#endregion 
		#region DTDBDataAccess - Methods - Measurements

		/// <summary>
		/// Fetches one measurement by id. OpenMeasurement calls it with t = 0 and t1 = 2. The reply
		/// is parsed the same way as in GetReport.
		/// </summary>
		public async Task<DTDBMeasurement> GetMeasurement
			(
			int t,
			int t1,
			long id
			)
		{
			errorString = "";
			error = 0;

			string s = ServerUrl;
			s += "x_measurement.xml?";
			s += await GetLoginStrAsync();
			s += "&t=" + t;
			s += "&t1=" + t1;
			s += "&id=" + id;
			var r = await ReadURL(s);
			if (r == null || r.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			if (checkForErrorByXML(ref r) > 0)
				return null;

			r = GetNode("measurement", ref r);
			return GetMeasurementByXML(null, ref r);
		}


		/// <summary>
		/// Fetches a filtered measurement list. search and order are sent as given, and a null
		/// sends an empty value. The reply is walked over "measurement" elements.
		/// </summary>
		public async Task<DSArrayList<DTDBMeasurement>> GetMeasurements
			(
			int t,
			int t1,
			int type,
			int status,
			long cat,
			long dt_patient,
			long dt_session,
			int test,
			int test1,

			long dt_organization,
			long dt_department,

			string search,

			DSDateTime sdate,
			DSDateTime edate,

			int max_items,
			string order = null
			)
		{
			errorString = "";
			error = 0;

			string s = ServerUrl;
			s += "x_measurement_list.xml?";
			s += await GetLoginStrAsync();
			s += "&t=" + t;
			s += "&t1=" + t1;
			s += "&type=" + type;
			s += "&status=" + status;
			s += "&cat=" + cat;
			s += "&dt_patient=" + dt_patient;
			s += "&dt_session=" + dt_session;
			s += "&test=" + test;
			s += "&test1=" + test1;

			s += "&dt_organization=" + dt_organization;
			s += "&dt_department=" + dt_department;

			s += "&search=" + search;

			s += "&sdate=" + sdate;
			s += "&edate=" + edate;

			s += "&max_items=" + max_items;
			s += "&order=" + order;

			var r = await ReadURL(s);
			if (r == null || r.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			if (checkForErrorByXML(ref r) > 0)
				return null;

			var list = new DSArrayList<DTDBMeasurement>();
			string n;
			int i = 0;
			do
			{
				n = GetNode("measurement", ref r, i);
				// As in the other list walks, i is an offset in the reply and an empty node ends the list.
				i = xmlnode_position + (n ?? "").Length;
				var m = GetMeasurementByXML(null, ref n);
				if (m != null)
					list.Add(m);
			} while (n != null && n.Length > 0);

			return list;
		}

		#endregion 
		#region DTDBDataAccess - Conversion - XML

		/// <summary>
		/// Fills item, or a new DTDBMeasurement, from one measurement's XML. Empty input returns
		/// null. A non-null result always carries new patient, session, organization, department
		/// and report stubs, so later code such as OpenMeasurement can read patient_obj without a
		/// null check.
		/// </summary>
		public DTDBMeasurement GetMeasurementByXML
			(
			DTDBMeasurement item,
			ref string xdata
			)
		{
			if (xdata == null || xdata.Length <= 0)
				return null;

			if (item == null)
				item = new DTDBMeasurement();

			item.name = GetParam("name", ref xdata);
			item.id = ToInt64(GetParam("id", ref xdata), 0);
			item.code = GetParam("code", ref xdata);
			item.type = ToInt(GetNodeParam("type", "id", ref xdata), 0);
			item.status = ToInt(GetNodeParam("status", "id", ref xdata), 0);

			item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata));
			item.user = ToInt64(GetNodeParam("user", "id", ref xdata), 0);
			item.cuser = ToInt64(GetNodeParam("cuser", "id", ref xdata), 0);
			item.duser = ToInt64(GetNodeParam("duser", "id", ref xdata), 0);

			item.description = GetNodeContent("description", ref xdata);
			item.code1 = GetNodeContent("code1", ref xdata);
			item.comment1 = GetNodeContent("comment1", ref xdata);
			item.comment2 = GetNodeContent("comment2", ref xdata);
			item.comment3 = GetNodeContent("comment3", ref xdata);
			item.comment4 = GetNodeContent("comment4", ref xdata);
			item.comment5 = GetNodeContent("comment5", ref xdata);
			item.rcode = GetNodeContent("rcode", ref xdata);
			item.ccode = GetNodeContent("ccode", ref xdata);
			item.ucode = GetNodeContent("ucode", ref xdata);
			item.date_client = GetDateTime(GetNodeContent("date_client", ref xdata));
			item.resdate = GetDateTime(GetNodeContent("resdate", ref xdata));
			item.date = GetDateTime(GetNodeContent("date", ref xdata));
			item.datetime_mode = ToInt(GetNodeContent("datetime_mode", ref xdata), 0);
			// Duration defaults to -1 rather than 0, so a missing or unparsable value stays
			// distinguishable from a real zero-length recording.
			item.duration = ToDouble(GetNodeContent("duration", ref xdata), -1);

			item.reviewed_date = GetDateTime(GetNodeContent("reviewed_date", ref xdata));
			item.send_date = GetDateTime(GetNodeContent("send_date", ref xdata));
			item.reporting_type = ToInt(GetNodeContent("reporting_type", ref xdata), 0);

			// The integer is cast straight to DTTestType. A C# enum cast does not check the value,
			// so a number with no matching member is kept as it is.
			item.test = (DTTestType)ToInt(GetNodeContent("test", ref xdata), 0);
			item.test1 = ToInt(GetNodeContent("test1", ref xdata), 0);
			item.test2 = ToInt(GetNodeContent("test2", ref xdata), 0);

			item.hw = ToInt(GetNodeContent("hw", ref xdata), 0);
			item.hw1 = ToInt(GetNodeContent("hw1", ref xdata), 0);
			item.cat = ToInt64(GetNodeContent("cat", ref xdata), 0);

			item.whenisdone = GetNodeContent("whenisdone", ref xdata);
			item.patientcondition = GetNodeContent("patientcondition", ref xdata);
			item.patientcondition1 = GetNodeContent("patientcondition1", ref xdata);
			item.systeminfo = GetNodeContent("systeminfo", ref xdata);

			item.doctorcomments = GetNodeContent("doctorcomments", ref xdata);
			item.testprocedure = GetNodeContent("testprocedure", ref xdata);
			item.options = GetNodeContent("options", ref xdata);
			item.medicaments = GetNodeContent("medicaments", ref xdata);
			item.symptoms = GetNodeContent("symptoms", ref xdata);
			item.collectdata = GetNodeContent("collectdata", ref xdata);
			item.summary = GetNodeContent("summary", ref xdata);

			item.collectoptions = GetNodeContent("collectoptions", ref xdata);
			item.hwoptions = GetNodeContent("hwoptions", ref xdata);

			item.hw_name = GetNodeContent("hw_name", ref xdata);
			item.hw_sn = GetNodeContent("hw_sn", ref xdata);
			item.sw_sn = GetNodeContent("sw_sn", ref xdata);

			item.report_file_bmf = GetNodeContent("report_file_bmf", ref xdata);
			item.report_file_video = GetNodeContent("report_file_video", ref xdata);

			item.signature = GetNodeContent("signature", ref xdata);
			item.signature_name = GetNodeContent("signature_name", ref xdata);
			item.signature_user = ToInt64(GetNodeContent("signature_user", ref xdata), 0);
			item.signature_date = GetDateTime(GetNodeContent("signature_date", ref xdata));

			DTDBPatient patient = new DTDBPatient();
			patient.id = ToInt64(GetNodeParam("patient", "id", ref xdata), 0);
			patient.name = GetNodeParam("patient", "name", ref xdata);
			patient.code = GetNodeParam("patient", "code", ref xdata);
			item.patient_obj = patient;

			DTDBSession ss = new DTDBSession();
			ss.id = ToInt64(GetNodeParam("dt_session", "id", ref xdata), 0);
			ss.name = GetNodeParam("dt_session", "name", ref xdata);
			ss.code = GetNodeParam("dt_session", "code", ref xdata);
			item.session_obj = ss;

			DTDBOrganization dbo = new DTDBOrganization();
			dbo.id = ToInt64(GetNodeParam("organization", "id", ref xdata), 0);
			dbo.name = GetNodeParam("organization", "name", ref xdata);
			dbo.code = GetNodeParam("organization", "code", ref xdata);
			item.organization_obj = dbo;

			DTDBDepartment dd = new DTDBDepartment();
			dd.id = ToInt64(GetNodeParam("department", "id", ref xdata), 0);
			dd.name = GetNodeParam("department", "name", ref xdata);
			dd.code = GetNodeParam("department", "code", ref xdata);
			item.department_obj = dd;

			// The report stub also takes a url attribute, unlike the other stubs, which take only
			// id, name and code.
			DTDBReport rep = new DTDBReport();
			rep.id = ToInt64(GetNodeParam("report", "id", ref xdata), 0);
			rep.name = GetNodeParam("report", "name", ref xdata);
			rep.code = GetNodeParam("report", "code", ref xdata);
			rep.url = GetNodeParam("report", "url", ref xdata);
			item.report_obj = rep;

			item.data = GetNodeContent("measurement_data", ref xdata);

			return item;
		}

		/// <summary>
		/// Uploads a DTDBMeasurement through M_AddAsync and copies the server's reply back onto the
		/// same object, which is then returned. A null measurement returns null before the error
		/// fields are reset.
		/// </summary>
		public async Task<DTDBMeasurement> AddMeasurement
			(
			DTDBMeasurement measurement,
			int status = 0,
			bool isUpload = false
			)
		{
			if (measurement == null)
				return null;

			if (measurement.patient == 0)
			{
				// A missing patient falls back to patient_obj's ID. With neither set, the call
				// returns null without contacting the server. The session follows the same rule.
				if (measurement.patient_obj == null)
					return null;

				measurement.patient = measurement.patient_obj.ID;
			}

            if (measurement.dt_session == 0)
            {
                if (measurement.session_obj == null)
                    return null;

                measurement.dt_session = measurement.session_obj.ID;
            }

            errorString = "";
            error = 0;

            // The status argument fills in only a zero status before upload. For example, a
            // measurement with status 5 is sent as 5 even when status is 0.
            if (measurement.status == 0)
            {
                measurement.status = status;
            }

            // Success is judged only by the error field, which was cleared just above, and not by
            // inspecting m.
            var m = await M_AddAsync(measurement, status, isUpload);

            if (error > 0)
            {
                // On failure the caller's object is left with status 12 and the method returns
                // null.
                measurement.status = 12;
                return null;
            }
            else
            {
                // After success the status argument overwrites the object's own status. In the
                // example above, the measurement sent with 5 ends with status 0.
                measurement.status = status;

                // The server-assigned id, code and result date are copied back, along with the
                // output fields returned by the add call.
                measurement.id = m.id;
                measurement.code = m.code;
                measurement.resdate = m.resdate;

                measurement.outputSystemInfo = m.outputSystemInfo;
                measurement.outputDoctorComment = m.outputDoctorComment;
                measurement.outputMedicaments = m.outputMedicaments;
                measurement.outputSymptoms = m.outputSymptoms;
                measurement.outputCollectedData = m.outputCollectedData;
                measurement.outputSummary = m.outputSummary;
                measurement.outputOptions = m.outputOptions;
                measurement.outputCollectOptions = m.outputCollectOptions;
                measurement.outputHwOptions = m.outputHwOptions;

                // The caller's payload fields are cleared after a successful upload, so they
                // cannot be read from this object afterwards.
                measurement.data = null;
                measurement.report_file_bmf = null;
                return measurement;
            }
        }

        /// <summary>
        /// Async method to add a measurement record
        /// </summary>
        public async Task<DTDBMeasurement> AddMeasurement
			(
			DTMeasurementInfo measurement,
			long patient_id,
			int status,
			string data,
			bool isUpload,

			string rcode,
			string ccode,
			string statdata
			)
		{
			// Uploads a DTMeasurementInfo for an explicit patient id, passing the raw data, codes
			// and statdata on to M_AddAsync. A null info or a zero patient id returns null without
			// contacting the server.
			if (measurement == null)
				return null;

			if (patient_id == 0)
				return null;

			errorString = "";
			error = 0;

			// As in the other overload, status only replaces a zero status before upload, and
			// after success it overwrites the status whatever it was. On failure the status is set
			// to 12.
			if (measurement.status == 0)
				measurement.status = status;

			var m = await M_AddAsync(measurement, status, patient_id, rcode, ccode, isUpload, statdata, data);

            if (error > 0)
			{
				measurement.status = 12;
				return null;
			}
			else
			{
				measurement.status = status;

                // The server's code and result date land in measurement_code and date, because
                // DTMeasurementInfo names these fields differently from DTDBMeasurement.
                measurement.id = m.id;
				measurement.measurement_code = m.code;
				measurement.date = m.resdate;

				measurement.outputSystemInfo = m.outputSystemInfo;
				measurement.outputDoctorComment = m.outputDoctorComment;
				measurement.outputMedicaments = m.outputMedicaments;
				measurement.outputSymptoms = m.outputSymptoms;
				measurement.outputCollectedData = m.outputCollectedData;
				measurement.outputSummary = m.outputSummary;
				measurement.outputOptions = m.outputOptions;
				measurement.outputCollectOptions = m.outputCollectOptions;
				measurement.outputHwOptions = m.outputHwOptions;

				// Unlike the other overload, this one returns the server's object m, not the
				// caller's, and clears the payload fields on m.
				m.data = null;
				m.report_file_bmf = null;
				return m;
			}
		}

		/// <summary>
		/// Asks the server to process a stored measurement; process_type defaults to 1. The reply
		/// is parsed into a measurement the same way as in GetMeasurement.
		/// </summary>
		public async Task<DTDBMeasurement> ProcessMeasurement
			(
			long id,
			int process_type = 1
			)
		{
			errorString = "";
			error = 0;

			string s = ServerUrl;
			s += "x_measurement_process.xml?";
			s += await GetLoginStrAsync();
			s += "&id=" + id;
			s += "&process_type=" + process_type;
			var r = await ReadURL(s);
			if (r == null || r.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			if (checkForErrorByXML(ref r) > 0)
				return null;

			r = GetNode("measurement", ref r);
			return GetMeasurementByXML(null, ref r);
		}

		#endregion
		#region DTDBDataAccess - Conversion - Doctorlib

		/// <summary>
		/// Loads a measurement with its full patient record and signals. When the record names a
		/// report file, the result comes from that file and an optional video file. Otherwise it is
		/// rebuilt from the server's signal and channel lists. Any failure sets error and returns
		/// null. doNotLoadData is passed on to OpenChannel and also suppresses event loading.
		/// </summary>
		public async Task<DTMeasurement> OpenMeasurement
			(
			long id,
			int status,
			int compress,
			bool doNotLoadData = false
			)
		{
			// These counters are reset to zero at the start of every open.
			STTotal = 0;
			STCurrent = 0;

			errorString = "";
			error = 0;

			var dbMeasurement = await GetMeasurement(0, 2, id);
            // The error field is checked first. A null result with no error still counts as a
            // connection failure.
            if (error > 0)
				return null;

			if (dbMeasurement == null)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			// patient_obj is never null here, because GetMeasurementByXML always creates it. Its
			// ID selects which full patient record to load.
			var dbPatient = await GetPatient(0, 2, dbMeasurement.patient_obj.ID);
            if (error > 0)
                return null;

            if (dbPatient == null)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			// The full patient replaces the id, name and code stub from the measurement XML.
			dbMeasurement.patient_obj = dbPatient;

			DTMeasurement measurement = null;

			// A requested status of 1 becomes 11 when the stored measurement has status 11. For
			// example, status 1 with a stored 11 makes GetSignals and GetChannels receive 11.
			if (status == 1 && dbMeasurement.status == 11)
				status = 11;

			// Signals are requested for this measurement id only. An empty or missing list ends
			// the call, because neither the file path nor the rebuild path can work without them.
			DSArrayList<DTDBSignal> dbSignals = await GetSignals(0, 2, 0, status, 0, 0, 0, id, "", "");
            if (error > 0)
                return null;

            if (dbSignals == null || dbSignals.Count <= 0)
			{
				errorString = "There is no any signal data in that result";
				error = 1;
				return null;
			}

            if (!string.IsNullOrEmpty(dbMeasurement.report_file_bmf))
			{
				// The main pass must run first. The video pass reads measurement, which only the
				// main pass sets.
				for (int ii = 0; ii < 2; ii++) // 0 - main signal; 1 - video signal
				{
					string bmf = dbMeasurement.report_file_bmf;
					if (ii == 1) // video
					{
                        bmf = dbMeasurement.report_file_video;
                        // With no video URL the video pass is skipped unless the test is EEG or
                        // NeuroReaction and VIDEO_SAVE_TYPE reads as 3. Its default is "3", so an
                        // unset property still leads to the local file lookup.
                        if (string.IsNullOrEmpty(bmf))
                            if (!(measurement?.test == DTTestType.EEG || measurement?.test == DTTestType.NeuroReaction)
                                || ToInt(GetPropString("REGKEY", "", "VIDEO_SAVE_TYPE", "3"), 0) != 3)
                                continue;
					}
					else // main signal
					{
                        bmf = dbMeasurement.report_file_bmf;
                        if (string.IsNullOrEmpty(bmf))
                            continue;
                    }

					try
					{
						byte[] bdata;
                        // A video pass with no URL reads "video_<ID>.bmv" from the measurements
                        // folder. A missing folder or file, or any exception while reading,
                        // quietly skips the video instead of failing the open. All other cases
                        // download from the URL.
                        if (ii == 1) // video
                            if (string.IsNullOrEmpty(bmf) && ToInt(GetPropString("REGKEY", "", "VIDEO_SAVE_TYPE", "3"), 0) == 3)
                            {
                                try
                                {
                                    var folder = await GetDTUtils().GetMeasurementsFolder();
                                    if (folder == null)
                                        continue;

                                    var testFile = await folder.GetFile("video_" + dbMeasurement.ID + ".bmv");
                                    if (testFile == null)
                                        continue;
								
                                    bdata = await DSStorageHelper.ReadAllBytesAsync(testFile);
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                            else
								bdata = await DSWeb.ReadURLDataAsync(bmf);
                        else
                            bdata = await DSWeb.ReadURLDataAsync(bmf);

                        // This check does not depend on the pass, so an empty video download also
                        // ends the whole call with null.
                        if (bdata == null || bdata.Length == 0)
						{
							errorString = "Internet Connection Error";
							error = 1;
							return null;
						}
						
						DTMeasurement bmeasurement = null;

						// A name containing ".dsf" past its first character goes through a
						// temporary "temp.dsf" file and the DSF reader; every other name is parsed
						// as BMF directly from the bytes. For example, "a.dsf" matches at index 1.
						if(bmf.IndexOf(".dsf") > 0)
						{
							var temp_dsf_file = await DSStorageUtils.GetTemporaryFile("temp.dsf");
							await DSStorageHelper.WriteAllBytesAsync(temp_dsf_file, bdata);
							IO.BMF.DTDSFRead dsfRead = new IO.BMF.DTDSFRead(temp_dsf_file);
							// If the stream cannot be opened, bmeasurement stays null and the
							// validity check below treats it as bad data.
							if (await dsfRead.OpenStream() != null)
							{
								dsfRead.Read(ref bmeasurement);
								dsfRead.CloseStream();
							}
						}
						else
							bmeasurement = await IO.BMF.DTFileRead.MeasurementFromBMF(bdata);

                        // A file without signals or without patient or measurement info is
                        // rejected. The video pass simply skips it, while the main pass fails with
                        // "Data Error".
                        if (bmeasurement == null || bmeasurement.Size <= 0 || bmeasurement.patientinfo == null || bmeasurement.measurementinfo == null)
						{
							if (ii == 1) // video
								continue;
							errorString = "Data Error";
							error = 1;
							return null;
						}

                        if (ii == 1) // video
						{
							// Video channels are appended to the main signals with the same index,
							// up to the smaller signal count. For example, 2 main signals and 3
							// video signals merge only the first two; null signals and channels
							// are skipped.
							for (int i = 0; i < bmeasurement.Size && i < measurement.Size; i++) // copy channels for single signal
							{
								var m_signal = measurement[i];
								var b_signal = bmeasurement[i];
								if(m_signal != null && b_signal != null)
									for (int c = 0; c < b_signal.Size; c++)
									{
										var channel = b_signal[c];
										if (channel != null)
											m_signal.Channels.Add(channel);
									}
							}
						}
						else // MAIN
						{
							// The file's measurement becomes the result. The server records are
							// then applied through DoCopyTo, with the file's info objects as
							// targets, and the server ids are stored as string DBIDs.
							measurement = bmeasurement;

							measurement.online_obj = dbMeasurement;
							measurement.DBID = "" + dbMeasurement.ID;

							dbPatient.DoCopyTo(measurement.patientinfo);
							dbMeasurement.DoCopyTo(measurement.measurementinfo);

							if (dbMeasurement.patient_obj != null)
								measurement.patientinfo.DBID = "" + dbMeasurement.patient_obj.ID;

							// The patient's symptoms and medicaments fill in only fields that are
							// still empty on the measurement, so existing values are kept.
							if (!DSConvert.IsEmpty(dbPatient.Symptoms) && DSConvert.IsEmpty(measurement.measurementinfo.symptoms))
								measurement.measurementinfo.symptoms = dbPatient.Symptoms;

							if (!DSConvert.IsEmpty(dbPatient.Medicaments) && DSConvert.IsEmpty(measurement.measurementinfo.medicaments))
								measurement.measurementinfo.medicaments = dbPatient.Medicaments;

							// The session code comes from the patient's first session only.
							if (dbPatient.session_list != null && dbPatient.session_list.Count > 0 && dbPatient.session_list[0] != null)
								measurement.measurementinfo.sessioncode = "" + dbPatient.session_list[0].ID;

							for (int i = 0; i < bmeasurement.Size; i++)
							{
								DTDBSignal dbSignal = null;
							   
								// Server signals are paired with file signals by position. If the
								// server list is shorter, dbSignal stays null here and the file's
								// own signal values are kept.
								if (dbSignals.Count > i && dbSignals[i] != null)
									dbSignal = dbSignals[i];

								var signal = bmeasurement[i];
								signal.patientinfo = bmeasurement.patientinfo;
								signal.measurementinfo = bmeasurement.measurementinfo;
								if (signal.signalinfo == null)
									signal.signalinfo = new DTSignalInfo();
								if (dbSignal != null)
								{
									signal.test = dbSignal.test;
									signal.test1 = dbSignal.test1;
									signal.test2 = dbSignal.test2;

									signal.signalinfo.duration = dbSignal.duration;
									// The server date is converted through GetDate using its
									// datetime_mode, and DateTimeMode is then set to 1 for the
									// converted value.
									signal.signalinfo.date = GetDTUtils().GetDate(dbSignal.date, dbSignal.datetime_mode);
									signal.signalinfo.DateTimeMode = 1;
								}

                                // Events are loaded only for telemonitoring tests, only when data
                                // loading is wanted, and only when a server signal was paired with
                                // this file signal.
                                if (DTQHWChannelTools.IsTelemonitoringTest(dbMeasurement.Test) && !doNotLoadData && dbSignal != null)
									await OpenMeasurementEvents(dbMeasurement.ID, dbSignal.ID, signal);
							}
						}
						bmeasurement = null;
					}
					catch
					{
						// Any exception during a pass skips the video, or fails the main pass with
						// the message "Error".
						if (ii == 1) // video
							continue;
						errorString = "Error";
						error = 1;
						return null;
					}
				}
			}
            else
			{
				// Without a report file the measurement is sized to the server signal count.
				// Signals fill slots from 0 in order, so a skipped signal leaves the last slots
				// unfilled. For example, with 3 signals where the second has no channels, slots 0
				// and 1 are filled.
				measurement = new DTMeasurement(dbSignals.Count);
                measurement.patientinfo = new DTPatientInfo();
				measurement.measurementinfo = new DTMeasurementInfo();

				measurement.online_obj = dbMeasurement;
				measurement.DBID = "" + dbMeasurement.ID;

				dbPatient.DoCopyTo(measurement.patientinfo);
				dbMeasurement.DoCopyTo(measurement.measurementinfo);
				
				if(dbMeasurement.patient_obj != null)
					measurement.patientinfo.DBID = "" + dbMeasurement.patient_obj.ID;

				if (!DSConvert.IsEmpty(dbPatient.Symptoms) && DSConvert.IsEmpty(measurement.measurementinfo.symptoms))
					measurement.measurementinfo.symptoms = dbPatient.Symptoms;

				if (!DSConvert.IsEmpty(dbPatient.Medicaments) && DSConvert.IsEmpty(measurement.measurementinfo.medicaments))
					measurement.measurementinfo.medicaments = dbPatient.Medicaments;

				if (dbPatient.session_list != null && dbPatient.session_list.Count > 0 && dbPatient.session_list[0] != null)
					measurement.measurementinfo.sessioncode = "" + dbPatient.session_list[0].ID;

                // fill in signals
                int signalIndexer = 0;
				for (int i = 0; i < dbSignals.Count; i++)
				{
					if (dbSignals[i] != null)
					{
						var dbSignal = dbSignals[i];
                        // An error value of exactly 1 aborts the whole open. Any other non-zero
                        // error value, or an empty channel list, skips just this signal and the
                        // loop goes on.
                        var dtChannels = await GetChannels(0, 0, DTChCatType.Unknown, 0, status, 0, 0, id, dbSignal.ID, 0, "", "", compress);
						if (error == 1)
							return null;

                        if (error <= 0 && dtChannels != null && dtChannels.Count > 0)
						{
							var signal = new DTSignal();
							signal.signalinfo = new DTSignalInfo();
                            signal.patientinfo = measurement.patientinfo;
							signal.measurementinfo = measurement.measurementinfo;
							measurement[signalIndexer] = signal;

							signal.test = dbSignal.test;
							signal.test1 = dbSignal.test1;
							signal.test2 = dbSignal.test2;

							signal.signalinfo.duration = dbSignal.duration;
							signal.signalinfo.date = GetDTUtils().GetDate(dbSignal.date, dbSignal.datetime_mode);
							signal.signalinfo.DateTimeMode = 1;

							signal.name = dbSignal.name;
							signal.type = (byte)dbSignal.type;
							// Rebuilt signals always get status 1 and keep their server record in
							// online_obj.
							signal.status = 1;
							signal.DBID = "" + dbSignal.ID;
							signal.online_obj = dbSignal;

							int channelIndexer = 0;
							for (int si = 0; si < dtChannels.Count; si++) // Fill in channels
							{
								if (dtChannels[si] != null)
								{
									DTDBChannel dbChannel = dtChannels[si];
									// An Item2 of -1 from OpenChannel aborts the whole open, while
									// a null channel is simply left out of the signal.
									var channel = await OpenChannel(dbChannel.ID, doNotLoadData, compress);
									if (channel.Item2 == -1)
										return null;

									if(channel.Item1 != null)
                            {
                                signal.AddChannel(channel.Item1);
									    channelIndexer++;
                            }
								}
							}

                            // Events are loaded only for telemonitoring tests, and only when data
                            // loading is wanted.
                            if (DTQHWChannelTools.IsTelemonitoringTest(dbMeasurement.Test) && !doNotLoadData)
								await OpenMeasurementEvents(dbMeasurement.ID, dbSignal.ID, signal);

							signalIndexer++;
						}
					}
				}
			}
			// In the file path the main pass either sets measurement or returns null, so a
			// non-null return always carries patient and measurement info.
			return measurement;
		}

		#endregion
	}
}
