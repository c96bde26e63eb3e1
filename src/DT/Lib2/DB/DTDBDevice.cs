using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;
using System;
using System.Linq;

namespace GALRALIX.DT.Lib2.DB
{
    #region By User (Technician)
    #region Video Camera        
    /// <summary>
    /// Monitoring device as stored for a technician. It keeps the raw text of its latest readings
    /// in last_parameters and builds a one-line summary from it.
    /// </summary>
    public class DTDBDevice : DTDBObject
    {

        #region Serialization
        public DTDBDevice() { }
        #endregion Serialization
        #region Variables
        public int type;
        public int type1;
        public int status;
        public int hardware; // Possible types: Undefined = 0; Legacy live video call = 1; Hardware Device = 2; Software Device = 3; O2M VSM = 1001; O2M VSMU150 = 1002; MOJO = 1010; DeviceLib HW Device = 2001; DeviceLib SW Device = 3001; O2M DSigM = 4001; O2M DSigMU150 = 4002;
        public int device_type1; //DT_API MARS = 2048, MARSFastScan= 2049, VSM150 = 2050,VSM= 2051, Tensiomed = 2052, Somnolyzer= 2053, View1500 = 2054, DT11 = 2060, DT11Lite = 2061,  
        public int device_type2; //DT_API
        public string hw_sn;
        public string hw1_sn;
        public string hw_version;
        public int active_mode;
        public double refresh_rate;
        public double refresh_rate1;
        public double refresh_rate2;
        public double refresh_rate3;
        public int online_mode; // Mode in which the device is online with a terminal. Undefined = 0, Preview = 1, Simulation = 2, Measurement = 3, Review = 4;
        public int online_mode1; // Internal online mode. For VSM, could be 1- preparing measurement
        public int online_mode2; // Internal online mode. For VSM, could be 1- preparing measurement
        public int online_mode3; // Internal online mode. For VSM, could be 1- preparing measurement
        public int record_mode;
        public int view_mode;
        public double data_chunk_size;
        public long measurement;
        public string view_settings; // description of the view in the view for that stream as configured by the technician.
        public string secure_key;
        public string configuration; // XML or other serialized version of the configuration object that should be applied to the hardware before it is started.
        public string channels_settings; // XML or other serialized version of the DTChannelsConfiguration class object, containing a list of channel configurations of most device types.
        public string device_settings; // XML or other serialized version of the device object. Contains flags and device specific settings.
        public string patient_settings; // XML or other serialized version of the patient specific object. Contains flags and patient settings.
        public string settings; // XML or other serialized version of the MSigMeasurement object. Contains flags and device specific settings for new measurement.
        public string filter_settings; // XML or other serialized version of the DTFilterSettingsGroup object. Contains flags and filter specific settings for new measurement.
        public string socket_server_ip; // IP Address to use for the device socket connection or type. The preview will switch to that type when the device is started.
        public int socket_server_port; // IP port to use for the device socket connection.
        public string last_parameters; // Last parameters that retrieved from this device
        public string last_parameters_date;

        public DTDBPatient patient_obj = null; //DT_API
        public int test;
        public int test1;
        public int test2;

        public long cuser;
        public long duser;
        public long user;
        public string user_name;
        public DSDateTime cdate;
        public string code;

        #endregion Variables

        #region Public Methods

        /// <summary>
        /// Uses code when name is empty. A leading "*" marks any nonzero online_mode. The patient
        /// name is appended in parentheses unless it is null, empty or a single space.
        /// </summary>
        public override string ToString()
        {
            string data = "";
            if (name == "")
                data = code;
            else data = name;
            if (online_mode != 0) data = "*" + data;
            if (patient_obj != null)
                if ((patient_obj.name ?? "") != "" && (patient_obj.name ?? "") != " ")
                    data = data + " (" + patient_obj.name + ")";
            return data;
        }

        /// <summary>
        /// last_parameters is parsed as "&amp;"-separated "key=value" pairs. Returns null when the
        /// field is null or empty, or when parsing gives no table.
        /// </summary>
        public DSHashtable GetLastParameters()
        {
            if(last_parameters == null|| last_parameters.IsEmpty() == true)
                return null;
            DSHashtable last_parameters_hashtable = DSHashtable.FromString(last_parameters, "&", "=");
            if (last_parameters_hashtable == null)
                return null;
            return last_parameters_hashtable;
        }

