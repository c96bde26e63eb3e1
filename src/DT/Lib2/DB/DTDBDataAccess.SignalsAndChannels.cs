/*
 * Fetches and creates measurement result values, signals and channels on a remote server through
 * XML endpoints, and converts channel sample arrays to and from packed Base64 bytes. Each request
 * method first clears the shared errorString and error fields, then builds a GET query or a POST
 * table that includes login data. It reads the response and returns null when the response is
 * empty or when checkForErrorByXML reports an error. List methods walk the response node by node
 * and pass each node's text to the matching ByXML parser, which fills a new or given object field
 * by field; single-item and add methods parse only the first matching node. DecodeArray3Double and
 * GetChannelDataBytes use the same row-major index, so bytes written by one decode back to the
 * same array with the other.
 */
using System;
using System.Data;
using System.Threading.Tasks;

using GALRALIX.Lib.Base;
using GALRALIX.Lib.Data;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DO;



namespace GALRALIX.DT.Lib2.DB
{		
	public partial class DTDBDataAccess : DTObjectBase 
	{
		// *** BEGINING OF CH result *** //
		public DTDBResultValue GetResultValueByXML (DTDBResultValue item, ref string xdata)
		{
			// Parses one result value record from XML text and returns null for null or empty
			// text. When item is given it is filled in place and returned; otherwise a new
			// DTDBResultValue is created and filled.
			if (xdata==null || xdata.Length <= 0) return null;
			if (item==null) 
			{
				item = new DTDBResultValue ();
			} 
			
			// name is taken from parameter_code, the same text that is stored in parameter_code
			// below, so both fields end up equal.
			item.name = GetParam ("parameter_code", ref xdata, 0); //It needs a name
			item.id = ToInt64 (GetParam ("id", ref xdata, 0), 0);
			item.measurement = ToInt64 (GetParam ("measurement", ref xdata, 0), 0);
			item.parameter = ToInt64 (GetParam ("parameter", ref xdata, 0), 0);
			item.size = ToInt (GetParam ("size", ref xdata, 0), 0);
			item.step = ToInt (GetParam ("step", ref xdata, 0), 0);
			item.parameter_code = GetParam ("parameter_code", ref xdata, 0);
			item.type = ToInt (GetParam ("parameter_type", ref xdata, 0), 0);
			item.test = ToInt (GetParam ("parameter_test", ref xdata, 0), 0);
			item.group = ToInt (GetParam ("parameter_group", ref xdata, 0), 0);
			// vd and vt are read with GetNodeContent, unlike the fields above, which use GetParam.
			item.vd = ToDouble (GetNodeContent ("vd", ref xdata, 0, 0), 0);
			item.vt = GetNodeContent ("vt", ref xdata, 0, 0);
						
			return item;
		}
		
		/// <summary>
		/// Fetches a single result value by id from x_measurement_parameter1.xml and parses the
		/// first record in the reply.
		/// </summary>
		public async Task<DTDBResultValue1> GetResultValue1 (int t, int t1, long id)
		{
			// The error fields are reset first, so a failure left by an earlier call on this
			// instance is not read as this call's failure. They are shared instance state, so read
			// them right after awaiting this call and before starting another one.
			errorString = "";
			error = 0;

			// The query carries the login string from GetLoginStrAsync plus t, t1 and the record
			// id, all appended as plain text.
			string sUrl = ServerUrl + "x_measurement_parameter1.xml?" + await GetLoginStrAsync () + "&t=" + t.ToString () + "&t1=" + t1.ToString () + "&id=" + id.ToString ();

			// When the MobileApp setting is above zero, view_mode=10 is added to the query;
			// GetResultValues1 applies the same rule.
			if (GetAppSettingInt ("MobileApp") > 0) {
				sUrl += "&view_mode=10";
			}
			
			// The reply is awaited as one string, which every later step searches by node name.
			string xdata = await ReadURL (sUrl);
			
			// A null or empty body counts as a connection failure: error becomes 1, errorString is
			// set, and null is returned.
			if (xdata == null || xdata.Length<=0) 
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			// Any positive result from checkForErrorByXML aborts with null; this method sets no
			// error fields of its own in that case.
			if (checkForErrorByXML (ref xdata) > 0) 
			{
				return null;
			}
			
			// Only the first measurement_parameter1 node is kept, so the parser sees exactly one
			// record.
			xdata = GetNode ("measurement_parameter1", ref xdata, 0, 0);
			return GetResultValue1ByXML (null, ref xdata);
		}

		/// <summary>
		/// Lists result values filtered by measurement, parameter, step, test and group. Filters
		/// left at zero are still sent as query values.
		/// </summary>
		public async Task<DSArrayList<DTDBResultValue1>> GetResultValues1 (int t, int t1, long dt_measurement, int parameter = 0, int step = 0, int test = 0, int group = 0)
		{
			errorString = "";
			error = 0;
										
			// dt_measurement is appended last; every filter is sent, whatever its value.
			string sUrl = ServerUrl + "x_measurement_parameter1.xml?" + await GetLoginStrAsync ()  + "&t=" + t.ToString () + "&t1=" + t1.ToString ()
				+ "&parameter=" + parameter.ToString () + "&step=" + step.ToString () + "&test=" + test.ToString () + "&group=" + group.ToString ()
				+ "&dt_measurement=" + dt_measurement.ToString ();

			// Same MobileApp rule as GetResultValue1.
			if (GetAppSettingInt ("MobileApp") > 0) {
				sUrl += "&view_mode=10";
			}
			
			string xdata = await ReadURL (sUrl);
			
			if (xdata == null || xdata.Length<=0) 
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
		
			if (checkForErrorByXML (ref xdata) > 0) 
			{
				return null;
			}						

			// A list is returned even when nothing matches. Null therefore means a failed request,
			// and an empty list means the request succeeded with no records.
			DSArrayList<DTDBResultValue1> list = new DSArrayList<DTDBResultValue1> ();

			//Optimization for big size
			if (xdata.Length > 500000) 
			{
				// For replies over 500000 characters, the text is cut at every closing tag instead
				// of being searched node by node. With three records the split gives four pieces:
				// three that each end just before a closing tag, and the trailing text after the
				// last tag, which the loop bound Length-1 skips.
				string[] sList = xdata.Split (new string[] { "</measurement_parameter1>" }, StringSplitOptions.None);
				if (sList != null && sList.Length > 1)
				{
					// The first piece also holds everything before the first record, so it is
					// replaced with the first node taken from the whole reply.
					sList [0] = GetNode ("measurement_parameter1", ref xdata, 0, 0);
					for (int i=0; i<sList.Length-1; i++) 
					{						
						// Records whose ID is not positive are dropped, both here and in the
						// default loop below.
						DTDBResultValue1 item = GetResultValue1ByXML (null, ref sList [i]); //This passes by reference
						if (item != null && item.ID > 0)
						{
							list.Add (item);
						}
					}
				}
				// If the reply has no closing tag, the split yields a single piece and an empty
				// list is returned.
				return list;
			} 	

			// Default path: search from position for the next node, parse it, then move position
			// past it.
			int position = 0;				
			//Default
			string sNode = GetNode ("measurement_parameter1", ref xdata, position, 1);
			// xmlnode_position is read right after each GetNode call; this loop takes it as the
			// start index of the node just found. The next GetNode call replaces it, so it cannot
			// be read later.
			int nextposition = xmlnode_position;
			while (sNode != null && sNode.Length >0) {
				DTDBResultValue1 item = GetResultValue1ByXML (null, ref sNode); //This passes by reference
				if (item != null && item.ID > 0) {
					list.Add (item);
				}

				// The next search starts just after the node that was read. For example, a node
				// found at index 120 with 300 characters moves position to 420. The loop ends when
				// GetNode returns null or an empty string.
				position = nextposition + sNode.Length;
				sNode = GetNode ("measurement_parameter1", ref xdata, position, 1);
				nextposition = xmlnode_position;
			}
			
			return list;
		}

