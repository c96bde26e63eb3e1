/*
 * Talks to a remote server over HTTP and turns its XML replies into data objects. Each request
 * method resets the shared error and errorString fields and builds a query string or form body
 * that includes the GetLoginStrAsync output. It then reads the reply through ReadURL or
 * ReadURLPost, checks it with checkForErrorByXML, and hands the matching node to one of the
 * ...ByXML parsers. Single-item calls read the first matching node; list calls walk the nodes in
 * order using the xmlnode_position field that the instance GetNode leaves behind. ReadURL can
 * serve and store replies in a local cache keyed by the URL with login, session and version
 * parameters removed, and UpdateDBStaticCache fills that cache with reference lists. The error
 * fields are shared by every call, so they describe only the latest request, and calls running at
 * the same time on one instance overwrite each other's status.
 */
using System;
using System.Net;
using System.Data;
using System.Threading.Tasks;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib1.DO.Sys;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Lib2.DB
{
    public partial class DTDBDataAccess : DTObjectBase
    {
        /// <summary>
        /// GetCache and SetCache remove these name-value pairs from a URL before it is used as a
        /// cache key, and AddMeasurement1 sends them when the data format is not "smp".
        /// </summary>
        public static string sw_version = "10.1";
        /// <summary>
        /// Null by default; string concatenation turns null into an empty string, so the request
        /// then carries "&amp;sw_version_date=" with no value.
        /// </summary>
        public static string sw_version_date = null;
        public static string server_version = "10.1";

        /// <summary>
        /// Only the cache-key stripping in GetCache and SetCache reads this value.
        /// </summary>
        public static string data_format = "xml";
        public static long proccessStatus = 1;

        /// <summary>
        /// Posts every alert setting as a form body and returns the object parsed from the first
        /// alert_setting node. It returns null with error 1 when the reply is empty, and null with
        /// the server's error when the reply carries an ERROR element.
        /// </summary>
        public async Task<DTDBAlertSetting> AddAlertSetting(int type, int status, int channel_type, int dt_parameter, long dt_patient, long template, long dt_session, int mode, int type1, int view_type, int next_alert_delay, int new_alert_delay, int enable_clear_alert, int delivery_type, int check_min_max, int new_alert_delay_clear, double alert_min, double alert_max, double alert1_min, double alert1_max, double alert2_min, double alert2_max, double alert3_min, double alert3_max)
        {
            errorString = "";
            error = 0;

            // The body begins with a fixed first field so that every later pair, including the
            // login string, can simply be appended.
            string sUrl = ServerUrl + "x_alert_setting_add.xml", sXML = "erttt=3535";
            string content;

            sXML += await GetLoginStrAsync();
            sXML += "&type=" + type.ToString();
            sXML += "&status=" + status.ToString();
            sXML += "&channel_type=" + channel_type.ToString();
            sXML += "&dt_parameter=" + dt_parameter.ToString();
            sXML += "&dt_patient=" + dt_patient.ToString();
            sXML += "&template=" + template.ToString();
            sXML += "&dt_session=" + dt_session.ToString();

            sXML += "&mode=" + mode.ToString();
            sXML += "&delivery_type=" + delivery_type.ToString();
            sXML += "&next_alert_delay=" + GetString(next_alert_delay);
            sXML += "&new_alert_delay=" + GetString(new_alert_delay);
            sXML += "&enable_clear_alert=" + enable_clear_alert.ToString();
            sXML += "&check_min_max=" + check_min_max.ToString();
            sXML += "&new_alert_delay_clear=" + new_alert_delay_clear.ToString();

            sXML += "&alert_min=" + GetString(alert_min);
            sXML += "&alert_max=" + GetString(alert_max);
            sXML += "&alert1_min=" + GetString(alert1_min);
            sXML += "&alert1_max=" + GetString(alert1_max);
            sXML += "&alert2_min=" + GetString(alert2_min);
            sXML += "&alert2_max=" + GetString(alert2_max);
            sXML += "&alert3_min=" + GetString(alert3_min);
            sXML += "&alert3_max=" + GetString(alert3_max);
            sXML += "&view_type=" + view_type.ToString();
            sXML += "&type1=" + type1.ToString();

            // A POST goes straight through DSWeb, so unlike ReadURL it is never answered from or
            // written to the cache.
            content = await ReadURLPost(sUrl, sXML);
            // A null or empty reply is the only case reported as a connection failure. The caller
            // sees null and error 1.
            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }

            // checkForErrorByXML sets error and errorString itself and returns a positive value
            // only when the ERROR tag carries a positive ID.
            if (checkForErrorByXML(ref content) > 0)
            {
                return null;
            }

            // With k 0 and node_type 0, the first alert_setting node is taken, and the parser sees
            // only that fragment rather than the whole reply.
            content = GetNode("alert_setting", ref content, 0);

            DTDBAlertSetting alert_setting = GetAlertSettingByXML(null, ref content);

            return alert_setting;
        }

        /// <summary>
        /// Fetches one Brodmann entry by id through ReadURL, so the result may come from the cache
        /// when caching is on.
        /// </summary>
        public async Task<DTDBNeuroBrodmann> GetNeuroBrodmann(int t, int t1, long id)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;
            // The login string is placed directly after "?", and the remaining filters follow as
            // "&name=value" pairs.
            sUrl = sUrl + "x_neuro_brodmann.xml?" + (await GetLoginStrAsync()) + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&id=" + id.ToString();
            string content = await ReadURL(sUrl);

            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }

            if (checkForErrorByXML(ref content) > 0)
            {
                return null;
            }

            // Only the first neuro_brodmann node is parsed. If it is missing, the empty fragment
            // makes the parser return null.
            content = GetNode("neuro_brodmann", ref content, 0);

            DTDBNeuroBrodmann item = GetNeuroBrodmannByXML(null, ref content);

            return item;
        }

        /// <summary>
        /// Returns null on a connection or server error and an empty list when the reply holds no
        /// neuro_brodmann nodes.
        /// </summary>
        public async Task<DSArrayList<DTDBNeuroBrodmann>> GetNeuroBrodmanns(int t, int t1, int type, int status, string brodmann)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;
            // brodmann is appended without encoding; a null value becomes an empty parameter.
            sUrl = sUrl + "x_neuro_brodmann.xml?" + (await GetLoginStrAsync()) + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&type=" + type.ToString() + "&status=" + status.ToString() + "&brodmann=" + brodmann;
            string content = await ReadURL(sUrl);

            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }

            if (checkForErrorByXML(ref content) > 0)
            {
                return null;
            }

            // The list is created only after both checks pass, so null always means failure and an
            // empty list means nothing matched.
            DSArrayList<DTDBNeuroBrodmann> list = new DSArrayList<DTDBNeuroBrodmann>();

            int content_start = 0;
            // The instance GetNode stores the found node's position in xmlnode_position. It is
            // copied at once because the next GetNode call overwrites it.
            string str = GetNode("neuro_brodmann", ref content, content_start, 1);
            int node_position = this.xmlnode_position;
            while (str != null && str.Length > 0)
            {
                DTDBNeuroBrodmann o = GetNeuroBrodmannByXML(null, ref str);
                // Entries whose ID is 0 or less are dropped, so a node without a usable id never
                // reaches the list.
                if (o != null && o.ID > 0) list.Add(o);

                // The search resumes just past the node that was read. For example, a node found
                // at 40 with 120 characters moves the next search to 160; without advancing, the
                // same node would be found forever.
                content_start = node_position + str.Length;
                str = GetNode("neuro_brodmann", ref content, content_start, 1);
                node_position = this.xmlnode_position;
            }

            return list;
        }

        /// <summary>
        /// Fills the passed item in place, or a new one when item is null, so a caller can refresh
        /// an existing object. Attributes are read with GetParam and child element text with
        /// GetNodeContent, each searched from offset 0 of the fragment. A null or empty fragment
        /// returns null.
        /// </summary>
        public DTDBNeuroBrodmann GetNeuroBrodmannByXML(DTDBNeuroBrodmann item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;

            if (item == null) item = new DTDBNeuroBrodmann();
            item.brodmann = GetParam("brodmann", ref xdata, 0);
            // ToInt64 with default 0 turns a missing or non-numeric id into 0, which the list
            // loops then drop.
            item.id = ToInt64(GetParam("id", ref xdata, 0), 0);
            item.code = GetParam("code", ref xdata, 0);

            item.type = ToInt(GetParam("type", ref xdata, 0), 0);

            item.code = GetParam("code", ref xdata, 0);
            // The description property is read from the child element named "descr", not
            // "description".
            item.name = GetNodeContent("name", ref xdata, 0);
            item.description = GetNodeContent("descr", ref xdata, 0);
            item.descr1 = GetNodeContent("descr1", ref xdata, 0);
            item.cat_name = GetNodeContent("cat_name", ref xdata, 0);
            item.cat_name2 = GetNodeContent("cat_name2", ref xdata, 0);
            item.function = GetNodeContent("function", ref xdata, 0);
            item.function2 = GetNodeContent("function2", ref xdata, 0);
            item.name_cn = GetNodeContent("name_cn", ref xdata, 0);
            item.descr_cn = GetNodeContent("descr_cn", ref xdata, 0);
            item.cat_name_cn = GetNodeContent("cat_name_cn", ref xdata, 0);
            item.function_cn = GetNodeContent("function_cn", ref xdata, 0);
            item.function2_cn = GetNodeContent("function2_cn", ref xdata, 0);

            return item;
        }

        /// <summary>
        /// Fetches one symptom by id; it follows the same error and cache path as GetNeuroBrodmann.
        /// </summary>
        public async Task<DTDBNeuroSymptom> GetNeuroSymptom(int t, int t1, long id)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;
            sUrl = sUrl + "x_neuro_symptom.xml?" + (await GetLoginStrAsync()) + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&id=" + id.ToString();
            string content = await ReadURL(sUrl);

            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }

            if (checkForErrorByXML(ref content) > 0)
            {
                return null;
            }

            content = GetNode("neuro_symptom", ref content, 0);

            DTDBNeuroSymptom item = GetNeuroSymptomByXML(null, ref content);

            return item;
        }

        /// <summary>
        /// brodmann and hemisphere are appended without encoding, so null becomes an empty filter
        /// value. Null return and empty list mean the same as in GetNeuroBrodmanns.
        /// </summary>
        public async Task<DSArrayList<DTDBNeuroSymptom>> GetNeuroSymptoms(int t, int t1, int type, int status, int type1, string brodmann, string hemisphere)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;
            sUrl = sUrl + "x_neuro_symptom.xml?" + (await GetLoginStrAsync()) + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&type=" + type.ToString() + "&status=" + status.ToString() + "&type1=" + type1.ToString() + "&brodmann=" + brodmann + "&hemisphere=" + hemisphere;
            string content = await ReadURL(sUrl);

            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }

            if (checkForErrorByXML(ref content) > 0)
            {
                return null;
            }

            DSArrayList<DTDBNeuroSymptom> list = new DSArrayList<DTDBNeuroSymptom>();

            int content_start = 0;
            // The same walk as in GetNeuroBrodmanns: each step reads the position left by GetNode
            // and restarts past the node it just parsed.
            string str = GetNode("neuro_symptom", ref content, content_start, 1);
            int node_position = this.xmlnode_position;
            while (str != null && str.Length > 0)
            {
                DTDBNeuroSymptom o = GetNeuroSymptomByXML(null, ref str);
                if (o != null && o.ID > 0) list.Add(o);

                content_start = node_position + str.Length;
                str = GetNode("neuro_symptom", ref content, content_start, 1);
                node_position = this.xmlnode_position;
            }

            return list;
        }

        /// <summary>
        /// cat_name, symptom, id, type, type1 and code are read as attributes, while brodmann,
        /// hemisphere and reference are read as child element text.
        /// </summary>
        public DTDBNeuroSymptom GetNeuroSymptomByXML(DTDBNeuroSymptom item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;

            if (item == null) item = new DTDBNeuroSymptom();
            item.cat_name = GetParam("cat_name", ref xdata, 0);
            item.symptom = GetParam("symptom", ref xdata, 0);
            item.id = ToInt64(GetParam("id", ref xdata, 0), 0);

            item.type = ToInt(GetParam("type", ref xdata, 0), 0);
            item.type1 = ToInt(GetParam("type1", ref xdata, 0), 0);

            item.code = GetParam("code", ref xdata, 0);
            item.brodmann = GetNodeContent("brodmann", ref xdata, 0);
            item.hemisphere = GetNodeContent("hemisphere", ref xdata, 0);
            item.reference = GetNodeContent("reference", ref xdata, 0);

            return item;
        }

        /// <summary>
        /// Fetches one command record by id through the cached ReadURL path.
        /// </summary>
        public async Task<DTDBQmsMeCmd> GetQmsMeCmd(int t, int t1, long id)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;
            sUrl = sUrl + "x_qms_me_cmd.xml?" + (await GetLoginStrAsync()) + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&id=" + id.ToString();
            string content = await ReadURL(sUrl);

            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }

            if (checkForErrorByXML(ref content) > 0)
            {
                return null;
            }

            content = GetNode("qms_me_cmd", ref content, 0);

            DTDBQmsMeCmd item = GetQmsMeCmdByXML(null, ref content);

            return item;
        }

        /// <summary>
        /// The optional filters default to 0 and null. Only match_code is passed through
        /// DSConvert.UrlEncode, so characters such as "&amp;" or spaces in it cannot split the
        /// query.
        /// </summary>
        public async Task<DSArrayList<DTDBQmsMeCmd>> GetQmsMeCmds(int t, int t1, int type, int status, int cmd_type = 0, int match_type = 0, string match_code = null)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;
            sUrl = sUrl + "x_qms_me_cmd.xml?" + (await GetLoginStrAsync()) + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&type=" + type.ToString() + "&status=" + status.ToString() + "&cmd_type=" + cmd_type.ToString() + "&match_type=" + match_type.ToString() + "&match_code=" + GALRALIX.Lib.Utils.DSConvert.UrlEncode(match_code);
            string content = await ReadURL(sUrl);

            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }

            if (checkForErrorByXML(ref content) > 0)
            {
                return null;
            }

            DSArrayList<DTDBQmsMeCmd> list = new DSArrayList<DTDBQmsMeCmd>();

            int content_start = 0;
            // The same node walk as the other list methods; UpdateDBStaticCache calls this method
            // only to fill the cache.
            string str = GetNode("qms_me_cmd", ref content, content_start, 1);
            int node_position = this.xmlnode_position;
            while (str != null && str.Length > 0)
            {
                DTDBQmsMeCmd o = GetQmsMeCmdByXML(null, ref str);
                if (o != null && o.ID > 0) list.Add(o);

                content_start = node_position + str.Length;
                str = GetNode("qms_me_cmd", ref content, content_start, 1);
                node_position = this.xmlnode_position;
            }

            return list;
        }

        /// <summary>
        /// Numeric attributes fall back to 0 when missing. json_params is kept as the raw string
        /// and is not parsed here.
        /// </summary>
        public DTDBQmsMeCmd GetQmsMeCmdByXML(DTDBQmsMeCmd item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;

            if (item == null) item = new DTDBQmsMeCmd();

            item.id = ToInt64(GetParam("id", ref xdata, 0), 0);

            item.type = ToInt(GetParam("type", ref xdata, 0), 0);
            item.match_type = ToInt(GetParam("match_type", ref xdata, 0), 0);
            item.cmd_type = ToInt(GetParam("cmd_type", ref xdata, 0), 0);

            item.match_code = GetNodeContent("match_code", ref xdata, 0);
            item.description = GetNodeContent("descr", ref xdata, 0);
            item.json_params = GetNodeContent("json_params", ref xdata, 0);

            return item;
        }

        /// <summary>
        /// Sends the vital-sign values as a GET query and returns the whole reply XML unparsed once
        /// the error check passes, or null on failure. Because the call goes through ReadURL,
        /// identical parameters can be answered from the cache while caching is on.
        /// </summary>
        public async Task<string> GetEWSCalculate(int t, int t1, string ews_session, DateTime dt, long time_index, double hr, double spo2, double temperature, double respiration_rate, double bp_sys, int conciousness, int condition, double qrs_st_delta, double hrv_relax, int ecg_events)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;
            // The date is formatted with hyphens from year down to second on a 24-hour clock, so
            // afternoon hours appear as 13 to 23. ews_session is appended without encoding.
            sUrl = sUrl + "x_ews.xml?" + (await GetLoginStrAsync()) + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&ews_session=" + ews_session + "&time_index=" + time_index.ToString() + "&hr=" + GetString(hr) + "&spo2=" + GetString(spo2) + "&temperature=" + GetString(temperature) + "&respiration_rate=" + GetString(respiration_rate) + "&bp_sys=" + GetString(bp_sys) + "&conciousness=" + GetString(conciousness) + "&condition=" + GetString(condition) + "&qrs_st_delta=" + GetString(qrs_st_delta) + "&hrv_relax=" + GetString(hrv_relax) + "&ecg_events=" + ecg_events.ToString() + "&date=" + dt.ToString("yyyy-MM-dd-HH-mm-ss");
            string content = await ReadURL(sUrl);

            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }

            if (checkForErrorByXML(ref content) > 0)
            {
                return null;
            }

            return content;
        }

        /// <summary>
        /// Parses an address fragment. name, id and company come from attributes, and note comes
        /// from the child element "description". Null or empty input returns null.
        /// </summary>
        public DTDBAddress GetAddressByXML(DTDBAddress item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;

            if (item == null) item = new DTDBAddress();
            item.name = GetParam("name", ref xdata, 0);
            item.id = ToInt64(GetParam("id", ref xdata, 0), 0);
            item.note = GetNodeContent("description", ref xdata, 0);

            item.firstname = GetNodeContent("firstname", ref xdata, 0);
            item.middlename = GetNodeContent("middlename", ref xdata, 0);
            item.lastname = GetNodeContent("lastname", ref xdata, 0);
            item.company = GetParam("company", ref xdata, 0);
            item.phone = GetNodeContent("phone", ref xdata, 0);
            item.phone1 = GetNodeContent("phone1", ref xdata, 0);
            item.fax = GetNodeContent("fax", ref xdata, 0);
            item.mobile = GetNodeContent("mobile", ref xdata, 0);
            item.email = GetNodeContent("email", ref xdata, 0);
            item.email1 = GetNodeContent("email1", ref xdata, 0);
            item.title = GetNodeContent("title", ref xdata, 0);
            item.position = GetNodeContent("position", ref xdata, 0);
            item.salutation = GetNodeContent("salutation", ref xdata, 0);
            item.web = GetNodeContent("web", ref xdata, 0);
            item.zipcode = GetNodeContent("zipcode", ref xdata, 0);
            item.city = GetNodeContent("city", ref xdata, 0);
            item.address = GetNodeContent("address", ref xdata, 0);
            item.skype = GetNodeContent("skype", ref xdata, 0);
            item.signature = GetNodeContent("signature", ref xdata, 0);
            item.signature_name = GetNodeContent("signature_name", ref xdata, 0);

            // A new DTDBPlace is always created for both state and country, even when those nodes
            // are absent. A missing place therefore shows up as id 0, not as null.
            DTDBPlace place = new DTDBPlace();
            place.id = ToInt64(GetNodeParam("state", "id", ref xdata, 0), 0);
            place.name = GetNodeContent("state", ref xdata, 0);
            item.state_obj = place;

            place = new DTDBPlace();
            place.id = ToInt64(GetNodeParam("country", "id", ref xdata, 0), 0);
            place.name = GetNodeContent("country", ref xdata, 0);
            item.country_obj = place;

            return item;
        }

        /// <summary>
        /// Scans raw reply text for an ERROR element and returns 100 plus its positive ID, or 0. It
        /// also leaves the message text in errorString. Both fields are reset first, so any earlier
        /// status is lost.
        /// </summary>
        public int checkForErrorByXML(ref string content)
        {
            errorString = "";
            error = 0;

            // Only a match after index 0 counts, so a reply that begins directly with "<ERROR " is
            // not treated as an error.
            int pos, pos1, pos2 = content.IndexOf("<ERROR ", 0);
            if (pos2 > 0)
            {
                pos = content.IndexOf("ID=\"", pos2);
                // The ID attribute must begin within 100 characters of the tag, and its closing
                // quote must follow within 30 characters; otherwise no code is taken.
                if (pos >= pos2 && (pos - pos2) < 100)
                {
                    pos1 = content.IndexOf("\"", pos + 4);
                    if (pos > 0 && pos1 > 0 && (pos1-pos) < 30 && DSConvert.ToInt(content.Substring(pos + 4, pos1 - (pos + 4)), 0) > 0)
                    {
                        // For example, <ERROR ID="7">Bad login</ERROR> placed after some header
                        // gives error 107 and errorString "Bad login".
                        error = 100 + GALRALIX.Lib.Utils.DSConvert.ToInt(content.Substring(pos + 4, pos1 - (pos + 4)), 0);
                    }
                }
                // The message is the text between the first ">" after the tag and "</ERROR>". It
                // is kept only when that span is under 256 characters; a longer message leaves
                // errorString empty.
                pos = content.IndexOf(">", pos2);
                if (pos >= pos2 && (pos - pos2) < 100)
                {
                    pos1 = content.IndexOf("</ERROR>", pos + 1);
                    if (pos>0 && pos1 > 0 && (pos1 - pos) < 256)
                    {
                        errorString = content.Substring(pos + 1, pos1 - (pos + 1));
                    }
                }
                // An ERROR element with no positive ID still returns 0 here, so callers treat the
                // reply as a success even though errorString may hold a message.
                return error;
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 on success and -1 on failure, with error and errorString carrying the reason.
        /// </summary>
        public async Task<int> SetStatus(long id, int table, int status)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;
            sUrl = sUrl + "x_status_update.xml?" + (await GetLoginStrAsync()) + "&status=" + status.ToString() + "&table=" + table.ToString() + "&id=" + id.ToString();
            string content = await ReadURL(sUrl);

            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return -1;
            }

            // Only a positive server error code counts as failure. An ERROR element without a
            // usable ID returns 1.
            if (checkForErrorByXML(ref content) > 0 && error != 100 && error > 0)
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// value is URL-encoded, while field is appended as given. The return values follow
        /// SetStatus.
        /// </summary>
        public async Task<int> SetField(long id, int table, string field, string value)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;
            sUrl = sUrl + "x_field_update.xml?" + (await GetLoginStrAsync()) + "&field=" + field + "&table=" + table.ToString() + "&id=" + id.ToString() + "&value=" + GALRALIX.Lib.Utils.DSConvert.UrlEncode(value);
            string content = await ReadURL(sUrl);

            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return -1;
            }

            if (checkForErrorByXML(ref content) > 0 && error != 100 && error > 0)
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Forwards to AddMeasurementResult with its own argument order: measurement, format and
        /// result code first, and patient and session codes after them.
        /// </summary>
        public async Task<DTDBMeasurement> AddMeasurement1(string patientCode, string sessionCode, string resultCode, DTMeasurement measurement, string DataSaveType, bool isUpload, string rcode, string ccode, string statdata, int compress)
        {
            return await AddMeasurementResult(measurement, DataSaveType, resultCode, patientCode, sessionCode, compress, isUpload, rcode, ccode, statdata);
        }

        /// <summary>
        /// Posts one record for up to two measurement channels and returns a DTDBMeasurement whose
        /// only set field is the new id. Null is returned on a connection or server error.
        /// </summary>
        public async Task<DTDBMeasurement> AddMeasurement1(string patientCode, string sessionCode, string resultCode, DTMeasurement measurement1, DTMeasurement measurement2, string DataSaveType, bool isUpload, string rcode, string ccode, string statdata, int compress)
        {
            errorString = "";
            error = 0;

            string sUrl = ServerUrl + "x_measurement_add.xml";
            string sXML = "erttt=3535";
            string content;

            sXML += await GetLoginStrAsync();
            sXML += "&patient=" + patientCode;
            sXML += "&session=" + sessionCode;
            sXML += "&code=" + resultCode;
            // Each channel is optional; a null measurement simply leaves its fields out of the
            // body.
            if (measurement1 != null)
            {
                sXML += "&code_ch1=" + measurement1.measurement_code;
                sXML += "&device_module1=" + measurement1.measurementinfo.devicecode;
                sXML += "&start_date_ch1=" + measurement1.measurementinfo.date.GetUrlString();
                // The end date is the start plus the duration in seconds. For example, a start of
                // 10:00:00 with 90 seconds gives 10:01:30.
                sXML += "&end_date_ch1=" + measurement1.measurementinfo.date.AddSeconds(measurement1.measurementinfo.duration).GetUrlString();
                sXML += "&measurement_secs=" + GetString(measurement1.measurementinfo.duration);
            }
            if (measurement2 != null)
            {
                sXML += "&code_ch2=" + measurement2.measurement_code;
                sXML += "&device_module2=" + measurement2.measurementinfo.devicecode;
                sXML += "&start_date_ch2=" + measurement2.measurementinfo.date.GetUrlString();
                sXML += "&end_date_ch2=" + measurement2.measurementinfo.date.AddSeconds(measurement2.measurementinfo.duration).GetUrlString();
                // The second channel's measurement_secs is added only when its duration is
                // positive.
                if (measurement2.measurementinfo.duration > 0) sXML += "&measurement_secs=" + GetString(measurement2.measurementinfo.duration);
            }

            sXML += "&device_sn=" + Engine.PhoneInfo.ID;
            sXML += "&device_os=android";
            sXML += "&data_format=" + DataSaveType;
            // The "smp" format takes both version fields from Engine.PhoneInfo; every other format
            // uses the static sw_version fields.
            if (DataSaveType == "smp") sXML += "&sw_version=" + Engine.PhoneInfo.version;
            else sXML += "&sw_version=" + sw_version;
            if (DataSaveType == "smp") sXML += "&sw_version_date=" + Engine.PhoneInfo.version_date;
            else sXML += "&sw_version_date=" + sw_version_date;
            // isUpload sets both upload fields. The queue flag is "1" or "?", and the status flag
            // is "1" or "0".
            sXML += "&upload_queue=" + (isUpload ? "1" : "?");
            sXML += "&upload_status=" + (isUpload ? "1" : "0");
            // rcode, ccode and statdata are sent only when they are non-empty.
            if (!(rcode == null || rcode=="")) sXML += "&rcode=" + rcode;
            if (!(ccode == null || ccode == "")) sXML += "&ccode=" + ccode;
            if (!(statdata == null || statdata == "")) sXML += "&statdata=" + statdata;
            if (compress == 1) sXML += "&comp=1";
            
            content = await ReadURLPost(sUrl, sXML);
            if (content == null || content.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }

            if (checkForErrorByXML(ref content) > 0)
            {
                return null;
            }

            // The server returns the new record id as the text of the result node. Int32.Parse
            // throws when that text is null or not an integer, so this case raises an exception
            // instead of returning null.
            content = GetNodeContent("result", ref content, 0);
            int rresult = Int32.Parse(content);
            DTDBMeasurement item = new DTDBMeasurement();
            item.id = rresult;

            return item;
        }

        /// <summary>
        /// Reads a URL with optional caching. It calls DSWeb.ReadURL synchronously, so the calling
        /// thread waits for the network even though the method is async.
        /// </summary>
        public override async Task<string> ReadURL(string sUrl)
        {
            if (EnableCaching)
            {
                // With caching on and no username or password, the network is never used; whatever
                // GetCache finds is returned.
                if (username == null || username == "" || pass == null || pass == "")
                {
                    return GetCache(sUrl);
                }
            }
            string content = DSWeb.ReadURL(sUrl, globalProxy, 0);

            if (EnableCaching)
            {
                // Only a non-empty reply that passes the error check is stored. This check also
                // resets and sets error and errorString, and callers run it again on the returned
                // text.
                if (content != null && content.Length > 0 && checkForErrorByXML(ref content) <= 0)
                {
                    SetCache(sUrl, ref content);
                    return content;
                }
                else
                {
                    // On an empty or error reply, the cached copy is preferred. Without one, the
                    // raw reply is returned, which may be null or an ERROR document that the
                    // caller then detects.
                    string cache = GetCache(sUrl);
                    if (cache != null && cache.Length > 0) return cache;
                    else return content;
                }
            }
            else return content;
        }

        /// <summary>
        /// Posts the string as the body through DSWeb.ReadURLAsync with the shared proxy; the cache
        /// is never consulted.
        /// </summary>
        public async Task<string> ReadURLPost(string sUrl, string postData)
        {
            return await DSWeb.ReadURLAsync(sUrl, (object)postData, globalProxy, 0);
        }

        /// <summary>
        /// Same as the string overload, but the form fields come from a DSHashtable.
        /// </summary>
        public async Task<string> ReadURLPost(string sUrl, DSHashtable postData)
        {
            return await DSWeb.ReadURLAsync(sUrl, (object)postData, globalProxy, 0);
        }

        /// <summary>
        /// Fills the local cache with reference lists by running the list requests while caching is
        /// on; their return values are discarded because only the stored replies matter.
        /// </summary>
        public async Task UpdateDBStaticCache()
        {
            // When the CLOUD_ONLINE_MODE setting is true (default "N"), only the user channel
            // settings are refreshed and nothing is cached here.
            if (GetPropBool("VAL", "", "CLOUD_ONLINE_MODE", "N"))
            {
                await GALRALIX.DT.Lib2.Base.DTDefinitions.G(DSC).UpdateUserChannelSettings();
                return;
            }

            // Without a username, a public account is used so the server requests can run; it is
            // removed again after the fetches.
            if ((Username??"")=="")
            {
                Username = "PublicUser";
                Password = "PUBLIC_USER_PASSWORD";
            }
            // Switched on before the fetches so that every successful ReadURL reply is written
            // through SetCache.
            EnableCaching=true;

            // The Brodmann and symptom lists are fetched only when the PRODUCT_TYPE or
            // PRODUCT_CODE setting equals 22.
            if (GetAppSettingInt("PRODUCT_TYPE") == 22 || GetAppSettingInt("PRODUCT_CODE") == 22)
            {
                await GetNeuroBrodmanns(1, 1, 0, 1, null);
                await GetNeuroSymptoms(1, 1, 2, 1, 0, null, null);
            }

            await GetEducations(0, 0, null);
            await GetProfessions(0, 0);
            await GetPlaces(0, 0, 4, 1, 0);
            await GetPlaces(0, 0, 5, 1, 0);
            await GetQmsMeCmds(0, 0, 1, 1, 2, 0, null);
            await GALRALIX.DT.Lib2.Base.DTDefinitions.G(DSC).UpdateUserChannelSettings();
            // Switched off again so that later requests go to the network without touching the
            // cache.
            EnableCaching = false;
            
            // Credentials and dtUser are cleared only when the public account was substituted, so
            // a real user's login is kept.
            if ((Username??"")== "PublicUser")
            {
                Username = null;
                Password = null;
                dtUser = null;
            }
            // The app context is saved after the cache has been filled.
            await GetAppContext().DataSave();
        }

        /// <summary>
        /// Looks up a cached reply. The URL is reduced to a key that leaves out login, session,
        /// format and version parameters. The steps must stay identical to SetCache, or stored
        /// entries will never be found.
        /// </summary>
        public string GetCache(string sUrl)
        {
            // Each parameter is removed twice. The first pass removes it together with the current
            // value, and the second removes the bare name, which clears pairs with an empty value.
            // For example, with pass "abc", "&pass=abc" disappears entirely, while a pair holding
            // a different value loses only its "&pass=" part.
            sUrl = sUrl.Replace("&password=" + this.pass, "");
            sUrl = sUrl.Replace("&password=", "");
            sUrl = sUrl.Replace("&pass=" + this.pass, "");
            sUrl = sUrl.Replace("&pass=", "");
            sUrl = sUrl.Replace("&username=" + this.username, "");
            sUrl = sUrl.Replace("&username=", "");
            sUrl = sUrl.Replace("&session_id=" + this.sid, "");
            sUrl = sUrl.Replace("&session_id=", "");
            sUrl = sUrl.Replace("&sid=" + this.sid, "");
            sUrl = sUrl.Replace("&sid=", "");
            sUrl = sUrl.Replace("&data_format=" + data_format, "");
            sUrl = sUrl.Replace("&data_format=", "");
            sUrl = sUrl.Replace("&sw_version=" + sw_version, "");
            sUrl = sUrl.Replace("&sw_version=", "");
            sUrl = sUrl.Replace("&sw_version_date=" + sw_version_date, "");
            sUrl = sUrl.Replace("&sw_version_date=", "");
            // uid is removed together with its value only when a user with a positive ID is
            // loaded; otherwise only the bare name is stripped.
            if (this.dtUser != null && this.dtUser.ID > 0)
            {
                sUrl = sUrl.Replace("&uid=" + this.dtUser.ID.ToString(), "");
            }
            sUrl = sUrl.Replace("&uid=", "");
            // The login code is recomputed from the current username and pass with ToLoginCode,
            // and only when such a parameter is present.
            if (sUrl.IndexOf("&login_code=") >=0)
            {
                sUrl = sUrl.Replace("&login_code=" + ToLoginCode(this.username, this.pass), "");
            }
            sUrl = sUrl.Replace("&login_code=", "");
            if (sUrl.IndexOf("&logincode=") >= 0)
            {
                sUrl = sUrl.Replace("&logincode=" + ToLoginCode(this.username, this.pass), "");
            }
            sUrl = sUrl.Replace("&logincode=", "");

            // Reads from store "dt_online_cache", table "OnlineData", keyed by the stripped URL.
            return GetAppContext().GetData("dt_online_cache", "OnlineData", "", sUrl);
        }

        /// <summary>
        /// Stores a reply under the same stripped key that GetCache builds, and returns the result
        /// of SetData.
        /// </summary>
        public int SetCache(string sUrl, ref string content)
        {
            sUrl = sUrl.Replace("&password=" + this.pass, "");
            sUrl = sUrl.Replace("&password=", "");
            sUrl = sUrl.Replace("&pass=" + this.pass, "");
            sUrl = sUrl.Replace("&pass=", "");
            sUrl = sUrl.Replace("&username=" + this.username, "");
            sUrl = sUrl.Replace("&username=", "");
            sUrl = sUrl.Replace("&session_id=" + this.sid, "");
            sUrl = sUrl.Replace("&session_id=", "");
            sUrl = sUrl.Replace("&sid=" + this.sid, "");
            sUrl = sUrl.Replace("&sid=", "");
            sUrl = sUrl.Replace("&data_format=" + data_format, "");
            sUrl = sUrl.Replace("&data_format=", "");
            sUrl = sUrl.Replace("&sw_version=" + sw_version, "");
            sUrl = sUrl.Replace("&sw_version=", "");
            sUrl = sUrl.Replace("&sw_version_date=" + sw_version_date, "");
            sUrl = sUrl.Replace("&sw_version_date=", "");
            if (this.dtUser != null && this.dtUser.ID > 0)
            {
                sUrl = sUrl.Replace("&uid=" + this.dtUser.ID.ToString(), "");
            }
            sUrl = sUrl.Replace("&uid=", "");
            if (sUrl.IndexOf("&login_code=") >= 0)
            {
                sUrl = sUrl.Replace("&login_code=" + ToLoginCode(this.username, this.pass), "");
            }
            sUrl = sUrl.Replace("&login_code=", "");
            if (sUrl.IndexOf("&logincode=") >= 0)
            {
                sUrl = sUrl.Replace("&logincode=" + ToLoginCode(this.username, this.pass), "");
            }
            sUrl = sUrl.Replace("&logincode=", "");

            return GetAppContext().SetData("dt_online_cache", "OnlineData", "", sUrl, content);
        }

        /// <summary>
        /// Writes the found node's position into the xmlnode_position field, which the list loops
        /// read right after each call.
        /// </summary>
        public string GetNode(string nodeName, ref string content, int k = 0, int node_type=0)
        {
            return GALRALIX.Lib.Utils.DSXML.GetXMLNode(nodeName, ref content, k, node_type, out xmlnode_position);
        }

        /// <summary>
        /// Forwards to DSXML.GetXMLNode1 and, like GetNode, leaves the position in
        /// xmlnode_position.
        /// </summary>
        public string GetNode1(string nodeName, ref string content, int k, int node_type = 0)
        {
            return GALRALIX.Lib.Utils.DSXML.GetXMLNode1(nodeName, ref content, k, node_type, out xmlnode_position);
        }

        /// <summary>
        /// The static overloads return the position through the out parameter and leave every
        /// instance field untouched, so they need no object.
        /// </summary>
        public static string GetNode(string nodeName, ref string content, int k, int node_type, out int xmlnode_position)
        {
            return GALRALIX.Lib.Utils.DSXML.GetXMLNode(nodeName, ref content, k, node_type, out xmlnode_position);
        }

        public static string GetNode1(string nodeName, ref string content, int k, int node_type, out int xmlnode_position)
        {
            return GALRALIX.Lib.Utils.DSXML.GetXMLNode1(nodeName, ref content, k, node_type, out xmlnode_position);
        }

        /// <summary>
        /// Static pass-throughs to DSXML; k is the offset where the search starts in content.
        /// </summary>
        public static string GetNodeContent(string nodeName, ref string content, int k = 0, int node_type = 0)
        {
            return GALRALIX.Lib.Utils.DSXML.GetXMLNodeContent(nodeName, ref content, k, node_type);
        }

        public static string GetParam(string paramName, ref string content, int k = 0)
        {
            return GALRALIX.Lib.Utils.DSXML.GetXMLParam(paramName, ref content, k);
        }

        public static string GetNodeParam(string nodeName, string paramName, ref string content, int k = 0)
        {
            return GALRALIX.Lib.Utils.DSXML.GetXMLNodeParam(nodeName, paramName, ref content, k);
        }

        /// <summary>
        /// Parses a string with DSDateTime.FromString.
        /// </summary>
        public static DSDateTime GetDateTime(string s)
        {
            DSDateTime dt = DSDateTime.FromString(s);
            return dt;
        }

        /// <summary>
        /// Exposes the onSTCurrent delegate field as an event.
        /// </summary>
        public event EventHandler STCurrentChanged
        {
            add { onSTCurrent += value; }
            remove { onSTCurrent -= value; }
        }

        /// <summary>
        /// Called by the STCurrent setter; it does nothing when there are no subscribers.
        /// </summary>
        public virtual void OnSTCurrentChanged(EventArgs e)
        {
            if (onSTCurrent != null) onSTCurrent(this, e);
        }

        /// <summary>
        /// Exposes the onSTTotal delegate field as an event; the STTotal setter raises it through
        /// OnSTTotalChanged.
        /// </summary>
        public event EventHandler STTotalChanged
        {
            add { onSTTotal += value; }
            remove { onSTTotal -= value; }
        }

        public virtual void OnSTTotalChanged(EventArgs e)
        {
            if (onSTTotal != null) onSTTotal(this, e);
        }

        /// <summary>
        /// Holds the message left by the latest request or error check.
        /// </summary>
        public string ErrorString
        {
            get { return errorString; }
            set { errorString = value; }
        }

        /// <summary>
        /// Holds the latest status: 0 for none, 1 for a connection failure, and 100 plus the server
        /// ID for a server error.
        /// </summary>
        public int Error
        {
            get { return error; }
            set { error = value; }
        }

        /// <summary>
        /// Read from the DBWebServer setting on every access, with a default fallback. Endpoint
        /// names are appended directly, so the value must end with "/".
        /// </summary>
        public string ServerUrl
        {
            get { return GetPropString("VAL", "", "DBWebServer", "https://server.example/"); }
        }

        /// <summary>
        /// Passed to every DSWeb call in this class; Bindable(false) keeps it out of data binding.
        /// </summary>
        [System.ComponentModel.Bindable(false)]
        public IWebProxy GlobalProxy
        {
            get { return globalProxy; }
            set { globalProxy = value; }
        }

        /// <summary>
        /// The setter raises STCurrentChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public int STCurrent
        {
            get { return stCurrent; }
            set
            {
                stCurrent = value;
                OnSTCurrentChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The setter stores the value and then raises STTotalChanged on every assignment.
        /// </summary>
        public int STTotal
        {
            get { return stTotal; }
            set
            {
                stTotal = value;
                OnSTTotalChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Plain wrappers over username and pass, which ReadURL, GetCache, SetCache and
        /// UpdateDBStaticCache read and write.
        /// </summary>
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return pass; }
            set { pass = value; }
        }
    }
}
