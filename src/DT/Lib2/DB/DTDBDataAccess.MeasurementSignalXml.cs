/*
 * Sends measurement and signal records to a server and turns the XML replies back into objects.
 * Each method first clears the shared errorString and error fields, builds a form body or query
 * string from the login string and the field values, then sends it with ReadURLPost or ReadURL. A
 * null or empty reply is recorded as a connection error (error = 1). Any other reply goes to
 * checkForErrorByXML and is then parsed by GetMeasurementByXML or GetSignalByXML. After a null
 * return, callers can read errorString and error to tell a failed transfer from a server-reported
 * error.
 */
using System;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.Data.Entities;

namespace GALRALIX.DT.Lib2.DB {
	public partial class DTDBDataAccess : DTObjectBase {

		#region XMLAsnc

		/// <summary>
		/// Adds a measurement and returns the measurement stored by the server.
		/// </summary>
		/// <returns>DTDBMeasurement</returns>
		public async System.Threading.Tasks.Task<DTDBMeasurement> M_AddAsync(DTDBMeasurement measurement, int status, bool isUpload) {

			// Clearing the shared error fields first keeps an error left over from an earlier call
			// from being read as this call's result.
			errorString = "";
			error = 0;
			var url = ServerUrl + "x_measurement_add.xml";
			// The body starts with a fixed first pair, so every later field, including what
			// GetLoginStrAsync returns, is appended straight after it.
			var xml = "erttt=3535" + await GetLoginStrAsync();
			xml += "&type=" + measurement.type.ToString();
			// A positive status argument overrides the measurement's own status. For example,
			// status 3 sends status=3, while 0 or a negative value sends measurement.status.
			if(status > 0)
				xml += "&status=" + status.ToString();
			else
				xml += "&status=" + measurement.status.ToString();
			// With no session or patient object, the ?. gives null and the pair goes out with an
			// empty value, as "&dt_session=".
			xml += "&dt_session=" + measurement.session_obj?.ID;
			xml += "&dt_patient=" + measurement.patient_obj?.ID;
			xml += "&reporting_type=" + measurement.reporting_type;
			xml += "&test=" + ((int)measurement.test).ToString();
			xml += "&test1=" + measurement.test1;
			xml += "&test2=" + measurement.test2;
			xml += "&hw=" + measurement.hw;
			xml += "&hw1=" + measurement.hw1;
			// Optional text fields are sent only when not null or empty. They are URL-encoded so
			// that an & or = inside free text cannot split the body into extra pairs.
			if((measurement.comment1 ?? "") != "")
				xml += "&comment1=" + DSConvert.UrlEncode(measurement.comment1);
			if((measurement.comment2 ?? "") != "")
				xml += "&comment2=" + DSConvert.UrlEncode(measurement.comment2);
			if((measurement.comment3 ?? "") != "")
				xml += "&comment3=" + DSConvert.UrlEncode(measurement.comment3);
			if((measurement.comment4 ?? "") != "")
				xml += "&comment4=" + DSConvert.UrlEncode(measurement.comment4);
			if((measurement.comment5 ?? "") != "")
				xml += "&comment5=" + DSConvert.UrlEncode(measurement.comment5);
			if((measurement.rcode ?? "") != "")
				xml += "&rcode=" + measurement.rcode;
			if((measurement.ccode ?? "") != "")
				xml += "&ccode=" + measurement.ccode;
			xml += "&ucode=" + measurement.ucode;
			// resdate is always sent through DSDateTime's string conversion, while reviewed_date
			// and send_date are left out when null.
			xml += "&resdate=" + (string)measurement.resdate;
			if(measurement.reviewed_date != null)
				xml += "&reviewed_date=" + (string)measurement.reviewed_date;
			if(measurement.send_date != null)
				xml += "&send_date=" + (string)measurement.send_date;
			xml += "&datetime_mode=" + measurement.datetime_mode;
			xml += "&duration=" + measurement.duration;
			// GetUserSync is called without await; when it returns null, client_timeregion is sent
			// with an empty value.
			xml += "&client_timeregion=" + GetUserSync()?.timeregion;
			if((measurement.whenisdone ?? "") != "")
				xml += "&whenisdone=" + DSConvert.UrlEncode(measurement.whenisdone);
			if((measurement.patientcondition ?? "") != "")
				xml += "&patientcondition=" + DSConvert.UrlEncode(measurement.patientcondition);
			if((measurement.patientcondition1 ?? "") != "")
				xml += "&patientcondition1=" + DSConvert.UrlEncode(measurement.patientcondition1);
			if((measurement.medicaments ?? "") != "")
				xml += "&medicaments=" + DSConvert.UrlEncode(measurement.medicaments);
			if((measurement.symptoms ?? "") != "")
				xml += "&symptoms=" + DSConvert.UrlEncode(measurement.symptoms);
			if((measurement.summary ?? "") != "")
				xml += "&summary=" + DSConvert.UrlEncode(measurement.summary);
			if((measurement.systeminfo ?? "") != "")
				xml += "&systeminfo=" + DSConvert.UrlEncode(measurement.systeminfo);
			if((measurement.doctorcomments ?? "") != "")
				xml += "&doctorcomments=" + DSConvert.UrlEncode(measurement.doctorcomments);
			if((measurement.testprocedure ?? "") != "")
				xml += "&testprocedure=" + DSConvert.UrlEncode(measurement.testprocedure);
			if((measurement.options ?? "") != "")
				xml += "&options=" + DSConvert.UrlEncode(measurement.options);
			if((measurement.collectoptions ?? "") != "")
				xml += "&collectoptions=" + DSConvert.UrlEncode(measurement.collectoptions);
			if((measurement.hwoptions ?? "") != "")
				xml += "&hwoptions=" + DSConvert.UrlEncode(measurement.hwoptions);
			if((measurement.collectdata ?? "") != "")
				xml += "&collectdata=" + DSConvert.UrlEncode(measurement.collectdata);
			if((measurement.hw_name ?? "") != "")
				xml += "&hw_name=" + DSConvert.UrlEncode(measurement.hw_name);
			// hw_sn and sw_sn are always sent, unlike hw_name, which is left out when empty.
			xml += "&hw_sn=" + DSConvert.UrlEncode(measurement.hw_sn);
			xml += "&sw_sn=" + DSConvert.UrlEncode(measurement.sw_sn);
			if((measurement.signature ?? "") != "")
				xml += "&signature=" + DSConvert.UrlEncode(measurement.signature);
			if((measurement.signature_name ?? "") != "")
				xml += "&signature_name=" + DSConvert.UrlEncode(measurement.signature_name);
			// signature_user is sent only when it is above zero, so 0 leaves the pair out.
			if(measurement.signature_user > 0)
				xml += "&signature_user=" + measurement.signature_user.ToString();
			if(measurement.signature_date != null)
				xml += "&signature_date=" + DSConvert.UrlEncode((string)measurement.signature_date);
			// The upload pair is present only when isUpload is true; otherwise it is absent rather
			// than sent as 0.
			if(isUpload)
				xml += "&upload=1";
			// data is appended without UrlEncode, so any encoding it needs has to be applied by
			// the caller.
			if(measurement.data != null)
				xml += "&data=" + measurement.data;

			var str = await ReadURLPost(url, xml);

			// A null or empty reply sets error to 1 and returns null before any parsing.
			if(str == null || str.Length <= 0) {
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			// A positive result from checkForErrorByXML ends the call with null; the reply string
			// is passed by ref.
			if(checkForErrorByXML(ref str) > 0)
				return null;

			// The reply is cut down to its measurement node before parsing, and
			// GetMeasurementByXML gets null as its first argument.
			str = GetNode("measurement", ref str);

			return GetMeasurementByXML(null, ref str);
		}




		/// <summary>
		/// Adds a measurement and returns the measurement stored by the server.
		/// </summary>
		/// <returns>DTDBMeasurement</returns>
		public async System.Threading.Tasks.Task<DTDBMeasurement> M_AddAsync(DTMeasurementInfo measurement, int status,
			long patient_id, string rcode, string ccode, bool isUpload, string statdata, string data) {
			// This overload builds the same request from a DTMeasurementInfo. Patient id, rcode
			// and ccode come from the arguments, and statdata is also accepted; signature_name and
			// signature_user are not sent.
			errorString = "";
			error = 0;

			var url = ServerUrl + "x_measurement_add.xml";
			var xml = "erttt=3535" + await GetLoginStrAsync();
			// type is fixed at 1 here instead of being read from the measurement.
			xml += "&type=1";
			if(status > 0)
				xml += "&status=" + status.ToString();
			else
				xml += "&status=" + measurement.status.ToString();
			// The session is identified by sessioncode instead of a session object's ID.
			xml += "&dt_session=" + measurement.sessioncode;
			xml += "&dt_patient=" + patient_id.ToString();
			xml += "&reporting_type=" + measurement.reporting_type;
			xml += "&test=" + ((int)measurement.test).ToString();
			xml += "&test1=" + measurement.test1;
			xml += "&test2=" + measurement.test2;
			// hw is cast to int, so the enum's number is sent rather than its name.
			xml += "&hw=" + ((int)measurement.hw).ToString();
			xml += "&hw1=" + measurement.hw1;

			if((measurement.resultcomment1 ?? "") != "")
				xml += "&comment1=" + DSConvert.UrlEncode(measurement.resultcomment1);
			if((measurement.resultcomment2 ?? "") != "")
				xml += "&comment2=" + DSConvert.UrlEncode(measurement.resultcomment2);
			if((measurement.resultcomment3 ?? "") != "")
				xml += "&comment3=" + DSConvert.UrlEncode(measurement.resultcomment3);
			if((measurement.resultcomment4 ?? "") != "")
				xml += "&comment4=" + DSConvert.UrlEncode(measurement.resultcomment4);
			if((measurement.resultcomment5 ?? "") != "")
				xml += "&comment5=" + DSConvert.UrlEncode(measurement.resultcomment5);
			if((rcode ?? "") != "")
				xml += "&rcode=" + rcode;
			if((ccode ?? "") != "")
				xml += "&ccode=" + ccode;
			xml += "&resdate=" + (string)measurement.date;
			xml += "&datetime_mode=" + measurement.datetime_mode.ToString();
			if(measurement.reviewed_date != null)
				xml += "&reviewed_date=" + (string)measurement.reviewed_date;
			if(measurement.send_date != null)
				xml += "&send_date=" + (string)measurement.send_date;
			xml += "&duration=" + measurement.duration;
			xml += "&client_timeregion=" + GetUserSync()?.timeregion;
			if((measurement.whenisdone ?? "") != "")
				xml += "&whenisdone=" + DSConvert.UrlEncode(measurement.whenisdone);
			if((measurement.patientcondition ?? "") != "")
				xml += "&patientcondition=" + DSConvert.UrlEncode(measurement.patientcondition);
			if((measurement.patientcondition1 ?? "") != "")
				xml += "&patientcondition1=" + DSConvert.UrlEncode(measurement.patientcondition1);
			if((measurement.medicaments ?? "") != "")
				xml += "&medicaments=" + DSConvert.UrlEncode(measurement.medicaments);
			if((measurement.symptoms ?? "") != "")
				xml += "&symptoms=" + DSConvert.UrlEncode(measurement.symptoms);
			if((measurement.summary ?? "") != "")
				xml += "&summary=" + DSConvert.UrlEncode(measurement.summary);
			if((measurement.systeminfo ?? "") != "")
				xml += "&systeminfo=" + DSConvert.UrlEncode(measurement.systeminfo);
			if((measurement.doctorcomments ?? "") != "")
				xml += "&doctorcomments=" + DSConvert.UrlEncode(measurement.doctorcomments);
			if((measurement.testprocedure ?? "") != "")
				xml += "&testprocedure=" + DSConvert.UrlEncode(measurement.testprocedure);
			if((measurement.options ?? "") != "")
				xml += "&options=" + DSConvert.UrlEncode(measurement.options);
			if((measurement.collectoptions ?? "") != "")
				xml += "&collectoptions=" + DSConvert.UrlEncode(measurement.collectoptions);
			if((measurement.hwoptions ?? "") != "")
				xml += "&hwoptions=" + DSConvert.UrlEncode(measurement.hwoptions);
			if((measurement.collectdata ?? "") != "")
				xml += "&collectdata=" + DSConvert.UrlEncode(measurement.collectdata);
			if((measurement.hw_name ?? "") != "")
				xml += "&hw_name=" + DSConvert.UrlEncode(measurement.hw_name);
			xml += "&hw_sn=" + DSConvert.UrlEncode(measurement.hw_sn);
			xml += "&sw_sn=" + DSConvert.UrlEncode(measurement.sw_sn);
			if((measurement.signature ?? "") != "")
				xml += "&signature=" + DSConvert.UrlEncode(measurement.signature);
			if(measurement.signature_date != null)
				xml += "&signature_date=" + DSConvert.UrlEncode((string)measurement.signature_date);
			if(isUpload)
				xml += "&upload=1";
			// statdata is URL-encoded and data is not. Each is left out only when null, so an
			// empty string still sends an empty pair.
			if(statdata != null)
				xml += "&statdata=" + DSConvert.UrlEncode(statdata);
			if(data != null)
				xml += "&data=" + data;

			var str = await ReadURLPost(url, xml);

			if(str == null || str.Length <= 0) {
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			if(checkForErrorByXML(ref str) > 0)
				return null;

			str = GetNode("measurement", ref str);

			return GetMeasurementByXML(null, ref str);
		}








		/// <summary>
		/// Returns the signals matching the given filters.
		/// </summary>
		/// <returns>DSArrayList<DTDBSignal></returns>
		public async System.Threading.Tasks.Task<DSArrayList<DTDBSignal>> Signals_SearchAsync(int t, int t1, int type, int status, long dt_patient, long dt_session, long dt_measurement, int test, DSDateTime sdate, DSDateTime edate) {
			// Searches with a GET request, putting every filter into the query string, even zeros.
			// Returns an empty list when nothing matches and null only on error.
			errorString = "";
			error = 0;
			// The dates go through DSDateTime's string conversion, so their format is whatever
			// that conversion produces.
			var url = ServerUrl + "x_signal.xml?" + (await GetLoginStrAsync()) + "&t=" + t + "&t1=" + t1 + "&type=" + type + "&status=" + status + "&dt_patient=" + dt_patient + "&dt_session=" + dt_session + "&dt_measurement=" + dt_measurement + "&test=" + test + "&client_timeregion=" + GetUserSync()?.timeregion + "&sdate=" + (string)sdate + "&edate=" + (string)edate;
			var str = await ReadURL(url);
			if(str == null || str.Length <= 0) {
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if(checkForErrorByXML(ref str) > 0)
				return null;

			var signals = new DSArrayList<DTDBSignal>();
			// pp is the offset where the next search starts. mm keeps xmlnode_position, which
			// GetNode sets, so it has to be read right after each GetNode call.
			int pp = 0, mm;
			var newxml1 = GetNode("signal", ref str, pp, 1);
			mm = xmlnode_position;
			// The loop stops when GetNode finds no further signal node and returns null or empty.
			while(newxml1 != null && newxml1.Length > 0) {
				var DT_SearchItem = GetSignalByXML(null, ref newxml1);
				// Items that fail to parse or have an ID of 0 or less are skipped, and the loop
				// goes on.
				if(DT_SearchItem != null && DT_SearchItem.ID > 0)
					signals.Add(DT_SearchItem);

				// The next search starts past the node just handled. For example, position 120 and
				// a length of 300 give a start of 420, so the same node is not found again.
				pp = mm + newxml1.Length;
				newxml1 = GetNode("signal", ref str, pp, 1);
				mm = xmlnode_position;
			}
			return signals;
		}





		/// <summary>
		/// Add new Signal.
		/// </summary>
		/// <returns>DTDBSignal</returns>
		public async System.Threading.Tasks.Task<DTDBSignal> Signal_AddAsync(int type, int status, long dt_session, long dt_patient, DTTestType test, int test1, int test2, int hw, int hw1, long dt_measurement, int nbchannels, DSDateTime date, int datetime_mode, double duration, int data_mode1, double data_chunk_duration, string name) {
			// Adds a signal by POSTing every numeric field. The optional name is URL-encoded and
			// sent only when not empty.
			errorString = "";
			error = 0;
			var url = ServerUrl + "x_signal_add.xml";
			// duration and data_chunk_duration are doubles turned to text by ordinary string
			// concatenation, which follows the current culture's number format.
			var xml = "erttt=3535" + await GetLoginStrAsync() + "&type=" + type + "&status=" + status + "&dt_session=" + dt_session + "&dt_patient=" + dt_patient + "&test=" + ((int)test).ToString() + "&test1=" + test1 + "&test2=" + test2 + "&hw=" + hw + "&hw1=" + hw1 + "&dt_measurement=" + dt_measurement + "&nbchannels=" + nbchannels + "&date=" + (string)date + "&datetime_mode=" + datetime_mode + "&duration=" + duration + "&data_mode1=" + data_mode1 + "&data_chunk_duration=" + data_chunk_duration + "&client_timeregion=" + GetUserSync()?.timeregion;
			if((name ?? "") != "")
				xml = xml + "&name=" + DSConvert.UrlEncode(name);
			var str = await ReadURLPost(url, xml);

			// As with measurements, a null or empty reply sets error to 1 and returns null.
			if(str == null || str.Length <= 0) {
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}

			if(checkForErrorByXML(ref str) > 0)
				return null;

			// The reply is narrowed to its signal node before GetSignalByXML builds the returned
			// object.
			str = GetNode("signal", ref str);

			return GetSignalByXML(null, ref str);
		}

		#endregion
	}
}