		/// <summary>
		/// Uses the same field mapping as GetResultValueByXML, but fills a DTDBResultValue1. Null
		/// or empty text gives null, and a given item is filled in place.
		/// </summary>
		public DTDBResultValue1 GetResultValue1ByXML (DTDBResultValue1 item, ref string xdata)
		{
			if (xdata==null || xdata.Length <= 0) return null;
			if (item==null)
			{
				item = new DTDBResultValue1 ();
			}

			// As in GetResultValueByXML, name mirrors parameter_code.
			item.name = GetParam ("parameter_code", ref xdata, 0); //It needs a name
			item.id = ToInt64 (GetParam ("id", ref xdata, 0), 0);
			item.measurement = ToInt64 (GetParam ("measurement", ref xdata, 0), 0);
			item.parameter = ToInt64 (GetParam ("parameter", ref xdata, 0), 0);
			item.size = ToInt (GetParam ("size", ref xdata, 0), 0);
			item.step = ToInt (GetParam ("step", ref xdata, 0), 0);
			item.parameter_code = GetParam ("parameter_code", ref xdata, 0);
			item.type = ToInt (GetParam ("parameter_type", ref xdata, 0), 0);
			item.test = ToInt (GetParam ("parameter_test", ref xdata, 0), 0);
			item.group = ToInt (GetParam ("parameter_group", ref xdata, 0), 0);
			item.vd = ToDouble (GetNodeContent ("vd", ref xdata, 0, 0), 0);
			item.vt = GetNodeContent ("vt", ref xdata, 0, 0);
						
			return item;
		}
		// *** END OF measurement results *** //
		
		// *** BEGINING OF Signal *** //
		public async Task<DTDBSignal> GetSignal (int t, int t1, long id)
		{
			// Fetches one signal by id. Unlike the result value requests, no view_mode is added.
			errorString = "";
			error = 0;
			
			// The query holds only login, t, t1 and id.
			string sUrl = ServerUrl + "x_signal.xml?" + await GetLoginStrAsync () + "&t=" + t.ToString () + "&t1=" + t1.ToString () + "&id=" + id.ToString ();
			
			string xdata = await ReadURL (sUrl);
			
			if (xdata == null || xdata.Length<=0) 
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if (checkForErrorByXML (ref xdata) > 0) 
			{
				return null;
			}
			
			// Only the first signal node of the reply is parsed.
			xdata = GetNode ("signal", ref xdata, 0, 0);
			return GetSignalByXML (null, ref xdata);
		}

		/// <summary>
		/// Lists signals filtered by type, status, patient, session, test, measurement and a date
		/// range.
		/// </summary>
		public async Task<DSArrayList<DTDBSignal>> GetSignals (int t, int t1, int type, int status, long dt_patient, long dt_session, int test, long dt_measurement, DSDateTime sdate, DSDateTime edate)
		{
			errorString = "";
			error = 0;
										
			// sdate and edate are sent as yyyy-MM-dd-HH-mm text. A null date still sends the
			// parameter, with an empty value, rather than leaving it out.
			string sUrl = ServerUrl + "x_signal.xml?" + await GetLoginStrAsync ()  + "&t=" + t.ToString () + "&t1=" + t1.ToString () 
				+ "&type=" + type.ToString () + "&status=" + status.ToString () 
				+ "&patient=" + dt_patient.ToString () + "&dt_session=" + dt_session.ToString () 
				+ "&test=" + test.ToString () + "&dt_measurement=" + dt_measurement.ToString ()
				+ "&sdate=" + (sdate!=null ? sdate.ToStringDateTime ("yyyy-MM-dd-HH-mm") : "")
				+ "&edate=" + (edate!=null ? edate.ToStringDateTime ("yyyy-MM-dd-HH-mm") : "");
			
			string xdata = await ReadURL (sUrl);
			
			if (xdata == null || xdata.Length<=0) 
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
		
			if (checkForErrorByXML (ref xdata) > 0) 
			{
				return null;
			}						

			// As with result values, an empty list means success with no matching signals, while
			// null means the request failed.
			DSArrayList<DTDBSignal> list = new DSArrayList<DTDBSignal> ();

			int position = 0;				
			//Default
			string sNode = GetNode ("signal", ref xdata, position, 1);
			int nextposition = xmlnode_position;
			// Same position walk as GetResultValues1, with no split path for large replies.
			// Signals with a non-positive ID are skipped.
			while (sNode != null && sNode.Length >0) {
				DTDBSignal item = GetSignalByXML (null, ref sNode); //This passes by reference
				if (item != null && item.ID > 0) {
					list.Add (item);
				}

				position = nextposition + sNode.Length;
				sNode = GetNode ("signal", ref xdata, position, 1);
				nextposition = xmlnode_position;
			}
			
			return list;
		}

