using GALRALIX.DT.Lib1.DO.Patient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO.Communication;
using System.Net.Http;
using GALRALIX.DT.Lib1.DO.Session;
using GALRALIX.DT.Lib1.DO.Signal;
using System.IO;
using GALRALIX.DT.Lib1.DO;
#if __ANDROID__
using Android.Util;
#endif

namespace GALRALIX.DT.Lib2.DB
{
    public partial class DTDBDataAccess
    {

        public async Task<DSArrayList<DTDBAlert>> GetAlertsAsync(int t, int t1, int type,
            int status, long alert_setting, DTChCatType ch_cattype,
            int channel_type, int dt_parameter, long dt_patient, long dt_session,
            long dt_measurement, long signal, long channel, int mode, int type1, int type2,
            int severity_level, int annotation_type, long cat, int view_type, DSDateTime sdate,
            DSDateTime edate, string order = null, int max_items = 0)
        {
            errorString = "";
            error = 0;

            string url1 = ServerUrl;

            string d = await GetLoginStrAsync();


            url1 = (url1 + "x_alert.xml?" + d.ToString() + "&t=" + t.ToString() +
                        "&t1=" + t1.ToString() + "&type=" + type.ToString() +
                        "&status=" + status.ToString() + "&alert_setting=" + alert_setting.ToString() +
                        "&ch_cattype=" + ((int)ch_cattype).ToString() +
                        "&channel_type=" + channel_type.ToString() + "&dt_parameter=" + dt_parameter.ToString() +
                        "&dt_patient=" + dt_patient.ToString() + "&dt_session=" + dt_session.ToString() +
                        "&dt_measurement=" + dt_measurement.ToString() + "&signal=" + signal.ToString() +
                        "&channel=" + channel.ToString() +
                        "&mode=" + mode.ToString() + "&type1=" + type1.ToString() + "&type2=" + type2.ToString() +
                        "&severity_level=" + severity_level.ToString() + "&annotation_type=" + annotation_type.ToString() +
                        "&cat=" + cat.ToString() + "&view_type=" + view_type.ToString() +
                        "&client_timeregion=" + GetUserSync()?.timeregion.ToString() + "&sdate=" + (string)sdate + "&edate=" + (string)edate +
                        "&max_items=" + max_items.ToString());

            if ((order ?? "") != "")
            {
                url1 += "&order=" + order;
            }

            string d1 = await ReadURL(url1);

            if (d1 != null && d1.Length > 0)
            {
                if (checkForErrorByXML(ref d1) > 0)
                {
                    return null;
                }

                DSArrayList<DTDBAlert> arrayList = new DSArrayList<DTDBAlert>();

                if (d1.Length > 500000)
                {
                    string[] splitbs = d1.Split(new string[] { "</alert>" }, StringSplitOptions.None);
                    if (splitbs != null && splitbs.Length > 1)
                    {
                        splitbs[0] = GetNode("alert", ref d1, 0, 0);
                        for (int i3 = 0; i3 < splitbs.Length - 1; i3++)
                        {
                            DTDBAlert alert1 = GetAlertByXML(null, ref splitbs[i3]);
                            if (alert1 != null && alert1.ID > 0)
                            {
                                arrayList.Add(alert1);
                            }
                        }
                    }
                }
                else
                {
                    int pos = 0;
                    string str0 = GetNode("alert", ref d1, pos, 1);
                    int pos1 = this.xmlnode_position;

                    while (str0 != null && str0.Length > 0)
                    {
                        DTDBAlert alert = GetAlertByXML(null, ref str0);

                        if (alert != null && alert.ID > 0)
                        {
                            arrayList.Add(alert);
                        }

                        pos = pos1 + str0.Length;
                        str0 = GetNode("alert", ref d1, pos, 1);
                        pos1 = this.xmlnode_position;
                    }
                }

                return arrayList;

            } else
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
        }

