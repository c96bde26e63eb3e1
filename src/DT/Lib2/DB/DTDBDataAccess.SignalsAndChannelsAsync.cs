/*
 * Sends signal and channel records to the server and reads channel and channel-log records back
 * from it, turning the XML replies into DTDB objects. The add methods POST a form body built from
 * a fixed first field, the login string and the record fields, and the select methods put the same
 * kind of fields into a GET query string. Every method resets the shared errorString and error
 * fields first. A null or empty reply sets error to 1 and returns null, and a reply that
 * checkForErrorByXML flags returns null too. Otherwise GetNode cuts out the matching XML nodes and
 * the Get...ByXML helpers parse them, with the select loops reading xmlnode_position after each
 * GetNode call to know where to resume.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;
using PCLStorage;
using Xamarin.Essentials;

namespace GALRALIX.DT.Lib2.DB
{
    public partial class DTDBDataAccess : DTObjectBase
    { 
        #region SignalLog

        /// <summary>
        /// Posts one signal's fields and returns the signal parsed from the reply, or null on
        /// failure. Callers need to look at error and errorString to tell a connection failure from
        /// a server-reported one.
        /// </summary>
        public async Task<DTDBSignal> SignalAddAsync(long dt_session, long dt_patient,
            DTTestType test, int test1, int test2, int hw, int hw1, long dt_measurement, int status, int type,
            int nbchannels, DSDateTime date,
            int datetime_mode, double duration, int data_mode1, double data_chunk_duration, string name)
        {
            errorString = "";
            error = 0;
            string s = ServerUrl + "x_signal_add.xml";
            string ps = "erttt=3535";
            // The login fields go straight after the fixed first field, so each later field has to
            // start with "&".
            ps += await GetLoginStrAsync();

            ps += "&type=" + type.ToString();
            ps += "&status=" + status.ToString();
            ps += "&dt_session=" + dt_session.ToString();
            ps += "&dt_patient=" + dt_patient.ToString();
            ps += "&test=" + ((int)test).ToString();
            ps += "&test1=" + test1.ToString();
            ps += "&test2=" + test2.ToString();
            ps += "&hw=" + hw.ToString();
            ps += "&hw1=" + hw1.ToString();
            ps += "&dt_measurement=" + dt_measurement.ToString();
            ps += "&nbchannels=" + nbchannels.ToString();
            ps += "&date=" + (string)date;
            ps += "&datetime_mode=" + datetime_mode.ToString();
            // If GetUserSync returns null, the ?. yields null and the concatenation adds nothing,
            // so client_timeregion is sent empty instead of throwing.
            ps += "&client_timeregion=" + GetUserSync()?.timeregion.ToString();
            // Doubles use the invariant culture so 1.5 is sent as "1.5" and not "1,5" on devices
            // whose culture uses a comma decimal separator.
            ps += "&duration=" + duration.ToString(System.Globalization.CultureInfo.InvariantCulture);
            ps += "&data_mode1=" + data_mode1.ToString();
            ps += "&data_chunk_duration=" + data_chunk_duration.ToString(System.Globalization.CultureInfo.InvariantCulture);
            ps += "&name=" + name;
            
            var res = await ReadURLPost(s, ps);
            // An empty reply is handled the same way as no reply at all.
            if (res == null || res.Length<1)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else
            {
                // check for error first
                int iserr = checkForErrorByXML(ref res);
                // A positive result means the reply held an error. Null is returned without
                // setting error here, so any error detail comes from checkForErrorByXML.
                if (iserr > 0)
                {
                    return null; 
                }

                // Start position 0 takes the first signal node in the reply, and any later ones
                // are ignored.
                string node = GetNode("signal", ref res, 0);
                DTDBSignal sig = GetSignalByXML(null, ref node);
                return sig;
            }
        }
        #endregion

        #region ChannelLog
        
        /// <summary>
        /// Queries channels matching the given filters and returns them as a list. The list is
        /// empty when the reply has no usable channel nodes, and the method returns null on a
        /// connection or server error.
        /// </summary>
        public async Task<DSArrayList<DTDBChannel>> ChannelSelectAsync(
           int ch_type1, DTChCatType ch_cattype, int t, int t1,
           int status, long dt_patient, long dt_session, long dt_measurement, int test, long signal,
           DSDateTime sdate, DSDateTime edate, int compress)
        {
            errorString = "";
            error = 0;

            // if it is data block select assume ch_type1 includes cattype
            ch_type1 = DTDefinitions.CheckChType1(ch_cattype, ch_type1);
            
            // All filters go into the GET query string. The dates use DSDateTime's explicit string
            // conversion, and the enum values are sent as integers.
            string s = ServerUrl +
                 "x_channel.xml?" +await GetLoginStrAsync() +
                 "&t=" + t.ToString() +
                 "&t1=" + t1.ToString() +
                 "&ch_cattype=" + ((int)ch_cattype).ToString() +
                 "&ch_type1=" + ch_type1.ToString() +
                 "&status=" + status.ToString() +
                 "&dt_patient=" + dt_patient.ToString() +
                 "&dt_session=" + dt_session.ToString() +
                 "&dt_measurement=" + dt_measurement.ToString() +
                 "&test=" + ((int)test).ToString() +
                 "&signal=" + signal.ToString() +
                 "&client_timeregion=" + GetUserSync()?.timeregion.ToString() +
                 "&sdate=" + (string)sdate +
                 "&edate=" + (string)edate +
                 "&compress=" + compress.ToString();


            var resStr = await ReadURL(s);

            if (resStr == null || resStr.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else
            {
                // check for error first
                int iserr = checkForErrorByXML(ref resStr);
                if (iserr > 0)
                {
                    return null;
                }

                DSArrayList<DTDBChannel> t_list = new DSArrayList<DTDBChannel>();

                int pos = 0;
                // The node's offset is read from xmlnode_position right after each GetNode call,
                // because the next call overwrites it.
                string node = GetNode("channel", ref resStr, pos, 1);
                int xplength = xmlnode_position;
                // The loop ends once GetNode returns null or an empty node, meaning no further
                // channel follows pos.
                while (node != null && node.Length > 0)
                {
                    DTDBChannel ch = GetChannelByXML(null, ref node);
                    // Nodes that fail to parse, or that parse to an ID of 0 or less, are skipped
                    // rather than added.
                    if (ch != null && ch.ID > 0)
                    {
                        t_list.Add(ch);
                    }

                    // The next search starts just past the current node. For example, a node found
                    // at offset 120 with length 300 makes the next search begin at 420, so the
                    // same node is never read twice.
                    pos = xplength + node.Length;

                    node = GetNode("channel", ref resStr, pos, 1);
                    xplength = xmlnode_position;
                }

                return t_list;

            }
        }


        /// <summary>
        /// Posts a channel's description plus its data and returns the channel as stored by the
        /// server. A null channel returns null before the error fields are reset, so they keep
        /// their earlier values.
        /// </summary>
        public async Task<DTDBChannel> ChannelAddAsync(DTChannel ch, long dt_session, long dt_patient, long dt_measurement,
          int status, long signal, int pos,
          int data_mode, int data_mode1, int data_chunk_size, int no_data, string data, string data_min,
          string data_max, int compress)
        {
            if (ch == null) return null;

            // check ch_type1
            ch.ch_type1 = DTDefinitions.CheckChType1(ch.ch_cattype, ch.ch_type1);

            errorString = "";
            error = 0;
            string s = ServerUrl + "x_channel_add.xml";
            string ps = "erttt=3535";
            ps += await GetLoginStrAsync();
            
            ps += "&status=" + status.ToString();
            ps += "&dt_session=" + dt_session.ToString();
            ps += "&dt_patient=" + dt_patient.ToString();
            ps += "&dt_measurement=" + dt_measurement.ToString();
            ps += "&signal=" + signal.ToString();
            ps += "&pos=" + pos.ToString();
            // Enum fields are cast to int, and the double fields go through GetString.
            ps += "&ch_cattype=" + ((int)ch.ch_cattype).ToString();
            ps += "&bit=" + ch.bit.ToString();
            ps += "&size=" + ch.Size.ToString();
            ps += "&frequency=" + GetString(ch.frequency);
            ps += "&ch_type1=" + ch.ch_type1.ToString();
            ps += "&ch_type2=" + ch.ch_type2.ToString();
            ps += "&channel_type=" + ch.ChannelType.ToString();
            ps += "&channel_type_ref1=" + ch.channel_type_ref1.ToString();
            ps += "&channel_type_ref2=" + ch.channel_type_ref2.ToString();
            ps += "&mode=" + ch.mode.ToString();
            ps += "&view_type=" + ch.view_type.ToString();
            ps += "&view_type1=" + ch.view_type1.ToString();
            ps += "&xstart=" + GetString(ch.XStart);
            ps += "&xstep=" + GetString(ch.XStep);
            ps += "&xsize=" + GetString(ch.XSize);
            ps += "&ystart=" + GetString(ch.YStart);
            ps += "&ystep=" + GetString(ch.YStep);
            ps += "&ysize=" + GetString(ch.YSize);
            ps += "&zstart=" + GetString(ch.ZStart);
            ps += "&zstep=" + GetString(ch.ZStep);
            ps += "&zsize=" + GetString(ch.ZSize);
            ps += "&tstart=" + GetString(ch.TStart);
            ps += "&tstep=" + GetString(ch.TStep);
            ps += "&tsize=" + GetString(ch.TSize);
            ps += "&vstart=" + GetString(ch.VStart);
            ps += "&vstep=" + GetString(ch.VStep);
            ps += "&vsize=" + GetString(ch.VSize);
            ps += "&invalid_value=" + GetString(ch.invalid_value);
            ps += "&invalid_min=" + GetString(ch.invalid_min);
            ps += "&invalid_max=" + GetString(ch.invalid_max);
            ps += "&filters_high_pass=" + GetString(ch.filters_high_pass);
            ps += "&filters_low_pass=" + GetString(ch.filters_low_pass);
            ps += "&filters_notch=" + GetString(ch.filters_notch);

            ps += "&filter1_type=" + ch.filter1_type.ToString();
            ps += "&filter2_type=" + ch.filter2_type.ToString();
            ps += "&view_filter_type=" + ch.view_filter_type.ToString();
            // Free-text fields are URL-encoded so that an "&" or "=" inside them does not split
            // the form body into extra fields.
            ps += "&filter1_settings=" + DSConvert.UrlEncode(ch.filter1_settings);
            ps += "&filter2_settings=" + DSConvert.UrlEncode(ch.filter2_settings);
            ps += "&view_filter_settings=" + DSConvert.UrlEncode(ch.view_filter_settings);
            ps += "&sensor_name=" + DSConvert.UrlEncode(ch.sensor_name);
            ps += "&source_name=" + DSConvert.UrlEncode(ch.source_name);
            ps += "&filter_name=" + DSConvert.UrlEncode(ch.filter_name);
            ps += "&sensor_type=" + GetString(ch.sensor_type);
            ps += "&sensor_type1=" + GetString(ch.sensor_type1);
            ps += "&source_type=" + GetString(ch.source_type);
            ps += "&amplification=" + GetString(ch.amplification);
            
            ps += "&date=" + (string)ch.StartDate;
            ps += "&datetime_mode=" + ch.datetime_mode.ToString();
            ps += "&client_timeregion=" + GetUserSync()?.timeregion.ToString();
            ps += "&cmin=" + GetString(ch.Min);
            ps += "&cmax=" + GetString(ch.Max);
            ps += "&xlabel=" + DSConvert.UrlEncode(ch.XLabel);
            ps += "&ylabel=" + DSConvert.UrlEncode(ch.YLabel);
            ps += "&zlabel=" + DSConvert.UrlEncode(ch.ZLabel);
            ps += "&tlabel=" + DSConvert.UrlEncode(ch.TLabel);
            ps += "&vlabel=" + DSConvert.UrlEncode(ch.VLabel);
            ps += "&xlabel_type=" + ((int)ch.xlabel_type).ToString();
            ps += "&ylabel_type=" + ((int)ch.ylabel_type).ToString();
            ps += "&zlabel_type=" + ((int)ch.zlabel_type).ToString();
            ps += "&tlabel_type=" + ((int)ch.tlabel_type).ToString();
            ps += "&vlabel_type=" + ((int)ch.vlabel_type).ToString();
            ps += "&graph_color=" + DSConvert.UrlEncode(ch.graph_color?.ToString());
            ps += "&data_type=" + ((int)ch.data_type).ToString();
            ps += "&data_type1=" + ch.data_type1.ToString();
            ps += "&data_type2=" + ch.data_type2.ToString();
            ps += "&name=" + DSConvert.UrlEncode(ch.name);
            ps += "&data_mode=" + data_mode.ToString();
            ps += "&data_mode1=" + data_mode1.ToString();
            ps += "&data_chunk_size=" + data_chunk_size.ToString();
            ps += "&name_code=" + DSConvert.UrlEncode(ch.name_code);
            ps += "&no_data=" + no_data.ToString();
            ps += "&param=" + DSConvert.UrlEncode(ch.param);
            
            // Compression applies only when compress is 1 and data is non-empty. In that case each
            // payload is compressed, Base64-encoded and then URL-encoded, and the compress field
            // is sent. With compress 1 but empty data, the else branch runs instead, sending an
            // empty data field and no compress field.
            if (compress == 1 && data!=null && data != "")
            {
                ps += "&compress=" + compress.ToString();
                ps += "&data=";
                ps += DSConvert.UrlEncode(System.Convert.ToBase64String(DSConvert.CompressStringB(ref data)));
                // data_min and data_max are optional and are added only when non-empty, in both
                // branches.
                if (data_min != null && data_min != "")
                {
                    ps += "&data_min=";
                    ps += DSConvert.UrlEncode(System.Convert.ToBase64String(DSConvert.CompressStringB(ref data_min)));
                }
                if (data_max != null && data_max != "")
                {
                    ps += "&data_max=";
                    ps += DSConvert.UrlEncode(System.Convert.ToBase64String(DSConvert.CompressStringB(ref data_max)));
                }
            }
            else
            {
                // Uncompressed payloads are appended exactly as passed in, with no URL encoding.
                ps += "&data=";
                ps += data;
                if (data_min != null && data_min != "")
                {
                    ps += "&data_min=";
                    ps += data_min;
                }
                if (data_max != null && data_max != "")
                {
                    ps += "&data_max=";
                    ps += data_max;
                }
            }

            var res = await ReadURLPost(s, ps);

            if (res == null || res.Length < 1)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else
            {
                // check for error first
                int iserr = checkForErrorByXML(ref res);
                if (iserr > 0)
                {
                    return null;
                }

                // Only the first channel node of the reply is parsed into the returned channel.
                string node = GetNode("channel", ref res, 0);
                DTDBChannel C = GetChannelByXML(null, ref node);
                return C;
            }
        }

        /// <summary>
        /// Queries channel-log records for the given filters, ranges and item limit. t and t1 are
        /// also passed on to GetChannelLogByXML for parsing each record.
        /// </summary>
        public async Task<DSArrayList<DTDBChannelLog>> ChannelLogSelectAsync(
           int ch_type1, DTChCatType ch_cattype, int t, int t1,
          int status, long dt_patient, long dt_session, long dt_measurement, int test, long signal,
          long channel,
          DSDateTime sdate, DSDateTime edate,
          int spackage_nb, int epackage_nb, int sstart_nb, int estart_nb, int start_nb_mode,
          int compress, int max_items)
        {
            errorString = "";
            error = 0;

            // if it is data block select assume ch_type1 includes cattype
            ch_type1 = DTDefinitions.CheckChType1(ch_cattype, ch_type1);

            // The package and start-number ranges, start_nb_mode and max_items are sent as given,
            // and this method does not check them.
            string s = ServerUrl + 
                "x_channel_log.xml?" + await GetLoginStrAsync() +
                 "&t=" + t.ToString() +
                 "&t1=" + t1.ToString() +
                 "&ch_cattype=" + ((int)ch_cattype).ToString() +
                 "&ch_type1=" + ch_type1.ToString() +
                 "&status=" + status.ToString() +
                 "&dt_patient=" + dt_patient.ToString() +
                 "&dt_session=" + dt_session.ToString() +
                 "&dt_measurement=" + dt_measurement.ToString() +
                 "&test=" + ((int)test).ToString() +
                 "&signal=" + signal.ToString() +
                 "&channel=" + channel.ToString() +
                 "&client_timeregion=" + GetUserSync()?.timeregion.ToString() +
                 "&sdate=" + (string)sdate +
                 "&edate=" + (string)edate +
                 "&spackage_nb=" + spackage_nb.ToString() +
                 "&epackage_nb=" + epackage_nb.ToString() +
                 "&sstart_nb=" + sstart_nb.ToString() +
                 "&estart_nb=" + estart_nb.ToString() +
                 "&start_nb_mode=" + start_nb_mode.ToString() +
                 "&compress=" + compress.ToString() +
                 "&max_items=" + max_items.ToString();


            var resStr = await ReadURL(s);

            if (resStr == null || resStr.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            else
            {
                // check for error first
                int iserr = checkForErrorByXML(ref resStr);
                if (iserr > 0)
                {
                    return null;
                }

                DSArrayList<DTDBChannelLog> t_list = new DSArrayList<DTDBChannelLog>();


                //if the selection is without compression, the maximum response might be to big for many phones.
                //so we need to split the response in separate strings for each channel_log
                if (resStr.Length > 500000)
                {
                    // For example, three logs give four pieces, and the last piece holds only what
                    // follows the final closing tag.
                    string[] res_list = resStr.Split(new string[] { "</channel_log>" }, StringSplitOptions.None);
                    // A reply with no closing tag splits into a single piece, so nothing is parsed
                    // and an empty list is returned.
                    if (res_list != null && res_list.Length > 1)
                    {
                        // The first piece still carries the document text before the first log, so
                        // it is replaced by the first channel_log node that GetNode extracts.
                        res_list[0] = GetNode("channel_log", ref resStr, 0);

                        // The bound Length-1 skips the trailing piece that follows the last
                        // closing tag. For four pieces, i runs over 0, 1 and 2.
                        for (int i=0;i<(res_list.Length-1);i++)
                        {
                            // Every piece except the first lacks its closing tag, because Split
                            // removes it, so each piece is parsed as cut.
                            DTDBChannelLog tmp = GetChannelLogByXML(null, ref res_list[i],t,t1);
                            // Null results and IDs of 0 or less are dropped in both paths.
                            if (tmp != null && tmp.ID > 0)
                            {
                                t_list.Add(tmp);
                            }
                        }
                    }   
                }
                // if the response is small, it is better to make several XML parsings
                else
                {
                    int pos = 0;
                    // This path uses the same offset scheme as ChannelSelectAsync, continuing each
                    // search at xmlnode_position plus the node length.
                    string node = GetNode("channel_log", ref resStr, pos, 1);
                    int xplength = xmlnode_position;
                    while (node != null && node.Length > 0)
                    {
                        DTDBChannelLog cl = GetChannelLogByXML(null, ref node, t, t1);
                        if (cl != null && cl.ID > 0)
                        {
                            t_list.Add(cl);
                        }

                        pos = xplength + node.Length;

                        node = GetNode("channel_log", ref resStr, pos, 1);
                        xplength = xmlnode_position;
                    }
                }
                // The list may be empty, and null is returned only for connection or server
                // errors.
                return t_list;

            }
        }

        #endregion
        
    }
}