		/// <summary>
		/// Maps one signal node onto item, or onto a new DTDBSignal when item is null. Null or
		/// empty text gives null.
		/// </summary>
		public DTDBSignal GetSignalByXML (DTDBSignal item, ref string xdata)
		{
			if (xdata==null || xdata.Length <= 0) return null;
			if (item==null)
			{
				item = new DTDBSignal ();
			}

			// name, id and code come from GetParam, while type, status and the user ids come from
			// the id value of their child nodes through GetNodeParam.
			item.name = GetParam ("name", ref xdata, 0); //It needs a name
			item.id = ToInt64 (GetParam ("id", ref xdata, 0), 0);
			item.code = GetParam ("code", ref xdata, 0);
			item.type = ToInt (GetNodeParam ("type", "id", ref xdata, 0), 0);
			item.status = ToInt (GetNodeParam ("status", "id", ref xdata, 0), 0);
			item.cdate = GetDateTime (GetNodeContent ("cdate", ref xdata, 0, 0));
			item.user = ToInt64 (GetNodeParam ("user", "id", ref xdata, 0), 0);
			item.cuser = ToInt64 (GetNodeParam ("cuser", "id", ref xdata, 0), 0);
			item.duser = ToInt64 (GetNodeParam ("duser", "id", ref xdata, 0), 0);			
			item.code1 = GetNodeContent ("code1", ref xdata, 0, 0);
			item.resdate = GetDateTime (GetNodeContent ("resdate", ref xdata, 0, 0));
			item.date = GetDateTime (GetNodeContent ("date", ref xdata, 0, 0));
			item.datetime_mode = ToInt (GetNodeContent ("datetime_mode", ref xdata, 0, 0), 0);
			// duration is read with -1 as the second argument, where the other numeric fields here
			// pass 0.
			item.duration = ToDouble (GetNodeContent ("duration", ref xdata, 0, 0), -1);

			item.data_mode1 = ToInt (GetNodeContent ("data_mode1", ref xdata, 1, 0), 0);
			item.data_chunk_duration = ToDouble (GetNodeContent ("data_chunk_duration", ref xdata, 0, 0), 0);

			// test is cast straight to DTTestType, so any integer in the reply is kept even if the
			// enum has no such member.
			item.test = (DTTestType)ToInt (GetNodeContent ("test", ref xdata, 0, 0), 0);
			item.test1 = ToInt (GetNodeContent ("test1", ref xdata, 0, 0), 0);
			item.test2 = ToInt (GetNodeContent ("test2", ref xdata, 0, 0), 0);			
			item.hw = ToInt (GetNodeContent ("hw", ref xdata, 0, 0), 0);
			item.hw1 = ToInt (GetNodeContent ("hw1", ref xdata, 0, 0), 0);
			item.nbchannels = ToInt (GetNodeContent ("nbchannels", ref xdata, 0, 0), 0);

			// The patient, session and measurement objects are always attached here, even when
			// their id is 0. After this method patient_obj, session_obj and measurement_obj are
			// never null. GetChannelByXML attaches them only for positive ids.
			DTDBPatient patient = new DTDBPatient ();
			patient.id = ToInt64 (GetNodeParam ("patient", "id", ref xdata, 0), 0);
			patient.name = GetNodeParam ("patient", "name", ref xdata, 0);
			patient.code = GetNodeParam ("patient", "code", ref xdata, 0);
			item.patient_obj = patient;

			DTDBSession session = new DTDBSession ();
			session.id = ToInt64 (GetNodeParam ("dt_session", "id", ref xdata, 0), 0);
			session.name = GetNodeParam ("dt_session", "name", ref xdata, 0);
			session.code = GetNodeParam ("dt_session", "code", ref xdata, 0);
			item.session_obj = session;

			DTDBMeasurement measurement = new DTDBMeasurement ();
			measurement.id = ToInt64 (GetNodeParam ("measurement", "id", ref xdata, 0), 0);
			item.measurement_obj = measurement;

			return item;
		}

		/// <summary>
		/// Creates a signal by POSTing to x_signal_add.xml, then parses the first signal node of
		/// the reply as the result.
		/// </summary>
		public async Task<DTDBSignal> AddSignal (int type, int status, long dt_session, long dt_patient, long dt_measurement, DTTestType test, int test1, int test2, int hw, int hw1, int nbchannels, string name, DSDateTime date, int datetime_mode, double duration, int data_mode1, double data_chunk_duration)
		{			
			errorString = "";
			error = 0;
				
			string sUrl = ServerUrl + "x_signal_add.xml";
			
			DSHashtable htPostData = new DSHashtable ();			

			// GetLoginStr returns the table to use, so its result replaces htPostData before any
			// field is added.
			htPostData = await GetLoginStr (htPostData);
			
			htPostData ["name"] = name;
			htPostData ["dt_session"] = dt_session;
			htPostData ["patient"] = dt_patient;
			// test is posted as its integer value.
			htPostData ["test"] = (int)test;
			htPostData ["type"] = type;
			htPostData ["status"] = status;
			htPostData ["hw"] = hw;
			htPostData ["nbchannels"] = nbchannels;
			htPostData ["duration"] = duration;
						
			// The date key is added only for a non-null date. All other fields are always posted,
			// zeros included.
			if (date!=null)
				htPostData ["date"] = date.ToStringDateTime ();

			htPostData ["data_mode1"] = data_mode1;
			htPostData ["data_chunk_duration"] = data_chunk_duration;

			htPostData ["test1"] = test1;
			htPostData ["test2"] = test2;
			htPostData ["hw1"] = hw1;
			htPostData ["datetime_mode"] = datetime_mode;
			htPostData ["measurement"] = dt_measurement;
						
			string xdata = await ReadURLPost (sUrl, htPostData);
			// The post table is cleared once the reply arrives, before the reply is checked.
			htPostData.Clear ();
									
			if (xdata == null || xdata.Length<=0) 
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if (checkForErrorByXML (ref xdata) > 0) 
			{
				return null;
			}
			
			// The reply's first signal node becomes the returned object, so its fields come from
			// the server, not from the arguments.
			xdata = GetNode ("signal", ref xdata, 0, 0);
			return GetSignalByXML (null, ref xdata);
		}
		
			
		// *** END OF Signal *** //
						
