/*
 * Builds GET and POST requests for the server's device, user channel type and user client device
 * XML endpoints, and turns the XML replies into DTDBDevice, DTDBUserChannelType and
 * DTDBUserClientDevice objects. Reads call base.ReadURL with a query string, and edits post a form
 * body through ReadURLPost to the matching _edit.xml endpoint. Each network method first resets
 * the shared errorString and error fields. It returns null on an empty reply or when
 * checkForErrorByXML reports a positive count, and otherwise passes the wanted node to the
 * matching ByXML parser. List methods walk the reply node by node, reading xmlnode_position
 * straight after each GetNode call.
 */
using System;
using System.Text;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.DB
{
    public partial class DTDBDataAccess : DTObjectBase
    {
        #region GetDevice

        /// <summary>
        /// Fetches one device, matched by hw_sn and hardware (plus dt_patient, which is sent even
        /// at its default of 0 as "&amp;dt_patient=0"), and parses the first device node of the
        /// reply. It returns null on a connection failure or a server-reported error, so callers
        /// must check errorString and error to tell these apart from a reply with no device.
        /// </summary>
        public async Task<DTDBDevice> GetDevice(int t, int t1, string hw_sn, int hardware, long dt_patient = 0)
        {
            // These two fields belong to the instance and are cleared at the start of every call
            // here, so a caller must read them after awaiting one request and before starting
            // another on the same object.
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;

            // The login string is concatenated directly after the "?" with no separator of its
            // own, and hw_sn is appended as given, without URL encoding.
            sUrl = (sUrl + "x_device.xml?" + await this.GetLoginStrAsync() +
            "&t=" + t.ToString() + "&t1=" + t1.ToString() +
            "&hardware=" + hardware.ToString() + "&hw_sn=" + hw_sn +
            "&dt_patient=" + dt_patient.ToString());
            // A null or zero-length reply is treated as a transport failure, not as "no such
            // device".
            string sData = await base.ReadURL(sUrl);
            if (sData == null || sData.Length <= 0)
            {
                // This is the only place in the method that sets error to 1; for server-side
                // errors the error fields are left to checkForErrorByXML.
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                // A positive result from checkForErrorByXML means the reply carries an error, and
                // the method returns null without parsing; checkForErrorByXML receives sData by
                // ref.
                return null;
            }
            // Only the first device node is used; if GetNode yields null or an empty string,
            // GetDeviceByXML returns null.
            sData = this.GetNode("device", ref sData, 0);
            return this.GetDeviceByXML(null, ref sData);
        }

        /// <summary>
        /// Fetches a filtered list of devices. It returns null on a connection or server error, but
        /// an empty list when the reply holds no devices with an ID above 0, so null and empty mean
        /// different things to the caller.
        /// </summary>
        public async Task<DSArrayList<DTDBDevice>> GetDevices(int t, int t1, int type, int status, int hardware,
            int device_type1, int device_type2, int active_mode, int online_mode)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;

            sUrl = (sUrl + "x_device.xml?" + await this.GetLoginStrAsync() + 
                "&t=" + t.ToString() + "&t1=" + t1.ToString() +
                "&type=" + type.ToString() + "&status=" + status.ToString() +
                "&hardware=" + hardware.ToString() +
                "&device_type1=" + device_type1.ToString() +
                "&device_type2=" + device_type2.ToString() +
                "&active_mode=" + active_mode.ToString() +
                "&online_mode=" + online_mode.ToString());
            string sData = await base.ReadURL(sUrl);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            // The list is created only after both error checks pass, which is why failures come
            // back as null rather than as an empty list.
            DSArrayList<DTDBDevice> alDevice = new DSArrayList<DTDBDevice>();

            // For replies over 500000 characters, the parser splits the text once on the closing
            // tag and parses each piece on its own, rather than searching the whole string again
            // for every device with positioned GetNode calls.
            if (sData.Length > 500000)
            {
                // Splitting a reply with three device nodes gives four pieces. Pieces 0 to 2 each
                // end just before a closing tag. Piece 3 is whatever follows the last closing tag,
                // which is why the loop stops at Length - 1.
                string[] listArray = sData.Split(new string[] { "</device>" }, StringSplitOptions.None);

                if (listArray != null && listArray.Length > 1)
                {
                    // Piece 0 also holds everything before the first device node, such as the
                    // reply header, so it is replaced with the first device node cut out by
                    // GetNode. Later pieces still begin with the text between the previous closing
                    // tag and the next opening tag.
                    listArray[0] = this.GetNode("device", ref sData, 0);

                    // A reply with no closing device tag splits into a single piece, fails the
                    // Length > 1 test above and yields an empty list.
                    for (int iCount = 0; iCount < listArray.Length - 1; iCount++)
                    {
                        DTDBDevice dbobj = this.GetDeviceByXML(null, ref listArray[iCount]);

                        // Fragments that parse to no object, or to an ID of 0 or below, are
                        // dropped silently instead of being added as blank devices.
                        if (dbobj != null && dbobj.ID > 0)
                        {
                            alDevice.Add(dbobj);
                        }
                    }
                }
            }
            else
            {
                // Small-reply path: each GetNode call searches sData from node_position, and
                // GetNode stores on the instance the position it found the node at, in
                // xmlnode_position.
                int node_position = 0;
                string str = this.GetNode("device", ref sData, node_position, 1);
                // xmlnode_position is shared instance state overwritten by every GetNode call, so
                // it must be captured here before GetDeviceByXML runs, since that parser may also
                // call GetNode.
                int xml_position = this.xmlnode_position;

                while (str != null && str.Length > 0)
                {
                    DTDBDevice dbobj = this.GetDeviceByXML(null, ref str);

                    if (dbobj != null && dbobj.ID > 0)
                    {
                        alDevice.Add(dbobj);
                    }

                    // The next search starts just past the node just read. For example, a node
                    // found at 40 that is 200 characters long moves the search to 240, so the same
                    // device is not read twice.
                    node_position = xml_position + str.Length;
                    str = this.GetNode("device", ref sData, node_position, 1);
                    xml_position = this.xmlnode_position;
                }
            }

            return alDevice;
        }

        /// <summary>
        /// Fills a DTDBDevice from one device XML fragment, reusing item when one is passed and
        /// creating a new one otherwise. Every field listed below is assigned, so values already in
        /// a reused item are overwritten with whatever the fragment yields. A null or empty
        /// fragment returns null and leaves item untouched.
        /// </summary>
        public DTDBDevice GetDeviceByXML(DTDBDevice item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0)
            {
                return null;
            }

            if (item == null)
            {
                item = new DTDBDevice();
            }

            // id, name, code, type, type1 and status are read with GetParam, while most other
            // fields use GetNodeContent. When adding or moving a field, match the helper used for
            // its neighbours in the same kind of position.
            item.id = (long)this.ToInt64(GetParam("id", ref xdata, 0), 0);
            item.name = GetParam("name", ref xdata, 0);
            item.hardware = (int)this.ToInt(GetNodeContent("hardware", ref xdata, 0), 0);
            item.device_type1 = (int)this.ToInt(GetNodeContent("device_type1", ref xdata, 0), 0);
            item.device_type2 = (int)this.ToInt(GetNodeContent("device_type2", ref xdata, 0), 0);
            item.hw_sn = GetNodeContent("hw_sn", ref xdata, 0);
            item.hw1_sn = GetNodeContent("hw1_sn", ref xdata, 0);
            item.hw_version = GetNodeContent("hw_version", ref xdata, 0);
            item.active_mode = (int)this.ToInt(GetNodeContent("active_mode", ref xdata, 0), 0);
            item.refresh_rate = (double)this.ToDouble(GetNodeContent("refresh_rate", ref xdata, 0), 0);
            item.refresh_rate1 = (double)this.ToDouble(GetNodeContent("refresh_rate1", ref xdata, 0), 0);
            item.refresh_rate2 = (double)this.ToDouble(GetNodeContent("refresh_rate2", ref xdata, 0), 0);
            item.refresh_rate3 = (double)this.ToDouble(GetNodeContent("refresh_rate3", ref xdata, 0), 0);
            item.online_mode = (int)this.ToInt(GetNodeContent("online_mode", ref xdata, 0), 0);
            item.online_mode1 = (int)this.ToInt(GetNodeContent("online_mode1", ref xdata, 0), 0);
            item.online_mode2 = (int)this.ToInt(GetNodeContent("online_mode2", ref xdata, 0), 0);
            item.online_mode3 = (int)this.ToInt(GetNodeContent("online_mode3", ref xdata, 0), 0);
            item.measurement = (long)this.ToInt64(GetNodeContent("measurement", ref xdata, 0), 0);
            item.record_mode = (int)this.ToInt(GetNodeContent("record_mode", ref xdata, 0), 0);
            item.data_chunk_size = (double)this.ToDouble(GetNodeContent("data_chunk_size", ref xdata, 0), 0);
            item.view_mode = (int)this.ToInt(GetNodeContent("view_mode", ref xdata, 0), 0);
            item.secure_key = GetNodeContent("secure_key", ref xdata, 0);
            item.view_settings = GetNodeContent("view_settings", ref xdata, 0);
            item.test = (int)this.ToInt(GetNodeContent("test", ref xdata, 0), 0);
            item.test1 = (int)this.ToInt(GetNodeContent("test1", ref xdata, 0), 0);
            item.test2 = (int)this.ToInt(GetNodeContent("test2", ref xdata, 0), 0);
            item.configuration = GetNodeContent("configuration", ref xdata, 0);
            item.channels_settings = GetNodeContent("channels_settings", ref xdata, 0);
            item.device_settings = GetNodeContent("device_settings", ref xdata, 0);
            item.patient_settings = GetNodeContent("patient_settings", ref xdata, 0);
            item.settings = GetNodeContent("settings", ref xdata, 0);
            item.filter_settings = GetNodeContent("filter_settings", ref xdata, 0);
            item.socket_server_ip = GetNodeContent("socket_server_ip", ref xdata, 0);
            item.socket_server_port = (int)this.ToInt(GetNodeContent("socket_server_port", ref xdata, 0), 0);
            item.last_parameters = GetNodeContent("last_parameters", ref xdata, 0);
            // Unlike cdate below, this date goes through DSDateTime.FromString and is stored as a
            // string by casting the result, so it keeps a different type from the other dates on
            // the object.
            item.last_parameters_date = (string)DSDateTime.FromString(GetNodeContent("last_parameters_date", ref xdata, 0));
            item.code = GetParam("code", ref xdata, 0);
            item.type = (int)this.ToInt(GetParam("type", ref xdata, 0), 0);
            item.type1 = (int)this.ToInt(GetParam("type1", ref xdata, 0), 0);
            item.status = (int)this.ToInt(GetParam("status", ref xdata, 0), 0);
            item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata, 0));
            // cuser and user come from the id attribute of nested cuser and user nodes, looked up
            // by GetNodeParam with the node name and the attribute name.
            item.cuser = this.ToInt64(GetNodeParam("cuser", "id", ref xdata, 0), 0);


            item.user = this.ToInt64(GetNodeParam("user", "id", ref xdata, 0), 0);
            item.user_name = GetNodeParam("user", "name", ref xdata, 0);
            

            // A patient object is always attached, even when the fragment has no patient, so
            // callers should test patient_obj.ID rather than checking for null.
            DTDBPatient obj = new DTDBPatient();
            obj.id = this.ToInt64(GetNodeParam("patient", "id", ref xdata, 0), 0);
            // The remaining patient fields are read only when the patient ID is above 0; otherwise
            // they keep whatever DTDBPatient's constructor leaves in them.
            if (obj.ID > 0)
            {
                obj.name = GetNodeParam("patient", "name", ref xdata, 0);
                obj.code = GetNodeParam("patient", "code", ref xdata, 0);
                obj.firstname = GetNodeParam("patient", "firstname", ref xdata, 0);
                obj.middlename = GetNodeParam("patient", "middlename", ref xdata, 0);
                obj.lastname = GetNodeParam("patient", "lastname", ref xdata, 0);
                obj.room = GetNodeParam("patient", "room", ref xdata, 0);
            }
            item.patient_obj = obj;

            return item;
   
        }


        /// <summary>
        /// Posts a full device edit and returns the device as parsed from the server's reply. When
        /// id is above 0 the device is addressed by id; otherwise it is addressed by hw_sn. Unlike
        /// the other edit methods here, it sends no edit_type field.
        /// </summary>
        public async Task<DTDBDevice> EditDevice(long id, string hw_sn, int hardware, int active_mode, double refresh_rate, double refresh_rate1, double refresh_rate2, double refresh_rate3, int online_mode,
            int online_mode1, int online_mode2, int online_mode3, int record_mode, double data_chunk_size, int view_mode, string view_settings, string configuration, string settings, string channels_settings, string device_settings, 
            string patient_settings, string filter_settings, string socket_server_ip, int socket_server_port)
        {
            errorString = "";
            error = 0;

            string sUrl = (ServerUrl + "x_device_edit.xml");

            // Every edit request in this class opens its body with this same fixed pair, before
            // the login string is appended.
            string sPostData = "erttt=3535";
            // The login string is appended with no separator of its own, directly after the fixed
            // pair.
            sPostData += await this.GetLoginStrAsync();
            // id takes priority: when it is above 0, hw_sn is not sent at all, even if it is set.
            if (id > 0)
            {
                sPostData += "&id=" + id.ToString();
            }
            else
            {
                sPostData += "&hw_sn=" + hw_sn;
            }
            sPostData += "&active_mode=" + active_mode.ToString();
            // Doubles are formatted through this.GetString rather than ToString, so their text
            // form is decided by that helper for every double field.
            sPostData += "&refresh_rate=" + this.GetString(refresh_rate);
            sPostData += "&refresh_rate1=" + this.GetString(refresh_rate1);
            sPostData += "&refresh_rate2=" + this.GetString(refresh_rate2);
            sPostData += "&refresh_rate3=" + this.GetString(refresh_rate3);
            sPostData += "&online_mode=" + online_mode.ToString();
            sPostData += "&online_mode1=" + online_mode1.ToString();
            sPostData += "&online_mode2=" + online_mode2.ToString();
            sPostData += "&online_mode3=" + online_mode3.ToString();
            sPostData += "&record_mode=" + record_mode.ToString();
            sPostData += "&data_chunk_size=" + this.GetString(data_chunk_size);
            sPostData += "&view_mode=" + view_mode.ToString();
            sPostData += "&hardware=" + hardware.ToString();
            // socket_server_ip is sent on every call, encoded without a null check, unlike the
            // optional text fields below.
            sPostData += "&socket_server_ip=" + DSConvert.UrlEncode(socket_server_ip);
            sPostData += "&socket_server_port=" + socket_server_port.ToString();
            // Each text block below is sent only when not null. Passing null leaves the field out
            // of the request entirely, while passing an empty string sends it with an empty value.
            if (view_settings != null)
            {
                sPostData += "&view_settings=" + DSConvert.UrlEncode(view_settings);
            }
            if (configuration != null)
            {
                sPostData += "&configuration=" + DSConvert.UrlEncode(configuration);
            }
            if (channels_settings != null)
            {
                sPostData += "&channels_settings=" + DSConvert.UrlEncode(channels_settings);
            }
            if (device_settings != null)
            {
                sPostData += "&device_settings=" + DSConvert.UrlEncode(device_settings);
            }
            if (patient_settings != null)
            {
                sPostData += "&patient_settings=" + DSConvert.UrlEncode(patient_settings);
            }
            if (settings != null)
            {
                sPostData += "&settings=" + DSConvert.UrlEncode(settings);
            }
            if (filter_settings != null)
            {
                sPostData += "&filter_settings=" + DSConvert.UrlEncode(filter_settings);
            }



            // The reply is handled exactly as in GetDevice: a null or empty reply sets the
            // connection error, checkForErrorByXML can end the call with null, and the first
            // device node is parsed.
            string sData = await this.ReadURLPost(sUrl, sPostData);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            sData = this.GetNode("device", ref sData, 0);
            return this.GetDeviceByXML(null, ref sData);
        }

        /// <summary>
        /// Posts only the record mode and dt_measurement for one device, tagged with edit_type=2,
        /// and returns the device parsed from the reply.
        /// </summary>
        public async Task<DTDBDevice> EditDeviceRecordMode(long id, string hw_sn, int record_mode, long dt_measurement)
        {
            errorString = "";
            error = 0;

            string sUrl = (ServerUrl + "x_device_edit.xml");

            string sPostData = "erttt=3535";
            sPostData += await this.GetLoginStrAsync();
            if (id > 0)
            {
                sPostData += "&id=" + id.ToString();
            }
            else
            {
                sPostData += "&hw_sn=" + hw_sn;
            }
            sPostData += "&edit_type=2";
            sPostData += "&record_mode=" + record_mode.ToString();
            // dt_measurement is always sent, including when it is 0.
            sPostData += "&dt_measurement=" + dt_measurement.ToString();

            string sData = await this.ReadURLPost(sUrl, sPostData);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            sData = this.GetNode("device", ref sData, 0);
            return this.GetDeviceByXML(null, ref sData);
        }

        /// <summary>
        /// Posts only the settings text blocks, tagged with edit_type=3. Any block passed as null
        /// is left out of the request.
        /// </summary>
        public async Task<DTDBDevice> EditDeviceSettings(long id, string hw_sn, string configuration, string settings,
            string view_settings, string channels_settings, string device_settings, string patient_settings)
        {
            errorString = "";
            error = 0;

            string sUrl = (ServerUrl + "x_device_edit.xml");

            string sPostData = "erttt=3535";
            sPostData += await this.GetLoginStrAsync();
            if (id > 0)
            {
                sPostData += "&id=" + id.ToString();
            }
            else
            {
                sPostData += "&hw_sn=" + hw_sn;
            }
            sPostData += "&edit_type=3";

            // The order of the optional fields differs from EditDevice, but since each is a
            // separate name=value pair, only their presence depends on the null checks.
            if (configuration != null)
            {
                sPostData += "&configuration=" + DSConvert.UrlEncode(configuration);
            }
            if (channels_settings != null)
            {
                sPostData += "&channels_settings=" + DSConvert.UrlEncode(channels_settings);
            }
            if (device_settings != null)
            {
                sPostData += "&device_settings=" + DSConvert.UrlEncode(device_settings);
            }
            if (patient_settings != null)
            {
                sPostData += "&patient_settings=" + DSConvert.UrlEncode(patient_settings);
            }

            if (view_settings != null)
            {
                sPostData += "&view_settings=" + DSConvert.UrlEncode(view_settings);
            }
            if (settings != null)
            {
                sPostData += "&settings=" + DSConvert.UrlEncode(settings);
            }

            // Same reply handling as the other edit methods: a null result means either a
            // connection failure, with error set to 1, or a server error reported through
            // checkForErrorByXML.
            string sData = await this.ReadURLPost(sUrl, sPostData);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            sData = this.GetNode("device", ref sData, 0);
            return this.GetDeviceByXML(null, ref sData);
        }


        /// <summary>
        /// Posts last_parameters and its date with edit_type=3, the same edit_type value that
        /// EditDeviceSettings sends. Either value is left out when null.
        /// </summary>
        public async Task<DTDBDevice> EditDeviceLastParameters(long id, string hw_sn, DSDateTime last_parameters_date, string last_parameters)
        {
            errorString = "";
            error = 0;

            string sUrl = (ServerUrl + "x_device_edit.xml");

            string sPostData = "erttt=3535";
            sPostData += await this.GetLoginStrAsync();
            if (id > 0)
            {
                sPostData += "&id=" + id.ToString();
            }
            else
            {
                sPostData += "&hw_sn=" + hw_sn;
            }
            sPostData += "&edit_type=3";

            if (last_parameters != null)
            {
                sPostData += "&last_parameters=" + DSConvert.UrlEncode(last_parameters);
            }
            if (last_parameters_date != null)
            {
                // The date is converted to text by an explicit cast to string and then
                // URL-encoded.
                sPostData += "&last_parameters_date=" + DSConvert.UrlEncode((string)last_parameters_date);
            }
            string sData = await this.ReadURLPost(sUrl, sPostData);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            sData = this.GetNode("device", ref sData, 0);
            return this.GetDeviceByXML(null, ref sData);
        }

        /// <summary>
        /// Posts a new dt_patient for one device, tagged with edit_type=4, and returns the device
        /// parsed from the reply.
        /// </summary>
        public async Task<DTDBDevice> EditDevicePatient(long id, string hw_sn, long dt_patient)
        {
            errorString = "";
            error = 0;

            string sUrl = (ServerUrl + "x_device_edit.xml");

            string sPostData = "erttt=3535";
            sPostData += await this.GetLoginStrAsync();
            if (id > 0)
            {
                sPostData += "&id=" + id.ToString();
            }
            else
            {
                sPostData += "&hw_sn=" + hw_sn;
            }
            sPostData += "&edit_type=4";

            // dt_patient is sent as given, so 0 is posted as the value 0.
            sPostData += "&dt_patient=" + dt_patient.ToString();

            string sData = await this.ReadURLPost(sUrl, sPostData);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            sData = this.GetNode("device", ref sData, 0);
            return this.GetDeviceByXML(null, ref sData);
        }

        /// <summary>
        /// Posts up to four name and value pairs with edit_type=10, addressed by id or hw_sn like
        /// the other edits. Each name and each value is added only when not null, so a name can be
        /// sent without its value and the reverse.
        /// </summary>
        public async Task<DTDBDevice> EditDeviceParam(long id, string hw_sn, string param_name, string param_value,
            string param2_name = null, string param2_value = null, string param3_name = null, string param3_value = null,
             string param4_name = null, string param4_value = null)
        {
            errorString = "";
            error = 0;

            string sUrl = (ServerUrl + "x_device_edit.xml");

            string sPostData = "erttt=3535";
            sPostData += await this.GetLoginStrAsync();
            if (id > 0)
            {
                sPostData += "&id=" + id.ToString();
            }
            else
            {
                sPostData += "&hw_sn=" + hw_sn;
            }
            sPostData += "&edit_type=10";

            if (param_name != null)
            {
                // Parameter names are appended as given, while the values are URL-encoded.
                sPostData += "&param_name=" + param_name;
            }
            if (param_value != null)
            {
                sPostData += "&param_value=" + DSConvert.UrlEncode(param_value);
            }

            if (param2_name != null)
            {
                sPostData += "&param2_name=" + param2_name;
            }
            if (param2_value != null)
            {
                sPostData += "&param2_value=" + DSConvert.UrlEncode(param2_value);
            }

            if (param3_name != null)
            {
                sPostData += "&param3_name=" + param3_name;
            }
            if (param3_value != null)
            {
                sPostData += "&param3_value=" + DSConvert.UrlEncode(param3_value);
            }

            if (param4_name != null)
            {
                sPostData += "&param4_name=" + param4_name;
            }
            if (param4_value != null)
            {
                sPostData += "&param4_value=" + DSConvert.UrlEncode(param4_value);
            }



            // The reply is parsed as a device node, as in every device edit here.
            string sData = await this.ReadURLPost(sUrl, sPostData);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            sData = this.GetNode("device", ref sData, 0);
            return this.GetDeviceByXML(null, ref sData);
        }

        #endregion
        #region GetUserChannelType

        /// <summary>
        /// Fetches one user channel type by id and parses the first user_channel_type node of the
        /// reply. It returns null on a connection or server error, or when that node is missing or
        /// empty.
        /// </summary>
        public async Task<DTDBUserChannelType> GetUserChannelType(int t, int t1, long id)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;

            sUrl = (sUrl + "x_user_channel_type.xml?" + await this.GetLoginStrAsync() +
            "&t=" + t.ToString() + "&t1=" + t1.ToString() +
            "&id=" + id.ToString());

            string sData = await base.ReadURL(sUrl);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            // If the reply has no user_channel_type node, GetUserChannelTypeByXML is given null or
            // empty text and returns null.
            sData = this.GetNode("user_channel_type", ref sData, 0);
            return this.GetUserChannelTypeByXML(null, ref sData);
        }

        /// <summary>
        /// Same as GetUserChannelType, but the query is filtered by channel_type instead of id.
        /// </summary>
        public async Task<DTDBUserChannelType> GetUserChannelType1(int t, int t1, int channel_type)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;

            sUrl = (sUrl + "x_user_channel_type.xml?" + await this.GetLoginStrAsync() +
            "&t=" + t.ToString() + "&t1=" + t1.ToString() +
           "&channel_type=" + channel_type.ToString());

            string sData = await base.ReadURL(sUrl);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            sData = this.GetNode("user_channel_type", ref sData, 0);
            return this.GetUserChannelTypeByXML(null, ref sData);
        }

        /// <summary>
        /// Fetches channel types matching type, status and channel_type. It returns null on failure
        /// and a list, possibly empty, otherwise.
        /// </summary>
        public async Task<DSArrayList<DTDBUserChannelType>> GetUserChannelTypes(int t, int t1, int type, int status, int channel_type)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;

            sUrl = (sUrl + "x_user_channel_type.xml?" + await this.GetLoginStrAsync() +
            "&t=" + t.ToString() + "&t1=" + t1.ToString() +
                "&type=" + type.ToString() + "&status=" + status.ToString() + "&channel_type=" + channel_type);

            string sData = await base.ReadURL(sUrl);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            // The list collects two kinds of nodes from the same reply: all dt_channel_type nodes
            // first, then all user_channel_type nodes.
            DSArrayList<DTDBUserChannelType> alObj = new DSArrayList<DTDBUserChannelType>();

            int node_position = 0;
            // GetNode stores on the instance the position it found the node at, in
            // xmlnode_position, which is read straight after each call to set where the next
            // search starts.
            string str = this.GetNode("dt_channel_type", ref sData, node_position, 1);
            int xml_position = this.xmlnode_position;

            while (str != null && str.Length > 0)
            {
                DTDBUserChannelType dbobj = this.GetUserChannelTypeByXML(null, ref str);
                if (dbobj != null && dbobj.ID > 0)
                {
                    alObj.Add(dbobj);
                }
                // The next search starts at the found position plus the node's length. For
                // example, a node at 100 that is 80 characters long moves the search to 180.
                node_position = xml_position + str.Length;
                str = this.GetNode("dt_channel_type", ref sData, node_position, 1);
                xml_position = this.xmlnode_position;
            }
            //--------
            node_position = 0;
            // node_position is reset to 0 because the second pass searches the whole reply again
            // for a different node name. Both passes parse their nodes with the same
            // GetUserChannelTypeByXML.
            str = this.GetNode("user_channel_type", ref sData, node_position, 1);
            xml_position = this.xmlnode_position;

            while (str != null && str.Length > 0)
            {
                DTDBUserChannelType dbobj = this.GetUserChannelTypeByXML(null, ref str);
                if (dbobj != null && dbobj.ID > 0)
                {
                    alObj.Add(dbobj);
                }
                node_position = xml_position + str.Length;
                str = this.GetNode("user_channel_type", ref sData, node_position, 1);
                xml_position = this.xmlnode_position;
            }

            // Entries with an ID of 0 or below are skipped in both passes.
            return alObj;
        }

        /// <summary>
        /// Fills a DTDBUserChannelType from one XML fragment, reusing item when one is passed. A
        /// null or empty fragment returns null.
        /// </summary>
        public DTDBUserChannelType GetUserChannelTypeByXML(DTDBUserChannelType item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0)
            {
                return null;
            }
            if (item == null)
            {
                item = new DTDBUserChannelType();
            }

            item.id = (long)this.ToInt64(GetParam("id", ref xdata, 0), 0);
            item.name = GetParam("name", ref xdata, 0);
            item.name_short = GetParam("name_short", ref xdata, 0);

            item.status = (int)this.ToInt(GetParam("status", ref xdata, 0), 0);
            item.channel_type = (int)this.ToInt(GetNodeContent("channel_type", ref xdata, 0), 0);
            item.channel_type_ref1 = (int)this.ToInt(GetNodeContent("channel_type_ref1", ref xdata, 0), 0);
            item.channel_type_ref2 = (int)this.ToInt(GetNodeContent("channel_type_ref2", ref xdata, 0), 0);
            item.color = GetNodeContent("color", ref xdata, 0);
            item.color2 = GetNodeContent("color2", ref xdata, 0);
            item.color3 = GetNodeContent("color3", ref xdata, 0);
            item.color4 = GetNodeContent("color4", ref xdata, 0);

            // round_value passes -1 as the second argument, and invalid_value passes -999999d,
            // where the neighbouring fields pass 0.
            item.round_value = (int)this.ToInt(GetNodeContent("round_value", ref xdata, 0), -1);
            item.zoom_min = (double)this.ToDouble(GetNodeContent("zoom_min", ref xdata, 0), 0);
            item.zoom_max = (double)this.ToDouble(GetNodeContent("zoom_max", ref xdata, 0), 0);
            item.invalid_value = (double)this.ToDouble(GetNodeContent("invalid_value", ref xdata, 0), -999999d);
            item.invalid_min = (double)this.ToDouble(GetNodeContent("invalid_min", ref xdata, 0), 0);
            item.invalid_max = (double)this.ToDouble(GetNodeContent("invalid_max", ref xdata, 0), 0);
            item.filters_high_pass = (double)this.ToDouble(GetNodeContent("filters_high_pass", ref xdata, 0), 0);
            item.filters_low_pass = (double)this.ToDouble(GetNodeContent("filters_low_pass", ref xdata, 0), 0);
            item.filters_notch = (double)this.ToDouble(GetNodeContent("filters_notch", ref xdata, 0), 0);
            item.filter1_type = (int)this.ToInt(GetNodeContent("filter1_type", ref xdata, 0), 0);
            item.filter2_type = (int)this.ToInt(GetNodeContent("filter2_type", ref xdata, 0), 0);
            item.view_filter_type = (int)this.ToInt(GetNodeContent("view_filter_type", ref xdata, 0), 0);
            item.average_filter_type = (int)this.ToInt(GetNodeContent("average_filter_type", ref xdata, 0), 0);
            item.filter1_settings = GetNodeContent("filter1_settings", ref xdata, 0);
            item.filter2_settings = GetNodeContent("filter2_settings", ref xdata, 0);
            item.view_filter_settings = GetNodeContent("view_filter_settings", ref xdata, 0);
            item.average_filter_settings = GetNodeContent("average_filter_settings", ref xdata, 0);
            // ch_cattype is read as an integer and cast straight to DTChCatType, so any integer
            // the reply holds becomes an enum value without a range check.
            item.ch_cattype = (DTChCatType)this.ToInt(GetParam("ch_cattype", ref xdata, 0), 0);
            item.ch_type1 = (int)this.ToInt(GetParam("ch_type1", ref xdata, 0), 0);
            item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata, 0));
            item.cuser = this.ToInt64(GetNodeParam("cuser", "id", ref xdata, 0), 0);

            item.user = this.ToInt64(GetNodeParam("user", "id", ref xdata, 0), 0);
            item.user_name = GetNodeParam("user", "name", ref xdata, 0);

            return item;
        }


        /// <summary>
        /// Posts a channel type edit. When id is 0 or below, no id field is sent. The four colours
        /// are URL-encoded and sent on every call, with no null checks, and the result is parsed
        /// from the reply's user_channel_type node.
        /// </summary>
        public async Task<DTDBUserChannelType> EditUserChannelType(long id, int status, int channel_type, string color, string color2, string color3, string color4)
        {
            errorString = "";
            error = 0;

            string sUrl = (ServerUrl + "x_user_channel_type_edit.xml");

            string sPostData = "erttt=3535";
            sPostData += await this.GetLoginStrAsync();
            if (id > 0)
            {
                sPostData += "&id=" + id.ToString();
            }

            sPostData += "&status=" + status.ToString();
            sPostData += "&channel_type=" + channel_type.ToString();
            
            sPostData += "&color=" + DSConvert.UrlEncode(color);
            sPostData += "&color2=" + DSConvert.UrlEncode(color2);
            sPostData += "&color3=" + DSConvert.UrlEncode(color3);
            sPostData += "&color4=" + DSConvert.UrlEncode(color4);

            string sData = await this.ReadURLPost(sUrl, sPostData);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            // As in the read methods, a missing node leads GetUserChannelTypeByXML to return null.
            sData = this.GetNode("user_channel_type", ref sData, 0);
            return this.GetUserChannelTypeByXML(null, ref sData);
        }

        #endregion
        #region GetUserClientDevice

        /// <summary>
        /// Fetches one client device record by id and parses the first user_clientdevice node. It
        /// returns null on a connection or server error, or when the node is missing.
        /// </summary>
        public async Task<DTDBUserClientDevice> GetUserClientDevice(int t, int t1, long id)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;

            sUrl = (sUrl + "x_user_clientdevice.xml?" + await this.GetLoginStrAsync() +
            "&t=" + t.ToString() + "&t1=" + t1.ToString() + 
            "&id=" + id.ToString());

            string sData = await base.ReadURL(sUrl);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            sData = this.GetNode("user_clientdevice", ref sData, 0);
            return this.GetUserClientDeviceByXML(null, ref sData);
        }

        /// <summary>
        /// Same as GetUserClientDevice, but filtered by device_token. The token here is an int sent
        /// with ToString, whereas GetUserClientDevices takes it as a URL-encoded string.
        /// </summary>
        public async Task<DTDBUserClientDevice> GetUserClientDevice1(int t, int t1, int device_token)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;

            sUrl = (sUrl + "x_user_clientdevice.xml?" + await this.GetLoginStrAsync() +
            "&t=" + t.ToString() + "&t1=" + t1.ToString() +
            "&device_token=" + device_token.ToString());

            string sData = await base.ReadURL(sUrl);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            sData = this.GetNode("user_clientdevice", ref sData, 0);
            return this.GetUserClientDeviceByXML(null, ref sData);
        }

        /// <summary>
        /// Fetches client device records matching type, status, device_token and app_code. The two
        /// string filters are URL-encoded, and the method returns null on failure and a list,
        /// possibly empty, otherwise.
        /// </summary>
        public async Task<DSArrayList<DTDBUserClientDevice>> GetUserClientDevices(int t, int t1, int type, int status, string device_token, string app_code)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl;

            sUrl = (sUrl + "x_user_clientdevice.xml?" + await this.GetLoginStrAsync() +
            "&t=" + t.ToString() + "&t1=" + t1.ToString() +
                "&type=" + type.ToString() + "&status=" + status.ToString() +
                "&device_token=" + DSConvert.UrlEncode(device_token) +
                "&app_code=" + DSConvert.UrlEncode(app_code));

            string sData = await base.ReadURL(sUrl);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            DSArrayList<DTDBUserClientDevice> alObj = new DSArrayList<DTDBUserClientDevice>();

            int node_position = 0;
            // This walk passes 0 as the last GetNode argument, where the other list walks in this
            // class pass 1. The positions are still advanced from xmlnode_position and the node
            // length in the same way.
            string str = this.GetNode("user_clientdevice", ref sData, node_position, 0);
            int xml_position = this.xmlnode_position;

            while (str != null && str.Length > 0)
            {
                DTDBUserClientDevice dbobj = this.GetUserClientDeviceByXML(null, ref str);
                if (dbobj != null && dbobj.ID > 0)
                {
                    alObj.Add(dbobj);
                }
                node_position = xml_position + str.Length;
                str = this.GetNode("user_clientdevice", ref sData, node_position, 0);
                xml_position = this.xmlnode_position;
            }

            return alObj;
        }

        /// <summary>
        /// Fills a DTDBUserClientDevice from one XML fragment, reusing item when one is passed. A
        /// null or empty fragment returns null.
        /// </summary>
        public DTDBUserClientDevice GetUserClientDeviceByXML(DTDBUserClientDevice item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0)
            {
                return null;
            }
            if (item == null)
            {
                item = new DTDBUserClientDevice();
            }

            // id, name, type and status are read with GetParam. The token, app code and dates are
            // read with GetNodeContent, and user comes from the id attribute of the nested user
            // node.
            item.id = (long)this.ToInt64(GetParam("id", ref xdata, 0), 0);
            item.name = GetParam("name", ref xdata, 0);
            item.device_token = GetNodeContent("device_token", ref xdata, 0);
            item.app_code = GetNodeContent("app_code", ref xdata, 0);
            item.type = (int)this.ToInt(GetParam("type", ref xdata, 0), 0);
            item.status = (int)this.ToInt(GetParam("status", ref xdata, 0), 0);
            item.user = this.ToInt64(GetNodeParam("user", "id", ref xdata, 0), 0);
            item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata, 0));
            // The three dates all go through GetDateTime, so they share one parsing rule, unlike
            // the DSDateTime string path used for last_parameters_date on devices.
            item.udate = GetDateTime(GetNodeContent("udate", ref xdata, 0));
            item.edate = GetDateTime(GetNodeContent("edate", ref xdata, 0));

            return item;
        }

        /// <summary>
        /// Posts a client device edit. The id is sent only when it is above 0. Type, status and the
        /// two URL-encoded strings are sent on every call, and the result is parsed from the
        /// reply's user_clientdevice node.
        /// </summary>
        public async Task<DTDBUserClientDevice> EditUserClientDevice(long id,
            int type, int status, string device_token, string app_code)
        {
            errorString = "";
            error = 0;

            string sUrl = (ServerUrl + "x_user_clientdevice_edit.xml");

            string sPostData = "erttt=3535";
            sPostData += await this.GetLoginStrAsync();
            if (id > 0)
            {
                sPostData += "&id=" + id.ToString();
            }

            sPostData += "&type=" + type.ToString();
            sPostData += "&status=" + status.ToString();
            sPostData += "&device_token=" + DSConvert.UrlEncode(device_token);
            sPostData += "&app_code=" + DSConvert.UrlEncode(app_code);

            string sData = await this.ReadURLPost(sUrl, sPostData);
            if (sData == null || sData.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else if (this.checkForErrorByXML(ref sData) > 0)
            {
                return null;
            }
            // A null return means a connection failure (error set to 1), a server error, or a
            // reply without a user_clientdevice node.
            sData = this.GetNode("user_clientdevice", ref sData, 0);
            return this.GetUserClientDeviceByXML(null, ref sData);
        }


        #endregion
    }
}