        public async Task<DTDBAlert> AddAlertAsync(int type, int status, long alert_setting, 
            DTChCatType ch_cattype, int channel_type, int dt_parameter, 
            long dt_patient, long dt_session, long dt_measurement, 
            long signal, long channel,
            long channel_log, long channel_index, 
            int mode, DSDateTime date, int datetime_mode, double alert_value, 
            int view_type, int type1, int type2, int severity_level, int annotation_type,
            long cat, double time, double offset, double duration, 
            string alert_text, string alert_units, string comments, string parameters)
        {
            errorString = "";
            error = 0;

            string url1 = ServerUrl + "x_alert_add.xml";
            string str0 = "erttt=3535";

            str0 = str0 + await GetLoginStrAsync();

            str0 = str0 + "&type=" + type.ToString() +
                    "&status=" + status.ToString() + "&alert_setting=" + alert_setting.ToString() +
                    "&ch_cattype=" + ((int)ch_cattype).ToString() +
                    "&channel_type=" + channel_type.ToString() + "&dt_parameter=" + dt_parameter.ToString() +
                    "&dt_patient=" + dt_patient.ToString() + "&dt_session=" + dt_session.ToString() +
                    "&dt_measurement=" + dt_measurement.ToString() + "&signal=" + signal.ToString() +
                    "&channel=" + channel.ToString() + "&channel_log=" + channel_log.ToString() +
                    "&channel_index=" + channel_index.ToString() +
                    "&mode=" + mode.ToString() + "&date=" + (string)date + "&datetime_mode=" + datetime_mode.ToString() +
                     "&client_timeregion=" + GetUserSync()?.timeregion.ToString() + "&alert_value=" + GetString(alert_value) +
                     "&view_type=" + view_type.ToString() + "&type1=" + type1.ToString() + "&type2=" + type2.ToString() +
                    "&severity_level=" + severity_level.ToString() + "&annotation_type=" + annotation_type.ToString() +
                    "&cat=" + cat.ToString() + "&time=" + GetString(time) + "&offset=" + GetString(offset) +
                    "&duration=" + GetString(duration) + "&alert_text=" + DSConvert.UrlEncode(alert_text) +
                    "&alert_units=" + DSConvert.UrlEncode(alert_units) + "&comments=" + DSConvert.UrlEncode(comments) +
                    "&parameters=" + DSConvert.UrlEncode(parameters);

            string d1 = await ReadURLPost(url1, str0);

            if (d1 != null && d1.Length > 0)
            {
                if (checkForErrorByXML(ref d1) > 0)
                {
                    return null;
                }

                d1 = GetNode("alert", ref d1, 0, 0);
                DTDBAlert alert = GetAlertByXML(null, ref d1);
                return alert;

            } else
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
        }