		// *** BEGINING OF CH Data *** //
		public async Task<DTDBChannel> GetChannel (int t, int t1, long id, int compress)
		{
			// Fetches one channel by id. compress is passed to the server, but whether the reply
			// is decompressed is decided by the compressed node that GetChannelByXML reads.
			errorString = "";
			error = 0;
			
			string sUrl = ServerUrl + "x_channel.xml?" + await GetLoginStrAsync () + "&t=" + t.ToString () + "&t1=" + t1.ToString () + "&id=" + id.ToString () + "&compress=" + compress.ToString ();
			
			string xdata = await ReadURL (sUrl);
			
			if (xdata == null || xdata.Length<=0) 
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if (checkForErrorByXML (ref xdata) > 0) 
			{
				return null;
			}
			
			xdata = GetNode ("channel", ref xdata, 0, 0);
			return GetChannelByXML (null, ref xdata);
		}

		/// <summary>
		/// Lists channels by category, type, status, patient, session, measurement, signal, test
		/// and date range.
		/// </summary>
		public async Task<DSArrayList<DTDBChannel>> GetChannels (int t, int t1, DTChCatType ch_cattype, int ch_type1, int status, long dt_patient, long dt_session, long dt_measurement, long signal, int test, DSDateTime sdate, DSDateTime edate, int compress)
		{
			errorString = "";
			error = 0;
										
			// ch_cattype is sent as its integer value, and null dates become empty parameters, as
			// in GetSignals.
			string sUrl = ServerUrl + "x_channel.xml?" + await GetLoginStrAsync () + "&t=" + t.ToString () + "&t1=" + t1.ToString () 
				+ "&ch_cattype=" + ((int)ch_cattype).ToString () + "&ch_type1=" + ch_type1.ToString ()
				+ "&status=" + status.ToString () 
				+ "&patient=" + dt_patient.ToString () + "&dt_session=" + dt_session.ToString () 
				+ "&test=" + test.ToString () + "&dt_measurement=" + dt_measurement.ToString () + "&signal=" + signal.ToString () 
				+ "&compress=" + compress.ToString ()
				+ "&sdate=" + (sdate!=null ? sdate.ToStringDateTime ("yyyy-MM-dd-HH-mm") : "")
				+ "&edate=" + (edate!=null ? edate.ToStringDateTime ("yyyy-MM-dd-HH-mm") : "");
			
			string xdata = await ReadURL (sUrl);
			
			if (xdata == null || xdata.Length<=0) 
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
		
			if (checkForErrorByXML (ref xdata) > 0) 
			{
				return null;
			}						

			// Empty list on success with no channels; null on a failed request.
			DSArrayList<DTDBChannel> list = new DSArrayList<DTDBChannel> ();

			int position = 0;				
			//Default
			string sNode = GetNode ("channel", ref xdata, position, 1);
			int nextposition = xmlnode_position;
			// Same position walk as GetSignals. Each parsed channel may carry decompressed sample
			// text, so large replies are handled one node at a time.
			while (sNode != null && sNode.Length >0) {
				DTDBChannel item = GetChannelByXML (null, ref sNode); //This passes by reference
				if (item != null && item.ID > 0) {
					list.Add (item);
				}

				position = nextposition + sNode.Length;
				sNode = GetNode ("channel", ref xdata, position, 1);
				nextposition = xmlnode_position;
			}
			
			return list;
		}
		
