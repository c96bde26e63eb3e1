/*
 * Hold alert and alert-setting records as public fields that serialized data fills by column name.
 * In DTDBAlert, each PascalCase property reads and writes one of those same fields with no checks
 * or conversion, so a value set through either name is seen through the other. Linked records are
 * object references that start as null, and ChannelDBID is the only member that creates one.
 * DTDBAlertSetting is plain fields with no logic.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.DB
{
    /// <summary>
    /// Alert (event) of a patient's measurement as x_alert returns it and x_alert_edit stores it.
    /// The fields keep the server's names; the properties give them the names the event views use.
    /// Linked records are id-only placeholders unless the reply carries more.
    /// </summary>
    public class DTDBAlert : DTDBObject, IDTEvent
    {
        /// <summary>
        /// String fields start as empty strings, so reading them yields null only if null is
        /// assigned.
        /// </summary>
        public string code = "";
        public int type;
        public int view_type;
        public int type1;
        public int type2;
        public long cat;
        public int status;
        /// <summary>
        /// DSDateTime fields have no initializer and keep their type's default until set.
        /// </summary>
        public DSDateTime cdate;
        public long user;
        public long cuser;
        public long duser;
        public int severity_level;
        public int annotation_type;
        public DSDateTime date_client;
        public DSDateTime date;
        public int datetime_mode;
        public double alert_value;
        public string alert_text = "";
        public string alert_units = "";
        public string comments = "";
        public string parameters = "";
        public int mode;
        public long channel_index;
        public double duration;
        public double offset;
        public double time;
        public long channel_log;
        public long alert_setting;
        public int channel_type;
        public int dt_parameter;
        public DTChCatType ch_cattype;

        /// <summary>
        /// All linked objects start null, so code reading their members must check for null first,
        /// as ChannelDBID does.
        /// </summary>
        public DTDBPatient patient_obj = null;
        public DTDBSession session_obj = null;
        public DTDBMeasurement measurement_obj = null;
        public DTDBSignal signal_obj = null;
        public DTDBChannel channel_obj = null;

        public DTDBAlert() { }

        /// <summary>
        /// Each property is a direct alias of one field, with no change notification and no
        /// validation.
        /// </summary>
        public int Type { get => type; set => type = value; }
        public int ViewType { get => view_type; set => view_type = value; }
        public int Type1 { get => type1; set => type1 = value; }
        public int Type2 { get => type2; set => type2 = value; }
        public long Cat { get => cat; set => cat = value; }
        public int Status { get => status; set => status = value; }
        public DSDateTime CDate { get => cdate; set => cdate = value; }
        public int SeverityLevel { get => severity_level; set => severity_level = value; }
        public int AnnotationType { get => annotation_type; set => annotation_type = value; }
        public DSDateTime Date { get => date; set => date = value; }
        public int DateTimeMode { get => datetime_mode; set => datetime_mode = value; }
        public double AlertValue { get => alert_value; set => alert_value = value; }
        public string AlertText { get => alert_text; set => alert_text = value; }
        public string AlertUnits { get => alert_units; set => alert_units = value; }
        public string Comments { get => comments; set => comments = value; }
        public string Parameters { get => parameters; set => parameters = value; }
        public int Mode { get => mode; set => mode = value; }
        public long ChannelIndex { get => channel_index; set => channel_index = value; }
        public double Duration { get => duration; set => duration = value; }
        public double Offset { get => offset; set => offset = value; }
        public double Time { get => time; set => time = value; }
        public long ChannelLog { get => channel_log; set => channel_log = value; }
        public long AlertSetting { get => alert_setting; set => alert_setting = value; }
        public int ChannelType { get => channel_type; set => channel_type = value; }
        public int DTParameter { get => dt_parameter; set => dt_parameter = value; }
        public DTChCatType ChCatType { get => ch_cattype; set => ch_cattype = value; }

        /// <summary>
        /// Id of the linked channel as text; setting it links an id-only channel.
        /// </summary>
        public string ChannelDBID
        {
            // Without a linked channel, the getter returns an empty string, never null.
            get => channel_obj?.DBID ?? "";
            set
            {
                // Assigning "42" with no channel creates a new DTDBChannel with DBID "42", and the
                // getter then returns "42"; with a channel already linked, only its DBID changes
                // and its other data stays as it was.
                if (channel_obj == null) channel_obj = new DTDBChannel();
                channel_obj.DBID = value;
            }
        }
    }

    /// <summary>
    /// Alert setting (x_alert_setting): the four threshold levels (alert, alert1..alert3) of a
    /// channel type or parameter, each with min, max, text, values, sound and colour, and the
    /// delays between alerts.
    /// </summary>
    public class DTDBAlertSetting : DTDBObject
    {
        /// <summary>
        /// Strings start empty and numbers at zero, so an unset threshold reads as 0 rather than as
        /// missing.
        /// </summary>
        public string code = "";
        public int type;
        public int status;
        public DSDateTime cdate;
        public long user;
        public long cuser;
        public long duser;
        public int view_type;
        public int type1;
        public int mode;
        public int channel_type;
        public int dt_parameter;
        /// <summary>
        /// The delay and flag fields are plain ints with no range checks here.
        /// </summary>
        public int next_alert_delay;
        public int new_alert_delay;
        public int enable_clear_alert;
        public int delivery_type;
        public int check_min_max;
        public int new_alert_delay_clear;
        public int connected_alert_setting;
        public int connected_alert_setting1;
        public int notification_type;
        public string notification_settings = "";
        /// <summary>
        /// Limits come in min/max pairs per level. The base level has no digit and levels 1 to 3
        /// carry theirs in every field name, so handling one level means touching its min, max,
        /// text, values, sound and colour fields together.
        /// </summary>
        public double alert_min;
        public double alert_max;
        public double alert1_min;
        public double alert1_max;
        public double alert2_min;
        public double alert2_max;
        public double alert3_min;
        public double alert3_max;
        public string alert_text = "";
        public string alert1_text = "";
        public string alert2_text = "";
        public string alert3_text = "";
        public string alert_values = "";
        public string alert1_values = "";
        public string alert2_values = "";
        public string alert3_values = "";
        public string alert_sound = "";
        public string alert1_sound = "";
        public string alert2_sound = "";
        public string alert3_sound = "";
        /// <summary>
        /// Colours are stored as strings and are not parsed here.
        /// </summary>
        public string alert_color = "";
        public string alert1_color = "";
        public string alert2_color = "";
        public string alert3_color = "";
        /// <summary>
        /// The template is a plain long; nothing here links it to an object.
        /// </summary>
        public long template;

        /// <summary>
        /// The linked patient and session start null.
        /// </summary>
        public DTDBPatient patient_obj = null;
        public DTDBSession session_obj = null;

        public DTDBAlertSetting() { }
    }
}