        public async Task<DTDBMeasurement> MeasurementAddAsync(DTMeasurement measurement1, 
            string DataSaveType = "", DTMeasurement measurement2 = null,
            string resultCode= "", string patientCode = "",bool isUpload = false, string rcode = null, 
            string ccode = null, string statdata = null, string sessionCode = null, int compress = 1)
        {
            errorString = "";
            error = 0;

            if (measurement1 == null)
            {
                return null;
            }

            DTDBMeasurement measurement = new DTDBMeasurement();
            IList<DTSignal> channelList;

            bool isId = false;

            if (measurement1.ID > 0)
            {
                isId = true;
            }

            if (measurement1.session == null)
            {
                DTDBSession _session = await GetSessionAsync(measurement1.session_ID);
                measurement1.session = _session;
                if (measurement1.session == null)
                {
                    error = 1;
                    errorString = "Error session is null";
                    return null;
                }
            }

            if (measurement2 == null) measurement2 = measurement1;

            if (measurement2.channellist != null)
            {
                channelList = measurement2.channellist.Clone();
            }
            else
            {
                error = 4;
                errorString = "Error channellist is null";
                return null;
            }

            DTDBSignal signal = null;
            string boolNext = "true";

            for (int i3 = 0; i3 < channelList.Count; i3++)
            {
                DTSignal chl = channelList[i3];

                bool isOld = false;

                if (chl.ID > 0)
                {
                    isOld = true;
                }
               
                DSHashtable hashtable = new DSHashtable();
                hashtable.Set("dt_session", measurement1.session.ID.ToString());

                if (measurement1.patient != null)
                {
                    hashtable.Set("dt_patient_m", measurement1.patient.ID.ToString());
                }

                hashtable.Set("measurement_number", measurement1.measurement.ToString());
                hashtable.Set("code", chl.signal_type.code.ToString());
                hashtable.Set("title", chl.signal_type.title.ToString());
                hashtable.Set("position", chl.signal_type.position1.ToString());

                if (!isId && !isOld)
                {
                    SetSWRunProperty(hashtable, "add_measurement");
                    SetUserProperty(hashtable);                    

                    hashtable.Set("class_id", measurement1.class_id.ToString());
                    hashtable.Set("mtime", measurement1.mtime);

                    if (measurement1.status == 0)
                    {
                        measurement1.status = 2;
                    }

                    hashtable.Set("status", measurement1.status.ToString());
                    hashtable.Set("mtype", measurement1.mtype.ToString());
                    hashtable.Set("dt_parent", measurement1.measurement_ID.ToString());
                    hashtable.Set("position", chl.signal_type.position1.ToString());
                    SetOpIDTestTypeProperty(hashtable, measurement1.optest);
                    SetOpIDTestTypeProperty(hashtable, measurement1.hwtest, true);
                    hashtable.Set("anonymous", (measurement1.anonymous ? 1 : 0).ToString());
                    hashtable.Set("test_country_code", measurement1.test_country_code);
                    hashtable.Set("check_status", measurement1.check_status.ToString());
                    hashtable.Set("IsCancer", (measurement1.IsCancer ? 1 : 0).ToString());

                    if (signal == null)
                    {
                        string d3 = await GetPostNodeAfterUploadAsync("dt_patient", measurement1.patient);
                        hashtable.Set("dt_patient", d3);

                        string d4 = await GetPostNodeAfterUploadAsync("dt_session", measurement1.session);
                        hashtable.Set("dt_session", d4);
                    }
                    hashtable.Set("dt_hrv_patient", measurement1.hrv_patient_ID.ToString());

                    if (signal == null)
                    {
                        hashtable.Set("PhysicalExamination", measurement1.PhysicalExamination);
                        hashtable.Set("DiagnosedProblem", measurement1.DiagnosedProblem);
                        hashtable.Set("MedicalImpression", measurement1.MedicalImpression);
                        hashtable.Set("DietaryRecommendation", measurement1.DietaryRecommendation);
                    }

                    if (measurement1.doctor != null)
                    {
                        string d5 = await GetPostNodeAfterUploadAsync("dt_doctor", measurement1.doctor);
                        hashtable.Set("dt_doctor", d5);
                    }

                    if (measurement1.iparameterlist != null)
                    {
                        List<DTIntervalParameter> values = new List<DTIntervalParameter>();
                        measurement1.iparameterlist.IterateDataRecursive(delegate (DTIntervalParameter param)
                        {
                            if (param.dt_type != null && param.dt_type.parent == null && param.value != null)
                                values.Add(param);
                        });

                        foreach (var param in values)
                        {

                            string d3 = await GetPostNodeAfterUploadAsync("dt_parameter");
                            hashtable.Set("dt_parameter", d3);
                            SetPropertiesFromXMLString(hashtable, param.value.ToString());

                            string d5 = await GetPostNodeAfterUploadAsync("dt_parameter_type");
                            hashtable.Set("dt_parameter_type", d5);

                            if (param.parent_parameter?.ID > 0)
                            {
                                string d6 = await GetPostNodeAfterUploadAsync("dt_meas_fru");
                                hashtable.Set("dt_parameter_parent", d6);
                            } else
                            {
                                hashtable.Set("dt_parameter_parent", "0");
                            }

                        }

                    }

                    if (signal == null)
                    {
                        string d6 = await GetPostNodeAfterUploadAsync("dt_tbi_pts1");
                        hashtable.Set("dt_tbi_pts1", d6);

                        string d7 = await GetPostNodeAfterUploadAsync("dt_tbi_pts2");
                        hashtable.Set("dt_tbi_pts2", d7);
                    }
                                        
                } else
                {
                    SetSWRunProperty(hashtable);
                    SetUserProperty(hashtable);

                    hashtable.Set("class_id", measurement1.class_id.ToString());
                    hashtable.Set("update_ver", "0");
                    hashtable.Set("mtime", measurement1.mtime);

                    if (measurement1.status == 0)
                    {
                        measurement1.status = 2;
                    }

                    hashtable.Set("status", measurement1.status.ToString());
                    hashtable.Set("mtype", measurement1.mtype.ToString());
                    hashtable.Set("dt_parent", measurement1.measurement_ID.ToString());
                    hashtable.Set("position", chl.signal_type.position1.ToString());
                    SetOpIDTestTypeProperty(hashtable, measurement1.optest);
                    SetOpIDTestTypeProperty(hashtable, measurement1.hwtest, true);
                    hashtable.Set("anonymous", (measurement1.anonymous ? 1 : 0).ToString());
                    hashtable.Set("test_country_code", measurement1.test_country_code);
                    hashtable.Set("check_status", measurement1.check_status.ToString());
                    hashtable.Set("IsCancer", (measurement1.IsCancer ? 1 : 0).ToString());
                    hashtable.Set("PhysicalExamination", measurement1.PhysicalExamination);
                    hashtable.Set("DiagnosedProblem", measurement1.DiagnosedProblem);
                    hashtable.Set("MedicalImpression", measurement1.MedicalImpression);
                    hashtable.Set("DietaryRecommendation", measurement1.DietaryRecommendation);

                    hashtable.Set("dt_hrv_patient", measurement1.hrv_patient_ID.ToString());

                    if (measurement1.doctor != null)
                    {
                        hashtable.Set("dt_doctor", measurement1.doctor.ID.ToString());
                    }

                    if (measurement1.patient != null)
                    {
                        if (!isOld)
                        {
                            string d3 = await GetPostNodeAfterUploadAsync("dt_patient", measurement1.patient);
                            hashtable.Set("dt_patient", d3);
                        }
                        else
                        {
                            hashtable.Set("dt_patient", measurement1.patient.ID.ToString());
                        }
                            
                    }
                    if (!isOld)
                    {
                        string d4 = await GetPostNodeAfterUploadAsync("dt_session", measurement1.session);
                        hashtable.Set("dt_session", d4);
                    }
                                       
                    if (measurement1.iparameterlist != null)
                    {
                        List<DTIntervalParameter> values = new List<DTIntervalParameter>();
                        measurement1.iparameterlist.IterateDataRecursive(delegate (DTIntervalParameter param)
                        {
                            if (param.dt_type != null && param.dt_type.parent == null && param.value != null)
                                values.Add(param);
                        });

                        foreach (var param in values)
                        {

                            string d3 = await GetPostNodeAfterUploadAsync("dt_parameter");
                            hashtable.Set("dt_parameter", d3);
                            SetPropertiesFromXMLString(hashtable, param.value.ToString());

                            string d5 = await GetPostNodeAfterUploadAsync("dt_parameter_type");
                            hashtable.Set("dt_parameter_type", d5);

                            if (param.parent_parameter?.ID > 0)
                            {
                                string d6 = await GetPostNodeAfterUploadAsync("dt_meas_fru");
                                hashtable.Set("dt_parameter_parent", d6);
                            }
                            else
                            {
                                hashtable.Set("dt_parameter_parent", "0");
                            }
                        }

                    }

                    if (!isOld)
                    {
                        string d6 = await GetPostNodeAfterUploadAsync("dt_tbi_pts1");
                        hashtable.Set("dt_tbi_pts1", d6);

                        string d7 = await GetPostNodeAfterUploadAsync("dt_tbi_pts2");
                        hashtable.Set("dt_tbi_pts2", d7);
                    }

                }

                if (DataSaveType == "" || DataSaveType == "statonly")
                {
                    hashtable.Set("vtype", "2");

                    await GetPostNodeAfterUploadAsync("stat_data_raw");
                    await GetPostNodeAfterUploadAsync("stat_data_processed");
                    
                } else if (DataSaveType == "fullraw")
                {
                    hashtable.Set("vtype", "3");
                }
                else if (DataSaveType == "channelRaw")
                {
                    hashtable.Set("vtype", "4");
                }


                if (DataSaveType == "")
                {
                    hashtable.Set("seconds", GetString(chl.data.duration));
                }

                // processed values
                DTEDFSignalHeader ss = measurement1.signal_header[i3];
                short[,,] shorta = ss.data.ResultData.getBufArray();

                measurement.stat_data_processed = compressXResult1Array(shorta, ss.GetSignalCount(), ss.GetSignalSampleCount(), compress, shorta.Length + 1);

                // raw values  
                int tt = chl.GetSampleCount();

                if (tt < 1)
                {
                    return null;
                }

                IDSData[,,] target = new IDSData[1, 1, tt];
                IDSData[,,] target1 = new IDSData[1, 1, tt];
                IDSData[,,] target2 = new IDSData[1, 1, tt];
                double[,,] target3 = new double[1, 1, tt];
                double[,,] target4 = new double[1, 1, tt];
                double[,,] target5 = new double[1, 1, tt];

                for (int i4 = 0; i4 < tt; i4 ++)
                {
                    for (int i5 = 0; i5 < 1; i5++)
                    {
                        for (int i6 = 0; i6 < 1; i6++)
                        {
                            target[i5, i6, i4] = chl.GetSampleValue(i5, i6, i4);
                            target1[i5, i6, i4] = measurement1.GetChannelSample(chl, i5, i6, i4);

                            if (measurement2.ID != measurement1.ID)
                            {
                                target2[i5, i6, i4] = measurement2.GetFilterChannelSample(chl, i5, i6, i4);
                            } else
                            {
                                target2[i5, i6, i4] = measurement1.GetFilterChannelSample(chl, i5, i6, i4);
                            }

                            target3[i5, i6, i4] = ((DSStruct)target[i5, i6, i4]).ToDouble();
                            target4[i5, i6, i4] = ((DSStruct)target1[i5, i6, i4]).ToDouble();
                            target5[i5, i6, i4] = ((DSStruct)target2[i5, i6, i4]).ToDouble();
                        }
                    }
                }


                if (target3 != null)
                {
                    hashtable.Set("data", Convert.ToBase64String(CompressDoubleArray(target3, DataSaveType == "")));
                }

                if (target1 != null)
                {
                    hashtable.Set("datanf", Convert.ToBase64String(CompressDoubleArray(target4)));
                }

                if (target2 != null)
                {
                    hashtable.Set("datamod", Convert.ToBase64String(CompressDoubleArray(target5)));
                }

                measurement.dataSampleCount = chl.GetSampleCount();
                measurement.dataSegmentCount = 1;
                measurement.dataType = 1;

                hashtable.Set("hw_filter_sent_after_diff", ((chl as DTSignal).data as DTChannelData).hardwareFilterConfig.is_changed ? "1" : "0");
                hashtable.Set("hw_filter_fcut_after_diff", ((chl as DTSignal).data as DTChannelData).hardwareFilterConfig.fcut > 0 ?
                    ((chl as DTSignal).data as DTChannelData).hardwareFilterConfig.fcut.ToString() :
                     DTHardwareFilterConfig.GetFilterValues((chl as DTSignal).data as DTChannelData).ToString());
                hashtable.Set("hw_filter_notch_under_after_diff", ((chl as DTSignal).data as DTChannelData).hardwareFilterConfig.fnotch1 > 0 ? ((chl as DTSignal).data as DTChannelData).hardwareFilterConfig.fnotch1.ToString() :
                     DTHardwareFilterConfig.GetNotchValues((chl as DTSignal).data as DTChannelData, true).ToString());
                hashtable.Set("hw_filter_notch_over_after_diff", ((chl as DTSignal).data as DTChannelData).hardwareFilterConfig.fnotch2 > 0 ? ((chl as DTSignal).data as DTChannelData).hardwareFilterConfig.fnotch2.ToString() :
                    DTHardwareFilterConfig.GetNotchValues((chl as DTSignal).data as DTChannelData).ToString());
                hashtable.Set("hw_filter_sampling_rate_after_diff", ((chl as DTSignal).data as DTChannelData).hardwareFilterConfig.sampling_rate > 0 ? ((chl as DTSignal).data as DTChannelData).hardwareFilterConfig.sampling_rate.ToString() :
                    DTHardwareFilterConfig.GetSamplingRate((chl as DTSignal).data as DTChannelData).ToString());

                hashtable.Set("sw_filter_sent_after_diff", measurement1.IsFilterChanged(chl) ? "1" : "0");               
                hashtable.Set("tu_scale_after_diff", measurement1.GetChannelScale(chl).ToString());
                hashtable.Set("digitized_value", GetDoubleString(chl.signal_type.digitized_value));

                if (measurement2.ID != measurement1.ID)
                {

                    int filter_fcut = 0;
                    int filter_notch_under = 0;
                    int filter_notch_over = 0;
                    int filter_rate = 0;
                    if (((DTSignal)measurement2.channellist[chl.index1])?.data?.hardwareFilterConfig != null)
                    {
                        var map1 = measurement2.channellist.ToDictionary(ch => ch.channel.code);
                        if (map1.ContainsKey(chl.channel.code))
                        {
                            var hw1 = ((DTSignal)map1[chl.channel.code])?.data?.hardwareFilterConfig;
                            filter_fcut = hw1.fcut;
                            filter_notch_under = hw1.fnotch1;
                            filter_notch_over = hw1.fnotch2;
                            filter_rate = hw1.sampling_rate;
                        }

                        if (measurement1.session.meta.MachineCode == "Kontron")
                            measurement2.hardwareFilterConfig.fhpf = 0;
                            

                    }
                    else
                    {
                        filter_fcut = measurement2.hardwareFilterConfig.fcut;
                        filter_notch_under = measurement2.hardwareFilterConfig.fnotch1;
                        filter_notch_over = measurement2.hardwareFilterConfig.fnotch2;
                        filter_rate = measurement2.hardwareFilterConfig.sampling_rate;
                    }

                    hashtable.Set("hw_filter_sent_before_diff", measurement2.hardwareFilterConfig.is_changed ? "1" : "0");
                    hashtable.Set("hw_filter_fcut_before_diff", filter_fcut.ToString());
                    hashtable.Set("hw_filter_notch_under_before_diff", filter_notch_under.ToString());
                    hashtable.Set("hw_filter_notch_over_before_diff", filter_notch_over.ToString());
                    hashtable.Set("hw_filter_sampling_rate_before_diff", filter_rate.ToString());

                    hashtable.Set("sw_filter_sent_before_diff", measurement2.IsFilterChanged(chl) ? "1" : "0");
                    hashtable.Set("tu_scale_before_diff", measurement2.GetChannelScale(chl).ToString());
                }

                hashtable.Set("method", "add");
                hashtable.Set("erttt", "1357");
                try
                {
                    await EnsureHDinEpochs(chl);
                }
                catch(Exception ex)
                {

                }
                

                string url = null;

                if (DataSaveType == "" || DataSaveType == "statonly")
                {
                    url = ServerUrl + "x_measurement_signal_add1.xml";
                }
                else if (DataSaveType == "fullraw")
                {
                    url = ServerUrl + "x_measurement_signal_add1_raw.xml";
                }
                else if (DataSaveType == "channelRaw")
                {
                    url = ServerUrl + "x_measurement_signal_add1_rawchannel.xml";
                }


                if (!string.IsNullOrWhiteSpace(sessionCode)) {
                    url = url + "?dtpatient=" + patientCode + "&dtsession=" + sessionCode;
                    if (!string.IsNullOrEmpty(rcode))
                        url = url + "&rcode=" + rcode;
                    else
                        url = url + "&tcode=" + measurement1.measurement;
                    if (!string.IsNullOrEmpty(statdata))
                        url = url + "&statdata=1";
                    if (!string.IsNullOrEmpty(resultCode))
                        url = url + "&scode=" + resultCode;
                    if (!string.IsNullOrEmpty(ccode))
                        url = url + "&chcode=" + ccode;
                    else
                        url = url + "&chcode=" + chl.signal_type.code;
                }

                var postData = new
                {
                    url = url,
                    parameters = hashtable
                };

                string d1 = await ReadURLPostWithDictionary(postData.url, postData.parameters);

                if (d1 != null && d1.Length > 0)
                {
                    if (checkForErrorByXML(ref d1) > 0)
                    {
                        return null;
                    }

                    if (i3 == 0)
                    {
                        d1 = GetNode("measurement", ref d1, 0);
                        measurement = GetMeasurementByXML(null, ref d1);
                        
                        if (DataSaveType != "" && DataSaveType != "statonly")
                        {
                            measurement1.stat_data_processed = new short[1][,,];
                            measurement1.stat_data_processed[0] = new short[1, 1, 1];
                            measurement1.stat_data_processed[0][0, 0, 0] = 0;
                        }
                        measurement1.ID = measurement.ID;
                        measurement1.datime = new DSDateTime(measurement.datime);

                        chl.ID = measurement.signal.ID;
                        chl.signal_header.ID = measurement.signal.ID;

                        if (measurement1.session.ID == 0)
                        {
                            measurement1.session.ID = measurement.session.ID;
                        }

                        signal = measurement.signal;
                    }
                    else
                    {
                        d1 = GetNode("signal", ref d1, 0);
                        DTDBSignal signal1 = GetSignalByXML(null, ref d1);

                        if (signal1 != null)
                        {
                            chl.ID = signal1.ID;

                            // add channelLog to the signals
                            var chlog = await GetChannelLogAfterUploadAsync(signal1.ID);

                            if (chlog != null)
                            {
                                channelList[i3].data.datime_start = chlog.datime_start;
                                channelList[i3].data.datime_start_us = chlog.datime_start_us;
                                channelList[i3].data.datime_start_utc = chlog.datime_start_utc;
                            }
                        }
                    }

                } else
                {
                    error = 2;
                    errorString = "Internet Connection Error";
                    return null;
                }
            }

            DTDBChannel channel = null;
            DTChannel chl1 = null;
            DTDBChannelLog chlog1;

            while (channel == null)
            {
                string code;                
                if (chl1 != null)
                {
                    chl1 = chl1.child;
                    if (chl1 == null) return null;
                }

                if (chl1 == null)
                {
                    code = "";
                }
                else
                {
                    code = chl1.code;
                }

                channel = await GetChannelAfterUploadAsync(code, 0);

                if (channel == null)
                {
                    chlog1 = null;
                    chl1 = measurement1.GetChannel(code);
                    if (chl1 == null) return null;

                    if (chl1 is DTSignal)
                    {
                        DTSignal signal1 = chl1 as DTSignal;
                        if (channelList.Contains(signal1))
                        {
                            chlog1 = signal1.log;
                        }
                    }


                    if (chlog1 != null)
                    {
                        channel = chlog1.channel;

                        if (channel.ID <= 0)
                        {
                            bool isUpload1 = false;
                            channel.Upload(ref isUpload1, chlog1.signal, chlog1.signal as DTMesStatData);
                            return null;
                        }
                    }

                }

            }

            
            DTDBChannelLog channelLog = await GetChannelLogAfterUploadAsync(0);

            if (channelLog == null)
            {
                return null;
            }

            IDSStorageFile file = null;
            IDSStorageFile cabFile = null;

            if (DataSaveType != "statonly")
            {
                file = cabFile = await GetFileInCabFileAsync(channelLog.file_name);
            }
            


            measurement1.Upload1(channelLog.signal as DTMesStatData, DataSaveType == "statonly");

            
            DTChannelList channellist = measurement1.channellist.Clone();

            if (resultCode != "")
            {
                foreach (var fsig in channellist)
                {
                    fsig.code = resultCode;
                }
            } else
            {
                foreach (var fsig in channellist)
                {
                    fsig.code = fsig.signal_type.code;
                }
            }

            var mesFilter = new MesFilter();
            mesFilter.UploadFilter(ref isUpload, channellist);

            var mesFilter1 = new MesFilter();
            if (measurement2.ID != measurement1.ID)
            {
                mesFilter1.UploadFilter(ref isUpload, measurement2.channellist);
            } else
            {
                mesFilter1.UploadFilter(ref isUpload, channellist);
            }




            IDSStorageFolder folder1 = null;
            
            var folder = await GetTmpFolder();
            if (folder == null)
            {
                error = 1;
                errorString = "Temp folder cannot be found";
                return null;
            }
        
            if (DataSaveType != "statonly")
            {
                folder1 = await folder.CreateFolderAsync("x", DSCreationCollisionOption.GenerateUniqueName);
            }


            IDSStorageFolder folder2 = null;
            if (DataSaveType != "statonly")
            {
                folder2 = await folder1.CreateFolderAsync(channelLog.ID.ToString(), DSCreationCollisionOption.GenerateUniqueName);

                if (folder2 == null)
                {
                    error = 2;
                    errorString = "Temp folder 2 cannot be created";
                    return null;
                }

                IDSStorageFile file3 = null;
                file3 = await file.CopyAsync(folder2, file.DisplayName);
                file = file3;
                
                if (file == null)
                {
                    error = 1;
                    errorString = "Temp file cannot be found";
                    return null;
                }

                StreamWriter textFile;
                textFile = new StreamWriter(await folder2.OpenStreamForWriteAsync("XMeasurementEdit.xml"));

                textFile.Write(mesFilter.GetXml("mf1") + mesFilter1.GetXml("mf2"));


                textFile.Close();
            }


            Stream stream = null;
            if (file != null)
            {
                stream = await file.OpenAsync(System.IO.FileMode.Open);
            }
            
            System.Net.Http.HttpContent httpcontent = null;
            if (stream != null)
            {
                httpcontent = new BufferedStreamContent(stream);
            }
            

            string result1 = null;
            bool b5 = false;

            errorString = "";
            error = 0;

            
            
            int filenum = 4;
            if (DataSaveType == "")
            {
                filenum = 5;
            }

            if (isUpload)
            {
                for (int i = 0; i < filenum; i++)
                {
                    if (stream != null)
                    {
                        try
                        {
                            stream.Position = 0;
                        }
                        catch (Exception ex)
                        {

                        }

                    }

                    if (i == 2)
                    {
                        if (!mesFilter.IsEqual(mesFilter1))
                        {

                            if (stream != null)
                            {
                                stream.Close();
                            }

                            if (file != null)
                                stream = await file.OpenAsync(System.IO.FileMode.Open);
                            if (stream != null)
                                httpcontent = new BufferedStreamContent(stream);

                            b5 = true;
                        }
                        else if (GALRALIX.DT.Lib1.DO.Signal.MesFilter.SignalIsChanged(channellist[0], measurement2.channellist[0], true, 0.01, 1) ||
                          mesFilter.ContainsTestHardware)
                        {


                            int cnt11 = 0;

                            while (cnt11 < channelList.Count)
                            {
                                if (!mesFilter.ContainsTestHardware)
                                {
                                    if (!GALRALIX.DT.Lib1.DO.Signal.MesFilter.SignalIsChanged(channellist[cnt11], measurement2.channellist[cnt11], true, 0.01, 1))
                                    {
                                        int chsamtp = measurement2.channellist[cnt11].GetSampleCount();
                                        IDSData[,,] target10 = new IDSData[1, 1, chsamtp];

                                        for (int i4 = 0; i4 < chsamtp; i4++)
                                        {
                                            for (int i5 = 0; i5 < 1; i5++)
                                            {
                                                for (int i6 = 0; i6 < 1; i6++)
                                                {
                                                    target10[i5, i6, i4] = measurement2.channellist[cnt11].GetSampleValue(i5, i6, i4);
                                                }
                                            }
                                        }


                                        measurement.dataSampleCount = measurement2.channellist[cnt11].GetSampleCount();
                                        measurement.dataSegmentCount = 1;
                                        measurement.dataType = 1;

                                        error = 20;
                                        errorString = "measurment_id_moddata2 = " + measurement.ID +
                                            ", measurment_signal_id_moddata2 = " + channellist[cnt11].ID + ", before_signal_out";

                                        if (measurement.dataSampleCount > 0)
                                        {

                                            DSHashtable hashtable = new DSHashtable();

                                            hashtable.Set("datamod2", Convert.ToBase64String(CompressDoubleArray(target10)));

                                            hashtable.Set("mmId", measurement.ID.ToString());

                                            hashtable.Set("Id", measurement.signal.ID.ToString());

                                            hashtable.Set("chId", measurement2.channellist[cnt11].ID.ToString());

                                            hashtable.Set("ddatamod2", measurement.dataSampleCount.ToString());

                                            hashtable.Set("dsecondsmod2", GetString(channellist[cnt11].data.duration));

                                            hashtable.SetSaveInDB(false);


                                            string result2 = await ReadURLPostWithDictionary(ServerUrl + "x_signal_edit3.xml", hashtable);


                                            if (result2 != null && result2.Length > 0)
                                            {
                                                if (checkForErrorByXML(ref result2) > 0)
                                                {

                                                }
                                            }
                                            else
                                            {
                                                if (errorString.Length <= 0)
                                                {
                                                    errorString = "Internet connection error";
                                                }
                                            }

                                            SetJSON_URLPostWithDictionary(hashtable);
                                        }

                                        error = 0;
                                        errorString = "measurment_id_moddata2 = " + measurement.ID +
                                            ", measurment_signal_id_moddata2 = " + channellist[cnt11].ID + ", after_signal_out";
                                        error = 21;
                                    }

                                    b5 = true;
                                }

                                cnt11 = cnt11 + 1;
                            }

                        }



                    }


                    if (((i == 0) || (i == 1) || (i == 4)) || b5)
                    {
                        if (stream != null)
                            stream.Position = 0;

                        string url2;
                        string boolUnCabinet = "true";

                        url2 = ServerUrl + "x_measurement_post2cab4.xml";

                        if (i == 1)
                        {
                            url2 = ServerUrl + "x_measurement_post2cab_cfg.xml";
                        }

                        if (i == 4)
                        {
                            url2 = ServerUrl + "x_measurement_post2cab3.xml";
                            if (stream != null)
                                stream.Position = 0;
                        }

                        if (!string.IsNullOrWhiteSpace(sessionCode))
                            url2 = url2 + "?dtpatient=" + patientCode + "&dtsession=" + sessionCode;

                        var postData1 = new
                        {
                            urlupload = ServerUrl + "x_upload2.xml",
                            url = url2,
                            urlnext = boolNext,
                            urlunzip = boolUnCabinet,
                            parameters = httpcontent
                        };

                        url2 = postData1.url;
                        result1 = await ReadURLPostLocal(postData1.url, postData1.parameters);

                        if (result1 != null && result1.Length > 0)
                        {

                            if (checkForErrorByXML(ref result1) > 0)
                            {
                                isUpload = false;
                            }

                            if (!isUpload)
                            {
                                error = 3;
                                errorString = "XMeasurementAddFinal2.Checking failed";

                                error = 31;
                            }
                            else
                            {
                                if (i < filenum - 1)
                                {
                                    error = 0;
                                    errorString = "XMeasurementAddFinal2.Loop " + Convert.ToString(i);
                                    error = 32 + i;
                                }
                            }

                        } else
                        {
                            isUpload = false;
                            if (errorString.Length <= 0)
                            {
                                errorString = "Internet connection error";
                            }
                            break;
                        }
                    }

                }
            }


            if (stream != null)
            {
                stream.Close();
            }
            if (folder1 != null)
            {
                await folder1.DeleteAsync();
            }

            if (DataSaveType != "statonly")
            {
                await cabFile.DeleteAsync();

                await channelLog.Delete(DSDeleteOptions.HIDE_ONLY);
            }
            


            if (isUpload)
            {
                measurement.ID = measurement1.ID;
                measurement._sighdr.flagMap = measurement.flagMap;
                measurement._sighdr.XResult = measurement1.XResult;

                return measurement;
            }
            else
            {
                if (errorString.Length <= 0)
                {
                    errorString = "Internet Connection Error";
                    return null;
                }
            }            

            return null;
        }

        

    }
}