		/// <summary>
		/// Fills a DTDBChannel from one channel node, including axis scales, filters, labels,
		/// linked ids and sample data. Null or empty text gives null.
		/// </summary>
		public DTDBChannel GetChannelByXML (DTDBChannel item, ref string xdata)
		{
			if (xdata==null || xdata.Length <= 0) return null;
			if (item==null)
			{
				item = new DTDBChannel ();
			}

			// name, id and code come from GetParam; most of the other fields come from node
			// contents.
			item.name = GetParam ("name", ref xdata, 0); //It needs a name
			item.id = ToInt64 (GetParam ("id", ref xdata, 0), 0);
			item.name_code = GetNodeContent ("name_code", ref xdata, 0, 0);
			item.code = GetParam ("code", ref xdata, 0);
			// ch_cattype is taken from the id value of its node and cast to DTChCatType without a
			// range check.
			item.ch_cattype = (DTChCatType) ToInt (GetNodeParam ("ch_cattype", "id", ref xdata, 0), 0);
			item.ch_type1 = ToInt (GetNodeContent ("ch_type1", ref xdata, 0, 0), 0);
			item.ch_type2 = ToInt (GetNodeContent ("ch_type2", ref xdata, 0, 0), 0);

			// ch_type1 is passed through DTDefinitions.CheckChType1 together with ch_cattype, so
			// this line must stay after both reads. The stored ch_type1 may therefore differ from
			// the value in the reply.
			item.ch_type1 = DTDefinitions.CheckChType1 (item.ch_cattype, item.ch_type1);

			item.channel_type_ref1 = ToInt (GetNodeContent ("channel_type_ref1", ref xdata, 0, 0), 0);
			item.channel_type_ref2 = ToInt (GetNodeContent ("channel_type_ref2", ref xdata, 0, 0), 0);
			item.status = ToInt (GetNodeParam ("status", "id", ref xdata, 0), 0);
			item.cdate = GetDateTime (GetNodeContent ("cdate", ref xdata, 0, 0));
			item.user = ToInt64 (GetNodeParam ("user", "id", ref xdata, 0), 0);
			item.cuser = ToInt64 (GetNodeParam ("cuser", "id", ref xdata, 0), 0);
			item.duser = ToInt64 (GetNodeParam ("duser", "id", ref xdata, 0), 0);
			item.code1 = GetNodeContent ("code1", ref xdata, 0, 0);
			item.param = GetNodeContent ("param", ref xdata, 0, 0);
			item.resdate = GetDateTime (GetNodeContent ("resdate", ref xdata, 0, 0));
			item.date = GetDateTime (GetNodeContent ("date", ref xdata, 0, 0));
			item.datetime_mode = ToInt (GetNodeContent ("datetime_mode", ref xdata, 0, 0), 0);

			item.pos = ToInt (GetNodeContent ("pos", ref xdata, 0, 0), 0);
			item.size = ToInt64 (GetNodeContent ("size", ref xdata, 0, 0), 0);

			item.mode = ToInt (GetNodeContent ("mode", ref xdata, 0, 0), 0);
			item.data_mode = ToInt (GetNodeContent ("data_mode", ref xdata, 0, 0), 0);
			item.data_mode1 = ToInt (GetNodeContent ("data_mode1", ref xdata, 0, 0), 0);
			item.data_chunk_size = ToInt (GetNodeContent ("data_chunk_size", ref xdata, 0, 0), 0);
			item.view_type = ToInt (GetNodeContent ("view_type", ref xdata, 0, 0), 0);
			item.view_type1 = ToInt (GetNodeContent ("view_type1", ref xdata, 0, 0), 0);

			item.frequency = ToDouble (GetNodeContent ("frequency", ref xdata, 0, 0), 0);

			item.ystep = ToDouble (GetNodeContent ("ystep", ref xdata, 0, 0), 0);
			item.ystart = ToDouble (GetNodeContent ("ystart", ref xdata, 0, 0), 0);
			item.ysize = ToDouble (GetNodeContent ("ysize", ref xdata, 0, 0), 0);
			item.xstep = ToDouble (GetNodeContent ("xstep", ref xdata, 0, 0), 0);
			item.xstart = ToDouble (GetNodeContent ("xstart", ref xdata, 0, 0), 0);
			item.xsize = ToDouble (GetNodeContent ("xsize", ref xdata, 0, 0), 0);
			item.zstep = ToDouble (GetNodeContent ("zstep", ref xdata, 0, 0), 0);
			item.zstart = ToDouble (GetNodeContent ("zstart", ref xdata, 0, 0), 0);
			item.zsize = ToDouble (GetNodeContent ("zsize", ref xdata, 0, 0), 0);
			item.tstep = ToDouble (GetNodeContent ("tstep", ref xdata, 0, 0), 0);
			item.tstart = ToDouble (GetNodeContent ("tstart", ref xdata, 0, 0), 0);
			item.tsize = ToDouble (GetNodeContent ("tsize", ref xdata, 0, 0), 0);
			item.vstep = ToDouble (GetNodeContent ("vstep", ref xdata, 0, 0), 0);
			item.vstart = ToDouble (GetNodeContent ("vstart", ref xdata, 0, 0), 0);
			item.vsize = ToDouble (GetNodeContent ("vsize", ref xdata, 0, 0), 0);
			item.invalid_value = ToDouble (GetNodeContent ("invalid_value", ref xdata, 0, 0), -999999);
			item.invalid_min = ToDouble (GetNodeContent ("invalid_min", ref xdata, 0, 0), 0);
			item.invalid_max = ToDouble (GetNodeContent ("invalid_max", ref xdata, 0, 0), 0);
			
			item.filters_high_pass = ToDouble (GetNodeContent ("filters_high_pass", ref xdata, 0, 0), 0);
			item.filters_low_pass = ToDouble (GetNodeContent ("filters_low_pass", ref xdata, 0, 0), 0);
			item.filters_notch = ToDouble (GetNodeContent ("filters_notch", ref xdata, 0, 0), 0);
			item.filter1_type = ToInt (GetNodeContent ("filter1_type", ref xdata, 0, 0), 0);
			item.filter2_type = ToInt (GetNodeContent ("filter2_type", ref xdata, 0, 0), 0);
			item.view_filter_type = ToInt (GetNodeContent ("view_filter_type", ref xdata, 0, 0), 0);
			item.average_filter_type = ToInt (GetNodeContent ("average_filter_type", ref xdata, 0, 0), 0);
			item.filter1_settings = GetNodeContent ("filter1_settings", ref xdata, 0, 0);
			item.filter2_settings = GetNodeContent ("filter2_settings", ref xdata, 0, 0);
			item.view_filter_settings = GetNodeContent ("view_filter_settings", ref xdata, 0, 0);
			item.average_filter_settings = GetNodeContent ("average_filter_settings", ref xdata, 0, 0);
			item.sensor_type = ToInt (GetNodeContent ("sensor_type", ref xdata, 0, 0), 0);
			item.sensor_type1 = ToInt (GetNodeContent ("sensor_type1", ref xdata, 0, 0), 0);
			item.source_type = ToInt (GetNodeContent ("source_type", ref xdata, 0, 0), 0);

			item.amplification = ToDouble (GetNodeContent ("amplification", ref xdata, 0, 0), 0);

			item.sensor_name = GetNodeContent ("sensor_name", ref xdata, 0, 0);
			item.source_name = GetNodeContent ("source_name", ref xdata, 0, 0);
			item.filter_name = GetNodeContent ("filter_name", ref xdata, 0, 0);
			
			item.xlabel = GetNodeContent ("xlabel", ref xdata, 0, 0);
			item.ylabel = GetNodeContent ("ylabel", ref xdata, 0, 0);
			item.zlabel = GetNodeContent ("zlabel", ref xdata, 0, 0);
			item.tlabel = GetNodeContent ("tlabel", ref xdata, 0, 0);
			item.vlabel = GetNodeContent ("vlabel", ref xdata, 0, 0);
			
			// Each label type is cast to DSUnitType as a raw integer, with no check that the enum
			// defines it.
			item.xlabel_type = (DSUnitType)ToInt (GetNodeContent ("xlabel_type", ref xdata, 0, 0), 0);
			item.ylabel_type = (DSUnitType)ToInt (GetNodeContent ("ylabel_type", ref xdata, 0, 0), 0);
			item.zlabel_type = (DSUnitType)ToInt (GetNodeContent ("zlabel_type", ref xdata, 0, 0), 0);
			item.tlabel_type = (DSUnitType)ToInt (GetNodeContent ("tlabel_type", ref xdata, 0, 0), 0);
			item.vlabel_type = (DSUnitType)ToInt (GetNodeContent ("vlabel_type", ref xdata, 0, 0), 0);
			// graph_color is built from the node text by DSColor.FromObject.
			item.graph_color = DSColor.FromObject (GetNodeContent ("graph_color", ref xdata, 0, 0));

			item.min = ToDouble (GetNodeContent ("min", ref xdata, 0, 0), 0);
			item.max = ToDouble (GetNodeContent ("max", ref xdata, 0, 0), 0);
			item.bit = ToInt (GetNodeContent ("bit", ref xdata, 0, 0), 0);
			item.data_type = (DSDataType)ToInt (GetNodeContent ("data_type", ref xdata, 0, 0), 0);
			item.data_type1 = ToInt (GetNodeContent ("data_type1", ref xdata, 0, 0), 0);
			item.data_type2 = ToInt (GetNodeContent ("data_type2", ref xdata, 0, 0), 0);
			
			DTDBPatient patient = new DTDBPatient ();
			patient.id = ToInt64 (GetNodeParam ("patient", "id", ref xdata, 0), 0);
			patient.name = GetNodeParam ("patient", "name", ref xdata, 0);
			patient.code = GetNodeParam ("patient", "code", ref xdata, 0);
			// The linked patient, session, measurement and signal objects are attached only when
			// their id is above zero; otherwise those fields are left untouched.
			if (patient.id>0) 
			{
				item.patient_obj = patient;
			}

			DTDBSession session = new DTDBSession ();
			session.id = ToInt64 (GetNodeParam ("dt_session", "id", ref xdata, 0), 0);
			session.name = GetNodeParam ("dt_session", "name", ref xdata, 0);
			session.code = GetNodeParam ("dt_session", "code", ref xdata, 0);
			if (session.id>0) 
			{
				item.session_obj = session;
			}

			DTDBMeasurement measurement = new DTDBMeasurement ();
			measurement.id = ToInt64 (GetNodeParam ("measurement", "id", ref xdata, 0), 0);
			if (measurement.id>0) 
			{
				item.measurement_obj = measurement;
			}

			DTDBSignal signal = new DTDBSignal ();
			signal.id = ToInt64 (GetNodeParam ("signal", "id", ref xdata, 0), 0);
			if (signal.id>0) 
			{
				item.signal_obj = signal;
			}
						
			// Sample data arrives in the cd, cd_min and cd_max nodes. When compressed is 1 and cd
			// is non-empty, each non-empty part is Base64 decoded and then decompressed with
			// DeCompressStringB. When compressed is 1 but cd is empty, cd_min and cd_max are kept
			// as received.
			int compressed = ToInt (GetNodeContent ("compressed", ref xdata, 0, 0), 0);
			item.data = GetNodeContent ("cd", ref xdata, 0, 0);
			item.data_min = GetNodeContent ("cd_min", ref xdata, 0, 0);
			item.data_max = GetNodeContent ("cd_max", ref xdata, 0, 0);
			if (compressed==1 && item.data!=null && item.data!="")
			{
				// Convert.FromBase64String throws FormatException on malformed text. Nothing in
				// this method catches it, so the exception reaches the caller of GetChannelByXML.
				item.data = DSConvert.DeCompressStringB(Convert.FromBase64String(item.data));
				if (item.data_min!=null && item.data_min!="")
				{
					item.data_min = DSConvert.DeCompressStringB(Convert.FromBase64String(item.data_min));
				}
				if (item.data_max!=null && item.data_max!="")
				{
					item.data_max = DSConvert.DeCompressStringB(Convert.FromBase64String(item.data_max));
				}
			}
						
			return item;
		}
		