        //view_type = 0 - Parameters, 1 - DT ScoreCard
        public string GetLastParametersSummary(int view_type)
        {
            // The result is null, not an empty string, both when there are no parameters and when
            // no entry below passes its checks.
            DSHashtable last_parameters_hashtable = GetLastParameters();
            if (last_parameters_hashtable == null)
                return null;

            string text = null;

            // An entry is used only when it is itself a hashtable and its "value" converts to a
            // double above 0. Missing, non-numeric (converted to 0), zero and negative values are
            // left out of the text. Each part ends with "; ", so a non-null result always has a
            // trailing "; ".
            if (last_parameters_hashtable["hr"] != null && last_parameters_hashtable["hr"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["hr"])["value"], 0) > 0)
                text += "HR: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["hr"])["value"], 0), 0).ToString() + "bpm; ";
            else if (last_parameters_hashtable["rr"] != null && last_parameters_hashtable["rr"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["rr"])["value"], 0) > 0)
                text += "HR: " + Math.Round(60000 / DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["rr"])["value"], 0), 0).ToString() + "bpm; ";

            // EWS, Relax and Sleep Quality are rounded to one decimal, and the other readings to
            // whole numbers. The number text follows the current culture, so the decimal separator
            // can vary.
            if (last_parameters_hashtable["ews"] != null && last_parameters_hashtable["ews"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["ews"])["value"], 0) > 0)
                text += "EWS: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["ews"])["value"], 0), 1).ToString() + "; ";

            // Math.Round uses round-half-to-even here, so 36.6 shows as 37 and 36.5 shows as 36.
            if (last_parameters_hashtable["temperature"] != null && last_parameters_hashtable["temperature"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["temperature"])["value"], 0) > 0)
                text += "Temp: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["temperature"])["value"], 0), 0).ToString() + "C; ";

            if (last_parameters_hashtable["spo2"] != null && last_parameters_hashtable["spo2"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["spo2"])["value"], 0) > 0)
                text += "SpO2: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["spo2"])["value"], 0), 0).ToString() + "%; ";

            // A measured bp_sys takes precedence, and bp_sys_calc is shown only when bp_sys is
            // absent or not positive. Both are labelled "BPSys", so the text does not say which
            // one was used.
            if (last_parameters_hashtable["bp_sys"] != null && last_parameters_hashtable["bp_sys"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["bp_sys"])["value"], 0) > 0)
                text += "BPSys: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["bp_sys"])["value"], 0), 0).ToString() + "mmHg; ";
            else if (last_parameters_hashtable["bp_sys_calc"] != null && last_parameters_hashtable["bp_sys_calc"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["bp_sys_calc"])["value"], 0) > 0)
                text += "BPSys: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["bp_sys_calc"])["value"], 0), 0).ToString() + "mmHg; ";

            if (last_parameters_hashtable["respiration_rate"] != null && last_parameters_hashtable["respiration_rate"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["respiration_rate"])["value"], 0) > 0)
                text += "Resp: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["respiration_rate"])["value"], 0), 0).ToString() + "r/min; ";

            if (last_parameters_hashtable["qrs_qt_interval"] != null && last_parameters_hashtable["qrs_qt_interval"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["qrs_qt_interval"])["value"], 0) > 0)
                text += "QTint: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["qrs_qt_interval"])["value"], 0), 0).ToString() + "ms; ";

            if (last_parameters_hashtable["hrv_relax"] != null && last_parameters_hashtable["hrv_relax"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["hrv_relax"])["value"], 0) > 0)
                text += "Relax: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["hrv_relax"])["value"], 0), 1).ToString() + "; ";

            if (last_parameters_hashtable["sleep_quality"] != null && last_parameters_hashtable["sleep_quality"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["sleep_quality"])["value"], 0) > 0)
                text += "Sleep Quality: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["sleep_quality"])["value"], 0), 1).ToString() + "; ";

            // The stage number is mapped to a name. A stage of 0 is never shown because of the
            // check above.
            if (last_parameters_hashtable["sleep_stage"] != null && last_parameters_hashtable["sleep_stage"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["sleep_stage"])["value"], 0) > 0)
                text += "Sleep Stage: " + DTDefinitions.GetSleepEventNameStatic(DSConvert.ToInt(((IDSHashtable)last_parameters_hashtable["sleep_stage"])["value"],0)) + "; ";

            if (last_parameters_hashtable["battery"] != null && last_parameters_hashtable["battery"] is IDSHashtable && DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["battery"])["value"], 0) > 0)
                text += "B: " + Math.Round(DSConvert.ToDouble(((IDSHashtable)last_parameters_hashtable["battery"])["value"], 0), 0).ToString() + "%; ";

            return text;
        }
        #endregion Public Methods
    }
    #endregion Communication (Full Duplex)
    #endregion By User (Technician)
}
