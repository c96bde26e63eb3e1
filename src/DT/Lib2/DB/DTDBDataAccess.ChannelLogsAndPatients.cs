/*
 * Fetches channel logs and patients from the server as XML and turns them into objects, uploads
 * new channel logs as form posts, and Base64-encodes 3-D data arrays into character buffers. Each
 * server call resets errorString and error, builds a URL or post table from the login data plus
 * filters, and reads the reply. An empty reply sets error 1, and a reply flagged by
 * checkForErrorByXML returns null. List readers walk repeated nodes with GetNode, whose match
 * position is read back from the shared xmlnode_position field right after each call. The *ByXML
 * methods then fill one object per node and are reused by the single-item and add calls.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.DB
{
    public partial class DTDBDataAccess : GALRALIX.DT.Lib2.Base.DTObjectBase
    {
        /// <summary>
        /// Converts a double grid to bytes with GetChannelDataBytes, then writes their Base64 text
        /// into a char array sized to the exact padded length. A null grid returns null before any
        /// work.
        /// </summary>
        public char[] EncodeArray3DoubleToChars(string key, double[,,] data, GALRALIX.Lib.Utils.DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {
            if (data == null) return null;
            string key1 = null;
            // The byte stage gets its own "_ba" name so it never shares the key used for the char
            // array below; with no key, both buffers are unnamed.
            if ((key != null) && (key != "")) key1 = key + "_ba";

            byte[] databa = GetChannelDataBytes(key1, data, data_type, mode, xsize, ysize, zsize);
            // Base64 needs 4 chars for every 3 bytes, padded to a multiple of 4: for 10 bytes,
            // 4/3*10 = 13.33 truncates to 13, and rounding up to 16 matches the 16 chars Convert
            // writes.
            long base64char_length = (long)(4.0 / 3.0 * databa.Length);
            if ((base64char_length % 4) != 0) base64char_length = base64char_length + 4 - (base64char_length % 4);

            char[] basechar;
            // With a key, the buffer is requested from DSWeakCache under that key; otherwise a
            // fresh array of the computed length is used.
            if ((key != null) && (key != ""))
                basechar = GALRALIX.Lib.Utils.DSWeakCache.G().GetCharArray(key, false, base64char_length);
            else
                basechar = new char[base64char_length];

            // Convert.ToBase64CharArray throws if the target array is shorter than the encoded
            // text, so the length computed above must not undershoot.
            Convert.ToBase64CharArray(databa, 0, databa.Length, basechar, 0);
            databa = null;

            return basechar;
        }

        /// <summary>
        /// Does the same as EncodeArray3DoubleToChars, except that DSConvert.EncodeArray3DSData
        /// turns the IDSData grid into bytes, using both type codes.
        /// </summary>
        public char[] EncodeArray3DSDataToChars(string key, GALRALIX.Lib.Utils.IDSData[,,] data, GALRALIX.Lib.Utils.DSDataType data_type, int data_type1, int mode, int xsize, int ysize, int zsize)
        {
            if (data == null) return null;
            string key1 = null;
            if ((key != null) && (key != "")) key1 = key + "_ba";

            byte[] databa = GALRALIX.Lib.Utils.DSConvert.EncodeArray3DSData(data, data_type, data_type1, mode, xsize, ysize, zsize);
            long base64char_length = (long)(4.0 / 3.0 * databa.Length);
            if ((base64char_length % 4) != 0) base64char_length = base64char_length + 4 - (base64char_length % 4);

            char[] basechar;
            if ((key != null) && (key != ""))
                basechar = GALRALIX.Lib.Utils.DSWeakCache.G().GetCharArray(key, false, base64char_length);
            else
                basechar = new char[base64char_length];

            Convert.ToBase64CharArray(databa, 0, databa.Length, basechar, 0);
            databa = null;

            return basechar;
        }

        /// <summary>
        /// Asks x_channel_log_resultactive.xml for measurements matching the filters and returns
        /// them in server order, skipping any that parse to an ID of 0 or less. Returns null on an
        /// empty reply or a server error.
        /// </summary>
        public async Task<GALRALIX.Lib.Utils.DSArrayList<DTDBMeasurement>> GetChannelLogResultActive(int t, int t1, int type, int status, long cat, long dt_patient, long dt_session, int test, int test1, long dt_organization, long dt_department)
        {
            errorString = "";
            error = 0;
            string sURL;

            string sUrl = this.ServerUrl;
            
            // Every filter is always sent, even zero values, so the server receives all of them on
            // each call.
            sURL = sUrl + "x_channel_log_resultactive.xml?" + await GetLoginStrAsync() + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&type=" + type.ToString() + "&status=" + status.ToString() + "&cat=" + cat.ToString() +
                "&dt_patient=" + dt_patient.ToString() + "&dt_session=" + dt_session.ToString() + "&dt_organization=" + dt_organization.ToString() + "&dt_department=" + dt_department.ToString() + 
                "&test=" + test.ToString() + "&test1=" + test1.ToString();

            string xdata = await ReadURL(sURL);
            if ((xdata == null) || (xdata.Length <= 0)) { errorString = "Internet Connection Error"; error = 1; return null; }
            if (checkForErrorByXML(ref xdata) > 0) return null;

            GALRALIX.Lib.Utils.DSArrayList<DTDBMeasurement> list = new GALRALIX.Lib.Utils.DSArrayList<DTDBMeasurement>();

            // p holds where GetNode found the current node, so the next search starts just past
            // it: a node found at 120 with length 80 moves the search to 200.
            int xnode_position = 0;
            string node = GetNode("measurement", ref xdata, xnode_position, 1);
            int p = xmlnode_position;
            while (node != null && node.Length > 0)
            {
                DTDBMeasurement item = GetMeasurementByXML(null, ref node);
                // Nodes that yield no object or a non-positive ID are dropped, while the scan
                // still moves past them.
                if (item != null && item.ID > 0) list.Add(item);

                xnode_position = p + node.Length;
                node = GetNode("measurement", ref xdata, xnode_position, 1);
                p = xmlnode_position;
            }
            return list;
        }

        /// <summary>
        /// Fetches one channel log by id from x_channel_log.xml; compress is passed to the server,
        /// and any compressed payload is unpacked by GetChannelLogByXML.
        /// </summary>
        public async Task<DTDBChannelLog> GetChannelLog(int t, int t1, long id, int compress)
        {
            this.errorString = "";
            this.error = 0;
            string accessUrl = ServerUrl;
            string str = accessUrl + "x_channel_log.xml?" + (await this.GetLoginStrAsync()) + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&id=" + id.ToString() + "&compress=" + compress.ToString();
            string xmlData = await this.ReadURL(str);
            if (xmlData == null || xmlData.Length <= 0) { this.errorString = "Internet Connection Error"; this.error = 1; return null; }
            if (this.checkForErrorByXML(ref xmlData) > 0) return null;
            // Cuts out the first channel_log node before parsing, so attributes outside it are not
            // read as the log's own.
            xmlData = this.GetNode("channel_log", ref xmlData, 0, 0);
            return GetChannelLogByXML(null, ref xmlData, t, t1);
        }

        /// <summary>
        /// Fetches channel logs matching the filters, adding optional filters only when they are
        /// set. Every channel_log node found is added to the list in order, with no ID check,
        /// unlike the measurement and patient lists.
        /// </summary>
        public async Task<GALRALIX.Lib.Utils.DSArrayList<DTDBChannelLog>> GetChannelLogs(int t, int t1, GALRALIX.DT.Lib1.DO.DTChCatType ch_cattype, int ch_type1, int status, long dt_patient, long dt_session, long dt_measurement, long signal, long channel, int test, GALRALIX.Lib.Utils.DSDateTime sdate, GALRALIX.Lib.Utils.DSDateTime edate, int spackage_nb, int epackage_nb, int sstart_nb, int estart_nb, int start_nb_mode, int max_items, int compress)
        {
            this.errorString = "";
            this.error = 0;
            string accessUrl = ServerUrl;
            string accessUrl1 = accessUrl + "x_channel_log.xml?" + (await this.GetLoginStrAsync()) + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&ch_cattype=" + ((int)ch_cattype).ToString() + "&ch_type1=" + ch_type1.ToString() +
                "&status=" + status.ToString() + "&dt_patient=" + dt_patient.ToString() + "&dt_session=" + dt_session.ToString() + "&dt_measurement=" + dt_measurement.ToString() + "&signal=" + signal.ToString() + "&channel=" + channel.ToString() +
                "&test=" + test.ToString();
            // Dates are sent only when present and not DSDateTime.Empty; the number ranges and
            // start_nb_mode use -1 to mean not sent.
            if (sdate != null && sdate != GALRALIX.Lib.Utils.DSDateTime.Empty) accessUrl1 = accessUrl1 + "&sdate=" + sdate.DateString;
            if (edate != null && edate != GALRALIX.Lib.Utils.DSDateTime.Empty) accessUrl1 = accessUrl1 + "&edate=" + edate.DateString;
            if (spackage_nb != -1) accessUrl1 = accessUrl1 + "&spackage_nb=" + spackage_nb.ToString();
            if (epackage_nb != -1) accessUrl1 = accessUrl1 + "&epackage_nb=" + epackage_nb.ToString();
            if (sstart_nb != -1) accessUrl1 = accessUrl1 + "&sstart_nb=" + sstart_nb.ToString();
            if (estart_nb != -1) accessUrl1 = accessUrl1 + "&estart_nb=" + estart_nb.ToString();
            if (start_nb_mode != -1) accessUrl1 = accessUrl1 + "&start_nb_mode=" + start_nb_mode.ToString();
            // max_items is sent only when positive, so 0 or a negative value sends no limit
            // parameter.
            if (max_items > 0) accessUrl1 = accessUrl1 + "&max_items=" + max_items.ToString();
            accessUrl1 = accessUrl1 + "&compress=" + compress.ToString();
            string xmlData = await this.ReadURL(accessUrl1);
            if (xmlData == null || xmlData.Length <= 0) { this.errorString = "Internet Connection Error"; this.error = 1; return null; }
            if (this.checkForErrorByXML(ref xmlData) > 0) return null;
            GALRALIX.Lib.Utils.DSArrayList<DTDBChannelLog> list = new GALRALIX.Lib.Utils.DSArrayList<DTDBChannelLog>();
            int position = 0;
            for (string node = this.GetNode("channel_log", ref xmlData, position, 1); node != null && node.Length > 0; node = this.GetNode("channel_log", ref xmlData, position, 1))
            {
                DTDBChannelLog dTDBChannelLog = GetChannelLogByXML(null, ref node, t, t1);

                list.Add(dTDBChannelLog);

                // The next search starts right after the node just found, using the position
                // GetNode stored in xmlnode_position.
                position = this.xmlnode_position + node.Length;
            }
            return list;
        }

        /// <summary>
        /// Fills a channel log from one channel_log XML fragment, creating a new object when item
        /// is null. Returns null for a null or empty fragment. t1 == 4 selects the short form used
        /// for add replies, which skips category, status, creation date, channel types, view and
        /// scaling fields; t is not read here.
        /// </summary>
        public DTDBChannelLog GetChannelLogByXML(DTDBChannelLog item, ref string xdata, int t, int t1)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBChannelLog();

            item.id = ToInt64(GetParam("id", ref xdata, 0));

            // Skipped for t1 == 4, which leaves ch_cattype, status and cdate at the object's
            // defaults.
            if (t1 != 4)
            {
                item.ch_cattype = (GALRALIX.DT.Lib1.DO.DTChCatType)ToInt(GetNodeParam("ch_cattype", "id", ref xdata, 0));
                item.status = ToInt(GetNodeParam("status", "id", ref xdata, 0));
                item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata, 0, 2));
            }
            item.resdate = GetDateTime(GetNodeContent("resdate", ref xdata, 0, 2));
            item.date = GetDateTime(GetNodeContent("date", ref xdata, 0, 2));
            item.datetime_mode = ToInt(GetNodeContent("datetime_mode", ref xdata, 0, 2));
            item.start_nb = ToInt64(GetNodeContent("start_nb", ref xdata, 0, 2));
            item.package_nb = ToInt64(GetNodeContent("package_nb", ref xdata, 0, 2));
            item.size = ToInt64(GetNodeContent("size", ref xdata, 0, 2));
            item.bit = ToInt(GetNodeContent("bit", ref xdata, 0, 2));
            item.data_type = (GALRALIX.Lib.Utils.DSDataType)ToInt(GetNodeContent("data_type", ref xdata, 0, 2));
            item.data_type1 = ToInt(GetNodeContent("data_type1", ref xdata, 0, 0));
            item.data_type2 = ToInt(GetNodeContent("data_type2", ref xdata, 0, 0));
            item.mode = ToInt(GetNodeContent("mode", ref xdata, 0, 2));
            item.data_mode = ToInt(GetNodeContent("data_mode", ref xdata, 0, 2));
            item.data_mode1 = ToInt(GetNodeContent("data_mode1", ref xdata, 0, 2));

            if (t1 != 4)
            {
                item.ch_type1 = ToInt(GetNodeContent("ch_type1", ref xdata, 0, 2));
                item.ch_type2 = ToInt(GetNodeContent("ch_type2", ref xdata, 0, 2));

                // CheckChType1 adjusts the raw ch_type1 using ch_cattype, so ch_cattype must be
                // parsed first, as it is above.
                item.ch_type1 = GALRALIX.DT.Lib2.Base.DTDefinitions.CheckChType1(item.ch_cattype, item.ch_type1);
                item.view_type = ToInt(GetNodeContent("view_type", ref xdata, 0, 2));
                item.view_type1 = ToInt(GetNodeContent("view_type1", ref xdata, 0, 2));
                item.frequency = ToDouble(GetNodeContent("frequency", ref xdata, 0, 2));
                item.xstep = ToDouble(GetNodeContent("xstep", ref xdata, 0, 2));
                item.xstart = ToDouble(GetNodeContent("xstart", ref xdata, 0, 2));
                item.xsize = ToDouble(GetNodeContent("xsize", ref xdata, 0, 2));
                item.vstep = ToDouble(GetNodeContent("vstep", ref xdata, 0, 2));
                item.vstart = ToDouble(GetNodeContent("vstart", ref xdata, 0, 2));
                item.vsize = ToDouble(GetNodeContent("vsize", ref xdata, 0, 2));
                item.xlabel = GetNodeContent("xlabel", ref xdata, 0, 2);
                item.vlabel = GetNodeContent("vlabel", ref xdata, 0, 2);
                item.min = ToDouble(GetNodeContent("min", ref xdata, 0, 2));
                item.max = ToDouble(GetNodeContent("max", ref xdata, 0, 2));
            }

            // channel_obj is set only when the channel node carries an id attribute that parses to
            // a positive number; otherwise it keeps whatever it had.
            if ((GetNodeParam("channel", "id", ref xdata, 0) ?? "") != "")
            {
                DTDBChannel channel = new DTDBChannel();
                channel.id = ToInt64(GetNodeParam("channel", "id", ref xdata, 0));
                if (channel.id > 0) item.channel_obj = channel;
            }

            item.data_value = ToDouble(GetNodeContent("data_value", ref xdata, 0, 2));
            item.data_min_value = ToDouble(GetNodeContent("data_min_value", ref xdata, 0, 2));
            item.data_max_value = ToDouble(GetNodeContent("data_max_value", ref xdata, 0, 2));

            // When compressed is 1, cd holds Base64 of compressed text and is decoded, then
            // DeCompressStringB is applied; with any other value the text is kept as sent.
            int compress = ToInt(GetNodeContent("compressed", ref xdata, 0, 2));
            item.data = GetNodeContent("cd", ref xdata, 0, 2);
            item.data_min = GetNodeContent("cd_min", ref xdata, 0, 2);
            item.data_max = GetNodeContent("cd_max", ref xdata, 0, 2);
            if (compress == 1 && item.data != null && item.data != "")
            {
                item.data = GALRALIX.Lib.Utils.DSConvert.DeCompressStringB(Convert.FromBase64String(item.data));
                // cd_min and cd_max are unpacked only inside this branch, so they stay packed if
                // cd itself is empty even when compressed is 1.
                if (item.data_min != null && item.data_min != "")
                    item.data_min = GALRALIX.Lib.Utils.DSConvert.DeCompressStringB(Convert.FromBase64String(item.data_min));
                if (item.data_max != null && item.data_max != "")
                    item.data_max = GALRALIX.Lib.Utils.DSConvert.DeCompressStringB(Convert.FromBase64String(item.data_max));
            }

            return item;
        }

        /// <summary>
        /// Writes one channel log's fields into a post table under a key prefix, so several logs
        /// can share one post. The table is changed in place and returned. date and datetime_mode
        /// are accepted but not written.
        /// </summary>
        public GALRALIX.Lib.Utils.DSHashtable AddChannelLogPostData(GALRALIX.Lib.Utils.DSHashtable htPostData, string prefix, long channel, long size, long startNb, long packageNb, GALRALIX.Lib.Utils.DSDateTime date, int datetime_mode, object data, object data_min, object data_max, int data_mode, int data_mode1, int compress)
        {
            // "p0" becomes no prefix, so the first log uses the plain keys ("data", "size", ...)
            // and the later logs use "p1", "p2", and so on.
            if (prefix == "p0") prefix = "";

            htPostData[prefix + "channel"] = channel;
            htPostData[prefix + "size"] = size;
            htPostData[prefix + "start_nb"] = startNb;
            htPostData[prefix + "package_nb"] = packageNb;
            htPostData[prefix + "data_mode"] = data_mode;
            htPostData[prefix + "data_mode1"] = data_mode1;
            // Compression is used only for non-null data that is not an empty string; any
            // non-string object counts as present. Each present payload is compressed with
            // CompressObjecB and sent as Base64 text.
            if (compress == 1 && data != null && (!(data is String) || ((data != null && data.ToString() != null ? data.ToString() : "") != "")))
            {
                htPostData[prefix + "compress"] = compress;
                htPostData[prefix + "data"] = Convert.ToBase64String((byte[])GALRALIX.Lib.Utils.DSConvert.CompressObjecB(data));
                if (data_min != null && (!(data_min is String) || ((data_min != null && data_min.ToString() != null ? data_min.ToString() : "") != "")))
                    htPostData[prefix + "data_min"] = Convert.ToBase64String((byte[])GALRALIX.Lib.Utils.DSConvert.CompressObjecB(data_min));
                if (data_max != null && (!(data_max is String) || ((data_max != null && data_max.ToString() != null ? data_max.ToString() : "") != "")))
                    htPostData[prefix + "data_max"] = Convert.ToBase64String((byte[])GALRALIX.Lib.Utils.DSConvert.CompressObjecB(data_max));
            }
            else
            {
                // Here data is stored as given, even null, and no "compress" key is written, so a
                // request for compression with empty data sends uncompressed fields.
                htPostData[prefix + "data"] = data;
                // data_min and data_max are only added when non-null and not an empty string, so a
                // missing range leaves the key absent rather than null.
                if (data_min != null && (!(data_min is String) || ((data_min != null && data_min.ToString() != null ? data_min.ToString() : "") != "")))
                    htPostData[prefix + "data_min"] = data_min;
                if (data_max != null && (!(data_max is String) || ((data_max != null && data_max.ToString() != null ? data_max.ToString() : "") != "")))
                    htPostData[prefix + "data_max"] = data_max;
            }
            return htPostData;
        }

        /// <summary>
        /// Posts a table already filled by AddChannelLogPostData for count logs to
        /// x_channel_log_add.xml. The caller's table is cleared afterwards and must not be reused.
        /// </summary>
        public async Task<DTDBChannelLog> AddChannelLog(int count, GALRALIX.Lib.Utils.DSHashtable htPostData, bool wait_for_response)
        {
            this.errorString = "";
            this.error = 0;
            string text = this.ServerUrl + "x_channel_log_add.xml";
            htPostData = await this.GetLoginStr(htPostData);
            // count tells the server how many prefixed log entries (plain, p1, p2, ...) the post
            // holds.
            htPostData["count"] = count;
            string xmlData = await this.ReadURLPost(text, htPostData);
            // The payload keys are nulled before Clear, which drops the table's references to the
            // large payloads whatever the reply; only the plain and p1 to p4 keys are nulled here.
            htPostData["data"] = null;
            htPostData["data_min"] = null;
            htPostData["data_max"] = null;
            htPostData["p1data"] = null;
            htPostData["p1data_min"] = null;
            htPostData["p1data_max"] = null;
            htPostData["p2data"] = null;
            htPostData["p2data_min"] = null;
            htPostData["p2data_max"] = null;
            htPostData["p3data"] = null;
            htPostData["p3data_min"] = null;
            htPostData["p3data_max"] = null;
            htPostData["p4data"] = null;
            htPostData["p4data_min"] = null;
            htPostData["p4data_max"] = null;
            htPostData.Clear();
            htPostData = null;
            if (xmlData == null || xmlData.Length <= 0)
            {
                this.errorString = "Internet Connection Error";
                this.error = 1;
                return null;
            }
            // Only when waiting is the reply checked for a server error and parsed, in the short
            // t1 = 4 form.
            if (wait_for_response)
            {
                if (this.checkForErrorByXML(ref xmlData) > 0)
                {
                    return null;
                }
                return GetChannelLogByXML(null, ref xmlData, 1, 4);
            }
            // Without waiting, any non-empty reply counts as success and an empty log object is
            // returned, so callers can tell it apart from the null returned on failure.
            return new DTDBChannelLog();
        }

        /// <summary>
        /// Posts a single channel log, using the plain unprefixed keys. Returns null on an empty
        /// reply or, when waiting, on a server error, and otherwise behaves like the count-based
        /// overload.
        /// </summary>
        public async Task<DTDBChannelLog> AddChannelLog(long channel, long size, long startNb, long packageNb, GALRALIX.Lib.Utils.DSDateTime date, int datetime_mode, object data, object data_min, object data_max, int data_mode, int data_mode1, int compress, bool wait_for_response = true)
        {
            this.errorString = "";
            this.error = 0;
            string text = this.ServerUrl + "x_channel_log_add.xml";
            GALRALIX.Lib.Utils.DSHashtable htPostData = new GALRALIX.Lib.Utils.DSHashtable();
            htPostData = await GetLoginStr(htPostData);
            htPostData = AddChannelLogPostData(htPostData, "", channel, size, startNb, packageNb, date, datetime_mode, data, data_min, data_max, data_mode, data_mode1, compress);

            string xmlData = null;
            xmlData = await ReadURLPost(text, htPostData);
            // The table is local, and is emptied once the post completes so the payloads are not
            // held by it.
            htPostData["data"] = null;
            htPostData["data_min"] = null;
            htPostData["data_max"] = null;
            htPostData.Clear();
            if (xmlData == null || xmlData.Length <= 0)
            {
                this.errorString = "Internet Connection Error";
                this.error = 1;
                return null;
            }
            if (wait_for_response)
            {
                if (this.checkForErrorByXML(ref xmlData) > 0) return null;
                return GetChannelLogByXML(null, ref xmlData, 1, 4);
            }
            return new DTDBChannelLog();
        }

        /// <summary>
        /// Fetches one patient by id from x_patient.xml and parses the first patient node, or
        /// returns null on an empty reply or a server error.
        /// </summary>
        public async Task<DTDBPatient> GetPatient(int t, int t1, long id)
        {
            this.errorString = "";
            this.error = 0;
            string accessUrl = ServerUrl;
            string str = accessUrl + "x_patient.xml?" + (await this.GetLoginStrAsync()) + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&id=" + id.ToString();
            string xmlData = await this.ReadURL(str);
            if (xmlData == null || xmlData.Length <= 0) { this.errorString = "Internet Connection Error"; this.error = 1; return null; }
            if (this.checkForErrorByXML(ref xmlData) > 0) return null;
            xmlData = this.GetNode("patient", ref xmlData, 0, 0);
            return GetPatientByXML(null, ref xmlData);
        }

        /// <summary>
        /// Searches patients by the given filters, with search URL-encoded and order added only
        /// when non-empty, and returns those with a positive ID in server order.
        /// </summary>
        public async Task<GALRALIX.Lib.Utils.DSArrayList<DTDBPatient>> GetPatients(int t, int t1, int type, int status, long cat, long dt_organization, long dt_department, long dt_profession, long dt_education, int sex, string search, int max_items, string order = null)
        {
            errorString = "";
            error = 0;
            string sURL;

            string sUrl = this.ServerUrl;
            sURL = sUrl + "x_patient.xml?" + await GetLoginStrAsync() + "&t=" + t.ToString() + "&t1=" + t1.ToString() + "&type=" + type.ToString() + "&status=" + status.ToString() + "&cat=" + cat.ToString() +
                "&dt_organization=" + dt_organization.ToString() + "&dt_department=" + dt_department.ToString() + "&dt_profession=" + dt_profession.ToString() + "&dt_education=" + dt_education.ToString() + "&sex=" + sex.ToString() + 
                "&search=" + GALRALIX.Lib.Utils.DSConvert.UrlEncode(search) + "&max_items=" + max_items.ToString();

            if (order != null && order != "") sURL = sURL + "&order=" + order;

            string xdata = await ReadURL(sURL);
            if ((xdata == null) || (xdata.Length <= 0)) { errorString = "Internet Connection Error"; error = 1; return null; }
            if (checkForErrorByXML(ref xdata) > 0) return null;

            GALRALIX.Lib.Utils.DSArrayList<DTDBPatient> list = new GALRALIX.Lib.Utils.DSArrayList<DTDBPatient>();

            // Replies over 500000 characters are cut on closing tags in one pass instead of
            // repeated GetNode scans.
            if (xdata.Length > 500000)
            {
                // Splitting "<r><patient ...>A</patient><patient ...>B</patient></r>" gives three
                // pieces: two patient bodies without their closing tags and the trailing "</r>".
                string[] words = xdata.Split(new string[] { "</patient>" }, StringSplitOptions.None);

                if (words != null && words.Length > 1)
                {
                    // The first piece also holds the text before the first patient, so it is
                    // replaced by the first patient node itself.
                    words[0] = GetNode("patient", ref xdata, 0, 0);

                    // The last piece follows the final closing tag and is never parsed.
                    for (int i = 0; i < words.Length - 1; i++)
                    {
                        DTDBPatient item = GetPatientByXML(null, ref words[i]);
                        if (item != null && item.ID > 0) list.Add(item);
                    }
                }
            }
            else
            {
                // Smaller replies are walked node by node, each search starting just past the
                // previous match, as in GetChannelLogResultActive.
                int xnode_position = 0;
                string node = GetNode("patient", ref xdata, xnode_position, 1);
                int p= xmlnode_position;
                while (node != null && node.Length > 0)
                {
                    DTDBPatient item = GetPatientByXML(null, ref node);
                    if (item != null && item.ID > 0) list.Add(item);

                    xnode_position = p + node.Length;
                    node = GetNode("patient", ref xdata, xnode_position, 1);
                    p = xmlnode_position;
                }
            }
            return list;
        }

        /// <summary>
        /// Fills a patient from one patient XML fragment, creating a new object when item is null;
        /// returns null for a null or empty fragment. Fields absent from the XML get whatever the
        /// parse helpers return for missing text.
        /// </summary>
        public DTDBPatient GetPatientByXML(DTDBPatient item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBPatient();

            item.name = GetParam("name", ref xdata, 0);
            item.id = ToInt64(GetParam("id", ref xdata, 0));
            item.code = GetParam("code", ref xdata, 0);
            item.type = ToInt(GetNodeParam("type", "id", ref xdata, 0));
            item.status = ToInt(GetNodeParam("status", "id", ref xdata, 0));
            item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata, 0, 0));
            item.user = ToInt64(GetNodeParam("user", "id", ref xdata, 0));
            item.userprofile = ToInt64(GetNodeParam("userprofile", "id", ref xdata, 0));
            item.cuser = ToInt64(GetNodeParam("cuser", "id", ref xdata, 0));
            item.duser = ToInt64(GetNodeParam("duser", "id", ref xdata, 0));
            item.description = GetNodeContent("description", ref xdata, 0, 0);
            item.description1 = GetNodeContent("description1", ref xdata, 0, 0);
            item.code1 = GetNodeContent("code1", ref xdata, 0, 0);
            item.other = GetNodeContent("other", ref xdata, 0, 0);
            item.other1 = GetNodeContent("other1", ref xdata, 0, 0);
            item.other2 = GetNodeContent("other2", ref xdata, 0, 0);
            item.other3 = GetNodeContent("other3", ref xdata, 0, 0);

            // Each referenced record gets its id, name and code from the matching node's
            // attributes, and is attached only when that id is positive.
            DTDBOrganization organization = new DTDBOrganization();
            organization.id = ToInt64(GetNodeParam("organization", "id", ref xdata, 0));
            organization.name = GetNodeParam("organization", "name", ref xdata, 0);
            organization.code = GetNodeParam("organization", "code", ref xdata, 0);
            if (organization.id > 0) item.organization_obj = organization;

            DTDBDepartment department = new DTDBDepartment();
            department.id = ToInt64(GetNodeParam("department", "id", ref xdata, 0));
            department.name = GetNodeParam("department", "name", ref xdata, 0);
            department.code = GetNodeParam("department", "code", ref xdata, 0);
            if (department.id > 0) item.department_obj = department;

            DTDBEducation education = new DTDBEducation();
            education.id = ToInt64(GetNodeParam("education", "id", ref xdata, 0));
            education.name = GetNodeParam("education", "name", ref xdata, 0);
            education.code = GetNodeParam("education", "code", ref xdata, 0);
            if (education.id > 0) item.education_obj = education;

            DTDBProfession profession = new DTDBProfession();
            profession.id = ToInt64(GetNodeParam("profession", "id", ref xdata, 0));
            profession.name = GetNodeParam("profession", "name", ref xdata, 0);
            profession.code = GetNodeParam("profession", "code", ref xdata, 0);
            if (profession.id > 0) item.profession_obj = profession;

            DTDBPosition position = new DTDBPosition();
            position.id = ToInt64(GetNodeParam("position", "id", ref xdata, 0));
            position.name = GetNodeParam("position", "name", ref xdata, 0);
            position.code = GetNodeParam("position", "code", ref xdata, 0);
            if (position.id > 0) item.position_obj = position;

            DTDBAdviser adviser = new DTDBAdviser();
            adviser.id = ToInt64(GetNodeParam("dt_adviser", "id", ref xdata, 0));
            adviser.name = GetNodeParam("dt_adviser", "name", ref xdata, 0);
            adviser.code = GetNodeParam("dt_adviser", "code", ref xdata, 0);
            if (adviser.id > 0) item.adviser_obj = adviser;

            // For devices only the id and hw_sn are read, and hw_sn only once a positive id is
            // found.
            DTDBDevice device = new DTDBDevice();
            device.id = ToInt64(GetNodeParam("device", "id", ref xdata, 0));
            if (device.id > 0)
            {
                device.hw_sn = GetNodeParam("device", "hw_sn", ref xdata, 0);
                item.device_obj = device;
            }

            DTDBDevice device1 = new DTDBDevice();
            device1.id = ToInt64(GetNodeParam("device1", "id", ref xdata, 0));
            if (device1.id > 0)
            {
                device1.hw_sn = GetNodeParam("device1", "hw_sn", ref xdata, 0);
                item.device1_obj = device1;
            }

            // address_obj is always replaced by whatever GetAddressByXML returns for the
            // addressbook node.
            string node4 = GetNode("addressbook", ref xdata, 0, 0);
            item.address_obj = GetAddressByXML(null, ref node4);

            item.firstname = GetNodeContent("firstname", ref xdata, 0, 0);
            item.middlename = GetNodeContent("middlename", ref xdata, 0, 0);
            item.lastname = GetNodeContent("lastname", ref xdata, 0, 0);
            item.level = GetNodeContent("level", ref xdata, 0, 0);
            item.image = GetNodeContent("image", ref xdata, 0, 0);
            item.note = GetNodeContent("comment", ref xdata, 0, 0);
            item.sex = ToInt(GetNodeContent("sex", ref xdata, 0, 0));
            item.medicaments = GetNodeContent("medicaments", ref xdata, 0, 0);
            item.symptoms = GetNodeContent("symptoms", ref xdata, 0, 0);
            item.traininglevel = ToInt(GetNodeContent("traininglevel", ref xdata, 0, 0));

            item.mrn = GetNodeContent("mrn", ref xdata, 0, 0);
            item.mrn1 = GetNodeContent("mrn1", ref xdata, 0, 0);
            item.mrn2 = GetNodeContent("mrn2", ref xdata, 0, 0);
            item.mrn3 = GetNodeContent("mrn3", ref xdata, 0, 0);
            item.idn = GetNodeContent("idn", ref xdata, 0, 0);
            item.technician = GetNodeContent("technician", ref xdata, 0, 0);
            item.physician = GetNodeContent("physician", ref xdata, 0, 0);
            item.physician1 = GetNodeContent("physician1", ref xdata, 0, 0);
            item.patient_status = ToInt(GetNodeContent("patient_status", ref xdata, 0, 0));
            item.patient_status1 = ToInt(GetNodeContent("patient_status1", ref xdata, 0, 0));
            item.nurse = GetNodeContent("nurse", ref xdata, 0, 0);
            item.race = ToInt(GetNodeContent("race", ref xdata, 0, 0));
            item.sport = ToInt(GetNodeContent("sport", ref xdata, 0, 0));
            item.room = GetNodeContent("room", ref xdata, 0, 0);
            item.color_tag = GetNodeContent("color_tag", ref xdata, 0, 0);
            item.tag = GetNodeContent("tag", ref xdata, 0, 0);
            item.salutation = GetNodeContent("salutation", ref xdata, 0, 0);
            item.settings = GetNodeContent("settings", ref xdata, 0, 0);
            item.options = GetNodeContent("options", ref xdata, 0, 0);
            item.channels_settings = GetNodeContent("channels_settings", ref xdata, 0, 0);
            item.device_settings = GetNodeContent("device_settings", ref xdata, 0, 0);
            item.patient_settings = GetNodeContent("patient_settings", ref xdata, 0, 0);
            item.view_settings = GetNodeContent("view_settings", ref xdata, 0, 0);
            item.filter_settings = GetNodeContent("filter_settings", ref xdata, 0, 0);
            item.analysis_settings = GetNodeContent("analysis_settings", ref xdata, 0, 0);

            item.skype = GetNodeContent("skype", ref xdata, 0, 0);

            // Non-empty top-level phone, phone1 and email values override the address fields,
            // creating an address when the addressbook gave none.
            string s = GetNodeContent("phone", ref xdata, 0, 0);
            if (s != null && s.IsNotEmpty())
            {
                if (item.address_obj == null) item.address_obj = new DTDBAddress();
                item.address_obj.phone = s;
            }
            s = GetNodeContent("phone1", ref xdata, 0, 0);
            if (s != null && s.IsNotEmpty())
            {
                if (item.address_obj == null) item.address_obj = new DTDBAddress();
                item.address_obj.phone1 = s;
            }
            s = GetNodeContent("email", ref xdata, 0, 0);
            if (s != null && s.IsNotEmpty())
            {
                if (item.address_obj == null) item.address_obj = new DTDBAddress();
                item.address_obj.email = s;
            }

            item.weight = ToDouble(GetNodeContent("weight", ref xdata, 0, 0));
            item.height = ToDouble(GetNodeContent("height", ref xdata, 0, 0));
            item.age = ToInt(GetNodeContent("age", ref xdata, 0, 0));
            item.hr_rest = ToInt(GetNodeContent("hr_rest", ref xdata, 0, 0));
            item.hr_max = ToInt(GetNodeContent("hr_max", ref xdata, 0, 0));
            item.hr_max_ae = ToInt(GetNodeContent("hr_max_ae", ref xdata, 0, 0)); // https://de.wikipedia.org/wiki/Anaerobe_Schwelle
            item.vo2max = ToDouble(GetNodeContent("vo2max", ref xdata, 0, 0));

            // Date strings shorter than 8 characters are ignored and leave the field unchanged.
            string date = GetNodeContent("position_date", ref xdata, 0, 0);
            if (date != null && date.Length >= 8) item.position_date = GetDateTime(date);

            date = GetNodeContent("birthday", ref xdata, 0, 0);
            if (date != null && date.Length >= 8)
            {
                item.birthday = GetDateTime(date);
                // Age is computed here, apart from the age value read above; an Empty or null
                // parsed birthday sets it to 0, and a missing birthday node leaves it unchanged.
                if (item.birthday != null && item.birthday != GALRALIX.Lib.Utils.DSDateTime.Empty)
                {
                    item.Age = DateTime.Now.Year - item.birthday.Year; // values are for example: 1944-01-01
                    // Only months are compared: with a year difference of 34 and a birth month of
                    // 11 against a current month of 6, Age becomes 33; in the birth month itself
                    // no year is subtracted.
                    if (item.birthday.Month > DateTime.Now.Month)
                    {
                        item.Age = item.Age - 1;
                    }
                }
                else item.Age = 0;
            }
            return item;
        }
    }
}