		/// <summary>
		/// Creates a channel from a DTChannel description and its sample data in one POST to
		/// x_channel_add.xml, then parses the reply's first channel node.
		/// </summary>
		public async Task<DTDBChannel> AddChannel (DTChannel ch, int status, long dt_session, long dt_patient, long dt_measurement, long signal, int pos, string data, string data_min, string data_max, int data_mode, int data_mode1, int data_chunk_size, int no_data, int compress)
		{			
			errorString = "";
			error = 0;
				
			string sUrl = ServerUrl + "x_channel_add.xml";

			DSHashtable htPostData = new DSHashtable ();
			
			htPostData = await GetLoginStr (htPostData);

			// ch must be non-null, because its members are read without a check.
			htPostData ["name"] = ch.name;
			htPostData ["ch_cattype"] = (int)ch.ch_cattype;
			htPostData ["ch_type1"] = ch.ch_type1;
			htPostData ["ch_type2"] = ch.ch_type2;
			htPostData ["channel_type_ref1"] = ch.channel_type_ref1;
			htPostData ["channel_type_ref2"] = ch.channel_type_ref2;
			
			// The form key code1 carries ch.name_code.
			htPostData ["code1"] = ch.name_code;
			htPostData ["param"] = ch.param;
			htPostData ["status"] = status;

			// Several keys are optional: date is sent only when StartDate is set, and
			// datetime_mode only when it is nonzero. Below, measurement and signal are sent only
			// when positive, and pos only when nonzero, so the server gets no key at all instead
			// of a zero.
			if (ch.StartDate!=null) htPostData ["date"] = ch.StartDate.ToStringDateTime ();
			if (ch.datetime_mode!=0) htPostData ["datetime_mode"] = ch.datetime_mode;

			htPostData ["dt_session"] = dt_session;
			htPostData ["patient"] = dt_patient;

			if (dt_measurement>0) htPostData ["measurement"] = dt_measurement;
			if (signal>0) htPostData ["signal"] = signal;
			if (pos!=0) htPostData ["pos"] = pos;
			htPostData ["size"] = ch.Size;
			htPostData ["data_mode"] = data_mode;
			htPostData ["data_mode1"] = data_mode1;
			htPostData ["data_chunk_size"] = data_chunk_size;
			htPostData ["mode"] = ch.mode;
			htPostData ["no_data"] = no_data;
			
			// view_type is always posted as 1.
			htPostData ["view_type"] = 1; //Set it as regular channel for now

			htPostData ["frequency"] = ch.Frequency;
			htPostData ["ystep"] = ch.YStep;
			htPostData ["ystart"] = ch.YStart;
			htPostData ["ysize"] = ch.YSize;
			htPostData ["xstep"] = ch.XStep;
			htPostData ["xstart"] = ch.XStart;
			htPostData ["xsize"] = ch.XSize;
			htPostData ["zstep"] = ch.ZStep;
			htPostData ["zstart"] = ch.ZStart;
			htPostData ["zsize"] = ch.ZSize;
			htPostData ["tstep"] = ch.TStep;
			htPostData ["tstart"] = ch.TStart;
			htPostData ["tsize"] = ch.TSize;
			htPostData ["vstep"] = ch.VStep;
			htPostData ["vstart"] = ch.VStart;
			htPostData ["vsize"] = ch.VSize;

			htPostData ["data_type"] = (int)ch.DataType;
			htPostData ["data_type1"] = ch.data_type1;
			htPostData ["data_type2"] = ch.data_type2;

			htPostData ["invalid_value"] = ch.invalid_value;
			htPostData ["invalid_min"] = ch.invalid_min;
			htPostData ["invalid_max"] = ch.invalid_max;

			htPostData ["filters_high_pass"] = ch.filters_high_pass;
			htPostData ["filters_low_pass"] = ch.filters_low_pass;
			htPostData ["filters_notch"] = ch.filters_notch;
			htPostData ["filter1_type"] = ch.filter1_type;
			htPostData ["filter2_type"] = ch.filter2_type;
			htPostData ["view_filter_type"] = ch.view_filter_type;
			htPostData ["average_filter_type"] = ch.average_filter_type;
			htPostData ["filter1_settings"] = ch.filter1_settings;
			htPostData ["filter2_settings"] = ch.filter2_settings;
			htPostData ["view_filter_settings"] = ch.view_filter_settings;
			htPostData ["average_filter_settings"] = ch.average_filter_settings;

			htPostData ["sensor_type"] = ch.sensor_type;
			htPostData ["sensor_type1"] = ch.sensor_type1;
			htPostData ["source_type"] = ch.source_type;

			htPostData ["amplification"] = ch.amplification;

			htPostData ["sensor_name"] = ch.sensor_name;
			htPostData ["source_name"] = ch.source_name;
			htPostData ["filter_name"] = ch.filter_name;

			htPostData ["xlabel"] = ch.XLabel;
			htPostData ["ylabel"] = ch.YLabel;
			htPostData ["zlabel"] = ch.ZLabel;
			htPostData ["tlabel"] = ch.TLabel;
			htPostData ["vlabel"] = ch.VLabel;

			htPostData ["xlabel_type"] = (int)ch.xlabel_type;
			htPostData ["ylabel_type"] = (int)ch.ylabel_type;
			htPostData ["zlabel_type"] = (int)ch.zlabel_type;
			htPostData ["tlabel_type"] = (int)ch.tlabel_type;
			htPostData ["vlabel_type"] = (int)ch.vlabel_type;

			// The null-conditional means a null color posts a null value instead of throwing.
			htPostData ["graph_color"] = ch.graph_color?.ToString ();
			htPostData ["min"] = ch.Min;
			htPostData ["max"] = ch.Max;
			htPostData ["bit"] = ch.bit;

			// With compress 1 and non-empty data, data is compressed with CompressObjecB and
			// Base64 encoded. data_min and data_max get the same treatment when they are
			// non-empty. The compress key is sent only in this case. For example, compress 1 with
			// data "" leaves compressed false, so the empty string is posted raw with no compress
			// key.
			bool compressed = false;
			if (compress==1 && data!=null) 
			{
				if (data is string == false || (data as string)!="") 
				{
					htPostData ["compress"] = compress;
					htPostData ["data"] = Convert.ToBase64String (DSConvert.CompressObjecB (data));
					if (data_min!=null) 
					{
						if (data_min is string == false || (data_min as string)!="") 
						{
							htPostData ["data_min"] = Convert.ToBase64String (DSConvert. CompressObjecB (data_min));
						}
					}
					if (data_max!=null) 
					{
						if (data_max is string == false || (data_max as string)!="") 
						{
							htPostData ["data_max"] = Convert.ToBase64String (DSConvert. CompressObjecB (data_max));
						}
					}
					compressed = true;
				}
			}
			
			// The uncompressed path posts data as it is, even when it is null. data_min and
			// data_max are added only when they are non-null and, for strings, non-empty.
			if (!compressed)
			{
				htPostData ["data"] = data;
				if (data_min!=null) 
				{
					if (data_min is string == false || (data_min as string)!="") 
					{
						htPostData ["data_min"] = data_min;
					}
				}
				if (data_max!=null) 
				{
					if (data_max is string == false || (data_max as string)!="") 
					{
						htPostData ["data_max"] = data_max;
					}
				}
			}

			// The table is cleared after the post, as in AddSignal.
			string xdata = await ReadURLPost (sUrl, htPostData);
			htPostData.Clear ();
									
			if (xdata == null || xdata.Length<=0) 
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if (checkForErrorByXML (ref xdata) > 0) 
			{
				return null;
			}
			
			xdata = GetNode ("channel", ref xdata, 0, 0);
			return GetChannelByXML (null, ref xdata);
		}

