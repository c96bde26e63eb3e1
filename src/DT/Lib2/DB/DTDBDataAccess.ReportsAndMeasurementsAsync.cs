/*
 * Reads devices, reports, report values and measurements from the server and parses the XML
 * replies into objects. It can also change a measurement's status. Every method first clears the
 * shared errorString and error fields. It then builds a query string or POST body that starts with
 * the login string and sends it through ReadURL or ReadURLPost. An empty reply and a positive
 * checkForErrorByXML result both end in null. List methods read their items in one of two ways
 * depending on reply size: for large replies they split on the closing tag, and otherwise they
 * walk the nodes one by one using GetNode and the shared xmlnode_position field.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.File;
using GALRALIX.Lib.IO;
using GALRALIX.DT.Lib2.Config;
namespace GALRALIX.DT.Lib2.DB

{
  public partial class DTDBDataAccess: GALRALIX.DT.Lib2.Base.DTObjectBase
  {

    #region CODE  to get single item

    /// <summary>
    /// A positive id wins: the request then carries only the id. When id is zero or negative it
    /// carries hw_sn instead, sent as given. Returns null on an empty reply or when the error check
    /// fails.
    /// </summary>
    public async Task < DTDBDevice > GetDeviceWithParametersAsync (long id, string hw_sn, DSDateTime last_parameters_date, string last_parameters) {
      
      // Resets the shared error state so callers see only this call's outcome.
      errorString = "";
      error = 0;

      string url = ServerUrl + "x_device_edit.xml";
      string temp = "erttt=3535";

      // No separator is added before the login string here, so it follows the fixed leading pair
      // directly.
      temp = temp + await GetLoginStrAsync ();
      
      if (id > 0)
        temp = temp + "&id=" + id.ToString ();
      else
        temp = temp + "&hw_sn=" + hw_sn;
      temp = temp + "&edit_type=5"; //with parameters
      temp += "&last_parameters_datetime_mode=1";
      // If GetUserSync returns null, the null-conditional yields null and the concatenation adds
      // nothing, so client_timeregion is sent with an empty value.
      temp = temp + "&client_timeregion=" + GetUserSync ()?.timeregion;
      // The date is added through its string conversion without URL encoding, unlike
      // last_parameters on the next line.
      temp = temp + "&last_parameters_date=" + last_parameters_date;
      temp = temp + "&last_parameters=" + DSConvert.UrlEncode (last_parameters);

      var s = await ReadURLPost (url, temp);

      // A null or empty reply counts as a connection failure with error code 1.
      if (s == null || s.Length <= 0) {
        errorString = "Internet Connection Error";
        error = 1;
        return null;
      }

      // On a positive result the method returns null and leaves the error fields as that check
      // left them.
      if (checkForErrorByXML (ref s) > 0)
        return null;

      // Narrows s to the first device node, searched from position 0.
      s = GetNode ("device", ref s, 0, 0);

      // Passing null, unlike EditMeasurementAsync, makes the parser return a fresh object rather
      // than fill an existing one.
      return GetDeviceByXML (null, ref s);
    }
    #endregion

    #region CODE TO GET MULTIPLE Items 
    /// <summary>
    /// Sends every filter in the query string and adds order only when it is non-empty. Returns
    /// null on failure, or a list that may be empty when no report parses with a positive ID.
    /// </summary>
    public async Task<DSArrayList<DTDBReport>> GetReportsAsync (int t, int t1, int type, int status, long dt_patient, long dt_organization, long dt_department,
      long dt_session, long dt_measurement, DSDateTime sdate, DSDateTime edate,
      int max_items, string order) {
      
      errorString = "";
      error = 0;

      var server_url = ServerUrl;

      string url = server_url + "x_report.xml?" + await GetLoginStrAsync () + "&t=" + t.ToString () + "&t1=" + t1.ToString () + "&type=" + type.ToString () + "&status=" + status.ToString () + "&dt_patient=" + dt_patient.ToString () + "&dt_organization=" + dt_organization.ToString () + "&dt_department=" + dt_department.ToString () + "&dt_session=" + dt_session.ToString () + "&dt_measurement=" + dt_measurement.ToString ()
        + "&client_timeregion=" + GetUserSync ()?.timeregion
        + "&sdate=" + sdate + "&edate=" + edate + "&max_items=" + max_items.ToString ();
      if (order != null && order != "")
        url = url + "&order=" + order;

      var s = await ReadURL (url);
      if (s == null || s.Length <= 0) {
        errorString = "Internet Connection Error";
        error = 1;
        return null;
      }

      if (checkForErrorByXML (ref s) > 0)
        return null;

      DSArrayList<DTDBReport > list = new DSArrayList<DTDBReport>();
      // Large-reply path. Splitting on the closing tag leaves a trailing piece after the last tag,
      // and the loop bound Length - 1 skips it. For example,
      // "X<report>A</report><report>B</report>" splits into three pieces, and only pieces 0 and 1
      // are parsed.
      if (s.Length > 500000) {
 
        string[] tt = s.Split(new string[] { "</report>" }, StringSplitOptions.None);

        if (tt != null && tt.Length > 1) {
          // The first piece still holds whatever text precedes the first report, so it is replaced
          // by the node GetNode extracts. Later pieces are parsed as the raw text between one
          // closing tag and the next.
          tt[0] = GetNode("report", ref s, 0, 0);
          for (int i = 0; i < tt.Length - 1; i++) {
            var e = GetReportByXML(null, ref tt[i]);
            // Items that fail to parse or have a non-positive ID are dropped silently.
            if (e != null && e.ID > 0)
              list.Add(e);
          }
        }      
      }
      else {
        // Small-reply path. Each search resumes at the found node's position plus its length. For
        // example, a node found at 120 with length 80 makes the next search start at 200. The loop
        // stops when GetNode returns null or an empty string.
        int start_pos = 0;
        string ss = GetNode ("report", ref s, start_pos, 1);
        // Read right after each GetNode call, because the next call reassigns this shared field.
        int ss_pos = xmlnode_position;
        while (ss != null && ss.Length > 0) {
          
          var e = GetReportByXML (null, ref ss);
          if (e != null && e.ID > 0)
            list.Add (e);
          start_pos = ss_pos + ss.Length;
          ss = GetNode ("report", ref s, start_pos, 1);
          ss_pos = xmlnode_position;
        }
      }
      return list;
    }
    #endregion
    /// <summary>
    /// Follows the same fetch, check and two-path parse as GetReportsAsync, but for
    /// report_parameter nodes. ritem goes out under the name item, and ritem, val, val1 and param
    /// are concatenated without URL encoding.
    /// </summary>
    public async Task<DSArrayList<DTDBReportValue >> GetReportValuesAsync (int t, int t1, long dt_patient, long dt_organization, long dt_department, long dt_report,
      int groupby, DSDateTime sdate, DSDateTime edate, int type, int page, int table, int axis, int axis1, string ritem, string val, string val1, int test, string param) {
      
      errorString = "";
      error = 0;

      var server_url = ServerUrl;
      
      string url = server_url + "x_report_value.xml?" + await GetLoginStrAsync () + "&t=" + t.ToString () + "&t1=" + t1.ToString () + "&dt_patient=" + dt_patient.ToString () + "&dt_organization=" + dt_organization.ToString () + "&dt_department=" + dt_department.ToString () + "&dt_report=" + dt_report.ToString () + "&groupby=" + groupby.ToString () 
        + "&client_timeregion=" + GetUserSync ()?.timeregion
        + "&sdate=" + sdate + "&edate=" + edate + "&type=" + type.ToString () + "&page=" + page.ToString() + "&table=" + table.ToString() + "&axis=" + axis.ToString() + "&axis1=" + axis1.ToString() 
       + "&item=" + ritem + "&val=" + val + "&val1=" + val1 + "&test=" + test.ToString() + "&param=" + param;

      var s = await ReadURL (url);
      if (s == null || s.Length <= 0) {
        errorString = "Internet Connection Error";
        error = 1;
        return null;
      }

      if (checkForErrorByXML (ref s) > 0)
        return null;

      DSArrayList<DTDBReportValue> list = new DSArrayList<DTDBReportValue>();
      // Same threshold and split rule as the report path; the trailing piece after the last
      // closing tag is skipped.
      if (s.Length > 500000) {
        string[] tt = s.Split(new string[] { "</report_parameter>" }, StringSplitOptions.None);
        if (tt != null && tt.Length > 1) {
          tt[0] = GetNode("report_parameter", ref s, 0, 0);
          for (int i = 0; i < tt.Length - 1; i++) {
            var e = GetReportValueByXML(null, ref tt[i]);
            if (e != null && e.ID > 0)
              list.Add(e);
          }
        }
        
      }
      else {
        int start_pos = 0;
        string ss = GetNode ("report_parameter", ref s, start_pos, 1);
        int ss_pos = xmlnode_position;
        while (ss != null && ss.Length > 0) {
          
          var e = GetReportValueByXML (null, ref ss);
          if (e != null && e.ID > 0)
            list.Add (e);
          start_pos = ss_pos + ss.Length;
          ss = GetNode ("report_parameter", ref s, start_pos, 1);
          ss_pos = xmlnode_position;
        }
      }
      return list;
    }
    #region CODE TO GET MULTIPLE Items 
    /// <summary>
    /// Same pattern as GetReportsAsync for measurement nodes. Here search is the only value passed
    /// through UrlEncode.
    /// </summary>
    public async Task<DSArrayList<DTDBMeasurement>> GetMeasurementsAsync(int t, int t1,int type, int status,long cat, long dt_patient, long dt_session, long dt_organization, long dt_department, int test, int test1,
      DSDateTime sdate, DSDateTime edate, string search,int max_items, string order)
    {
      errorString = "";
      error = 0;
      
      var server_url = ServerUrl;
  
      string url = server_url + "x_measurement.xml?" + await GetLoginStrAsync() + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&type=" + type.ToString() + "&status=" + status.ToString() + "&cat=" + cat.ToString() + "&dt_patient=" + dt_patient.ToString() + "&dt_session=" + dt_session.ToString()
        + "&dt_organization=" + dt_organization.ToString()+ "&dt_department=" + dt_department.ToString() + "&test=" + test.ToString() + "&test1=" + test1.ToString()
      + "&client_timeregion=" + GetUserSync ()?.timeregion
        + "&sdate=" + sdate + "&edate=" + edate + "&search=" + DSConvert.UrlEncode(search) + "&max_items=" + max_items.ToString();
      // A null or empty order leaves the server's default ordering.
      if (order != null && order != "")
        url = url + "&order=" + order;


      var s = await ReadURL (url);
      if (s == null || s.Length <= 0)
      {
        errorString = "Internet Connection Error";
        error = 1;
        return null;
      }

      if (checkForErrorByXML (ref s) > 0)
        return null;


      DSArrayList<DTDBMeasurement> list = new DSArrayList<DTDBMeasurement>();
      if (s.Length > 500000) {
        string[] tt = s.Split(new string[] { "</measurement>" }, StringSplitOptions.None);

        if (tt != null && tt.Length > 1) {
          // The first piece is replaced by the first extracted node for the same reason as in the
          // report path.
          tt[0] = GetNode("measurement", ref s, 0, 0);
          for (int i = 0; i < tt.Length - 1; i++) {
            var e = GetMeasurementByXML(null, ref tt[i]);
            if (e != null && e.ID > 0)
              list.Add(e);
          }
        }


      }
      else {
        // Walks measurement nodes using the position-plus-length rule described for reports.
        int start_pos = 0;
        string ss = GetNode ("measurement", ref s, start_pos, 1);
        int ss_pos = xmlnode_position;
        while (ss != null && ss.Length > 0) {
          
          var e = GetMeasurementByXML (null, ref ss);
          if (e != null && e.ID > 0)
            list.Add (e);
          start_pos = ss_pos + ss.Length;
          ss = GetNode ("measurement", ref s, start_pos, 1);
          ss_pos = xmlnode_position;
        }
      }
      return list;
    }
    #endregion
    /// <summary>
    /// Changes only the status of the measurement; the reply's measurement node is parsed back into the
    /// same measurement object.
    /// </summary>
    public async Task<DTDBMeasurement> EditMeasurementAsync (DTDBMeasurement measurement, int status, bool isUpload = true) {
      
      errorString = "";
      error = 0;

      // A null measurement sets the missing-parameters text from GetText and error 1, and no
      // request is sent.
      if (measurement == null) {
        errorString = GetText ("DB_MISSING_PARAMETERS");
        error = 1;
        return null;
      }
      
      string url = ServerUrl + "x_measurement_edit.xml";

      string temp = "erttt=3535";
      temp = temp + await GetLoginStrAsync ();
      temp = temp + "&id=" + measurement.ID;
      // Only the status is sent alongside the id.
      temp = temp + "&edit_type=3"; //status
      temp = temp + "&status=" + status.ToString ();

      var s = await ReadURLPost (url, temp);

      if (s == null || s.Length <= 0) {
        errorString = "Internet Connection Error";
        error = 1;
        return null;
      }

      if (checkForErrorByXML (ref s) > 0)
        return null;

      // This runs after the ref call, so it only triggers if checkForErrorByXML replaced s with
      // null.
      if (s == null) {
        return null;
      }
      s = GetNode ("measurement", ref s, 0, 0);
      // The passed measurement object receives the parsed reply.
      return GetMeasurementByXML (measurement, ref s);
    }
    #region CODE  to get single item
    /// <summary>
    /// Looks up a single measurement by id alone, with the login string appended after the fixed
    /// leading pair. Returns a new object, or null on an empty reply or a failed error check.
    /// </summary>
    public async Task<DTDBMeasurement > GetMeasurementAsync(long id)
    {
      errorString = "";
      error = 0;
      string url = ServerUrl + "x_measurement.xml?erttt=3535";

      url = url + await GetLoginStrAsync();
     
      url = url + "&id=" + id.ToString();
      
      var s = await ReadURL (url);
      
      if (s == null || s.Length <= 0)
      {
        errorString = "Internet Connection Error";
         error = 1;
        return null;
      }

      if (checkForErrorByXML(ref s) > 0)
        return null;

      // Takes the first measurement node from the start of the reply.
      s = GetNode ("measurement", ref s, 0, 0);

      return GetMeasurementByXML(null, ref s);
    }
    #endregion

  };
}
