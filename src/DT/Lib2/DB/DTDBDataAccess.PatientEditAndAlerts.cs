/*
 * Sends patient and alert requests to a server and turns the XML replies into DTDBPatient,
 * DTDBAlert and DTDBAlertSetting objects. Each network method first clears errorString and error,
 * then builds a query from ServerUrl, an endpoint name and the login string from GetLoginStrAsync.
 * It fetches the reply with ReadURL, or ReadURLPost in EditPatientParam. An empty reply sets error
 * to 1 with a connection message, and a reply that checkForErrorByXML flags returns null.
 * Otherwise the methods cut out the first matching node and hand it to a ByXML parser. The list
 * methods walk repeated nodes using the shared xmlnode_position field, which GetNode sets.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.DB
{
	public partial class DTDBDataAccess: DTObjectBase
	{
		//Patients
		public async Task<DTDBPatient> AddPatient(DTDBPatient patient)
		{
			// Resetting both fields first means that, after a null return, the caller sees only
			// the state left by this call.
			errorString = ""; error = 0;

			// Uses the same x_patient_edit.xml endpoint as EditPatientParam, but sends every
			// patient field in a GET query string instead of a POST body.
			var cUrl = ServerUrl + "x_patient_edit.xml?" + await GetLoginStrAsync();

			// The three name parts are always sent, unlike the optional text fields further down,
			// which are skipped when empty.
			cUrl = cUrl + "&d_lname=" + DSConvert.UrlEncode(patient.lastname);
			cUrl = cUrl + "&d_fname=" + DSConvert.UrlEncode(patient.firstname);
			cUrl = cUrl + "&d_mname=" + DSConvert.UrlEncode(patient.middlename);
			// The ID is sent as is; together with the user value it decides at the end whether
			// d_create_user is added.
			cUrl += "&id=" + patient.ID;
			// When the birthday is present it is sent twice: as separate day, month and year
			// values and as one encoded string from its string cast. When it is null, none of the
			// four parameters are sent.
			if(patient.birthday != null)
			{
				cUrl += "&d_bd=" + patient.birthday.Day;
				cUrl += "&d_bm=" + patient.birthday.Month;
				cUrl += "&d_by=" + patient.birthday.Year;
				cUrl += "&d_birthday=" + DSConvert.UrlEncode((string)patient.birthday);
			}
			// Age and sex are appended without URL encoding, using their default string form.
			cUrl += "&d_age=" + patient.Age;
			cUrl += "&d_sex=" + patient.sex;
			cUrl += "&d_level=" + DSConvert.UrlEncode(patient.level);
			// The position date follows the same pattern as the birthday: parts plus a full
			// encoded string, or nothing when null.
			if(patient.position_date != null)
			{
				cUrl += "&d_pd=" + patient.position_date.Day;
				cUrl += "&d_pm=" + patient.position_date.Month;
				cUrl += "&d_py=" + patient.position_date.Year;
				cUrl += "&d_position_date=" + DSConvert.UrlEncode((string)patient.position_date);
			}
			// Each lookup object adds both its ID and its encoded name; a null object adds
			// neither, so the server gets no value for that link.
			if (patient.education_obj != null)
			{
				cUrl += "&dt_education=" + patient.education_obj.ID;
				cUrl += "&d_education_name=" + DSConvert.UrlEncode(patient.education_obj.name);
			}
			if (patient.profession_obj != null)
			{
				cUrl += "&dt_profession=" + patient.profession_obj.ID;
				cUrl += "&d_profession_name=" + DSConvert.UrlEncode(patient.profession_obj.name);
			}
			if (patient.position_obj != null)
			{
				cUrl += "&dt_position=" + patient.position_obj.ID;
				cUrl += "&d_position_name=" + DSConvert.UrlEncode(patient.position_obj.name);
			}
			if (patient.adviser_obj != null)
			{
				cUrl += "&dt_adviser=" + patient.adviser_obj.ID;
				cUrl += "&d_adviser_name=" + DSConvert.UrlEncode(patient.adviser_obj.name);
			}
			if (patient.organization_obj != null)
			{
				cUrl += "&dt_organization=" + patient.organization_obj.ID;
				cUrl += "&d_organization_name=" + DSConvert.UrlEncode(patient.organization_obj.name);
			}
			if (patient.department_obj != null)
			{
				cUrl += "&dt_department=" + patient.department_obj.ID;
				cUrl += "&d_department_name=" + DSConvert.UrlEncode(patient.department_obj.name);
			}
			// Each address field is sent only when non-empty. Appending "" turns null into "", so
			// a null city and an empty city are both skipped.
			if(patient.address_obj != null)
			{
				if((patient.address_obj.country + "") != "")
				{
					cUrl += "&d_country=" + DSConvert.UrlEncode(patient.address_obj.country + "");
				}
				if((patient.address_obj.state + "") != "")
				{
					cUrl += "&d_state=" + DSConvert.UrlEncode(patient.address_obj.state + "");
				}
				if((patient.address_obj.city + "") != "")
				{
					cUrl += "&d_city=" + DSConvert.UrlEncode(patient.address_obj.city);
				}
				if((patient.address_obj.zipcode + "") != "")
				{
					cUrl += "&d_zipcode=" + DSConvert.UrlEncode(patient.address_obj.zipcode);
				}
				if((patient.address_obj.email + "") != "")
				{
					cUrl += "&d_email=" + DSConvert.UrlEncode(patient.address_obj.email);
				}
				if((patient.address_obj.phone + "") != "")
				{
					cUrl += "&d_phone=" + DSConvert.UrlEncode(patient.address_obj.phone);
				}
				if((patient.address_obj.phone1 + "") != "")
				{
					cUrl += "&d_phone1=" + DSConvert.UrlEncode(patient.address_obj.phone1);
				}
				if((patient.address_obj.address + "") != "")
				{
					cUrl += "&d_address=" + DSConvert.UrlEncode(patient.address_obj.address);
				}
				if((patient.address_obj.address1 + "") != "")
				{
					cUrl += "&d_address1=" + DSConvert.UrlEncode(patient.address_obj.address1);
				}
			}
			// Note and description are always sent, and d_descr1 is always sent with an empty
			// value.
			cUrl = cUrl + "&d_comment=" + DSConvert.UrlEncode(patient.note);
			cUrl = cUrl + "&d_descr=" + DSConvert.UrlEncode(patient.description);
			cUrl = cUrl + "&d_descr1=";
			// Height and weight go through GetString and then get "" appended, so UrlEncode always
			// receives a string.
			cUrl = cUrl + "&d_height=" + DSConvert.UrlEncode(GetString(patient.height) + "");
			cUrl = cUrl + "&d_weight=" + DSConvert.UrlEncode(GetString(patient.weight) + "");
			cUrl = cUrl + "&d_traininglevel=" + DSConvert.UrlEncode(patient.traininglevel + "");
			// Race and Sport are appended raw, without encoding.
			cUrl = cUrl + "&d_race=" + patient.Race;
			cUrl = cUrl + "&d_sport=" + patient.Sport;
			// From here on, optional text fields use the same null-or-empty skip as the address
			// block, so an empty value never overwrites anything by being sent.
			if((patient.room + "") != "")
			{
				cUrl = cUrl + "&d_room=" + DSConvert.UrlEncode(patient.room);
			}
			if((patient.color_tag + "") != "")
			{
				cUrl = cUrl + "&d_color_tag=" + DSConvert.UrlEncode(patient.color_tag);
			}
			if((patient.tag + "") != "")
			{
				cUrl = cUrl + "&d_tag=" + DSConvert.UrlEncode(patient.tag);
			}
			if((patient.salutation + "") != "")
			{
				cUrl = cUrl + "&d_salutation=" + DSConvert.UrlEncode(patient.salutation);
			}
			if((patient.mrn + "") != "")
			{
				cUrl = cUrl + "&d_mrn=" + DSConvert.UrlEncode(patient.mrn);
			}
			if((patient.mrn1 + "") != "")
			{
				cUrl = cUrl + "&d_mrn1=" + DSConvert.UrlEncode(patient.mrn1);
			}
			if((patient.mrn2 + "") != "")
			{
				cUrl = cUrl + "&d_mrn2=" + DSConvert.UrlEncode(patient.mrn2);
			}
			if((patient.mrn3 + "") != "")
			{
				cUrl = cUrl + "&d_mrn3=" + DSConvert.UrlEncode(patient.mrn3);
			}
			if((patient.idn + "") != "")
			{
				cUrl = cUrl + "&d_idn=" + DSConvert.UrlEncode(patient.idn);
			}
			if((patient.symptoms + "") != "")
			{
				cUrl = cUrl + "&d_symptoms=" + DSConvert.UrlEncode(patient.symptoms);
			}
			if((patient.medicaments + "") != "")
			{
				cUrl = cUrl + "&d_medicaments=" + DSConvert.UrlEncode(patient.medicaments);
			}
			if((patient.technician + "") != "")
			{
				cUrl = cUrl + "&d_technician=" + DSConvert.UrlEncode(patient.technician);
			}
			if((patient.physician + "") != "")
			{
				cUrl = cUrl + "&d_physician=" + DSConvert.UrlEncode(patient.physician);
			}
			if((patient.physician1 + "") != "")
			{
				cUrl = cUrl + "&d_physician1=" + DSConvert.UrlEncode(patient.physician1);
			}
			// Both status values are always sent, even when they hold their default.
			cUrl = cUrl + "&d_patient_status=" + patient.patient_status;
			cUrl = cUrl + "&d_patient_status1=" + patient.patient_status1;
			if((patient.nurse + "") != "")
			{
				cUrl = cUrl + "&d_nurse=" + DSConvert.UrlEncode(patient.nurse);
			}
			if((patient.skype + "") != "")
			{
				cUrl = cUrl + "&d_skype=" + DSConvert.UrlEncode(patient.skype);
			}
			if((patient.userprofile + "") != "")
			{
				// Unlike its neighbours, userprofile is appended without UrlEncode.
				cUrl = cUrl + "&d_userprofile=" + patient.userprofile;
			}
			if((patient.settings + "") != "")
			{
				cUrl = cUrl + "&d_settings=" + DSConvert.UrlEncode(patient.settings);
			}
			if((patient.options + "") != "")
			{
				cUrl = cUrl + "&d_options=" + DSConvert.UrlEncode(patient.options);
			}
			if((patient.channels_settings + "") != "")
			{
				cUrl = cUrl + "&d_channels_settings=" + DSConvert.UrlEncode(patient.channels_settings);
			}
			if((patient.device_settings + "") != "")
			{
				cUrl = cUrl + "&d_device_settings=" + DSConvert.UrlEncode(patient.device_settings);
			}
			if((patient.patient_settings + "") != "")
			{
				cUrl = cUrl + "&d_patient_settings=" + DSConvert.UrlEncode(patient.patient_settings);
			}
			if((patient.view_settings + "") != "")
			{
				cUrl = cUrl + "&d_view_settings=" + DSConvert.UrlEncode(patient.view_settings);
			}
			if((patient.filter_settings + "") != "")
			{
				cUrl = cUrl + "&d_filter_settings=" + DSConvert.UrlEncode(patient.filter_settings);
			}
			if((patient.analysis_settings + "") != "")
			{
				cUrl = cUrl + "&d_analysis_settings=" + DSConvert.UrlEncode(patient.analysis_settings);
			}
			// The heart-rate and VO2 max values are always sent, formatted with GetString and not
			// URL-encoded.
			cUrl = cUrl + "&d_hr_rest=" + GetString(patient.hr_rest);
			cUrl = cUrl + "&d_hr_max=" + GetString(patient.hr_max);
			cUrl = cUrl + "&d_hr_max_ae=" + GetString(patient.hr_max_ae);
			cUrl = cUrl + "&d_vo2max=" + GetString(patient.vo2max);
			// param is appended raw and always sent.
			cUrl = cUrl + "&d_param=" + patient.param;
			// Asks the server to create a user only for a new record whose user is -1. For
			// example, user -1 with ID 0 adds the flag, while user -1 with ID 5 does not.
			if(patient.user == -1 && patient.ID <= 0)
			{
				cUrl = cUrl + "&d_create_user=1";
			}

			// A null or zero-length reply is treated as a lost connection and reported through
			// errorString and error, not as a server error.
			string xdata = await ReadURL(cUrl);
			if(xdata == null || xdata.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			// The reply is passed by ref; a result above 0 ends the call with null, leaving the
			// error fields as the check left them.
			if(checkForErrorByXML(ref xdata) > 0)
			{
				return null;
			}

			// Only the first patient node of the reply is parsed, so any later nodes are ignored.
			xdata = GetNode("patient", ref xdata, 0, 0);

			return GetPatientByXML(null, ref xdata);
		}

		//EDIT PATIENT
		public async Task<DTDBPatient> EditPatientParam(long id, 
			string param_name, string param_value, string param2_name = null, string param2_value = null, 
			string param3_name = null, string param3_value = null, string param4_name = null, string param4_value = null)
		{
			// Changes up to four named values of one patient in a single request instead of
			// resending the whole record.
			errorString = ""; error = 0;

			// This method POSTs its parameters in a body, unlike AddPatient, which puts them in
			// the URL.
			string sUrl = ServerUrl + "x_patient_edit.xml";
			string parm = "erttt=3535" + await GetLoginStrAsync();

			parm = parm + "&id=" + id;
			// The fixed edit_type value is what this method adds on top of the id to select this
			// kind of edit.
			parm = parm + "&edit_type=10";
			// Each name and each value is added only when non-null, independently of its partner.
			// For example, param_name "weight" with a null value sends only &param_name=weight.
			// Values are URL-encoded, names are not.
			if(param_name != null)
			{
				parm = parm + "&param_name=" + param_name;
			}
			if(param_value != null)
			{
				parm = parm + "&param_value=" + DSConvert.UrlEncode(param_value);
			}
			if(param2_name != null)
			{
				parm = parm + "&param2_name=" + param2_name;
			}
			if(param2_value != null)
			{
				parm = parm + "&param2_value=" + DSConvert.UrlEncode(param2_value);
			}
			if(param3_name != null)
			{
				parm = parm + "&param3_name=" + param3_name;
			}
			if(param3_value != null)
			{
				parm = parm + "&param3_value=" + DSConvert.UrlEncode(param3_value);
			}
			if(param4_name != null)
			{
				parm = parm + "&param4_name=" + param4_name;
			}
			if(param4_value != null)
			{
				parm = parm + "&param4_value=" + DSConvert.UrlEncode(param4_value);
			}

			// Uses the same empty-reply and error checks as the GET methods.
			string xdata = await ReadURLPost(sUrl, parm);
			if(xdata == null || xdata.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if(checkForErrorByXML(ref xdata) > 0)
			{
				return null;
			}

			// The server answers with the updated patient, parsed from the first patient node.
			xdata = GetNode("patient", ref xdata, 0, 0);

			return GetPatientByXML(null, ref xdata);
		}


		//ALERTS

		public async Task<DTDBAlert> GetAlert(int t, int t1, long id)
		{
			errorString = ""; error = 0;
			// t, t1 and id are passed through raw as query values.
			var cUrl = ServerUrl + "x_alert.xml?" + await GetLoginStrAsync() + "&t=" + t + "&t1=" + t1 + "&id=" + id;
			string xdata = await ReadURL(cUrl);
			if(xdata == null || xdata.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if(checkForErrorByXML(ref xdata) > 0)
			{
				return null;
			}

			// Only the first alert node is parsed.
			xdata = GetNode("alert", ref xdata, 0, 0);

			return GetAlertByXML(null, ref xdata);
		}

		public async Task<DSArrayList<DTDBAlert>> GetAlerts(int t, int t1, int type, int status, long alert_setting, DTChCatType ch_cattype, int channel_type, int dt_parameter, long dt_patient, long dt_session, long dt_measurement, long signal, 
			long channel, int mode, int type1, int type2, int severity_level, int annotation_type, 
			long cat, int view_type, DSDateTime sdate, DSDateTime edate, int max_items, string order = null)
		{
			
			errorString = ""; error = 0;
			// Every filter is sent even when it is 0. A null sdate or edate gives an empty value
			// through the null-conditional call, for example "&sdate=&edate=".
			var cUrl = ServerUrl + "x_alert.xml?" + await GetLoginStrAsync() + "&t=" + t + "&t1=" + t1 + 
				"&type=" + type + "&status=" + status + "&alert_setting=" + alert_setting + 
				"&ch_cattype=" + (int)ch_cattype + 
				"&channel_type=" + channel_type + 
				"&dt_parameter=" + dt_parameter + "&dt_patient=" + dt_patient + 
				"&dt_session=" + dt_session + "&dt_measurement=" + dt_measurement + 
				"&signal=" + signal + "&channel=" + channel + 
				"&mode=" + mode + "&type1=" + type1 + 
				"&type2=" + type2 + "&severity_level=" + severity_level + 
				"&annotation_type=" + annotation_type + 
				"&cat=" + cat + 
				"&view_type=" + view_type + 
				"&sdate=" + sdate?.GetUrlString() + "&edate=" + edate?.GetUrlString();
			// A max_items of 0 or less is replaced with 300; for example, 0 sends 300 and 50 sends
			// 50.
			cUrl += "&max_items=" + (max_items <= 0 ? 300 : max_items);
			// The order text is sent only when non-empty, and it is URL-encoded.
			if(order != null && order != "") cUrl += "&order=" + DSConvert.UrlEncode(order);

			string xdata = await ReadURL(cUrl);
			if(xdata == null || xdata.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if(checkForErrorByXML(ref xdata) > 0)
			{
				return null;
			}

			// A reply with no alert nodes yields an empty list; null is returned only on the two
			// error paths above.
			DSArrayList<DTDBAlert> items = new DSArrayList<DTDBAlert>();

			int index = 0;
			string xml_node = GetNode("alert", ref xdata, index);
			// xmlnode_position is a shared field overwritten by every GetNode call, so it must be
			// read right after each call and before any other GetNode use.
			int pos = xmlnode_position;
			while(xml_node != null && xml_node.Length > 0)
			{
				var obj = GetAlertByXML(null, ref xml_node);
				// Nodes that fail to parse, or that parse to an ID of 0 or less, are dropped
				// silently.
				if(obj != null && obj.ID > 0)
				{
					items.Add(obj);
				}
				// The next search starts at the found position plus the returned node's length.
				// For example, position 120 and length 80 make the next search start at 200, so
				// the same node is not found again.
				index = pos + xml_node.Length;
				xml_node = GetNode("alert", ref xdata, index);
				pos = xmlnode_position;
			}
			return items;
		}

		/// <summary>
		/// Fills the given item, or a new one when item is null, from the text of a single alert
		/// node. Null or empty text returns null.
		/// </summary>
		public DTDBAlert GetAlertByXML(DTDBAlert item, ref string xdata)
		{
			if(xdata == null || xdata.Length <= 0)
			{
				return null;
			}

			if(item == null)
			{
				item = new DTDBAlert();
			}
			// The trailing 0, 2 arguments used for node contents here differ from the 0, 0 used in
			// GetAlertSettingByXML.
			item.name = GetNodeContent("name", ref xdata, 0, 2);
			// The id and code come from attributes of the node itself, while linked values such as
			// type come from the id attribute of child nodes. Each numeric conversion is given 0
			// as its fallback.
			item.id = ToInt64(GetParam("id", ref xdata), 0);
			item.code = GetParam("code", ref xdata);
			item.type = ToInt(GetNodeParam("type", "id", ref xdata), 0);
			item.view_type = ToInt(GetNodeParam("view_type", "id", ref xdata), 0);
			item.type1 = ToInt(GetNodeParam("type1", "id", ref xdata), 0);
			item.type2 = ToInt(GetNodeParam("type2", "id", ref xdata), 0);
			item.cat = ToInt64(GetNodeParam("cat", "id", ref xdata), 0);
			item.status = ToInt(GetNodeParam("status", "id", ref xdata), 0);
			item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata, 0, 2));
			item.user = ToInt64(GetNodeParam("user", "id", ref xdata), 0);
			item.cuser = ToInt64(GetNodeParam("cuser", "id", ref xdata), 0);
			item.duser = ToInt64(GetNodeParam("duser", "id", ref xdata), 0);
			item.severity_level = ToInt(GetNodeParam("severity_level", "id", ref xdata), 0);
			item.annotation_type = ToInt(GetNodeParam("annotation_type", "id", ref xdata), 0);
			item.date_client = GetDateTime(GetNodeContent("date_client", ref xdata, 0, 2));
			// Date and DateTimeMode are read separately from cdate and date_client, so an alert
			// carries four time-related values.
			item.Date = GetDateTime(GetNodeContent("date", ref xdata, 0, 2));
			item.DateTimeMode = ToInt(GetNodeContent("datetime_mode", ref xdata, 0, 2), 0);
			item.alert_value = ToDouble(GetNodeContent("alert_value", ref xdata, 0, 2), 0);
			item.alert_text = GetNodeContent("alert_text", ref xdata, 0, 2);
			item.alert_units = GetNodeContent("alert_units", ref xdata, 0, 2);
			item.comments = GetNodeContent("commentS", ref xdata, 0, 2);
			item.parameters = GetNodeContent("parameters", ref xdata, 0, 2);
			item.mode = ToInt(GetNodeContent("mode", ref xdata, 0, 2), 0);
			item.channel_index = ToInt64(GetNodeContent("channel_index", ref xdata, 0, 2), 0);
			item.duration = ToDouble(GetNodeContent("duration", ref xdata, 0, 2), 0);
			item.offset = ToDouble(GetNodeContent("offset", ref xdata, 0, 2), 0);
			item.time = ToDouble(GetNodeContent("time", ref xdata, 0, 2), 0);
			item.channel_log = ToInt64(GetNodeParam("channel_log", "id", ref xdata), 0);
			item.alert_setting = ToInt64(GetNodeParam("alert_setting", "id", ref xdata), 0);
			item.channel_type = ToInt(GetNodeParam("channel_type", "id", ref xdata), 0);
			item.dt_parameter = ToInt(GetNodeParam("dt_parameter", "id", ref xdata), 0);
			// The number is cast to DTChCatType without checking that it matches a defined member.
			item.ch_cattype = (DTChCatType)ToInt(GetNodeContent("ch_cattype", ref xdata, 0, 2), 0);
			

			// A patient object is always attached, even when its ID is 0; its name fields are read
			// only when the ID is positive.
			DTDBPatient o_patient = new DTDBPatient();
			o_patient.id = ToInt64(GetNodeParam("patient", "id", ref xdata), 0);
			if(o_patient.ID > 0)
			{
				o_patient.name = GetNodeParam("patient", "name", ref xdata);
				o_patient.code = GetNodeParam("patient", "code", ref xdata);
				o_patient.firstname = GetNodeParam("patient", "firstname", ref xdata);
				o_patient.middlename = GetNodeParam("patient", "middlename", ref xdata);
				o_patient.lastname = GetNodeParam("patient", "lastname", ref xdata);
				o_patient.room = GetNodeParam("patient", "room", ref xdata);
			}
			item.patient_obj = o_patient;

			// Session, measurement, signal and channel are attached only when their id is
			// positive. When a reused item is passed in, its earlier links are left in place
			// instead of being cleared.
			DTDBSession o_session = new DTDBSession();
			o_session.id = ToInt64(GetNodeParam("dt_session", "id", ref xdata), 0);
			if(o_session.id > 0)
			{
				item.session_obj = o_session;
			}

			DTDBMeasurement o_measurement = new DTDBMeasurement();
			o_measurement.id = ToInt64(GetNodeParam("measurement", "id", ref xdata), 0);
			if(o_measurement.id > 0)
			{
				item.measurement_obj = o_measurement;
			}

			DTDBSignal o_signal = new DTDBSignal();
			o_signal.id = ToInt64(GetNodeParam("signal", "id", ref xdata), 0);
			if(o_signal.id > 0)
			{
				item.signal_obj = o_signal;
			}

			DTDBChannel o_channel = new DTDBChannel();
			o_channel.id = ToInt64(GetNodeParam("channel", "id", ref xdata), 0);
			if(o_channel.id > 0)
			{
				item.channel_obj = o_channel;
			}

			return item;
		}


		/// <summary>
		/// Creates an alert from the given values; the server reply is parsed into the returned
		/// object.
		/// </summary>
		public async Task<DTDBAlert> AddAlert(int type, int status, long alert_setting, DTChCatType ch_cattype, int channel_type, int dt_parameter, long dt_patient, long dt_session, long dt_measurement, long signal, 
			long channel, long channel_log, long channel_index, int mode, int type1, int type2, int severity_level, int annotation_type, 
			long cat, int view_type, DSDateTime date, int datetime_mode, double duration, double time, double offset, double alert_value, string alert_text, string alert_units, string comments, string parameters)
		{
			errorString = ""; error = 0;
			var cUrl = ServerUrl + "x_alert_edit.xml?" + await GetLoginStrAsync();

			// The id is sent with the fixed value "-".
			cUrl = cUrl + "&d_id=-";
			cUrl = cUrl + "&d_type=" + type;
			cUrl = cUrl + "&d_status=" + status;
			cUrl = cUrl + "&d_alert_setting=" + alert_setting;
			cUrl = cUrl + "&d_ch_cattype=" + (int)ch_cattype;
			cUrl = cUrl + "&d_channel_type=" + channel_type;
			cUrl = cUrl + "&d_dt_parameter=" + dt_parameter;
			cUrl = cUrl + "&d_dt_patient=" + dt_patient;
			cUrl = cUrl + "&d_dt_session=" + dt_session;
			cUrl = cUrl + "&d_dt_measurement=" + dt_measurement;
			cUrl = cUrl + "&d_signal=" + signal;
			cUrl = cUrl + "&d_channel=" + channel;
			cUrl = cUrl + "&d_channel_log=" + channel_log;
			cUrl = cUrl + "&d_channel_index=" + channel_index;
			cUrl = cUrl + "&d_mode=" + mode;
			cUrl = cUrl + "&d_type1=" + type1;
			cUrl = cUrl + "&d_type2=" + type2;
			cUrl = cUrl + "&d_severity_level=" + severity_level;
			cUrl = cUrl + "&d_annotation_type=" + annotation_type;
			cUrl = cUrl + "&d_cat=" + cat;
			cUrl = cUrl + "&d_view_type=" + view_type;
			// date is used without a null check, so the caller must pass a non-null date, unlike
			// the optional dates in GetAlerts.
			cUrl = cUrl + "&d_date=" + date.GetUrlString();
			cUrl = cUrl + "&d_datetime_mode=" + datetime_mode;
			// Doubles are formatted with DSConvert.GetString rather than plain concatenation, so
			// the number format does not depend on the device culture setting.
			cUrl = cUrl + "&d_duration=" + DSConvert.GetString(duration);
			cUrl = cUrl + "&d_time=" + DSConvert.GetString(time);
			cUrl = cUrl + "&d_offset=" + DSConvert.GetString(offset);
			cUrl = cUrl + "&d_alert_value=" + DSConvert.GetString(alert_value);
			// The four text fields are sent only when non-empty, each URL-encoded.
			if(alert_text != null && alert_text != "")
			{
				cUrl = cUrl + "&d_alert_text=" + DSConvert.UrlEncode(alert_text);
			}
			if(alert_units != null && alert_units != "")
			{
				cUrl = cUrl + "&d_alert_units=" + DSConvert.UrlEncode(alert_units);
			}
			if(comments != null && comments != "")
			{
				cUrl = cUrl + "&d_comments=" + DSConvert.UrlEncode(comments);
			}
			if(parameters != null && parameters != "")
			{
				cUrl = cUrl + "&d_parameters=" + DSConvert.UrlEncode(parameters);
			}
			
			string xdata = await ReadURL(cUrl);
			if(xdata == null || xdata.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if(checkForErrorByXML(ref xdata) > 0)
			{
				return null;
			}

			// The created alert is parsed from the first alert node of the reply.
			xdata = GetNode("alert", ref xdata, 0, 0);

			return GetAlertByXML(null, ref xdata);
		}

		public async Task<DTDBAlertSetting> GetAlertSetting(int t, int t1, long id)
		{
			errorString = ""; error = 0;
			// Mirrors GetAlert, but against the alert-setting endpoint.
			var cUrl = ServerUrl + "x_alert_setting.xml?" + await GetLoginStrAsync() + "&t=" + t + "&t1=" + t1 + "&id=" + id;
			string xdata = await ReadURL(cUrl);
			if(xdata == null || xdata.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if(checkForErrorByXML(ref xdata) > 0)
			{
				return null;
			}

			xdata = GetNode("alert_setting", ref xdata, 0, 0);

			return GetAlertSettingByXML(null, ref xdata);
		}

		/// <summary>
		/// Takes fewer filters than GetAlerts, with no dates, max_items or order, so the server
		/// decides how many settings to return.
		/// </summary>
		public async Task<DSArrayList<DTDBAlertSetting>> GetAlertSettings(int t, int t1, int type, int status, 
			int channel_type, int dt_parameter, long dt_patient, long template, 
			long dt_session, int mode, int type1, int view_type)
		{
			errorString = ""; error = 0;
			var cUrl = ServerUrl + "x_alert_setting.xml?" + await GetLoginStrAsync() + 
				"&t=" + t + "&t1=" + t1 + 
				"&type=" + type + "&status=" + status + 
				"&channel_type=" + channel_type + "&dt_parameter=" + dt_parameter + 
				"&dt_patient=" + dt_patient + "&template=" + template + 
				"&dt_session=" + dt_session + 
				"&mode=" + mode + "&type1=" + type1 + 
				"&view_type=" + view_type;

			string xdata = await ReadURL(cUrl);
			if(xdata == null || xdata.Length <= 0)
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if(checkForErrorByXML(ref xdata) > 0)
			{
				return null;
			}

			DSArrayList<DTDBAlertSetting> items = new DSArrayList<DTDBAlertSetting>();

			int index = 0;
			// GetNode is called here with a trailing 1, while GetAlerts uses the three-argument
			// form. The loop otherwise follows the same position-plus-length stepping.
			string xml_node = GetNode("alert_setting", ref xdata, index, 1);
			int pos = xmlnode_position;
			while(xml_node != null && xml_node.Length > 0)
			{
				var obj = GetAlertSettingByXML(null, ref xml_node);
				// Settings with an ID of 0 or less are skipped, as in GetAlerts.
				if(obj != null && obj.ID > 0)
				{
					items.Add(obj);
				}
				index = pos + xml_node.Length;
				xml_node = GetNode("alert_setting", ref xdata, index, 1);
				pos = xmlnode_position;
			}
			return items;
		}

		/// <summary>
		/// Fills the given or a new DTDBAlertSetting from one node; null or empty text returns
		/// null.
		/// </summary>
		public DTDBAlertSetting GetAlertSettingByXML(DTDBAlertSetting item, ref string xdata)
		{
			if(xdata == null || xdata.Length <= 0)
			{
				return null;
			}

			if(item == null)
			{
				item = new DTDBAlertSetting();
			}
			item.name = GetNodeContent("name", ref xdata, 0, 0);
			item.id = ToInt64(GetParam("id", ref xdata), 0);
			item.code = GetParam("code", ref xdata);
			item.type = ToInt(GetNodeParam("type", "id", ref xdata), 0);
			item.status = ToInt(GetNodeParam("status", "id", ref xdata), 0);
			item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata, 0, 0));
			item.user = ToInt64(GetNodeParam("user", "id", ref xdata), 0);
			item.cuser = ToInt64(GetNodeParam("cuser", "id", ref xdata), 0);
			item.duser = ToInt64(GetNodeParam("duser", "id", ref xdata), 0);
			item.view_type = ToInt(GetNodeParam("view_type", "id", ref xdata), 0);
			item.type1 = ToInt(GetNodeParam("type1", "id", ref xdata), 0);
			item.mode = ToInt(GetNodeContent("mode", ref xdata, 0, 0), 0);
			item.channel_type = ToInt(GetNodeParam("channel_type", "id", ref xdata), 0);
			item.dt_parameter = ToInt(GetNodeParam("dt_parameter", "id", ref xdata), 0);
			// Delays, flags and the other integer settings come from node contents and fall back
			// to 0 when they are missing or not numeric.
			item.next_alert_delay = ToInt(GetNodeContent("next_alert_delay", ref xdata, 0, 0), 0);
			item.new_alert_delay = ToInt(GetNodeContent("new_alert_delay", ref xdata, 0, 0), 0);
			item.enable_clear_alert = ToInt(GetNodeContent("enable_clear_alert", ref xdata, 0, 0), 0);
			item.delivery_type = ToInt(GetNodeContent("delivery_type", ref xdata, 0, 0), 0);
			item.check_min_max = ToInt(GetNodeContent("check_min_max", ref xdata, 0, 0), 0);
			item.new_alert_delay_clear = ToInt(GetNodeContent("new_alert_delay_clear", ref xdata, 0, 0), 0);
			item.connected_alert_setting = ToInt(GetNodeContent("connected_alert_setting", ref xdata, 0, 0), 0);
			item.connected_alert_setting1 = ToInt(GetNodeContent("connected_alert_setting1", ref xdata, 0, 0), 0);
			item.notification_type = ToInt(GetNodeContent("notification_type", ref xdata, 0, 0), 0);
			item.notification_settings = GetNodeContent("notification_settings", ref xdata, 0, 0);
			// Four min/max threshold pairs, numbered alert through alert3, are read as doubles
			// with a 0 fallback. Each pair has matching text, values, sound and color strings
			// below.
			item.alert_min = ToDouble(GetNodeContent("alert_min", ref xdata, 0, 0), 0);
			item.alert_max = ToDouble(GetNodeContent("alert_max", ref xdata, 0, 0), 0);
			item.alert1_min = ToDouble(GetNodeContent("alert1_min", ref xdata, 0, 0), 0);
			item.alert1_max = ToDouble(GetNodeContent("alert1_max", ref xdata, 0, 0), 0);
			item.alert2_min = ToDouble(GetNodeContent("alert2_min", ref xdata, 0, 0), 0);
			item.alert2_max = ToDouble(GetNodeContent("alert2_max", ref xdata, 0, 0), 0);
			item.alert3_min = ToDouble(GetNodeContent("alert3_min", ref xdata, 0, 0), 0);
			item.alert3_max = ToDouble(GetNodeContent("alert3_max", ref xdata, 0, 0), 0);
			item.alert_text = GetNodeContent("alert_text", ref xdata, 0, 0);
			item.alert1_text = GetNodeContent("alert1_text", ref xdata, 0, 0);
			item.alert2_text = GetNodeContent("alert2_text", ref xdata, 0, 0);
			item.alert3_text = GetNodeContent("alert3_text", ref xdata, 0, 0);
			item.alert_values = GetNodeContent("alert_values", ref xdata, 0, 0);
			item.alert1_values = GetNodeContent("alert1_values", ref xdata, 0, 0);
			item.alert2_values = GetNodeContent("alert2_values", ref xdata, 0, 0);
			item.alert3_values = GetNodeContent("alert3_values", ref xdata, 0, 0);
			item.alert_sound = GetNodeContent("alert_sound", ref xdata, 0, 0);
			item.alert1_sound = GetNodeContent("alert1_sound", ref xdata, 0, 0);
			item.alert2_sound = GetNodeContent("alert2_sound", ref xdata, 0, 0);
			item.alert3_sound = GetNodeContent("alert3_sound", ref xdata, 0, 0);
			item.alert_color = GetNodeContent("alert_color", ref xdata, 0, 0);
			item.alert1_color = GetNodeContent("alert1_color", ref xdata, 0, 0);
			item.alert2_color = GetNodeContent("alert2_color", ref xdata, 0, 0);
			item.alert3_color = GetNodeContent("alert3_color", ref xdata, 0, 0);

			// The template is kept as a plain id, not an object.
			item.template = ToInt64(GetNodeParam("template", "id", ref xdata), 0);

			// Unlike GetAlertByXML, the patient is attached only when its id is positive, so a
			// setting without a patient keeps any patient_obj already on a reused item.
			DTDBPatient o_patient = new DTDBPatient();
			o_patient.id = ToInt64(GetNodeParam("patient", "id", ref xdata), 0);
			if(o_patient.id > 0)
			{
				item.patient_obj = o_patient;
			}

			// The session link likewise is set only for a positive id.
			DTDBSession o_session = new DTDBSession();
			o_session.id = ToInt64(GetNodeParam("dt_session", "id", ref xdata), 0);
			if(o_session.id > 0)
			{
				item.session_obj = o_session;
			}

			return item;
		}



	}
}