		/// <summary>
		/// Sends one more block of samples for an existing channel id to x_channel_add1.xml,
		/// together with size, start_nb, package_nb and the data modes. The reply's first channel
		/// node is parsed and returned.
		/// </summary>
		public async Task<DTDBChannel> AddChannel1 (long channel, int size, int startNb, int packageNb, Object data, Object data_min, Object data_max, int data_mode, int data_mode1, int compress)
		{
			errorString = "";
			error = 0;
			
			string sUrl = ServerUrl + "x_channel_add1.xml";
			
			DSHashtable htPostData = new DSHashtable ();			
			htPostData = await GetLoginStr (htPostData);
			
			htPostData ["channel"] = channel;
			
			htPostData ["size"] = size;
			htPostData ["start_nb"] = startNb;
			htPostData ["package_nb"] = packageNb;
			htPostData ["data_mode"] = data_mode;
			htPostData ["data_mode1"] = data_mode1;

			bool compressed = false;
			// data is an Object here, so the string test matters. Any non-string object counts as
			// present, while a string must also be non-empty before it is compressed.
			if (compress == 1 && data != null)
			{
				if (data is string == false || (data as string)!="") 
				{
					htPostData ["compress"] = compress;
					htPostData ["data"] = Convert.ToBase64String (DSConvert.CompressObjecB (data));
					if (data_min != null)
					{
						if (data_min is string == false || (data_min as string)!="")
						{
							htPostData ["data_min"] = Convert.ToBase64String (DSConvert.CompressObjecB (data_min));
						}
					}
					if (data_max != null)
					{
						if (data_max is string == false || (data_max as string)!="")
						{
							htPostData ["data_max"] = Convert.ToBase64String (DSConvert.CompressObjecB (data_max));
						}
					}
					compressed = true;
				}
			}
			
			if (!compressed)
			{
				// Here data may be any object, and it is placed in the table as is.
				htPostData ["data"] = data;
				if (data_min != null)
				{
					if (data_min is string == false || (data_min as string)!="")
					{
						htPostData ["data_min"] = data_min;
					}
				}
				if (data_max != null)
				{
					if (data_max is string == false || (data_max as string)!="")
					{
						htPostData ["data_max"] = data_max;
					}
				}
			}
			
			string xdata = await ReadURLPost (sUrl, htPostData);
			htPostData.Clear ();
			
			if (xdata == null || xdata.Length <= 0) 
			{
				errorString = "Internet Connection Error";
				error = 1;
				return null;
			}
			if (checkForErrorByXML (ref xdata) > 0) 
			{
				return null;
			}
			
			xdata = GetNode ("channel", ref xdata, 0, 0);
			return GetChannelByXML (null, ref xdata);
		}

		/// <summary>
		/// Turns Base64 sample text into a double[x, y, z] array of values stored as data_type. It
		/// returns null for null or empty text, undecodable Base64, zero decoded bytes, or any
		/// exception while values are being read.
		/// </summary>
		public double[,,] DecodeArray3Double (string key, ref string data, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
		{
			if (data==null || data=="") {
				return null;
			}

			// ysize and zsize of zero or less are treated as 1, so one- and two-dimensional data
			// run through the same loop.
			if (ysize<=0)
			{
				ysize = 1;
			}
			if (zsize<=0)
			{
				zsize = 1;
			}

			// The number of bytes per value comes from data_type and sets both the stride between
			// values and the derived xsize.
			int data_type_bytes = DSConvert.GetDataTypeBytes (data_type, 0, 0);
			
			byte[] xbytes = null;
			
			try {
				// Spaces are turned back into '+' before decoding, because the Base64 alphabet
				// uses '+' and has no space.
				xbytes = Convert.FromBase64String (data.Replace (" ", "+"));
			} catch (Exception) {
				return null;
			}

			if (xbytes == null || xbytes.Length==0)
			{
				return null;
			}

			// When xsize is not given, it is derived from the byte count. For example, 800 bytes
			// of an 8-byte type with ysize 2 and zsize 1 gives 800/(8*2*1)=50. Integer division
			// drops any trailing partial record.
			if (xsize <= 0)
			{
				xsize = xbytes.Length / (data_type_bytes * ysize * zsize);
			}

			double val = 0;
			double[,,] ch_data = null;

			// With a non-empty key, the array comes from DSWeakCache under that key with the
			// requested sizes; without a key, a new array is allocated.
			if ((key??"") != "") {
				ch_data = (double[,,]) DSWeakCache.G ().GetDouble3Array (key, false, xsize, ysize, zsize);
			} else {
				ch_data = new double[xsize, ysize, zsize];
			}
			
			try {
				for (int x = 0; x < xsize; x++)
				{
					for (int y = 0; y < ysize; y++)
					{
						for (int z = 0; z < zsize; z++)
						{
							// The index is row-major. With ysize 2 and zsize 3, cell (1,1,2) is
							// 1*6+1*3+2 = 11 and is read at byte offset 11 times data_type_bytes.
							// GetChannelDataBytes writes with the same formula.
							int index = x*ysize*zsize + y * zsize + z;

							val = 0.0;
							val = DSConvert.GetData (data_type, xbytes, data_type_bytes * index);

							ch_data[x, y, z] = val;
						}
					}
				}
			} catch {
				// Any exception inside the loop discards the partly filled array and returns null.
				return null; //Corrupted data
			}
			
			return ch_data;
		}

		/// <summary>
		/// Applies the same Base64 handling and size defaults as DecodeArray3Double, but hands the
		/// whole byte array to DSConvert.DecodeArray3DSData together with data_type1 and mode.
		/// </summary>
		public IDSData[,,] DecodeArray3DSData (string key, ref string data, DSDataType data_type, int data_type1, int mode, int xsize, int ysize, int zsize)
		{
			if (data==null || data=="") {
				return null;
			}
			
			if (ysize<=0)
			{
				ysize = 1;
			}
			if (zsize<=0)
			{
				zsize = 1;
			}
			
			byte[] xbytes = null;
			
			try {
				// Spaces become '+' here too before Base64 decoding.
				xbytes = Convert.FromBase64String (data.Replace (" ", "+"));
			} catch (Exception) {
				return null;
			}
			
			if (xbytes == null || xbytes.Length==0)
			{
				return null;
			}

			try { 
				// Any exception from the decoder turns into a null result.
				return DSConvert.DecodeArray3DSData (xbytes, data_type, data_type1, mode, xsize, ysize, zsize);
			} catch {
				return null;
			}
		}

		/// <summary>
		/// Packs data into bytes of data_type in the same row-major layout that DecodeArray3Double
		/// reads. Unlike the decoder, this method does not default the sizes. xsize, ysize and
		/// zsize must be positive and no larger than the dimensions of data.
		/// </summary>
		public byte[] GetChannelDataBytes (string key, double[,,] data, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
		{
			if (data == null) 
			{
				return null;
			}

			int data_type_bytes = DSConvert.GetDataTypeBytes (data_type, 0, 0);
			
			byte[] xbytes = null;

			// The buffer holds xsize*ysize*zsize values, for example 50*2*1*8 = 800 bytes for an
			// 8-byte type. With a key, the buffer comes from DSWeakCache instead of being
			// allocated.
			if ((key ?? "") != "") {
				xbytes = (byte[])DSWeakCache.G ().GetByteArray (key, false, xsize * ysize * zsize * data_type_bytes);
			} else {
				xbytes = new byte[xsize * ysize * zsize * data_type_bytes];
			}
			
			double val = 0;
			for (int x = 0; x < xsize; x++)
			{
				for (int y = 0; y < ysize; y++)
				{
					for (int z = 0; z < zsize; z++)
					{
						int index = x*ysize*zsize + y * zsize + z;

						val = data[x, y, z];
						// Each value is written at index times data_type_bytes, which mirrors the
						// read offset in DecodeArray3Double.
						DSConvert.SetData (data_type, xbytes, index * data_type_bytes, val);
					}
				}
			}				
			return xbytes;
		}

		/// <summary>
		/// Packs data with GetChannelDataBytes and returns it as Base64 text, which is the form
		/// DecodeArray3Double reads back.
		/// </summary>
		public string GetChannelDataBase64Encode (string key, double[,,] data, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
		{
			if (data == null) 
			{
				return null;
			}

			// A non-empty key gets the suffix _ba, so key ch7 caches its byte buffer as ch7_ba,
			// separate from any entry stored under ch7 itself.
			string key_backing_array = null;
			if ((key ?? "") != "") {
				key_backing_array = key + "_ba";
			}
			byte[] xbytes = GetChannelDataBytes (key_backing_array, data, data_type, mode, xsize, ysize, zsize);

			// The Base64 text is built from the whole buffer, so its length always matches
			// xsize*ysize*zsize values.
			return Convert.ToBase64String (xbytes);
		}
		
	}
}
